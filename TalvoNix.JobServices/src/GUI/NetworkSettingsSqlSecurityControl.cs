/*
 * Lays out the SQL Server sign-in page in one scrolling column: two radio buttons choosing Windows
 * authentication or a SQL login, then the login name and password boxes.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TalvoNix.JobServices.GUI
{
	/// <summary>
	/// The SQL Server security page of the options dialog: Windows authentication or a SQL login.
	/// Its controls are read and filled by OptionsDialogEx.
	/// </summary>
	public class NetworkSettingsSqlSecurityControl : UserControl
	{
		public RadioButton rbWindowsAuthentication;
		public RadioButton rbSQLLogin;
		public TextBox txtLoginName;
		public TextBox txtLoginPassword;

		public NetworkSettingsSqlSecurityControl()
		{
			// Both radio buttons share the flow panel as their parent, so checking one clears the
			// other; neither is checked at start.
			rbWindowsAuthentication = new RadioButton { Name = "rbWindowsAuthentication", Text = "Windows Authentication", AutoSize = true };
			rbSQLLogin = new RadioButton { Name = "rbSQLLogin", Text = "SQL Login", AutoSize = true };
			// Neither box is disabled when Windows authentication is chosen; any enabling that
			// follows the choice is left to the host.
			txtLoginName = new TextBox { Name = "txtLoginName", Width = 300 };
			txtLoginPassword = new TextBox { Name = "txtLoginPassword", Width = 300 };
			FlowLayoutPanel layout = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true, Padding = new Padding(8) };
			layout.Controls.Add(rbWindowsAuthentication);
			layout.Controls.Add(rbSQLLogin);
			layout.Controls.Add(new Label { Text = "Login Name:", AutoSize = true });
			layout.Controls.Add(txtLoginName);
			layout.Controls.Add(new Label { Text = "Login Password:", AutoSize = true });
			layout.Controls.Add(txtLoginPassword);
			Controls.Add(layout);
			Name = "NetworkSettingsSqlSecurityControl";
			Size = new Size(460, 420);
		}
	}
}
