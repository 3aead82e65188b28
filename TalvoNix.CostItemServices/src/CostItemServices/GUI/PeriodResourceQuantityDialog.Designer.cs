namespace TalvoNix.CostItemServices.GUI {
	partial class PeriodResourceQuantityDialog {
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
			this.lblCostItem = new System.Windows.Forms.Label();
			this.lblPeriods = new System.Windows.Forms.Label();
			this.numPeriods = new System.Windows.Forms.NumericUpDown();
			this.btnReSpread = new System.Windows.Forms.Button();
			this.gridPeriods = new System.Windows.Forms.DataGridView();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.numPeriods)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gridPeriods)).BeginInit();
			this.SuspendLayout();
			// 
			// lblCostItem
			// 
			this.lblCostItem.Location = new System.Drawing.Point(12, 15);
			this.lblCostItem.Name = "lblCostItem";
			this.lblCostItem.Size = new System.Drawing.Size(330, 20);
			this.lblCostItem.TabIndex = 0;
			this.lblCostItem.Text = "";
			this.lblCostItem.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			// 
			// lblPeriods
			// 
			this.lblPeriods.Location = new System.Drawing.Point(350, 15);
			this.lblPeriods.Name = "lblPeriods";
			this.lblPeriods.Size = new System.Drawing.Size(70, 20);
			this.lblPeriods.TabIndex = 1;
			this.lblPeriods.Text = "Periods:";
			this.lblPeriods.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			// 
			// numPeriods
			// 
			this.numPeriods.Location = new System.Drawing.Point(420, 12);
			this.numPeriods.Name = "numPeriods";
			this.numPeriods.Size = new System.Drawing.Size(60, 20);
			this.numPeriods.TabIndex = 2;
			this.numPeriods.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.numPeriods.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			this.numPeriods.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
			this.numPeriods.Value = new decimal(new int[] { 1, 0, 0, 0 });
			// 
			// btnReSpread
			// 
			this.btnReSpread.Location = new System.Drawing.Point(500, 10);
			this.btnReSpread.Name = "btnReSpread";
			this.btnReSpread.Size = new System.Drawing.Size(112, 23);
			this.btnReSpread.TabIndex = 3;
			this.btnReSpread.Text = "Re-spread...";
			this.btnReSpread.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			// 
			// gridPeriods
			// 
			this.gridPeriods.Location = new System.Drawing.Point(12, 42);
			this.gridPeriods.Name = "gridPeriods";
			this.gridPeriods.Size = new System.Drawing.Size(600, 236);
			this.gridPeriods.TabIndex = 4;
			this.gridPeriods.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.gridPeriods.AllowUserToAddRows = false;
			this.gridPeriods.AllowUserToDeleteRows = false;
			this.gridPeriods.RowHeadersVisible = false;
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(456, 287);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 5;
			this.btnOK.Text = "OK";
			this.btnOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(537, 287);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 6;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			// 
			// PeriodResourceQuantityDialog
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(624, 320);
			this.Controls.Add(this.lblCostItem);
			this.Controls.Add(this.lblPeriods);
			this.Controls.Add(this.numPeriods);
			this.Controls.Add(this.btnReSpread);
			this.Controls.Add(this.gridPeriods);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.MinimizeBox = false;
			this.Name = "PeriodResourceQuantityDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Resource Periods";
			((System.ComponentModel.ISupportInitialize)(this.numPeriods)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gridPeriods)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Label lblCostItem;
		private System.Windows.Forms.Label lblPeriods;
		private System.Windows.Forms.NumericUpDown numPeriods;
		private System.Windows.Forms.Button btnReSpread;
		private System.Windows.Forms.DataGridView gridPeriods;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
	}
}
