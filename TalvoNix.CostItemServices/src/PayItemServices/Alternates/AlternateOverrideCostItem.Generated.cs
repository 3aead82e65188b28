namespace TalvoNix.PayItemServices.Alternates
{
	// Column names of AlternateOverrideCostItem that its callers refer to through constants.
	public partial class AlternateOverrideCostItem
	{
		public const string ColumnName_ItemUID = "ItemUID";
	}
}
