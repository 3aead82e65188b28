namespace TalvoNix.PayItemServices.GUI {
	partial class PayItemCopyConfirmationDialog {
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
			this.lblMessage = new System.Windows.Forms.Label();
			this.rbAll = new System.Windows.Forms.RadioButton();
			this.chkCopyCostItemDetail = new System.Windows.Forms.CheckBox();
			this.chkCopyCostItemPlug = new System.Windows.Forms.CheckBox();
			this.rbSetupDataOnly = new System.Windows.Forms.RadioButton();
			this.chkNeverAskAgain = new System.Windows.Forms.CheckBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblMessage
			// 
			this.lblMessage.Location = new System.Drawing.Point(12, 12);
			this.lblMessage.Name = "lblMessage";
			this.lblMessage.Size = new System.Drawing.Size(360, 20);
			this.lblMessage.TabIndex = 0;
			this.lblMessage.Text = "What do you want to {0}?";
			// 
			// rbAll
			// 
			this.rbAll.AutoSize = true;
			this.rbAll.Checked = true;
			this.rbAll.Location = new System.Drawing.Point(24, 38);
			this.rbAll.Name = "rbAll";
			this.rbAll.TabIndex = 1;
			this.rbAll.TabStop = true;
			this.rbAll.Text = "Pay items with their cost items";
			// 
			// chkCopyCostItemDetail
			// 
			this.chkCopyCostItemDetail.AutoSize = true;
			this.chkCopyCostItemDetail.Checked = true;
			this.chkCopyCostItemDetail.Location = new System.Drawing.Point(44, 62);
			this.chkCopyCostItemDetail.Name = "chkCopyCostItemDetail";
			this.chkCopyCostItemDetail.TabIndex = 2;
			this.chkCopyCostItemDetail.Text = "Cost item detail";
			// 
			// chkCopyCostItemPlug
			// 
			this.chkCopyCostItemPlug.AutoSize = true;
			this.chkCopyCostItemPlug.Checked = true;
			this.chkCopyCostItemPlug.Location = new System.Drawing.Point(44, 86);
			this.chkCopyCostItemPlug.Name = "chkCopyCostItemPlug";
			this.chkCopyCostItemPlug.TabIndex = 3;
			this.chkCopyCostItemPlug.Text = "Cost item plugs";
			// 
			// rbSetupDataOnly
			// 
			this.rbSetupDataOnly.AutoSize = true;
			this.rbSetupDataOnly.Location = new System.Drawing.Point(24, 112);
			this.rbSetupDataOnly.Name = "rbSetupDataOnly";
			this.rbSetupDataOnly.TabIndex = 4;
			this.rbSetupDataOnly.Text = "Pay items only (setup data)";
			// 
			// chkNeverAskAgain
			// 
			this.chkNeverAskAgain.AutoSize = true;
			this.chkNeverAskAgain.Location = new System.Drawing.Point(12, 146);
			this.chkNeverAskAgain.Name = "chkNeverAskAgain";
			this.chkNeverAskAgain.TabIndex = 5;
			this.chkNeverAskAgain.Text = "Do not ask again";
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(216, 176);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 6;
			this.btnOK.Text = "OK";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(297, 176);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 7;
			this.btnCancel.Text = "Cancel";
			// 
			// PayItemCopyConfirmationDialog
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(384, 211);
			this.Controls.Add(this.lblMessage);
			this.Controls.Add(this.rbAll);
			this.Controls.Add(this.chkCopyCostItemDetail);
			this.Controls.Add(this.chkCopyCostItemPlug);
			this.Controls.Add(this.rbSetupDataOnly);
			this.Controls.Add(this.chkNeverAskAgain);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PayItemCopyConfirmationDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Copy Pay Items";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Label lblMessage;
		private System.Windows.Forms.RadioButton rbAll;
		private System.Windows.Forms.CheckBox chkCopyCostItemDetail;
		private System.Windows.Forms.CheckBox chkCopyCostItemPlug;
		private System.Windows.Forms.RadioButton rbSetupDataOnly;
		private System.Windows.Forms.CheckBox chkNeverAskAgain;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
	}
}
