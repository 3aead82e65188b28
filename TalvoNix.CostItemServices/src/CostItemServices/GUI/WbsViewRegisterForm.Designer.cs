namespace TalvoNix.UserInterface {
	partial class WbsViewRegisterForm {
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
			this.gridCostItems = new TalvoNix.UserInterface.GridControlEx();
			this.gridDetails = new TalvoNix.UserInterface.GridControlEx();
			this.mDockManager = new DevExpress.XtraBars.Docking.DockManager(this.components);
			this.treeWbsDetails = new TalvoNix.UserInterface.TreeListEx();
			this.TreeContent = new DevExpress.XtraBars.Docking.DockPanel();
			this.SelectionControl = new TalvoNix.UserInterface.WbsSelectionControl();
			this.SuspendLayout();
			// 
			// gridCostItems
			// 
			this.gridCostItems.Location = new System.Drawing.Point(12, 12);
			this.gridCostItems.Name = "gridCostItems";
			this.gridCostItems.Size = new System.Drawing.Size(576, 200);
			this.gridCostItems.TabIndex = 0;
			// 
			// gridDetails
			// 
			this.gridDetails.Location = new System.Drawing.Point(12, 218);
			this.gridDetails.Name = "gridDetails";
			this.gridDetails.Size = new System.Drawing.Size(576, 200);
			this.gridDetails.TabIndex = 1;
			// 
			// treeWbsDetails
			// 
			this.treeWbsDetails.Location = new System.Drawing.Point(12, 424);
			this.treeWbsDetails.Name = "treeWbsDetails";
			this.treeWbsDetails.Size = new System.Drawing.Size(576, 200);
			this.treeWbsDetails.TabIndex = 2;
			// 
			// SelectionControl
			// 
			this.SelectionControl.Location = new System.Drawing.Point(12, 630);
			this.SelectionControl.Name = "SelectionControl";
			this.SelectionControl.Size = new System.Drawing.Size(576, 200);
			this.SelectionControl.TabIndex = 3;
			// 
			// mDockManager
			// 
			this.mDockManager.Form = this;
			this.TreeContent.Dock = DevExpress.XtraBars.Docking.DockingStyle.Left;
			this.TreeContent.Text = "CBS";
			this.Controls.Add(this.TreeContent);
			// 
			// WbsViewRegisterForm
			// 
			this.ClientSize = new System.Drawing.Size(600, 848);
			this.Controls.Add(this.gridCostItems);
			this.Controls.Add(this.gridDetails);
			this.Controls.Add(this.treeWbsDetails);
			this.Controls.Add(this.SelectionControl);
			this.Name = "WbsViewRegisterForm";
			this.Text = "Wbs view register";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected TalvoNix.UserInterface.GridControlEx gridCostItems;
		protected TalvoNix.UserInterface.GridControlEx gridDetails;
		protected DevExpress.XtraBars.Docking.DockManager mDockManager;
		protected TalvoNix.UserInterface.TreeListEx treeWbsDetails;
		protected DevExpress.XtraBars.Docking.DockPanel TreeContent;
		protected TalvoNix.UserInterface.WbsSelectionControl SelectionControl;
	}
}
