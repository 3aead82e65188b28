/*
 * Defines read-only contracts for benchmarking an object. The base interface carries an
 * identifier, two measurement type names, and paired job and item Filter values for the estimated
 * and as-built cases. The derived interface adds the Benchmark itself, display flags, axis field
 * names, numeric totals, and text forms of the inherited, override and item filters.
 */
using System;

using TalvoNix.DataAccess;

namespace TalvoNix.JobServices.BenchmarkServices
{
	public interface IBenchmarkObjectSettings
	{
		Guid BenchmarkedObjectUID { get; }
		string MeasurementTypeName { get; }
		string SecondaryMeasurementTypeName { get; }
		Filter BenchmarkJobFilterAsEstimated { get; }
		Filter BenchmarkItemFilterAsEstimated { get; }
		Filter BenchmarkJobFilterAsBuilt { get; }
		Filter BenchmarkItemFilterAsBuilt { get; }
		bool IsBenchmarkIncludeAllDataPoints { get; }
		string[] SpecificDataPointKeys { get; }
	}

	/// <summary>
	/// Every implementer must also supply all IBenchmarkObjectSettings members, so it can be passed
	/// wherever only those settings are needed.
	/// </summary>
	public interface IBenchmarkedObject : IBenchmarkObjectSettings
	{
		Benchmark Benchmark { get; }
		bool CanBenchmark { get; }
		bool ShowBenchmark { get; }
		bool IsBenchmarkAssignedDataPoints { get; }
		string BenchmarkXAxisField { get; }
		string BenchmarkYAxisField { get; }
		double ManHours { get; }
		double PrimaryQuantity { get; }
		double SecondaryQuantity { get; }
		double TotalCost { get; }
		string BenchmarkJobFilterInheritedAsEstimatedText { get; }
		Filter BenchmarkJobFilterOverrideAsEstimated { get; }
		string BenchmarkJobFilterOverrideAsEstimatedText { get; }
		string BenchmarkItemFilterAsEstimatedText { get; }
		string BenchmarkJobFilterInheritedAsBuiltText { get; }
		Filter BenchmarkJobFilterOverrideAsBuilt { get; }
		string BenchmarkJobFilterOverrideAsBuiltText { get; }
		string BenchmarkItemFilterAsBuiltText { get; }
	}
}
