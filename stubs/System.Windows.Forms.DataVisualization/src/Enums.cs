// Stand-in for the chart library (System.Windows.Forms.DataVisualization.Charting): the enums its
// callers name, with the members they use (and the library's defaults).
namespace System.Windows.Forms.DataVisualization.Charting
{
	/// <summary>Line style of a series line, a cursor or a legend item border; NotSet draws none.</summary>
	public enum ChartDashStyle
	{
		NotSet,
		Solid
	}

	/// <summary>Shape drawn at each data point.</summary>
	public enum MarkerStyle
	{
		None,
		Square,
		Circle,
		Diamond,
		Triangle
	}

	/// <summary>How a series is drawn: a line through its points (with the markers).</summary>
	public enum SeriesChartType
	{
		Line
	}

	/// <summary>Side of the chart a legend stands on.</summary>
	public enum Docking
	{
		Right,
		Bottom
	}

	/// <summary>Interval kind of a date axis; Auto picks one from the range.</summary>
	public enum DateTimeIntervalType
	{
		Auto
	}

	/// <summary>The axis a value is measured on.</summary>
	public enum AxisName
	{
		X,
		Y
	}

	/// <summary>Sort order of Series.Sort.</summary>
	public enum PointSortOrder
	{
		Ascending
	}
}
