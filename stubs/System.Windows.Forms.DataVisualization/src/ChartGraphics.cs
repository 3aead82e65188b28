// Stand-in for the chart library (System.Windows.Forms.DataVisualization.Charting): the graphics of
// one paint pass (with the plot layout of each chart area, so values map to positions), the paint
// event arguments, and the drawing of markers and clipped lines.
using System.Collections.Generic;
using System.Drawing;

namespace System.Windows.Forms.DataVisualization.Charting
{
	/// <summary>
	/// The graphics a chart paints on. Relative positions are percentages (0 to 100) of the chart's
	/// width and height; absolute ones are in pixels of the graphics.
	/// </summary>
	public class ChartGraphics
	{
		private readonly Dictionary<string, AreaLayout> mLayouts = new Dictionary<string, AreaLayout>();

		internal ChartGraphics(Graphics graphics, Rectangle bounds)
		{
			Graphics = graphics;
			Bounds = bounds;
		}

		public Graphics Graphics { get; private set; }

		internal Rectangle Bounds { get; private set; }

		internal IEnumerable<AreaLayout> Layouts
		{
			get { return mLayouts.Values; }
		}

		internal void SetLayout(AreaLayout layout)
		{
			mLayouts[layout.Area.Name] = layout;
		}

		/// <summary>The relative position (percent of the chart) of an axis value in the named chart area.</summary>
		public double GetPositionFromAxis(string chartAreaName, AxisName axis, double axisValue)
		{
			AreaLayout layout;
			if (!mLayouts.TryGetValue(chartAreaName, out layout))
				throw new ArgumentException(string.Format("The chart area '{0}' has not been laid out.", chartAreaName));
			if (axis == AxisName.X)
				return (layout.ToX(axisValue) - Bounds.X) * 100.0 / Bounds.Width;
			return (layout.ToY(axisValue) - Bounds.Y) * 100.0 / Bounds.Height;
		}

		/// <summary>The pixel rectangle of a relative one.</summary>
		public RectangleF GetAbsoluteRectangle(RectangleF rectangle)
		{
			return new RectangleF(
				Bounds.X + rectangle.X * Bounds.Width / 100f,
				Bounds.Y + rectangle.Y * Bounds.Height / 100f,
				rectangle.Width * Bounds.Width / 100f,
				rectangle.Height * Bounds.Height / 100f);
		}
	}

	/// <summary>Where a chart area's plot stands in one paint pass, and the axis values it shows.</summary>
	internal class AreaLayout
	{
		public ChartArea Area;
		public RectangleF Plot;
		public double XMin, XMax, YMin, YMax;

		public double ToX(double value)
		{
			return Plot.X + (value - XMin) / (XMax - XMin) * Plot.Width;
		}

		public double ToY(double value)
		{
			return Plot.Bottom - (value - YMin) / (YMax - YMin) * Plot.Height;
		}

		public double FromX(float x)
		{
			return XMin + (x - Plot.X) / Plot.Width * (XMax - XMin);
		}

		public double FromY(float y)
		{
			return YMin + (Plot.Bottom - y) / Plot.Height * (YMax - YMin);
		}
	}

	/// <summary>Arguments of Chart.PrePaint: the element about to be painted and the graphics.</summary>
	public class ChartPaintEventArgs : EventArgs
	{
		internal ChartPaintEventArgs(object chartElement, ChartGraphics chartGraphics)
		{
			ChartElement = chartElement;
			ChartGraphics = chartGraphics;
		}

		/// <summary>The chart itself, or the chart area being painted.</summary>
		public object ChartElement { get; private set; }

		public ChartGraphics ChartGraphics { get; private set; }
	}

	/// <summary>Arguments of an axis view change (named by handlers only).</summary>
	public class ViewEventArgs : EventArgs
	{
	}

