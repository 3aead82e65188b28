namespace TalvoNix.UserInterface {
	partial class ResourceEmploymentRecordForm {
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
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnNext = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnPrev = new System.Windows.Forms.Button();
			this.lblLastChangedBy = new System.Windows.Forms.Label();
			this.lblLastChangedOn = new System.Windows.Forms.Label();
			this.lblMainTotalCost = new System.Windows.Forms.Label();
			this.lblMaintUnitCost = new System.Windows.Forms.Label();
			this.lkupAccount = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupCostCurve = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupCostDriver = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupCurrency = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupGeoArea = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupOrgCategory = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupResourceFile = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupRollupQuantity = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupTag1 = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupTag2 = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupTag3 = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupUOM = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupWageZone = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupWorkerComp = new DevExpress.XtraEditors.LookUpEdit();
			this.mCostItemDetailsControl = new TalvoNix.UserInterface.CostItemDetailsControl();
			this.mEmploymentBreakdownControl = new TalvoNix.UserInterface.CostTreeControl();
			this.txtCode = new System.Windows.Forms.TextBox();
			this.txtCustom1 = new System.Windows.Forms.TextBox();
			this.txtCustom2 = new System.Windows.Forms.TextBox();
			this.txtCustom3 = new System.Windows.Forms.TextBox();
			this.txtCustom4 = new System.Windows.Forms.TextBox();
			this.txtCustom5 = new System.Windows.Forms.TextBox();
			this.txtDescription = new System.Windows.Forms.TextBox();
			this.txtPayHours = new System.Windows.Forms.TextBox();
			this.txtProductivityFactor = new System.Windows.Forms.TextBox();
			this.txtQuantity = new System.Windows.Forms.TextBox();
			this.txtQuantityLessWaste = new System.Windows.Forms.TextBox();
			this.txtResourceAssemblyCode = new System.Windows.Forms.TextBox();
			this.txtScale1Composite = new System.Windows.Forms.TextBox();
			this.txtScale2Composite = new System.Windows.Forms.TextBox();
			this.txtScale3Composite = new System.Windows.Forms.TextBox();
			this.txtTotalCost = new System.Windows.Forms.TextBox();
			this.txtType = new System.Windows.Forms.TextBox();
			this.txtUnitCost = new System.Windows.Forms.TextBox();
			this.txtWasteAddon = new System.Windows.Forms.TextBox();
			this.txtWorkHours = new System.Windows.Forms.TextBox();
			this.txtWorkerCompOverridePercent = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// lblLastChangedBy
			// 
			this.lblLastChangedBy.Location = new System.Drawing.Point(12, 12);
			this.lblLastChangedBy.Name = "lblLastChangedBy";
			this.lblLastChangedBy.AutoSize = true;
			this.lblLastChangedBy.TabIndex = 0;
			this.lblLastChangedBy.Text = "Last Changed By";
			// 
			// lblLastChangedOn
			// 
			this.lblLastChangedOn.Location = new System.Drawing.Point(12, 38);
			this.lblLastChangedOn.Name = "lblLastChangedOn";
			this.lblLastChangedOn.AutoSize = true;
			this.lblLastChangedOn.TabIndex = 1;
			this.lblLastChangedOn.Text = "Last Changed On";
			// 
			// lblMainTotalCost
			// 
			this.lblMainTotalCost.Location = new System.Drawing.Point(12, 64);
			this.lblMainTotalCost.Name = "lblMainTotalCost";
			this.lblMainTotalCost.AutoSize = true;
			this.lblMainTotalCost.TabIndex = 2;
			this.lblMainTotalCost.Text = "Main Total Cost";
			// 
			// lblMaintUnitCost
			// 
			this.lblMaintUnitCost.Location = new System.Drawing.Point(12, 90);
			this.lblMaintUnitCost.Name = "lblMaintUnitCost";
			this.lblMaintUnitCost.AutoSize = true;
			this.lblMaintUnitCost.TabIndex = 3;
			this.lblMaintUnitCost.Text = "Maint Unit Cost";
			// 
			// lkupAccount
			// 
			this.lkupAccount.Location = new System.Drawing.Point(12, 116);
			this.lkupAccount.Name = "lkupAccount";
			this.lkupAccount.Size = new System.Drawing.Size(188, 20);
			this.lkupAccount.TabIndex = 4;
			// 
			// lkupCostCurve
			// 
			this.lkupCostCurve.Location = new System.Drawing.Point(12, 142);
			this.lkupCostCurve.Name = "lkupCostCurve";
			this.lkupCostCurve.Size = new System.Drawing.Size(188, 20);
			this.lkupCostCurve.TabIndex = 5;
			// 
			// lkupCostDriver
			// 
			this.lkupCostDriver.Location = new System.Drawing.Point(12, 168);
			this.lkupCostDriver.Name = "lkupCostDriver";
			this.lkupCostDriver.Size = new System.Drawing.Size(188, 20);
			this.lkupCostDriver.TabIndex = 6;
			// 
			// lkupCurrency
			// 
			this.lkupCurrency.Location = new System.Drawing.Point(12, 194);
			this.lkupCurrency.Name = "lkupCurrency";
			this.lkupCurrency.Size = new System.Drawing.Size(188, 20);
			this.lkupCurrency.TabIndex = 7;
			// 
			// lkupGeoArea
			// 
			this.lkupGeoArea.Location = new System.Drawing.Point(12, 220);
			this.lkupGeoArea.Name = "lkupGeoArea";
			this.lkupGeoArea.Size = new System.Drawing.Size(188, 20);
			this.lkupGeoArea.TabIndex = 8;
			// 
			// lkupOrgCategory
			// 
			this.lkupOrgCategory.Location = new System.Drawing.Point(12, 246);
			this.lkupOrgCategory.Name = "lkupOrgCategory";
			this.lkupOrgCategory.Size = new System.Drawing.Size(188, 20);
			this.lkupOrgCategory.TabIndex = 9;
			// 
			// lkupResourceFile
			// 
			this.lkupResourceFile.Location = new System.Drawing.Point(12, 272);
			this.lkupResourceFile.Name = "lkupResourceFile";
			this.lkupResourceFile.Size = new System.Drawing.Size(188, 20);
			this.lkupResourceFile.TabIndex = 10;
			// 
			// lkupRollupQuantity
			// 
			this.lkupRollupQuantity.Location = new System.Drawing.Point(12, 298);
			this.lkupRollupQuantity.Name = "lkupRollupQuantity";
			this.lkupRollupQuantity.Size = new System.Drawing.Size(188, 20);
			this.lkupRollupQuantity.TabIndex = 11;
			// 
			// lkupTag1
			// 
			this.lkupTag1.Location = new System.Drawing.Point(12, 324);
			this.lkupTag1.Name = "lkupTag1";
			this.lkupTag1.Size = new System.Drawing.Size(188, 20);
			this.lkupTag1.TabIndex = 12;
			// 
			// lkupTag2
			// 
			this.lkupTag2.Location = new System.Drawing.Point(12, 350);
			this.lkupTag2.Name = "lkupTag2";
			this.lkupTag2.Size = new System.Drawing.Size(188, 20);
			this.lkupTag2.TabIndex = 13;
			// 
			// lkupTag3
			// 
			this.lkupTag3.Location = new System.Drawing.Point(12, 376);
			this.lkupTag3.Name = "lkupTag3";
			this.lkupTag3.Size = new System.Drawing.Size(188, 20);
			this.lkupTag3.TabIndex = 14;
			// 
			// lkupUOM
			// 
			this.lkupUOM.Location = new System.Drawing.Point(12, 402);
			this.lkupUOM.Name = "lkupUOM";
			this.lkupUOM.Size = new System.Drawing.Size(188, 20);
			this.lkupUOM.TabIndex = 15;
			// 
			// lkupWageZone
			// 
			this.lkupWageZone.Location = new System.Drawing.Point(12, 428);
			this.lkupWageZone.Name = "lkupWageZone";
			this.lkupWageZone.Size = new System.Drawing.Size(188, 20);
			this.lkupWageZone.TabIndex = 16;
			// 
			// lkupWorkerComp
			// 
			this.lkupWorkerComp.Location = new System.Drawing.Point(12, 454);
			this.lkupWorkerComp.Name = "lkupWorkerComp";
			this.lkupWorkerComp.Size = new System.Drawing.Size(188, 20);
			this.lkupWorkerComp.TabIndex = 17;
			// 
			// txtCode
			// 
			this.txtCode.Location = new System.Drawing.Point(212, 12);
			this.txtCode.Name = "txtCode";
			this.txtCode.Size = new System.Drawing.Size(188, 20);
			this.txtCode.TabIndex = 18;
			// 
			// txtCustom1
			// 
			this.txtCustom1.Location = new System.Drawing.Point(212, 38);
			this.txtCustom1.Name = "txtCustom1";
			this.txtCustom1.Size = new System.Drawing.Size(188, 20);
			this.txtCustom1.TabIndex = 19;
			// 
			// txtCustom2
			// 
			this.txtCustom2.Location = new System.Drawing.Point(212, 64);
			this.txtCustom2.Name = "txtCustom2";
			this.txtCustom2.Size = new System.Drawing.Size(188, 20);
			this.txtCustom2.TabIndex = 20;
			// 
			// txtCustom3
			// 
			this.txtCustom3.Location = new System.Drawing.Point(212, 90);
			this.txtCustom3.Name = "txtCustom3";
			this.txtCustom3.Size = new System.Drawing.Size(188, 20);
			this.txtCustom3.TabIndex = 21;
			// 
			// txtCustom4
			// 
			this.txtCustom4.Location = new System.Drawing.Point(212, 116);
			this.txtCustom4.Name = "txtCustom4";
			this.txtCustom4.Size = new System.Drawing.Size(188, 20);
			this.txtCustom4.TabIndex = 22;
			// 
			// txtCustom5
			// 
			this.txtCustom5.Location = new System.Drawing.Point(212, 142);
			this.txtCustom5.Name = "txtCustom5";
			this.txtCustom5.Size = new System.Drawing.Size(188, 20);
			this.txtCustom5.TabIndex = 23;
			// 
			// txtDescription
			// 
			this.txtDescription.Location = new System.Drawing.Point(212, 168);
			this.txtDescription.Name = "txtDescription";
			this.txtDescription.Size = new System.Drawing.Size(188, 20);
			this.txtDescription.TabIndex = 24;
			// 
			// txtPayHours
			// 
			this.txtPayHours.Location = new System.Drawing.Point(212, 194);
			this.txtPayHours.Name = "txtPayHours";
			this.txtPayHours.Size = new System.Drawing.Size(188, 20);
			this.txtPayHours.TabIndex = 25;
			// 
			// txtProductivityFactor
			// 
			this.txtProductivityFactor.Location = new System.Drawing.Point(212, 220);
			this.txtProductivityFactor.Name = "txtProductivityFactor";
			this.txtProductivityFactor.Size = new System.Drawing.Size(188, 20);
			this.txtProductivityFactor.TabIndex = 26;
			// 
			// txtQuantity
			// 
			this.txtQuantity.Location = new System.Drawing.Point(212, 246);
			this.txtQuantity.Name = "txtQuantity";
			this.txtQuantity.Size = new System.Drawing.Size(188, 20);
			this.txtQuantity.TabIndex = 27;
			// 
			// txtQuantityLessWaste
			// 
			this.txtQuantityLessWaste.Location = new System.Drawing.Point(212, 272);
			this.txtQuantityLessWaste.Name = "txtQuantityLessWaste";
			this.txtQuantityLessWaste.Size = new System.Drawing.Size(188, 20);
			this.txtQuantityLessWaste.TabIndex = 28;
			// 
			// txtResourceAssemblyCode
			// 
			this.txtResourceAssemblyCode.Location = new System.Drawing.Point(212, 298);
			this.txtResourceAssemblyCode.Name = "txtResourceAssemblyCode";
			this.txtResourceAssemblyCode.Size = new System.Drawing.Size(188, 20);
			this.txtResourceAssemblyCode.TabIndex = 29;
			// 
			// txtScale1Composite
			// 
			this.txtScale1Composite.Location = new System.Drawing.Point(212, 324);
			this.txtScale1Composite.Name = "txtScale1Composite";
			this.txtScale1Composite.Size = new System.Drawing.Size(188, 20);
			this.txtScale1Composite.TabIndex = 30;
			// 
			// txtScale2Composite
			// 
			this.txtScale2Composite.Location = new System.Drawing.Point(212, 350);
			this.txtScale2Composite.Name = "txtScale2Composite";
			this.txtScale2Composite.Size = new System.Drawing.Size(188, 20);
			this.txtScale2Composite.TabIndex = 31;
			// 
			// txtScale3Composite
			// 
			this.txtScale3Composite.Location = new System.Drawing.Point(212, 376);
			this.txtScale3Composite.Name = "txtScale3Composite";
			this.txtScale3Composite.Size = new System.Drawing.Size(188, 20);
			this.txtScale3Composite.TabIndex = 32;
			// 
			// txtTotalCost
			// 
			this.txtTotalCost.Location = new System.Drawing.Point(212, 402);
			this.txtTotalCost.Name = "txtTotalCost";
			this.txtTotalCost.Size = new System.Drawing.Size(188, 20);
			this.txtTotalCost.TabIndex = 33;
			// 
			// txtType
			// 
			this.txtType.Location = new System.Drawing.Point(212, 428);
			this.txtType.Name = "txtType";
			this.txtType.Size = new System.Drawing.Size(188, 20);
			this.txtType.TabIndex = 34;
			// 
			// txtUnitCost
			// 
			this.txtUnitCost.Location = new System.Drawing.Point(212, 454);
			this.txtUnitCost.Name = "txtUnitCost";
			this.txtUnitCost.Size = new System.Drawing.Size(188, 20);
			this.txtUnitCost.TabIndex = 35;
			// 
			// txtWasteAddon
			// 
			this.txtWasteAddon.Location = new System.Drawing.Point(412, 12);
			this.txtWasteAddon.Name = "txtWasteAddon";
			this.txtWasteAddon.Size = new System.Drawing.Size(188, 20);
			this.txtWasteAddon.TabIndex = 36;
			// 
			// txtWorkHours
			// 
			this.txtWorkHours.Location = new System.Drawing.Point(412, 38);
			this.txtWorkHours.Name = "txtWorkHours";
			this.txtWorkHours.Size = new System.Drawing.Size(188, 20);
			this.txtWorkHours.TabIndex = 37;
			// 
			// txtWorkerCompOverridePercent
			// 
			this.txtWorkerCompOverridePercent.Location = new System.Drawing.Point(412, 64);
			this.txtWorkerCompOverridePercent.Name = "txtWorkerCompOverridePercent";
			this.txtWorkerCompOverridePercent.Size = new System.Drawing.Size(188, 20);
			this.txtWorkerCompOverridePercent.TabIndex = 38;
			// 
			// mCostItemDetailsControl
			// 
			this.mCostItemDetailsControl.Location = new System.Drawing.Point(12, 480);
			this.mCostItemDetailsControl.Name = "mCostItemDetailsControl";
			this.mCostItemDetailsControl.Size = new System.Drawing.Size(588, 200);
			this.mCostItemDetailsControl.TabIndex = 39;
			// 
			// mEmploymentBreakdownControl
			// 
			this.mEmploymentBreakdownControl.Location = new System.Drawing.Point(12, 686);
			this.mEmploymentBreakdownControl.Name = "mEmploymentBreakdownControl";
			this.mEmploymentBreakdownControl.Size = new System.Drawing.Size(588, 200);
			this.mEmploymentBreakdownControl.TabIndex = 40;
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(276, 898);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 41;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			// 
			// btnNext
			// 
			this.btnNext.Location = new System.Drawing.Point(357, 898);
			this.btnNext.Name = "btnNext";
			this.btnNext.Size = new System.Drawing.Size(75, 23);
			this.btnNext.TabIndex = 42;
			this.btnNext.Text = "Next";
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(438, 898);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 43;
			this.btnOK.Text = "OK";
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			// 
			// btnPrev
			// 
			this.btnPrev.Location = new System.Drawing.Point(519, 898);
			this.btnPrev.Name = "btnPrev";
			this.btnPrev.Size = new System.Drawing.Size(75, 23);
			this.btnPrev.TabIndex = 44;
			this.btnPrev.Text = "Prev";
			// 
			// ResourceEmploymentRecordForm
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(612, 944);
			this.Controls.Add(this.lblLastChangedBy);
			this.Controls.Add(this.lblLastChangedOn);
			this.Controls.Add(this.lblMainTotalCost);
			this.Controls.Add(this.lblMaintUnitCost);
			this.Controls.Add(this.lkupAccount);
			this.Controls.Add(this.lkupCostCurve);
			this.Controls.Add(this.lkupCostDriver);
			this.Controls.Add(this.lkupCurrency);
			this.Controls.Add(this.lkupGeoArea);
			this.Controls.Add(this.lkupOrgCategory);
			this.Controls.Add(this.lkupResourceFile);
			this.Controls.Add(this.lkupRollupQuantity);
			this.Controls.Add(this.lkupTag1);
			this.Controls.Add(this.lkupTag2);
			this.Controls.Add(this.lkupTag3);
			this.Controls.Add(this.lkupUOM);
			this.Controls.Add(this.lkupWageZone);
			this.Controls.Add(this.lkupWorkerComp);
			this.Controls.Add(this.txtCode);
			this.Controls.Add(this.txtCustom1);
			this.Controls.Add(this.txtCustom2);
			this.Controls.Add(this.txtCustom3);
			this.Controls.Add(this.txtCustom4);
			this.Controls.Add(this.txtCustom5);
			this.Controls.Add(this.txtDescription);
			this.Controls.Add(this.txtPayHours);
			this.Controls.Add(this.txtProductivityFactor);
			this.Controls.Add(this.txtQuantity);
			this.Controls.Add(this.txtQuantityLessWaste);
			this.Controls.Add(this.txtResourceAssemblyCode);
			this.Controls.Add(this.txtScale1Composite);
			this.Controls.Add(this.txtScale2Composite);
			this.Controls.Add(this.txtScale3Composite);
			this.Controls.Add(this.txtTotalCost);
			this.Controls.Add(this.txtType);
			this.Controls.Add(this.txtUnitCost);
			this.Controls.Add(this.txtWasteAddon);
			this.Controls.Add(this.txtWorkHours);
			this.Controls.Add(this.txtWorkerCompOverridePercent);
			this.Controls.Add(this.mCostItemDetailsControl);
			this.Controls.Add(this.mEmploymentBreakdownControl);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnNext);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnPrev);
			this.Name = "ResourceEmploymentRecordForm";
			this.Text = "Resource employment record";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected System.Windows.Forms.Button btnCancel;
		protected System.Windows.Forms.Button btnNext;
		protected System.Windows.Forms.Button btnOK;
		protected System.Windows.Forms.Button btnPrev;
		protected System.Windows.Forms.Label lblLastChangedBy;
		protected System.Windows.Forms.Label lblLastChangedOn;
		protected System.Windows.Forms.Label lblMainTotalCost;
		protected System.Windows.Forms.Label lblMaintUnitCost;
		protected DevExpress.XtraEditors.LookUpEdit lkupAccount;
		protected DevExpress.XtraEditors.LookUpEdit lkupCostCurve;
		protected DevExpress.XtraEditors.LookUpEdit lkupCostDriver;
		protected DevExpress.XtraEditors.LookUpEdit lkupCurrency;
		protected DevExpress.XtraEditors.LookUpEdit lkupGeoArea;
		protected DevExpress.XtraEditors.LookUpEdit lkupOrgCategory;
		protected DevExpress.XtraEditors.LookUpEdit lkupResourceFile;
		protected DevExpress.XtraEditors.LookUpEdit lkupRollupQuantity;
		protected DevExpress.XtraEditors.LookUpEdit lkupTag1;
		protected DevExpress.XtraEditors.LookUpEdit lkupTag2;
		protected DevExpress.XtraEditors.LookUpEdit lkupTag3;
		protected DevExpress.XtraEditors.LookUpEdit lkupUOM;
		protected DevExpress.XtraEditors.LookUpEdit lkupWageZone;
		protected DevExpress.XtraEditors.LookUpEdit lkupWorkerComp;
		protected TalvoNix.UserInterface.CostItemDetailsControl mCostItemDetailsControl;
		protected TalvoNix.UserInterface.CostTreeControl mEmploymentBreakdownControl;
		protected System.Windows.Forms.TextBox txtCode;
		protected System.Windows.Forms.TextBox txtCustom1;
		protected System.Windows.Forms.TextBox txtCustom2;
		protected System.Windows.Forms.TextBox txtCustom3;
		protected System.Windows.Forms.TextBox txtCustom4;
		protected System.Windows.Forms.TextBox txtCustom5;
		protected System.Windows.Forms.TextBox txtDescription;
		protected System.Windows.Forms.TextBox txtPayHours;
		protected System.Windows.Forms.TextBox txtProductivityFactor;
		protected System.Windows.Forms.TextBox txtQuantity;
		protected System.Windows.Forms.TextBox txtQuantityLessWaste;
		protected System.Windows.Forms.TextBox txtResourceAssemblyCode;
		protected System.Windows.Forms.TextBox txtScale1Composite;
		protected System.Windows.Forms.TextBox txtScale2Composite;
		protected System.Windows.Forms.TextBox txtScale3Composite;
		protected System.Windows.Forms.TextBox txtTotalCost;
		protected System.Windows.Forms.TextBox txtType;
		protected System.Windows.Forms.TextBox txtUnitCost;
		protected System.Windows.Forms.TextBox txtWasteAddon;
		protected System.Windows.Forms.TextBox txtWorkHours;
		protected System.Windows.Forms.TextBox txtWorkerCompOverridePercent;
	}
}
