/*
 * Abstracts a single file so callers can read, write, open, delete and copy it without knowing
 * where it is stored. FileReferenceLocalPath is the plain-disk form, and each of its members works
 * directly on one path.
 */
using System;
using System.Diagnostics;
using System.IO;
using TalvoNix.UtilityServices;

namespace TalvoNix.DataAccess
{
	public abstract class FileReference
	{
		public abstract bool Exists { get; }
		public abstract string FileName { get; }
		public abstract string PhysicalPath { get; }
		public abstract bool IsVirtual { get; }
		public abstract string DisplayPath { get; }
		public abstract DateTimeOffset Timestamp { get; }
		public abstract long FileSize { get; }
		
		public abstract Stream OpenRead();
		public abstract Stream OpenWrite();
		public abstract void Open();
		public abstract void Delete();
		
		/// <summary>
		/// Streams this file's content into whatever the destination's OpenWrite returns, so it
		/// works between any two implementations. Both streams are disposed afterwards.
		/// </summary>
		public virtual void CopyTo(FileReference dest)
		{
			using (var src = OpenRead())
			using (var destStream = dest.OpenWrite())
			{
				src.CopyTo(destStream);
			}
		}

		public override string ToString() => PhysicalPath;
	}

	public class FileReferenceLocalPath : FileReference
	{
		private readonly string mLocalFilePath;

		public FileReferenceLocalPath(string localPath)
		{
			mLocalFilePath = localPath;
		}
		
		public override bool Exists => File.Exists(mLocalFilePath);
		public override string FileName => Path.GetFileName(mLocalFilePath);
		public override string PhysicalPath => mLocalFilePath;
		public override bool IsVirtual => false;
		public override string DisplayPath => mLocalFilePath;
		public override long FileSize => new FileInfo(mLocalFilePath).Length;
		/// <summary>
		/// LastWriteTimeUtc gives a UTC DateTime, which converts to a DateTimeOffset with a zero
		/// offset.
		/// </summary>
		public override DateTimeOffset Timestamp => new FileInfo(mLocalFilePath).LastWriteTimeUtc;

		public override Stream OpenRead()
		{
			return File.OpenRead(mLocalFilePath);
		}

		public override Stream OpenWrite()
		{
			// Missing parent folders are created first. FileMode.Create truncates an existing
			// file, so no old bytes remain.
			Directory.CreateDirectory(Path.GetDirectoryName(mLocalFilePath));
			return File.Open(mLocalFilePath, FileMode.Create, FileAccess.Write, FileShare.None);
		}

		public override void Open()
		{
			Process.Start(new ProcessStartInfo(mLocalFilePath) { ErrorDialog = true });
		}

		public override void Delete()
		{
			if(File.Exists(mLocalFilePath))
			{
				File.Delete(mLocalFilePath);
			}
		}
	}
}
