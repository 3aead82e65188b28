namespace TalvoNix.UserInterface {
	partial class ForecastItemRecordForm {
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
			this.gridEmployment = new TalvoNix.UserInterface.GridControlEx();
			this.headerMain = new TalvoNix.UserInterface.CostItemHeaderControl();
			this.mCostSummaryPage = new TalvoNix.UserInterface.TabPageEx();
			this.mDockManager = new DevExpress.XtraBars.Docking.DockManager(this.components);
			this.mDpController = this.DecimalPrecisionController;
			this.mEmploymentSetupControl = new TalvoNix.UserInterface.EmploymentSetupControl();
			this.mEmploymentsPage = new TalvoNix.UserInterface.TabPageEx();
			this.mFactorControl = new TalvoNix.UserInterface.FactorControl();
			this.mProductionControl = new TalvoNix.UserInterface.ProductionControl();
			this.mResourceCostBreakdownControl = new TalvoNix.UserInterface.CostTreeControl();
			this.mSetupControl = new TalvoNix.UserInterface.CostItemSetupControl();
			this.mWorkspaceTabControl = new TalvoNix.UserInterface.TabControlEx();
			this.repositoryItemAmounts = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
			this.repositoryItemIsPercent = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
			this.repositoryItemPercents = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
			this.repositoryItemReadOnly = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
			this.tlCostSummary = new TalvoNix.UserInterface.TreeListEx();
			this.SuspendLayout();
			// 
			// gridEmployment
			// 
			this.gridEmployment.Location = new System.Drawing.Point(12, 12);
			this.gridEmployment.Name = "gridEmployment";
			this.gridEmployment.Size = new System.Drawing.Size(576, 200);
			this.gridEmployment.TabIndex = 0;
			// 
			// headerMain
			// 
			this.headerMain.Location = new System.Drawing.Point(12, 218);
			this.headerMain.Name = "headerMain";
			this.headerMain.Size = new System.Drawing.Size(576, 200);
			this.headerMain.TabIndex = 1;
			// 
			// mEmploymentSetupControl
			// 
			this.mEmploymentSetupControl.Location = new System.Drawing.Point(12, 424);
			this.mEmploymentSetupControl.Name = "mEmploymentSetupControl";
			this.mEmploymentSetupControl.Size = new System.Drawing.Size(576, 200);
			this.mEmploymentSetupControl.TabIndex = 2;
			// 
			// mFactorControl
			// 
			this.mFactorControl.Location = new System.Drawing.Point(12, 630);
			this.mFactorControl.Name = "mFactorControl";
			this.mFactorControl.Size = new System.Drawing.Size(576, 200);
			this.mFactorControl.TabIndex = 3;
			// 
			// mProductionControl
			// 
			this.mProductionControl.Location = new System.Drawing.Point(12, 836);
			this.mProductionControl.Name = "mProductionControl";
			this.mProductionControl.Size = new System.Drawing.Size(576, 200);
			this.mProductionControl.TabIndex = 4;
			// 
			// mResourceCostBreakdownControl
			// 
			this.mResourceCostBreakdownControl.Location = new System.Drawing.Point(12, 1042);
			this.mResourceCostBreakdownControl.Name = "mResourceCostBreakdownControl";
			this.mResourceCostBreakdownControl.Size = new System.Drawing.Size(576, 200);
			this.mResourceCostBreakdownControl.TabIndex = 5;
			// 
			// mSetupControl
			// 
			this.mSetupControl.Location = new System.Drawing.Point(12, 1248);
			this.mSetupControl.Name = "mSetupControl";
			this.mSetupControl.Size = new System.Drawing.Size(576, 200);
			this.mSetupControl.TabIndex = 6;
			// 
			// mWorkspaceTabControl
			// 
			this.mWorkspaceTabControl.Location = new System.Drawing.Point(12, 1454);
			this.mWorkspaceTabControl.Name = "mWorkspaceTabControl";
			this.mWorkspaceTabControl.Size = new System.Drawing.Size(576, 200);
			this.mWorkspaceTabControl.TabIndex = 7;
			// 
			// tlCostSummary
			// 
			this.tlCostSummary.Location = new System.Drawing.Point(12, 1660);
			this.tlCostSummary.Name = "tlCostSummary";
			this.tlCostSummary.Size = new System.Drawing.Size(576, 200);
			this.tlCostSummary.TabIndex = 8;
			// 
			// mCostSummaryPage
			// 
			this.mCostSummaryPage.Name = "mCostSummaryPage";
			this.mCostSummaryPage.Text = "Cost Summary Page";
			// 
			// mEmploymentsPage
			// 
			this.mEmploymentsPage.Name = "mEmploymentsPage";
			this.mEmploymentsPage.Text = "Employments Page";
			// 
			// mDockManager
			// 
			this.mDockManager.Form = this;
			this.mWorkspaceTabControl.TabPages.Add(this.mCostSummaryPage);
			this.mWorkspaceTabControl.TabPages.Add(this.mEmploymentsPage);
			this.tlCostSummary.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gridEmployment.Dock = System.Windows.Forms.DockStyle.Fill;
			// 
			// ForecastItemRecordForm
			// 
			this.ClientSize = new System.Drawing.Size(600, 1878);
			this.mEmploymentsPage.Controls.Add(this.gridEmployment);
			this.Controls.Add(this.headerMain);
			this.Controls.Add(this.mEmploymentSetupControl);
			this.Controls.Add(this.mFactorControl);
			this.Controls.Add(this.mProductionControl);
			this.Controls.Add(this.mResourceCostBreakdownControl);
			this.Controls.Add(this.mSetupControl);
			this.Controls.Add(this.mWorkspaceTabControl);
			this.mCostSummaryPage.Controls.Add(this.tlCostSummary);
			this.Name = "ForecastItemRecordForm";
			this.Text = "Forecast item record";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected TalvoNix.UserInterface.GridControlEx gridEmployment;
		protected TalvoNix.UserInterface.CostItemHeaderControl headerMain;
		protected TalvoNix.UserInterface.TabPageEx mCostSummaryPage;
		protected DevExpress.XtraBars.Docking.DockManager mDockManager;
		protected TalvoNix.UserInterface.DecimalPrecisionController mDpController;
		protected TalvoNix.UserInterface.EmploymentSetupControl mEmploymentSetupControl;
		protected TalvoNix.UserInterface.TabPageEx mEmploymentsPage;
		protected TalvoNix.UserInterface.FactorControl mFactorControl;
		protected TalvoNix.UserInterface.ProductionControl mProductionControl;
		protected TalvoNix.UserInterface.CostTreeControl mResourceCostBreakdownControl;
		protected TalvoNix.UserInterface.CostItemSetupControl mSetupControl;
		protected TalvoNix.UserInterface.TabControlEx mWorkspaceTabControl;
		protected DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemAmounts;
		protected DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit repositoryItemIsPercent;
		protected DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemPercents;
		protected DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemReadOnly;
		protected TalvoNix.UserInterface.TreeListEx tlCostSummary;
	}
}
