// Stand-in for the Xceed FileSystem library (namespace Xceed.FileSystem): only the members
// TalvoNix.DataAccess calls. Files and folders on disk, files over a stream, and name filters.
// Zip archives are in Zip.cs and hand their work on to System.IO.Compression.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Xceed.FileSystem
{
	public abstract class FileSystemItem
	{
		public abstract string Name { get; }
		public abstract bool Exists { get; }
	}

	public abstract class AbstractFile : FileSystemItem
	{
		public abstract Stream OpenRead();

		/// <summary>Opens the file for writing, creating it (and its parents) when missing.</summary>
		public abstract Stream OpenWrite(bool overwrite);

		/// <summary>Copies this file into <paramref name="destinationFolder"/> under the same name.</summary>
		public AbstractFile CopyTo(AbstractFolder destinationFolder, bool replaceExistingFiles)
		{
			AbstractFile target = destinationFolder.GetFile(Name);
			if (target.Exists && !replaceExistingFiles)
			{
				throw new IOException("The file '" + Name + "' already exists in the destination folder.");
			}
			using (Stream source = OpenRead())
			using (Stream destination = target.OpenWrite(true))
			{
				source.CopyTo(destination);
			}
			return target;
		}
	}

	public abstract class AbstractFolder : FileSystemItem
	{
		public abstract AbstractFolder GetFolder(string folderName);
		public abstract AbstractFile GetFile(string fileName);
		public abstract void Create();

		/// <summary>Files directly in this folder.</summary>
		public abstract IEnumerable<AbstractFile> GetFiles();

		/// <summary>Folders directly in this folder.</summary>
		public abstract IEnumerable<AbstractFolder> GetFolders();

		/// <summary>
		/// Copies the files of this folder (with <paramref name="recursive"/>, of its subfolders too,
		/// keeping their relative place) whose names pass every filter into <paramref name="destinationFolder"/>.
		/// </summary>
		public void CopyFilesTo(AbstractFolder destinationFolder, bool recursive, bool replaceExistingFiles, params object[] filters)
		{
			if (!destinationFolder.Exists)
			{
				destinationFolder.Create();
			}
			foreach (AbstractFile file in GetFiles())
			{
				if (Filter.IsMatch(file, filters))
				{
					file.CopyTo(destinationFolder, replaceExistingFiles);
				}
			}
			if (recursive)
			{
				foreach (AbstractFolder folder in GetFolders())
				{
					folder.CopyFilesTo(destinationFolder.GetFolder(folder.Name), true, replaceExistingFiles, filters);
				}
			}
		}
	}

	public class DiskFile : AbstractFile
	{
		public DiskFile(string fullName)
		{
			FullName = fullName;
		}

		public string FullName { get; }
		public override string Name => Path.GetFileName(FullName);
		public override bool Exists => File.Exists(FullName);

		public override Stream OpenRead()
		{
			return File.OpenRead(FullName);
		}

		public override Stream OpenWrite(bool overwrite)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(FullName));
			return new FileStream(FullName, overwrite ? FileMode.Create : FileMode.CreateNew, FileAccess.Write);
		}
	}

	public class DiskFolder : AbstractFolder
	{
		public DiskFolder(string fullName)
		{
			FullName = fullName;
		}

		public string FullName { get; }
		public override string Name => Path.GetFileName(FullName.TrimEnd('\\', '/'));
		public override bool Exists => Directory.Exists(FullName);

		public override void Create()
		{
			Directory.CreateDirectory(FullName);
		}

		public override AbstractFolder GetFolder(string folderName)
		{
			return new DiskFolder(Path.Combine(FullName, folderName));
		}

		public override AbstractFile GetFile(string fileName)
		{
			return new DiskFile(Path.Combine(FullName, fileName));
		}

		public override IEnumerable<AbstractFile> GetFiles()
		{
			return Exists ? Directory.GetFiles(FullName).Select(f => (AbstractFile)new DiskFile(f)) : Enumerable.Empty<AbstractFile>();
		}

		public override IEnumerable<AbstractFolder> GetFolders()
		{
			return Exists ? Directory.GetDirectories(FullName).Select(d => (AbstractFolder)new DiskFolder(d)) : Enumerable.Empty<AbstractFolder>();
		}
	}

	/// <summary>
	/// A file whose content is a stream the caller owns. Reading hands out the stream itself
	/// (from its start when it can seek); it is not closed here.
	/// </summary>
	public class StreamFile : AbstractFile
	{
		private readonly Stream mStream;
		private readonly string mName;

		public StreamFile(Stream stream) : this(stream, string.Empty)
		{
		}

		public StreamFile(Stream stream, string name)
		{
			mStream = stream ?? throw new ArgumentNullException(nameof(stream));
			mName = name;
		}

		public Stream Stream => mStream;
		public override string Name => mName;
		public override bool Exists => true;

		public override Stream OpenRead()
		{
			if (mStream.CanSeek)
			{
				mStream.Position = 0;
			}
			return new NonClosingStream(mStream);
		}

		public override Stream OpenWrite(bool overwrite)
		{
			if (overwrite && mStream.CanSeek)
			{
				mStream.SetLength(0);
			}
			return new NonClosingStream(mStream);
		}
	}

	/// <summary>Base of the name filters handed to CopyFilesTo.</summary>
	public abstract class Filter
	{
		public abstract bool IsItemMatch(FileSystemItem item);

		internal static bool IsMatch(FileSystemItem item, object[] filters)
		{
			if (filters == null)
			{
				return true;
			}
			foreach (object filter in filters)
			{
				if (filter is Filter f && !f.IsItemMatch(item))
				{
					return false;
				}
				if (filter is string pattern && !new NameFilter(pattern).IsItemMatch(item))
				{
					return false;
				}
			}
			return true;
		}
	}

	/// <summary>Matches item names against a wildcard mask ('*' and '?'), ignoring case.</summary>
	public class NameFilter : Filter
	{
		private readonly Regex mRegex;

		public NameFilter(string mask)
		{
			Mask = mask;
			mRegex = new Regex("^" + Regex.Escape(mask ?? string.Empty).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase);
		}

		public string Mask { get; }

		public override bool IsItemMatch(FileSystemItem item)
		{
			return mRegex.IsMatch(item.Name ?? string.Empty);
		}
	}

	/// <summary>Matches when any of its filters matches.</summary>
	public class OrFilter : Filter
	{
		private readonly Filter[] mFilters;

		public OrFilter(params Filter[] filters)
		{
			mFilters = filters ?? new Filter[0];
		}

		public override bool IsItemMatch(FileSystemItem item)
		{
			return mFilters.Any(f => f.IsItemMatch(item));
		}
	}

	/// <summary>Passes all calls on to an inner stream but leaves it open on Dispose.</summary>
	internal class NonClosingStream : Stream
	{
		private readonly Stream mInner;

		public NonClosingStream(Stream inner)
		{
			mInner = inner;
		}

		public override bool CanRead => mInner.CanRead;
		public override bool CanSeek => mInner.CanSeek;
		public override bool CanWrite => mInner.CanWrite;
		public override long Length => mInner.Length;
		public override long Position { get => mInner.Position; set => mInner.Position = value; }
		public override void Flush() => mInner.Flush();
		public override int Read(byte[] buffer, int offset, int count) => mInner.Read(buffer, offset, count);
		public override long Seek(long offset, SeekOrigin origin) => mInner.Seek(offset, origin);
		public override void SetLength(long value) => mInner.SetLength(value);
		public override void Write(byte[] buffer, int offset, int count) => mInner.Write(buffer, offset, count);

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				mInner.Flush();
			}
			base.Dispose(disposing);
		}
	}
}
