namespace TalvoNix.UserInterface {
	partial class BondTableControl {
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
			this.btnDelete = new System.Windows.Forms.Button();
			this.btnEditName = new System.Windows.Forms.Button();
			this.gridBondTableRateRanges = new TalvoNix.UserInterface.GridControlEx();
			this.lblBondTableTimeStamp = new System.Windows.Forms.Label();
			this.lkupBondRateTableName = new DevExpress.XtraEditors.LookUpEdit();
			this.txtAdjustmentAmount = new System.Windows.Forms.TextBox();
			this.txtAmountCalculatedFromRateTable = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// lblBondTableTimeStamp
			// 
			this.lblBondTableTimeStamp.Location = new System.Drawing.Point(12, 12);
			this.lblBondTableTimeStamp.Name = "lblBondTableTimeStamp";
			this.lblBondTableTimeStamp.AutoSize = true;
			this.lblBondTableTimeStamp.TabIndex = 0;
			this.lblBondTableTimeStamp.Text = "Bond Table Time Stamp";
			// 
			// lkupBondRateTableName
			// 
			this.lkupBondRateTableName.Location = new System.Drawing.Point(12, 38);
			this.lkupBondRateTableName.Name = "lkupBondRateTableName";
			this.lkupBondRateTableName.Size = new System.Drawing.Size(188, 20);
			this.lkupBondRateTableName.TabIndex = 1;
			// 
			// txtAdjustmentAmount
			// 
			this.txtAdjustmentAmount.Location = new System.Drawing.Point(12, 64);
			this.txtAdjustmentAmount.Name = "txtAdjustmentAmount";
			this.txtAdjustmentAmount.Size = new System.Drawing.Size(188, 20);
			this.txtAdjustmentAmount.TabIndex = 2;
			// 
			// txtAmountCalculatedFromRateTable
			// 
			this.txtAmountCalculatedFromRateTable.Location = new System.Drawing.Point(12, 90);
			this.txtAmountCalculatedFromRateTable.Name = "txtAmountCalculatedFromRateTable";
			this.txtAmountCalculatedFromRateTable.Size = new System.Drawing.Size(188, 20);
			this.txtAmountCalculatedFromRateTable.TabIndex = 3;
			// 
			// gridBondTableRateRanges
			// 
			this.gridBondTableRateRanges.Location = new System.Drawing.Point(12, 116);
			this.gridBondTableRateRanges.Name = "gridBondTableRateRanges";
			this.gridBondTableRateRanges.Size = new System.Drawing.Size(576, 200);
			this.gridBondTableRateRanges.TabIndex = 4;
			// 
			// btnDelete
			// 
			this.btnDelete.Location = new System.Drawing.Point(426, 328);
			this.btnDelete.Name = "btnDelete";
			this.btnDelete.Size = new System.Drawing.Size(75, 23);
			this.btnDelete.TabIndex = 5;
			this.btnDelete.Text = "Delete";
			// 
			// btnEditName
			// 
			this.btnEditName.Location = new System.Drawing.Point(507, 328);
			this.btnEditName.Name = "btnEditName";
			this.btnEditName.Size = new System.Drawing.Size(75, 23);
			this.btnEditName.TabIndex = 6;
			this.btnEditName.Text = "Edit Name";
			// 
			// BondTableControl
			// 
			this.Size = new System.Drawing.Size(600, 374);
			this.Controls.Add(this.lblBondTableTimeStamp);
			this.Controls.Add(this.lkupBondRateTableName);
			this.Controls.Add(this.txtAdjustmentAmount);
			this.Controls.Add(this.txtAmountCalculatedFromRateTable);
			this.Controls.Add(this.gridBondTableRateRanges);
			this.Controls.Add(this.btnDelete);
			this.Controls.Add(this.btnEditName);
			this.Name = "BondTableControl";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		public System.Windows.Forms.Button btnDelete;
		public System.Windows.Forms.Button btnEditName;
		public TalvoNix.UserInterface.GridControlEx gridBondTableRateRanges;
		public System.Windows.Forms.Label lblBondTableTimeStamp;
		public DevExpress.XtraEditors.LookUpEdit lkupBondRateTableName;
		public System.Windows.Forms.TextBox txtAdjustmentAmount;
		public System.Windows.Forms.TextBox txtAmountCalculatedFromRateTable;
	}
}
