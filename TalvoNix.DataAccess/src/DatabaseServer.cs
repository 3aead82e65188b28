using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TalvoNix.CommonStrings;
using TalvoNix.UtilityServices.Configuration;
using Xceed.FileSystem;
using Xceed.Zip;

namespace TalvoNix.DataAccess
{
	/// <summary>
	/// The database server seen by the rest of the program: one singleton, chosen at start-up by
	/// <see cref="Initialize{T}"/>, that attaches, detaches and creates the job databases and packs
	/// job folders into archives (zip files) and back. The SQL specific work is done by a subclass.
	/// </summary>
	public abstract class DatabaseServer
	{
		public const string BidMasterDatabaseName = "BidMaster";
		public const string LibraryDatabaseName = "HDLibrary";
		public const string TemplateJobDataFileName = "_TemplateJob";
		public const string FolderNameTempDatabases = "TempDatabases";
		public const string FolderNameJobBackups = "JobBackups";

		/// <summary>Extensions of the workbook files kept beside a job's database.</summary>
		public static readonly string[] FileExtensionsJobWorkbook = { ".xls", ".xlsx", ".xlsm" };

		/// <summary>Names of the archive entries that are not job files.</summary>
		public const string ArchiveEntryScript = "Data.sql";
		public const string ArchiveEntryBacpac = "Data.bacpac";
		private const string PropertyEnd = "_@PROPEND@_";
		private const string UpgradeTemplateJobName = "_UpgradeTemplateJob";

		/// <summary>Names of all factory tables, set once the factories are known.</summary>
		public static string[] TableNames = new string[0];

		/// <summary>Names of the timesheet tables (and their companions), set with <see cref="TableNames"/>.</summary>
		public static string[] TimesheetRelatedTableNames = new string[0];

		public static string DatabaseHost => AppConfiguration.Instance.DatabaseServer;
		public static string DatabaseUser => string.IsNullOrEmpty(AppConfiguration.Instance.DatabaseUser) ? null : AppConfiguration.Instance.DatabaseUser;
		public static string DatabasePassword => DatabaseUser == null || string.IsNullOrEmpty(AppConfiguration.Instance.DatabasePassword) ? null : AppConfiguration.Instance.DatabasePassword;
		public static string AttachmentsRootFolderPath => AppConfiguration.Instance.AttachmentsPath;

		protected static bool IsUsingWindowsAuthentication => DatabaseUser == null;

		protected static string AfterAttachScriptFileName => "AfterAttach.sql";
		protected static string BeforeDetachScriptFileName => "BeforeDetach.sql";

		public static DatabaseServer Instance { get; private set; }

		protected readonly SqlManagementProxy mSqlManagementProxy;
		protected bool mIsInitialized;

		private MSSqlServerVersion? mSqlServerVersion;
		private Func<string, bool> mIsJobLockedForInternalUpgrade;
		private Func<string[]> mGetJobCodesLockedForInternalUpgrade;

		protected DatabaseServer(SqlManagementProxy sqlManagementProxy)
		{
			mSqlManagementProxy = sqlManagementProxy;
		}

		/// <summary>
		/// Creates the server of type <typeparamref name="T"/> as the singleton and then starts
		/// DataAccessManager on <paramref name="proxy"/>, which checks that the database can be reached.
		/// </summary>
		public static void Initialize<T>(IDatabaseServerProxy proxy, Func<string, bool> isJobLockedForInternalUpgrade, Func<string[]> getJobCodesLockedForInternalUpgrade)
			where T : DatabaseServer, new()
		{
			var server = new T();
			server.mIsJobLockedForInternalUpgrade = isJobLockedForInternalUpgrade;
			server.mGetJobCodesLockedForInternalUpgrade = getJobCodesLockedForInternalUpgrade;
			Instance = server;
			server.CheckSqlServerVersion();
			server.ValidateSqlServerSettings();
			server.mIsInitialized = true;
			DataAccessManager.Initialize(proxy);
		}

		#region Members the SQL server kind provides

