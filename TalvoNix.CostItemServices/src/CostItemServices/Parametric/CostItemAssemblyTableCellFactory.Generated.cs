namespace TalvoNix.CostItemServices.Parametric
{
	// Column names of CostItemAssemblyTableCell that its callers refer to through constants.
	public partial class CostItemAssemblyTableCellFactory
	{
		public static class ColumnName
		{
			public const string CostItemAssemblyTableColumnUID = "CostItemAssemblyTableColumnUID";
		}
	}
}
