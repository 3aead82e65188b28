/*
 * Each constant's value is the same text as its identifier, so a lookup written with these
 * constants reads exactly the column it names, and changing one value changes every such lookup at
 * once.
 */
namespace TalvoNix.CostItemServices.Parametric
{
	// Column names of the CostItemAssemblyTableColumns table (see CostItemAssemblyTableColumn).
	public partial class CostItemAssemblyTableColumnFactory
	{
		public static class ColumnName
		{
			public const string CostItemAssemblyTableUID = "CostItemAssemblyTableUID";
			public const string Name = "Name";
			public const string Description = "Description";
			public const string IsUniqueKey = "IsUniqueKey";
			public const string IsSort = "IsSort";
			public const string ColumnTypeID = "ColumnTypeID";
			public const string ColumnTypeText = "ColumnTypeText";
			public const string DisplayOrder = "DisplayOrder";
			public const string IsVisible = "IsVisible";
		}
	}
}