		protected abstract bool IsDatabasesPathDifferentFromJobsPath { get; }
		public abstract void RestartSqlServer();
		public abstract void HandleDbDataFileChanged(string databaseName, bool isTemp);
		public abstract bool ValidateDatabaseAccess();
		public abstract string[] GetAllDatabaseNames(bool dbServerPathOnly);
		protected abstract MSSqlServerVersion GetDbDataFileVersion(JobDatabaseReference dbRef);
		public abstract Task<bool> AttachDatabaseAsync(string databaseName, bool isTempDatabase = false);
		public abstract Task CreateDatabaseFromBacpacAsync(string databaseName, bool isTempOnly, FileReference source, bool attachAfterCreate = true);
		public abstract bool CreateTemplateDatabase(string name, bool isTempDatabase);
		public abstract void RemovePhysicalDatabase(string dbName, bool isTempDatabase);
		public abstract int CreateDatabase(string name);
		public abstract bool DetachDatabase(string databaseName);
		public abstract bool DetachAllDatabases();
		public abstract void OpenConnection(SqlConnection connection);
		public abstract IEnumerable<JobDatabaseReference> GetJobDatabaseReferences();
		public abstract IEnumerable<JobDatabaseReference> GetJobDatabaseReferencesFromLocalPath(string localPath);
		public abstract JobDatabaseReference GetJobDatabaseReference(string jobCode, bool isTempJob);

		#endregion

		#region Connections, versions and attach state

		/// <summary>
		/// Opens a connection to the server's master database. The caller disposes it.
		/// </summary>
		public static SqlConnection CreateMasterConnection()
		{
			var connection = new SqlConnection(DataAccessManager.GetConnectionString("master"));
			try
			{
				Instance.OpenConnection(connection);
			}
			catch
			{
				connection.Dispose();
				throw;
			}
			return connection;
		}

		public bool AttachDatabase(string databaseName, bool isTempDatabase)
		{
			return AttachDatabaseAsync(databaseName, isTempDatabase).Result;
		}

		public bool CreateTemplateDatabase(string name)
		{
			return CreateTemplateDatabase(name, false);
		}

		public bool IsDatabaseAttached(string databaseName)
		{
			return IsDatabaseAttached(databaseName, out MSSqlServerVersion _);
		}

		public bool IsDatabaseAttached(string databaseName, out MSSqlServerVersion databaseVersion)
		{
			using (SqlConnection masterConnection = CreateMasterConnection())
			{
				return IsDatabaseAttachedWork(databaseName, masterConnection, out databaseVersion);
			}
		}

		public bool IsDatabaseAttached(string databaseName, SqlConnection masterConnection)
		{
			return IsDatabaseAttachedWork(databaseName, masterConnection, out MSSqlServerVersion _);
		}

		/// <summary>
		/// Looks the database up in master's sysdatabases. The version given back is the database's
		/// compatibility level read as a server version (Unknown when it names none).
		/// </summary>
		protected bool IsDatabaseAttachedWork(string databaseName, SqlConnection masterConnection, out MSSqlServerVersion databaseVersion)
		{
			databaseVersion = MSSqlServerVersion.Unknown;
			using (SqlCommand cmd = DataAccessManager.CreateSqlCommand("SELECT cmptlevel FROM dbo.sysdatabases WHERE name = @name", masterConnection))
			{
				cmd.Parameters.AddWithValue("@name", (object)databaseName ?? DBNull.Value);
				object level = cmd.ExecuteScalar();
				if (level == null || level == DBNull.Value)
				{
					return false;
				}
				int compatibilityLevel = Convert.ToInt32(level);
				if (Enum.IsDefined(typeof(MSSqlServerVersion), compatibilityLevel))
				{
					databaseVersion = (MSSqlServerVersion)compatibilityLevel;
				}
				return true;
			}
		}

		/// <summary>
		/// The server's version, read once from SERVERPROPERTY('ProductVersion'). Unknown when the
		/// server cannot be reached (and then asked again next time).
		/// </summary>
		public MSSqlServerVersion GetSqlServerVersion()
		{
			if (mSqlServerVersion.HasValue)
			{
				return mSqlServerVersion.Value;
			}
			try
			{
				using (SqlConnection masterConnection = CreateMasterConnection())
				using (SqlCommand cmd = DataAccessManager.CreateSqlCommand("SELECT CAST(SERVERPROPERTY('ProductVersion') AS nvarchar(128))", masterConnection))
				{
					mSqlServerVersion = GetSqlServerVersionFromProductVersion(cmd.ExecuteScalar() as string);
					return mSqlServerVersion.Value;
				}
			}
			catch (Exception ex)
			{
				LogManager.Log(ex);
			}
			return MSSqlServerVersion.Unknown;
		}

