namespace TalvoNix.UserInterface {
	partial class QuoteGroupTagRecordForm {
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
			this.label1 = new System.Windows.Forms.Label();
			this.txtDescription = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.lblAwardStatus = new System.Windows.Forms.Label();
			this.chkReviewed = new System.Windows.Forms.CheckBox();
			this.label3 = new System.Windows.Forms.Label();
			this.lblLastReviewed = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.lblQuoteLastChanged = new System.Windows.Forms.Label();
			this.lblUserDefined1 = new System.Windows.Forms.Label();
			this.txtUserDefined1 = new System.Windows.Forms.TextBox();
			this.lblUserDefined2 = new System.Windows.Forms.Label();
			this.txtUserDefined2 = new System.Windows.Forms.TextBox();
			this.lblUserDefined3 = new System.Windows.Forms.Label();
			this.txtUserDefined3 = new System.Windows.Forms.TextBox();
			this.gridScopeItems = new TalvoNix.UserInterface.GridControlEx();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 15);
			this.label1.Name = "label1";
			this.label1.TabIndex = 0;
			this.label1.Text = "Description:";
			// 
			// txtDescription
			// 
			this.txtDescription.Location = new System.Drawing.Point(130, 12);
			this.txtDescription.Name = "txtDescription";
			this.txtDescription.Size = new System.Drawing.Size(360, 20);
			this.txtDescription.TabIndex = 1;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(12, 43);
			this.label2.Name = "label2";
			this.label2.TabIndex = 2;
			this.label2.Text = "Award status:";
			// 
			// lblAwardStatus
			// 
			this.lblAwardStatus.Location = new System.Drawing.Point(130, 43);
			this.lblAwardStatus.Name = "lblAwardStatus";
			this.lblAwardStatus.Size = new System.Drawing.Size(150, 13);
			this.lblAwardStatus.TabIndex = 3;
			this.lblAwardStatus.Text = "";
			// 
			// chkReviewed
			// 
			this.chkReviewed.Location = new System.Drawing.Point(300, 40);
			this.chkReviewed.Name = "chkReviewed";
			this.chkReviewed.Size = new System.Drawing.Size(100, 20);
			this.chkReviewed.TabIndex = 4;
			this.chkReviewed.Text = "Reviewed";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(12, 65);
			this.label3.Name = "label3";
			this.label3.TabIndex = 5;
			this.label3.Text = "Last reviewed:";
			// 
			// lblLastReviewed
			// 
			this.lblLastReviewed.Location = new System.Drawing.Point(130, 65);
			this.lblLastReviewed.Name = "lblLastReviewed";
			this.lblLastReviewed.Size = new System.Drawing.Size(150, 13);
			this.lblLastReviewed.TabIndex = 6;
			this.lblLastReviewed.Text = "";
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(12, 87);
			this.label4.Name = "label4";
			this.label4.TabIndex = 7;
			this.label4.Text = "Quote last changed:";
			// 
			// lblQuoteLastChanged
			// 
			this.lblQuoteLastChanged.Location = new System.Drawing.Point(130, 87);
			this.lblQuoteLastChanged.Name = "lblQuoteLastChanged";
			this.lblQuoteLastChanged.Size = new System.Drawing.Size(150, 13);
			this.lblQuoteLastChanged.TabIndex = 8;
			this.lblQuoteLastChanged.Text = "";
			// 
			// lblUserDefined1
			// 
			this.lblUserDefined1.AutoSize = true;
			this.lblUserDefined1.Location = new System.Drawing.Point(12, 113);
			this.lblUserDefined1.Name = "lblUserDefined1";
			this.lblUserDefined1.TabIndex = 9;
			this.lblUserDefined1.Text = "User Defined 1:";
			// 
			// txtUserDefined1
			// 
			this.txtUserDefined1.Location = new System.Drawing.Point(130, 110);
			this.txtUserDefined1.Name = "txtUserDefined1";
			this.txtUserDefined1.Size = new System.Drawing.Size(360, 20);
			this.txtUserDefined1.TabIndex = 10;
			// 
			// lblUserDefined2
			// 
			this.lblUserDefined2.AutoSize = true;
			this.lblUserDefined2.Location = new System.Drawing.Point(12, 141);
			this.lblUserDefined2.Name = "lblUserDefined2";
			this.lblUserDefined2.TabIndex = 11;
			this.lblUserDefined2.Text = "User Defined 2:";
			// 
			// txtUserDefined2
			// 
			this.txtUserDefined2.Location = new System.Drawing.Point(130, 138);
			this.txtUserDefined2.Name = "txtUserDefined2";
			this.txtUserDefined2.Size = new System.Drawing.Size(360, 20);
			this.txtUserDefined2.TabIndex = 12;
			// 
			// lblUserDefined3
			// 
			this.lblUserDefined3.AutoSize = true;
			this.lblUserDefined3.Location = new System.Drawing.Point(12, 169);
			this.lblUserDefined3.Name = "lblUserDefined3";
			this.lblUserDefined3.TabIndex = 13;
			this.lblUserDefined3.Text = "User Defined 3:";
			// 
			// txtUserDefined3
			// 
			this.txtUserDefined3.Location = new System.Drawing.Point(130, 166);
			this.txtUserDefined3.Name = "txtUserDefined3";
			this.txtUserDefined3.Size = new System.Drawing.Size(360, 20);
			this.txtUserDefined3.TabIndex = 14;
			// 
			// gridScopeItems
			// 
			this.gridScopeItems.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.gridScopeItems.Location = new System.Drawing.Point(12, 196);
			this.gridScopeItems.Name = "gridScopeItems";
			this.gridScopeItems.Size = new System.Drawing.Size(478, 200);
			this.gridScopeItems.TabIndex = 15;
			// 
			// btnOK
			// 
			this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(334, 407);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 16;
			this.btnOK.Text = "OK";
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(415, 407);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 17;
			this.btnCancel.Text = "Cancel";
			// 
			// QuoteGroupTagRecordForm
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(502, 442);
			this.ShowInTaskbar = false;
			this.Controls.Add(this.label1);
			this.Controls.Add(this.txtDescription);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.lblAwardStatus);
			this.Controls.Add(this.chkReviewed);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.lblLastReviewed);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.lblQuoteLastChanged);
			this.Controls.Add(this.lblUserDefined1);
			this.Controls.Add(this.txtUserDefined1);
			this.Controls.Add(this.lblUserDefined2);
			this.Controls.Add(this.txtUserDefined2);
			this.Controls.Add(this.lblUserDefined3);
			this.Controls.Add(this.txtUserDefined3);
			this.Controls.Add(this.gridScopeItems);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.Name = "QuoteGroupTagRecordForm";
			this.Text = "Quote Group";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Label label1;
		protected System.Windows.Forms.TextBox txtDescription;
		private System.Windows.Forms.Label label2;
		protected System.Windows.Forms.Label lblAwardStatus;
		protected System.Windows.Forms.CheckBox chkReviewed;
		private System.Windows.Forms.Label label3;
		protected System.Windows.Forms.Label lblLastReviewed;
		private System.Windows.Forms.Label label4;
		protected System.Windows.Forms.Label lblQuoteLastChanged;
		protected System.Windows.Forms.Label lblUserDefined1;
		protected System.Windows.Forms.TextBox txtUserDefined1;
		protected System.Windows.Forms.Label lblUserDefined2;
		protected System.Windows.Forms.TextBox txtUserDefined2;
		protected System.Windows.Forms.Label lblUserDefined3;
		protected System.Windows.Forms.TextBox txtUserDefined3;
		protected TalvoNix.UserInterface.GridControlEx gridScopeItems;
		protected System.Windows.Forms.Button btnOK;
		protected System.Windows.Forms.Button btnCancel;
	}
}
