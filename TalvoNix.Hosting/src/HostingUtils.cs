using System;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.Hosting
{
	/// <summary>
	/// Tells where the program runs: on an Azure host (the App Service sets WEBSITE_SITE_NAME for
	/// its processes) and against Azure SQL (its servers are named *.database.windows.net).
	/// </summary>
	public static class HostingUtils
	{
		private const string AzureSqlServerSuffix = ".database.windows.net";

		public static bool IsAzureHost => !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("WEBSITE_SITE_NAME"));

		public static bool IsAzureSqlServer => IsAzureSqlServerName(AppConfiguration.Instance.DatabaseServer);

		/// <summary>"tcp:x.database.windows.net,1433" and "x.database.windows.net" are Azure SQL; "(local)" is not.</summary>
		public static bool IsAzureSqlServerName(string serverName)
		{
			if (string.IsNullOrEmpty(serverName))
			{
				return false;
			}
			string host = serverName.Trim();
			if (host.StartsWith("tcp:", StringComparison.OrdinalIgnoreCase))
			{
				host = host.Substring(4);
			}
			int port = host.IndexOf(',');
			if (port >= 0)
			{
				host = host.Substring(0, port);
			}
			return host.EndsWith(AzureSqlServerSuffix, StringComparison.OrdinalIgnoreCase);
		}
	}
}
