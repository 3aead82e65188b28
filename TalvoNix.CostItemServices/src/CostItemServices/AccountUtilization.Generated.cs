namespace TalvoNix.CostItemServices
{
	// Column names of AccountUtilization that its callers refer to through constants.
	public partial class AccountUtilization
	{
		public const string AccountUIDColumnName = "AccountUID";
	}
}
