using System;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.NetworkServices.Common
{
	/// <summary>
	/// Logging and conversion helpers shared by the network services.
	/// </summary>
	public static class Utils
	{
		/// <summary>
		/// Whether each request and transport event is logged; follows the application's request
		/// logging option.
		/// </summary>
		public static bool IsRequestLoggingEnabled
		{
			get { return LogManager.IsRequestLoggingEnabled; }
		}

		public static void Log(bool isDebug, string message, params object[] stringParams)
		{
			LogManager.Log(isDebug ? Level.Debug : Level.Custom, message, stringParams);
		}

		/// <summary>
		/// Converts a value to a string; null gives an empty string.
		/// </summary>
		public static string ConvertToString(object value)
		{
			return (value == null) ? string.Empty : Convert.ToString(value);
		}
	}
}
