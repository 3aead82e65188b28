namespace TalvoNix.UserInterface {
	partial class CostItemQuoteSummaryControl {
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
			this.lblQuoteCompany = new System.Windows.Forms.Label();
			this.lblQuoteContact = new System.Windows.Forms.Label();
			this.lblQuotePhoneNumber = new System.Windows.Forms.Label();
			this.lblQuoteSummaryBondValue = new System.Windows.Forms.Label();
			this.lblQuoteSummaryConditionsValue = new System.Windows.Forms.Label();
			this.lblQuoteSummaryTaxesValue = new System.Windows.Forms.Label();
			this.lblQuoteSummaryTotalValue = new System.Windows.Forms.Label();
			this.lblQuoteSummaryUnitPriceValue = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lblQuoteCompany
			// 
			this.lblQuoteCompany.Location = new System.Drawing.Point(12, 12);
			this.lblQuoteCompany.Name = "lblQuoteCompany";
			this.lblQuoteCompany.AutoSize = true;
			this.lblQuoteCompany.TabIndex = 0;
			this.lblQuoteCompany.Text = "Quote Company";
			// 
			// lblQuoteContact
			// 
			this.lblQuoteContact.Location = new System.Drawing.Point(12, 38);
			this.lblQuoteContact.Name = "lblQuoteContact";
			this.lblQuoteContact.AutoSize = true;
			this.lblQuoteContact.TabIndex = 1;
			this.lblQuoteContact.Text = "Quote Contact";
			// 
			// lblQuotePhoneNumber
			// 
			this.lblQuotePhoneNumber.Location = new System.Drawing.Point(12, 64);
			this.lblQuotePhoneNumber.Name = "lblQuotePhoneNumber";
			this.lblQuotePhoneNumber.AutoSize = true;
			this.lblQuotePhoneNumber.TabIndex = 2;
			this.lblQuotePhoneNumber.Text = "Quote Phone Number";
			// 
			// lblQuoteSummaryBondValue
			// 
			this.lblQuoteSummaryBondValue.Location = new System.Drawing.Point(12, 90);
			this.lblQuoteSummaryBondValue.Name = "lblQuoteSummaryBondValue";
			this.lblQuoteSummaryBondValue.AutoSize = true;
			this.lblQuoteSummaryBondValue.TabIndex = 3;
			this.lblQuoteSummaryBondValue.Text = "Quote Summary Bond Value";
			// 
			// lblQuoteSummaryConditionsValue
			// 
			this.lblQuoteSummaryConditionsValue.Location = new System.Drawing.Point(12, 116);
			this.lblQuoteSummaryConditionsValue.Name = "lblQuoteSummaryConditionsValue";
			this.lblQuoteSummaryConditionsValue.AutoSize = true;
			this.lblQuoteSummaryConditionsValue.TabIndex = 4;
			this.lblQuoteSummaryConditionsValue.Text = "Quote Summary Conditions Value";
			// 
			// lblQuoteSummaryTaxesValue
			// 
			this.lblQuoteSummaryTaxesValue.Location = new System.Drawing.Point(12, 142);
			this.lblQuoteSummaryTaxesValue.Name = "lblQuoteSummaryTaxesValue";
			this.lblQuoteSummaryTaxesValue.AutoSize = true;
			this.lblQuoteSummaryTaxesValue.TabIndex = 5;
			this.lblQuoteSummaryTaxesValue.Text = "Quote Summary Taxes Value";
			// 
			// lblQuoteSummaryTotalValue
			// 
			this.lblQuoteSummaryTotalValue.Location = new System.Drawing.Point(12, 168);
			this.lblQuoteSummaryTotalValue.Name = "lblQuoteSummaryTotalValue";
			this.lblQuoteSummaryTotalValue.AutoSize = true;
			this.lblQuoteSummaryTotalValue.TabIndex = 6;
			this.lblQuoteSummaryTotalValue.Text = "Quote Summary Total Value";
			// 
			// lblQuoteSummaryUnitPriceValue
			// 
			this.lblQuoteSummaryUnitPriceValue.Location = new System.Drawing.Point(12, 194);
			this.lblQuoteSummaryUnitPriceValue.Name = "lblQuoteSummaryUnitPriceValue";
			this.lblQuoteSummaryUnitPriceValue.AutoSize = true;
			this.lblQuoteSummaryUnitPriceValue.TabIndex = 7;
			this.lblQuoteSummaryUnitPriceValue.Text = "Quote Summary Unit Price Value";
			// 
			// CostItemQuoteSummaryControl
			// 
			this.Size = new System.Drawing.Size(600, 232);
			this.Controls.Add(this.lblQuoteCompany);
			this.Controls.Add(this.lblQuoteContact);
			this.Controls.Add(this.lblQuotePhoneNumber);
			this.Controls.Add(this.lblQuoteSummaryBondValue);
			this.Controls.Add(this.lblQuoteSummaryConditionsValue);
			this.Controls.Add(this.lblQuoteSummaryTaxesValue);
			this.Controls.Add(this.lblQuoteSummaryTotalValue);
			this.Controls.Add(this.lblQuoteSummaryUnitPriceValue);
			this.Name = "CostItemQuoteSummaryControl";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		public System.Windows.Forms.Label lblQuoteCompany;
		public System.Windows.Forms.Label lblQuoteContact;
		public System.Windows.Forms.Label lblQuotePhoneNumber;
		public System.Windows.Forms.Label lblQuoteSummaryBondValue;
		public System.Windows.Forms.Label lblQuoteSummaryConditionsValue;
		public System.Windows.Forms.Label lblQuoteSummaryTaxesValue;
		public System.Windows.Forms.Label lblQuoteSummaryTotalValue;
		public System.Windows.Forms.Label lblQuoteSummaryUnitPriceValue;
	}
}
