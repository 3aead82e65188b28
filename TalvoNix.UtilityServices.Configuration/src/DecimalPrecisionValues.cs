using System;

namespace TalvoNix.UtilityServices.Configuration
{
	/// <summary>
	/// Number of decimals shown for each kind of value (see DecimalPrecisionSettings).
	/// </summary>
	[Serializable]
	public class DecimalPrecisionValues
	{
		public int CostSummaryPrecision { get; set; } = 2;
		public int UnitCostPrecision { get; set; } = 2;
		public int QuantityPrecision { get; set; } = 2;
		public int ShortPercentPrecision { get; set; } = 2;
		public int LongPercentPrecision { get; set; } = 4;
		public int IntegerPrecision { get; set; } = 0;
		public int CurrencyRatePrecision { get; set; } = 4;
	}
}
