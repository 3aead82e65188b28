// Stand-in for the chart library (System.Windows.Forms.DataVisualization.Charting): the chart area
// (the plot with its X, Y and secondary Y axes, user cursors and zoom) and the axis parts. The area
// paints its axes, labels, grid and series with System.Drawing.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace System.Windows.Forms.DataVisualization.Charting
{
	/// <summary>A plot area with its axes, where the series are drawn.</summary>
	public class ChartArea : ChartNamedElement
	{
		public ChartArea()
		{
			AxisX = new Axis(this, true);
			AxisY = new Axis(this, false);
			AxisY2 = new Axis(this, false);
			CursorX = new Cursor();
			CursorY = new Cursor();
		}

		public ChartArea(string name) : this()
		{
			Name = name;
		}

		public Axis AxisX { get; private set; }
		public Axis AxisY { get; private set; }
		/// <summary>The secondary Y axis; no series here is drawn on it.</summary>
		public Axis AxisY2 { get; private set; }
		/// <summary>The cursor (and selection) along the X axis.</summary>
		public Cursor CursorX { get; private set; }
		/// <summary>The cursor (and selection) along the Y axis.</summary>
		public Cursor CursorY { get; private set; }

		/// <summary>The series drawn in this area: every series of the chart, in the first area.</summary>
		internal IEnumerable<Series> GetSeries()
		{
			if (Chart == null || Chart.ChartAreas.Count == 0 || Chart.ChartAreas[0] != this)
				return Enumerable.Empty<Series>();
			return Chart.Series;
		}

		/// <summary>
		/// Lays out and paints the area in the rectangle: the axis labels and titles round the plot,
		/// then (after PrePaint for this area) the grid, the series, the axes and the titles docked here.
		/// </summary>
		internal AreaLayout Paint(ChartGraphics chartGraphics, RectangleF rect, Chart chart, Rectangle? selection)
		{
			Graphics g = chartGraphics.Graphics;
			List<Series> series = GetSeries().ToList();
			bool xIsDate = series.Any(s => s.IsXValueDate);

			AreaLayout layout = new AreaLayout { Area = this };
			layout.XMin = AxisX.ScaleView.ViewMinimum;
			layout.XMax = AxisX.ScaleView.ViewMaximum;
			layout.YMin = AxisY.ScaleView.ViewMinimum;
			layout.YMax = AxisY.ScaleView.ViewMaximum;

			using (Font xFont = AxisX.CreateLabelFont())
			using (Font yFont = AxisY.CreateLabelFont())
			{
				float xTextHeight = xFont.GetHeight(g);
				float yTextHeight = yFont.GetHeight(g);
				const float tick = 4f;
				float xTitleHeight = string.IsNullOrEmpty(AxisX.Title) ? 0 : xTextHeight + 4;
				float yTitleWidth = string.IsNullOrEmpty(AxisY.Title) ? 0 : yTextHeight + 4;
				float xLabelHeight = xTextHeight + tick + 2;

				// Y labels first: their widest one sets the left edge of the plot.
				float plotHeight = Math.Max(1f, rect.Height - xLabelHeight - xTitleHeight - yTextHeight / 2);
				List<double> yTicks = Axis.GetTicks(layout.YMin, layout.YMax, plotHeight / (yTextHeight * 2.5f));
				List<string> yLabels = yTicks.Select(v => AxisY.FormatLabel(v, false)).ToList();
				float yLabelWidth = yLabels.Count == 0 ? 0 : yLabels.Max(s => g.MeasureString(s, yFont).Width) + tick + 2;

				// Room on the right for half of the last X label.
				float xLabelWidth = Math.Max(g.MeasureString(AxisX.FormatLabel(layout.XMin, xIsDate), xFont).Width,
					g.MeasureString(AxisX.FormatLabel(layout.XMax, xIsDate), xFont).Width);
				layout.Plot = new RectangleF(rect.X + yTitleWidth + yLabelWidth, rect.Y + yTextHeight / 2,
					Math.Max(1f, rect.Width - yTitleWidth - yLabelWidth - xLabelWidth / 2), plotHeight);
				RectangleF plot = layout.Plot;
				List<double> xTicks = Axis.GetTicks(layout.XMin, layout.XMax, plot.Width / (xLabelWidth + 12));

				chartGraphics.SetLayout(layout);
				chart.RaisePrePaint(this, chartGraphics);

				using (Pen gridPen = new Pen(Color.Gray))
				{
					if (AxisX.MajorGrid.Enabled)
						foreach (double v in xTicks)
							g.DrawLine(gridPen, (float)layout.ToX(v), plot.Top, (float)layout.ToX(v), plot.Bottom);
					if (AxisY.MajorGrid.Enabled)
						foreach (double v in yTicks)
							g.DrawLine(gridPen, plot.Left, (float)layout.ToY(v), plot.Right, (float)layout.ToY(v));
				}

				foreach (Series s in series)
					PaintSeries(g, s, layout);

				// Axes with their ticks, labels and titles.
				using (Pen axisPen = new Pen(Color.Black))
				using (Brush textBrush = new SolidBrush(Color.Black))
				{
					g.DrawLine(axisPen, plot.Left, plot.Top, plot.Left, plot.Bottom);
					g.DrawLine(axisPen, plot.Left, plot.Bottom, plot.Right, plot.Bottom);
					using (StringFormat right = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Center })
					{
						for (int i = 0; i < yTicks.Count; i++)
						{
							float y = (float)layout.ToY(yTicks[i]);
							g.DrawLine(axisPen, plot.Left - tick, y, plot.Left, y);
							g.DrawString(yLabels[i], yFont, textBrush, plot.Left - tick - 1, y, right);
						}
					}
					using (StringFormat center = new StringFormat { Alignment = StringAlignment.Center })
					{
						foreach (double v in xTicks)
						{
							float x = (float)layout.ToX(v);
							g.DrawLine(axisPen, x, plot.Bottom, x, plot.Bottom + tick);
							g.DrawString(AxisX.FormatLabel(v, xIsDate), xFont, textBrush, x, plot.Bottom + tick + 1, center);
						}
						if (xTitleHeight > 0)
							g.DrawString(AxisX.Title, xFont, textBrush, plot.Left + plot.Width / 2, plot.Bottom + xLabelHeight + 2, center);
						if (yTitleWidth > 0)
						{
							var state = g.Save();
							g.TranslateTransform(rect.X, plot.Top + plot.Height / 2);
							g.RotateTransform(-90);
							g.DrawString(AxisY.Title, yFont, textBrush, 0, 0, center);
							g.Restore(state);
						}
					}
				}
			}

			foreach (Title title in chart.Titles)
			{
				if (title.Visible && !string.IsNullOrEmpty(title.Text) && title.DockedToChartArea == Name)
					title.Paint(g, layout.Plot);
			}

			PaintCursors(g, layout, selection);
			return layout;
		}

		private static void PaintSeries(Graphics g, Series series, AreaLayout layout)
		{
			RectangleF plot = layout.Plot;
			List<DataPoint> points = series.Points.ToList();
			if (series.ChartType == SeriesChartType.Line && series.BorderDashStyle != ChartDashStyle.NotSet && series.BorderWidth > 0)
			{
				for (int i = 1; i < points.Count; i++)
				{
					// A segment takes the colour of the point it leads to.
					using (Pen pen = new Pen(points[i].GetColor(), series.BorderWidth))
					{
						ChartDrawing.DrawClippedLine(g, pen, plot,
							layout.ToX(points[i - 1].XValue), layout.ToY(points[i - 1].YValues[0]),
							layout.ToX(points[i].XValue), layout.ToY(points[i].YValues[0]));
					}
				}
			}
			foreach (DataPoint point in points)
			{
				double x = layout.ToX(point.XValue), y = layout.ToY(point.YValues[0]);
				if (x < plot.Left || x > plot.Right || y < plot.Top || y > plot.Bottom)
					continue;
				ChartDrawing.DrawMarker(g, point.MarkerStyle, new PointF((float)x, (float)y), series.MarkerSize,
					point.GetColor(), series.MarkerBorderColor, series.MarkerBorderWidth);
			}
		}

		private void PaintCursors(Graphics g, AreaLayout layout, Rectangle? selection)
		{
			RectangleF plot = layout.Plot;
			if (selection.HasValue)
			{
				RectangleF shown = selection.Value;
				if (!CursorX.IsUserSelectionEnabled)
				{
					shown.X = plot.X;
					shown.Width = plot.Width;
				}
				if (!CursorY.IsUserSelectionEnabled)
				{
					shown.Y = plot.Y;
					shown.Height = plot.Height;
				}
				using (SolidBrush brush = new SolidBrush(Color.FromArgb(96, Color.Gray)))
					g.FillRectangle(brush, RectangleF.Intersect(shown, plot));
			}
			using (Pen pen = new Pen(Color.Red))
			{
				if (CursorX.IsShown)
				{
					double x = layout.ToX(CursorX.Position);
					if (x >= plot.Left && x <= plot.Right)
						g.DrawLine(pen, (float)x, plot.Top, (float)x, plot.Bottom);
				}
				if (CursorY.IsShown)
				{
					double y = layout.ToY(CursorY.Position);
					if (y >= plot.Top && y <= plot.Bottom)
						g.DrawLine(pen, plot.Left, (float)y, plot.Right, (float)y);
				}
			}
		}
	}

	/// <summary>
	/// A user cursor along one axis: a click places it (drawn unless its line style is NotSet), and
	/// with selection enabled a drag selects a range that the axis then zooms to.
	/// </summary>
	public class Cursor
	{
		public bool IsUserEnabled { get; set; }
		public bool IsUserSelectionEnabled { get; set; }
		public ChartDashStyle LineDashStyle { get; set; } = ChartDashStyle.Solid;

		/// <summary>The axis value where the user last placed the cursor; NaN before.</summary>
		internal double Position { get; set; } = double.NaN;

		internal bool IsShown
		{
			get { return IsUserEnabled && LineDashStyle != ChartDashStyle.NotSet && !double.IsNaN(Position); }
		}
	}

	/// <summary>
	/// An axis: its range (Minimum/Maximum, NaN for the range of the data), the zoomed view, the
	/// label format, the title and the grid.
	/// </summary>
	public class Axis
	{
		private readonly ChartArea mArea;
		private readonly bool mIsX;
		private double mMinimum = double.NaN;
		private double mMaximum = double.NaN;
		private string mTitle = string.Empty;

		internal Axis(ChartArea area, bool isX)
		{
			mArea = area;
			mIsX = isX;
			ScaleView = new AxisScaleView(this);
			MajorGrid = new Grid();
			LabelStyle = new LabelStyle();
		}

		public double Minimum
		{
			get { return mMinimum; }
			set { mMinimum = value; Invalidate(); }
		}

		public double Maximum
		{
			get { return mMaximum; }
			set { mMaximum = value; Invalidate(); }
		}

		public string Title
		{
			get { return mTitle; }
			set { mTitle = value ?? string.Empty; Invalidate(); }
		}

		/// <summary>Whether a range taken from the data gets a margin on both sides.</summary>
		public bool IsMarginVisible { get; set; } = true;
		public Grid MajorGrid { get; private set; }
		public LabelStyle LabelStyle { get; private set; }
		/// <summary>The largest font size (points) of the axis labels.</summary>
		public int LabelAutoFitMaxFontSize { get; set; } = 10;
		public DateTimeIntervalType IntervalType { get; set; }
		public AxisScaleView ScaleView { get; private set; }

		internal void Invalidate()
		{
			mArea.Invalidate();
		}

		internal Font CreateLabelFont()
		{
			return new Font("Microsoft Sans Serif", Math.Max(1, Math.Min(8.25f, LabelAutoFitMaxFontSize)));
		}

		/// <summary>The range of the axis: Minimum and Maximum, or where NaN, that of the data.</summary>
		internal void GetRange(out double minimum, out double maximum)
		{
			minimum = mMinimum;
			maximum = mMaximum;
			if (double.IsNaN(minimum) || double.IsNaN(maximum))
			{
				List<double> values = new List<double>();
				if (this != mArea.AxisY2)
				{
					foreach (Series series in mArea.GetSeries())
						foreach (DataPoint point in series.Points)
							values.Add(mIsX ? point.XValue : point.YValues[0]);
				}
				if (values.Count == 0)
				{
					if (double.IsNaN(minimum))
						minimum = double.IsNaN(maximum) ? 0 : maximum - 1;
					if (double.IsNaN(maximum))
						maximum = minimum + 1;
				}
				else
				{
					double dataMin = values.Min(), dataMax = values.Max();
					double margin = IsMarginVisible ? (dataMax - dataMin) / 20 : 0;
					if (double.IsNaN(minimum))
						minimum = dataMin - margin;
					if (double.IsNaN(maximum))
						maximum = dataMax + margin;
				}
			}
			if (!(maximum > minimum))
			{
				minimum -= 1;
				maximum = minimum + 2;
			}
		}

		/// <summary>The text of a label: the value (a date on a date axis) in LabelStyle.Format.</summary>
		internal string FormatLabel(double value, bool isDate)
		{
			string format = LabelStyle.Format;
			object shown = value;
			if (isDate)
			{
				if (value < -657435 || value > 2958465)
					return string.Empty;
				shown = DateTime.FromOADate(value);
				if (string.IsNullOrEmpty(format))
					format = "d";
			}
			else if (string.IsNullOrEmpty(format))
			{
				format = "G10";
			}
			if (format.Contains("{"))
				return string.Format(format, shown);
			return ((IFormattable)shown).ToString(format, null);
		}

		/// <summary>Label values at a round interval, about maxCount of them, from minimum to maximum.</summary>
		internal static List<double> GetTicks(double minimum, double maximum, float maxCount)
		{
			List<double> ticks = new List<double>();
			double span = maximum - minimum;
			if (double.IsNaN(span) || double.IsInfinity(span) || span <= 0)
				return ticks;
			double raw = span / Math.Max(2f, maxCount);
			double magnitude = Math.Pow(10, Math.Floor(Math.Log10(raw)));
			double fraction = raw / magnitude;
			double step = (fraction <= 1 ? 1 : fraction <= 2 ? 2 : fraction <= 5 ? 5 : 10) * magnitude;
			double first = Math.Ceiling(minimum / step) * step;
			for (int i = 0; i < 1000; i++)
			{
				double value = first + i * step;
				if (value > maximum + step * 1e-9)
					break;
				ticks.Add(Math.Abs(value) < step * 1e-9 ? 0 : value);
			}
			return ticks;
		}
	}

	/// <summary>The part of an axis shown: all of it, or Size from Position once zoomed.</summary>
	public class AxisScaleView
	{
		private readonly Axis mAxis;
		private double mPosition = double.NaN;
		private double mSize = double.NaN;

		internal AxisScaleView(Axis axis)
		{
			mAxis = axis;
		}

		public double Position
		{
			get { return mPosition; }
			set { mPosition = value; mAxis.Invalidate(); }
		}

		public double Size
		{
			get { return mSize; }
			set { mSize = value; mAxis.Invalidate(); }
		}

		internal bool IsZoomed
		{
			get { return !double.IsNaN(mPosition) && !double.IsNaN(mSize) && mSize > 0; }
		}

		public double ViewMinimum
		{
			get
			{
				if (IsZoomed)
					return mPosition;
				double minimum, maximum;
				mAxis.GetRange(out minimum, out maximum);
				return minimum;
			}
		}

		public double ViewMaximum
		{
			get
			{
				if (IsZoomed)
					return mPosition + mSize;
				double minimum, maximum;
				mAxis.GetRange(out minimum, out maximum);
				return maximum;
			}
		}

		internal void Zoom(double from, double to)
		{
			mPosition = Math.Min(from, to);
			mSize = Math.Abs(to - from);
			mAxis.Invalidate();
		}
	}

	/// <summary>The grid lines of an axis at its label interval.</summary>
	public class Grid
	{
		public bool Enabled { get; set; } = true;
	}

	/// <summary>How the labels of an axis are written.</summary>
	public class LabelStyle
	{
		/// <summary>A .NET format ("N2", "d") or a composite one ("{0:N2}").</summary>
		public string Format { get; set; } = string.Empty;
	}
}
