// Stand-in for the Xceed Zip library (namespace Xceed.Zip): only the members TalvoNix.DataAccess
// calls. A ZipArchive is a folder whose files are the entries of a zip file; the reading and
// writing is handed on to System.IO.Compression.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xceed.FileSystem;
using Sys = System.IO.Compression;

namespace Xceed.Zip
{
	/// <summary>
	/// Holds the key the application sets before using the library. This stand-in checks nothing.
	/// </summary>
	public static class Licenser
	{
		public static string LicenseKey { get; set; }
	}

	/// <summary>
	/// A zip file seen as a folder. Without BeginUpdate each call opens and closes the zip file;
	/// between BeginUpdate and EndUpdate one open archive serves all calls and is written at EndUpdate.
	/// </summary>
	public class ZipArchive : AbstractFolder, IDisposable
	{
		private readonly AbstractFile mZipFile;
		private Stream mUpdateStream;
		private Sys.ZipArchive mUpdateArchive;

		public ZipArchive(AbstractFile zipFile)
		{
			mZipFile = zipFile ?? throw new ArgumentNullException(nameof(zipFile));
		}

		public AbstractFile ZipFile => mZipFile;
		public override string Name => string.Empty;
		public override bool Exists => mZipFile.Exists;

		public void BeginUpdate()
		{
			if (mUpdateArchive != null)
			{
				return;
			}
			mUpdateStream = OpenUpdateStream();
			mUpdateArchive = new Sys.ZipArchive(mUpdateStream, Sys.ZipArchiveMode.Update, true);
		}

		public void EndUpdate()
		{
			if (mUpdateArchive == null)
			{
				return;
			}
			mUpdateArchive.Dispose();
			mUpdateArchive = null;
			mUpdateStream.Dispose();
			mUpdateStream = null;
		}

		public void Dispose()
		{
			EndUpdate();
		}

		public override void Create()
		{
		}

		public override AbstractFolder GetFolder(string folderName)
		{
			return new ZippedFolder(this, NormalizeFolder(folderName));
		}

		public override AbstractFile GetFile(string fileName)
		{
			return new ZippedFile(this, Normalize(fileName));
		}

		public override IEnumerable<AbstractFile> GetFiles()
		{
			return GetFiles(string.Empty);
		}

		public override IEnumerable<AbstractFolder> GetFolders()
		{
			return GetFolders(string.Empty);
		}

		internal IEnumerable<AbstractFile> GetFiles(string prefix)
		{
			return Read(archive => archive.Entries
				.Select(e => e.FullName)
				.Where(n => n.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) && n.Length > prefix.Length && n.IndexOf('/', prefix.Length) < 0)
				.Select(n => (AbstractFile)new ZippedFile(this, n))
				.ToList());
		}

