namespace TalvoNix.PayItemServices
{
	// Column names of PayItem that its callers refer to through constants.
	public partial class PayItem
	{
		public const string ALTERNATE_UID_COLUMN = "AlternateUID";
		public const string ColumnName_AlternateUID = "AlternateUID";
		public const string ColumnName_PayItemUID = "PayItemUID";

		// Stems of the indexed top level category columns ("_<stem>@<index>").
		public const string TOP_LEVEL_CATEGORY_ASSIGNED = "TopLevelCategoryAssigned";
		public const string TOP_LEVEL_CATEGORY_DISTRIBUTED = "TopLevelCategoryDistributed";
		public const string TOP_LEVEL_CATEGORY_MARKUP = "TopLevelCategoryMarkup";
		public const string TOP_LEVEL_CATEGORY_MARKUP_PERCENT = "TopLevelCategoryMarkupPercent";
		public const string TOP_LEVEL_CATEGORY_BALANCED_TOTAL_PRICE = "TopLevelCategoryBalancedTotalPrice";
		public const string TOP_LEVEL_CATEGORY_CURRENT = "TopLevelCategoryCurrent";
	}
}
