/*
 * Describes a currency by its identifier, name, code and conversion rate, plus the separators,
 * patterns and group size that shape how amounts are written.
 */
using System;

namespace TalvoNix.UtilityServices.Configuration
{
	public interface ICurrency
	{
		Guid UID { get; set; }
		string Name { get; set; }
		double ConversionRate { get; set; }
		string Code { get; set; }
		string DecimalSeparator { get; set; }
		string DigitGroupingSeparator { get; set; }
		int PositiveValuePattern { get; set; }
		int NegativeValuePattern { get; set; }
		int DigitGroupSize { get; set; }
	}
}
