namespace TalvoNix.UserInterface {
	partial class DependentCostItemRecordForm {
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
			this.btnToggleIncludeAll = new System.Windows.Forms.Button();
			this.gridDetails = new TalvoNix.UserInterface.GridControlEx();
			this.gridSourceItems = new TalvoNix.UserInterface.GridControlEx();
			this.mAllocationControl = new TalvoNix.UserInterface.CostItemAllocationControl();
			this.mAllocationPage = new TalvoNix.UserInterface.TabPageEx();
			this.mCaptionController = new TalvoNix.UserInterface.CaptionController(this.components);
			this.mCategorizationControl = new TalvoNix.UserInterface.CostCategorizationControl();
			this.mCostCategorizationPage = new TalvoNix.UserInterface.TabPageEx();
			this.mCostTreeControl = new TalvoNix.UserInterface.CostTreeControl();
			this.mCostTreeControlBilling = new TalvoNix.UserInterface.CostTreeControl();
			this.mDockManager = new DevExpress.XtraBars.Docking.DockManager(this.components);
			this.mDpController = this.DecimalPrecisionController;
			this.mHeaderControl = new TalvoNix.UserInterface.DependentCostItemHeaderControl();
			this.mNotesControl = new TalvoNix.UserInterface.NotesControl();
			this.mScheduleSetupControl = new TalvoNix.UserInterface.ScheduleSetupControl();
			this.mSetupControl = new TalvoNix.UserInterface.DependentCostItemSetupControl();
			this.mWorkspaceTabControl = new TalvoNix.UserInterface.TabControlEx();
			this.rbUseColumnFilter = new System.Windows.Forms.RadioButton();
			this.rbUseInclude = new System.Windows.Forms.RadioButton();
			this.SuspendLayout();
			// 
			// rbUseColumnFilter
			// 
			this.rbUseColumnFilter.Location = new System.Drawing.Point(12, 12);
			this.rbUseColumnFilter.Name = "rbUseColumnFilter";
			this.rbUseColumnFilter.Size = new System.Drawing.Size(188, 20);
			this.rbUseColumnFilter.TabIndex = 0;
			this.rbUseColumnFilter.Text = "Use Column Filter";
			// 
			// rbUseInclude
			// 
			this.rbUseInclude.Location = new System.Drawing.Point(12, 38);
			this.rbUseInclude.Name = "rbUseInclude";
			this.rbUseInclude.Size = new System.Drawing.Size(188, 20);
			this.rbUseInclude.TabIndex = 1;
			this.rbUseInclude.Text = "Use Include";
			// 
			// gridDetails
			// 
			this.gridDetails.Location = new System.Drawing.Point(12, 64);
			this.gridDetails.Name = "gridDetails";
			this.gridDetails.Size = new System.Drawing.Size(576, 200);
			this.gridDetails.TabIndex = 2;
			// 
			// gridSourceItems
			// 
			this.gridSourceItems.Location = new System.Drawing.Point(12, 270);
			this.gridSourceItems.Name = "gridSourceItems";
			this.gridSourceItems.Size = new System.Drawing.Size(576, 200);
			this.gridSourceItems.TabIndex = 3;
			// 
			// mAllocationControl
			// 
			this.mAllocationControl.Location = new System.Drawing.Point(12, 476);
			this.mAllocationControl.Name = "mAllocationControl";
			this.mAllocationControl.Size = new System.Drawing.Size(576, 200);
			this.mAllocationControl.TabIndex = 4;
			// 
			// mCategorizationControl
			// 
			this.mCategorizationControl.Location = new System.Drawing.Point(12, 682);
			this.mCategorizationControl.Name = "mCategorizationControl";
			this.mCategorizationControl.Size = new System.Drawing.Size(576, 200);
			this.mCategorizationControl.TabIndex = 5;
			// 
			// mCostTreeControl
			// 
			this.mCostTreeControl.Location = new System.Drawing.Point(12, 888);
			this.mCostTreeControl.Name = "mCostTreeControl";
			this.mCostTreeControl.Size = new System.Drawing.Size(576, 200);
			this.mCostTreeControl.TabIndex = 6;
			// 
			// mCostTreeControlBilling
			// 
			this.mCostTreeControlBilling.Location = new System.Drawing.Point(12, 1094);
			this.mCostTreeControlBilling.Name = "mCostTreeControlBilling";
			this.mCostTreeControlBilling.Size = new System.Drawing.Size(576, 200);
			this.mCostTreeControlBilling.TabIndex = 7;
			// 
			// mHeaderControl
			// 
			this.mHeaderControl.Location = new System.Drawing.Point(12, 1300);
			this.mHeaderControl.Name = "mHeaderControl";
			this.mHeaderControl.Size = new System.Drawing.Size(576, 200);
			this.mHeaderControl.TabIndex = 8;
			// 
			// mNotesControl
			// 
			this.mNotesControl.Location = new System.Drawing.Point(12, 1506);
			this.mNotesControl.Name = "mNotesControl";
			this.mNotesControl.Size = new System.Drawing.Size(576, 200);
			this.mNotesControl.TabIndex = 9;
			// 
			// mScheduleSetupControl
			// 
			this.mScheduleSetupControl.Location = new System.Drawing.Point(12, 1712);
			this.mScheduleSetupControl.Name = "mScheduleSetupControl";
			this.mScheduleSetupControl.Size = new System.Drawing.Size(576, 200);
			this.mScheduleSetupControl.TabIndex = 10;
			// 
			// mSetupControl
			// 
			this.mSetupControl.Location = new System.Drawing.Point(12, 1918);
			this.mSetupControl.Name = "mSetupControl";
			this.mSetupControl.Size = new System.Drawing.Size(576, 200);
			this.mSetupControl.TabIndex = 11;
			// 
			// mWorkspaceTabControl
			// 
			this.mWorkspaceTabControl.Location = new System.Drawing.Point(12, 2124);
			this.mWorkspaceTabControl.Name = "mWorkspaceTabControl";
			this.mWorkspaceTabControl.Size = new System.Drawing.Size(576, 200);
			this.mWorkspaceTabControl.TabIndex = 12;
			// 
			// btnToggleIncludeAll
			// 
			this.btnToggleIncludeAll.Location = new System.Drawing.Point(507, 2336);
			this.btnToggleIncludeAll.Name = "btnToggleIncludeAll";
			this.btnToggleIncludeAll.Size = new System.Drawing.Size(75, 23);
			this.btnToggleIncludeAll.TabIndex = 13;
			this.btnToggleIncludeAll.Text = "Toggle Include All";
			// 
			// mAllocationPage
			// 
			this.mAllocationPage.Name = "mAllocationPage";
			this.mAllocationPage.Text = "Allocation Page";
			// 
			// mCostCategorizationPage
			// 
			this.mCostCategorizationPage.Name = "mCostCategorizationPage";
			this.mCostCategorizationPage.Text = "Cost Categorization Page";
			// 
			// mCaptionController
			// 
			this.mCaptionController.Form = this;
			// 
			// mDockManager
			// 
			this.mDockManager.Form = this;
			this.mWorkspaceTabControl.TabPages.Add(this.mAllocationPage);
			this.mWorkspaceTabControl.TabPages.Add(this.mCostCategorizationPage);
			this.mAllocationControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mCategorizationControl.Dock = System.Windows.Forms.DockStyle.Fill;
			// 
			// DependentCostItemRecordForm
			// 
			this.ClientSize = new System.Drawing.Size(600, 2382);
			this.Controls.Add(this.rbUseColumnFilter);
			this.Controls.Add(this.rbUseInclude);
			this.Controls.Add(this.gridDetails);
			this.Controls.Add(this.gridSourceItems);
			this.mAllocationPage.Controls.Add(this.mAllocationControl);
			this.mCostCategorizationPage.Controls.Add(this.mCategorizationControl);
			this.Controls.Add(this.mCostTreeControl);
			this.Controls.Add(this.mCostTreeControlBilling);
			this.Controls.Add(this.mHeaderControl);
			this.Controls.Add(this.mNotesControl);
			this.Controls.Add(this.mScheduleSetupControl);
			this.Controls.Add(this.mSetupControl);
			this.Controls.Add(this.mWorkspaceTabControl);
			this.Controls.Add(this.btnToggleIncludeAll);
			this.Name = "DependentCostItemRecordForm";
			this.Text = "Dependent cost item record";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected System.Windows.Forms.Button btnToggleIncludeAll;
		protected TalvoNix.UserInterface.GridControlEx gridDetails;
		protected TalvoNix.UserInterface.GridControlEx gridSourceItems;
		protected TalvoNix.UserInterface.CostItemAllocationControl mAllocationControl;
		protected TalvoNix.UserInterface.TabPageEx mAllocationPage;
		protected TalvoNix.UserInterface.CaptionController mCaptionController;
		protected TalvoNix.UserInterface.CostCategorizationControl mCategorizationControl;
		protected TalvoNix.UserInterface.TabPageEx mCostCategorizationPage;
		protected TalvoNix.UserInterface.CostTreeControl mCostTreeControl;
		protected TalvoNix.UserInterface.CostTreeControl mCostTreeControlBilling;
		protected DevExpress.XtraBars.Docking.DockManager mDockManager;
		protected TalvoNix.UserInterface.DecimalPrecisionController mDpController;
		protected TalvoNix.UserInterface.DependentCostItemHeaderControl mHeaderControl;
		protected TalvoNix.UserInterface.NotesControl mNotesControl;
		protected TalvoNix.UserInterface.ScheduleSetupControl mScheduleSetupControl;
		protected TalvoNix.UserInterface.DependentCostItemSetupControl mSetupControl;
		protected TalvoNix.UserInterface.TabControlEx mWorkspaceTabControl;
		protected System.Windows.Forms.RadioButton rbUseColumnFilter;
		protected System.Windows.Forms.RadioButton rbUseInclude;
	}
}
