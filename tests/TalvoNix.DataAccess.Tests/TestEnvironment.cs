/*
 * Sets up the shared static state the DataAccess tests rely on: AppConfiguration with default
 * settings, and DatabaseServer initialized as TestDatabaseServer with TestDatabaseServerProxy.
 * Start is locked and idempotent, so the first caller does the work and later callers, even on
 * parallel threads, return at once. TestDatabaseServer answers with fixed results, records data
 * file changes in ChangedDataFiles and throws NotSupportedException for several operations. The
 * proxy hands each method call on to DatabaseServer.Instance in process.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading.Tasks;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.DataAccess.Tests
{
	/// <summary>
	/// Starts the configuration once (the install path is the test output folder) and the database
	/// server with <see cref="TestDatabaseServer"/>, which reaches no SQL Server.
	/// </summary>
	internal static class TestEnvironment
	{
		/// <summary>
		/// Guards mStarted so test classes starting on parallel threads do not initialize twice.
		/// </summary>
		private static readonly object mLock = new object();
		private static bool mStarted;

		public static void Start()
		{
			lock (mLock)
			{
				if (mStarted)
				{
					return;
				}
				// Configuration already initialized elsewhere in the process is left as it is; the
				// database server is set up either way.
				if (!AppConfiguration.IsInitialized)
				{
					// Default settings, no configuration file read or written.
					AppConfiguration.SetCommandLineOptions(new[] { "UseConfigFile=false" });
					// The out flag Initialize returns is not needed here and is discarded.
					AppConfiguration.Initialize(LicenseUsage.None, false, "TalvoNix.DataAccess.Tests.log", out bool _);
				}
				// The two lambdas answer false for every code and an empty name list.
				DatabaseServer.Initialize<TestDatabaseServer>(new TestDatabaseServerProxy(), code => false, () => new string[0]);
				// Set only after both initializations return, so if one throws the next test's
				// Start tries again.
				mStarted = true;
			}
		}
	}

	/// <summary>
	/// A database server without SQL Server: connections fail, detaching succeeds, and the job
	/// files are laid out as for the standard SQL server.
	/// </summary>
	internal class TestDatabaseServer : DatabaseServer
	{
		/// <summary>
		/// Static and never cleared, so it gathers names from all tests in the process; tests check
		/// it with Contains, not exact contents.
		/// </summary>
		public static readonly List<string> ChangedDataFiles = new List<string>();

		public TestDatabaseServer() : base(null)
		{
		}

		protected override bool IsDatabasesPathDifferentFromJobsPath => false;
		public override void RestartSqlServer() => throw new NotSupportedException();
		public override void HandleDbDataFileChanged(string databaseName, bool isTemp) => ChangedDataFiles.Add(databaseName);
		/// <summary>
		/// Database access counts as valid as soon as the base class has marked the server
		/// initialized.
		/// </summary>
		public override bool ValidateDatabaseAccess() => mIsInitialized;
		public override string[] GetAllDatabaseNames(bool dbServerPathOnly) => new string[0];
		protected override MSSqlServerVersion GetDbDataFileVersion(JobDatabaseReference dbRef) => MSSqlServerVersion.Unknown;
		/// <summary>
		/// Attaching always fails, which is why GetDatabaseConnection ends with null after its
		/// retry in the connection test.
		/// </summary>
		public override Task<bool> AttachDatabaseAsync(string databaseName, bool isTempDatabase = false) => Task.FromResult(false);
		public override Task CreateDatabaseFromBacpacAsync(string databaseName, bool isTempOnly, FileReference source, bool attachAfterCreate = true) => throw new NotSupportedException();
		public override bool CreateTemplateDatabase(string name, bool isTempDatabase) => throw new NotSupportedException();
		public override void RemovePhysicalDatabase(string dbName, bool isTempDatabase) => throw new NotSupportedException();
		public override int CreateDatabase(string name) => throw new NotSupportedException();
		/// <summary>
		/// Detach calls report success without doing anything.
		/// </summary>
		public override bool DetachDatabase(string databaseName) => true;
		public override bool DetachAllDatabases() => true;
		/// <summary>
		/// Every attempt to open a connection throws, so no test reaches a database.
		/// </summary>
		public override void OpenConnection(SqlConnection connection) => throw new InvalidOperationException("No SQL Server in the tests.");
		public override IEnumerable<JobDatabaseReference> GetJobDatabaseReferences() => throw new NotSupportedException();
		public override IEnumerable<JobDatabaseReference> GetJobDatabaseReferencesFromLocalPath(string localPath) => throw new NotSupportedException();
		/// <summary>
		/// Each call builds a new standard-SQL reference, which fixes where the tests' job files
		/// are laid out.
		/// </summary>
		public override JobDatabaseReference GetJobDatabaseReference(string jobCode, bool isTempJob) => new JobDatabaseReferenceStandardSql(jobCode, isTempJob);
	}

	/// <summary>Hands the calls DataAccessManager makes on to DatabaseServer.Instance, in process.</summary>
	internal class TestDatabaseServerProxy : IDatabaseServerProxy
	{
		public bool IsDatabaseConnectionAllowed { get; set; } = true;
		public MSSqlServerVersion GetSqlServerVersion() => DatabaseServer.Instance.GetSqlServerVersion();
		public string[] GetAllDatabaseNames(bool dbServerPathOnly) => DatabaseServer.Instance.GetAllDatabaseNames(dbServerPathOnly);
		/// <summary>
		/// RequestDatabaseWork is not supported; every other method calls the same-named member of
		/// DatabaseServer.Instance with its arguments.
		/// </summary>
		public object RequestDatabaseWork(object instance, string methodName, params object[] args) => throw new NotSupportedException();
		public bool ValidateDatabaseAccess() => DatabaseServer.Instance.ValidateDatabaseAccess();
		public bool IsDatabaseAttached(string databaseName) => DatabaseServer.Instance.IsDatabaseAttached(databaseName);
		public bool AttachDatabase(string databaseName, bool isTempDatabase) => DatabaseServer.Instance.AttachDatabase(databaseName, isTempDatabase);
		public bool DetachDatabase(string databaseName) => DatabaseServer.Instance.DetachDatabase(databaseName);
		public bool DetachAllDatabases() => DatabaseServer.Instance.DetachAllDatabases();
		public void UpgradeTemplateJob() => DatabaseServer.Instance.UpgradeTemplateJob();
		public bool CreateTemplateDatabase(string databaseName) => DatabaseServer.Instance.CreateTemplateDatabase(databaseName);
		public int CreateDatabase(string databaseName) => DatabaseServer.Instance.CreateDatabase(databaseName);
		public byte[] ZipJobFolder(string jobCode, string destFilePath, Hashtable properties, JobArchiveType jobArchiveType, bool includeAttachments, bool includeTimesheets, bool isTempJob)
			=> DatabaseServer.Instance.ZipJobFolder(jobCode, destFilePath, properties, jobArchiveType, includeAttachments, includeTimesheets, isTempJob);
		public byte[] ZipBidBuildFolder() => DatabaseServer.Instance.ZipBidBuildFolder();
		public string UnzipBidBuildFolder(byte[] zipBytes) => DatabaseServer.Instance.UnzipBidBuildFolder(zipBytes);
		public Hashtable UnzipJobFolder(byte[] buffer, string newCode, bool isTempOnly, bool includeAttachments)
			=> DatabaseServer.Instance.UnzipJobFolder(buffer, newCode, isTempOnly, includeAttachments);
		public void RemovePhysicalDatabase(string databaseName, bool isTempDatabase) => DatabaseServer.Instance.RemovePhysicalDatabase(databaseName, isTempDatabase);
		public void RemoveJobDirectory(string jobCode, bool isTemp) => DatabaseServer.Instance.RemoveJobDirectory(jobCode, isTemp);
		public bool CopyJobFolder(string sourceJobCode, string destinationJobCode) => DatabaseServer.Instance.CopyJobFolder(sourceJobCode, destinationJobCode);
		public void BackupJobFolder(string code) => DatabaseServer.Instance.BackupJobFolder(code);
		public void RestoreJobFolder(string code) => DatabaseServer.Instance.RestoreJobFolder(code);
		public void RemoveJobFolderBackup(string jobCode) => DatabaseServer.Instance.RemoveJobFolderBackup(jobCode);
		public bool IsStorehouseJob(string code) => DatabaseServer.Instance.IsStorehouseJob(code);
		public void WakeRecentJobs() => DatabaseServer.Instance.WakeRecentJobs();
	}
}
