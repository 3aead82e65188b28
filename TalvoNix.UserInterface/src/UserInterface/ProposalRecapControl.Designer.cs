namespace TalvoNix.UserInterface {
	partial class ProposalRecapControl {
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
			this.lblCurrentMargin = new System.Windows.Forms.Label();
			this.lblCurrentMarkup = new System.Windows.Forms.Label();
			this.lblCurrentPrice = new System.Windows.Forms.Label();
			this.lblForecastMargin = new System.Windows.Forms.Label();
			this.lblForecastMarkup = new System.Windows.Forms.Label();
			this.lblForecastPrice = new System.Windows.Forms.Label();
			this.lblMarginAddCut = new System.Windows.Forms.Label();
			this.lblMarkupAddCut = new System.Windows.Forms.Label();
			this.lblPriceAddCut = new System.Windows.Forms.Label();
			this.lblTargetMargin = new System.Windows.Forms.Label();
			this.lblTargetMarkup = new System.Windows.Forms.Label();
			this.lblTargetPrice = new System.Windows.Forms.Label();
			this.lblVarianceMargin = new System.Windows.Forms.Label();
			this.lblVarianceMarkup = new System.Windows.Forms.Label();
			this.lblVariancePrice = new System.Windows.Forms.Label();
			this.btnRefresh = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblCurrentMargin
			// 
			this.lblCurrentMargin.Location = new System.Drawing.Point(12, 12);
			this.lblCurrentMargin.Name = "lblCurrentMargin";
			this.lblCurrentMargin.AutoSize = true;
			this.lblCurrentMargin.TabIndex = 0;
			this.lblCurrentMargin.Text = "Current Margin";
			// 
			// lblCurrentMarkup
			// 
			this.lblCurrentMarkup.Location = new System.Drawing.Point(12, 38);
			this.lblCurrentMarkup.Name = "lblCurrentMarkup";
			this.lblCurrentMarkup.AutoSize = true;
			this.lblCurrentMarkup.TabIndex = 1;
			this.lblCurrentMarkup.Text = "Current Markup";
			// 
			// lblCurrentPrice
			// 
			this.lblCurrentPrice.Location = new System.Drawing.Point(12, 64);
			this.lblCurrentPrice.Name = "lblCurrentPrice";
			this.lblCurrentPrice.AutoSize = true;
			this.lblCurrentPrice.TabIndex = 2;
			this.lblCurrentPrice.Text = "Current Price";
			// 
			// lblForecastMargin
			// 
			this.lblForecastMargin.Location = new System.Drawing.Point(12, 90);
			this.lblForecastMargin.Name = "lblForecastMargin";
			this.lblForecastMargin.AutoSize = true;
			this.lblForecastMargin.TabIndex = 3;
			this.lblForecastMargin.Text = "Forecast Margin";
			// 
			// lblForecastMarkup
			// 
			this.lblForecastMarkup.Location = new System.Drawing.Point(12, 116);
			this.lblForecastMarkup.Name = "lblForecastMarkup";
			this.lblForecastMarkup.AutoSize = true;
			this.lblForecastMarkup.TabIndex = 4;
			this.lblForecastMarkup.Text = "Forecast Markup";
			// 
			// lblForecastPrice
			// 
			this.lblForecastPrice.Location = new System.Drawing.Point(12, 142);
			this.lblForecastPrice.Name = "lblForecastPrice";
			this.lblForecastPrice.AutoSize = true;
			this.lblForecastPrice.TabIndex = 5;
			this.lblForecastPrice.Text = "Forecast Price";
			// 
			// lblMarginAddCut
			// 
			this.lblMarginAddCut.Location = new System.Drawing.Point(12, 168);
			this.lblMarginAddCut.Name = "lblMarginAddCut";
			this.lblMarginAddCut.AutoSize = true;
			this.lblMarginAddCut.TabIndex = 6;
			this.lblMarginAddCut.Text = "Margin Add Cut";
			// 
			// lblMarkupAddCut
			// 
			this.lblMarkupAddCut.Location = new System.Drawing.Point(12, 194);
			this.lblMarkupAddCut.Name = "lblMarkupAddCut";
			this.lblMarkupAddCut.AutoSize = true;
			this.lblMarkupAddCut.TabIndex = 7;
			this.lblMarkupAddCut.Text = "Markup Add Cut";
			// 
			// lblPriceAddCut
			// 
			this.lblPriceAddCut.Location = new System.Drawing.Point(12, 220);
			this.lblPriceAddCut.Name = "lblPriceAddCut";
			this.lblPriceAddCut.AutoSize = true;
			this.lblPriceAddCut.TabIndex = 8;
			this.lblPriceAddCut.Text = "Price Add Cut";
			// 
			// lblTargetMargin
			// 
			this.lblTargetMargin.Location = new System.Drawing.Point(12, 246);
			this.lblTargetMargin.Name = "lblTargetMargin";
			this.lblTargetMargin.AutoSize = true;
			this.lblTargetMargin.TabIndex = 9;
			this.lblTargetMargin.Text = "Target Margin";
			// 
			// lblTargetMarkup
			// 
			this.lblTargetMarkup.Location = new System.Drawing.Point(12, 272);
			this.lblTargetMarkup.Name = "lblTargetMarkup";
			this.lblTargetMarkup.AutoSize = true;
			this.lblTargetMarkup.TabIndex = 10;
			this.lblTargetMarkup.Text = "Target Markup";
			// 
			// lblTargetPrice
			// 
			this.lblTargetPrice.Location = new System.Drawing.Point(12, 298);
			this.lblTargetPrice.Name = "lblTargetPrice";
			this.lblTargetPrice.AutoSize = true;
			this.lblTargetPrice.TabIndex = 11;
			this.lblTargetPrice.Text = "Target Price";
			// 
			// lblVarianceMargin
			// 
			this.lblVarianceMargin.Location = new System.Drawing.Point(12, 324);
			this.lblVarianceMargin.Name = "lblVarianceMargin";
			this.lblVarianceMargin.AutoSize = true;
			this.lblVarianceMargin.TabIndex = 12;
			this.lblVarianceMargin.Text = "Variance Margin";
			// 
			// lblVarianceMarkup
			// 
			this.lblVarianceMarkup.Location = new System.Drawing.Point(12, 350);
			this.lblVarianceMarkup.Name = "lblVarianceMarkup";
			this.lblVarianceMarkup.AutoSize = true;
			this.lblVarianceMarkup.TabIndex = 13;
			this.lblVarianceMarkup.Text = "Variance Markup";
			// 
			// lblVariancePrice
			// 
			this.lblVariancePrice.Location = new System.Drawing.Point(12, 376);
			this.lblVariancePrice.Name = "lblVariancePrice";
			this.lblVariancePrice.AutoSize = true;
			this.lblVariancePrice.TabIndex = 14;
			this.lblVariancePrice.Text = "Variance Price";
			// 
			// btnRefresh
			// 
			this.btnRefresh.Location = new System.Drawing.Point(507, 408);
			this.btnRefresh.Name = "btnRefresh";
			this.btnRefresh.Size = new System.Drawing.Size(75, 23);
			this.btnRefresh.TabIndex = 15;
			this.btnRefresh.Text = "Refresh";
			// 
			// ProposalRecapControl
			// 
			this.Size = new System.Drawing.Size(600, 454);
			this.Controls.Add(this.lblCurrentMargin);
			this.Controls.Add(this.lblCurrentMarkup);
			this.Controls.Add(this.lblCurrentPrice);
			this.Controls.Add(this.lblForecastMargin);
			this.Controls.Add(this.lblForecastMarkup);
			this.Controls.Add(this.lblForecastPrice);
			this.Controls.Add(this.lblMarginAddCut);
			this.Controls.Add(this.lblMarkupAddCut);
			this.Controls.Add(this.lblPriceAddCut);
			this.Controls.Add(this.lblTargetMargin);
			this.Controls.Add(this.lblTargetMarkup);
			this.Controls.Add(this.lblTargetPrice);
			this.Controls.Add(this.lblVarianceMargin);
			this.Controls.Add(this.lblVarianceMarkup);
			this.Controls.Add(this.lblVariancePrice);
			this.Controls.Add(this.btnRefresh);
			this.Name = "ProposalRecapControl";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		public System.Windows.Forms.Label lblCurrentMargin;
		public System.Windows.Forms.Label lblCurrentMarkup;
		public System.Windows.Forms.Label lblCurrentPrice;
		public System.Windows.Forms.Label lblForecastMargin;
		public System.Windows.Forms.Label lblForecastMarkup;
		public System.Windows.Forms.Label lblForecastPrice;
		public System.Windows.Forms.Label lblMarginAddCut;
		public System.Windows.Forms.Label lblMarkupAddCut;
		public System.Windows.Forms.Label lblPriceAddCut;
		public System.Windows.Forms.Label lblTargetMargin;
		public System.Windows.Forms.Label lblTargetMarkup;
		public System.Windows.Forms.Label lblTargetPrice;
		public System.Windows.Forms.Label lblVarianceMargin;
		public System.Windows.Forms.Label lblVarianceMarkup;
		public System.Windows.Forms.Label lblVariancePrice;
		public System.Windows.Forms.Button btnRefresh;
	}
}
