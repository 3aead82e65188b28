namespace TalvoNix.UserInterface {
	partial class JobSnapshotForm {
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
			this.txtJobCode = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.txtJobDescription = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.txtSnapshotComment = new System.Windows.Forms.TextBox();
			this.cbIncludeAttachments = new System.Windows.Forms.CheckBox();
			this.grpUserAccess = new System.Windows.Forms.GroupBox();
			this.rbJobAccess = new System.Windows.Forms.RadioButton();
			this.rbAllAccess = new System.Windows.Forms.RadioButton();
			this.rbSpecifyAccess = new System.Windows.Forms.RadioButton();
			this.lbUsers = new System.Windows.Forms.ListBox();
			this.btnAddUser = new System.Windows.Forms.Button();
			this.btnRemoveUser = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.mCaptionController = new TalvoNix.UserInterface.CaptionController(this.components);
			this.grpUserAccess.SuspendLayout();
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
			// txtJobCode
			// 
			this.txtJobCode.ReadOnly = true;
			this.txtJobCode.Location = new System.Drawing.Point(130, 12);
			this.txtJobCode.Name = "txtJobCode";
			this.txtJobCode.Size = new System.Drawing.Size(230, 20);
			this.txtJobCode.TabIndex = 1;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(12, 43);
			this.label2.Name = "label2";
			this.label2.TabIndex = 2;
			this.label2.Text = "Description:";
			// 
			// txtJobDescription
			// 
			this.txtJobDescription.ReadOnly = true;
			this.txtJobDescription.Location = new System.Drawing.Point(130, 40);
			this.txtJobDescription.Name = "txtJobDescription";
			this.txtJobDescription.Size = new System.Drawing.Size(230, 20);
			this.txtJobDescription.TabIndex = 3;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(12, 71);
			this.label3.Name = "label3";
			this.label3.TabIndex = 4;
			this.label3.Text = "Comment:";
			// 
			// txtSnapshotComment
			// 
			this.txtSnapshotComment.Multiline = true;
			this.txtSnapshotComment.Location = new System.Drawing.Point(130, 68);
			this.txtSnapshotComment.Name = "txtSnapshotComment";
			this.txtSnapshotComment.Size = new System.Drawing.Size(230, 48);
			this.txtSnapshotComment.TabIndex = 5;
			// 
			// cbIncludeAttachments
			// 
			this.cbIncludeAttachments.ThreeState = true;
			this.cbIncludeAttachments.Location = new System.Drawing.Point(130, 122);
			this.cbIncludeAttachments.Name = "cbIncludeAttachments";
			this.cbIncludeAttachments.Size = new System.Drawing.Size(230, 20);
			this.cbIncludeAttachments.TabIndex = 6;
			this.cbIncludeAttachments.Text = "Include attachments";
			// 
			// grpUserAccess
			// 
			this.grpUserAccess.Controls.Add(this.rbJobAccess);
			this.grpUserAccess.Controls.Add(this.rbAllAccess);
			this.grpUserAccess.Controls.Add(this.rbSpecifyAccess);
			this.grpUserAccess.Controls.Add(this.lbUsers);
			this.grpUserAccess.Controls.Add(this.btnAddUser);
			this.grpUserAccess.Controls.Add(this.btnRemoveUser);
			this.grpUserAccess.Location = new System.Drawing.Point(12, 148);
			this.grpUserAccess.Name = "grpUserAccess";
			this.grpUserAccess.Size = new System.Drawing.Size(348, 196);
			this.grpUserAccess.TabIndex = 7;
			this.grpUserAccess.Text = "Access";
			// 
			// rbJobAccess
			// 
			this.rbJobAccess.Location = new System.Drawing.Point(10, 18);
			this.rbJobAccess.Name = "rbJobAccess";
			this.rbJobAccess.Size = new System.Drawing.Size(320, 20);
			this.rbJobAccess.TabIndex = 8;
			this.rbJobAccess.Text = "Users who can open the job";
			// 
			// rbAllAccess
			// 
			this.rbAllAccess.Location = new System.Drawing.Point(10, 38);
			this.rbAllAccess.Name = "rbAllAccess";
			this.rbAllAccess.Size = new System.Drawing.Size(320, 20);
			this.rbAllAccess.TabIndex = 9;
			this.rbAllAccess.Text = "All users";
			// 
			// rbSpecifyAccess
			// 
			this.rbSpecifyAccess.Location = new System.Drawing.Point(10, 58);
			this.rbSpecifyAccess.Name = "rbSpecifyAccess";
			this.rbSpecifyAccess.Size = new System.Drawing.Size(320, 20);
			this.rbSpecifyAccess.TabIndex = 10;
			this.rbSpecifyAccess.Text = "These users:";
			// 
			// lbUsers
			// 
			this.lbUsers.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.lbUsers.Location = new System.Drawing.Point(28, 80);
			this.lbUsers.Name = "lbUsers";
			this.lbUsers.Size = new System.Drawing.Size(220, 108);
			this.lbUsers.TabIndex = 11;
			// 
			// btnAddUser
			// 
			this.btnAddUser.Location = new System.Drawing.Point(256, 80);
			this.btnAddUser.Name = "btnAddUser";
			this.btnAddUser.Size = new System.Drawing.Size(80, 23);
			this.btnAddUser.TabIndex = 12;
			this.btnAddUser.Text = "Add...";
			// 
			// btnRemoveUser
			// 
			this.btnRemoveUser.Location = new System.Drawing.Point(256, 109);
			this.btnRemoveUser.Name = "btnRemoveUser";
			this.btnRemoveUser.Size = new System.Drawing.Size(80, 23);
			this.btnRemoveUser.TabIndex = 13;
			this.btnRemoveUser.Text = "Remove";
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(204, 354);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 14;
			this.btnOK.Text = "OK";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(285, 354);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 15;
			this.btnCancel.Text = "Cancel";
			// 
			// mCaptionController
			// 
			this.mCaptionController.Form = this;
			// 
			// JobSnapshotForm
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(372, 389);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.Controls.Add(this.label1);
			this.Controls.Add(this.txtJobCode);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.txtJobDescription);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.txtSnapshotComment);
			this.Controls.Add(this.cbIncludeAttachments);
			this.Controls.Add(this.grpUserAccess);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.Name = "JobSnapshotForm";
			this.Text = "Snapshot";
			this.grpUserAccess.ResumeLayout(false);
			this.grpUserAccess.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Label label1;
		protected System.Windows.Forms.TextBox txtJobCode;
		private System.Windows.Forms.Label label2;
		protected System.Windows.Forms.TextBox txtJobDescription;
		private System.Windows.Forms.Label label3;
		protected System.Windows.Forms.TextBox txtSnapshotComment;
		protected System.Windows.Forms.CheckBox cbIncludeAttachments;
		protected System.Windows.Forms.GroupBox grpUserAccess;
		protected System.Windows.Forms.RadioButton rbJobAccess;
		protected System.Windows.Forms.RadioButton rbAllAccess;
		protected System.Windows.Forms.RadioButton rbSpecifyAccess;
		protected System.Windows.Forms.ListBox lbUsers;
		protected System.Windows.Forms.Button btnAddUser;
		protected System.Windows.Forms.Button btnRemoveUser;
		protected System.Windows.Forms.Button btnOK;
		protected System.Windows.Forms.Button btnCancel;
		protected TalvoNix.UserInterface.CaptionController mCaptionController;
	}
}
