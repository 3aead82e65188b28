namespace TalvoNix.UserInterface {
	partial class UnitOfMeasureRecordForm {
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
			this.label1 = new System.Windows.Forms.Label();
			this.txtUMName = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.lkUpMeasureType = new DevExpress.XtraEditors.LookUpEdit();
			this.label3 = new System.Windows.Forms.Label();
			this.lkUpMeasureSystem = new DevExpress.XtraEditors.LookUpEdit();
			this.label4 = new System.Windows.Forms.Label();
			this.txtFactor = new System.Windows.Forms.TextBox();
			this.lblMeasureName = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.lblBase = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.lkUpAlternateUM = new DevExpress.XtraEditors.LookUpEdit();
			this.label7 = new System.Windows.Forms.Label();
			this.txtAgency = new System.Windows.Forms.TextBox();
			this.label8 = new System.Windows.Forms.Label();
			this.txtUDF1 = new System.Windows.Forms.TextBox();
			this.label9 = new System.Windows.Forms.Label();
			this.txtUDF2 = new System.Windows.Forms.TextBox();
			this.label10 = new System.Windows.Forms.Label();
			this.txtUDF3 = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 15);
			this.label1.Name = "label1";
			this.label1.TabIndex = 0;
			this.label1.Text = "Name:";
			// 
			// txtUMName
			// 
			this.txtUMName.Location = new System.Drawing.Point(140, 12);
			this.txtUMName.Name = "txtUMName";
			this.txtUMName.Size = new System.Drawing.Size(220, 20);
			this.txtUMName.TabIndex = 1;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(12, 43);
			this.label2.Name = "label2";
			this.label2.TabIndex = 2;
			this.label2.Text = "Measurement type:";
			// 
			// lkUpMeasureType
			// 
			this.lkUpMeasureType.Location = new System.Drawing.Point(140, 40);
			this.lkUpMeasureType.Name = "lkUpMeasureType";
			this.lkUpMeasureType.Size = new System.Drawing.Size(220, 20);
			this.lkUpMeasureType.TabIndex = 3;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(12, 71);
			this.label3.Name = "label3";
			this.label3.TabIndex = 4;
			this.label3.Text = "Measurement system:";
			// 
			// lkUpMeasureSystem
			// 
			this.lkUpMeasureSystem.Location = new System.Drawing.Point(140, 68);
			this.lkUpMeasureSystem.Name = "lkUpMeasureSystem";
			this.lkUpMeasureSystem.Size = new System.Drawing.Size(220, 20);
			this.lkUpMeasureSystem.TabIndex = 5;
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(12, 99);
			this.label4.Name = "label4";
			this.label4.TabIndex = 6;
			this.label4.Text = "Factor:";
			// 
			// txtFactor
			// 
			this.txtFactor.Location = new System.Drawing.Point(140, 96);
			this.txtFactor.Name = "txtFactor";
			this.txtFactor.Size = new System.Drawing.Size(70, 20);
			this.txtFactor.TabIndex = 7;
			// 
			// lblMeasureName
			// 
			this.lblMeasureName.Location = new System.Drawing.Point(215, 99);
			this.lblMeasureName.Name = "lblMeasureName";
			this.lblMeasureName.Size = new System.Drawing.Size(70, 13);
			this.lblMeasureName.TabIndex = 8;
			this.lblMeasureName.Text = "";
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(285, 99);
			this.label5.Name = "label5";
			this.label5.TabIndex = 9;
			this.label5.Text = "=";
			// 
			// lblBase
			// 
			this.lblBase.Location = new System.Drawing.Point(300, 99);
			this.lblBase.Name = "lblBase";
			this.lblBase.Size = new System.Drawing.Size(60, 13);
			this.lblBase.TabIndex = 10;
			this.lblBase.Text = "";
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(12, 127);
			this.label6.Name = "label6";
			this.label6.TabIndex = 11;
			this.label6.Text = "Alternate unit:";
			// 
			// lkUpAlternateUM
			// 
			this.lkUpAlternateUM.Location = new System.Drawing.Point(140, 124);
			this.lkUpAlternateUM.Name = "lkUpAlternateUM";
			this.lkUpAlternateUM.Size = new System.Drawing.Size(220, 20);
			this.lkUpAlternateUM.TabIndex = 12;
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(12, 155);
			this.label7.Name = "label7";
			this.label7.TabIndex = 13;
			this.label7.Text = "Agency:";
			// 
			// txtAgency
			// 
			this.txtAgency.Location = new System.Drawing.Point(140, 152);
			this.txtAgency.Name = "txtAgency";
			this.txtAgency.Size = new System.Drawing.Size(220, 20);
			this.txtAgency.TabIndex = 14;
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point(12, 183);
			this.label8.Name = "label8";
			this.label8.TabIndex = 15;
			this.label8.Text = "User Defined 1:";
			// 
			// txtUDF1
			// 
			this.txtUDF1.Location = new System.Drawing.Point(140, 180);
			this.txtUDF1.Name = "txtUDF1";
			this.txtUDF1.Size = new System.Drawing.Size(220, 20);
			this.txtUDF1.TabIndex = 16;
			// 
			// label9
			// 
			this.label9.AutoSize = true;
			this.label9.Location = new System.Drawing.Point(12, 211);
			this.label9.Name = "label9";
			this.label9.TabIndex = 17;
			this.label9.Text = "User Defined 2:";
			// 
			// txtUDF2
			// 
			this.txtUDF2.Location = new System.Drawing.Point(140, 208);
			this.txtUDF2.Name = "txtUDF2";
			this.txtUDF2.Size = new System.Drawing.Size(220, 20);
			this.txtUDF2.TabIndex = 18;
			// 
			// label10
			// 
			this.label10.AutoSize = true;
			this.label10.Location = new System.Drawing.Point(12, 239);
			this.label10.Name = "label10";
			this.label10.TabIndex = 19;
			this.label10.Text = "User Defined 3:";
			// 
			// txtUDF3
			// 
			this.txtUDF3.Location = new System.Drawing.Point(140, 236);
			this.txtUDF3.Name = "txtUDF3";
			this.txtUDF3.Size = new System.Drawing.Size(220, 20);
			this.txtUDF3.TabIndex = 20;
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(204, 271);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 21;
			this.btnOK.Text = "OK";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(285, 271);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 22;
			this.btnCancel.Text = "Cancel";
			// 
			// UnitOfMeasureRecordForm
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(372, 306);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.Controls.Add(this.label1);
			this.Controls.Add(this.txtUMName);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.lkUpMeasureType);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.lkUpMeasureSystem);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.txtFactor);
			this.Controls.Add(this.lblMeasureName);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.lblBase);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.lkUpAlternateUM);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.txtAgency);
			this.Controls.Add(this.label8);
			this.Controls.Add(this.txtUDF1);
			this.Controls.Add(this.label9);
			this.Controls.Add(this.txtUDF2);
			this.Controls.Add(this.label10);
			this.Controls.Add(this.txtUDF3);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.Name = "UnitOfMeasureRecordForm";
			this.Text = "Unit of Measure";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Label label1;
		protected System.Windows.Forms.TextBox txtUMName;
		private System.Windows.Forms.Label label2;
		protected DevExpress.XtraEditors.LookUpEdit lkUpMeasureType;
		private System.Windows.Forms.Label label3;
		protected DevExpress.XtraEditors.LookUpEdit lkUpMeasureSystem;
		private System.Windows.Forms.Label label4;
		protected System.Windows.Forms.TextBox txtFactor;
		protected System.Windows.Forms.Label lblMeasureName;
		private System.Windows.Forms.Label label5;
		protected System.Windows.Forms.Label lblBase;
		private System.Windows.Forms.Label label6;
		protected DevExpress.XtraEditors.LookUpEdit lkUpAlternateUM;
		private System.Windows.Forms.Label label7;
		protected System.Windows.Forms.TextBox txtAgency;
		private System.Windows.Forms.Label label8;
		protected System.Windows.Forms.TextBox txtUDF1;
		private System.Windows.Forms.Label label9;
		protected System.Windows.Forms.TextBox txtUDF2;
		private System.Windows.Forms.Label label10;
		protected System.Windows.Forms.TextBox txtUDF3;
		protected System.Windows.Forms.Button btnOK;
		protected System.Windows.Forms.Button btnCancel;
	}
}
