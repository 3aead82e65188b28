/*
 * Opens the cost item register and the resource employment register on jobs built from stored
 * rows, then runs their menu filters through each form's action manager. After each action it
 * reads the rows the grid's primary view shows, reaching the grid through a private form field by
 * reflection. Each test checks the unfiltered rows, the filtered rows, and the rows after Filter
 * Clear, so a filter that is not removed fails the last check. Every register is closed in a
 * finally block, so a failed assertion does not leave its window open.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TalvoNix.CostItemServices.GUI;
using TalvoNix.JobServices;
using TalvoNix.ResourceServices;
using TalvoNix.SecurityServices;
using TalvoNix.UnitConversionServices;
using TalvoNix.UserInterface;
using Xunit;
using static TalvoNix.ResourceServices.Tests.ResourceTestEnvironment;

namespace TalvoNix.CostItemServices.Tests
{
	/// <summary>The cost item and resource employment registers' filters, chosen from their menus.</summary>
	public class CostItemRegisterFilterTests
	{
		/// <summary>
		/// View, Filter Leaves shows only the cost items that have no items under them; View, Filter Clear shows
		/// them all again.
		/// </summary>
		[Fact]
		public void FilterLeavesShowsOnlyTheLeafCostItems()
		{
			CostItemTestJob stored = new CostItemTestJob();
			Guid root = Guid.NewGuid(), walls = Guid.NewGuid(), forms = Guid.NewGuid(), slab = Guid.NewGuid();
			// The job's root item, item 10 with item 11 under it, and item 20; the leaves stored as such.
			stored.Rows["CostItems"] = new[]
			{
				stored.CostItem(root, "WbsCode", "0", "Code", "", "Description", "Job"),
				stored.CostItem(walls, "WbsCode", "1", "Code", "10", "Description", "Walls", "ParentUID", root),
				stored.CostItem(forms, "WbsCode", "1.1", "Code", "11", "Description", "Forms", "ParentUID", walls, "IsLeaf", true),
				stored.CostItem(slab, "WbsCode", "2", "Code", "20", "Description", "Slab", "ParentUID", root, "IsLeaf", true),
			};
			// Each cost item gets a notes row, as the program makes one with every item.
			stored.AddNotes(root, walls, forms, slab);
			// Passing true makes the job ready (OnJobReady) before the register opens on it.
			Job job = stored.Load("Filter-1", true);

			Form register = DialogManager.Instance.ShowRegisterDialog(job, CostItemFactory.GetFactory());
			try
			{
				GridViewEx view = ((GridControlEx)typeof(CostItemRegisterForm).GetField("gridCostItems", BindingFlags.Instance | BindingFlags.NonPublic)
					.GetValue(register)).PrimaryView;
				// Codes sorts the visible codes, so the checks do not depend on the tree's row
				// order; the root's empty code sorts first.
				string[] Codes() => Enumerable.Range(0, view.RowCount).Select(i => (string)view.GetRowCellValue(i, "Code")).OrderBy(x => x).ToArray();
				Assert.Equal(new[] { "", "10", "11", "20" }, Codes());

				((HDBaseForm)register).ActionManager.DoAction("FilterLeaves", InterfaceFlags.Menu);
				// Only the two items stored with IsLeaf true remain: 11, which sits under 10, and
				// 20. The root and item 10, which have items under them, drop out.
				Assert.Equal(new[] { "11", "20" }, Codes());

				((HDBaseForm)register).ActionManager.DoAction("FilterClear", InterfaceFlags.Menu);
				// Filter Clear brings back all four rows, the root included.
				Assert.Equal(new[] { "", "10", "11", "20" }, Codes());
			}
			finally
			{
				DialogManager.Instance.CloseDialog(job, register);
			}
		}

		/// <summary>
		/// Filter Clear removes the Is Delta filter that Filter Employment Is Delta set: both employments show again.
		/// </summary>
		[Fact]
		public void FilterClearRemovesTheIsDeltaFilter()
		{
			CostItemTestJob stored = new CostItemTestJob();
			Guid root = Guid.NewGuid(), walls = Guid.NewGuid(), fixedCost = Guid.NewGuid(), each = Guid.NewGuid(), labor = Guid.NewGuid();
			stored.Rows["CostItems"] = new[]
			{
				stored.CostItem(root, "WbsCode", "0", "Code", "", "Description", "Job"),
				stored.CostItem(walls, "WbsCode", "1", "Code", "10", "Description", "Walls", "ParentUID", root, "IsLeaf", true),
			};
			stored.AddNotes(root, walls);
			// Two employments of a labour resource on item 10, one of them changed from its default (Is Delta).
			stored.Rows["CostDrivers"] = new[] { Row(CostDriverFactory.GetFactory(), fixedCost, "Description", "Fixed") };
			stored.Rows["UnitsOfMeasure"] = new[] { Row(UnitOfMeasureFactory.GetFactory(), each, "Name", "Each") };
			// The labour resource is given the Fixed cost driver and the Each unit stored above.
			object[] resource = ResourceRow(labor, "LAB", ResourceTypes.Labour, 1);
			Set(ResourceFactory.GetFactory(), resource, "CostDriverUID", fixedCost);
			Set(ResourceFactory.GetFactory(), resource, "UnitOfMeasureUID", each);
			stored.Rows["Resources"] = new[] { resource };
			EmploymentFactory employments = EmploymentFactory.GetFactory();
			// Both employments use the same resource on item 10 and differ only in IsDelta, so the
			// delta filter should keep exactly one of them.
			stored.Rows["ResourceEmployments"] = new[]
			{
				Row(employments, Guid.NewGuid(), "EmploymentType", (int)Employment.EmploymentTypes.ResourceEmployment, "CostItemUID", walls,
					"ResourceUID", labor, "CostDriverUID", fixedCost, "Description", "LAB", "IsDelta", true),
				Row(employments, Guid.NewGuid(), "EmploymentType", (int)Employment.EmploymentTypes.ResourceEmployment, "CostItemUID", walls,
					"ResourceUID", labor, "CostDriverUID", fixedCost, "Description", "LAB"),
			};
			Job job = stored.Load("EmploymentFilter-1", true);

			Form register = DialogManager.Instance.ShowRegisterDialog(job, employments);
			try
			{
				GridViewEx view = ((GridControlEx)typeof(ResourceEmploymentRegisterForm).GetField("gridResourceEmployments", BindingFlags.Instance | BindingFlags.NonPublic)
					.GetValue(register)).PrimaryView;
				// Before any filter, the register shows both employments.
				Assert.Equal(2, view.RowCount);

				((HDBaseForm)register).ActionManager.DoAction("FilterEmploymentIsDelta", InterfaceFlags.Menu);
				Assert.Equal(1, view.RowCount);

				((HDBaseForm)register).ActionManager.DoAction("FilterClear", InterfaceFlags.Menu);
				// The count returns to 2 only if Filter Clear also removed the Is Delta filter.
				Assert.Equal(2, view.RowCount);
			}
			finally
			{
				DialogManager.Instance.CloseDialog(job, register);
			}
		}
	}
}