		/// <summary>
		/// "15.0.2000.5" gives V2019, "10.50.1600.1" gives V2008R2; text that is no version gives Unknown.
		/// </summary>
		public static MSSqlServerVersion GetSqlServerVersionFromProductVersion(string productVersion)
		{
			if (!Version.TryParse(productVersion ?? string.Empty, out Version version))
			{
				return MSSqlServerVersion.Unknown;
			}
			if (version.Major == 10 && version.Minor >= 50)
			{
				return MSSqlServerVersion.V2008R2;
			}
			int level = version.Major * 10;
			return Enum.IsDefined(typeof(MSSqlServerVersion), level) ? (MSSqlServerVersion)level : MSSqlServerVersion.Unknown;
		}

		/// <summary>
		/// Maps the version number stored in an MDF header to the release that wrote it
		/// (539 is SQL Server 2000, 611/612 2005, 655 2008, 660/661 2008 R2, 706 2012, 782 2014,
		/// 852 2016, 869 2017, 904 2019, 957 2022; anything newer is taken as 2025).
		/// </summary>
		protected static MSSqlServerVersion GetDatabaseVersion(int fileVersion)
		{
			if (fileVersion <= 0) return MSSqlServerVersion.Unknown;
			if (fileVersion <= 539) return MSSqlServerVersion.V2000;
			if (fileVersion <= 612) return MSSqlServerVersion.V2005;
			if (fileVersion <= 655) return MSSqlServerVersion.V2008;
			if (fileVersion <= 661) return MSSqlServerVersion.V2008R2;
			if (fileVersion <= 706) return MSSqlServerVersion.V2012;
			if (fileVersion <= 782) return MSSqlServerVersion.V2014;
			if (fileVersion <= 852) return MSSqlServerVersion.V2016;
			if (fileVersion <= 869) return MSSqlServerVersion.V2017;
			if (fileVersion <= 904) return MSSqlServerVersion.V2019;
			if (fileVersion <= 957) return MSSqlServerVersion.V2022;
			return MSSqlServerVersion.V2025;
		}

		public static string GetSqlServerProduct()
		{
			return GetSqlServerProduct(Instance.GetSqlServerVersion());
		}

		/// <summary>V2008R2 gives "Microsoft SQL Server 2008 R2"; Unknown gives "Microsoft SQL Server".</summary>
		public static string GetSqlServerProduct(MSSqlServerVersion version)
		{
			const string product = "Microsoft SQL Server";
			if (version == MSSqlServerVersion.Unknown)
			{
				return product;
			}
			string name = version.ToString().Substring(1);
			return product + " " + (name.EndsWith("R2") ? name.Substring(0, name.Length - 2) + " R2" : name);
		}

		/// <summary>
		/// Reads the server version afresh and logs it. Servers older than SQL Server 2005 are refused.
		/// </summary>
		protected void CheckSqlServerVersion()
		{
			mSqlServerVersion = null;
			MSSqlServerVersion version = GetSqlServerVersion();
			LogManager.Log(Level.Information, "Database server '{0}' is {1}.", DatabaseHost, GetSqlServerProduct(version));
			if (version != MSSqlServerVersion.Unknown && version < MSSqlServerVersion.V2005)
			{
				throw new ApplicationException(string.Format("{0} is not supported.", GetSqlServerProduct(version)));
			}
		}

