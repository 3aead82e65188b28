namespace TalvoNix.CostItemServices
{
	/// <summary>
	/// The subject costs a dependent cost item applies its rates to (CostItem.SubjectCostTypeId):
	/// the costs or the billing amounts.
	/// </summary>
	public enum CostsType
	{
		Cost,
		Billing,
	}
}
