namespace TalvoNix.UserInterface {
	partial class ExcelLinkForm {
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
			this.btnUpdateExcel = new System.Windows.Forms.Button();
			this.btnUpdateTalvoNix = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// btnUpdateExcel
			// 
			this.btnUpdateExcel.Location = new System.Drawing.Point(12, 12);
			this.btnUpdateExcel.Name = "btnUpdateExcel";
			this.btnUpdateExcel.Size = new System.Drawing.Size(150, 23);
			this.btnUpdateExcel.TabIndex = 0;
			this.btnUpdateExcel.Text = "Update Excel";
			// 
			// btnUpdateTalvoNix
			// 
			this.btnUpdateTalvoNix.Location = new System.Drawing.Point(168, 12);
			this.btnUpdateTalvoNix.Name = "btnUpdateTalvoNix";
			this.btnUpdateTalvoNix.Size = new System.Drawing.Size(150, 23);
			this.btnUpdateTalvoNix.TabIndex = 1;
			this.btnUpdateTalvoNix.Text = "Update TalvoNix";
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(324, 12);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Text = "Cancel";
			// 
			// ExcelLinkForm
			// 
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(411, 47);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Controls.Add(this.btnUpdateExcel);
			this.Controls.Add(this.btnUpdateTalvoNix);
			this.Controls.Add(this.btnCancel);
			this.Name = "ExcelLinkForm";
			this.Text = "Excel Link";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected System.Windows.Forms.Button btnUpdateExcel;
		protected System.Windows.Forms.Button btnUpdateTalvoNix;
		protected System.Windows.Forms.Button btnCancel;
	}
}
