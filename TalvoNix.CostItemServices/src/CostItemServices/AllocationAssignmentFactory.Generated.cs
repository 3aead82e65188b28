namespace TalvoNix.CostItemServices
{
	// Column names of AllocationAssignmentFactory that its callers refer to through constants.
	public partial class AllocationAssignmentFactory
	{

		public static class ColumnNames
		{
			public const string AllocationQuantity = "AllocationQuantity";
			public const string AllocationTotalCost = "AllocationTotalCost";
			public const string IncludeAllocationTarget = "IncludeAllocationTarget";
			public const string PercentOfQuantity = "PercentOfQuantity";
			public const string PercentOfTotalCost = "PercentOfTotalCost";
		}
	}
}
