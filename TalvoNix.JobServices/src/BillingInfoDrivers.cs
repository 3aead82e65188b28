/*
 * Values GetBillingInfoDriver returns to say which billing input drives an item.
 */
namespace TalvoNix.JobServices
{
	public enum BillingInfoDrivers
	{
		None,
		Rate,
		MarkupAmount,
		MarkupPercent,
		StoredValue,
		Total,
		BudgetedCost,
		Tax,
		EmployeeBased,
	}
}
