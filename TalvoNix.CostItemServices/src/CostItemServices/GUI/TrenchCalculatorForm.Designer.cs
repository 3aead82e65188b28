namespace TalvoNix.UserInterface {
	partial class TrenchCalculatorForm {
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
			this.btnLoadConfiguration = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnSaveConfiguration = new System.Windows.Forms.Button();
			this.btnToggleMetric = new System.Windows.Forms.Button();
			this.cbPopulateCostItemQuantity = new System.Windows.Forms.CheckBox();
			this.cbPopulateExcavatedCostItemQuantity = new System.Windows.Forms.CheckBox();
			this.lblBeddingVolume = new System.Windows.Forms.Label();
			this.lblBeddingWeight = new System.Windows.Forms.Label();
			this.lblLiftElevation = new System.Windows.Forms.Label();
			this.lblTotalExcavatedVolume = new System.Windows.Forms.Label();
			this.lblTotalExcavationVolume = new System.Windows.Forms.Label();
			this.lblTotalPipeQuantity = new System.Windows.Forms.Label();
			this.rbBedding1 = new System.Windows.Forms.RadioButton();
			this.rbBedding2 = new System.Windows.Forms.RadioButton();
			this.rbBedding3 = new System.Windows.Forms.RadioButton();
			this.rbBedding4 = new System.Windows.Forms.RadioButton();
			this.trenchRendererControl1 = new TalvoNix.UserInterface.TrenchRendererControl();
			this.txtBeddingConversion = new System.Windows.Forms.TextBox();
			this.txtBeddingElevation = new System.Windows.Forms.TextBox();
			this.txtCompactionBedding = new System.Windows.Forms.TextBox();
			this.txtHingeHeight = new System.Windows.Forms.TextBox();
			this.txtLength = new System.Windows.Forms.TextBox();
			this.txtPipeDepth = new System.Windows.Forms.TextBox();
			this.txtPipeDiameter = new System.Windows.Forms.TextBox();
			this.txtSwellFactor = new System.Windows.Forms.TextBox();
			this.txtTrenchDepth = new System.Windows.Forms.TextBox();
			this.txtTrenchSlope = new System.Windows.Forms.TextBox();
			this.txtTrenchWidth = new System.Windows.Forms.TextBox();
			this.txtWasteFactor = new System.Windows.Forms.TextBox();
			this.lkupBeddingVolumeResource = new TalvoNix.UserInterface.LookUpEditEx();
			this.lkupBeddingWeightResource = new TalvoNix.UserInterface.LookUpEditEx();
			this.lkupPipeQuantityResource = new TalvoNix.UserInterface.LookUpEditEx();
			this.SuspendLayout();
			// 
			// cbPopulateCostItemQuantity
			// 
			this.cbPopulateCostItemQuantity.Location = new System.Drawing.Point(12, 12);
			this.cbPopulateCostItemQuantity.Name = "cbPopulateCostItemQuantity";
			this.cbPopulateCostItemQuantity.Size = new System.Drawing.Size(188, 20);
			this.cbPopulateCostItemQuantity.TabIndex = 0;
			this.cbPopulateCostItemQuantity.Text = "Populate Cost Item Quantity";
			// 
			// cbPopulateExcavatedCostItemQuantity
			// 
			this.cbPopulateExcavatedCostItemQuantity.Location = new System.Drawing.Point(12, 38);
			this.cbPopulateExcavatedCostItemQuantity.Name = "cbPopulateExcavatedCostItemQuantity";
			this.cbPopulateExcavatedCostItemQuantity.Size = new System.Drawing.Size(188, 20);
			this.cbPopulateExcavatedCostItemQuantity.TabIndex = 1;
			this.cbPopulateExcavatedCostItemQuantity.Text = "Populate Excavated Cost Item Quantity";
			// 
			// lblBeddingVolume
			// 
			this.lblBeddingVolume.Location = new System.Drawing.Point(12, 64);
			this.lblBeddingVolume.Name = "lblBeddingVolume";
			this.lblBeddingVolume.AutoSize = true;
			this.lblBeddingVolume.TabIndex = 2;
			this.lblBeddingVolume.Text = "Bedding Volume";
			// 
			// lblBeddingWeight
			// 
			this.lblBeddingWeight.Location = new System.Drawing.Point(12, 90);
			this.lblBeddingWeight.Name = "lblBeddingWeight";
			this.lblBeddingWeight.AutoSize = true;
			this.lblBeddingWeight.TabIndex = 3;
			this.lblBeddingWeight.Text = "Bedding Weight";
			// 
			// lblLiftElevation
			// 
			this.lblLiftElevation.Location = new System.Drawing.Point(12, 116);
			this.lblLiftElevation.Name = "lblLiftElevation";
			this.lblLiftElevation.AutoSize = true;
			this.lblLiftElevation.TabIndex = 4;
			this.lblLiftElevation.Text = "Lift Elevation";
			// 
			// lblTotalExcavatedVolume
			// 
			this.lblTotalExcavatedVolume.Location = new System.Drawing.Point(12, 142);
			this.lblTotalExcavatedVolume.Name = "lblTotalExcavatedVolume";
			this.lblTotalExcavatedVolume.AutoSize = true;
			this.lblTotalExcavatedVolume.TabIndex = 5;
			this.lblTotalExcavatedVolume.Text = "Total Excavated Volume";
			// 
			// lblTotalExcavationVolume
			// 
			this.lblTotalExcavationVolume.Location = new System.Drawing.Point(12, 168);
			this.lblTotalExcavationVolume.Name = "lblTotalExcavationVolume";
			this.lblTotalExcavationVolume.AutoSize = true;
			this.lblTotalExcavationVolume.TabIndex = 6;
			this.lblTotalExcavationVolume.Text = "Total Excavation Volume";
			// 
			// lblTotalPipeQuantity
			// 
			this.lblTotalPipeQuantity.Location = new System.Drawing.Point(12, 194);
			this.lblTotalPipeQuantity.Name = "lblTotalPipeQuantity";
			this.lblTotalPipeQuantity.AutoSize = true;
			this.lblTotalPipeQuantity.TabIndex = 7;
			this.lblTotalPipeQuantity.Text = "Total Pipe Quantity";
			// 
			// rbBedding1
			// 
			this.rbBedding1.Location = new System.Drawing.Point(12, 220);
			this.rbBedding1.Name = "rbBedding1";
			this.rbBedding1.Size = new System.Drawing.Size(188, 20);
			this.rbBedding1.TabIndex = 8;
			this.rbBedding1.Text = "Bedding1";
			// 
			// rbBedding2
			// 
			this.rbBedding2.Location = new System.Drawing.Point(12, 246);
			this.rbBedding2.Name = "rbBedding2";
			this.rbBedding2.Size = new System.Drawing.Size(188, 20);
			this.rbBedding2.TabIndex = 9;
			this.rbBedding2.Text = "Bedding2";
			// 
			// rbBedding3
			// 
			this.rbBedding3.Location = new System.Drawing.Point(12, 272);
			this.rbBedding3.Name = "rbBedding3";
			this.rbBedding3.Size = new System.Drawing.Size(188, 20);
			this.rbBedding3.TabIndex = 10;
			this.rbBedding3.Text = "Bedding3";
			// 
			// rbBedding4
			// 
			this.rbBedding4.Location = new System.Drawing.Point(12, 298);
			this.rbBedding4.Name = "rbBedding4";
			this.rbBedding4.Size = new System.Drawing.Size(188, 20);
			this.rbBedding4.TabIndex = 11;
			this.rbBedding4.Text = "Bedding4";
			// 
			// txtBeddingConversion
			// 
			this.txtBeddingConversion.Location = new System.Drawing.Point(12, 324);
			this.txtBeddingConversion.Name = "txtBeddingConversion";
			this.txtBeddingConversion.Size = new System.Drawing.Size(188, 20);
			this.txtBeddingConversion.TabIndex = 12;
			// 
			// txtBeddingElevation
			// 
			this.txtBeddingElevation.Location = new System.Drawing.Point(12, 350);
			this.txtBeddingElevation.Name = "txtBeddingElevation";
			this.txtBeddingElevation.Size = new System.Drawing.Size(188, 20);
			this.txtBeddingElevation.TabIndex = 13;
			// 
			// txtCompactionBedding
			// 
			this.txtCompactionBedding.Location = new System.Drawing.Point(12, 376);
			this.txtCompactionBedding.Name = "txtCompactionBedding";
			this.txtCompactionBedding.Size = new System.Drawing.Size(188, 20);
			this.txtCompactionBedding.TabIndex = 14;
			// 
			// txtHingeHeight
			// 
			this.txtHingeHeight.Location = new System.Drawing.Point(12, 402);
			this.txtHingeHeight.Name = "txtHingeHeight";
			this.txtHingeHeight.Size = new System.Drawing.Size(188, 20);
			this.txtHingeHeight.TabIndex = 15;
			// 
			// txtLength
			// 
			this.txtLength.Location = new System.Drawing.Point(12, 428);
			this.txtLength.Name = "txtLength";
			this.txtLength.Size = new System.Drawing.Size(188, 20);
			this.txtLength.TabIndex = 16;
			// 
			// txtPipeDepth
			// 
			this.txtPipeDepth.Location = new System.Drawing.Point(12, 454);
			this.txtPipeDepth.Name = "txtPipeDepth";
			this.txtPipeDepth.Size = new System.Drawing.Size(188, 20);
			this.txtPipeDepth.TabIndex = 17;
			// 
			// txtPipeDiameter
			// 
			this.txtPipeDiameter.Location = new System.Drawing.Point(212, 12);
			this.txtPipeDiameter.Name = "txtPipeDiameter";
			this.txtPipeDiameter.Size = new System.Drawing.Size(188, 20);
			this.txtPipeDiameter.TabIndex = 18;
			// 
			// txtSwellFactor
			// 
			this.txtSwellFactor.Location = new System.Drawing.Point(212, 38);
			this.txtSwellFactor.Name = "txtSwellFactor";
			this.txtSwellFactor.Size = new System.Drawing.Size(188, 20);
			this.txtSwellFactor.TabIndex = 19;
			// 
			// txtTrenchDepth
			// 
			this.txtTrenchDepth.Location = new System.Drawing.Point(212, 64);
			this.txtTrenchDepth.Name = "txtTrenchDepth";
			this.txtTrenchDepth.Size = new System.Drawing.Size(188, 20);
			this.txtTrenchDepth.TabIndex = 20;
			// 
			// txtTrenchSlope
			// 
			this.txtTrenchSlope.Location = new System.Drawing.Point(212, 90);
			this.txtTrenchSlope.Name = "txtTrenchSlope";
			this.txtTrenchSlope.Size = new System.Drawing.Size(188, 20);
			this.txtTrenchSlope.TabIndex = 21;
			// 
			// txtTrenchWidth
			// 
			this.txtTrenchWidth.Location = new System.Drawing.Point(212, 116);
			this.txtTrenchWidth.Name = "txtTrenchWidth";
			this.txtTrenchWidth.Size = new System.Drawing.Size(188, 20);
			this.txtTrenchWidth.TabIndex = 22;
			// 
			// txtWasteFactor
			// 
			this.txtWasteFactor.Location = new System.Drawing.Point(212, 142);
			this.txtWasteFactor.Name = "txtWasteFactor";
			this.txtWasteFactor.Size = new System.Drawing.Size(188, 20);
			this.txtWasteFactor.TabIndex = 23;
			// 
			// lkupBeddingVolumeResource
			// 
			this.lkupBeddingVolumeResource.Location = new System.Drawing.Point(212, 168);
			this.lkupBeddingVolumeResource.Name = "lkupBeddingVolumeResource";
			this.lkupBeddingVolumeResource.Size = new System.Drawing.Size(188, 20);
			this.lkupBeddingVolumeResource.TabIndex = 24;
			// 
			// lkupBeddingWeightResource
			// 
			this.lkupBeddingWeightResource.Location = new System.Drawing.Point(212, 194);
			this.lkupBeddingWeightResource.Name = "lkupBeddingWeightResource";
			this.lkupBeddingWeightResource.Size = new System.Drawing.Size(188, 20);
			this.lkupBeddingWeightResource.TabIndex = 25;
			// 
			// lkupPipeQuantityResource
			// 
			this.lkupPipeQuantityResource.Location = new System.Drawing.Point(212, 220);
			this.lkupPipeQuantityResource.Name = "lkupPipeQuantityResource";
			this.lkupPipeQuantityResource.Size = new System.Drawing.Size(188, 20);
			this.lkupPipeQuantityResource.TabIndex = 26;
			// 
			// trenchRendererControl1
			// 
			this.trenchRendererControl1.Location = new System.Drawing.Point(12, 480);
			this.trenchRendererControl1.Name = "trenchRendererControl1";
			this.trenchRendererControl1.Size = new System.Drawing.Size(576, 200);
			this.trenchRendererControl1.TabIndex = 27;
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(183, 692);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 28;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			// 
			// btnLoadConfiguration
			// 
			this.btnLoadConfiguration.Location = new System.Drawing.Point(264, 692);
			this.btnLoadConfiguration.Name = "btnLoadConfiguration";
			this.btnLoadConfiguration.Size = new System.Drawing.Size(75, 23);
			this.btnLoadConfiguration.TabIndex = 29;
			this.btnLoadConfiguration.Text = "Load Configuration";
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(345, 692);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 30;
			this.btnOK.Text = "OK";
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			// 
			// btnSaveConfiguration
			// 
			this.btnSaveConfiguration.Location = new System.Drawing.Point(426, 692);
			this.btnSaveConfiguration.Name = "btnSaveConfiguration";
			this.btnSaveConfiguration.Size = new System.Drawing.Size(75, 23);
			this.btnSaveConfiguration.TabIndex = 31;
			this.btnSaveConfiguration.Text = "Save Configuration";
			// 
			// btnToggleMetric
			// 
			this.btnToggleMetric.Location = new System.Drawing.Point(507, 692);
			this.btnToggleMetric.Name = "btnToggleMetric";
			this.btnToggleMetric.Size = new System.Drawing.Size(75, 23);
			this.btnToggleMetric.TabIndex = 32;
			this.btnToggleMetric.Text = "Toggle Metric";
			// 
			// TrenchCalculatorForm
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(600, 738);
			this.Controls.Add(this.cbPopulateCostItemQuantity);
			this.Controls.Add(this.cbPopulateExcavatedCostItemQuantity);
			this.Controls.Add(this.lblBeddingVolume);
			this.Controls.Add(this.lblBeddingWeight);
			this.Controls.Add(this.lblLiftElevation);
			this.Controls.Add(this.lblTotalExcavatedVolume);
			this.Controls.Add(this.lblTotalExcavationVolume);
			this.Controls.Add(this.lblTotalPipeQuantity);
			this.Controls.Add(this.rbBedding1);
			this.Controls.Add(this.rbBedding2);
			this.Controls.Add(this.rbBedding3);
			this.Controls.Add(this.rbBedding4);
			this.Controls.Add(this.txtBeddingConversion);
			this.Controls.Add(this.txtBeddingElevation);
			this.Controls.Add(this.txtCompactionBedding);
			this.Controls.Add(this.txtHingeHeight);
			this.Controls.Add(this.txtLength);
			this.Controls.Add(this.txtPipeDepth);
			this.Controls.Add(this.txtPipeDiameter);
			this.Controls.Add(this.txtSwellFactor);
			this.Controls.Add(this.txtTrenchDepth);
			this.Controls.Add(this.txtTrenchSlope);
			this.Controls.Add(this.txtTrenchWidth);
			this.Controls.Add(this.txtWasteFactor);
			this.Controls.Add(this.lkupBeddingVolumeResource);
			this.Controls.Add(this.lkupBeddingWeightResource);
			this.Controls.Add(this.lkupPipeQuantityResource);
			this.Controls.Add(this.trenchRendererControl1);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnLoadConfiguration);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnSaveConfiguration);
			this.Controls.Add(this.btnToggleMetric);
			this.Name = "TrenchCalculatorForm";
			this.Text = "Trench calculator";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected System.Windows.Forms.Button btnCancel;
		protected System.Windows.Forms.Button btnLoadConfiguration;
		protected System.Windows.Forms.Button btnOK;
		protected System.Windows.Forms.Button btnSaveConfiguration;
		protected System.Windows.Forms.Button btnToggleMetric;
		protected System.Windows.Forms.CheckBox cbPopulateCostItemQuantity;
		protected System.Windows.Forms.CheckBox cbPopulateExcavatedCostItemQuantity;
		protected System.Windows.Forms.Label lblBeddingVolume;
		protected System.Windows.Forms.Label lblBeddingWeight;
		protected System.Windows.Forms.Label lblLiftElevation;
		protected System.Windows.Forms.Label lblTotalExcavatedVolume;
		protected System.Windows.Forms.Label lblTotalExcavationVolume;
		protected System.Windows.Forms.Label lblTotalPipeQuantity;
		protected System.Windows.Forms.RadioButton rbBedding1;
		protected System.Windows.Forms.RadioButton rbBedding2;
		protected System.Windows.Forms.RadioButton rbBedding3;
		protected System.Windows.Forms.RadioButton rbBedding4;
		protected TalvoNix.UserInterface.TrenchRendererControl trenchRendererControl1;
		protected System.Windows.Forms.TextBox txtBeddingConversion;
		protected System.Windows.Forms.TextBox txtBeddingElevation;
		protected System.Windows.Forms.TextBox txtCompactionBedding;
		protected System.Windows.Forms.TextBox txtHingeHeight;
		protected System.Windows.Forms.TextBox txtLength;
		protected System.Windows.Forms.TextBox txtPipeDepth;
		protected System.Windows.Forms.TextBox txtPipeDiameter;
		protected System.Windows.Forms.TextBox txtSwellFactor;
		protected System.Windows.Forms.TextBox txtTrenchDepth;
		protected System.Windows.Forms.TextBox txtTrenchSlope;
		protected System.Windows.Forms.TextBox txtTrenchWidth;
		protected System.Windows.Forms.TextBox txtWasteFactor;
		protected TalvoNix.UserInterface.LookUpEditEx lkupBeddingVolumeResource;
		protected TalvoNix.UserInterface.LookUpEditEx lkupBeddingWeightResource;
		protected TalvoNix.UserInterface.LookUpEditEx lkupPipeQuantityResource;
	}
}
