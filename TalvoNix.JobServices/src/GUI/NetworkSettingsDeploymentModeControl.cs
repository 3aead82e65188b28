using System.Drawing;
using System.Windows.Forms;

namespace TalvoNix.JobServices.GUI
{
	/// <summary>
	/// The deployment mode page of the options dialog: standalone or network, and the server address.
	/// Its controls are read and filled by OptionsDialogEx.
	/// </summary>
	public class NetworkSettingsDeploymentModeControl : UserControl
	{
		public RadioButton rdbStandalone;
		public RadioButton rdbNetwork;
		public TextBox txtAddress;

		public NetworkSettingsDeploymentModeControl()
		{
			rdbStandalone = new RadioButton { Name = "rdbStandalone", Text = "Standalone", AutoSize = true };
			rdbNetwork = new RadioButton { Name = "rdbNetwork", Text = "Network", AutoSize = true };
			txtAddress = new TextBox { Name = "txtAddress", Width = 300 };
			FlowLayoutPanel layout = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true, Padding = new Padding(8) };
			layout.Controls.Add(rdbStandalone);
			layout.Controls.Add(rdbNetwork);
			layout.Controls.Add(new Label { Text = "Address:", AutoSize = true });
			layout.Controls.Add(txtAddress);
			Controls.Add(layout);
			Name = "NetworkSettingsDeploymentModeControl";
			Size = new Size(460, 420);
		}
	}
}
