namespace TalvoNix.JobServices
{
	// JobLoadedEventHandler
	//
	// This delegate is the type of event handler that clients may register to receive an event when a Job object is just loaded.
	// 
	public delegate void JobLoadedEventHandler(Job job, CompleteJobState jobState);
}
