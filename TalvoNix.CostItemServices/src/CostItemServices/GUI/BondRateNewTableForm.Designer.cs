namespace TalvoNix.UserInterface {
	partial class BondRateNewTableForm {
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
			this.txtNewTableName = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// txtNewTableName
			// 
			this.txtNewTableName.Location = new System.Drawing.Point(12, 12);
			this.txtNewTableName.Name = "txtNewTableName";
			this.txtNewTableName.Size = new System.Drawing.Size(188, 20);
			this.txtNewTableName.TabIndex = 0;
			// 
			// BondRateNewTableForm
			// 
			this.ClientSize = new System.Drawing.Size(600, 50);
			this.Controls.Add(this.txtNewTableName);
			this.Name = "BondRateNewTableForm";
			this.Text = "Bond rate new table";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected System.Windows.Forms.TextBox txtNewTableName;
	}
}
