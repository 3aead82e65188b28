namespace TalvoNix.UserInterface {
	partial class NewDependentCostItemForm {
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
			this.rbAssemblyUtilization = new System.Windows.Forms.RadioButton();
			this.rbBondTable = new System.Windows.Forms.RadioButton();
			this.rbDirectCosts = new System.Windows.Forms.RadioButton();
			this.rbEquipHours = new System.Windows.Forms.RadioButton();
			this.rbIndirectCosts = new System.Windows.Forms.RadioButton();
			this.rbJobFinanceCost = new System.Windows.Forms.RadioButton();
			this.rbJobPrice = new System.Windows.Forms.RadioButton();
			this.rbManHours = new System.Windows.Forms.RadioButton();
			this.rbResourceUtilization = new System.Windows.Forms.RadioButton();
			this.SuspendLayout();
			// 
			// rbAssemblyUtilization
			// 
			this.rbAssemblyUtilization.Location = new System.Drawing.Point(12, 12);
			this.rbAssemblyUtilization.Name = "rbAssemblyUtilization";
			this.rbAssemblyUtilization.Size = new System.Drawing.Size(188, 20);
			this.rbAssemblyUtilization.TabIndex = 0;
			this.rbAssemblyUtilization.Text = "Assembly Utilization";
			// 
			// rbBondTable
			// 
			this.rbBondTable.Location = new System.Drawing.Point(12, 38);
			this.rbBondTable.Name = "rbBondTable";
			this.rbBondTable.Size = new System.Drawing.Size(188, 20);
			this.rbBondTable.TabIndex = 1;
			this.rbBondTable.Text = "Bond Table";
			// 
			// rbDirectCosts
			// 
			this.rbDirectCosts.Location = new System.Drawing.Point(12, 64);
			this.rbDirectCosts.Name = "rbDirectCosts";
			this.rbDirectCosts.Size = new System.Drawing.Size(188, 20);
			this.rbDirectCosts.TabIndex = 2;
			this.rbDirectCosts.Text = "Direct Costs";
			// 
			// rbEquipHours
			// 
			this.rbEquipHours.Location = new System.Drawing.Point(12, 90);
			this.rbEquipHours.Name = "rbEquipHours";
			this.rbEquipHours.Size = new System.Drawing.Size(188, 20);
			this.rbEquipHours.TabIndex = 3;
			this.rbEquipHours.Text = "Equip Hours";
			// 
			// rbIndirectCosts
			// 
			this.rbIndirectCosts.Location = new System.Drawing.Point(12, 116);
			this.rbIndirectCosts.Name = "rbIndirectCosts";
			this.rbIndirectCosts.Size = new System.Drawing.Size(188, 20);
			this.rbIndirectCosts.TabIndex = 4;
			this.rbIndirectCosts.Text = "Indirect Costs";
			// 
			// rbJobFinanceCost
			// 
			this.rbJobFinanceCost.Location = new System.Drawing.Point(12, 142);
			this.rbJobFinanceCost.Name = "rbJobFinanceCost";
			this.rbJobFinanceCost.Size = new System.Drawing.Size(188, 20);
			this.rbJobFinanceCost.TabIndex = 5;
			this.rbJobFinanceCost.Text = "Job Finance Cost";
			// 
			// rbJobPrice
			// 
			this.rbJobPrice.Location = new System.Drawing.Point(12, 168);
			this.rbJobPrice.Name = "rbJobPrice";
			this.rbJobPrice.Size = new System.Drawing.Size(188, 20);
			this.rbJobPrice.TabIndex = 6;
			this.rbJobPrice.Text = "Job Price";
			// 
			// rbManHours
			// 
			this.rbManHours.Location = new System.Drawing.Point(12, 194);
			this.rbManHours.Name = "rbManHours";
			this.rbManHours.Size = new System.Drawing.Size(188, 20);
			this.rbManHours.TabIndex = 7;
			this.rbManHours.Text = "Man Hours";
			// 
			// rbResourceUtilization
			// 
			this.rbResourceUtilization.Location = new System.Drawing.Point(12, 220);
			this.rbResourceUtilization.Name = "rbResourceUtilization";
			this.rbResourceUtilization.Size = new System.Drawing.Size(188, 20);
			this.rbResourceUtilization.TabIndex = 8;
			this.rbResourceUtilization.Text = "Resource Utilization";
			// 
			// NewDependentCostItemForm
			// 
			this.ClientSize = new System.Drawing.Size(600, 258);
			this.Controls.Add(this.rbAssemblyUtilization);
			this.Controls.Add(this.rbBondTable);
			this.Controls.Add(this.rbDirectCosts);
			this.Controls.Add(this.rbEquipHours);
			this.Controls.Add(this.rbIndirectCosts);
			this.Controls.Add(this.rbJobFinanceCost);
			this.Controls.Add(this.rbJobPrice);
			this.Controls.Add(this.rbManHours);
			this.Controls.Add(this.rbResourceUtilization);
			this.Name = "NewDependentCostItemForm";
			this.Text = "New dependent cost item";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected System.Windows.Forms.RadioButton rbAssemblyUtilization;
		protected System.Windows.Forms.RadioButton rbBondTable;
		protected System.Windows.Forms.RadioButton rbDirectCosts;
		protected System.Windows.Forms.RadioButton rbEquipHours;
		protected System.Windows.Forms.RadioButton rbIndirectCosts;
		protected System.Windows.Forms.RadioButton rbJobFinanceCost;
		protected System.Windows.Forms.RadioButton rbJobPrice;
		protected System.Windows.Forms.RadioButton rbManHours;
		protected System.Windows.Forms.RadioButton rbResourceUtilization;
	}
}
