namespace TalvoNix.UserInterface {
	partial class TotalCostDecisionForm {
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
			this.lblQuestion = new System.Windows.Forms.Label();
			this.rbChangeTotal = new System.Windows.Forms.RadioButton();
			this.rbKeepTotal = new System.Windows.Forms.RadioButton();
			this.chkKeepSubordinates = new System.Windows.Forms.CheckBox();
			this.chkAlwaysChange = new System.Windows.Forms.CheckBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblQuestion
			// 
			this.lblQuestion.Location = new System.Drawing.Point(12, 12);
			this.lblQuestion.Name = "lblQuestion";
			this.lblQuestion.Size = new System.Drawing.Size(360, 20);
			this.lblQuestion.TabIndex = 0;
			this.lblQuestion.Text = "The quantity of the cost item has changed.";
			// 
			// rbChangeTotal
			// 
			this.rbChangeTotal.Checked = true;
			this.rbChangeTotal.Location = new System.Drawing.Point(24, 38);
			this.rbChangeTotal.Name = "rbChangeTotal";
			this.rbChangeTotal.Size = new System.Drawing.Size(348, 20);
			this.rbChangeTotal.TabIndex = 1;
			this.rbChangeTotal.TabStop = true;
			this.rbChangeTotal.Text = "Change the total cost (keep the unit cost)";
			// 
			// rbKeepTotal
			// 
			this.rbKeepTotal.Location = new System.Drawing.Point(24, 62);
			this.rbKeepTotal.Name = "rbKeepTotal";
			this.rbKeepTotal.Size = new System.Drawing.Size(348, 20);
			this.rbKeepTotal.TabIndex = 2;
			this.rbKeepTotal.Text = "Keep the total cost (change the unit cost)";
			// 
			// chkKeepSubordinates
			// 
			this.chkKeepSubordinates.Checked = true;
			this.chkKeepSubordinates.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkKeepSubordinates.Location = new System.Drawing.Point(24, 92);
			this.chkKeepSubordinates.Name = "chkKeepSubordinates";
			this.chkKeepSubordinates.Size = new System.Drawing.Size(348, 20);
			this.chkKeepSubordinates.TabIndex = 3;
			this.chkKeepSubordinates.Text = "Keep the quantities of the subordinate items";
			// 
			// chkAlwaysChange
			// 
			this.chkAlwaysChange.Location = new System.Drawing.Point(12, 126);
			this.chkAlwaysChange.Name = "chkAlwaysChange";
			this.chkAlwaysChange.Size = new System.Drawing.Size(270, 20);
			this.chkAlwaysChange.TabIndex = 4;
			this.chkAlwaysChange.Text = "Always do this without asking";
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(297, 124);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 5;
			this.btnOK.Text = "OK";
			// 
			// TotalCostDecisionForm
			// 
			this.AcceptButton = this.btnOK;
			this.ClientSize = new System.Drawing.Size(384, 159);
			this.Controls.Add(this.lblQuestion);
			this.Controls.Add(this.rbChangeTotal);
			this.Controls.Add(this.rbKeepTotal);
			this.Controls.Add(this.chkKeepSubordinates);
			this.Controls.Add(this.chkAlwaysChange);
			this.Controls.Add(this.btnOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TotalCostDecisionForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Quantity Change";
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.Label lblQuestion;
		private System.Windows.Forms.RadioButton rbChangeTotal;
		private System.Windows.Forms.RadioButton rbKeepTotal;
		private System.Windows.Forms.CheckBox chkKeepSubordinates;
		private System.Windows.Forms.CheckBox chkAlwaysChange;
		private System.Windows.Forms.Button btnOK;
	}
}
