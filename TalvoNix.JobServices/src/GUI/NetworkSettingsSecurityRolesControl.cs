/*
 * Builds the security roles page: a Use Roles check box, three browse buttons and three group-name
 * text boxes in one scrolling column. It also offers one method that turns the six group widgets
 * on or off together. Nothing here connects the check box to that method, so the host decides when
 * to call it, for example when the page loads or the check box changes.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TalvoNix.JobServices.GUI
{
	/// <summary>
	/// The security roles page of the options dialog: the directory groups of users, administrators and job deleters.
	/// Its controls are read and filled by OptionsDialogEx.
	/// </summary>
	public class NetworkSettingsSecurityRolesControl : UserControl
	{
		public CheckBox chkUseRoles;
		public Button btnBrowseUsers;
		public Button btnBrowseAdministrators;
		public Button btnBrowseDeleters;
		public TextBox txtUsersGroup;
		public TextBox txtAdminsGroup;
		public TextBox txtJobDeletersGroup;

		public NetworkSettingsSecurityRolesControl()
		{
			// Every control starts enabled, so the group widgets stay usable until
			// SetRoleSelectionEnabled is called with false.
			chkUseRoles = new CheckBox { Name = "chkUseRoles", Text = "Use Roles", AutoSize = true };
			btnBrowseUsers = new Button { Name = "btnBrowseUsers", Text = "Browse Users", AutoSize = true };
			btnBrowseAdministrators = new Button { Name = "btnBrowseAdministrators", Text = "Browse Administrators", AutoSize = true };
			btnBrowseDeleters = new Button { Name = "btnBrowseDeleters", Text = "Browse Deleters", AutoSize = true };
			txtUsersGroup = new TextBox { Name = "txtUsersGroup", Width = 300 };
			txtAdminsGroup = new TextBox { Name = "txtAdminsGroup", Width = 300 };
			txtJobDeletersGroup = new TextBox { Name = "txtJobDeletersGroup", Width = 300 };
			FlowLayoutPanel layout = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true, Padding = new Padding(8) };
			layout.Controls.Add(chkUseRoles);
			layout.Controls.Add(btnBrowseUsers);
			layout.Controls.Add(btnBrowseAdministrators);
			layout.Controls.Add(btnBrowseDeleters);
			layout.Controls.Add(new Label { Text = "Users Group:", AutoSize = true });
			layout.Controls.Add(txtUsersGroup);
			layout.Controls.Add(new Label { Text = "Admins Group:", AutoSize = true });
			layout.Controls.Add(txtAdminsGroup);
			layout.Controls.Add(new Label { Text = "Job Deleters Group:", AutoSize = true });
			layout.Controls.Add(txtJobDeletersGroup);
			Controls.Add(layout);
			Name = "NetworkSettingsSecurityRolesControl";
			Size = new Size(460, 420);
		}

		/// <summary>Lets the groups of the roles be chosen (when roles are used) or not.</summary>
		public void SetRoleSelectionEnabled(IWin32Window owner, bool enabled)
		{
			// Chained assignment gives all three boxes the same flag; chkUseRoles is left enabled
			// so roles can still be switched back on.
			txtUsersGroup.Enabled = txtAdminsGroup.Enabled = txtJobDeletersGroup.Enabled = enabled;
			// The browse buttons follow the same flag, so a group cannot be picked by browsing
			// while its box is disabled.
			btnBrowseUsers.Enabled = btnBrowseAdministrators.Enabled = btnBrowseDeleters.Enabled = enabled;
		}
	}
}
