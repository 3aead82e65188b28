using System;
using System.Collections;
using TalvoNix.JobServices;
using Xunit;
using static TalvoNix.ResourceServices.Tests.ResourceTestEnvironment;

namespace TalvoNix.CostItemServices.Tests
{
	/// <summary>
	/// Bonds are priced on a layered rate table: each band charges its rate per 1,000 on the part
	/// of the amount inside it (the table a bond cost item names, RateMasterFactory.GetRateLayerCost).
	/// </summary>
	public class BondRateTests
	{
		[Fact]
		public void BondCostAddsEachBandsRatePerThousandOnItsPart()
		{
			Start();
			RateMasterFactory.Initialize();
			RateRangeFactory.Initialize();
			Guid table = Guid.NewGuid();
			object[] master = NewRow(RateMasterFactory.GetFactory(), table);
			Set(RateMasterFactory.GetFactory(), master, "TableName", "Performance Bond");
			Job job = LoadJob("Bond-1", new Hashtable
			{
				{ "RateMaster", new[] { master } },
				{ "RateRange", new[] { Band(table, 0, 100000, 10), Band(table, 100000, 0, 8) } },
			});

			RateMasterFactory factory = RateMasterFactory.GetFactory();

			// 100,000 at 10 per 1,000 plus 50,000 at 8 per 1,000 (the stored end 0 is the open top band).
			Assert.Equal(1400.0, factory.GetRateLayerCost(job, "Performance Bond", 150000), 6);
			Assert.Equal(800.0, factory.GetRateLayerCost(job, "Performance Bond", 80000), 6);
			Assert.Equal(0.0, factory.GetRateLayerCost(job, "Performance Bond", 0), 6);
			Assert.Throws<ArgumentException>(() => factory.GetRateLayerCost(job, "No Such Table", 1000));
		}

		private static object[] Band(Guid table, double begin, double end, double rate)
		{
			RateRangeFactory factory = RateRangeFactory.GetFactory();
			object[] values = NewRow(factory, Guid.NewGuid());
			Set(factory, values, "RateMasterUID", table);
			Set(factory, values, "BeginRange", begin);
			Set(factory, values, "EndRange", end);
			Set(factory, values, "Rate", rate);
			return values;
		}
	}
}
