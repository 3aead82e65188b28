namespace TalvoNix.CostItemServices
{
	// Column names of Employment that its callers refer to through constants.
	public partial class Employment
	{
		public const string AccountUIDColumnName = "AccountUID";
		public const string FuelAccountUIDColumnName = "FuelAccountUID";
	}
}
