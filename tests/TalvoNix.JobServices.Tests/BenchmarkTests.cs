using System;
using System.Reflection;
using TalvoNix.DataAccess;
using TalvoNix.JobServices.BenchmarkServices;
using Xunit;

namespace TalvoNix.JobServices.Tests
{
	public class BenchmarkTests
	{
		private class Benchmarks : BenchmarkFactory
		{
			private static Benchmarks mInstance;
			public static Benchmarks Instance => mInstance ?? (mInstance = new Benchmarks()); // once the configuration has started
			private Benchmarks() { Init(new Benchmark(), "TestBenchmarks"); }
			public override BusinessObject GetBenchmarkedObject(Job job, Guid uid) => null;
			public override BusinessObjectFactory GetBenchmarkedObjectFactory() => JobStatusFactory.GetFactory();
			public override BenchmarkDataPointFactory GetDataPointFactory() => DataPoints.Instance;
			public override BenchmarkDataPointAssignmentFactory GetDataPointAssignmentFactory() => null;
			public override BenchmarkObjectType GetBenchmarkObjectType() => BenchmarkObjectType.CostItem;
		}

		private class DataPoints : BenchmarkDataPointFactory
		{
			public static readonly DataPoints Instance = new DataPoints();
			public override string[] CurrentDataPointFields => null;
			protected override BenchmarkFactory GetBenchmarkFactory() => Benchmarks.Instance;
		}

		/// <summary>A benchmarked object of the job: only its job and UID are read by the update.</summary>
		public class Item : BusinessObject, IBenchmarkedObject
		{
			public Item(Job job) { mJob = job; }
			public Guid BenchmarkedObjectUID { get; } = Guid.NewGuid();
			public string MeasurementTypeName => null; public string SecondaryMeasurementTypeName => null;
			public Filter BenchmarkJobFilterAsEstimated => null; public Filter BenchmarkItemFilterAsEstimated => null;
			public Filter BenchmarkJobFilterAsBuilt => null; public Filter BenchmarkItemFilterAsBuilt => null;
			public Filter BenchmarkJobFilterOverrideAsEstimated => null; public Filter BenchmarkJobFilterOverrideAsBuilt => null;
			public bool IsBenchmarkIncludeAllDataPoints => true; public bool CanBenchmark => true; public bool ShowBenchmark => true;
			public bool IsBenchmarkAssignedDataPoints => false; public string[] SpecificDataPointKeys => null;
			public Benchmark Benchmark => null; public string BenchmarkXAxisField => null; public string BenchmarkYAxisField => null;
			public double ManHours => 0; public double PrimaryQuantity => 0; public double SecondaryQuantity => 0; public double TotalCost => 0;
			public string BenchmarkJobFilterInheritedAsEstimatedText => null; public string BenchmarkJobFilterOverrideAsEstimatedText => null;
			public string BenchmarkItemFilterAsEstimatedText => null; public string BenchmarkJobFilterInheritedAsBuiltText => null;
			public string BenchmarkJobFilterOverrideAsBuiltText => null; public string BenchmarkItemFilterAsBuiltText => null;
		}

		/// <summary>Refreshes the item's benchmark from the points, on the business object thread.</summary>
		public static Benchmark Update(Item item, BenchmarkDataPointInfo[] set)
		{
			typeof(BenchmarkDataPointFactory).GetMethod("UpdateBenchmark", BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(DataPoints.Instance, new object[] { item, null, set });
			return Benchmarks.Instance.GetBenchmark(item.JobAttachedTo, item);
		}

		[Fact]
		public void FirstBenchmarkOfAnObjectGetsItsSecondarySpreads()
		{
			JobTestEnvironment.StartRequests();
			Job bidMaster = JobTestEnvironment.BidMasterJob;
			typeof(BusinessObjectFactory).GetMethod("PrepareJob", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Benchmarks.Instance, new object[] { bidMaster });
			// Man hours per secondary unit 2 and 4, secondary units per man hour 0.5 and 0.25.
			BenchmarkDataPointInfo[] set =
			{
				new BenchmarkDataPointInfo { ManHours = 2, PrimaryQuantity = 1, SecondaryQuantity = 1, TotalCost = 10 },
				new BenchmarkDataPointInfo { ManHours = 8, PrimaryQuantity = 1, SecondaryQuantity = 2, TotalCost = 10 },
			};

			Benchmark benchmark = (Benchmark)BusinessObjectRequestManager.RequestLocalWork(null, typeof(BenchmarkTests), false, nameof(Update), null, new Item(bidMaster), set);

			Assert.Equal(1, benchmark.ManHoursPerSecondaryUnitStdDev, 9);
			Assert.Equal(0.125, benchmark.SecondaryUnitsPerManHourStdDev, 9);
		}
	}
}
