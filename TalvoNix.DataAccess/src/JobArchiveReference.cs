/*
 * Points at a job archive through a pseudo path, which for disk storage is simply the file path.
 * On an Azure host, the static constructor tries to load an extension type by name. If it is
 * found, FromPsuedoPath lets it build the reference. A null from the extension, or having no
 * extension, falls back to this disk-based class, whose virtual members subclasses can replace.
 */
using System;
using System.IO;
using TalvoNix.Hosting;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.DataAccess
{
	public class JobArchiveReference
	{
		public static readonly string AzureArchiveRoot = "::" + CommonStrings.Tokens.BlobStorageContainers.ArchiveContainerName + "::";
		private static readonly JobArchiveReferenceExtensionsBase mExtensions;

		static JobArchiveReference()
		{
			if (HostingUtils.IsAzureHost)
			{
				Type extenderType =
					AssemblyHelper.LoadTypeFromAssembly("DataAccess.AzureExtensions", 
						"TalvoNix.DataAccess.IO.JobArchiveReferenceExtensionsAzure");
				if (extenderType != null)
				{
					mExtensions = Activator.CreateInstance(extenderType) as JobArchiveReferenceExtensionsBase;
				}
			}
		}

		internal JobArchiveReference(string pseudoPath)
		{
			PseudoPath = pseudoPath;
		}

		public static JobArchiveReference FromPsuedoPath(string pseudoPath)
		{
			if (string.IsNullOrEmpty(pseudoPath))
			{
				return null;
			}

			return mExtensions?.Create(pseudoPath) ?? new JobArchiveReference(pseudoPath);
		}

		public string PseudoPath { get; }

		public virtual bool Exists()
		{
			return File.Exists(PseudoPath);
		}

		public virtual void Delete()
		{
			DeleteLocalFile();
		}

		public virtual Stream OpenRead(bool forRandomAccess = true)
		{
			return File.OpenRead(PseudoPath);
		}

		public virtual System.IO.Stream OpenWrite()
		{
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(PseudoPath));
            // File.OpenWrite does not truncate, so the old file is deleted first. This keeps stale
            // trailing bytes out of a shorter new archive.
            DeleteLocalFile();
            return System.IO.File.OpenWrite(PseudoPath);
		}

		public override string ToString() => PseudoPath;

		private void DeleteLocalFile()
		{
			// Failures are only logged, so Delete and OpenWrite carry on. A missing file is not an
			// error for File.Delete.
			try
			{
				File.Delete(PseudoPath);
			}
			catch (Exception ex)
			{
				LogManager.Log(Level.Error, $"Delete failed for '{PseudoPath}'. Reason={ex}");
			}
		}

		public abstract class JobArchiveReferenceExtensionsBase
		{
			public abstract JobArchiveReference Create(string pseudoPath);
		}
	}
}
