/*
 * Names where an entered value came from, such as Excel or a calculation.
 */
namespace TalvoNix.JobServices
{
	public enum InputSource
	{
		Normal,
		Excel,
		Project,
		InputController,
		BlockInsert,
		Calculation,
		Verified,
		Delivery,
		Either,
	}
}
