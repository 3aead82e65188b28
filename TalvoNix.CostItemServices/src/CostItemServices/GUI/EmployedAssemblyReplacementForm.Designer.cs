namespace TalvoNix.UserInterface {
	partial class EmployedAssemblyReplacementForm {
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
			this.rbKeepExistingQuantity = new System.Windows.Forms.RadioButton();
			this.rbUseNewQuantity = new System.Windows.Forms.RadioButton();
			this.chkNeverAskAgain = new System.Windows.Forms.CheckBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblMessage
			// 
			this.lblMessage.Location = new System.Drawing.Point(12, 12);
			this.lblMessage.Name = "lblMessage";
			this.lblMessage.Size = new System.Drawing.Size(400, 20);
			this.lblMessage.TabIndex = 0;
			this.lblMessage.Text = "Assembly {0} is replaced with assembly {1}.";
			// 
			// rbKeepExistingQuantity
			// 
			this.rbKeepExistingQuantity.Location = new System.Drawing.Point(24, 38);
			this.rbKeepExistingQuantity.Name = "rbKeepExistingQuantity";
			this.rbKeepExistingQuantity.Size = new System.Drawing.Size(388, 20);
			this.rbKeepExistingQuantity.TabIndex = 1;
			this.rbKeepExistingQuantity.Text = "Keep the existing quantity of the employment";
			this.rbKeepExistingQuantity.Checked = true;
			this.rbKeepExistingQuantity.TabStop = true;
			// 
			// rbUseNewQuantity
			// 
			this.rbUseNewQuantity.Location = new System.Drawing.Point(24, 62);
			this.rbUseNewQuantity.Name = "rbUseNewQuantity";
			this.rbUseNewQuantity.Size = new System.Drawing.Size(388, 20);
			this.rbUseNewQuantity.TabIndex = 2;
			this.rbUseNewQuantity.Text = "Use the quantity of the new assembly";
			// 
			// chkNeverAskAgain
			// 
			this.chkNeverAskAgain.Location = new System.Drawing.Point(12, 96);
			this.chkNeverAskAgain.Name = "chkNeverAskAgain";
			this.chkNeverAskAgain.Size = new System.Drawing.Size(240, 20);
			this.chkNeverAskAgain.TabIndex = 3;
			this.chkNeverAskAgain.Text = "Never ask again";
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(256, 115);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 4;
			this.btnOK.Text = "OK";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(337, 115);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 5;
			this.btnCancel.Text = "Cancel";
			// 
			// EmployedAssemblyReplacementForm
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(424, 150);
			this.Controls.Add(this.lblMessage);
			this.Controls.Add(this.rbKeepExistingQuantity);
			this.Controls.Add(this.rbUseNewQuantity);
			this.Controls.Add(this.chkNeverAskAgain);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "EmployedAssemblyReplacementForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Replace Assembly";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Label lblMessage;
		private System.Windows.Forms.RadioButton rbKeepExistingQuantity;
		private System.Windows.Forms.RadioButton rbUseNewQuantity;
		private System.Windows.Forms.CheckBox chkNeverAskAgain;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
	}
}
