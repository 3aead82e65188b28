/*
 * Main window: lists attached databases per server with a checkbox and a status column, and
 * detaches the checked ones one at a time on the UI thread. Each row's Tag holds its ServerInfo,
 * and its sub-items are host, database name and status at indices 0, 1 and 2, which the detach
 * loop and the tooltips rely on. While a run is going, the Detach button serves as Cancel. The
 * static HandleException is also used by code outside the form to report errors.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;


namespace TalvoNix.DetachUtility
{
	public class DetachForm : System.Windows.Forms.Form
	{
		private const string LogFileName = "DetachUtilityErrors.log";

		/// <summary>
		/// Set by a Cancel click during a detach run and checked before each remaining database.
		/// </summary>
		private bool mCancel;

		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.ListView lvwDatabases;
		private System.Windows.Forms.Button btnToggle;
		private System.Windows.Forms.Button btnDetach;
		private System.Windows.Forms.Button btnExit;
		private System.Windows.Forms.Button btnRefresh;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.ColumnHeader columnHeader1;

		public DetachForm()
		{
			try
			{
				InitializeComponent();
				ServerInfo[] servers = Config.Servers;
				if (1 == servers.Length)
					this.Text = string.Format("{0} - {1} - {2}", this.Text, servers[0].DatabaseHost, servers[0].IsWindowsAuthentication ? "Windows Authentication" : servers[0].DatabaseUser);
				// Fills the list at construction by reusing the Refresh handler.
				btnRefresh_Click(null, null);
			}
			catch (Exception ex)
			{
				HandleException(ex);
			}
		}

		private void btnExit_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		private void btnRefresh_Click(object sender, EventArgs e)
		{
			this.lvwDatabases.Items.Clear();
			this.lvwDatabases.BeginUpdate();
			try
			{
				foreach (ServerInfo server in Config.Servers)
				{
					foreach (DatabaseInfo db in DatabaseTools.GetAttachedDatabases(server, !CommandLineHelp.IsAllDatabases))
					{
						ListViewItem item = this.lvwDatabases.Items.Add(server.DatabaseHost);
						item.Tag = server;

						item.SubItems.Add(db.DatabaseName);
						item.SubItems.Add("Attached");
						item.Checked = true;
						// Non-job databases are shown in bold; they are listed only when -A is
						// given.
						if (!db.IsJobDatabase)
							item.Font = new Font(item.Font, FontStyle.Bold);
						item.ToolTipText = GetToolTip(item);
					}
				}
			}
			finally
			{
				this.lvwDatabases.EndUpdate();
			}
			if (0 == this.lvwDatabases.Items.Count)
				MessageBox.Show(this, "No databases are attached.", "No Databases Attached", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		internal static void HandleException(Exception ex)
		{
			// With -S no message box appears; with -L the full exception text is appended to the
			// log file, whose path is relative to the current working directory.
			if (!CommandLineHelp.IsSilent)
				MessageBox.Show(null, ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			if (CommandLineHelp.IsLog)
				using (StreamWriter writer = new StreamWriter(LogFileName, true))
				{
					writer.WriteLine(ex.ToString());
				}
		}


		private void btnToggle_Click(object sender, EventArgs e)
		{
			// If anything is checked, everything is unchecked; otherwise everything is checked.
			// Example: with 2 of 5 checked, 0 are left checked.
			bool selectNone = 0 < this.lvwDatabases.CheckedItems.Count;

			this.lvwDatabases.BeginUpdate();
			try
			{
				foreach (ListViewItem item in this.lvwDatabases.Items)
					item.Checked = !selectNone;
			}
			finally
			{
				this.lvwDatabases.EndUpdate();
			}
		}

		private void btnDetach_Click(object sender, EventArgs e)
		{
			// The button text shows whether a run is in progress; a click during a run only sets
			// the flag that the loop checks.
			if ("Cancel" == this.btnDetach.Text)
			{
				this.mCancel = true;
				return;
			}

			if (0 == this.lvwDatabases.CheckedItems.Count)
				return;

			if (DialogResult.No == MessageBox.Show(this, "Are you sure you want to detach the selected databases?", "Confirm Detach", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2))
				return;

			this.mCancel = false;
			this.Refresh();

			string detachText = this.btnDetach.Text;
			this.btnDetach.Text = "Cancel";
			try
			{
				// Only Detach (now Cancel) and Exit stay enabled, so the list and its checkboxes
				// cannot change during the run.
				foreach (Control control in this.Controls)
					if (control != this.btnDetach && control != this.btnExit)
						control.Enabled = false;
				foreach (ListViewItem item in this.lvwDatabases.CheckedItems)
				{
					item.SubItems[2].Text = "Queued";
					item.ToolTipText = GetToolTip(item);
				}

				foreach (ListViewItem item in this.lvwDatabases.CheckedItems)
				{
					if (this.mCancel)
					{
						item.SubItems[2].Text = "Cancelled";
						item.ToolTipText = GetToolTip(item);
					}
					else
					{
						ServerInfo server = item.Tag as ServerInfo;
						if (server != null)
						{
							this.lvwDatabases.EnsureVisible(item.Index);
							item.SubItems[2].Text = "Processing";
							item.ToolTipText = GetToolTip(item);
							item.SubItems[2].Text = DatabaseTools.DetachDatabase(server, item.SubItems[1].Text);
							item.ToolTipText = GetToolTip(item);
						}
						// Pumps pending messages so the updated row repaints and a Cancel click is
						// handled before the next database.
						Application.DoEvents();
					}
				}
			}
			finally
			{
				// Restores the controls and the button text even when a detach throws.
				foreach (Control control in this.Controls)
					if (control != this.btnDetach && control != this.btnExit)
						control.Enabled = true;
				this.btnDetach.Text = detachText;
			}
		}

		private string GetToolTip(ListViewItem item)
		{
			return string.Format("{0}: {1} -- {2}", item.SubItems[0].Text, item.SubItems[1].Text, item.SubItems[2].Text);
		}


		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
					components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DetachForm));
			this.lvwDatabases = new System.Windows.Forms.ListView();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.btnToggle = new System.Windows.Forms.Button();
			this.btnDetach = new System.Windows.Forms.Button();
			this.btnExit = new System.Windows.Forms.Button();
			this.btnRefresh = new System.Windows.Forms.Button();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.SuspendLayout();
			// 
			// lvwDatabases
			// 
			resources.ApplyResources(this.lvwDatabases, "lvwDatabases");
			this.lvwDatabases.CheckBoxes = true;
			this.lvwDatabases.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
				this.columnHeader1,
				this.columnHeader2,
				this.columnHeader3});
			this.lvwDatabases.MultiSelect = false;
			this.lvwDatabases.Name = "lvwDatabases";
			this.lvwDatabases.ShowItemToolTips = true;
			this.lvwDatabases.UseCompatibleStateImageBehavior = false;
			this.lvwDatabases.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader2
			// 
			resources.ApplyResources(this.columnHeader2, "columnHeader2");
			// 
			// columnHeader3
			// 
			resources.ApplyResources(this.columnHeader3, "columnHeader3");
			// 
			// btnToggle
			// 
			resources.ApplyResources(this.btnToggle, "btnToggle");
			this.btnToggle.Name = "btnToggle";
			this.btnToggle.UseVisualStyleBackColor = true;
			this.btnToggle.Click += new System.EventHandler(this.btnToggle_Click);
			// 
			// btnDetach
			// 
			resources.ApplyResources(this.btnDetach, "btnDetach");
			this.btnDetach.Name = "btnDetach";
			this.btnDetach.UseVisualStyleBackColor = true;
			this.btnDetach.Click += new System.EventHandler(this.btnDetach_Click);
			// 
			// btnExit
			// 
			resources.ApplyResources(this.btnExit, "btnExit");
			this.btnExit.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnExit.Name = "btnExit";
			this.btnExit.UseVisualStyleBackColor = true;
			this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
			// 
			// btnRefresh
			// 
			resources.ApplyResources(this.btnRefresh, "btnRefresh");
			this.btnRefresh.Name = "btnRefresh";
			this.btnRefresh.UseVisualStyleBackColor = true;
			this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
			// 
			// columnHeader1
			// 
			resources.ApplyResources(this.columnHeader1, "columnHeader1");
			// 
			// DetachForm
			// 
			this.AcceptButton = this.btnDetach;
			resources.ApplyResources(this, "$this");
			this.CancelButton = this.btnExit;
			this.Controls.Add(this.btnExit);
			this.Controls.Add(this.btnDetach);
			this.Controls.Add(this.btnRefresh);
			this.Controls.Add(this.btnToggle);
			this.Controls.Add(this.lvwDatabases);
			this.Name = "DetachForm";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.ResumeLayout(false);
		}
	}
}
