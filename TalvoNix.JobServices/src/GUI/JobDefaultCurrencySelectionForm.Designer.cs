namespace TalvoNix.UserInterface {
	partial class JobDefaultCurrencySelectionForm {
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
			this.lblTop = new System.Windows.Forms.Label();
			this.rbUseUSD = new System.Windows.Forms.RadioButton();
			this.rbUseLibrary = new System.Windows.Forms.RadioButton();
			this.cboCurrencies = new DevExpress.XtraEditors.ComboBoxEdit();
			this.rbUseNew = new System.Windows.Forms.RadioButton();
			this.pnlNewCurrency = new System.Windows.Forms.Panel();
			this.label1 = new System.Windows.Forms.Label();
			this.txtName = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.cboCode = new DevExpress.XtraEditors.ComboBoxEdit();
			this.label3 = new System.Windows.Forms.Label();
			this.txtRate = new System.Windows.Forms.TextBox();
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
			this.btnClear = new System.Windows.Forms.Button();
			this.chkRemember = new System.Windows.Forms.CheckBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.pnlNewCurrency.SuspendLayout();
			this.SuspendLayout();
			// 
			// lblTop
			// 
			this.lblTop.Location = new System.Drawing.Point(12, 9);
			this.lblTop.Name = "lblTop";
			this.lblTop.Size = new System.Drawing.Size(348, 40);
			this.lblTop.TabIndex = 0;
			this.lblTop.Text = "";
			// 
			// rbUseUSD
			// 
			this.rbUseUSD.Location = new System.Drawing.Point(12, 52);
			this.rbUseUSD.Name = "rbUseUSD";
			this.rbUseUSD.Size = new System.Drawing.Size(348, 20);
			this.rbUseUSD.TabIndex = 1;
			this.rbUseUSD.Text = "US Dollar";
			// 
			// rbUseLibrary
			// 
			this.rbUseLibrary.Location = new System.Drawing.Point(12, 74);
			this.rbUseLibrary.Name = "rbUseLibrary";
			this.rbUseLibrary.Size = new System.Drawing.Size(150, 20);
			this.rbUseLibrary.TabIndex = 2;
			this.rbUseLibrary.Text = "From the library:";
			// 
			// cboCurrencies
			// 
			this.cboCurrencies.Location = new System.Drawing.Point(170, 74);
			this.cboCurrencies.Name = "cboCurrencies";
			this.cboCurrencies.Size = new System.Drawing.Size(190, 20);
			this.cboCurrencies.TabIndex = 3;
			// 
			// rbUseNew
			// 
			this.rbUseNew.Location = new System.Drawing.Point(12, 96);
			this.rbUseNew.Name = "rbUseNew";
			this.rbUseNew.Size = new System.Drawing.Size(348, 20);
			this.rbUseNew.TabIndex = 4;
			this.rbUseNew.Text = "New currency:";
			// 
			// pnlNewCurrency
			// 
			this.pnlNewCurrency.Controls.Add(this.label1);
			this.pnlNewCurrency.Controls.Add(this.txtName);
			this.pnlNewCurrency.Controls.Add(this.label2);
			this.pnlNewCurrency.Controls.Add(this.cboCode);
			this.pnlNewCurrency.Controls.Add(this.label3);
			this.pnlNewCurrency.Controls.Add(this.txtRate);
			this.pnlNewCurrency.Controls.Add(this.label4);
			this.pnlNewCurrency.Controls.Add(this.cboPositiveFormat);
			this.pnlNewCurrency.Controls.Add(this.label5);
			this.pnlNewCurrency.Controls.Add(this.cboNegativeFormat);
			this.pnlNewCurrency.Controls.Add(this.label6);
			this.pnlNewCurrency.Controls.Add(this.cboDecimalSymbol);
			this.pnlNewCurrency.Controls.Add(this.label7);
			this.pnlNewCurrency.Controls.Add(this.cboDigitGroupingSeparator);
			this.pnlNewCurrency.Controls.Add(this.label8);
			this.pnlNewCurrency.Controls.Add(this.cboDigitGrouping);
			this.pnlNewCurrency.Controls.Add(this.btnClear);
			this.pnlNewCurrency.Location = new System.Drawing.Point(28, 118);
			this.pnlNewCurrency.Name = "pnlNewCurrency";
			this.pnlNewCurrency.Size = new System.Drawing.Size(332, 216);
			this.pnlNewCurrency.TabIndex = 5;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(0, 3);
			this.label1.Name = "label1";
			this.label1.TabIndex = 6;
			this.label1.Text = "Name:";
			// 
			// txtName
			// 
			this.txtName.Location = new System.Drawing.Point(130, 0);
			this.txtName.Name = "txtName";
			this.txtName.Size = new System.Drawing.Size(200, 20);
			this.txtName.TabIndex = 7;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(0, 30);
			this.label2.Name = "label2";
			this.label2.TabIndex = 8;
			this.label2.Text = "Symbol:";
			// 
			// cboCode
			// 
			this.cboCode.Location = new System.Drawing.Point(130, 27);
			this.cboCode.Name = "cboCode";
			this.cboCode.Size = new System.Drawing.Size(200, 20);
			this.cboCode.TabIndex = 9;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(0, 57);
			this.label3.Name = "label3";
			this.label3.TabIndex = 10;
			this.label3.Text = "Exchange rate:";
			// 
			// txtRate
			// 
			this.txtRate.Location = new System.Drawing.Point(130, 54);
			this.txtRate.Name = "txtRate";
			this.txtRate.Size = new System.Drawing.Size(200, 20);
			this.txtRate.TabIndex = 11;
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(0, 84);
			this.label4.Name = "label4";
			this.label4.TabIndex = 12;
			this.label4.Text = "Positive format:";
			// 
			// cboPositiveFormat
			// 
			this.cboPositiveFormat.Location = new System.Drawing.Point(130, 81);
			this.cboPositiveFormat.Name = "cboPositiveFormat";
			this.cboPositiveFormat.Size = new System.Drawing.Size(200, 20);
			this.cboPositiveFormat.TabIndex = 13;
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(0, 111);
			this.label5.Name = "label5";
			this.label5.TabIndex = 14;
			this.label5.Text = "Negative format:";
			// 
			// cboNegativeFormat
			// 
			this.cboNegativeFormat.Location = new System.Drawing.Point(130, 108);
			this.cboNegativeFormat.Name = "cboNegativeFormat";
			this.cboNegativeFormat.Size = new System.Drawing.Size(200, 20);
			this.cboNegativeFormat.TabIndex = 15;
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(0, 138);
			this.label6.Name = "label6";
			this.label6.TabIndex = 16;
			this.label6.Text = "Decimal symbol:";
			// 
			// cboDecimalSymbol
			// 
			this.cboDecimalSymbol.Location = new System.Drawing.Point(130, 135);
			this.cboDecimalSymbol.Name = "cboDecimalSymbol";
			this.cboDecimalSymbol.Size = new System.Drawing.Size(200, 20);
			this.cboDecimalSymbol.TabIndex = 17;
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(0, 165);
			this.label7.Name = "label7";
			this.label7.TabIndex = 18;
			this.label7.Text = "Grouping symbol:";
			// 
			// cboDigitGroupingSeparator
			// 
			this.cboDigitGroupingSeparator.Location = new System.Drawing.Point(130, 162);
			this.cboDigitGroupingSeparator.Name = "cboDigitGroupingSeparator";
			this.cboDigitGroupingSeparator.Size = new System.Drawing.Size(200, 20);
			this.cboDigitGroupingSeparator.TabIndex = 19;
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point(0, 192);
			this.label8.Name = "label8";
			this.label8.TabIndex = 20;
			this.label8.Text = "Digit grouping:";
			// 
			// cboDigitGrouping
			// 
			this.cboDigitGrouping.Location = new System.Drawing.Point(130, 189);
			this.cboDigitGrouping.Name = "cboDigitGrouping";
			this.cboDigitGrouping.Size = new System.Drawing.Size(130, 20);
			this.cboDigitGrouping.TabIndex = 21;
			// 
			// btnClear
			// 
			this.btnClear.Location = new System.Drawing.Point(267, 188);
			this.btnClear.Name = "btnClear";
			this.btnClear.Size = new System.Drawing.Size(65, 23);
			this.btnClear.TabIndex = 22;
			this.btnClear.Text = "Clear";
			// 
			// chkRemember
			// 
			this.chkRemember.Location = new System.Drawing.Point(12, 344);
			this.chkRemember.Name = "chkRemember";
			this.chkRemember.Size = new System.Drawing.Size(348, 20);
			this.chkRemember.TabIndex = 23;
			this.chkRemember.Text = "Remember my choice";
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(204, 374);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 24;
			this.btnOK.Text = "OK";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(285, 374);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 25;
			this.btnCancel.Text = "Cancel";
			// 
			// JobDefaultCurrencySelectionForm
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(372, 409);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.Controls.Add(this.lblTop);
			this.Controls.Add(this.rbUseUSD);
			this.Controls.Add(this.rbUseLibrary);
			this.Controls.Add(this.cboCurrencies);
			this.Controls.Add(this.rbUseNew);
			this.Controls.Add(this.pnlNewCurrency);
			this.Controls.Add(this.chkRemember);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.Name = "JobDefaultCurrencySelectionForm";
			this.Text = "Default Currency";
			this.pnlNewCurrency.ResumeLayout(false);
			this.pnlNewCurrency.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected System.Windows.Forms.Label lblTop;
		protected System.Windows.Forms.RadioButton rbUseUSD;
		protected System.Windows.Forms.RadioButton rbUseLibrary;
		protected DevExpress.XtraEditors.ComboBoxEdit cboCurrencies;
		protected System.Windows.Forms.RadioButton rbUseNew;
		protected System.Windows.Forms.Panel pnlNewCurrency;
		private System.Windows.Forms.Label label1;
		protected System.Windows.Forms.TextBox txtName;
		private System.Windows.Forms.Label label2;
		protected DevExpress.XtraEditors.ComboBoxEdit cboCode;
		private System.Windows.Forms.Label label3;
		protected System.Windows.Forms.TextBox txtRate;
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
		protected System.Windows.Forms.Button btnClear;
		protected System.Windows.Forms.CheckBox chkRemember;
		protected System.Windows.Forms.Button btnOK;
		protected System.Windows.Forms.Button btnCancel;
	}
}
