namespace TalvoNix.UserInterface {
	partial class BidWizardForm {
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
			this.lblStepInstructions = new System.Windows.Forms.Label();
			this.pnlNavigation = new System.Windows.Forms.Panel();
			this.btnBack = new System.Windows.Forms.Button();
			this.btnNext = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.pnlNavigation.SuspendLayout();
			this.SuspendLayout();
			// 
			// lblStepInstructions
			// 
			this.lblStepInstructions.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblStepInstructions.Name = "lblStepInstructions";
			this.lblStepInstructions.Padding = new System.Windows.Forms.Padding(6);
			this.lblStepInstructions.Size = new System.Drawing.Size(600, 40);
			this.lblStepInstructions.TabIndex = 0;
			// 
			// pnlNavigation
			// 
			this.pnlNavigation.Controls.Add(this.btnBack);
			this.pnlNavigation.Controls.Add(this.btnNext);
			this.pnlNavigation.Controls.Add(this.btnCancel);
			this.pnlNavigation.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlNavigation.Name = "pnlNavigation";
			this.pnlNavigation.Size = new System.Drawing.Size(600, 40);
			this.pnlNavigation.TabIndex = 1;
			// 
			// btnBack
			// 
			this.btnBack.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnBack.Location = new System.Drawing.Point(345, 9);
			this.btnBack.Name = "btnBack";
			this.btnBack.Size = new System.Drawing.Size(75, 23);
			this.btnBack.TabIndex = 0;
			this.btnBack.Text = "< Back";
			// 
			// btnNext
			// 
			this.btnNext.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnNext.Location = new System.Drawing.Point(426, 9);
			this.btnNext.Name = "btnNext";
			this.btnNext.Size = new System.Drawing.Size(75, 23);
			this.btnNext.TabIndex = 1;
			this.btnNext.Text = "Next >";
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.Location = new System.Drawing.Point(507, 9);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Text = "Cancel";
			// 
			// BidWizardForm
			// 
			this.ClientSize = new System.Drawing.Size(600, 420);
			this.Controls.Add(this.lblStepInstructions);
			this.Controls.Add(this.pnlNavigation);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "BidWizardForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Bid Wizard";
			this.pnlNavigation.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

		public System.Windows.Forms.Label lblStepInstructions;
		protected System.Windows.Forms.Panel pnlNavigation;
		public System.Windows.Forms.Button btnBack;
		public System.Windows.Forms.Button btnNext;
		public System.Windows.Forms.Button btnCancel;
	}
}
