namespace TalvoNix.UserInterface {
	partial class AddCutLogRegisterForm {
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
			this.components = new System.ComponentModel.Container();
			this.gridAddCutLogs = new TalvoNix.UserInterface.GridControlEx();
			this.SuspendLayout();
			// 
			// gridAddCutLogs
			// 
			this.gridAddCutLogs.Location = new System.Drawing.Point(12, 12);
			this.gridAddCutLogs.Name = "gridAddCutLogs";
			this.gridAddCutLogs.Size = new System.Drawing.Size(576, 200);
			this.gridAddCutLogs.TabIndex = 0;
			// 
			// AddCutLogRegisterForm
			// 
			this.ClientSize = new System.Drawing.Size(600, 230);
			this.Controls.Add(this.gridAddCutLogs);
			this.Name = "AddCutLogRegisterForm";
			this.Text = "Add cut log register";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected TalvoNix.UserInterface.GridControlEx gridAddCutLogs;
	}
}
