/*
 * Manages databases on an on-premises SQL Server instance by attaching and detaching .mdf and .ldf
 * files, and by creating databases from a template file, a bacpac or SMO definitions. Construction
 * first starts the SQL service and rebuilds the default SQL login when the server is locally
 * owned, then decompresses the data, log and temp folders. An attach goes from AttachDatabase to
 * AttachDatabaseWork, which issues CREATE DATABASE ... FOR ATTACH, sorts SqlException messages,
 * retries while a file is in use and may call FixLdfInconsistency to detach, move or set aside the
 * log and reattach. ConfigureDatabaseOptions then sets AutoClose and the compatibility level and
 * runs an after-attach script, while DetachDatabase runs a before-detach script ahead of
 * sp_detach_db.
 */
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using TalvoNix.DataAccess;
using TalvoNix.Shared;
using TalvoNix.UtilityServices.Configuration;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.IO;
using System.Management;
using System.Security;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Net.Sockets;
using System.Security.Principal;
using System.Security.Permissions;
using System.Threading.Tasks;
using Microsoft.SqlServer.Dac;

namespace TalvoNix.DataAccessStandardSql
{
    /// <summary>
    /// Most operations open their own master connection through
    /// DatabaseServer.CreateMasterConnection and dispose it before returning, and SMO Server
    /// objects taken from SqlManagementServices are disconnected by the methods that use them.
    /// </summary>
    public class DatabaseServerStandardSql : DatabaseServer
    {
        #region Private members

        /// <summary>
        /// Server role that CreateDefaultUser adds the recreated default login to.
        /// </summary>
        private const string SysAdminRoleName = "sysadmin";
        private const string FileExtensionDatabase = @"mdf";
        private const string FileExtensionLog = @"ldf";
        /// <summary>
        /// Number of sp_detach_db calls DetachDatabase makes before it rethrows the last error.
        /// </summary>
        private const int MaxDetachAttemptsNumber = 3;
        /// <summary>
        /// Used twice: as the outer attempt count in AttachDatabase and as the cap on recursive
        /// file-in-use retries inside AttachDatabaseWork.
        /// </summary>
        private const int MaxAttachAttemptsIfFileInUse = 3;
        /// <summary>
        /// Seconds; AttachDatabaseWork multiplies it by 1000 before Thread.Sleep.
        /// </summary>
        private const int AttachSleepIfInUse = 5;

        #region Private class

        /// <summary>
        /// Wraps each detach in a using block in DetachDatabase and DetachAllDatabases; its
        /// constructor and Dispose have empty bodies, and its static methods look up where the
        /// server keeps a database's data and log files.
        /// </summary>
        private class DatabaseFileHelper : IDisposable
        {
            #region Construction

            public DatabaseFileHelper(string dbName, SqlConnection conn, bool doWork)
            {
                //We no longer have to move the ldf and set the folder permissions.
                //if the ldf is in the wrong location SQL Server has to rebuild it when attaching
                //see task BSC 0000046466
            }

            #endregion

            #region Public properties

            /// <summary>
            /// Only stored here; DetachDatabase sets it to false when the detach did not succeed.
            /// </summary>
            public bool RestorePermissionsOnDispose
            {
                get
                {
                    return mRestorePermissionsOnDispose;
                }
                set
                {
                    mRestorePermissionsOnDispose = value;
                }
            }

            #endregion

            #region IDisposable Members

            public void Dispose()
            {
                //We no longer have to move the ldf and set the folder permissions.
                //if the ldf is in the wrong location SQL Server has to rebuild it when attaching
                //see task BSC 0000046466
            }

            #endregion

            #region Private properties

            private bool mRestorePermissionsOnDispose;

            #endregion

            #region Public methods

            /// <summary>
            /// Passes null, so the lookup opens and disposes its own master connection.
            /// </summary>
            public static string[] GetActualServerDatabaseFilePaths(string dbName)
            {
                return GetActualServerDatabaseFilePaths(dbName, null);
            }