		/// <summary>
		/// The local database and log folders must exist; missing ones are created.
		/// </summary>
		protected void ValidateSqlServerSettings()
		{
			foreach (string path in new[] { AppConfiguration.Instance.LocalDatabasesPath, AppConfiguration.Instance.LocalDatabaseLogsPath })
			{
				if (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
				{
					LogManager.Log(Level.Warning, "Database folder '{0}' does not exist; creating it.", path);
					Directory.CreateDirectory(path);
				}
			}
		}

		protected bool IsFileExists(string path)
		{
			return !string.IsNullOrEmpty(path) && File.Exists(path);
		}

		/// <summary>
		/// With <paramref name="waitForFile"/>, a missing file is looked for again for up to a
		/// second, since the server may still be writing it.
		/// </summary>
		protected bool IsFileExists(string path, bool waitForFile)
		{
			bool exists = IsFileExists(path);
			for (int i = 0; !exists && waitForFile && i < 10; i++)
			{
				Thread.Sleep(100);
				exists = IsFileExists(path);
			}
			return exists;
		}

		/// <summary>
		/// Attaches a database (BidMaster, the library) from data files already on disk. False when
		/// there are none or the attach fails.
		/// </summary>
		protected bool TryAttachSystemDatabase(string name, bool logErrors)
		{
			try
			{
				return GetJobDatabaseReference(name, false).Exists && AttachDatabase(name, false);
			}
			catch (Exception ex)
			{
				if (logErrors)
				{
					LogManager.Log(ex);
				}
				return false;
			}
		}

		protected JobDatabaseReference PathLocalBidMasterDatabase => GetJobDatabaseReference(BidMasterDatabaseName, false);

		protected JobDatabaseReference GetPathLocalTemplateDatabase()
		{
			return GetJobDatabaseReference(TemplateJobDataFileName, false);
		}

		protected bool IsJobLockedForInternalUpgrade(string jobCode)
		{
			return mIsJobLockedForInternalUpgrade != null && mIsJobLockedForInternalUpgrade(jobCode);
		}

		protected string[] GetJobCodesLockedForInternalUpgrade()
		{
			return mGetJobCodesLockedForInternalUpgrade?.Invoke() ?? new string[0];
		}

		/// <summary>
		/// Calls the BidMaster procedure sp_wakeup_recentjobs, which turns tracking back on for the
		/// recent jobs.
		/// </summary>
		public void WakeRecentJobs()
		{
			using (SqlConnection connection = DataAccessManager.GetBidMasterConnection())
			{
				if (connection == null)
				{
					return;
				}
				using (SqlCommand cmd = DataAccessManager.CreateSqlCommand("dbo.sp_wakeup_recentjobs", connection))
				{
					cmd.CommandType = CommandType.StoredProcedure;
					cmd.ExecuteNonQuery();
				}
			}
		}

		#endregion

		#region Template job

		/// <summary>
		/// Rebuilds the template database unless another user is upgrading it.
		/// </summary>
		public void UpgradeTemplateJob()
		{
			if (IsJobLockedForInternalUpgrade(TemplateJobDataFileName))
			{
				LogManager.Log(Level.Information, "Template job is being upgraded elsewhere; skipped.");
				return;
			}
			UpgradeTemplateJobInternal();
		}

		/// <summary>
		/// Creates an empty database under the upgrade name, detaches it and copies its data file
		/// over the template's, so that new jobs start from it. The job tables are added by the job
		/// upgrade when a job made from it is first opened.
		/// </summary>
		protected void UpgradeTemplateJobInternal()
		{
			JobDatabaseReference upgradeRef = GetJobDatabaseReference(UpgradeTemplateJobName, false);
			if (CreateDatabase(UpgradeTemplateJobName) < 0)
			{
				throw new ApplicationException("Failed to create database '" + UpgradeTemplateJobName + "'.");
			}
			try
			{
				DetachDatabase(UpgradeTemplateJobName);
				JobDatabaseReference templateRef = GetPathLocalTemplateDatabase();
				Directory.CreateDirectory(Path.GetDirectoryName(templateRef.DbDataFile.PhysicalPath));
				upgradeRef.DbDataFile.CopyTo(templateRef.DbDataFile);
			}
			finally
			{
				upgradeRef.DeleteDataFile();
			}
		}

		#endregion

		#region Job folders

		public static void RemoveDirectory(string path)
		{
			if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
			{
				Directory.Delete(path, true);
			}
		}

		public void RemoveJobDirectory(string jobCode, bool isTemp)
		{
			GetJobDatabaseReference(jobCode, isTemp).RemoveJobFolder(true);
			AttachmentsRootFolder.Create(AttachmentsRootFolderPath).GetJobAttachmentsFolder(jobCode, isTemp).RemoveFolder();
		}

		/// <summary>
		/// Copies the job's database and workbook files and its attachments to another job code.
		/// </summary>
		public bool CopyJobFolder(string sourceJobCode, string destinationJobCode)
		{
			try
			{
				JobDatabaseReference destination = GetJobDatabaseReference(destinationJobCode, false);
				Directory.CreateDirectory(Path.GetDirectoryName(destination.DbDataFile.PhysicalPath));
				GetJobDatabaseReference(sourceJobCode, false).CopyTo(destination);

				AttachmentsRootFolder attachments = AttachmentsRootFolder.Create(AttachmentsRootFolderPath);
				JobAttachmentsFolder destinationAttachments = attachments.GetJobAttachmentsFolder(destinationJobCode, false);
				destinationAttachments.CreateIfNotExists();
				attachments.GetJobAttachmentsFolder(sourceJobCode, false).CopyTo(destinationAttachments);
				return true;
			}
			catch (Exception ex)
			{
				LogManager.Log(ex);
				return false;
			}
		}

		private static string GetJobBackupPath(string code)
		{
			return Path.Combine(AppConfiguration.Instance.LocalDatabasesPath, FolderNameJobBackups, code);
		}

		/// <summary>Copies the job's files to its backup folder (replacing an older backup).</summary>
		public void BackupJobFolder(string code)
		{
			JobDatabaseReference source = GetJobDatabaseReference(code, false);
			string backupPath = GetJobBackupPath(code);
			RemoveDirectory(backupPath);
			Directory.CreateDirectory(backupPath);
			if (source.Exists)
			{
				source.CopyTo(new JobDatabaseReferenceLocalPath(code, backupPath, false));
			}
		}

		/// <summary>Puts the files of the backup folder back in place of the job's files.</summary>
		public void RestoreJobFolder(string code)
		{
			string backupPath = GetJobBackupPath(code);
			if (!Directory.Exists(backupPath))
			{
				return;
			}
			JobDatabaseReference destination = GetJobDatabaseReference(code, false);
			DetachDatabase(code);
			destination.DeleteDataFile();
			var backup = new JobDatabaseReferenceLocalPath(code, backupPath, false);
			if (backup.DbDataFile.Exists)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(destination.DbDataFile.PhysicalPath));
				backup.CopyTo(destination);
			}
		}

