namespace TalvoNix.CostItemServices
{
	/// <summary>
	/// Positions in the rate arrays of add-ons: the rate entered for the whole item sits at the
	/// overall (index 0) cost category.
	/// </summary>
	public static class RateHierarchy
	{
		public static class Index
		{
			public const int Original = 0;
		}
	}
}
