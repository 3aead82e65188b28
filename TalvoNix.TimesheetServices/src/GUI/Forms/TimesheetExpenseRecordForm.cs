using System.Drawing;
using System.Windows.Forms;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// Designer base of the timesheet expense window (TimesheetExpenseRecordDialog): the kind of
	/// expense (ad hoc, cost item or account, resource), description, resource, seller, notes and
	/// three tags; below, a tab per tracking item and the costs of the expense on that item.
	/// </summary>
	public class TimesheetExpenseRecordForm : HDBaseForm
	{
		protected Label lblTimesheetNumber;
		protected RadioButton rbAdHoc;
		protected RadioButton rbCostItem;
		protected RadioButton rbResource;
		protected TextBoxEx txtDescription;
		protected LookUpEditEx lkupResource;
		protected Label lblResourceDescription;
		protected LookUpEditEx lkupSeller;
		protected TextBoxEx txtNotes;
		protected Label lblTag1;
		protected LookUpEditEx lkupTag1;
		protected Label lblTag2;
		protected LookUpEditEx lkupTag2;
		protected Label lblTag3;
		protected LookUpEditEx lkupTag3;
		protected TabControlEx tabItems;
		protected Label lblItemCodeDescription;
		protected GroupBox grpCosts;
		protected TimesheetExpenseDetailControl expenseControl;

		public TimesheetExpenseRecordForm()
		{
			Name = "TimesheetExpenseRecordForm";
			ClientSize = new Size(600, 620);

			Panel top = new Panel { Dock = DockStyle.Top, Height = 300 };
			lblTimesheetNumber = new Label { Name = "lblTimesheetNumber", Location = new Point(6, 8), AutoSize = true };
			rbAdHoc = new RadioButton { Name = "rbAdHoc", Text = "Ad hoc", Location = new Point(6, 30), AutoSize = true };
			rbCostItem = new RadioButton { Name = "rbCostItem", Text = "Cost item or account", Location = new Point(100, 30), AutoSize = true };
			rbResource = new RadioButton { Name = "rbResource", Text = "Resource", Location = new Point(280, 30), AutoSize = true };
			top.Controls.AddRange(new Control[] { lblTimesheetNumber, rbAdHoc, rbCostItem, rbResource });

			int y = 58;
			txtDescription = AddRow(top, "Description", new TextBoxEx { Name = "txtDescription" }, ref y);
			lkupResource = AddRow(top, "Resource", new LookUpEditEx { Name = "lkupResource" }, ref y);
			lblResourceDescription = new Label { Name = "lblResourceDescription", Location = new Point(110, y - 4), AutoSize = true };
			top.Controls.Add(lblResourceDescription);
			y += 18;
			lkupSeller = AddRow(top, "Seller", new LookUpEditEx { Name = "lkupSeller" }, ref y);
			lblTag1 = new Label { Name = "lblTag1", Text = "Tag 1" };
			lkupTag1 = AddRow(top, lblTag1, new LookUpEditEx { Name = "lkupTag1" }, ref y);
			lblTag2 = new Label { Name = "lblTag2", Text = "Tag 2" };
			lkupTag2 = AddRow(top, lblTag2, new LookUpEditEx { Name = "lkupTag2" }, ref y);
			lblTag3 = new Label { Name = "lblTag3", Text = "Tag 3" };
			lkupTag3 = AddRow(top, lblTag3, new LookUpEditEx { Name = "lkupTag3" }, ref y);
			txtNotes = new TextBoxEx { Name = "txtNotes", Multiline = true, Location = new Point(110, y), Size = new Size(470, 50) };
			top.Controls.Add(new Label { Text = "Notes", Location = new Point(6, y + 3), AutoSize = true });
			top.Controls.Add(txtNotes);

			tabItems = new TabControlEx { Name = "tabItems", Dock = DockStyle.Top, Height = 26 };
			lblItemCodeDescription = new Label { Name = "lblItemCodeDescription", Dock = DockStyle.Top, Height = 20 };
			grpCosts = new GroupBox { Name = "grpCosts", Text = "Costs", Dock = DockStyle.Fill };
			expenseControl = new TimesheetExpenseDetailControl { Name = "expenseControl", Dock = DockStyle.Fill };
			grpCosts.Controls.Add(expenseControl);

			Controls.Add(grpCosts);
			Controls.Add(lblItemCodeDescription);
			Controls.Add(tabItems);
			Controls.Add(top);
		}

		private static T AddRow<T>(Control parent, string caption, T editor, ref int y) where T : Control
		{
			return AddRow(parent, new Label { Text = caption }, editor, ref y);
		}

		private static T AddRow<T>(Control parent, Label label, T editor, ref int y) where T : Control
		{
			label.Location = new Point(6, y + 3);
			label.AutoSize = true;
			editor.Location = new Point(110, y);
			editor.Width = 470;
			parent.Controls.Add(label);
			parent.Controls.Add(editor);
			y += 28;
			return editor;
		}
	}
}
