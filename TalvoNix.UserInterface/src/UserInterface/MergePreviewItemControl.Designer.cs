namespace TalvoNix.UserInterface {
	partial class MergePreviewItemControl {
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
			this.chkMergeAttributes = new System.Windows.Forms.CheckBox();
			this.chkMergeAwardees = new System.Windows.Forms.CheckBox();
			this.lblCBSCode = new System.Windows.Forms.Label();
			this.lblDifferenceCost = new System.Windows.Forms.Label();
			this.lblMergedCostValue = new System.Windows.Forms.Label();
			this.lblOriginalTotalCost = new System.Windows.Forms.Label();
			this.rbKeepSuperiorQty = new System.Windows.Forms.RadioButton();
			this.rbKeepSuperiorUM = new System.Windows.Forms.RadioButton();
			this.rbLongestDuration = new System.Windows.Forms.RadioButton();
			this.rbTotalDuration = new System.Windows.Forms.RadioButton();
			this.tlpDuration = new System.Windows.Forms.TableLayoutPanel();
			this.tlpQuantities = new System.Windows.Forms.TableLayoutPanel();
			this.tlpUnitOfMeasure = new System.Windows.Forms.TableLayoutPanel();
			this.txtWarning = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// chkMergeAttributes
			// 
			this.chkMergeAttributes.Location = new System.Drawing.Point(12, 12);
			this.chkMergeAttributes.Name = "chkMergeAttributes";
			this.chkMergeAttributes.Size = new System.Drawing.Size(188, 20);
			this.chkMergeAttributes.TabIndex = 0;
			this.chkMergeAttributes.Text = "Merge Attributes";
			// 
			// chkMergeAwardees
			// 
			this.chkMergeAwardees.Location = new System.Drawing.Point(12, 38);
			this.chkMergeAwardees.Name = "chkMergeAwardees";
			this.chkMergeAwardees.Size = new System.Drawing.Size(188, 20);
			this.chkMergeAwardees.TabIndex = 1;
			this.chkMergeAwardees.Text = "Merge Awardees";
			// 
			// lblCBSCode
			// 
			this.lblCBSCode.Location = new System.Drawing.Point(12, 64);
			this.lblCBSCode.Name = "lblCBSCode";
			this.lblCBSCode.AutoSize = true;
			this.lblCBSCode.TabIndex = 2;
			this.lblCBSCode.Text = "CBSCode";
			// 
			// lblDifferenceCost
			// 
			this.lblDifferenceCost.Location = new System.Drawing.Point(12, 90);
			this.lblDifferenceCost.Name = "lblDifferenceCost";
			this.lblDifferenceCost.AutoSize = true;
			this.lblDifferenceCost.TabIndex = 3;
			this.lblDifferenceCost.Text = "Difference Cost";
			// 
			// lblMergedCostValue
			// 
			this.lblMergedCostValue.Location = new System.Drawing.Point(12, 116);
			this.lblMergedCostValue.Name = "lblMergedCostValue";
			this.lblMergedCostValue.AutoSize = true;
			this.lblMergedCostValue.TabIndex = 4;
			this.lblMergedCostValue.Text = "Merged Cost Value";
			// 
			// lblOriginalTotalCost
			// 
			this.lblOriginalTotalCost.Location = new System.Drawing.Point(12, 142);
			this.lblOriginalTotalCost.Name = "lblOriginalTotalCost";
			this.lblOriginalTotalCost.AutoSize = true;
			this.lblOriginalTotalCost.TabIndex = 5;
			this.lblOriginalTotalCost.Text = "Original Total Cost";
			// 
			// rbKeepSuperiorQty
			// 
			this.rbKeepSuperiorQty.Location = new System.Drawing.Point(12, 168);
			this.rbKeepSuperiorQty.Name = "rbKeepSuperiorQty";
			this.rbKeepSuperiorQty.Size = new System.Drawing.Size(188, 20);
			this.rbKeepSuperiorQty.TabIndex = 6;
			this.rbKeepSuperiorQty.Text = "Keep Superior Qty";
			// 
			// rbKeepSuperiorUM
			// 
			this.rbKeepSuperiorUM.Location = new System.Drawing.Point(12, 194);
			this.rbKeepSuperiorUM.Name = "rbKeepSuperiorUM";
			this.rbKeepSuperiorUM.Size = new System.Drawing.Size(188, 20);
			this.rbKeepSuperiorUM.TabIndex = 7;
			this.rbKeepSuperiorUM.Text = "Keep Superior UM";
			// 
			// rbLongestDuration
			// 
			this.rbLongestDuration.Location = new System.Drawing.Point(12, 220);
			this.rbLongestDuration.Name = "rbLongestDuration";
			this.rbLongestDuration.Size = new System.Drawing.Size(188, 20);
			this.rbLongestDuration.TabIndex = 8;
			this.rbLongestDuration.Text = "Longest Duration";
			// 
			// rbTotalDuration
			// 
			this.rbTotalDuration.Location = new System.Drawing.Point(12, 246);
			this.rbTotalDuration.Name = "rbTotalDuration";
			this.rbTotalDuration.Size = new System.Drawing.Size(188, 20);
			this.rbTotalDuration.TabIndex = 9;
			this.rbTotalDuration.Text = "Total Duration";
			// 
			// txtWarning
			// 
			this.txtWarning.Location = new System.Drawing.Point(12, 272);
			this.txtWarning.Name = "txtWarning";
			this.txtWarning.Size = new System.Drawing.Size(188, 20);
			this.txtWarning.TabIndex = 10;
			// 
			// tlpDuration
			// 
			this.tlpDuration.Location = new System.Drawing.Point(12, 298);
			this.tlpDuration.Name = "tlpDuration";
			this.tlpDuration.Size = new System.Drawing.Size(576, 200);
			this.tlpDuration.TabIndex = 11;
			// 
			// tlpQuantities
			// 
			this.tlpQuantities.Location = new System.Drawing.Point(12, 504);
			this.tlpQuantities.Name = "tlpQuantities";
			this.tlpQuantities.Size = new System.Drawing.Size(576, 200);
			this.tlpQuantities.TabIndex = 12;
			// 
			// tlpUnitOfMeasure
			// 
			this.tlpUnitOfMeasure.Location = new System.Drawing.Point(12, 710);
			this.tlpUnitOfMeasure.Name = "tlpUnitOfMeasure";
			this.tlpUnitOfMeasure.Size = new System.Drawing.Size(576, 200);
			this.tlpUnitOfMeasure.TabIndex = 13;
			// 
			// MergePreviewItemControl
			// 
			this.Size = new System.Drawing.Size(600, 928);
			this.Controls.Add(this.chkMergeAttributes);
			this.Controls.Add(this.chkMergeAwardees);
			this.Controls.Add(this.lblCBSCode);
			this.Controls.Add(this.lblDifferenceCost);
			this.Controls.Add(this.lblMergedCostValue);
			this.Controls.Add(this.lblOriginalTotalCost);
			this.Controls.Add(this.rbKeepSuperiorQty);
			this.Controls.Add(this.rbKeepSuperiorUM);
			this.Controls.Add(this.rbLongestDuration);
			this.Controls.Add(this.rbTotalDuration);
			this.Controls.Add(this.txtWarning);
			this.Controls.Add(this.tlpDuration);
			this.Controls.Add(this.tlpQuantities);
			this.Controls.Add(this.tlpUnitOfMeasure);
			this.Name = "MergePreviewItemControl";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		public System.Windows.Forms.CheckBox chkMergeAttributes;
		public System.Windows.Forms.CheckBox chkMergeAwardees;
		public System.Windows.Forms.Label lblCBSCode;
		public System.Windows.Forms.Label lblDifferenceCost;
		public System.Windows.Forms.Label lblMergedCostValue;
		public System.Windows.Forms.Label lblOriginalTotalCost;
		public System.Windows.Forms.RadioButton rbKeepSuperiorQty;
		public System.Windows.Forms.RadioButton rbKeepSuperiorUM;
		public System.Windows.Forms.RadioButton rbLongestDuration;
		public System.Windows.Forms.RadioButton rbTotalDuration;
		public System.Windows.Forms.TableLayoutPanel tlpDuration;
		public System.Windows.Forms.TableLayoutPanel tlpQuantities;
		public System.Windows.Forms.TableLayoutPanel tlpUnitOfMeasure;
		public System.Windows.Forms.TextBox txtWarning;
	}
}
