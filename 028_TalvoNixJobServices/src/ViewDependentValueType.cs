namespace TalvoNix.JobServices
{
	public enum ViewDependentValueType
	{
		/// <summary>
		/// Chooses which form of a view dependent value to read.
		/// </summary>
		Normal,
		Stored,
		Display,
	}
}