		public void RemoveJobFolderBackup(string jobCode)
		{
			RemoveDirectory(GetJobBackupPath(jobCode));
		}

		/// <summary>
		/// Storehouse jobs are the downloads of the cloud deployment; this server holds none.
		/// </summary>
		public bool IsStorehouseJob(string code)
		{
			return false;
		}

		#endregion

		#region Job archives

		/// <summary>
		/// Packs a job into an archive: the properties manifest "&lt;code&gt;.dat", then the database
		/// as the MDF file with a "_SQL&lt;version&gt;.txt" marker, as "Data.sql" or as "Data.bacpac"
		/// (by <paramref name="jobArchiveType"/>), the job's workbook files and, when asked, its
		/// attachments under "Attachments/". Timesheet tables are left out of script and bacpac
		/// archives unless <paramref name="includeTimesheets"/>. With a destination path the archive
		/// is written there and an empty array is returned; without one, the archive's bytes are.
		/// </summary>
		public byte[] ZipJobFolder(string jobCode, string destFilePath, Hashtable properties, JobArchiveType jobArchiveType, bool includeAttachments, bool includeTimesheets, bool isTempJob)
		{
			using (var buffer = new MemoryStream())
			{
				var zip = new ZipArchive(new StreamFile(buffer, jobCode + Tokens.FoldersAndFiles.FileExtensionJobArchive));
				zip.BeginUpdate();
				try
				{
					WriteJobProperties(zip, jobCode + ".dat", properties);

					JobDatabaseReference dbRef = GetJobDatabaseReference(jobCode, isTempJob);
					if (jobArchiveType == JobArchiveType.MDF)
					{
						AddSqlVersionMarker(zip);
						dbRef.AddToZipFile(zip);
					}
					else
					{
						AttachDatabase(jobCode, isTempJob);
						string[] timesheetTables = includeTimesheets ? new string[0] : TimesheetRelatedTableNames;
						Stream export = jobArchiveType == JobArchiveType.Bacpac
							? mSqlManagementProxy.ExportDatabaseBacPacAsync(jobCode, includeTimesheets ? null : TableNames.Except(timesheetTables, StringComparer.OrdinalIgnoreCase).ToArray()).Result
							: mSqlManagementProxy.ExportDatabaseScriptAsync(jobCode, timesheetTables).Result;
						using (export)
						{
							new StreamFile(export, jobArchiveType == JobArchiveType.Bacpac ? ArchiveEntryBacpac : ArchiveEntryScript).CopyTo(zip, true);
						}
						dbRef.AddToZipFile(zip, true);
					}

					if (includeAttachments)
					{
						AttachmentsRootFolder.Create(AttachmentsRootFolderPath).GetJobAttachmentsFolder(jobCode, isTempJob)
							.AddToZipFile(zip.GetFolder(Tokens.FoldersAndFiles.FolderNameAttachments));
					}
				}
				finally
				{
					zip.EndUpdate();
				}

				byte[] bytes = buffer.ToArray();
				if (string.IsNullOrEmpty(destFilePath))
				{
					return bytes;
				}
				using (Stream output = JobArchiveReference.FromPsuedoPath(destFilePath).OpenWrite())
				{
					output.Write(bytes, 0, bytes.Length);
				}
				return new byte[0];
			}
		}

