namespace TalvoNix.UserInterface
{
	/// <summary>
	/// How a number is written: plain (None), with digit grouping (Number), as money in the
	/// displayed currency (Currency), as a percentage (Percent) or left as text (Text).
	/// </summary>
	public enum FieldFormat
	{
		None,
		Number,
		Currency,
		Percent,
		Text
	}
}
