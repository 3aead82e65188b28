/*
 * Talks to SQL Server through the master database: it lists attached user databases and detaches
 * one by name. Each call opens its own unpooled connection built from a ServerInfo and disposes it
 * before returning. Neither operation throws to its caller: listing passes errors to
 * DetachForm.HandleException and returns what it read, and detaching returns the error message as
 * its result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using TalvoNix.CommonStrings;

namespace TalvoNix.DetachUtility
{
	class DatabaseTools
	{
		/// <summary>
		/// DetachDatabase returns exactly this text on success; callers compare against it to tell
		/// success from an error message.
		/// </summary>
		public const string DetachSuccessText = "Detached";

		/// <summary>
		/// db timeout in seconds.
		/// </summary>
		private const int ConnectionTimeout = 30;

		/// <summary>
		/// Must stay lowercase and sorted, because GetAttachedDatabases lowercases each name and
		/// looks it up with Array.BinarySearch.
		/// </summary>
		private static readonly string[] SystemDatabaseNames = new string[] { "master", "model", "msdb", "tempdb" };

		internal static DatabaseInfo[] GetAttachedDatabases(ServerInfo server, bool isJobDatabasesOnly)
		{
			List<DatabaseInfo> RetVal = new List<DatabaseInfo>();
			try
			{
				using (SqlConnection conn = DatabaseTools.GetDatabaseConnection(server))
				using (SqlCommand cmd = new SqlCommand("SELECT Name,FileName FROM SysDatabases", conn))
				{
					cmd.CommandTimeout = ConnectionTimeout;
					using (SqlDataReader dr = cmd.ExecuteReader())
					{
						while (dr.Read())
						{
							string databaseName = dr.GetString(0);
							string databasePath = dr.GetString(1);
							// BinarySearch returns a negative number when the name is absent, so
							// only non-system databases get past this check.
							if (0 > Array.BinarySearch<string>(SystemDatabaseNames, databaseName.ToLower()))
							{
								DatabaseInfo info = new DatabaseInfo(server, databaseName, databasePath);
								if (!isJobDatabasesOnly || info.IsJobDatabase)
									RetVal.Add(info);
							}
						}
					}
				}
			}
			catch (SqlException ex)
			{
				// 4060 is this value when the attached database is not available, in which case there are no db's to list.
				if (4060 != ex.Number)
					DetachForm.HandleException(ex);
			}
			catch (Exception ex)
			{
				DetachForm.HandleException(ex);
			}
			// After an error, the array holds whatever rows were read before it.
			return RetVal.ToArray();
		}

		internal static string DetachDatabase(ServerInfo server, string databaseName)
		{
			try
			{
				string SQL = "sp_detach_db";
				using (SqlConnection conn = GetDatabaseConnection(server))
				using (SqlCommand cmd = new SqlCommand(SQL, conn))
				{
					cmd.CommandType = CommandType.StoredProcedure;
					cmd.Parameters.AddWithValue("@dbname", databaseName);
					cmd.CommandTimeout = ConnectionTimeout;
					cmd.ExecuteNonQuery();
					return DatabaseTools.DetachSuccessText;
				}
			}
			catch (Exception ex)
			{
				// The message becomes the row's status text in the form, and in silent mode it is
				// wrapped in an exception for reporting.
				return ex.Message;
			}
		}


		private static string GetConnectionString(ServerInfo server, string databaseName)
		{
			int connectionTimeout = ConnectionTimeout;
			// Hosts starting with (local) get a 3 second connect timeout instead of 30, so an
			// unreachable local instance fails quickly.
			if (server.DatabaseHost.ToLowerInvariant().StartsWith(@"(local)", StringComparison.Ordinal))
				connectionTimeout = 3;

			if (server.IsWindowsAuthentication)
				return String.Format("data source={0};initial catalog={1};integrated security=SSPI;persist security info=False;workstation id={2};Connect Timeout={3};Pooling=false", server.DatabaseHost, databaseName, Environment.MachineName, connectionTimeout);
			else
				return String.Format("user id={0};password={1};data source={2};initial catalog={3};Connect Timeout={4};Pooling=false", server.DatabaseUser, server.DatabasePassword, server.DatabaseHost, databaseName, connectionTimeout);
		}

		private static SqlConnection GetDatabaseConnection(ServerInfo server)
		{
			SqlConnection conn = new SqlConnection(GetConnectionString(server, "master"));
			conn.Open();
			return conn;
		}
	}
}
