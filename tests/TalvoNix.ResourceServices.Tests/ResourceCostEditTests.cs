/*
 * Loads a job from stored Resources and ResourceCosts rows through ResourceTestEnvironment and
 * checks how a resource and its per-wage-scale cost records respond. The first test edits scale
 * 1's Labor Base as a register cell edit would, through BusinessObjectRequestManager. It then
 * checks the roll-up into Labor and Total, the factor-derived scale 2 costs, and the resource's
 * own unit cost and billing rate. The second test creates resources through the factory on the
 * business object thread. It checks their class, their cost records per scale and their lookup by
 * code.
 */
using System;
using System.Collections;
using TalvoNix.JobServices;
using Xunit;
using static TalvoNix.ResourceServices.Tests.ResourceTestEnvironment;

namespace TalvoNix.ResourceServices.Tests
{
	public class ResourceCostEditTests
	{
		[Fact]
		public void EditingTheBaseWageOnTheBusinessObjectThreadSumsTheScaleUpAndFactorsTheOtherScales()
		{
			Start();
			Guid formsetter = Guid.NewGuid();
			object[] row = ResourceRow(formsetter, "FORM", ResourceTypes.Labour, 2);
			Set(ResourceFactory.GetFactory(), row, "IsUsingWageScaleFactors", true);
			// With factors on, scale 2 is expected to follow scale 1 times 1.5: after the edit,
			// Labor Base 50 gives 75 on scale 2.
			Set(ResourceFactory.GetFactory(), row, "WageScale2Factor", 1.5);
			Job job = LoadJob("Road-202", new Hashtable
			{
				{ "Resources", new[] { row } },
				{ "ResourceCosts", new[]
					{
						CostRow(formsetter, 1, "Total", 44, "Labor", 44, "Labor Base", 40, "Labor Taxes", 4),
						CostRow(formsetter, 2, "Total", 66, "Labor", 66, "Labor Base", 60, "Labor Taxes", 6),
					}
				},
			});
			Resource resource = ResourceFactory.GetFactory().GetResource(job, formsetter);
			ResourceCost scale1 = resource.GetResourceCost(1);
			ResourceCost scale2 = resource.GetResourceCost(2);

			// As a register's cell edit: the indexer is set on the business object thread.
			BusinessObjectRequestManager.RequestWork(job, scale1.UnitCost, "set_Item", null, Index("Labor Base"), 50.0);

			// Labor is the new base 50 plus the unchanged taxes 4, which makes 54. Total holds
			// only the Labor branch, so it is also 54.
			Assert.Equal(54.0, scale1.UnitCost[Index("Labor")], 6);
			Assert.Equal(54.0, scale1.UnitCost[Index("Total")], 6);
			Assert.Equal(75.0, scale2.UnitCost[Index("Labor Base")], 6);
			// Scale 2 Total is its factored base 75 plus its own unchanged taxes 6, which makes
			// 81.
			Assert.Equal(81.0, scale2.UnitCost[Index("Total")], 6);
			// The resource's unit cost and its first billing rate are expected to take scale 1's
			// new total of 54.
			Assert.Equal(54.0, resource.UnitCost.StoredValue, 6);
			Assert.Equal(54.0, resource.BillingRate1.StoredValue, 6);
			// OE Fuel belongs to the owned equipment branch, and its cell is expected to be
			// read-only on this labor resource's cost record.
			Assert.True(scale1.IsColumnReadOnly("_UnitCost@" + Index("OE Fuel"), default(InputSource)));
		}
	
		[Fact]
		public void NewResourceIsOfTheClassOfItsTypeWithACostRecordPerWageScale()
		{
			Job job = LoadJob("Dock-404", new Hashtable());

			// CreateResource runs through RequestWork, which passes the job, the resource type and
			// the code as its arguments.
			Resource labor = (Resource)BusinessObjectRequestManager.RequestWork(job, ResourceFactory.GetFactory(), "CreateResource", null, job, ResourceTypes.Labour, "LAB");
			Resource rented = (Resource)BusinessObjectRequestManager.RequestWork(job, ResourceFactory.GetFactory(), "CreateResource", null, job, ResourceTypes.RentedEquipment, "CRANE");

			Assert.IsType<LaborResource>(labor);
			Assert.IsType<RentedEquipmentResource>(rented);
			Assert.Equal("Rented Equipment", rented.ReadableName);
			// A labour resource is expected to get cost records for scales 1 to 3, with Scale set
			// on each one.
			Assert.Equal(new[] { 1, 2, 3 }, new[] { labor.GetResourceCost(1).Scale, labor.GetResourceCost(2).Scale, labor.GetResourceCost(3).Scale });
			Assert.NotNull(rented.GetResourceCost(1));
			// The rented equipment resource is expected to get only a scale 1 cost record.
			Assert.Null(rented.GetResourceCost(2));
			// The created resource is registered in the job, so a lookup by its code returns the
			// same instance.
			Assert.Same(labor, ResourceFactory.GetFactory().GetResource(job, "LAB"));
		}
	}
}
