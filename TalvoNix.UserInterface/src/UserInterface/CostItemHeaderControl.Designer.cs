namespace TalvoNix.UserInterface {
	partial class CostItemHeaderControl {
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
			this.lblPayQty = new System.Windows.Forms.Label();
			this.lkupAlternate = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupCostSegment = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupCostSource = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupCurrency = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupCurrencyParent = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupCurrencyTop = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupPayItemAssign = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupUM = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupUMParent = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupUMTop = new DevExpress.XtraEditors.LookUpEdit();
			this.txtCode = new System.Windows.Forms.TextBox();
			this.txtCodeParent = new System.Windows.Forms.TextBox();
			this.txtCodeTop = new System.Windows.Forms.TextBox();
			this.txtDescription = new System.Windows.Forms.TextBox();
			this.txtDescriptionParent = new System.Windows.Forms.TextBox();
			this.txtDescriptionTop = new System.Windows.Forms.TextBox();
			this.txtPIDescription = new System.Windows.Forms.TextBox();
			this.txtPILineNumber = new System.Windows.Forms.TextBox();
			this.txtToQuantity = new System.Windows.Forms.TextBox();
			this.txtToQuantityParent = new System.Windows.Forms.TextBox();
			this.txtToQuantityTop = new System.Windows.Forms.TextBox();
			this.txtTotalCost = new System.Windows.Forms.TextBox();
			this.txtTotalCostParent = new System.Windows.Forms.TextBox();
			this.txtTotalCostTop = new System.Windows.Forms.TextBox();
			this.txtUnitCost = new System.Windows.Forms.TextBox();
			this.txtUnitCostParent = new System.Windows.Forms.TextBox();
			this.txtUnitCostTop = new System.Windows.Forms.TextBox();
			this.txtCbsCode = new TalvoNix.UserInterface.TextBoxEx();
			this.txtCbsCodeParent = new TalvoNix.UserInterface.TextBoxEx();
			this.txtCbsCodeTop = new TalvoNix.UserInterface.TextBoxEx();
			this.SuspendLayout();
			// 
			// lblPayQty
			// 
			this.lblPayQty.Location = new System.Drawing.Point(12, 12);
			this.lblPayQty.Name = "lblPayQty";
			this.lblPayQty.AutoSize = true;
			this.lblPayQty.TabIndex = 0;
			this.lblPayQty.Text = "Pay Qty";
			// 
			// lkupAlternate
			// 
			this.lkupAlternate.Location = new System.Drawing.Point(12, 38);
			this.lkupAlternate.Name = "lkupAlternate";
			this.lkupAlternate.Size = new System.Drawing.Size(188, 20);
			this.lkupAlternate.TabIndex = 1;
			// 
			// lkupCostSegment
			// 
			this.lkupCostSegment.Location = new System.Drawing.Point(12, 64);
			this.lkupCostSegment.Name = "lkupCostSegment";
			this.lkupCostSegment.Size = new System.Drawing.Size(188, 20);
			this.lkupCostSegment.TabIndex = 2;
			// 
			// lkupCostSource
			// 
			this.lkupCostSource.Location = new System.Drawing.Point(12, 90);
			this.lkupCostSource.Name = "lkupCostSource";
			this.lkupCostSource.Size = new System.Drawing.Size(188, 20);
			this.lkupCostSource.TabIndex = 3;
			// 
			// lkupCurrency
			// 
			this.lkupCurrency.Location = new System.Drawing.Point(12, 116);
			this.lkupCurrency.Name = "lkupCurrency";
			this.lkupCurrency.Size = new System.Drawing.Size(188, 20);
			this.lkupCurrency.TabIndex = 4;
			// 
			// lkupCurrencyParent
			// 
			this.lkupCurrencyParent.Location = new System.Drawing.Point(12, 142);
			this.lkupCurrencyParent.Name = "lkupCurrencyParent";
			this.lkupCurrencyParent.Size = new System.Drawing.Size(188, 20);
			this.lkupCurrencyParent.TabIndex = 5;
			// 
			// lkupCurrencyTop
			// 
			this.lkupCurrencyTop.Location = new System.Drawing.Point(12, 168);
			this.lkupCurrencyTop.Name = "lkupCurrencyTop";
			this.lkupCurrencyTop.Size = new System.Drawing.Size(188, 20);
			this.lkupCurrencyTop.TabIndex = 6;
			// 
			// lkupPayItemAssign
			// 
			this.lkupPayItemAssign.Location = new System.Drawing.Point(12, 194);
			this.lkupPayItemAssign.Name = "lkupPayItemAssign";
			this.lkupPayItemAssign.Size = new System.Drawing.Size(188, 20);
			this.lkupPayItemAssign.TabIndex = 7;
			// 
			// lkupUM
			// 
			this.lkupUM.Location = new System.Drawing.Point(12, 220);
			this.lkupUM.Name = "lkupUM";
			this.lkupUM.Size = new System.Drawing.Size(188, 20);
			this.lkupUM.TabIndex = 8;
			// 
			// lkupUMParent
			// 
			this.lkupUMParent.Location = new System.Drawing.Point(12, 246);
			this.lkupUMParent.Name = "lkupUMParent";
			this.lkupUMParent.Size = new System.Drawing.Size(188, 20);
			this.lkupUMParent.TabIndex = 9;
			// 
			// lkupUMTop
			// 
			this.lkupUMTop.Location = new System.Drawing.Point(12, 272);
			this.lkupUMTop.Name = "lkupUMTop";
			this.lkupUMTop.Size = new System.Drawing.Size(188, 20);
			this.lkupUMTop.TabIndex = 10;
			// 
			// txtCode
			// 
			this.txtCode.Location = new System.Drawing.Point(12, 298);
			this.txtCode.Name = "txtCode";
			this.txtCode.Size = new System.Drawing.Size(188, 20);
			this.txtCode.TabIndex = 11;
			// 
			// txtCodeParent
			// 
			this.txtCodeParent.Location = new System.Drawing.Point(12, 324);
			this.txtCodeParent.Name = "txtCodeParent";
			this.txtCodeParent.Size = new System.Drawing.Size(188, 20);
			this.txtCodeParent.TabIndex = 12;
			// 
			// txtCodeTop
			// 
			this.txtCodeTop.Location = new System.Drawing.Point(12, 350);
			this.txtCodeTop.Name = "txtCodeTop";
			this.txtCodeTop.Size = new System.Drawing.Size(188, 20);
			this.txtCodeTop.TabIndex = 13;
			// 
			// txtDescription
			// 
			this.txtDescription.Location = new System.Drawing.Point(12, 376);
			this.txtDescription.Name = "txtDescription";
			this.txtDescription.Size = new System.Drawing.Size(188, 20);
			this.txtDescription.TabIndex = 14;
			// 
			// txtDescriptionParent
			// 
			this.txtDescriptionParent.Location = new System.Drawing.Point(12, 402);
			this.txtDescriptionParent.Name = "txtDescriptionParent";
			this.txtDescriptionParent.Size = new System.Drawing.Size(188, 20);
			this.txtDescriptionParent.TabIndex = 15;
			// 
			// txtDescriptionTop
			// 
			this.txtDescriptionTop.Location = new System.Drawing.Point(12, 428);
			this.txtDescriptionTop.Name = "txtDescriptionTop";
			this.txtDescriptionTop.Size = new System.Drawing.Size(188, 20);
			this.txtDescriptionTop.TabIndex = 16;
			// 
			// txtPIDescription
			// 
			this.txtPIDescription.Location = new System.Drawing.Point(12, 454);
			this.txtPIDescription.Name = "txtPIDescription";
			this.txtPIDescription.Size = new System.Drawing.Size(188, 20);
			this.txtPIDescription.TabIndex = 17;
			// 
			// txtPILineNumber
			// 
			this.txtPILineNumber.Location = new System.Drawing.Point(212, 12);
			this.txtPILineNumber.Name = "txtPILineNumber";
			this.txtPILineNumber.Size = new System.Drawing.Size(188, 20);
			this.txtPILineNumber.TabIndex = 18;
			// 
			// txtToQuantity
			// 
			this.txtToQuantity.Location = new System.Drawing.Point(212, 38);
			this.txtToQuantity.Name = "txtToQuantity";
			this.txtToQuantity.Size = new System.Drawing.Size(188, 20);
			this.txtToQuantity.TabIndex = 19;
			// 
			// txtToQuantityParent
			// 
			this.txtToQuantityParent.Location = new System.Drawing.Point(212, 64);
			this.txtToQuantityParent.Name = "txtToQuantityParent";
			this.txtToQuantityParent.Size = new System.Drawing.Size(188, 20);
			this.txtToQuantityParent.TabIndex = 20;
			// 
			// txtToQuantityTop
			// 
			this.txtToQuantityTop.Location = new System.Drawing.Point(212, 90);
			this.txtToQuantityTop.Name = "txtToQuantityTop";
			this.txtToQuantityTop.Size = new System.Drawing.Size(188, 20);
			this.txtToQuantityTop.TabIndex = 21;
			// 
			// txtTotalCost
			// 
			this.txtTotalCost.Location = new System.Drawing.Point(212, 116);
			this.txtTotalCost.Name = "txtTotalCost";
			this.txtTotalCost.Size = new System.Drawing.Size(188, 20);
			this.txtTotalCost.TabIndex = 22;
			// 
			// txtTotalCostParent
			// 
			this.txtTotalCostParent.Location = new System.Drawing.Point(212, 142);
			this.txtTotalCostParent.Name = "txtTotalCostParent";
			this.txtTotalCostParent.Size = new System.Drawing.Size(188, 20);
			this.txtTotalCostParent.TabIndex = 23;
			// 
			// txtTotalCostTop
			// 
			this.txtTotalCostTop.Location = new System.Drawing.Point(212, 168);
			this.txtTotalCostTop.Name = "txtTotalCostTop";
			this.txtTotalCostTop.Size = new System.Drawing.Size(188, 20);
			this.txtTotalCostTop.TabIndex = 24;
			// 
			// txtUnitCost
			// 
			this.txtUnitCost.Location = new System.Drawing.Point(212, 194);
			this.txtUnitCost.Name = "txtUnitCost";
			this.txtUnitCost.Size = new System.Drawing.Size(188, 20);
			this.txtUnitCost.TabIndex = 25;
			// 
			// txtUnitCostParent
			// 
			this.txtUnitCostParent.Location = new System.Drawing.Point(212, 220);
			this.txtUnitCostParent.Name = "txtUnitCostParent";
			this.txtUnitCostParent.Size = new System.Drawing.Size(188, 20);
			this.txtUnitCostParent.TabIndex = 26;
			// 
			// txtUnitCostTop
			// 
			this.txtUnitCostTop.Location = new System.Drawing.Point(212, 246);
			this.txtUnitCostTop.Name = "txtUnitCostTop";
			this.txtUnitCostTop.Size = new System.Drawing.Size(188, 20);
			this.txtUnitCostTop.TabIndex = 27;
			// 
			// txtCbsCode
			// 
			this.txtCbsCode.Location = new System.Drawing.Point(212, 272);
			this.txtCbsCode.Name = "txtCbsCode";
			this.txtCbsCode.Size = new System.Drawing.Size(188, 20);
			this.txtCbsCode.TabIndex = 28;
			// 
			// txtCbsCodeParent
			// 
			this.txtCbsCodeParent.Location = new System.Drawing.Point(212, 298);
			this.txtCbsCodeParent.Name = "txtCbsCodeParent";
			this.txtCbsCodeParent.Size = new System.Drawing.Size(188, 20);
			this.txtCbsCodeParent.TabIndex = 29;
			// 
			// txtCbsCodeTop
			// 
			this.txtCbsCodeTop.Location = new System.Drawing.Point(212, 324);
			this.txtCbsCodeTop.Name = "txtCbsCodeTop";
			this.txtCbsCodeTop.Size = new System.Drawing.Size(188, 20);
			this.txtCbsCodeTop.TabIndex = 30;
			// 
			// CostItemHeaderControl
			// 
			this.Size = new System.Drawing.Size(600, 492);
			this.Controls.Add(this.lblPayQty);
			this.Controls.Add(this.lkupAlternate);
			this.Controls.Add(this.lkupCostSegment);
			this.Controls.Add(this.lkupCostSource);
			this.Controls.Add(this.lkupCurrency);
			this.Controls.Add(this.lkupCurrencyParent);
			this.Controls.Add(this.lkupCurrencyTop);
			this.Controls.Add(this.lkupPayItemAssign);
			this.Controls.Add(this.lkupUM);
			this.Controls.Add(this.lkupUMParent);
			this.Controls.Add(this.lkupUMTop);
			this.Controls.Add(this.txtCode);
			this.Controls.Add(this.txtCodeParent);
			this.Controls.Add(this.txtCodeTop);
			this.Controls.Add(this.txtDescription);
			this.Controls.Add(this.txtDescriptionParent);
			this.Controls.Add(this.txtDescriptionTop);
			this.Controls.Add(this.txtPIDescription);
			this.Controls.Add(this.txtPILineNumber);
			this.Controls.Add(this.txtToQuantity);
			this.Controls.Add(this.txtToQuantityParent);
			this.Controls.Add(this.txtToQuantityTop);
			this.Controls.Add(this.txtTotalCost);
			this.Controls.Add(this.txtTotalCostParent);
			this.Controls.Add(this.txtTotalCostTop);
			this.Controls.Add(this.txtUnitCost);
			this.Controls.Add(this.txtUnitCostParent);
			this.Controls.Add(this.txtUnitCostTop);
			this.Controls.Add(this.txtCbsCode);
			this.Controls.Add(this.txtCbsCodeParent);
			this.Controls.Add(this.txtCbsCodeTop);
			this.Name = "CostItemHeaderControl";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		public System.Windows.Forms.Label lblPayQty;
		public DevExpress.XtraEditors.LookUpEdit lkupAlternate;
		public DevExpress.XtraEditors.LookUpEdit lkupCostSegment;
		public DevExpress.XtraEditors.LookUpEdit lkupCostSource;
		public DevExpress.XtraEditors.LookUpEdit lkupCurrency;
		public DevExpress.XtraEditors.LookUpEdit lkupCurrencyParent;
		public DevExpress.XtraEditors.LookUpEdit lkupCurrencyTop;
		public DevExpress.XtraEditors.LookUpEdit lkupPayItemAssign;
		public DevExpress.XtraEditors.LookUpEdit lkupUM;
		public DevExpress.XtraEditors.LookUpEdit lkupUMParent;
		public DevExpress.XtraEditors.LookUpEdit lkupUMTop;
		public System.Windows.Forms.TextBox txtCode;
		public System.Windows.Forms.TextBox txtCodeParent;
		public System.Windows.Forms.TextBox txtCodeTop;
		public System.Windows.Forms.TextBox txtDescription;
		public System.Windows.Forms.TextBox txtDescriptionParent;
		public System.Windows.Forms.TextBox txtDescriptionTop;
		public System.Windows.Forms.TextBox txtPIDescription;
		public System.Windows.Forms.TextBox txtPILineNumber;
		public System.Windows.Forms.TextBox txtToQuantity;
		public System.Windows.Forms.TextBox txtToQuantityParent;
		public System.Windows.Forms.TextBox txtToQuantityTop;
		public System.Windows.Forms.TextBox txtTotalCost;
		public System.Windows.Forms.TextBox txtTotalCostParent;
		public System.Windows.Forms.TextBox txtTotalCostTop;
		public System.Windows.Forms.TextBox txtUnitCost;
		public System.Windows.Forms.TextBox txtUnitCostParent;
		public System.Windows.Forms.TextBox txtUnitCostTop;
		public TalvoNix.UserInterface.TextBoxEx txtCbsCode;
		public TalvoNix.UserInterface.TextBoxEx txtCbsCodeParent;
		public TalvoNix.UserInterface.TextBoxEx txtCbsCodeTop;
	}
}
