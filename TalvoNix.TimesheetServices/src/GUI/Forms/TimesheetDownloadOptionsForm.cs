/*
 * Lays out a fixed-size dialog with three radio buttons that choose which timesheets to download,
 * a date editor beside the "Since" option, and OK and Cancel buttons. The controls are protected
 * fields, and SetControlEnabled toggles any of them. OK and Cancel carry their own DialogResult,
 * so either one closes a modal showing with that result.
 */
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// Designer base of the timesheet download options window (TimesheetDownloadOptionsDialog):
	/// download all timesheets, those published since the last download, or those since a date.
	/// </summary>
	public class TimesheetDownloadOptionsForm : HDBaseForm
	{
		protected RadioButton rbAll;
		protected RadioButton rbLastDownload;
		protected RadioButton rbSinceDate;
		protected DateEdit dateEdit1;
		protected Button btnOk;
		protected Button btnCancel;

		public TimesheetDownloadOptionsForm()
		{
			Name = "TimesheetDownloadOptionsForm";
			ClientSize = new Size(320, 150);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;

			rbAll = new RadioButton { Name = "rbAll", Text = "All timesheets", Location = new Point(12, 12), AutoSize = true };
			rbLastDownload = new RadioButton { Name = "rbLastDownload", Text = "Since the last download", Location = new Point(12, 38), AutoSize = true };
			rbSinceDate = new RadioButton { Name = "rbSinceDate", Text = "Since", Location = new Point(12, 64), AutoSize = true };
			// Placed at x 90, y 62 so it sits on the row of rbSinceDate (y 64), right of its
			// "Since" caption.
			dateEdit1 = new DateEdit { Name = "dateEdit1", Location = new Point(90, 62), Width = 200 };
			btnOk = new Button { Name = "btnOk", Text = "OK", DialogResult = DialogResult.OK, Size = new Size(75, 23), Location = new Point(150, 110) };
			btnCancel = new Button { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Size = new Size(75, 23), Location = new Point(233, 110) };

			// All three radio buttons share the form as their container, so checking one unchecks
			// the other two.
			Controls.AddRange(new Control[] { rbAll, rbLastDownload, rbSinceDate, dateEdit1, btnOk, btnCancel });
			// Enter then acts as OK and Escape as Cancel.
			AcceptButton = btnOk;
			CancelButton = btnCancel;
		}

		/// <summary>
		/// Enables or disables a control of the window.
		/// </summary>
		protected void SetControlEnabled(Control control, bool enabled)
		{
			control.Enabled = enabled;
		}
	}
}
