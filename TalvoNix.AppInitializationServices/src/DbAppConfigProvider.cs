using System;
using System.Data;
using System.Data.SqlClient;
using TalvoNix.DataAccess;
using TalvoNix.NetworkServices.Common;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.AppInitializationServices
{
	/// <summary>
	/// Keeps each user's client configuration in the BidMaster database: table ClientConfigurations
	/// (UserName nvarchar(100) primary key, Value nvarchar(max)), made by the 11.0.8 upgrade, one
	/// row per user holding the ClientConfig as UTF-8 xml. When the database cannot be reached (no
	/// BidMaster yet, or no server) the configuration reads as not stored and the defaults are used.
	/// </summary>
	public class DbAppConfigProvider : IClientConfigProvider
	{
		private const string TableName = "ClientConfigurations";

		private ClientConfig mConfig;

		private static string UserName
		{
			get { return UserInfo.LocalUserInfo.UserName; }
		}

		public bool IsClientConfigExists()
		{
			return mConfig != null || ReadStoredValue() != null;
		}

		public ClientConfig GetClientConfig()
		{
			return GetClientConfig(new ClientConfig());
		}

		public ClientConfig GetClientConfig(ClientConfig defaultConfig)
		{
			if (mConfig == null)
			{
				string value = ReadStoredValue();
				if (value != null)
				{
					try
					{
						mConfig = ConfigUtils.DeserializeFromUTF8<ClientConfig>(value);
					}
					catch (Exception ex)
					{
						LogManager.Log(Level.Warning, "The stored client configuration of {0} could not be read; the defaults are used.", UserName);
						LogManager.Log(ex);
					}
				}

				if (mConfig == null)
					mConfig = defaultConfig;
			}

			return mConfig;
		}

		public void SetClientConfig(ClientConfig config)
		{
			mConfig = config;
			try
			{
				using (ConnectionContext context = DataAccessManager.GetConnectionContext(DatabaseServer.BidMasterDatabaseName, null))
				{
					string value = ConfigUtils.SerializeToUTF8(config);
					using (SqlCommand command = DataAccessManager.CreateSqlCommand(
						"UPDATE " + context.TablePrefix + TableName + " SET Value=@Value WHERE UserName=@UserName", context))
					{
						AddParameters(command, value);
						if (command.ExecuteNonQuery() > 0)
							return;
					}

					using (SqlCommand command = DataAccessManager.CreateSqlCommand(
						"INSERT INTO " + context.TablePrefix + TableName + " (UserName, Value) VALUES (@UserName, @Value)", context))
					{
						AddParameters(command, value);
						command.ExecuteNonQuery();
					}
				}
			}
			catch (Exception ex)
			{
				LogManager.Log(Level.Warning, "The client configuration of {0} could not be stored in the database.", UserName);
				LogManager.Log(ex);
			}
		}

		private static void AddParameters(SqlCommand command, string value)
		{
			command.Parameters.Add(new SqlParameter("@UserName", SqlDbType.NVarChar, 100)).Value = UserName;
			command.Parameters.Add(new SqlParameter("@Value", SqlDbType.NVarChar, -1)).Value = (object)value ?? DBNull.Value;
		}

		/// <summary>
		/// The stored xml of the user; null when there is none or the database cannot be read.
		/// </summary>
		private static string ReadStoredValue()
		{
			try
			{
				using (ConnectionContext context = DataAccessManager.GetConnectionContext(DatabaseServer.BidMasterDatabaseName, null))
				using (SqlCommand command = DataAccessManager.CreateSqlCommand(
					"SELECT Value FROM " + context.TablePrefix + TableName + " WHERE UserName=@UserName", context))
				{
					command.Parameters.Add(new SqlParameter("@UserName", SqlDbType.NVarChar, 100)).Value = UserName;
					return command.ExecuteScalar() as string;
				}
			}
			catch (Exception ex)
			{
				LogManager.Log(Level.Debug, "No stored client configuration for {0}: {1}", UserName, ex.Message);
				return null;
			}
		}
	}
}
