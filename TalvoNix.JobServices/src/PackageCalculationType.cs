namespace TalvoNix.JobServices
{
	// PackageCalculationType
	//
	// Defines the algorithm to use when calculating totals in a quote price package.
	// 
	public enum PackageCalculationType
	{
		// Use the plug quantities to determine the total.
		Plug,

		// Use the detail quantities to determine the total.
		Detail,

		/// <summary>
		/// Spreads the total evenly over the items.
		/// </summary>
		EvenDistribution,

		// The item is not a package.
		NonPackage,

		/// <summary>
		/// The package has zero quantity.
		/// </summary>
		ZeroQuantity,
	}
}
