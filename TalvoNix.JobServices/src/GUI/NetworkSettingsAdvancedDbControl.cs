/*
 * Lays out the database location page in code: four browse buttons at the top, then a caption and
 * text box for each of the server and local data folders, the server and local log folders, the
 * host and the instance, all in one scrolling column. The buttons and boxes are public fields and
 * no click handlers are attached here, so filling the boxes, reading them back and answering the
 * browse clicks all happen in the host.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TalvoNix.JobServices.GUI
{
	/// <summary>
	/// The advanced database page of the options dialog: database server, instance and the data and log folders.
	/// Its controls are read and filled by OptionsDialogEx.
	/// </summary>
	public class NetworkSettingsAdvancedDbControl : UserControl
	{
		public Button btnBrowseServerDataPath;
		public Button btnBrowseLocalDataPath;
		public Button btnBrowseServerLogPath;
		public Button btnBrowseLocalLogPath;
		public TextBox txtDatabaseServerDatabasesPath;
		public TextBox txtLocalDatabasesPath;
		public TextBox txtDatabaseServerDatabaseLogsPath;
		public TextBox txtLocalDatabaseLogsPath;
		public TextBox txtDbHost;
		public TextBox txtDbInstance;

		public NetworkSettingsAdvancedDbControl()
		{
			// AutoSize lets each button widen to fit its long caption; all four sit above the text
			// boxes rather than beside the box each one serves.
			btnBrowseServerDataPath = new Button { Name = "btnBrowseServerDataPath", Text = "Browse Server Data Path", AutoSize = true };
			btnBrowseLocalDataPath = new Button { Name = "btnBrowseLocalDataPath", Text = "Browse Local Data Path", AutoSize = true };
			btnBrowseServerLogPath = new Button { Name = "btnBrowseServerLogPath", Text = "Browse Server Log Path", AutoSize = true };
			btnBrowseLocalLogPath = new Button { Name = "btnBrowseLocalLogPath", Text = "Browse Local Log Path", AutoSize = true };
			// At 300 pixels wide plus the 8 pixel padding on each side, every box fits inside the
			// 460 pixel starting width without a horizontal scroll bar.
			txtDatabaseServerDatabasesPath = new TextBox { Name = "txtDatabaseServerDatabasesPath", Width = 300 };
			txtLocalDatabasesPath = new TextBox { Name = "txtLocalDatabasesPath", Width = 300 };
			txtDatabaseServerDatabaseLogsPath = new TextBox { Name = "txtDatabaseServerDatabaseLogsPath", Width = 300 };
			txtLocalDatabaseLogsPath = new TextBox { Name = "txtLocalDatabaseLogsPath", Width = 300 };
			txtDbHost = new TextBox { Name = "txtDbHost", Width = 300 };
			txtDbInstance = new TextBox { Name = "txtDbInstance", Width = 300 };
			// TopDown with WrapContents off keeps one column; AutoScroll adds a vertical scroll
			// bar once the sixteen children pass the 420 pixel height.
			FlowLayoutPanel layout = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true, Padding = new Padding(8) };
			layout.Controls.Add(btnBrowseServerDataPath);
			layout.Controls.Add(btnBrowseLocalDataPath);
			layout.Controls.Add(btnBrowseServerLogPath);
			layout.Controls.Add(btnBrowseLocalLogPath);
			// The captions are unnamed labels placed directly before their boxes, so only the
			// order of these Add calls ties a caption to its box; moving one call separates them.
			layout.Controls.Add(new Label { Text = "Database Server Databases Path:", AutoSize = true });
			layout.Controls.Add(txtDatabaseServerDatabasesPath);
			layout.Controls.Add(new Label { Text = "Local Databases Path:", AutoSize = true });
			layout.Controls.Add(txtLocalDatabasesPath);
			layout.Controls.Add(new Label { Text = "Database Server Database Logs Path:", AutoSize = true });
			layout.Controls.Add(txtDatabaseServerDatabaseLogsPath);
			layout.Controls.Add(new Label { Text = "Local Database Logs Path:", AutoSize = true });
			layout.Controls.Add(txtLocalDatabaseLogsPath);
			layout.Controls.Add(new Label { Text = "Db Host:", AutoSize = true });
			layout.Controls.Add(txtDbHost);
			layout.Controls.Add(new Label { Text = "Db Instance:", AutoSize = true });
			layout.Controls.Add(txtDbInstance);
			// The flow panel is docked to fill, so the 460 by 420 size below is only the starting
			// size and the column follows any size the host gives.
			Controls.Add(layout);
			Name = "NetworkSettingsAdvancedDbControl";
			Size = new Size(460, 420);
		}
	}
}
