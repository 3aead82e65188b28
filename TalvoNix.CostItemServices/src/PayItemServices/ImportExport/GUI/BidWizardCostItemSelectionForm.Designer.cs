namespace TalvoNix.UserInterface {
	partial class BidWizardCostItemSelectionForm {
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
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOk = new System.Windows.Forms.Button();
			this.mDpController = this.DecimalPrecisionController;
			this.mGrid = new TalvoNix.UserInterface.GridControlEx();
			this.SuspendLayout();
			// 
			// mGrid
			// 
			this.mGrid.Location = new System.Drawing.Point(12, 12);
			this.mGrid.Name = "mGrid";
			this.mGrid.Size = new System.Drawing.Size(576, 200);
			this.mGrid.TabIndex = 0;
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(426, 224);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 1;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			// 
			// btnOk
			// 
			this.btnOk.Location = new System.Drawing.Point(507, 224);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(75, 23);
			this.btnOk.TabIndex = 2;
			this.btnOk.Text = "OK";
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			// 
			// BidWizardCostItemSelectionForm
			// 
			this.AcceptButton = this.btnOk;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(600, 270);
			this.Controls.Add(this.mGrid);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOk);
			this.Name = "BidWizardCostItemSelectionForm";
			this.Text = "Bid wizard cost item selection";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected System.Windows.Forms.Button btnCancel;
		protected System.Windows.Forms.Button btnOk;
		protected TalvoNix.UserInterface.DecimalPrecisionController mDpController;
		protected TalvoNix.UserInterface.GridControlEx mGrid;
	}
}
