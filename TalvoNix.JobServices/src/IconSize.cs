namespace TalvoNix.JobServices
{
	/// <summary>The size of a ribbon button's icon.</summary>
	public enum IconSize
	{
		small,
		medium,
		large,
	}
}
