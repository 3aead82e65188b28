using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TalvoNix.JobServices;
using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;
using Xunit;

namespace TalvoNix.CostItemServices.Tests
{
	/// <summary>The cost item register's View filters, chosen from its menu.</summary>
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
			stored.AddNotes(root, walls, forms, slab);
			Job job = stored.Load("Filter-1", true);

			Form register = DialogManager.Instance.ShowRegisterDialog(job, CostItemFactory.GetFactory());
			try
			{
				GridViewEx view = ((GridControlEx)typeof(CostItemRegisterForm).GetField("gridCostItems", BindingFlags.Instance | BindingFlags.NonPublic)
					.GetValue(register)).PrimaryView;
				string[] Codes() => Enumerable.Range(0, view.RowCount).Select(i => (string)view.GetRowCellValue(i, "Code")).OrderBy(x => x).ToArray();
				Assert.Equal(new[] { "", "10", "11", "20" }, Codes());

				((HDBaseForm)register).ActionManager.DoAction("FilterLeaves", InterfaceFlags.Menu);
				Assert.Equal(new[] { "11", "20" }, Codes());

				((HDBaseForm)register).ActionManager.DoAction("FilterClear", InterfaceFlags.Menu);
				Assert.Equal(new[] { "", "10", "11", "20" }, Codes());
			}
			finally
			{
				DialogManager.Instance.CloseDialog(job, register);
			}
		}
	}
}
