namespace TalvoNix.DataFoundationServices.GUI
{
	partial class AccountRecordForm
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.lblCode = new System.Windows.Forms.Label();
			this.txtCode = new System.Windows.Forms.TextBox();
			this.lblDescription = new System.Windows.Forms.Label();
			this.txtDescription = new System.Windows.Forms.TextBox();
			this.lblQuantity = new System.Windows.Forms.Label();
			this.txtQuantity = new System.Windows.Forms.TextBox();
			this.chkIsQuantityCalculated = new System.Windows.Forms.CheckBox();
			this.lblSecondaryQuantity = new System.Windows.Forms.Label();
			this.txtSecondaryQuantity = new System.Windows.Forms.TextBox();
			this.chkIsSecondaryQuantityCalculated = new System.Windows.Forms.CheckBox();
			this.lblNotes = new System.Windows.Forms.Label();
			this.txtNotes = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblCode
			// 
			this.lblCode.AutoSize = true;
			this.lblCode.Location = new System.Drawing.Point(12, 15);
			this.lblCode.Name = "lblCode";
			this.lblCode.Text = "Code:";
			// 
			// txtCode
			// 
			this.txtCode.Location = new System.Drawing.Point(130, 12);
			this.txtCode.Name = "txtCode";
			this.txtCode.Size = new System.Drawing.Size(230, 20);
			this.txtCode.TabIndex = 0;
			// 
			// lblDescription
			// 
			this.lblDescription.AutoSize = true;
			this.lblDescription.Location = new System.Drawing.Point(12, 41);
			this.lblDescription.Name = "lblDescription";
			this.lblDescription.Text = "Description:";
			// 
			// txtDescription
			// 
			this.txtDescription.Location = new System.Drawing.Point(130, 38);
			this.txtDescription.Name = "txtDescription";
			this.txtDescription.Size = new System.Drawing.Size(230, 20);
			this.txtDescription.TabIndex = 1;
			// 
			// lblQuantity
			// 
			this.lblQuantity.AutoSize = true;
			this.lblQuantity.Location = new System.Drawing.Point(12, 67);
			this.lblQuantity.Name = "lblQuantity";
			this.lblQuantity.Text = "Quantity:";
			// 
			// txtQuantity
			// 
			this.txtQuantity.Location = new System.Drawing.Point(130, 64);
			this.txtQuantity.Name = "txtQuantity";
			this.txtQuantity.Size = new System.Drawing.Size(110, 20);
			this.txtQuantity.TabIndex = 2;
			// 
			// chkIsQuantityCalculated
			// 
			this.chkIsQuantityCalculated.AutoSize = true;
			this.chkIsQuantityCalculated.Location = new System.Drawing.Point(250, 66);
			this.chkIsQuantityCalculated.Name = "chkIsQuantityCalculated";
			this.chkIsQuantityCalculated.TabIndex = 3;
			this.chkIsQuantityCalculated.Text = "Calculated";
			// 
			// lblSecondaryQuantity
			// 
			this.lblSecondaryQuantity.AutoSize = true;
			this.lblSecondaryQuantity.Location = new System.Drawing.Point(12, 93);
			this.lblSecondaryQuantity.Name = "lblSecondaryQuantity";
			this.lblSecondaryQuantity.Text = "Secondary Quantity:";
			// 
			// txtSecondaryQuantity
			// 
			this.txtSecondaryQuantity.Location = new System.Drawing.Point(130, 90);
			this.txtSecondaryQuantity.Name = "txtSecondaryQuantity";
			this.txtSecondaryQuantity.Size = new System.Drawing.Size(110, 20);
			this.txtSecondaryQuantity.TabIndex = 4;
			// 
			// chkIsSecondaryQuantityCalculated
			// 
			this.chkIsSecondaryQuantityCalculated.AutoSize = true;
			this.chkIsSecondaryQuantityCalculated.Location = new System.Drawing.Point(250, 92);
			this.chkIsSecondaryQuantityCalculated.Name = "chkIsSecondaryQuantityCalculated";
			this.chkIsSecondaryQuantityCalculated.TabIndex = 5;
			this.chkIsSecondaryQuantityCalculated.Text = "Calculated";
			// 
			// lblNotes
			// 
			this.lblNotes.AutoSize = true;
			this.lblNotes.Location = new System.Drawing.Point(12, 119);
			this.lblNotes.Name = "lblNotes";
			this.lblNotes.Text = "Notes:";
			// 
			// txtNotes
			// 
			this.txtNotes.Location = new System.Drawing.Point(130, 116);
			this.txtNotes.Multiline = true;
			this.txtNotes.Name = "txtNotes";
			this.txtNotes.Size = new System.Drawing.Size(230, 60);
			this.txtNotes.TabIndex = 6;
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(204, 188);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 7;
			this.btnOK.Text = "OK";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(285, 188);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 8;
			this.btnCancel.Text = "Cancel";
			// 
			// AccountRecordForm
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(372, 223);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.Controls.Add(this.lblCode);
			this.Controls.Add(this.txtCode);
			this.Controls.Add(this.lblDescription);
			this.Controls.Add(this.txtDescription);
			this.Controls.Add(this.lblQuantity);
			this.Controls.Add(this.txtQuantity);
			this.Controls.Add(this.chkIsQuantityCalculated);
			this.Controls.Add(this.lblSecondaryQuantity);
			this.Controls.Add(this.txtSecondaryQuantity);
			this.Controls.Add(this.chkIsSecondaryQuantityCalculated);
			this.Controls.Add(this.lblNotes);
			this.Controls.Add(this.txtNotes);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.Name = "AccountRecordForm";
			this.Text = "Account";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.Label lblCode;
		protected System.Windows.Forms.TextBox txtCode;
		private System.Windows.Forms.Label lblDescription;
		protected System.Windows.Forms.TextBox txtDescription;
		private System.Windows.Forms.Label lblQuantity;
		protected System.Windows.Forms.TextBox txtQuantity;
		protected System.Windows.Forms.CheckBox chkIsQuantityCalculated;
		private System.Windows.Forms.Label lblSecondaryQuantity;
		protected System.Windows.Forms.TextBox txtSecondaryQuantity;
		protected System.Windows.Forms.CheckBox chkIsSecondaryQuantityCalculated;
		private System.Windows.Forms.Label lblNotes;
		protected System.Windows.Forms.TextBox txtNotes;
		protected System.Windows.Forms.Button btnOK;
		protected System.Windows.Forms.Button btnCancel;
	}
}
