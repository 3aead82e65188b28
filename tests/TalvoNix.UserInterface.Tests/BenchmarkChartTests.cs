using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using Xunit;

namespace TalvoNix.UserInterface.Tests
{
	public class BenchmarkChartTests
	{
		public class Row
		{
			public double Quantity { get; set; }
			public double Cost { get; set; }
			public string ToolTipValue { get; set; }
		}

		[Fact]
		public void BenchmarkChartShowsTheMarkersOfABoundSeriesWhereItsAxesPlaceThem()
		{
			using (Form form = new Form { Size = new Size(600, 400) })
			{
				BenchmarkChartControl control = new BenchmarkChartControl { Dock = DockStyle.Fill };
				form.Controls.Add(control);
				form.Show();
				BenchmarkChartControl.ChartEx chart = control.chart;
				ChartArea area = chart.ChartAreas["Default"];

				// As BenchmarkChartController sets up the chart and adds a series (CreateSeries).
				chart.Legends.Insert(0, new Legend("BenchmarkClasses"));
				Series series = chart.Series.Add("AsBuilt");
				series.ChartType = SeriesChartType.Line;
				series.Color = Color.DarkBlue;
				series.Legend = "Default";
				series.MarkerSize = 10;
				series.MarkerStyle = MarkerStyle.Square;
				series.Points.DataBind(new[]
				{
					new Row { Quantity = 8, Cost = 70, ToolTipValue = "B" },
					new Row { Quantity = 2, Cost = 20, ToolTipValue = "A" }
				}, "Quantity", "Cost", "Tooltip=ToolTipValue");
				series.BorderDashStyle = ChartDashStyle.NotSet;
				series.Sort(PointSortOrder.Ascending, "X");
				area.AxisX.Minimum = 0;
				area.AxisX.Maximum = 10;
				area.AxisY.Minimum = 0;
				area.AxisY.Maximum = 100;

				PointF[] places = null;
				chart.PrePaint += (sender, e) =>
				{
					if (e.ChartElement != area)
						return;
					places = series.Points.Select(p => e.ChartGraphics.GetAbsoluteRectangle(new RectangleF(
						(float)e.ChartGraphics.GetPositionFromAxis("Default", AxisName.X, p.XValue),
						(float)e.ChartGraphics.GetPositionFromAxis("Default", AxisName.Y, p.YValues[0]), 0, 0)).Location).ToArray();
				};
				Application.DoEvents();

				Assert.Equal(new[] { "A", "B" }, series.Points.Select(p => p.ToolTip));
				using (Bitmap bitmap = new Bitmap(chart.Width, chart.Height))
				{
					chart.DrawToBitmap(bitmap, new Rectangle(Point.Empty, chart.Size));
					Assert.Equal(2, places.Length);
					Assert.True(places[0].X < places[1].X && places[0].Y > places[1].Y);
					foreach (PointF place in places)
						Assert.Equal(Color.DarkBlue.ToArgb(), bitmap.GetPixel((int)place.X, (int)place.Y).ToArgb());
					// No line joins the points (dash style NotSet).
					Assert.NotEqual(Color.DarkBlue.ToArgb(), bitmap.GetPixel((int)((places[0].X + places[1].X) / 2), (int)((places[0].Y + places[1].Y) / 2)).ToArgb());
				}
			}
		}
	}
}
