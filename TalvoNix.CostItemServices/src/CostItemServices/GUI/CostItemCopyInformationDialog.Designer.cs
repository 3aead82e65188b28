namespace TalvoNix.CostItemServices.GUI {
	partial class CostItemCopyInformationDialog {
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
			this.chkAdjustQuantities = new System.Windows.Forms.CheckBox();
			this.chkAdjustPayRules = new System.Windows.Forms.CheckBox();
			this.chkAdjustDefaultProperties = new System.Windows.Forms.CheckBox();
			this.chkNeverShowAgain = new System.Windows.Forms.CheckBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblMessage
			// 
			this.lblMessage.Location = new System.Drawing.Point(12, 12);
			this.lblMessage.Name = "lblMessage";
			this.lblMessage.Size = new System.Drawing.Size(400, 48);
			this.lblMessage.TabIndex = 0;
			this.lblMessage.Text = "";
			// 
			// chkAdjustQuantities
			// 
			this.chkAdjustQuantities.Location = new System.Drawing.Point(24, 66);
			this.chkAdjustQuantities.Name = "chkAdjustQuantities";
			this.chkAdjustQuantities.Size = new System.Drawing.Size(388, 20);
			this.chkAdjustQuantities.TabIndex = 1;
			this.chkAdjustQuantities.Text = "Adjust quantities";
			// 
			// chkAdjustPayRules
			// 
			this.chkAdjustPayRules.Location = new System.Drawing.Point(24, 90);
			this.chkAdjustPayRules.Name = "chkAdjustPayRules";
			this.chkAdjustPayRules.Size = new System.Drawing.Size(388, 20);
			this.chkAdjustPayRules.TabIndex = 2;
			this.chkAdjustPayRules.Text = "Adjust pay rules";
			// 
			// chkAdjustDefaultProperties
			// 
			this.chkAdjustDefaultProperties.Location = new System.Drawing.Point(24, 114);
			this.chkAdjustDefaultProperties.Name = "chkAdjustDefaultProperties";
			this.chkAdjustDefaultProperties.Size = new System.Drawing.Size(388, 20);
			this.chkAdjustDefaultProperties.TabIndex = 3;
			this.chkAdjustDefaultProperties.Text = "Adjust default properties";
			// 
			// chkNeverShowAgain
			// 
			this.chkNeverShowAgain.Location = new System.Drawing.Point(12, 152);
			this.chkNeverShowAgain.Name = "chkNeverShowAgain";
			this.chkNeverShowAgain.Size = new System.Drawing.Size(240, 20);
			this.chkNeverShowAgain.TabIndex = 4;
			this.chkNeverShowAgain.Text = "Do not show again";
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(256, 155);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 5;
			this.btnOK.Text = "OK";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(337, 155);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 6;
			this.btnCancel.Text = "Cancel";
			// 
			// CostItemCopyInformationDialog
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(424, 190);
			this.Controls.Add(this.lblMessage);
			this.Controls.Add(this.chkAdjustQuantities);
			this.Controls.Add(this.chkAdjustPayRules);
			this.Controls.Add(this.chkAdjustDefaultProperties);
			this.Controls.Add(this.chkNeverShowAgain);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CostItemCopyInformationDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Copy Cost Items";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Label lblMessage;
		private System.Windows.Forms.CheckBox chkAdjustQuantities;
		private System.Windows.Forms.CheckBox chkAdjustPayRules;
		private System.Windows.Forms.CheckBox chkAdjustDefaultProperties;
		private System.Windows.Forms.CheckBox chkNeverShowAgain;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
	}
}
