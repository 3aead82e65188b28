namespace TalvoNix.DataFoundationServices
{
	/// <summary>
	/// Names of the benchmark chart axis columns of account data points: the chosen field for
	/// each axis, with its predefined (localized) choices.
	/// </summary>
	public static class AccountDataPoint
	{
		public const string BenchmarkXAxisField = "BenchmarkXAxisField";
		public const string BenchmarkYAxisField = "BenchmarkYAxisField";
	}
}
