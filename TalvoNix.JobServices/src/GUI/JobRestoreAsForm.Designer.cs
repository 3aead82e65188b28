namespace TalvoNix.UserInterface {
	partial class JobRestoreAsForm {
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
			this.lblCode = new System.Windows.Forms.Label();
			this.txtCode = new System.Windows.Forms.TextBox();
			this.chkCopyCostDetails = new System.Windows.Forms.CheckBox();
			this.chkCopyPBSChangesLog = new System.Windows.Forms.CheckBox();
			this.chkCopyQuoteRelated = new System.Windows.Forms.CheckBox();
			this.chkAutoIncludeJobToConnectedAnalytics = new System.Windows.Forms.CheckBox();
			this.linkLabelJobPath = new System.Windows.Forms.LinkLabel();
			this.btnOk = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.txtCustomPath = new System.Windows.Forms.TextBox();
			this.btnBrowse = new System.Windows.Forms.Button();
			this.mCaptionController = new TalvoNix.UserInterface.CaptionController(this.components);
			this.SuspendLayout();
			// 
			// lblCode
			// 
			this.lblCode.AutoSize = true;
			this.lblCode.Location = new System.Drawing.Point(12, 15);
			this.lblCode.Name = "lblCode";
			this.lblCode.TabIndex = 0;
			this.lblCode.Text = "Job code:";
			// 
			// txtCode
			// 
			this.txtCode.Location = new System.Drawing.Point(130, 12);
			this.txtCode.Name = "txtCode";
			this.txtCode.Size = new System.Drawing.Size(230, 20);
			this.txtCode.TabIndex = 1;
			// 
			// chkCopyCostDetails
			// 
			this.chkCopyCostDetails.Location = new System.Drawing.Point(130, 38);
			this.chkCopyCostDetails.Name = "chkCopyCostDetails";
			this.chkCopyCostDetails.Size = new System.Drawing.Size(230, 20);
			this.chkCopyCostDetails.TabIndex = 2;
			this.chkCopyCostDetails.Text = "Copy cost details";
			// 
			// chkCopyPBSChangesLog
			// 
			this.chkCopyPBSChangesLog.Location = new System.Drawing.Point(130, 58);
			this.chkCopyPBSChangesLog.Name = "chkCopyPBSChangesLog";
			this.chkCopyPBSChangesLog.Size = new System.Drawing.Size(230, 20);
			this.chkCopyPBSChangesLog.TabIndex = 3;
			this.chkCopyPBSChangesLog.Text = "Copy PBS changes log";
			// 
			// chkCopyQuoteRelated
			// 
			this.chkCopyQuoteRelated.Location = new System.Drawing.Point(130, 78);
			this.chkCopyQuoteRelated.Name = "chkCopyQuoteRelated";
			this.chkCopyQuoteRelated.Size = new System.Drawing.Size(230, 20);
			this.chkCopyQuoteRelated.TabIndex = 4;
			this.chkCopyQuoteRelated.Text = "Copy quote related data";
			// 
			// chkAutoIncludeJobToConnectedAnalytics
			// 
			this.chkAutoIncludeJobToConnectedAnalytics.Location = new System.Drawing.Point(12, 98);
			this.chkAutoIncludeJobToConnectedAnalytics.Name = "chkAutoIncludeJobToConnectedAnalytics";
			this.chkAutoIncludeJobToConnectedAnalytics.Size = new System.Drawing.Size(348, 20);
			this.chkAutoIncludeJobToConnectedAnalytics.TabIndex = 5;
			this.chkAutoIncludeJobToConnectedAnalytics.Text = "Include the job in connected analytics";
			// 
			// linkLabelJobPath
			// 
			this.linkLabelJobPath.AutoSize = true;
			this.linkLabelJobPath.Location = new System.Drawing.Point(12, 124);
			this.linkLabelJobPath.Name = "linkLabelJobPath";
			this.linkLabelJobPath.Size = new System.Drawing.Size(200, 13);
			this.linkLabelJobPath.TabIndex = 6;
			// 
			// btnOk
			// 
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOk.Location = new System.Drawing.Point(204, 124);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(75, 23);
			this.btnOk.TabIndex = 7;
			this.btnOk.Text = "OK";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(285, 124);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 8;
			this.btnCancel.Text = "Cancel";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 178);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(90, 13);
			this.label1.TabIndex = 9;
			this.label1.Text = "Auto-archive path:";
			// 
			// txtCustomPath
			// 
			this.txtCustomPath.Location = new System.Drawing.Point(120, 175);
			this.txtCustomPath.Name = "txtCustomPath";
			this.txtCustomPath.Size = new System.Drawing.Size(210, 20);
			this.txtCustomPath.TabIndex = 10;
			// 
			// btnBrowse
			// 
			this.btnBrowse.Location = new System.Drawing.Point(335, 174);
			this.btnBrowse.Name = "btnBrowse";
			this.btnBrowse.Size = new System.Drawing.Size(25, 22);
			this.btnBrowse.TabIndex = 11;
			this.btnBrowse.Text = "...";
			// 
			// mCaptionController
			// 
			this.mCaptionController.Form = this;
			// 
			// JobRestoreAsForm
			// 
			this.AcceptButton = this.btnOk;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(372, 205);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.Controls.Add(this.lblCode);
			this.Controls.Add(this.txtCode);
			this.Controls.Add(this.chkCopyCostDetails);
			this.Controls.Add(this.chkCopyPBSChangesLog);
			this.Controls.Add(this.chkCopyQuoteRelated);
			this.Controls.Add(this.chkAutoIncludeJobToConnectedAnalytics);
			this.Controls.Add(this.linkLabelJobPath);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.txtCustomPath);
			this.Controls.Add(this.btnBrowse);
			this.Name = "JobRestoreAsForm";
			this.Text = "Restore As";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected System.Windows.Forms.Label lblCode;
		protected System.Windows.Forms.TextBox txtCode;
		protected System.Windows.Forms.CheckBox chkCopyCostDetails;
		protected System.Windows.Forms.CheckBox chkCopyPBSChangesLog;
		protected System.Windows.Forms.CheckBox chkCopyQuoteRelated;
		protected System.Windows.Forms.CheckBox chkAutoIncludeJobToConnectedAnalytics;
		protected System.Windows.Forms.LinkLabel linkLabelJobPath;
		protected System.Windows.Forms.Button btnOk;
		protected System.Windows.Forms.Button btnCancel;
		protected System.Windows.Forms.Label label1;
		protected System.Windows.Forms.TextBox txtCustomPath;
		protected System.Windows.Forms.Button btnBrowse;
		protected TalvoNix.UserInterface.CaptionController mCaptionController;
	}
}
