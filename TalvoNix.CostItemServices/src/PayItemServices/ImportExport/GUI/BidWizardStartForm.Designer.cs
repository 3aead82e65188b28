namespace TalvoNix.UserInterface {
	partial class BidWizardStartForm {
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
			this.btnBrowse = new System.Windows.Forms.Button();
			this.chkAutoIncludeJobToConnectedAnalytics = new System.Windows.Forms.CheckBox();
			this.linkLabelJobPath = new System.Windows.Forms.LinkLabel();
			this.lkupDestinationJob = new DevExpress.XtraEditors.LookUpEdit();
			this.optExistingJob = new System.Windows.Forms.RadioButton();
			this.optNewJob = new System.Windows.Forms.RadioButton();
			this.txtCustomPath = new System.Windows.Forms.TextBox();
			this.txtDescription = new System.Windows.Forms.TextBox();
			this.txtJobCode = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// chkAutoIncludeJobToConnectedAnalytics
			// 
			this.chkAutoIncludeJobToConnectedAnalytics.Location = new System.Drawing.Point(12, 52);
			this.chkAutoIncludeJobToConnectedAnalytics.Name = "chkAutoIncludeJobToConnectedAnalytics";
			this.chkAutoIncludeJobToConnectedAnalytics.Size = new System.Drawing.Size(188, 20);
			this.chkAutoIncludeJobToConnectedAnalytics.TabIndex = 0;
			this.chkAutoIncludeJobToConnectedAnalytics.Text = "Auto Include Job To Connected Analytics";
			// 
			// linkLabelJobPath
			// 
			this.linkLabelJobPath.Location = new System.Drawing.Point(12, 78);
			this.linkLabelJobPath.Name = "linkLabelJobPath";
			this.linkLabelJobPath.AutoSize = true;
			this.linkLabelJobPath.TabIndex = 1;
			this.linkLabelJobPath.Text = "Label Job Path";
			// 
			// lkupDestinationJob
			// 
			this.lkupDestinationJob.Location = new System.Drawing.Point(12, 104);
			this.lkupDestinationJob.Name = "lkupDestinationJob";
			this.lkupDestinationJob.Size = new System.Drawing.Size(188, 20);
			this.lkupDestinationJob.TabIndex = 2;
			// 
			// optExistingJob
			// 
			this.optExistingJob.Location = new System.Drawing.Point(12, 130);
			this.optExistingJob.Name = "optExistingJob";
			this.optExistingJob.Size = new System.Drawing.Size(188, 20);
			this.optExistingJob.TabIndex = 3;
			this.optExistingJob.Text = "Existing Job";
			// 
			// optNewJob
			// 
			this.optNewJob.Location = new System.Drawing.Point(12, 156);
			this.optNewJob.Name = "optNewJob";
			this.optNewJob.Size = new System.Drawing.Size(188, 20);
			this.optNewJob.TabIndex = 4;
			this.optNewJob.Text = "New Job";
			// 
			// txtCustomPath
			// 
			this.txtCustomPath.Location = new System.Drawing.Point(12, 182);
			this.txtCustomPath.Name = "txtCustomPath";
			this.txtCustomPath.Size = new System.Drawing.Size(188, 20);
			this.txtCustomPath.TabIndex = 5;
			// 
			// txtDescription
			// 
			this.txtDescription.Location = new System.Drawing.Point(12, 208);
			this.txtDescription.Name = "txtDescription";
			this.txtDescription.Size = new System.Drawing.Size(188, 20);
			this.txtDescription.TabIndex = 6;
			// 
			// txtJobCode
			// 
			this.txtJobCode.Location = new System.Drawing.Point(12, 234);
			this.txtJobCode.Name = "txtJobCode";
			this.txtJobCode.Size = new System.Drawing.Size(188, 20);
			this.txtJobCode.TabIndex = 7;
			// 
			// btnBrowse
			// 
			this.btnBrowse.Location = new System.Drawing.Point(507, 266);
			this.btnBrowse.Name = "btnBrowse";
			this.btnBrowse.Size = new System.Drawing.Size(75, 23);
			this.btnBrowse.TabIndex = 8;
			this.btnBrowse.Text = "Browse";
			// 
			// BidWizardStartForm
			// 
			this.ClientSize = new System.Drawing.Size(600, 352);
			this.Controls.Add(this.chkAutoIncludeJobToConnectedAnalytics);
			this.Controls.Add(this.linkLabelJobPath);
			this.Controls.Add(this.lkupDestinationJob);
			this.Controls.Add(this.optExistingJob);
			this.Controls.Add(this.optNewJob);
			this.Controls.Add(this.txtCustomPath);
			this.Controls.Add(this.txtDescription);
			this.Controls.Add(this.txtJobCode);
			this.Controls.Add(this.btnBrowse);
			this.Name = "BidWizardStartForm";
			this.Text = "Bid wizard start";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected System.Windows.Forms.Button btnBrowse;
		protected System.Windows.Forms.CheckBox chkAutoIncludeJobToConnectedAnalytics;
		protected System.Windows.Forms.LinkLabel linkLabelJobPath;
		protected DevExpress.XtraEditors.LookUpEdit lkupDestinationJob;
		protected System.Windows.Forms.RadioButton optExistingJob;
		protected System.Windows.Forms.RadioButton optNewJob;
		protected System.Windows.Forms.TextBox txtCustomPath;
		protected System.Windows.Forms.TextBox txtDescription;
		protected System.Windows.Forms.TextBox txtJobCode;
	}
}
