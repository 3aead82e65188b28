namespace TalvoNix.UserInterface {
	partial class CostItemDetailsControl {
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
			this.lblLastChangedBy = new System.Windows.Forms.Label();
			this.lblLastChangedOn = new System.Windows.Forms.Label();
			this.lkupCostItemAccountCode = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupCostItemCostSource = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupCostItemCurrency = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupCostItemQuantityDriver = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupCostItemUOM = new DevExpress.XtraEditors.LookUpEdit();
			this.txtCode = new System.Windows.Forms.TextBox();
			this.txtDescription = new System.Windows.Forms.TextBox();
			this.txtForecastQuantity = new System.Windows.Forms.TextBox();
			this.txtTotalCost = new System.Windows.Forms.TextBox();
			this.txtUnitCost = new System.Windows.Forms.TextBox();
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
			// lkupCostItemAccountCode
			// 
			this.lkupCostItemAccountCode.Location = new System.Drawing.Point(12, 64);
			this.lkupCostItemAccountCode.Name = "lkupCostItemAccountCode";
			this.lkupCostItemAccountCode.Size = new System.Drawing.Size(188, 20);
			this.lkupCostItemAccountCode.TabIndex = 2;
			// 
			// lkupCostItemCostSource
			// 
			this.lkupCostItemCostSource.Location = new System.Drawing.Point(12, 90);
			this.lkupCostItemCostSource.Name = "lkupCostItemCostSource";
			this.lkupCostItemCostSource.Size = new System.Drawing.Size(188, 20);
			this.lkupCostItemCostSource.TabIndex = 3;
			// 
			// lkupCostItemCurrency
			// 
			this.lkupCostItemCurrency.Location = new System.Drawing.Point(12, 116);
			this.lkupCostItemCurrency.Name = "lkupCostItemCurrency";
			this.lkupCostItemCurrency.Size = new System.Drawing.Size(188, 20);
			this.lkupCostItemCurrency.TabIndex = 4;
			// 
			// lkupCostItemQuantityDriver
			// 
			this.lkupCostItemQuantityDriver.Location = new System.Drawing.Point(12, 142);
			this.lkupCostItemQuantityDriver.Name = "lkupCostItemQuantityDriver";
			this.lkupCostItemQuantityDriver.Size = new System.Drawing.Size(188, 20);
			this.lkupCostItemQuantityDriver.TabIndex = 5;
			// 
			// lkupCostItemUOM
			// 
			this.lkupCostItemUOM.Location = new System.Drawing.Point(12, 168);
			this.lkupCostItemUOM.Name = "lkupCostItemUOM";
			this.lkupCostItemUOM.Size = new System.Drawing.Size(188, 20);
			this.lkupCostItemUOM.TabIndex = 6;
			// 
			// txtCode
			// 
			this.txtCode.Location = new System.Drawing.Point(12, 194);
			this.txtCode.Name = "txtCode";
			this.txtCode.Size = new System.Drawing.Size(188, 20);
			this.txtCode.TabIndex = 7;
			// 
			// txtDescription
			// 
			this.txtDescription.Location = new System.Drawing.Point(12, 220);
			this.txtDescription.Name = "txtDescription";
			this.txtDescription.Size = new System.Drawing.Size(188, 20);
			this.txtDescription.TabIndex = 8;
			// 
			// txtForecastQuantity
			// 
			this.txtForecastQuantity.Location = new System.Drawing.Point(12, 246);
			this.txtForecastQuantity.Name = "txtForecastQuantity";
			this.txtForecastQuantity.Size = new System.Drawing.Size(188, 20);
			this.txtForecastQuantity.TabIndex = 9;
			// 
			// txtTotalCost
			// 
			this.txtTotalCost.Location = new System.Drawing.Point(12, 272);
			this.txtTotalCost.Name = "txtTotalCost";
			this.txtTotalCost.Size = new System.Drawing.Size(188, 20);
			this.txtTotalCost.TabIndex = 10;
			// 
			// txtUnitCost
			// 
			this.txtUnitCost.Location = new System.Drawing.Point(12, 298);
			this.txtUnitCost.Name = "txtUnitCost";
			this.txtUnitCost.Size = new System.Drawing.Size(188, 20);
			this.txtUnitCost.TabIndex = 11;
			// 
			// CostItemDetailsControl
			// 
			this.Size = new System.Drawing.Size(600, 336);
			this.Controls.Add(this.lblLastChangedBy);
			this.Controls.Add(this.lblLastChangedOn);
			this.Controls.Add(this.lkupCostItemAccountCode);
			this.Controls.Add(this.lkupCostItemCostSource);
			this.Controls.Add(this.lkupCostItemCurrency);
			this.Controls.Add(this.lkupCostItemQuantityDriver);
			this.Controls.Add(this.lkupCostItemUOM);
			this.Controls.Add(this.txtCode);
			this.Controls.Add(this.txtDescription);
			this.Controls.Add(this.txtForecastQuantity);
			this.Controls.Add(this.txtTotalCost);
			this.Controls.Add(this.txtUnitCost);
			this.Name = "CostItemDetailsControl";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		public System.Windows.Forms.Label lblLastChangedBy;
		public System.Windows.Forms.Label lblLastChangedOn;
		public DevExpress.XtraEditors.LookUpEdit lkupCostItemAccountCode;
		public DevExpress.XtraEditors.LookUpEdit lkupCostItemCostSource;
		public DevExpress.XtraEditors.LookUpEdit lkupCostItemCurrency;
		public DevExpress.XtraEditors.LookUpEdit lkupCostItemQuantityDriver;
		public DevExpress.XtraEditors.LookUpEdit lkupCostItemUOM;
		public System.Windows.Forms.TextBox txtCode;
		public System.Windows.Forms.TextBox txtDescription;
		public System.Windows.Forms.TextBox txtForecastQuantity;
		public System.Windows.Forms.TextBox txtTotalCost;
		public System.Windows.Forms.TextBox txtUnitCost;
	}
}
