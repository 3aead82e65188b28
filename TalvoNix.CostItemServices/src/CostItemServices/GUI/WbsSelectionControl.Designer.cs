namespace TalvoNix.UserInterface {
	partial class WbsSelectionControl {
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
			this.lblWbs = new System.Windows.Forms.Label();
			this.LookUp = new DevExpress.XtraEditors.LookUpEdit();
			this.SuspendLayout();
			// 
			// lblWbs
			// 
			this.lblWbs.AutoSize = true;
			this.lblWbs.Location = new System.Drawing.Point(3, 6);
			this.lblWbs.Name = "lblWbs";
			this.lblWbs.TabIndex = 0;
			this.lblWbs.Text = "WBS:";
			// 
			// LookUp
			// 
			this.LookUp.Location = new System.Drawing.Point(50, 3);
			this.LookUp.Name = "LookUp";
			this.LookUp.Size = new System.Drawing.Size(200, 20);
			this.LookUp.TabIndex = 1;
			// 
			// WbsSelectionControl
			// 
			this.Controls.Add(this.lblWbs);
			this.Controls.Add(this.LookUp);
			this.Name = "WbsSelectionControl";
			this.Size = new System.Drawing.Size(260, 28);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Label lblWbs;
		public DevExpress.XtraEditors.LookUpEdit LookUp;
	}
}
