namespace TalvoNix.UserInterface {
	partial class OptionsFormEx {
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
			this.pnlSplitter = new System.Windows.Forms.SplitContainer();
			this.tvCategories = new System.Windows.Forms.TreeView();
			this.btnRestoreAllDefaults = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.pnlSplitter)).BeginInit();
			this.pnlSplitter.Panel1.SuspendLayout();
			this.pnlSplitter.Panel2.SuspendLayout();
			this.pnlSplitter.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnlSplitter
			// 
			this.pnlSplitter.Panel1.Controls.Add(this.tvCategories);
			this.pnlSplitter.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.pnlSplitter.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
			this.pnlSplitter.Location = new System.Drawing.Point(12, 12);
			this.pnlSplitter.Name = "pnlSplitter";
			this.pnlSplitter.Size = new System.Drawing.Size(620, 380);
			this.pnlSplitter.SplitterDistance = 180;
			this.pnlSplitter.TabIndex = 0;
			// 
			// tvCategories
			// 
			this.tvCategories.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tvCategories.Name = "tvCategories";
			this.tvCategories.TabIndex = 1;
			// 
			// btnRestoreAllDefaults
			// 
			this.btnRestoreAllDefaults.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnRestoreAllDefaults.Location = new System.Drawing.Point(12, 402);
			this.btnRestoreAllDefaults.Name = "btnRestoreAllDefaults";
			this.btnRestoreAllDefaults.Size = new System.Drawing.Size(150, 23);
			this.btnRestoreAllDefaults.TabIndex = 2;
			this.btnRestoreAllDefaults.Text = "Restore All Defaults...";
			// 
			// btnOK
			// 
			this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOK.Location = new System.Drawing.Point(476, 402);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 3;
			this.btnOK.Text = "OK";
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.Location = new System.Drawing.Point(557, 402);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 4;
			this.btnCancel.Text = "Cancel";
			// 
			// OptionsFormEx
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(644, 437);
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.Controls.Add(this.pnlSplitter);
			this.Controls.Add(this.btnRestoreAllDefaults);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.Name = "OptionsFormEx";
			this.Text = "Options";
			this.pnlSplitter.Panel1.ResumeLayout(false);
			this.pnlSplitter.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pnlSplitter)).EndInit();
			this.pnlSplitter.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected System.Windows.Forms.SplitContainer pnlSplitter;
		protected System.Windows.Forms.TreeView tvCategories;
		protected System.Windows.Forms.Button btnRestoreAllDefaults;
		protected System.Windows.Forms.Button btnOK;
		protected System.Windows.Forms.Button btnCancel;
	}
}
