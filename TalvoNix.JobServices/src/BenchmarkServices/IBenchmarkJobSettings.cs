/*
 * Read-only view of a job's benchmarking options: which roles apply, the job filter for each role,
 * the axis fields, the per-unit basis, and the low, medium and high flag thresholds.
 */
using System;
using TalvoNix.DataAccess;

namespace TalvoNix.JobServices.BenchmarkServices
{
	public interface IBenchmarkJobSettings
	{
		Guid UID	{get;}
		string BenchmarkXAxisField	{get;}
		string BenchmarkYAxisField	{get;}
		bool IsBenchmarkAsBuilt	{get;}
		bool IsBenchmarkAsEstimated	{get;}
		Filter BenchmarkAsEstimatedJobFilter	{get;}
		Filter BenchmarkAsBuiltJobFilter	{get;}
		bool IsBenchmarkAverageWeighted	{get;}
		bool IsBenchmarkCostPerUnit	{get;}
		bool IsBenchmarkManHoursPerUnit	{get;}
		bool IsBenchmarkUnitsPerManHour	{get;}
		bool IsBenchmarkFlagStandardDeviation	{get;}
		/// <summary>
		/// Percent thresholds are ints, while the standard-deviation thresholds are doubles.
		/// </summary>
		int BenchmarkFlagPercentLow	{get;}
		int BenchmarkFlagPercentMed	{get;}
		int BenchmarkFlagPercentHigh	{get;}
		double BenchmarkFlagStdDevLow	{get;}
		double BenchmarkFlagStdDevMed	{get;}
		double BenchmarkFlagStdDevHigh	{get;}
		int BenchmarkDataPointsMinimum	{get;}
	}
}
