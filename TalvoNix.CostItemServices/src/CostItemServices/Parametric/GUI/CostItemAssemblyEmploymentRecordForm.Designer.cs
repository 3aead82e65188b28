namespace TalvoNix.UserInterface {
	partial class CostItemAssemblyEmploymentRecordForm {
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
			this.gridAssemblyCostItems = new TalvoNix.UserInterface.GridControlEx();
			this.gridCalculations = new TalvoNix.UserInterface.GridControlEx();
			this.gridInputs = new TalvoNix.UserInterface.GridControlEx();
			this.lkupAssembly = new DevExpress.XtraEditors.LookUpEdit();
			this.txtNotes = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// lkupAssembly
			// 
			this.lkupAssembly.Location = new System.Drawing.Point(12, 12);
			this.lkupAssembly.Name = "lkupAssembly";
			this.lkupAssembly.Size = new System.Drawing.Size(188, 20);
			this.lkupAssembly.TabIndex = 0;
			// 
			// txtNotes
			// 
			this.txtNotes.Location = new System.Drawing.Point(12, 38);
			this.txtNotes.Name = "txtNotes";
			this.txtNotes.Size = new System.Drawing.Size(188, 20);
			this.txtNotes.TabIndex = 1;
			// 
			// gridAssemblyCostItems
			// 
			this.gridAssemblyCostItems.Location = new System.Drawing.Point(12, 64);
			this.gridAssemblyCostItems.Name = "gridAssemblyCostItems";
			this.gridAssemblyCostItems.Size = new System.Drawing.Size(576, 200);
			this.gridAssemblyCostItems.TabIndex = 2;
			// 
			// gridCalculations
			// 
			this.gridCalculations.Location = new System.Drawing.Point(12, 270);
			this.gridCalculations.Name = "gridCalculations";
			this.gridCalculations.Size = new System.Drawing.Size(576, 200);
			this.gridCalculations.TabIndex = 3;
			// 
			// gridInputs
			// 
			this.gridInputs.Location = new System.Drawing.Point(12, 476);
			this.gridInputs.Name = "gridInputs";
			this.gridInputs.Size = new System.Drawing.Size(576, 200);
			this.gridInputs.TabIndex = 4;
			// 
			// btnOk
			// 
			this.btnOk.Location = new System.Drawing.Point(507, 688);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(75, 23);
			this.btnOk.TabIndex = 5;
			this.btnOk.Text = "OK";
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			// 
			// CostItemAssemblyEmploymentRecordForm
			// 
			this.AcceptButton = this.btnOk;
			this.ClientSize = new System.Drawing.Size(600, 734);
			this.Controls.Add(this.lkupAssembly);
			this.Controls.Add(this.txtNotes);
			this.Controls.Add(this.gridAssemblyCostItems);
			this.Controls.Add(this.gridCalculations);
			this.Controls.Add(this.gridInputs);
			this.Controls.Add(this.btnOk);
			this.Name = "CostItemAssemblyEmploymentRecordForm";
			this.Text = "Cost item assembly employment record";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected System.Windows.Forms.Button btnOk;
		protected TalvoNix.UserInterface.GridControlEx gridAssemblyCostItems;
		protected TalvoNix.UserInterface.GridControlEx gridCalculations;
		protected TalvoNix.UserInterface.GridControlEx gridInputs;
		protected DevExpress.XtraEditors.LookUpEdit lkupAssembly;
		protected System.Windows.Forms.TextBox txtNotes;
	}
}
