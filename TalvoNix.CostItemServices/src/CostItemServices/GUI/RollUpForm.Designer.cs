namespace TalvoNix.UserInterface {
	partial class RollUpForm {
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
			this.gridItems = new TalvoNix.UserInterface.GridControlEx();
			this.lblTop = new System.Windows.Forms.Label();
			this.lkupRollUp = new DevExpress.XtraEditors.LookUpEdit();
			this.mDpController = this.DecimalPrecisionController;
			this.txtCode = new System.Windows.Forms.TextBox();
			this.txtDescription = new System.Windows.Forms.TextBox();
			this.txtRollUpDescription = new System.Windows.Forms.TextBox();
			this.txtRollUpUM = new System.Windows.Forms.TextBox();
			this.txtTakeOffQty = new System.Windows.Forms.TextBox();
			this.txtUM = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// lblTop
			// 
			this.lblTop.Location = new System.Drawing.Point(12, 12);
			this.lblTop.Name = "lblTop";
			this.lblTop.AutoSize = true;
			this.lblTop.TabIndex = 0;
			this.lblTop.Text = "Top";
			// 
			// lkupRollUp
			// 
			this.lkupRollUp.Location = new System.Drawing.Point(12, 38);
			this.lkupRollUp.Name = "lkupRollUp";
			this.lkupRollUp.Size = new System.Drawing.Size(188, 20);
			this.lkupRollUp.TabIndex = 1;
			// 
			// txtCode
			// 
			this.txtCode.Location = new System.Drawing.Point(12, 64);
			this.txtCode.Name = "txtCode";
			this.txtCode.Size = new System.Drawing.Size(188, 20);
			this.txtCode.TabIndex = 2;
			// 
			// txtDescription
			// 
			this.txtDescription.Location = new System.Drawing.Point(12, 90);
			this.txtDescription.Name = "txtDescription";
			this.txtDescription.Size = new System.Drawing.Size(188, 20);
			this.txtDescription.TabIndex = 3;
			// 
			// txtRollUpDescription
			// 
			this.txtRollUpDescription.Location = new System.Drawing.Point(12, 116);
			this.txtRollUpDescription.Name = "txtRollUpDescription";
			this.txtRollUpDescription.Size = new System.Drawing.Size(188, 20);
			this.txtRollUpDescription.TabIndex = 4;
			// 
			// txtRollUpUM
			// 
			this.txtRollUpUM.Location = new System.Drawing.Point(12, 142);
			this.txtRollUpUM.Name = "txtRollUpUM";
			this.txtRollUpUM.Size = new System.Drawing.Size(188, 20);
			this.txtRollUpUM.TabIndex = 5;
			// 
			// txtTakeOffQty
			// 
			this.txtTakeOffQty.Location = new System.Drawing.Point(12, 168);
			this.txtTakeOffQty.Name = "txtTakeOffQty";
			this.txtTakeOffQty.Size = new System.Drawing.Size(188, 20);
			this.txtTakeOffQty.TabIndex = 6;
			// 
			// txtUM
			// 
			this.txtUM.Location = new System.Drawing.Point(12, 194);
			this.txtUM.Name = "txtUM";
			this.txtUM.Size = new System.Drawing.Size(188, 20);
			this.txtUM.TabIndex = 7;
			// 
			// gridItems
			// 
			this.gridItems.Location = new System.Drawing.Point(12, 220);
			this.gridItems.Name = "gridItems";
			this.gridItems.Size = new System.Drawing.Size(576, 200);
			this.gridItems.TabIndex = 8;
			// 
			// btnOk
			// 
			this.btnOk.Location = new System.Drawing.Point(507, 432);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(75, 23);
			this.btnOk.TabIndex = 9;
			this.btnOk.Text = "OK";
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			// 
			// RollUpForm
			// 
			this.AcceptButton = this.btnOk;
			this.ClientSize = new System.Drawing.Size(600, 478);
			this.Controls.Add(this.lblTop);
			this.Controls.Add(this.lkupRollUp);
			this.Controls.Add(this.txtCode);
			this.Controls.Add(this.txtDescription);
			this.Controls.Add(this.txtRollUpDescription);
			this.Controls.Add(this.txtRollUpUM);
			this.Controls.Add(this.txtTakeOffQty);
			this.Controls.Add(this.txtUM);
			this.Controls.Add(this.gridItems);
			this.Controls.Add(this.btnOk);
			this.Name = "RollUpForm";
			this.Text = "Roll up";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected System.Windows.Forms.Button btnOk;
		protected TalvoNix.UserInterface.GridControlEx gridItems;
		protected System.Windows.Forms.Label lblTop;
		protected DevExpress.XtraEditors.LookUpEdit lkupRollUp;
		protected TalvoNix.UserInterface.DecimalPrecisionController mDpController;
		protected System.Windows.Forms.TextBox txtCode;
		protected System.Windows.Forms.TextBox txtDescription;
		protected System.Windows.Forms.TextBox txtRollUpDescription;
		protected System.Windows.Forms.TextBox txtRollUpUM;
		protected System.Windows.Forms.TextBox txtTakeOffQty;
		protected System.Windows.Forms.TextBox txtUM;
	}
}
