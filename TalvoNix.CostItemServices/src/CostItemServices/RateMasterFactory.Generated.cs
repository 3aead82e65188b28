namespace TalvoNix.CostItemServices
{
	// Column names of RateMasterFactory that its callers refer to through constants.
	public partial class RateMasterFactory
	{
		public const string COL_LastChanged = "LastChanged";
		public const string COL_LastChangedBy = "LastChangedBy";
		public const string COL_TableName = "TableName";
	}
}
