/*
 * Handler type for IHDObjectView's events around updates of its cached objects.
 */
namespace TalvoNix.JobServices
{
	public delegate void BusinessObjectViewUpdatedHandler(IHDObjectView view);
}
