/*
 * Builds a job in which cost item 110 sits under item 100 and employs a resource assembly as
 * maintenance labor. It then runs the merge check on item 100 on the business object thread. The
 * test passes only if the merge is valid and an assembly employment is found below it.
 */
using System;
using TalvoNix.JobServices;
using TalvoNix.ResourceServices;
using Xunit;
using static TalvoNix.ResourceServices.Tests.ResourceTestEnvironment;

namespace TalvoNix.CostItemServices.Tests
{
	/// <summary>
	/// Merging a cost item's subordinates: the resource assemblies employed below it are found,
	/// so that they can be exploded (unassembled) before the merge.
	/// </summary>
	public class CostItemMergeTests
	{
		[Fact]
		public void MergeFindsTheMaintenanceLaborAssemblyOfASubordinate()
		{
			CostItemTestJob stored = new CostItemTestJob();
			Guid assembly = Guid.NewGuid(), superior = Guid.NewGuid(), subordinate = Guid.NewGuid();
			stored.Rows["ResourceAssemblies"] = new[] { Row(ResourceAssemblyFactory.GetFactory(), assembly, "Code", "MAINT") };
			stored.Rows["CostItems"] = new[]
			{
				stored.CostItem(superior, "Code", "100", "Description", "Haul road"),
				stored.CostItem(subordinate, "Code", "110", "Description", "Grader upkeep", "ParentUID", superior),
			};
			stored.Rows["ResourceEmployments"] = new[] { Row(EmploymentFactory.GetFactory(), Guid.NewGuid(), "CostItemUID", subordinate,
				"ResourceAssemblyUID", assembly, "EmploymentType", (int)Employment.EmploymentTypes.MaintenanceLaborAssemblyEmployment) };
			Job job = stored.Load("Merge-1");

			// RequestLocalWork calls Validate by name, with item 100 as its one argument, and
			// hands back Validate's return value.
			var result = (Tuple<bool, bool>)BusinessObjectRequestManager.RequestLocalWork(null, typeof(CostItemMergeTests), false, nameof(Validate), null,
				CostItemFactory.GetFactory().GetBusinessObject(job, superior));
			Assert.True(result.Item1);
			Assert.True(result.Item2);
		}

		/// <summary>
		/// The tuple carries the out flag back alongside the validity result: Item1 is the
		/// validity, Item2 the flag.
		/// </summary>
		public static Tuple<bool, bool> Validate(CostItem superior)
		{
			bool valid = MergeUtil.ValidateMergeSubordinates(superior, out bool assemblyEmploymentsPresent);
			return Tuple.Create(valid, assemblyEmploymentsPresent);
		}
	}
}
