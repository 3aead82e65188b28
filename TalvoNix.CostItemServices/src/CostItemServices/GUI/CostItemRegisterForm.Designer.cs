namespace TalvoNix.UserInterface {
	partial class CostItemRegisterForm {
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
			this.mDockManager = new DevExpress.XtraBars.Docking.DockManager(this.components);
			this.treeCostItems = new TalvoNix.UserInterface.TreeListEx();
			this.TreeContent = new DevExpress.XtraBars.Docking.DockPanel();
			this.SuspendLayout();
			// 
			// gridCostItems
			// 
			this.gridCostItems.Location = new System.Drawing.Point(12, 12);
			this.gridCostItems.Name = "gridCostItems";
			this.gridCostItems.Size = new System.Drawing.Size(576, 200);
			this.gridCostItems.TabIndex = 0;
			this.gridCostItems.MainView = new TalvoNix.UserInterface.GridViewEx();
			this.gridCostItems.ViewCollection.Add(this.gridViewEmployments = new TalvoNix.UserInterface.GridViewEx());
			// 
			// treeCostItems
			// 
			this.treeCostItems.Location = new System.Drawing.Point(12, 218);
			this.treeCostItems.Name = "treeCostItems";
			this.treeCostItems.Size = new System.Drawing.Size(576, 200);
			this.treeCostItems.TabIndex = 1;
			// 
			// mDockManager
			// 
			this.mDockManager.Form = this;
			this.TreeContent.Dock = DevExpress.XtraBars.Docking.DockingStyle.Left;
			this.TreeContent.Text = "CBS";
			this.Controls.Add(this.TreeContent);
			// 
			// CostItemRegisterForm
			// 
			this.ClientSize = new System.Drawing.Size(600, 436);
			this.Controls.Add(this.gridCostItems);
			this.Controls.Add(this.treeCostItems);
			this.Name = "CostItemRegisterForm";
			this.Text = "Cost item register";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected TalvoNix.UserInterface.GridControlEx gridCostItems;
		private TalvoNix.UserInterface.GridViewEx gridViewEmployments;
		protected DevExpress.XtraBars.Docking.DockManager mDockManager;
		protected TalvoNix.UserInterface.TreeListEx treeCostItems;
		protected DevExpress.XtraBars.Docking.DockPanel TreeContent;
	}
}
