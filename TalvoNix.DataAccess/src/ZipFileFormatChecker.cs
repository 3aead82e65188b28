using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Win32;
using TalvoNix.CommonStrings;
using TalvoNix.UtilityServices.Configuration;
using Xceed.FileSystem;
using Xceed.Zip;

namespace TalvoNix.DataAccess
{
	/// <summary>
	/// Responsible for all validation of ZIP files related to jobs, containing extra File Format logic.
	/// </summary>
	public sealed class ZipFileFormatChecker
	{		
		/// <summary>
		/// Standard delegate for interacting with user, to ask if it's okay to store SQL2000 archives in 2005.
		/// </summary>
		public delegate bool IsRestoreAllowedEventHandler(string message);
		
		/// <summary>
		/// Event for asking user for permission to restore/store SQL2000 archives to/from SQL2005.
		/// </summary>
		public static event IsRestoreAllowedEventHandler IsSql2000RestoreAllowed;
		
		/// <summary>
		/// Registry value name, indicating whether user should be shown a message before allowing a restore of
		/// a SQL2000 file to a SQL2005.
		/// </summary>
		private const string WarnWhenRestoreSQL2000RegistryName = "WarnWhenRestoreSQL2000";
		
		/// <summary>
		/// Static initialization of <see cref="ZipFileFormatChecker"/> class.
		/// </summary>
		static ZipFileFormatChecker()
		{
			// Runs once, before this class first touches an Xceed Zip type.
			Xceed.Zip.Licenser.LicenseKey = "YOUR-XCEED-ZIP-LICENSE-KEY";
		}
		