	internal static class ChartDrawing
	{
		public static void DrawMarker(Graphics g, MarkerStyle style, PointF center, int size, Color fill, Color border, int borderWidth)
		{
			if (style == MarkerStyle.None || size <= 0)
				return;
			float half = size / 2f;
			PointF[] shape;
			switch (style)
			{
				case MarkerStyle.Triangle:
					shape = new[] { new PointF(center.X, center.Y - half), new PointF(center.X + half, center.Y + half), new PointF(center.X - half, center.Y + half) };
					break;
				case MarkerStyle.Diamond:
					shape = new[] { new PointF(center.X, center.Y - half), new PointF(center.X + half, center.Y), new PointF(center.X, center.Y + half), new PointF(center.X - half, center.Y) };
					break;
				default:
					shape = null;
					break;
			}
			RectangleF box = new RectangleF(center.X - half, center.Y - half, size, size);
			using (SolidBrush brush = new SolidBrush(fill))
			{
				if (shape != null)
					g.FillPolygon(brush, shape);
				else if (style == MarkerStyle.Circle)
					g.FillEllipse(brush, box);
				else
					g.FillRectangle(brush, box);
			}
			if (border.IsEmpty || borderWidth <= 0)
				return;
			using (Pen pen = new Pen(border, borderWidth))
			{
				if (shape != null)
					g.DrawPolygon(pen, shape);
				else if (style == MarkerStyle.Circle)
					g.DrawEllipse(pen, box);
				else
					g.DrawRectangle(pen, box.X, box.Y, box.Width, box.Height);
			}
		}

		/// <summary>
		/// Draws the part of the line from (x1, y1) to (x2, y2) that lies in the rectangle (clipped
		/// first, so far-off points don't reach the graphics as huge coordinates).
		/// </summary>
		public static void DrawClippedLine(Graphics g, Pen pen, RectangleF clip, double x1, double y1, double x2, double y2)
		{
			double t0 = 0, t1 = 1, dx = x2 - x1, dy = y2 - y1;
			if (!ClipTest(-dx, x1 - clip.Left, ref t0, ref t1) || !ClipTest(dx, clip.Right - x1, ref t0, ref t1) ||
				!ClipTest(-dy, y1 - clip.Top, ref t0, ref t1) || !ClipTest(dy, clip.Bottom - y1, ref t0, ref t1))
				return;
			g.DrawLine(pen, (float)(x1 + t0 * dx), (float)(y1 + t0 * dy), (float)(x1 + t1 * dx), (float)(y1 + t1 * dy));
		}

		// One edge of the Liang-Barsky line clipping.
		private static bool ClipTest(double p, double q, ref double t0, ref double t1)
		{
			if (p == 0)
				return q >= 0;
			double r = q / p;
			if (p < 0)
			{
				if (r > t1) return false;
				if (r > t0) t0 = r;
			}
			else
			{
				if (r < t0) return false;
				if (r < t1) t1 = r;
			}
			return true;
		}

		public static StringFormat ToStringFormat(ContentAlignment alignment)
		{
			StringFormat format = new StringFormat();
			switch (alignment)
			{
				case ContentAlignment.TopLeft: case ContentAlignment.MiddleLeft: case ContentAlignment.BottomLeft:
					format.Alignment = StringAlignment.Near; break;
				case ContentAlignment.TopRight: case ContentAlignment.MiddleRight: case ContentAlignment.BottomRight:
					format.Alignment = StringAlignment.Far; break;
				default:
					format.Alignment = StringAlignment.Center; break;
			}
			switch (alignment)
			{
				case ContentAlignment.TopLeft: case ContentAlignment.TopCenter: case ContentAlignment.TopRight:
					format.LineAlignment = StringAlignment.Near; break;
				case ContentAlignment.BottomLeft: case ContentAlignment.BottomCenter: case ContentAlignment.BottomRight:
					format.LineAlignment = StringAlignment.Far; break;
				default:
					format.LineAlignment = StringAlignment.Center; break;
			}
			return format;
		}
	}
}
