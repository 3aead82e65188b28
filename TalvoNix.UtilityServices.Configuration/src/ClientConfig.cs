/*
 * Holds the client preferences as settable properties. The constructor gives each property a
 * starting value, so a new instance is usable before anything is read from a store.
 */
using System;

namespace TalvoNix.UtilityServices.Configuration
{
	/// <summary>
	/// Client preferences kept by an IClientConfigProvider; AppConfiguration seeds the defaults from
	/// Configuration.xml. Serializable like UserConfig.
	/// </summary>
	[Serializable]
	public class ClientConfig
	{
		/// <summary>
		/// DecimalPrecision and AccruedCosts get their own new objects here, so two ClientConfig
		/// instances never share a nested settings object unless one is assigned to the other.
		/// </summary>
		public ClientConfig()
		{
			LastClientAppVersion = string.Empty;
			// A .NET custom date format: two-digit month, two-digit day, four-digit year, for
			// example 03/07/2024.
			TimesheetsDateFormat = "MM/dd/yyyy";
			LiveScrolling = true;
			AlignColumns = true;
			DetailViewRowCount = 10;
			EmployedAssembliesCollapsed = false;
			PathToEos = string.Empty;
			IsAutoSave = false;
			// Kept at 10 even though IsAutoSave starts as false, so turning auto-save on already
			// has an interval.
			AutoSaveIntervalMinutes = 10;
			IsFaxMail = false;
			FaxMailPrefix = string.Empty;
			DecimalPrecision = new DecimalPrecisionValues();
			AccruedCosts = new AccruedCostsSettings();
		}

		public string LastClientAppVersion { get; set; }
		public string TimesheetsDateFormat { get; set; }
		public bool LiveScrolling { get; set; }
		public bool AlignColumns { get; set; }
		public int DetailViewRowCount { get; set; }
		public bool EmployedAssembliesCollapsed { get; set; }
		public string PathToEos { get; set; }
		public bool IsAutoSave { get; set; }
		public int AutoSaveIntervalMinutes { get; set; }
		public bool IsFaxMail { get; set; }
		public string FaxMailPrefix { get; set; }
		public DecimalPrecisionValues DecimalPrecision { get; set; }
		public AccruedCostsSettings AccruedCosts { get; set; }
	}
}
