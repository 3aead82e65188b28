namespace TalvoNix.JobServices
{
	// INavigatorCallback
	//
	// The object that implements this interface is responsible for filtering the items
	// defined in the INavigator.
	// 
	public interface INavigatorCallback
	{
		/// <summary>
		/// Return false to skip the object while navigating.
		/// </summary>
		bool IsValidBusinessObject(BusinessObject bo);
	} // interface INavigatorCallback
}
