using System.Drawing;
using System.Windows.Forms;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// Designer base of the approve timesheets window (ApproveTimesheetsDialog): a list of the
	/// timesheets (number, period start, period end) with OK and Cancel.
	/// </summary>
	public class ApproveTimesheetsForm : HDBaseForm
	{
		protected ListView lvTimesheets;
		protected Button btnOk;
		protected Button btnCancel;

		public ApproveTimesheetsForm()
		{
			Name = "ApproveTimesheetsForm";
			ClientSize = new Size(420, 300);

			lvTimesheets = new ListView { Name = "lvTimesheets", View = View.Details, FullRowSelect = true, Dock = DockStyle.Fill };
			lvTimesheets.Columns.Add("Timesheet", 100);
			lvTimesheets.Columns.Add("Period Start", 150);
			lvTimesheets.Columns.Add("Period End", 150);

			Panel buttons = new Panel { Dock = DockStyle.Bottom, Height = 40 };
			btnOk = new Button { Name = "btnOk", Text = "OK", DialogResult = DialogResult.OK, Size = new Size(75, 23), Location = new Point(250, 8), Anchor = AnchorStyles.Top | AnchorStyles.Right };
			btnCancel = new Button { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Size = new Size(75, 23), Location = new Point(335, 8), Anchor = AnchorStyles.Top | AnchorStyles.Right };
			buttons.Controls.AddRange(new Control[] { btnOk, btnCancel });

			Controls.Add(lvTimesheets);
			Controls.Add(buttons);
			AcceptButton = btnOk;
			CancelButton = btnCancel;
		}
	}
}
