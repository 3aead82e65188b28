// Stand-in for the chart library (System.Windows.Forms.DataVisualization.Charting): the Chart
// control. It paints its titles, chart areas (axes, series) and legends with System.Drawing, raises
// PrePaint for itself and for each area, zooms an axis to a range the user drags out, shows the
// tooltip of the point under the mouse, and paints itself onto other graphics for printing.
using System.Collections.Generic;
using System.Drawing;

namespace System.Windows.Forms.DataVisualization.Charting
{
	/// <summary>A chart control: chart areas with series, legends and titles.</summary>
	public class Chart : Control
	{
		private readonly ToolTip mToolTip = new ToolTip();
		private string mToolTipText;
		private List<AreaLayout> mScreenLayouts = new List<AreaLayout>();
		private AreaLayout mSelecting;
		private Point mSelectStart;
		private Point mSelectEnd;

		public Chart()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
				ControlStyles.ResizeRedraw, true);
			BackColor = Color.White;
			ChartAreas = new ChartAreaCollection(this);
			Legends = new LegendCollection(this);
			Series = new SeriesCollection(this);
			Titles = new TitleCollection(this);
			Printing = new PrintingManager(this);
		}

		public ChartAreaCollection ChartAreas { get; private set; }
		public LegendCollection Legends { get; private set; }
		public SeriesCollection Series { get; private set; }
		public TitleCollection Titles { get; private set; }
		public PrintingManager Printing { get; private set; }

		/// <summary>Raised before each element is painted: the chart (after its background), then each chart area (after its layout, before its series).</summary>
		public event EventHandler<ChartPaintEventArgs> PrePaint;

		internal void RaisePrePaint(object chartElement, ChartGraphics chartGraphics)
		{
			EventHandler<ChartPaintEventArgs> handler = PrePaint;
			if (handler != null)
				handler(this, new ChartPaintEventArgs(chartElement, chartGraphics));
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			mScreenLayouts = PaintChart(e.Graphics, ClientRectangle, true);
			base.OnPaint(e);
		}

		/// <summary>Paints the whole chart into bounds; returns the layout of each chart area.</summary>
		internal List<AreaLayout> PaintChart(Graphics g, Rectangle bounds, bool onScreen)
		{
			using (SolidBrush back = new SolidBrush(BackColor))
				g.FillRectangle(back, bounds);
			ChartGraphics chartGraphics = new ChartGraphics(g, bounds);
			RaisePrePaint(this, chartGraphics);

			RectangleF rect = bounds;
			rect.Inflate(-5, -5);

			// Titles not docked to an area stand at the top.
			foreach (Title title in Titles)
			{
				if (!title.Visible || string.IsNullOrEmpty(title.Text) || ChartAreas.FindByName(title.DockedToChartArea) != null)
					continue;
				float height;
				using (Font font = title.CreateFont())
					height = g.MeasureString(title.Text, font, (int)Math.Max(1, rect.Width)).Height + 4;
				title.Paint(g, new RectangleF(rect.X, rect.Y, rect.Width, height));
				rect.Y += height;
				rect.Height -= height;
			}

			// Legends take their room at the bottom or on the right, in order.
			List<KeyValuePair<Legend, RectangleF>> legendRects = new List<KeyValuePair<Legend, RectangleF>>();
			List<List<List<KeyValuePair<LegendItem, SizeF>>>> legendRows = new List<List<List<KeyValuePair<LegendItem, SizeF>>>>();
			foreach (Legend legend in Legends)
			{
				var rows = legend.Layout(g, this, legend.Docking == Docking.Bottom ? rect.Width : rect.Width / 3);
				SizeF size = Legend.GetSize(rows);
				if (rows.Count == 0)
					continue;
				RectangleF legendRect;
				if (legend.Docking == Docking.Bottom)
				{
					legendRect = new RectangleF(rect.X, rect.Bottom - size.Height, rect.Width, size.Height);
					rect.Height -= size.Height;
				}
				else
				{
					float y = rect.Y;
					if (legend.Alignment == StringAlignment.Center)
						y = rect.Y + (rect.Height - size.Height) / 2;
					else if (legend.Alignment == StringAlignment.Far)
						y = rect.Bottom - size.Height;
					legendRect = new RectangleF(rect.Right - size.Width, y, size.Width, size.Height);
					rect.Width -= size.Width;
				}
				legendRects.Add(new KeyValuePair<Legend, RectangleF>(legend, legendRect));
				legendRows.Add(rows);
			}

			// Chart areas share the rest, one above the other.
			List<AreaLayout> layouts = new List<AreaLayout>();
			for (int i = 0; i < ChartAreas.Count; i++)
			{
				float height = rect.Height / ChartAreas.Count;
				RectangleF areaRect = new RectangleF(rect.X, rect.Y + i * height, rect.Width, height);
				Rectangle? selection = null;
				if (onScreen && mSelecting != null && mSelecting.Area == ChartAreas[i])
				{
					selection = Rectangle.FromLTRB(Math.Min(mSelectStart.X, mSelectEnd.X), Math.Min(mSelectStart.Y, mSelectEnd.Y),
						Math.Max(mSelectStart.X, mSelectEnd.X), Math.Max(mSelectStart.Y, mSelectEnd.Y));
				}
				layouts.Add(ChartAreas[i].Paint(chartGraphics, areaRect, this, selection));
			}

			for (int i = 0; i < legendRects.Count; i++)
				legendRects[i].Key.Paint(g, legendRects[i].Value, legendRows[i]);
			return layouts;
		}

		private AreaLayout FindLayout(Point location)
		{
			foreach (AreaLayout layout in mScreenLayouts)
			{
				if (layout.Plot.Contains(location))
					return layout;
			}
			return null;
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			AreaLayout layout = e.Button == MouseButtons.Left ? FindLayout(e.Location) : null;
			if (layout == null)
				return;
			ChartArea area = layout.Area;
			if (area.CursorX.IsUserEnabled)
				area.CursorX.Position = layout.FromX(e.X);
			if (area.CursorY.IsUserEnabled)
				area.CursorY.Position = layout.FromY(e.Y);
			if (area.CursorX.IsUserSelectionEnabled || area.CursorY.IsUserSelectionEnabled)
			{
				mSelecting = layout;
				mSelectStart = mSelectEnd = e.Location;
				Capture = true;
			}
			Invalidate();
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (mSelecting != null)
			{
				RectangleF plot = mSelecting.Plot;
				mSelectEnd = new Point((int)Math.Max(plot.Left, Math.Min(plot.Right, e.X)), (int)Math.Max(plot.Top, Math.Min(plot.Bottom, e.Y)));
				Invalidate();
				return;
			}
			string text = null;
			foreach (AreaLayout layout in mScreenLayouts)
			{
				foreach (Series series in layout.Area.GetSeries())
				{
					float half = Math.Max(series.MarkerSize, 6) / 2f;
					foreach (DataPoint point in series.Points)
					{
						if (point.MarkerStyle != MarkerStyle.None && !string.IsNullOrEmpty(point.ToolTip) &&
							Math.Abs(e.X - layout.ToX(point.XValue)) <= half && Math.Abs(e.Y - layout.ToY(point.YValues[0])) <= half)
							text = point.ToolTip;
					}
				}
			}
			if (text != mToolTipText)
			{
				mToolTipText = text;
				mToolTip.SetToolTip(this, text);
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (mSelecting == null)
				return;
			AreaLayout layout = mSelecting;
			mSelecting = null;
			Capture = false;
			if (layout.Area.CursorX.IsUserSelectionEnabled && Math.Abs(mSelectEnd.X - mSelectStart.X) > 3)
				layout.Area.AxisX.ScaleView.Zoom(layout.FromX(mSelectStart.X), layout.FromX(mSelectEnd.X));
			if (layout.Area.CursorY.IsUserSelectionEnabled && Math.Abs(mSelectEnd.Y - mSelectStart.Y) > 3)
				layout.Area.AxisY.ScaleView.Zoom(layout.FromY(mSelectStart.Y), layout.FromY(mSelectEnd.Y));
			Invalidate();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				mToolTip.Dispose();
			base.Dispose(disposing);
		}
	}

	/// <summary>Printing of a chart: painting it onto other graphics.</summary>
	public class PrintingManager
	{
		private readonly Chart mChart;

		internal PrintingManager(Chart chart)
		{
			mChart = chart;
		}

		/// <summary>Paints the chart onto the graphics, laid out to fill position.</summary>
		public void PrintPaint(Graphics graphics, Rectangle position)
		{
			mChart.PaintChart(graphics, position, false);
		}
	}
}