		/// <summary>
		/// Opens an <paramref name="archive"/> file and checks if it contains necessary components to be a
		/// valid ZIP file of its intended purpose, where the expected purpose is indicated by
		/// <paramref name="isLibraryArchive"/> and <paramref name="isTemplateArchive"/>.
		/// </summary>
		/// <param name="archive">Archive file to be inspected.</param>
		/// <param name="isLibraryArchive">Value indicating whether file is supposed to be Library archive.</param>
		/// <param name="isTemplateArchive">Value indicating whether file is supposed to be Template job archive.</param>
		/// <param name="checkSqlVersion"><b>True</b> if should verify the version of SQL Server associated to archive
		/// as well, <b>false</b> if not.</param>
		/// <returns>An error message describing the error, if validation fails; otherwise, <b>null</b>.</returns>
		public static string ValidateZipFile(JobArchiveReference archive, bool isLibraryArchive, bool isTemplateArchive, bool checkSqlVersion)
		{
			// Any exception, including one from a malformed manifest, is logged and returned as an
			// error message, so callers get a string rather than a throw.
			try
			{
				using (TempStorage tempStorage = new TempStorage())
				{
					// A fresh GUID folder for each call keeps marker files from other validations
					// out of the File.Exists probes.
					String tempDir = String.Format("{0}{1}", tempStorage.GetTempPath(), Guid.NewGuid());

					DiskFolder tempFolder = new DiskFolder(tempDir);

					using (System.IO.Stream archiveStream = archive.OpenRead(/* disposeStream */ false))
					{
						ZipArchive zipArchive = new ZipArchive(new StreamFile(archiveStream));
						// Only the manifests and version markers are extracted. Every marker
						// probed in ValidateArchiveDatabaseVersion must also be listed here, or an
						// archive carrying it is read as V2000.
						OrFilter orFilter = new OrFilter(new List<NameFilter> {
								new NameFilter("*.dat"), new NameFilter("_SQL2005.txt"), new NameFilter("_SQL2008.txt"),
								new NameFilter("_SQL2008R2.txt"), new NameFilter("_SQL2012.txt"), new NameFilter("_SQL2014.txt"),
								new NameFilter("_SQL2016.txt"), new NameFilter("_SQL2017.txt"), new NameFilter("_SQL2019.txt"),
								new NameFilter("_SQL2022.txt"), new NameFilter("_SQL2025.txt"), new NameFilter("_SQL20XX.txt")
							}.ToArray());

						//extract the temp files we need
						zipArchive.CopyFilesTo(tempFolder, /* verboseMode */ true, true, new object[] { orFilter });

						string extension = System.IO.Path.GetExtension(archive.PseudoPath);
						var jobProps = GetTempJobProps(tempDir);
						var isTemplateJob = GetBooleanJobPropertyValue(jobProps, "IsTemplate");
						var isJobTrackingActive = GetBooleanJobPropertyValue(jobProps, "IsJobTrackingActive");
						var isOriginalBudgetEstablished = GetBooleanJobPropertyValue(jobProps, "IsOriginalBudgetEstablished");
						var jobCode = jobProps["Code"] as string;

						// Cloud deployments refuse archives with job tracking active or an
						// original budget established. These checks run before the type checks, so
						// their messages take precedence.
						if (AppConfiguration.Instance.IsCloudDeployment && isJobTrackingActive)
						{
							return string.Format(CoreContent.ZipFormatJobTrackingUnavailableCloud, jobCode);
						}

						if (AppConfiguration.Instance.IsCloudDeployment && isOriginalBudgetEstablished)
						{
							return string.Format(CoreContent.ZipFormatActiveBudgetUnavailableCloud, jobCode);
						}

						bool isZipJobExt = string.Compare(extension, Tokens.FoldersAndFiles.FileExtensionJobArchive, true) == 0;
						bool isZipTemplateExt = string.Compare(extension, Tokens.FoldersAndFiles.FileExtensionTemplateJobArchive, true) == 0;
						bool isCloudZipJobExt = string.Compare(extension, Tokens.FoldersAndFiles.FileExtensionCloudJobArchive, true) == 0;
						bool isCloudZipLibraryExt = string.Compare(extension, Tokens.FoldersAndFiles.FileExtensionCloudLibraryArchive, true) == 0;
						bool isCloudZipTemplateExt = string.Compare(extension, Tokens.FoldersAndFiles.FileExtensionCloudTemplateJobArchive, true) == 0;

						// Rejects the archive when the library manifest's presence differs from
						// isLibraryArchive, when a job extension is requested as a template or a
						// template extension as a job, when the manifest's IsTemplate differs from
						// isTemplateArchive, or when a cloud job or template extension is opened
						// outside a cloud deployment.
						if ((isLibraryArchive != File.Exists(string.Format(@"{0}\{1}.dat", tempDir, DatabaseServer.LibraryDatabaseName)))
							||
							((isZipJobExt || isCloudZipJobExt) && isTemplateArchive)
							|| ((isZipTemplateExt || isCloudZipTemplateExt) && !isTemplateArchive)
							|| (isTemplateArchive != isTemplateJob)
							|| ((!AppConfiguration.Instance.IsCloudDeployment) && (isCloudZipJobExt || isCloudZipTemplateExt)))
						{
							// The message names the expected kind: library takes precedence over
							// template, then job.
							return string.Format(
									CoreContent.ZipFormatInvalid,
									archive.PseudoPath,
									Tokens.Components.ProductNameEstimate,
									(isLibraryArchive) ? CoreContent.ZipFormatLibrary : ((isTemplateArchive) ? CoreContent.ZipFormatTemplate : CoreContent.ZipFormatJob)
								);
						}

						//This will prevent it from being sent up to cloud server. There are safeguards on the cloud eend as well, anyways so this is probably redundant.
						if (!zipArchive.GetFile("Data.bacpac").Exists && AppConfiguration.Instance.IsCloudDeployment)
						{
							return string.Format(CoreContent.ZipFormatBacpacArchiveRequired, jobCode, Tokens.Components.ProductNameEstimate);
						}
						
						// Archives holding Data.sql or Data.bacpac skip the version check, and so
						// do all archives when checkSqlVersion is false.
						if (checkSqlVersion)
						{
							if (!zipArchive.GetFile("Data.sql").Exists && !zipArchive.GetFile("Data.bacpac").Exists)
							{
								return ValidateArchiveDatabaseVersion(tempDir);
							}
						}

					}
				}
			}
			catch (Exception excep)
			{
				LogManager.Log(excep);
				return string.Format(CoreContent.ZipFormatUnexpectedError, excep.Message);
			}

			// Null means the archive passed.
			return null;
		}

		#region File Format Checker Methods

		/// <summary>
		/// Scans a specific directory to ensure there is exactly 1 XML file in the directory,
		/// and if so grabs it's properties and returns the hashtable of properties, otherwise returns null.
		/// </summary>
		/// <param name="tempDir">Directory to scan for property manifest XML file.</param>
		/// <returns>If there is exactly one XML file in given <paramref name="tempDir"/> directory,
		/// returns the parsed unique properties of job; otherwise, returns <b>null</b>.</returns>
		private static Hashtable GetTempJobProps(string tempDir)
		{
			// More than one manifest, or a manifest holding no properties, yields null instead of
			// a table.
			String[] files = Directory.GetFiles(tempDir, "*.dat");

			if (files.Length > 1)
			{
				return null;
			}

			Hashtable results = GetJobPropertiesFromDatFile(files[0]);

			if (results == null || results.Count == 0)
				return null;

			return results;
		}

