// Stand-in for the chart library (System.Windows.Forms.DataVisualization.Charting): a legend (one
// entry per series that names it, then its custom items), docked to a side of the chart.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;

namespace System.Windows.Forms.DataVisualization.Charting
{
	/// <summary>A legend: the entries of its series and its custom items, on one side of the chart.</summary>
	public class Legend : ChartNamedElement
	{
		private const float SymbolWidth = 24f;
		private const float Gap = 4f;

		public Legend()
		{
			CustomItems = new LegendItemsCollection(this);
			Font = new Font("Microsoft Sans Serif", 8f);
			TitleFont = new Font("Microsoft Sans Serif", 8f, FontStyle.Bold);
		}

		public Legend(string name) : this()
		{
			Name = name;
		}

		public Color BackColor { get; set; }
		public Docking Docking { get; set; } = Docking.Right;
		/// <summary>Where the entries stand along the side the legend is docked to.</summary>
		public StringAlignment Alignment { get; set; } = StringAlignment.Near;
		/// <summary>The chart area the legend is docked to; empty for the chart itself.</summary>
		public string DockedToChartArea { get; set; } = string.Empty;
		/// <summary>Entry texts longer than this many characters wrap at the next space.</summary>
		public int TextWrapThreshold { get; set; } = 25;
		public Font Font { get; set; }
		public Font TitleFont { get; set; }
		public LegendItemsCollection CustomItems { get; private set; }

		/// <summary>The entries shown: the series that name this legend (the first legend takes those naming none), then the custom items.</summary>
		private List<LegendItem> GetEntries(Chart chart)
		{
			List<LegendItem> entries = new List<LegendItem>();
			bool isFirst = chart.Legends.Count > 0 && chart.Legends[0] == this;
			foreach (Series series in chart.Series)
			{
				if (series.Legend == Name || (string.IsNullOrEmpty(series.Legend) && isFirst))
					entries.Add(new LegendItem { Name = series.GetLegendText(), Series = series });
			}
			entries.AddRange(CustomItems);
			return entries;
		}

		private string Wrap(string text)
		{
			if (TextWrapThreshold <= 0 || text == null || text.Length <= TextWrapThreshold)
				return text;
			int space = text.IndexOf(' ', TextWrapThreshold);
			return space < 0 ? text : text.Substring(0, space) + "\n" + Wrap(text.Substring(space + 1));
		}

		/// <summary>Lays the entries out in rows no wider than maxWidth (one entry a row when docked right); empty without entries.</summary>
		internal List<List<KeyValuePair<LegendItem, SizeF>>> Layout(Graphics g, Chart chart, float maxWidth)
		{
			List<List<KeyValuePair<LegendItem, SizeF>>> rows = new List<List<KeyValuePair<LegendItem, SizeF>>>();
			List<KeyValuePair<LegendItem, SizeF>> row = null;
			float rowWidth = 0;
			foreach (LegendItem entry in GetEntries(chart))
			{
				SizeF text = g.MeasureString(Wrap(entry.Name), Font);
				SizeF size = new SizeF(SymbolWidth + Gap + text.Width + 2 * Gap, Math.Max(text.Height, Font.GetHeight(g)) + 2);
				if (row == null || Docking == Docking.Right || rowWidth + size.Width > maxWidth)
				{
					row = new List<KeyValuePair<LegendItem, SizeF>>();
					rows.Add(row);
					rowWidth = 0;
				}
				row.Add(new KeyValuePair<LegendItem, SizeF>(entry, size));
				rowWidth += size.Width;
			}
			return rows;
		}

		internal static SizeF GetSize(List<List<KeyValuePair<LegendItem, SizeF>>> rows)
		{
			if (rows.Count == 0)
				return SizeF.Empty;
			return new SizeF(rows.Max(r => r.Sum(e => e.Value.Width)) + 2 * Gap,
				rows.Sum(r => r.Max(e => e.Value.Height)) + 2 * Gap);
		}

