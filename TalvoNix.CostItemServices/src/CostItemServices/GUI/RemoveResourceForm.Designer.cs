namespace TalvoNix.UserInterface {
	partial class RemoveResourceForm {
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
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOk = new System.Windows.Forms.Button();
			this.cbKeepAssemblyMembers = new System.Windows.Forms.CheckBox();
			this.lkupOriginal = new DevExpress.XtraEditors.LookUpEdit();
			this.rbRemoveAll = new System.Windows.Forms.RadioButton();
			this.SuspendLayout();
			// 
			// cbKeepAssemblyMembers
			// 
			this.cbKeepAssemblyMembers.Location = new System.Drawing.Point(12, 12);
			this.cbKeepAssemblyMembers.Name = "cbKeepAssemblyMembers";
			this.cbKeepAssemblyMembers.Size = new System.Drawing.Size(188, 20);
			this.cbKeepAssemblyMembers.TabIndex = 0;
			this.cbKeepAssemblyMembers.Text = "Keep Assembly Members";
			// 
			// lkupOriginal
			// 
			this.lkupOriginal.Location = new System.Drawing.Point(12, 38);
			this.lkupOriginal.Name = "lkupOriginal";
			this.lkupOriginal.Size = new System.Drawing.Size(188, 20);
			this.lkupOriginal.TabIndex = 1;
			// 
			// rbRemoveAll
			// 
			this.rbRemoveAll.Location = new System.Drawing.Point(12, 64);
			this.rbRemoveAll.Name = "rbRemoveAll";
			this.rbRemoveAll.Size = new System.Drawing.Size(188, 20);
			this.rbRemoveAll.TabIndex = 2;
			this.rbRemoveAll.Text = "Remove All";
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(426, 96);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			// 
			// btnOk
			// 
			this.btnOk.Location = new System.Drawing.Point(507, 96);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(75, 23);
			this.btnOk.TabIndex = 4;
			this.btnOk.Text = "OK";
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			// 
			// RemoveResourceForm
			// 
			this.AcceptButton = this.btnOk;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(600, 142);
			this.Controls.Add(this.cbKeepAssemblyMembers);
			this.Controls.Add(this.lkupOriginal);
			this.Controls.Add(this.rbRemoveAll);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOk);
			this.Name = "RemoveResourceForm";
			this.Text = "Remove resource";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected System.Windows.Forms.Button btnCancel;
		protected System.Windows.Forms.Button btnOk;
		protected System.Windows.Forms.CheckBox cbKeepAssemblyMembers;
		protected DevExpress.XtraEditors.LookUpEdit lkupOriginal;
		protected System.Windows.Forms.RadioButton rbRemoveAll;
	}
}
