using System;
using System.Drawing;
using System.Windows.Forms;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// What a confirmation offers: its buttons (Yes, No, Cancel, or OK alone; Yes and No when no
	/// button is named) and a "remember my choice" box (RememberChoice; AsDefault words it as
	/// "use as default").
	/// </summary>
	[Flags]
	public enum ConfirmationOptions
	{
		None = 0,
		Yes = 1,
		RememberChoice = 2,
		YesRemember = Yes | RememberChoice,
		CanCancel = 4,
		Ok = 8,
		No = 16,
		YesNoCancel = Yes | No | CanCancel,
		AsDefault = 32
	}

	/// <summary>
	/// The button the user pressed and whether the choice is to be remembered.
	/// </summary>
	public class ConfirmationResult
	{
		public ConfirmationCode mCode;
		public bool mRemember;
	}

	/// <summary>
	/// Asks the user to confirm, with the buttons the options name; the button of the default
	/// code has the focus and Escape cancels (or answers No). ConfirmationResult holds the answer.
	/// </summary>
	public class HDYesNoForm : Form
	{
		private readonly CheckBox mRemember;

		public HDYesNoForm(ConfirmationOptions options, ConfirmationCode defaultCode, string message, string caption = null)
		{
			ConfirmationResult = new ConfirmationResult { mCode = (options & ConfirmationOptions.CanCancel) != 0 ? ConfirmationCode.Cancel : defaultCode };
			Text = caption ?? UIContent.Attention;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			Width = 400;

			FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Padding = new Padding(6) };
			bool namedButton = (options & (ConfirmationOptions.Yes | ConfirmationOptions.No | ConfirmationOptions.CanCancel | ConfirmationOptions.Ok)) != 0;
			if ((options & ConfirmationOptions.CanCancel) != 0)
				CancelButton = AddButton(buttons, UIContent.ButtonCancelText, ConfirmationCode.Cancel, defaultCode);
			if ((options & ConfirmationOptions.No) != 0 || !namedButton)
			{
				Button no = AddButton(buttons, UIContent.ButtonNo, ConfirmationCode.No, defaultCode);
				if (CancelButton == null)
					CancelButton = no;
			}
			if ((options & ConfirmationOptions.Yes) != 0 || !namedButton)
				AddButton(buttons, UIContent.ButtonYes, (defaultCode & ConfirmationCode.UpgradeJob) != 0 ? ConfirmationCode.UpgradeJob : ConfirmationCode.Yes, defaultCode);
			if ((options & ConfirmationOptions.Ok) != 0)
				AddButton(buttons, UIContent.ButtonOkText, ConfirmationCode.Ok, defaultCode);

			mRemember = new CheckBox
			{
				Text = (options & ConfirmationOptions.AsDefault) != 0 ? UIContent.HDYesNoFormUseAsDefault : UIContent.HDYesNoFormRememberChoice,
				Visible = (options & ConfirmationOptions.RememberChoice) != 0,
				Dock = DockStyle.Bottom,
				Padding = new Padding(12, 0, 0, 0)
			};
			Label text = new Label { Text = message, Dock = DockStyle.Fill, Padding = new Padding(12), TextAlign = ContentAlignment.MiddleLeft };
			Controls.Add(text);
			Controls.Add(mRemember);
			Controls.Add(buttons);
			ClientSize = new Size(ClientSize.Width, Math.Max(120, TextRenderer.MeasureText(message ?? string.Empty, Font, new Size(360, 0), TextFormatFlags.WordBreak).Height + 100));
		}

		public ConfirmationResult ConfirmationResult { get; }

		private Button AddButton(FlowLayoutPanel buttons, string text, ConfirmationCode code, ConfirmationCode defaultCode)
		{
			Button button = new Button { Text = text, Tag = code };
			button.Click += (sender, e) =>
			{
				ConfirmationResult.mCode = code;
				ConfirmationResult.mRemember = mRemember.Checked;
				DialogResult = code == ConfirmationCode.Cancel ? DialogResult.Cancel : code == ConfirmationCode.No ? DialogResult.No : DialogResult.OK;
			};
			buttons.Controls.Add(button);
			if ((code & defaultCode) != 0 || buttons.Controls.Count == 1)
				AcceptButton = button;
			return button;
		}
	}
}
