namespace TalvoNix.UserInterface
{
	/// <summary>
	/// How many decimals a number is shown with: a fixed count (Zero..Six), one of the user's decimal
	/// precision settings (Quantity, UnitCost, CostSummary, ShortPercent, Integer,
	/// CurrencyRate), every digit the value has (Calculated), or no formatting at all (None).
	/// The members after Calculated name what a value is (hours, a productivity rate, a factor,
	/// a statistic, a margin ...); DecimalPrecisionController maps each to a count or a setting.
	/// </summary>
	public enum DecimalPrecision
	{
		None,
		Zero,
		One,
		Two,
		Three,
		Four,
		Five,
		Six,
		Quantity,
		UnitCost,
		CostSummary,
		ShortPercent,
		Integer,
		CurrencyRate,
		Calculated,
		Hours,
		ManHours,
		Duration,
		UnitsPerManHour,
		ManHoursPerUnit,
		Factor,
		Conversion,
		Average,
		Low,
		MED,
		High,
		Variance,
		StdDev,
		Statistics,
		GrossMargin
	}
}
