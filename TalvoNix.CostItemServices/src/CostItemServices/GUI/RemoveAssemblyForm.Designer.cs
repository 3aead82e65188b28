namespace TalvoNix.UserInterface {
	partial class RemoveAssemblyForm {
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
			this.lkupOriginal = new DevExpress.XtraEditors.LookUpEdit();
			this.rbRemoveAll = new System.Windows.Forms.RadioButton();
			this.SuspendLayout();
			// 
			// lkupOriginal
			// 
			this.lkupOriginal.Location = new System.Drawing.Point(12, 12);
			this.lkupOriginal.Name = "lkupOriginal";
			this.lkupOriginal.Size = new System.Drawing.Size(188, 20);
			this.lkupOriginal.TabIndex = 0;
			// 
			// rbRemoveAll
			// 
			this.rbRemoveAll.Location = new System.Drawing.Point(12, 38);
			this.rbRemoveAll.Name = "rbRemoveAll";
			this.rbRemoveAll.Size = new System.Drawing.Size(188, 20);
			this.rbRemoveAll.TabIndex = 1;
			this.rbRemoveAll.Text = "Remove All";
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(426, 70);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			// 
			// btnOk
			// 
			this.btnOk.Location = new System.Drawing.Point(507, 70);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(75, 23);
			this.btnOk.TabIndex = 3;
			this.btnOk.Text = "OK";
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			// 
			// RemoveAssemblyForm
			// 
			this.AcceptButton = this.btnOk;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(600, 116);
			this.Controls.Add(this.lkupOriginal);
			this.Controls.Add(this.rbRemoveAll);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOk);
			this.Name = "RemoveAssemblyForm";
			this.Text = "Remove assembly";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected System.Windows.Forms.Button btnCancel;
		protected System.Windows.Forms.Button btnOk;
		protected DevExpress.XtraEditors.LookUpEdit lkupOriginal;
		protected System.Windows.Forms.RadioButton rbRemoveAll;
	}
}
