namespace TalvoNix.UserInterface {
	partial class ProgressBarForm {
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
			this.pbarMainTask = new System.Windows.Forms.ProgressBar();
			this.pbarSubTask = new System.Windows.Forms.ProgressBar();
			this.SuspendLayout();
			// 
			// lblMessage
			// 
			this.lblMessage.Location = new System.Drawing.Point(12, 9);
			this.lblMessage.Name = "lblMessage";
			this.lblMessage.Size = new System.Drawing.Size(376, 26);
			this.lblMessage.TabIndex = 0;
			this.lblMessage.Text = "";
			// 
			// pbarMainTask
			// 
			this.pbarMainTask.Location = new System.Drawing.Point(12, 38);
			this.pbarMainTask.Name = "pbarMainTask";
			this.pbarMainTask.Size = new System.Drawing.Size(376, 20);
			this.pbarMainTask.TabIndex = 1;
			// 
			// pbarSubTask
			// 
			this.pbarSubTask.Location = new System.Drawing.Point(12, 64);
			this.pbarSubTask.Name = "pbarSubTask";
			this.pbarSubTask.Size = new System.Drawing.Size(376, 14);
			this.pbarSubTask.TabIndex = 2;
			// 
			// ProgressBarForm
			// 
			this.ClientSize = new System.Drawing.Size(400, 90);
			this.ControlBox = false;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.Controls.Add(this.lblMessage);
			this.Controls.Add(this.pbarMainTask);
			this.Controls.Add(this.pbarSubTask);
			this.Name = "ProgressBarForm";
			this.Text = "";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected System.Windows.Forms.Label lblMessage;
		protected System.Windows.Forms.ProgressBar pbarMainTask;
		protected System.Windows.Forms.ProgressBar pbarSubTask;
	}
}
