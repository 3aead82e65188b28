/*
 * Checks that a DataAccess Filter built in code, wrapped in ColumnFilterInfoEx and set on a grid
 * column, filters the rows shown. Quantity > 1.5 leaves rows B and C, and the filter info reports
 * 1.5 as its first value.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Xunit;

namespace TalvoNix.UserInterface.Tests
{
	public class WindowTests
	{
		public WindowTests()
		{
			TestEnvironment.Start();
		}

		public class Row
		{
			public string Code { get; set; }
			public double Quantity { get; set; }
		}

		[Fact]
		public void AColumnFilteredByAProgramFilterShowsOnlyTheRowsThatFit()
		{
			BindingList<Row> rows = new BindingList<Row>
			{
				new Row { Code = "A", Quantity = 1 },
				new Row { Code = "B", Quantity = 2 },
				new Row { Code = "C", Quantity = 3 }
			};
			using (Form form = new Form())
			{
				GridControlEx grid = new GridControlEx { Dock = DockStyle.Fill };
				form.Controls.Add(grid);
				form.Show();
				grid.SetDataSource(rows);
				GridViewEx view = grid.PrimaryView;

				TalvoNix.DataAccess.Filter filter = new TalvoNix.DataAccess.Filter();
				filter.AddCondition("Quantity", TalvoNix.DataAccess.Condition.OperatorType.GREATER_THAN, 1.5);
				ColumnFilterInfoEx filterInfo = new ColumnFilterInfoEx(filter);
				// No refresh call is made after assigning FilterInfo, so the assignment itself has
				// to apply the filter before RowCount is read.
				view.Columns["Quantity"].FilterInfo = filterInfo;

				Assert.Equal(2, view.RowCount);
				Assert.Equal("B", view.GetRowCellValue(0, view.Columns["Code"]));
				Assert.Equal(1.5, filterInfo.GetFirstFilterValue());
			}
		}
	}
}
