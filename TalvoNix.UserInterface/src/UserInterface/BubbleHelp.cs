using System;
using System.Drawing;
using System.Windows.Forms;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// A small note shown next to a control (or over the active main window) to explain what just
	/// happened. Each note has a key; when the user ticked "Don't show this again" for that key,
	/// the note is not shown again (the BubbleHelp returned stays hidden). With autoHide the note
	/// closes when it loses the focus.
	/// </summary>
	public class BubbleHelp : Form
	{
		private const string NeverShowPrefix = "BubbleHelp.";

		private readonly string mKey;
		private readonly CheckBox mNeverShowAgain;

		private BubbleHelp(string key, string message, bool autoHide, bool allowNeverShowAgain)
		{
			mKey = key;
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.Manual;
			BackColor = SystemColors.Info;
			ForeColor = SystemColors.InfoText;
			Text = UIContent.Attention;
			Label text = new Label { Text = message, AutoSize = true, MaximumSize = new Size(320, 0), Location = new Point(8, 8) };
			Controls.Add(text);
			mNeverShowAgain = new CheckBox { Text = UIContent.BubbleHelpNeverShowAgain, AutoSize = true, Visible = allowNeverShowAgain && key != null };
			Button close = new Button { Text = UIContent.ButtonOkText, AutoSize = true };
			close.Click += (sender, e) => Close();
			Controls.Add(mNeverShowAgain);
			Controls.Add(close);
			int top = text.PreferredSize.Height + 16;
			mNeverShowAgain.Location = new Point(8, top);
			close.Location = new Point(Math.Max(text.PreferredSize.Width, 160) - 60, mNeverShowAgain.Visible ? top + 24 : top);
			ClientSize = new Size(Math.Max(text.PreferredSize.Width, 160) + 16, close.Bottom + 8);
			AcceptButton = close;
			if (autoHide)
				Deactivate += (sender, e) => Close();
		}

		public static BubbleHelp Show(string key, string message, Control anchor = null, bool autoHide = false, bool allowNeverShowAgain = true)
		{
			BubbleHelp bubble = new BubbleHelp(key, message, autoHide, allowNeverShowAgain);
			if (key != null && UserPreferences.GetUserResponse(NeverShowPrefix + key).Length > 0)
				return bubble;
			Control owner = anchor ?? GuiThreadInvoker.ActiveMainDialog;
			if (owner != null && owner.IsHandleCreated)
			{
				Rectangle bounds = owner.RectangleToScreen(owner.ClientRectangle);
				bubble.Location = new Point(bounds.Left + Math.Min(20, bounds.Width / 2), bounds.Top + Math.Min(20, bounds.Height / 2));
				bubble.Show(owner.FindForm());
			}
			else
			{
				bubble.StartPosition = FormStartPosition.CenterScreen;
				bubble.Show();
			}
			return bubble;
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			if (mKey != null && mNeverShowAgain.Checked)
				UserPreferences.SaveUserResponse(NeverShowPrefix + mKey, true);
			base.OnFormClosed(e);
		}
	}
}
