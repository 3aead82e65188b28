namespace TalvoNix.JobServices
{
	/// <summary>Where a ribbon entry is shown.</summary>
	public enum RibbonPageType
	{
		/// <summary>An ordinary page; Job and Library pages hold a main window's job-scoped settings.</summary>
		Default,
		Job,
		Library,
		File,
		PageHeader,
		QuickAccess,
	}
}