		internal IEnumerable<AbstractFolder> GetFolders(string prefix)
		{
			return Read(archive => archive.Entries
				.Select(e => e.FullName)
				.Where(n => n.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) && n.IndexOf('/', prefix.Length) > prefix.Length)
				.Select(n => n.Substring(0, n.IndexOf('/', prefix.Length) + 1))
				.Distinct(StringComparer.OrdinalIgnoreCase)
				.Select(p => (AbstractFolder)new ZippedFolder(this, p))
				.ToList());
		}

		internal bool EntryExists(string entryName)
		{
			return mZipFile.Exists && Read(archive => FindEntry(archive, entryName) != null);
		}

		internal bool FolderExists(string prefix)
		{
			return mZipFile.Exists && Read(archive => archive.Entries.Any(e => e.FullName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)));
		}

		internal Stream OpenEntryRead(string entryName)
		{
			if (mUpdateArchive != null)
			{
				Sys.ZipArchiveEntry entry = FindEntry(mUpdateArchive, entryName) ?? throw new FileNotFoundException("Entry not found in zip file.", entryName);
				return entry.Open();
			}

			Stream stream = mZipFile.OpenRead();
			var archive = new Sys.ZipArchive(stream, Sys.ZipArchiveMode.Read, false);
			Sys.ZipArchiveEntry found = FindEntry(archive, entryName);
			if (found == null)
			{
				archive.Dispose();
				throw new FileNotFoundException("Entry not found in zip file.", entryName);
			}
			return new OwningStream(found.Open(), archive);
		}

		/// <summary>
		/// The returned stream buffers what is written; the entry is stored when the stream is closed.
		/// </summary>
		internal Stream OpenEntryWrite(string entryName)
		{
			return new EntryWriteStream(this, entryName);
		}

		private void StoreEntry(string entryName, MemoryStream content)
		{
			bool ownUpdate = mUpdateArchive == null;
			if (ownUpdate)
			{
				BeginUpdate();
			}
			try
			{
				FindEntry(mUpdateArchive, entryName)?.Delete();
				Sys.ZipArchiveEntry entry = mUpdateArchive.CreateEntry(entryName, Sys.CompressionLevel.Optimal);
				using (Stream entryStream = entry.Open())
				{
					content.Position = 0;
					content.CopyTo(entryStream);
				}
			}
			finally
			{
				if (ownUpdate)
				{
					EndUpdate();
				}
			}
		}

		private T Read<T>(Func<Sys.ZipArchive, T> work)
		{
			if (mUpdateArchive != null)
			{
				return work(mUpdateArchive);
			}
			using (Stream stream = mZipFile.OpenRead())
			using (var archive = new Sys.ZipArchive(stream, Sys.ZipArchiveMode.Read, false))
			{
				return work(archive);
			}
		}

		private Stream OpenUpdateStream()
		{
			if (mZipFile is DiskFile diskFile)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(diskFile.FullName));
				return new FileStream(diskFile.FullName, FileMode.OpenOrCreate, FileAccess.ReadWrite);
			}
			if (mZipFile is StreamFile streamFile)
			{
				streamFile.Stream.Position = 0;
				return new NonClosingStream(streamFile.Stream);
			}
			throw new NotSupportedException("A zip file can only be updated on disk or in a stream.");
		}

		private static Sys.ZipArchiveEntry FindEntry(Sys.ZipArchive archive, string entryName)
		{
			return archive.Entries.FirstOrDefault(e => string.Equals(e.FullName, entryName, StringComparison.OrdinalIgnoreCase));
		}

		internal static string Normalize(string name)
		{
			return (name ?? string.Empty).Replace('\\', '/').TrimStart('/');
		}

		internal static string NormalizeFolder(string name)
		{
			string n = Normalize(name).TrimEnd('/');
			return n.Length == 0 ? string.Empty : n + "/";
		}

		private class EntryWriteStream : MemoryStream
		{
			private readonly ZipArchive mOwner;
			private readonly string mEntryName;
			private bool mStored;

			public EntryWriteStream(ZipArchive owner, string entryName)
			{
				mOwner = owner;
				mEntryName = entryName;
			}

			protected override void Dispose(bool disposing)
			{
				if (disposing && !mStored)
				{
					mStored = true;
					mOwner.StoreEntry(mEntryName, this);
				}
				base.Dispose(disposing);
			}
		}

		private class OwningStream : Stream
		{
			private readonly Stream mInner;
			private readonly IDisposable mOwner;

			public OwningStream(Stream inner, IDisposable owner)
			{
				mInner = inner;
				mOwner = owner;
			}

			public override bool CanRead => mInner.CanRead;
			public override bool CanSeek => mInner.CanSeek;
			public override bool CanWrite => false;
			public override long Length => mInner.Length;
			public override long Position { get => mInner.Position; set => mInner.Position = value; }
			public override void Flush() { }
			public override int Read(byte[] buffer, int offset, int count) => mInner.Read(buffer, offset, count);
			public override long Seek(long offset, SeekOrigin origin) => mInner.Seek(offset, origin);
			public override void SetLength(long value) => throw new NotSupportedException();
			public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

			protected override void Dispose(bool disposing)
			{
				if (disposing)
				{
					mInner.Dispose();
					mOwner.Dispose();
				}
				base.Dispose(disposing);
			}
		}
	}

	/// <summary>A folder inside a zip archive: the entries whose names start with its prefix.</summary>
	public class ZippedFolder : AbstractFolder
	{
		private readonly ZipArchive mArchive;
		private readonly string mPrefix;

		internal ZippedFolder(ZipArchive archive, string prefix)
		{
			mArchive = archive;
			mPrefix = prefix;
		}

		public override string Name => Path.GetFileName(mPrefix.TrimEnd('/'));
		public override bool Exists => mArchive.FolderExists(mPrefix);

		public override void Create()
		{
			// Folders in a zip file exist through the entries stored under them.
		}

		public override AbstractFolder GetFolder(string folderName)
		{
			return new ZippedFolder(mArchive, ZipArchive.NormalizeFolder(mPrefix + ZipArchive.Normalize(folderName)));
		}

		public override AbstractFile GetFile(string fileName)
		{
			return new ZippedFile(mArchive, mPrefix + ZipArchive.Normalize(fileName));
		}

		public override IEnumerable<AbstractFile> GetFiles()
		{
			return mArchive.GetFiles(mPrefix);
		}

		public override IEnumerable<AbstractFolder> GetFolders()
		{
			return mArchive.GetFolders(mPrefix);
		}
	}

	/// <summary>One entry of a zip archive.</summary>
	public class ZippedFile : AbstractFile
	{
		private readonly ZipArchive mArchive;
		private readonly string mEntryName;

		internal ZippedFile(ZipArchive archive, string entryName)
		{
			mArchive = archive;
			mEntryName = entryName;
		}

		public string FullName => mEntryName;
		public override string Name => Path.GetFileName(mEntryName);
		public override bool Exists => mArchive.EntryExists(mEntryName);

		public override Stream OpenRead()
		{
			return mArchive.OpenEntryRead(mEntryName);
		}

		public override Stream OpenWrite(bool overwrite)
		{
			if (!overwrite && Exists)
			{
				throw new IOException("The entry '" + mEntryName + "' already exists.");
			}
			return mArchive.OpenEntryWrite(mEntryName);
		}
	}
}
