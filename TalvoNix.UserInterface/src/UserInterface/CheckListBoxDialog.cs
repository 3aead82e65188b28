using System.Drawing;
using System.Windows.Forms;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// Asks which of a list of items (jobs, snapshots) an action applies to: a message
	/// (lblMessage), the items with check boxes (chkListJob) and OK/Cancel. As a save prompt
	/// (isSavePrompt) it also has a No button, which closes with DialogResult.No.
	/// </summary>
	public class CheckListBoxDialog : Form
	{
		public Label lblMessage;
		public CheckedListBox chkListJob;

		public CheckListBoxDialog(bool isSavePrompt, string title)
		{
			Text = title;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(380, 300);

			lblMessage = new Label { Name = "lblMessage", Dock = DockStyle.Top, Height = 48, Padding = new Padding(8) };
			chkListJob = new CheckedListBox { Name = "chkListJob", Dock = DockStyle.Fill, CheckOnClick = true };
			FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Padding = new Padding(6) };
			Button cancel = new Button { Text = UIContent.ButtonCancelText, DialogResult = DialogResult.Cancel };
			buttons.Controls.Add(cancel);
			if (isSavePrompt)
				buttons.Controls.Add(new Button { Text = UIContent.ButtonNo, DialogResult = DialogResult.No });
			Button ok = new Button { Text = isSavePrompt ? UIContent.ButtonYes : UIContent.ButtonOkText, DialogResult = DialogResult.OK };
			buttons.Controls.Add(ok);
			Controls.Add(chkListJob);
			Controls.Add(lblMessage);
			Controls.Add(buttons);
			AcceptButton = ok;
			CancelButton = cancel;
		}

		/// <summary>
		/// Checks every item.
		/// </summary>
		public void SelectAll()
		{
			for (int i = 0; i < chkListJob.Items.Count; i++)
				chkListJob.SetItemChecked(i, true);
		}
	}

	/// <summary>
	/// Asks for the WBS level (a whole number) to filter on: txtLevel and OK/Cancel.
	/// </summary>
	public class WbsLevelFilterForm : Form
	{
		public TextBox txtLevel;

		public WbsLevelFilterForm()
		{
			Text = UIContent.WbsLevelFilterFormTitle;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(260, 90);
			Label label = new Label { Text = UIContent.WbsLevelFilterFormLevel, Location = new Point(12, 15), AutoSize = true };
			txtLevel = new TextBox { Name = "txtLevel", Location = new Point(120, 12), Width = 128 };
			Button ok = new Button { Text = UIContent.ButtonOkText, DialogResult = DialogResult.OK, Location = new Point(92, 52) };
			Button cancel = new Button { Text = UIContent.ButtonCancelText, DialogResult = DialogResult.Cancel, Location = new Point(173, 52) };
			Controls.AddRange(new Control[] { label, txtLevel, ok, cancel });
			AcceptButton = ok;
			CancelButton = cancel;
		}
	}
}