		/// <summary>
		/// Unpacks an archive made by <see cref="ZipJobFolder"/> as job <paramref name="newCode"/> and
		/// returns the job properties it holds. When the archive comes from a newer program version,
		/// nothing is unpacked and the properties carry <see cref="DataAccessManager.JobVersionTooNewPropertyName"/>.
		/// </summary>
		public Hashtable UnzipJobFolder(byte[] buffer, string newCode, bool isTempOnly, bool includeAttachments)
		{
			using (var zipStream = new MemoryStream(buffer, false))
			using (var tempStorage = new TempStorage())
			{
				var zip = new ZipArchive(new StreamFile(zipStream));
				AbstractFile datFile = zip.GetFiles().FirstOrDefault(f => f.Name.EndsWith(".dat", StringComparison.OrdinalIgnoreCase));
				if (datFile == null)
				{
					throw new ApplicationException("The archive holds no job properties.");
				}
				var tempFolder = new DiskFolder(tempStorage.GetTempPath());
				datFile.CopyTo(tempFolder, true);
				Hashtable properties = ZipFileFormatChecker.GetJobPropertiesFromDatFile(Path.Combine(tempStorage.GetTempPath(), datFile.Name));

				string appVersion = properties["AppVersion"] as string;
				if (!string.IsNullOrEmpty(appVersion) && BidBuildVersion.IsVersionOlder(AppConfiguration.CurrentVersion, appVersion))
				{
					properties[DataAccessManager.JobVersionTooNewPropertyName] = true;
					return properties;
				}

				DetachDatabase(newCode);
				JobDatabaseReference dbRef = GetJobDatabaseReference(newCode, isTempOnly);
				Directory.CreateDirectory(Path.GetDirectoryName(dbRef.DbDataFile.PhysicalPath));
				dbRef.DeleteDataFile();

				AbstractFile bacpac = zip.GetFile(ArchiveEntryBacpac);
				AbstractFile script = zip.GetFile(ArchiveEntryScript);
				if (bacpac.Exists)
				{
					bacpac.CopyTo(tempFolder, true);
					CreateDatabaseFromBacpacAsync(newCode, isTempOnly, new FileReferenceLocalPath(Path.Combine(tempStorage.GetTempPath(), ArchiveEntryBacpac))).Wait();
				}
				else if (script.Exists)
				{
					using (var reader = new StreamReader(script.OpenRead(), Encoding.UTF8, true))
					{
						CreateDatabaseFromScript(newCode, isTempOnly, reader.ReadToEnd());
					}
				}

				foreach (AbstractFile file in zip.GetFiles())
				{
					string extension = Path.GetExtension(file.Name);
					if (string.Equals(extension, Tokens.FoldersAndFiles.FileExtensionDatabaseDataFile, StringComparison.OrdinalIgnoreCase))
					{
						using (Stream source = file.OpenRead())
						using (Stream destination = dbRef.DbDataFile.OpenWrite())
						{
							source.CopyTo(destination);
						}
					}
					else if (IsJobFileEntry(file.Name))
					{
						using (Stream source = file.OpenRead())
						using (Stream destination = dbRef.GetJobFileReferenceByExtension(extension).OpenWrite())
						{
							source.CopyTo(destination);
						}
					}
				}

				if (includeAttachments)
				{
					AbstractFolder attachmentsInZip = zip.GetFolder(Tokens.FoldersAndFiles.FolderNameAttachments);
					if (attachmentsInZip.Exists)
					{
						JobAttachmentsFolder attachments = AttachmentsRootFolder.Create(AttachmentsRootFolderPath).GetJobAttachmentsFolder(newCode, isTempOnly);
						attachments.CreateIfNotExists();
						foreach (AbstractFile file in attachmentsInZip.GetFiles())
						{
							using (Stream source = file.OpenRead())
							using (Stream destination = attachments.GetFileAttachment(file.Name).OpenWrite())
							{
								source.CopyTo(destination);
							}
						}
					}
				}

				// A snapshot (temp job) is an archive of its parent job, whose code the properties hold.
				DoAfterUnzipJobFolder(newCode, isTempOnly, isTempOnly ? properties["Code"] as string : null);
				return properties;
			}
		}

