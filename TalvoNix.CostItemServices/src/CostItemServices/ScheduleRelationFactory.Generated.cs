namespace TalvoNix.CostItemServices
{
	// Column names of ScheduleRelationFactory that its callers refer to through constants.
	public partial class ScheduleRelationFactory
	{

		public static class Fields
		{
			public const string RelatedCostItemUID = "RelatedCostItemUID";
		}
	}
}
