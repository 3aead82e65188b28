/*
 * Builds a fixed-size warning dialog in code, with two message labels and OK and Cancel buttons
 * that set the dialog result. A hidden read-only details box is shown or hidden by a Details
 * button, which also resizes the window.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// A warning with two lines of message and a details text the user can show; OK goes on,
	/// Cancel stops.
	/// </summary>
	public class DetailedInformationForm : Form
	{
		private readonly TextBox mDetails;

		public DetailedInformationForm(string caption, string message1, string message2, string details)
		{
			Text = caption ?? string.Empty;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(420, 150);

			Label first = new Label { Text = message1 ?? string.Empty, Left = 10, Top = 10, Width = 400, Height = 40 };
			Label second = new Label { Text = message2 ?? string.Empty, Left = 10, Top = 54, Width = 400, Height = 40 };
			// Top 150 puts the box just below the compact client area, which is 150 pixels high,
			// so it stays out of view until the window grows.
			mDetails = new TextBox { Text = details ?? string.Empty, Left = 10, Top = 150, Width = 400, Height = 100, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Visible = false };
			Button showDetails = new Button { Text = "Details >>", Left = 10, Top = 110, Width = 90 };
			showDetails.Click += (sender, e) =>
			{
				mDetails.Visible = !mDetails.Visible;
				// 260 is 150 plus the box's 100-pixel height plus a 10-pixel bottom margin,
				// matching the 10-pixel left margin.
				ClientSize = new Size(420, mDetails.Visible ? 260 : 150);
			};
			Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 254, Top = 110, Width = 75 };
			// The literal is used only when the shared caption is null.
			Button cancel = new Button { Text = UIContent.ButtonCancelText ?? "Cancel", DialogResult = DialogResult.Cancel, Left = 335, Top = 110, Width = 75 };
			Controls.AddRange(new Control[] { first, second, showDetails, ok, cancel, mDetails });
			AcceptButton = ok;
			CancelButton = cancel;
		}
	}
}
