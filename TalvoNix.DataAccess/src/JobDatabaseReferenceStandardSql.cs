using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;
using static TalvoNix.CommonStrings.Tokens;
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;


namespace TalvoNix.DataAccess
{
	/// <summary>
	/// This represents the physical database reference and should only be used internally
	///  as a data member to the Job class.
	/// </summary>
	public class JobDatabaseReferenceStandardSql : JobDatabaseReference
	{
		private static readonly string FolderNameJobs = FoldersAndFiles.FolderNameJobs;
		private static readonly string FolderNameTemplates = FoldersAndFiles.FolderNameTemplates;
		private static readonly string LogFileSuffix = "_Log" + FoldersAndFiles.FileExtensionDatabaseLogFile;

		public static	event IsDatabaseInSubfolderHandler		IsDatabaseInSubfolder;

		// Instance Members
        public JobDatabaseReferenceStandardSql(
            string jobCode,
            bool isTempJob)
            : base(jobCode, isTempJob)
		{ }

		public string PhysicalPath
		{
			get { return GetPhysicalPath(); }
		}

		public string DbLogFileName
		{
			get { return GetDbLogFileName(false); }
		}

		public string ServerDbLogFileName
		{
			get { return GetDbLogFileName(true); }
		}

		#region Methods

		/// <summary>
		/// Detaches the db before copying
		/// </summary>
		/// <param name="dest"></param>
		public override void CopyTo(JobDatabaseReference dest)
		{
			var server = DatabaseServer.Instance;

			// need to make sure the database is detached first
			server.DetachDatabase(JobCode);
			
			// The database is detached before the base copy so the server no longer holds the
			// files open.
			base.CopyTo(dest);

			if (dest is JobDatabaseReferenceStandardSql)
			{
				var jobDatabase = (JobDatabaseReferenceStandardSql) dest;
				// Only a standard SQL destination has its log file removed after the copy, so its
				// database starts with no copied log file.
				jobDatabase.DeleteLogFile();
			}
		}

		public override void AddToZipFile(Xceed.FileSystem.AbstractFolder folder, bool excludeDbFile = false)
		{
            // Detaching is skipped when the data file is left out of the zip, so the database
            // stays attached.
            if (!excludeDbFile)
            {
				var server = DatabaseServer.Instance;
				server.DetachDatabase(JobCode);
			}

			base.AddToZipFile(folder, excludeDbFile);
		}

		protected override FileReference GetDbDataFile(bool serverPerspective)
		{
			// The root depends on perspective: the server's own path is used for paths handed to
			// SQL Server, the local path for file access on this machine.
			string rootFolder	= serverPerspective
									? AppConfiguration.Instance.DatabaseServerDatabasesPath
									: AppConfiguration.Instance.LocalDatabasesPath;
			
			// The order of these checks matters: a job matching several kinds takes the first
			// matching branch, and the log file name below follows the same order.
			if (IsBidMaster)
			{
				return new FileReferenceLocalPath(Path.Combine(rootFolder, DatabaseServer.BidMasterDatabaseName + "_Data.mdf"));
			}
			else if (IsTemplateJob)
			{
				// Template jobs ignore the chosen root and always resolve under the install
				// folder, so both perspectives give the same path.
				return new FileReferenceLocalPath(Path.Combine(AppConfiguration.Instance.InstallPath, FolderNameTemplates, DatabaseServer.TemplateJobDataFileName + ".mdf"));
			}
			else if (IsUpgradeTemplateJob)
			{
				return new FileReferenceLocalPath(Path.Combine(rootFolder, "_UpgradeTemplateJob.mdf"));
			}		
			else if (IsLibrary)
			{
				return new FileReferenceLocalPath(Path.Combine(rootFolder, DatabaseServer.LibraryDatabaseName, DatabaseServer.LibraryDatabaseName + "_Data.mdf"));
			}
			else if (IsTemplateVersionJob)
			{
				return new FileReferenceLocalPath(Path.Combine(rootFolder, JobCode + ".mdf"));
			}
			else if (IsTempJob)
			{
				return new FileReferenceLocalPath(Path.Combine(rootFolder, DatabaseServer.FolderNameTempDatabases, JobCode, JobCode + ".mdf"));
			}
			else
			{
				return new FileReferenceLocalPath(Path.Combine(GetDatabaseFolder(rootFolder, JobCode), JobCode + ".mdf"));
			}
		}
		
		/// <summary>
		/// Mirrors the data file layout branch for branch, adding LogFileSuffix to the data file's
		/// base name.
		/// </summary>
		protected string GetDbLogFileName(bool serverPerspective)
		{
			string rootFolder = serverPerspective
				? AppConfiguration.Instance.DatabaseServerDatabaseLogsPath
				: AppConfiguration.Instance.LocalDatabaseLogsPath;
			
			if ( IsBidMaster )
				return Path.Combine( rootFolder, DatabaseServer.BidMasterDatabaseName + "_Data" + LogFileSuffix );
			else if ( IsTemplateJob )
				return Path.Combine( AppConfiguration.Instance.InstallPath, FolderNameTemplates, DatabaseServer.TemplateJobDataFileName + LogFileSuffix );
			else if (IsUpgradeTemplateJob)
				return Path.Combine(rootFolder, "_UpgradeTemplateJob" + LogFileSuffix);
			else if ( IsLibrary )
				return Path.Combine(rootFolder, DatabaseServer.LibraryDatabaseName, DatabaseServer.LibraryDatabaseName + LogFileSuffix);
			else if (IsTemplateVersionJob)
				return Path.Combine(rootFolder, JobCode + LogFileSuffix);
			else if (IsTempJob)
				return Path.Combine(rootFolder, DatabaseServer.FolderNameTempDatabases, JobCode, JobCode + LogFileSuffix);
			else
				return Path.Combine(GetDatabaseFolder(rootFolder, JobCode), JobCode + LogFileSuffix);
		}		
		
