using System.Collections;

namespace TalvoNix.JobServices
{
	// GetDefaultParentBusinessObjectsHandler
	//
	// This handler is used by an HDObjectView to fetch the default parent objects
	// to be used when a new business object is created by the view.
	//
	// Returns an ArrayList of business objects.
	// 
	public delegate ArrayList GetDefaultParentBusinessObjectsHandler();
}
