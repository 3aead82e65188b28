namespace TalvoNix.UserInterface {
	partial class CostItemScheduleConfirmationForm {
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
			this.lblQuestion = new System.Windows.Forms.Label();
			this.rbScheduleSelected = new System.Windows.Forms.RadioButton();
			this.rbScheduleAtLevel = new System.Windows.Forms.RadioButton();
			this.numLevel = new System.Windows.Forms.NumericUpDown();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.numLevel)).BeginInit();
			this.SuspendLayout();
			// 
			// lblQuestion
			// 
			this.lblQuestion.Location = new System.Drawing.Point(12, 12);
			this.lblQuestion.Name = "lblQuestion";
			this.lblQuestion.Size = new System.Drawing.Size(360, 20);
			this.lblQuestion.TabIndex = 0;
			this.lblQuestion.Text = "How are the selected cost items scheduled?";
			// 
			// rbScheduleSelected
			// 
			this.rbScheduleSelected.Location = new System.Drawing.Point(24, 38);
			this.rbScheduleSelected.Name = "rbScheduleSelected";
			this.rbScheduleSelected.Size = new System.Drawing.Size(348, 20);
			this.rbScheduleSelected.TabIndex = 1;
			this.rbScheduleSelected.Text = "Schedule each selected cost item";
			this.rbScheduleSelected.Checked = true;
			this.rbScheduleSelected.TabStop = true;
			// 
			// rbScheduleAtLevel
			// 
			this.rbScheduleAtLevel.Location = new System.Drawing.Point(24, 64);
			this.rbScheduleAtLevel.Name = "rbScheduleAtLevel";
			this.rbScheduleAtLevel.Size = new System.Drawing.Size(220, 20);
			this.rbScheduleAtLevel.TabIndex = 2;
			this.rbScheduleAtLevel.Text = "Roll the schedule up at level:";
			// 
			// numLevel
			// 
			this.numLevel.Location = new System.Drawing.Point(250, 64);
			this.numLevel.Name = "numLevel";
			this.numLevel.Size = new System.Drawing.Size(60, 20);
			this.numLevel.TabIndex = 3;
			this.numLevel.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			this.numLevel.Maximum = new decimal(new int[] { 99, 0, 0, 0 });
			this.numLevel.Value = new decimal(new int[] { 1, 0, 0, 0 });
			this.numLevel.Enabled = false;
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(216, 105);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 4;
			this.btnOK.Text = "OK";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(297, 105);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 5;
			this.btnCancel.Text = "Cancel";
			// 
			// CostItemScheduleConfirmationForm
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(384, 140);
			this.Controls.Add(this.lblQuestion);
			this.Controls.Add(this.rbScheduleSelected);
			this.Controls.Add(this.rbScheduleAtLevel);
			this.Controls.Add(this.numLevel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CostItemScheduleConfirmationForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Schedule Cost Items";
			((System.ComponentModel.ISupportInitialize)(this.numLevel)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Label lblQuestion;
		private System.Windows.Forms.RadioButton rbScheduleSelected;
		private System.Windows.Forms.RadioButton rbScheduleAtLevel;
		private System.Windows.Forms.NumericUpDown numLevel;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
	}
}
