namespace TalvoNix.ResourceServices
{
	/// <summary>
	/// The kinds of actual resources (the ActualResourceType column): people employed (labor),
	/// machines, and people of a subcontractor.
	/// </summary>
	public enum ActualResourceTypes
	{
		Employee = 1,
		Labor = Employee,
		Equipment = 2,
		SubcontractorEmployee = 3,
	}
}
