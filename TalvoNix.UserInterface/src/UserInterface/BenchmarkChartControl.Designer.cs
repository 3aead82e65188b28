namespace TalvoNix.UserInterface {
	partial class BenchmarkChartControl {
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
			System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea1 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
			System.Windows.Forms.DataVisualization.Charting.Legend legend1 = new System.Windows.Forms.DataVisualization.Charting.Legend();
			this.chart = new TalvoNix.UserInterface.BenchmarkChartControl.ChartEx();
			this.pnlButtons = new System.Windows.Forms.Panel();
			this.btnSettings = new System.Windows.Forms.Button();
			this.btnResetZoom = new System.Windows.Forms.Button();
			this.btnPrint = new System.Windows.Forms.Button();
			this.lblLastUpdated = new System.Windows.Forms.Label();
			this.pnlButtons.SuspendLayout();
			this.SuspendLayout();
			// 
			// chart
			// 
			chartArea1.Name = "Default";
			this.chart.ChartAreas.Add(chartArea1);
			legend1.Name = "Default";
			this.chart.Legends.Add(legend1);
			this.chart.Dock = System.Windows.Forms.DockStyle.Fill;
			this.chart.Name = "chart";
			this.chart.TabIndex = 0;
			// 
			// pnlButtons
			// 
			this.pnlButtons.Controls.Add(this.btnSettings);
			this.pnlButtons.Controls.Add(this.btnResetZoom);
			this.pnlButtons.Controls.Add(this.btnPrint);
			this.pnlButtons.Controls.Add(this.lblLastUpdated);
			this.pnlButtons.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlButtons.Name = "pnlButtons";
			this.pnlButtons.Size = new System.Drawing.Size(500, 32);
			this.pnlButtons.TabIndex = 1;
			// 
			// btnSettings
			// 
			this.btnSettings.Location = new System.Drawing.Point(3, 4);
			this.btnSettings.Name = "btnSettings";
			this.btnSettings.Size = new System.Drawing.Size(75, 23);
			this.btnSettings.TabIndex = 0;
			this.btnSettings.Text = "Settings...";
			// 
			// btnResetZoom
			// 
			this.btnResetZoom.Location = new System.Drawing.Point(84, 4);
			this.btnResetZoom.Name = "btnResetZoom";
			this.btnResetZoom.Size = new System.Drawing.Size(75, 23);
			this.btnResetZoom.TabIndex = 1;
			this.btnResetZoom.Text = "Reset Zoom";
			// 
			// btnPrint
			// 
			this.btnPrint.Location = new System.Drawing.Point(165, 4);
			this.btnPrint.Name = "btnPrint";
			this.btnPrint.Size = new System.Drawing.Size(75, 23);
			this.btnPrint.TabIndex = 2;
			this.btnPrint.Text = "Print...";
			// 
			// lblLastUpdated
			// 
			this.lblLastUpdated.AutoSize = true;
			this.lblLastUpdated.Location = new System.Drawing.Point(250, 9);
			this.lblLastUpdated.Name = "lblLastUpdated";
			this.lblLastUpdated.TabIndex = 3;
			// 
			// BenchmarkChartControl
			// 
			this.Controls.Add(this.chart);
			this.Controls.Add(this.pnlButtons);
			this.Name = "BenchmarkChartControl";
			this.Size = new System.Drawing.Size(500, 300);
			this.pnlButtons.ResumeLayout(false);
			this.pnlButtons.PerformLayout();
			this.ResumeLayout(false);

		}

		#endregion

		public TalvoNix.UserInterface.BenchmarkChartControl.ChartEx chart;
		private System.Windows.Forms.Panel pnlButtons;
		public System.Windows.Forms.Button btnSettings;
		public System.Windows.Forms.Button btnResetZoom;
		public System.Windows.Forms.Button btnPrint;
		public System.Windows.Forms.Label lblLastUpdated;
	}
}
