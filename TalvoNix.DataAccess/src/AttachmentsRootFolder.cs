/*
 * Resolves the root folder that holds one attachment folder per job, and runs bulk operations over
 * every job in it. Create picks the implementation from the attachments path: an Azure storage
 * type loaded by name from a separate assembly, or the local-disk class here. Either one is built
 * with the path as its only constructor argument. The bulk methods list job codes through
 * GetJobFolders and hand each job to the JobAttachmentsFolder that GetJobAttachmentsFolder
 * returns.
 */
using System;
using System.IO;
using System.Linq;
using TalvoNix.UtilityServices.Configuration;
using Xceed.FileSystem;

namespace TalvoNix.DataAccess
{
	public abstract class AttachmentsRootFolder
	{
		public abstract bool Exists { get; }
		public abstract JobAttachmentsFolder GetJobAttachmentsFolder(string jobCode, bool isTempJob);
		protected abstract string[] GetJobFolders();

		/// <summary>
		/// Each job's files go into a subfolder of the zip folder named after its job code. Temp
		/// jobs are left out because isTempJob is passed as false.
		/// </summary>
		public void AddToZipFile(AbstractFolder folder)
		{
			foreach (string jobCode in GetJobFolders())
			{
				GetJobAttachmentsFolder(jobCode, false).AddToZipFile(folder.GetFolder(jobCode));
			}
		}

		/// <summary>
		/// Folders are matched by job code on both sides, so the destination may be a different
		/// storage kind.
		/// </summary>
		public void CopyTo(AttachmentsRootFolder destination)
		{
			foreach (string jobCode in GetJobFolders())
			{
				GetJobAttachmentsFolder(jobCode, false).CopyTo(destination.GetJobAttachmentsFolder(jobCode, false));
			}
		}
		
		public static AttachmentsRootFolder Create(string attachmentsPath)
		{
			return (AttachmentsRootFolder) Activator.CreateInstance(AppConfiguration.IsAzureBlobStorage(attachmentsPath) ?
				AssemblyHelper.LoadTypeFromAssembly("DataAccess.AzureExtensions", "TalvoNix.DataAccess.AttachmentsRootFolderAzureStorage") :
				typeof(AttachmentsRootFolderLocalPath), new object[] { attachmentsPath });
		}
	}

	public class AttachmentsRootFolderLocalPath : AttachmentsRootFolder
	{
		private readonly string mLocalPath;

		public AttachmentsRootFolderLocalPath(string localPath)
		{
			mLocalPath = localPath;
		}
		
		public override bool Exists => Directory.Exists(mLocalPath);

		public override JobAttachmentsFolder GetJobAttachmentsFolder(string jobCode, bool isTempJob)
		{
			if (!Exists)
			{
				// If AttachmentsPath doesnt exist, return some junk folder in the install path.
				// It doesnt matter since the folder doesnt exist.
				return new JobAttachmentsFolderLocalPath(Path.Combine(AppConfiguration.Instance.InstallPath,
					CommonStrings.Tokens.FoldersAndFiles.FolderNameAttachments));
			}
			
			if (isTempJob)
			{
				return new JobAttachmentsFolderLocalPath(Path.Combine(mLocalPath, DatabaseServer.FolderNameTempDatabases, jobCode));
			}
			
			return new JobAttachmentsFolderLocalPath(Path.Combine(mLocalPath, jobCode));
		}

		/// <summary>
		/// Returns bare folder names, which serve as job codes. The temp-databases folder is
		/// skipped without regard to case, and a missing root gives an empty array.
		/// </summary>
		protected override string[] GetJobFolders()
		{
			return Exists ? Directory.GetDirectories(mLocalPath).Where(subDir => 
				!Path.GetFileName(subDir).Equals(DatabaseServer.FolderNameTempDatabases, StringComparison.InvariantCultureIgnoreCase))
				.Select(subDir => Path.GetFileName(subDir)).ToArray() : new string[0];
		}
	}
}
