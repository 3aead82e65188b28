namespace TalvoNix.JobServices
{
	// JobEventHandler
	//
	// This delegate is the type of event handler that JobLibrary clients may register to receive some kind of
	// job-bound event.
	// 
	public delegate void JobEventHandler(Job job);
}
