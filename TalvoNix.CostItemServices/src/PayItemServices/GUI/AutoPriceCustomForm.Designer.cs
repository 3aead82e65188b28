namespace TalvoNix.UserInterface {
	partial class AutoPriceCustomForm {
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
			this.btnTogglePBS = new System.Windows.Forms.Button();
			this.chkbxEvenRuns = new System.Windows.Forms.CheckBox();
			this.chkbxOverRuns = new System.Windows.Forms.CheckBox();
			this.chkbxOverwriteLocked = new System.Windows.Forms.CheckBox();
			this.chkbxQuote = new System.Windows.Forms.CheckBox();
			this.chkbxUnderRuns = new System.Windows.Forms.CheckBox();
			this.imagesWBS = new System.Windows.Forms.ImageList();
			this.lblAutoPriceTargetData = new System.Windows.Forms.Label();
			this.lblCurrentPriceData = new System.Windows.Forms.Label();
			this.lblDifferenceData = new System.Windows.Forms.Label();
			this.mDpController = this.DecimalPrecisionController;
			this.rdobtnCostWeights = new System.Windows.Forms.RadioButton();
			this.rdobtnUnitPriceWeights = new System.Windows.Forms.RadioButton();
			this.repositoryItemCheckBox = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
			this.repositoryItemReadOnly = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
			this.tlstExPBS = new TalvoNix.UserInterface.TreeListEx();
			this.SuspendLayout();
			// 
			// chkbxEvenRuns
			// 
			this.chkbxEvenRuns.Location = new System.Drawing.Point(12, 12);
			this.chkbxEvenRuns.Name = "chkbxEvenRuns";
			this.chkbxEvenRuns.Size = new System.Drawing.Size(188, 20);
			this.chkbxEvenRuns.TabIndex = 0;
			this.chkbxEvenRuns.Text = "Even Runs";
			// 
			// chkbxOverRuns
			// 
			this.chkbxOverRuns.Location = new System.Drawing.Point(12, 38);
			this.chkbxOverRuns.Name = "chkbxOverRuns";
			this.chkbxOverRuns.Size = new System.Drawing.Size(188, 20);
			this.chkbxOverRuns.TabIndex = 1;
			this.chkbxOverRuns.Text = "Over Runs";
			// 
			// chkbxOverwriteLocked
			// 
			this.chkbxOverwriteLocked.Location = new System.Drawing.Point(12, 64);
			this.chkbxOverwriteLocked.Name = "chkbxOverwriteLocked";
			this.chkbxOverwriteLocked.Size = new System.Drawing.Size(188, 20);
			this.chkbxOverwriteLocked.TabIndex = 2;
			this.chkbxOverwriteLocked.Text = "Overwrite Locked";
			// 
			// chkbxQuote
			// 
			this.chkbxQuote.Location = new System.Drawing.Point(12, 90);
			this.chkbxQuote.Name = "chkbxQuote";
			this.chkbxQuote.Size = new System.Drawing.Size(188, 20);
			this.chkbxQuote.TabIndex = 3;
			this.chkbxQuote.Text = "Quote";
			// 
			// chkbxUnderRuns
			// 
			this.chkbxUnderRuns.Location = new System.Drawing.Point(12, 116);
			this.chkbxUnderRuns.Name = "chkbxUnderRuns";
			this.chkbxUnderRuns.Size = new System.Drawing.Size(188, 20);
			this.chkbxUnderRuns.TabIndex = 4;
			this.chkbxUnderRuns.Text = "Under Runs";
			// 
			// lblAutoPriceTargetData
			// 
			this.lblAutoPriceTargetData.Location = new System.Drawing.Point(12, 142);
			this.lblAutoPriceTargetData.Name = "lblAutoPriceTargetData";
			this.lblAutoPriceTargetData.AutoSize = true;
			this.lblAutoPriceTargetData.TabIndex = 5;
			this.lblAutoPriceTargetData.Text = "Auto Price Target Data";
			// 
			// lblCurrentPriceData
			// 
			this.lblCurrentPriceData.Location = new System.Drawing.Point(12, 168);
			this.lblCurrentPriceData.Name = "lblCurrentPriceData";
			this.lblCurrentPriceData.AutoSize = true;
			this.lblCurrentPriceData.TabIndex = 6;
			this.lblCurrentPriceData.Text = "Current Price Data";
			// 
			// lblDifferenceData
			// 
			this.lblDifferenceData.Location = new System.Drawing.Point(12, 194);
			this.lblDifferenceData.Name = "lblDifferenceData";
			this.lblDifferenceData.AutoSize = true;
			this.lblDifferenceData.TabIndex = 7;
			this.lblDifferenceData.Text = "Difference Data";
			// 
			// rdobtnCostWeights
			// 
			this.rdobtnCostWeights.Location = new System.Drawing.Point(12, 220);
			this.rdobtnCostWeights.Name = "rdobtnCostWeights";
			this.rdobtnCostWeights.Size = new System.Drawing.Size(188, 20);
			this.rdobtnCostWeights.TabIndex = 8;
			this.rdobtnCostWeights.Text = "Cost Weights";
			// 
			// rdobtnUnitPriceWeights
			// 
			this.rdobtnUnitPriceWeights.Location = new System.Drawing.Point(12, 246);
			this.rdobtnUnitPriceWeights.Name = "rdobtnUnitPriceWeights";
			this.rdobtnUnitPriceWeights.Size = new System.Drawing.Size(188, 20);
			this.rdobtnUnitPriceWeights.TabIndex = 9;
			this.rdobtnUnitPriceWeights.Text = "Unit Price Weights";
			// 
			// tlstExPBS
			// 
			this.tlstExPBS.Location = new System.Drawing.Point(12, 272);
			this.tlstExPBS.Name = "tlstExPBS";
			this.tlstExPBS.Size = new System.Drawing.Size(576, 200);
			this.tlstExPBS.TabIndex = 10;
			// 
			// btnTogglePBS
			// 
			this.btnTogglePBS.Location = new System.Drawing.Point(507, 484);
			this.btnTogglePBS.Name = "btnTogglePBS";
			this.btnTogglePBS.Size = new System.Drawing.Size(75, 23);
			this.btnTogglePBS.TabIndex = 11;
			this.btnTogglePBS.Text = "Toggle PBS";
			// 
			// AutoPriceCustomForm
			// 
			this.ClientSize = new System.Drawing.Size(600, 530);
			this.Controls.Add(this.chkbxEvenRuns);
			this.Controls.Add(this.chkbxOverRuns);
			this.Controls.Add(this.chkbxOverwriteLocked);
			this.Controls.Add(this.chkbxQuote);
			this.Controls.Add(this.chkbxUnderRuns);
			this.Controls.Add(this.lblAutoPriceTargetData);
			this.Controls.Add(this.lblCurrentPriceData);
			this.Controls.Add(this.lblDifferenceData);
			this.Controls.Add(this.rdobtnCostWeights);
			this.Controls.Add(this.rdobtnUnitPriceWeights);
			this.Controls.Add(this.tlstExPBS);
			this.Controls.Add(this.btnTogglePBS);
			this.Name = "AutoPriceCustomForm";
			this.Text = "Auto price custom";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected System.Windows.Forms.Button btnTogglePBS;
		protected System.Windows.Forms.CheckBox chkbxEvenRuns;
		protected System.Windows.Forms.CheckBox chkbxOverRuns;
		protected System.Windows.Forms.CheckBox chkbxOverwriteLocked;
		protected System.Windows.Forms.CheckBox chkbxQuote;
		protected System.Windows.Forms.CheckBox chkbxUnderRuns;
		protected System.Windows.Forms.ImageList imagesWBS;
		protected System.Windows.Forms.Label lblAutoPriceTargetData;
		protected System.Windows.Forms.Label lblCurrentPriceData;
		protected System.Windows.Forms.Label lblDifferenceData;
		protected TalvoNix.UserInterface.DecimalPrecisionController mDpController;
		protected System.Windows.Forms.RadioButton rdobtnCostWeights;
		protected System.Windows.Forms.RadioButton rdobtnUnitPriceWeights;
		protected DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit repositoryItemCheckBox;
		protected DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemReadOnly;
		protected TalvoNix.UserInterface.TreeListEx tlstExPBS;
	}
}