		/// <summary>
		/// Gets the value of a boolean property from collection of properties.  If it's null or empty the value
		/// returned will be <b>false</b>.
		/// </summary>
		/// <param name="jobProps">Property collection to search for boolean property.</param>
		/// <param name="propertyName">Property entry value corresponding to <paramref name="propertyName"/>.</param>
		/// <returns>The boolean equivalent of corresponding entry value for property name <paramref name="propertyName"/>
		/// from collection <paramref name="jobProps"/>.</returns>
		private static bool GetBooleanJobPropertyValue(Hashtable jobProps, string propertyName)
		{
			if (jobProps == null)
				return false;

			bool boolVal;

			// Values are stored as strings. A missing key, a null or array value, or text that
			// bool.TryParse rejects all read as false; "True" and "false" parse regardless of
			// case.
			if (jobProps.ContainsKey(propertyName) && bool.TryParse(jobProps[propertyName] as string, out boolVal))
				return boolVal;

			return false;
		}

		/// <summary>
		/// Reads the StreamReader until it finds a property, or reaches file end.  Expects string, arrays, and byte arrays.
		/// </summary>
		/// <param name="dat">Property-manifest XML file path to scan for properties.</param>
		/// <returns>The found properties of job.</returns>
		public static Hashtable GetJobPropertiesFromDatFile(string dat)
		{
			// The layout is a name line, then value lines, then a "_@PROPEND@_" line. For "Code",
			// "A", "B", "_@PROPEND@_", Code becomes "A\r\nB". A blank name line or end of file
			// stops reading, and a value with no lines before the terminator is null. A repeated
			// name throws from Hashtable.Add.
			Hashtable properties = new Hashtable();

			using (StreamReader sr = new StreamReader(dat, Encoding.UTF8, true))
			{
				string propName = sr.ReadLine();

				while (propName != null && 0 < propName.Trim().Length)
				{
					//read value
					//look for prop-end
					String propValString = null;
					String line = sr.ReadLine();

					//Read the entire value, across lines if necessary
					while (line != null && line != "_@PROPEND@_")
					{
						if (propValString == null)
						{
							propValString = line;
						}
						else
						{
							propValString += "\r\n" + line;
						}
						line = sr.ReadLine();
					}

					object propVal = propValString;

					if (propValString != null)
					{
						try
						{
							// "string[]=a|b" becomes {"a", "b"}, while "string[]=" alone becomes
							// null.
							if (propValString.StartsWith("string[]="))
							{
								propVal = null;
								String arrString = propValString.Substring("string[]=".Length);
								if (!string.Empty.Equals(arrString))
								{
									propVal = arrString.Split('|');
								}
							}
							if (propValString.StartsWith("byte[]="))
							{
								propVal = null;
								String arrString = propValString.Substring("byte[]=".Length);
								if (!string.Empty.Equals(arrString))
								{
									// Bad Base64 is logged and leaves the value null, since
									// propVal was cleared first.
									propVal = Convert.FromBase64String(arrString);
								}
							}
						}
						catch (Exception ex)
						{
							LogManager.Log(ex);
						}
					}

					properties.Add(propName, propVal);

					propName = sr.ReadLine();
				}
			}

			return properties;
		}

