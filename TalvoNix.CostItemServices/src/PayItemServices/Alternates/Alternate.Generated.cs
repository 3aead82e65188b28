namespace TalvoNix.PayItemServices.Alternates
{
	// Column names of Alternate that its callers refer to through constants.
	public partial class Alternate
	{
		public const string CODE_COLUMN = "Code";
		public const string ColumnName_Code = "Code";
		public const string ColumnName_Description = "Description";
		public const string ColumnName_IsActive = "IsActive";
		public const string ColumnName_OverrideTotalCost = "OverrideTotalCost";
		public const string DESCRIPTION_COLUMN = "Description";
		public const string IS_ACTIVE_COLUMN = "IsActive";
	}
}
