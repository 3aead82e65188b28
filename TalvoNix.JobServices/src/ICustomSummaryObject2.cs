/*
 * Supplies a custom property's value to summaries, collapsed or expanded.
 */
namespace TalvoNix.JobServices
{
	public interface ICustomSummaryObject2
	{
		object GetCustomPropertyValueForCustomSummary(CustomPropertyDescriptor p, bool isCollapsed);
	}
}
