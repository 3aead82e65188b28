namespace TalvoNix.UtilityServices.Configuration
{
	/// <summary>
	/// Stored as int; keep the numeric values fixed.
	/// </summary>
	public enum SpreadsheetApplication : int
	{
		MSExcel = 0,
		BuiltinSpreadsheet = 1
	}
}
