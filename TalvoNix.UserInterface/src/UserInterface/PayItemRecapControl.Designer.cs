namespace TalvoNix.UserInterface {
	partial class PayItemRecapControl {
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
			this.treeList = new TalvoNix.UserInterface.TreeListEx();
			this.SuspendLayout();
			// 
			// treeList
			// 
			this.treeList.Location = new System.Drawing.Point(12, 12);
			this.treeList.Name = "treeList";
			this.treeList.Size = new System.Drawing.Size(576, 200);
			this.treeList.TabIndex = 0;
			// 
			// PayItemRecapControl
			// 
			this.Size = new System.Drawing.Size(600, 230);
			this.Controls.Add(this.treeList);
			this.Name = "PayItemRecapControl";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private TalvoNix.UserInterface.TreeListEx treeList;
	}
}
