namespace TalvoNix.CostItemServices.GUI {
	partial class SwapResourceDialog {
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
			this.lblOriginal = new System.Windows.Forms.Label();
			this.lkupOriginal = new DevExpress.XtraEditors.LookUpEdit();
			this.lblNew = new System.Windows.Forms.Label();
			this.lkupNew = new DevExpress.XtraEditors.LookUpEdit();
			this.chkReplaceDelta = new System.Windows.Forms.CheckBox();
			this.chkUseDefaultValues = new System.Windows.Forms.CheckBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblOriginal
			// 
			this.lblOriginal.Location = new System.Drawing.Point(12, 15);
			this.lblOriginal.Name = "lblOriginal";
			this.lblOriginal.Size = new System.Drawing.Size(120, 20);
			this.lblOriginal.TabIndex = 0;
			this.lblOriginal.Text = "Replace resource:";
			// 
			// lkupOriginal
			// 
			this.lkupOriginal.Location = new System.Drawing.Point(140, 12);
			this.lkupOriginal.Name = "lkupOriginal";
			this.lkupOriginal.Size = new System.Drawing.Size(272, 20);
			this.lkupOriginal.TabIndex = 1;
			// 
			// lblNew
			// 
			this.lblNew.Location = new System.Drawing.Point(12, 43);
			this.lblNew.Name = "lblNew";
			this.lblNew.Size = new System.Drawing.Size(120, 20);
			this.lblNew.TabIndex = 2;
			this.lblNew.Text = "With resource:";
			// 
			// lkupNew
			// 
			this.lkupNew.Location = new System.Drawing.Point(140, 40);
			this.lkupNew.Name = "lkupNew";
			this.lkupNew.Size = new System.Drawing.Size(272, 20);
			this.lkupNew.TabIndex = 3;
			// 
			// chkReplaceDelta
			// 
			this.chkReplaceDelta.Location = new System.Drawing.Point(12, 74);
			this.chkReplaceDelta.Name = "chkReplaceDelta";
			this.chkReplaceDelta.Size = new System.Drawing.Size(400, 20);
			this.chkReplaceDelta.TabIndex = 4;
			this.chkReplaceDelta.Text = "Also replace unique (changed) employments";
			// 
			// chkUseDefaultValues
			// 
			this.chkUseDefaultValues.Location = new System.Drawing.Point(12, 98);
			this.chkUseDefaultValues.Name = "chkUseDefaultValues";
			this.chkUseDefaultValues.Size = new System.Drawing.Size(400, 20);
			this.chkUseDefaultValues.TabIndex = 5;
			this.chkUseDefaultValues.Text = "Use the default values of the new resource";
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(256, 135);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 6;
			this.btnOK.Text = "OK";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(337, 135);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 7;
			this.btnCancel.Text = "Cancel";
			// 
			// SwapResourceDialog
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(424, 170);
			this.Controls.Add(this.lblOriginal);
			this.Controls.Add(this.lkupOriginal);
			this.Controls.Add(this.lblNew);
			this.Controls.Add(this.lkupNew);
			this.Controls.Add(this.chkReplaceDelta);
			this.Controls.Add(this.chkUseDefaultValues);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SwapResourceDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Swap Resource";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Label lblOriginal;
		private DevExpress.XtraEditors.LookUpEdit lkupOriginal;
		private System.Windows.Forms.Label lblNew;
		private DevExpress.XtraEditors.LookUpEdit lkupNew;
		private System.Windows.Forms.CheckBox chkReplaceDelta;
		private System.Windows.Forms.CheckBox chkUseDefaultValues;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
	}
}
