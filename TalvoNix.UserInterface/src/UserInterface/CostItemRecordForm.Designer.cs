namespace TalvoNix.UserInterface {
	partial class CostItemRecordForm {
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
			this.btnNext = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnPrev = new System.Windows.Forms.Button();
			this.gridEmployment = new TalvoNix.UserInterface.GridControlEx();
			this.headerMain = new TalvoNix.UserInterface.CostItemHeaderControl();
			this.mAllocationControl = new TalvoNix.UserInterface.CostItemAllocationControl();
			this.mAllocationPage = new TalvoNix.UserInterface.TabPageEx();
			this.mBenchmarkControl = new TalvoNix.UserInterface.BenchmarkChartControl();
			this.mCaptionController = new TalvoNix.UserInterface.CaptionController(this.components);
			this.mCostItemQuoteSummaryControl = new TalvoNix.UserInterface.CostItemQuoteSummaryControl();
			this.mCostSummaryPage = new TalvoNix.UserInterface.TabPageEx();
			this.mDockManager = new DevExpress.XtraBars.Docking.DockManager(this.components);
			this.mDpController = this.DecimalPrecisionController;
			this.mEmploymentSetupControl = new TalvoNix.UserInterface.EmploymentSetupControl();
			this.mEmploymentsPage = new TalvoNix.UserInterface.TabPageEx();
			this.mFactorControl = new TalvoNix.UserInterface.FactorControl();
			this.mNotesControl = new TalvoNix.UserInterface.NotesControl();
			this.mPlugPage = new TalvoNix.UserInterface.TabPageEx();
			this.mPreviewItemControl = new TalvoNix.UserInterface.MergePreviewItemControl();
			this.mProductionControl = new TalvoNix.UserInterface.ProductionControl();
			this.mQuoteSummaryPage = new TalvoNix.UserInterface.TabPageEx();
			this.mResourceCostBreakdownControl = new TalvoNix.UserInterface.CostTreeControl();
			this.mScheduleSetupControl = new TalvoNix.UserInterface.ScheduleSetupControl();
			this.mSetupControl = new TalvoNix.UserInterface.CostItemSetupControl();
			this.mUserDefinedControl = new TalvoNix.UserInterface.UserDefinedControl();
			this.mWorkspaceTabControl = new TalvoNix.UserInterface.TabControlEx();
			this.repositoryItemAmounts = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
			this.repositoryItemIsPercent = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
			this.repositoryItemPercents = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
			this.repositoryItemPlug = new DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit();
			this.repositoryItemReadOnly = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
			this.repositoryItemTextEdit2 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
			this.tlCostSummary = new TalvoNix.UserInterface.TreeListEx();
			this.tlPlug = new TalvoNix.UserInterface.TreeListEx();
			this.SuspendLayout();
			// 
			// gridEmployment
			// 
			this.gridEmployment.Location = new System.Drawing.Point(12, 12);
			this.gridEmployment.Name = "gridEmployment";
			this.gridEmployment.Size = new System.Drawing.Size(576, 200);
			this.gridEmployment.TabIndex = 0;
			this.gridEmployment.MainView = new TalvoNix.UserInterface.GridViewEx();
			this.gridEmployment.ViewCollection.Add(this.gridViewEmploymentDetail = new TalvoNix.UserInterface.GridViewEx());
			// 
			// headerMain
			// 
			this.headerMain.Location = new System.Drawing.Point(12, 218);
			this.headerMain.Name = "headerMain";
			this.headerMain.Size = new System.Drawing.Size(576, 200);
			this.headerMain.TabIndex = 1;
			// 
			// mAllocationControl
			// 
			this.mAllocationControl.Location = new System.Drawing.Point(12, 424);
			this.mAllocationControl.Name = "mAllocationControl";
			this.mAllocationControl.Size = new System.Drawing.Size(576, 200);
			this.mAllocationControl.TabIndex = 2;
			// 
			// mBenchmarkControl
			// 
			this.mBenchmarkControl.Location = new System.Drawing.Point(12, 630);
			this.mBenchmarkControl.Name = "mBenchmarkControl";
			this.mBenchmarkControl.Size = new System.Drawing.Size(576, 200);
			this.mBenchmarkControl.TabIndex = 3;
			// 
			// mCostItemQuoteSummaryControl
			// 
			this.mCostItemQuoteSummaryControl.Location = new System.Drawing.Point(12, 836);
			this.mCostItemQuoteSummaryControl.Name = "mCostItemQuoteSummaryControl";
			this.mCostItemQuoteSummaryControl.Size = new System.Drawing.Size(576, 200);
			this.mCostItemQuoteSummaryControl.TabIndex = 4;
			// 
			// mEmploymentSetupControl
			// 
			this.mEmploymentSetupControl.Location = new System.Drawing.Point(12, 1042);
			this.mEmploymentSetupControl.Name = "mEmploymentSetupControl";
			this.mEmploymentSetupControl.Size = new System.Drawing.Size(576, 200);
			this.mEmploymentSetupControl.TabIndex = 5;
			// 
			// mFactorControl
			// 
			this.mFactorControl.Location = new System.Drawing.Point(12, 1248);
			this.mFactorControl.Name = "mFactorControl";
			this.mFactorControl.Size = new System.Drawing.Size(576, 200);
			this.mFactorControl.TabIndex = 6;
			// 
			// mNotesControl
			// 
			this.mNotesControl.Location = new System.Drawing.Point(12, 1454);
			this.mNotesControl.Name = "mNotesControl";
			this.mNotesControl.Size = new System.Drawing.Size(576, 200);
			this.mNotesControl.TabIndex = 7;
			// 
			// mPreviewItemControl
			// 
			this.mPreviewItemControl.Location = new System.Drawing.Point(12, 1660);
			this.mPreviewItemControl.Name = "mPreviewItemControl";
			this.mPreviewItemControl.Size = new System.Drawing.Size(576, 200);
			this.mPreviewItemControl.TabIndex = 8;
			// 
			// mProductionControl
			// 
			this.mProductionControl.Location = new System.Drawing.Point(12, 1866);
			this.mProductionControl.Name = "mProductionControl";
			this.mProductionControl.Size = new System.Drawing.Size(576, 200);
			this.mProductionControl.TabIndex = 9;
			// 
			// mResourceCostBreakdownControl
			// 
			this.mResourceCostBreakdownControl.Location = new System.Drawing.Point(12, 2072);
			this.mResourceCostBreakdownControl.Name = "mResourceCostBreakdownControl";
			this.mResourceCostBreakdownControl.Size = new System.Drawing.Size(576, 200);
			this.mResourceCostBreakdownControl.TabIndex = 10;
			// 
			// mScheduleSetupControl
			// 
			this.mScheduleSetupControl.Location = new System.Drawing.Point(12, 2278);
			this.mScheduleSetupControl.Name = "mScheduleSetupControl";
			this.mScheduleSetupControl.Size = new System.Drawing.Size(576, 200);
			this.mScheduleSetupControl.TabIndex = 11;
			// 
			// mSetupControl
			// 
			this.mSetupControl.Location = new System.Drawing.Point(12, 2484);
			this.mSetupControl.Name = "mSetupControl";
			this.mSetupControl.Size = new System.Drawing.Size(576, 200);
			this.mSetupControl.TabIndex = 12;
			// 
			// mUserDefinedControl
			// 
			this.mUserDefinedControl.Location = new System.Drawing.Point(12, 2690);
			this.mUserDefinedControl.Name = "mUserDefinedControl";
			this.mUserDefinedControl.Size = new System.Drawing.Size(576, 200);
			this.mUserDefinedControl.TabIndex = 13;
			// 
			// mWorkspaceTabControl
			// 
			this.mWorkspaceTabControl.Location = new System.Drawing.Point(12, 2896);
			this.mWorkspaceTabControl.Name = "mWorkspaceTabControl";
			this.mWorkspaceTabControl.Size = new System.Drawing.Size(576, 200);
			this.mWorkspaceTabControl.TabIndex = 14;
			// 
			// tlCostSummary
			// 
			this.tlCostSummary.Location = new System.Drawing.Point(12, 3102);
			this.tlCostSummary.Name = "tlCostSummary";
			this.tlCostSummary.Size = new System.Drawing.Size(576, 200);
			this.tlCostSummary.TabIndex = 15;
			// 
			// tlPlug
			// 
			this.tlPlug.Location = new System.Drawing.Point(12, 3308);
			this.tlPlug.Name = "tlPlug";
			this.tlPlug.Size = new System.Drawing.Size(576, 200);
			this.tlPlug.TabIndex = 16;
			// 
			// btnNext
			// 
			this.btnNext.Location = new System.Drawing.Point(345, 3520);
			this.btnNext.Name = "btnNext";
			this.btnNext.Size = new System.Drawing.Size(75, 23);
			this.btnNext.TabIndex = 17;
			this.btnNext.Text = "Next";
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(426, 3520);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 18;
			this.btnOK.Text = "OK";
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			// 
			// btnPrev
			// 
			this.btnPrev.Location = new System.Drawing.Point(507, 3520);
			this.btnPrev.Name = "btnPrev";
			this.btnPrev.Size = new System.Drawing.Size(75, 23);
			this.btnPrev.TabIndex = 19;
			this.btnPrev.Text = "Prev";
			// 
			// mAllocationPage
			// 
			this.mAllocationPage.Name = "mAllocationPage";
			this.mAllocationPage.Text = "Allocation Page";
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
			// mPlugPage
			// 
			this.mPlugPage.Name = "mPlugPage";
			this.mPlugPage.Text = "Plug Page";
			// 
			// mQuoteSummaryPage
			// 
			this.mQuoteSummaryPage.Name = "mQuoteSummaryPage";
			this.mQuoteSummaryPage.Text = "Quote Summary Page";
			// 
			// mCaptionController
			// 
			this.mCaptionController.Form = this;
			// 
			// mDockManager
			// 
			this.mDockManager.Form = this;
			this.mWorkspaceTabControl.TabPages.Add(this.mAllocationPage);
			this.mWorkspaceTabControl.TabPages.Add(this.mCostSummaryPage);
			this.mWorkspaceTabControl.TabPages.Add(this.mEmploymentsPage);
			this.mWorkspaceTabControl.TabPages.Add(this.mPlugPage);
			this.mWorkspaceTabControl.TabPages.Add(this.mQuoteSummaryPage);
			this.mAllocationControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tlCostSummary.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tlPlug.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mCostItemQuoteSummaryControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gridEmployment.Dock = System.Windows.Forms.DockStyle.Fill;
			// 
			// CostItemRecordForm
			// 
			this.AcceptButton = this.btnOK;
			this.ClientSize = new System.Drawing.Size(600, 3566);
			this.mEmploymentsPage.Controls.Add(this.gridEmployment);
			this.Controls.Add(this.headerMain);
			this.mAllocationPage.Controls.Add(this.mAllocationControl);
			this.Controls.Add(this.mBenchmarkControl);
			this.mQuoteSummaryPage.Controls.Add(this.mCostItemQuoteSummaryControl);
			this.Controls.Add(this.mEmploymentSetupControl);
			this.Controls.Add(this.mFactorControl);
			this.Controls.Add(this.mNotesControl);
			this.Controls.Add(this.mPreviewItemControl);
			this.Controls.Add(this.mProductionControl);
			this.Controls.Add(this.mResourceCostBreakdownControl);
			this.Controls.Add(this.mScheduleSetupControl);
			this.Controls.Add(this.mSetupControl);
			this.Controls.Add(this.mUserDefinedControl);
			this.Controls.Add(this.mWorkspaceTabControl);
			this.mCostSummaryPage.Controls.Add(this.tlCostSummary);
			this.mPlugPage.Controls.Add(this.tlPlug);
			this.Controls.Add(this.btnNext);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnPrev);
			this.Name = "CostItemRecordForm";
			this.Text = "Cost item record";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected System.Windows.Forms.Button btnNext;
		protected System.Windows.Forms.Button btnOK;
		protected System.Windows.Forms.Button btnPrev;
		protected TalvoNix.UserInterface.GridControlEx gridEmployment;
		private TalvoNix.UserInterface.GridViewEx gridViewEmploymentDetail;
		protected TalvoNix.UserInterface.CostItemHeaderControl headerMain;
		protected TalvoNix.UserInterface.CostItemAllocationControl mAllocationControl;
		protected TalvoNix.UserInterface.TabPageEx mAllocationPage;
		protected TalvoNix.UserInterface.BenchmarkChartControl mBenchmarkControl;
		protected TalvoNix.UserInterface.CaptionController mCaptionController;
		protected TalvoNix.UserInterface.CostItemQuoteSummaryControl mCostItemQuoteSummaryControl;
		protected TalvoNix.UserInterface.TabPageEx mCostSummaryPage;
		protected DevExpress.XtraBars.Docking.DockManager mDockManager;
		protected TalvoNix.UserInterface.DecimalPrecisionController mDpController;
		protected TalvoNix.UserInterface.EmploymentSetupControl mEmploymentSetupControl;
		protected TalvoNix.UserInterface.TabPageEx mEmploymentsPage;
		protected TalvoNix.UserInterface.FactorControl mFactorControl;
		protected TalvoNix.UserInterface.NotesControl mNotesControl;
		protected TalvoNix.UserInterface.TabPageEx mPlugPage;
		protected TalvoNix.UserInterface.MergePreviewItemControl mPreviewItemControl;
		protected TalvoNix.UserInterface.ProductionControl mProductionControl;
		protected TalvoNix.UserInterface.TabPageEx mQuoteSummaryPage;
		protected TalvoNix.UserInterface.CostTreeControl mResourceCostBreakdownControl;
		protected TalvoNix.UserInterface.ScheduleSetupControl mScheduleSetupControl;
		protected TalvoNix.UserInterface.CostItemSetupControl mSetupControl;
		protected TalvoNix.UserInterface.UserDefinedControl mUserDefinedControl;
		protected TalvoNix.UserInterface.TabControlEx mWorkspaceTabControl;
		protected DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemAmounts;
		protected DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit repositoryItemIsPercent;
		protected DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemPercents;
		protected DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit repositoryItemPlug;
		protected DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemReadOnly;
		protected DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemTextEdit2;
		protected TalvoNix.UserInterface.TreeListEx tlCostSummary;
		protected TalvoNix.UserInterface.TreeListEx tlPlug;
	}
}
