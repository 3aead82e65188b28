namespace TalvoNix.UserInterface {
	partial class DependentCostItemSetupControl {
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
			this.chkIsSuspended = new System.Windows.Forms.CheckBox();
			this.cmbAllowAsBuilt = new DevExpress.XtraEditors.ComboBoxEdit();
			this.cmbSubjectCostType = new DevExpress.XtraEditors.ComboBoxEdit();
			this.labelUserTag1 = new System.Windows.Forms.Label();
			this.labelUserTag2 = new System.Windows.Forms.Label();
			this.labelUserTag3 = new System.Windows.Forms.Label();
			this.lblAllowAsBuilt = new System.Windows.Forms.Label();
			this.lblLastChanged = new System.Windows.Forms.Label();
			this.lblLastChangedBy = new System.Windows.Forms.Label();
			this.lkupAccountCode = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupCostCurve = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupUserTag1 = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupUserTag2 = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupUserTag3 = new DevExpress.XtraEditors.LookUpEdit();
			this.rbCostBreakdown = new System.Windows.Forms.RadioButton();
			this.rbLayeredTable = new System.Windows.Forms.RadioButton();
			this.rbUsePayCosts = new System.Windows.Forms.RadioButton();
			this.rbUseTakeoffCosts = new System.Windows.Forms.RadioButton();
			this.txtPhaseCode = new System.Windows.Forms.TextBox();
			this.rbResourceUtilization = new System.Windows.Forms.RadioButton();
			this.rbManHours = new System.Windows.Forms.RadioButton();
			this.rbEquipHours = new System.Windows.Forms.RadioButton();
			this.SuspendLayout();
			// 
			// chkIsSuspended
			// 
			this.chkIsSuspended.Location = new System.Drawing.Point(12, 12);
			this.chkIsSuspended.Name = "chkIsSuspended";
			this.chkIsSuspended.Size = new System.Drawing.Size(188, 20);
			this.chkIsSuspended.TabIndex = 0;
			this.chkIsSuspended.Text = "Is Suspended";
			// 
			// cmbAllowAsBuilt
			// 
			this.cmbAllowAsBuilt.Location = new System.Drawing.Point(12, 38);
			this.cmbAllowAsBuilt.Name = "cmbAllowAsBuilt";
			this.cmbAllowAsBuilt.Size = new System.Drawing.Size(188, 20);
			this.cmbAllowAsBuilt.TabIndex = 1;
			// 
			// cmbSubjectCostType
			// 
			this.cmbSubjectCostType.Location = new System.Drawing.Point(12, 64);
			this.cmbSubjectCostType.Name = "cmbSubjectCostType";
			this.cmbSubjectCostType.Size = new System.Drawing.Size(188, 20);
			this.cmbSubjectCostType.TabIndex = 2;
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
			// lblAllowAsBuilt
			// 
			this.lblAllowAsBuilt.Location = new System.Drawing.Point(12, 168);
			this.lblAllowAsBuilt.Name = "lblAllowAsBuilt";
			this.lblAllowAsBuilt.AutoSize = true;
			this.lblAllowAsBuilt.TabIndex = 6;
			this.lblAllowAsBuilt.Text = "Allow As Built";
			// 
			// lblLastChanged
			// 
			this.lblLastChanged.Location = new System.Drawing.Point(12, 194);
			this.lblLastChanged.Name = "lblLastChanged";
			this.lblLastChanged.AutoSize = true;
			this.lblLastChanged.TabIndex = 7;
			this.lblLastChanged.Text = "Last Changed";
			// 
			// lblLastChangedBy
			// 
			this.lblLastChangedBy.Location = new System.Drawing.Point(12, 220);
			this.lblLastChangedBy.Name = "lblLastChangedBy";
			this.lblLastChangedBy.AutoSize = true;
			this.lblLastChangedBy.TabIndex = 8;
			this.lblLastChangedBy.Text = "Last Changed By";
			// 
			// lkupAccountCode
			// 
			this.lkupAccountCode.Location = new System.Drawing.Point(12, 246);
			this.lkupAccountCode.Name = "lkupAccountCode";
			this.lkupAccountCode.Size = new System.Drawing.Size(188, 20);
			this.lkupAccountCode.TabIndex = 9;
			// 
			// lkupCostCurve
			// 
			this.lkupCostCurve.Location = new System.Drawing.Point(12, 272);
			this.lkupCostCurve.Name = "lkupCostCurve";
			this.lkupCostCurve.Size = new System.Drawing.Size(188, 20);
			this.lkupCostCurve.TabIndex = 10;
			// 
			// lkupUserTag1
			// 
			this.lkupUserTag1.Location = new System.Drawing.Point(12, 298);
			this.lkupUserTag1.Name = "lkupUserTag1";
			this.lkupUserTag1.Size = new System.Drawing.Size(188, 20);
			this.lkupUserTag1.TabIndex = 11;
			// 
			// lkupUserTag2
			// 
			this.lkupUserTag2.Location = new System.Drawing.Point(12, 324);
			this.lkupUserTag2.Name = "lkupUserTag2";
			this.lkupUserTag2.Size = new System.Drawing.Size(188, 20);
			this.lkupUserTag2.TabIndex = 12;
			// 
			// lkupUserTag3
			// 
			this.lkupUserTag3.Location = new System.Drawing.Point(12, 350);
			this.lkupUserTag3.Name = "lkupUserTag3";
			this.lkupUserTag3.Size = new System.Drawing.Size(188, 20);
			this.lkupUserTag3.TabIndex = 13;
			// 
			// rbCostBreakdown
			// 
			this.rbCostBreakdown.Location = new System.Drawing.Point(12, 376);
			this.rbCostBreakdown.Name = "rbCostBreakdown";
			this.rbCostBreakdown.Size = new System.Drawing.Size(188, 20);
			this.rbCostBreakdown.TabIndex = 14;
			this.rbCostBreakdown.Text = "Cost Breakdown";
			// 
			// rbLayeredTable
			// 
			this.rbLayeredTable.Location = new System.Drawing.Point(12, 402);
			this.rbLayeredTable.Name = "rbLayeredTable";
			this.rbLayeredTable.Size = new System.Drawing.Size(188, 20);
			this.rbLayeredTable.TabIndex = 15;
			this.rbLayeredTable.Text = "Layered Table";
			// 
			// rbUsePayCosts
			// 
			this.rbUsePayCosts.Location = new System.Drawing.Point(12, 428);
			this.rbUsePayCosts.Name = "rbUsePayCosts";
			this.rbUsePayCosts.Size = new System.Drawing.Size(188, 20);
			this.rbUsePayCosts.TabIndex = 16;
			this.rbUsePayCosts.Text = "Use Pay Costs";
			// 
			// rbUseTakeoffCosts
			// 
			this.rbUseTakeoffCosts.Location = new System.Drawing.Point(12, 454);
			this.rbUseTakeoffCosts.Name = "rbUseTakeoffCosts";
			this.rbUseTakeoffCosts.Size = new System.Drawing.Size(188, 20);
			this.rbUseTakeoffCosts.TabIndex = 17;
			this.rbUseTakeoffCosts.Text = "Use Takeoff Costs";
			// 
			// txtPhaseCode
			// 
			this.txtPhaseCode.Location = new System.Drawing.Point(212, 12);
			this.txtPhaseCode.Name = "txtPhaseCode";
			this.txtPhaseCode.Size = new System.Drawing.Size(188, 20);
			this.txtPhaseCode.TabIndex = 18;
			// 
			// rbResourceUtilization
			// 
			this.rbResourceUtilization.Location = new System.Drawing.Point(212, 38);
			this.rbResourceUtilization.Name = "rbResourceUtilization";
			this.rbResourceUtilization.Size = new System.Drawing.Size(188, 20);
			this.rbResourceUtilization.TabIndex = 19;
			this.rbResourceUtilization.Text = "Resource Utilization";
			// 
			// rbManHours
			// 
			this.rbManHours.Location = new System.Drawing.Point(212, 64);
			this.rbManHours.Name = "rbManHours";
			this.rbManHours.Size = new System.Drawing.Size(188, 20);
			this.rbManHours.TabIndex = 20;
			this.rbManHours.Text = "Man Hours";
			// 
			// rbEquipHours
			// 
			this.rbEquipHours.Location = new System.Drawing.Point(212, 90);
			this.rbEquipHours.Name = "rbEquipHours";
			this.rbEquipHours.Size = new System.Drawing.Size(188, 20);
			this.rbEquipHours.TabIndex = 21;
			this.rbEquipHours.Text = "Equip Hours";
			// 
			// DependentCostItemSetupControl
			// 
			this.Size = new System.Drawing.Size(600, 492);
			this.Controls.Add(this.chkIsSuspended);
			this.Controls.Add(this.cmbAllowAsBuilt);
			this.Controls.Add(this.cmbSubjectCostType);
			this.Controls.Add(this.labelUserTag1);
			this.Controls.Add(this.labelUserTag2);
			this.Controls.Add(this.labelUserTag3);
			this.Controls.Add(this.lblAllowAsBuilt);
			this.Controls.Add(this.lblLastChanged);
			this.Controls.Add(this.lblLastChangedBy);
			this.Controls.Add(this.lkupAccountCode);
			this.Controls.Add(this.lkupCostCurve);
			this.Controls.Add(this.lkupUserTag1);
			this.Controls.Add(this.lkupUserTag2);
			this.Controls.Add(this.lkupUserTag3);
			this.Controls.Add(this.rbCostBreakdown);
			this.Controls.Add(this.rbLayeredTable);
			this.Controls.Add(this.rbUsePayCosts);
			this.Controls.Add(this.rbUseTakeoffCosts);
			this.Controls.Add(this.txtPhaseCode);
			this.Controls.Add(this.rbResourceUtilization);
			this.Controls.Add(this.rbManHours);
			this.Controls.Add(this.rbEquipHours);
			this.Name = "DependentCostItemSetupControl";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		public System.Windows.Forms.CheckBox chkIsSuspended;
		public DevExpress.XtraEditors.ComboBoxEdit cmbAllowAsBuilt;
		public DevExpress.XtraEditors.ComboBoxEdit cmbSubjectCostType;
		public System.Windows.Forms.Label labelUserTag1;
		public System.Windows.Forms.Label labelUserTag2;
		public System.Windows.Forms.Label labelUserTag3;
		public System.Windows.Forms.Label lblAllowAsBuilt;
		public System.Windows.Forms.Label lblLastChanged;
		public System.Windows.Forms.Label lblLastChangedBy;
		public DevExpress.XtraEditors.LookUpEdit lkupAccountCode;
		public DevExpress.XtraEditors.LookUpEdit lkupCostCurve;
		public DevExpress.XtraEditors.LookUpEdit lkupUserTag1;
		public DevExpress.XtraEditors.LookUpEdit lkupUserTag2;
		public DevExpress.XtraEditors.LookUpEdit lkupUserTag3;
		public System.Windows.Forms.RadioButton rbCostBreakdown;
		public System.Windows.Forms.RadioButton rbLayeredTable;
		public System.Windows.Forms.RadioButton rbUsePayCosts;
		public System.Windows.Forms.RadioButton rbUseTakeoffCosts;
		public System.Windows.Forms.TextBox txtPhaseCode;
		public System.Windows.Forms.RadioButton rbResourceUtilization;
		public System.Windows.Forms.RadioButton rbManHours;
		public System.Windows.Forms.RadioButton rbEquipHours;
	}
}
