/*
 * Asks for a line of text in a modal dialog: Show builds an InputBox, shows it over the owner,
 * disposes it and returns an InputBoxResult whose Text is the entered line only when OK ended the
 * dialog.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// Asks the user for one line of text: a message, a text box (optionally masked) and OK and
	/// Cancel buttons.
	/// </summary>
	public class InputBox : Form
	{
		private readonly TextBox mTextBox;

		public InputBox(string message, string caption, string initialText, bool isPassword = false)
		{
			Text = caption ?? string.Empty;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(380, 120);

			Label label = new Label { Text = message ?? string.Empty, Left = 10, Top = 10, Width = 360, Height = 36 };
			// With isPassword the typed characters are masked; Show never asks for this, so a
			// masked box needs the constructor.
			mTextBox = new TextBox { Left = 10, Top = 50, Width = 360, Text = initialText ?? string.Empty, UseSystemPasswordChar = isPassword };
			Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 214, Top = 84, Width = 75 };
			Button cancel = new Button { Text = UIContent.ButtonCancelText ?? "Cancel", DialogResult = DialogResult.Cancel, Left = 295, Top = 84, Width = 75 };
			Controls.AddRange(new Control[] { label, mTextBox, ok, cancel });
			// Enter presses OK and Escape presses Cancel; each button's DialogResult closes the
			// modal dialog with that result.
			AcceptButton = ok;
			CancelButton = cancel;
		}

		public string InputText
		{
			get { return mTextBox.Text; }
			set { mTextBox.Text = value; }
		}

		public static InputBoxResult Show(IWin32Window owner, string message, string caption, string initialText)
		{
			using (InputBox box = new InputBox(message, caption, initialText))
			{
				return box.ShowResult(owner);
			}
		}

		internal InputBoxResult ShowResult(IWin32Window owner)
		{
			// Any other ending, including closing from the title bar, gives OK false and Text
			// null.
			bool ok = ShowDialog(owner) == DialogResult.OK;
			return new InputBoxResult { OK = ok, Text = ok ? InputText : null };
		}
	}
}
