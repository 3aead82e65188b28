namespace TalvoNix.JobProgressServices.GUI
{
	partial class CostItemTrackingRecordDialog
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.lblQuantityComplete = new System.Windows.Forms.Label();
			this.txtQuantityComplete = new System.Windows.Forms.TextBox();
			this.lblQuantityRemaining = new System.Windows.Forms.Label();
			this.txtQuantityRemaining = new System.Windows.Forms.TextBox();
			this.lblManHoursComplete = new System.Windows.Forms.Label();
			this.txtManHoursComplete = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblQuantityComplete
			// 
			this.lblQuantityComplete.AutoSize = true;
			this.lblQuantityComplete.Location = new System.Drawing.Point(12, 15);
			this.lblQuantityComplete.Name = "lblQuantityComplete";
			this.lblQuantityComplete.Text = "Quantity Complete:";
			// 
			// txtQuantityComplete
			// 
			this.txtQuantityComplete.Location = new System.Drawing.Point(130, 12);
			this.txtQuantityComplete.Name = "txtQuantityComplete";
			this.txtQuantityComplete.Size = new System.Drawing.Size(110, 20);
			this.txtQuantityComplete.TabIndex = 0;
			// 
			// lblQuantityRemaining
			// 
			this.lblQuantityRemaining.AutoSize = true;
			this.lblQuantityRemaining.Location = new System.Drawing.Point(12, 41);
			this.lblQuantityRemaining.Name = "lblQuantityRemaining";
			this.lblQuantityRemaining.Text = "Quantity Remaining:";
			// 
			// txtQuantityRemaining
			// 
			this.txtQuantityRemaining.Location = new System.Drawing.Point(130, 38);
			this.txtQuantityRemaining.Name = "txtQuantityRemaining";
			this.txtQuantityRemaining.Size = new System.Drawing.Size(110, 20);
			this.txtQuantityRemaining.TabIndex = 1;
			// 
			// lblManHoursComplete
			// 
			this.lblManHoursComplete.AutoSize = true;
			this.lblManHoursComplete.Location = new System.Drawing.Point(12, 67);
			this.lblManHoursComplete.Name = "lblManHoursComplete";
			this.lblManHoursComplete.Text = "Man Hours Complete:";
			// 
			// txtManHoursComplete
			// 
			this.txtManHoursComplete.Location = new System.Drawing.Point(130, 64);
			this.txtManHoursComplete.Name = "txtManHoursComplete";
			this.txtManHoursComplete.Size = new System.Drawing.Size(110, 20);
			this.txtManHoursComplete.TabIndex = 2;
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(84, 100);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 3;
			this.btnOK.Text = "OK";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(165, 100);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 4;
			this.btnCancel.Text = "Cancel";
			// 
			// CostItemTrackingRecordDialog
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(252, 135);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.Controls.Add(this.lblQuantityComplete);
			this.Controls.Add(this.txtQuantityComplete);
			this.Controls.Add(this.lblQuantityRemaining);
			this.Controls.Add(this.txtQuantityRemaining);
			this.Controls.Add(this.lblManHoursComplete);
			this.Controls.Add(this.txtManHoursComplete);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.Name = "CostItemTrackingRecordDialog";
			this.Text = "Job Tracking Record";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.Label lblQuantityComplete;
		protected System.Windows.Forms.TextBox txtQuantityComplete;
		private System.Windows.Forms.Label lblQuantityRemaining;
		protected System.Windows.Forms.TextBox txtQuantityRemaining;
		private System.Windows.Forms.Label lblManHoursComplete;
		protected System.Windows.Forms.TextBox txtManHoursComplete;
		protected System.Windows.Forms.Button btnOK;
		protected System.Windows.Forms.Button btnCancel;
	}
}
