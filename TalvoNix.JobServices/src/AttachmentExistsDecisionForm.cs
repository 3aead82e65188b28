/*
 * Builds a fixed-size choice dialog in code and reports the user's choice through properties that
 * the caller reads after the dialog closes. Replacing the existing file is preselected, and the
 * text box starts with the current file name. OK and Cancel close the dialog through their
 * DialogResult values. Rename is true only when its option is checked and the new name is not
 * blank.
 */
using System.Drawing;
using System.Windows.Forms;
using TalvoNix.UserInterface;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// A file of the same name is attached already: the user uses the existing attachment
	/// (its file is overwritten), or renames the new file, or cancels.
	/// </summary>
	public class AttachmentExistsDecisionForm : Form
	{
		private readonly RadioButton mUseExisting;
		private readonly RadioButton mRename;
		private readonly TextBox mNewFileName;

		public AttachmentExistsDecisionForm(string fileName)
		{
			Text = UIContent.Attention;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(400, 160);

			// A null fileName shows as '' because string concatenation treats null as empty.
			Label label = new Label { Text = "'" + fileName + "' is attached already.", Left = 10, Top = 10, Width = 380 };
			mUseExisting = new RadioButton { Text = "Replace the file of the existing attachment", Left = 10, Top = 36, Width = 380, Checked = true };
			mRename = new RadioButton { Text = "Attach under a new name:", Left = 10, Top = 60, Width = 380 };
			mNewFileName = new TextBox { Left = 28, Top = 86, Width = 362, Text = fileName ?? string.Empty };
			Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 234, Top = 124, Width = 75 };
			Button cancel = new Button { Text = UIContent.ButtonCancelText ?? "Cancel", DialogResult = DialogResult.Cancel, Left = 315, Top = 124, Width = 75 };
			Controls.AddRange(new Control[] { label, mUseExisting, mRename, mNewFileName, ok, cancel });
			// Enter presses OK and Escape presses Cancel.
			AcceptButton = ok;
			CancelButton = cancel;
		}

		public string NewFileName
		{
			get { return mNewFileName.Text; }
			set { mNewFileName.Text = value; }
		}

		public bool UseExisting
		{
			get { return mUseExisting.Checked; }
		}

		public bool Rename
		{
			// Both options sit in the same container, so they exclude each other. If Rename is
			// checked with a blank name, both UseExisting and Rename read false, and the caller
			// has to handle that case.
			get { return mRename.Checked && !string.IsNullOrWhiteSpace(mNewFileName.Text); }
		}
	}
}
