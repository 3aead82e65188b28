namespace TalvoNix.UserInterface {
	partial class JobRecordForm {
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
			this.label1 = new System.Windows.Forms.Label();
			this.txtCode = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.txtDescription = new System.Windows.Forms.TextBox();
			this.chkAutoIncludeJobToConnectedAnalytics = new System.Windows.Forms.CheckBox();
			this.linkLabelJobPath = new System.Windows.Forms.LinkLabel();
			this.btnOk = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.lblPath = new System.Windows.Forms.Label();
			this.txtCustomPath = new System.Windows.Forms.TextBox();
			this.btnBrowse = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 15);
			this.label1.Name = "label1";
			this.label1.TabIndex = 0;
			this.label1.Text = "Code:";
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
			this.txtDescription.Multiline = true;
			this.txtDescription.Location = new System.Drawing.Point(130, 40);
			this.txtDescription.Name = "txtDescription";
			this.txtDescription.Size = new System.Drawing.Size(230, 34);
			this.txtDescription.TabIndex = 3;
			// 
			// chkAutoIncludeJobToConnectedAnalytics
			// 
			this.chkAutoIncludeJobToConnectedAnalytics.Location = new System.Drawing.Point(12, 80);
			this.chkAutoIncludeJobToConnectedAnalytics.Name = "chkAutoIncludeJobToConnectedAnalytics";
			this.chkAutoIncludeJobToConnectedAnalytics.Size = new System.Drawing.Size(348, 20);
			this.chkAutoIncludeJobToConnectedAnalytics.TabIndex = 4;
			this.chkAutoIncludeJobToConnectedAnalytics.Text = "Include the job in connected analytics";
			// 
			// linkLabelJobPath
			// 
			this.linkLabelJobPath.AutoSize = true;
			this.linkLabelJobPath.Location = new System.Drawing.Point(12, 108);
			this.linkLabelJobPath.Name = "linkLabelJobPath";
			this.linkLabelJobPath.Size = new System.Drawing.Size(200, 13);
			this.linkLabelJobPath.TabIndex = 5;
			// 
			// btnOk
			// 
			this.btnOk.Location = new System.Drawing.Point(204, 128);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(75, 23);
			this.btnOk.TabIndex = 6;
			this.btnOk.Text = "OK";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(285, 128);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 7;
			this.btnCancel.Text = "Cancel";
			// 
			// lblPath
			// 
			this.lblPath.AutoSize = true;
			this.lblPath.Location = new System.Drawing.Point(12, 178);
			this.lblPath.Name = "lblPath";
			this.lblPath.Size = new System.Drawing.Size(90, 13);
			this.lblPath.TabIndex = 8;
			this.lblPath.Text = "Auto-archive path:";
			// 
			// txtCustomPath
			// 
			this.txtCustomPath.Location = new System.Drawing.Point(120, 175);
			this.txtCustomPath.Name = "txtCustomPath";
			this.txtCustomPath.Size = new System.Drawing.Size(210, 20);
			this.txtCustomPath.TabIndex = 9;
			// 
			// btnBrowse
			// 
			this.btnBrowse.Location = new System.Drawing.Point(335, 174);
			this.btnBrowse.Name = "btnBrowse";
			this.btnBrowse.Size = new System.Drawing.Size(25, 22);
			this.btnBrowse.TabIndex = 10;
			this.btnBrowse.Text = "...";
			// 
			// JobRecordForm
			// 
			this.AcceptButton = this.btnOk;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(372, 205);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.Controls.Add(this.label1);
			this.Controls.Add(this.txtCode);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.txtDescription);
			this.Controls.Add(this.chkAutoIncludeJobToConnectedAnalytics);
			this.Controls.Add(this.linkLabelJobPath);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.lblPath);
			this.Controls.Add(this.txtCustomPath);
			this.Controls.Add(this.btnBrowse);
			this.Name = "JobRecordForm";
			this.Text = "New Job";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Label label1;
		protected System.Windows.Forms.TextBox txtCode;
		private System.Windows.Forms.Label label2;
		protected System.Windows.Forms.TextBox txtDescription;
		protected System.Windows.Forms.CheckBox chkAutoIncludeJobToConnectedAnalytics;
		protected System.Windows.Forms.LinkLabel linkLabelJobPath;
		protected System.Windows.Forms.Button btnOk;
		protected System.Windows.Forms.Button btnCancel;
		protected System.Windows.Forms.Label lblPath;
		protected System.Windows.Forms.TextBox txtCustomPath;
		protected System.Windows.Forms.Button btnBrowse;
	}
}
