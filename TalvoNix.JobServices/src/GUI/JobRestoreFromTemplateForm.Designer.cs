namespace TalvoNix.UserInterface {
	partial class JobRestoreFromTemplateForm {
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
			this.label1 = new System.Windows.Forms.Label();
			this.txtCode = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.txtDescription = new System.Windows.Forms.TextBox();
			this.chkCopyQuoteRelated = new System.Windows.Forms.CheckBox();
			this.chkAutoIncludeJobToConnectedAnalytics = new System.Windows.Forms.CheckBox();
			this.btnOk = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.mCaptionController = new TalvoNix.UserInterface.CaptionController(this.components);
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 15);
			this.label1.Name = "label1";
			this.label1.TabIndex = 0;
			this.label1.Text = "Job code:";
			// 
			// txtCode
			// 
			this.txtCode.Location = new System.Drawing.Point(130, 12);
			this.txtCode.Name = "txtCode";
			this.txtCode.Size = new System.Drawing.Size(230, 20);
			this.txtCode.TabIndex = 1;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(12, 43);
			this.label2.Name = "label2";
			this.label2.TabIndex = 2;
			this.label2.Text = "Description:";
			// 
			// txtDescription
			// 
			this.txtDescription.Location = new System.Drawing.Point(130, 40);
			this.txtDescription.Name = "txtDescription";
			this.txtDescription.Size = new System.Drawing.Size(230, 20);
			this.txtDescription.TabIndex = 3;
			// 
			// chkCopyQuoteRelated
			// 
			this.chkCopyQuoteRelated.Location = new System.Drawing.Point(130, 66);
			this.chkCopyQuoteRelated.Name = "chkCopyQuoteRelated";
			this.chkCopyQuoteRelated.Size = new System.Drawing.Size(230, 20);
			this.chkCopyQuoteRelated.TabIndex = 4;
			this.chkCopyQuoteRelated.Text = "Copy quote related data";
			// 
			// chkAutoIncludeJobToConnectedAnalytics
			// 
			this.chkAutoIncludeJobToConnectedAnalytics.Location = new System.Drawing.Point(12, 86);
			this.chkAutoIncludeJobToConnectedAnalytics.Name = "chkAutoIncludeJobToConnectedAnalytics";
			this.chkAutoIncludeJobToConnectedAnalytics.Size = new System.Drawing.Size(348, 20);
			this.chkAutoIncludeJobToConnectedAnalytics.TabIndex = 5;
			this.chkAutoIncludeJobToConnectedAnalytics.Text = "Include the job in connected analytics";
			// 
			// btnOk
			// 
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOk.Location = new System.Drawing.Point(204, 116);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(75, 23);
			this.btnOk.TabIndex = 6;
			this.btnOk.Text = "OK";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(285, 116);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 7;
			this.btnCancel.Text = "Cancel";
			// 
			// mCaptionController
			// 
			this.mCaptionController.Form = this;
			// 
			// JobRestoreFromTemplateForm
			// 
			this.AcceptButton = this.btnOk;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(372, 151);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.Controls.Add(this.label1);
			this.Controls.Add(this.txtCode);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.txtDescription);
			this.Controls.Add(this.chkCopyQuoteRelated);
			this.Controls.Add(this.chkAutoIncludeJobToConnectedAnalytics);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.btnCancel);
			this.Name = "JobRestoreFromTemplateForm";
			this.Text = "New Job from Template";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Label label1;
		protected System.Windows.Forms.TextBox txtCode;
		private System.Windows.Forms.Label label2;
		protected System.Windows.Forms.TextBox txtDescription;
		protected System.Windows.Forms.CheckBox chkCopyQuoteRelated;
		protected System.Windows.Forms.CheckBox chkAutoIncludeJobToConnectedAnalytics;
		protected System.Windows.Forms.Button btnOk;
		protected System.Windows.Forms.Button btnCancel;
		protected TalvoNix.UserInterface.CaptionController mCaptionController;
	}
}
