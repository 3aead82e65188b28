/*
 * Silently detaches SQL Server databases from one server. The server is read from the application
 * configuration when a jobs folder and a configuration file sit beside the executable, and
 * otherwise comes from built-in default estimates. Each subfolder name under the server's
 * databases path is taken as a database name and passed to sp_detach_db over one master
 * connection. A fixed database follows, then up to two more depending on the command-line text.
 * Failures are swallowed at every level, so one failed detach does not stop the rest and the
 * process never reports an error.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using TalvoNix.CommonStrings;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.DetachAllSilent
{
	public class Detacher
	{
		private static readonly string LogFileName = "DetachUtility";
		private static readonly string LocalHost = "(local)";

		/// <summary>
		/// Any exception that escapes DetachAll is discarded, so the process exits without output.
		/// </summary>
		[STAThread]
		private static void Main( string[] args )
		{
			try
			{
				DetachAll();
			}
			catch
			{
				//	Suppress all errors as this utility is to be run from command prompt
			}
		}

		/// <summary>
		/// Seconds; used both as the connect timeout and as the per-command timeout.
		/// </summary>
		private const int ConnectionTimeout = 5;

		private static void DetachAll()
		{
			// Makes thread principals WindowsPrincipal objects for the current Windows user.
			AppDomain.CurrentDomain.SetPrincipalPolicy( PrincipalPolicy.WindowsPrincipal );

			// Fallback used only when no configured server is built: SQL authentication against
			// the local default-instance estimate.
			var defaultServer = new ServerInfo
			                    {
				                    DatabaseHost = LocalHost + "\\" + Tokens.Database.DefaultInstanceNameEstimate,
				                    DatabaseUser = Tokens.Database.DefaultUserNameEstimate,
				                    DatabasePassword = Tokens.Database.DefaultPasswordEstimate,
				                    IsWindowsAuthentication = false,
				                    DatabaseServerDatabasesPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Tokens.FoldersAndFiles.FolderNameJobs)
			                    };

			List<ServerInfo> configuredServers = new List<ServerInfo>();

			string serverDatabasesPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), Tokens.FoldersAndFiles.FolderNameJobs);

			if (Directory.Exists(serverDatabasesPath))
			{
				// Moves the default's databases path from the application base directory to the
				// jobs folder beside the executing assembly.
				defaultServer.DatabaseServerDatabasesPath = serverDatabasesPath;

				string configFileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), Tokens.FoldersAndFiles.FileNameConfiguration);
				if (File.Exists(configFileName))
				{
					bool driveAccessPrompts;
					AppConfiguration.Initialize( LicenseUsage.None, false, LogFileName, out driveAccessPrompts );

					string host = AppConfiguration.Instance.DBHost;
					string instance = AppConfiguration.Instance.DBInstanceName;
					// Example: host "srv" with instance "inst" becomes srv\inst; a blank instance
					// leaves the host unchanged.
					if (!String.IsNullOrWhiteSpace(instance))
					{
						host += @"\" + instance;
					}

					string user = AppConfiguration.Instance.DatabaseUser;
					string password = AppConfiguration.Instance.DatabasePassword;
					// An empty or whitespace user name selects integrated security in
					// GetConnectionString.
					bool isWindowsAuthentication = String.IsNullOrWhiteSpace(user);
					string instanceSmartCmdCenterDatabasesPath = AppConfiguration.Instance.DatabaseServerDatabasesPath;

					var configuredServer = new ServerInfo
					                   {
						                   DatabaseHost = host,
						                   DatabaseUser = user,
						                   DatabasePassword = password,
						                   IsWindowsAuthentication = isWindowsAuthentication,
						                   DatabaseServerDatabasesPath = instanceSmartCmdCenterDatabasesPath
					                   };

					configuredServers.Add(configuredServer);
				}
			}

			if (configuredServers.Count == 0)
			{
				configuredServers.Add(defaultServer);
			}

			if (configuredServers.Count > 1 && Equals(configuredServers[0], configuredServers[1]))
			{
				configuredServers.RemoveAt(1);
			}

			foreach (ServerInfo server in configuredServers)
			{
				try
				{
					// Read before connecting; if this path is missing, the exception goes to the
					// outer catch and this server is skipped.
					var activeDatabaseFolders = Directory.GetDirectories(server.DatabaseServerDatabasesPath);

					using (var conn = new SqlConnection(GetConnectionString(server, Tokens.Database.DatabaseNameMaster)))
					{
						conn.Open();

						//Detach the databases
						foreach (var activeDatabaseFolder in activeDatabaseFolders)
						{
							try
							{
								// The folder's last path segment is used as the database name; for
								// example, ...\Jobs\Alpha gives Alpha.
								string dbName = Path.GetFileName(activeDatabaseFolder);
								Detach(conn, dbName);
							}
							catch
							{
								//We don't care if this failed (e.g. it was the master db)
							}
						}

						try { Detach(conn, Tokens.Database.DatabaseNameBidMaster); }
						catch
						{
							//We don't care if this failed
						}

						string commandLine = System.Environment.CommandLine;

						// A case-insensitive substring search over the whole command line,
						// including the executable path, so any text containing "hdw" triggers it.
						if (commandLine.IndexOf("hdw", StringComparison.InvariantCultureIgnoreCase) > -1)
						{
							try { Detach(conn, Tokens.Database.DatabaseNameWarehouse); }
							catch
							{
								//We don't care if this failed
							}
						}
						if (commandLine.IndexOf("hde", StringComparison.InvariantCultureIgnoreCase) > -1)
						{
							try { Detach(conn, Tokens.Database.DatabaseNameJobConsolidation); }
							catch
							{
								//We don't care if this failed
							}
						}
					}
				}
				catch
				{
					//We don't care if this failed
				}
			}
		}

		private static void Detach(SqlConnection connection, string dbName)
		{
			// The database name is passed as a parameter rather than spliced into the SQL text.
			using (var command = new SqlCommand("sp_detach_db @dbname", connection))
			{
				command.Parameters.AddWithValue("@dbname", dbName);
				command.CommandTimeout = ConnectionTimeout;
				command.ExecuteNonQuery();
			}
		}

		private static string GetConnectionString(ServerInfo server, string databaseName)
		{
			if (server.IsWindowsAuthentication)
			{
				// Pooling=false means that disposing the connection closes it on the server
				// instead of returning it to a pool.
				return string.Format("data source={0};initial catalog={1};integrated security=SSPI;persist security info=False;workstation id={2};Connect Timeout={3};Pooling=false",
					server.DatabaseHost,
					databaseName,
					System.Environment.MachineName,
					ConnectionTimeout);
			}
			return string.Format("data source={0};initial catalog={1};user id={2};password={3};Connect Timeout={4};Pooling=false",
				server.DatabaseHost,
				databaseName,
				server.DatabaseUser,
				server.DatabasePassword,
				ConnectionTimeout);
		}

		private class ServerInfo
		{
			public string DatabaseHost { get; set; }
			public string DatabaseUser { get; set; }
			public string DatabasePassword { get; set; }
			public bool IsWindowsAuthentication { get; set; }
			public string DatabaseServerDatabasesPath { get; set; }

			/// <summary>
			/// Two servers are equal when all five properties match, with strings compared by
			/// ordinal value.
			/// </summary>
			public override bool Equals(object obj)
			{
				if (this == obj) { return true; }

				var other = obj as ServerInfo;
				return other != null &&
				       DatabaseHost == other.DatabaseHost &&
				       DatabaseUser == other.DatabaseUser &&
				       DatabasePassword == other.DatabasePassword &&
				       IsWindowsAuthentication == other.IsWindowsAuthentication &&
				       DatabaseServerDatabasesPath == other.DatabaseServerDatabasesPath;
			}
		}
	}
}
