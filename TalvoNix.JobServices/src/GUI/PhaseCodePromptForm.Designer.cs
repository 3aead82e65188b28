namespace TalvoNix.UserInterface {
	partial class PhaseCodePromptForm {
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
			this.rbLast = new System.Windows.Forms.RadioButton();
			this.txtLastPhaseCode = new System.Windows.Forms.TextBox();
			this.rbRegenerate = new System.Windows.Forms.RadioButton();
			this.txtStartingPhaseCode = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// rbLast
			// 
			this.rbLast.Location = new System.Drawing.Point(12, 12);
			this.rbLast.Name = "rbLast";
			this.rbLast.Size = new System.Drawing.Size(200, 20);
			this.rbLast.TabIndex = 0;
			this.rbLast.Text = "Keep the phase codes; last code:";
			// 
			// txtLastPhaseCode
			// 
			this.txtLastPhaseCode.Location = new System.Drawing.Point(230, 12);
			this.txtLastPhaseCode.Name = "txtLastPhaseCode";
			this.txtLastPhaseCode.Size = new System.Drawing.Size(130, 20);
			this.txtLastPhaseCode.TabIndex = 1;
			// 
			// rbRegenerate
			// 
			this.rbRegenerate.Location = new System.Drawing.Point(12, 40);
			this.rbRegenerate.Name = "rbRegenerate";
			this.rbRegenerate.Size = new System.Drawing.Size(200, 20);
			this.rbRegenerate.TabIndex = 2;
			this.rbRegenerate.Text = "Regenerate the phase codes from:";
			// 
			// txtStartingPhaseCode
			// 
			this.txtStartingPhaseCode.Location = new System.Drawing.Point(230, 40);
			this.txtStartingPhaseCode.Name = "txtStartingPhaseCode";
			this.txtStartingPhaseCode.Size = new System.Drawing.Size(130, 20);
			this.txtStartingPhaseCode.TabIndex = 3;
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(204, 75);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 4;
			this.btnOK.Text = "OK";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(285, 75);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 5;
			this.btnCancel.Text = "Cancel";
			// 
			// PhaseCodePromptForm
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(372, 110);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.Controls.Add(this.rbLast);
			this.Controls.Add(this.txtLastPhaseCode);
			this.Controls.Add(this.rbRegenerate);
			this.Controls.Add(this.txtStartingPhaseCode);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.Name = "PhaseCodePromptForm";
			this.Text = "Phase Codes";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected System.Windows.Forms.RadioButton rbLast;
		protected System.Windows.Forms.TextBox txtLastPhaseCode;
		protected System.Windows.Forms.RadioButton rbRegenerate;
		protected System.Windows.Forms.TextBox txtStartingPhaseCode;
		protected System.Windows.Forms.Button btnOK;
		protected System.Windows.Forms.Button btnCancel;
	}
}
