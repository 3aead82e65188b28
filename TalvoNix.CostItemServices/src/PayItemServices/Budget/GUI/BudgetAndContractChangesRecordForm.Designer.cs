namespace TalvoNix.UserInterface {
	partial class BudgetAndContractChangesRecordForm {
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
			this.cmbChangeType = new DevExpress.XtraEditors.ComboBoxEdit();
			this.gridBudgetDetails = new TalvoNix.UserInterface.GridControlEx();
			this.gridContractDetails = new TalvoNix.UserInterface.GridControlEx();
			this.lblApprovedBy = new System.Windows.Forms.Label();
			this.lblApprovedDate = new System.Windows.Forms.Label();
			this.lblChangeID = new System.Windows.Forms.Label();
			this.lblChangeStatus = new System.Windows.Forms.Label();
			this.lblCreateDate = new System.Windows.Forms.Label();
			this.lblCurrency = new System.Windows.Forms.Label();
			this.lblNetBudgetChange = new System.Windows.Forms.Label();
			this.lblNetContractChange = new System.Windows.Forms.Label();
			this.lblNetMHChange = new System.Windows.Forms.Label();
			this.lblTag1Caption = new System.Windows.Forms.Label();
			this.lblTag2Caption = new System.Windows.Forms.Label();
			this.lblTag3Caption = new System.Windows.Forms.Label();
			this.lblUdf1Caption = new System.Windows.Forms.Label();
			this.lblUdf2Caption = new System.Windows.Forms.Label();
			this.lblUdf3Caption = new System.Windows.Forms.Label();
			this.lkupTag1 = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupTag2 = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupTag3 = new DevExpress.XtraEditors.LookUpEdit();
			this.mCaptionController = new TalvoNix.UserInterface.CaptionController(this.components);
			this.txtDescription = new System.Windows.Forms.TextBox();
			this.txtNote = new System.Windows.Forms.TextBox();
			this.txtUdf1 = new System.Windows.Forms.TextBox();
			this.txtUdf2 = new System.Windows.Forms.TextBox();
			this.txtUdf3 = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// cmbChangeType
			// 
			this.cmbChangeType.Location = new System.Drawing.Point(12, 12);
			this.cmbChangeType.Name = "cmbChangeType";
			this.cmbChangeType.Size = new System.Drawing.Size(188, 20);
			this.cmbChangeType.TabIndex = 0;
			// 
			// lblApprovedBy
			// 
			this.lblApprovedBy.Location = new System.Drawing.Point(12, 38);
			this.lblApprovedBy.Name = "lblApprovedBy";
			this.lblApprovedBy.AutoSize = true;
			this.lblApprovedBy.TabIndex = 1;
			this.lblApprovedBy.Text = "Approved By";
			// 
			// lblApprovedDate
			// 
			this.lblApprovedDate.Location = new System.Drawing.Point(12, 64);
			this.lblApprovedDate.Name = "lblApprovedDate";
			this.lblApprovedDate.AutoSize = true;
			this.lblApprovedDate.TabIndex = 2;
			this.lblApprovedDate.Text = "Approved Date";
			// 
			// lblChangeID
			// 
			this.lblChangeID.Location = new System.Drawing.Point(12, 90);
			this.lblChangeID.Name = "lblChangeID";
			this.lblChangeID.AutoSize = true;
			this.lblChangeID.TabIndex = 3;
			this.lblChangeID.Text = "Change ID";
			// 
			// lblChangeStatus
			// 
			this.lblChangeStatus.Location = new System.Drawing.Point(12, 116);
			this.lblChangeStatus.Name = "lblChangeStatus";
			this.lblChangeStatus.AutoSize = true;
			this.lblChangeStatus.TabIndex = 4;
			this.lblChangeStatus.Text = "Change Status";
			// 
			// lblCreateDate
			// 
			this.lblCreateDate.Location = new System.Drawing.Point(12, 142);
			this.lblCreateDate.Name = "lblCreateDate";
			this.lblCreateDate.AutoSize = true;
			this.lblCreateDate.TabIndex = 5;
			this.lblCreateDate.Text = "Create Date";
			// 
			// lblCurrency
			// 
			this.lblCurrency.Location = new System.Drawing.Point(12, 168);
			this.lblCurrency.Name = "lblCurrency";
			this.lblCurrency.AutoSize = true;
			this.lblCurrency.TabIndex = 6;
			this.lblCurrency.Text = "Currency";
			// 
			// lblNetBudgetChange
			// 
			this.lblNetBudgetChange.Location = new System.Drawing.Point(12, 194);
			this.lblNetBudgetChange.Name = "lblNetBudgetChange";
			this.lblNetBudgetChange.AutoSize = true;
			this.lblNetBudgetChange.TabIndex = 7;
			this.lblNetBudgetChange.Text = "Net Budget Change";
			// 
			// lblNetContractChange
			// 
			this.lblNetContractChange.Location = new System.Drawing.Point(12, 220);
			this.lblNetContractChange.Name = "lblNetContractChange";
			this.lblNetContractChange.AutoSize = true;
			this.lblNetContractChange.TabIndex = 8;
			this.lblNetContractChange.Text = "Net Contract Change";
			// 
			// lblNetMHChange
			// 
			this.lblNetMHChange.Location = new System.Drawing.Point(12, 246);
			this.lblNetMHChange.Name = "lblNetMHChange";
			this.lblNetMHChange.AutoSize = true;
			this.lblNetMHChange.TabIndex = 9;
			this.lblNetMHChange.Text = "Net MHChange";
			// 
			// lblTag1Caption
			// 
			this.lblTag1Caption.Location = new System.Drawing.Point(12, 272);
			this.lblTag1Caption.Name = "lblTag1Caption";
			this.lblTag1Caption.AutoSize = true;
			this.lblTag1Caption.TabIndex = 10;
			this.lblTag1Caption.Text = "Tag1 Caption";
			// 
			// lblTag2Caption
			// 
			this.lblTag2Caption.Location = new System.Drawing.Point(12, 298);
			this.lblTag2Caption.Name = "lblTag2Caption";
			this.lblTag2Caption.AutoSize = true;
			this.lblTag2Caption.TabIndex = 11;
			this.lblTag2Caption.Text = "Tag2 Caption";
			// 
			// lblTag3Caption
			// 
			this.lblTag3Caption.Location = new System.Drawing.Point(12, 324);
			this.lblTag3Caption.Name = "lblTag3Caption";
			this.lblTag3Caption.AutoSize = true;
			this.lblTag3Caption.TabIndex = 12;
			this.lblTag3Caption.Text = "Tag3 Caption";
			// 
			// lblUdf1Caption
			// 
			this.lblUdf1Caption.Location = new System.Drawing.Point(12, 350);
			this.lblUdf1Caption.Name = "lblUdf1Caption";
			this.lblUdf1Caption.AutoSize = true;
			this.lblUdf1Caption.TabIndex = 13;
			this.lblUdf1Caption.Text = "Udf1 Caption";
			// 
			// lblUdf2Caption
			// 
			this.lblUdf2Caption.Location = new System.Drawing.Point(12, 376);
			this.lblUdf2Caption.Name = "lblUdf2Caption";
			this.lblUdf2Caption.AutoSize = true;
			this.lblUdf2Caption.TabIndex = 14;
			this.lblUdf2Caption.Text = "Udf2 Caption";
			// 
			// lblUdf3Caption
			// 
			this.lblUdf3Caption.Location = new System.Drawing.Point(12, 402);
			this.lblUdf3Caption.Name = "lblUdf3Caption";
			this.lblUdf3Caption.AutoSize = true;
			this.lblUdf3Caption.TabIndex = 15;
			this.lblUdf3Caption.Text = "Udf3 Caption";
			// 
			// lkupTag1
			// 
			this.lkupTag1.Location = new System.Drawing.Point(12, 428);
			this.lkupTag1.Name = "lkupTag1";
			this.lkupTag1.Size = new System.Drawing.Size(188, 20);
			this.lkupTag1.TabIndex = 16;
			// 
			// lkupTag2
			// 
			this.lkupTag2.Location = new System.Drawing.Point(12, 454);
			this.lkupTag2.Name = "lkupTag2";
			this.lkupTag2.Size = new System.Drawing.Size(188, 20);
			this.lkupTag2.TabIndex = 17;
			// 
			// lkupTag3
			// 
			this.lkupTag3.Location = new System.Drawing.Point(212, 12);
			this.lkupTag3.Name = "lkupTag3";
			this.lkupTag3.Size = new System.Drawing.Size(188, 20);
			this.lkupTag3.TabIndex = 18;
			// 
			// txtDescription
			// 
			this.txtDescription.Location = new System.Drawing.Point(212, 38);
			this.txtDescription.Name = "txtDescription";
			this.txtDescription.Size = new System.Drawing.Size(188, 20);
			this.txtDescription.TabIndex = 19;
			// 
			// txtNote
			// 
			this.txtNote.Location = new System.Drawing.Point(212, 64);
			this.txtNote.Name = "txtNote";
			this.txtNote.Size = new System.Drawing.Size(188, 20);
			this.txtNote.TabIndex = 20;
			// 
			// txtUdf1
			// 
			this.txtUdf1.Location = new System.Drawing.Point(212, 90);
			this.txtUdf1.Name = "txtUdf1";
			this.txtUdf1.Size = new System.Drawing.Size(188, 20);
			this.txtUdf1.TabIndex = 21;
			// 
			// txtUdf2
			// 
			this.txtUdf2.Location = new System.Drawing.Point(212, 116);
			this.txtUdf2.Name = "txtUdf2";
			this.txtUdf2.Size = new System.Drawing.Size(188, 20);
			this.txtUdf2.TabIndex = 22;
			// 
			// txtUdf3
			// 
			this.txtUdf3.Location = new System.Drawing.Point(212, 142);
			this.txtUdf3.Name = "txtUdf3";
			this.txtUdf3.Size = new System.Drawing.Size(188, 20);
			this.txtUdf3.TabIndex = 23;
			// 
			// gridBudgetDetails
			// 
			this.gridBudgetDetails.Location = new System.Drawing.Point(12, 480);
			this.gridBudgetDetails.Name = "gridBudgetDetails";
			this.gridBudgetDetails.Size = new System.Drawing.Size(576, 200);
			this.gridBudgetDetails.TabIndex = 24;
			// 
			// gridContractDetails
			// 
			this.gridContractDetails.Location = new System.Drawing.Point(12, 686);
			this.gridContractDetails.Name = "gridContractDetails";
			this.gridContractDetails.Size = new System.Drawing.Size(576, 200);
			this.gridContractDetails.TabIndex = 25;
			// 
			// mCaptionController
			// 
			this.mCaptionController.Form = this;
			// 
			// BudgetAndContractChangesRecordForm
			// 
			this.ClientSize = new System.Drawing.Size(600, 904);
			this.Controls.Add(this.cmbChangeType);
			this.Controls.Add(this.lblApprovedBy);
			this.Controls.Add(this.lblApprovedDate);
			this.Controls.Add(this.lblChangeID);
			this.Controls.Add(this.lblChangeStatus);
			this.Controls.Add(this.lblCreateDate);
			this.Controls.Add(this.lblCurrency);
			this.Controls.Add(this.lblNetBudgetChange);
			this.Controls.Add(this.lblNetContractChange);
			this.Controls.Add(this.lblNetMHChange);
			this.Controls.Add(this.lblTag1Caption);
			this.Controls.Add(this.lblTag2Caption);
			this.Controls.Add(this.lblTag3Caption);
			this.Controls.Add(this.lblUdf1Caption);
			this.Controls.Add(this.lblUdf2Caption);
			this.Controls.Add(this.lblUdf3Caption);
			this.Controls.Add(this.lkupTag1);
			this.Controls.Add(this.lkupTag2);
			this.Controls.Add(this.lkupTag3);
			this.Controls.Add(this.txtDescription);
			this.Controls.Add(this.txtNote);
			this.Controls.Add(this.txtUdf1);
			this.Controls.Add(this.txtUdf2);
			this.Controls.Add(this.txtUdf3);
			this.Controls.Add(this.gridBudgetDetails);
			this.Controls.Add(this.gridContractDetails);
			this.Name = "BudgetAndContractChangesRecordForm";
			this.Text = "Budget and contract changes record";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected DevExpress.XtraEditors.ComboBoxEdit cmbChangeType;
		protected TalvoNix.UserInterface.GridControlEx gridBudgetDetails;
		protected TalvoNix.UserInterface.GridControlEx gridContractDetails;
		protected System.Windows.Forms.Label lblApprovedBy;
		protected System.Windows.Forms.Label lblApprovedDate;
		protected System.Windows.Forms.Label lblChangeID;
		protected System.Windows.Forms.Label lblChangeStatus;
		protected System.Windows.Forms.Label lblCreateDate;
		protected System.Windows.Forms.Label lblCurrency;
		protected System.Windows.Forms.Label lblNetBudgetChange;
		protected System.Windows.Forms.Label lblNetContractChange;
		protected System.Windows.Forms.Label lblNetMHChange;
		protected System.Windows.Forms.Label lblTag1Caption;
		protected System.Windows.Forms.Label lblTag2Caption;
		protected System.Windows.Forms.Label lblTag3Caption;
		protected System.Windows.Forms.Label lblUdf1Caption;
		protected System.Windows.Forms.Label lblUdf2Caption;
		protected System.Windows.Forms.Label lblUdf3Caption;
		protected DevExpress.XtraEditors.LookUpEdit lkupTag1;
		protected DevExpress.XtraEditors.LookUpEdit lkupTag2;
		protected DevExpress.XtraEditors.LookUpEdit lkupTag3;
		protected TalvoNix.UserInterface.CaptionController mCaptionController;
		protected System.Windows.Forms.TextBox txtDescription;
		protected System.Windows.Forms.TextBox txtNote;
		protected System.Windows.Forms.TextBox txtUdf1;
		protected System.Windows.Forms.TextBox txtUdf2;
		protected System.Windows.Forms.TextBox txtUdf3;
	}
}
