namespace TalvoNix.CostItemServices.GUI {
	partial class FilterByAccountDialog {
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
			this.lblAccount = new System.Windows.Forms.Label();
			this.lkupAccount = new DevExpress.XtraEditors.LookUpEdit();
			this.chkFilterByBlank = new System.Windows.Forms.CheckBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblAccount
			// 
			this.lblAccount.Location = new System.Drawing.Point(12, 15);
			this.lblAccount.Name = "lblAccount";
			this.lblAccount.Size = new System.Drawing.Size(80, 20);
			this.lblAccount.TabIndex = 0;
			this.lblAccount.Text = "Account:";
			// 
			// lkupAccount
			// 
			this.lkupAccount.Location = new System.Drawing.Point(100, 12);
			this.lkupAccount.Name = "lkupAccount";
			this.lkupAccount.Size = new System.Drawing.Size(272, 20);
			this.lkupAccount.TabIndex = 1;
			// 
			// chkFilterByBlank
			// 
			this.chkFilterByBlank.Location = new System.Drawing.Point(100, 40);
			this.chkFilterByBlank.Name = "chkFilterByBlank";
			this.chkFilterByBlank.Size = new System.Drawing.Size(272, 20);
			this.chkFilterByBlank.TabIndex = 2;
			this.chkFilterByBlank.Text = "No account (blank)";
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(216, 75);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 3;
			this.btnOK.Text = "OK";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(297, 75);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 4;
			this.btnCancel.Text = "Cancel";
			// 
			// FilterByAccountDialog
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(384, 110);
			this.Controls.Add(this.lblAccount);
			this.Controls.Add(this.lkupAccount);
			this.Controls.Add(this.chkFilterByBlank);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FilterByAccountDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Filter by Account";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Label lblAccount;
		private DevExpress.XtraEditors.LookUpEdit lkupAccount;
		private System.Windows.Forms.CheckBox chkFilterByBlank;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
	}
}