		/// <summary>
		/// Work on the unpacked database; the base tells the subclass its data file has changed.
		/// </summary>
		protected virtual void DoAfterUnzipJobFolder(string databaseName, bool isTempOnly, string snapshotParentJobDatabaseName)
		{
			HandleDbDataFileChanged(databaseName, isTempOnly);
		}

		/// <summary>
		/// Makes a database from the template and runs the archive's script in it, batch by batch
		/// (batches end at "GO" lines). Batches that create, alter or switch databases are skipped,
		/// since the script names the archived database.
		/// </summary>
		private void CreateDatabaseFromScript(string databaseName, bool isTempOnly, string sql)
		{
			if (!CreateTemplateDatabase(databaseName, isTempOnly))
			{
				throw new ApplicationException("Failed to create new database '" + databaseName + "'");
			}
			mSqlManagementProxy.DropDatabaseObjectsAsync(databaseName).Wait();
			using (SqlConnection connection = DataAccessManager.GetDatabaseConnection(databaseName, true, isTempOnly))
			{
				foreach (string batch in SplitSqlBatches(sql))
				{
					string head = batch.TrimStart().ToUpperInvariant();
					if (head.StartsWith("CREATE DATABASE") || head.StartsWith("ALTER DATABASE") || head.StartsWith("USE "))
					{
						continue;
					}
					using (SqlCommand cmd = DataAccessManager.CreateSqlCommand(batch, connection, null, DataAccessManager.LongSqlCommandTimeout))
					{
						cmd.ExecuteNonQuery();
					}
				}
			}
			DetachDatabase(databaseName);
		}

		/// <summary>Splits a script at lines holding only "GO" (any case); blank batches are dropped.</summary>
		public static IEnumerable<string> SplitSqlBatches(string sql)
		{
			var batch = new StringBuilder();
			foreach (string line in (sql ?? string.Empty).Split(new[] { "\r\n", "\n" }, StringSplitOptions.None))
			{
				if (string.Equals(line.Trim(), "GO", StringComparison.OrdinalIgnoreCase))
				{
					if (batch.ToString().Trim().Length > 0)
					{
						yield return batch.ToString();
					}
					batch.Clear();
				}
				else
				{
					batch.AppendLine(line);
				}
			}
			if (batch.ToString().Trim().Length > 0)
			{
				yield return batch.ToString();
			}
		}

