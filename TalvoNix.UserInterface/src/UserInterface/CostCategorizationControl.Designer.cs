namespace TalvoNix.UserInterface {
	partial class CostCategorizationControl {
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
			this.rbCustom = new System.Windows.Forms.RadioButton();
			this.repositoryItemCheckEdit = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
			this.repositoryItemReadOnly = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
			this.repositoryItemTextEdit = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
			this.tlCosts = new TalvoNix.UserInterface.TreeListEx();
			this.SuspendLayout();
			// 
			// rbCustom
			// 
			this.rbCustom.Location = new System.Drawing.Point(12, 12);
			this.rbCustom.Name = "rbCustom";
			this.rbCustom.Size = new System.Drawing.Size(188, 20);
			this.rbCustom.TabIndex = 0;
			this.rbCustom.Text = "Custom";
			// 
			// tlCosts
			// 
			this.tlCosts.Location = new System.Drawing.Point(12, 38);
			this.tlCosts.Name = "tlCosts";
			this.tlCosts.Size = new System.Drawing.Size(576, 200);
			this.tlCosts.TabIndex = 1;
			// 
			// CostCategorizationControl
			// 
			this.Size = new System.Drawing.Size(600, 256);
			this.Controls.Add(this.rbCustom);
			this.Controls.Add(this.tlCosts);
			this.Name = "CostCategorizationControl";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		public System.Windows.Forms.RadioButton rbCustom;
		public DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit repositoryItemCheckEdit;
		public DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemReadOnly;
		public DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemTextEdit;
		public TalvoNix.UserInterface.TreeListEx tlCosts;
	}
}