		protected string GetPhysicalPath()
		{
			if (IsBidMaster)
				return Path.Combine(AppConfiguration.Instance.InstallPath, FolderNameJobs) + "\\";
			else if (IsTemplateJob || IsUpgradeTemplateJob || IsTemplateVersionJob)
				return null;
			else if (IsLibrary)
				return Path.Combine(AppConfiguration.Instance.InstallPath, FolderNameJobs, DatabaseServer.LibraryDatabaseName) + "\\";
			else if (IsTempJob)
				return Path.Combine(AppConfiguration.Instance.InstallPath, FolderNameJobs, DatabaseServer.FolderNameTempDatabases, JobCode) + "\\";
			else
			{
				string rootFolder = Path.Combine(AppConfiguration.Instance.InstallPath, FolderNameJobs);
				return GetDatabaseFolder(rootFolder, JobCode) + "\\";
			}
		}

		public override bool Exists
		{
			get { return DbDataFile.Exists; }
		}

		public override void DeleteDataFile()
		{
			DbDataFile.Delete();
			DeleteLogFile();
		}

		/// <summary>
		/// Succeeds quietly when the log file is already gone.
		/// </summary>
		public void DeleteLogFile()
		{
			if (File.Exists(DbLogFileName))
			{
				File.Delete(DbLogFileName);
			}
		}

		public override FileReference GetJobFileReference(string fileName)
		{
			return new FileReferenceLocalPath(Path.Combine(PhysicalPath, fileName));
		}

		public override FileReference GetJobFileReferenceByExtension(string fileExtension)
		{
			// The data file's extension is refused here, since this would build its path under the
			// job folder rather than where the data file really sits.
			if (fileExtension == Path.GetExtension(DbDataFile.FileName))
				throw new Exception("GetJobFileReference should not be used for DbDataFile");

			return GetJobFileReference(JobCode + fileExtension);
		}

		public override void RemoveJobFolder(bool includeDb)
		{
			if (includeDb)
				DeleteDataFile();

			// The job folder is removed when it is the job's own, and the data file's folder too when
			// the database is removed and sits in its own subfolder, because for regular jobs they lie
			// under different roots.
			if (IsBidMaster || IsLibrary || IsTempJob || OnIsDatabaseInSubfolder(JobCode))
				DatabaseServer.RemoveDirectory(PhysicalPath);
			if (includeDb && HasSupplementalFiles && (IsLibrary || IsTempJob || OnIsDatabaseInSubfolder(JobCode)))
				DatabaseServer.RemoveDirectory(Path.GetDirectoryName(DbDataFile.PhysicalPath));
		}


		public override IEnumerable<FileReference> GetJobFiles(string pattern)
		{
			// Only the job folder's top level is searched, not its subfolders.
			return Directory.GetFiles(PhysicalPath, pattern, SearchOption.TopDirectoryOnly)
				.Select(fullPath => new FileReferenceLocalPath(Path.Combine(fullPath)));
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Returns the path to where the database and log files should be stored.
		/// </summary>
		/// <param name="rootPath">
		/// The folder in which the database and log file for this job will
		/// be stored. For example, if this field is "C:\BidMaster", then 
		/// files will be stored in subfolders to this folder. This field must not
		/// be null or empty and must specify a valid path.
		/// </param>
		/// <returns>
		///  If IsDatabaseInSubFolder returns 
		///  true then the subfolder location, otherwise the root
		///  location will be returned
		/// </returns>
		private string GetDatabaseFolder(string rootPath, string databaseName)
		{
			// With subfolders, root "C:\BidMaster" and database "J100" give "C:\BidMaster\J100";
			// without, the root itself is returned.
			if (OnIsDatabaseInSubfolder(databaseName))
				return Path.Combine(rootPath, databaseName);
			else
				return rootPath;
		}

		private	bool	OnIsDatabaseInSubfolder(string databaseName)
		{
			// With no handler, or when no handler sets IsHandled, every regular job's files are
			// taken to sit in their own subfolder named after the database.
			bool	result	=	true;

			if (IsDatabaseInSubfolder != null)
			{
				IsDatabaseInSubfolderEventArgs	args	=	new IsDatabaseInSubfolderEventArgs(databaseName);
				IsDatabaseInSubfolder(this, args);
				// The last subscriber to run decides, since all handlers share one args object;
				// IsInSubfolder is ignored unless IsHandled is set.
				if (args.IsHandled)
					result	=	args.IsInSubfolder;
			}

			return result;
		}

		#endregion

		#region Event definitions

		public class IsDatabaseInSubfolderEventArgs
		{
			private string		mDatabaseName;
			public  bool		IsInSubfolder;
			public bool      IsHandled;

			public IsDatabaseInSubfolderEventArgs(string databaseName)
			{
				mDatabaseName		= databaseName;
			}
			public string		DatabaseName		{ get { return mDatabaseName; } }
		}

		public delegate void	IsDatabaseInSubfolderHandler(object sender, IsDatabaseInSubfolderEventArgs e);

		#endregion
	}// JobDatabaseReferenceStandardSql
}
