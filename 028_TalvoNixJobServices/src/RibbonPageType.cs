namespace TalvoNix.JobServices
{
	/// <summary>Where a ribbon entry is shown.</summary>
	public enum RibbonPageType
	{
		Job,
		Library,
		File,
		PageHeader,
		QuickAccess,
	}
}
