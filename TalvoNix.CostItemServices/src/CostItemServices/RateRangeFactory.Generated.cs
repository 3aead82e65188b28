namespace TalvoNix.CostItemServices
{
	// Column names of RateRangeFactory that its callers refer to through constants.
	public partial class RateRangeFactory
	{
		public const string COL_BeginRange = "BeginRange";
		public const string COL_EndRange = "EndRange";
		public const string COL_Rate = "Rate";
		public const string COL_RateMasterUID = "RateMasterUID";
	}
}
