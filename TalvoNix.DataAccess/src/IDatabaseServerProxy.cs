using System;
using System.Collections;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.DataAccess
{
	/// <summary>
	/// Simulates a wrapper interface around <see cref="DatabaseServer"/> singleton to be a pseudo proxy
	/// to client-server architecture implementation of <see cref="DatabaseServer"/>.
	/// </summary>
	public interface IDatabaseServerProxy
	{
		/// <summary>
		/// Gets version of SQL server installed on current computer.
		/// </summary>
		/// <returns>Version of SQL server instance installed.</returns>
		MSSqlServerVersion GetSqlServerVersion();

		/// <summary>
		/// Gets a string array listing all database names found in the connection string.  One is the name
		/// of the data folder to open/create, the other is the database name.  If they are different, more than
		/// one database exists and this could be a problem.
		/// </summary>
		/// <param name="dbServerPathOnly">Indicates whether folder name is based on application data or database server path.</param>
		/// <returns>An array of DB names.</returns>
		string[] GetAllDatabaseNames(bool dbServerPathOnly);

		/// <summary>
		/// Gets or sets whether database connections are allowed.
		/// </summary>
		bool IsDatabaseConnectionAllowed { get; set; }

		/// <summary>
		/// Simulates an action that needs to be performed on database server passing arguments through reflection.
		/// </summary>
		/// <param name="instance">Class instance invoking the method.</param>
		/// <param name="methodName">Name of the method corresponding to <paramref name="instance"/>.</param>
		/// <param name="args">Additional arguments to pass to method.</param>
		/// <returns>Result of operation, if one is returned by given method; otherwise, <b>null</b>.</returns>
		object RequestDatabaseWork(object instance, string methodName, params object[] args);
		
		/// <summary>
		/// validates that the permisssion settings work
		/// </summary>
		bool ValidateDatabaseAccess();

        /// <summary>
        /// Tests whether the database is attached.
        /// </summary>
        /// <param name="databaseName">Database name to test for attachability.</param>
        /// <returns><b>True if database is attached; otherwise, <b>false</b></returns>
        bool IsDatabaseAttached(string databaseName);

        /// <summary>
        /// Attaches a database.
        /// </summary>
        /// <param name="databaseName">Database name to attach.</param>
        /// <returns><b>True</b> if database was attached successfully; otherwise, <b>false</b>.</returns>
        bool AttachDatabase(string databaseName, bool isTempDatabase);

		/// <summary>
		/// Detaches a database
		/// </summary>
		bool DetachDatabase(string databaseName);
		
		/// <summary>
		/// Detaches all databases except master. Used when restoring backups.
		/// </summary>
		bool DetachAllDatabases();
		
		/// <summary>
		/// Upgrades a template job to the latest schema version.
		/// </summary>
		void UpgradeTemplateJob();
		
		/// <summary>
		/// Creates template database for a template design.
		/// </summary>
		/// <param name="databaseName">Name of the template database</param>
		/// <returns>"True" of template authoring database was created, "false" otherwise</returns>
		bool CreateTemplateDatabase(string databaseName);
		
		/// <summary>
		/// Creates a database.
		/// </summary>
		/// <param name="databaseName">Database name to attach.</param>
		/// <returns><b>True</b> if database was attached successfully; otherwise, <b>false</b>.</returns>
		int CreateDatabase(string databaseName);
		
		/// <summary>
		/// Copies all files under folder to ZIP.
		/// </summary>
		/// <param name="jobCode">Code corresponding to job.</param>
		/// <param name="destFilePath">Path to zip file.</param>
		/// <param name="properties">Job properties to create in zip file, if present.</param>
		/// <param name="jobArchiveType">Type of ZIP to create from folder.</param>
		/// <param name="includeAttachments">Whether to include attachments.</param>
		/// <param name="includeTimesheets">Whether to include timesheets.</param>
		/// <param name="isTempJob"><b>True</b> if created temp job.</param>
		/// <returns>Byte array of integers as a result of zipping folders up.</returns>
		byte[] ZipJobFolder(string jobCode, string destFilePath, Hashtable properties, JobArchiveType jobArchiveType, bool includeAttachments,
			bool includeTimesheets, bool isTempJob);

		/// <summary>
		/// Zips folder at /bidBuild.
		/// </summary>
		byte[] ZipBidBuildFolder();

		/// <summary>
		/// Unzips a folder created by <see cref="ZipBidBuildFolder()"/> method.
		/// </summary>
		/// <param name="zipBytes">Buffer of bytes to be unzipped.</param>
		/// <returns>The unzipped result code.</returns>
		string UnzipBidBuildFolder(byte[] zipBytes);

		/// <summary>
		/// Unzips a folder, using a specific ZIP buffer provided as part of the action.
		/// </summary>
		/// <param name="buffer">Job archive folder buffer to unzip.</param>
		/// <param name="newCode">New code to assign to job, at unzipping location.</param>
		/// <param name="isTempOnly">Whether this is temporary connection only - i.e. unzipping to temp,
		/// so no update should occur in DB or system data.</param>
		/// <param name="includeAttachments">Determines whether the archive includes attachments or notes for the job.</param>
		/// <returns>Hashtable with combined properties from <c>${job}.dat</c> file, as well as any additional info
		/// regarding newly copied job.</returns>
		Hashtable UnzipJobFolder(byte[] buffer, string newCode, bool isTempOnly, bool includeAttachments);

		/// <summary>
		/// Remove a physical database from either SQL 2000 or SQL 2005.
		/// </summary>
		/// <param name="databaseName">Name of database to remove.</param>
		void RemovePhysicalDatabase(string databaseName, bool isTempDatabase);

		/// <summary>
		/// Removes active release job folder.
		/// </summary>
		/// <param name="jobCode">Job code of job to remove folder from.</param>
		void RemoveJobDirectory(string jobCode, bool isTemp);

		/// <summary>
		/// Using the job database, independent of the current attached job, copies all files under folder to new destination folder.
		/// </summary>
		/// <param name="sourceJobCode">Code corresponding to job.</param>
		/// <param name="destinationJobCode">Destination-job code to copy files to.</param>
		/// <returns>Result copy action.</returns>
		bool CopyJobFolder(string sourceJobCode, string destinationJobCode);

		/// <summary>
		/// Backs up the job folder of the job.
		/// </summary>
		/// <param name="code">Code of job to backup.</param>
		void BackupJobFolder(string code);

		/// <summary>
		/// Restores the job folder back to original contents.
		/// </summary>
		/// <param name="code">Code of job to restore.</param>
		void RestoreJobFolder(string code);

		/// <summary>
		/// Removes job folder backup folder of specific job.
		/// </summary>
		/// <param name="jobCode">Code corresponding to job to operate on.</param>
		void RemoveJobFolderBackup(string jobCode);

		/// <summary>
		/// Checks to see if a job at storehouse is a cloud connected download.
		/// </summary>
		/// <param name="code">The code of the job in the storehouse.</param>
		/// <returns>True if it is a cloud connected job, false otherwise.</returns>
		bool IsStorehouseJob(string code);

		/// <summary>
		/// Calls the database sp_wakeup_recentjobs to turn on the recent jobs tracking for all the
		/// recent jobs.
		/// </summary>
		void WakeRecentJobs();

	}
}