		/// <summary>
		/// True for the job's own files in an archive (workbooks, the project file, ...): not the
		/// manifest, the version markers, the database forms or the data file.
		/// </summary>
		private static bool IsJobFileEntry(string name)
		{
			string extension = Path.GetExtension(name);
			return !string.Equals(extension, ".dat", StringComparison.OrdinalIgnoreCase)
				&& !(name.StartsWith("_SQL", StringComparison.OrdinalIgnoreCase) && string.Equals(extension, ".txt", StringComparison.OrdinalIgnoreCase))
				&& !string.Equals(name, ArchiveEntryScript, StringComparison.OrdinalIgnoreCase)
				&& !string.Equals(name, ArchiveEntryBacpac, StringComparison.OrdinalIgnoreCase)
				&& !string.Equals(extension, Tokens.FoldersAndFiles.FileExtensionDatabaseLogFile, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Adds "_SQL&lt;year&gt;.txt" naming the server that wrote the MDF ("_SQL20XX.txt" when it is
		/// unknown; none for SQL Server 2000), the markers ZipFileFormatChecker reads back.
		/// </summary>
		private void AddSqlVersionMarker(AbstractFolder zip)
		{
			MSSqlServerVersion version = GetSqlServerVersion();
			if (version == MSSqlServerVersion.V2000)
			{
				return;
			}
			string marker = version == MSSqlServerVersion.Unknown ? "_SQL20XX.txt" : "_SQL" + version.ToString().Substring(1) + ".txt";
			using (var content = new MemoryStream(Encoding.UTF8.GetBytes(GetSqlServerProduct(version))))
			{
				new StreamFile(content, marker).CopyTo(zip, true);
			}
		}

		/// <summary>
		/// Writes the properties in the layout ZipFileFormatChecker.GetJobPropertiesFromDatFile reads:
		/// the name, the value's lines, then "_@PROPEND@_". String arrays are written as
		/// "string[]=a|b", byte arrays as "byte[]=" and Base64; null values as no lines.
		/// </summary>
		public static void WriteJobProperties(AbstractFolder folder, string fileName, Hashtable properties)
		{
			var text = new StringBuilder();
			foreach (DictionaryEntry entry in properties ?? new Hashtable())
			{
				text.Append(entry.Key).Append("\r\n");
				string value = null;
				if (entry.Value is string[] strings)
				{
					value = "string[]=" + string.Join("|", strings);
				}
				else if (entry.Value is byte[] bytes)
				{
					value = "byte[]=" + Convert.ToBase64String(bytes);
				}
				else if (entry.Value is IFormattable formattable)
				{
					value = formattable.ToString(null, System.Globalization.CultureInfo.InvariantCulture);
				}
				else if (entry.Value != null)
				{
					value = entry.Value.ToString();
				}
				if (value != null)
				{
					text.Append(value).Append("\r\n");
				}
				text.Append(PropertyEnd).Append("\r\n");
			}
			using (var content = new MemoryStream(new UTF8Encoding(false).GetBytes(text.ToString())))
			{
				new StreamFile(content, fileName).CopyTo(folder, true);
			}
		}

		/// <summary>
		/// Packs the jobs folder (and the databases folder when it lies elsewhere) after detaching
		/// all databases, as "Jobs/..." and "Databases/...".
		/// </summary>
		public byte[] ZipBidBuildFolder()
		{
			DetachAllDatabases();
			using (var buffer = new MemoryStream())
			{
				var zip = new ZipArchive(new StreamFile(buffer));
				zip.BeginUpdate();
				try
				{
					new DiskFolder(GetJobsFolderPath()).CopyFilesTo(zip.GetFolder(Tokens.FoldersAndFiles.FolderNameJobs), true, true);
					if (IsDatabasesPathDifferentFromJobsPath)
					{
						new DiskFolder(AppConfiguration.Instance.LocalDatabasesPath).CopyFilesTo(zip.GetFolder(FolderNameDatabasesInArchive), true, true);
					}
				}
				finally
				{
					zip.EndUpdate();
				}
				return buffer.ToArray();
			}
		}

		/// <summary>
		/// Puts back an archive made by <see cref="ZipBidBuildFolder"/>. Returns null on success,
		/// else the error's message.
		/// </summary>
		public string UnzipBidBuildFolder(byte[] zipBytes)
		{
			try
			{
				DetachAllDatabases();
				using (var zipStream = new MemoryStream(zipBytes, false))
				{
					var zip = new ZipArchive(new StreamFile(zipStream));
					zip.GetFolder(Tokens.FoldersAndFiles.FolderNameJobs).CopyFilesTo(new DiskFolder(GetJobsFolderPath()), true, true);
					AbstractFolder databases = zip.GetFolder(FolderNameDatabasesInArchive);
					if (databases.Exists)
					{
						databases.CopyFilesTo(new DiskFolder(AppConfiguration.Instance.LocalDatabasesPath), true, true);
					}
				}
				return null;
			}
			catch (Exception ex)
			{
				LogManager.Log(ex);
				return ex.Message;
			}
		}

		private const string FolderNameDatabasesInArchive = "Databases";

		private static string GetJobsFolderPath()
		{
			return Path.Combine(AppConfiguration.Instance.InstallPath, Tokens.FoldersAndFiles.FolderNameJobs);
		}

		#endregion
	}
}
