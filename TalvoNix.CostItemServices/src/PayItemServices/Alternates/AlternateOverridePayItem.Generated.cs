namespace TalvoNix.PayItemServices.Alternates
{
	// Column names of AlternateOverridePayItem that its callers refer to through constants.
	public partial class AlternateOverridePayItem
	{
		public const string ColumnName_AlternateUID = "AlternateUID";
		public const string ColumnName_PositionCode = "PositionCode";
	}
}
