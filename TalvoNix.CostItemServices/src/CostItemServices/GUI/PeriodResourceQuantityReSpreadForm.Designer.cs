namespace TalvoNix.UserInterface {
	partial class PeriodResourceQuantityReSpreadForm {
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
			this.btnOK = new System.Windows.Forms.Button();
			this.mDpController = this.DecimalPrecisionController;
			this.rbAll = new System.Windows.Forms.RadioButton();
			this.rbContributing = new System.Windows.Forms.RadioButton();
			this.txtQuantity = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// rbAll
			// 
			this.rbAll.Location = new System.Drawing.Point(12, 12);
			this.rbAll.Name = "rbAll";
			this.rbAll.Size = new System.Drawing.Size(188, 20);
			this.rbAll.TabIndex = 0;
			this.rbAll.Text = "All";
			// 
			// rbContributing
			// 
			this.rbContributing.Location = new System.Drawing.Point(12, 38);
			this.rbContributing.Name = "rbContributing";
			this.rbContributing.Size = new System.Drawing.Size(188, 20);
			this.rbContributing.TabIndex = 1;
			this.rbContributing.Text = "Contributing";
			// 
			// txtQuantity
			// 
			this.txtQuantity.Location = new System.Drawing.Point(12, 64);
			this.txtQuantity.Name = "txtQuantity";
			this.txtQuantity.Size = new System.Drawing.Size(188, 20);
			this.txtQuantity.TabIndex = 2;
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(507, 96);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 3;
			this.btnOK.Text = "OK";
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			// 
			// PeriodResourceQuantityReSpreadForm
			// 
			this.AcceptButton = this.btnOK;
			this.ClientSize = new System.Drawing.Size(600, 142);
			this.Controls.Add(this.rbAll);
			this.Controls.Add(this.rbContributing);
			this.Controls.Add(this.txtQuantity);
			this.Controls.Add(this.btnOK);
			this.Name = "PeriodResourceQuantityReSpreadForm";
			this.Text = "Period resource quantity re spread";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected System.Windows.Forms.Button btnOK;
		protected TalvoNix.UserInterface.DecimalPrecisionController mDpController;
		protected System.Windows.Forms.RadioButton rbAll;
		protected System.Windows.Forms.RadioButton rbContributing;
		protected System.Windows.Forms.TextBox txtQuantity;
	}
}
