/*
 * Checks that a cost item's first benchmark gets the standard deviations of its secondary-unit
 * rates. The test builds a job with one child cost item and runs Update on the business object
 * thread through the request manager. Update reaches the factory's non-public UpdateBenchmark by
 * reflection, then reads the stored benchmark back from the benchmark factory.
 */
using System;
using System.Reflection;
using TalvoNix.CostItemServices.BenchmarkServices;
using TalvoNix.JobServices;
using TalvoNix.JobServices.BenchmarkServices;
using Xunit;

namespace TalvoNix.CostItemServices.Tests
{
	public class BenchmarkTests
	{
		/// <summary>Refreshes the cost item's benchmark from the points, on the business object thread.</summary>
		public static Benchmark Update(CostItem item, BenchmarkDataPointInfo[] set)
		{
			// The method is declared on BenchmarkDataPointFactory but invoked on the cost item
			// data point factory instance, with the cost item, null and the points as its three
			// arguments.
			typeof(BenchmarkDataPointFactory).GetMethod("UpdateBenchmark", BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(CostItemDataPointFactory.GetFactory(), new object[] { item, null, set });
			return CostItemBenchmarkFactory.GetFactory().GetBenchmark(item.JobAttachedTo, item);
		}

		[Fact]
		public void FirstBenchmarkOfACostItemGetsItsSecondarySpreads()
		{
			CostItemTestJob stored = new CostItemTestJob();
			Guid root = Guid.NewGuid(), item = Guid.NewGuid();
			// The second row points to the first through ParentUID, so item is a child of root.
			stored.Rows["CostItems"] = new[]
			{
				stored.CostItem(root, "Code", "", "Description", "Job", "WbsCode", "0"),
				stored.CostItem(item, "Code", "10", "Description", "Clearing", "WbsCode", "1", "ParentUID", root),
			};
			stored.AddNotes(root, item);
			Job job = stored.Load("Benchmark-1", true);
			// Man hours per secondary unit 2 and 4, secondary units per man hour 0.5 and 0.25.
			BenchmarkDataPointInfo[] set =
			{
				new BenchmarkDataPointInfo { ManHours = 2, PrimaryQuantity = 1, SecondaryQuantity = 1, TotalCost = 10 },
				new BenchmarkDataPointInfo { ManHours = 8, PrimaryQuantity = 1, SecondaryQuantity = 2, TotalCost = 10 },
			};

			Benchmark benchmark = (Benchmark)BusinessObjectRequestManager.RequestLocalWork(null, typeof(BenchmarkTests), false, nameof(Update), null,
				CostItemFactory.GetFactory().GetBusinessObject(job, item), set);

			// The expected values are population standard deviations. 2 and 4 have mean 3 and
			// deviations of 1, giving 1. 0.5 and 0.25 have mean 0.375 and deviations of 0.125,
			// giving 0.125. Both are compared to 9 decimal places.
			Assert.Equal(1, benchmark.ManHoursPerSecondaryUnitStdDev, 9);
			Assert.Equal(0.125, benchmark.SecondaryUnitsPerManHourStdDev, 9);
		}
	}
}
