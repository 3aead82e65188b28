namespace TalvoNix.UserInterface {
	partial class BidWizardCopyCostItemForm {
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
			this.btnToggle = new System.Windows.Forms.Button();
			this.gridCostItems = new TalvoNix.UserInterface.GridControlEx();
			this.lkupSourceJob = new DevExpress.XtraEditors.LookUpEdit();
			this.mDpController = this.DecimalPrecisionController;
			this.SuspendLayout();
			// 
			// lkupSourceJob
			// 
			this.lkupSourceJob.Location = new System.Drawing.Point(12, 52);
			this.lkupSourceJob.Name = "lkupSourceJob";
			this.lkupSourceJob.Size = new System.Drawing.Size(188, 20);
			this.lkupSourceJob.TabIndex = 0;
			// 
			// gridCostItems
			// 
			this.gridCostItems.Location = new System.Drawing.Point(12, 78);
			this.gridCostItems.Name = "gridCostItems";
			this.gridCostItems.Size = new System.Drawing.Size(576, 200);
			this.gridCostItems.TabIndex = 1;
			// 
			// btnToggle
			// 
			this.btnToggle.Location = new System.Drawing.Point(507, 290);
			this.btnToggle.Name = "btnToggle";
			this.btnToggle.Size = new System.Drawing.Size(75, 23);
			this.btnToggle.TabIndex = 2;
			this.btnToggle.Text = "Toggle";
			// 
			// BidWizardCopyCostItemForm
			// 
			this.ClientSize = new System.Drawing.Size(600, 376);
			this.Controls.Add(this.lkupSourceJob);
			this.Controls.Add(this.gridCostItems);
			this.Controls.Add(this.btnToggle);
			this.Name = "BidWizardCopyCostItemForm";
			this.Text = "Bid wizard copy cost item";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected System.Windows.Forms.Button btnToggle;
		protected TalvoNix.UserInterface.GridControlEx gridCostItems;
		protected DevExpress.XtraEditors.LookUpEdit lkupSourceJob;
		protected TalvoNix.UserInterface.DecimalPrecisionController mDpController;
	}
}
