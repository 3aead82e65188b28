namespace TalvoNix.UserInterface {
	partial class BidWizardMatchOptionsForm {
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
			this.cbDescription = new System.Windows.Forms.CheckBox();
			this.cbLineID = new System.Windows.Forms.CheckBox();
			this.cbPayItemID = new System.Windows.Forms.CheckBox();
			this.cbUnitOfMeasure = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// cbDescription
			// 
			this.cbDescription.Location = new System.Drawing.Point(12, 12);
			this.cbDescription.Name = "cbDescription";
			this.cbDescription.Size = new System.Drawing.Size(188, 20);
			this.cbDescription.TabIndex = 0;
			this.cbDescription.Text = "Description";
			// 
			// cbLineID
			// 
			this.cbLineID.Location = new System.Drawing.Point(12, 38);
			this.cbLineID.Name = "cbLineID";
			this.cbLineID.Size = new System.Drawing.Size(188, 20);
			this.cbLineID.TabIndex = 1;
			this.cbLineID.Text = "Line ID";
			// 
			// cbPayItemID
			// 
			this.cbPayItemID.Location = new System.Drawing.Point(12, 64);
			this.cbPayItemID.Name = "cbPayItemID";
			this.cbPayItemID.Size = new System.Drawing.Size(188, 20);
			this.cbPayItemID.TabIndex = 2;
			this.cbPayItemID.Text = "Pay Item ID";
			// 
			// cbUnitOfMeasure
			// 
			this.cbUnitOfMeasure.Location = new System.Drawing.Point(12, 90);
			this.cbUnitOfMeasure.Name = "cbUnitOfMeasure";
			this.cbUnitOfMeasure.Size = new System.Drawing.Size(188, 20);
			this.cbUnitOfMeasure.TabIndex = 3;
			this.cbUnitOfMeasure.Text = "Unit Of Measure";
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(426, 122);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 4;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			// 
			// btnOk
			// 
			this.btnOk.Location = new System.Drawing.Point(507, 122);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(75, 23);
			this.btnOk.TabIndex = 5;
			this.btnOk.Text = "OK";
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			// 
			// BidWizardMatchOptionsForm
			// 
			this.AcceptButton = this.btnOk;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(600, 168);
			this.Controls.Add(this.cbDescription);
			this.Controls.Add(this.cbLineID);
			this.Controls.Add(this.cbPayItemID);
			this.Controls.Add(this.cbUnitOfMeasure);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOk);
			this.Name = "BidWizardMatchOptionsForm";
			this.Text = "Bid wizard match options";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected System.Windows.Forms.Button btnCancel;
		protected System.Windows.Forms.Button btnOk;
		protected System.Windows.Forms.CheckBox cbDescription;
		protected System.Windows.Forms.CheckBox cbLineID;
		protected System.Windows.Forms.CheckBox cbPayItemID;
		protected System.Windows.Forms.CheckBox cbUnitOfMeasure;
	}
}
