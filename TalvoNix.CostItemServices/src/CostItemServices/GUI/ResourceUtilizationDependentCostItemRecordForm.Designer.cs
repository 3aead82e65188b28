namespace TalvoNix.UserInterface {
	partial class ResourceUtilizationDependentCostItemRecordForm {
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
			this.gridEmployments = new TalvoNix.UserInterface.GridControlEx();
			this.gridSourceAssemblies = new TalvoNix.UserInterface.GridControlEx();
			this.gridSourceResources = new TalvoNix.UserInterface.GridControlEx();
			this.lblDependencyUtilizationAsterisk = new System.Windows.Forms.Label();
			this.lblDependencyUtilizationAsteriskExplanation = new System.Windows.Forms.Label();
			this.mCaptionController = new TalvoNix.UserInterface.CaptionController(this.components);
			this.mCategorizationControl = new TalvoNix.UserInterface.CostCategorizationControl();
			this.mCostTreeControl = new TalvoNix.UserInterface.CostTreeControl();
			this.mDockManager = new DevExpress.XtraBars.Docking.DockManager(this.components);
			this.mDpController = this.DecimalPrecisionController;
			this.mHeaderControl = new TalvoNix.UserInterface.DependentCostItemHeaderControl();
			this.mNotesControl = new TalvoNix.UserInterface.NotesControl();
			this.mScheduleSetupControl = new TalvoNix.UserInterface.ScheduleSetupControl();
			this.mSetupControl = new TalvoNix.UserInterface.DependentCostItemSetupControl();
			this.rbShowAssemblies = new System.Windows.Forms.RadioButton();
			this.rbShowResources = new System.Windows.Forms.RadioButton();
			this.rbUseColumnFilter = new System.Windows.Forms.RadioButton();
			this.rbUseInclude = new System.Windows.Forms.RadioButton();
			this.mCostCategorizationPage = new TalvoNix.UserInterface.TabPageEx();
			this.SuspendLayout();
			// 
			// lblDependencyUtilizationAsterisk
			// 
			this.lblDependencyUtilizationAsterisk.Location = new System.Drawing.Point(12, 12);
			this.lblDependencyUtilizationAsterisk.Name = "lblDependencyUtilizationAsterisk";
			this.lblDependencyUtilizationAsterisk.AutoSize = true;
			this.lblDependencyUtilizationAsterisk.TabIndex = 0;
			this.lblDependencyUtilizationAsterisk.Text = "Dependency Utilization Asterisk";
			// 
			// lblDependencyUtilizationAsteriskExplanation
			// 
			this.lblDependencyUtilizationAsteriskExplanation.Location = new System.Drawing.Point(12, 38);
			this.lblDependencyUtilizationAsteriskExplanation.Name = "lblDependencyUtilizationAsteriskExplanation";
			this.lblDependencyUtilizationAsteriskExplanation.AutoSize = true;
			this.lblDependencyUtilizationAsteriskExplanation.TabIndex = 1;
			this.lblDependencyUtilizationAsteriskExplanation.Text = "Dependency Utilization Asterisk Explanation";
			// 
			// rbShowAssemblies
			// 
			this.rbShowAssemblies.Location = new System.Drawing.Point(12, 64);
			this.rbShowAssemblies.Name = "rbShowAssemblies";
			this.rbShowAssemblies.Size = new System.Drawing.Size(188, 20);
			this.rbShowAssemblies.TabIndex = 2;
			this.rbShowAssemblies.Text = "Show Assemblies";
			// 
			// rbShowResources
			// 
			this.rbShowResources.Location = new System.Drawing.Point(12, 90);
			this.rbShowResources.Name = "rbShowResources";
			this.rbShowResources.Size = new System.Drawing.Size(188, 20);
			this.rbShowResources.TabIndex = 3;
			this.rbShowResources.Text = "Show Resources";
			// 
			// rbUseColumnFilter
			// 
			this.rbUseColumnFilter.Location = new System.Drawing.Point(12, 116);
			this.rbUseColumnFilter.Name = "rbUseColumnFilter";
			this.rbUseColumnFilter.Size = new System.Drawing.Size(188, 20);
			this.rbUseColumnFilter.TabIndex = 4;
			this.rbUseColumnFilter.Text = "Use Column Filter";
			// 
			// rbUseInclude
			// 
			this.rbUseInclude.Location = new System.Drawing.Point(12, 142);
			this.rbUseInclude.Name = "rbUseInclude";
			this.rbUseInclude.Size = new System.Drawing.Size(188, 20);
			this.rbUseInclude.TabIndex = 5;
			this.rbUseInclude.Text = "Use Include";
			// 
			// gridEmployments
			// 
			this.gridEmployments.Location = new System.Drawing.Point(12, 168);
			this.gridEmployments.Name = "gridEmployments";
			this.gridEmployments.Size = new System.Drawing.Size(576, 200);
			this.gridEmployments.TabIndex = 6;
			// 
			// gridSourceAssemblies
			// 
			this.gridSourceAssemblies.Location = new System.Drawing.Point(12, 374);
			this.gridSourceAssemblies.Name = "gridSourceAssemblies";
			this.gridSourceAssemblies.Size = new System.Drawing.Size(576, 200);
			this.gridSourceAssemblies.TabIndex = 7;
			// 
			// gridSourceResources
			// 
			this.gridSourceResources.Location = new System.Drawing.Point(12, 580);
			this.gridSourceResources.Name = "gridSourceResources";
			this.gridSourceResources.Size = new System.Drawing.Size(576, 200);
			this.gridSourceResources.TabIndex = 8;
			// 
			// mCategorizationControl
			// 
			this.mCategorizationControl.Location = new System.Drawing.Point(12, 786);
			this.mCategorizationControl.Name = "mCategorizationControl";
			this.mCategorizationControl.Size = new System.Drawing.Size(576, 200);
			this.mCategorizationControl.TabIndex = 9;
			// 
			// mCostTreeControl
			// 
			this.mCostTreeControl.Location = new System.Drawing.Point(12, 992);
			this.mCostTreeControl.Name = "mCostTreeControl";
			this.mCostTreeControl.Size = new System.Drawing.Size(576, 200);
			this.mCostTreeControl.TabIndex = 10;
			// 
			// mHeaderControl
			// 
			this.mHeaderControl.Location = new System.Drawing.Point(12, 1198);
			this.mHeaderControl.Name = "mHeaderControl";
			this.mHeaderControl.Size = new System.Drawing.Size(576, 200);
			this.mHeaderControl.TabIndex = 11;
			// 
			// mNotesControl
			// 
			this.mNotesControl.Location = new System.Drawing.Point(12, 1404);
			this.mNotesControl.Name = "mNotesControl";
			this.mNotesControl.Size = new System.Drawing.Size(576, 200);
			this.mNotesControl.TabIndex = 12;
			// 
			// mScheduleSetupControl
			// 
			this.mScheduleSetupControl.Location = new System.Drawing.Point(12, 1610);
			this.mScheduleSetupControl.Name = "mScheduleSetupControl";
			this.mScheduleSetupControl.Size = new System.Drawing.Size(576, 200);
			this.mScheduleSetupControl.TabIndex = 13;
			// 
			// mSetupControl
			// 
			this.mSetupControl.Location = new System.Drawing.Point(12, 1816);
			this.mSetupControl.Name = "mSetupControl";
			this.mSetupControl.Size = new System.Drawing.Size(576, 200);
			this.mSetupControl.TabIndex = 14;
			// 
			// btnToggleIncludeAll
			// 
			this.btnToggleIncludeAll.Location = new System.Drawing.Point(507, 2028);
			this.btnToggleIncludeAll.Name = "btnToggleIncludeAll";
			this.btnToggleIncludeAll.Size = new System.Drawing.Size(75, 23);
			this.btnToggleIncludeAll.TabIndex = 15;
			this.btnToggleIncludeAll.Text = "Toggle Include All";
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
			this.mCategorizationControl.Dock = System.Windows.Forms.DockStyle.Fill;
			// 
			// ResourceUtilizationDependentCostItemRecordForm
			// 
			this.ClientSize = new System.Drawing.Size(600, 2074);
			this.Controls.Add(this.lblDependencyUtilizationAsterisk);
			this.Controls.Add(this.lblDependencyUtilizationAsteriskExplanation);
			this.Controls.Add(this.rbShowAssemblies);
			this.Controls.Add(this.rbShowResources);
			this.Controls.Add(this.rbUseColumnFilter);
			this.Controls.Add(this.rbUseInclude);
			this.Controls.Add(this.gridEmployments);
			this.Controls.Add(this.gridSourceAssemblies);
			this.Controls.Add(this.gridSourceResources);
			this.mCostCategorizationPage.Controls.Add(this.mCategorizationControl);
			this.Controls.Add(this.mCostTreeControl);
			this.Controls.Add(this.mHeaderControl);
			this.Controls.Add(this.mNotesControl);
			this.Controls.Add(this.mScheduleSetupControl);
			this.Controls.Add(this.mSetupControl);
			this.Controls.Add(this.btnToggleIncludeAll);
			this.Name = "ResourceUtilizationDependentCostItemRecordForm";
			this.Text = "Resource utilization dependent cost item record";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected System.Windows.Forms.Button btnToggleIncludeAll;
		protected TalvoNix.UserInterface.GridControlEx gridEmployments;
		protected TalvoNix.UserInterface.GridControlEx gridSourceAssemblies;
		protected TalvoNix.UserInterface.GridControlEx gridSourceResources;
		protected System.Windows.Forms.Label lblDependencyUtilizationAsterisk;
		protected System.Windows.Forms.Label lblDependencyUtilizationAsteriskExplanation;
		protected TalvoNix.UserInterface.CaptionController mCaptionController;
		protected TalvoNix.UserInterface.CostCategorizationControl mCategorizationControl;
		protected TalvoNix.UserInterface.CostTreeControl mCostTreeControl;
		protected DevExpress.XtraBars.Docking.DockManager mDockManager;
		protected TalvoNix.UserInterface.DecimalPrecisionController mDpController;
		protected TalvoNix.UserInterface.DependentCostItemHeaderControl mHeaderControl;
		protected TalvoNix.UserInterface.NotesControl mNotesControl;
		protected TalvoNix.UserInterface.ScheduleSetupControl mScheduleSetupControl;
		protected TalvoNix.UserInterface.DependentCostItemSetupControl mSetupControl;
		protected System.Windows.Forms.RadioButton rbShowAssemblies;
		protected System.Windows.Forms.RadioButton rbShowResources;
		protected System.Windows.Forms.RadioButton rbUseColumnFilter;
		protected System.Windows.Forms.RadioButton rbUseInclude;
		protected TalvoNix.UserInterface.TabPageEx mCostCategorizationPage;
	}
}
