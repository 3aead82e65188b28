using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// Designer base of the timesheet filter window (TimesheetJobFilterDialog): the last N days or
	/// a date range, the maximum number of timesheets, the jobs (checked list of code and
	/// description) and whether the filter is saved as the default.
	/// </summary>
	public class TimesheetJobFilterForm : HDBaseForm
	{
		protected RadioButton rbShowLast;
		protected TextBox txtLastDays;
		protected RadioButton rbShowDateRange;
		protected DateEdit deStart;
		protected DateEdit deEnd;
		protected TextBox txtMaxNumTimesheets;
		protected ListView lvJobs;
		protected CheckBox chkSaveDefault;
		protected Button btnOk;
		protected Button btnCancel;

		public TimesheetJobFilterForm()
		{
			Name = "TimesheetJobFilterForm";
			ClientSize = new Size(440, 420);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;

			rbShowLast = new RadioButton { Name = "rbShowLast", Text = "Show the last", Location = new Point(12, 12), AutoSize = true };
			txtLastDays = new TextBox { Name = "txtLastDays", Location = new Point(140, 10), Width = 60 };
			Label days = new Label { Text = "days", Location = new Point(206, 14), AutoSize = true };
			rbShowDateRange = new RadioButton { Name = "rbShowDateRange", Text = "Show from", Location = new Point(12, 40), AutoSize = true };
			deStart = new DateEdit { Name = "deStart", Location = new Point(140, 38), Width = 120 };
			Label to = new Label { Text = "to", Location = new Point(266, 42), AutoSize = true };
			deEnd = new DateEdit { Name = "deEnd", Location = new Point(290, 38), Width = 120 };
			Label max = new Label { Text = "Maximum number of timesheets", Location = new Point(12, 72), AutoSize = true };
			txtMaxNumTimesheets = new TextBox { Name = "txtMaxNumTimesheets", Location = new Point(220, 68), Width = 80 };

			lvJobs = new ListView { Name = "lvJobs", View = View.Details, CheckBoxes = true, FullRowSelect = true, Location = new Point(12, 100), Size = new Size(416, 240) };
			lvJobs.Columns.Add("Job", 120);
			lvJobs.Columns.Add("Description", 280);

			chkSaveDefault = new CheckBox { Name = "chkSaveDefault", Text = "Save as default", Location = new Point(12, 350), AutoSize = true };
			btnOk = new Button { Name = "btnOk", Text = "OK", DialogResult = DialogResult.OK, Size = new Size(75, 23), Location = new Point(272, 385) };
			btnCancel = new Button { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Size = new Size(75, 23), Location = new Point(353, 385) };

			Controls.AddRange(new Control[] { rbShowLast, txtLastDays, days, rbShowDateRange, deStart, to, deEnd, max, txtMaxNumTimesheets, lvJobs, chkSaveDefault, btnOk, btnCancel });
			AcceptButton = btnOk;
			CancelButton = btnCancel;
		}
	}
}
