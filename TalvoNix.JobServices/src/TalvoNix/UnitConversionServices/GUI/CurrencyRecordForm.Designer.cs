namespace TalvoNix.UserInterface {
	partial class CurrencyRecordForm {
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
			this.label1 = new System.Windows.Forms.Label();
			this.txtName = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.cboCode = new DevExpress.XtraEditors.ComboBoxEdit();
			this.label3 = new System.Windows.Forms.Label();
			this.txtConversionRate = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.cboPositiveFormat = new DevExpress.XtraEditors.ComboBoxEdit();
			this.label5 = new System.Windows.Forms.Label();
			this.cboNegativeFormat = new DevExpress.XtraEditors.ComboBoxEdit();
			this.label6 = new System.Windows.Forms.Label();
			this.cboDecimalSymbol = new DevExpress.XtraEditors.ComboBoxEdit();
			this.label7 = new System.Windows.Forms.Label();
			this.cboDigitGroupingSeparator = new DevExpress.XtraEditors.ComboBoxEdit();
			this.label8 = new System.Windows.Forms.Label();
			this.cboDigitGrouping = new DevExpress.XtraEditors.ComboBoxEdit();
			this.label9 = new System.Windows.Forms.Label();
			this.lblChangedBy = new System.Windows.Forms.Label();
			this.label10 = new System.Windows.Forms.Label();
			this.lblChangedOn = new System.Windows.Forms.Label();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 15);
			this.label1.Name = "label1";
			this.label1.TabIndex = 0;
			this.label1.Text = "Name:";
			// 
			// txtName
			// 
			this.txtName.Location = new System.Drawing.Point(130, 12);
			this.txtName.Name = "txtName";
			this.txtName.Size = new System.Drawing.Size(230, 20);
			this.txtName.TabIndex = 1;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(12, 43);
			this.label2.Name = "label2";
			this.label2.TabIndex = 2;
			this.label2.Text = "Code:";
			// 
			// cboCode
			// 
			this.cboCode.Location = new System.Drawing.Point(130, 40);
			this.cboCode.Name = "cboCode";
			this.cboCode.Size = new System.Drawing.Size(230, 20);
			this.cboCode.TabIndex = 3;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(12, 71);
			this.label3.Name = "label3";
			this.label3.TabIndex = 4;
			this.label3.Text = "Conversion rate:";
			// 
			// txtConversionRate
			// 
			this.txtConversionRate.Location = new System.Drawing.Point(130, 68);
			this.txtConversionRate.Name = "txtConversionRate";
			this.txtConversionRate.Size = new System.Drawing.Size(230, 20);
			this.txtConversionRate.TabIndex = 5;
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(12, 99);
			this.label4.Name = "label4";
			this.label4.TabIndex = 6;
			this.label4.Text = "Positive format:";
			// 
			// cboPositiveFormat
			// 
			this.cboPositiveFormat.Location = new System.Drawing.Point(130, 96);
			this.cboPositiveFormat.Name = "cboPositiveFormat";
			this.cboPositiveFormat.Size = new System.Drawing.Size(230, 20);
			this.cboPositiveFormat.TabIndex = 7;
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(12, 127);
			this.label5.Name = "label5";
			this.label5.TabIndex = 8;
			this.label5.Text = "Negative format:";
			// 
			// cboNegativeFormat
			// 
			this.cboNegativeFormat.Location = new System.Drawing.Point(130, 124);
			this.cboNegativeFormat.Name = "cboNegativeFormat";
			this.cboNegativeFormat.Size = new System.Drawing.Size(230, 20);
			this.cboNegativeFormat.TabIndex = 9;
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(12, 155);
			this.label6.Name = "label6";
			this.label6.TabIndex = 10;
			this.label6.Text = "Decimal symbol:";
			// 
			// cboDecimalSymbol
			// 
			this.cboDecimalSymbol.Location = new System.Drawing.Point(130, 152);
			this.cboDecimalSymbol.Name = "cboDecimalSymbol";
			this.cboDecimalSymbol.Size = new System.Drawing.Size(230, 20);
			this.cboDecimalSymbol.TabIndex = 11;
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(12, 183);
			this.label7.Name = "label7";
			this.label7.TabIndex = 12;
			this.label7.Text = "Grouping symbol:";
			// 
			// cboDigitGroupingSeparator
			// 
			this.cboDigitGroupingSeparator.Location = new System.Drawing.Point(130, 180);
			this.cboDigitGroupingSeparator.Name = "cboDigitGroupingSeparator";
			this.cboDigitGroupingSeparator.Size = new System.Drawing.Size(230, 20);
			this.cboDigitGroupingSeparator.TabIndex = 13;
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point(12, 211);
			this.label8.Name = "label8";
			this.label8.TabIndex = 14;
			this.label8.Text = "Digit grouping:";
			// 
			// cboDigitGrouping
			// 
			this.cboDigitGrouping.Location = new System.Drawing.Point(130, 208);
			this.cboDigitGrouping.Name = "cboDigitGrouping";
			this.cboDigitGrouping.Size = new System.Drawing.Size(230, 20);
			this.cboDigitGrouping.TabIndex = 15;
			// 
			// label9
			// 
			this.label9.AutoSize = true;
			this.label9.Location = new System.Drawing.Point(12, 239);
			this.label9.Name = "label9";
			this.label9.TabIndex = 16;
			this.label9.Text = "Changed by:";
			// 
			// lblChangedBy
			// 
			this.lblChangedBy.Location = new System.Drawing.Point(130, 239);
			this.lblChangedBy.Name = "lblChangedBy";
			this.lblChangedBy.Size = new System.Drawing.Size(230, 13);
			this.lblChangedBy.TabIndex = 17;
			this.lblChangedBy.Text = "";
			// 
			// label10
			// 
			this.label10.AutoSize = true;
			this.label10.Location = new System.Drawing.Point(12, 259);
			this.label10.Name = "label10";
			this.label10.TabIndex = 18;
			this.label10.Text = "Changed on:";
			// 
			// lblChangedOn
			// 
			this.lblChangedOn.Location = new System.Drawing.Point(130, 259);
			this.lblChangedOn.Name = "lblChangedOn";
			this.lblChangedOn.Size = new System.Drawing.Size(230, 13);
			this.lblChangedOn.TabIndex = 19;
			this.lblChangedOn.Text = "";
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(204, 287);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 20;
			this.btnOK.Text = "OK";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(285, 287);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 21;
			this.btnCancel.Text = "Cancel";
			// 
			// CurrencyRecordForm
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(372, 322);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.Controls.Add(this.label1);
			this.Controls.Add(this.txtName);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.cboCode);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.txtConversionRate);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.cboPositiveFormat);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.cboNegativeFormat);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.cboDecimalSymbol);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.cboDigitGroupingSeparator);
			this.Controls.Add(this.label8);
			this.Controls.Add(this.cboDigitGrouping);
			this.Controls.Add(this.label9);
			this.Controls.Add(this.lblChangedBy);
			this.Controls.Add(this.label10);
			this.Controls.Add(this.lblChangedOn);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.Name = "CurrencyRecordForm";
			this.Text = "Currency";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Label label1;
		protected System.Windows.Forms.TextBox txtName;
		private System.Windows.Forms.Label label2;
		protected DevExpress.XtraEditors.ComboBoxEdit cboCode;
		private System.Windows.Forms.Label label3;
		protected System.Windows.Forms.TextBox txtConversionRate;
		private System.Windows.Forms.Label label4;
		protected DevExpress.XtraEditors.ComboBoxEdit cboPositiveFormat;
		private System.Windows.Forms.Label label5;
		protected DevExpress.XtraEditors.ComboBoxEdit cboNegativeFormat;
		private System.Windows.Forms.Label label6;
		protected DevExpress.XtraEditors.ComboBoxEdit cboDecimalSymbol;
		private System.Windows.Forms.Label label7;
		protected DevExpress.XtraEditors.ComboBoxEdit cboDigitGroupingSeparator;
		private System.Windows.Forms.Label label8;
		protected DevExpress.XtraEditors.ComboBoxEdit cboDigitGrouping;
		private System.Windows.Forms.Label label9;
		protected System.Windows.Forms.Label lblChangedBy;
		private System.Windows.Forms.Label label10;
		protected System.Windows.Forms.Label lblChangedOn;
		protected System.Windows.Forms.Button btnOK;
		protected System.Windows.Forms.Button btnCancel;
	}
}
