using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer user control of the benchmark chart of cost item windows: the chart (with its
	/// "Default" area and one legend), the settings, reset zoom and print buttons and the time of
	/// the last update.
	/// </summary>
	public partial class BenchmarkChartControl : UserControl {
		public BenchmarkChartControl() {
			InitializeComponent();
		}

		/// <summary>
		/// The chart of the control; it paints its numbers and dates in the culture given.
		/// </summary>
		public class ChartEx : Chart {
			public CultureInfo PaintCulture { get; set; }

			protected override void OnPaint(PaintEventArgs e) {
				CultureInfo culture = Thread.CurrentThread.CurrentCulture;
				if (PaintCulture != null)
					Thread.CurrentThread.CurrentCulture = PaintCulture;
				try {
					base.OnPaint(e);
				}
				finally {
					Thread.CurrentThread.CurrentCulture = culture;
				}
			}
		}
	}
}
