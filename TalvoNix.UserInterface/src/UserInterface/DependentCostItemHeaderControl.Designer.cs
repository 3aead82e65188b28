namespace TalvoNix.UserInterface {
	partial class DependentCostItemHeaderControl {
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
			this.lblCbsCode = new System.Windows.Forms.Label();
			this.lblPayItemDescription = new System.Windows.Forms.Label();
			this.lblPayItemLineNumber = new System.Windows.Forms.Label();
			this.lblPayQuantity = new System.Windows.Forms.Label();
			this.lblTotalCost = new System.Windows.Forms.Label();
			this.lkupAlternate = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupCostSegment = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupCurrency = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupPayItem = new DevExpress.XtraEditors.LookUpEdit();
			this.txtDescription = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// lblCbsCode
			// 
			this.lblCbsCode.Location = new System.Drawing.Point(12, 12);
			this.lblCbsCode.Name = "lblCbsCode";
			this.lblCbsCode.AutoSize = true;
			this.lblCbsCode.TabIndex = 0;
			this.lblCbsCode.Text = "Cbs Code";
			// 
			// lblPayItemDescription
			// 
			this.lblPayItemDescription.Location = new System.Drawing.Point(12, 38);
			this.lblPayItemDescription.Name = "lblPayItemDescription";
			this.lblPayItemDescription.AutoSize = true;
			this.lblPayItemDescription.TabIndex = 1;
			this.lblPayItemDescription.Text = "Pay Item Description";
			// 
			// lblPayItemLineNumber
			// 
			this.lblPayItemLineNumber.Location = new System.Drawing.Point(12, 64);
			this.lblPayItemLineNumber.Name = "lblPayItemLineNumber";
			this.lblPayItemLineNumber.AutoSize = true;
			this.lblPayItemLineNumber.TabIndex = 2;
			this.lblPayItemLineNumber.Text = "Pay Item Line Number";
			// 
			// lblPayQuantity
			// 
			this.lblPayQuantity.Location = new System.Drawing.Point(12, 90);
			this.lblPayQuantity.Name = "lblPayQuantity";
			this.lblPayQuantity.AutoSize = true;
			this.lblPayQuantity.TabIndex = 3;
			this.lblPayQuantity.Text = "Pay Quantity";
			// 
			// lblTotalCost
			// 
			this.lblTotalCost.Location = new System.Drawing.Point(12, 116);
			this.lblTotalCost.Name = "lblTotalCost";
			this.lblTotalCost.AutoSize = true;
			this.lblTotalCost.TabIndex = 4;
			this.lblTotalCost.Text = "Total Cost";
			// 
			// lkupAlternate
			// 
			this.lkupAlternate.Location = new System.Drawing.Point(12, 142);
			this.lkupAlternate.Name = "lkupAlternate";
			this.lkupAlternate.Size = new System.Drawing.Size(188, 20);
			this.lkupAlternate.TabIndex = 5;
			// 
			// lkupCostSegment
			// 
			this.lkupCostSegment.Location = new System.Drawing.Point(12, 168);
			this.lkupCostSegment.Name = "lkupCostSegment";
			this.lkupCostSegment.Size = new System.Drawing.Size(188, 20);
			this.lkupCostSegment.TabIndex = 6;
			// 
			// lkupCurrency
			// 
			this.lkupCurrency.Location = new System.Drawing.Point(12, 194);
			this.lkupCurrency.Name = "lkupCurrency";
			this.lkupCurrency.Size = new System.Drawing.Size(188, 20);
			this.lkupCurrency.TabIndex = 7;
			// 
			// lkupPayItem
			// 
			this.lkupPayItem.Location = new System.Drawing.Point(12, 220);
			this.lkupPayItem.Name = "lkupPayItem";
			this.lkupPayItem.Size = new System.Drawing.Size(188, 20);
			this.lkupPayItem.TabIndex = 8;
			// 
			// txtDescription
			// 
			this.txtDescription.Location = new System.Drawing.Point(12, 246);
			this.txtDescription.Name = "txtDescription";
			this.txtDescription.Size = new System.Drawing.Size(188, 20);
			this.txtDescription.TabIndex = 9;
			// 
			// DependentCostItemHeaderControl
			// 
			this.Size = new System.Drawing.Size(600, 284);
			this.Controls.Add(this.lblCbsCode);
			this.Controls.Add(this.lblPayItemDescription);
			this.Controls.Add(this.lblPayItemLineNumber);
			this.Controls.Add(this.lblPayQuantity);
			this.Controls.Add(this.lblTotalCost);
			this.Controls.Add(this.lkupAlternate);
			this.Controls.Add(this.lkupCostSegment);
			this.Controls.Add(this.lkupCurrency);
			this.Controls.Add(this.lkupPayItem);
			this.Controls.Add(this.txtDescription);
			this.Name = "DependentCostItemHeaderControl";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		public System.Windows.Forms.Label lblCbsCode;
		public System.Windows.Forms.Label lblPayItemDescription;
		public System.Windows.Forms.Label lblPayItemLineNumber;
		public System.Windows.Forms.Label lblPayQuantity;
		public System.Windows.Forms.Label lblTotalCost;
		public DevExpress.XtraEditors.LookUpEdit lkupAlternate;
		public DevExpress.XtraEditors.LookUpEdit lkupCostSegment;
		public DevExpress.XtraEditors.LookUpEdit lkupCurrency;
		public DevExpress.XtraEditors.LookUpEdit lkupPayItem;
		public System.Windows.Forms.TextBox txtDescription;
	}
}
