/*
 * Runs job archives through the disk: writing a job's data file and workbook, zipping them with a
 * properties table, unzipping under another code, validating archive files, removing job
 * directories, copying attachment folders and parsing the properties .dat layout. The paths come
 * from the TestDatabaseServer that TestEnvironment.Start sets up, so no SQL Server is involved.
 * Each instance has a random job code and temp folder, and Dispose removes both job directories
 * and the folder so tests do not see each other's files.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using TalvoNix.CommonStrings;
using TalvoNix.UtilityServices.Configuration;
using Xunit;

namespace TalvoNix.DataAccess.Tests
{
	public class JobArchiveTests : IDisposable
	{
		/// <summary>
		/// A random eight-character suffix keeps each test's job code apart; the unzip tests use
		/// this code plus "B" as their target.
		/// </summary>
		private readonly string mCode = "J" + Guid.NewGuid().ToString("N").Substring(0, 8);
		private readonly string mTempDir = Path.Combine(Path.GetTempPath(), "DataAccessTests" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// 5000 bytes of a fixed pattern, so a byte-for-byte compare after the round trip catches
		/// truncated or reordered data.
		/// </summary>
		private readonly byte[] mMdf = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray();
		/// <summary>
		/// A few bytes written as the job's .xlsx file, to check that files other than the data
		/// file travel with the archive.
		/// </summary>
		private readonly byte[] mWorkbook = { 80, 75, 9, 9 };

		public JobArchiveTests()
		{
			TestEnvironment.Start();
			Directory.CreateDirectory(mTempDir);
		}

		public void Dispose()
		{
			// Both codes are removed because the unzip tests create the "B" copy; false matches
			// the non-temp references the tests use.
			foreach (string code in new[] { mCode, mCode + "B" })
			{
				DatabaseServer.Instance.RemoveJobDirectory(code, false);
			}
			// The recursive delete also removes the archives and attachment folders written under
			// the temp folder.
			Directory.Delete(mTempDir, true);
		}

		/// <summary>
		/// Writes the data file and workbook at the paths the job's reference gives, then zips the
		/// folder as an MDF archive; appVersion and isTemplate are the properties the unzip and
		/// validation tests vary.
		/// </summary>
		private byte[] ZipJob(string appVersion, bool isTemplate)
		{
			JobDatabaseReference dbRef = DatabaseServer.Instance.GetJobDatabaseReference(mCode, false);
			// The folder is created first so the data file can be written into it for a fresh
			// code.
			Directory.CreateDirectory(Path.GetDirectoryName(dbRef.DbDataFile.PhysicalPath));
			using (Stream s = dbRef.DbDataFile.OpenWrite()) s.Write(mMdf, 0, mMdf.Length);
			using (Stream s = dbRef.GetJobFileReferenceByExtension(".xlsx").OpenWrite()) s.Write(mWorkbook, 0, mWorkbook.Length);

			// The values cover a string with line breaks, a bool, a string array and a null, each
			// checked again after unzipping.
			var properties = new Hashtable
			{
				{ "Code", mCode },
				{ "AppVersion", appVersion },
				{ "IsTemplate", isTemplate },
				{ "Notes", "line 1\r\nline 2" },
				{ "ProtectedColumnNames", new[] { "Cost", "Name" } },
				{ "Status", null },
			};
			// With a null destination path the archive comes back as bytes, and the three false
			// flags leave out attachments and timesheets and mark the job as not temporary.
			return DataAccessManager.ZipJobFolder(mCode, null, properties, JobArchiveType.MDF, false, false, false);
		}

		private string WriteArchive(byte[] bytes, string extension)
		{
			string path = Path.Combine(mTempDir, mCode + extension);
			File.WriteAllBytes(path, bytes);
			return path;
		}

		[Fact]
		public void JobArchive_ZipsAndUnzipsUnderANewCode()
		{
			byte[] archive = ZipJob(AppConfiguration.CurrentVersion, false);

			// The files go under the "B" code, while the archived properties are returned as
			// written.
			Hashtable properties = DataAccessManager.UnzipJobFolder(archive, mCode + "B", false, false);

			// Code keeps the original job's code, and the bool comes back as the text "False".
			Assert.Equal(mCode, properties["Code"]);
			Assert.Equal("False", properties["IsTemplate"]);
			Assert.Equal("line 1\r\nline 2", properties["Notes"]);
			Assert.Equal(new[] { "Cost", "Name" }, properties["ProtectedColumnNames"]);
			Assert.Null(properties["Status"]);
			// An archive made with the current version carries no too-new marker.
			Assert.False(properties.ContainsKey(DataAccessManager.JobVersionTooNewPropertyName));

			JobDatabaseReference copy = DatabaseServer.Instance.GetJobDatabaseReference(mCode + "B", false);
			Assert.Equal(mMdf, File.ReadAllBytes(copy.DbDataFile.PhysicalPath));
			Assert.Equal(mWorkbook, File.ReadAllBytes(copy.GetJobFileReferenceByExtension(".xlsx").PhysicalPath));
			// The unzip reports the new code's data file through HandleDbDataFileChanged, which
			// TestDatabaseServer records in ChangedDataFiles.
			Assert.Contains(mCode + "B", TestDatabaseServer.ChangedDataFiles);
		}

		[Fact]
		public void RemoveJobDirectory_OfATemplateVersionJob_KeepsTheOtherJobsDatabases()
		{
			JobDatabaseReference job = DatabaseServer.Instance.GetJobDatabaseReference(mCode, false);
			Directory.CreateDirectory(Path.GetDirectoryName(job.DbDataFile.PhysicalPath));
			using (Stream s = job.DbDataFile.OpenWrite()) s.Write(mMdf, 0, mMdf.Length);
			// The version's code is TemplateJobDataFileName followed by the job's code; removing
			// it must leave the plain job's data file in place.
			string versionCode = DatabaseServer.TemplateJobDataFileName + mCode;
			JobDatabaseReference version = DatabaseServer.Instance.GetJobDatabaseReference(versionCode, false);
			using (Stream s = version.DbDataFile.OpenWrite()) s.Write(mMdf, 0, mMdf.Length);

			DatabaseServer.Instance.RemoveJobDirectory(versionCode, false);

			Assert.False(version.DbDataFile.Exists);
			Assert.True(job.DbDataFile.Exists);
		}

		[Fact]
		public void AttachmentsRootFolder_CopiesEachJobFolderToTheOtherRoot()
		{
			string source = Path.Combine(mTempDir, "From");
			string destination = Path.Combine(mTempDir, "To");
			Directory.CreateDirectory(Path.Combine(source, mCode));
			Directory.CreateDirectory(destination);
			File.WriteAllBytes(Path.Combine(source, mCode, "a.txt"), mWorkbook);

			// Each job folder under the source root is copied to the destination root, and the
			// source copy stays.
			AttachmentsRootFolder.Create(source).CopyTo(AttachmentsRootFolder.Create(destination));

			Assert.Equal(mWorkbook, File.ReadAllBytes(Path.Combine(destination, mCode, "a.txt")));
			Assert.Equal(mWorkbook, File.ReadAllBytes(Path.Combine(source, mCode, "a.txt")));
		}

		[Fact]
		public void JobArchive_FromNewerVersion_IsNotUnpacked()
		{
			byte[] archive = ZipJob("999.0.0.0", false);

			Hashtable properties = DataAccessManager.UnzipJobFolder(archive, mCode + "B", false, false);

			// Only the marker comes back; no data file is written for the new code.
			Assert.True(properties.ContainsKey(DataAccessManager.JobVersionTooNewPropertyName));
			Assert.False(DatabaseServer.Instance.GetJobDatabaseReference(mCode + "B", false).DbDataFile.Exists);
		}

		[Fact]
		public void ZipFileFormatChecker_TellsAJobArchiveFromOtherFiles()
		{
			// A null result means no error: the archive validates as a job but fails where a
			// template or library is expected, with ZipFormatInvalid naming the expected kind.
			string jobArchive = WriteArchive(ZipJob(AppConfiguration.CurrentVersion, false), Tokens.FoldersAndFiles.FileExtensionJobArchive);
			Assert.Null(DataAccessManager.ValidateArchive(jobArchive, false, false, false));

			string asTemplate = string.Format(CoreContent.ZipFormatInvalid, jobArchive, Tokens.Components.ProductNameEstimate, CoreContent.ZipFormatTemplate);
			Assert.Equal(asTemplate, DataAccessManager.ValidateArchive(jobArchive, false, true, false));
			string asLibrary = string.Format(CoreContent.ZipFormatInvalid, jobArchive, Tokens.Components.ProductNameEstimate, CoreContent.ZipFormatLibrary);
			Assert.Equal(asLibrary, DataAccessManager.ValidateArchive(jobArchive, true, false, false));

			// Eight bytes that form no zip archive give the unexpected-error message; only its
			// fixed text before the first {0} is compared.
			string notAZip = WriteArchive(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, ".bin" + Tokens.FoldersAndFiles.FileExtensionJobArchive);
			string message = DataAccessManager.ValidateArchive(notAZip, false, false, false);
			string format = CoreContent.ZipFormatUnexpectedError;
			Assert.NotNull(message);
			Assert.StartsWith(format.Substring(0, format.IndexOf("{0}", StringComparison.Ordinal)), message);
		}

		[Fact]
		public void ZipFileFormatChecker_ReadsTemplateArchives()
		{
			// An archive zipped with IsTemplate true validates only when a template is expected.
			string templateArchive = WriteArchive(ZipJob(AppConfiguration.CurrentVersion, true), Tokens.FoldersAndFiles.FileExtensionTemplateJobArchive);
			Assert.Null(DataAccessManager.ValidateArchive(templateArchive, false, true, false));
			Assert.NotNull(DataAccessManager.ValidateArchive(templateArchive, false, false, false));
		}

		[Fact]
		public void JobPropertiesFile_Layout()
		{
			// Each property is a name line, value lines and the _@PROPEND@_ marker; several value
			// lines join with CRLF, as "A" and "B" become "A\r\nB".
			string dat = Path.Combine(mTempDir, "J.dat");
			File.WriteAllText(dat, string.Join("\r\n", new[]
			{
				"Code", "A", "B", "_@PROPEND@_",
				"Names", "string[]=x|y", "_@PROPEND@_",
				"NoNames", "string[]=", "_@PROPEND@_",
				"Bytes", "byte[]=AQI=", "_@PROPEND@_",
				"BadBytes", "byte[]=***", "_@PROPEND@_",
				"Empty", "_@PROPEND@_",
				"", "Ignored", "1", "_@PROPEND@_",
			}));

			// string[]= splits on | and gives null when empty, byte[]= is decoded into bytes or
			// null when bad, a name without values is kept with null, and a block with an empty
			// name is skipped.
			Hashtable properties = ZipFileFormatChecker.GetJobPropertiesFromDatFile(dat);
			Assert.Equal("A\r\nB", properties["Code"]);
			Assert.Equal(new[] { "x", "y" }, properties["Names"]);
			Assert.Null(properties["NoNames"]);
			Assert.Equal(new byte[] { 1, 2 }, properties["Bytes"]);
			Assert.Null(properties["BadBytes"]);
			Assert.True(properties.ContainsKey("Empty"));
			Assert.Null(properties["Empty"]);
			Assert.False(properties.ContainsKey("Ignored"));

			// The same name twice in one file makes the read throw ArgumentException.
			File.WriteAllText(dat, "Code\r\nA\r\n_@PROPEND@_\r\nCode\r\nB\r\n_@PROPEND@_\r\n");
			Assert.Throws<ArgumentException>(() => ZipFileFormatChecker.GetJobPropertiesFromDatFile(dat));
		}
	}
}
