namespace TalvoNix.UserInterface {
	partial class CostItemAllocationControl {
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
			this.gridAllocation = new TalvoNix.UserInterface.GridControlEx();
			this.lblUnderAllocation = new System.Windows.Forms.Label();
			this.grpAllocationDetails = new System.Windows.Forms.GroupBox();
			this.rbAllocationMethodUnitCost = new System.Windows.Forms.RadioButton();
			this.grpAllocationMethod = new System.Windows.Forms.GroupBox();
			this.rbAllocationMethodQuantity = new System.Windows.Forms.RadioButton();
			this.rbAllocationMethodProportional = new System.Windows.Forms.RadioButton();
			this.rbAllocationMethodPercent = new System.Windows.Forms.RadioButton();
			this.lblToBeAllocated = new System.Windows.Forms.Label();
			this.lblCurrentAllocation = new System.Windows.Forms.Label();
			this.chkInheritPayItem = new System.Windows.Forms.CheckBox();
			this.chkAllocate = new System.Windows.Forms.CheckBox();
			this.cboAllocationProportionField = new DevExpress.XtraEditors.ComboBoxEdit();
			this.SuspendLayout();
			// 
			// lblUnderAllocation
			// 
			this.lblUnderAllocation.Location = new System.Drawing.Point(12, 12);
			this.lblUnderAllocation.Name = "lblUnderAllocation";
			this.lblUnderAllocation.AutoSize = true;
			this.lblUnderAllocation.TabIndex = 0;
			this.lblUnderAllocation.Text = "Under Allocation";
			// 
			// rbAllocationMethodUnitCost
			// 
			this.rbAllocationMethodUnitCost.Location = new System.Drawing.Point(12, 38);
			this.rbAllocationMethodUnitCost.Name = "rbAllocationMethodUnitCost";
			this.rbAllocationMethodUnitCost.Size = new System.Drawing.Size(188, 20);
			this.rbAllocationMethodUnitCost.TabIndex = 1;
			this.rbAllocationMethodUnitCost.Text = "Allocation Method Unit Cost";
			// 
			// rbAllocationMethodQuantity
			// 
			this.rbAllocationMethodQuantity.Location = new System.Drawing.Point(12, 64);
			this.rbAllocationMethodQuantity.Name = "rbAllocationMethodQuantity";
			this.rbAllocationMethodQuantity.Size = new System.Drawing.Size(188, 20);
			this.rbAllocationMethodQuantity.TabIndex = 2;
			this.rbAllocationMethodQuantity.Text = "Allocation Method Quantity";
			// 
			// rbAllocationMethodProportional
			// 
			this.rbAllocationMethodProportional.Location = new System.Drawing.Point(12, 90);
			this.rbAllocationMethodProportional.Name = "rbAllocationMethodProportional";
			this.rbAllocationMethodProportional.Size = new System.Drawing.Size(188, 20);
			this.rbAllocationMethodProportional.TabIndex = 3;
			this.rbAllocationMethodProportional.Text = "Allocation Method Proportional";
			// 
			// rbAllocationMethodPercent
			// 
			this.rbAllocationMethodPercent.Location = new System.Drawing.Point(12, 116);
			this.rbAllocationMethodPercent.Name = "rbAllocationMethodPercent";
			this.rbAllocationMethodPercent.Size = new System.Drawing.Size(188, 20);
			this.rbAllocationMethodPercent.TabIndex = 4;
			this.rbAllocationMethodPercent.Text = "Allocation Method Percent";
			// 
			// lblToBeAllocated
			// 
			this.lblToBeAllocated.Location = new System.Drawing.Point(12, 142);
			this.lblToBeAllocated.Name = "lblToBeAllocated";
			this.lblToBeAllocated.AutoSize = true;
			this.lblToBeAllocated.TabIndex = 5;
			this.lblToBeAllocated.Text = "To Be Allocated";
			// 
			// lblCurrentAllocation
			// 
			this.lblCurrentAllocation.Location = new System.Drawing.Point(12, 168);
			this.lblCurrentAllocation.Name = "lblCurrentAllocation";
			this.lblCurrentAllocation.AutoSize = true;
			this.lblCurrentAllocation.TabIndex = 6;
			this.lblCurrentAllocation.Text = "Current Allocation";
			// 
			// chkInheritPayItem
			// 
			this.chkInheritPayItem.Location = new System.Drawing.Point(12, 194);
			this.chkInheritPayItem.Name = "chkInheritPayItem";
			this.chkInheritPayItem.Size = new System.Drawing.Size(188, 20);
			this.chkInheritPayItem.TabIndex = 7;
			this.chkInheritPayItem.Text = "Inherit Pay Item";
			// 
			// chkAllocate
			// 
			this.chkAllocate.Location = new System.Drawing.Point(12, 220);
			this.chkAllocate.Name = "chkAllocate";
			this.chkAllocate.Size = new System.Drawing.Size(188, 20);
			this.chkAllocate.TabIndex = 8;
			this.chkAllocate.Text = "Allocate";
			// 
			// cboAllocationProportionField
			// 
			this.cboAllocationProportionField.Location = new System.Drawing.Point(12, 246);
			this.cboAllocationProportionField.Name = "cboAllocationProportionField";
			this.cboAllocationProportionField.Size = new System.Drawing.Size(188, 20);
			this.cboAllocationProportionField.TabIndex = 9;
			// 
			// gridAllocation
			// 
			this.gridAllocation.Location = new System.Drawing.Point(12, 272);
			this.gridAllocation.Name = "gridAllocation";
			this.gridAllocation.Size = new System.Drawing.Size(576, 200);
			this.gridAllocation.TabIndex = 10;
			// 
			// grpAllocationDetails
			// 
			this.grpAllocationDetails.Location = new System.Drawing.Point(12, 478);
			this.grpAllocationDetails.Name = "grpAllocationDetails";
			this.grpAllocationDetails.Size = new System.Drawing.Size(576, 200);
			this.grpAllocationDetails.TabIndex = 11;
			// 
			// grpAllocationMethod
			// 
			this.grpAllocationMethod.Location = new System.Drawing.Point(12, 684);
			this.grpAllocationMethod.Name = "grpAllocationMethod";
			this.grpAllocationMethod.Size = new System.Drawing.Size(576, 200);
			this.grpAllocationMethod.TabIndex = 12;
			// 
			// CostItemAllocationControl
			// 
			this.Size = new System.Drawing.Size(600, 902);
			this.Controls.Add(this.lblUnderAllocation);
			this.grpAllocationMethod.Controls.Add(this.rbAllocationMethodUnitCost);
			this.grpAllocationMethod.Controls.Add(this.rbAllocationMethodQuantity);
			this.grpAllocationMethod.Controls.Add(this.rbAllocationMethodProportional);
			this.grpAllocationMethod.Controls.Add(this.rbAllocationMethodPercent);
			this.Controls.Add(this.lblToBeAllocated);
			this.Controls.Add(this.lblCurrentAllocation);
			this.Controls.Add(this.chkInheritPayItem);
			this.Controls.Add(this.chkAllocate);
			this.Controls.Add(this.cboAllocationProportionField);
			this.Controls.Add(this.gridAllocation);
			this.Controls.Add(this.grpAllocationDetails);
			this.Controls.Add(this.grpAllocationMethod);
			this.Name = "CostItemAllocationControl";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		public TalvoNix.UserInterface.GridControlEx gridAllocation;
		public System.Windows.Forms.Label lblUnderAllocation;
		public System.Windows.Forms.GroupBox grpAllocationDetails;
		public System.Windows.Forms.RadioButton rbAllocationMethodUnitCost;
		public System.Windows.Forms.GroupBox grpAllocationMethod;
		public System.Windows.Forms.RadioButton rbAllocationMethodQuantity;
		public System.Windows.Forms.RadioButton rbAllocationMethodProportional;
		public System.Windows.Forms.RadioButton rbAllocationMethodPercent;
		public System.Windows.Forms.Label lblToBeAllocated;
		public System.Windows.Forms.Label lblCurrentAllocation;
		public System.Windows.Forms.CheckBox chkInheritPayItem;
		public System.Windows.Forms.CheckBox chkAllocate;
		public DevExpress.XtraEditors.ComboBoxEdit cboAllocationProportionField;
	}
}
