namespace TalvoNix.UserInterface {
	partial class PublishedCostItemRegisterForm {
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.tabControl1 = new TalvoNix.UserInterface.TabControlEx();
			this.tabPageCostItems = new TalvoNix.UserInterface.TabPageEx();
			this.gridPublishedCostItems = new TalvoNix.UserInterface.GridControlEx();
			this.tabPageAccounts = new TalvoNix.UserInterface.TabPageEx();
			this.gridPublishedAccounts = new TalvoNix.UserInterface.GridControlEx();
			this.pnlTop = new System.Windows.Forms.Panel();
			this.label1 = new System.Windows.Forms.Label();
			this.cboPublishedJob = new DevExpress.XtraEditors.ComboBoxEdit();
			this.pnlButtons = new System.Windows.Forms.Panel();
			this.btnOk = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.tabControl1.SuspendLayout();
			this.tabPageCostItems.SuspendLayout();
			this.tabPageAccounts.SuspendLayout();
			this.pnlTop.SuspendLayout();
			this.pnlButtons.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl1
			// 
			this.tabControl1.TabPages.Add(this.tabPageCostItems);
			this.tabControl1.TabPages.Add(this.tabPageAccounts);
			this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.TabIndex = 0;
			// 
			// tabPageCostItems
			// 
			this.tabPageCostItems.Controls.Add(this.gridPublishedCostItems);
			this.tabPageCostItems.Name = "tabPageCostItems";
			this.tabPageCostItems.Text = "Cost Items";
			// 
			// gridPublishedCostItems
			// 
			this.gridPublishedCostItems.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gridPublishedCostItems.Name = "gridPublishedCostItems";
			this.gridPublishedCostItems.TabIndex = 1;
			// 
			// tabPageAccounts
			// 
			this.tabPageAccounts.Controls.Add(this.gridPublishedAccounts);
			this.tabPageAccounts.Name = "tabPageAccounts";
			this.tabPageAccounts.Text = "Accounts";
			// 
			// gridPublishedAccounts
			// 
			this.gridPublishedAccounts.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gridPublishedAccounts.Name = "gridPublishedAccounts";
			this.gridPublishedAccounts.TabIndex = 2;
			// 
			// pnlTop
			// 
			this.pnlTop.Controls.Add(this.label1);
			this.pnlTop.Controls.Add(this.cboPublishedJob);
			this.pnlTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlTop.Name = "pnlTop";
			this.pnlTop.Size = new System.Drawing.Size(700, 36);
			this.pnlTop.TabIndex = 3;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 12);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(80, 13);
			this.label1.TabIndex = 4;
			this.label1.Text = "Published job:";
			// 
			// cboPublishedJob
			// 
			this.cboPublishedJob.Location = new System.Drawing.Point(100, 9);
			this.cboPublishedJob.Name = "cboPublishedJob";
			this.cboPublishedJob.Size = new System.Drawing.Size(300, 20);
			this.cboPublishedJob.TabIndex = 5;
			// 
			// pnlButtons
			// 
			this.pnlButtons.Controls.Add(this.btnOk);
			this.pnlButtons.Controls.Add(this.btnCancel);
			this.pnlButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlButtons.Visible = false;
			this.pnlButtons.Name = "pnlButtons";
			this.pnlButtons.Size = new System.Drawing.Size(700, 40);
			this.pnlButtons.TabIndex = 6;
			// 
			// btnOk
			// 
			this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOk.Location = new System.Drawing.Point(526, 9);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(75, 23);
			this.btnOk.TabIndex = 7;
			this.btnOk.Text = "OK";
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(607, 9);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 8;
			this.btnCancel.Text = "Cancel";
			// 
			// PublishedCostItemRegisterForm
			// 
			this.ClientSize = new System.Drawing.Size(700, 450);
			this.Controls.Add(this.tabControl1);
			this.Controls.Add(this.pnlTop);
			this.Controls.Add(this.pnlButtons);
			this.Name = "PublishedCostItemRegisterForm";
			this.Text = "Published Cost Items";
			this.pnlButtons.ResumeLayout(false);
			this.pnlButtons.PerformLayout();
			this.pnlTop.ResumeLayout(false);
			this.pnlTop.PerformLayout();
			this.tabPageAccounts.ResumeLayout(false);
			this.tabPageAccounts.PerformLayout();
			this.tabPageCostItems.ResumeLayout(false);
			this.tabPageCostItems.PerformLayout();
			this.tabControl1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected TalvoNix.UserInterface.TabControlEx tabControl1;
		protected TalvoNix.UserInterface.TabPageEx tabPageCostItems;
		protected TalvoNix.UserInterface.GridControlEx gridPublishedCostItems;
		protected TalvoNix.UserInterface.TabPageEx tabPageAccounts;
		protected TalvoNix.UserInterface.GridControlEx gridPublishedAccounts;
		protected System.Windows.Forms.Panel pnlTop;
		private System.Windows.Forms.Label label1;
		protected DevExpress.XtraEditors.ComboBoxEdit cboPublishedJob;
		protected System.Windows.Forms.Panel pnlButtons;
		protected System.Windows.Forms.Button btnOk;
		protected System.Windows.Forms.Button btnCancel;
	}
}
