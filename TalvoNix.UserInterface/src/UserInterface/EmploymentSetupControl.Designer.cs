namespace TalvoNix.UserInterface {
	partial class EmploymentSetupControl {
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
			this.labelUserTag1 = new System.Windows.Forms.Label();
			this.labelUserTag2 = new System.Windows.Forms.Label();
			this.labelUserTag3 = new System.Windows.Forms.Label();
			this.lblDescription = new System.Windows.Forms.Label();
			this.lblLastChanged = new System.Windows.Forms.Label();
			this.lblLastChangedBy = new System.Windows.Forms.Label();
			this.lblMainTotalCost = new System.Windows.Forms.Label();
			this.lblMaintUnitCost = new System.Windows.Forms.Label();
			this.lblResourceCode = new System.Windows.Forms.Label();
			this.lblTotalCost = new System.Windows.Forms.Label();
			this.lblType = new System.Windows.Forms.Label();
			this.lblUnitCost = new System.Windows.Forms.Label();
			this.lblUserDefined1 = new System.Windows.Forms.Label();
			this.lblUserDefined2 = new System.Windows.Forms.Label();
			this.lblUserDefined3 = new System.Windows.Forms.Label();
			this.lblUserDefined4 = new System.Windows.Forms.Label();
			this.lblUserDefined5 = new System.Windows.Forms.Label();
			this.lkupAccountCode = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupCostCurve = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupCostDriver = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupCurrency = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupGeographicArea = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupQuantityRollUp = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupUserTag1 = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupUserTag2 = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupUserTag3 = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupWorkersComp = new DevExpress.XtraEditors.LookUpEdit();
			this.txtPayHours = new System.Windows.Forms.TextBox();
			this.txtProductivityFactor = new System.Windows.Forms.TextBox();
			this.txtQuantity = new System.Windows.Forms.TextBox();
			this.txtQuantityPreWaste = new System.Windows.Forms.TextBox();
			this.txtScale1Composite = new System.Windows.Forms.TextBox();
			this.txtScale2Composite = new System.Windows.Forms.TextBox();
			this.txtScale3Composite = new System.Windows.Forms.TextBox();
			this.txtUserDefined1 = new System.Windows.Forms.TextBox();
			this.txtUserDefined2 = new System.Windows.Forms.TextBox();
			this.txtUserDefined3 = new System.Windows.Forms.TextBox();
			this.txtUserDefined4 = new System.Windows.Forms.TextBox();
			this.txtUserDefined5 = new System.Windows.Forms.TextBox();
			this.txtWastePercent = new System.Windows.Forms.TextBox();
			this.txtWorkHours = new System.Windows.Forms.TextBox();
			this.txtWorkersCompPercent = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// labelUserTag1
			// 
			this.labelUserTag1.Location = new System.Drawing.Point(12, 12);
			this.labelUserTag1.Name = "labelUserTag1";
			this.labelUserTag1.AutoSize = true;
			this.labelUserTag1.TabIndex = 0;
			this.labelUserTag1.Text = "User Tag1";
			// 
			// labelUserTag2
			// 
			this.labelUserTag2.Location = new System.Drawing.Point(12, 38);
			this.labelUserTag2.Name = "labelUserTag2";
			this.labelUserTag2.AutoSize = true;
			this.labelUserTag2.TabIndex = 1;
			this.labelUserTag2.Text = "User Tag2";
			// 
			// labelUserTag3
			// 
			this.labelUserTag3.Location = new System.Drawing.Point(12, 64);
			this.labelUserTag3.Name = "labelUserTag3";
			this.labelUserTag3.AutoSize = true;
			this.labelUserTag3.TabIndex = 2;
			this.labelUserTag3.Text = "User Tag3";
			// 
			// lblDescription
			// 
			this.lblDescription.Location = new System.Drawing.Point(12, 90);
			this.lblDescription.Name = "lblDescription";
			this.lblDescription.AutoSize = true;
			this.lblDescription.TabIndex = 3;
			this.lblDescription.Text = "Description";
			// 
			// lblLastChanged
			// 
			this.lblLastChanged.Location = new System.Drawing.Point(12, 116);
			this.lblLastChanged.Name = "lblLastChanged";
			this.lblLastChanged.AutoSize = true;
			this.lblLastChanged.TabIndex = 4;
			this.lblLastChanged.Text = "Last Changed";
			// 
			// lblLastChangedBy
			// 
			this.lblLastChangedBy.Location = new System.Drawing.Point(12, 142);
			this.lblLastChangedBy.Name = "lblLastChangedBy";
			this.lblLastChangedBy.AutoSize = true;
			this.lblLastChangedBy.TabIndex = 5;
			this.lblLastChangedBy.Text = "Last Changed By";
			// 
			// lblMainTotalCost
			// 
			this.lblMainTotalCost.Location = new System.Drawing.Point(12, 168);
			this.lblMainTotalCost.Name = "lblMainTotalCost";
			this.lblMainTotalCost.AutoSize = true;
			this.lblMainTotalCost.TabIndex = 6;
			this.lblMainTotalCost.Text = "Main Total Cost";
			// 
			// lblMaintUnitCost
			// 
			this.lblMaintUnitCost.Location = new System.Drawing.Point(12, 194);
			this.lblMaintUnitCost.Name = "lblMaintUnitCost";
			this.lblMaintUnitCost.AutoSize = true;
			this.lblMaintUnitCost.TabIndex = 7;
			this.lblMaintUnitCost.Text = "Maint Unit Cost";
			// 
			// lblResourceCode
			// 
			this.lblResourceCode.Location = new System.Drawing.Point(12, 220);
			this.lblResourceCode.Name = "lblResourceCode";
			this.lblResourceCode.AutoSize = true;
			this.lblResourceCode.TabIndex = 8;
			this.lblResourceCode.Text = "Resource Code";
			// 
			// lblTotalCost
			// 
			this.lblTotalCost.Location = new System.Drawing.Point(12, 246);
			this.lblTotalCost.Name = "lblTotalCost";
			this.lblTotalCost.AutoSize = true;
			this.lblTotalCost.TabIndex = 9;
			this.lblTotalCost.Text = "Total Cost";
			// 
			// lblType
			// 
			this.lblType.Location = new System.Drawing.Point(12, 272);
			this.lblType.Name = "lblType";
			this.lblType.AutoSize = true;
			this.lblType.TabIndex = 10;
			this.lblType.Text = "Type";
			// 
			// lblUnitCost
			// 
			this.lblUnitCost.Location = new System.Drawing.Point(12, 298);
			this.lblUnitCost.Name = "lblUnitCost";
			this.lblUnitCost.AutoSize = true;
			this.lblUnitCost.TabIndex = 11;
			this.lblUnitCost.Text = "Unit Cost";
			// 
			// lblUserDefined1
			// 
			this.lblUserDefined1.Location = new System.Drawing.Point(12, 324);
			this.lblUserDefined1.Name = "lblUserDefined1";
			this.lblUserDefined1.AutoSize = true;
			this.lblUserDefined1.TabIndex = 12;
			this.lblUserDefined1.Text = "User Defined1";
			// 
			// lblUserDefined2
			// 
			this.lblUserDefined2.Location = new System.Drawing.Point(12, 350);
			this.lblUserDefined2.Name = "lblUserDefined2";
			this.lblUserDefined2.AutoSize = true;
			this.lblUserDefined2.TabIndex = 13;
			this.lblUserDefined2.Text = "User Defined2";
			// 
			// lblUserDefined3
			// 
			this.lblUserDefined3.Location = new System.Drawing.Point(12, 376);
			this.lblUserDefined3.Name = "lblUserDefined3";
			this.lblUserDefined3.AutoSize = true;
			this.lblUserDefined3.TabIndex = 14;
			this.lblUserDefined3.Text = "User Defined3";
			// 
			// lblUserDefined4
			// 
			this.lblUserDefined4.Location = new System.Drawing.Point(12, 402);
			this.lblUserDefined4.Name = "lblUserDefined4";
			this.lblUserDefined4.AutoSize = true;
			this.lblUserDefined4.TabIndex = 15;
			this.lblUserDefined4.Text = "User Defined4";
			// 
			// lblUserDefined5
			// 
			this.lblUserDefined5.Location = new System.Drawing.Point(12, 428);
			this.lblUserDefined5.Name = "lblUserDefined5";
			this.lblUserDefined5.AutoSize = true;
			this.lblUserDefined5.TabIndex = 16;
			this.lblUserDefined5.Text = "User Defined5";
			// 
			// lkupAccountCode
			// 
			this.lkupAccountCode.Location = new System.Drawing.Point(12, 454);
			this.lkupAccountCode.Name = "lkupAccountCode";
			this.lkupAccountCode.Size = new System.Drawing.Size(188, 20);
			this.lkupAccountCode.TabIndex = 17;
			// 
			// lkupCostCurve
			// 
			this.lkupCostCurve.Location = new System.Drawing.Point(212, 12);
			this.lkupCostCurve.Name = "lkupCostCurve";
			this.lkupCostCurve.Size = new System.Drawing.Size(188, 20);
			this.lkupCostCurve.TabIndex = 18;
			// 
			// lkupCostDriver
			// 
			this.lkupCostDriver.Location = new System.Drawing.Point(212, 38);
			this.lkupCostDriver.Name = "lkupCostDriver";
			this.lkupCostDriver.Size = new System.Drawing.Size(188, 20);
			this.lkupCostDriver.TabIndex = 19;
			// 
			// lkupCurrency
			// 
			this.lkupCurrency.Location = new System.Drawing.Point(212, 64);
			this.lkupCurrency.Name = "lkupCurrency";
			this.lkupCurrency.Size = new System.Drawing.Size(188, 20);
			this.lkupCurrency.TabIndex = 20;
			// 
			// lkupGeographicArea
			// 
			this.lkupGeographicArea.Location = new System.Drawing.Point(212, 90);
			this.lkupGeographicArea.Name = "lkupGeographicArea";
			this.lkupGeographicArea.Size = new System.Drawing.Size(188, 20);
			this.lkupGeographicArea.TabIndex = 21;
			// 
			// lkupQuantityRollUp
			// 
			this.lkupQuantityRollUp.Location = new System.Drawing.Point(212, 116);
			this.lkupQuantityRollUp.Name = "lkupQuantityRollUp";
			this.lkupQuantityRollUp.Size = new System.Drawing.Size(188, 20);
			this.lkupQuantityRollUp.TabIndex = 22;
			// 
			// lkupUserTag1
			// 
			this.lkupUserTag1.Location = new System.Drawing.Point(212, 142);
			this.lkupUserTag1.Name = "lkupUserTag1";
			this.lkupUserTag1.Size = new System.Drawing.Size(188, 20);
			this.lkupUserTag1.TabIndex = 23;
			// 
			// lkupUserTag2
			// 
			this.lkupUserTag2.Location = new System.Drawing.Point(212, 168);
			this.lkupUserTag2.Name = "lkupUserTag2";
			this.lkupUserTag2.Size = new System.Drawing.Size(188, 20);
			this.lkupUserTag2.TabIndex = 24;
			// 
			// lkupUserTag3
			// 
			this.lkupUserTag3.Location = new System.Drawing.Point(212, 194);
			this.lkupUserTag3.Name = "lkupUserTag3";
			this.lkupUserTag3.Size = new System.Drawing.Size(188, 20);
			this.lkupUserTag3.TabIndex = 25;
			// 
			// lkupWorkersComp
			// 
			this.lkupWorkersComp.Location = new System.Drawing.Point(212, 220);
			this.lkupWorkersComp.Name = "lkupWorkersComp";
			this.lkupWorkersComp.Size = new System.Drawing.Size(188, 20);
			this.lkupWorkersComp.TabIndex = 26;
			// 
			// txtPayHours
			// 
			this.txtPayHours.Location = new System.Drawing.Point(212, 246);
			this.txtPayHours.Name = "txtPayHours";
			this.txtPayHours.Size = new System.Drawing.Size(188, 20);
			this.txtPayHours.TabIndex = 27;
			// 
			// txtProductivityFactor
			// 
			this.txtProductivityFactor.Location = new System.Drawing.Point(212, 272);
			this.txtProductivityFactor.Name = "txtProductivityFactor";
			this.txtProductivityFactor.Size = new System.Drawing.Size(188, 20);
			this.txtProductivityFactor.TabIndex = 28;
			// 
			// txtQuantity
			// 
			this.txtQuantity.Location = new System.Drawing.Point(212, 298);
			this.txtQuantity.Name = "txtQuantity";
			this.txtQuantity.Size = new System.Drawing.Size(188, 20);
			this.txtQuantity.TabIndex = 29;
			// 
			// txtQuantityPreWaste
			// 
			this.txtQuantityPreWaste.Location = new System.Drawing.Point(212, 324);
			this.txtQuantityPreWaste.Name = "txtQuantityPreWaste";
			this.txtQuantityPreWaste.Size = new System.Drawing.Size(188, 20);
			this.txtQuantityPreWaste.TabIndex = 30;
			// 
			// txtScale1Composite
			// 
			this.txtScale1Composite.Location = new System.Drawing.Point(212, 350);
			this.txtScale1Composite.Name = "txtScale1Composite";
			this.txtScale1Composite.Size = new System.Drawing.Size(188, 20);
			this.txtScale1Composite.TabIndex = 31;
			// 
			// txtScale2Composite
			// 
			this.txtScale2Composite.Location = new System.Drawing.Point(212, 376);
			this.txtScale2Composite.Name = "txtScale2Composite";
			this.txtScale2Composite.Size = new System.Drawing.Size(188, 20);
			this.txtScale2Composite.TabIndex = 32;
			// 
			// txtScale3Composite
			// 
			this.txtScale3Composite.Location = new System.Drawing.Point(212, 402);
			this.txtScale3Composite.Name = "txtScale3Composite";
			this.txtScale3Composite.Size = new System.Drawing.Size(188, 20);
			this.txtScale3Composite.TabIndex = 33;
			// 
			// txtUserDefined1
			// 
			this.txtUserDefined1.Location = new System.Drawing.Point(212, 428);
			this.txtUserDefined1.Name = "txtUserDefined1";
			this.txtUserDefined1.Size = new System.Drawing.Size(188, 20);
			this.txtUserDefined1.TabIndex = 34;
			// 
			// txtUserDefined2
			// 
			this.txtUserDefined2.Location = new System.Drawing.Point(212, 454);
			this.txtUserDefined2.Name = "txtUserDefined2";
			this.txtUserDefined2.Size = new System.Drawing.Size(188, 20);
			this.txtUserDefined2.TabIndex = 35;
			// 
			// txtUserDefined3
			// 
			this.txtUserDefined3.Location = new System.Drawing.Point(412, 12);
			this.txtUserDefined3.Name = "txtUserDefined3";
			this.txtUserDefined3.Size = new System.Drawing.Size(188, 20);
			this.txtUserDefined3.TabIndex = 36;
			// 
			// txtUserDefined4
			// 
			this.txtUserDefined4.Location = new System.Drawing.Point(412, 38);
			this.txtUserDefined4.Name = "txtUserDefined4";
			this.txtUserDefined4.Size = new System.Drawing.Size(188, 20);
			this.txtUserDefined4.TabIndex = 37;
			// 
			// txtUserDefined5
			// 
			this.txtUserDefined5.Location = new System.Drawing.Point(412, 64);
			this.txtUserDefined5.Name = "txtUserDefined5";
			this.txtUserDefined5.Size = new System.Drawing.Size(188, 20);
			this.txtUserDefined5.TabIndex = 38;
			// 
			// txtWastePercent
			// 
			this.txtWastePercent.Location = new System.Drawing.Point(412, 90);
			this.txtWastePercent.Name = "txtWastePercent";
			this.txtWastePercent.Size = new System.Drawing.Size(188, 20);
			this.txtWastePercent.TabIndex = 39;
			// 
			// txtWorkHours
			// 
			this.txtWorkHours.Location = new System.Drawing.Point(412, 116);
			this.txtWorkHours.Name = "txtWorkHours";
			this.txtWorkHours.Size = new System.Drawing.Size(188, 20);
			this.txtWorkHours.TabIndex = 40;
			// 
			// txtWorkersCompPercent
			// 
			this.txtWorkersCompPercent.Location = new System.Drawing.Point(412, 142);
			this.txtWorkersCompPercent.Name = "txtWorkersCompPercent";
			this.txtWorkersCompPercent.Size = new System.Drawing.Size(188, 20);
			this.txtWorkersCompPercent.TabIndex = 41;
			// 
			// EmploymentSetupControl
			// 
			this.Size = new System.Drawing.Size(612, 492);
			this.Controls.Add(this.labelUserTag1);
			this.Controls.Add(this.labelUserTag2);
			this.Controls.Add(this.labelUserTag3);
			this.Controls.Add(this.lblDescription);
			this.Controls.Add(this.lblLastChanged);
			this.Controls.Add(this.lblLastChangedBy);
			this.Controls.Add(this.lblMainTotalCost);
			this.Controls.Add(this.lblMaintUnitCost);
			this.Controls.Add(this.lblResourceCode);
			this.Controls.Add(this.lblTotalCost);
			this.Controls.Add(this.lblType);
			this.Controls.Add(this.lblUnitCost);
			this.Controls.Add(this.lblUserDefined1);
			this.Controls.Add(this.lblUserDefined2);
			this.Controls.Add(this.lblUserDefined3);
			this.Controls.Add(this.lblUserDefined4);
			this.Controls.Add(this.lblUserDefined5);
			this.Controls.Add(this.lkupAccountCode);
			this.Controls.Add(this.lkupCostCurve);
			this.Controls.Add(this.lkupCostDriver);
			this.Controls.Add(this.lkupCurrency);
			this.Controls.Add(this.lkupGeographicArea);
			this.Controls.Add(this.lkupQuantityRollUp);
			this.Controls.Add(this.lkupUserTag1);
			this.Controls.Add(this.lkupUserTag2);
			this.Controls.Add(this.lkupUserTag3);
			this.Controls.Add(this.lkupWorkersComp);
			this.Controls.Add(this.txtPayHours);
			this.Controls.Add(this.txtProductivityFactor);
			this.Controls.Add(this.txtQuantity);
			this.Controls.Add(this.txtQuantityPreWaste);
			this.Controls.Add(this.txtScale1Composite);
			this.Controls.Add(this.txtScale2Composite);
			this.Controls.Add(this.txtScale3Composite);
			this.Controls.Add(this.txtUserDefined1);
			this.Controls.Add(this.txtUserDefined2);
			this.Controls.Add(this.txtUserDefined3);
			this.Controls.Add(this.txtUserDefined4);
			this.Controls.Add(this.txtUserDefined5);
			this.Controls.Add(this.txtWastePercent);
			this.Controls.Add(this.txtWorkHours);
			this.Controls.Add(this.txtWorkersCompPercent);
			this.Name = "EmploymentSetupControl";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		public System.Windows.Forms.Label labelUserTag1;
		public System.Windows.Forms.Label labelUserTag2;
		public System.Windows.Forms.Label labelUserTag3;
		public System.Windows.Forms.Label lblDescription;
		public System.Windows.Forms.Label lblLastChanged;
		public System.Windows.Forms.Label lblLastChangedBy;
		public System.Windows.Forms.Label lblMainTotalCost;
		public System.Windows.Forms.Label lblMaintUnitCost;
		public System.Windows.Forms.Label lblResourceCode;
		public System.Windows.Forms.Label lblTotalCost;
		public System.Windows.Forms.Label lblType;
		public System.Windows.Forms.Label lblUnitCost;
		public System.Windows.Forms.Label lblUserDefined1;
		public System.Windows.Forms.Label lblUserDefined2;
		public System.Windows.Forms.Label lblUserDefined3;
		public System.Windows.Forms.Label lblUserDefined4;
		public System.Windows.Forms.Label lblUserDefined5;
		public DevExpress.XtraEditors.LookUpEdit lkupAccountCode;
		public DevExpress.XtraEditors.LookUpEdit lkupCostCurve;
		public DevExpress.XtraEditors.LookUpEdit lkupCostDriver;
		public DevExpress.XtraEditors.LookUpEdit lkupCurrency;
		public DevExpress.XtraEditors.LookUpEdit lkupGeographicArea;
		public DevExpress.XtraEditors.LookUpEdit lkupQuantityRollUp;
		public DevExpress.XtraEditors.LookUpEdit lkupUserTag1;
		public DevExpress.XtraEditors.LookUpEdit lkupUserTag2;
		public DevExpress.XtraEditors.LookUpEdit lkupUserTag3;
		public DevExpress.XtraEditors.LookUpEdit lkupWorkersComp;
		public System.Windows.Forms.TextBox txtPayHours;
		public System.Windows.Forms.TextBox txtProductivityFactor;
		public System.Windows.Forms.TextBox txtQuantity;
		public System.Windows.Forms.TextBox txtQuantityPreWaste;
		public System.Windows.Forms.TextBox txtScale1Composite;
		public System.Windows.Forms.TextBox txtScale2Composite;
		public System.Windows.Forms.TextBox txtScale3Composite;
		public System.Windows.Forms.TextBox txtUserDefined1;
		public System.Windows.Forms.TextBox txtUserDefined2;
		public System.Windows.Forms.TextBox txtUserDefined3;
		public System.Windows.Forms.TextBox txtUserDefined4;
		public System.Windows.Forms.TextBox txtUserDefined5;
		public System.Windows.Forms.TextBox txtWastePercent;
		public System.Windows.Forms.TextBox txtWorkHours;
		public System.Windows.Forms.TextBox txtWorkersCompPercent;
	}
}
