namespace TalvoNix.UserInterface {
	partial class PayItemExportForm {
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
			this.cmbExportFormat = new DevExpress.XtraEditors.ComboBoxEdit();
			this.panelGrid = new System.Windows.Forms.Panel();
			this.SuspendLayout();
			// 
			// cmbExportFormat
			// 
			this.cmbExportFormat.Location = new System.Drawing.Point(12, 12);
			this.cmbExportFormat.Name = "cmbExportFormat";
			this.cmbExportFormat.Size = new System.Drawing.Size(188, 20);
			this.cmbExportFormat.TabIndex = 0;
			// 
			// panelGrid
			// 
			this.panelGrid.Location = new System.Drawing.Point(12, 38);
			this.panelGrid.Name = "panelGrid";
			this.panelGrid.Size = new System.Drawing.Size(576, 200);
			this.panelGrid.TabIndex = 1;
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(426, 250);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			// 
			// btnOk
			// 
			this.btnOk.Location = new System.Drawing.Point(507, 250);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(75, 23);
			this.btnOk.TabIndex = 3;
			this.btnOk.Text = "OK";
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			// 
			// PayItemExportForm
			// 
			this.AcceptButton = this.btnOk;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(600, 296);
			this.Controls.Add(this.cmbExportFormat);
			this.Controls.Add(this.panelGrid);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOk);
			this.Name = "PayItemExportForm";
			this.Text = "Pay item export";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected System.Windows.Forms.Button btnCancel;
		protected System.Windows.Forms.Button btnOk;
		protected DevExpress.XtraEditors.ComboBoxEdit cmbExportFormat;
		protected System.Windows.Forms.Panel panelGrid;
	}
}
