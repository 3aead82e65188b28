namespace TalvoNix.UserInterface {
	partial class ResourceEmploymentRegisterForm {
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
			this.gridResourceEmployments = new TalvoNix.UserInterface.GridControlEx();
			this.mDpController = this.DecimalPrecisionController;
			this.SuspendLayout();
			// 
			// gridResourceEmployments
			// 
			this.gridResourceEmployments.Location = new System.Drawing.Point(12, 12);
			this.gridResourceEmployments.Name = "gridResourceEmployments";
			this.gridResourceEmployments.Size = new System.Drawing.Size(576, 200);
			this.gridResourceEmployments.TabIndex = 0;
			// 
			// ResourceEmploymentRegisterForm
			// 
			this.ClientSize = new System.Drawing.Size(600, 230);
			this.Controls.Add(this.gridResourceEmployments);
			this.Name = "ResourceEmploymentRegisterForm";
			this.Text = "Resource employment register";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected TalvoNix.UserInterface.GridControlEx gridResourceEmployments;
		protected TalvoNix.UserInterface.DecimalPrecisionController mDpController;
	}
}
