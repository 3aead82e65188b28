/*
 * Connection settings for one SQL Server, used to build connection strings and to pick out job
 * databases by file path.
 */
namespace TalvoNix.DetachUtility
{
	class ServerInfo
	{
		public string DatabaseHost { get; set; }
		public string DatabaseUser { get; set; }
		public string DatabasePassword { get; set; }
		public bool IsWindowsAuthentication { get; set; }
		public string DatabaseServerDatabasesPath { set; get; }

		public override bool Equals(object obj)
		{
			if (obj == this)
				return true;
			// Two instances are equal when all five properties match exactly, with strings
			// compared case-sensitively.
			return obj is ServerInfo && this.DatabaseHost == ((ServerInfo)obj).DatabaseHost && this.DatabaseUser == ((ServerInfo)obj).DatabaseUser && this.DatabasePassword == ((ServerInfo)obj).DatabasePassword && this.IsWindowsAuthentication == ((ServerInfo)obj).IsWindowsAuthentication && this.DatabaseServerDatabasesPath == ((ServerInfo)obj).DatabaseServerDatabasesPath;
		}
	}
}
