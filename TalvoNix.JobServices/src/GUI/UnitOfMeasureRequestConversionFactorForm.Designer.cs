namespace TalvoNix.UserInterface {
	partial class UnitOfMeasureRequestConversionFactorForm {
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
			this.lblText1 = new System.Windows.Forms.Label();
			this.lblText2 = new System.Windows.Forms.Label();
			this.lblOldUM = new System.Windows.Forms.Label();
			this.txtFactor = new System.Windows.Forms.TextBox();
			this.lblNewUM = new System.Windows.Forms.Label();
			this.cbNeverAskAgain = new System.Windows.Forms.CheckBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblText1
			// 
			this.lblText1.Location = new System.Drawing.Point(12, 9);
			this.lblText1.Name = "lblText1";
			this.lblText1.Size = new System.Drawing.Size(348, 52);
			this.lblText1.TabIndex = 0;
			this.lblText1.Text = "";
			// 
			// lblText2
			// 
			this.lblText2.Location = new System.Drawing.Point(12, 64);
			this.lblText2.Name = "lblText2";
			this.lblText2.Size = new System.Drawing.Size(348, 26);
			this.lblText2.TabIndex = 1;
			this.lblText2.Text = "";
			// 
			// lblOldUM
			// 
			this.lblOldUM.Location = new System.Drawing.Point(12, 99);
			this.lblOldUM.Name = "lblOldUM";
			this.lblOldUM.Size = new System.Drawing.Size(150, 13);
			this.lblOldUM.TabIndex = 2;
			this.lblOldUM.Text = "";
			// 
			// txtFactor
			// 
			this.txtFactor.Location = new System.Drawing.Point(170, 96);
			this.txtFactor.Name = "txtFactor";
			this.txtFactor.Size = new System.Drawing.Size(100, 20);
			this.txtFactor.TabIndex = 3;
			// 
			// lblNewUM
			// 
			this.lblNewUM.Location = new System.Drawing.Point(278, 99);
			this.lblNewUM.Name = "lblNewUM";
			this.lblNewUM.Size = new System.Drawing.Size(82, 13);
			this.lblNewUM.TabIndex = 4;
			this.lblNewUM.Text = "";
			// 
			// cbNeverAskAgain
			// 
			this.cbNeverAskAgain.Location = new System.Drawing.Point(12, 124);
			this.cbNeverAskAgain.Name = "cbNeverAskAgain";
			this.cbNeverAskAgain.Size = new System.Drawing.Size(348, 20);
			this.cbNeverAskAgain.TabIndex = 5;
			this.cbNeverAskAgain.Text = "Do not ask again";
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(204, 154);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 6;
			this.btnOK.Text = "OK";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(285, 154);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 7;
			this.btnCancel.Text = "Cancel";
			// 
			// UnitOfMeasureRequestConversionFactorForm
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(372, 189);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.Controls.Add(this.lblText1);
			this.Controls.Add(this.lblText2);
			this.Controls.Add(this.lblOldUM);
			this.Controls.Add(this.txtFactor);
			this.Controls.Add(this.lblNewUM);
			this.Controls.Add(this.cbNeverAskAgain);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.Name = "UnitOfMeasureRequestConversionFactorForm";
			this.Text = "Unit of Measure Conversion";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected System.Windows.Forms.Label lblText1;
		protected System.Windows.Forms.Label lblText2;
		protected System.Windows.Forms.Label lblOldUM;
		protected System.Windows.Forms.TextBox txtFactor;
		protected System.Windows.Forms.Label lblNewUM;
		protected System.Windows.Forms.CheckBox cbNeverAskAgain;
		protected System.Windows.Forms.Button btnOK;
		protected System.Windows.Forms.Button btnCancel;
	}
}
