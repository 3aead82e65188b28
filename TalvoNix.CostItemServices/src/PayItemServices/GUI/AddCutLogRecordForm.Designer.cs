namespace TalvoNix.UserInterface {
	partial class AddCutLogRecordForm {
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
			this.btnNext = new System.Windows.Forms.Button();
			this.btnPrevious = new System.Windows.Forms.Button();
			this.dtAnswerDate = new TalvoNix.UserInterface.DateEditEx();
			this.dtChangeDate = new TalvoNix.UserInterface.DateEditEx();
			this.dtRequestDate = new TalvoNix.UserInterface.DateEditEx();
			this.lblModified = new System.Windows.Forms.Label();
			this.lblTag1 = new System.Windows.Forms.Label();
			this.lblTag2 = new System.Windows.Forms.Label();
			this.lblTag3 = new System.Windows.Forms.Label();
			this.lblUserName = new System.Windows.Forms.Label();
			this.lkupChangeAssignment = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupChangeStatus = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupTag1 = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupTag2 = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupTag3 = new DevExpress.XtraEditors.LookUpEdit();
			this.mDpController = this.DecimalPrecisionController;
			this.tabCosts = new TalvoNix.UserInterface.TabControlEx();
			this.tabpgCostItem = new TalvoNix.UserInterface.TabPageEx();
			this.treeCBS = new TalvoNix.UserInterface.TreeListEx();
			this.treeCostItem = new TalvoNix.UserInterface.TreeListEx();
			this.treeHours = new TalvoNix.UserInterface.TreeListEx();
			this.treePBS = new TalvoNix.UserInterface.TreeListEx();
			this.txtApprovedAmount = new System.Windows.Forms.TextBox();
			this.txtAttribute = new System.Windows.Forms.TextBox();
			this.txtChangeOrderNumber = new System.Windows.Forms.TextBox();
			this.txtDescriptor = new System.Windows.Forms.TextBox();
			this.txtItem = new System.Windows.Forms.TextBox();
			this.txtJobStatus = new System.Windows.Forms.TextBox();
			this.txtNewValue = new System.Windows.Forms.TextBox();
			this.txtNotes = new System.Windows.Forms.TextBox();
			this.txtOldValue = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// dtAnswerDate
			// 
			this.dtAnswerDate.Location = new System.Drawing.Point(12, 12);
			this.dtAnswerDate.Name = "dtAnswerDate";
			this.dtAnswerDate.Size = new System.Drawing.Size(188, 20);
			this.dtAnswerDate.TabIndex = 0;
			// 
			// dtChangeDate
			// 
			this.dtChangeDate.Location = new System.Drawing.Point(12, 38);
			this.dtChangeDate.Name = "dtChangeDate";
			this.dtChangeDate.Size = new System.Drawing.Size(188, 20);
			this.dtChangeDate.TabIndex = 1;
			// 
			// dtRequestDate
			// 
			this.dtRequestDate.Location = new System.Drawing.Point(12, 64);
			this.dtRequestDate.Name = "dtRequestDate";
			this.dtRequestDate.Size = new System.Drawing.Size(188, 20);
			this.dtRequestDate.TabIndex = 2;
			// 
			// lblModified
			// 
			this.lblModified.Location = new System.Drawing.Point(12, 90);
			this.lblModified.Name = "lblModified";
			this.lblModified.AutoSize = true;
			this.lblModified.TabIndex = 3;
			this.lblModified.Text = "Modified";
			// 
			// lblTag1
			// 
			this.lblTag1.Location = new System.Drawing.Point(12, 116);
			this.lblTag1.Name = "lblTag1";
			this.lblTag1.AutoSize = true;
			this.lblTag1.TabIndex = 4;
			this.lblTag1.Text = "Tag1";
			// 
			// lblTag2
			// 
			this.lblTag2.Location = new System.Drawing.Point(12, 142);
			this.lblTag2.Name = "lblTag2";
			this.lblTag2.AutoSize = true;
			this.lblTag2.TabIndex = 5;
			this.lblTag2.Text = "Tag2";
			// 
			// lblTag3
			// 
			this.lblTag3.Location = new System.Drawing.Point(12, 168);
			this.lblTag3.Name = "lblTag3";
			this.lblTag3.AutoSize = true;
			this.lblTag3.TabIndex = 6;
			this.lblTag3.Text = "Tag3";
			// 
			// lblUserName
			// 
			this.lblUserName.Location = new System.Drawing.Point(12, 194);
			this.lblUserName.Name = "lblUserName";
			this.lblUserName.AutoSize = true;
			this.lblUserName.TabIndex = 7;
			this.lblUserName.Text = "User Name";
			// 
			// lkupChangeAssignment
			// 
			this.lkupChangeAssignment.Location = new System.Drawing.Point(12, 220);
			this.lkupChangeAssignment.Name = "lkupChangeAssignment";
			this.lkupChangeAssignment.Size = new System.Drawing.Size(188, 20);
			this.lkupChangeAssignment.TabIndex = 8;
			// 
			// lkupChangeStatus
			// 
			this.lkupChangeStatus.Location = new System.Drawing.Point(12, 246);
			this.lkupChangeStatus.Name = "lkupChangeStatus";
			this.lkupChangeStatus.Size = new System.Drawing.Size(188, 20);
			this.lkupChangeStatus.TabIndex = 9;
			// 
			// lkupTag1
			// 
			this.lkupTag1.Location = new System.Drawing.Point(12, 272);
			this.lkupTag1.Name = "lkupTag1";
			this.lkupTag1.Size = new System.Drawing.Size(188, 20);
			this.lkupTag1.TabIndex = 10;
			// 
			// lkupTag2
			// 
			this.lkupTag2.Location = new System.Drawing.Point(12, 298);
			this.lkupTag2.Name = "lkupTag2";
			this.lkupTag2.Size = new System.Drawing.Size(188, 20);
			this.lkupTag2.TabIndex = 11;
			// 
			// lkupTag3
			// 
			this.lkupTag3.Location = new System.Drawing.Point(12, 324);
			this.lkupTag3.Name = "lkupTag3";
			this.lkupTag3.Size = new System.Drawing.Size(188, 20);
			this.lkupTag3.TabIndex = 12;
			// 
			// txtApprovedAmount
			// 
			this.txtApprovedAmount.Location = new System.Drawing.Point(12, 350);
			this.txtApprovedAmount.Name = "txtApprovedAmount";
			this.txtApprovedAmount.Size = new System.Drawing.Size(188, 20);
			this.txtApprovedAmount.TabIndex = 13;
			// 
			// txtAttribute
			// 
			this.txtAttribute.Location = new System.Drawing.Point(12, 376);
			this.txtAttribute.Name = "txtAttribute";
			this.txtAttribute.Size = new System.Drawing.Size(188, 20);
			this.txtAttribute.TabIndex = 14;
			// 
			// txtChangeOrderNumber
			// 
			this.txtChangeOrderNumber.Location = new System.Drawing.Point(12, 402);
			this.txtChangeOrderNumber.Name = "txtChangeOrderNumber";
			this.txtChangeOrderNumber.Size = new System.Drawing.Size(188, 20);
			this.txtChangeOrderNumber.TabIndex = 15;
			// 
			// txtDescriptor
			// 
			this.txtDescriptor.Location = new System.Drawing.Point(12, 428);
			this.txtDescriptor.Name = "txtDescriptor";
			this.txtDescriptor.Size = new System.Drawing.Size(188, 20);
			this.txtDescriptor.TabIndex = 16;
			// 
			// txtItem
			// 
			this.txtItem.Location = new System.Drawing.Point(12, 454);
			this.txtItem.Name = "txtItem";
			this.txtItem.Size = new System.Drawing.Size(188, 20);
			this.txtItem.TabIndex = 17;
			// 
			// txtJobStatus
			// 
			this.txtJobStatus.Location = new System.Drawing.Point(212, 12);
			this.txtJobStatus.Name = "txtJobStatus";
			this.txtJobStatus.Size = new System.Drawing.Size(188, 20);
			this.txtJobStatus.TabIndex = 18;
			// 
			// txtNewValue
			// 
			this.txtNewValue.Location = new System.Drawing.Point(212, 38);
			this.txtNewValue.Name = "txtNewValue";
			this.txtNewValue.Size = new System.Drawing.Size(188, 20);
			this.txtNewValue.TabIndex = 19;
			// 
			// txtNotes
			// 
			this.txtNotes.Location = new System.Drawing.Point(212, 64);
			this.txtNotes.Name = "txtNotes";
			this.txtNotes.Size = new System.Drawing.Size(188, 20);
			this.txtNotes.TabIndex = 20;
			// 
			// txtOldValue
			// 
			this.txtOldValue.Location = new System.Drawing.Point(212, 90);
			this.txtOldValue.Name = "txtOldValue";
			this.txtOldValue.Size = new System.Drawing.Size(188, 20);
			this.txtOldValue.TabIndex = 21;
			// 
			// tabCosts
			// 
			this.tabCosts.Location = new System.Drawing.Point(12, 480);
			this.tabCosts.Name = "tabCosts";
			this.tabCosts.Size = new System.Drawing.Size(576, 200);
			this.tabCosts.TabIndex = 22;
			// 
			// treeCBS
			// 
			this.treeCBS.Location = new System.Drawing.Point(12, 686);
			this.treeCBS.Name = "treeCBS";
			this.treeCBS.Size = new System.Drawing.Size(576, 200);
			this.treeCBS.TabIndex = 23;
			// 
			// treeCostItem
			// 
			this.treeCostItem.Location = new System.Drawing.Point(12, 892);
			this.treeCostItem.Name = "treeCostItem";
			this.treeCostItem.Size = new System.Drawing.Size(576, 200);
			this.treeCostItem.TabIndex = 24;
			// 
			// treeHours
			// 
			this.treeHours.Location = new System.Drawing.Point(12, 1098);
			this.treeHours.Name = "treeHours";
			this.treeHours.Size = new System.Drawing.Size(576, 200);
			this.treeHours.TabIndex = 25;
			// 
			// treePBS
			// 
			this.treePBS.Location = new System.Drawing.Point(12, 1304);
			this.treePBS.Name = "treePBS";
			this.treePBS.Size = new System.Drawing.Size(576, 200);
			this.treePBS.TabIndex = 26;
			// 
			// btnNext
			// 
			this.btnNext.Location = new System.Drawing.Point(426, 1516);
			this.btnNext.Name = "btnNext";
			this.btnNext.Size = new System.Drawing.Size(75, 23);
			this.btnNext.TabIndex = 27;
			this.btnNext.Text = "Next";
			// 
			// btnPrevious
			// 
			this.btnPrevious.Location = new System.Drawing.Point(507, 1516);
			this.btnPrevious.Name = "btnPrevious";
			this.btnPrevious.Size = new System.Drawing.Size(75, 23);
			this.btnPrevious.TabIndex = 28;
			this.btnPrevious.Text = "Previous";
			// 
			// tabpgCostItem
			// 
			this.tabpgCostItem.Name = "tabpgCostItem";
			this.tabpgCostItem.Text = "tabpg Cost Item";
			// 
			// AddCutLogRecordForm
			// 
			this.ClientSize = new System.Drawing.Size(600, 1562);
			this.Controls.Add(this.dtAnswerDate);
			this.Controls.Add(this.dtChangeDate);
			this.Controls.Add(this.dtRequestDate);
			this.Controls.Add(this.lblModified);
			this.Controls.Add(this.lblTag1);
			this.Controls.Add(this.lblTag2);
			this.Controls.Add(this.lblTag3);
			this.Controls.Add(this.lblUserName);
			this.Controls.Add(this.lkupChangeAssignment);
			this.Controls.Add(this.lkupChangeStatus);
			this.Controls.Add(this.lkupTag1);
			this.Controls.Add(this.lkupTag2);
			this.Controls.Add(this.lkupTag3);
			this.Controls.Add(this.txtApprovedAmount);
			this.Controls.Add(this.txtAttribute);
			this.Controls.Add(this.txtChangeOrderNumber);
			this.Controls.Add(this.txtDescriptor);
			this.Controls.Add(this.txtItem);
			this.Controls.Add(this.txtJobStatus);
			this.Controls.Add(this.txtNewValue);
			this.Controls.Add(this.txtNotes);
			this.Controls.Add(this.txtOldValue);
			this.Controls.Add(this.tabCosts);
			this.Controls.Add(this.treeCBS);
			this.Controls.Add(this.treeCostItem);
			this.Controls.Add(this.treeHours);
			this.Controls.Add(this.treePBS);
			this.Controls.Add(this.btnNext);
			this.Controls.Add(this.btnPrevious);
			this.Name = "AddCutLogRecordForm";
			this.Text = "Add cut log record";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected System.Windows.Forms.Button btnNext;
		protected System.Windows.Forms.Button btnPrevious;
		protected TalvoNix.UserInterface.DateEditEx dtAnswerDate;
		protected TalvoNix.UserInterface.DateEditEx dtChangeDate;
		protected TalvoNix.UserInterface.DateEditEx dtRequestDate;
		protected System.Windows.Forms.Label lblModified;
		protected System.Windows.Forms.Label lblTag1;
		protected System.Windows.Forms.Label lblTag2;
		protected System.Windows.Forms.Label lblTag3;
		protected System.Windows.Forms.Label lblUserName;
		protected DevExpress.XtraEditors.LookUpEdit lkupChangeAssignment;
		protected DevExpress.XtraEditors.LookUpEdit lkupChangeStatus;
		protected DevExpress.XtraEditors.LookUpEdit lkupTag1;
		protected DevExpress.XtraEditors.LookUpEdit lkupTag2;
		protected DevExpress.XtraEditors.LookUpEdit lkupTag3;
		protected TalvoNix.UserInterface.DecimalPrecisionController mDpController;
		protected TalvoNix.UserInterface.TabControlEx tabCosts;
		protected TalvoNix.UserInterface.TabPageEx tabpgCostItem;
		protected TalvoNix.UserInterface.TreeListEx treeCBS;
		protected TalvoNix.UserInterface.TreeListEx treeCostItem;
		protected TalvoNix.UserInterface.TreeListEx treeHours;
		protected TalvoNix.UserInterface.TreeListEx treePBS;
		protected System.Windows.Forms.TextBox txtApprovedAmount;
		protected System.Windows.Forms.TextBox txtAttribute;
		protected System.Windows.Forms.TextBox txtChangeOrderNumber;
		protected System.Windows.Forms.TextBox txtDescriptor;
		protected System.Windows.Forms.TextBox txtItem;
		protected System.Windows.Forms.TextBox txtJobStatus;
		protected System.Windows.Forms.TextBox txtNewValue;
		protected System.Windows.Forms.TextBox txtNotes;
		protected System.Windows.Forms.TextBox txtOldValue;
	}
}
