namespace TalvoNix.CostItemServices.GUI {
	partial class SplitCostItemByCostTypeDialog {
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
			this.lblInstructions = new System.Windows.Forms.Label();
			this.chkLabor = new System.Windows.Forms.CheckBox();
			this.chkEquipment = new System.Windows.Forms.CheckBox();
			this.chkMaterial = new System.Windows.Forms.CheckBox();
			this.chkOther = new System.Windows.Forms.CheckBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblInstructions
			// 
			this.lblInstructions.Location = new System.Drawing.Point(12, 12);
			this.lblInstructions.Name = "lblInstructions";
			this.lblInstructions.Size = new System.Drawing.Size(300, 32);
			this.lblInstructions.TabIndex = 0;
			this.lblInstructions.Text = "Move these cost types into cost items of their own:";
			// 
			// chkLabor
			// 
			this.chkLabor.Location = new System.Drawing.Point(24, 48);
			this.chkLabor.Name = "chkLabor";
			this.chkLabor.Size = new System.Drawing.Size(288, 20);
			this.chkLabor.TabIndex = 1;
			this.chkLabor.Text = "Labor";
			// 
			// chkEquipment
			// 
			this.chkEquipment.Location = new System.Drawing.Point(24, 70);
			this.chkEquipment.Name = "chkEquipment";
			this.chkEquipment.Size = new System.Drawing.Size(288, 20);
			this.chkEquipment.TabIndex = 2;
			this.chkEquipment.Text = "Equipment";
			// 
			// chkMaterial
			// 
			this.chkMaterial.Location = new System.Drawing.Point(24, 92);
			this.chkMaterial.Name = "chkMaterial";
			this.chkMaterial.Size = new System.Drawing.Size(288, 20);
			this.chkMaterial.TabIndex = 3;
			this.chkMaterial.Text = "Material";
			// 
			// chkOther
			// 
			this.chkOther.Location = new System.Drawing.Point(24, 114);
			this.chkOther.Name = "chkOther";
			this.chkOther.Size = new System.Drawing.Size(288, 20);
			this.chkOther.TabIndex = 4;
			this.chkOther.Text = "Other";
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(156, 138);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 5;
			this.btnOK.Text = "OK";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(237, 138);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 6;
			this.btnCancel.Text = "Cancel";
			// 
			// SplitCostItemByCostTypeDialog
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(324, 170);
			this.Controls.Add(this.lblInstructions);
			this.Controls.Add(this.chkLabor);
			this.Controls.Add(this.chkEquipment);
			this.Controls.Add(this.chkMaterial);
			this.Controls.Add(this.chkOther);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SplitCostItemByCostTypeDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Split Cost Item by Cost Type";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Label lblInstructions;
		private System.Windows.Forms.CheckBox chkLabor;
		private System.Windows.Forms.CheckBox chkEquipment;
		private System.Windows.Forms.CheckBox chkMaterial;
		private System.Windows.Forms.CheckBox chkOther;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
	}
}
