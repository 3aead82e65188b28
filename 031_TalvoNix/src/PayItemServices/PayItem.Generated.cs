namespace TalvoNix.PayItemServices
{
	// Column names of PayItem that its callers refer to through constants.
	public partial class PayItem
	{
		public const string ALTERNATE_UID_COLUMN = "AlternateUID";
		public const string ColumnName_AlternateUID = "AlternateUID";
		public const string ColumnName_PayItemUID = "PayItemUID";
	}
}
