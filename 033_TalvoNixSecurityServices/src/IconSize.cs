namespace TalvoNix.SecurityServices
{
	/// <summary>The size of a ribbon button's icon.</summary>
	public enum IconSize
	{
		small,
		medium,
		large,
	}
}
