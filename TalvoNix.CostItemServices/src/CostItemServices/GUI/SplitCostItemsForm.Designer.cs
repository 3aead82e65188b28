namespace TalvoNix.UserInterface {
	partial class SplitCostItemsForm {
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
			this.lblNumberOfParts = new System.Windows.Forms.Label();
			this.numNumberOfParts = new System.Windows.Forms.NumericUpDown();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.numNumberOfParts)).BeginInit();
			this.SuspendLayout();
			// 
			// lblNumberOfParts
			// 
			this.lblNumberOfParts.Location = new System.Drawing.Point(12, 16);
			this.lblNumberOfParts.Name = "lblNumberOfParts";
			this.lblNumberOfParts.Size = new System.Drawing.Size(160, 20);
			this.lblNumberOfParts.TabIndex = 0;
			this.lblNumberOfParts.Text = "Number of parts:";
			// 
			// numNumberOfParts
			// 
			this.numNumberOfParts.Location = new System.Drawing.Point(180, 14);
			this.numNumberOfParts.Name = "numNumberOfParts";
			this.numNumberOfParts.Size = new System.Drawing.Size(112, 20);
			this.numNumberOfParts.TabIndex = 1;
			this.numNumberOfParts.Minimum = new decimal(new int[] { 2, 0, 0, 0 });
			this.numNumberOfParts.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
			this.numNumberOfParts.Value = new decimal(new int[] { 2, 0, 0, 0 });
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(136, 55);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 2;
			this.btnOK.Text = "OK";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(217, 55);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "Cancel";
			// 
			// SplitCostItemsForm
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(304, 90);
			this.Controls.Add(this.lblNumberOfParts);
			this.Controls.Add(this.numNumberOfParts);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SplitCostItemsForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Split Cost Item";
			((System.ComponentModel.ISupportInitialize)(this.numNumberOfParts)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Label lblNumberOfParts;
		private System.Windows.Forms.NumericUpDown numNumberOfParts;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
	}
}
