namespace TalvoNix.UserInterface {
	partial class CostItemSubtotalCalculatorForm {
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
			this.lblColumnManHours = new System.Windows.Forms.Label();
			this.lblColumnName = new System.Windows.Forms.Label();
			this.lblColumnTotal = new System.Windows.Forms.Label();
			this.lblMHdivUCSubtotal = new System.Windows.Forms.Label();
			this.lblManHoursTotal = new System.Windows.Forms.Label();
			this.lblUCSubtotal = new System.Windows.Forms.Label();
			this.lblUCdivMHSubtotal = new System.Windows.Forms.Label();
			this.txtQuantity = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// lblColumnManHours
			// 
			this.lblColumnManHours.Location = new System.Drawing.Point(12, 12);
			this.lblColumnManHours.Name = "lblColumnManHours";
			this.lblColumnManHours.AutoSize = true;
			this.lblColumnManHours.TabIndex = 0;
			this.lblColumnManHours.Text = "Column Man Hours";
			// 
			// lblColumnName
			// 
			this.lblColumnName.Location = new System.Drawing.Point(12, 38);
			this.lblColumnName.Name = "lblColumnName";
			this.lblColumnName.AutoSize = true;
			this.lblColumnName.TabIndex = 1;
			this.lblColumnName.Text = "Column Name";
			// 
			// lblColumnTotal
			// 
			this.lblColumnTotal.Location = new System.Drawing.Point(12, 64);
			this.lblColumnTotal.Name = "lblColumnTotal";
			this.lblColumnTotal.AutoSize = true;
			this.lblColumnTotal.TabIndex = 2;
			this.lblColumnTotal.Text = "Column Total";
			// 
			// lblMHdivUCSubtotal
			// 
			this.lblMHdivUCSubtotal.Location = new System.Drawing.Point(12, 90);
			this.lblMHdivUCSubtotal.Name = "lblMHdivUCSubtotal";
			this.lblMHdivUCSubtotal.AutoSize = true;
			this.lblMHdivUCSubtotal.TabIndex = 3;
			this.lblMHdivUCSubtotal.Text = "MHdiv UCSubtotal";
			// 
			// lblManHoursTotal
			// 
			this.lblManHoursTotal.Location = new System.Drawing.Point(12, 116);
			this.lblManHoursTotal.Name = "lblManHoursTotal";
			this.lblManHoursTotal.AutoSize = true;
			this.lblManHoursTotal.TabIndex = 4;
			this.lblManHoursTotal.Text = "Man Hours Total";
			// 
			// lblUCSubtotal
			// 
			this.lblUCSubtotal.Location = new System.Drawing.Point(12, 142);
			this.lblUCSubtotal.Name = "lblUCSubtotal";
			this.lblUCSubtotal.AutoSize = true;
			this.lblUCSubtotal.TabIndex = 5;
			this.lblUCSubtotal.Text = "UCSubtotal";
			// 
			// lblUCdivMHSubtotal
			// 
			this.lblUCdivMHSubtotal.Location = new System.Drawing.Point(12, 168);
			this.lblUCdivMHSubtotal.Name = "lblUCdivMHSubtotal";
			this.lblUCdivMHSubtotal.AutoSize = true;
			this.lblUCdivMHSubtotal.TabIndex = 6;
			this.lblUCdivMHSubtotal.Text = "UCdiv MHSubtotal";
			// 
			// txtQuantity
			// 
			this.txtQuantity.Location = new System.Drawing.Point(12, 194);
			this.txtQuantity.Name = "txtQuantity";
			this.txtQuantity.Size = new System.Drawing.Size(188, 20);
			this.txtQuantity.TabIndex = 7;
			// 
			// CostItemSubtotalCalculatorForm
			// 
			this.ClientSize = new System.Drawing.Size(600, 232);
			this.Controls.Add(this.lblColumnManHours);
			this.Controls.Add(this.lblColumnName);
			this.Controls.Add(this.lblColumnTotal);
			this.Controls.Add(this.lblMHdivUCSubtotal);
			this.Controls.Add(this.lblManHoursTotal);
			this.Controls.Add(this.lblUCSubtotal);
			this.Controls.Add(this.lblUCdivMHSubtotal);
			this.Controls.Add(this.txtQuantity);
			this.Name = "CostItemSubtotalCalculatorForm";
			this.Text = "Cost item subtotal calculator";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected System.Windows.Forms.Label lblColumnManHours;
		protected System.Windows.Forms.Label lblColumnName;
		protected System.Windows.Forms.Label lblColumnTotal;
		protected System.Windows.Forms.Label lblMHdivUCSubtotal;
		protected System.Windows.Forms.Label lblManHoursTotal;
		protected System.Windows.Forms.Label lblUCSubtotal;
		protected System.Windows.Forms.Label lblUCdivMHSubtotal;
		protected System.Windows.Forms.TextBox txtQuantity;
	}
}
