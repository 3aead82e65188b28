namespace TalvoNix.UserInterface {
	partial class BidWizardCostItemForm {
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
			this.lkupDefaultSourceJob = new DevExpress.XtraEditors.LookUpEdit();
			this.mDpController = this.DecimalPrecisionController;
			this.SuspendLayout();
			// 
			// lkupDefaultSourceJob
			// 
			this.lkupDefaultSourceJob.Location = new System.Drawing.Point(12, 52);
			this.lkupDefaultSourceJob.Name = "lkupDefaultSourceJob";
			this.lkupDefaultSourceJob.Size = new System.Drawing.Size(188, 20);
			this.lkupDefaultSourceJob.TabIndex = 0;
			// 
			// gridCostItems
			// 
			this.gridCostItems.Location = new System.Drawing.Point(12, 78);
			this.gridCostItems.Name = "gridCostItems";
			this.gridCostItems.Size = new System.Drawing.Size(576, 200);
			this.gridCostItems.TabIndex = 1;
			// 
			// BidWizardCostItemForm
			// 
			this.ClientSize = new System.Drawing.Size(600, 336);
			this.Controls.Add(this.lkupDefaultSourceJob);
			this.Controls.Add(this.gridCostItems);
			this.Name = "BidWizardCostItemForm";
			this.Text = "Bid wizard cost item";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected TalvoNix.UserInterface.GridControlEx gridCostItems;
		protected DevExpress.XtraEditors.LookUpEdit lkupDefaultSourceJob;
		protected TalvoNix.UserInterface.DecimalPrecisionController mDpController;
	}
}
