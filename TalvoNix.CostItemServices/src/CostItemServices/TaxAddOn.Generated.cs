namespace TalvoNix.CostItemServices
{
	// Column names of TaxAddOn that its callers refer to through constants.
	public partial class TaxAddOn
	{
		public const string COL_CostItemUID = "CostItemUID";
	}
}