		/// <summary>Paints the laid-out entries in the rectangle, each row aligned by Alignment.</summary>
		internal void Paint(Graphics g, RectangleF rect, List<List<KeyValuePair<LegendItem, SizeF>>> rows)
		{
			if (!BackColor.IsEmpty && BackColor.A > 0)
			{
				using (SolidBrush back = new SolidBrush(BackColor))
					g.FillRectangle(back, rect);
			}
			float y = rect.Y + Gap;
			using (Brush textBrush = new SolidBrush(Color.Black))
			using (StringFormat format = new StringFormat { LineAlignment = StringAlignment.Center })
			{
				foreach (List<KeyValuePair<LegendItem, SizeF>> row in rows)
				{
					float rowWidth = row.Sum(e => e.Value.Width);
					float rowHeight = row.Max(e => e.Value.Height);
					float x = rect.X + Gap;
					if (Alignment == StringAlignment.Center)
						x = rect.X + (rect.Width - rowWidth) / 2;
					else if (Alignment == StringAlignment.Far)
						x = rect.Right - Gap - rowWidth;
					foreach (KeyValuePair<LegendItem, SizeF> entry in row)
					{
						RectangleF symbol = new RectangleF(x + Gap, y + (rowHeight - 10) / 2, SymbolWidth, 10);
						entry.Key.PaintSymbol(g, symbol);
						g.DrawString(Wrap(entry.Key.Name), Font, textBrush,
							new RectangleF(symbol.Right + Gap, y, entry.Value.Width - SymbolWidth - 2 * Gap, rowHeight), format);
						x += entry.Value.Width;
					}
					y += rowHeight;
				}
			}
		}
	}

	/// <summary>An entry of a legend: a coloured box (or a series' line and marker) and its text.</summary>
	public class LegendItem
	{
		public string Name { get; set; } = string.Empty;
		public Color Color { get; set; }
		public ChartDashStyle BorderDashStyle { get; set; } = ChartDashStyle.Solid;

		/// <summary>The series the entry stands for; null for a custom item.</summary>
		internal Series Series { get; set; }

		internal void PaintSymbol(Graphics g, RectangleF symbol)
		{
			if (Series != null)
			{
				Color color = Series.Color.IsEmpty ? Color.SteelBlue : Series.Color;
				float middle = symbol.Y + symbol.Height / 2;
				if (Series.BorderDashStyle != ChartDashStyle.NotSet && Series.BorderWidth > 0)
				{
					using (Pen pen = new Pen(color, Series.BorderWidth))
						g.DrawLine(pen, symbol.Left, middle, symbol.Right, middle);
				}
				ChartDrawing.DrawMarker(g, Series.MarkerStyle, new PointF(symbol.X + symbol.Width / 2, middle),
					Math.Min(Series.MarkerSize, (int)symbol.Height + 2), color, Series.MarkerBorderColor, Series.MarkerBorderWidth);
				return;
			}
			using (SolidBrush brush = new SolidBrush(Color))
				g.FillRectangle(brush, symbol);
			if (BorderDashStyle != ChartDashStyle.NotSet)
				g.DrawRectangle(Pens.Black, symbol.X, symbol.Y, symbol.Width, symbol.Height);
		}
	}

	/// <summary>The custom items of a legend.</summary>
	public class LegendItemsCollection : Collection<LegendItem>
	{
		private readonly Legend mLegend;

		internal LegendItemsCollection(Legend legend)
		{
			mLegend = legend;
		}

		/// <summary>Adds an item with a box of the colour and the text; returns its index.</summary>
		public int Add(Color color, string text)
		{
			Add(new LegendItem { Color = color, Name = text });
			return Count - 1;
		}

		protected override void InsertItem(int index, LegendItem item)
		{
			base.InsertItem(index, item);
			mLegend.Invalidate();
		}

		protected override void ClearItems()
		{
			base.ClearItems();
			mLegend.Invalidate();
		}
	}
}
