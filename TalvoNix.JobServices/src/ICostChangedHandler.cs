/*
 * Lets an object receive cost-change notifications through a single method.
 */
namespace TalvoNix.JobServices
{
	public interface ICostChangedHandler
	{
		void HandleCostChanged(object sender, CostChangedEventArgs e);
	}
}
