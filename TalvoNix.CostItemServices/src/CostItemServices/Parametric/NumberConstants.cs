namespace TalvoNix.CostItemServices.Parametric
{
	/// <summary>
	/// Numbers the custom expression functions compare their operand counts with.
	/// </summary>
	internal static class NumberConstants
	{
		public const int Zero = 0;
	}
}
