/*
 * Names a job's database by job code and temp flag, and handles its data file together with any
 * workbook and MS Project files stored beside it. Subclasses say where files live through the
 * abstract members. CopyTo and AddToZipFile build on those members and on FileReference streams,
 * so the same logic serves any storage kind. Bid master and template jobs carry only the data
 * file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;
using Xceed.FileSystem;

namespace TalvoNix.DataAccess
{
	public abstract class JobDatabaseReference
	{
		protected JobDatabaseReference(string jobCode, bool isTempJob)
		{
			JobCode = jobCode;
			IsTempJob = isTempJob;
		}

		public string JobCode { get; }
		public bool IsTempJob { get; }
		/// <summary>
		/// The two properties differ only in the flag passed to GetDbDataFile: the data file as
		/// this process sees it, or as the database server sees it.
		/// </summary>
		public FileReference DbDataFile => GetDbDataFile(false);
		public FileReference ServerDbDataFile => GetDbDataFile(true);
		protected bool IsBidMaster => string.Compare(JobCode, DatabaseServer.BidMasterDatabaseName, true) == 0;
		protected bool IsLibrary => string.Compare(JobCode, DatabaseServer.LibraryDatabaseName, true) == 0;

		protected bool IsUpgradeTemplateJob => string.Compare(JobCode, "_UpgradeTemplateJob", true) == 0;

		protected bool IsTemplateJob => string.Compare(JobCode, DatabaseServer.TemplateJobDataFileName, true) == 0;
		/// <summary>
		/// This is a prefix match, so the template job itself also counts, as does any code that
		/// starts with its name, such as that name followed by a suffix.
		/// </summary>
		protected bool IsTemplateVersionJob => JobCode.StartsWith(DatabaseServer.TemplateJobDataFileName, StringComparison.InvariantCultureIgnoreCase);
		
		public abstract bool Exists { get; }
		public abstract void DeleteDataFile();
		public abstract void RemoveJobFolder(bool includeDb);

		public abstract FileReference GetJobFileReference(string fileName);
		public abstract FileReference GetJobFileReferenceByExtension(string fileExtension);
		public abstract IEnumerable<FileReference> GetJobFiles(string pattern);
		protected abstract FileReference GetDbDataFile(bool serverPerspective);

		protected bool HasSupplementalFiles => 
			!IsBidMaster && !IsTemplateJob && !IsUpgradeTemplateJob && !IsTemplateVersionJob;

		public virtual void CopyTo(JobDatabaseReference dest)
		{
			try
			{
				if (DbDataFile.Exists)
				{
					LogManager.Log(Level.Debug, "Copying DbDataFile '{0}' to '{1}'",
						DbDataFile.DisplayPath, dest.DbDataFile.DisplayPath);
					DbDataFile.CopyTo(dest.DbDataFile);
				}
				if (HasSupplementalFiles)
				{
					// Don't forget to also migrate the MS Project file.
					foreach (string extension in DatabaseServer.FileExtensionsJobWorkbook.Union(new[] {".mpp"}))
					{
						FileReference src = GetJobFileReferenceByExtension(extension);
						FileReference dest1 = dest.GetJobFileReferenceByExtension(extension);
						if (src.Exists)
						{
							src.CopyTo(dest1);
						}
					}
				}
			}
			catch (System.Exception e)
			{
				// The error is logged with both job codes and then rethrown, so a partial copy
				// still fails for the caller.
				LogManager.Log(e);
				LogManager.Log(Level.Warning, "Error copying Job '{0}' to '{1}'", JobCode, dest.JobCode);
				throw;
			}
		}
		
		public virtual void AddToZipFile(AbstractFolder folder, bool excludeDbFile = false)
		{
			if (!excludeDbFile)
			{
				var dbFileExt = Path.GetExtension(DbDataFile.FileName).ToLower();
				using (var dbFileStream = DbDataFile.OpenRead())
				{
					// Zip entries are named from the job code, not the physical file name. For
					// example, job J100 with data file x.DAT becomes J100.dat. Supplemental files
					// keep their extension's case.
					new StreamFile(dbFileStream, JobCode + dbFileExt).CopyTo(folder, true);
				}
			}
			if (HasSupplementalFiles)
			{
				// Don't forget MS Project file.
				foreach (string extension in DatabaseServer.FileExtensionsJobWorkbook.Union(new[] {".mpp"}))
				{
					var file = GetJobFileReferenceByExtension(extension);
					if (file.Exists)
					{
						using (var fileStream = file.OpenRead())
						{
							new StreamFile(fileStream, JobCode + extension).CopyTo(folder, true);
						}
					}
				}
			}
		}

		public override string ToString() => DbDataFile.DisplayPath;
	}
}
