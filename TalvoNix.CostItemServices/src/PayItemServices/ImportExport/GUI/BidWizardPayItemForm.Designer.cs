namespace TalvoNix.UserInterface {
	partial class BidWizardPayItemForm {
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
			this.btnChangeMatchingRules = new System.Windows.Forms.Button();
			this.btnToggle = new System.Windows.Forms.Button();
			this.gridPayItems = new TalvoNix.UserInterface.GridControlEx();
			this.mDpController = this.DecimalPrecisionController;
			this.SuspendLayout();
			// 
			// gridPayItems
			// 
			this.gridPayItems.Location = new System.Drawing.Point(12, 52);
			this.gridPayItems.Name = "gridPayItems";
			this.gridPayItems.Size = new System.Drawing.Size(576, 200);
			this.gridPayItems.TabIndex = 0;
			// 
			// btnChangeMatchingRules
			// 
			this.btnChangeMatchingRules.Location = new System.Drawing.Point(426, 264);
			this.btnChangeMatchingRules.Name = "btnChangeMatchingRules";
			this.btnChangeMatchingRules.Size = new System.Drawing.Size(75, 23);
			this.btnChangeMatchingRules.TabIndex = 1;
			this.btnChangeMatchingRules.Text = "Change Matching Rules";
			// 
			// btnToggle
			// 
			this.btnToggle.Location = new System.Drawing.Point(507, 264);
			this.btnToggle.Name = "btnToggle";
			this.btnToggle.Size = new System.Drawing.Size(75, 23);
			this.btnToggle.TabIndex = 2;
			this.btnToggle.Text = "Toggle";
			// 
			// BidWizardPayItemForm
			// 
			this.ClientSize = new System.Drawing.Size(600, 350);
			this.Controls.Add(this.gridPayItems);
			this.Controls.Add(this.btnChangeMatchingRules);
			this.Controls.Add(this.btnToggle);
			this.Name = "BidWizardPayItemForm";
			this.Text = "Bid wizard pay item";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected System.Windows.Forms.Button btnChangeMatchingRules;
		protected System.Windows.Forms.Button btnToggle;
		protected TalvoNix.UserInterface.GridControlEx gridPayItems;
		protected TalvoNix.UserInterface.DecimalPrecisionController mDpController;
	}
}
