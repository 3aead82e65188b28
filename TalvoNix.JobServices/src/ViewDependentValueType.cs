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
		/// <summary>A per-unit rate in stored units (ResourceCost: the total unit cost a resource takes).</summary>
		Rate,
		/// <summary>A value as the user entered it, in the displayed unit of measure.</summary>
		Entered,
	}
}
