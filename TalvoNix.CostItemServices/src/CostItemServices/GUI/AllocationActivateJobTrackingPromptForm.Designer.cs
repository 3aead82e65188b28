namespace TalvoNix.UserInterface {
	partial class AllocationActivateJobTrackingPromptForm {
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
			this.rbBreakAllocationLink = new System.Windows.Forms.RadioButton();
			this.rbUnallocate = new System.Windows.Forms.RadioButton();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblMessage
			// 
			this.lblMessage.Location = new System.Drawing.Point(12, 12);
			this.lblMessage.Name = "lblMessage";
			this.lblMessage.Size = new System.Drawing.Size(400, 32);
			this.lblMessage.TabIndex = 0;
			this.lblMessage.Text = "The job has allocated cost items. Allocations must end before the job can be tracked.";
			// 
			// rbBreakAllocationLink
			// 
			this.rbBreakAllocationLink.Location = new System.Drawing.Point(24, 50);
			this.rbBreakAllocationLink.Name = "rbBreakAllocationLink";
			this.rbBreakAllocationLink.Size = new System.Drawing.Size(388, 20);
			this.rbBreakAllocationLink.TabIndex = 1;
			this.rbBreakAllocationLink.Text = "Break the allocation links (keep the allocated costs)";
			this.rbBreakAllocationLink.Checked = true;
			this.rbBreakAllocationLink.TabStop = true;
			// 
			// rbUnallocate
			// 
			this.rbUnallocate.Location = new System.Drawing.Point(24, 74);
			this.rbUnallocate.Name = "rbUnallocate";
			this.rbUnallocate.Size = new System.Drawing.Size(388, 20);
			this.rbUnallocate.TabIndex = 2;
			this.rbUnallocate.Text = "Unallocate the cost items";
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(256, 105);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 3;
			this.btnOK.Text = "OK";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(337, 105);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 4;
			this.btnCancel.Text = "Cancel";
			// 
			// AllocationActivateJobTrackingPromptForm
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(424, 140);
			this.Controls.Add(this.lblMessage);
			this.Controls.Add(this.rbBreakAllocationLink);
			this.Controls.Add(this.rbUnallocate);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AllocationActivateJobTrackingPromptForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Activate Job Tracking";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Label lblMessage;
		private System.Windows.Forms.RadioButton rbBreakAllocationLink;
		private System.Windows.Forms.RadioButton rbUnallocate;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
	}
}
