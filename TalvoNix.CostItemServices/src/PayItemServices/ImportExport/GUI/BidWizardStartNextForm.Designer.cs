namespace TalvoNix.UserInterface {
	partial class BidWizardStartNextForm {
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
			this.lblAddCostItems1 = new System.Windows.Forms.Label();
			this.optAddCostItems = new System.Windows.Forms.RadioButton();
			this.optSelectCostItems = new System.Windows.Forms.RadioButton();
			this.optSelectPayItems = new System.Windows.Forms.RadioButton();
			this.SuspendLayout();
			// 
			// lblAddCostItems1
			// 
			this.lblAddCostItems1.Location = new System.Drawing.Point(12, 52);
			this.lblAddCostItems1.Name = "lblAddCostItems1";
			this.lblAddCostItems1.AutoSize = true;
			this.lblAddCostItems1.TabIndex = 0;
			this.lblAddCostItems1.Text = "Add Cost Items1";
			// 
			// optAddCostItems
			// 
			this.optAddCostItems.Location = new System.Drawing.Point(12, 78);
			this.optAddCostItems.Name = "optAddCostItems";
			this.optAddCostItems.Size = new System.Drawing.Size(188, 20);
			this.optAddCostItems.TabIndex = 1;
			this.optAddCostItems.Text = "Add Cost Items";
			// 
			// optSelectCostItems
			// 
			this.optSelectCostItems.Location = new System.Drawing.Point(12, 104);
			this.optSelectCostItems.Name = "optSelectCostItems";
			this.optSelectCostItems.Size = new System.Drawing.Size(188, 20);
			this.optSelectCostItems.TabIndex = 2;
			this.optSelectCostItems.Text = "Select Cost Items";
			// 
			// optSelectPayItems
			// 
			this.optSelectPayItems.Location = new System.Drawing.Point(12, 130);
			this.optSelectPayItems.Name = "optSelectPayItems";
			this.optSelectPayItems.Size = new System.Drawing.Size(188, 20);
			this.optSelectPayItems.TabIndex = 3;
			this.optSelectPayItems.Text = "Select Pay Items";
			// 
			// BidWizardStartNextForm
			// 
			this.ClientSize = new System.Drawing.Size(600, 208);
			this.Controls.Add(this.lblAddCostItems1);
			this.Controls.Add(this.optAddCostItems);
			this.Controls.Add(this.optSelectCostItems);
			this.Controls.Add(this.optSelectPayItems);
			this.Name = "BidWizardStartNextForm";
			this.Text = "Bid wizard start next";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected System.Windows.Forms.Label lblAddCostItems1;
		protected System.Windows.Forms.RadioButton optAddCostItems;
		protected System.Windows.Forms.RadioButton optSelectCostItems;
		protected System.Windows.Forms.RadioButton optSelectPayItems;
	}
}
