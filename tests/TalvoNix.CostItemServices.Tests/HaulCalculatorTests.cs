using System;
using System.Collections;
using TalvoNix.JobServices;
using Xunit;
using static TalvoNix.ResourceServices.Tests.ResourceTestEnvironment;

namespace TalvoNix.CostItemServices.Tests
{
	/// <summary>
	/// The haul calculator of a loaded job: loads, truck cycle time, hauler hours and, in quantity
	/// mode, the haulers needed to finish in the set duration.
	/// </summary>
	public class HaulCalculatorTests
	{
		[Fact]
		public void RecalculateGivesCycleTimeHaulerHoursAndHaulers()
		{
			Start();
			if (HaulCalculatorFactory.GetFactory().TableName == null)
				HaulCalculatorFactory.Initialize();
			HaulCalculatorFactory factory = HaulCalculatorFactory.GetFactory();
			Guid uid = Guid.NewGuid();
			object[] row = NewRow(factory, uid);
			// One route: 400 units at 10 a load; load 3 min, 5 out at 30, dump 2 min, 5 back at 50;
			// 80% efficiency; quantity mode with a 35 hour duration.
			foreach (var pair in new object[][]
			{
				new object[] { "Quantity1", 400.0 }, new object[] { "AveragePayload1", 10.0 }, new object[] { "LoadTime1", 3.0 },
				new object[] { "HaulDistance1", 5.0 }, new object[] { "TravelSpeedFull1", 30.0 }, new object[] { "DumpTime1", 2.0 },
				new object[] { "TravelSpeedEmpty1", 50.0 }, new object[] { "WorkEfficiency1", 80.0 }, new object[] { "RouteScale1", 100.0 },
				new object[] { "IsQuantityMode", true }, new object[] { "TotalDurationTotal", 35.0 },
			})
				Set(factory, row, (string)pair[0], pair[1]);
			// The job is loaded and recalculated on the business object thread, as the program does.
			HaulCalculator calculator = (HaulCalculator)BusinessObjectRequestManager.RequestLocalWork(null, typeof(HaulCalculatorTests), false,
				nameof(LoadAndRecalculate), null, row, uid);

			Assert.Equal(40.0, calculator.GetColumnDouble("TotalLoads1"), 6);
			Assert.Equal(21.0, calculator.GetColumnDouble("CycleTime1"), 6);
			Assert.Equal(17.5, calculator.GetColumnDouble("HaulerHours1"), 6);
			Assert.Equal(17.5, calculator.GetColumnDouble("HaulerHoursTotal"), 6);
			Assert.Equal(0.5, calculator.GetColumnDouble("ConcurrentHaulers1"), 6);
			// The empty routes stay at zero instead of dividing by zero.
			Assert.Equal(0.0, calculator.GetColumnDouble("CycleTime2"), 6);
		}

		public static HaulCalculator LoadAndRecalculate(object[] row, Guid uid)
		{
			Job job = LoadJob("Haul-1", new Hashtable { { "HaulCalculators", new[] { row } } });
			HaulCalculator calculator = (HaulCalculator)HaulCalculatorFactory.GetFactory().GetBusinessObject(job, uid);
			calculator.Recalculate();
			return calculator;
		}
	}
}
