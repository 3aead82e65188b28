namespace TalvoNix.UserInterface {
	partial class ProductionControl {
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
			this.tlpMain = new System.Windows.Forms.TableLayoutPanel();
			this.lblProductivityFactorAsteriskExplanation = new System.Windows.Forms.Label();
			this.gridProduction = new TalvoNix.UserInterface.GridControlEx();
			this.gridView = new TalvoNix.UserInterface.GridViewEx();
			this.SuspendLayout();
			// 
			// lblProductivityFactorAsteriskExplanation
			// 
			this.lblProductivityFactorAsteriskExplanation.Location = new System.Drawing.Point(12, 12);
			this.lblProductivityFactorAsteriskExplanation.Name = "lblProductivityFactorAsteriskExplanation";
			this.lblProductivityFactorAsteriskExplanation.AutoSize = true;
			this.lblProductivityFactorAsteriskExplanation.TabIndex = 0;
			this.lblProductivityFactorAsteriskExplanation.Text = "Productivity Factor Asterisk Explanation";
			// 
			// tlpMain
			// 
			this.tlpMain.Location = new System.Drawing.Point(12, 38);
			this.tlpMain.Name = "tlpMain";
			this.tlpMain.Size = new System.Drawing.Size(576, 200);
			this.tlpMain.TabIndex = 1;
			// 
			// gridProduction
			// 
			this.gridProduction.Location = new System.Drawing.Point(12, 244);
			this.gridProduction.Name = "gridProduction";
			this.gridProduction.Size = new System.Drawing.Size(576, 200);
			this.gridProduction.TabIndex = 2;
			this.gridProduction.MainView = this.gridView;
			this.tlpMain.ColumnCount = 4;
			this.tlpMain.RowCount = 1;
			// 
			// ProductionControl
			// 
			this.Size = new System.Drawing.Size(600, 462);
			this.Controls.Add(this.lblProductivityFactorAsteriskExplanation);
			this.Controls.Add(this.tlpMain);
			this.Controls.Add(this.gridProduction);
			this.Name = "ProductionControl";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		public System.Windows.Forms.TableLayoutPanel tlpMain;
		public System.Windows.Forms.Label lblProductivityFactorAsteriskExplanation;
		public TalvoNix.UserInterface.GridControlEx gridProduction;
		public TalvoNix.UserInterface.GridViewEx gridView;
	}
}
