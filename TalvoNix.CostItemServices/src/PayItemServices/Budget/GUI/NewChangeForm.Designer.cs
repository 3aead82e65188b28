namespace TalvoNix.UserInterface {
	partial class NewChangeForm {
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
			this.chkManHrsDiff = new System.Windows.Forms.CheckBox();
			this.chkQtyDiff = new System.Windows.Forms.CheckBox();
			this.chkSeparateChange = new System.Windows.Forms.CheckBox();
			this.chkTotalCostDiff = new System.Windows.Forms.CheckBox();
			this.rbAccount = new System.Windows.Forms.RadioButton();
			this.rbCostItem = new System.Windows.Forms.RadioButton();
			this.rbCreateFromCbs = new System.Windows.Forms.RadioButton();
			this.rbCreateFromScratch = new System.Windows.Forms.RadioButton();
			this.SuspendLayout();
			// 
			// chkManHrsDiff
			// 
			this.chkManHrsDiff.Location = new System.Drawing.Point(12, 12);
			this.chkManHrsDiff.Name = "chkManHrsDiff";
			this.chkManHrsDiff.Size = new System.Drawing.Size(188, 20);
			this.chkManHrsDiff.TabIndex = 0;
			this.chkManHrsDiff.Text = "Man Hrs Diff";
			// 
			// chkQtyDiff
			// 
			this.chkQtyDiff.Location = new System.Drawing.Point(12, 38);
			this.chkQtyDiff.Name = "chkQtyDiff";
			this.chkQtyDiff.Size = new System.Drawing.Size(188, 20);
			this.chkQtyDiff.TabIndex = 1;
			this.chkQtyDiff.Text = "Qty Diff";
			// 
			// chkSeparateChange
			// 
			this.chkSeparateChange.Location = new System.Drawing.Point(12, 64);
			this.chkSeparateChange.Name = "chkSeparateChange";
			this.chkSeparateChange.Size = new System.Drawing.Size(188, 20);
			this.chkSeparateChange.TabIndex = 2;
			this.chkSeparateChange.Text = "Separate Change";
			// 
			// chkTotalCostDiff
			// 
			this.chkTotalCostDiff.Location = new System.Drawing.Point(12, 90);
			this.chkTotalCostDiff.Name = "chkTotalCostDiff";
			this.chkTotalCostDiff.Size = new System.Drawing.Size(188, 20);
			this.chkTotalCostDiff.TabIndex = 3;
			this.chkTotalCostDiff.Text = "Total Cost Diff";
			// 
			// rbAccount
			// 
			this.rbAccount.Location = new System.Drawing.Point(12, 116);
			this.rbAccount.Name = "rbAccount";
			this.rbAccount.Size = new System.Drawing.Size(188, 20);
			this.rbAccount.TabIndex = 4;
			this.rbAccount.Text = "Account";
			// 
			// rbCostItem
			// 
			this.rbCostItem.Location = new System.Drawing.Point(12, 142);
			this.rbCostItem.Name = "rbCostItem";
			this.rbCostItem.Size = new System.Drawing.Size(188, 20);
			this.rbCostItem.TabIndex = 5;
			this.rbCostItem.Text = "Cost Item";
			// 
			// rbCreateFromCbs
			// 
			this.rbCreateFromCbs.Location = new System.Drawing.Point(12, 168);
			this.rbCreateFromCbs.Name = "rbCreateFromCbs";
			this.rbCreateFromCbs.Size = new System.Drawing.Size(188, 20);
			this.rbCreateFromCbs.TabIndex = 6;
			this.rbCreateFromCbs.Text = "Create From Cbs";
			// 
			// rbCreateFromScratch
			// 
			this.rbCreateFromScratch.Location = new System.Drawing.Point(12, 194);
			this.rbCreateFromScratch.Name = "rbCreateFromScratch";
			this.rbCreateFromScratch.Size = new System.Drawing.Size(188, 20);
			this.rbCreateFromScratch.TabIndex = 7;
			this.rbCreateFromScratch.Text = "Create From Scratch";
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(507, 226);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 8;
			this.btnOK.Text = "OK";
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			// 
			// NewChangeForm
			// 
			this.AcceptButton = this.btnOK;
			this.ClientSize = new System.Drawing.Size(600, 272);
			this.Controls.Add(this.chkManHrsDiff);
			this.Controls.Add(this.chkQtyDiff);
			this.Controls.Add(this.chkSeparateChange);
			this.Controls.Add(this.chkTotalCostDiff);
			this.Controls.Add(this.rbAccount);
			this.Controls.Add(this.rbCostItem);
			this.Controls.Add(this.rbCreateFromCbs);
			this.Controls.Add(this.rbCreateFromScratch);
			this.Controls.Add(this.btnOK);
			this.Name = "NewChangeForm";
			this.Text = "New change";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected System.Windows.Forms.Button btnOK;
		protected System.Windows.Forms.CheckBox chkManHrsDiff;
		protected System.Windows.Forms.CheckBox chkQtyDiff;
		protected System.Windows.Forms.CheckBox chkSeparateChange;
		protected System.Windows.Forms.CheckBox chkTotalCostDiff;
		protected System.Windows.Forms.RadioButton rbAccount;
		protected System.Windows.Forms.RadioButton rbCostItem;
		protected System.Windows.Forms.RadioButton rbCreateFromCbs;
		protected System.Windows.Forms.RadioButton rbCreateFromScratch;
	}
}
