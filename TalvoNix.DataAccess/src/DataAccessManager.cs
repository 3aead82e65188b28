/*
 * Acts as a static gateway to SQL Server for the application: it reads connection settings once at
 * type load, builds connection strings, opens and closes connections, creates commands with
 * timeouts and transactions, converts between database and .NET values, and formats literals for
 * inline SQL. Many public operations do not touch the database directly; they pass the name of a
 * matching private or public *Work method and its arguments to the IDatabaseServerProxy given to
 * Initialize. Each Work method checks IsDatabaseConnectionAllowed, opens its own connection only
 * when the caller passed none, and closes only a connection it opened. Initialize must run before
 * any member that uses the proxy field, which is null until then.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Runtime;
using System.Text;
using TalvoNix.CommonStrings;
using TalvoNix.Hosting;
using TalvoNix.UtilityServices.Configuration;
using Microsoft.SqlServer.Dac;

namespace TalvoNix.DataAccess
{
    public static class DataAccessManager
    {
        /// <summary>
        /// Used as a format string by ConvertColumnValue, with {0} the rejected text and {1} a
        /// description such as "numeric value". While it stays empty, string.Format returns an
        /// empty string, so a failed conversion reports "" rather than null as its error.
        /// </summary>
        public static string InvalidColumnValueError = string.Empty;

        /// <summary>
        /// Command timeout in seconds given to every CreateSqlCommand overload that takes no
        /// explicit timeout.
        /// </summary>
        public const int DefaultCommandTimeout = 9999;

        /// <summary>
        /// Computed once during static initialization, so a later change to the app setting has no
        /// effect until the process restarts.
        /// </summary>
        public static readonly int LongSqlCommandTimeout = ReadLongSqlCommandTimeout();

        private static int ReadLongSqlCommandTimeout()
        {
            int timeout;
            // int.TryParse fails on a missing key (null) or non-numeric text, so "600" gives 600
            // while a missing or "abc" value gives DefaultCommandTimeout (9999).
            return int.TryParse(ConfigurationManager.AppSettings[Tokens.EstimateAppSettingKeys.SqlLongRunningCommandTimeoutSecondsKey], out timeout) ? timeout : DefaultCommandTimeout;
        }

        /// <summary>
        /// Re-read on every access; it decides encryption and pooling in GetConnectionString, the
        /// transaction wrapper type, and how GetConnectionContext reaches another database.
        /// </summary>
        private static bool IsAzureSql => Hosting.HostingUtils.IsAzureSqlServer;

        /// <summary>
        /// The year range that ConvertColumnValue accepts for parsed DateTime values, matching the
        /// SQL Server datetime type.
        /// </summary>
        public const int DatabaseServerMinYear = 1753;
        public const int DatabaseServerMaxYear = 9999;

        /// <summary>
        /// The "empty" values that the GetSafeDb* readers return for null or DBNull. EmptyString is
        /// null, so reading a NULL text column gives null and not "".
        /// </summary>
        public const bool EmptyBool = false;
        public const string EmptyString = null;
        public const int EmptyInt = 0;
        public const double EmptyDouble = 0;

        public static readonly Guid EmptyGuid = Guid.Empty;
        public static readonly byte[] EmptyImage = null;
        /// <summary>
        /// Lies before DatabaseServerMinYear; ConvertColumnValue skips its year check when a parsed
        /// value equals this date.
        /// </summary>
        public static readonly DateTime EmptyDateTime = new DateTime(1582, 10, 12);

        /// <summary>
        /// Boxed once, so GetEmptyObject hands out the same object instances on every call instead
        /// of boxing again.
        /// </summary>
        public static readonly object EmptyObjBool = EmptyBool;
        public static readonly object EmptyObjString = EmptyString;
        public static readonly object EmptyObjInt = EmptyInt;
        public static readonly object EmptyObjDouble = EmptyDouble;
        public static readonly object EmptyObjGuid = EmptyGuid;
        public static readonly object EmptyObjDateTime = EmptyDateTime;
        public static readonly object EmptyObjImage = EmptyImage;

        /// <summary>
        /// Backs GetEmptyObject. Decimal maps to the boxed double 0, in line with the Decimal
        /// converter below, which also yields a double.
        /// </summary>
        private static readonly Dictionary<SqlDbType, object> mEmptyObjectByDbType = new Dictionary<SqlDbType, object>
        {
            { SqlDbType.Bit, EmptyObjBool },
            { SqlDbType.Char, EmptyObjString },
            { SqlDbType.NChar, EmptyObjString },
            { SqlDbType.VarChar, EmptyObjString },
            { SqlDbType.NVarChar, EmptyObjString },
            { SqlDbType.Text, EmptyObjString },
            { SqlDbType.Float, EmptyObjDouble },
            { SqlDbType.DateTime, EmptyObjDateTime },
            { SqlDbType.Decimal, EmptyObjDouble },
            { SqlDbType.Int, EmptyObjInt },
            { SqlDbType.UniqueIdentifier, EmptyObjGuid },
            { SqlDbType.Image, EmptyObjImage },
        };

        /// <summary>
        /// Backs GetNetTypeFromSqlType; any SqlDbType not listed here makes that method throw.
        /// </summary>
        private static readonly Dictionary<SqlDbType, Type> mNetTypeByDbType = new Dictionary<SqlDbType, Type>
        {
            { SqlDbType.Bit, typeof(bool) },
            { SqlDbType.Char, typeof(string) },
            { SqlDbType.NChar, typeof(string) },
            { SqlDbType.VarChar, typeof(string) },
            { SqlDbType.NVarChar, typeof(string) },
            { SqlDbType.Text, typeof(string) },
            { SqlDbType.Float, typeof(double) },
            { SqlDbType.DateTime, typeof(DateTime) },
            { SqlDbType.Decimal, typeof(decimal) },
            { SqlDbType.Int, typeof(int) },
            { SqlDbType.UniqueIdentifier, typeof(Guid) },
            { SqlDbType.Image, typeof(byte[]) },
        };

        /// <summary>
        /// Backs GetSqlTypeFromNetType. Each .NET type has exactly one target, so string always
        /// maps to NVarChar; types such as float (Single) or long are absent and make the lookup
        /// throw.
        /// </summary>
        private static readonly Dictionary<Type, SqlDbType> mDbTypeByNetType = new Dictionary<Type, SqlDbType>
        {
            { typeof(bool), SqlDbType.Bit },
            { typeof(string), SqlDbType.NVarChar },
            { typeof(double), SqlDbType.Float },
            { typeof(DateTime), SqlDbType.DateTime },
            { typeof(decimal), SqlDbType.Decimal },
            { typeof(int), SqlDbType.Int },
            { typeof(Guid), SqlDbType.UniqueIdentifier },
            { typeof(byte[]), SqlDbType.Image },
        };

        /// <summary>
        /// Backs GetNetValueFromSqlValue, turning NULL into the matching empty value. DateTime
        /// values are converted to local time, and Decimal is converted with the invariant culture
        /// to double, so 12.5m becomes 12.5.
        /// </summary>
        private static readonly Dictionary<SqlDbType, Func<object, object>> mSqlToNetConverterByDbType = new Dictionary<SqlDbType, Func<object, object>>
        {
            { SqlDbType.Bit, v => GetSafeDbBool(v) },
            { SqlDbType.Char, v => GetSafeDbString(v) },
            { SqlDbType.NChar, v => GetSafeDbString(v) },
            { SqlDbType.VarChar, v => GetSafeDbString(v) },
            { SqlDbType.NVarChar, v => GetSafeDbString(v) },
            { SqlDbType.Text, v => GetSafeDbString(v) },
            { SqlDbType.Float, v => GetSafeDbDouble(v) },
            { SqlDbType.DateTime, v => GetSafeDbDateTime(v, true) },
            { SqlDbType.Decimal, v => IsNullValue(v) ? EmptyDouble : Convert.ToDouble(v, CultureInfo.InvariantCulture) },
            { SqlDbType.Int, v => GetSafeDbInt(v) },
            { SqlDbType.UniqueIdentifier, v => GetSafeDbGuid(v) },
            { SqlDbType.Image, v => GetSafeDbImage(v) },
        };

        /// <summary>
        /// Three-part-name prefix for the bid master database, built once during static
        /// initialization.
        /// </summary>
        public static readonly string BidMasterTablePrefix = DatabaseServer.BidMasterDatabaseName + ".dbo.";

        public static readonly string JobVersionTooNewPropertyName = "@@JobVersionTooNew@@";

        /// <summary>
        /// Connection settings are captured once at type load; later changes to AppConfiguration
        /// are not seen by GetConnectionString.
        /// </summary>
        private static readonly string DatabaseHost = AppConfiguration.Instance.DatabaseServer;
        /// <summary>
        /// An empty configured user becomes null, which GetConnectionString treats as a request for
        /// integrated security.
        /// </summary>
        private static readonly string DatabaseUser = AppConfiguration.Instance.DatabaseUser == string.Empty ? null : AppConfiguration.Instance.DatabaseUser;
        /// <summary>
        /// The password is kept only when both the user and the password are non-empty, so SQL
        /// credentials are only ever used as a pair.
        /// </summary>
        private static readonly string DatabasePassword = (AppConfiguration.Instance.DatabasePassword == string.Empty || AppConfiguration.Instance.DatabaseUser == string.Empty) ? null : AppConfiguration.Instance.DatabasePassword;

        /// <summary>
        /// False until Initialize succeeds and set back to false by Disable; while false,
        /// GetDatabaseConnection returns null without trying to connect.
        /// </summary>
        private static bool mIsNetworkAlive = false;
        /// <summary>
        /// Assigned only by Initialize; every forwarding member dereferences it, so calling one
        /// before Initialize throws NullReferenceException.
        /// </summary>
        private static IDatabaseServerProxy mDatabaseServerProxy;

        // Used to lock execution of the methods that need to lock
        private static object mLock = new object();

        /// <summary>
        /// Runs GetDatabaseCompatibilityLevelWork through the proxy and unboxes its result as an
        /// int.
        /// </summary>
        public static int GetDatabaseCompatibilityLevel(string databaseName)
        {
            return (int)mDatabaseServerProxy.RequestDatabaseWork(
                typeof(DataAccessManager),
                "GetDatabaseCompatibilityLevelWork",
                new object[] { databaseName });
        }

        /// <summary>
        /// Opens a connection to the named database and reads its compatibility level from
        /// sys.databases. Throws ApplicationException when no row matches, for example when the
        /// name is not on the server.
        /// </summary>
        public static int GetDatabaseCompatibilityLevelWork(string databaseName)
        {
            int level;

            // With no current connection, GetConnectionContext opens a fresh connection to
            // databaseName for the life of this block.
            using (var context = GetConnectionContext(databaseName, null, null))
            using (var command = CreateSqlCommand("SELECT compatibility_level FROM sys.databases WHERE Name=@databaseName", context))
            {
                // A null name is sent as DBNull so that the parameter still exists in the command.
                command.Parameters.AddWithValue("@databaseName", (object)databaseName ?? DBNull.Value);

                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // compatibility_level is a tinyint, which arrives as a byte;
                        // Convert.ToInt32 accepts it where a direct (int) cast would fail.
                        level = Convert.ToInt32(reader.GetValue(0));
                    }
                    else
                    {
                        throw new ApplicationException($"Could not get compatibility level for db '{databaseName}'");
                    }
                }
            }
            return level;
        }

        public static void SetDatabaseCompatibilityLevel(string databaseName, int compatibilityLevel)
        {
            // The name is bracketed with any ] doubled, so a database named a]b becomes [a]]b].
            // The statement runs through ExecuteScalar against that same database, and its return
            // value is ignored.
            var sql = string.Format("ALTER DATABASE [{0}] SET COMPATIBILITY_LEVEL = {1}", databaseName?.Replace("]", "]]"), compatibilityLevel);
            ExecuteScalar(databaseName, sql);
        }

        /// <summary>
        /// Stores the proxy and checks access under mLock. The network flag is set true before
        /// validation, so a GetDatabaseConnection call made during validation is not refused by the
        /// flag. The finally block leaves it true only when validation returned true; a false
        /// result throws.
        /// </summary>
        public static void Initialize(IDatabaseServerProxy databaseServerProxy)
        {
            lock (mLock)
            {
                mDatabaseServerProxy = databaseServerProxy;
                bool success = false;

                try
                {
                    mIsNetworkAlive = true;
                    if (mDatabaseServerProxy.ValidateDatabaseAccess())
                    {
                        success = true;
                    }
                    else
                    {
                        throw new Exception("Failed to connect to database server.");
                    }
                }
                finally
                {
                    // Runs on success and on any exception, so a failed Initialize always leaves
                    // IsNetworkAlive false.
                    mIsNetworkAlive = success;
                }
            }
        }

        /// <summary>
        /// A flag determining whether the app succeeded in connecting to the database server when the app last
        /// attempted to do so. If there is a connection error <see cref="Disable()"/> should be called to set
        /// this flag to false.
        /// </summary>
        public static bool IsNetworkAlive => mIsNetworkAlive;

        /// <summary>
        /// Immediately sets <see cref="IsNetworkAlive"/> to false, causing subsequent calls to
        /// <see cref="GetDatabaseConnection(string, bool, bool)"/> to return no connection.
        /// </summary>
        public static void Disable()
        {
            // Takes no lock; it is a single field write that later GetDatabaseConnection calls
            // observe.
            mIsNetworkAlive = false;
        }

        /// <summary>
        /// Trims, doubles each single quote and wraps in quotes, so " O'Neil " becomes 'O''Neil'
        /// and null becomes ''.
        /// </summary>
        public static string PrepForSql(string val)
        {
            return "'" + (val ?? string.Empty).Trim().Replace("'", "''") + "'";
        }

        public static string PrepForSql(Guid val)
        {
            // Uses the Guid's default hyphenated form inside single quotes.
            return string.Format("'{0}'", val);
        }

        public static string PrepForSql(DateTime val)
        {
            return PrepForSql(val, false);
        }

        /// <summary>
        /// The milliseconds flag chooses between a 12-hour format with a fractional part and the
        /// invariant default format without one.
        /// </summary>
        public static string PrepForSql(DateTime val, bool milliseconds)
        {
            if (milliseconds)
            {
                // Uses the invariant culture and a colon before a three-digit fraction, so 500 ms
                // is written as :500.
                return string.Format("'{0}'", val.ToString("M/d/yyyy h:mm:ss:fff tt", CultureInfo.InvariantCulture));
            }
            else
            {
                // The invariant culture gives the form MM/dd/yyyy HH:mm:ss with no fraction.
                return string.Format(CultureInfo.InvariantCulture, "'{0}'", val);
            }
        }

        /// <summary>
        /// Builds a comma-separated list of quoted values for an IN clause: {"a", "b'c"} gives
        /// 'a','b''c'. An empty array gives an empty string.
        /// </summary>
        public static string PrepForSql(string[] val)
        {
            var sql = new StringBuilder();
            for (int i = 0; i < val.Length; ++i)
            {
                if (sql.Length > 0)
                {
                    sql.Append(',');
                }
                sql.Append(PrepForSql(val[i]));
            }
            return sql.ToString();
        }

        /// <summary>
        /// Access-style literal: whitespace-only text becomes the bare word null, and other text is
        /// trimmed with double quotes doubled, so ab"c becomes "ab""c".
        /// </summary>
        public static string PrepForAccessSql(string val)
        {
            if (val.Trim().Length == 0)
                return "null";
            return "\"" + val.Trim().Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Same list building as the string[] PrepForSql overload, with Access quoting, so blank
        /// entries appear as null in the list.
        /// </summary>
        public static string PrepForAccessSql(string[] val)
        {
            var sql = new StringBuilder();
            for (int i = 0; i < val.Length; ++i)
            {
                if (sql.Length > 0)
                {
                    sql.Append(',');
                }
                sql.Append(PrepForAccessSql(val[i]));
            }
            return sql.ToString();
        }

        /// <summary>
        /// Returns the quoted text '0' or '1' rather than a bare number, relying on SQL Server's
        /// implicit conversion of that text.
        /// </summary>
        public static string BoolToSqlString(bool booleanValue)
        {
            if (booleanValue == false)
            {
                return PrepForSql("0");
            }
            else
            {
                return PrepForSql("1");
            }
        }

        /// <summary>
        /// Directory.CreateDirectory also creates any missing intermediate folders, so one call
        /// covers the whole chain.
        /// </summary>
        public static void CreateParentDirectory(string filePath)
        {
            string directory = Path.GetDirectoryName(filePath);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
        }

        /// <summary>
        /// Reads the whole archive into memory and passes the bytes to UnzipJobFolder through the
        /// proxy. DacServicesException is logged; messages that look transient are replaced by an
        /// exception with user-facing text, and any other one is rethrown unchanged.
        /// </summary>
        public static Hashtable UnzipArchive(string archiveFileName, string jobCode, bool isTempJob, bool includeAttachments)
        {
            using (var stream = JobArchiveReference.FromPsuedoPath(archiveFileName).OpenRead(true))
            using (var memoryStream = new MemoryStream())
            {
                stream.CopyTo(memoryStream);
                // ToArray makes a second full copy; the memory stream's copy is released when the
                // using block ends.
                var buffer = memoryStream.ToArray();
                try
                {
                    var result = UnzipJobFolder(buffer, jobCode, isTempJob, includeAttachments);

                    // Hack for large archives. Need to minimize memory usage as much as possible.
                    buffer = null;

                    return result;
                }
                catch (DacServicesException ex)
                {
                    LogManager.Log(ex, String.Format("Error creating database '{0}' from archive file {1}.", jobCode, archiveFileName));
                    // Only these two message fragments are mapped to
                    // CoreContent.DatabaseServerErrorBacpacRestoreTransientFailure; any other DAC
                    // failure keeps its original exception.
                    if (ex.Message.Contains("Internal service error") ||
                        ex.Message.Contains("Please retry"))
                    {
                        throw new Exception(CoreContent.DatabaseServerErrorBacpacRestoreTransientFailure);
                    }

                    throw;
                }
            }
        }

        /// <summary>
        /// In cloud deployments isLibrary wins over isTemplate, so both true gives the library
        /// extension; on-premises isLibrary is ignored and only template or job extensions are
        /// returned.
        /// </summary>
        public static string GetJobArchiveExtension(bool isLibrary, bool isTemplate)
        {
            if (AppConfiguration.Instance.IsCloudDeployment)
            {
                if (isLibrary)
                    return Tokens.FoldersAndFiles.FileExtensionCloudLibraryArchive;
                if (isTemplate)
                    return Tokens.FoldersAndFiles.FileExtensionCloudTemplateJobArchive;
                return Tokens.FoldersAndFiles.FileExtensionCloudJobArchive;
            }
            else
            {
                if (isTemplate)
                    return Tokens.FoldersAndFiles.FileExtensionTemplateJobArchive;
                return Tokens.FoldersAndFiles.FileExtensionJobArchive;
            }
        }

        public static byte[] ReadFile(string filePath)
        {
            return ReadFile(filePath, FileShare.ReadWrite);
        }

        /// <summary>
        /// Returns null when the file does not exist, after logging a failed assert. Otherwise it
        /// checks that memory for the full length can be found before allocating a buffer of that
        /// size, then fills the buffer completely through ReadStream.
        /// </summary>
        public static byte[] ReadFile(string filePath, FileShare fileShare)
        {
            byte[] buffer = null;
            bool exists = File.Exists(filePath);
            LogManager.Assert(exists, String.Format("File path: '{0}' not found", filePath));
            if (exists)
            {
                using (var file = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // Only large archives really care about business with fail points, but no big deal to do
                    // it for all by making sure that a minimal length is set.
                    long length = file.Length;
                    CheckAvailableMemory(length, String.Format("ReadFile({0})", filePath));

                    buffer = new byte[length];
                    ReadStream(file, buffer);
                }
            }
            return buffer;
        }

        /// <summary>
        /// Only probes memory; the MemoryFailPoint is disposed at once, so nothing stays reserved.
        /// For 5,500,000 bytes, length &gt;&gt; 20 is 5, so it asks for 6 MB. Lengths of 1 MiB or
        /// less skip the probe.
        /// </summary>
        public static void CheckAvailableMemory(long length, string message)
        {
            try
            {
                // Fail-points can only be set for lengths greater than 1MB
                if (length > 1048576)
                {
                    // Extra 1MB + Convert Bytes to MB
                    var megaBytes = (int)(1 + (length >> 20));

                    // Check if lenght bytes will provoke an InsufficientMemoryException
                    using (new MemoryFailPoint(megaBytes)) { }
                }
            }
            catch (InsufficientMemoryException e)
            {
                // With message "ReadFile(path)" the final text reads "ReadFile(path): Unable to
                // allocate N bytes of memory."; an empty message drops the prefix.
                string prefix =
                    string.IsNullOrEmpty(message)
                    ? string.Empty
                    : $"{ message }: ";

                throw new OutOfMemoryException($"{ prefix }Unable to allocate { length } bytes of memory.", e);
            }
        }

        /// <summary>
        /// Loops because Stream.Read may return fewer bytes than asked. A return of 0 before the
        /// buffer is full throws EndOfStreamException with the shortfall; an empty buffer returns
        /// at once.
        /// </summary>
        public static void ReadStream(Stream stream, byte[] buffer)
        {
            int startIndex = 0;
            int bytesLeft = buffer.Length;
            while (bytesLeft > 0)
            {
                int read = stream.Read(buffer, startIndex, bytesLeft);
                if (read <= 0)
                {
                    throw new EndOfStreamException(String.Format("End of stream reached with {0} bytes left to read", bytesLeft));
                }
                startIndex += read;
                bytesLeft -= read;
            }
        }

        /// <summary>
        /// The overloads below all reach the four-argument version, filling in null for missing
        /// parts and DefaultCommandTimeout for the timeout.
        /// </summary>
        public static SqlCommand CreateSqlCommand()
        {
            return CreateSqlCommand(null, null, null, DefaultCommandTimeout);
        }

        public static SqlCommand CreateSqlCommand(string cmdText)
        {
            return CreateSqlCommand(cmdText, null, null, DefaultCommandTimeout);
        }

        public static SqlCommand CreateSqlCommand(string cmdText, SqlConnection connection)
        {
            return CreateSqlCommand(cmdText, connection, null, DefaultCommandTimeout);
        }

        public static SqlCommand CreateSqlCommand(string cmdText, SqlConnection connection, TransactionWrapper transaction)
        {
            return CreateSqlCommand(cmdText, connection, transaction, DefaultCommandTimeout);
        }

        /// <summary>
        /// A null context gives a command with no connection or transaction, which the caller must
        /// set before executing.
        /// </summary>
        public static SqlCommand CreateSqlCommand(string cmdText, ConnectionContext context)
        {
            return CreateSqlCommand(cmdText, context?.Connection, context?.Transaction, DefaultCommandTimeout);
        }

        /// <summary>
        /// The transaction is attached by the wrapper's Assign rather than by setting
        /// cmd.Transaction, so the SqlTransaction and TransactionScope wrappers can each enlist in
        /// their own way.
        /// </summary>
        public static SqlCommand CreateSqlCommand(string cmdText, SqlConnection connection, TransactionWrapper transaction, int timeout)
        {
            SqlCommand cmd = new SqlCommand(cmdText, connection);

            if (transaction != null)
            {
                transaction.Assign(cmd);
            }

            cmd.CommandTimeout = timeout;

            return cmd;
        }

        /// <summary>
        /// Returns whatever string ZipFileFormatChecker.ValidateZipFile produces for the resolved
        /// archive reference.
        /// </summary>
        public static string ValidateArchive(string fileName, bool isLibraryArchive, bool isTemplateArchive, bool checkSqlVersion)
        {
            return ZipFileFormatChecker.ValidateZipFile(JobArchiveReference.FromPsuedoPath(fileName), isLibraryArchive, isTemplateArchive, checkSqlVersion);
        }

        /// <summary>
        /// When running on the server and the proxy forbids direct connections in this process, the
        /// path is computed through the proxy; with no proxy set, or otherwise, it is computed
        /// locally.
        /// </summary>
        public static string CreateBackupArchivePath(bool onServer, string upgradeFolder, string jobCode, string extension)
        {
            if (onServer && mDatabaseServerProxy != null && !mDatabaseServerProxy.IsDatabaseConnectionAllowed)
            {
                return (string)DataAccessManager.RequestDatabaseWork(typeof(DataAccessManager), "CreateBackupArchivePathWork", upgradeFolder, jobCode, extension);
            }
            return CreateBackupArchivePathWork(upgradeFolder, jobCode, extension);
        }

        /// <summary>
        /// Tries jobCode plus extension, then jobCode_1, jobCode_2 and so on until a name does not
        /// exist. If JOB.ext and JOB_1.ext already exist, the result is JOB_2.ext under the upgrade
        /// backup folder.
        /// </summary>
        private static string CreateBackupArchivePathWork(string upgradeFolder, string jobCode, string extension)
        {
            JobArchiveReference archiveReference = null;
            int postfix = 0;
            do
            {
                // Azure SQL hosting places backups under the Azure archive root; otherwise they go
                // under the install path.
                string baseLocation =
                    Hosting.HostingUtils.IsAzureSqlServer
                    ? JobArchiveReference.AzureArchiveRoot
                    : AppConfiguration.Instance.InstallPath;

                var fileName = jobCode + (postfix == 0 ? string.Empty : string.Format("_{0}", postfix)) + extension;
                archiveReference = JobArchiveReference.FromPsuedoPath(Path.Combine(baseLocation, Tokens.FoldersAndFiles.FolderNameUpgradeBackup, upgradeFolder, fileName));
                postfix++;
            } while (archiveReference.Exists());

            return archiveReference.PseudoPath;
        }

        /// <summary>
        /// Removes the ticks past the whole second, so 10:15:30.750 becomes 10:15:30.000; AddTicks
        /// keeps the DateTime's Kind.
        /// </summary>
        public static DateTime TrimToSeconds(DateTime dateTime)
        {
            return dateTime.AddTicks(-(dateTime.Ticks % TimeSpan.TicksPerSecond));
        }

        /// <summary>
        /// Trims every DateTime cell in place. BeginLoadData suspends notifications and constraints
        /// for the pass, and each row enters edit mode once, only when it has a DateTime value to
        /// change. DBNull cells fail the "is DateTime" test and are left alone.
        /// </summary>
        public static void TrimToSeconds(DataTable dataTable)
        {
            dataTable.BeginLoadData();

            foreach (DataRow row in dataTable.Rows)
            {
                bool editing = false;

                foreach (DataColumn column in dataTable.Columns)
                {
                    if (column.DataType == typeof(DateTime) &&
                        row[column] is DateTime)
                    {
                        if (!editing)
                        {
                            row.BeginEdit();
                            editing = true;
                        }

                        row[column] = TrimToSeconds((DateTime)row[column]);
                    }
                }

                if (editing)
                {
                    row.EndEdit();
                }
            }

            dataTable.EndLoadData();
        }

        /// <summary>
        /// Throws ArgumentException for any SqlDbType absent from the mapping, such as BigInt.
        /// </summary>
        public static Type GetNetTypeFromSqlType(SqlDbType dbType)
        {
            if (mNetTypeByDbType.TryGetValue(dbType, out var type))
            {
                return type;
            }

            throw new ArgumentException($"Unrecognized SqlDbType: {dbType}", nameof(dbType));
        }

        /// <summary>
        /// Throws ArgumentException for unmapped types; a null type makes the dictionary lookup
        /// throw ArgumentNullException instead.
        /// </summary>
        public static SqlDbType GetSqlTypeFromNetType(Type type)
        {
            if (mDbTypeByNetType.TryGetValue(type, out var dbType))
            {
                return dbType;
            }

            throw new ArgumentException($"Unrecognized Type: {type.FullName}", nameof(type));
        }

        /// <summary>
        /// Converts one raw database value with the converter registered for dbType; unknown types
        /// throw ArgumentException.
        /// </summary>
        public static object GetNetValueFromSqlValue(SqlDbType dbType, object sqlValue)
        {
            if (mSqlToNetConverterByDbType.TryGetValue(dbType, out var converter))
            {
                return converter(sqlValue);
            }

            throw new ArgumentException($"Unrecognized SqlDbType: {dbType}", nameof(dbType));
        }

        /// <summary>
        /// Returns the shared boxed empty value for dbType, or throws ArgumentException for unknown
        /// types.
        /// </summary>
        public static object GetEmptyObject(SqlDbType dbType)
        {
            if (mEmptyObjectByDbType.TryGetValue(dbType, out var emptyObj))
            {
                return emptyObj;
            }
            throw new ArgumentException($"Unrecognized SqlDbType: {dbType}", nameof(dbType));
        }

        /// <summary>
        /// Treats both a null reference and DBNull.Value as database NULL.
        /// </summary>
        public static bool IsNullValue(object val)
        {
            return val == null || Convert.IsDBNull(val);
        }

        /// <summary>
        /// Non-null values are unboxed directly, so anything other than a boxed Guid throws
        /// InvalidCastException.
        /// </summary>
        public static Guid GetSafeDbGuid(object val)
        {
            if (!IsNullValue(val))
                return (Guid)val;
            return EmptyGuid;
        }

        public static string GetSafeDbString(object val)
        {
            if (!IsNullValue(val))
                return (string)val;
            return EmptyString;
        }

        /// <summary>
        /// Accepts several shapes: an int is true when nonzero (2 gives true), a string is true
        /// only when it equals "true" ignoring case ("TRUE" gives true, "1" gives false), and
        /// anything else must be a boxed bool.
        /// </summary>
        public static bool GetSafeDbBool(object val)
        {
            if (IsNullValue(val))
                return false;
            if (val is int)
                return ((int)val != 0);
            if (val is string)
                return (string.Compare((string)val, "true", true) == 0);

            return (bool)val;
        }

        /// <summary>
        /// Unboxing needs an exact boxed int; a boxed short or long throws InvalidCastException.
        /// </summary>
        public static int GetSafeDbInt(object val)
        {
            if (!IsNullValue(val))
                return (int)val;
            return EmptyInt;
        }

        public static byte[] GetSafeDbImage(object val)
        {
            if (!IsNullValue(val))
                return (byte[])val;

            return EmptyImage;
        }

        /// <summary>
        /// A boxed int is widened, so 3 becomes 3.0; other values must be a boxed double, and a
        /// boxed decimal or float throws on unboxing.
        /// </summary>
        public static double GetSafeDbDouble(object val)
        {
            if (!IsNullValue(val))
                return (val is int) ? ((int)val) : ((double)val);
            return EmptyDouble;
        }

        /// <summary>
        /// With toLocal set, ToLocalTime treats Unspecified and Utc values as UTC, so a stored UTC
        /// time is shifted to the machine's zone.
        /// </summary>
        public static DateTime GetSafeDbDateTime(object val, bool toLocal)
        {
            if (!IsNullValue(val))
            {
                return 
                    toLocal ? ((DateTime)val).ToLocalTime() :
                    (DateTime)val;
            }
            return EmptyDateTime;
        }

        /// <summary>
        /// The reverse of GetSafeDbGuid: Guid.Empty is written to the database as NULL.
        /// </summary>
        public static object ConvertGuid(Guid val)
        {
            if (!val.Equals(Guid.Empty))
                return val;
            return Convert.DBNull;
        }

        /// <summary>
        /// Same conversion with the error text discarded.
        /// </summary>
        public static object ConvertColumnValue(object proposedValue, Type destinationType)
        {
            string dummy = null;

            return ConvertColumnValue(proposedValue, destinationType, out dummy);
        }

        /// <summary>
        /// A null proposedValue gives null, and a value already of the destination type is returned
        /// as is. Otherwise it works from the value's ToString text: numbers that fail give 0,
        /// dates that fail give DateTime.Now, and each failure sets conversionError. Unlisted
        /// destination types such as bool give null.
        /// </summary>
        public static object ConvertColumnValue(object proposedValue, Type destinationType, out string conversionError)
        {
            object result = null;
            conversionError = null;

            if (proposedValue != null)
            {
                string value = proposedValue.ToString();

                if (destinationType.Equals(proposedValue.GetType()))
                {
                    result = proposedValue;
                }
                else if (destinationType.Equals(typeof(double)) || destinationType.Equals(typeof(float)))
                {
                    try
                    {
                        // Parses with the current culture's currency rules, so in en-US
                        // "$1,234.50" gives 1234.5. A float destination still receives a boxed
                        // double.
                        result = double.Parse(value, NumberStyles.Currency, NumberFormatInfo.CurrentInfo);

                        // Infinity and NaN are handled like a parse failure: 0 with a "numeric
                        // value" error.
                        if (double.IsInfinity((double)result) || double.IsNaN((double)result))
                        {
                            conversionError = string.Format(InvalidColumnValueError, value, "numeric value");
                            result = EmptyDouble;
                        }
                    }
                    catch (Exception)
                    {
                        conversionError = string.Format(InvalidColumnValueError, value, "numeric value");
                        result = EmptyDouble;
                    }
                }
                else if (destinationType.Equals(typeof(Guid)))
                {
                    // A Guid conversion has no catch, so text that is not a Guid raises
                    // FormatException to the caller.
                    result = new Guid(value);
                }
                else if (destinationType.Equals(typeof(string)))
                {
                    result = value;
                }
                else if (destinationType.Equals(typeof(int)))
                {
                    try
                    {
                        // Int32.Parse uses the default integer style, so "1,000" fails and gives 0
                        // with an error.
                        result = Int32.Parse(value);
                    }
                    catch (Exception)
                    {
                        conversionError = string.Format(InvalidColumnValueError, value, "numeric value");
                        result = EmptyInt;
                    }
                }
                else if (destinationType.Equals(typeof(DateTime)))
                {
                    try
                    {
                        // Parsed with the current culture. A result in the year 1700 is outside
                        // the allowed range, so the catch below returns DateTime.Now with a "date
                        // time" error.
                        result = DateTime.Parse(value);

                        if (!EmptyDateTime.Equals(result))
                        {
                            var dateTimeVal = (DateTime)result;
                            if (dateTimeVal.Year < DatabaseServerMinYear || dateTimeVal.Year > DatabaseServerMaxYear)
                            {
                                // Database server only accepts years from 1753 to 9999
                                throw new Exception();
                            }
                        }
                    }
                    catch (Exception)
                    {
                        conversionError = string.Format(InvalidColumnValueError, value, "date time");
                        // The fallback is the current local time, not EmptyDateTime.
                        result = DateTime.Now;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Checks for the table using a connection of its own.
        /// </summary>
        public static bool IsTablePresent(string databaseName, string tableName)
        {
            return IsTablePresent(databaseName, tableName, null, null);
        }

        /// <summary>
        /// Runs IsTablePresentWork through the proxy; each null argument is passed as the Type
        /// object of its parameter instead of null.
        /// </summary>
        public static bool IsTablePresent(string databaseName, string tableName, SqlConnection connection, TransactionWrapper transaction)
        {
            return (bool)mDatabaseServerProxy.RequestDatabaseWork(
                typeof(DataAccessManager),
                "IsTablePresentWork",
                (object)databaseName ?? typeof(string),
                tableName,
                (object)connection ?? typeof(SqlConnection),
                (object)transaction ?? typeof(TransactionWrapper));
        }

        /// <summary>
        /// Looks the name up in sysobjects with a parameter, so the table name is never spliced
        /// into the SQL, and reports whether any row came back.
        /// </summary>
        private static bool IsTablePresentWork(string databaseName, string tableName, SqlConnection connection, TransactionWrapper transaction)
        {
            if (!IsDatabaseConnectionAllowed)
            {
                throw new DatabaseAccessNotAllowedException();
            }

            // The system tables are always present; checking them here would recurse.
            if (string.Compare(tableName, "sysobjects", true) == 0 ||
                string.Compare(tableName, "syscolumns", true) == 0)
            {
                return true;
            }

            using (var context = GetConnectionContext(databaseName, connection, transaction))
            using (SqlCommand cmd = CreateSqlCommand("SELECT id FROM sysobjects WHERE Name=@tableName", context))
            {
                cmd.Parameters.AddWithValue("@tableName", (object)tableName ?? DBNull.Value);

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    bool result = reader.HasRows;
                    reader.Close();
                    return result;
                }
            }
        }

        public static object ExecuteScalar(string databaseName, string sql)
        {
            return ExecuteScalar(databaseName, sql, null, null);
        }

        /// <summary>
        /// A database name that is null, empty or whitespace throws ArgumentNullException before
        /// anything is sent to the proxy.
        /// </summary>
        public static object ExecuteScalar(string databaseName, string sql, SqlConnection connection, TransactionWrapper transaction)
        {
            if (string.IsNullOrEmpty((databaseName ?? string.Empty).Trim()))
                throw new ArgumentNullException("DatabaseName", "DatabaseName not specified");

            return mDatabaseServerProxy.RequestDatabaseWork(
                typeof(DataAccessManager),
                "ExecuteScalarWork",
                databaseName,
                sql,
                (object)connection ?? typeof(SqlConnection),
                (object)transaction ?? typeof(TransactionWrapper));
        }

        /// <summary>
        /// Opens a connection only when none is supplied and closes only that one in finally. If no
        /// connection can be had (GetDatabaseConnection returned null), nothing runs and null is
        /// returned. Failures are logged with the SQL text and rethrown.
        /// </summary>
        private static object ExecuteScalarWork(string databaseName, string sql, SqlConnection connection, TransactionWrapper transaction)
        {
            if (!IsDatabaseConnectionAllowed)
            {
                throw new DatabaseAccessNotAllowedException();
            }

            bool openedConnection = false;

            if (connection == null)
            {
                openedConnection = true;
                connection = GetDatabaseConnection(databaseName, true);
            }

            object result = null;
            try
            {
                if (connection != null)
                {
                    try
                    {
                        using (SqlCommand cmd = CreateSqlCommand(sql))
                        {
                            cmd.Connection = connection;

                            if (transaction != null)
                            {
                                transaction.Assign(cmd);
                            }

                            result = cmd.ExecuteScalar();
                        }
                    }
                    catch (Exception sqlException)
                    {
                        LogManager.Log(Level.Error, String.Format("Attempt to execute the SQL statement {0} has failed with {1}: {2}", sql, sqlException.GetType().FullName, sqlException.Message));
                        throw;
                    }
                }
            }
            finally
            {
                if (openedConnection)
                {
                    CloseDatabaseConnection(connection);
                }
            }

            return result;
        }

        /// <summary>
        /// The overloads fill in a null filter, no shared connection or transaction, logging on,
        /// and all columns.
        /// </summary>
        public static DataTable LoadTable(string databaseName, string tableName)
        {
            return LoadTable(databaseName, tableName, null);
        }

        public static DataTable LoadTable(string databaseName, string tableName, string where, params string[] specificColumnNames)
        {
            return LoadTable(databaseName, tableName, where, null, null, specificColumnNames);
        }

        public static DataTable LoadTable(string databaseName, string tableName, string where, SqlConnection connection, TransactionWrapper transaction, params string[] specificColumnNames)
        {
            return LoadTable(databaseName, tableName, where, connection, transaction, true, specificColumnNames);
        }

        public static DataTable LoadTable(string databaseName, string tableName, string where, System.Data.SqlClient.SqlConnection connection, TransactionWrapper transaction, bool logErrors, params string[] specificColumnNames)
        {
            if (string.IsNullOrEmpty((databaseName ?? string.Empty).Trim()))
                throw new ArgumentNullException("DatabaseName", "DatabaseName not specified");

            if (string.IsNullOrEmpty((tableName ?? string.Empty).Trim()))
                throw new ArgumentNullException("TableName", "TableName not specified");

            // An empty column array is sent the same way as null, as typeof(string[]), so the Work
            // method then selects all columns.
            return (DataTable)mDatabaseServerProxy.RequestDatabaseWork(
                typeof(DataAccessManager),
                "LoadTableWork",
                databaseName,
                tableName,
                (object)where ?? typeof(string),
                (object)connection ?? typeof(SqlConnection),
                (object)transaction ?? typeof(TransactionWrapper),
                logErrors,
                (specificColumnNames != null && specificColumnNames.Length > 0) ? (object)specificColumnNames : typeof(string[]));
        }

        /// <summary>
        /// Returns null when no connection is available or the table does not exist. Otherwise it
        /// builds the SELECT text directly: columns {"A","B"} and where "X=1" on the same database
        /// give SELECT A,B FROM T WHERE X=1; a shared connection to another database outside Azure
        /// gives FROM [Other].dbo.T.
        /// </summary>
        private static DataTable LoadTableWork(string databaseName, string tableName, string where, SqlConnection connection, TransactionWrapper transaction, bool logErrors, string[] specificColumnNames)
        {
            if (!IsDatabaseConnectionAllowed)
            {
                throw new DatabaseAccessNotAllowedException();
            }

            bool openedConnection = false;

            if (connection == null)
            {
                openedConnection = true;
                connection = GetDatabaseConnection(databaseName);
            }

            DataTable dataTable = null;
            try
            {
                // The existence check reuses the same connection and transaction, so it sees
                // uncommitted changes made in that transaction.
                if (connection != null && IsTablePresentWork(databaseName, tableName, connection, transaction))
                {
                    var columnList = "*";
                    if (specificColumnNames != null &&
                        specificColumnNames.Length > 0)
                    {
                        columnList = String.Join(",", specificColumnNames);
                    }

                    using (var context = GetConnectionContext(databaseName, connection, transaction))
                    {
                        var sql = "SELECT " + columnList + " FROM " + context.TablePrefix + tableName;
                        try
                        {
                            if (!string.IsNullOrEmpty(where))
                            {
                                sql = sql + " WHERE " + where;
                            }

                            using (var cmd = CreateSqlCommand(sql, context))
                            using (var adaptor = new SqlDataAdapter(cmd))
                            {
                                dataTable = new DataTable();
                                adaptor.Fill(dataTable);

                                // DateTime columns are loaded as Unspecified so that comparisons with local DateTime values work
                                foreach (DataColumn column in dataTable.Columns)
                                {
                                    if (column.DataType == typeof(DateTime))
                                    {
                                        column.DateTimeMode = DataSetDateTime.Unspecified;
                                    }
                                }
                            }
                        }
                        catch (Exception sqlException)
                        {
                            if (logErrors)
                            {
                                LogManager.Log(Level.Error, String.Format("Attempt to execute the SQL statement {0} has failed with {1}: {2}", sql, sqlException.GetType().FullName, sqlException.Message));
                            }
                            throw;
                        }
                    }
                }
            }
            finally
            {
                if (openedConnection)
                {
                    CloseDatabaseConnection(connection);
                }
            }

            return dataTable;
        }

        /// <summary>
        /// Accepts a DataTable or a DataView; a view is disposed and its underlying table is
        /// emptied. Any other object, including null, is ignored.
        /// </summary>
        public static void DisposeDataSource(object obj)
        {
            DataTable dataTable = obj as DataTable;
            if (dataTable == null)
            {
                var dataView = obj as DataView;
                if (dataView != null)
                {
                    dataTable = dataView.Table;
                    dataView.Dispose();
                }
            }

            if (dataTable != null)
            {
                // Clears data, key, columns, constraints and parent relations before Dispose to
                // drop references held by the table.
                dataTable.Clear();
                dataTable.PrimaryKey = null;
                dataTable.Rows.Clear();
                dataTable.Columns.Clear();
                dataTable.Constraints.Clear();
                dataTable.ParentRelations.Clear();
                dataTable.Dispose();
            }
        }

        /// <summary>
        /// Refuses with DatabaseAccessNotAllowedException when the proxy disallows connections, and
        /// returns null while IsNetworkAlive is false. If the first open fails with the connection
        /// still closed, it attaches the database through the proxy and retries once. Any failure
        /// along the way is logged with a stack trace and returns null, so callers must handle a
        /// null connection.
        /// </summary>
        public static SqlConnection GetDatabaseConnection(string databaseName, bool logErrors = true, bool isTempDatabase = false)
        {
            if (!IsDatabaseConnectionAllowed)
            {
                throw new DatabaseAccessNotAllowedException();
            }

            SqlConnection connection = null;

            if (IsNetworkAlive)
            {
                string cs = GetConnectionString(databaseName);
                var builder = new SqlConnectionStringBuilder(cs);

                if (!string.IsNullOrEmpty(builder.Password))
                {
                    // Only the logged copy is masked; cs keeps the real password for the actual
                    // connection.
                    builder.Password = "********";
                }

                try
                {
                    connection = new SqlConnection(cs);
                    try
                    {
                        DatabaseServer.Instance.OpenConnection(connection);
                        LogManager.LogImportant(Level.Information, string.Format("DataAccessManager.GetDatabaseConnection() successfully connected to '{0}' using connection string: {1}", databaseName, builder));
                    }
                    catch (Exception Exception)
                    {
                        // An exception after the connection reached Open state is only logged, and
                        // the open connection is kept.
                        if (connection.State == ConnectionState.Open)
                        {
                            LogManager.LogImportant(Level.Information, string.Format("DataAccessManager.GetDatabaseConnection() threw an exception but the connection to '{0}' was successful: {1}", databaseName, Exception));
                        }
                        else
                        {
                            LogManager.LogImportant(Level.Information, string.Format("DataAccessManager.GetDatabaseConnection() failed initial connection attempt to '{0}': {1}", databaseName, Exception));
                            LogManager.LogImportant(Level.Information, string.Format("DataAccessManager.GetDatabaseConnection() calling AttachDatabase('{0}', {1}) before retrying.", databaseName, isTempDatabase));

                            if (!AttachDatabase(databaseName, isTempDatabase))
                            {
                                connection = null; // go ahead and throw away this connection, it failed
                                LogManager.LogImportant(Level.Information, "DataAccessManager.GetDatabaseConnection() failed to attach '" + databaseName + "'.");
                            }
                            else
                            {
                                DatabaseServer.Instance.OpenConnection(connection);
                                LogManager.LogImportant(Level.Information, "DataAccessManager.GetDatabaseConnection() succeeded after attaching '" + databaseName + "'.");
                            }
                        }
                    }

                }
                catch (Exception exception)
                {
                    // logErrors decides whether a connection failure is logged at Error or at
                    // Information level.
                    LogManager.LogImportant(logErrors ? Level.Error : Level.Information, exception);
                    LogManager.LogImportant(Level.Information, string.Format("DataAccessManager.GetDatabaseConnection() was called by: {0}", new System.Diagnostics.StackTrace(true)));


                    connection = null;
                }
            }

            return connection;
        }

        /// <summary>
        /// Encryption and pooling are turned on only for Azure SQL. With no configured user,
        /// integrated security and the workstation name are used. The final replace renames the
        /// Data Source keyword to its synonym Server, which SqlClient also accepts.
        /// </summary>
        public static string GetConnectionString(string databaseName)
        {
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = DatabaseHost,
                InitialCatalog = databaseName,
                Encrypt = IsAzureSql, // N.B. This would best be `true` in all settings but it's significantly slower when doing MARS queries (especially on cold start)
                ConnectTimeout = 30,
                TrustServerCertificate = false,
                Pooling = IsAzureSql,
                PersistSecurityInfo = false,
                MultipleActiveResultSets = false
            };

            if (DatabaseUser == null)
            {
                builder.IntegratedSecurity = true;
                builder.WorkstationID = AppConfiguration.Instance.WorkstationName;
            }
            else
            {
                builder.UserID = DatabaseUser;
                builder.Password = DatabasePassword;
            }

            return builder.ConnectionString.Replace("Data Source=", "Server=");
        }

        /// <summary>
        /// Null is ignored; close and dispose errors are logged and not thrown, so this is safe to
        /// call from finally blocks.
        /// </summary>
        public static void CloseDatabaseConnection(SqlConnection connection)
        {
            if (connection != null)
            {
                try
                {
                    if (connection.State != ConnectionState.Closed)
                    {
                        connection.Close();
                    }

                    connection.Dispose();
                }
                catch (Exception ex)
                {
                    LogManager.Log(ex);
                }
            }
        }

        /// <summary>
        /// A null connection yields a null transaction, which RollbackTransaction and
        /// CommitTransaction both accept without error.
        /// </summary>
        public static TransactionWrapper BeginTransaction(SqlConnection connection)
        {
            if (connection == null)
            {
                return null;
            }

            if (IsAzureSql)
            {
                // SQL Transactions do not work in Azure SQL because the connection need to be opened before to call BeginTransaction,
                // but can't due to access to proxy.databases is not allowed in Azure SQL
                return new TransactionScopeWrapper(connection);
            }
            return new SqlTransactionWrapper(connection);
        }

        /// <summary>
        /// Null-tolerant, so it can be called with whatever BeginTransaction returned.
        /// </summary>
        public static void RollbackTransaction(TransactionWrapper transaction)
        {
            if (transaction != null)
            {
                transaction.Rollback();
            }
        }

        /// <summary>
        /// Null-tolerant, like RollbackTransaction.
        /// </summary>
        public static void CommitTransaction(TransactionWrapper transaction)
        {
            if (transaction != null)
            {
                transaction.Commit();
            }
        }

        public static SqlConnection GetBidMasterConnection()
        {
            return GetDatabaseConnection(DatabaseServer.BidMasterDatabaseName);
        }

        /// <summary>
        /// Three cases. Same database (case-insensitive): reuse the connection and transaction with
        /// no prefix. No connection: open a new one with no transaction. Different database: on
        /// Azure open a new connection but keep the given transaction; otherwise reuse the
        /// connection with a prefix, so target Master gives [Master].dbo. If both the connection
        /// and the name are null, the names compare equal and the first case applies.
        /// </summary>
        public static ConnectionContext GetConnectionContext(string databaseName, SqlConnection currentConnection, TransactionWrapper currentTransaction = null)
        {
            if (String.Compare(currentConnection?.Database, databaseName, System.StringComparison.OrdinalIgnoreCase) == 0)
            {
                return new ConnectionContext(currentConnection, currentTransaction, false, string.Empty);
            }
            else
            {
                if (currentConnection == null)
                {
                    return new ConnectionContext(GetDatabaseConnection(databaseName), null, true, string.Empty);
                }
                else
                {
                    // Azure Sql Server does not support cross database queries however it does support InitialCatalog in the connection string
                    // We are created a new connection to the specified database
                    if (IsAzureSql)
                    {
                        return new ConnectionContext(GetDatabaseConnection(databaseName), currentTransaction, true, string.Empty);
                    }

                    return new ConnectionContext(currentConnection, currentTransaction, false, string.Concat("[" + databaseName + "].dbo."));
                }
            }
        }

        public static MSSqlServerVersion GetSqlServerVersion()
        {
            return mDatabaseServerProxy.GetSqlServerVersion();
        }

        public static string[] GetAllDatabaseNames(bool dbServerPathOnly)
        {
            return mDatabaseServerProxy.GetAllDatabaseNames(dbServerPathOnly);
        }

        /// <summary>
        /// Get and set both forward to the proxy; every Work method and GetDatabaseConnection
        /// checks this value first.
        /// </summary>
        public static bool IsDatabaseConnectionAllowed
        {
            get
            {
                return mDatabaseServerProxy.IsDatabaseConnectionAllowed;
            }
            set
            {
                mDatabaseServerProxy.IsDatabaseConnectionAllowed = value;
            }
        }

        /// <summary>
        /// General entry point for running a named method through the proxy;
        /// CreateBackupArchivePath uses it.
        /// </summary>
        public static object RequestDatabaseWork(object instance, string methodName, params object[] args)
        {
            return mDatabaseServerProxy.RequestDatabaseWork(instance, methodName, args);
        }

        /// <summary>
        /// The members from here down forward straight to the proxy with no checks of their own.
        /// </summary>
        public static bool DetachDatabase(string databaseName)
        {
            return mDatabaseServerProxy.DetachDatabase(databaseName);
        }

        public static bool DetachAllDatabases()
        {
            return mDatabaseServerProxy.DetachAllDatabases();
        }

        public static void UpgradeTemplateJob()
        {
            mDatabaseServerProxy.UpgradeTemplateJob();
        }

        public static bool CreateTemplateDatabase(string name)
        {
            return mDatabaseServerProxy.CreateTemplateDatabase(name);
        }

        /// <summary>
        /// A null archive reference is forwarded as a null pseudo path.
        /// </summary>
        public static byte[] ZipJobFolder(string jobCode, JobArchiveReference destFilePath, Hashtable properties, JobArchiveType jobArchiveType, bool includeAttachments, bool includeTimesheets, bool isTempJob)
        {
            return mDatabaseServerProxy.ZipJobFolder(jobCode, destFilePath?.PseudoPath, properties, jobArchiveType, includeAttachments, includeTimesheets, isTempJob);
        }

        public static byte[] ZipBidBuildFolder()
        {
            return mDatabaseServerProxy.ZipBidBuildFolder();
        }

        /// <summary>
        /// The proxy returns error text or null, so success is reported exactly when no error text
        /// came back.
        /// </summary>
        public static bool UnzipBidBuildFolder(byte[] zipBytes, out string error)
        {
            error = mDatabaseServerProxy.UnzipBidBuildFolder(zipBytes);
            return error == null;
        }

        public static Hashtable UnzipJobFolder(byte[] buffer, string newCode, bool isTempOnly, bool includeAttachments)
        {
            return mDatabaseServerProxy.UnzipJobFolder(buffer, newCode, isTempOnly, includeAttachments);
        }

        /// <summary>
        /// Attaches as a non-temporary database.
        /// </summary>
        public static bool AttachDatabase(string databaseName)
        {
            return AttachDatabase(databaseName, false);
        }

        public static bool AttachDatabase(string databaseName, bool isTempDatabase)
        {
            return mDatabaseServerProxy.AttachDatabase(databaseName, isTempDatabase);
        }

        public static bool IsDatabaseAttached(string databaseName)
        {
            return mDatabaseServerProxy.IsDatabaseAttached(databaseName);
        }

        public static void RemovePhysicalDatabase(string dbName, bool isTempDatabase)
        {
            mDatabaseServerProxy.RemovePhysicalDatabase(dbName, isTempDatabase);
        }

        public static void RemoveJobDirectory(string jobCode, bool isTemp)
        {
            mDatabaseServerProxy.RemoveJobDirectory(jobCode, isTemp);
        }

        public static bool CopyJobFolder(string sourceJobCode, string destinationJobCode)
        {
            return mDatabaseServerProxy.CopyJobFolder(sourceJobCode, destinationJobCode);
        }

        public static void BackupJobFolder(string code)
        {
            mDatabaseServerProxy.BackupJobFolder(code);
        }

        public static void RestoreJobFolder(string code)
        {
            mDatabaseServerProxy.RestoreJobFolder(code);
        }

        public static void RemoveJobFolderBackup(string jobCode)
        {
            mDatabaseServerProxy.RemoveJobFolderBackup(jobCode);
        }

        public static bool IsStorehouseJob(string jobCode)
        {
            return mDatabaseServerProxy.IsStorehouseJob(jobCode);
        }

        /// <summary>
        /// Forwards to the proxy's WakeRecentJobs; unlike the other *Work methods it does not check
        /// IsDatabaseConnectionAllowed.
        /// </summary>
        public static void WakeRecentJobsWork()
        {
            mDatabaseServerProxy.WakeRecentJobs();
        }
    }
}
