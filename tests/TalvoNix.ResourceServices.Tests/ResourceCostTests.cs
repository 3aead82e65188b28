/*
 * Runs checks against one shared job that holds a three-scale carpenter and an owned-equipment
 * dozer. The job is built lazily under a lock by the Job property. The tests cover weighted
 * composite costs across wage scales, the filtering of stored costs to a resource's own category
 * branch, period-type awareness, and billing values with a markup.
 */
using System;
using System.Collections;
using Xunit;
using static TalvoNix.ResourceServices.Tests.ResourceTestEnvironment;

namespace TalvoNix.ResourceServices.Tests
{
	public class ResourceCostTests
	{
		private static readonly Guid Carpenter = Guid.NewGuid();
		private static readonly Guid Dozer = Guid.NewGuid();
		private static readonly object mLock = new object();
		/// <summary>
		/// The job is cached after its first build, and both tests read and share it.
		/// </summary>
		private static TalvoNix.JobServices.Job mJob;

		/// <summary>
		/// A job with a carpenter (labor, three wage scales) and a dozer (owned equipment); the
		/// dozer's cost row also holds a stray Labor Base value.
		/// </summary>
		private static TalvoNix.JobServices.Job Job
		{
			get
			{
				lock (mLock)
				{
					// Only the first access builds the job. Because the check sits inside the
					// lock, two first accesses at once still build it only once.
					if (mJob == null)
					{
						Start();
						object[] carpenter = ResourceRow(Carpenter, "CARP", ResourceTypes.Labour, 3);
						// This 10% markup is what turns the scale 1 total of 44 into a billed 48.4
						// in the billing test.
						Set(ResourceFactory.GetFactory(), carpenter, "BillingRateMarkupPercent1", 10.0);
						mJob = LoadJob("Bridge-101", new Hashtable
						{
							{ "Resources", new[] { carpenter, ResourceRow(Dozer, "DOZER", ResourceTypes.OwnedEquipment, 1) } },
							{ "ResourceCosts", new[]
								{
									CostRow(Carpenter, 1, "Total", 44, "Labor", 44, "Labor Base", 40, "Labor Taxes", 4),
									CostRow(Carpenter, 2, "Total", 66, "Labor", 66, "Labor Base", 60, "Labor Taxes", 6),
									CostRow(Carpenter, 3, "Total", 88, "Labor", 88, "Labor Base", 80, "Labor Taxes", 8),
									CostRow(Dozer, 1, "Total", 100, "Owned Equipment", 100, "OE Operation", 30, "OE Fuel", 30, "OE Ownership", 70, "Labor Base", 5),
								}
							},
						});
					}
					return mJob;
				}
			}
		}

		[Fact]
		public void CompositeUnitCostOfALoadedLaborResourceWeighsItsScalesAndSumsTheCategoriesUp()
		{
			Resource carpenter = ResourceFactory.GetFactory().GetResource(Job, Carpenter);

			// The weights apply to scales 1 to 3. Labor Base is 40×0.6 + 60×0.3 + 80×0.1 = 50, and
			// taxes are 4×0.6 + 6×0.3 + 8×0.1 = 5. Labor and Total both come to 55.
			double[] costs = carpenter.GetCompositeUnitCosts(new[] { 0.6, 0.3, 0.1 }, false);

			Assert.IsType<LaborResource>(carpenter);
			Assert.Equal(50.0, costs[Index("Labor Base")], 6);
			Assert.Equal(5.0, costs[Index("Labor Taxes")], 6);
			Assert.Equal(55.0, costs[Index("Labor")], 6);
			Assert.Equal(55.0, costs[Index("Total")], 6);
			// GetUnitCost reads one scale's stored value without weighting, so scale 2's Labor
			// Base stays 60.
			Assert.Equal(60.0, carpenter.GetUnitCost(2, Index("Labor Base")).StoredValue, 6);
		}

		[Fact]
		public void EquipmentCostsStayInTheirBranchAndBillingRatesAddTheScaleMarkup()
		{
			Resource dozer = ResourceFactory.GetFactory().GetResource(Job, Dozer);
			Resource carpenter = ResourceFactory.GetFactory().GetResource(Job, Carpenter);

			// The dozer row stores Total 100, OE Operation 30 with its child OE Fuel 30, and OE
			// Ownership 70. Operation 30 plus Ownership 70 is 100.
			double[] dozerCosts = dozer.GetStoredUnitCostValues(1, false);
			double[] billed = carpenter.GetStoredUnitCostValues(1, true);

			// The stray Labor Base value of the dozer's row is outside the owned equipment branch.
			Assert.Equal(0.0, dozerCosts[Index("Labor Base")]);
			Assert.Equal(100.0, dozerCosts[Index("Total")], 6);
			Assert.Equal(30.0, dozerCosts[Index("OE Operation")], 6);
			// OE Ownership is expected to count as period-type aware, while OE Fuel, under OE
			// Operation, is not.
			Assert.True(dozer.IsPeriodTypeAwareCategory(TalvoNix.JobServices.CostCategoryManager.GetCostCategory("OE Ownership")));
			Assert.False(dozer.IsPeriodTypeAwareCategory(TalvoNix.JobServices.CostCategoryManager.GetCostCategory("OE Fuel")));
			// Scale 1 of the carpenter billed at its 10% markup.
			Assert.Equal(44.0, billed[Index("Labor Base")], 6);
			// Billing multiplies scale 1 by 1.10: Labor Base 40 becomes 44 and Total 44 becomes
			// 48.4.
			Assert.Equal(48.4, billed[Index("Total")], 6);
		}
	}
}
