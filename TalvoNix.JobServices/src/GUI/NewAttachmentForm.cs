/*
 * Shows a small fixed-size dialog with a description box and a job-folder check box, and exposes
 * both values once it is closed with OK or Cancel.
 */
using System.Drawing;
using System.Windows.Forms;
using TalvoNix.UserInterface;

namespace TalvoNix.JobServices.GUI
{
	/// <summary>
	/// Asks for the description of new attachments and whether their files go to the job's
	/// attachment folder (when the job has one) or the shared one.
	/// </summary>
	public class NewAttachmentForm : Form
	{
		private readonly TextBox mDescription;
		private readonly CheckBox mJobFolder;

		public NewAttachmentForm(string description, bool jobAttachmentsAllowed)
		{
			Text = UIContent.Attention;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(400, 130);

			Label label = new Label { Text = "Description:", Left = 10, Top = 12, Width = 380 };
			// A null description leaves the box empty instead of failing.
			mDescription = new TextBox { Left = 10, Top = 34, Width = 380, Text = description ?? string.Empty };
			// When jobAttachmentsAllowed is false, the check box starts both disabled and
			// unchecked, so the user cannot choose the job's folder.
			mJobFolder = new CheckBox { Text = "Store in the job's attachment folder", Left = 10, Top = 62, Width = 380, Enabled = jobAttachmentsAllowed, Checked = jobAttachmentsAllowed };
			Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 234, Top = 94, Width = 75 };
			// Falls back to the literal Cancel when UIContent.ButtonCancelText is null.
			Button cancel = new Button { Text = UIContent.ButtonCancelText ?? "Cancel", DialogResult = DialogResult.Cancel, Left = 315, Top = 94, Width = 75 };
			Controls.AddRange(new Control[] { label, mDescription, mJobFolder, ok, cancel });
			// Enter and Esc press these buttons, which close the dialog with their DialogResult
			// values.
			AcceptButton = ok;
			CancelButton = cancel;
		}

		public string Description
		{
			get { return mDescription.Text; }
		}

		public bool JobFolder
		{
			// Requiring Enabled as well as Checked makes the result false whenever job attachments
			// were not allowed, for example a dialog built with false always returns false.
			get { return mJobFolder.Enabled && mJobFolder.Checked; }
		}
	}
}
