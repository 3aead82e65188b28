namespace TalvoNix.UserInterface {
	partial class ResourceUtilizationRegisterForm {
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
			this.gridResources = new TalvoNix.UserInterface.GridControlEx();
			this.mCaptionController = new TalvoNix.UserInterface.CaptionController(this.components);
			this.mDpController = this.DecimalPrecisionController;
			this.SuspendLayout();
			// 
			// gridResources
			// 
			this.gridResources.Location = new System.Drawing.Point(12, 12);
			this.gridResources.Name = "gridResources";
			this.gridResources.Size = new System.Drawing.Size(576, 200);
			this.gridResources.TabIndex = 0;
			// 
			// mCaptionController
			// 
			this.mCaptionController.Form = this;
			// 
			// ResourceUtilizationRegisterForm
			// 
			this.ClientSize = new System.Drawing.Size(600, 230);
			this.Controls.Add(this.gridResources);
			this.Name = "ResourceUtilizationRegisterForm";
			this.Text = "Resource utilization register";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected TalvoNix.UserInterface.GridControlEx gridResources;
		protected TalvoNix.UserInterface.CaptionController mCaptionController;
		protected TalvoNix.UserInterface.DecimalPrecisionController mDpController;
	}
}
