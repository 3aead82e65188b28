/*
 * Bit flags for categories of decimal values, so that several precision settings can be combined
 * in one int.
 */
using System;

namespace TalvoNix.UtilityServices.Configuration
{
	[Flags]
	public enum DecimalPrecisionSettings : int
	{
		None = 0x0,
		CostSummary = 0x1,
		UnitCost = 0x2,
		Quantity = 0x4,
		ShortPercent = 0x8,
		LongPercent = 0x10,
		Integer = 0x20,
		CurrencyRate = 0x40
	}
}