            /// <summary>
            /// Uses the caller's connection only while it is open, otherwise opens and disposes a
            /// master connection. Any exception is logged and swallowed. The result is always a
            /// two-element array of data path then log path, with null entries for whatever was not
            /// found, so callers can index 0 and 1 without a length check.
            /// </summary>
            public static string[] GetActualServerDatabaseFilePaths(string dbName, SqlConnection masterConnection)
            {
                string[] paths = null;
                try
                {
                    if (masterConnection != null && masterConnection.State == ConnectionState.Open)
                    {
                        paths = GetActualServerDatabaseFilePathsWork(dbName, masterConnection);
                    }
                    else
                    {
                        using (SqlConnection conn = DatabaseServer.CreateMasterConnection())
                        {
                            paths = GetActualServerDatabaseFilePathsWork(dbName, conn);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Log(ex);
                }

                return paths ?? new string[2];
            }

            /// <summary>
            /// Runs sp_helpdb for one database. Its first result set describes the database and is
            /// skipped; the second lists one row per file. Rows with a NULL filegroup are log files
            /// and the rest are data files, and the first non-null filename of each kind is kept,
            /// trimmed. Reading stops once both are known, so rows data, log, second log stop after
            /// the second row. A closed or null connection gives two nulls.
            /// </summary>
            private static string[] GetActualServerDatabaseFilePathsWork(string dbName, SqlConnection conn)
            {
                string mdfPath = null;
                string ldfPath = null;

                if (conn != null && conn.State == ConnectionState.Open)
                {
                    using (SqlCommand command = DataAccessManager.CreateSqlCommand("dbo.sp_helpdb"))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.Connection = conn;
                        command.Parameters.AddWithValue("@dbname", dbName);
                        using (SqlDataReader rdr = command.ExecuteReader())
                        {
                            // NextResult returns false when sp_helpdb produced only one result
                            // set, and both paths then stay null.
                            if (rdr.NextResult())
                            {
                                while ((mdfPath == null || ldfPath == null) && rdr.Read())
                                {
                                    // In sp_helpdb's file list a DBNull filegroup marks a
                                    // transaction log file.
                                    if (rdr["filegroup"] == Convert.DBNull || rdr["filegroup"] == null)
                                    {
                                        //LDF
                                        if (ldfPath == null)
                                        {
                                            ldfPath = DataAccessManager.GetSafeDbString(rdr["filename"]);
                                            if (ldfPath != null)
                                            {
                                                ldfPath = ldfPath.Trim();
                                            }
                                        }
                                    }
                                    else
                                    {
                                        //MDF
                                        if (mdfPath == null)
                                        {
                                            mdfPath = DataAccessManager.GetSafeDbString(rdr["filename"]);
                                            if (mdfPath != null)
                                            {
                                                mdfPath = mdfPath.Trim();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                return new string[] { mdfPath, ldfPath };
            }

            #endregion
        }

        #endregion

        #endregion

        /// <summary>
        /// True when the master database reference's folder differs, ignoring case, from the folder
        /// that actually holds its data file.
        /// </summary>
        protected override bool IsDatabasesPathDifferentFromJobsPath
        {
            get
            {
                return String.Compare(((JobDatabaseReferenceStandardSql)PathLocalBidMasterDatabase).PhysicalPath, Path.GetDirectoryName(PathLocalBidMasterDatabase.DbDataFile.PhysicalPath), true) != 0;
            }
        }

        /// <summary>
        /// The cast holds only while the base class's proxy is the SqlManagementOnPremProxy that
        /// the private constructor passes in.
        /// </summary>
        private SqlManagementServices SqlManagementServices
        {
            get
            {
                return ((SqlManagementOnPremProxy)mSqlManagementProxy).Services;
            }
        }

        /// <summary>
        /// Field initializers run only in the constructor that calls base, so this runs inside the
        /// private constructor: after the public constructor has built the SqlManagementServices
        /// argument, but before the proxy and base constructor and before SetFolderCompression.
        /// Each new instance therefore starts the service and rebuilds the default login first when
        /// the server is locally owned. The field exists only to trigger that call.
        /// </summary>
        private bool _preInit = RunPreInitializations();
        /// <summary>
        /// Builds the management services from the static host, user and password settings, then
        /// decompresses the data, log and temp folders; SetFolderCompression throws when a folder
        /// is missing or cannot be decompressed, and construction then fails.
        /// </summary>
        public DatabaseServerStandardSql()
            : this(new SqlManagementServices(DatabaseServer.DatabaseHost, DatabaseServer.DatabaseUser, DatabaseServer.DatabasePassword, DataAccessManager.GetConnectionString, 9999, DataAccessManager.LongSqlCommandTimeout))
               
        {
            SetFolderCompression();
        }

        /// <summary>
        /// Hands the services to the base class wrapped in an on-prem proxy, which the
        /// SqlManagementServices property unwraps later.
        /// </summary>
        private DatabaseServerStandardSql(SqlManagementServices mgmtServices) : base(new SqlManagementOnPremProxy(mgmtServices))
        {}
		#region BidBuild only
		/// <summary>
		/// Read once per type from configuration; when false, the service start, the restart and
		/// the login setup below all return at once.
		/// </summary>
		private static readonly bool IsDatabaseServerOwnedByBidBuild = AppConfiguration.Instance.IsDatabaseServerOwnedByBidBuild;

        /// <summary>
        /// Order matters: the service has to be running before CreateDefaultUser can connect. It
        /// returns true only so it can initialise _preInit, and any exception propagates and aborts
        /// construction.
        /// </summary>
        private static bool RunPreInitializations()
        {
            StartSqlServer();
            CreateDefaultUser();
            return true;
        }

        private static void StartSqlServer()
        {
            if (!IsDatabaseServerOwnedByBidBuild) return;

            ServiceManager.Instance.StartService(AppConfiguration.Instance.DBServiceName, AppConfiguration.Instance.DBHost);
        }

        /// <summary>
        /// A failed restart is only logged; the finally block still starts the service and rechecks
        /// the version and settings, and errors from those calls reach the caller.
        /// </summary>
        public override void RestartSqlServer()
        {
            if (!IsDatabaseServerOwnedByBidBuild) return;

            try
            {
                ServiceManager.Instance.RestartService(AppConfiguration.Instance.DBServiceName, AppConfiguration.Instance.DBHost, 3000);
            }
            catch (Exception ex)
            {
                LogManager.Log(ex);
            }
            finally
            {
                StartSqlServer();
                CheckSqlServerVersion();
                ValidateSqlServerSettings();
            }
        }

        public override void HandleDbDataFileChanged(string databaseName, bool isTemp)
        {
        }

        /// <summary>
        /// Makes sure the configured SQL login can connect. If a connection with the configured
        /// credentials works, nothing else happens. With Windows authentication a failure is fatal.
        /// Otherwise it reconnects with Windows authentication, drops any login whose name matches
        /// DatabaseUser ignoring case, and creates it again as a SQL login with the configured
        /// password and sysadmin membership. Every error is logged at Error level and rethrown, and
        /// the connection is closed in finally.
        /// </summary>
        private static void CreateDefaultUser()
        {
            if (!IsDatabaseServerOwnedByBidBuild) return;

            Server server = new Server();
            try
            {
                server.ConnectionContext.ServerInstance = DatabaseServer.DatabaseHost;
                server.ConnectionContext.ConnectTimeout = 30;
                Login login;

                try
                {
                    server.ConnectionContext.LoginSecure = IsUsingWindowsAuthentication;
                    if (!IsUsingWindowsAuthentication)
                    {
                        server.ConnectionContext.Login = DatabaseUser;
                        server.ConnectionContext.Password = DatabasePassword;
                    }
                    server.ConnectionContext.Connect();
                    // Returning here still runs the finally block, which disconnects.
                    return;
                }
                catch (Exception ex)
                {
                    // With Windows authentication there is no SQL login to recreate, so the
                    // failure becomes a user-facing exception and the setup stops.
                    if (IsUsingWindowsAuthentication)
                    {
                        LogManager.Log(Level.Debug, "Failed to connect to SQL with Windows Authentication.");
                        LogManager.Log(Level.Debug, "Try setting the SQL Login Name and SQL Password to 'bidbuilduser' in Tools > Network > SQL Security.");
                        LogManager.Log(ex);
                        throw new ApplicationException(CommonStrings.CoreContent.DatabaseServerFailedWindowsAuthentication + "\n" + CommonStrings.CoreContent.DatabaseServerFailedWindowsAuthentication2, ex);
                    }
                    LogManager.Log(Level.Debug, "Failed to connect as {0}.", DatabaseUser);
                    LogManager.Log(Level.Debug, "Attempting to create default {0}...", DatabaseUser);
                }

                try
                {
                    LogManager.Log(Level.Debug, "Attempting to connect to SQL using Windows Authentication...");
                    // Integrated security is used because the configured SQL login is the one that
                    // just failed to connect.
                    server.ConnectionContext.LoginSecure = true;
                    server.ConnectionContext.Connect();
                    LogManager.Log(Level.Debug, "Connected to SQL using Windows Authentication.");
                }
                catch (Exception ex)
                {
                    LogManager.Log(Level.Debug, "Failed to connect to SQL with Windows Authentication.");
                    throw new ApplicationException(CommonStrings.CoreContent.DatabaseServerFailedToCreateDefaultUser, ex);
                }

                LogManager.Log(Level.Debug, "Searching for {0}...", DatabaseUser);
                login = null;
                foreach (Login lgn in server.Logins)
                {
                    if (String.Compare(lgn.Name, DatabaseUser, true) == 0)
                    {
                        LogManager.Log(Level.Debug, "{0} found.", lgn.Name);
                        login = lgn;
                        break;
                    }
                }

                // The existing login is dropped so it can be recreated with the known password; if
                // the drop fails, login stays non-null and the else branch below throws.
                if (login != null)
                {
                    try
                    {
                        LogManager.Log(Level.Debug, "Attempting to remove {0}...", login.Name);
                        login.Drop();
                        login = null;
                    }
                    catch (Exception ex)
                    {
                        LogManager.Log(Level.Debug, "Failed to remove {0}.", DatabaseUser);
                        LogManager.Log(ex);
                    }
                }

                if (login == null)
                {
                    LogManager.Log(Level.Debug, "Creating {0}...", DatabaseUser);
                    login = new Login(server, DatabaseUser);
                    login.LoginType = LoginType.SqlLogin;
                    // With password policy off, the configured password is accepted whatever the
                    // server's complexity rules are.
                    login.PasswordPolicyEnforced = false;
                    login.Create(DatabaseServer.DatabasePassword);
                    login.AddToRole(SysAdminRoleName);
                    login.Alter();
                    LogManager.Log(Level.Debug, "{0} created.", DatabaseUser);
                }
                else
                {
                    LogManager.Log(Level.Debug, "{0} already exists!", DatabaseUser);
                    throw new ApplicationException(string.Format(CommonStrings.CoreContent.DatabaseServerLoginFailed, DatabaseUser));
                }
            }
            catch (Exception ex)
            {
                LogManager.Log(Level.Error, "An unexpected error occurred while creating the default {0}.", DatabaseUser);
                LogManager.Log(ex);

                throw;
            }
            finally
            {
                // Disconnect errors are ignored so they cannot replace an exception already
                // leaving the try block.
                try
                {
                    server.ConnectionContext.Disconnect();
                }
                catch
                { }
            }
        
        }

        /// <summary>
        /// Database server on v2005 and v2008 does not support compressed folders, so we need to decompress Data, Logs and Temp folders
        /// </summary>
        private void SetFolderCompression()
        {
            // The master database's data folder is checked first, the log folder only when it
            // differs ignoring case, and then the temp area. Example: a data file
            // D:\Db\Master\m.mdf gives D:\Db\Master, and a log file in that same folder skips the
            // second call.
            string path = Path.GetDirectoryName(PathLocalBidMasterDatabase.DbDataFile.PhysicalPath);
            SetFolderCompression(path); //Databases folder
            string path2 = Path.GetDirectoryName(((JobDatabaseReferenceStandardSql)PathLocalBidMasterDatabase).DbLogFileName);
            if (String.Compare(path, path2, true) != 0)
                SetFolderCompression(path2); //Database Logs folder

            using (TempStorage tempStorage = new TempStorage())
            {
                // The parent of the path TempStorage returns is the folder decompressed, together
                // with its whole subtree.
                DirectoryInfo info = new DirectoryInfo(tempStorage.GetTempPath());
                SetFolderCompression(info.Parent.FullName); //Temp folder
            }
        }

        /// <summary>
        /// A missing folder is an error rather than a no-op. A folder without the Compressed
        /// attribute is left alone; otherwise WMI's Win32_Directory.UncompressEx runs recursively.
        /// Any failure, a nonzero ReturnValue included, is logged and replaced by a generic
        /// ApplicationException that names the folder, so the WMI error code appears only in the
        /// log.
        /// </summary>
        private void SetFolderCompression(string directoryPath)
        {
            if (!Directory.Exists(directoryPath))
            {
                throw new ApplicationException(String.Format(CommonStrings.CoreContent.DatabaseServerPathNotFound, directoryPath));
            }

            try
            {
                DirectoryInfo info = new DirectoryInfo(directoryPath);

                if ((info.Attributes & FileAttributes.Compressed) == 0)
                    return;
                LogManager.Log(Level.Information, "Folder '{0}' is compressed.  This version of SQL Server does not support compressed folders.  Attempting to decompress.", directoryPath);

                // The WMI object path must not end in a backslash and needs every backslash
                // doubled: C:\Data\ becomes C:\Data and then Win32_Directory.Name="C:\\Data".
                string serviceTerm = directoryPath;
                if (serviceTerm.EndsWith(@"\"))
                    serviceTerm = serviceTerm.Remove(serviceTerm.Length - 1, 1);
                using (ManagementObject obj = new ManagementObject("Win32_Directory.Name=\"" + serviceTerm.Replace(@"\", @"\\") + "\""))
                {
                    using (ManagementBaseObject inParams = obj.GetMethodParameters("UncompressEx"))
                    {
                        inParams["Recursive"] = true;
                        ManagementBaseObject outParams = obj.InvokeMethod("UncompressEx", inParams, null);
                        // ReturnValue comes back boxed as uint; 0 means success, and the throw for
                        // any other value is caught by this method's own catch.
                        uint ret = (uint)outParams.Properties["ReturnValue"].Value;
                        if (ret == 0)
                            LogManager.Log(Level.Information, "Folder successfully decompressed.");
                        else
                            throw new ApplicationException(String.Format("Decompression failed with error code '{0}'.", ret));
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Log(ex);
                throw new ApplicationException(String.Format(CommonStrings.CoreContent.DatabaseServerCompressedFolderNotSupported, directoryPath));
            }
        }

        /// <summary>
        /// Returns false until mIsInitialized is set. It gets the SMO server and disconnects it at
        /// once, then tries to open a connection to BidMasterDatabaseName, and returns true only if
        /// that connection comes back open. Any exception along the way is logged and gives false.
        /// </summary>
        public override bool ValidateDatabaseAccess()
        {
            bool result = false;
            if (mIsInitialized)
            {
                try
                {
                    Server server = SqlManagementServices.GetSqlServer();
                    server.ConnectionContext.Disconnect();

                    using (SqlConnection conn = DataAccessManager.GetDatabaseConnection(BidMasterDatabaseName, true, false))
                    {
                        if (conn != null && conn.State == ConnectionState.Open)
                        {
                            result = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Log(ex);
                }
            }
            return result;
        }

        #endregion

        #region Attach and Detach private methods

        /// <summary>
        /// Evaluated on each detach by asking the server for its version; true for every version
        /// except V2000, Unknown included.
        /// </summary>
        private bool IsResetFilePermissionsOnDetach
        {
            get
            {
                var serverVersion = GetSqlServerVersion();
                return serverVersion != MSSqlServerVersion.V2000;
            }
        }


        /// <summary>
        /// Returns all of the database names on the database server
        /// </summary>
        /// <param name="dbServerPathOnly"></param>
        /// <returns></returns>
        public override string[] GetAllDatabaseNames(bool dbServerPathOnly)
        {
            // Uses its own master connection; any error is logged and an empty array returned, so
            // a failure looks the same to callers as a server with no databases.
            try
            {
                using (SqlConnection masterConnection = DatabaseServer.CreateMasterConnection())
                {
                    return GetAllDatabaseNamesWork(masterConnection, dbServerPathOnly);
                }
            }
            catch (Exception ex)
            {
                LogManager.Log(ex);
            }
            return new string[] { };
        }

        /// <summary>
        /// With dbServerPathOnly the filter is a prefix LIKE on the file path: a configured path
        /// D:\Db\ matches D:\Db\Job1\Job1.mdf but not E:\Db\x.mdf. A null configured path becomes
        /// an empty prefix, so the pattern is just '%' and every database with a non-null file name
        /// is listed. A null or closed connection yields an empty array.
        /// </summary>
        private string[] GetAllDatabaseNamesWork(SqlConnection masterConnection, bool dbServerPathOnly)
        {
            List<string> lstNames = new List<string>();

            if (masterConnection != null && masterConnection.State == ConnectionState.Open)
            {
                using (SqlCommand cmd = DataAccessManager.CreateSqlCommand())
                {
                    cmd.Connection = masterConnection;
                    if (dbServerPathOnly)
                    {
                        cmd.CommandText = "SELECT name FROM dbo.sysdatabases WHERE filename LIKE @path + '%'";
                        cmd.Parameters.AddWithValue("@path", AppConfiguration.Instance.DatabaseServerDatabasesPath ?? string.Empty);
                    }
                    else
                    {
                        cmd.CommandText = "SELECT name FROM dbo.sysdatabases";
                    }
                    using (SqlDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            string dbName = rdr.GetString(0);
                            if (dbName != null)
                            {
                                lstNames.Add(dbName);
                            }
                        }
                    }
                }
            }
            return lstNames.ToArray();
        }

        /// <summary>
        /// Return the version of the BidMaster database reference
        /// </summary>
        /// <param name="dbRef"></param>
        /// <returns></returns>
        protected override MSSqlServerVersion GetDbDataFileVersion(JobDatabaseReference dbRef)
        {
            // Reads a two-byte little-endian number at a fixed offset in the local .mdf and maps
            // it through GetDatabaseVersion; bytes 3 and 1 give 3 + 256 × 1 = 259. Any failure,
            // such as a missing or locked file, ends in the empty catch and returns Unknown. A
            // file shorter than the offset yields fewer than two bytes, and the indexing then
            // throws into that same catch.
            string mdfPath = dbRef.DbDataFile.PhysicalPath;
            try
            {
                using (FileStream fs = File.OpenRead(mdfPath))
                {
                    using (BinaryReader br = new BinaryReader(fs))
                    {
                        br.ReadBytes(73828);
                        byte[] fVersion = br.ReadBytes(2);
                        int fileVersion = fVersion[0] + (256 * fVersion[1]);
                        //use fileVersion to determine what version of SQL Server attached it
                        return GetDatabaseVersion(fileVersion);
                    }
                }
            }
            catch
            {
                //do nothing, will return Unknown by default
            }

            return MSSqlServerVersion.Unknown;
        }

        /// <summary>
        /// Completes synchronously: the attach runs on the calling thread and its result is wrapped
        /// in an already finished task.
        /// </summary>
        public override Task<bool> AttachDatabaseAsync(string databaseName, bool isTempDatabase = false)
        {
            return Task.FromResult(AttachDatabase(databaseName, isTempDatabase, null));
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="databaseName"></param>
        /// <param name="isTempDatabase"></param>
        /// <param name="snapshotParentJobDatabaseName">
        /// Only used in this method when recursing. Indicates a Job database (snapshot parent) thatr we attach 
        /// before attaching a temp database (snapshot) to resolve LDF inconsistencies.
        /// </param>
        /// <returns></returns>
        private bool AttachDatabase(string databaseName, bool isTempDatabase, string snapshotParentJobDatabaseName)
        {
            // Retries the whole attach up to MaxAttachAttemptsIfFileInUse times, 500 ms apart, but
            // only while AttachDatabaseWork throws an ApplicationException wrapping a SqlException
            // whose message contains one of the two activation errors; the last such failure is
            // logged. Any other exception is logged and ends the loop with false. Options are
            // configured only after a successful attach, and a failed configuration makes the
            // result false although the database stays attached.
            bool result = false;
            for (int cnt = 1; !result && cnt <= MaxAttachAttemptsIfFileInUse; cnt++)
            {
                try
                {
                    result = AttachDatabaseWork(databaseName, isTempDatabase, true, snapshotParentJobDatabaseName);
                }
                catch (ApplicationException ex)
                {
                    if (ex.InnerException is SqlException)
                    {
                        if (ex.InnerException.Message.IndexOf("Device activation error") > -1
                            || ex.InnerException.Message.IndexOf("File activation failure") > -1)
                        {
                            if (cnt == MaxAttachAttemptsIfFileInUse)
                            {
                                LogManager.Log(ex);
                            }
                            else
                            {
                                Thread.Sleep(500);
                            }
                        }
                        else
                        {
                            LogManager.Log(ex);
                            break;
                        }
                    }
                    else
                    {
                        LogManager.Log(ex);
                        break;
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Log(ex);
                    break;
                }
            }
            return result && ConfigureDatabaseOptions(databaseName);
        }

        /// <summary>
        /// Overload for callers outside the snapshot path, with no snapshot parent and the
        /// file-in-use count at zero.
        /// </summary>
        private bool AttachDatabaseWork(string databaseName, bool isTempDatabase, bool correctLdfErrors)
        {
            return AttachDatabaseWork(databaseName, isTempDatabase, correctLdfErrors, null);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="databaseName"></param>
        /// <param name="isTempDatabase"></param>
        /// <param name="correctLdfErrors"></param>
        /// <param name="snapshotParentJobDatabaseName">
        /// Only used when recursing. Indicates a Job database (snapshot parent) thatr we attach 
        /// before attaching a temp database (snapshot) to resolve LDF inconsistencies.
        /// </param>
        /// <returns></returns>
        private bool AttachDatabaseWork(string databaseName, bool isTempDatabase, bool correctLdfErrors, string snapshotParentJobDatabaseName)
        {
            // Starts the file-in-use retry count at zero.
            return AttachDatabaseWork(databaseName, isTempDatabase, correctLdfErrors, 0, snapshotParentJobDatabaseName);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="databaseName"></param>
        /// <param name="isTempDatabase"></param>
        /// <param name="correctLdfErrors"></param>
        /// <param name="fileInUseAttemptNumber"></param>
        /// <param name="snapshotParentJobDatabaseName">
        /// Only used in this method when recursing. Indicates a Job database (snapshot parent) thatr we attach 
        /// before attaching a temp database (snapshot) to resolve LDF inconsistencies.
        /// </param>
        /// <returns></returns>
        private bool AttachDatabaseWork(string databaseName, bool isTempDatabase, bool correctLdfErrors, int fileInUseAttemptNumber, string snapshotParentJobDatabaseName)
        {
            // Returns at once when the database is already attached. Otherwise it attaches the
            // server-side .mdf, together with the .ldf when the local copy of the log exists, or
            // has SQL Server rebuild the log when it does not. SqlException messages decide what
            // follows: a file-in-use retry, a tolerated message, upgrade or snapshot handling, or
            // a thrown ApplicationException. The answer comes from asking the server whether the
            // database is attached, and a successful attach runs UpdateUsage with the version that
            // check reported.
            bool result = false;
            MSSqlServerVersion fVersion;
            if (IsDatabaseAttached(databaseName, out fVersion))
            {
                result = true;
            }
            else
            {
                string errorDetail = null;
                try
                {
                    // Server paths go into the CREATE DATABASE text, while local paths are used
                    // for file checks on this machine; the two differ when the server sees the
                    // folders under another path.
                    JobDatabaseReference dbReference = GetJobDatabaseReference(databaseName, isTempDatabase);
                    string remoteMdfName = dbReference.ServerDbDataFile.PhysicalPath;
                    string remoteLdfName = ((JobDatabaseReferenceStandardSql)dbReference).ServerDbLogFileName;
                    string localMdfName = dbReference.DbDataFile.PhysicalPath;
                    string localLdfName = ((JobDatabaseReferenceStandardSql)dbReference).DbLogFileName;

                    // When the local log exists the attach lists both files, and correctLdfErrors
                    // is cleared for the rest of this call, so FixLdfInconsistency is not reached.
                    bool ldfExists = IsFileExists(localLdfName);
                    if (ldfExists)
                    {
                        //if we have an LDF, don't try to rebuild it
                        correctLdfErrors = false;
                    }

                    // Read before the attach so the upgrade message below can name the server's
                    // current product.
                    string productName = GetSqlServerProduct();
                    try
                    {
                        using (SqlConnection masterConnection = DatabaseServer.CreateMasterConnection())
                        {
                            using (SqlCommand cmd = DataAccessManager.CreateSqlCommand())
                            {
                                cmd.Connection = masterConnection;

                                if (ldfExists)
                                {
                                    // The database name is bracket-quoted by QuoteSqlName and both
                                    // paths go through PrepForSql before being concatenated into
                                    // the statement.
                                    cmd.CommandText = "CREATE DATABASE " + QuoteSqlName(databaseName) + " ON (FILENAME=" + DataAccessManager.PrepForSql(remoteMdfName) + "), (FILENAME=" + DataAccessManager.PrepForSql(remoteLdfName) + ") FOR ATTACH";
                                }
                                else
                                {
                                    // FOR ATTACH_REBUILD_LOG lets SQL Server create a fresh log
                                    // when only the data file is available.
                                    cmd.CommandText = "CREATE DATABASE " + QuoteSqlName(databaseName) + " ON (FILENAME=" + DataAccessManager.PrepForSql(remoteMdfName) + ") FOR ATTACH_REBUILD_LOG";
                                }

                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                    catch (SqlException sqlex)
                    {
                        errorDetail = sqlex.Message;

                        // Error 5120, or the 'used by another process' text, triggers a retry
                        // after AttachSleepIfInUse seconds with the count raised by one. Starting
                        // from 0 the count goes 1, 2, 3, so a file that stays busy gets four
                        // CREATE DATABASE attempts and 15 seconds of sleep before falling through
                        // to the checks below.
                        if (sqlex.Errors.OfType<SqlError>().Any(x => x.Number == 5120) 
                            || errorDetail.IndexOf("used by another process") > -1)
                        {
                            //sometimes the sql server process does not release the file until after it has sent of the error
                            if (fileInUseAttemptNumber < MaxAttachAttemptsIfFileInUse)
                            {
                                ++fileInUseAttemptNumber;
                                LogManager.Log(Level.Information, "Retrying AttachDatabaseWork() in {0} seconds ({1} of {2}) for error: {3}", AttachSleepIfInUse, fileInUseAttemptNumber, MaxAttachAttemptsIfFileInUse, sqlex.Message);
                                Thread.Sleep(AttachSleepIfInUse * 1000);
                                return AttachDatabaseWork(databaseName, isTempDatabase, correctLdfErrors, fileInUseAttemptNumber, snapshotParentJobDatabaseName);
                            }
                        }

                        // The checks run in order and the first matching message wins. A name
                        // clash means the database is already there; a log and primary file
                        // mismatch is left for FixLdfInconsistency when correction is on, with
                        // errorDetail carrying the expected log path; an "LDF' was created" or
                        // trailing "already exists." message is accepted. In these cases execution
                        // falls through and the attached check in finally decides the result.
                        if ((errorDetail.IndexOf("already exists") >= 0
                              && errorDetail.IndexOf("Choose a different database name") >= 0))
                        {//this error is OK, just means that the db has already been attached
                        }
                        else if (errorDetail.IndexOf("Could not find row in sysindexes for database ID") > -1)
                        {
                            // The local .mdf is read to name the product that created the file,
                            // and both a log line and a localized exception tell the user the
                            // server must be upgraded.
                            string actualVersion = GetSqlServerProduct(GetDbDataFileVersion(dbReference));
                            string err = String.Format("{0} was created using {1}.  The database server {2} must be upgraded from {3} before this database can be used.", isTempDatabase ? "This database" : String.Format("The database '{0}'", databaseName), actualVersion, DatabaseServer.DatabaseHost, productName);
                            LogManager.Log(Level.Information, err);
                            err = String.Format(CommonStrings.CoreContent.DatabaseServerRequiresUpgrade, isTempDatabase ? CommonStrings.CoreContent.DatabaseServerTempDatabase : String.Format(CommonStrings.CoreContent.DatabaseServerNamedDatabase, databaseName), actualVersion, DatabaseServer.DatabaseHost, productName);
                            throw new ApplicationException(err);
                        }
                        else if (errorDetail.IndexOf("does not match the data file", StringComparison.InvariantCultureIgnoreCase) > -1) //170174
                        {
                            // Only a temp database with a known snapshot parent is handled: the
                            // parent job database is attached first, the snapshot attach is
                            // retried, and the parent is detached again in finally whatever the
                            // outcome. If the parent is already attached, nothing is tried and an
                            // exception is thrown. Because the parent is still attached during the
                            // retry, a second mismatch on that retry lands in the already-attached
                            // branch.
                            if (isTempDatabase && !string.IsNullOrEmpty(snapshotParentJobDatabaseName))
                            {
                                if (IsDatabaseAttached(snapshotParentJobDatabaseName))
                                {
                                    LogManager.Log(Level.Information, $"Snapshot's Parent Job database '{snapshotParentJobDatabaseName}' already attached, correctLdfErrors={correctLdfErrors}");
                                    LogManager.Log(Level.Error, sqlex);
                                    throw new ApplicationException(CommonStrings.CoreContent.DatabaseServerErrorAttemptedToAttachParentJobWhenAlreadyAttached);
                                }
                                else
                                {
                                    try
                                    {
                                        LogManager.Log(Level.Information, sqlex.Message);
                                        LogManager.Log(Level.Information, $"Attempting to attach Parent Job database '{snapshotParentJobDatabaseName}' because snapshot db '{databaseName}' failed to attach");
                                        // The parent is attached with LDF correction on and no
                                        // snapshot parent of its own, so this recursion goes at
                                        // most one level deep.
                                        bool parentJobAttached = AttachDatabaseWork(snapshotParentJobDatabaseName, false, true);
                                        LogManager.Log(Level.Information, $"Parent Job database '{snapshotParentJobDatabaseName}' attach returned {parentJobAttached}");
                                        if (parentJobAttached)
                                        {
                                            return AttachDatabaseWork(databaseName, isTempDatabase, correctLdfErrors, fileInUseAttemptNumber, snapshotParentJobDatabaseName);
                                        }
                                        throw new ApplicationException(sqlex.Message, sqlex);
                                    }
                                    finally
                                    {
                                        // Runs after the retried snapshot attach as well, so the
                                        // parent is detached whether that attach succeeded or
                                        // threw.
                                        if (IsDatabaseAttached(snapshotParentJobDatabaseName))
                                        {
                                            DetachDatabase(snapshotParentJobDatabaseName);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                LogManager.Log(Level.Information, "This error occoured on attaching database '" + databaseName + "' which is not a snapshot. No further processing.");
                                LogManager.Log(Level.Error, sqlex);
                                throw new ApplicationException(CommonStrings.CoreContent.DatabaseServerLofNumberExceptionThrownWhenNotASnapshot);
                            }
                        }
                        else if (correctLdfErrors && errorDetail.IndexOf("does not match the primary file") >= 0)
                        {
                            // Leave errorDetail as is to throw the exception about timing out if FixLdfInconsistency fails
                        }
                        else if (errorDetail.IndexOf(@"LDF' was created", StringComparison.InvariantCultureIgnoreCase) >= 0
                              || errorDetail.EndsWith(@"already exists."))
                        {
                            //this error is OK, just means the LDF was recreated
                        }
                        else
                        {
                            // Activation errors are not logged here because AttachDatabase retries
                            // them and logs only the final one.
                            if (errorDetail.IndexOf("Device activation error") < 0
                                && errorDetail.IndexOf("File activation failure") < 0)
                            {
                                LogManager.Log(sqlex);
                            }
                            throw new ApplicationException(sqlex.Message, sqlex);
                        }
                    }

                    try
                    {
                        // Runs only when correction is still on and the local log file is absent
                        // after the attach attempt; any failure inside is logged and rewrapped
                        // with the same message.
                        if (correctLdfErrors && !IsFileExists(localLdfName, true))
                        {
                            FixLdfInconsistency(databaseName, isTempDatabase, localLdfName, errorDetail);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManager.Log(ex);
                        throw new ApplicationException(ex.Message, ex);
                    }
                }
                finally
                {
                    // Also runs while an exception is leaving the method, in which case the
                    // exception still propagates and this value goes unused. On a recursive return
                    // from the try block the value returned was already fixed before this line
                    // runs.
                    result = IsDatabaseAttached(databaseName, out fVersion);
                }
            }

            if (result)
            {
                UpdateUsage(databaseName, fVersion);
            }
            return result;
        }

        /// <summary>
        /// Wraps a name in square brackets and doubles each closing bracket, so ab]c becomes
        /// [ab]]c]; null becomes [].
        /// </summary>
        private static string QuoteSqlName(string name)
        {
            return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Runs DBCC UPDATEUSAGE through a master connection only when GetSqlServerVersion()
        /// compares greater than the version reported for the attached files. Errors are logged and
        /// never fail the attach.
        /// </summary>
        private void UpdateUsage(string databaseName, MSSqlServerVersion dbVersion)
        {
            //if the server verison is higher than the version that made/attached 
            //the databse, run a DBCC UPDATEUSUAGE.  see task 52107
            try
            {
                if (GetSqlServerVersion() > dbVersion)
                {
                    using (SqlConnection masterConnection = DatabaseServer.CreateMasterConnection())
                    {
                        using (SqlCommand cmd = DataAccessManager.CreateSqlCommand(string.Format("DBCC UPDATEUSAGE ({0}) WITH NO_INFOMSGS", DataAccessManager.PrepForSql(databaseName))))
                        {
                            cmd.Connection = masterConnection;
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Log(ex);
            }
        }

        /// <summary>
        /// Returns true only when SMO finds the database and any changes are saved. AutoClose is
        /// switched off and the compatibility level is set to match the server version, and ALTER
        /// is sent only if something changed. The SMO connection is closed before the after-attach
        /// script runs on the master connection. Any exception is logged and gives false.
        /// </summary>
        private bool ConfigureDatabaseOptions(string databaseName)
        {
            bool result = false;

            try
            {
                //databases created in previous versions of SQL need to have their compatibility level set to SQL 2005 or SQL 2008
                using (SqlConnection masterConnection = DatabaseServer.CreateMasterConnection())
                {
                    // The master connection opened above is used only for the after-attach script;
                    // database options go through SMO.
                    Server server = SqlManagementServices.GetSqlServer();
                    try
                    {
                        Database database = server.Databases[databaseName];

                        if (database != null)
                        {
                            bool alterDb = false;
                            if (database.AutoClose)
                            {
                                //databases created in previous versions of SQL need to have their AutoClose set to false
                                database.AutoClose = false;
                                alterDb = true;
                            }

                            // V2000 has no case and leaves the compatibility level alone, while
                            // Unknown is grouped with the newest versions and gets level 110.
                            switch (GetSqlServerVersion())
                            {
                                case MSSqlServerVersion.V2005:
                                    if (database.CompatibilityLevel != CompatibilityLevel.Version90)
                                    {
                                        database.CompatibilityLevel = CompatibilityLevel.Version90;
                                        alterDb = true;
                                    }
                                    break;
                                case MSSqlServerVersion.V2008:
                                case MSSqlServerVersion.V2008R2:
                                    if (database.CompatibilityLevel != CompatibilityLevel.Version100)
                                    {
                                        database.CompatibilityLevel = CompatibilityLevel.Version100;
                                        alterDb = true;
                                    }
                                    break;
                                case MSSqlServerVersion.Unknown:
                                case MSSqlServerVersion.V2012:
                                case MSSqlServerVersion.V2014:
                                case MSSqlServerVersion.V2016:
                                case MSSqlServerVersion.V2017:
                                case MSSqlServerVersion.V2019:
                                case MSSqlServerVersion.V2022:
                                    if (database.CompatibilityLevel != CompatibilityLevel.Version110)
                                    {
                                        database.CompatibilityLevel = CompatibilityLevel.Version110;
                                        alterDb = true;
                                    }
                                    break;
                            }

                            // Alter is sent only when AutoClose or the compatibility level
                            // actually changed.
                            if (alterDb)
                            {
                                database.Alter();
                            }

                            // A database that SMO does not find still gets the after-attach script
                            // but reports false.
                            result = true;
                        }
                    }
                    finally
                    {
                        server.ConnectionContext.Disconnect();
                    }
                    // ExecuteScript swallows its own errors, so a failing script never changes the
                    // result.
                    ExecuteScript(databaseName, masterConnection, AfterAttachScriptFileName);
                }
            }
            catch (Exception ex)
            {
                LogManager.Log(ex);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="databaseName"></param>
        /// <param name="localLdfPath"></param>
        /// <returns></returns>
        private bool FixLdfInconsistency(string databaseName, bool isTempDatabase, string localLdfPath, string attachError)
        {
            // Takes one of two recovery paths. If the database did attach, its log ended up
            // somewhere else: the database is detached, the log that sp_helpdb reports is moved to
            // the expected local path, and the database is reattached without further correction.
            // If it did not attach and the error says a log file does not match the primary file,
            // that log is set aside as .bak, the attach is retried without it, and the .bak is
            // moved back if nothing took its place. Returns true only when the reattach succeeded.
            bool result = false;
            // Misplaced logs are reported as Information when the server keeps data and logs in
            // the same configured folder, ignoring case, and as Warning when they are separate.
            Level errLevel = (String.Compare(AppConfiguration.Instance.DatabaseServerDatabasesPath, AppConfiguration.Instance.DatabaseServerDatabaseLogsPath, true) == 0)
                ? Level.Information : Level.Warning;

            if (IsDatabaseAttached(databaseName))
            {
                string actualServerLdfPath = GetActualServerLdfPath(databaseName);
                if (actualServerLdfPath != null)
                {
                    string actualLocalLdfPath = ConvertDatabaseServerLogPathToLocalLogPath(actualServerLdfPath);
                    if (String.Compare(actualLocalLdfPath, localLdfPath, true) != 0)
                    {
                        LogManager.Log(errLevel, "The log file (LDF) for '{0}' is not in the correct location.  Found at '{1}' instead of '{2}'.", databaseName, actualLocalLdfPath, localLdfPath);
                    }

                    if (DetachDatabase(databaseName))
                    {
                        try
                        {
                            // MoveFile does nothing when both paths match ignoring case, so a log
                            // already in place is left alone.
                            MoveFile(actualLocalLdfPath, localLdfPath);
                        }
                        catch (ApplicationException ex)
                        {
                            // Only an access-denied move falls back to deleting the log that was
                            // found; other move failures are passed over and the reattach still
                            // runs.
                            if (ex.InnerException is UnauthorizedAccessException)
                            {
                                LogManager.Log(Level.Information, "Access to the path '{0}' is denied. Trying Delete() instead of Move().", localLdfPath);
                                File.Delete(actualLocalLdfPath);
                            }
                        }
                        // Reattaching with correction off keeps this method from being entered
                        // again for the same database.
                        result = AttachDatabaseWork(databaseName, isTempDatabase, false);
                    }
                }
            }
            else if (attachError != null && attachError.IndexOf("does not match the primary file") > -1)
            {
                LogManager.Log(Level.Information, attachError);
                // Extracts the path between the two message fragments: for "Log file
                // 'D:\Logs\J1.ldf' does not match the primary file" the start lands just after
                // "Log file '" and the end at the closing fragment, giving D:\Logs\J1.ldf. If
                // either fragment is missing the result stays false.
                int neededLogIndex = attachError.IndexOf("Log file '");
                if (neededLogIndex > -1)
                {
                    neededLogIndex += "Log file '".Length;
                    int neededLogEndIndex = attachError.IndexOf("' does not match the primary file");
                    if (neededLogEndIndex > -1)
                    {
                        string needToLog = attachError.Substring(neededLogIndex, neededLogEndIndex - neededLogIndex);
                        string actualLocalLdfPath = ConvertDatabaseServerLogPathToLocalLogPath(needToLog);
                        if (IsFileExists(actualLocalLdfPath, true))
                        {
                            // Any stale .bak is removed first because File.Move fails when the
                            // destination already exists.
                            string backupLocalLdfPath = actualLocalLdfPath + ".bak";
                            File.Delete(backupLocalLdfPath);

                            // Move actualLocalLdfPath to backupLocalLdfPath while trying to attach
                            // the database to give it a try with the original LDF_NUM. If that fails
                            // then attach while letting SQL Server create a new LDF file
                            MoveFile(actualLocalLdfPath, backupLocalLdfPath);
                            try
                            {
                                // The retry runs with correction off; whether it lists a log file
                                // depends again on whether the expected local log exists now that
                                // the mismatching one is out of the way.
                                result = AttachDatabaseWork(databaseName, isTempDatabase, false);
                            }
                            finally
                            {
                                // Move backupLocalLdfPath back to actualLocalLdfPath in case SQL Server
                                // did actually attach using the original LDF_NUM
                                if (!File.Exists(actualLocalLdfPath))
                                {
                                    // Runs only when SQL Server did not recreate a log at the
                                    // original path; otherwise the .bak stays beside the new log.
                                    MoveFile(backupLocalLdfPath, actualLocalLdfPath);
                                }
                            }
                        }
                    }
                }
            }

            if (result)
            {
                LogManager.Log(errLevel, "LDF inconsistency for '{0}' has been corrected.  Successfully attached using '{1}'.", databaseName, localLdfPath);
            }

            return result;
        }

        /// <summary>
        /// Reads a SQL script from the install folder and runs it as one command on the given
        /// connection; a missing file is a no-op. The text goes through String.Format only when it
        /// contains {0}: "ALTER DATABASE [{0}] SET ..." with Job1 becomes "ALTER DATABASE [Job1]
        /// SET ...". Unpaired or higher-numbered braces in such a script make Format throw, and
        /// that and any SQL error are logged and swallowed.
        /// </summary>
        private void ExecuteScript(string databaseName, SqlConnection conn, string scriptFileName)
        {
            try
            {
                string scriptFilePath = Path.Combine(AppConfiguration.Instance.InstallPath, scriptFileName);
                if (File.Exists(scriptFilePath))
                {
                    string sql = File.ReadAllText(scriptFilePath);
                    if (sql.IndexOf("{0}") > -1)
                    {
                        sql = String.Format(sql, databaseName);
                    }

                    using (SqlCommand cmd = DataAccessManager.CreateSqlCommand(sql, conn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Log(ex);
            }
        }

        /// <summary>
        /// A database that is not attached counts as detached and returns true without running the
        /// before-detach script. Otherwise sp_detach_db runs up to MaxDetachAttemptsNumber times,
        /// and an attempt succeeds when it returns 0 and the database is no longer listed. Each
        /// exception that escapes, including the final failed attempt, is logged and rethrown as
        /// ApplicationException, so false means every attempt finished without error but returned
        /// nonzero or left the database attached.
        /// </summary>
        public override bool DetachDatabase(string databaseName)
        {
            bool result = false;
            try
            {
                using (SqlConnection masterConnection = DatabaseServer.CreateMasterConnection())
                {
                    var isDatabaseAttached = IsDatabaseAttached(databaseName, masterConnection);
                    if (isDatabaseAttached)
                    {
                        ExecuteScript(databaseName, masterConnection, BeforeDetachScriptFileName);
                        using (DatabaseFileHelper fileHelper = new DatabaseFileHelper(databaseName, masterConnection, IsResetFilePermissionsOnDetach))
                        {
                            using (SqlCommand cmd = DataAccessManager.CreateSqlCommand("dbo.sp_detach_db"))
                            {
                                cmd.Connection = masterConnection;
                                cmd.CommandType = CommandType.StoredProcedure;
                                cmd.Parameters.AddWithValue("@dbname", databaseName);
                                // With skipchecks set to true, sp_detach_db skips UPDATE
                                // STATISTICS before detaching.
                                cmd.Parameters.AddWithValue("@skipchecks", "true");
                                // The procedure's return code is captured so success is judged by
                                // more than the absence of an exception.
                                cmd.Parameters.Add(new SqlParameter("@result", SqlDbType.Int)).Direction = ParameterDirection.ReturnValue;

                                for (int cnt = 1; !result && cnt <= MaxDetachAttemptsNumber; cnt++)
                                {
                                    try
                                    {
                                        cmd.ExecuteNonQuery();
                                        MSSqlServerVersion dbVersion;
                                        // object.Equals compares the boxed return code with a
                                        // boxed 0, so DBNull or any other value counts as failure.
                                        if (object.Equals(cmd.Parameters["@result"].Value, 0)
                                            && !IsDatabaseAttachedWork(databaseName, masterConnection, out dbVersion))
                                        {
                                            result = true;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // A 'does not exist.' message means the database
                                        // disappeared between the check and the detach, and it is
                                        // counted as success.
                                        if (ex.Message.IndexOf("does not exist.") > 0)
                                        {
                                            //database is no longer attached
                                            LogManager.Log(Level.Warning, "DatabaseServer.DetachDatabase('{0}') returned '{1}' - we assume that the database was detached by another thread", databaseName, ex.Message);
                                            result = true;
                                        }
                                        else
                                        {
                                            // Other errors are retried after 500 ms and the last
                                            // one is rethrown; an attempt that returns nonzero
                                            // without an exception is retried at once, without
                                            // sleeping.
                                            if (cnt == MaxDetachAttemptsNumber)
                                            {
                                                throw new ApplicationException(ex.Message, ex);
                                            }
                                            Thread.Sleep(500);
                                        }
                                    }
                                }
                            }

                            if (result == false)
                            {
                                fileHelper.RestorePermissionsOnDispose = false;
                            }
                        }
                    }
                    else
                    {
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Log(ex);
                throw new ApplicationException(ex.Message, ex);
            }
            return result;
        }

        /// <summary>
        /// Takes the log entry of the two-element result; it is null when sp_helpdb failed or
        /// listed no log file.
        /// </summary>
        private string GetActualServerLdfPath(string dbName)
        {
            string actualServerLdfPath = null;

            string[] paths = DatabaseFileHelper.GetActualServerDatabaseFilePaths(dbName);
            if (paths != null && paths.Length > 1)
            {
                actualServerLdfPath = paths[1];
            }

            return actualServerLdfPath;
        }

        /// <summary>
        /// Only databases whose files lie under the configured server databases path are detached.
        /// All before-detach scripts run first, then each database is detached in turn with one
        /// reused command. The first failing detach ends the loop, leaves the remaining databases
        /// attached, is logged and makes the result false. With no matching databases the result is
        /// true.
        /// </summary>
        public override bool DetachAllDatabases()
        {
            bool result = false;

            try
            {
                using (SqlConnection masterConnection = DatabaseServer.CreateMasterConnection())
                {
                    string[] dbNames = GetAllDatabaseNamesWork(masterConnection, true);
                    if (dbNames.Length > 0)
                    {
                        foreach (string dbName in dbNames)
                        {
                            ExecuteScript(dbName, masterConnection, BeforeDetachScriptFileName);
                        }

                        using (SqlCommand cmd = DataAccessManager.CreateSqlCommand("dbo.sp_detach_db"))
                        {
                            cmd.Connection = masterConnection;
                            cmd.CommandType = CommandType.StoredProcedure;
                            // The @dbname parameter is created once and its value is replaced for
                            // each database.
                            cmd.Parameters.Add("@dbname", SqlDbType.NVarChar, 512);
                            cmd.Parameters.AddWithValue("@skipchecks", "true");

                            foreach (string dbName in dbNames)
                            {
                                using (DatabaseFileHelper fileHelper = new DatabaseFileHelper(dbName, masterConnection, IsResetFilePermissionsOnDetach))
                                {
                                    cmd.Parameters["@dbname"].Value = dbName;
                                    // A failure here leaves both loops for the outer catch.
                                    cmd.ExecuteNonQuery();
                                }
                            }
                        }
                    }

                    result = true;
                }
            }
            catch (Exception ex)
            {
                LogManager.Log(ex);
            }
            return result;
        }

        #endregion

        #region Management DB SMO

        public override void OpenConnection(SqlConnection connection)
        {
            connection.Open();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Looks one level down: each immediate subdirectory of sourceDirectory holding at least
        /// one .mdf gets a same-named folder under destinationDirectory, and only its .mdf files
        /// are copied or moved, replacing any existing file. destinationDirectory is concatenated
        /// directly and needs a trailing separator: C:\Src\Job1\a.mdf with D:\Dst\ goes to
        /// D:\Dst\Job1\a.mdf. The returned table maps each source path to its destination path.
        /// </summary>
        private Hashtable TransferDatabaseFiles(string sourceDirectory, string destinationDirectory, bool copy)
        {
            Hashtable files = new Hashtable();
            foreach (string sSubDir in Directory.GetDirectories(sourceDirectory))
            {
                DirectoryInfo subdir = new DirectoryInfo(sSubDir);
                FileInfo[] fileInfo = subdir.GetFiles("*.mdf");
                if (fileInfo.Length > 0)
                {
                    Directory.CreateDirectory(destinationDirectory + subdir.Name);
                    foreach (FileInfo file in fileInfo)
                    {
                        string sourceFileName = file.FullName;
                        string destFileName = destinationDirectory + subdir.Name + @"\" + file.Name;
                        // File.Delete does not throw for a file that is not there, so an absent
                        // destination is fine and an existing one is replaced.
                        File.Delete(destFileName);
                        if (copy)
                            File.Copy(sourceFileName, destFileName);
                        else
                            MoveFile(sourceFileName, destFileName);
                        files.Add(sourceFileName, destFileName);
                    }
                }
            }
            return files;
        }

        /// <summary>
        /// Recursively moves every file of source into destination, creating folders as needed and
        /// adding a trailing backslash. Files move one by one through MoveFile, so a failure part
        /// way leaves some files already moved, and the emptied source folders are not deleted. A
        /// missing source is a no-op.
        /// </summary>
        private void MoveDirectory(string source, string destination)
        {
            if (Directory.Exists(source))
            {
                if (!Directory.Exists(destination))
                {
                    try
                    {
                        Directory.CreateDirectory(destination);
                    }
                    catch (Exception ex)
                    {
                        throw new ApplicationException("destination: " + destination, ex);
                    }
                }

                if (!destination.EndsWith(@"\"))
                {
                    destination = destination + @"\";
                }

                string[] files = Directory.GetFiles(source);
                foreach (string filePath in files)
                {
                    MoveFile(filePath, destination + Path.GetFileName(filePath));
                }

                string[] subDirs = Directory.GetDirectories(source);
                foreach (string subDir in subDirs)
                {
                    // The text after the last backslash names the child folder created under
                    // destination.
                    MoveDirectory(subDir, destination + subDir.Substring(subDir.LastIndexOf('\\') + 1));
                }
            }
        }

        /// <summary>
        /// Copy a directory and its subdirectories
        /// </summary>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        private void CopyDirectory(string source, string destination)
        {
            // Copies recursively with overwrite. A failed copy is logged; for .ldf files, in any
            // case, it is skipped, and for any other file it is rethrown with both paths, which
            // stops the copy.
            if (Directory.Exists(source))
            {
                //create directory
                if (!Directory.Exists(destination))
                {
                    Directory.CreateDirectory(destination);
                }

                if (!destination.EndsWith(@"\"))
                {
                    destination = destination + @"\";
                }

                string[] files = Directory.GetFiles(source);
                foreach (string filePath in files)
                {
                    try
                    {
                        File.Copy(filePath, destination + Path.GetFileName(filePath), true);
                    }
                    catch (Exception ex)
                    {
                        LogManager.Log(ex);
                        if (!(filePath.ToUpper().EndsWith(".LDF")))
                        {
                            throw new ApplicationException(String.Format(TalvoNix.CommonStrings.CoreContent.DatabaseServerErrorCopyingDirectory, filePath, destination + Path.GetFileName(filePath), ex.Message), ex);
                        }
                    }
                }

                string[] subDirs = Directory.GetDirectories(source);
                foreach (string subDir in subDirs)
                {
                    CopyDirectory(subDir, destination + subDir.Substring(subDir.LastIndexOf('\\') + 1));
                }
            }
        }

        /// <summary>
        /// Attaches the unzipped database, lets the base class do its post-unzip work on it, then
        /// detaches it again; when AttachDatabase returns false, neither the base work nor the
        /// detach runs.
        /// </summary>
        protected override void DoAfterUnzipJobFolder(string databaseName, bool isTempOnly, string snapshotParentJobDatabaseName)
        {
            if (AttachDatabase(databaseName, isTempOnly, snapshotParentJobDatabaseName))
            {
                base.DoAfterUnzipJobFolder(databaseName, isTempOnly, snapshotParentJobDatabaseName);
                DetachDatabase(databaseName);
            }
        }

        /// <summary>
        /// Runs synchronously even though it returns a Task. It creates the target database from
        /// the template, imports the bacpac into a temporary database, copies the data into the
        /// target with an SMO transfer, and drops the temporary database. On any failure the target
        /// is removed as well and the exception propagates, so a task that is returned always holds
        /// true.
        /// </summary>
        public override Task CreateDatabaseFromBacpacAsync(string databaseName, bool isTempOnly, FileReference source, bool attachAfterCreate = true)
        {
            bool result = false;
            // A GUID-based name keeps the import apart from any existing database; the temporary
            // database is dropped in finally.
            string tempDatabaseName = "temp_" + Guid.NewGuid().ToString("N");
            try
            {
                // CreateTemplateDatabase also attaches the new database, so the transfer has a
                // live target.
                if (!CreateTemplateDatabase(databaseName, isTempOnly))
                {
                    throw new ApplicationException("Failed to create new database '" + databaseName + "'");
                }

                BacPackage package = BacPackage.Load(source.PhysicalPath);
                DacServices dacServices = new DacServices(DataAccessManager.GetConnectionString(BidMasterDatabaseName));
                // The bacpac goes into the temporary database through a connection string built
                // for BidMasterDatabaseName, and its data is then copied into the target by the
                // SMO transfer below.
                dacServices.ImportBacpac(package, tempDatabaseName);

                Server server = null;
                try
                {
                    server = SqlManagementServices.GetSqlServer();
                    Database tempDatabase = server.Databases[tempDatabaseName];
                    SqlManagementServices.CreateTransfer(tempDatabase, databaseName, null, true).TransferData();
                    result = true;
                }
                finally
                {
                    // The null-conditional check skips the disconnect when GetSqlServer failed or
                    // the connection is already closed.
                    if (server != null && server.ConnectionContext?.IsOpen == true)
                    {
                        server.ConnectionContext.Disconnect();
                    }
                }
            }
            finally
            {
                // The temporary database is removed in every case, and the target too when the
                // transfer did not complete; RemovePhysicalDatabase drops only databases that are
                // attached.
                RemovePhysicalDatabase(tempDatabaseName, isTempOnly);
                if (!result)
                {
                    RemovePhysicalDatabase(databaseName, isTempOnly);
                }
            }
            return Task.FromResult(result);
        }

        /// <summary>
        /// Deletes *.ldf files in dirName and, when asked, in every subdirectory below it; a
        /// missing folder is a no-op.
        /// </summary>
        private void RemoveLDFs(string dirName, bool searchSubdirectories)
        {
            if (Directory.Exists(dirName))
            {
                string[] ldfs = Directory.GetFiles(dirName, @"*.ldf");
                foreach (string ldf in ldfs)
                {
                    File.Delete(ldf);
                }

                if (searchSubdirectories)
                {
                    string[] subDirs = Directory.GetDirectories(dirName);
                    foreach (string dir in subDirs)
                    {
                        RemoveLDFs(dir, true);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing when either name is null or empty, or when both name the same file ignoring
        /// case. Otherwise it creates the destination folder if needed and moves the file. Any
        /// failure is rethrown as ApplicationException naming both paths, with the original as the
        /// inner exception, which FixLdfInconsistency inspects for UnauthorizedAccessException.
        /// </summary>
        private static void MoveFile(string sourceFileName, string destFileName)
        {
            if (!string.IsNullOrEmpty(sourceFileName) && !string.IsNullOrEmpty(destFileName) && String.Compare(sourceFileName, destFileName, true) != 0)
            {
                try
                {
                    string destFilePath = Path.GetDirectoryName(destFileName);
                    if (!Directory.Exists(destFilePath))
                    {
                        Directory.CreateDirectory(destFilePath);
                    }
                    File.Move(sourceFileName, destFileName);
                }
                catch (Exception ex)
                {
                    throw new ApplicationException(string.Format("sourceFileName: {0} destFileName: {1}", sourceFileName, destFileName), ex);
                }
            }
        }

        /// <summary>
        /// Builds a new database by copying the template data file into the job's data file and
        /// attaching it under the new name. Non-temp jobs get their folder created first. Returns
        /// false when the attach fails; any exception is logged with the arguments and rethrown as
        /// ApplicationException.
        /// </summary>
        public override bool CreateTemplateDatabase(string name, bool isTempDatabase)
        {
            bool result = false;
            try
            {

                JobDatabaseReferenceStandardSql jobRef = (JobDatabaseReferenceStandardSql)GetJobDatabaseReference(name,isTempDatabase);
                FileReference destinationDatabaseFileEntity = jobRef.DbDataFile;                
                
                if (!isTempDatabase)
                {
                    Directory.CreateDirectory(jobRef.PhysicalPath);
                }

                JobDatabaseReference templateJobRef = GetPathLocalTemplateDatabase();
                // A missing template is rebuilt before its data file is copied.
                if (!templateJobRef.Exists)
                {
                    UpgradeTemplateJobInternal();
                }

                //Create an empty database from the template
                using (Stream templateStream = templateJobRef.DbDataFile.OpenRead())
                {
                    using (Stream dataStream = destinationDatabaseFileEntity.OpenWrite())
                    {
                        // The template .mdf is copied stream to stream into the new database's
                        // data file before the attach.
                        templateStream.CopyTo(dataStream);
                    }
                }

                if (AttachDatabase(name, isTempDatabase, null))
                {
                    using (SqlConnection masterConnection = DatabaseServer.CreateMasterConnection())
                    {
                        // Automatic creation and update of statistics are switched off for the new
                        // database once it is attached.
                        using (SqlCommand cmd = DataAccessManager.CreateSqlCommand(string.Format("ALTER DATABASE {0} SET AUTO_CREATE_STATISTICS OFF, AUTO_UPDATE_STATISTICS OFF", QuoteSqlName(name))))
                        {
                            cmd.Connection = masterConnection;
                            cmd.ExecuteNonQuery();
                            result = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Log(Level.Error, "{0}({1}, {2}) failed.", nameof(CreateTemplateDatabase), name, isTempDatabase);
                LogManager.Log(ex);                
                throw new ApplicationException(ex.Message, ex);
            }
            return result;
        }

        /// <summary>
        /// Drops the database only when it is attached; DROP DATABASE on an attached database also
        /// deletes its files on the server. Files of a detached database are not touched here.
        /// </summary>
        public override void RemovePhysicalDatabase(string dbName, bool isTempDatabase)
        {
 
            //make sure it is not attached
            using (SqlConnection masterConnection = DatabaseServer.CreateMasterConnection())
            {
                if (IsDatabaseAttached(dbName, masterConnection))
                {
                    using (SqlCommand cmd = DataAccessManager.CreateSqlCommand(string.Format("DROP DATABASE {0}", QuoteSqlName(dbName))))
                    {
                        cmd.Connection = masterConnection;
                        cmd.ExecuteNonQuery();

                    }
                }
            }
        }

        /// <summary>
        /// Returns 0 when the database was already usable, either attached and configured or
        /// attached through TryAttachSystemDatabase; 1 when it was created with SMO and configured;
        /// and -1 when it was created but configuration failed. Any exception is logged and
        /// rethrown as ApplicationException, and an SMO connection opened here is closed in
        /// finally.
        /// </summary>
        public override int CreateDatabase(string name)
        {
            int result = 0;
            bool configured = false;
            Server srv = null;

            try
            {
                if (IsDatabaseAttached(name))
                    configured = ConfigureDatabaseOptions(name);

                // The assignment inside the condition records whether TryAttachSystemDatabase
                // succeeded, so creation is skipped when either the configuration or that attach
                // worked.
                if (!configured && !(configured = TryAttachSystemDatabase(name, true)))
                {
                    result = -1;

                    // The configured paths are concatenated directly and must end with a
                    // separator: D:\Db\ with the name Sys gives D:\Db\Sys.mdf.
                    string dataFile = AppConfiguration.Instance.DatabaseServerDatabasesPath + name + ".mdf";
                    string logFile = AppConfiguration.Instance.DatabaseServerDatabaseLogsPath + name + ".ldf";

                    srv = SqlManagementServices.GetSqlServer();
                    Database db = new Database(srv, name);
                    FileGroup fileGroup = new FileGroup(db, @"PRIMARY");
                    db.FileGroups.Add(fileGroup);

                    DataFile mdf = new DataFile();
                    mdf.Name = name;
                    fileGroup.Files.Add(mdf);
                    mdf.FileName = dataFile;
                    // SMO sizes are in kilobytes: 5 × 1024 KB is a 5 MB data file and the 1024 KB
                    // below is a 1 MB log, both growing by 10 percent.
                    mdf.Size = 5 * 1024;
                    mdf.GrowthType = FileGrowthType.Percent;
                    mdf.Growth = 10;

                    LogFile ldf = new LogFile();
                    ldf.Name = name + @"_log";
                    ldf.Parent = db;
                    ldf.FileName = logFile;
                    ldf.Size = 1024;
                    ldf.GrowthType = FileGrowthType.Percent;
                    ldf.Growth = 10;
                    db.LogFiles.Add(ldf);

                    db.Create();

                    configured = ConfigureDatabaseOptions(name);
                    if (configured)
                        result = 1;
                }
            }
            catch (Exception ex)
            {
                result = -1;
                LogManager.Log(ex);
                throw new ApplicationException(ex.Message, ex);
            }
            finally
            {
                if (srv != null)
                {
                    if (srv.ConnectionContext.IsOpen)
                        srv.ConnectionContext.Disconnect();
                }
            }
            return result;
        }
        #endregion

        #region Job database methods

        /// <summary>
        /// Convert the path from the database server to the local path
        /// </summary>
        /// <param name="databaseServerLogFilePath"></param>
        /// <returns></returns>
        private string ConvertDatabaseServerLogPathToLocalLogPath(string databaseServerLogFilePath)
        {
            // Uppercases the whole path, then swaps the uppercased server log folder for the
            // configured local one. With server folder D:\Sql\Logs\ and local folder E:\Logs\,
            // d:\sql\logs\j1\j1.ldf becomes E:\Logs\J1\J1.LDF, and only the inserted local part
            // keeps its case. A path outside the server log folder comes back unchanged apart from
            // being uppercased.
            return databaseServerLogFilePath.ToUpper().Replace(AppConfiguration.Instance.DatabaseServerDatabaseLogsPath.ToUpper(), AppConfiguration.Instance.LocalDatabaseLogsPath);
        }

        /// <summary>
        /// Get a list of database names that are valid for the database host.
        /// </summary>
        /// <returns>An array of valid database names</returns>
        public override IEnumerable<JobDatabaseReference> GetJobDatabaseReferences()
        {
            // Lazy: the folder is listed only when enumeration starts. Each immediate subdirectory
            // of LocalDatabasesPath holding at least one .mdf directly yields a non-temp job
            // reference named after the folder, and folders without one are skipped.
            foreach (string dirPath in Directory.GetDirectories(AppConfiguration.Instance.LocalDatabasesPath))
            {
                //make sure that the .mdf exists
                if (Directory.GetFiles(dirPath, "*.mdf").FirstOrDefault() != null)
                {
                    yield return new JobDatabaseReferenceStandardSql(Path.GetFileName(dirPath), false);
                }
            }
        }

        /// <summary>
        /// Yields the master reference first when &lt;BidMasterDatabaseName&gt;_Data.mdf sits
        /// directly in localPath, then one reference for each subdirectory holding an .mdf, each
        /// bound to its folder; like the method above it runs lazily.
        /// </summary>
        public override IEnumerable<JobDatabaseReference> GetJobDatabaseReferencesFromLocalPath(string localPath)
        {
            if (File.Exists(Path.Combine(localPath, BidMasterDatabaseName + "_Data.mdf")))
                yield return new JobDatabaseReferenceLocalPath(BidMasterDatabaseName, localPath, false);

            foreach (string dirPath in Directory.GetDirectories(localPath))
            {
                //make sure that the .mdf exists
                if (Directory.GetFiles(dirPath, "*.mdf").FirstOrDefault() != null)
                {
                    yield return new JobDatabaseReferenceLocalPath(Path.GetFileName(dirPath), dirPath, false);
                }
            }
        }

        /// <summary>
        /// Creates a new reference on each call, without checking that the job's files exist.
        /// </summary>
        public override JobDatabaseReference GetJobDatabaseReference(string jobCode, bool isTempJob)
        {
            return new JobDatabaseReferenceStandardSql(jobCode, isTempJob);
        }

        #endregion
    }
}
