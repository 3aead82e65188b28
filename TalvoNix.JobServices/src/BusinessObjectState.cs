namespace TalvoNix.JobServices
{
	// BusinessObjectState
	//
	// This value represents the state of the business object with respect to the underlying database.
	public enum BusinessObjectState
	{
		/// <summary>
		/// Tracks pending database work for a business object.
		/// </summary>
		Unchanged,
		Modified,
		Added,
		Deleted
	}	// enum BusinessObjectState
}
