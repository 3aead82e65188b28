using System;
using System.IO;
using System.Linq;
using TalvoNix.CommonStrings;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.DataAccess
{
	/// <summary>
	/// Job database whose files live in a local folder; the data file is either a bacpac or a
	/// database data file, chosen by the constructor flag.
	/// </summary>
	public class JobDatabaseReferenceLocalPath : JobDatabaseReference
	{
		readonly string mLocalPath;
		readonly bool mUseBacPacDataFile;


		public JobDatabaseReferenceLocalPath(string jobCode, string localPath, bool useBacPacDataFile) : base(jobCode, false)
		{
			mLocalPath = localPath;
			mUseBacPacDataFile = useBacPacDataFile;
		}
		

		public override bool Exists => Directory.Exists(mLocalPath);

		public string DbLogFileName => GetDbLogFileName(false);

		/// <summary>
		/// The log file goes with the data file so a later attach never pairs a new data file with
		/// a stale log.
		/// </summary>
		public override void DeleteDataFile()
		{
			DbDataFile.Delete();
			DeleteLogFile();
		}

		public override void CopyTo(JobDatabaseReference dest)
		{
			base.CopyTo(dest);

			//Always remove the destination's log file. Otherwise the database may have a mismatched log file generated from
			//a different data file that won't allow the database to attach.
			if (dest is JobDatabaseReferenceLocalPath)
				((JobDatabaseReferenceLocalPath)dest).DeleteLogFile();
		}

		public void DeleteLogFile()
		{
			var dbDataFile = DbLogFileName;
			if (File.Exists(dbDataFile))
				File.Delete(dbDataFile);
		}

		protected override FileReference GetDbDataFile(bool serverPerspective)
		{
			var exten = mUseBacPacDataFile ? Tokens.FoldersAndFiles.FileExtensionDatabaseBacpac : Tokens.FoldersAndFiles.FileExtensionDatabaseDataFile;
			// The first file with the extension wins, whatever its name; when the folder holds
			// none, the path falls back to JobCode plus the extension, which need not exist yet.
			var dbDataFile = Directory.GetFiles(mLocalPath, "*" + exten).FirstOrDefault();

			if (dbDataFile == null)
				dbDataFile = Path.Combine(new string[] { mLocalPath, JobCode + exten });
			return new FileReferenceLocalPath(dbDataFile);
		}

		protected string GetDbLogFileName(bool serverPerspective)
		{
			// Same rule as the data file: any log file in the folder is taken first, else JobCode
			// + "_Log" + extension.
			var dbLogFile = Directory.GetFiles(mLocalPath, "*" + Tokens.FoldersAndFiles.FileExtensionDatabaseLogFile).FirstOrDefault();

			if (dbLogFile == null)
				dbLogFile = Path.Combine(new string[] { mLocalPath, JobCode + "_Log" + Tokens.FoldersAndFiles.FileExtensionDatabaseLogFile });
			return dbLogFile;
		}
		
		/// <summary>
		/// The whole folder is removed even when includeDb is false.
		/// </summary>
		public override void RemoveJobFolder(bool includeDb)
		{
			DatabaseServer.RemoveDirectory(mLocalPath);
		}

		
		public override FileReference GetJobFileReference(string fileName)
		{
			return new FileReferenceLocalPath(Path.Combine(mLocalPath, fileName));
		}
		
		public override FileReference GetJobFileReferenceByExtension(string fileExtension)
		{
			// The data file has its own lookup rules, so asking for its extension here is refused
			// rather than answered with a JobCode-named guess.
			if (fileExtension == Path.GetExtension(DbDataFile.FileName))
				throw new Exception("GetJobFileReferenceByExtension should not be used for DbDataFile");

			//File references cannot be case sensitive because the file extension may be reported as uppercase if created 
			//from a file supplied by the server in this system. They may be lower case if created here. Depending on when
			//this GetJobFileReferenceByExtension gets called, the file may not be existent yet so it won't find a match.
			//Files supplied by the server include Materials.csv and NonIncludCost.csv and Scenario.xml. Those are known
			//to be converted to uppercase.

			var jobFileRef = GetJobFileReference(JobCode + fileExtension);
			if (!jobFileRef.Exists)
			{
				// Fallback when JobCode + extension is absent: the first top-level file whose
				// extension matches without regard to case.
				var matchingJobFile = Directory.GetFiles(mLocalPath)
					.FirstOrDefault(f => string.Equals(Path.GetExtension(f), fileExtension, StringComparison.OrdinalIgnoreCase));

				if (matchingJobFile != null)
					jobFileRef = new FileReferenceLocalPath(matchingJobFile);
			}
			
			LogManager.LogImportant(Level.Information, "GetJobFileReferenceByExtension: '" + jobFileRef.FileName + "' " + (jobFileRef.Exists ? "exists" : "does not exist") + " for JobCode '" + this.JobCode + "'");
			return jobFileRef;
		}

		
		public override System.Collections.Generic.IEnumerable<FileReference> GetJobFiles(string pattern)
		{
			// Only the top folder is searched; subfolders are ignored.
			return Directory.GetFiles(mLocalPath, pattern, SearchOption.TopDirectoryOnly).Select(fullPath => new FileReferenceLocalPath(Path.Combine(fullPath)));
		}
	}
}
