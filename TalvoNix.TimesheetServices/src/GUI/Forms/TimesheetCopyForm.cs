using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// Designer base of the timesheet copy window (TimesheetCopyDialog): the period and foreman of
	/// the copy, and which parts of the timesheet are copied.
	/// </summary>
	public class TimesheetCopyForm : HDBaseForm
	{
		protected DateEdit datePeriodStart;
		protected DateEdit datePeriodEnd;
		protected LookUpEdit lkupForeman;
		protected CheckEdit chkTrackingCodes;
		protected CheckEdit chkQtyComplete;
		protected CheckEdit chkTrackingCodeNotes;
		protected CheckEdit chkEmployees;
		protected CheckEdit chkExpenses;
		protected CheckEdit chkTimesheetNotes;
		protected CheckEdit chkStatusNotes;
		protected CheckEdit chkTags;
		protected Button btnOk;
		protected Button btnCancel;

		public TimesheetCopyForm()
		{
			Name = "TimesheetCopyForm";
			ClientSize = new Size(380, 360);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;

			int y = 12;
			Controls.Add(new Label { Text = "Period start", Location = new Point(12, y + 3), AutoSize = true });
			datePeriodStart = new DateEdit { Name = "datePeriodStart", Location = new Point(130, y), Width = 230 };
			y += 28;
			Controls.Add(new Label { Text = "Period end", Location = new Point(12, y + 3), AutoSize = true });
			datePeriodEnd = new DateEdit { Name = "datePeriodEnd", Location = new Point(130, y), Width = 230 };
			y += 28;
			Controls.Add(new Label { Text = "Foreman", Location = new Point(12, y + 3), AutoSize = true });
			lkupForeman = new LookUpEdit { Name = "lkupForeman", Location = new Point(130, y), Width = 230 };
			Controls.AddRange(new Control[] { datePeriodStart, datePeriodEnd, lkupForeman });

			y += 36;
			chkTrackingCodes = AddCheck("chkTrackingCodes", "Tracking codes", ref y);
			chkQtyComplete = AddCheck("chkQtyComplete", "Quantities complete", ref y);
			chkTrackingCodeNotes = AddCheck("chkTrackingCodeNotes", "Tracking code notes", ref y);
			chkEmployees = AddCheck("chkEmployees", "Employees and machines", ref y);
			chkExpenses = AddCheck("chkExpenses", "Expenses", ref y);
			chkTimesheetNotes = AddCheck("chkTimesheetNotes", "Timesheet notes", ref y);
			chkStatusNotes = AddCheck("chkStatusNotes", "Status notes", ref y);
			chkTags = AddCheck("chkTags", "Tags", ref y);

			btnOk = new Button { Name = "btnOk", Text = "OK", DialogResult = DialogResult.OK, Size = new Size(75, 23), Location = new Point(204, y + 8) };
			btnCancel = new Button { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Size = new Size(75, 23), Location = new Point(285, y + 8) };
			Controls.AddRange(new Control[] { btnOk, btnCancel });
			AcceptButton = btnOk;
			CancelButton = btnCancel;
		}

		private CheckEdit AddCheck(string name, string text, ref int y)
		{
			CheckEdit check = new CheckEdit { Name = name, Text = text, Location = new Point(12, y), Width = 300 };
			Controls.Add(check);
			y += 26;
			return check;
		}
	}
}
