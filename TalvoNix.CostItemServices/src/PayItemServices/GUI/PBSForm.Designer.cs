namespace TalvoNix.UserInterface {
	partial class PBSForm {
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
			this.btnRefresh = new System.Windows.Forms.Button();
			this.imagesWBS = new System.Windows.Forms.ImageList();
			this.label30 = new System.Windows.Forms.Label();
			this.lblAllCosts = new System.Windows.Forms.Label();
			this.lblAllEquipment = new System.Windows.Forms.Label();
			this.lblAllEquipmentOperating = new System.Windows.Forms.Label();
			this.lblAllEquipmentOwnership = new System.Windows.Forms.Label();
			this.lblAllLabor = new System.Windows.Forms.Label();
			this.lblAllLaborDirect = new System.Windows.Forms.Label();
			this.lblAllLaborIndirect = new System.Windows.Forms.Label();
			this.lblAllMaterial = new System.Windows.Forms.Label();
			this.lblAllSubcontract = new System.Windows.Forms.Label();
			this.lblAllSupplies = new System.Windows.Forms.Label();
			this.lblCurrentDbeAmount = new System.Windows.Forms.Label();
			this.lblCurrentDbePercent = new System.Windows.Forms.Label();
			this.lblCurrentMbeAmount = new System.Windows.Forms.Label();
			this.lblCurrentMbePercent = new System.Windows.Forms.Label();
			this.lblCurrentObe1Amount = new System.Windows.Forms.Label();
			this.lblCurrentObe1Percent = new System.Windows.Forms.Label();
			this.lblCurrentObe2Amount = new System.Windows.Forms.Label();
			this.lblCurrentObe2Percent = new System.Windows.Forms.Label();
			this.lblCurrentObe3Amount = new System.Windows.Forms.Label();
			this.lblCurrentObe3Percent = new System.Windows.Forms.Label();
			this.lblCurrentObe4Amount = new System.Windows.Forms.Label();
			this.lblCurrentObe4Percent = new System.Windows.Forms.Label();
			this.lblCurrentObe5Amount = new System.Windows.Forms.Label();
			this.lblCurrentObe5Percent = new System.Windows.Forms.Label();
			this.lblCurrentObe6Amount = new System.Windows.Forms.Label();
			this.lblCurrentObe6Percent = new System.Windows.Forms.Label();
			this.lblCurrentObe7Amount = new System.Windows.Forms.Label();
			this.lblCurrentObe7Percent = new System.Windows.Forms.Label();
			this.lblCurrentTotalAmount = new System.Windows.Forms.Label();
			this.lblCurrentTotalPercent = new System.Windows.Forms.Label();
			this.lblCurrentWbeAmount = new System.Windows.Forms.Label();
			this.lblCurrentWbePercent = new System.Windows.Forms.Label();
			this.lblDBE = new System.Windows.Forms.Label();
			this.lblDetailPercentOfDirectCosts = new System.Windows.Forms.Label();
			this.lblDetailPercentOfIndirectCosts = new System.Windows.Forms.Label();
			this.lblDetailPercentOfTotalCosts = new System.Windows.Forms.Label();
			this.lblDetailTotalAmount = new System.Windows.Forms.Label();
			this.lblDetailTotalDirectCostAmount = new System.Windows.Forms.Label();
			this.lblDetailTotalIndirectCostAmount = new System.Windows.Forms.Label();
			this.lblDirectCost = new System.Windows.Forms.Label();
			this.lblEquipmentHour = new System.Windows.Forms.Label();
			this.lblGoalDbeAmount = new System.Windows.Forms.Label();
			this.lblGoalDbePercent = new System.Windows.Forms.Label();
			this.lblGoalMbeAmount = new System.Windows.Forms.Label();
			this.lblGoalMbePercent = new System.Windows.Forms.Label();
			this.lblGoalObe1Amount = new System.Windows.Forms.Label();
			this.lblGoalObe1Percent = new System.Windows.Forms.Label();
			this.lblGoalObe2Amount = new System.Windows.Forms.Label();
			this.lblGoalObe2Percent = new System.Windows.Forms.Label();
			this.lblGoalObe3Amount = new System.Windows.Forms.Label();
			this.lblGoalObe3Percent = new System.Windows.Forms.Label();
			this.lblGoalObe4Amount = new System.Windows.Forms.Label();
			this.lblGoalObe4Percent = new System.Windows.Forms.Label();
			this.lblGoalObe5Amount = new System.Windows.Forms.Label();
			this.lblGoalObe5Percent = new System.Windows.Forms.Label();
			this.lblGoalObe6Amount = new System.Windows.Forms.Label();
			this.lblGoalObe6Percent = new System.Windows.Forms.Label();
			this.lblGoalObe7Amount = new System.Windows.Forms.Label();
			this.lblGoalObe7Percent = new System.Windows.Forms.Label();
			this.lblGoalTotalAmount = new System.Windows.Forms.Label();
			this.lblGoalTotalPercent = new System.Windows.Forms.Label();
			this.lblGoalWbeAmount = new System.Windows.Forms.Label();
			this.lblGoalWbePercent = new System.Windows.Forms.Label();
			this.lblIndirectCost = new System.Windows.Forms.Label();
			this.lblMBE = new System.Windows.Forms.Label();
			this.lblManhour = new System.Windows.Forms.Label();
			this.lblMarkupAllCosts = new System.Windows.Forms.Label();
			this.lblMarkupAllDirectLabor = new System.Windows.Forms.Label();
			this.lblMarkupAllEquipOp = new System.Windows.Forms.Label();
			this.lblMarkupAllEquipOwn = new System.Windows.Forms.Label();
			this.lblMarkupAllEquipment = new System.Windows.Forms.Label();
			this.lblMarkupAllIndirectLabor = new System.Windows.Forms.Label();
			this.lblMarkupAllLabor = new System.Windows.Forms.Label();
			this.lblMarkupAllMaterial = new System.Windows.Forms.Label();
			this.lblMarkupAllSubcontract = new System.Windows.Forms.Label();
			this.lblMarkupAllSupplies = new System.Windows.Forms.Label();
			this.lblNumberOfVendors = new System.Windows.Forms.Label();
			this.lblNumberSubs = new System.Windows.Forms.Label();
			this.lblOBE1 = new System.Windows.Forms.Label();
			this.lblOBE2 = new System.Windows.Forms.Label();
			this.lblOBE3 = new System.Windows.Forms.Label();
			this.lblOBE4 = new System.Windows.Forms.Label();
			this.lblOBE5 = new System.Windows.Forms.Label();
			this.lblOBE6 = new System.Windows.Forms.Label();
			this.lblOBE7 = new System.Windows.Forms.Label();
			this.lblPercentOfJobSub = new System.Windows.Forms.Label();
			this.lblPercentSub = new System.Windows.Forms.Label();
			this.lblPercentVendorOfTarget = new System.Windows.Forms.Label();
			this.lblPlugPercentOfDirectCosts = new System.Windows.Forms.Label();
			this.lblPlugPercentOfIndirectCosts = new System.Windows.Forms.Label();
			this.lblPlugPercentOfTotalCosts = new System.Windows.Forms.Label();
			this.lblPlugTotalAmount = new System.Windows.Forms.Label();
			this.lblPlugTotalDirectCostAmount = new System.Windows.Forms.Label();
			this.lblPlugTotalIndirectCostAmount = new System.Windows.Forms.Label();
			this.lblQuotePercentOfDirectCosts = new System.Windows.Forms.Label();
			this.lblQuotePercentOfIndirectCosts = new System.Windows.Forms.Label();
			this.lblQuotePercentOfTotalCosts = new System.Windows.Forms.Label();
			this.lblQuoteTotalAmount = new System.Windows.Forms.Label();
			this.lblQuoteTotalDirectCostAmount = new System.Windows.Forms.Label();
			this.lblQuoteTotalIndirectCostAmount = new System.Windows.Forms.Label();
			this.lblSubBond = new System.Windows.Forms.Label();
			this.lblTargetPrice = new System.Windows.Forms.Label();
			this.lblTotalSubAmount = new System.Windows.Forms.Label();
			this.lblTotalTotalAmount = new System.Windows.Forms.Label();
			this.lblTotalTotalDirectCostAmount = new System.Windows.Forms.Label();
			this.lblTotalTotalIndirectCostAmount = new System.Windows.Forms.Label();
			this.lblTotalVendorAmount = new System.Windows.Forms.Label();
			this.lblVarianceDbeAmount = new System.Windows.Forms.Label();
			this.lblVarianceDbePercent = new System.Windows.Forms.Label();
			this.lblVarianceMbeAmount = new System.Windows.Forms.Label();
			this.lblVarianceMbePercent = new System.Windows.Forms.Label();
			this.lblVarianceObe1Amount = new System.Windows.Forms.Label();
			this.lblVarianceObe1Percent = new System.Windows.Forms.Label();
			this.lblVarianceObe2Amount = new System.Windows.Forms.Label();
			this.lblVarianceObe2Percent = new System.Windows.Forms.Label();
			this.lblVarianceObe3Amount = new System.Windows.Forms.Label();
			this.lblVarianceObe3Percent = new System.Windows.Forms.Label();
			this.lblVarianceObe4Amount = new System.Windows.Forms.Label();
			this.lblVarianceObe4Percent = new System.Windows.Forms.Label();
			this.lblVarianceObe5Amount = new System.Windows.Forms.Label();
			this.lblVarianceObe5Percent = new System.Windows.Forms.Label();
			this.lblVarianceObe6Amount = new System.Windows.Forms.Label();
			this.lblVarianceObe6Percent = new System.Windows.Forms.Label();
			this.lblVarianceObe7Amount = new System.Windows.Forms.Label();
			this.lblVarianceObe7Percent = new System.Windows.Forms.Label();
			this.lblVarianceTotalAmount = new System.Windows.Forms.Label();
			this.lblVarianceTotalPercent = new System.Windows.Forms.Label();
			this.lblVarianceWbeAmount = new System.Windows.Forms.Label();
			this.lblVarianceWbePercent = new System.Windows.Forms.Label();
			this.lblWBE = new System.Windows.Forms.Label();
			this.listViewSubcontract = new System.Windows.Forms.ListView();
			this.listViewVendor = new System.Windows.Forms.ListView();
			this.mCaptionController = new TalvoNix.UserInterface.CaptionController(this.components);
			this.mDpController = this.DecimalPrecisionController;
			this.repositoryItemCostEdit = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
			this.repositoryItemPercentEdit = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
			this.repositoryItemReadOnly = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
			this.treeListEx1 = new TalvoNix.UserInterface.TreeListEx();
			this.TargetPrice = new System.Windows.Forms.Label();
			this.CurrentPrice = new System.Windows.Forms.Label();
			this.Difference = new System.Windows.Forms.Label();
			this.TotalDays = new System.Windows.Forms.Label();
			this.TotalEquipmentHours = new System.Windows.Forms.Label();
			this.TotalManHours = new System.Windows.Forms.Label();
			this.TotalScheduleDays = new System.Windows.Forms.Label();
			this.TotalShiftHours = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label30
			// 
			this.label30.Location = new System.Drawing.Point(12, 12);
			this.label30.Name = "label30";
			this.label30.AutoSize = true;
			this.label30.TabIndex = 0;
			this.label30.Text = "30";
			// 
			// lblAllCosts
			// 
			this.lblAllCosts.Location = new System.Drawing.Point(12, 38);
			this.lblAllCosts.Name = "lblAllCosts";
			this.lblAllCosts.AutoSize = true;
			this.lblAllCosts.TabIndex = 1;
			this.lblAllCosts.Text = "All Costs";
			// 
			// lblAllEquipment
			// 
			this.lblAllEquipment.Location = new System.Drawing.Point(12, 64);
			this.lblAllEquipment.Name = "lblAllEquipment";
			this.lblAllEquipment.AutoSize = true;
			this.lblAllEquipment.TabIndex = 2;
			this.lblAllEquipment.Text = "All Equipment";
			// 
			// lblAllEquipmentOperating
			// 
			this.lblAllEquipmentOperating.Location = new System.Drawing.Point(12, 90);
			this.lblAllEquipmentOperating.Name = "lblAllEquipmentOperating";
			this.lblAllEquipmentOperating.AutoSize = true;
			this.lblAllEquipmentOperating.TabIndex = 3;
			this.lblAllEquipmentOperating.Text = "All Equipment Operating";
			// 
			// lblAllEquipmentOwnership
			// 
			this.lblAllEquipmentOwnership.Location = new System.Drawing.Point(12, 116);
			this.lblAllEquipmentOwnership.Name = "lblAllEquipmentOwnership";
			this.lblAllEquipmentOwnership.AutoSize = true;
			this.lblAllEquipmentOwnership.TabIndex = 4;
			this.lblAllEquipmentOwnership.Text = "All Equipment Ownership";
			// 
			// lblAllLabor
			// 
			this.lblAllLabor.Location = new System.Drawing.Point(12, 142);
			this.lblAllLabor.Name = "lblAllLabor";
			this.lblAllLabor.AutoSize = true;
			this.lblAllLabor.TabIndex = 5;
			this.lblAllLabor.Text = "All Labor";
			// 
			// lblAllLaborDirect
			// 
			this.lblAllLaborDirect.Location = new System.Drawing.Point(12, 168);
			this.lblAllLaborDirect.Name = "lblAllLaborDirect";
			this.lblAllLaborDirect.AutoSize = true;
			this.lblAllLaborDirect.TabIndex = 6;
			this.lblAllLaborDirect.Text = "All Labor Direct";
			// 
			// lblAllLaborIndirect
			// 
			this.lblAllLaborIndirect.Location = new System.Drawing.Point(12, 194);
			this.lblAllLaborIndirect.Name = "lblAllLaborIndirect";
			this.lblAllLaborIndirect.AutoSize = true;
			this.lblAllLaborIndirect.TabIndex = 7;
			this.lblAllLaborIndirect.Text = "All Labor Indirect";
			// 
			// lblAllMaterial
			// 
			this.lblAllMaterial.Location = new System.Drawing.Point(12, 220);
			this.lblAllMaterial.Name = "lblAllMaterial";
			this.lblAllMaterial.AutoSize = true;
			this.lblAllMaterial.TabIndex = 8;
			this.lblAllMaterial.Text = "All Material";
			// 
			// lblAllSubcontract
			// 
			this.lblAllSubcontract.Location = new System.Drawing.Point(12, 246);
			this.lblAllSubcontract.Name = "lblAllSubcontract";
			this.lblAllSubcontract.AutoSize = true;
			this.lblAllSubcontract.TabIndex = 9;
			this.lblAllSubcontract.Text = "All Subcontract";
			// 
			// lblAllSupplies
			// 
			this.lblAllSupplies.Location = new System.Drawing.Point(12, 272);
			this.lblAllSupplies.Name = "lblAllSupplies";
			this.lblAllSupplies.AutoSize = true;
			this.lblAllSupplies.TabIndex = 10;
			this.lblAllSupplies.Text = "All Supplies";
			// 
			// lblCurrentDbeAmount
			// 
			this.lblCurrentDbeAmount.Location = new System.Drawing.Point(12, 298);
			this.lblCurrentDbeAmount.Name = "lblCurrentDbeAmount";
			this.lblCurrentDbeAmount.AutoSize = true;
			this.lblCurrentDbeAmount.TabIndex = 11;
			this.lblCurrentDbeAmount.Text = "Current Dbe Amount";
			// 
			// lblCurrentDbePercent
			// 
			this.lblCurrentDbePercent.Location = new System.Drawing.Point(12, 324);
			this.lblCurrentDbePercent.Name = "lblCurrentDbePercent";
			this.lblCurrentDbePercent.AutoSize = true;
			this.lblCurrentDbePercent.TabIndex = 12;
			this.lblCurrentDbePercent.Text = "Current Dbe Percent";
			// 
			// lblCurrentMbeAmount
			// 
			this.lblCurrentMbeAmount.Location = new System.Drawing.Point(12, 350);
			this.lblCurrentMbeAmount.Name = "lblCurrentMbeAmount";
			this.lblCurrentMbeAmount.AutoSize = true;
			this.lblCurrentMbeAmount.TabIndex = 13;
			this.lblCurrentMbeAmount.Text = "Current Mbe Amount";
			// 
			// lblCurrentMbePercent
			// 
			this.lblCurrentMbePercent.Location = new System.Drawing.Point(12, 376);
			this.lblCurrentMbePercent.Name = "lblCurrentMbePercent";
			this.lblCurrentMbePercent.AutoSize = true;
			this.lblCurrentMbePercent.TabIndex = 14;
			this.lblCurrentMbePercent.Text = "Current Mbe Percent";
			// 
			// lblCurrentObe1Amount
			// 
			this.lblCurrentObe1Amount.Location = new System.Drawing.Point(12, 402);
			this.lblCurrentObe1Amount.Name = "lblCurrentObe1Amount";
			this.lblCurrentObe1Amount.AutoSize = true;
			this.lblCurrentObe1Amount.TabIndex = 15;
			this.lblCurrentObe1Amount.Text = "Current Obe1 Amount";
			// 
			// lblCurrentObe1Percent
			// 
			this.lblCurrentObe1Percent.Location = new System.Drawing.Point(12, 428);
			this.lblCurrentObe1Percent.Name = "lblCurrentObe1Percent";
			this.lblCurrentObe1Percent.AutoSize = true;
			this.lblCurrentObe1Percent.TabIndex = 16;
			this.lblCurrentObe1Percent.Text = "Current Obe1 Percent";
			// 
			// lblCurrentObe2Amount
			// 
			this.lblCurrentObe2Amount.Location = new System.Drawing.Point(12, 454);
			this.lblCurrentObe2Amount.Name = "lblCurrentObe2Amount";
			this.lblCurrentObe2Amount.AutoSize = true;
			this.lblCurrentObe2Amount.TabIndex = 17;
			this.lblCurrentObe2Amount.Text = "Current Obe2 Amount";
			// 
			// lblCurrentObe2Percent
			// 
			this.lblCurrentObe2Percent.Location = new System.Drawing.Point(212, 12);
			this.lblCurrentObe2Percent.Name = "lblCurrentObe2Percent";
			this.lblCurrentObe2Percent.AutoSize = true;
			this.lblCurrentObe2Percent.TabIndex = 18;
			this.lblCurrentObe2Percent.Text = "Current Obe2 Percent";
			// 
			// lblCurrentObe3Amount
			// 
			this.lblCurrentObe3Amount.Location = new System.Drawing.Point(212, 38);
			this.lblCurrentObe3Amount.Name = "lblCurrentObe3Amount";
			this.lblCurrentObe3Amount.AutoSize = true;
			this.lblCurrentObe3Amount.TabIndex = 19;
			this.lblCurrentObe3Amount.Text = "Current Obe3 Amount";
			// 
			// lblCurrentObe3Percent
			// 
			this.lblCurrentObe3Percent.Location = new System.Drawing.Point(212, 64);
			this.lblCurrentObe3Percent.Name = "lblCurrentObe3Percent";
			this.lblCurrentObe3Percent.AutoSize = true;
			this.lblCurrentObe3Percent.TabIndex = 20;
			this.lblCurrentObe3Percent.Text = "Current Obe3 Percent";
			// 
			// lblCurrentObe4Amount
			// 
			this.lblCurrentObe4Amount.Location = new System.Drawing.Point(212, 90);
			this.lblCurrentObe4Amount.Name = "lblCurrentObe4Amount";
			this.lblCurrentObe4Amount.AutoSize = true;
			this.lblCurrentObe4Amount.TabIndex = 21;
			this.lblCurrentObe4Amount.Text = "Current Obe4 Amount";
			// 
			// lblCurrentObe4Percent
			// 
			this.lblCurrentObe4Percent.Location = new System.Drawing.Point(212, 116);
			this.lblCurrentObe4Percent.Name = "lblCurrentObe4Percent";
			this.lblCurrentObe4Percent.AutoSize = true;
			this.lblCurrentObe4Percent.TabIndex = 22;
			this.lblCurrentObe4Percent.Text = "Current Obe4 Percent";
			// 
			// lblCurrentObe5Amount
			// 
			this.lblCurrentObe5Amount.Location = new System.Drawing.Point(212, 142);
			this.lblCurrentObe5Amount.Name = "lblCurrentObe5Amount";
			this.lblCurrentObe5Amount.AutoSize = true;
			this.lblCurrentObe5Amount.TabIndex = 23;
			this.lblCurrentObe5Amount.Text = "Current Obe5 Amount";
			// 
			// lblCurrentObe5Percent
			// 
			this.lblCurrentObe5Percent.Location = new System.Drawing.Point(212, 168);
			this.lblCurrentObe5Percent.Name = "lblCurrentObe5Percent";
			this.lblCurrentObe5Percent.AutoSize = true;
			this.lblCurrentObe5Percent.TabIndex = 24;
			this.lblCurrentObe5Percent.Text = "Current Obe5 Percent";
			// 
			// lblCurrentObe6Amount
			// 
			this.lblCurrentObe6Amount.Location = new System.Drawing.Point(212, 194);
			this.lblCurrentObe6Amount.Name = "lblCurrentObe6Amount";
			this.lblCurrentObe6Amount.AutoSize = true;
			this.lblCurrentObe6Amount.TabIndex = 25;
			this.lblCurrentObe6Amount.Text = "Current Obe6 Amount";
			// 
			// lblCurrentObe6Percent
			// 
			this.lblCurrentObe6Percent.Location = new System.Drawing.Point(212, 220);
			this.lblCurrentObe6Percent.Name = "lblCurrentObe6Percent";
			this.lblCurrentObe6Percent.AutoSize = true;
			this.lblCurrentObe6Percent.TabIndex = 26;
			this.lblCurrentObe6Percent.Text = "Current Obe6 Percent";
			// 
			// lblCurrentObe7Amount
			// 
			this.lblCurrentObe7Amount.Location = new System.Drawing.Point(212, 246);
			this.lblCurrentObe7Amount.Name = "lblCurrentObe7Amount";
			this.lblCurrentObe7Amount.AutoSize = true;
			this.lblCurrentObe7Amount.TabIndex = 27;
			this.lblCurrentObe7Amount.Text = "Current Obe7 Amount";
			// 
			// lblCurrentObe7Percent
			// 
			this.lblCurrentObe7Percent.Location = new System.Drawing.Point(212, 272);
			this.lblCurrentObe7Percent.Name = "lblCurrentObe7Percent";
			this.lblCurrentObe7Percent.AutoSize = true;
			this.lblCurrentObe7Percent.TabIndex = 28;
			this.lblCurrentObe7Percent.Text = "Current Obe7 Percent";
			// 
			// lblCurrentTotalAmount
			// 
			this.lblCurrentTotalAmount.Location = new System.Drawing.Point(212, 298);
			this.lblCurrentTotalAmount.Name = "lblCurrentTotalAmount";
			this.lblCurrentTotalAmount.AutoSize = true;
			this.lblCurrentTotalAmount.TabIndex = 29;
			this.lblCurrentTotalAmount.Text = "Current Total Amount";
			// 
			// lblCurrentTotalPercent
			// 
			this.lblCurrentTotalPercent.Location = new System.Drawing.Point(212, 324);
			this.lblCurrentTotalPercent.Name = "lblCurrentTotalPercent";
			this.lblCurrentTotalPercent.AutoSize = true;
			this.lblCurrentTotalPercent.TabIndex = 30;
			this.lblCurrentTotalPercent.Text = "Current Total Percent";
			// 
			// lblCurrentWbeAmount
			// 
			this.lblCurrentWbeAmount.Location = new System.Drawing.Point(212, 350);
			this.lblCurrentWbeAmount.Name = "lblCurrentWbeAmount";
			this.lblCurrentWbeAmount.AutoSize = true;
			this.lblCurrentWbeAmount.TabIndex = 31;
			this.lblCurrentWbeAmount.Text = "Current Wbe Amount";
			// 
			// lblCurrentWbePercent
			// 
			this.lblCurrentWbePercent.Location = new System.Drawing.Point(212, 376);
			this.lblCurrentWbePercent.Name = "lblCurrentWbePercent";
			this.lblCurrentWbePercent.AutoSize = true;
			this.lblCurrentWbePercent.TabIndex = 32;
			this.lblCurrentWbePercent.Text = "Current Wbe Percent";
			// 
			// lblDBE
			// 
			this.lblDBE.Location = new System.Drawing.Point(212, 402);
			this.lblDBE.Name = "lblDBE";
			this.lblDBE.AutoSize = true;
			this.lblDBE.TabIndex = 33;
			this.lblDBE.Text = "DBE";
			// 
			// lblDetailPercentOfDirectCosts
			// 
			this.lblDetailPercentOfDirectCosts.Location = new System.Drawing.Point(212, 428);
			this.lblDetailPercentOfDirectCosts.Name = "lblDetailPercentOfDirectCosts";
			this.lblDetailPercentOfDirectCosts.AutoSize = true;
			this.lblDetailPercentOfDirectCosts.TabIndex = 34;
			this.lblDetailPercentOfDirectCosts.Text = "Detail Percent Of Direct Costs";
			// 
			// lblDetailPercentOfIndirectCosts
			// 
			this.lblDetailPercentOfIndirectCosts.Location = new System.Drawing.Point(212, 454);
			this.lblDetailPercentOfIndirectCosts.Name = "lblDetailPercentOfIndirectCosts";
			this.lblDetailPercentOfIndirectCosts.AutoSize = true;
			this.lblDetailPercentOfIndirectCosts.TabIndex = 35;
			this.lblDetailPercentOfIndirectCosts.Text = "Detail Percent Of Indirect Costs";
			// 
			// lblDetailPercentOfTotalCosts
			// 
			this.lblDetailPercentOfTotalCosts.Location = new System.Drawing.Point(412, 12);
			this.lblDetailPercentOfTotalCosts.Name = "lblDetailPercentOfTotalCosts";
			this.lblDetailPercentOfTotalCosts.AutoSize = true;
			this.lblDetailPercentOfTotalCosts.TabIndex = 36;
			this.lblDetailPercentOfTotalCosts.Text = "Detail Percent Of Total Costs";
			// 
			// lblDetailTotalAmount
			// 
			this.lblDetailTotalAmount.Location = new System.Drawing.Point(412, 38);
			this.lblDetailTotalAmount.Name = "lblDetailTotalAmount";
			this.lblDetailTotalAmount.AutoSize = true;
			this.lblDetailTotalAmount.TabIndex = 37;
			this.lblDetailTotalAmount.Text = "Detail Total Amount";
			// 
			// lblDetailTotalDirectCostAmount
			// 
			this.lblDetailTotalDirectCostAmount.Location = new System.Drawing.Point(412, 64);
			this.lblDetailTotalDirectCostAmount.Name = "lblDetailTotalDirectCostAmount";
			this.lblDetailTotalDirectCostAmount.AutoSize = true;
			this.lblDetailTotalDirectCostAmount.TabIndex = 38;
			this.lblDetailTotalDirectCostAmount.Text = "Detail Total Direct Cost Amount";
			// 
			// lblDetailTotalIndirectCostAmount
			// 
			this.lblDetailTotalIndirectCostAmount.Location = new System.Drawing.Point(412, 90);
			this.lblDetailTotalIndirectCostAmount.Name = "lblDetailTotalIndirectCostAmount";
			this.lblDetailTotalIndirectCostAmount.AutoSize = true;
			this.lblDetailTotalIndirectCostAmount.TabIndex = 39;
			this.lblDetailTotalIndirectCostAmount.Text = "Detail Total Indirect Cost Amount";
			// 
			// lblDirectCost
			// 
			this.lblDirectCost.Location = new System.Drawing.Point(412, 116);
			this.lblDirectCost.Name = "lblDirectCost";
			this.lblDirectCost.AutoSize = true;
			this.lblDirectCost.TabIndex = 40;
			this.lblDirectCost.Text = "Direct Cost";
			// 
			// lblEquipmentHour
			// 
			this.lblEquipmentHour.Location = new System.Drawing.Point(412, 142);
			this.lblEquipmentHour.Name = "lblEquipmentHour";
			this.lblEquipmentHour.AutoSize = true;
			this.lblEquipmentHour.TabIndex = 41;
			this.lblEquipmentHour.Text = "Equipment Hour";
			// 
			// lblGoalDbeAmount
			// 
			this.lblGoalDbeAmount.Location = new System.Drawing.Point(412, 168);
			this.lblGoalDbeAmount.Name = "lblGoalDbeAmount";
			this.lblGoalDbeAmount.AutoSize = true;
			this.lblGoalDbeAmount.TabIndex = 42;
			this.lblGoalDbeAmount.Text = "Goal Dbe Amount";
			// 
			// lblGoalDbePercent
			// 
			this.lblGoalDbePercent.Location = new System.Drawing.Point(412, 194);
			this.lblGoalDbePercent.Name = "lblGoalDbePercent";
			this.lblGoalDbePercent.AutoSize = true;
			this.lblGoalDbePercent.TabIndex = 43;
			this.lblGoalDbePercent.Text = "Goal Dbe Percent";
			// 
			// lblGoalMbeAmount
			// 
			this.lblGoalMbeAmount.Location = new System.Drawing.Point(412, 220);
			this.lblGoalMbeAmount.Name = "lblGoalMbeAmount";
			this.lblGoalMbeAmount.AutoSize = true;
			this.lblGoalMbeAmount.TabIndex = 44;
			this.lblGoalMbeAmount.Text = "Goal Mbe Amount";
			// 
			// lblGoalMbePercent
			// 
			this.lblGoalMbePercent.Location = new System.Drawing.Point(412, 246);
			this.lblGoalMbePercent.Name = "lblGoalMbePercent";
			this.lblGoalMbePercent.AutoSize = true;
			this.lblGoalMbePercent.TabIndex = 45;
			this.lblGoalMbePercent.Text = "Goal Mbe Percent";
			// 
			// lblGoalObe1Amount
			// 
			this.lblGoalObe1Amount.Location = new System.Drawing.Point(412, 272);
			this.lblGoalObe1Amount.Name = "lblGoalObe1Amount";
			this.lblGoalObe1Amount.AutoSize = true;
			this.lblGoalObe1Amount.TabIndex = 46;
			this.lblGoalObe1Amount.Text = "Goal Obe1 Amount";
			// 
			// lblGoalObe1Percent
			// 
			this.lblGoalObe1Percent.Location = new System.Drawing.Point(412, 298);
			this.lblGoalObe1Percent.Name = "lblGoalObe1Percent";
			this.lblGoalObe1Percent.AutoSize = true;
			this.lblGoalObe1Percent.TabIndex = 47;
			this.lblGoalObe1Percent.Text = "Goal Obe1 Percent";
			// 
			// lblGoalObe2Amount
			// 
			this.lblGoalObe2Amount.Location = new System.Drawing.Point(412, 324);
			this.lblGoalObe2Amount.Name = "lblGoalObe2Amount";
			this.lblGoalObe2Amount.AutoSize = true;
			this.lblGoalObe2Amount.TabIndex = 48;
			this.lblGoalObe2Amount.Text = "Goal Obe2 Amount";
			// 
			// lblGoalObe2Percent
			// 
			this.lblGoalObe2Percent.Location = new System.Drawing.Point(412, 350);
			this.lblGoalObe2Percent.Name = "lblGoalObe2Percent";
			this.lblGoalObe2Percent.AutoSize = true;
			this.lblGoalObe2Percent.TabIndex = 49;
			this.lblGoalObe2Percent.Text = "Goal Obe2 Percent";
			// 
			// lblGoalObe3Amount
			// 
			this.lblGoalObe3Amount.Location = new System.Drawing.Point(412, 376);
			this.lblGoalObe3Amount.Name = "lblGoalObe3Amount";
			this.lblGoalObe3Amount.AutoSize = true;
			this.lblGoalObe3Amount.TabIndex = 50;
			this.lblGoalObe3Amount.Text = "Goal Obe3 Amount";
			// 
			// lblGoalObe3Percent
			// 
			this.lblGoalObe3Percent.Location = new System.Drawing.Point(412, 402);
			this.lblGoalObe3Percent.Name = "lblGoalObe3Percent";
			this.lblGoalObe3Percent.AutoSize = true;
			this.lblGoalObe3Percent.TabIndex = 51;
			this.lblGoalObe3Percent.Text = "Goal Obe3 Percent";
			// 
			// lblGoalObe4Amount
			// 
			this.lblGoalObe4Amount.Location = new System.Drawing.Point(412, 428);
			this.lblGoalObe4Amount.Name = "lblGoalObe4Amount";
			this.lblGoalObe4Amount.AutoSize = true;
			this.lblGoalObe4Amount.TabIndex = 52;
			this.lblGoalObe4Amount.Text = "Goal Obe4 Amount";
			// 
			// lblGoalObe4Percent
			// 
			this.lblGoalObe4Percent.Location = new System.Drawing.Point(412, 454);
			this.lblGoalObe4Percent.Name = "lblGoalObe4Percent";
			this.lblGoalObe4Percent.AutoSize = true;
			this.lblGoalObe4Percent.TabIndex = 53;
			this.lblGoalObe4Percent.Text = "Goal Obe4 Percent";
			// 
			// lblGoalObe5Amount
			// 
			this.lblGoalObe5Amount.Location = new System.Drawing.Point(612, 12);
			this.lblGoalObe5Amount.Name = "lblGoalObe5Amount";
			this.lblGoalObe5Amount.AutoSize = true;
			this.lblGoalObe5Amount.TabIndex = 54;
			this.lblGoalObe5Amount.Text = "Goal Obe5 Amount";
			// 
			// lblGoalObe5Percent
			// 
			this.lblGoalObe5Percent.Location = new System.Drawing.Point(612, 38);
			this.lblGoalObe5Percent.Name = "lblGoalObe5Percent";
			this.lblGoalObe5Percent.AutoSize = true;
			this.lblGoalObe5Percent.TabIndex = 55;
			this.lblGoalObe5Percent.Text = "Goal Obe5 Percent";
			// 
			// lblGoalObe6Amount
			// 
			this.lblGoalObe6Amount.Location = new System.Drawing.Point(612, 64);
			this.lblGoalObe6Amount.Name = "lblGoalObe6Amount";
			this.lblGoalObe6Amount.AutoSize = true;
			this.lblGoalObe6Amount.TabIndex = 56;
			this.lblGoalObe6Amount.Text = "Goal Obe6 Amount";
			// 
			// lblGoalObe6Percent
			// 
			this.lblGoalObe6Percent.Location = new System.Drawing.Point(612, 90);
			this.lblGoalObe6Percent.Name = "lblGoalObe6Percent";
			this.lblGoalObe6Percent.AutoSize = true;
			this.lblGoalObe6Percent.TabIndex = 57;
			this.lblGoalObe6Percent.Text = "Goal Obe6 Percent";
			// 
			// lblGoalObe7Amount
			// 
			this.lblGoalObe7Amount.Location = new System.Drawing.Point(612, 116);
			this.lblGoalObe7Amount.Name = "lblGoalObe7Amount";
			this.lblGoalObe7Amount.AutoSize = true;
			this.lblGoalObe7Amount.TabIndex = 58;
			this.lblGoalObe7Amount.Text = "Goal Obe7 Amount";
			// 
			// lblGoalObe7Percent
			// 
			this.lblGoalObe7Percent.Location = new System.Drawing.Point(612, 142);
			this.lblGoalObe7Percent.Name = "lblGoalObe7Percent";
			this.lblGoalObe7Percent.AutoSize = true;
			this.lblGoalObe7Percent.TabIndex = 59;
			this.lblGoalObe7Percent.Text = "Goal Obe7 Percent";
			// 
			// lblGoalTotalAmount
			// 
			this.lblGoalTotalAmount.Location = new System.Drawing.Point(612, 168);
			this.lblGoalTotalAmount.Name = "lblGoalTotalAmount";
			this.lblGoalTotalAmount.AutoSize = true;
			this.lblGoalTotalAmount.TabIndex = 60;
			this.lblGoalTotalAmount.Text = "Goal Total Amount";
			// 
			// lblGoalTotalPercent
			// 
			this.lblGoalTotalPercent.Location = new System.Drawing.Point(612, 194);
			this.lblGoalTotalPercent.Name = "lblGoalTotalPercent";
			this.lblGoalTotalPercent.AutoSize = true;
			this.lblGoalTotalPercent.TabIndex = 61;
			this.lblGoalTotalPercent.Text = "Goal Total Percent";
			// 
			// lblGoalWbeAmount
			// 
			this.lblGoalWbeAmount.Location = new System.Drawing.Point(612, 220);
			this.lblGoalWbeAmount.Name = "lblGoalWbeAmount";
			this.lblGoalWbeAmount.AutoSize = true;
			this.lblGoalWbeAmount.TabIndex = 62;
			this.lblGoalWbeAmount.Text = "Goal Wbe Amount";
			// 
			// lblGoalWbePercent
			// 
			this.lblGoalWbePercent.Location = new System.Drawing.Point(612, 246);
			this.lblGoalWbePercent.Name = "lblGoalWbePercent";
			this.lblGoalWbePercent.AutoSize = true;
			this.lblGoalWbePercent.TabIndex = 63;
			this.lblGoalWbePercent.Text = "Goal Wbe Percent";
			// 
			// lblIndirectCost
			// 
			this.lblIndirectCost.Location = new System.Drawing.Point(612, 272);
			this.lblIndirectCost.Name = "lblIndirectCost";
			this.lblIndirectCost.AutoSize = true;
			this.lblIndirectCost.TabIndex = 64;
			this.lblIndirectCost.Text = "Indirect Cost";
			// 
			// lblMBE
			// 
			this.lblMBE.Location = new System.Drawing.Point(612, 298);
			this.lblMBE.Name = "lblMBE";
			this.lblMBE.AutoSize = true;
			this.lblMBE.TabIndex = 65;
			this.lblMBE.Text = "MBE";
			// 
			// lblManhour
			// 
			this.lblManhour.Location = new System.Drawing.Point(612, 324);
			this.lblManhour.Name = "lblManhour";
			this.lblManhour.AutoSize = true;
			this.lblManhour.TabIndex = 66;
			this.lblManhour.Text = "Manhour";
			// 
			// lblMarkupAllCosts
			// 
			this.lblMarkupAllCosts.Location = new System.Drawing.Point(612, 350);
			this.lblMarkupAllCosts.Name = "lblMarkupAllCosts";
			this.lblMarkupAllCosts.AutoSize = true;
			this.lblMarkupAllCosts.TabIndex = 67;
			this.lblMarkupAllCosts.Text = "Markup All Costs";
			// 
			// lblMarkupAllDirectLabor
			// 
			this.lblMarkupAllDirectLabor.Location = new System.Drawing.Point(612, 376);
			this.lblMarkupAllDirectLabor.Name = "lblMarkupAllDirectLabor";
			this.lblMarkupAllDirectLabor.AutoSize = true;
			this.lblMarkupAllDirectLabor.TabIndex = 68;
			this.lblMarkupAllDirectLabor.Text = "Markup All Direct Labor";
			// 
			// lblMarkupAllEquipOp
			// 
			this.lblMarkupAllEquipOp.Location = new System.Drawing.Point(612, 402);
			this.lblMarkupAllEquipOp.Name = "lblMarkupAllEquipOp";
			this.lblMarkupAllEquipOp.AutoSize = true;
			this.lblMarkupAllEquipOp.TabIndex = 69;
			this.lblMarkupAllEquipOp.Text = "Markup All Equip Op";
			// 
			// lblMarkupAllEquipOwn
			// 
			this.lblMarkupAllEquipOwn.Location = new System.Drawing.Point(612, 428);
			this.lblMarkupAllEquipOwn.Name = "lblMarkupAllEquipOwn";
			this.lblMarkupAllEquipOwn.AutoSize = true;
			this.lblMarkupAllEquipOwn.TabIndex = 70;
			this.lblMarkupAllEquipOwn.Text = "Markup All Equip Own";
			// 
			// lblMarkupAllEquipment
			// 
			this.lblMarkupAllEquipment.Location = new System.Drawing.Point(612, 454);
			this.lblMarkupAllEquipment.Name = "lblMarkupAllEquipment";
			this.lblMarkupAllEquipment.AutoSize = true;
			this.lblMarkupAllEquipment.TabIndex = 71;
			this.lblMarkupAllEquipment.Text = "Markup All Equipment";
			// 
			// lblMarkupAllIndirectLabor
			// 
			this.lblMarkupAllIndirectLabor.Location = new System.Drawing.Point(812, 12);
			this.lblMarkupAllIndirectLabor.Name = "lblMarkupAllIndirectLabor";
			this.lblMarkupAllIndirectLabor.AutoSize = true;
			this.lblMarkupAllIndirectLabor.TabIndex = 72;
			this.lblMarkupAllIndirectLabor.Text = "Markup All Indirect Labor";
			// 
			// lblMarkupAllLabor
			// 
			this.lblMarkupAllLabor.Location = new System.Drawing.Point(812, 38);
			this.lblMarkupAllLabor.Name = "lblMarkupAllLabor";
			this.lblMarkupAllLabor.AutoSize = true;
			this.lblMarkupAllLabor.TabIndex = 73;
			this.lblMarkupAllLabor.Text = "Markup All Labor";
			// 
			// lblMarkupAllMaterial
			// 
			this.lblMarkupAllMaterial.Location = new System.Drawing.Point(812, 64);
			this.lblMarkupAllMaterial.Name = "lblMarkupAllMaterial";
			this.lblMarkupAllMaterial.AutoSize = true;
			this.lblMarkupAllMaterial.TabIndex = 74;
			this.lblMarkupAllMaterial.Text = "Markup All Material";
			// 
			// lblMarkupAllSubcontract
			// 
			this.lblMarkupAllSubcontract.Location = new System.Drawing.Point(812, 90);
			this.lblMarkupAllSubcontract.Name = "lblMarkupAllSubcontract";
			this.lblMarkupAllSubcontract.AutoSize = true;
			this.lblMarkupAllSubcontract.TabIndex = 75;
			this.lblMarkupAllSubcontract.Text = "Markup All Subcontract";
			// 
			// lblMarkupAllSupplies
			// 
			this.lblMarkupAllSupplies.Location = new System.Drawing.Point(812, 116);
			this.lblMarkupAllSupplies.Name = "lblMarkupAllSupplies";
			this.lblMarkupAllSupplies.AutoSize = true;
			this.lblMarkupAllSupplies.TabIndex = 76;
			this.lblMarkupAllSupplies.Text = "Markup All Supplies";
			// 
			// lblNumberOfVendors
			// 
			this.lblNumberOfVendors.Location = new System.Drawing.Point(812, 142);
			this.lblNumberOfVendors.Name = "lblNumberOfVendors";
			this.lblNumberOfVendors.AutoSize = true;
			this.lblNumberOfVendors.TabIndex = 77;
			this.lblNumberOfVendors.Text = "Number Of Vendors";
			// 
			// lblNumberSubs
			// 
			this.lblNumberSubs.Location = new System.Drawing.Point(812, 168);
			this.lblNumberSubs.Name = "lblNumberSubs";
			this.lblNumberSubs.AutoSize = true;
			this.lblNumberSubs.TabIndex = 78;
			this.lblNumberSubs.Text = "Number Subs";
			// 
			// lblOBE1
			// 
			this.lblOBE1.Location = new System.Drawing.Point(812, 194);
			this.lblOBE1.Name = "lblOBE1";
			this.lblOBE1.AutoSize = true;
			this.lblOBE1.TabIndex = 79;
			this.lblOBE1.Text = "OBE1";
			// 
			// lblOBE2
			// 
			this.lblOBE2.Location = new System.Drawing.Point(812, 220);
			this.lblOBE2.Name = "lblOBE2";
			this.lblOBE2.AutoSize = true;
			this.lblOBE2.TabIndex = 80;
			this.lblOBE2.Text = "OBE2";
			// 
			// lblOBE3
			// 
			this.lblOBE3.Location = new System.Drawing.Point(812, 246);
			this.lblOBE3.Name = "lblOBE3";
			this.lblOBE3.AutoSize = true;
			this.lblOBE3.TabIndex = 81;
			this.lblOBE3.Text = "OBE3";
			// 
			// lblOBE4
			// 
			this.lblOBE4.Location = new System.Drawing.Point(812, 272);
			this.lblOBE4.Name = "lblOBE4";
			this.lblOBE4.AutoSize = true;
			this.lblOBE4.TabIndex = 82;
			this.lblOBE4.Text = "OBE4";
			// 
			// lblOBE5
			// 
			this.lblOBE5.Location = new System.Drawing.Point(812, 298);
			this.lblOBE5.Name = "lblOBE5";
			this.lblOBE5.AutoSize = true;
			this.lblOBE5.TabIndex = 83;
			this.lblOBE5.Text = "OBE5";
			// 
			// lblOBE6
			// 
			this.lblOBE6.Location = new System.Drawing.Point(812, 324);
			this.lblOBE6.Name = "lblOBE6";
			this.lblOBE6.AutoSize = true;
			this.lblOBE6.TabIndex = 84;
			this.lblOBE6.Text = "OBE6";
			// 
			// lblOBE7
			// 
			this.lblOBE7.Location = new System.Drawing.Point(812, 350);
			this.lblOBE7.Name = "lblOBE7";
			this.lblOBE7.AutoSize = true;
			this.lblOBE7.TabIndex = 85;
			this.lblOBE7.Text = "OBE7";
			// 
			// lblPercentOfJobSub
			// 
			this.lblPercentOfJobSub.Location = new System.Drawing.Point(812, 376);
			this.lblPercentOfJobSub.Name = "lblPercentOfJobSub";
			this.lblPercentOfJobSub.AutoSize = true;
			this.lblPercentOfJobSub.TabIndex = 86;
			this.lblPercentOfJobSub.Text = "Percent Of Job Sub";
			// 
			// lblPercentSub
			// 
			this.lblPercentSub.Location = new System.Drawing.Point(812, 402);
			this.lblPercentSub.Name = "lblPercentSub";
			this.lblPercentSub.AutoSize = true;
			this.lblPercentSub.TabIndex = 87;
			this.lblPercentSub.Text = "Percent Sub";
			// 
			// lblPercentVendorOfTarget
			// 
			this.lblPercentVendorOfTarget.Location = new System.Drawing.Point(812, 428);
			this.lblPercentVendorOfTarget.Name = "lblPercentVendorOfTarget";
			this.lblPercentVendorOfTarget.AutoSize = true;
			this.lblPercentVendorOfTarget.TabIndex = 88;
			this.lblPercentVendorOfTarget.Text = "Percent Vendor Of Target";
			// 
			// lblPlugPercentOfDirectCosts
			// 
			this.lblPlugPercentOfDirectCosts.Location = new System.Drawing.Point(812, 454);
			this.lblPlugPercentOfDirectCosts.Name = "lblPlugPercentOfDirectCosts";
			this.lblPlugPercentOfDirectCosts.AutoSize = true;
			this.lblPlugPercentOfDirectCosts.TabIndex = 89;
			this.lblPlugPercentOfDirectCosts.Text = "Plug Percent Of Direct Costs";
			// 
			// lblPlugPercentOfIndirectCosts
			// 
			this.lblPlugPercentOfIndirectCosts.Location = new System.Drawing.Point(1012, 12);
			this.lblPlugPercentOfIndirectCosts.Name = "lblPlugPercentOfIndirectCosts";
			this.lblPlugPercentOfIndirectCosts.AutoSize = true;
			this.lblPlugPercentOfIndirectCosts.TabIndex = 90;
			this.lblPlugPercentOfIndirectCosts.Text = "Plug Percent Of Indirect Costs";
			// 
			// lblPlugPercentOfTotalCosts
			// 
			this.lblPlugPercentOfTotalCosts.Location = new System.Drawing.Point(1012, 38);
			this.lblPlugPercentOfTotalCosts.Name = "lblPlugPercentOfTotalCosts";
			this.lblPlugPercentOfTotalCosts.AutoSize = true;
			this.lblPlugPercentOfTotalCosts.TabIndex = 91;
			this.lblPlugPercentOfTotalCosts.Text = "Plug Percent Of Total Costs";
			// 
			// lblPlugTotalAmount
			// 
			this.lblPlugTotalAmount.Location = new System.Drawing.Point(1012, 64);
			this.lblPlugTotalAmount.Name = "lblPlugTotalAmount";
			this.lblPlugTotalAmount.AutoSize = true;
			this.lblPlugTotalAmount.TabIndex = 92;
			this.lblPlugTotalAmount.Text = "Plug Total Amount";
			// 
			// lblPlugTotalDirectCostAmount
			// 
			this.lblPlugTotalDirectCostAmount.Location = new System.Drawing.Point(1012, 90);
			this.lblPlugTotalDirectCostAmount.Name = "lblPlugTotalDirectCostAmount";
			this.lblPlugTotalDirectCostAmount.AutoSize = true;
			this.lblPlugTotalDirectCostAmount.TabIndex = 93;
			this.lblPlugTotalDirectCostAmount.Text = "Plug Total Direct Cost Amount";
			// 
			// lblPlugTotalIndirectCostAmount
			// 
			this.lblPlugTotalIndirectCostAmount.Location = new System.Drawing.Point(1012, 116);
			this.lblPlugTotalIndirectCostAmount.Name = "lblPlugTotalIndirectCostAmount";
			this.lblPlugTotalIndirectCostAmount.AutoSize = true;
			this.lblPlugTotalIndirectCostAmount.TabIndex = 94;
			this.lblPlugTotalIndirectCostAmount.Text = "Plug Total Indirect Cost Amount";
			// 
			// lblQuotePercentOfDirectCosts
			// 
			this.lblQuotePercentOfDirectCosts.Location = new System.Drawing.Point(1012, 142);
			this.lblQuotePercentOfDirectCosts.Name = "lblQuotePercentOfDirectCosts";
			this.lblQuotePercentOfDirectCosts.AutoSize = true;
			this.lblQuotePercentOfDirectCosts.TabIndex = 95;
			this.lblQuotePercentOfDirectCosts.Text = "Quote Percent Of Direct Costs";
			// 
			// lblQuotePercentOfIndirectCosts
			// 
			this.lblQuotePercentOfIndirectCosts.Location = new System.Drawing.Point(1012, 168);
			this.lblQuotePercentOfIndirectCosts.Name = "lblQuotePercentOfIndirectCosts";
			this.lblQuotePercentOfIndirectCosts.AutoSize = true;
			this.lblQuotePercentOfIndirectCosts.TabIndex = 96;
			this.lblQuotePercentOfIndirectCosts.Text = "Quote Percent Of Indirect Costs";
			// 
			// lblQuotePercentOfTotalCosts
			// 
			this.lblQuotePercentOfTotalCosts.Location = new System.Drawing.Point(1012, 194);
			this.lblQuotePercentOfTotalCosts.Name = "lblQuotePercentOfTotalCosts";
			this.lblQuotePercentOfTotalCosts.AutoSize = true;
			this.lblQuotePercentOfTotalCosts.TabIndex = 97;
			this.lblQuotePercentOfTotalCosts.Text = "Quote Percent Of Total Costs";
			// 
			// lblQuoteTotalAmount
			// 
			this.lblQuoteTotalAmount.Location = new System.Drawing.Point(1012, 220);
			this.lblQuoteTotalAmount.Name = "lblQuoteTotalAmount";
			this.lblQuoteTotalAmount.AutoSize = true;
			this.lblQuoteTotalAmount.TabIndex = 98;
			this.lblQuoteTotalAmount.Text = "Quote Total Amount";
			// 
			// lblQuoteTotalDirectCostAmount
			// 
			this.lblQuoteTotalDirectCostAmount.Location = new System.Drawing.Point(1012, 246);
			this.lblQuoteTotalDirectCostAmount.Name = "lblQuoteTotalDirectCostAmount";
			this.lblQuoteTotalDirectCostAmount.AutoSize = true;
			this.lblQuoteTotalDirectCostAmount.TabIndex = 99;
			this.lblQuoteTotalDirectCostAmount.Text = "Quote Total Direct Cost Amount";
			// 
			// lblQuoteTotalIndirectCostAmount
			// 
			this.lblQuoteTotalIndirectCostAmount.Location = new System.Drawing.Point(1012, 272);
			this.lblQuoteTotalIndirectCostAmount.Name = "lblQuoteTotalIndirectCostAmount";
			this.lblQuoteTotalIndirectCostAmount.AutoSize = true;
			this.lblQuoteTotalIndirectCostAmount.TabIndex = 100;
			this.lblQuoteTotalIndirectCostAmount.Text = "Quote Total Indirect Cost Amount";
			// 
			// lblSubBond
			// 
			this.lblSubBond.Location = new System.Drawing.Point(1012, 298);
			this.lblSubBond.Name = "lblSubBond";
			this.lblSubBond.AutoSize = true;
			this.lblSubBond.TabIndex = 101;
			this.lblSubBond.Text = "Sub Bond";
			// 
			// lblTargetPrice
			// 
			this.lblTargetPrice.Location = new System.Drawing.Point(1012, 324);
			this.lblTargetPrice.Name = "lblTargetPrice";
			this.lblTargetPrice.AutoSize = true;
			this.lblTargetPrice.TabIndex = 102;
			this.lblTargetPrice.Text = "Target Price";
			// 
			// lblTotalSubAmount
			// 
			this.lblTotalSubAmount.Location = new System.Drawing.Point(1012, 350);
			this.lblTotalSubAmount.Name = "lblTotalSubAmount";
			this.lblTotalSubAmount.AutoSize = true;
			this.lblTotalSubAmount.TabIndex = 103;
			this.lblTotalSubAmount.Text = "Total Sub Amount";
			// 
			// lblTotalTotalAmount
			// 
			this.lblTotalTotalAmount.Location = new System.Drawing.Point(1012, 376);
			this.lblTotalTotalAmount.Name = "lblTotalTotalAmount";
			this.lblTotalTotalAmount.AutoSize = true;
			this.lblTotalTotalAmount.TabIndex = 104;
			this.lblTotalTotalAmount.Text = "Total Total Amount";
			// 
			// lblTotalTotalDirectCostAmount
			// 
			this.lblTotalTotalDirectCostAmount.Location = new System.Drawing.Point(1012, 402);
			this.lblTotalTotalDirectCostAmount.Name = "lblTotalTotalDirectCostAmount";
			this.lblTotalTotalDirectCostAmount.AutoSize = true;
			this.lblTotalTotalDirectCostAmount.TabIndex = 105;
			this.lblTotalTotalDirectCostAmount.Text = "Total Total Direct Cost Amount";
			// 
			// lblTotalTotalIndirectCostAmount
			// 
			this.lblTotalTotalIndirectCostAmount.Location = new System.Drawing.Point(1012, 428);
			this.lblTotalTotalIndirectCostAmount.Name = "lblTotalTotalIndirectCostAmount";
			this.lblTotalTotalIndirectCostAmount.AutoSize = true;
			this.lblTotalTotalIndirectCostAmount.TabIndex = 106;
			this.lblTotalTotalIndirectCostAmount.Text = "Total Total Indirect Cost Amount";
			// 
			// lblTotalVendorAmount
			// 
			this.lblTotalVendorAmount.Location = new System.Drawing.Point(1012, 454);
			this.lblTotalVendorAmount.Name = "lblTotalVendorAmount";
			this.lblTotalVendorAmount.AutoSize = true;
			this.lblTotalVendorAmount.TabIndex = 107;
			this.lblTotalVendorAmount.Text = "Total Vendor Amount";
			// 
			// lblVarianceDbeAmount
			// 
			this.lblVarianceDbeAmount.Location = new System.Drawing.Point(1212, 12);
			this.lblVarianceDbeAmount.Name = "lblVarianceDbeAmount";
			this.lblVarianceDbeAmount.AutoSize = true;
			this.lblVarianceDbeAmount.TabIndex = 108;
			this.lblVarianceDbeAmount.Text = "Variance Dbe Amount";
			// 
			// lblVarianceDbePercent
			// 
			this.lblVarianceDbePercent.Location = new System.Drawing.Point(1212, 38);
			this.lblVarianceDbePercent.Name = "lblVarianceDbePercent";
			this.lblVarianceDbePercent.AutoSize = true;
			this.lblVarianceDbePercent.TabIndex = 109;
			this.lblVarianceDbePercent.Text = "Variance Dbe Percent";
			// 
			// lblVarianceMbeAmount
			// 
			this.lblVarianceMbeAmount.Location = new System.Drawing.Point(1212, 64);
			this.lblVarianceMbeAmount.Name = "lblVarianceMbeAmount";
			this.lblVarianceMbeAmount.AutoSize = true;
			this.lblVarianceMbeAmount.TabIndex = 110;
			this.lblVarianceMbeAmount.Text = "Variance Mbe Amount";
			// 
			// lblVarianceMbePercent
			// 
			this.lblVarianceMbePercent.Location = new System.Drawing.Point(1212, 90);
			this.lblVarianceMbePercent.Name = "lblVarianceMbePercent";
			this.lblVarianceMbePercent.AutoSize = true;
			this.lblVarianceMbePercent.TabIndex = 111;
			this.lblVarianceMbePercent.Text = "Variance Mbe Percent";
			// 
			// lblVarianceObe1Amount
			// 
			this.lblVarianceObe1Amount.Location = new System.Drawing.Point(1212, 116);
			this.lblVarianceObe1Amount.Name = "lblVarianceObe1Amount";
			this.lblVarianceObe1Amount.AutoSize = true;
			this.lblVarianceObe1Amount.TabIndex = 112;
			this.lblVarianceObe1Amount.Text = "Variance Obe1 Amount";
			// 
			// lblVarianceObe1Percent
			// 
			this.lblVarianceObe1Percent.Location = new System.Drawing.Point(1212, 142);
			this.lblVarianceObe1Percent.Name = "lblVarianceObe1Percent";
			this.lblVarianceObe1Percent.AutoSize = true;
			this.lblVarianceObe1Percent.TabIndex = 113;
			this.lblVarianceObe1Percent.Text = "Variance Obe1 Percent";
			// 
			// lblVarianceObe2Amount
			// 
			this.lblVarianceObe2Amount.Location = new System.Drawing.Point(1212, 168);
			this.lblVarianceObe2Amount.Name = "lblVarianceObe2Amount";
			this.lblVarianceObe2Amount.AutoSize = true;
			this.lblVarianceObe2Amount.TabIndex = 114;
			this.lblVarianceObe2Amount.Text = "Variance Obe2 Amount";
			// 
			// lblVarianceObe2Percent
			// 
			this.lblVarianceObe2Percent.Location = new System.Drawing.Point(1212, 194);
			this.lblVarianceObe2Percent.Name = "lblVarianceObe2Percent";
			this.lblVarianceObe2Percent.AutoSize = true;
			this.lblVarianceObe2Percent.TabIndex = 115;
			this.lblVarianceObe2Percent.Text = "Variance Obe2 Percent";
			// 
			// lblVarianceObe3Amount
			// 
			this.lblVarianceObe3Amount.Location = new System.Drawing.Point(1212, 220);
			this.lblVarianceObe3Amount.Name = "lblVarianceObe3Amount";
			this.lblVarianceObe3Amount.AutoSize = true;
			this.lblVarianceObe3Amount.TabIndex = 116;
			this.lblVarianceObe3Amount.Text = "Variance Obe3 Amount";
			// 
			// lblVarianceObe3Percent
			// 
			this.lblVarianceObe3Percent.Location = new System.Drawing.Point(1212, 246);
			this.lblVarianceObe3Percent.Name = "lblVarianceObe3Percent";
			this.lblVarianceObe3Percent.AutoSize = true;
			this.lblVarianceObe3Percent.TabIndex = 117;
			this.lblVarianceObe3Percent.Text = "Variance Obe3 Percent";
			// 
			// lblVarianceObe4Amount
			// 
			this.lblVarianceObe4Amount.Location = new System.Drawing.Point(1212, 272);
			this.lblVarianceObe4Amount.Name = "lblVarianceObe4Amount";
			this.lblVarianceObe4Amount.AutoSize = true;
			this.lblVarianceObe4Amount.TabIndex = 118;
			this.lblVarianceObe4Amount.Text = "Variance Obe4 Amount";
			// 
			// lblVarianceObe4Percent
			// 
			this.lblVarianceObe4Percent.Location = new System.Drawing.Point(1212, 298);
			this.lblVarianceObe4Percent.Name = "lblVarianceObe4Percent";
			this.lblVarianceObe4Percent.AutoSize = true;
			this.lblVarianceObe4Percent.TabIndex = 119;
			this.lblVarianceObe4Percent.Text = "Variance Obe4 Percent";
			// 
			// lblVarianceObe5Amount
			// 
			this.lblVarianceObe5Amount.Location = new System.Drawing.Point(1212, 324);
			this.lblVarianceObe5Amount.Name = "lblVarianceObe5Amount";
			this.lblVarianceObe5Amount.AutoSize = true;
			this.lblVarianceObe5Amount.TabIndex = 120;
			this.lblVarianceObe5Amount.Text = "Variance Obe5 Amount";
			// 
			// lblVarianceObe5Percent
			// 
			this.lblVarianceObe5Percent.Location = new System.Drawing.Point(1212, 350);
			this.lblVarianceObe5Percent.Name = "lblVarianceObe5Percent";
			this.lblVarianceObe5Percent.AutoSize = true;
			this.lblVarianceObe5Percent.TabIndex = 121;
			this.lblVarianceObe5Percent.Text = "Variance Obe5 Percent";
			// 
			// lblVarianceObe6Amount
			// 
			this.lblVarianceObe6Amount.Location = new System.Drawing.Point(1212, 376);
			this.lblVarianceObe6Amount.Name = "lblVarianceObe6Amount";
			this.lblVarianceObe6Amount.AutoSize = true;
			this.lblVarianceObe6Amount.TabIndex = 122;
			this.lblVarianceObe6Amount.Text = "Variance Obe6 Amount";
			// 
			// lblVarianceObe6Percent
			// 
			this.lblVarianceObe6Percent.Location = new System.Drawing.Point(1212, 402);
			this.lblVarianceObe6Percent.Name = "lblVarianceObe6Percent";
			this.lblVarianceObe6Percent.AutoSize = true;
			this.lblVarianceObe6Percent.TabIndex = 123;
			this.lblVarianceObe6Percent.Text = "Variance Obe6 Percent";
			// 
			// lblVarianceObe7Amount
			// 
			this.lblVarianceObe7Amount.Location = new System.Drawing.Point(1212, 428);
			this.lblVarianceObe7Amount.Name = "lblVarianceObe7Amount";
			this.lblVarianceObe7Amount.AutoSize = true;
			this.lblVarianceObe7Amount.TabIndex = 124;
			this.lblVarianceObe7Amount.Text = "Variance Obe7 Amount";
			// 
			// lblVarianceObe7Percent
			// 
			this.lblVarianceObe7Percent.Location = new System.Drawing.Point(1212, 454);
			this.lblVarianceObe7Percent.Name = "lblVarianceObe7Percent";
			this.lblVarianceObe7Percent.AutoSize = true;
			this.lblVarianceObe7Percent.TabIndex = 125;
			this.lblVarianceObe7Percent.Text = "Variance Obe7 Percent";
			// 
			// lblVarianceTotalAmount
			// 
			this.lblVarianceTotalAmount.Location = new System.Drawing.Point(1412, 12);
			this.lblVarianceTotalAmount.Name = "lblVarianceTotalAmount";
			this.lblVarianceTotalAmount.AutoSize = true;
			this.lblVarianceTotalAmount.TabIndex = 126;
			this.lblVarianceTotalAmount.Text = "Variance Total Amount";
			// 
			// lblVarianceTotalPercent
			// 
			this.lblVarianceTotalPercent.Location = new System.Drawing.Point(1412, 38);
			this.lblVarianceTotalPercent.Name = "lblVarianceTotalPercent";
			this.lblVarianceTotalPercent.AutoSize = true;
			this.lblVarianceTotalPercent.TabIndex = 127;
			this.lblVarianceTotalPercent.Text = "Variance Total Percent";
			// 
			// lblVarianceWbeAmount
			// 
			this.lblVarianceWbeAmount.Location = new System.Drawing.Point(1412, 64);
			this.lblVarianceWbeAmount.Name = "lblVarianceWbeAmount";
			this.lblVarianceWbeAmount.AutoSize = true;
			this.lblVarianceWbeAmount.TabIndex = 128;
			this.lblVarianceWbeAmount.Text = "Variance Wbe Amount";
			// 
			// lblVarianceWbePercent
			// 
			this.lblVarianceWbePercent.Location = new System.Drawing.Point(1412, 90);
			this.lblVarianceWbePercent.Name = "lblVarianceWbePercent";
			this.lblVarianceWbePercent.AutoSize = true;
			this.lblVarianceWbePercent.TabIndex = 129;
			this.lblVarianceWbePercent.Text = "Variance Wbe Percent";
			// 
			// lblWBE
			// 
			this.lblWBE.Location = new System.Drawing.Point(1412, 116);
			this.lblWBE.Name = "lblWBE";
			this.lblWBE.AutoSize = true;
			this.lblWBE.TabIndex = 130;
			this.lblWBE.Text = "WBE";
			// 
			// TargetPrice
			// 
			this.TargetPrice.Location = new System.Drawing.Point(1412, 142);
			this.TargetPrice.Name = "TargetPrice";
			this.TargetPrice.AutoSize = true;
			this.TargetPrice.TabIndex = 131;
			this.TargetPrice.Text = "Target Price";
			// 
			// CurrentPrice
			// 
			this.CurrentPrice.Location = new System.Drawing.Point(1412, 168);
			this.CurrentPrice.Name = "CurrentPrice";
			this.CurrentPrice.AutoSize = true;
			this.CurrentPrice.TabIndex = 132;
			this.CurrentPrice.Text = "Current Price";
			// 
			// Difference
			// 
			this.Difference.Location = new System.Drawing.Point(1412, 194);
			this.Difference.Name = "Difference";
			this.Difference.AutoSize = true;
			this.Difference.TabIndex = 133;
			this.Difference.Text = "Difference";
			// 
			// TotalDays
			// 
			this.TotalDays.Location = new System.Drawing.Point(1412, 220);
			this.TotalDays.Name = "TotalDays";
			this.TotalDays.AutoSize = true;
			this.TotalDays.TabIndex = 134;
			this.TotalDays.Text = "Total Days";
			// 
			// TotalEquipmentHours
			// 
			this.TotalEquipmentHours.Location = new System.Drawing.Point(1412, 246);
			this.TotalEquipmentHours.Name = "TotalEquipmentHours";
			this.TotalEquipmentHours.AutoSize = true;
			this.TotalEquipmentHours.TabIndex = 135;
			this.TotalEquipmentHours.Text = "Total Equipment Hours";
			// 
			// TotalManHours
			// 
			this.TotalManHours.Location = new System.Drawing.Point(1412, 272);
			this.TotalManHours.Name = "TotalManHours";
			this.TotalManHours.AutoSize = true;
			this.TotalManHours.TabIndex = 136;
			this.TotalManHours.Text = "Total Man Hours";
			// 
			// TotalScheduleDays
			// 
			this.TotalScheduleDays.Location = new System.Drawing.Point(1412, 298);
			this.TotalScheduleDays.Name = "TotalScheduleDays";
			this.TotalScheduleDays.AutoSize = true;
			this.TotalScheduleDays.TabIndex = 137;
			this.TotalScheduleDays.Text = "Total Schedule Days";
			// 
			// TotalShiftHours
			// 
			this.TotalShiftHours.Location = new System.Drawing.Point(1412, 324);
			this.TotalShiftHours.Name = "TotalShiftHours";
			this.TotalShiftHours.AutoSize = true;
			this.TotalShiftHours.TabIndex = 138;
			this.TotalShiftHours.Text = "Total Shift Hours";
			// 
			// listViewSubcontract
			// 
			this.listViewSubcontract.Location = new System.Drawing.Point(12, 480);
			this.listViewSubcontract.Name = "listViewSubcontract";
			this.listViewSubcontract.Size = new System.Drawing.Size(1588, 200);
			this.listViewSubcontract.TabIndex = 139;
			// 
			// listViewVendor
			// 
			this.listViewVendor.Location = new System.Drawing.Point(12, 686);
			this.listViewVendor.Name = "listViewVendor";
			this.listViewVendor.Size = new System.Drawing.Size(1588, 200);
			this.listViewVendor.TabIndex = 140;
			// 
			// treeListEx1
			// 
			this.treeListEx1.Location = new System.Drawing.Point(12, 892);
			this.treeListEx1.Name = "treeListEx1";
			this.treeListEx1.Size = new System.Drawing.Size(1588, 200);
			this.treeListEx1.TabIndex = 141;
			// 
			// btnRefresh
			// 
			this.btnRefresh.Location = new System.Drawing.Point(1519, 1104);
			this.btnRefresh.Name = "btnRefresh";
			this.btnRefresh.Size = new System.Drawing.Size(75, 23);
			this.btnRefresh.TabIndex = 142;
			this.btnRefresh.Text = "Refresh";
			// 
			// mCaptionController
			// 
			this.mCaptionController.Form = this;
			// 
			// PBSForm
			// 
			this.ClientSize = new System.Drawing.Size(1612, 1150);
			this.Controls.Add(this.label30);
			this.Controls.Add(this.lblAllCosts);
			this.Controls.Add(this.lblAllEquipment);
			this.Controls.Add(this.lblAllEquipmentOperating);
			this.Controls.Add(this.lblAllEquipmentOwnership);
			this.Controls.Add(this.lblAllLabor);
			this.Controls.Add(this.lblAllLaborDirect);
			this.Controls.Add(this.lblAllLaborIndirect);
			this.Controls.Add(this.lblAllMaterial);
			this.Controls.Add(this.lblAllSubcontract);
			this.Controls.Add(this.lblAllSupplies);
			this.Controls.Add(this.lblCurrentDbeAmount);
			this.Controls.Add(this.lblCurrentDbePercent);
			this.Controls.Add(this.lblCurrentMbeAmount);
			this.Controls.Add(this.lblCurrentMbePercent);
			this.Controls.Add(this.lblCurrentObe1Amount);
			this.Controls.Add(this.lblCurrentObe1Percent);
			this.Controls.Add(this.lblCurrentObe2Amount);
			this.Controls.Add(this.lblCurrentObe2Percent);
			this.Controls.Add(this.lblCurrentObe3Amount);
			this.Controls.Add(this.lblCurrentObe3Percent);
			this.Controls.Add(this.lblCurrentObe4Amount);
			this.Controls.Add(this.lblCurrentObe4Percent);
			this.Controls.Add(this.lblCurrentObe5Amount);
			this.Controls.Add(this.lblCurrentObe5Percent);
			this.Controls.Add(this.lblCurrentObe6Amount);
			this.Controls.Add(this.lblCurrentObe6Percent);
			this.Controls.Add(this.lblCurrentObe7Amount);
			this.Controls.Add(this.lblCurrentObe7Percent);
			this.Controls.Add(this.lblCurrentTotalAmount);
			this.Controls.Add(this.lblCurrentTotalPercent);
			this.Controls.Add(this.lblCurrentWbeAmount);
			this.Controls.Add(this.lblCurrentWbePercent);
			this.Controls.Add(this.lblDBE);
			this.Controls.Add(this.lblDetailPercentOfDirectCosts);
			this.Controls.Add(this.lblDetailPercentOfIndirectCosts);
			this.Controls.Add(this.lblDetailPercentOfTotalCosts);
			this.Controls.Add(this.lblDetailTotalAmount);
			this.Controls.Add(this.lblDetailTotalDirectCostAmount);
			this.Controls.Add(this.lblDetailTotalIndirectCostAmount);
			this.Controls.Add(this.lblDirectCost);
			this.Controls.Add(this.lblEquipmentHour);
			this.Controls.Add(this.lblGoalDbeAmount);
			this.Controls.Add(this.lblGoalDbePercent);
			this.Controls.Add(this.lblGoalMbeAmount);
			this.Controls.Add(this.lblGoalMbePercent);
			this.Controls.Add(this.lblGoalObe1Amount);
			this.Controls.Add(this.lblGoalObe1Percent);
			this.Controls.Add(this.lblGoalObe2Amount);
			this.Controls.Add(this.lblGoalObe2Percent);
			this.Controls.Add(this.lblGoalObe3Amount);
			this.Controls.Add(this.lblGoalObe3Percent);
			this.Controls.Add(this.lblGoalObe4Amount);
			this.Controls.Add(this.lblGoalObe4Percent);
			this.Controls.Add(this.lblGoalObe5Amount);
			this.Controls.Add(this.lblGoalObe5Percent);
			this.Controls.Add(this.lblGoalObe6Amount);
			this.Controls.Add(this.lblGoalObe6Percent);
			this.Controls.Add(this.lblGoalObe7Amount);
			this.Controls.Add(this.lblGoalObe7Percent);
			this.Controls.Add(this.lblGoalTotalAmount);
			this.Controls.Add(this.lblGoalTotalPercent);
			this.Controls.Add(this.lblGoalWbeAmount);
			this.Controls.Add(this.lblGoalWbePercent);
			this.Controls.Add(this.lblIndirectCost);
			this.Controls.Add(this.lblMBE);
			this.Controls.Add(this.lblManhour);
			this.Controls.Add(this.lblMarkupAllCosts);
			this.Controls.Add(this.lblMarkupAllDirectLabor);
			this.Controls.Add(this.lblMarkupAllEquipOp);
			this.Controls.Add(this.lblMarkupAllEquipOwn);
			this.Controls.Add(this.lblMarkupAllEquipment);
			this.Controls.Add(this.lblMarkupAllIndirectLabor);
			this.Controls.Add(this.lblMarkupAllLabor);
			this.Controls.Add(this.lblMarkupAllMaterial);
			this.Controls.Add(this.lblMarkupAllSubcontract);
			this.Controls.Add(this.lblMarkupAllSupplies);
			this.Controls.Add(this.lblNumberOfVendors);
			this.Controls.Add(this.lblNumberSubs);
			this.Controls.Add(this.lblOBE1);
			this.Controls.Add(this.lblOBE2);
			this.Controls.Add(this.lblOBE3);
			this.Controls.Add(this.lblOBE4);
			this.Controls.Add(this.lblOBE5);
			this.Controls.Add(this.lblOBE6);
			this.Controls.Add(this.lblOBE7);
			this.Controls.Add(this.lblPercentOfJobSub);
			this.Controls.Add(this.lblPercentSub);
			this.Controls.Add(this.lblPercentVendorOfTarget);
			this.Controls.Add(this.lblPlugPercentOfDirectCosts);
			this.Controls.Add(this.lblPlugPercentOfIndirectCosts);
			this.Controls.Add(this.lblPlugPercentOfTotalCosts);
			this.Controls.Add(this.lblPlugTotalAmount);
			this.Controls.Add(this.lblPlugTotalDirectCostAmount);
			this.Controls.Add(this.lblPlugTotalIndirectCostAmount);
			this.Controls.Add(this.lblQuotePercentOfDirectCosts);
			this.Controls.Add(this.lblQuotePercentOfIndirectCosts);
			this.Controls.Add(this.lblQuotePercentOfTotalCosts);
			this.Controls.Add(this.lblQuoteTotalAmount);
			this.Controls.Add(this.lblQuoteTotalDirectCostAmount);
			this.Controls.Add(this.lblQuoteTotalIndirectCostAmount);
			this.Controls.Add(this.lblSubBond);
			this.Controls.Add(this.lblTargetPrice);
			this.Controls.Add(this.lblTotalSubAmount);
			this.Controls.Add(this.lblTotalTotalAmount);
			this.Controls.Add(this.lblTotalTotalDirectCostAmount);
			this.Controls.Add(this.lblTotalTotalIndirectCostAmount);
			this.Controls.Add(this.lblTotalVendorAmount);
			this.Controls.Add(this.lblVarianceDbeAmount);
			this.Controls.Add(this.lblVarianceDbePercent);
			this.Controls.Add(this.lblVarianceMbeAmount);
			this.Controls.Add(this.lblVarianceMbePercent);
			this.Controls.Add(this.lblVarianceObe1Amount);
			this.Controls.Add(this.lblVarianceObe1Percent);
			this.Controls.Add(this.lblVarianceObe2Amount);
			this.Controls.Add(this.lblVarianceObe2Percent);
			this.Controls.Add(this.lblVarianceObe3Amount);
			this.Controls.Add(this.lblVarianceObe3Percent);
			this.Controls.Add(this.lblVarianceObe4Amount);
			this.Controls.Add(this.lblVarianceObe4Percent);
			this.Controls.Add(this.lblVarianceObe5Amount);
			this.Controls.Add(this.lblVarianceObe5Percent);
			this.Controls.Add(this.lblVarianceObe6Amount);
			this.Controls.Add(this.lblVarianceObe6Percent);
			this.Controls.Add(this.lblVarianceObe7Amount);
			this.Controls.Add(this.lblVarianceObe7Percent);
			this.Controls.Add(this.lblVarianceTotalAmount);
			this.Controls.Add(this.lblVarianceTotalPercent);
			this.Controls.Add(this.lblVarianceWbeAmount);
			this.Controls.Add(this.lblVarianceWbePercent);
			this.Controls.Add(this.lblWBE);
			this.Controls.Add(this.TargetPrice);
			this.Controls.Add(this.CurrentPrice);
			this.Controls.Add(this.Difference);
			this.Controls.Add(this.TotalDays);
			this.Controls.Add(this.TotalEquipmentHours);
			this.Controls.Add(this.TotalManHours);
			this.Controls.Add(this.TotalScheduleDays);
			this.Controls.Add(this.TotalShiftHours);
			this.Controls.Add(this.listViewSubcontract);
			this.Controls.Add(this.listViewVendor);
			this.Controls.Add(this.treeListEx1);
			this.Controls.Add(this.btnRefresh);
			this.Name = "PBSForm";
			this.Text = "Pbs";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected System.Windows.Forms.Button btnRefresh;
		protected System.Windows.Forms.ImageList imagesWBS;
		protected System.Windows.Forms.Label label30;
		protected System.Windows.Forms.Label lblAllCosts;
		protected System.Windows.Forms.Label lblAllEquipment;
		protected System.Windows.Forms.Label lblAllEquipmentOperating;
		protected System.Windows.Forms.Label lblAllEquipmentOwnership;
		protected System.Windows.Forms.Label lblAllLabor;
		protected System.Windows.Forms.Label lblAllLaborDirect;
		protected System.Windows.Forms.Label lblAllLaborIndirect;
		protected System.Windows.Forms.Label lblAllMaterial;
		protected System.Windows.Forms.Label lblAllSubcontract;
		protected System.Windows.Forms.Label lblAllSupplies;
		protected System.Windows.Forms.Label lblCurrentDbeAmount;
		protected System.Windows.Forms.Label lblCurrentDbePercent;
		protected System.Windows.Forms.Label lblCurrentMbeAmount;
		protected System.Windows.Forms.Label lblCurrentMbePercent;
		protected System.Windows.Forms.Label lblCurrentObe1Amount;
		protected System.Windows.Forms.Label lblCurrentObe1Percent;
		protected System.Windows.Forms.Label lblCurrentObe2Amount;
		protected System.Windows.Forms.Label lblCurrentObe2Percent;
		protected System.Windows.Forms.Label lblCurrentObe3Amount;
		protected System.Windows.Forms.Label lblCurrentObe3Percent;
		protected System.Windows.Forms.Label lblCurrentObe4Amount;
		protected System.Windows.Forms.Label lblCurrentObe4Percent;
		protected System.Windows.Forms.Label lblCurrentObe5Amount;
		protected System.Windows.Forms.Label lblCurrentObe5Percent;
		protected System.Windows.Forms.Label lblCurrentObe6Amount;
		protected System.Windows.Forms.Label lblCurrentObe6Percent;
		protected System.Windows.Forms.Label lblCurrentObe7Amount;
		protected System.Windows.Forms.Label lblCurrentObe7Percent;
		protected System.Windows.Forms.Label lblCurrentTotalAmount;
		protected System.Windows.Forms.Label lblCurrentTotalPercent;
		protected System.Windows.Forms.Label lblCurrentWbeAmount;
		protected System.Windows.Forms.Label lblCurrentWbePercent;
		protected System.Windows.Forms.Label lblDBE;
		protected System.Windows.Forms.Label lblDetailPercentOfDirectCosts;
		protected System.Windows.Forms.Label lblDetailPercentOfIndirectCosts;
		protected System.Windows.Forms.Label lblDetailPercentOfTotalCosts;
		protected System.Windows.Forms.Label lblDetailTotalAmount;
		protected System.Windows.Forms.Label lblDetailTotalDirectCostAmount;
		protected System.Windows.Forms.Label lblDetailTotalIndirectCostAmount;
		protected System.Windows.Forms.Label lblDirectCost;
		protected System.Windows.Forms.Label lblEquipmentHour;
		protected System.Windows.Forms.Label lblGoalDbeAmount;
		protected System.Windows.Forms.Label lblGoalDbePercent;
		protected System.Windows.Forms.Label lblGoalMbeAmount;
		protected System.Windows.Forms.Label lblGoalMbePercent;
		protected System.Windows.Forms.Label lblGoalObe1Amount;
		protected System.Windows.Forms.Label lblGoalObe1Percent;
		protected System.Windows.Forms.Label lblGoalObe2Amount;
		protected System.Windows.Forms.Label lblGoalObe2Percent;
		protected System.Windows.Forms.Label lblGoalObe3Amount;
		protected System.Windows.Forms.Label lblGoalObe3Percent;
		protected System.Windows.Forms.Label lblGoalObe4Amount;
		protected System.Windows.Forms.Label lblGoalObe4Percent;
		protected System.Windows.Forms.Label lblGoalObe5Amount;
		protected System.Windows.Forms.Label lblGoalObe5Percent;
		protected System.Windows.Forms.Label lblGoalObe6Amount;
		protected System.Windows.Forms.Label lblGoalObe6Percent;
		protected System.Windows.Forms.Label lblGoalObe7Amount;
		protected System.Windows.Forms.Label lblGoalObe7Percent;
		protected System.Windows.Forms.Label lblGoalTotalAmount;
		protected System.Windows.Forms.Label lblGoalTotalPercent;
		protected System.Windows.Forms.Label lblGoalWbeAmount;
		protected System.Windows.Forms.Label lblGoalWbePercent;
		protected System.Windows.Forms.Label lblIndirectCost;
		protected System.Windows.Forms.Label lblMBE;
		protected System.Windows.Forms.Label lblManhour;
		protected System.Windows.Forms.Label lblMarkupAllCosts;
		protected System.Windows.Forms.Label lblMarkupAllDirectLabor;
		protected System.Windows.Forms.Label lblMarkupAllEquipOp;
		protected System.Windows.Forms.Label lblMarkupAllEquipOwn;
		protected System.Windows.Forms.Label lblMarkupAllEquipment;
		protected System.Windows.Forms.Label lblMarkupAllIndirectLabor;
		protected System.Windows.Forms.Label lblMarkupAllLabor;
		protected System.Windows.Forms.Label lblMarkupAllMaterial;
		protected System.Windows.Forms.Label lblMarkupAllSubcontract;
		protected System.Windows.Forms.Label lblMarkupAllSupplies;
		protected System.Windows.Forms.Label lblNumberOfVendors;
		protected System.Windows.Forms.Label lblNumberSubs;
		protected System.Windows.Forms.Label lblOBE1;
		protected System.Windows.Forms.Label lblOBE2;
		protected System.Windows.Forms.Label lblOBE3;
		protected System.Windows.Forms.Label lblOBE4;
		protected System.Windows.Forms.Label lblOBE5;
		protected System.Windows.Forms.Label lblOBE6;
		protected System.Windows.Forms.Label lblOBE7;
		protected System.Windows.Forms.Label lblPercentOfJobSub;
		protected System.Windows.Forms.Label lblPercentSub;
		protected System.Windows.Forms.Label lblPercentVendorOfTarget;
		protected System.Windows.Forms.Label lblPlugPercentOfDirectCosts;
		protected System.Windows.Forms.Label lblPlugPercentOfIndirectCosts;
		protected System.Windows.Forms.Label lblPlugPercentOfTotalCosts;
		protected System.Windows.Forms.Label lblPlugTotalAmount;
		protected System.Windows.Forms.Label lblPlugTotalDirectCostAmount;
		protected System.Windows.Forms.Label lblPlugTotalIndirectCostAmount;
		protected System.Windows.Forms.Label lblQuotePercentOfDirectCosts;
		protected System.Windows.Forms.Label lblQuotePercentOfIndirectCosts;
		protected System.Windows.Forms.Label lblQuotePercentOfTotalCosts;
		protected System.Windows.Forms.Label lblQuoteTotalAmount;
		protected System.Windows.Forms.Label lblQuoteTotalDirectCostAmount;
		protected System.Windows.Forms.Label lblQuoteTotalIndirectCostAmount;
		protected System.Windows.Forms.Label lblSubBond;
		protected System.Windows.Forms.Label lblTargetPrice;
		protected System.Windows.Forms.Label lblTotalSubAmount;
		protected System.Windows.Forms.Label lblTotalTotalAmount;
		protected System.Windows.Forms.Label lblTotalTotalDirectCostAmount;
		protected System.Windows.Forms.Label lblTotalTotalIndirectCostAmount;
		protected System.Windows.Forms.Label lblTotalVendorAmount;
		protected System.Windows.Forms.Label lblVarianceDbeAmount;
		protected System.Windows.Forms.Label lblVarianceDbePercent;
		protected System.Windows.Forms.Label lblVarianceMbeAmount;
		protected System.Windows.Forms.Label lblVarianceMbePercent;
		protected System.Windows.Forms.Label lblVarianceObe1Amount;
		protected System.Windows.Forms.Label lblVarianceObe1Percent;
		protected System.Windows.Forms.Label lblVarianceObe2Amount;
		protected System.Windows.Forms.Label lblVarianceObe2Percent;
		protected System.Windows.Forms.Label lblVarianceObe3Amount;
		protected System.Windows.Forms.Label lblVarianceObe3Percent;
		protected System.Windows.Forms.Label lblVarianceObe4Amount;
		protected System.Windows.Forms.Label lblVarianceObe4Percent;
		protected System.Windows.Forms.Label lblVarianceObe5Amount;
		protected System.Windows.Forms.Label lblVarianceObe5Percent;
		protected System.Windows.Forms.Label lblVarianceObe6Amount;
		protected System.Windows.Forms.Label lblVarianceObe6Percent;
		protected System.Windows.Forms.Label lblVarianceObe7Amount;
		protected System.Windows.Forms.Label lblVarianceObe7Percent;
		protected System.Windows.Forms.Label lblVarianceTotalAmount;
		protected System.Windows.Forms.Label lblVarianceTotalPercent;
		protected System.Windows.Forms.Label lblVarianceWbeAmount;
		protected System.Windows.Forms.Label lblVarianceWbePercent;
		protected System.Windows.Forms.Label lblWBE;
		protected System.Windows.Forms.ListView listViewSubcontract;
		protected System.Windows.Forms.ListView listViewVendor;
		protected TalvoNix.UserInterface.CaptionController mCaptionController;
		protected TalvoNix.UserInterface.DecimalPrecisionController mDpController;
		protected DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemCostEdit;
		protected DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemPercentEdit;
		protected DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemReadOnly;
		protected TalvoNix.UserInterface.TreeListEx treeListEx1;
		protected System.Windows.Forms.Label TargetPrice;
		protected System.Windows.Forms.Label CurrentPrice;
		protected System.Windows.Forms.Label Difference;
		protected System.Windows.Forms.Label TotalDays;
		protected System.Windows.Forms.Label TotalEquipmentHours;
		protected System.Windows.Forms.Label TotalManHours;
		protected System.Windows.Forms.Label TotalScheduleDays;
		protected System.Windows.Forms.Label TotalShiftHours;
	}
}
