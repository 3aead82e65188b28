namespace TalvoNix.UserInterface {
	partial class ForecastItemQuantityDecisionForm {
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
			this.rbKeepTotal = new System.Windows.Forms.RadioButton();
			this.rbChangeTotal = new System.Windows.Forms.RadioButton();
			this.btnOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblQuestion
			// 
			this.lblQuestion.Location = new System.Drawing.Point(12, 12);
			this.lblQuestion.Name = "lblQuestion";
			this.lblQuestion.Size = new System.Drawing.Size(360, 20);
			this.lblQuestion.TabIndex = 0;
			this.lblQuestion.Text = "The quantity of the forecast item has changed.";
			// 
			// rbKeepTotal
			// 
			this.rbKeepTotal.Location = new System.Drawing.Point(24, 38);
			this.rbKeepTotal.Name = "rbKeepTotal";
			this.rbKeepTotal.Size = new System.Drawing.Size(348, 20);
			this.rbKeepTotal.TabIndex = 1;
			this.rbKeepTotal.Text = "Keep the total cost (change the unit cost)";
			this.rbKeepTotal.Checked = true;
			this.rbKeepTotal.TabStop = true;
			// 
			// rbChangeTotal
			// 
			this.rbChangeTotal.Location = new System.Drawing.Point(24, 62);
			this.rbChangeTotal.Name = "rbChangeTotal";
			this.rbChangeTotal.Size = new System.Drawing.Size(348, 20);
			this.rbChangeTotal.TabIndex = 2;
			this.rbChangeTotal.Text = "Change the total cost (keep the unit cost)";
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(297, 95);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 3;
			this.btnOK.Text = "OK";
			// 
			// ForecastItemQuantityDecisionForm
			// 
			this.AcceptButton = this.btnOK;
			this.ClientSize = new System.Drawing.Size(384, 130);
			this.Controls.Add(this.lblQuestion);
			this.Controls.Add(this.rbKeepTotal);
			this.Controls.Add(this.rbChangeTotal);
			this.Controls.Add(this.btnOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ForecastItemQuantityDecisionForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Forecast Quantity Change";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Label lblQuestion;
		private System.Windows.Forms.RadioButton rbKeepTotal;
		private System.Windows.Forms.RadioButton rbChangeTotal;
		private System.Windows.Forms.Button btnOK;
	}
}
