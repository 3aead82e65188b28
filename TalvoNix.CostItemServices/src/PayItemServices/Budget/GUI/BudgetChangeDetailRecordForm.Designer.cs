namespace TalvoNix.UserInterface {
	partial class BudgetChangeDetailRecordForm {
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
			this.costTreeTotal = new TalvoNix.UserInterface.CostTreeControl();
			this.lblAccountCodeCaption = new System.Windows.Forms.Label();
			this.lblCbsCodeCaption = new System.Windows.Forms.Label();
			this.lblPhaseCodeCaption = new System.Windows.Forms.Label();
			this.lkupCurrency = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupUM = new DevExpress.XtraEditors.LookUpEdit();
			this.txtAccountCode = new System.Windows.Forms.TextBox();
			this.txtCbsCode = new System.Windows.Forms.TextBox();
			this.txtDescription = new System.Windows.Forms.TextBox();
			this.txtManHourChange = new System.Windows.Forms.TextBox();
			this.txtPhaseCode = new System.Windows.Forms.TextBox();
			this.txtQtyChange = new System.Windows.Forms.TextBox();
			this.txtTotalBudgetChange = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// lblAccountCodeCaption
			// 
			this.lblAccountCodeCaption.Location = new System.Drawing.Point(12, 12);
			this.lblAccountCodeCaption.Name = "lblAccountCodeCaption";
			this.lblAccountCodeCaption.AutoSize = true;
			this.lblAccountCodeCaption.TabIndex = 0;
			this.lblAccountCodeCaption.Text = "Account Code Caption";
			// 
			// lblCbsCodeCaption
			// 
			this.lblCbsCodeCaption.Location = new System.Drawing.Point(12, 38);
			this.lblCbsCodeCaption.Name = "lblCbsCodeCaption";
			this.lblCbsCodeCaption.AutoSize = true;
			this.lblCbsCodeCaption.TabIndex = 1;
			this.lblCbsCodeCaption.Text = "Cbs Code Caption";
			// 
			// lblPhaseCodeCaption
			// 
			this.lblPhaseCodeCaption.Location = new System.Drawing.Point(12, 64);
			this.lblPhaseCodeCaption.Name = "lblPhaseCodeCaption";
			this.lblPhaseCodeCaption.AutoSize = true;
			this.lblPhaseCodeCaption.TabIndex = 2;
			this.lblPhaseCodeCaption.Text = "Phase Code Caption";
			// 
			// lkupCurrency
			// 
			this.lkupCurrency.Location = new System.Drawing.Point(12, 90);
			this.lkupCurrency.Name = "lkupCurrency";
			this.lkupCurrency.Size = new System.Drawing.Size(188, 20);
			this.lkupCurrency.TabIndex = 3;
			// 
			// lkupUM
			// 
			this.lkupUM.Location = new System.Drawing.Point(12, 116);
			this.lkupUM.Name = "lkupUM";
			this.lkupUM.Size = new System.Drawing.Size(188, 20);
			this.lkupUM.TabIndex = 4;
			// 
			// txtAccountCode
			// 
			this.txtAccountCode.Location = new System.Drawing.Point(12, 142);
			this.txtAccountCode.Name = "txtAccountCode";
			this.txtAccountCode.Size = new System.Drawing.Size(188, 20);
			this.txtAccountCode.TabIndex = 5;
			// 
			// txtCbsCode
			// 
			this.txtCbsCode.Location = new System.Drawing.Point(12, 168);
			this.txtCbsCode.Name = "txtCbsCode";
			this.txtCbsCode.Size = new System.Drawing.Size(188, 20);
			this.txtCbsCode.TabIndex = 6;
			// 
			// txtDescription
			// 
			this.txtDescription.Location = new System.Drawing.Point(12, 194);
			this.txtDescription.Name = "txtDescription";
			this.txtDescription.Size = new System.Drawing.Size(188, 20);
			this.txtDescription.TabIndex = 7;
			// 
			// txtManHourChange
			// 
			this.txtManHourChange.Location = new System.Drawing.Point(12, 220);
			this.txtManHourChange.Name = "txtManHourChange";
			this.txtManHourChange.Size = new System.Drawing.Size(188, 20);
			this.txtManHourChange.TabIndex = 8;
			// 
			// txtPhaseCode
			// 
			this.txtPhaseCode.Location = new System.Drawing.Point(12, 246);
			this.txtPhaseCode.Name = "txtPhaseCode";
			this.txtPhaseCode.Size = new System.Drawing.Size(188, 20);
			this.txtPhaseCode.TabIndex = 9;
			// 
			// txtQtyChange
			// 
			this.txtQtyChange.Location = new System.Drawing.Point(12, 272);
			this.txtQtyChange.Name = "txtQtyChange";
			this.txtQtyChange.Size = new System.Drawing.Size(188, 20);
			this.txtQtyChange.TabIndex = 10;
			// 
			// txtTotalBudgetChange
			// 
			this.txtTotalBudgetChange.Location = new System.Drawing.Point(12, 298);
			this.txtTotalBudgetChange.Name = "txtTotalBudgetChange";
			this.txtTotalBudgetChange.Size = new System.Drawing.Size(188, 20);
			this.txtTotalBudgetChange.TabIndex = 11;
			// 
			// costTreeTotal
			// 
			this.costTreeTotal.Location = new System.Drawing.Point(12, 324);
			this.costTreeTotal.Name = "costTreeTotal";
			this.costTreeTotal.Size = new System.Drawing.Size(576, 200);
			this.costTreeTotal.TabIndex = 12;
			// 
			// BudgetChangeDetailRecordForm
			// 
			this.ClientSize = new System.Drawing.Size(600, 542);
			this.Controls.Add(this.lblAccountCodeCaption);
			this.Controls.Add(this.lblCbsCodeCaption);
			this.Controls.Add(this.lblPhaseCodeCaption);
			this.Controls.Add(this.lkupCurrency);
			this.Controls.Add(this.lkupUM);
			this.Controls.Add(this.txtAccountCode);
			this.Controls.Add(this.txtCbsCode);
			this.Controls.Add(this.txtDescription);
			this.Controls.Add(this.txtManHourChange);
			this.Controls.Add(this.txtPhaseCode);
			this.Controls.Add(this.txtQtyChange);
			this.Controls.Add(this.txtTotalBudgetChange);
			this.Controls.Add(this.costTreeTotal);
			this.Name = "BudgetChangeDetailRecordForm";
			this.Text = "Budget change detail record";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected TalvoNix.UserInterface.CostTreeControl costTreeTotal;
		protected System.Windows.Forms.Label lblAccountCodeCaption;
		protected System.Windows.Forms.Label lblCbsCodeCaption;
		protected System.Windows.Forms.Label lblPhaseCodeCaption;
		protected DevExpress.XtraEditors.LookUpEdit lkupCurrency;
		protected DevExpress.XtraEditors.LookUpEdit lkupUM;
		protected System.Windows.Forms.TextBox txtAccountCode;
		protected System.Windows.Forms.TextBox txtCbsCode;
		protected System.Windows.Forms.TextBox txtDescription;
		protected System.Windows.Forms.TextBox txtManHourChange;
		protected System.Windows.Forms.TextBox txtPhaseCode;
		protected System.Windows.Forms.TextBox txtQtyChange;
		protected System.Windows.Forms.TextBox txtTotalBudgetChange;
	}
}
