/*
 * Lists the kinds of date a cash flow can be based on.
 */
namespace TalvoNix.JobServices
{
	public enum CashFlowDateType
	{
		Early,
		Regular,
		Late,
		Actual
	}
}
