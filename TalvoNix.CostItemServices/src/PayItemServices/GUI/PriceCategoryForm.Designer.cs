namespace TalvoNix.UserInterface {
	partial class PriceCategoryForm {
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
			this.btnOk = new System.Windows.Forms.Button();
			this.treeListEx1 = new TalvoNix.UserInterface.TreeListEx();
			this.SuspendLayout();
			// 
			// treeListEx1
			// 
			this.treeListEx1.Location = new System.Drawing.Point(12, 12);
			this.treeListEx1.Name = "treeListEx1";
			this.treeListEx1.Size = new System.Drawing.Size(576, 200);
			this.treeListEx1.TabIndex = 0;
			// 
			// btnOk
			// 
			this.btnOk.Location = new System.Drawing.Point(507, 224);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(75, 23);
			this.btnOk.TabIndex = 1;
			this.btnOk.Text = "OK";
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			// 
			// PriceCategoryForm
			// 
			this.AcceptButton = this.btnOk;
			this.ClientSize = new System.Drawing.Size(600, 270);
			this.Controls.Add(this.treeListEx1);
			this.Controls.Add(this.btnOk);
			this.Name = "PriceCategoryForm";
			this.Text = "Price category";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected System.Windows.Forms.Button btnOk;
		protected TalvoNix.UserInterface.TreeListEx treeListEx1;
	}
}
