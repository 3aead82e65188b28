namespace TalvoNix.CostItemServices.GUI {
	partial class FilterByResourceTypeDialog {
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
			this.lblResourceType = new System.Windows.Forms.Label();
			this.cboResourceType = new System.Windows.Forms.ComboBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblResourceType
			// 
			this.lblResourceType.Location = new System.Drawing.Point(12, 15);
			this.lblResourceType.Name = "lblResourceType";
			this.lblResourceType.Size = new System.Drawing.Size(100, 20);
			this.lblResourceType.TabIndex = 0;
			this.lblResourceType.Text = "Resource type:";
			// 
			// cboResourceType
			// 
			this.cboResourceType.Location = new System.Drawing.Point(120, 12);
			this.cboResourceType.Name = "cboResourceType";
			this.cboResourceType.Size = new System.Drawing.Size(252, 21);
			this.cboResourceType.TabIndex = 1;
			this.cboResourceType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(216, 50);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 2;
			this.btnOK.Text = "OK";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(297, 50);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "Cancel";
			// 
			// FilterByResourceTypeDialog
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(384, 85);
			this.Controls.Add(this.lblResourceType);
			this.Controls.Add(this.cboResourceType);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FilterByResourceTypeDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Filter by Resource Type";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Label lblResourceType;
		private System.Windows.Forms.ComboBox cboResourceType;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
	}
}
