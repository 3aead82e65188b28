// Stand-in for the chart library (System.Windows.Forms.DataVisualization.Charting): a chart title,
// at the top of the chart or inside the plot of the chart area it is docked to.
using System.Drawing;

namespace System.Windows.Forms.DataVisualization.Charting
{
	/// <summary>A text shown on the chart.</summary>
	public class Title : ChartNamedElement
	{
		private string mText = string.Empty;
		private bool mVisible = true;

		public string Text
		{
			get { return mText; }
			set { mText = value ?? string.Empty; Invalidate(); }
		}

		public bool Visible
		{
			get { return mVisible; }
			set { mVisible = value; Invalidate(); }
		}

		public ContentAlignment Alignment { get; set; } = ContentAlignment.MiddleCenter;
		/// <summary>The chart area whose plot shows the title; empty for the top of the chart.</summary>
		public string DockedToChartArea { get; set; } = string.Empty;

		internal Font CreateFont()
		{
			return new Font("Microsoft Sans Serif", 8f);
		}

		/// <summary>Draws the text in the rectangle, placed by Alignment.</summary>
		internal void Paint(Graphics g, RectangleF rect)
		{
			using (Font font = CreateFont())
			using (StringFormat format = ChartDrawing.ToStringFormat(Alignment))
				g.DrawString(Text, font, Brushes.Black, rect, format);
		}
	}
}
