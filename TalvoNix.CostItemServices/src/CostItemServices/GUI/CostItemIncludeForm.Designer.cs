namespace TalvoNix.UserInterface {
	partial class CostItemIncludeForm {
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
			this.btnToggleHierarchy = new System.Windows.Forms.Button();
			this.btnToggleInclude = new System.Windows.Forms.Button();
			this.gridCostItems = new TalvoNix.UserInterface.GridControlEx();
			this.mDpController = this.DecimalPrecisionController;
			this.SuspendLayout();
			// 
			// gridCostItems
			// 
			this.gridCostItems.Location = new System.Drawing.Point(12, 12);
			this.gridCostItems.Name = "gridCostItems";
			this.gridCostItems.Size = new System.Drawing.Size(576, 200);
			this.gridCostItems.TabIndex = 0;
			// 
			// btnToggleHierarchy
			// 
			this.btnToggleHierarchy.Location = new System.Drawing.Point(426, 224);
			this.btnToggleHierarchy.Name = "btnToggleHierarchy";
			this.btnToggleHierarchy.Size = new System.Drawing.Size(75, 23);
			this.btnToggleHierarchy.TabIndex = 1;
			this.btnToggleHierarchy.Text = "Toggle Hierarchy";
			// 
			// btnToggleInclude
			// 
			this.btnToggleInclude.Location = new System.Drawing.Point(507, 224);
			this.btnToggleInclude.Name = "btnToggleInclude";
			this.btnToggleInclude.Size = new System.Drawing.Size(75, 23);
			this.btnToggleInclude.TabIndex = 2;
			this.btnToggleInclude.Text = "Toggle Include";
			// 
			// CostItemIncludeForm
			// 
			this.ClientSize = new System.Drawing.Size(600, 270);
			this.Controls.Add(this.gridCostItems);
			this.Controls.Add(this.btnToggleHierarchy);
			this.Controls.Add(this.btnToggleInclude);
			this.Name = "CostItemIncludeForm";
			this.Text = "Cost item include";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected System.Windows.Forms.Button btnToggleHierarchy;
		protected System.Windows.Forms.Button btnToggleInclude;
		protected TalvoNix.UserInterface.GridControlEx gridCostItems;
		protected TalvoNix.UserInterface.DecimalPrecisionController mDpController;
	}
}
