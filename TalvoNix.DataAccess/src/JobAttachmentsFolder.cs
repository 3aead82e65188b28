/*
 * Represents one job's attachment folder and moves its files into a zip folder or into another job
 * folder of any storage kind. The local-disk form handles top-level files only. Its copy and zip
 * methods do nothing when the folder is missing.
 */
using System.IO;
using System.Linq;
using TalvoNix.UtilityServices;
using Xceed.FileSystem;

namespace TalvoNix.DataAccess
{
	public abstract class JobAttachmentsFolder
	{
		public abstract bool Exists { get; }
		public abstract bool AttachmentsExist { get; }
		public abstract void RemoveFolder();
		public abstract void CopyTo(JobAttachmentsFolder destination);
		public abstract void AddToZipFile(AbstractFolder folder);
		public abstract void CreateIfNotExists();
		public abstract FileReference GetFileAttachment(string fileName);
	}

	public class JobAttachmentsFolderLocalPath : JobAttachmentsFolder
	{
		private readonly string mLocalPath;

		public JobAttachmentsFolderLocalPath(string localPath)
		{
			mLocalPath = localPath;
		}
		
		public override bool Exists => !string.IsNullOrEmpty(mLocalPath) && Directory.Exists(mLocalPath);
		/// <summary>
		/// Subfolders count as attachments here, even though the copy and zip methods take only
		/// files.
		/// </summary>
		public override bool AttachmentsExist => Exists && Directory.GetFileSystemEntries(mLocalPath).Any();

		public override void AddToZipFile(AbstractFolder folder)
		{
			if (!Exists)
			{
				return;
			}
			// Directory.GetFiles is not recursive, so files in subfolders are not zipped. The true
			// argument overwrites entries of the same name.
			string[] fileNames = Directory.GetFiles(mLocalPath);
			foreach (string fileName in fileNames)
			{
				new DiskFile(fileName).CopyTo(folder, true);
			}
		}

		public override void CopyTo(JobAttachmentsFolder destination)
		{
			if (!Exists)
			{
				return;
			}
			foreach (string localFilePath in Directory.GetFiles(mLocalPath))
			{
				// Writing through the destination's file reference leaves it to each storage kind
				// to decide where the bytes go.
				using (Stream destStream = destination.GetFileAttachment(Path.GetFileName(localFilePath)).OpenWrite())
				using (FileStream srcStream = File.OpenRead(localFilePath))
				{
					srcStream.CopyTo(destStream);
				}
			}
		}

		public override void CreateIfNotExists()
		{
			Directory.CreateDirectory(mLocalPath);
		}

		public override FileReference GetFileAttachment(string fileName)
		{
			return new FileReferenceLocalPath(Path.Combine(mLocalPath, fileName));
		}

		public override void RemoveFolder()
		{
			DatabaseServer.RemoveDirectory(mLocalPath);
			
			// if the attachments local job folder IS empty, let's remove it (if it exists)
			string attachmentsFolder = Path.GetDirectoryName(mLocalPath);
			// For folders built by AttachmentsRootFolderLocalPath, the parent is the root or its
			// temp-databases folder. The emptiness check keeps the non-recursive Directory.Delete
			// from throwing.
			if (Directory.Exists(attachmentsFolder) && !Directory.GetFileSystemEntries(attachmentsFolder).Any())
			{
				Directory.Delete(attachmentsFolder);
			}
		}
	}
}
