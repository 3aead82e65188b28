/*
 * Lets a dependent cost item say whether a business object is included.
 */
namespace TalvoNix.JobServices
{
	public interface IDependentCostItem
	{
		bool IsIncluded(BusinessObject bo);
	}
}
