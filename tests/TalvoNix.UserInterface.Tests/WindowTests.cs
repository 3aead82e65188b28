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

		[Fact]
		public void ShiftRateNameFormOpensOnHDBaseFormWithItsDesignedLayout()
		{
			bool aboutToDispose = false;
			ShiftRateNameForm form = new ShiftRateNameForm();
			form.AboutToDispose += (sender, e) => aboutToDispose = true;
			form.Show();
			Application.DoEvents();

			Assert.IsAssignableFrom<HDBaseForm>(form);
			Assert.True(form.IsAlive);
			Assert.Equal("Shift Rate Name", form.Text);
			Control name = form.Controls.Find("txtName", true)[0];
			Control ok = form.Controls.Find("btnOK", true)[0];
			Assert.True(name.Visible && name.Width > 100);
			Assert.Same(ok, form.AcceptButton);
			Assert.True(ok.Top > name.Bottom);

			form.Dispose();
			Assert.True(aboutToDispose);
			Assert.True(form.IsHDDisposed);
			Assert.False(form.IsAlive);
		}

		private static TextBox FindTextBox(Control parent)
		{
			foreach (Control child in parent.Controls)
			{
				TextBox text = child as TextBox ?? FindTextBox(child);
				if (text != null)
					return text;
			}
			return null;
		}

		public class Row
		{
			public string Code { get; set; }
			public double Quantity { get; set; }
		}

		[Fact]
		public void GridShowsTheRowsOfItsListAndEditingACellChangesTheObject()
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
				Application.DoEvents();

				GridViewEx view = grid.PrimaryView;
				Assert.Equal(3, view.RowCount);
				Assert.Equal("B", view.GetRowCellValue(1, view.Columns["Code"]));

				view.FocusedRowHandle = 1;
				view.FocusedColumn = view.Columns["Quantity"];
				view.ShowEditor();
				// The user types into the cell's editor.
				TextBox editorText = FindTextBox(view.ActiveEditor);
				editorText.Text = "7.5";
				Assert.True(view.PostEditor());
				view.CloseEditor();

				Assert.Equal(7.5, rows[1].Quantity);
			}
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
				view.Columns["Quantity"].FilterInfo = filterInfo;

				Assert.Equal(2, view.RowCount);
				Assert.Equal("B", view.GetRowCellValue(0, view.Columns["Code"]));
				Assert.Equal(1.5, filterInfo.GetFirstFilterValue());
			}
		}
	}
}
