/*
 * Builds the account code page: a captioned group box followed by one separator text box, stacked
 * in a scrolling column.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TalvoNix.JobServices.GUI
{
	/// <summary>
	/// The account codes page of the options dialog.
	/// Its controls are read and filled by OptionsDialogEx.
	/// </summary>
	public class OptionsAccountsControl : UserControl
	{
		public GroupBox grpAccountCodeSettings;
		public TextBox txtAccountCodeSeparator;

		public OptionsAccountsControl()
		{
			// At 24 pixels high with no children, the group box acts as a section caption above
			// the separator box rather than a container.
			grpAccountCodeSettings = new GroupBox { Name = "grpAccountCodeSettings", Text = "Account Code Settings", Width = 400, Height = 24 };
			// No MaxLength is set, so text of any length can be typed; checking the separator
			// falls to the host.
			txtAccountCodeSeparator = new TextBox { Name = "txtAccountCodeSeparator", Width = 300 };
			FlowLayoutPanel layout = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true, Padding = new Padding(8) };
			layout.Controls.Add(grpAccountCodeSettings);
			layout.Controls.Add(new Label { Text = "Account Code Separator:", AutoSize = true });
			layout.Controls.Add(txtAccountCodeSeparator);
			Controls.Add(layout);
			Name = "OptionsAccountsControl";
			Size = new Size(460, 420);
		}
	}
}
