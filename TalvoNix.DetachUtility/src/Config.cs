/*
 * Builds the list of SQL Server connections the utility works against. Initialize must run before
 * Servers is read; Program calls it once at startup, and both the form and silent mode then read
 * Servers. When a configuration file sits beside the executable, its host, instance, credentials
 * and databases path form the entry; otherwise a default entry for the local machine is used. Any
 * failure goes to DetachForm.HandleException and leaves the list as it was, which is empty before
 * the first call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Xml;
using System.IO;
using TalvoNix.CommonStrings;
using TalvoNix.UtilityServices.Configuration;



namespace TalvoNix.DetachUtility
{
    static class Config
    {
        /// <summary>
        /// Replaced as a whole at the end of Initialize, never edited in place.
        /// </summary>
        private static List<ServerInfo> mServers = new List<ServerInfo>();

        private static readonly string LogFileName = "DetachUtility";
        private static readonly string LocalHost = "(local)";

        internal static void Initialize()
        {
            try
            {
                // Makes the thread principal reflect the Windows user, so later code that reads
                // the current principal sees that identity.
                System.AppDomain.CurrentDomain.SetPrincipalPolicy(System.Security.Principal.PrincipalPolicy.WindowsPrincipal);

                // Fallback entry: a local instance with SQL authentication, with job databases
                // expected in a folder under the application's base directory.
                ServerInfo DefaultServerInfo = new ServerInfo
                {
                    DatabaseHost = LocalHost + "\\" + Tokens.Database.DefaultInstanceNameEstimate,
                    DatabaseUser = Tokens.Database.DefaultUserNameEstimate,
                    DatabasePassword = Tokens.Database.DefaultPasswordEstimate,
                    IsWindowsAuthentication = false,
                    DatabaseServerDatabasesPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Tokens.FoldersAndFiles.FolderNameJobs)
                };
                var ServerInfoList = new List<ServerInfo>();

                if (File.Exists(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), Tokens.FoldersAndFiles.FileNameConfiguration)))
                {
                    bool del;
                    AppConfiguration.Initialize(LicenseUsage.None, false, LogFileName, out del);

                    string databaseHost = AppConfiguration.Instance.DBHost;
                    string instanceName = AppConfiguration.Instance.DBInstanceName;
                    // Example: host SRV with instance X gives SRV\X; a blank instance leaves the
                    // host unchanged, so the server's default instance is used.
                    if (!string.IsNullOrWhiteSpace(instanceName))
                    {
                        databaseHost += "\\" + instanceName;
                    }
                    string databaseUser = AppConfiguration.Instance.DatabaseUser;
                    string databasePassword = AppConfiguration.Instance.DatabasePassword;
                    // A blank user name switches to Windows authentication, and the password is
                    // then not put into the connection string.
                    bool isWindowsAuthentication = string.IsNullOrWhiteSpace(databaseUser);
                    string databaseServerDatabasesPath = AppConfiguration.Instance.DatabaseServerDatabasesPath;
                    ServerInfo ConfigServerInfo = new ServerInfo
                    {
                        DatabaseHost = databaseHost,
                        DatabaseUser = databaseUser,
                        DatabasePassword = databasePassword,
                        IsWindowsAuthentication = isWindowsAuthentication,
                        DatabaseServerDatabasesPath = databaseServerDatabasesPath
                    };
                    ServerInfoList.Add(ConfigServerInfo);
                }

                // The default entry is used only when no configuration file was found.
                if (0 == ServerInfoList.Count)
                {
                    ServerInfoList.Add(DefaultServerInfo);
                }
                if (1 < ServerInfoList.Count && ServerInfoList[0].Equals(ServerInfoList[1]))
                {
                    ServerInfoList.RemoveAt(1);
                }

                mServers = ServerInfoList;
            }
            catch (Exception ex)
            {
                DetachForm.HandleException(ex);
            }
        }

        /// <summary>
        /// Returns a new array on each call, so callers cannot change the stored list.
        /// </summary>
        internal static ServerInfo[] Servers { get { return mServers.ToArray(); } }

        static string GetSetting(XmlDataDocument xmlDoc, string tableName, string fieldName, string defaultValue)
        {
            string RetVal = defaultValue;
            try
            {
                DataRowCollection rows = xmlDoc.DataSet.Tables[tableName].Rows;
                if (rows.Count > 0)
                {
                    object objValue = rows[0][fieldName];
                    if (objValue != null && !Convert.IsDBNull(objValue))
                        RetVal = objValue.ToString().Trim();
                }
            }
            catch (Exception ex)
            {
                DetachForm.HandleException(ex);
            }
            return RetVal;
        }
    }
}
