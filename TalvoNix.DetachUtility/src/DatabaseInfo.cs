/*
 * Holds one attached database and classifies it as a job database, the set that is detached unless
 * -A is given.
 */
using System;

namespace TalvoNix.DetachUtility
{
	class DatabaseInfo
	{
		private string mDatabaseName;
		private string mDatabasePath;
		private bool mIsJobDatabase;

		public DatabaseInfo(ServerInfo server, string databaseName, string databasePath)
		{
			this.mDatabaseName = databaseName;
			this.mDatabasePath = databasePath;
			// HDExecute and HDWarehouse never count, and BidMaster and HDLibrary always do. Any
			// other database counts when its file path starts with the server's databases path,
			// ignoring case. Example: a databases path of D:\Jobs makes d:\jobs\a.mdf a job
			// database.
			this.mIsJobDatabase =
				0 != String.Compare(databaseName, "HDExecute", true)
				&& 0 != String.Compare(databaseName, "HDWarehouse", true)
				&& ((0 == String.Compare(databaseName, "BidMaster", true))
				|| (0 == String.Compare(databaseName, "HDLibrary", true))
				|| databasePath.ToLower().StartsWith(server.DatabaseServerDatabasesPath.ToLower()));
		}

		public string DatabaseName { get { return this.mDatabaseName; } }
		public string DatabasePath { get { return this.mDatabasePath; } }
		public bool IsJobDatabase { get { return this.mIsJobDatabase; } }
	}
}
