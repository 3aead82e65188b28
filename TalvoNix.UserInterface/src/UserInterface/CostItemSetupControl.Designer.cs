namespace TalvoNix.UserInterface {
	partial class CostItemSetupControl {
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
			this.btnEditPeriodQuantities = new System.Windows.Forms.Button();
			this.cbUsePeriodQuantities = new System.Windows.Forms.CheckBox();
			this.chkIsSuspended = new System.Windows.Forms.CheckBox();
			this.cmbAllowAsBuilt = new DevExpress.XtraEditors.ComboBoxEdit();
			this.labelUserTag1 = new System.Windows.Forms.Label();
			this.labelUserTag2 = new System.Windows.Forms.Label();
			this.labelUserTag3 = new System.Windows.Forms.Label();
			this.labelUserTag4 = new System.Windows.Forms.Label();
			this.labelUserTag5 = new System.Windows.Forms.Label();
			this.lblAllowAsBuilt = new System.Windows.Forms.Label();
			this.lblLastChanged = new System.Windows.Forms.Label();
			this.lblLastChangedBy = new System.Windows.Forms.Label();
			this.lblUserTag10 = new System.Windows.Forms.Label();
			this.lblUserTag11 = new System.Windows.Forms.Label();
			this.lblUserTag12 = new System.Windows.Forms.Label();
			this.lblUserTag13 = new System.Windows.Forms.Label();
			this.lblUserTag14 = new System.Windows.Forms.Label();
			this.lblUserTag15 = new System.Windows.Forms.Label();
			this.lblUserTag16 = new System.Windows.Forms.Label();
			this.lblUserTag17 = new System.Windows.Forms.Label();
			this.lblUserTag18 = new System.Windows.Forms.Label();
			this.lblUserTag19 = new System.Windows.Forms.Label();
			this.lblUserTag20 = new System.Windows.Forms.Label();
			this.lblUserTag21 = new System.Windows.Forms.Label();
			this.lblUserTag22 = new System.Windows.Forms.Label();
			this.lblUserTag23 = new System.Windows.Forms.Label();
			this.lblUserTag24 = new System.Windows.Forms.Label();
			this.lblUserTag25 = new System.Windows.Forms.Label();
			this.lblUserTag6 = new System.Windows.Forms.Label();
			this.lblUserTag7 = new System.Windows.Forms.Label();
			this.lblUserTag8 = new System.Windows.Forms.Label();
			this.lblUserTag9 = new System.Windows.Forms.Label();
			this.lkupAccountCode = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupCostCurve = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupQuantityDriver = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupQuantityRollUp = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupQuoteGroupTag = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupUserTag1 = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupUserTag10 = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupUserTag11 = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupUserTag12 = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupUserTag13 = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupUserTag14 = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupUserTag15 = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupUserTag16 = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupUserTag17 = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupUserTag18 = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupUserTag19 = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupUserTag2 = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupUserTag20 = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupUserTag21 = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupUserTag22 = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupUserTag23 = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupUserTag24 = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupUserTag25 = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupUserTag3 = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupUserTag4 = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupUserTag5 = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupUserTag6 = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupUserTag7 = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupUserTag8 = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupUserTag9 = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupWorkersComp = new DevExpress.XtraEditors.LookUpEdit();
			this.radioChangeDays = new System.Windows.Forms.RadioButton();
			this.txtDaysPerWeek = new System.Windows.Forms.TextBox();
			this.txtMGA = new System.Windows.Forms.TextBox();
			this.txtPayHours = new System.Windows.Forms.TextBox();
			this.txtPhaseCode = new System.Windows.Forms.TextBox();
			this.txtScale1Composite = new System.Windows.Forms.TextBox();
			this.txtScale2Composite = new System.Windows.Forms.TextBox();
			this.txtScale3Composite = new System.Windows.Forms.TextBox();
			this.txtShiftsPerDay = new System.Windows.Forms.TextBox();
			this.txtWorkHours = new System.Windows.Forms.TextBox();
			this.txtWorkHrsPerShift = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// cbUsePeriodQuantities
			// 
			this.cbUsePeriodQuantities.Location = new System.Drawing.Point(12, 12);
			this.cbUsePeriodQuantities.Name = "cbUsePeriodQuantities";
			this.cbUsePeriodQuantities.Size = new System.Drawing.Size(188, 20);
			this.cbUsePeriodQuantities.TabIndex = 0;
			this.cbUsePeriodQuantities.Text = "Use Period Quantities";
			// 
			// chkIsSuspended
			// 
			this.chkIsSuspended.Location = new System.Drawing.Point(12, 38);
			this.chkIsSuspended.Name = "chkIsSuspended";
			this.chkIsSuspended.Size = new System.Drawing.Size(188, 20);
			this.chkIsSuspended.TabIndex = 1;
			this.chkIsSuspended.Text = "Is Suspended";
			// 
			// cmbAllowAsBuilt
			// 
			this.cmbAllowAsBuilt.Location = new System.Drawing.Point(12, 64);
			this.cmbAllowAsBuilt.Name = "cmbAllowAsBuilt";
			this.cmbAllowAsBuilt.Size = new System.Drawing.Size(188, 20);
			this.cmbAllowAsBuilt.TabIndex = 2;
			// 
			// labelUserTag1
			// 
			this.labelUserTag1.Location = new System.Drawing.Point(12, 90);
			this.labelUserTag1.Name = "labelUserTag1";
			this.labelUserTag1.AutoSize = true;
			this.labelUserTag1.TabIndex = 3;
			this.labelUserTag1.Text = "User Tag1";
			// 
			// labelUserTag2
			// 
			this.labelUserTag2.Location = new System.Drawing.Point(12, 116);
			this.labelUserTag2.Name = "labelUserTag2";
			this.labelUserTag2.AutoSize = true;
			this.labelUserTag2.TabIndex = 4;
			this.labelUserTag2.Text = "User Tag2";
			// 
			// labelUserTag3
			// 
			this.labelUserTag3.Location = new System.Drawing.Point(12, 142);
			this.labelUserTag3.Name = "labelUserTag3";
			this.labelUserTag3.AutoSize = true;
			this.labelUserTag3.TabIndex = 5;
			this.labelUserTag3.Text = "User Tag3";
			// 
			// labelUserTag4
			// 
			this.labelUserTag4.Location = new System.Drawing.Point(12, 168);
			this.labelUserTag4.Name = "labelUserTag4";
			this.labelUserTag4.AutoSize = true;
			this.labelUserTag4.TabIndex = 6;
			this.labelUserTag4.Text = "User Tag4";
			// 
			// labelUserTag5
			// 
			this.labelUserTag5.Location = new System.Drawing.Point(12, 194);
			this.labelUserTag5.Name = "labelUserTag5";
			this.labelUserTag5.AutoSize = true;
			this.labelUserTag5.TabIndex = 7;
			this.labelUserTag5.Text = "User Tag5";
			// 
			// lblAllowAsBuilt
			// 
			this.lblAllowAsBuilt.Location = new System.Drawing.Point(12, 220);
			this.lblAllowAsBuilt.Name = "lblAllowAsBuilt";
			this.lblAllowAsBuilt.AutoSize = true;
			this.lblAllowAsBuilt.TabIndex = 8;
			this.lblAllowAsBuilt.Text = "Allow As Built";
			// 
			// lblLastChanged
			// 
			this.lblLastChanged.Location = new System.Drawing.Point(12, 246);
			this.lblLastChanged.Name = "lblLastChanged";
			this.lblLastChanged.AutoSize = true;
			this.lblLastChanged.TabIndex = 9;
			this.lblLastChanged.Text = "Last Changed";
			// 
			// lblLastChangedBy
			// 
			this.lblLastChangedBy.Location = new System.Drawing.Point(12, 272);
			this.lblLastChangedBy.Name = "lblLastChangedBy";
			this.lblLastChangedBy.AutoSize = true;
			this.lblLastChangedBy.TabIndex = 10;
			this.lblLastChangedBy.Text = "Last Changed By";
			// 
			// lblUserTag10
			// 
			this.lblUserTag10.Location = new System.Drawing.Point(12, 298);
			this.lblUserTag10.Name = "lblUserTag10";
			this.lblUserTag10.AutoSize = true;
			this.lblUserTag10.TabIndex = 11;
			this.lblUserTag10.Text = "User Tag10";
			// 
			// lblUserTag11
			// 
			this.lblUserTag11.Location = new System.Drawing.Point(12, 324);
			this.lblUserTag11.Name = "lblUserTag11";
			this.lblUserTag11.AutoSize = true;
			this.lblUserTag11.TabIndex = 12;
			this.lblUserTag11.Text = "User Tag11";
			// 
			// lblUserTag12
			// 
			this.lblUserTag12.Location = new System.Drawing.Point(12, 350);
			this.lblUserTag12.Name = "lblUserTag12";
			this.lblUserTag12.AutoSize = true;
			this.lblUserTag12.TabIndex = 13;
			this.lblUserTag12.Text = "User Tag12";
			// 
			// lblUserTag13
			// 
			this.lblUserTag13.Location = new System.Drawing.Point(12, 376);
			this.lblUserTag13.Name = "lblUserTag13";
			this.lblUserTag13.AutoSize = true;
			this.lblUserTag13.TabIndex = 14;
			this.lblUserTag13.Text = "User Tag13";
			// 
			// lblUserTag14
			// 
			this.lblUserTag14.Location = new System.Drawing.Point(12, 402);
			this.lblUserTag14.Name = "lblUserTag14";
			this.lblUserTag14.AutoSize = true;
			this.lblUserTag14.TabIndex = 15;
			this.lblUserTag14.Text = "User Tag14";
			// 
			// lblUserTag15
			// 
			this.lblUserTag15.Location = new System.Drawing.Point(12, 428);
			this.lblUserTag15.Name = "lblUserTag15";
			this.lblUserTag15.AutoSize = true;
			this.lblUserTag15.TabIndex = 16;
			this.lblUserTag15.Text = "User Tag15";
			// 
			// lblUserTag16
			// 
			this.lblUserTag16.Location = new System.Drawing.Point(12, 454);
			this.lblUserTag16.Name = "lblUserTag16";
			this.lblUserTag16.AutoSize = true;
			this.lblUserTag16.TabIndex = 17;
			this.lblUserTag16.Text = "User Tag16";
			// 
			// lblUserTag17
			// 
			this.lblUserTag17.Location = new System.Drawing.Point(212, 12);
			this.lblUserTag17.Name = "lblUserTag17";
			this.lblUserTag17.AutoSize = true;
			this.lblUserTag17.TabIndex = 18;
			this.lblUserTag17.Text = "User Tag17";
			// 
			// lblUserTag18
			// 
			this.lblUserTag18.Location = new System.Drawing.Point(212, 38);
			this.lblUserTag18.Name = "lblUserTag18";
			this.lblUserTag18.AutoSize = true;
			this.lblUserTag18.TabIndex = 19;
			this.lblUserTag18.Text = "User Tag18";
			// 
			// lblUserTag19
			// 
			this.lblUserTag19.Location = new System.Drawing.Point(212, 64);
			this.lblUserTag19.Name = "lblUserTag19";
			this.lblUserTag19.AutoSize = true;
			this.lblUserTag19.TabIndex = 20;
			this.lblUserTag19.Text = "User Tag19";
			// 
			// lblUserTag20
			// 
			this.lblUserTag20.Location = new System.Drawing.Point(212, 90);
			this.lblUserTag20.Name = "lblUserTag20";
			this.lblUserTag20.AutoSize = true;
			this.lblUserTag20.TabIndex = 21;
			this.lblUserTag20.Text = "User Tag20";
			// 
			// lblUserTag21
			// 
			this.lblUserTag21.Location = new System.Drawing.Point(212, 116);
			this.lblUserTag21.Name = "lblUserTag21";
			this.lblUserTag21.AutoSize = true;
			this.lblUserTag21.TabIndex = 22;
			this.lblUserTag21.Text = "User Tag21";
			// 
			// lblUserTag22
			// 
			this.lblUserTag22.Location = new System.Drawing.Point(212, 142);
			this.lblUserTag22.Name = "lblUserTag22";
			this.lblUserTag22.AutoSize = true;
			this.lblUserTag22.TabIndex = 23;
			this.lblUserTag22.Text = "User Tag22";
			// 
			// lblUserTag23
			// 
			this.lblUserTag23.Location = new System.Drawing.Point(212, 168);
			this.lblUserTag23.Name = "lblUserTag23";
			this.lblUserTag23.AutoSize = true;
			this.lblUserTag23.TabIndex = 24;
			this.lblUserTag23.Text = "User Tag23";
			// 
			// lblUserTag24
			// 
			this.lblUserTag24.Location = new System.Drawing.Point(212, 194);
			this.lblUserTag24.Name = "lblUserTag24";
			this.lblUserTag24.AutoSize = true;
			this.lblUserTag24.TabIndex = 25;
			this.lblUserTag24.Text = "User Tag24";
			// 
			// lblUserTag25
			// 
			this.lblUserTag25.Location = new System.Drawing.Point(212, 220);
			this.lblUserTag25.Name = "lblUserTag25";
			this.lblUserTag25.AutoSize = true;
			this.lblUserTag25.TabIndex = 26;
			this.lblUserTag25.Text = "User Tag25";
			// 
			// lblUserTag6
			// 
			this.lblUserTag6.Location = new System.Drawing.Point(212, 246);
			this.lblUserTag6.Name = "lblUserTag6";
			this.lblUserTag6.AutoSize = true;
			this.lblUserTag6.TabIndex = 27;
			this.lblUserTag6.Text = "User Tag6";
			// 
			// lblUserTag7
			// 
			this.lblUserTag7.Location = new System.Drawing.Point(212, 272);
			this.lblUserTag7.Name = "lblUserTag7";
			this.lblUserTag7.AutoSize = true;
			this.lblUserTag7.TabIndex = 28;
			this.lblUserTag7.Text = "User Tag7";
			// 
			// lblUserTag8
			// 
			this.lblUserTag8.Location = new System.Drawing.Point(212, 298);
			this.lblUserTag8.Name = "lblUserTag8";
			this.lblUserTag8.AutoSize = true;
			this.lblUserTag8.TabIndex = 29;
			this.lblUserTag8.Text = "User Tag8";
			// 
			// lblUserTag9
			// 
			this.lblUserTag9.Location = new System.Drawing.Point(212, 324);
			this.lblUserTag9.Name = "lblUserTag9";
			this.lblUserTag9.AutoSize = true;
			this.lblUserTag9.TabIndex = 30;
			this.lblUserTag9.Text = "User Tag9";
			// 
			// lkupAccountCode
			// 
			this.lkupAccountCode.Location = new System.Drawing.Point(212, 350);
			this.lkupAccountCode.Name = "lkupAccountCode";
			this.lkupAccountCode.Size = new System.Drawing.Size(188, 20);
			this.lkupAccountCode.TabIndex = 31;
			// 
			// lkupCostCurve
			// 
			this.lkupCostCurve.Location = new System.Drawing.Point(212, 376);
			this.lkupCostCurve.Name = "lkupCostCurve";
			this.lkupCostCurve.Size = new System.Drawing.Size(188, 20);
			this.lkupCostCurve.TabIndex = 32;
			// 
			// lkupQuantityDriver
			// 
			this.lkupQuantityDriver.Location = new System.Drawing.Point(212, 402);
			this.lkupQuantityDriver.Name = "lkupQuantityDriver";
			this.lkupQuantityDriver.Size = new System.Drawing.Size(188, 20);
			this.lkupQuantityDriver.TabIndex = 33;
			// 
			// lkupQuantityRollUp
			// 
			this.lkupQuantityRollUp.Location = new System.Drawing.Point(212, 428);
			this.lkupQuantityRollUp.Name = "lkupQuantityRollUp";
			this.lkupQuantityRollUp.Size = new System.Drawing.Size(188, 20);
			this.lkupQuantityRollUp.TabIndex = 34;
			// 
			// lkupQuoteGroupTag
			// 
			this.lkupQuoteGroupTag.Location = new System.Drawing.Point(212, 454);
			this.lkupQuoteGroupTag.Name = "lkupQuoteGroupTag";
			this.lkupQuoteGroupTag.Size = new System.Drawing.Size(188, 20);
			this.lkupQuoteGroupTag.TabIndex = 35;
			// 
			// lkupUserTag1
			// 
			this.lkupUserTag1.Location = new System.Drawing.Point(412, 12);
			this.lkupUserTag1.Name = "lkupUserTag1";
			this.lkupUserTag1.Size = new System.Drawing.Size(188, 20);
			this.lkupUserTag1.TabIndex = 36;
			// 
			// lkupUserTag10
			// 
			this.lkupUserTag10.Location = new System.Drawing.Point(412, 38);
			this.lkupUserTag10.Name = "lkupUserTag10";
			this.lkupUserTag10.Size = new System.Drawing.Size(188, 20);
			this.lkupUserTag10.TabIndex = 37;
			// 
			// lkupUserTag11
			// 
			this.lkupUserTag11.Location = new System.Drawing.Point(412, 64);
			this.lkupUserTag11.Name = "lkupUserTag11";
			this.lkupUserTag11.Size = new System.Drawing.Size(188, 20);
			this.lkupUserTag11.TabIndex = 38;
			// 
			// lkupUserTag12
			// 
			this.lkupUserTag12.Location = new System.Drawing.Point(412, 90);
			this.lkupUserTag12.Name = "lkupUserTag12";
			this.lkupUserTag12.Size = new System.Drawing.Size(188, 20);
			this.lkupUserTag12.TabIndex = 39;
			// 
			// lkupUserTag13
			// 
			this.lkupUserTag13.Location = new System.Drawing.Point(412, 116);
			this.lkupUserTag13.Name = "lkupUserTag13";
			this.lkupUserTag13.Size = new System.Drawing.Size(188, 20);
			this.lkupUserTag13.TabIndex = 40;
			// 
			// lkupUserTag14
			// 
			this.lkupUserTag14.Location = new System.Drawing.Point(412, 142);
			this.lkupUserTag14.Name = "lkupUserTag14";
			this.lkupUserTag14.Size = new System.Drawing.Size(188, 20);
			this.lkupUserTag14.TabIndex = 41;
			// 
			// lkupUserTag15
			// 
			this.lkupUserTag15.Location = new System.Drawing.Point(412, 168);
			this.lkupUserTag15.Name = "lkupUserTag15";
			this.lkupUserTag15.Size = new System.Drawing.Size(188, 20);
			this.lkupUserTag15.TabIndex = 42;
			// 
			// lkupUserTag16
			// 
			this.lkupUserTag16.Location = new System.Drawing.Point(412, 194);
			this.lkupUserTag16.Name = "lkupUserTag16";
			this.lkupUserTag16.Size = new System.Drawing.Size(188, 20);
			this.lkupUserTag16.TabIndex = 43;
			// 
			// lkupUserTag17
			// 
			this.lkupUserTag17.Location = new System.Drawing.Point(412, 220);
			this.lkupUserTag17.Name = "lkupUserTag17";
			this.lkupUserTag17.Size = new System.Drawing.Size(188, 20);
			this.lkupUserTag17.TabIndex = 44;
			// 
			// lkupUserTag18
			// 
			this.lkupUserTag18.Location = new System.Drawing.Point(412, 246);
			this.lkupUserTag18.Name = "lkupUserTag18";
			this.lkupUserTag18.Size = new System.Drawing.Size(188, 20);
			this.lkupUserTag18.TabIndex = 45;
			// 
			// lkupUserTag19
			// 
			this.lkupUserTag19.Location = new System.Drawing.Point(412, 272);
			this.lkupUserTag19.Name = "lkupUserTag19";
			this.lkupUserTag19.Size = new System.Drawing.Size(188, 20);
			this.lkupUserTag19.TabIndex = 46;
			// 
			// lkupUserTag2
			// 
			this.lkupUserTag2.Location = new System.Drawing.Point(412, 298);
			this.lkupUserTag2.Name = "lkupUserTag2";
			this.lkupUserTag2.Size = new System.Drawing.Size(188, 20);
			this.lkupUserTag2.TabIndex = 47;
			// 
			// lkupUserTag20
			// 
			this.lkupUserTag20.Location = new System.Drawing.Point(412, 324);
			this.lkupUserTag20.Name = "lkupUserTag20";
			this.lkupUserTag20.Size = new System.Drawing.Size(188, 20);
			this.lkupUserTag20.TabIndex = 48;
			// 
			// lkupUserTag21
			// 
			this.lkupUserTag21.Location = new System.Drawing.Point(412, 350);
			this.lkupUserTag21.Name = "lkupUserTag21";
			this.lkupUserTag21.Size = new System.Drawing.Size(188, 20);
			this.lkupUserTag21.TabIndex = 49;
			// 
			// lkupUserTag22
			// 
			this.lkupUserTag22.Location = new System.Drawing.Point(412, 376);
			this.lkupUserTag22.Name = "lkupUserTag22";
			this.lkupUserTag22.Size = new System.Drawing.Size(188, 20);
			this.lkupUserTag22.TabIndex = 50;
			// 
			// lkupUserTag23
			// 
			this.lkupUserTag23.Location = new System.Drawing.Point(412, 402);
			this.lkupUserTag23.Name = "lkupUserTag23";
			this.lkupUserTag23.Size = new System.Drawing.Size(188, 20);
			this.lkupUserTag23.TabIndex = 51;
			// 
			// lkupUserTag24
			// 
			this.lkupUserTag24.Location = new System.Drawing.Point(412, 428);
			this.lkupUserTag24.Name = "lkupUserTag24";
			this.lkupUserTag24.Size = new System.Drawing.Size(188, 20);
			this.lkupUserTag24.TabIndex = 52;
			// 
			// lkupUserTag25
			// 
			this.lkupUserTag25.Location = new System.Drawing.Point(412, 454);
			this.lkupUserTag25.Name = "lkupUserTag25";
			this.lkupUserTag25.Size = new System.Drawing.Size(188, 20);
			this.lkupUserTag25.TabIndex = 53;
			// 
			// lkupUserTag3
			// 
			this.lkupUserTag3.Location = new System.Drawing.Point(612, 12);
			this.lkupUserTag3.Name = "lkupUserTag3";
			this.lkupUserTag3.Size = new System.Drawing.Size(188, 20);
			this.lkupUserTag3.TabIndex = 54;
			// 
			// lkupUserTag4
			// 
			this.lkupUserTag4.Location = new System.Drawing.Point(612, 38);
			this.lkupUserTag4.Name = "lkupUserTag4";
			this.lkupUserTag4.Size = new System.Drawing.Size(188, 20);
			this.lkupUserTag4.TabIndex = 55;
			// 
			// lkupUserTag5
			// 
			this.lkupUserTag5.Location = new System.Drawing.Point(612, 64);
			this.lkupUserTag5.Name = "lkupUserTag5";
			this.lkupUserTag5.Size = new System.Drawing.Size(188, 20);
			this.lkupUserTag5.TabIndex = 56;
			// 
			// lkupUserTag6
			// 
			this.lkupUserTag6.Location = new System.Drawing.Point(612, 90);
			this.lkupUserTag6.Name = "lkupUserTag6";
			this.lkupUserTag6.Size = new System.Drawing.Size(188, 20);
			this.lkupUserTag6.TabIndex = 57;
			// 
			// lkupUserTag7
			// 
			this.lkupUserTag7.Location = new System.Drawing.Point(612, 116);
			this.lkupUserTag7.Name = "lkupUserTag7";
			this.lkupUserTag7.Size = new System.Drawing.Size(188, 20);
			this.lkupUserTag7.TabIndex = 58;
			// 
			// lkupUserTag8
			// 
			this.lkupUserTag8.Location = new System.Drawing.Point(612, 142);
			this.lkupUserTag8.Name = "lkupUserTag8";
			this.lkupUserTag8.Size = new System.Drawing.Size(188, 20);
			this.lkupUserTag8.TabIndex = 59;
			// 
			// lkupUserTag9
			// 
			this.lkupUserTag9.Location = new System.Drawing.Point(612, 168);
			this.lkupUserTag9.Name = "lkupUserTag9";
			this.lkupUserTag9.Size = new System.Drawing.Size(188, 20);
			this.lkupUserTag9.TabIndex = 60;
			// 
			// lkupWorkersComp
			// 
			this.lkupWorkersComp.Location = new System.Drawing.Point(612, 194);
			this.lkupWorkersComp.Name = "lkupWorkersComp";
			this.lkupWorkersComp.Size = new System.Drawing.Size(188, 20);
			this.lkupWorkersComp.TabIndex = 61;
			// 
			// radioChangeDays
			// 
			this.radioChangeDays.Location = new System.Drawing.Point(612, 220);
			this.radioChangeDays.Name = "radioChangeDays";
			this.radioChangeDays.Size = new System.Drawing.Size(188, 20);
			this.radioChangeDays.TabIndex = 62;
			this.radioChangeDays.Text = "radio Change Days";
			// 
			// txtDaysPerWeek
			// 
			this.txtDaysPerWeek.Location = new System.Drawing.Point(612, 246);
			this.txtDaysPerWeek.Name = "txtDaysPerWeek";
			this.txtDaysPerWeek.Size = new System.Drawing.Size(188, 20);
			this.txtDaysPerWeek.TabIndex = 63;
			// 
			// txtMGA
			// 
			this.txtMGA.Location = new System.Drawing.Point(612, 272);
			this.txtMGA.Name = "txtMGA";
			this.txtMGA.Size = new System.Drawing.Size(188, 20);
			this.txtMGA.TabIndex = 64;
			// 
			// txtPayHours
			// 
			this.txtPayHours.Location = new System.Drawing.Point(612, 298);
			this.txtPayHours.Name = "txtPayHours";
			this.txtPayHours.Size = new System.Drawing.Size(188, 20);
			this.txtPayHours.TabIndex = 65;
			// 
			// txtPhaseCode
			// 
			this.txtPhaseCode.Location = new System.Drawing.Point(612, 324);
			this.txtPhaseCode.Name = "txtPhaseCode";
			this.txtPhaseCode.Size = new System.Drawing.Size(188, 20);
			this.txtPhaseCode.TabIndex = 66;
			// 
			// txtScale1Composite
			// 
			this.txtScale1Composite.Location = new System.Drawing.Point(612, 350);
			this.txtScale1Composite.Name = "txtScale1Composite";
			this.txtScale1Composite.Size = new System.Drawing.Size(188, 20);
			this.txtScale1Composite.TabIndex = 67;
			// 
			// txtScale2Composite
			// 
			this.txtScale2Composite.Location = new System.Drawing.Point(612, 376);
			this.txtScale2Composite.Name = "txtScale2Composite";
			this.txtScale2Composite.Size = new System.Drawing.Size(188, 20);
			this.txtScale2Composite.TabIndex = 68;
			// 
			// txtScale3Composite
			// 
			this.txtScale3Composite.Location = new System.Drawing.Point(612, 402);
			this.txtScale3Composite.Name = "txtScale3Composite";
			this.txtScale3Composite.Size = new System.Drawing.Size(188, 20);
			this.txtScale3Composite.TabIndex = 69;
			// 
			// txtShiftsPerDay
			// 
			this.txtShiftsPerDay.Location = new System.Drawing.Point(612, 428);
			this.txtShiftsPerDay.Name = "txtShiftsPerDay";
			this.txtShiftsPerDay.Size = new System.Drawing.Size(188, 20);
			this.txtShiftsPerDay.TabIndex = 70;
			// 
			// txtWorkHours
			// 
			this.txtWorkHours.Location = new System.Drawing.Point(612, 454);
			this.txtWorkHours.Name = "txtWorkHours";
			this.txtWorkHours.Size = new System.Drawing.Size(188, 20);
			this.txtWorkHours.TabIndex = 71;
			// 
			// txtWorkHrsPerShift
			// 
			this.txtWorkHrsPerShift.Location = new System.Drawing.Point(812, 12);
			this.txtWorkHrsPerShift.Name = "txtWorkHrsPerShift";
			this.txtWorkHrsPerShift.Size = new System.Drawing.Size(188, 20);
			this.txtWorkHrsPerShift.TabIndex = 72;
			// 
			// btnEditPeriodQuantities
			// 
			this.btnEditPeriodQuantities.Location = new System.Drawing.Point(919, 486);
			this.btnEditPeriodQuantities.Name = "btnEditPeriodQuantities";
			this.btnEditPeriodQuantities.Size = new System.Drawing.Size(75, 23);
			this.btnEditPeriodQuantities.TabIndex = 73;
			this.btnEditPeriodQuantities.Text = "Edit Period Quantities";
			// 
			// CostItemSetupControl
			// 
			this.Size = new System.Drawing.Size(1012, 532);
			this.Controls.Add(this.cbUsePeriodQuantities);
			this.Controls.Add(this.chkIsSuspended);
			this.Controls.Add(this.cmbAllowAsBuilt);
			this.Controls.Add(this.labelUserTag1);
			this.Controls.Add(this.labelUserTag2);
			this.Controls.Add(this.labelUserTag3);
			this.Controls.Add(this.labelUserTag4);
			this.Controls.Add(this.labelUserTag5);
			this.Controls.Add(this.lblAllowAsBuilt);
			this.Controls.Add(this.lblLastChanged);
			this.Controls.Add(this.lblLastChangedBy);
			this.Controls.Add(this.lblUserTag10);
			this.Controls.Add(this.lblUserTag11);
			this.Controls.Add(this.lblUserTag12);
			this.Controls.Add(this.lblUserTag13);
			this.Controls.Add(this.lblUserTag14);
			this.Controls.Add(this.lblUserTag15);
			this.Controls.Add(this.lblUserTag16);
			this.Controls.Add(this.lblUserTag17);
			this.Controls.Add(this.lblUserTag18);
			this.Controls.Add(this.lblUserTag19);
			this.Controls.Add(this.lblUserTag20);
			this.Controls.Add(this.lblUserTag21);
			this.Controls.Add(this.lblUserTag22);
			this.Controls.Add(this.lblUserTag23);
			this.Controls.Add(this.lblUserTag24);
			this.Controls.Add(this.lblUserTag25);
			this.Controls.Add(this.lblUserTag6);
			this.Controls.Add(this.lblUserTag7);
			this.Controls.Add(this.lblUserTag8);
			this.Controls.Add(this.lblUserTag9);
			this.Controls.Add(this.lkupAccountCode);
			this.Controls.Add(this.lkupCostCurve);
			this.Controls.Add(this.lkupQuantityDriver);
			this.Controls.Add(this.lkupQuantityRollUp);
			this.Controls.Add(this.lkupQuoteGroupTag);
			this.Controls.Add(this.lkupUserTag1);
			this.Controls.Add(this.lkupUserTag10);
			this.Controls.Add(this.lkupUserTag11);
			this.Controls.Add(this.lkupUserTag12);
			this.Controls.Add(this.lkupUserTag13);
			this.Controls.Add(this.lkupUserTag14);
			this.Controls.Add(this.lkupUserTag15);
			this.Controls.Add(this.lkupUserTag16);
			this.Controls.Add(this.lkupUserTag17);
			this.Controls.Add(this.lkupUserTag18);
			this.Controls.Add(this.lkupUserTag19);
			this.Controls.Add(this.lkupUserTag2);
			this.Controls.Add(this.lkupUserTag20);
			this.Controls.Add(this.lkupUserTag21);
			this.Controls.Add(this.lkupUserTag22);
			this.Controls.Add(this.lkupUserTag23);
			this.Controls.Add(this.lkupUserTag24);
			this.Controls.Add(this.lkupUserTag25);
			this.Controls.Add(this.lkupUserTag3);
			this.Controls.Add(this.lkupUserTag4);
			this.Controls.Add(this.lkupUserTag5);
			this.Controls.Add(this.lkupUserTag6);
			this.Controls.Add(this.lkupUserTag7);
			this.Controls.Add(this.lkupUserTag8);
			this.Controls.Add(this.lkupUserTag9);
			this.Controls.Add(this.lkupWorkersComp);
			this.Controls.Add(this.radioChangeDays);
			this.Controls.Add(this.txtDaysPerWeek);
			this.Controls.Add(this.txtMGA);
			this.Controls.Add(this.txtPayHours);
			this.Controls.Add(this.txtPhaseCode);
			this.Controls.Add(this.txtScale1Composite);
			this.Controls.Add(this.txtScale2Composite);
			this.Controls.Add(this.txtScale3Composite);
			this.Controls.Add(this.txtShiftsPerDay);
			this.Controls.Add(this.txtWorkHours);
			this.Controls.Add(this.txtWorkHrsPerShift);
			this.Controls.Add(this.btnEditPeriodQuantities);
			this.Name = "CostItemSetupControl";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		public System.Windows.Forms.Button btnEditPeriodQuantities;
		public System.Windows.Forms.CheckBox cbUsePeriodQuantities;
		public System.Windows.Forms.CheckBox chkIsSuspended;
		public DevExpress.XtraEditors.ComboBoxEdit cmbAllowAsBuilt;
		public System.Windows.Forms.Label labelUserTag1;
		public System.Windows.Forms.Label labelUserTag2;
		public System.Windows.Forms.Label labelUserTag3;
		public System.Windows.Forms.Label labelUserTag4;
		public System.Windows.Forms.Label labelUserTag5;
		public System.Windows.Forms.Label lblAllowAsBuilt;
		public System.Windows.Forms.Label lblLastChanged;
		public System.Windows.Forms.Label lblLastChangedBy;
		public System.Windows.Forms.Label lblUserTag10;
		public System.Windows.Forms.Label lblUserTag11;
		public System.Windows.Forms.Label lblUserTag12;
		public System.Windows.Forms.Label lblUserTag13;
		public System.Windows.Forms.Label lblUserTag14;
		public System.Windows.Forms.Label lblUserTag15;
		public System.Windows.Forms.Label lblUserTag16;
		public System.Windows.Forms.Label lblUserTag17;
		public System.Windows.Forms.Label lblUserTag18;
		public System.Windows.Forms.Label lblUserTag19;
		public System.Windows.Forms.Label lblUserTag20;
		public System.Windows.Forms.Label lblUserTag21;
		public System.Windows.Forms.Label lblUserTag22;
		public System.Windows.Forms.Label lblUserTag23;
		public System.Windows.Forms.Label lblUserTag24;
		public System.Windows.Forms.Label lblUserTag25;
		public System.Windows.Forms.Label lblUserTag6;
		public System.Windows.Forms.Label lblUserTag7;
		public System.Windows.Forms.Label lblUserTag8;
		public System.Windows.Forms.Label lblUserTag9;
		public DevExpress.XtraEditors.LookUpEdit lkupAccountCode;
		public DevExpress.XtraEditors.LookUpEdit lkupCostCurve;
		public DevExpress.XtraEditors.LookUpEdit lkupQuantityDriver;
		public DevExpress.XtraEditors.LookUpEdit lkupQuantityRollUp;
		public DevExpress.XtraEditors.LookUpEdit lkupQuoteGroupTag;
		public DevExpress.XtraEditors.LookUpEdit lkupUserTag1;
		public DevExpress.XtraEditors.LookUpEdit lkupUserTag10;
		public DevExpress.XtraEditors.LookUpEdit lkupUserTag11;
		public DevExpress.XtraEditors.LookUpEdit lkupUserTag12;
		public DevExpress.XtraEditors.LookUpEdit lkupUserTag13;
		public DevExpress.XtraEditors.LookUpEdit lkupUserTag14;
		public DevExpress.XtraEditors.LookUpEdit lkupUserTag15;
		public DevExpress.XtraEditors.LookUpEdit lkupUserTag16;
		public DevExpress.XtraEditors.LookUpEdit lkupUserTag17;
		public DevExpress.XtraEditors.LookUpEdit lkupUserTag18;
		public DevExpress.XtraEditors.LookUpEdit lkupUserTag19;
		public DevExpress.XtraEditors.LookUpEdit lkupUserTag2;
		public DevExpress.XtraEditors.LookUpEdit lkupUserTag20;
		public DevExpress.XtraEditors.LookUpEdit lkupUserTag21;
		public DevExpress.XtraEditors.LookUpEdit lkupUserTag22;
		public DevExpress.XtraEditors.LookUpEdit lkupUserTag23;
		public DevExpress.XtraEditors.LookUpEdit lkupUserTag24;
		public DevExpress.XtraEditors.LookUpEdit lkupUserTag25;
		public DevExpress.XtraEditors.LookUpEdit lkupUserTag3;
		public DevExpress.XtraEditors.LookUpEdit lkupUserTag4;
		public DevExpress.XtraEditors.LookUpEdit lkupUserTag5;
		public DevExpress.XtraEditors.LookUpEdit lkupUserTag6;
		public DevExpress.XtraEditors.LookUpEdit lkupUserTag7;
		public DevExpress.XtraEditors.LookUpEdit lkupUserTag8;
		public DevExpress.XtraEditors.LookUpEdit lkupUserTag9;
		public DevExpress.XtraEditors.LookUpEdit lkupWorkersComp;
		public System.Windows.Forms.RadioButton radioChangeDays;
		public System.Windows.Forms.TextBox txtDaysPerWeek;
		public System.Windows.Forms.TextBox txtMGA;
		public System.Windows.Forms.TextBox txtPayHours;
		public System.Windows.Forms.TextBox txtPhaseCode;
		public System.Windows.Forms.TextBox txtScale1Composite;
		public System.Windows.Forms.TextBox txtScale2Composite;
		public System.Windows.Forms.TextBox txtScale3Composite;
		public System.Windows.Forms.TextBox txtShiftsPerDay;
		public System.Windows.Forms.TextBox txtWorkHours;
		public System.Windows.Forms.TextBox txtWorkHrsPerShift;
	}
}
