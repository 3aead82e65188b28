namespace TalvoNix.JobServices
{
	// JobIsDirtyEventHandler
	//
	// This delegate is the type of event handler that clients may register to receive an event when a job
	// should be saved.
	// 
	public delegate void JobIsDirtyEventHandler(JobIsDirtyEventArgs e);
}
