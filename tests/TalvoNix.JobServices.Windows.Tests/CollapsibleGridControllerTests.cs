/*
 * Checks that CollapsibleGridController hides the rows under a collapsed item in a GridControlEx.
 * A small tree of items is bound to a grid on a shown form, and the visible row count is read
 * after each expand or collapse.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using TalvoNix.JobServices.GUI;
using TalvoNix.UserInterface;
using Xunit;

namespace TalvoNix.JobServices.Windows.Tests
{
	public class CollapsibleGridControllerTests
	{
		private class Item : ICollapsibleItem
		{
			public Item(string code, Item parent)
			{
				Code = code;
				Parent = parent;
				parent?.Children.Add(this);
			}

			public string Code { get; }
			public Item Parent { get; }
			public bool HasChildren => Children.Count > 0;
			public ArrayList Children { get; } = new ArrayList();
			public Guid UID { get; } = Guid.NewGuid();
			public Guid ParentUID => Parent?.UID ?? Guid.Empty;
			/// <summary>
			/// Roots are level 1 and each child is one deeper, so "1.1.1" is level 3.
			/// </summary>
			public int HierarchyLevel => Parent == null ? 1 : Parent.HierarchyLevel + 1;
			public bool IsDeleted => false;
			public string HiddenSort => Code;
			public ICollapsibleItem ParentCollapsibleItem => Parent;
			public bool IsVisible { get; set; } = true;
		}

		[Fact]
		public void RowsUnderACollapsedItemAreHidden()
		{
			Item road = new Item("1", null);
			Item earthwork = new Item("1.1", road);
			new Item("1.1.1", earthwork);
			new Item("2", null);
			using (Form form = new Form())
			{
				GridControlEx grid = new GridControlEx { Dock = DockStyle.Fill };
				form.Controls.Add(grid);
				form.Show();
				// The bound rows are 1, 1.1, 1.1.1 and 3; item "2" is not in the list.
				grid.SetDataSource(new BindingList<Item>(new[] { road, earthwork, (Item)earthwork.Children[0], new Item("3", null) }));
				// The cast makes null bind to a DataView parameter.
				CollapsibleGridController controller = new CollapsibleGridController(grid, (System.Data.DataView)null);

				controller.SetExpanded(road, false);
				// Collapsing 1 hides 1.1 and 1.1.1, which leaves 1 and 3.
				Assert.Equal(2, grid.PrimaryView.RowCount);

				controller.SetAllExpanded(false);
				controller.SetExpanded(road, true);
				// After everything is collapsed, expanding only 1 shows 1.1 but not 1.1.1, because
				// 1.1 stays collapsed: 1, 1.1 and 3.
				Assert.Equal(3, grid.PrimaryView.RowCount);

				controller.SetAllExpanded(true);
				Assert.Equal(4, grid.PrimaryView.RowCount);
			}
		}
	}
}
