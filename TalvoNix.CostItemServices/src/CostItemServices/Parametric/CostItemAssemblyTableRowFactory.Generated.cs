namespace TalvoNix.CostItemServices.Parametric
{
	// Column names of CostItemAssemblyTableRow that its callers refer to through constants.
	public partial class CostItemAssemblyTableRowFactory
	{
		public static class ColumnNames
		{
			public const string CostItemAssemblyTableUID = "CostItemAssemblyTableUID";
		}
	}
}
