namespace TalvoNix.UserInterface {
	partial class PayItemRecordForm {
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
			this.btnNew = new System.Windows.Forms.Button();
			this.btnNext = new System.Windows.Forms.Button();
			this.btnPrevious = new System.Windows.Forms.Button();
			this.chkSuspend = new System.Windows.Forms.CheckBox();
			this.chkUseDefaultEarningsRules = new System.Windows.Forms.CheckBox();
			this.chkbxPriceLocked = new System.Windows.Forms.CheckBox();
			this.chkbxProposalSubtotal = new System.Windows.Forms.CheckBox();
			this.chkbxQuantityLocked = new System.Windows.Forms.CheckBox();
			this.gridEarningRules = new TalvoNix.UserInterface.GridControlEx();
			this.lblAssignedAmount = new System.Windows.Forms.Label();
			this.lblAssignedPercent = new System.Windows.Forms.Label();
			this.lblQtyVariance = new System.Windows.Forms.Label();
			this.lblQtyVarianceGroup = new System.Windows.Forms.Label();
			this.lblQtyVariancePercentage = new System.Windows.Forms.Label();
			this.lblUdf1 = new System.Windows.Forms.Label();
			this.lblUdf10 = new System.Windows.Forms.Label();
			this.lblUdf2 = new System.Windows.Forms.Label();
			this.lblUdf3 = new System.Windows.Forms.Label();
			this.lblUdf4 = new System.Windows.Forms.Label();
			this.lblUdf5 = new System.Windows.Forms.Label();
			this.lblUdf6 = new System.Windows.Forms.Label();
			this.lblUdf7 = new System.Windows.Forms.Label();
			this.lblUdf8 = new System.Windows.Forms.Label();
			this.lblUdf9 = new System.Windows.Forms.Label();
			this.lblUnassignedAmount = new System.Windows.Forms.Label();
			this.lblUnassignedPercent = new System.Windows.Forms.Label();
			this.lblUserTag1 = new System.Windows.Forms.Label();
			this.lblUserTag10 = new System.Windows.Forms.Label();
			this.lblUserTag2 = new System.Windows.Forms.Label();
			this.lblUserTag3 = new System.Windows.Forms.Label();
			this.lblUserTag4 = new System.Windows.Forms.Label();
			this.lblUserTag5 = new System.Windows.Forms.Label();
			this.lblUserTag6 = new System.Windows.Forms.Label();
			this.lblUserTag7 = new System.Windows.Forms.Label();
			this.lblUserTag8 = new System.Windows.Forms.Label();
			this.lblUserTag9 = new System.Windows.Forms.Label();
			this.lkupAccount = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupAlternate = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupCurrency = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupPaymentMethod = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupUnitOfMeasure = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupUserTag1 = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupUserTag10 = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupUserTag2 = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupUserTag3 = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupUserTag4 = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupUserTag5 = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupUserTag6 = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupUserTag7 = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupUserTag8 = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupUserTag9 = new DevExpress.XtraEditors.LookUpEdit();
			this.tabControlPayItemRecord = new TalvoNix.UserInterface.TabControlEx();
			this.tabPageEarningsDrivers = new TalvoNix.UserInterface.TabPageEx();
			this.txtUdf1 = new System.Windows.Forms.TextBox();
			this.txtUdf10 = new System.Windows.Forms.TextBox();
			this.txtUdf2 = new System.Windows.Forms.TextBox();
			this.txtUdf3 = new System.Windows.Forms.TextBox();
			this.txtUdf4 = new System.Windows.Forms.TextBox();
			this.txtUdf5 = new System.Windows.Forms.TextBox();
			this.txtUdf6 = new System.Windows.Forms.TextBox();
			this.txtUdf7 = new System.Windows.Forms.TextBox();
			this.txtUdf8 = new System.Windows.Forms.TextBox();
			this.txtUdf9 = new System.Windows.Forms.TextBox();
			this.txtbxAlertJobMax = new System.Windows.Forms.TextBox();
			this.txtbxAlertJobMin = new System.Windows.Forms.TextBox();
			this.txtbxAlertPriceMax = new System.Windows.Forms.TextBox();
			this.txtbxAlertPriceMin = new System.Windows.Forms.TextBox();
			this.txtbxDescription = new System.Windows.Forms.TextBox();
			this.txtbxForecastQuantity = new System.Windows.Forms.TextBox();
			this.txtbxLineID = new System.Windows.Forms.TextBox();
			this.txtbxMarginPercentage = new System.Windows.Forms.TextBox();
			this.txtbxNotes = new System.Windows.Forms.TextBox();
			this.txtbxPayItemId = new System.Windows.Forms.TextBox();
			this.txtbxPayQuantity = new System.Windows.Forms.TextBox();
			this.txtbxProposalDescription = new System.Windows.Forms.TextBox();
			this.txtbxRoundingPrecision = new System.Windows.Forms.TextBox();
			this.txtbxTotalPrice = new System.Windows.Forms.TextBox();
			this.txtbxUnitPrice = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// chkSuspend
			// 
			this.chkSuspend.Location = new System.Drawing.Point(12, 12);
			this.chkSuspend.Name = "chkSuspend";
			this.chkSuspend.Size = new System.Drawing.Size(188, 20);
			this.chkSuspend.TabIndex = 0;
			this.chkSuspend.Text = "Suspend";
			// 
			// chkUseDefaultEarningsRules
			// 
			this.chkUseDefaultEarningsRules.Location = new System.Drawing.Point(12, 38);
			this.chkUseDefaultEarningsRules.Name = "chkUseDefaultEarningsRules";
			this.chkUseDefaultEarningsRules.Size = new System.Drawing.Size(188, 20);
			this.chkUseDefaultEarningsRules.TabIndex = 1;
			this.chkUseDefaultEarningsRules.Text = "Use Default Earnings Rules";
			// 
			// chkbxPriceLocked
			// 
			this.chkbxPriceLocked.Location = new System.Drawing.Point(12, 64);
			this.chkbxPriceLocked.Name = "chkbxPriceLocked";
			this.chkbxPriceLocked.Size = new System.Drawing.Size(188, 20);
			this.chkbxPriceLocked.TabIndex = 2;
			this.chkbxPriceLocked.Text = "Price Locked";
			// 
			// chkbxProposalSubtotal
			// 
			this.chkbxProposalSubtotal.Location = new System.Drawing.Point(12, 90);
			this.chkbxProposalSubtotal.Name = "chkbxProposalSubtotal";
			this.chkbxProposalSubtotal.Size = new System.Drawing.Size(188, 20);
			this.chkbxProposalSubtotal.TabIndex = 3;
			this.chkbxProposalSubtotal.Text = "Proposal Subtotal";
			// 
			// chkbxQuantityLocked
			// 
			this.chkbxQuantityLocked.Location = new System.Drawing.Point(12, 116);
			this.chkbxQuantityLocked.Name = "chkbxQuantityLocked";
			this.chkbxQuantityLocked.Size = new System.Drawing.Size(188, 20);
			this.chkbxQuantityLocked.TabIndex = 4;
			this.chkbxQuantityLocked.Text = "Quantity Locked";
			// 
			// lblAssignedAmount
			// 
			this.lblAssignedAmount.Location = new System.Drawing.Point(12, 142);
			this.lblAssignedAmount.Name = "lblAssignedAmount";
			this.lblAssignedAmount.AutoSize = true;
			this.lblAssignedAmount.TabIndex = 5;
			this.lblAssignedAmount.Text = "Assigned Amount";
			// 
			// lblAssignedPercent
			// 
			this.lblAssignedPercent.Location = new System.Drawing.Point(12, 168);
			this.lblAssignedPercent.Name = "lblAssignedPercent";
			this.lblAssignedPercent.AutoSize = true;
			this.lblAssignedPercent.TabIndex = 6;
			this.lblAssignedPercent.Text = "Assigned Percent";
			// 
			// lblQtyVariance
			// 
			this.lblQtyVariance.Location = new System.Drawing.Point(12, 194);
			this.lblQtyVariance.Name = "lblQtyVariance";
			this.lblQtyVariance.AutoSize = true;
			this.lblQtyVariance.TabIndex = 7;
			this.lblQtyVariance.Text = "Qty Variance";
			// 
			// lblQtyVarianceGroup
			// 
			this.lblQtyVarianceGroup.Location = new System.Drawing.Point(12, 220);
			this.lblQtyVarianceGroup.Name = "lblQtyVarianceGroup";
			this.lblQtyVarianceGroup.AutoSize = true;
			this.lblQtyVarianceGroup.TabIndex = 8;
			this.lblQtyVarianceGroup.Text = "Qty Variance Group";
			// 
			// lblQtyVariancePercentage
			// 
			this.lblQtyVariancePercentage.Location = new System.Drawing.Point(12, 246);
			this.lblQtyVariancePercentage.Name = "lblQtyVariancePercentage";
			this.lblQtyVariancePercentage.AutoSize = true;
			this.lblQtyVariancePercentage.TabIndex = 9;
			this.lblQtyVariancePercentage.Text = "Qty Variance Percentage";
			// 
			// lblUdf1
			// 
			this.lblUdf1.Location = new System.Drawing.Point(12, 272);
			this.lblUdf1.Name = "lblUdf1";
			this.lblUdf1.AutoSize = true;
			this.lblUdf1.TabIndex = 10;
			this.lblUdf1.Text = "Udf1";
			// 
			// lblUdf10
			// 
			this.lblUdf10.Location = new System.Drawing.Point(12, 298);
			this.lblUdf10.Name = "lblUdf10";
			this.lblUdf10.AutoSize = true;
			this.lblUdf10.TabIndex = 11;
			this.lblUdf10.Text = "Udf10";
			// 
			// lblUdf2
			// 
			this.lblUdf2.Location = new System.Drawing.Point(12, 324);
			this.lblUdf2.Name = "lblUdf2";
			this.lblUdf2.AutoSize = true;
			this.lblUdf2.TabIndex = 12;
			this.lblUdf2.Text = "Udf2";
			// 
			// lblUdf3
			// 
			this.lblUdf3.Location = new System.Drawing.Point(12, 350);
			this.lblUdf3.Name = "lblUdf3";
			this.lblUdf3.AutoSize = true;
			this.lblUdf3.TabIndex = 13;
			this.lblUdf3.Text = "Udf3";
			// 
			// lblUdf4
			// 
			this.lblUdf4.Location = new System.Drawing.Point(12, 376);
			this.lblUdf4.Name = "lblUdf4";
			this.lblUdf4.AutoSize = true;
			this.lblUdf4.TabIndex = 14;
			this.lblUdf4.Text = "Udf4";
			// 
			// lblUdf5
			// 
			this.lblUdf5.Location = new System.Drawing.Point(12, 402);
			this.lblUdf5.Name = "lblUdf5";
			this.lblUdf5.AutoSize = true;
			this.lblUdf5.TabIndex = 15;
			this.lblUdf5.Text = "Udf5";
			// 
			// lblUdf6
			// 
			this.lblUdf6.Location = new System.Drawing.Point(12, 428);
			this.lblUdf6.Name = "lblUdf6";
			this.lblUdf6.AutoSize = true;
			this.lblUdf6.TabIndex = 16;
			this.lblUdf6.Text = "Udf6";
			// 
			// lblUdf7
			// 
			this.lblUdf7.Location = new System.Drawing.Point(12, 454);
			this.lblUdf7.Name = "lblUdf7";
			this.lblUdf7.AutoSize = true;
			this.lblUdf7.TabIndex = 17;
			this.lblUdf7.Text = "Udf7";
			// 
			// lblUdf8
			// 
			this.lblUdf8.Location = new System.Drawing.Point(212, 12);
			this.lblUdf8.Name = "lblUdf8";
			this.lblUdf8.AutoSize = true;
			this.lblUdf8.TabIndex = 18;
			this.lblUdf8.Text = "Udf8";
			// 
			// lblUdf9
			// 
			this.lblUdf9.Location = new System.Drawing.Point(212, 38);
			this.lblUdf9.Name = "lblUdf9";
			this.lblUdf9.AutoSize = true;
			this.lblUdf9.TabIndex = 19;
			this.lblUdf9.Text = "Udf9";
			// 
			// lblUnassignedAmount
			// 
			this.lblUnassignedAmount.Location = new System.Drawing.Point(212, 64);
			this.lblUnassignedAmount.Name = "lblUnassignedAmount";
			this.lblUnassignedAmount.AutoSize = true;
			this.lblUnassignedAmount.TabIndex = 20;
			this.lblUnassignedAmount.Text = "Unassigned Amount";
			// 
			// lblUnassignedPercent
			// 
			this.lblUnassignedPercent.Location = new System.Drawing.Point(212, 90);
			this.lblUnassignedPercent.Name = "lblUnassignedPercent";
			this.lblUnassignedPercent.AutoSize = true;
			this.lblUnassignedPercent.TabIndex = 21;
			this.lblUnassignedPercent.Text = "Unassigned Percent";
			// 
			// lblUserTag1
			// 
			this.lblUserTag1.Location = new System.Drawing.Point(212, 116);
			this.lblUserTag1.Name = "lblUserTag1";
			this.lblUserTag1.AutoSize = true;
			this.lblUserTag1.TabIndex = 22;
			this.lblUserTag1.Text = "User Tag1";
			// 
			// lblUserTag10
			// 
			this.lblUserTag10.Location = new System.Drawing.Point(212, 142);
			this.lblUserTag10.Name = "lblUserTag10";
			this.lblUserTag10.AutoSize = true;
			this.lblUserTag10.TabIndex = 23;
			this.lblUserTag10.Text = "User Tag10";
			// 
			// lblUserTag2
			// 
			this.lblUserTag2.Location = new System.Drawing.Point(212, 168);
			this.lblUserTag2.Name = "lblUserTag2";
			this.lblUserTag2.AutoSize = true;
			this.lblUserTag2.TabIndex = 24;
			this.lblUserTag2.Text = "User Tag2";
			// 
			// lblUserTag3
			// 
			this.lblUserTag3.Location = new System.Drawing.Point(212, 194);
			this.lblUserTag3.Name = "lblUserTag3";
			this.lblUserTag3.AutoSize = true;
			this.lblUserTag3.TabIndex = 25;
			this.lblUserTag3.Text = "User Tag3";
			// 
			// lblUserTag4
			// 
			this.lblUserTag4.Location = new System.Drawing.Point(212, 220);
			this.lblUserTag4.Name = "lblUserTag4";
			this.lblUserTag4.AutoSize = true;
			this.lblUserTag4.TabIndex = 26;
			this.lblUserTag4.Text = "User Tag4";
			// 
			// lblUserTag5
			// 
			this.lblUserTag5.Location = new System.Drawing.Point(212, 246);
			this.lblUserTag5.Name = "lblUserTag5";
			this.lblUserTag5.AutoSize = true;
			this.lblUserTag5.TabIndex = 27;
			this.lblUserTag5.Text = "User Tag5";
			// 
			// lblUserTag6
			// 
			this.lblUserTag6.Location = new System.Drawing.Point(212, 272);
			this.lblUserTag6.Name = "lblUserTag6";
			this.lblUserTag6.AutoSize = true;
			this.lblUserTag6.TabIndex = 28;
			this.lblUserTag6.Text = "User Tag6";
			// 
			// lblUserTag7
			// 
			this.lblUserTag7.Location = new System.Drawing.Point(212, 298);
			this.lblUserTag7.Name = "lblUserTag7";
			this.lblUserTag7.AutoSize = true;
			this.lblUserTag7.TabIndex = 29;
			this.lblUserTag7.Text = "User Tag7";
			// 
			// lblUserTag8
			// 
			this.lblUserTag8.Location = new System.Drawing.Point(212, 324);
			this.lblUserTag8.Name = "lblUserTag8";
			this.lblUserTag8.AutoSize = true;
			this.lblUserTag8.TabIndex = 30;
			this.lblUserTag8.Text = "User Tag8";
			// 
			// lblUserTag9
			// 
			this.lblUserTag9.Location = new System.Drawing.Point(212, 350);
			this.lblUserTag9.Name = "lblUserTag9";
			this.lblUserTag9.AutoSize = true;
			this.lblUserTag9.TabIndex = 31;
			this.lblUserTag9.Text = "User Tag9";
			// 
			// lkupAccount
			// 
			this.lkupAccount.Location = new System.Drawing.Point(212, 376);
			this.lkupAccount.Name = "lkupAccount";
			this.lkupAccount.Size = new System.Drawing.Size(188, 20);
			this.lkupAccount.TabIndex = 32;
			// 
			// lkupAlternate
			// 
			this.lkupAlternate.Location = new System.Drawing.Point(212, 402);
			this.lkupAlternate.Name = "lkupAlternate";
			this.lkupAlternate.Size = new System.Drawing.Size(188, 20);
			this.lkupAlternate.TabIndex = 33;
			// 
			// lkupCurrency
			// 
			this.lkupCurrency.Location = new System.Drawing.Point(212, 428);
			this.lkupCurrency.Name = "lkupCurrency";
			this.lkupCurrency.Size = new System.Drawing.Size(188, 20);
			this.lkupCurrency.TabIndex = 34;
			// 
			// lkupPaymentMethod
			// 
			this.lkupPaymentMethod.Location = new System.Drawing.Point(212, 454);
			this.lkupPaymentMethod.Name = "lkupPaymentMethod";
			this.lkupPaymentMethod.Size = new System.Drawing.Size(188, 20);
			this.lkupPaymentMethod.TabIndex = 35;
			// 
			// lkupUnitOfMeasure
			// 
			this.lkupUnitOfMeasure.Location = new System.Drawing.Point(412, 12);
			this.lkupUnitOfMeasure.Name = "lkupUnitOfMeasure";
			this.lkupUnitOfMeasure.Size = new System.Drawing.Size(188, 20);
			this.lkupUnitOfMeasure.TabIndex = 36;
			// 
			// lkupUserTag1
			// 
			this.lkupUserTag1.Location = new System.Drawing.Point(412, 38);
			this.lkupUserTag1.Name = "lkupUserTag1";
			this.lkupUserTag1.Size = new System.Drawing.Size(188, 20);
			this.lkupUserTag1.TabIndex = 37;
			// 
			// lkupUserTag10
			// 
			this.lkupUserTag10.Location = new System.Drawing.Point(412, 64);
			this.lkupUserTag10.Name = "lkupUserTag10";
			this.lkupUserTag10.Size = new System.Drawing.Size(188, 20);
			this.lkupUserTag10.TabIndex = 38;
			// 
			// lkupUserTag2
			// 
			this.lkupUserTag2.Location = new System.Drawing.Point(412, 90);
			this.lkupUserTag2.Name = "lkupUserTag2";
			this.lkupUserTag2.Size = new System.Drawing.Size(188, 20);
			this.lkupUserTag2.TabIndex = 39;
			// 
			// lkupUserTag3
			// 
			this.lkupUserTag3.Location = new System.Drawing.Point(412, 116);
			this.lkupUserTag3.Name = "lkupUserTag3";
			this.lkupUserTag3.Size = new System.Drawing.Size(188, 20);
			this.lkupUserTag3.TabIndex = 40;
			// 
			// lkupUserTag4
			// 
			this.lkupUserTag4.Location = new System.Drawing.Point(412, 142);
			this.lkupUserTag4.Name = "lkupUserTag4";
			this.lkupUserTag4.Size = new System.Drawing.Size(188, 20);
			this.lkupUserTag4.TabIndex = 41;
			// 
			// lkupUserTag5
			// 
			this.lkupUserTag5.Location = new System.Drawing.Point(412, 168);
			this.lkupUserTag5.Name = "lkupUserTag5";
			this.lkupUserTag5.Size = new System.Drawing.Size(188, 20);
			this.lkupUserTag5.TabIndex = 42;
			// 
			// lkupUserTag6
			// 
			this.lkupUserTag6.Location = new System.Drawing.Point(412, 194);
			this.lkupUserTag6.Name = "lkupUserTag6";
			this.lkupUserTag6.Size = new System.Drawing.Size(188, 20);
			this.lkupUserTag6.TabIndex = 43;
			// 
			// lkupUserTag7
			// 
			this.lkupUserTag7.Location = new System.Drawing.Point(412, 220);
			this.lkupUserTag7.Name = "lkupUserTag7";
			this.lkupUserTag7.Size = new System.Drawing.Size(188, 20);
			this.lkupUserTag7.TabIndex = 44;
			// 
			// lkupUserTag8
			// 
			this.lkupUserTag8.Location = new System.Drawing.Point(412, 246);
			this.lkupUserTag8.Name = "lkupUserTag8";
			this.lkupUserTag8.Size = new System.Drawing.Size(188, 20);
			this.lkupUserTag8.TabIndex = 45;
			// 
			// lkupUserTag9
			// 
			this.lkupUserTag9.Location = new System.Drawing.Point(412, 272);
			this.lkupUserTag9.Name = "lkupUserTag9";
			this.lkupUserTag9.Size = new System.Drawing.Size(188, 20);
			this.lkupUserTag9.TabIndex = 46;
			// 
			// txtUdf1
			// 
			this.txtUdf1.Location = new System.Drawing.Point(412, 298);
			this.txtUdf1.Name = "txtUdf1";
			this.txtUdf1.Size = new System.Drawing.Size(188, 20);
			this.txtUdf1.TabIndex = 47;
			// 
			// txtUdf10
			// 
			this.txtUdf10.Location = new System.Drawing.Point(412, 324);
			this.txtUdf10.Name = "txtUdf10";
			this.txtUdf10.Size = new System.Drawing.Size(188, 20);
			this.txtUdf10.TabIndex = 48;
			// 
			// txtUdf2
			// 
			this.txtUdf2.Location = new System.Drawing.Point(412, 350);
			this.txtUdf2.Name = "txtUdf2";
			this.txtUdf2.Size = new System.Drawing.Size(188, 20);
			this.txtUdf2.TabIndex = 49;
			// 
			// txtUdf3
			// 
			this.txtUdf3.Location = new System.Drawing.Point(412, 376);
			this.txtUdf3.Name = "txtUdf3";
			this.txtUdf3.Size = new System.Drawing.Size(188, 20);
			this.txtUdf3.TabIndex = 50;
			// 
			// txtUdf4
			// 
			this.txtUdf4.Location = new System.Drawing.Point(412, 402);
			this.txtUdf4.Name = "txtUdf4";
			this.txtUdf4.Size = new System.Drawing.Size(188, 20);
			this.txtUdf4.TabIndex = 51;
			// 
			// txtUdf5
			// 
			this.txtUdf5.Location = new System.Drawing.Point(412, 428);
			this.txtUdf5.Name = "txtUdf5";
			this.txtUdf5.Size = new System.Drawing.Size(188, 20);
			this.txtUdf5.TabIndex = 52;
			// 
			// txtUdf6
			// 
			this.txtUdf6.Location = new System.Drawing.Point(412, 454);
			this.txtUdf6.Name = "txtUdf6";
			this.txtUdf6.Size = new System.Drawing.Size(188, 20);
			this.txtUdf6.TabIndex = 53;
			// 
			// txtUdf7
			// 
			this.txtUdf7.Location = new System.Drawing.Point(612, 12);
			this.txtUdf7.Name = "txtUdf7";
			this.txtUdf7.Size = new System.Drawing.Size(188, 20);
			this.txtUdf7.TabIndex = 54;
			// 
			// txtUdf8
			// 
			this.txtUdf8.Location = new System.Drawing.Point(612, 38);
			this.txtUdf8.Name = "txtUdf8";
			this.txtUdf8.Size = new System.Drawing.Size(188, 20);
			this.txtUdf8.TabIndex = 55;
			// 
			// txtUdf9
			// 
			this.txtUdf9.Location = new System.Drawing.Point(612, 64);
			this.txtUdf9.Name = "txtUdf9";
			this.txtUdf9.Size = new System.Drawing.Size(188, 20);
			this.txtUdf9.TabIndex = 56;
			// 
			// txtbxAlertJobMax
			// 
			this.txtbxAlertJobMax.Location = new System.Drawing.Point(612, 90);
			this.txtbxAlertJobMax.Name = "txtbxAlertJobMax";
			this.txtbxAlertJobMax.Size = new System.Drawing.Size(188, 20);
			this.txtbxAlertJobMax.TabIndex = 57;
			// 
			// txtbxAlertJobMin
			// 
			this.txtbxAlertJobMin.Location = new System.Drawing.Point(612, 116);
			this.txtbxAlertJobMin.Name = "txtbxAlertJobMin";
			this.txtbxAlertJobMin.Size = new System.Drawing.Size(188, 20);
			this.txtbxAlertJobMin.TabIndex = 58;
			// 
			// txtbxAlertPriceMax
			// 
			this.txtbxAlertPriceMax.Location = new System.Drawing.Point(612, 142);
			this.txtbxAlertPriceMax.Name = "txtbxAlertPriceMax";
			this.txtbxAlertPriceMax.Size = new System.Drawing.Size(188, 20);
			this.txtbxAlertPriceMax.TabIndex = 59;
			// 
			// txtbxAlertPriceMin
			// 
			this.txtbxAlertPriceMin.Location = new System.Drawing.Point(612, 168);
			this.txtbxAlertPriceMin.Name = "txtbxAlertPriceMin";
			this.txtbxAlertPriceMin.Size = new System.Drawing.Size(188, 20);
			this.txtbxAlertPriceMin.TabIndex = 60;
			// 
			// txtbxDescription
			// 
			this.txtbxDescription.Location = new System.Drawing.Point(612, 194);
			this.txtbxDescription.Name = "txtbxDescription";
			this.txtbxDescription.Size = new System.Drawing.Size(188, 20);
			this.txtbxDescription.TabIndex = 61;
			// 
			// txtbxForecastQuantity
			// 
			this.txtbxForecastQuantity.Location = new System.Drawing.Point(612, 220);
			this.txtbxForecastQuantity.Name = "txtbxForecastQuantity";
			this.txtbxForecastQuantity.Size = new System.Drawing.Size(188, 20);
			this.txtbxForecastQuantity.TabIndex = 62;
			// 
			// txtbxLineID
			// 
			this.txtbxLineID.Location = new System.Drawing.Point(612, 246);
			this.txtbxLineID.Name = "txtbxLineID";
			this.txtbxLineID.Size = new System.Drawing.Size(188, 20);
			this.txtbxLineID.TabIndex = 63;
			// 
			// txtbxMarginPercentage
			// 
			this.txtbxMarginPercentage.Location = new System.Drawing.Point(612, 272);
			this.txtbxMarginPercentage.Name = "txtbxMarginPercentage";
			this.txtbxMarginPercentage.Size = new System.Drawing.Size(188, 20);
			this.txtbxMarginPercentage.TabIndex = 64;
			// 
			// txtbxNotes
			// 
			this.txtbxNotes.Location = new System.Drawing.Point(612, 298);
			this.txtbxNotes.Name = "txtbxNotes";
			this.txtbxNotes.Size = new System.Drawing.Size(188, 20);
			this.txtbxNotes.TabIndex = 65;
			// 
			// txtbxPayItemId
			// 
			this.txtbxPayItemId.Location = new System.Drawing.Point(612, 324);
			this.txtbxPayItemId.Name = "txtbxPayItemId";
			this.txtbxPayItemId.Size = new System.Drawing.Size(188, 20);
			this.txtbxPayItemId.TabIndex = 66;
			// 
			// txtbxPayQuantity
			// 
			this.txtbxPayQuantity.Location = new System.Drawing.Point(612, 350);
			this.txtbxPayQuantity.Name = "txtbxPayQuantity";
			this.txtbxPayQuantity.Size = new System.Drawing.Size(188, 20);
			this.txtbxPayQuantity.TabIndex = 67;
			// 
			// txtbxProposalDescription
			// 
			this.txtbxProposalDescription.Location = new System.Drawing.Point(612, 376);
			this.txtbxProposalDescription.Name = "txtbxProposalDescription";
			this.txtbxProposalDescription.Size = new System.Drawing.Size(188, 20);
			this.txtbxProposalDescription.TabIndex = 68;
			// 
			// txtbxRoundingPrecision
			// 
			this.txtbxRoundingPrecision.Location = new System.Drawing.Point(612, 402);
			this.txtbxRoundingPrecision.Name = "txtbxRoundingPrecision";
			this.txtbxRoundingPrecision.Size = new System.Drawing.Size(188, 20);
			this.txtbxRoundingPrecision.TabIndex = 69;
			// 
			// txtbxTotalPrice
			// 
			this.txtbxTotalPrice.Location = new System.Drawing.Point(612, 428);
			this.txtbxTotalPrice.Name = "txtbxTotalPrice";
			this.txtbxTotalPrice.Size = new System.Drawing.Size(188, 20);
			this.txtbxTotalPrice.TabIndex = 70;
			// 
			// txtbxUnitPrice
			// 
			this.txtbxUnitPrice.Location = new System.Drawing.Point(612, 454);
			this.txtbxUnitPrice.Name = "txtbxUnitPrice";
			this.txtbxUnitPrice.Size = new System.Drawing.Size(188, 20);
			this.txtbxUnitPrice.TabIndex = 71;
			// 
			// gridEarningRules
			// 
			this.gridEarningRules.Location = new System.Drawing.Point(12, 480);
			this.gridEarningRules.Name = "gridEarningRules";
			this.gridEarningRules.Size = new System.Drawing.Size(988, 200);
			this.gridEarningRules.TabIndex = 72;
			// 
			// tabControlPayItemRecord
			// 
			this.tabControlPayItemRecord.Location = new System.Drawing.Point(12, 686);
			this.tabControlPayItemRecord.Name = "tabControlPayItemRecord";
			this.tabControlPayItemRecord.Size = new System.Drawing.Size(988, 200);
			this.tabControlPayItemRecord.TabIndex = 73;
			// 
			// btnNew
			// 
			this.btnNew.Location = new System.Drawing.Point(757, 898);
			this.btnNew.Name = "btnNew";
			this.btnNew.Size = new System.Drawing.Size(75, 23);
			this.btnNew.TabIndex = 74;
			this.btnNew.Text = "New";
			// 
			// btnNext
			// 
			this.btnNext.Location = new System.Drawing.Point(838, 898);
			this.btnNext.Name = "btnNext";
			this.btnNext.Size = new System.Drawing.Size(75, 23);
			this.btnNext.TabIndex = 75;
			this.btnNext.Text = "Next";
			// 
			// btnPrevious
			// 
			this.btnPrevious.Location = new System.Drawing.Point(919, 898);
			this.btnPrevious.Name = "btnPrevious";
			this.btnPrevious.Size = new System.Drawing.Size(75, 23);
			this.btnPrevious.TabIndex = 76;
			this.btnPrevious.Text = "Previous";
			// 
			// tabPageEarningsDrivers
			// 
			this.tabPageEarningsDrivers.Name = "tabPageEarningsDrivers";
			this.tabPageEarningsDrivers.Text = "tab Page Earnings Drivers";
			// 
			// PayItemRecordForm
			// 
			this.ClientSize = new System.Drawing.Size(1012, 944);
			this.Controls.Add(this.chkSuspend);
			this.Controls.Add(this.chkUseDefaultEarningsRules);
			this.Controls.Add(this.chkbxPriceLocked);
			this.Controls.Add(this.chkbxProposalSubtotal);
			this.Controls.Add(this.chkbxQuantityLocked);
			this.Controls.Add(this.lblAssignedAmount);
			this.Controls.Add(this.lblAssignedPercent);
			this.Controls.Add(this.lblQtyVariance);
			this.Controls.Add(this.lblQtyVarianceGroup);
			this.Controls.Add(this.lblQtyVariancePercentage);
			this.Controls.Add(this.lblUdf1);
			this.Controls.Add(this.lblUdf10);
			this.Controls.Add(this.lblUdf2);
			this.Controls.Add(this.lblUdf3);
			this.Controls.Add(this.lblUdf4);
			this.Controls.Add(this.lblUdf5);
			this.Controls.Add(this.lblUdf6);
			this.Controls.Add(this.lblUdf7);
			this.Controls.Add(this.lblUdf8);
			this.Controls.Add(this.lblUdf9);
			this.Controls.Add(this.lblUnassignedAmount);
			this.Controls.Add(this.lblUnassignedPercent);
			this.Controls.Add(this.lblUserTag1);
			this.Controls.Add(this.lblUserTag10);
			this.Controls.Add(this.lblUserTag2);
			this.Controls.Add(this.lblUserTag3);
			this.Controls.Add(this.lblUserTag4);
			this.Controls.Add(this.lblUserTag5);
			this.Controls.Add(this.lblUserTag6);
			this.Controls.Add(this.lblUserTag7);
			this.Controls.Add(this.lblUserTag8);
			this.Controls.Add(this.lblUserTag9);
			this.Controls.Add(this.lkupAccount);
			this.Controls.Add(this.lkupAlternate);
			this.Controls.Add(this.lkupCurrency);
			this.Controls.Add(this.lkupPaymentMethod);
			this.Controls.Add(this.lkupUnitOfMeasure);
			this.Controls.Add(this.lkupUserTag1);
			this.Controls.Add(this.lkupUserTag10);
			this.Controls.Add(this.lkupUserTag2);
			this.Controls.Add(this.lkupUserTag3);
			this.Controls.Add(this.lkupUserTag4);
			this.Controls.Add(this.lkupUserTag5);
			this.Controls.Add(this.lkupUserTag6);
			this.Controls.Add(this.lkupUserTag7);
			this.Controls.Add(this.lkupUserTag8);
			this.Controls.Add(this.lkupUserTag9);
			this.Controls.Add(this.txtUdf1);
			this.Controls.Add(this.txtUdf10);
			this.Controls.Add(this.txtUdf2);
			this.Controls.Add(this.txtUdf3);
			this.Controls.Add(this.txtUdf4);
			this.Controls.Add(this.txtUdf5);
			this.Controls.Add(this.txtUdf6);
			this.Controls.Add(this.txtUdf7);
			this.Controls.Add(this.txtUdf8);
			this.Controls.Add(this.txtUdf9);
			this.Controls.Add(this.txtbxAlertJobMax);
			this.Controls.Add(this.txtbxAlertJobMin);
			this.Controls.Add(this.txtbxAlertPriceMax);
			this.Controls.Add(this.txtbxAlertPriceMin);
			this.Controls.Add(this.txtbxDescription);
			this.Controls.Add(this.txtbxForecastQuantity);
			this.Controls.Add(this.txtbxLineID);
			this.Controls.Add(this.txtbxMarginPercentage);
			this.Controls.Add(this.txtbxNotes);
			this.Controls.Add(this.txtbxPayItemId);
			this.Controls.Add(this.txtbxPayQuantity);
			this.Controls.Add(this.txtbxProposalDescription);
			this.Controls.Add(this.txtbxRoundingPrecision);
			this.Controls.Add(this.txtbxTotalPrice);
			this.Controls.Add(this.txtbxUnitPrice);
			this.Controls.Add(this.gridEarningRules);
			this.Controls.Add(this.tabControlPayItemRecord);
			this.Controls.Add(this.btnNew);
			this.Controls.Add(this.btnNext);
			this.Controls.Add(this.btnPrevious);
			this.Name = "PayItemRecordForm";
			this.Text = "Pay item record";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected System.Windows.Forms.Button btnNew;
		protected System.Windows.Forms.Button btnNext;
		protected System.Windows.Forms.Button btnPrevious;
		protected System.Windows.Forms.CheckBox chkSuspend;
		protected System.Windows.Forms.CheckBox chkUseDefaultEarningsRules;
		protected System.Windows.Forms.CheckBox chkbxPriceLocked;
		protected System.Windows.Forms.CheckBox chkbxProposalSubtotal;
		protected System.Windows.Forms.CheckBox chkbxQuantityLocked;
		protected TalvoNix.UserInterface.GridControlEx gridEarningRules;
		protected System.Windows.Forms.Label lblAssignedAmount;
		protected System.Windows.Forms.Label lblAssignedPercent;
		protected System.Windows.Forms.Label lblQtyVariance;
		protected System.Windows.Forms.Label lblQtyVarianceGroup;
		protected System.Windows.Forms.Label lblQtyVariancePercentage;
		protected System.Windows.Forms.Label lblUdf1;
		protected System.Windows.Forms.Label lblUdf10;
		protected System.Windows.Forms.Label lblUdf2;
		protected System.Windows.Forms.Label lblUdf3;
		protected System.Windows.Forms.Label lblUdf4;
		protected System.Windows.Forms.Label lblUdf5;
		protected System.Windows.Forms.Label lblUdf6;
		protected System.Windows.Forms.Label lblUdf7;
		protected System.Windows.Forms.Label lblUdf8;
		protected System.Windows.Forms.Label lblUdf9;
		protected System.Windows.Forms.Label lblUnassignedAmount;
		protected System.Windows.Forms.Label lblUnassignedPercent;
		protected System.Windows.Forms.Label lblUserTag1;
		protected System.Windows.Forms.Label lblUserTag10;
		protected System.Windows.Forms.Label lblUserTag2;
		protected System.Windows.Forms.Label lblUserTag3;
		protected System.Windows.Forms.Label lblUserTag4;
		protected System.Windows.Forms.Label lblUserTag5;
		protected System.Windows.Forms.Label lblUserTag6;
		protected System.Windows.Forms.Label lblUserTag7;
		protected System.Windows.Forms.Label lblUserTag8;
		protected System.Windows.Forms.Label lblUserTag9;
		protected DevExpress.XtraEditors.LookUpEdit lkupAccount;
		protected DevExpress.XtraEditors.LookUpEdit lkupAlternate;
		protected DevExpress.XtraEditors.LookUpEdit lkupCurrency;
		protected DevExpress.XtraEditors.LookUpEdit lkupPaymentMethod;
		protected DevExpress.XtraEditors.LookUpEdit lkupUnitOfMeasure;
		protected DevExpress.XtraEditors.LookUpEdit lkupUserTag1;
		protected DevExpress.XtraEditors.LookUpEdit lkupUserTag10;
		protected DevExpress.XtraEditors.LookUpEdit lkupUserTag2;
		protected DevExpress.XtraEditors.LookUpEdit lkupUserTag3;
		protected DevExpress.XtraEditors.LookUpEdit lkupUserTag4;
		protected DevExpress.XtraEditors.LookUpEdit lkupUserTag5;
		protected DevExpress.XtraEditors.LookUpEdit lkupUserTag6;
		protected DevExpress.XtraEditors.LookUpEdit lkupUserTag7;
		protected DevExpress.XtraEditors.LookUpEdit lkupUserTag8;
		protected DevExpress.XtraEditors.LookUpEdit lkupUserTag9;
		protected TalvoNix.UserInterface.TabControlEx tabControlPayItemRecord;
		protected TalvoNix.UserInterface.TabPageEx tabPageEarningsDrivers;
		protected System.Windows.Forms.TextBox txtUdf1;
		protected System.Windows.Forms.TextBox txtUdf10;
		protected System.Windows.Forms.TextBox txtUdf2;
		protected System.Windows.Forms.TextBox txtUdf3;
		protected System.Windows.Forms.TextBox txtUdf4;
		protected System.Windows.Forms.TextBox txtUdf5;
		protected System.Windows.Forms.TextBox txtUdf6;
		protected System.Windows.Forms.TextBox txtUdf7;
		protected System.Windows.Forms.TextBox txtUdf8;
		protected System.Windows.Forms.TextBox txtUdf9;
		protected System.Windows.Forms.TextBox txtbxAlertJobMax;
		protected System.Windows.Forms.TextBox txtbxAlertJobMin;
		protected System.Windows.Forms.TextBox txtbxAlertPriceMax;
		protected System.Windows.Forms.TextBox txtbxAlertPriceMin;
		protected System.Windows.Forms.TextBox txtbxDescription;
		protected System.Windows.Forms.TextBox txtbxForecastQuantity;
		protected System.Windows.Forms.TextBox txtbxLineID;
		protected System.Windows.Forms.TextBox txtbxMarginPercentage;
		protected System.Windows.Forms.TextBox txtbxNotes;
		protected System.Windows.Forms.TextBox txtbxPayItemId;
		protected System.Windows.Forms.TextBox txtbxPayQuantity;
		protected System.Windows.Forms.TextBox txtbxProposalDescription;
		protected System.Windows.Forms.TextBox txtbxRoundingPrecision;
		protected System.Windows.Forms.TextBox txtbxTotalPrice;
		protected System.Windows.Forms.TextBox txtbxUnitPrice;
	}
}