		/// <summary>
		/// Determines the SQL version of the files in a temp dir
		/// Reading the text file created when the job was exported, and compare it to the SQL Version of the SQL server
		/// Returns null if everything is good and is not too old, returns an error string otherwise
		/// </summary>
		/// <param name="tempPath">Path of archive in temporary directory.</param>
		/// <returns>Error string, if job archive validation failed; otherwise, <b>null</b>.</returns>
		private static string ValidateArchiveDatabaseVersion(string tempPath)
		{
			string msg = null;

			MSSqlServerVersion archiveVersion;

			// Markers are probed newest first, so an archive carrying several is rated by the
			// newest one. _SQL20XX.txt means Unknown, and no marker at all means V2000.
			if (File.Exists(Path.Combine(tempPath, "_SQL2025.txt")))
			{
				archiveVersion = MSSqlServerVersion.V2025;
			}
			else if (File.Exists(Path.Combine(tempPath, "_SQL2022.txt")))
			{
				archiveVersion = MSSqlServerVersion.V2022;
			}
			else if (File.Exists(Path.Combine(tempPath, "_SQL2019.txt")))
			{
				archiveVersion = MSSqlServerVersion.V2019;
			}
			else if (File.Exists(Path.Combine(tempPath, "_SQL2017.txt")))
			{
				archiveVersion = MSSqlServerVersion.V2017;
			}
			else if (File.Exists(Path.Combine(tempPath, "_SQL2016.txt")))
			{
				archiveVersion = MSSqlServerVersion.V2016;
			}
			else if (File.Exists(Path.Combine(tempPath, "_SQL2014.txt")))
			{
				archiveVersion = MSSqlServerVersion.V2014;
			}
			else if (File.Exists(Path.Combine(tempPath, "_SQL2012.txt")))
			{
				archiveVersion = MSSqlServerVersion.V2012;
			}
			else if (File.Exists(Path.Combine(tempPath, "_SQL2008R2.txt")))
			{
				archiveVersion = MSSqlServerVersion.V2008R2;
			}
			else if (File.Exists(Path.Combine(tempPath, "_SQL2008.txt")))
			{
				archiveVersion = MSSqlServerVersion.V2008;
			}
			else if (File.Exists(Path.Combine(tempPath, "_SQL2005.txt")))
			{
				archiveVersion = MSSqlServerVersion.V2005;
			}
			else if (File.Exists(Path.Combine(tempPath, "_SQL20XX.txt")))
			{
				archiveVersion = MSSqlServerVersion.Unknown;
			}
			else
			{
				archiveVersion = MSSqlServerVersion.V2000;
			}

			// The server version comes back through RequestDatabaseWork, which names
			// GetSqlServerVersionInternal by string. Renaming that method breaks this call without
			// a compile error.
			MSSqlServerVersion serverVersion = (MSSqlServerVersion) DataAccessManager.RequestDatabaseWork(typeof(ZipFileFormatChecker), "GetSqlServerVersionInternal");

			// Enum values rise with each release (V2017 = 140, V2019 = 150), so a V2019 archive on
			// a V2017 server is refused as too new. An Unknown server skips that check, and an
			// Unknown archive (value 0) never counts as newer. A V2000 archive is refused on V2012
			// or later. Any other known archive older than the server goes to the
			// IsSql2000RestoreAllowed handler, but only when a handler is subscribed and the
			// registry warning is enabled.
			if (archiveVersion > serverVersion && serverVersion != MSSqlServerVersion.Unknown)
			{
				// Archive is newer than server, not allowed.
				msg = string.Format(CoreContent.ZipFormatDatabaseTooNew, DatabaseServer.GetSqlServerProduct(archiveVersion), DatabaseServer.GetSqlServerProduct(serverVersion));
			}
			else if (archiveVersion == MSSqlServerVersion.V2000 && serverVersion >= MSSqlServerVersion.V2012)
			{
				// The server is too old
				msg = string.Format(CoreContent.ZipFormatDatabaseTooOld, DatabaseServer.GetSqlServerProduct(archiveVersion),
					DatabaseServer.GetSqlServerProduct(serverVersion));
			}
			else if (archiveVersion < serverVersion
				&& archiveVersion != MSSqlServerVersion.Unknown
				&& IsSql2000RestoreAllowed != null
				&& WarnWhenRestoreSql2000ToSql2005
				&& !IsSql2000RestoreAllowed(string.Format(CoreContent.ZipFormatDatabaseOldVersion, archiveVersion, serverVersion)))
			{
				// The handler declined, so the restore is reported as cancelled.
				msg = CoreContent.OperationCancelled;
			}

			return msg;
		}

		/// <summary>
		/// Gets whether applications should warn users about restoring a SQL2000 database to a different version of
		/// Microsoft SQL Server (assuming 2005), based on registry setting.
		/// </summary>
		/// <value><b>True</b> if application should warn user, before allowing them to restore a SQL2000
		/// database to a newer version (assuming SQL2005); otherwise, <b>false</b>.</value>
		private static bool WarnWhenRestoreSql2000ToSql2005
		{
			get
			{
				try
				{
					// The setting is read again on every evaluation. Only a value that parses as
					// an integer above zero enables the warning: "1" does, "0" or "yes" do not.
					// Any registry failure reads as disabled.
					using (RegistryKey subkey = Registry.LocalMachine.OpenSubKey(Tokens.Registry.SubKeyFramework))
					{
						string sval = ConfigUtils.ConvertToString(subkey?.GetValue(WarnWhenRestoreSQL2000RegistryName)).Trim();

						int ival;
						if (!string.IsNullOrWhiteSpace(sval) && int.TryParse(sval, out ival))
						{
							return (ival > 0);
						}
					}
				}
				catch
				{
					/* Oh well, we just wanted to see if it was there, nothing major. */
				}
				return false;
			}
		}

		#endregion

		/// <summary>
		/// Gets version of SQL server installed on current computer.
		/// </summary>
		/// <returns>Version of SQL server instance installed.</returns>
		private static MSSqlServerVersion GetSqlServerVersionInternal()
		{
			return DatabaseServer.Instance.GetSqlServerVersion();
		}
	}
}
