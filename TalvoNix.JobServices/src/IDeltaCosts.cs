/*
 * Reports, by scale and index, whether a cost category is a delta.
 */
namespace TalvoNix.JobServices
{
	public interface IDeltaCosts
	{
		bool GetCostCategoryIsDelta(int scale, int index);
	}
}
