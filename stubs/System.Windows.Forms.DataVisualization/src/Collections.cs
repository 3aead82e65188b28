// Stand-in for the chart library (System.Windows.Forms.DataVisualization.Charting): named chart
// elements and their collections. A collection behaves as a list, is indexed by name too, and
// repaints its chart when it changes.
using System.Collections.ObjectModel;

namespace System.Windows.Forms.DataVisualization.Charting
{
	/// <summary>A chart element with a name (chart area, legend, series, title).</summary>
	public abstract class ChartNamedElement
	{
		private string mName = string.Empty;

		public string Name
		{
			get { return mName; }
			set { mName = value ?? string.Empty; }
		}

		/// <summary>The chart this element belongs to; null until added to one.</summary>
		internal Chart Chart { get; set; }

		internal void Invalidate()
		{
			if (Chart != null)
				Chart.Invalidate();
		}
	}

	/// <summary>The elements of one kind that a chart holds, by index or by name.</summary>
	public class ChartNamedElementCollection<T> : Collection<T> where T : ChartNamedElement
	{
		private readonly Chart mChart;

		internal ChartNamedElementCollection(Chart chart)
		{
			mChart = chart;
		}

		public T this[string name]
		{
			get
			{
				foreach (T item in this)
				{
					if (item.Name == name)
						return item;
				}
				throw new ArgumentException(string.Format("A chart element with the name '{0}' could not be found in the '{1}'.", name, GetType().Name));
			}
		}

		internal T FindByName(string name)
		{
			foreach (T item in this)
			{
				if (item.Name == name)
					return item;
			}
			return null;
		}

		protected override void InsertItem(int index, T item)
		{
			item.Chart = mChart;
			base.InsertItem(index, item);
			mChart.Invalidate();
		}

		protected override void SetItem(int index, T item)
		{
			item.Chart = mChart;
			base.SetItem(index, item);
			mChart.Invalidate();
		}

		protected override void RemoveItem(int index)
		{
			this[index].Chart = null;
			base.RemoveItem(index);
			mChart.Invalidate();
		}

		protected override void ClearItems()
		{
			foreach (T item in this)
				item.Chart = null;
			base.ClearItems();
			mChart.Invalidate();
		}
	}

	public class ChartAreaCollection : ChartNamedElementCollection<ChartArea>
	{
		internal ChartAreaCollection(Chart chart) : base(chart) { }
	}

	public class LegendCollection : ChartNamedElementCollection<Legend>
	{
		internal LegendCollection(Chart chart) : base(chart) { }
	}

	public class SeriesCollection : ChartNamedElementCollection<Series>
	{
		internal SeriesCollection(Chart chart) : base(chart) { }

		/// <summary>Adds a new series with the name given and returns it.</summary>
		public Series Add(string name)
		{
			Series series = new Series(name);
			Add(series);
			return series;
		}
	}

	public class TitleCollection : ChartNamedElementCollection<Title>
	{
		internal TitleCollection(Chart chart) : base(chart) { }

		/// <summary>Adds a new title with the name given and returns it.</summary>
		public Title Add(string name)
		{
			Title title = new Title();
			title.Name = name;
			Add(title);
			return title;
		}
	}
}
