/*
 * Builds the attachments settings page in code: a browse button, two radio buttons, a labelled
 * path box and a panel holding a message label, stacked in one scrolling column.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TalvoNix.JobServices.GUI
{
	/// <summary>
	/// The attachments page of the options dialog.
	/// Its controls are read and filled by OptionsDialogEx.
	/// </summary>
	public class AttachmentSettingsControl : UserControl
	{
		public Button btnBrowseAttachments;
		public RadioButton rbAttachmentsEnabled;
		public RadioButton rbAttachmentsLinkOnly;
		public TextBox txtAttachmentsPath;
		public Panel pnlNetMsg;
		public Label lblNetMsg;

		public AttachmentSettingsControl()
		{
			btnBrowseAttachments = new Button { Name = "btnBrowseAttachments", Text = "Browse Attachments", AutoSize = true };
			rbAttachmentsEnabled = new RadioButton { Name = "rbAttachmentsEnabled", Text = "Attachments Enabled", AutoSize = true };
			rbAttachmentsLinkOnly = new RadioButton { Name = "rbAttachmentsLinkOnly", Text = "Attachments Link Only", AutoSize = true };
			txtAttachmentsPath = new TextBox { Name = "txtAttachmentsPath", Width = 300 };
			pnlNetMsg = new Panel { Name = "pnlNetMsg", AutoSize = true };
			lblNetMsg = new Label { Name = "lblNetMsg", AutoSize = true };
			// TopDown flow with WrapContents false keeps every control in a single column, and
			// AutoScroll adds a scroll bar when that column outgrows the page.
			FlowLayoutPanel layout = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true, Padding = new Padding(8) };
			layout.Controls.Add(btnBrowseAttachments);
			// Both radio buttons share one parent, so checking one clears the other.
			layout.Controls.Add(rbAttachmentsEnabled);
			layout.Controls.Add(rbAttachmentsLinkOnly);
			layout.Controls.Add(new Label { Text = "Attachments Path:", AutoSize = true });
			layout.Controls.Add(txtAttachmentsPath);
			layout.Controls.Add(pnlNetMsg);
			// The message label lives inside pnlNetMsg, so showing or hiding the panel also shows
			// or hides the message.
			pnlNetMsg.Controls.Add(lblNetMsg);
			Controls.Add(layout);
			Name = "AttachmentSettingsControl";
			Size = new Size(460, 420);
		}
	}
}
