/*
 * Creates a uniquely named scratch folder under the install path's temp folder and hands out new
 * empty files in it. On Dispose it deletes the folder when asked to, then raises OnDispose.
 */
using System;
using System.IO;
using TalvoNix.CommonStrings;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.DataAccess
{
	public class TempStorage : IDisposable
	{
		readonly bool mDeleteAfter;
		string mTempFolderPath;

		public event EventHandler<EventArgs> OnDispose;

		public TempStorage() : this(true)
		{
		}

		public TempStorage(bool deleteAfter)
		{
			mDeleteAfter = deleteAfter;
			// A new Guid per instance keeps instances from sharing a folder; the trailing
			// backslash lets file names be appended directly.
			mTempFolderPath = String.Format("{0}{1}\\{2}\\", AppConfiguration.Instance.InstallPath, Tokens.FoldersAndFiles.FolderNameTemp, Guid.NewGuid());
			Directory.CreateDirectory(GetTempPath());
		}

		public string GetTempFileName()
		{
			var fileName = String.Format("{0}{1}{2}", GetTempPath(), Guid.NewGuid(), Tokens.FoldersAndFiles.FileExtensionTemp);
			// Creating and at once closing the file leaves an empty file on disk, so the returned
			// name already exists.
			using ( File.Create(fileName) )
			{
			}
			return fileName;
		}

		public string GetTempPath()
		{
			return mTempFolderPath;
		}

		public void DeleteTemp()
		{
			try
			{
				Directory.Delete(GetTempPath(), true);
			}
			catch (Exception ex)
			{
				// Delete failures are logged rather than thrown, so Dispose still goes on to raise
				// OnDispose.
				LogManager.Log(ex);
			}
		}

		#region IDisposable Members

		public void Dispose()
		{
			if (mDeleteAfter)
				DeleteTemp();
			if ( OnDispose != null )
				OnDispose(this, EventArgs.Empty);
		}

		#endregion
	}
}
