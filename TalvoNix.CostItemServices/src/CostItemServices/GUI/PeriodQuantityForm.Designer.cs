namespace TalvoNix.UserInterface {
	partial class PeriodQuantityForm {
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
			this.btnAdjustQuantities = new System.Windows.Forms.Button();
			this.btnOk = new System.Windows.Forms.Button();
			this.gridPoints = new TalvoNix.UserInterface.GridControlEx();
			this.lblQuantityRemainingValue = new System.Windows.Forms.Label();
			this.lblQuantityTotalValue = new System.Windows.Forms.Label();
			this.panel1 = new System.Windows.Forms.Panel();
			this.txtNumberOfPoints = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// lblQuantityRemainingValue
			// 
			this.lblQuantityRemainingValue.Location = new System.Drawing.Point(12, 12);
			this.lblQuantityRemainingValue.Name = "lblQuantityRemainingValue";
			this.lblQuantityRemainingValue.AutoSize = true;
			this.lblQuantityRemainingValue.TabIndex = 0;
			this.lblQuantityRemainingValue.Text = "Quantity Remaining Value";
			// 
			// lblQuantityTotalValue
			// 
			this.lblQuantityTotalValue.Location = new System.Drawing.Point(12, 38);
			this.lblQuantityTotalValue.Name = "lblQuantityTotalValue";
			this.lblQuantityTotalValue.AutoSize = true;
			this.lblQuantityTotalValue.TabIndex = 1;
			this.lblQuantityTotalValue.Text = "Quantity Total Value";
			// 
			// txtNumberOfPoints
			// 
			this.txtNumberOfPoints.Location = new System.Drawing.Point(12, 64);
			this.txtNumberOfPoints.Name = "txtNumberOfPoints";
			this.txtNumberOfPoints.Size = new System.Drawing.Size(188, 20);
			this.txtNumberOfPoints.TabIndex = 2;
			// 
			// gridPoints
			// 
			this.gridPoints.Location = new System.Drawing.Point(12, 90);
			this.gridPoints.Name = "gridPoints";
			this.gridPoints.Size = new System.Drawing.Size(576, 200);
			this.gridPoints.TabIndex = 3;
			// 
			// panel1
			// 
			this.panel1.Location = new System.Drawing.Point(12, 296);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(576, 200);
			this.panel1.TabIndex = 4;
			// 
			// btnAdjustQuantities
			// 
			this.btnAdjustQuantities.Location = new System.Drawing.Point(426, 508);
			this.btnAdjustQuantities.Name = "btnAdjustQuantities";
			this.btnAdjustQuantities.Size = new System.Drawing.Size(75, 23);
			this.btnAdjustQuantities.TabIndex = 5;
			this.btnAdjustQuantities.Text = "Adjust Quantities";
			// 
			// btnOk
			// 
			this.btnOk.Location = new System.Drawing.Point(507, 508);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(75, 23);
			this.btnOk.TabIndex = 6;
			this.btnOk.Text = "OK";
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			// 
			// PeriodQuantityForm
			// 
			this.AcceptButton = this.btnOk;
			this.ClientSize = new System.Drawing.Size(600, 554);
			this.Controls.Add(this.lblQuantityRemainingValue);
			this.Controls.Add(this.lblQuantityTotalValue);
			this.Controls.Add(this.txtNumberOfPoints);
			this.Controls.Add(this.gridPoints);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.btnAdjustQuantities);
			this.Controls.Add(this.btnOk);
			this.Name = "PeriodQuantityForm";
			this.Text = "Period quantity";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected System.Windows.Forms.Button btnAdjustQuantities;
		protected System.Windows.Forms.Button btnOk;
		protected TalvoNix.UserInterface.GridControlEx gridPoints;
		protected System.Windows.Forms.Label lblQuantityRemainingValue;
		protected System.Windows.Forms.Label lblQuantityTotalValue;
		protected System.Windows.Forms.Panel panel1;
		protected System.Windows.Forms.TextBox txtNumberOfPoints;
	}
}
