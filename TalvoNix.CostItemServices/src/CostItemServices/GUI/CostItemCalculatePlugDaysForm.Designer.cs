namespace TalvoNix.UserInterface {
	partial class CostItemCalculatePlugDaysForm {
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
			this.chkSuperiors = new System.Windows.Forms.CheckBox();
			this.chkSubordinates = new System.Windows.Forms.CheckBox();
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
			this.lblMessage.Text = "Calculate plug days for {0} selected cost items:";
			// 
			// chkSuperiors
			// 
			this.chkSuperiors.Location = new System.Drawing.Point(24, 38);
			this.chkSuperiors.Name = "chkSuperiors";
			this.chkSuperiors.Size = new System.Drawing.Size(348, 20);
			this.chkSuperiors.TabIndex = 1;
			this.chkSuperiors.Text = "Superior cost items (from their subordinates)";
			// 
			// chkSubordinates
			// 
			this.chkSubordinates.Location = new System.Drawing.Point(24, 62);
			this.chkSubordinates.Name = "chkSubordinates";
			this.chkSubordinates.Size = new System.Drawing.Size(348, 20);
			this.chkSubordinates.TabIndex = 2;
			this.chkSubordinates.Text = "Subordinate cost items (from their resources)";
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(216, 95);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 3;
			this.btnOK.Text = "OK";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(297, 95);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 4;
			this.btnCancel.Text = "Cancel";
			// 
			// CostItemCalculatePlugDaysForm
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(384, 130);
			this.Controls.Add(this.lblMessage);
			this.Controls.Add(this.chkSuperiors);
			this.Controls.Add(this.chkSubordinates);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CostItemCalculatePlugDaysForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Calculate Plug Days";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Label lblMessage;
		private System.Windows.Forms.CheckBox chkSuperiors;
		private System.Windows.Forms.CheckBox chkSubordinates;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
	}
}
