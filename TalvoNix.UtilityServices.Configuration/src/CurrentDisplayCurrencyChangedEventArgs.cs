/*
 * Event data naming a job by its code and the display currency now shown for it. Both values are
 * fixed when the object is built.
 */
using System;

namespace TalvoNix.UtilityServices.Configuration
{
	public class CurrentDisplayCurrencyChangedEventArgs : EventArgs
	{
		public CurrentDisplayCurrencyChangedEventArgs(string jobCode, string currentDisplayCurrencyName)
		{
			JobCode = jobCode;
			CurrentDisplayCurrencyName = currentDisplayCurrencyName;
		}

		public string JobCode { get; }
		public string CurrentDisplayCurrencyName { get; }
	}
}
