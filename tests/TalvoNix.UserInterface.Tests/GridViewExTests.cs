/*
 * Exercises grid and form helpers. HDBaseForm.SelectTab finds a tab page nested inside a panel,
 * and MultiLevelGroupUtil parses "field#LevelN" column names. DefaultFormPreference is kept in
 * user preferences. GridViewEx replaces a grouped column with one unbound column per level.
 * CreateGrid shows a form hosting a GridControlEx bound to three rows before the view is queried.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Xunit;

namespace TalvoNix.UserInterface.Tests
{
	public class GridViewExTests
	{
		public GridViewExTests()
		{
			TestEnvironment.Start();
		}

		public class Row
		{
			public string Code { get; set; }
			public double Quantity { get; set; }
		}

		private static GridControlEx CreateGrid(Form form)
		{
			GridControlEx grid = new GridControlEx { Dock = DockStyle.Fill };
			form.Controls.Add(grid);
			form.Show();
			grid.SetDataSource(new BindingList<Row>
			{
				new Row { Code = "A", Quantity = 1 },
				new Row { Code = "B", Quantity = 2 },
				new Row { Code = "A", Quantity = 4 }
			});
			// Processes queued window messages after binding, before the caller uses the view.
			Application.DoEvents();
			return grid;
		}

		[Fact]
		public void SelectTabShowsTheNamedPageOfANestedTabControl()
		{
			using (HDBaseForm form = new HDBaseForm())
			{
				TabControl tabs = new TabControl { Dock = DockStyle.Fill };
				tabs.TabPages.Add(new TabPage { Name = "tabpgGeneral" });
				tabs.TabPages.Add(new TabPage { Name = "tabpgOverVw" });
				Panel panel = new Panel { Dock = DockStyle.Fill };
				panel.Controls.Add(tabs);
				form.Controls.Add(panel);
				form.Show();

				// The tab control sits inside a panel, so SelectTab has to search nested controls;
				// it returns false when no page has the name.
				Assert.True(form.SelectTab("tabpgOverVw"));
				Assert.Equal("tabpgOverVw", tabs.SelectedTab.Name);
				Assert.False(form.SelectTab("tabpgMissing"));
			}
		}

		[Theory]
		[InlineData("WbsUID1#Level2", "WbsUID1", 2)]
		public void MultiLevelColumnNamesGiveTheirFieldAndLevel(string columnName, string field, int level)
		{
			// "WbsUID1#Level2" splits into the field WbsUID1 and the level 2.
			Assert.True(MultiLevelGroupUtil.IsMultiLevelColumnName(columnName));
			Assert.Equal(field, MultiLevelGroupUtil.GetParts(columnName).Item1);
			Assert.Equal(level, MultiLevelGroupUtil.GetParts(columnName).Item2);
		}

		[Theory]
		[InlineData("WbsUID1")]
		[InlineData("#Level2")]
		[InlineData("Code#LevelX")]
		public void OtherColumnNamesAreNotMultiLevel(string columnName)
		{
			// These are rejected in turn: a name with no level suffix, one with no field before
			// the suffix, and one with a non-numeric level.
			Assert.False(MultiLevelGroupUtil.IsMultiLevelColumnName(columnName));
		}

		[Fact]
		public void TheChosenDefaultFormIsKeptAndTheInitialOneStandsUntilThen()
		{
			// Clearing the stored value makes GetDefaultForm fall back to InitialDefaultForm.
			UserPreferences.SaveUserPreference("DefaultForm", null);
			Assert.Equal(DefaultFormPreference.InitialDefaultForm, DefaultFormPreference.GetDefaultForm());

			DefaultFormPreference.SetDefaultForm(DefaultForm.PayItemRegister);
			Assert.Equal(DefaultForm.PayItemRegister, DefaultFormPreference.GetDefaultForm());
			// Each option pairs an id with the name shown to the user.
			Assert.Contains(DefaultFormPreference.DefaultFormOptions, o => o.Id == DefaultForm.PayItemRegister && o.DisplayName == "Pay Item Register");
		}

		[Fact]
		public void GroupingByALevelledColumnGroupsByOneColumnPerLevel()
		{
			using (Form form = new Form())
			{
				GridViewEx view = CreateGrid(form).PrimaryView;
				// Only Code is answered, with two levels and Handled set; every other column is
				// left as it is.
				view.MultiLevelGroupColumn += (sender, e) =>
				{
					if (e.ColumnName == "Code")
					{
						e.NumberOfLevels = 2;
						e.Handled = true;
					}
				};
				// Supplies values for the generated columns: names ending in "1" get "L1", and the
				// rest get "L2-" plus the list row index.
				view.UnboundData += (sender, e) => e.Value = e.ColumnName.EndsWith("1") ? "L1" : "L2-" + e.RowIndex;

				// Grouping Code causes the split: Code itself ends up ungrouped (-1), and
				// Code#Level1 and Code#Level2 take group indexes 0 and 1.
				view.Columns["Code"].GroupIndex = 0;

				Assert.Equal(-1, view.Columns["Code"].GroupIndex);
				Assert.Equal(0, view.Columns["Code#Level1"].GroupIndex);
				Assert.Equal(1, view.Columns["Code#Level2"].GroupIndex);
				// List source row 2 reads "L2-2", which comes from the UnboundData handler.
				Assert.Equal("L2-2", view.GetListSourceRowCellValue(2, "Code#Level2"));
			}
		}
	}
}
