/*
 * Period lengths a cash flow can use, from a day to a year.
 */
namespace TalvoNix.JobServices
{
	public enum CashFlowPeriodType
	{
		Day,
		Week,
		Month,
		Quarter,
		Year,
	}
}
