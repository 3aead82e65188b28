namespace TalvoNix.UserInterface {
	partial class BidWizardPayAndCostItemForm {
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
			this.components = new System.ComponentModel.Container();
			this.btnAddJob = new System.Windows.Forms.Button();
			this.btnBrowsePayItem = new System.Windows.Forms.Button();
			this.btnMoveDown = new System.Windows.Forms.Button();
			this.btnMoveUp = new System.Windows.Forms.Button();
			this.btnRemoveJob = new System.Windows.Forms.Button();
			this.cboPayItemImportFormat = new DevExpress.XtraEditors.ComboBoxEdit();
			this.chkCopyPayItemSubtotals = new System.Windows.Forms.CheckBox();
			this.chkReproduceCostItems = new System.Windows.Forms.CheckBox();
			this.grpPayItems = new System.Windows.Forms.GroupBox();
			this.lblSourceCostItemJobs = new System.Windows.Forms.Label();
			this.lkupPayItemSourceJob = new DevExpress.XtraEditors.LookUpEdit();
			this.lvwCostItemJobs = new System.Windows.Forms.ListView();
			this.optAdjustRules = new System.Windows.Forms.RadioButton();
			this.optImportPayItems = new System.Windows.Forms.RadioButton();
			this.optKeepRules = new System.Windows.Forms.RadioButton();
			this.optSourceJobPayItems = new System.Windows.Forms.RadioButton();
			this.txtPayItemImportPath = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// cboPayItemImportFormat
			// 
			this.cboPayItemImportFormat.Location = new System.Drawing.Point(12, 52);
			this.cboPayItemImportFormat.Name = "cboPayItemImportFormat";
			this.cboPayItemImportFormat.Size = new System.Drawing.Size(188, 20);
			this.cboPayItemImportFormat.TabIndex = 0;
			// 
			// chkCopyPayItemSubtotals
			// 
			this.chkCopyPayItemSubtotals.Location = new System.Drawing.Point(12, 78);
			this.chkCopyPayItemSubtotals.Name = "chkCopyPayItemSubtotals";
			this.chkCopyPayItemSubtotals.Size = new System.Drawing.Size(188, 20);
			this.chkCopyPayItemSubtotals.TabIndex = 1;
			this.chkCopyPayItemSubtotals.Text = "Copy Pay Item Subtotals";
			// 
			// chkReproduceCostItems
			// 
			this.chkReproduceCostItems.Location = new System.Drawing.Point(12, 104);
			this.chkReproduceCostItems.Name = "chkReproduceCostItems";
			this.chkReproduceCostItems.Size = new System.Drawing.Size(188, 20);
			this.chkReproduceCostItems.TabIndex = 2;
			this.chkReproduceCostItems.Text = "Reproduce Cost Items";
			// 
			// lblSourceCostItemJobs
			// 
			this.lblSourceCostItemJobs.Location = new System.Drawing.Point(12, 130);
			this.lblSourceCostItemJobs.Name = "lblSourceCostItemJobs";
			this.lblSourceCostItemJobs.AutoSize = true;
			this.lblSourceCostItemJobs.TabIndex = 3;
			this.lblSourceCostItemJobs.Text = "Source Cost Item Jobs";
			// 
			// lkupPayItemSourceJob
			// 
			this.lkupPayItemSourceJob.Location = new System.Drawing.Point(12, 156);
			this.lkupPayItemSourceJob.Name = "lkupPayItemSourceJob";
			this.lkupPayItemSourceJob.Size = new System.Drawing.Size(188, 20);
			this.lkupPayItemSourceJob.TabIndex = 4;
			// 
			// optAdjustRules
			// 
			this.optAdjustRules.Location = new System.Drawing.Point(12, 182);
			this.optAdjustRules.Name = "optAdjustRules";
			this.optAdjustRules.Size = new System.Drawing.Size(188, 20);
			this.optAdjustRules.TabIndex = 5;
			this.optAdjustRules.Text = "Adjust Rules";
			// 
			// optImportPayItems
			// 
			this.optImportPayItems.Location = new System.Drawing.Point(12, 208);
			this.optImportPayItems.Name = "optImportPayItems";
			this.optImportPayItems.Size = new System.Drawing.Size(188, 20);
			this.optImportPayItems.TabIndex = 6;
			this.optImportPayItems.Text = "Import Pay Items";
			// 
			// optKeepRules
			// 
			this.optKeepRules.Location = new System.Drawing.Point(12, 234);
			this.optKeepRules.Name = "optKeepRules";
			this.optKeepRules.Size = new System.Drawing.Size(188, 20);
			this.optKeepRules.TabIndex = 7;
			this.optKeepRules.Text = "Keep Rules";
			// 
			// optSourceJobPayItems
			// 
			this.optSourceJobPayItems.Location = new System.Drawing.Point(12, 260);
			this.optSourceJobPayItems.Name = "optSourceJobPayItems";
			this.optSourceJobPayItems.Size = new System.Drawing.Size(188, 20);
			this.optSourceJobPayItems.TabIndex = 8;
			this.optSourceJobPayItems.Text = "Source Job Pay Items";
			// 
			// txtPayItemImportPath
			// 
			this.txtPayItemImportPath.Location = new System.Drawing.Point(12, 286);
			this.txtPayItemImportPath.Name = "txtPayItemImportPath";
			this.txtPayItemImportPath.Size = new System.Drawing.Size(188, 20);
			this.txtPayItemImportPath.TabIndex = 9;
			// 
			// grpPayItems
			// 
			this.grpPayItems.Location = new System.Drawing.Point(12, 312);
			this.grpPayItems.Name = "grpPayItems";
			this.grpPayItems.Size = new System.Drawing.Size(576, 200);
			this.grpPayItems.TabIndex = 10;
			// 
			// lvwCostItemJobs
			// 
			this.lvwCostItemJobs.Location = new System.Drawing.Point(12, 518);
			this.lvwCostItemJobs.Name = "lvwCostItemJobs";
			this.lvwCostItemJobs.Size = new System.Drawing.Size(576, 200);
			this.lvwCostItemJobs.TabIndex = 11;
			// 
			// btnAddJob
			// 
			this.btnAddJob.Location = new System.Drawing.Point(183, 730);
			this.btnAddJob.Name = "btnAddJob";
			this.btnAddJob.Size = new System.Drawing.Size(75, 23);
			this.btnAddJob.TabIndex = 12;
			this.btnAddJob.Text = "Add Job";
			// 
			// btnBrowsePayItem
			// 
			this.btnBrowsePayItem.Location = new System.Drawing.Point(264, 730);
			this.btnBrowsePayItem.Name = "btnBrowsePayItem";
			this.btnBrowsePayItem.Size = new System.Drawing.Size(75, 23);
			this.btnBrowsePayItem.TabIndex = 13;
			this.btnBrowsePayItem.Text = "Browse Pay Item";
			// 
			// btnMoveDown
			// 
			this.btnMoveDown.Location = new System.Drawing.Point(345, 730);
			this.btnMoveDown.Name = "btnMoveDown";
			this.btnMoveDown.Size = new System.Drawing.Size(75, 23);
			this.btnMoveDown.TabIndex = 14;
			this.btnMoveDown.Text = "Move Down";
			// 
			// btnMoveUp
			// 
			this.btnMoveUp.Location = new System.Drawing.Point(426, 730);
			this.btnMoveUp.Name = "btnMoveUp";
			this.btnMoveUp.Size = new System.Drawing.Size(75, 23);
			this.btnMoveUp.TabIndex = 15;
			this.btnMoveUp.Text = "Move Up";
			// 
			// btnRemoveJob
			// 
			this.btnRemoveJob.Location = new System.Drawing.Point(507, 730);
			this.btnRemoveJob.Name = "btnRemoveJob";
			this.btnRemoveJob.Size = new System.Drawing.Size(75, 23);
			this.btnRemoveJob.TabIndex = 16;
			this.btnRemoveJob.Text = "Remove Job";
			// 
			// BidWizardPayAndCostItemForm
			// 
			this.ClientSize = new System.Drawing.Size(600, 816);
			this.Controls.Add(this.cboPayItemImportFormat);
			this.Controls.Add(this.chkCopyPayItemSubtotals);
			this.Controls.Add(this.chkReproduceCostItems);
			this.Controls.Add(this.lblSourceCostItemJobs);
			this.Controls.Add(this.lkupPayItemSourceJob);
			this.Controls.Add(this.optAdjustRules);
			this.Controls.Add(this.optImportPayItems);
			this.Controls.Add(this.optKeepRules);
			this.Controls.Add(this.optSourceJobPayItems);
			this.Controls.Add(this.txtPayItemImportPath);
			this.Controls.Add(this.grpPayItems);
			this.Controls.Add(this.lvwCostItemJobs);
			this.Controls.Add(this.btnAddJob);
			this.Controls.Add(this.btnBrowsePayItem);
			this.Controls.Add(this.btnMoveDown);
			this.Controls.Add(this.btnMoveUp);
			this.Controls.Add(this.btnRemoveJob);
			this.Name = "BidWizardPayAndCostItemForm";
			this.Text = "Bid wizard pay and cost item";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected System.Windows.Forms.Button btnAddJob;
		protected System.Windows.Forms.Button btnBrowsePayItem;
		protected System.Windows.Forms.Button btnMoveDown;
		protected System.Windows.Forms.Button btnMoveUp;
		protected System.Windows.Forms.Button btnRemoveJob;
		protected DevExpress.XtraEditors.ComboBoxEdit cboPayItemImportFormat;
		protected System.Windows.Forms.CheckBox chkCopyPayItemSubtotals;
		protected System.Windows.Forms.CheckBox chkReproduceCostItems;
		protected System.Windows.Forms.GroupBox grpPayItems;
		protected System.Windows.Forms.Label lblSourceCostItemJobs;
		protected DevExpress.XtraEditors.LookUpEdit lkupPayItemSourceJob;
		protected System.Windows.Forms.ListView lvwCostItemJobs;
		protected System.Windows.Forms.RadioButton optAdjustRules;
		protected System.Windows.Forms.RadioButton optImportPayItems;
		protected System.Windows.Forms.RadioButton optKeepRules;
		protected System.Windows.Forms.RadioButton optSourceJobPayItems;
		protected System.Windows.Forms.TextBox txtPayItemImportPath;
	}
}
