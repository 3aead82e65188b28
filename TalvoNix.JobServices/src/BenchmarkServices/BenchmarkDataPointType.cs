/*
 * Names the kinds of data point a benchmark source can report.
 */
namespace TalvoNix.JobServices.BenchmarkServices
{
	public enum BenchmarkDataPointType
	{
		AsBuilt,
		AsEstimated,
		Average,
		Current,
		Minimum,
		Maximum,
	}
}
