// Stand-in for the chart library (System.Windows.Forms.DataVisualization.Charting): a series, its
// data points and their collection (filled by data binding to object properties).
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;

namespace System.Windows.Forms.DataVisualization.Charting
{
	/// <summary>A set of data points drawn in the chart area, listed in a legend.</summary>
	public class Series : ChartNamedElement
	{
		public Series()
		{
			Points = new DataPointCollection(this);
		}

		public Series(string name) : this()
		{
			Name = name;
		}

		public DataPointCollection Points { get; private set; }
		public SeriesChartType ChartType { get; set; }
		public Color Color { get; set; }
		public Color BorderColor { get; set; }
		public int BorderWidth { get; set; } = 1;
		public ChartDashStyle BorderDashStyle { get; set; } = ChartDashStyle.Solid;
		public string LegendText { get; set; } = string.Empty;
		/// <summary>Name of the legend that lists this series; empty means the first legend.</summary>
		public string Legend { get; set; } = string.Empty;
		public MarkerStyle MarkerStyle { get; set; }
		public int MarkerSize { get; set; } = 5;
		public Color MarkerBorderColor { get; set; }
		public int MarkerBorderWidth { get; set; } = 1;

		/// <summary>Whether the X values are dates (bound from DateTime values, kept as OLE automation dates).</summary>
		internal bool IsXValueDate { get; set; }

		/// <summary>Sorts the points by "X" or by "Y" (the first Y value); equal values keep their order.</summary>
		public void Sort(PointSortOrder pointSortOrder, string sortBy)
		{
			Func<DataPoint, double> key;
			if (string.Equals(sortBy, "X", StringComparison.OrdinalIgnoreCase))
				key = p => p.XValue;
			else if (string.Equals(sortBy, "Y", StringComparison.OrdinalIgnoreCase))
				key = p => p.YValues[0];
			else
				throw new ArgumentException("Points can be sorted by X or Y only.", "sortBy");
			Points.Reorder(Points.OrderBy(key).ToList());
		}

		internal string GetLegendText()
		{
			return string.IsNullOrEmpty(LegendText) ? Name : LegendText;
		}
	}

	/// <summary>One point of a series: an X value and its Y values, with its own look where set.</summary>
	public class DataPoint
	{
		private MarkerStyle? mMarkerStyle;

		public DataPoint()
		{
			YValues = new double[] { 0 };
		}

		public DataPoint(double xValue, double yValue)
		{
			XValue = xValue;
			YValues = new double[] { yValue };
		}

		public double XValue { get; set; }
		public double[] YValues { get; set; }
		/// <summary>Colour of the point (marker and the line up to it); empty takes the series colour.</summary>
		public Color Color { get; set; }
		public string ToolTip { get; set; } = string.Empty;

		/// <summary>Marker of the point; the series' marker unless set here.</summary>
		public MarkerStyle MarkerStyle
		{
			get { return mMarkerStyle ?? (Series != null ? Series.MarkerStyle : MarkerStyle.None); }
			set { mMarkerStyle = value; }
		}

		internal Series Series { get; set; }

		internal Color GetColor()
		{
			if (!Color.IsEmpty)
				return Color;
			return Series != null && !Series.Color.IsEmpty ? Series.Color : Color.SteelBlue;
		}
	}

	/// <summary>The points of a series.</summary>
	public class DataPointCollection : Collection<DataPoint>
	{
		private readonly Series mSeries;

		internal DataPointCollection(Series series)
		{
			mSeries = series;
		}

		/// <summary>
		/// Adds one point per item of the data source: X from the property xField, Y values from the
		/// comma-separated properties yFields, and point properties from otherFields written as
		/// "PointProperty=SourceProperty" (comma-separated), e.g. "Tooltip=ToolTipValue".
		/// </summary>
		public void DataBind(IEnumerable dataSource, string xField, string yFields, string otherFields)
		{
			string[] yNames = yFields.Split(',').Select(s => s.Trim()).ToArray();
			List<KeyValuePair<PropertyInfo, string>> others = new List<KeyValuePair<PropertyInfo, string>>();
			if (!string.IsNullOrEmpty(otherFields))
			{
				foreach (string pair in otherFields.Split(','))
				{
					string[] parts = pair.Split('=');
					PropertyInfo pointProperty = typeof(DataPoint).GetProperty(parts[0].Trim(),
						BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
					if (parts.Length != 2 || pointProperty == null)
						throw new ArgumentException(string.Format("'{0}' names no data point property.", pair), "otherFields");
					others.Add(new KeyValuePair<PropertyInfo, string>(pointProperty, parts[1].Trim()));
				}
			}

			foreach (object item in dataSource)
			{
				DataPoint point = new DataPoint();
				if (!string.IsNullOrEmpty(xField))
				{
					object x = GetFieldValue(item, xField);
					if (x is DateTime)
						mSeries.IsXValueDate = true;
					point.XValue = ToDouble(x);
				}
				point.YValues = yNames.Select(name => ToDouble(GetFieldValue(item, name))).ToArray();
				foreach (KeyValuePair<PropertyInfo, string> other in others)
				{
					object value = GetFieldValue(item, other.Value);
					if (other.Key.PropertyType == typeof(string))
						value = value == null ? string.Empty : value.ToString();
					other.Key.SetValue(point, value, null);
				}
				Add(point);
			}
		}

		private static object GetFieldValue(object item, string field)
		{
			PropertyDescriptor property = TypeDescriptor.GetProperties(item).Find(field, true);
			if (property == null)
				throw new ArgumentException(string.Format("The data source has no field '{0}'.", field));
			return property.GetValue(item);
		}

		private static double ToDouble(object value)
		{
			if (value is DateTime)
				return ((DateTime)value).ToOADate();
			return Convert.ToDouble(value);
		}

		internal void Reorder(List<DataPoint> points)
		{
			Items.Clear();
			foreach (DataPoint point in points)
				Items.Add(point);
			mSeries.Invalidate();
		}

		protected override void InsertItem(int index, DataPoint item)
		{
			item.Series = mSeries;
			base.InsertItem(index, item);
			mSeries.Invalidate();
		}

		protected override void SetItem(int index, DataPoint item)
		{
			item.Series = mSeries;
			base.SetItem(index, item);
			mSeries.Invalidate();
		}

		protected override void RemoveItem(int index)
		{
			base.RemoveItem(index);
			mSeries.Invalidate();
		}

		protected override void ClearItems()
		{
			base.ClearItems();
			mSeries.Invalidate();
		}
	}
}
