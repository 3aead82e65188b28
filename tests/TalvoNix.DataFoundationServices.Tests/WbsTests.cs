/*
 * Tests reading WBS data from the job that FoundationJobEnvironment loads: the order of WBSes, the
 * path from a cost item through its assignment to a detail, the level of each detail, and when a
 * quantity roll-up accepts a detail. All of them read the same loaded job through LoadedJob.
 */
using System;
using System.Linq;
using Xunit;
using static TalvoNix.DataFoundationServices.Tests.FoundationJobEnvironment;

namespace TalvoNix.DataFoundationServices.Tests
{
	[Collection(FoundationJobEnvironment.CollectionName)]
	public class WbsTests
	{
		[Fact]
		public void ACostItemsWbsDetailIsFoundThroughItsAssignmentAndSitsInTheDetailTree()
		{
			// An index past the job's two WBSes yields Guid.Empty.
			WbsFactory wbsFactory = WbsFactory.GetFactory();
			// The indexed cost item columns take the WBSes in code order.
			Assert.Equal(new[] { AreaWbs, PhaseWbs, Guid.Empty }, Enumerable.Range(0, 3).Select(i => wbsFactory.GetWbsUID(LoadedJob, i)));

			WbsDetailAssignment assignment = WbsDetailAssignmentFactory.GetFactory().GetWbsDetailAssignment(LoadedJob, PhaseWbs, CostItem);
			Assert.Equal(Assignment, assignment.UID);
			// The cost item has no assignment in the Area WBS, so the lookup returns null.
			Assert.Null(WbsDetailAssignmentFactory.GetFactory().GetWbsDetailAssignment(LoadedJob, AreaWbs, CostItem));

			WbsDetail detail = assignment.GetWbsDetail();
			Assert.Equal("1.1", detail.Code);
			Assert.Equal(Phase1, detail.ParentDetail.UID);
			// "1.1" lies one level below "1", at level 2. Phase's deepest level is therefore 2,
			// while Area has no details and reports 0.
			Assert.Equal(2, detail.HierarchyLevel);
			Assert.Equal(2, wbsFactory.GetWbs(LoadedJob, PhaseWbs).MaxLevel);
			Assert.Equal(0, wbsFactory.GetWbs(LoadedJob, AreaWbs).MaxLevel);
			// The parent detail has no cost item of its own but one below it.
			Assert.False(detail.ParentDetail.IsUtilized);
			Assert.True(detail.ParentDetail.IsUtilizedByCbsRecursive);
		}

		[Fact]
		public void AnItemRollsUpThroughTheRollUpItNamesWhenItsUnitConverts()
		{
			QuantityRollUpFactory rollUps = QuantityRollUpFactory.GetFactory();
			QuantityRollUp meters = rollUps.GetQuantityRollUp(LoadedJob, RollUpMeters);
			QuantityRollUp feet = rollUps.GetQuantityRollUp(LoadedJob, RollUpFeet);
			WbsDetail inFeet = WbsDetailFactory.GetFactory().GetWbsDetail(LoadedJob, Phase1);
			WbsDetail inEach = WbsDetailFactory.GetFactory().GetWbsDetail(LoadedJob, Phase11);

			// Phase1 names RU-M and is in linear feet, a Length unit that converts to meters.
			// Phase11 is in Each, a Unit-type unit, so it cannot roll up into RU-M.
			Assert.Same(meters, inFeet.QuantityRollUp);
			Assert.True(meters.CanRollUp(inFeet));
			Assert.False(meters.CanRollUp(inEach));
			// An item rolls up only through the roll-up it names, not through that roll-up's children.
			Assert.False(feet.CanRollUp(inFeet));
			// RU-LF hangs under RU-M and is its only child.
			Assert.Same(meters, feet.ParentQuantityRollUp);
			Assert.Equal(new[] { feet }, meters.Children);
		}
	}
}
