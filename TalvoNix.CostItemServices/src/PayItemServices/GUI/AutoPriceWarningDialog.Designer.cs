namespace TalvoNix.PayItemServices.GUI {
	partial class AutoPriceWarningDialog {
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
			this.lblVariance = new System.Windows.Forms.Label();
			this.chkDoNotShowAgain = new System.Windows.Forms.CheckBox();
			this.lblWarnings = new System.Windows.Forms.Label();
			this.pnlWarnings = new System.Windows.Forms.Panel();
			this.btnUndo = new System.Windows.Forms.Button();
			this.btnClose = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblVariance
			// 
			this.lblVariance.Location = new System.Drawing.Point(12, 12);
			this.lblVariance.Name = "lblVariance";
			this.lblVariance.Size = new System.Drawing.Size(416, 34);
			this.lblVariance.TabIndex = 0;
			this.lblVariance.Text = "The job price variance was {0} before auto pricing and is {1} now.";
			// 
			// chkDoNotShowAgain
			// 
			this.chkDoNotShowAgain.AutoSize = true;
			this.chkDoNotShowAgain.Location = new System.Drawing.Point(12, 50);
			this.chkDoNotShowAgain.Name = "chkDoNotShowAgain";
			this.chkDoNotShowAgain.TabIndex = 1;
			this.chkDoNotShowAgain.Text = "Do not show this message again";
			// 
			// lblWarnings
			// 
			this.lblWarnings.Location = new System.Drawing.Point(12, 78);
			this.lblWarnings.Name = "lblWarnings";
			this.lblWarnings.Size = new System.Drawing.Size(416, 18);
			this.lblWarnings.TabIndex = 2;
			this.lblWarnings.Text = "These pay items have a unit price of zero or less:";
			// 
			// pnlWarnings
			// 
			this.pnlWarnings.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.pnlWarnings.AutoScroll = true;
			this.pnlWarnings.Location = new System.Drawing.Point(12, 100);
			this.pnlWarnings.Name = "pnlWarnings";
			this.pnlWarnings.Size = new System.Drawing.Size(416, 160);
			this.pnlWarnings.TabIndex = 3;
			// 
			// btnUndo
			// 
			this.btnUndo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnUndo.Location = new System.Drawing.Point(242, 270);
			this.btnUndo.Name = "btnUndo";
			this.btnUndo.Size = new System.Drawing.Size(105, 23);
			this.btnUndo.TabIndex = 4;
			this.btnUndo.Text = "Undo Auto Price";
			// 
			// btnClose
			// 
			this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnClose.Location = new System.Drawing.Point(353, 270);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(75, 23);
			this.btnClose.TabIndex = 5;
			this.btnClose.Text = "Close";
			// 
			// AutoPriceWarningDialog
			// 
			this.CancelButton = this.btnClose;
			this.ClientSize = new System.Drawing.Size(440, 305);
			this.Controls.Add(this.lblVariance);
			this.Controls.Add(this.chkDoNotShowAgain);
			this.Controls.Add(this.lblWarnings);
			this.Controls.Add(this.pnlWarnings);
			this.Controls.Add(this.btnUndo);
			this.Controls.Add(this.btnClose);
			this.MinimizeBox = false;
			this.Name = "AutoPriceWarningDialog";
			this.ShowInTaskbar = false;
			this.Text = "Auto Price";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Label lblVariance;
		private System.Windows.Forms.CheckBox chkDoNotShowAgain;
		private System.Windows.Forms.Label lblWarnings;
		private System.Windows.Forms.Panel pnlWarnings;
		private System.Windows.Forms.Button btnUndo;
		private System.Windows.Forms.Button btnClose;
	}
}
