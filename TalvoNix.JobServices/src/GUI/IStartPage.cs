/*
 * Start page contract with a single switch for showing or hiding its news feed.
 */
namespace TalvoNix.JobServices.GUI
{
	public interface IStartPage
	{
		void SetNewsFeedVisible(bool visible);
	}
}
