namespace TalvoNix.UserInterface
{
	/// <summary>
	/// How a number is written: plain (None), with digit grouping (Number), as money in the
	/// displayed currency (Currency), as a percentage (Percent) or left as text (Text). An amount
	/// of money (Amount) is written in its currency's format, a percentage with its sign always
	/// shown (AlwaysSignedPercent) with a + before a gain, and a balanced value such as a count
	/// of plugged days (BalancedValue) as a plain grouped number.
	/// </summary>
	public enum FieldFormat
	{
		None,
		Number,
		Currency,
		Percent,
		Text,
		Amount,
		AlwaysSignedPercent,
		BalancedValue
	}
}
