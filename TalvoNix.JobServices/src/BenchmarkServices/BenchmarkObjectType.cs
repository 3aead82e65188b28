/*
 * The object kinds a benchmark data source can support, checked through HasBenchmarkObjectType.
 */
namespace TalvoNix.JobServices.BenchmarkServices
{
	public enum BenchmarkObjectType
	{
		CostItem,
		Account,
	}
}
