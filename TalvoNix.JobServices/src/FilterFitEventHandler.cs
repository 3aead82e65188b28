namespace TalvoNix.JobServices
{
	// Registered clients can use this event to be notified that a filter used by a IHDObjectView
	// has been fit to the collection objects being added to or removed from the data source.
	public delegate void FilterFitEventHandler(object sender, FilterFitEventArgs e);
}
