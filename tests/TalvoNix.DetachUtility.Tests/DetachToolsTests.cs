/*
 * Tests for the detach programs and DatabaseTools. Each test gets its own temporary folder holding
 * copies of the built exe, dll and xsd files. StartServer runs SqlServer.exe from that folder,
 * reads its port into mHost and attaches empty database files. WriteConfiguration then points
 * Configuration.xml at that host. Start runs a program under mono, and AssertExitsWithin waits for
 * it to end cleanly. Results are checked through the error log, the rewritten configuration, or
 * the list of attached databases. Dispose kills the server and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TalvoNix.DetachUtility;
using Xunit;

namespace TalvoNix.DetachUtility.Tests
{
    /// <summary>
    /// The programs read their switches from the process command line, so they are run as processes (under mono)
    /// from a copy in a temporary folder. Their server is the SQL Server stand-in (stubs/SqlServer), started from the
    /// same folder on a free port of 127.0.0.1, or a closed port there.
    /// </summary>
    public class DetachToolsTests : IDisposable
    {
        // The folder name must not start with s, l or a: switches are matched anywhere in the command line.
        private readonly string mDir = Path.Combine(Path.GetTempPath(), "dt" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Copying the binaries gives each test its own configuration and error log, so tests
        /// cannot read each other's files.
        /// </summary>
        public DetachToolsTests()
        {
            Directory.CreateDirectory(mDir);
            string binDir = Path.GetDirectoryName(typeof(DetachToolsTests).Assembly.Location);
            foreach (string pattern in new[] { "*.exe", "*.dll", "*.xsd" })
                foreach (string file in Directory.GetFiles(binDir, pattern))
                    File.Copy(file, Path.Combine(mDir, Path.GetFileName(file)));
        }

        /// <summary>
        /// Stays null until StartServer runs; Dispose kills the server only when one was started.
        /// </summary>
        private Process mServer;
        /// <summary>
        /// Host and port separated by a comma; StartServer replaces the port with the one the
        /// server reports.
        /// </summary>
        private string mHost = "127.0.0.1,1";

        public void Dispose()
        {
            if (mServer != null)
            {
                mServer.Kill();
                mServer.WaitForExit();
            }
            // An IOException while deleting (for example, a file still held open) is ignored so
            // cleanup cannot fail the test.
            try { Directory.Delete(mDir, true); } catch (IOException) { }
        }

        private string ConfigFile => Path.Combine(mDir, "Configuration.xml");

        private string Jobs => Path.Combine(mDir, "Jobs");

        /// <summary>
        /// Built from mHost on every read, so it picks up the port only after StartServer has run.
        /// </summary>
        private ServerInfo Server => new ServerInfo { DatabaseHost = mHost, DatabaseUser = "sa", DatabasePassword = "Secret1", DatabaseServerDatabasesPath = Jobs + "\\" };

        /// <summary>
        /// Starts the stand-in and attaches each database file (created first, as the server needs it). Paths use
        /// backslashes under the Jobs folder, as the programs' configuration ends that folder with one.
        /// </summary>
        private void StartServer(params string[] dataFiles)
        {
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(mDir, "SqlServer.exe") + "\" 0 sa Secret1")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            mServer = Process.Start(info);
            // Blocks until the server prints its first line, then takes the text after the last
            // comma as the port.
            mHost = "127.0.0.1," + mServer.StandardOutput.ReadLine().Split(',').Last();
            foreach (string file in dataFiles)
            {
                // The database name is the file name without ".mdf"; for example,
                // Jobs\J1001\J1001.mdf gives J1001.
                string name = file.Substring(file.LastIndexOfAny(new[] { '/', '\\' }) + 1).Replace(".mdf", "");
                // The file is created on disk with forward slashes, while the server receives the
                // backslash form of the path.
                Directory.CreateDirectory(Path.GetDirectoryName(file.Replace('\\', '/')));
                File.WriteAllText(file.Replace('\\', '/'), "");
                Sql("CREATE DATABASE [" + name + "] ON (FILENAME = N'" + file + "') FOR ATTACH");
            }
        }

        private List<string> Sql(string statement)
        {
            var names = new List<string>();
            // With pooling off, each call opens and really closes its own connection.
            using (var conn = new SqlConnection("user id=sa;password=Secret1;data source=" + mHost + ";initial catalog=master;Pooling=false"))
            using (var cmd = new SqlCommand(statement, conn))
            {
                conn.Open();
                using (SqlDataReader dr = cmd.ExecuteReader())
                    while (dr.Read())
                        names.Add(dr.GetString(0));
            }
            return names;
        }

        /// <summary>
        /// Skips the first four rows so that only user databases remain.
        /// </summary>
        private List<string> AttachedUserDatabases => Sql("SELECT Name,FileName FROM SysDatabases").Skip(4).ToList();

        private void WriteConfiguration(string databasesPath)
        {
            // Writes mHost as it stands, so call this after StartServer to get the real port.
            File.WriteAllText(ConfigFile,
                "<Configuration><Application><DBHost>" + mHost + "</DBHost><DBInstanceName></DBInstanceName>" +
                "<DatabaseUser>sa</DatabaseUser><DatabasePassword>Secret1</DatabasePassword>" +
                "<DatabaseServerDatabasesPath>" + databasesPath + "</DatabaseServerDatabasesPath></Application></Configuration>");
        }

        /// <summary>
        /// Running in mDir puts the configuration and the error log the programs use in the test's
        /// own folder.
        /// </summary>
        private Process Start(string exe, string arguments)
        {
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(mDir, exe) + "\" " + arguments)
            {
                WorkingDirectory = mDir,
                UseShellExecute = false
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(info);
        }

        private static void AssertExitsWithin(Process process, int seconds)
        {
            // A program still running at the timeout is killed before the assert, so no process is
            // left behind. A clean exit must also have code 0.
            bool exited = process.WaitForExit(seconds * 1000);
            if (!exited)
                process.Kill();
            Assert.True(exited, "the program did not end by itself");
            Assert.Equal(0, process.ExitCode);
        }

        [Fact]
        public void Help_IsShownBeforeTheConfigurationIsRead()
        {
            WriteConfiguration("/nowhere");
            string before = File.ReadAllText(ConfigFile);
            using (Process process = Start("DetachUtility.exe", "-?"))
            {
                // The help box waits for OK; the configuration (rewritten at every start) stays untouched.
                Assert.False(process.WaitForExit(8000));
                process.Kill();
            }
            // The configuration is compared as text to show the program never rewrote it.
            Assert.Equal(before, File.ReadAllText(ConfigFile));
        }

        [Fact]
        public void SilentWithLog_WritesAConfigurationErrorToTheLogInsteadOfShowingIt()
        {
            // The truncated XML makes loading the configuration fail. With -S -L the error goes to
            // the log, and the program still exits with code 0.
            File.WriteAllText(ConfigFile, "<Configuration><Application>");
            using (Process process = Start("DetachUtility.exe", "-S -L"))
                AssertExitsWithin(process, 60);

            string log = File.ReadAllText(Path.Combine(mDir, "DetachUtilityErrors.log"));
            Assert.Contains("Attempt to load XSD", log);
        }

        [Fact]
        public void SilentWithLog_WritesAFailedLoginToTheLog()
        {
            StartServer(Jobs + @"\J1001\J1001.mdf");
            WriteConfiguration(Jobs + "\\");
            // Only the password is changed after writing, so the host is reachable but the login
            // fails.
            File.WriteAllText(ConfigFile, File.ReadAllText(ConfigFile).Replace("Secret1", "Wrong1"));

            using (Process process = Start("DetachUtility.exe", "-S -L"))
                AssertExitsWithin(process, 60);

            Assert.Contains("Login failed for user 'sa'.", File.ReadAllText(Path.Combine(mDir, "DetachUtilityErrors.log")));
        }

        [Fact]
        public void DetachAllSilent_ReadsAndRewritesConfigurationAndEndsQuietlyWithoutServer()
        {
            // No server is started here, so the configuration points at port 1.
            string jobs = Path.Combine(mDir, "Jobs");
            Directory.CreateDirectory(Path.Combine(jobs, "J1001"));
            WriteConfiguration(jobs + "\\");

            using (Process process = Start("DetachAllSilent.exe", "hdw"))
                AssertExitsWithin(process, 60);

            string xml = File.ReadAllText(ConfigFile);
            Assert.Contains("<DBHost>127.0.0.1,1</DBHost>", xml);
            Assert.Contains("<Version>21.10.0.1</Version>", xml);
            // The password must no longer appear in plain form in the rewritten configuration.
            Assert.DoesNotContain("Secret1", xml);
        }

        [Fact]
        public void GetAttachedDatabases_ListsTheUserDatabasesAndMarksJobDatabases()
        {
            StartServer(Jobs + @"\J1001\J1001.mdf", Path.Combine(mDir, "BidMaster.mdf"), Path.Combine(mDir, "Payroll.mdf"));

            DatabaseInfo[] databases = DatabaseTools.GetAttachedDatabases(Server, false);

            // Databases come back in attach order. The first two count as job databases and the
            // third does not.
            Assert.Equal(new[] { "J1001", "BidMaster", "Payroll" }, databases.Select(d => d.DatabaseName));
            Assert.Equal(new[] { true, true, false }, databases.Select(d => d.IsJobDatabase));
        }

        [Fact]
        public void DetachForm_ListsOnlyTheJobDatabasesWithoutTheAllSwitch()
        {
            StartServer(Jobs + @"\J1001\J1001.mdf", Path.Combine(mDir, "BidMaster.mdf"), Path.Combine(mDir, "Payroll.mdf"));
            // The test runner's command line holds no -A.
            typeof(Config).GetField("mServers", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new List<ServerInfo> { Server });

            using (DetachForm form = new DetachForm())
            {
                // The second sub-item of each list row holds the database name.
                ListView list = (ListView)form.Controls["lvwDatabases"];
                Assert.Equal(new[] { "J1001", "BidMaster" }, list.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text));
            }
        }

        [Fact]
        public void SilentWithLog_DetachesTheJobDatabasesAndLogsNothing()
        {
            StartServer(Jobs + @"\J1001\J1001.mdf", Jobs + @"\J1002\J1002.mdf", Path.Combine(mDir, "BidMaster.mdf"), Path.Combine(mDir, "Payroll.mdf"));
            WriteConfiguration(Jobs + "\\");

            using (Process process = Start("DetachUtility.exe", "-S -L"))
                AssertExitsWithin(process, 60);

            // Only the non-job database stays attached, and no log file is created when nothing
            // fails.
            Assert.Equal(new[] { "Payroll" }, AttachedUserDatabases);
            Assert.False(File.Exists(Path.Combine(mDir, "DetachUtilityErrors.log")));
        }

        [Fact]
        public void DetachDatabase_ReturnsTheServersErrorForAnUnknownDatabase()
        {
            // No databases are attached, so any name is unknown to the server.
            StartServer();
            // Mono's SqlException repeats the server's message in its own.
            Assert.StartsWith("The database 'J9999' does not exist. Supply a valid database name.", DatabaseTools.DetachDatabase(Server, "J9999"));
        }

        [Fact]
        public void DetachAllSilent_DetachesTheJobFoldersDatabasesAndBidMaster()
        {
            // J1002 has a folder but is not attached: its error is swallowed and the rest go on.
            StartServer(Jobs + @"\J1001\J1001.mdf", Path.Combine(mDir, "BidMaster.mdf"), Path.Combine(mDir, "Payroll.mdf"));
            Directory.CreateDirectory(Path.Combine(Jobs, "J1002"));
            WriteConfiguration(Jobs + "\\");

            // Run with no arguments.
            using (Process process = Start("DetachAllSilent.exe", ""))
                AssertExitsWithin(process, 60);

            Assert.Equal(new[] { "Payroll" }, AttachedUserDatabases);
        }

        [Theory]
        [InlineData("HDExecute", @"C:\Jobs\HDExecute.mdf", false)]
        [InlineData("hdwarehouse", @"C:\Jobs\HDWarehouse.mdf", false)]
        [InlineData("BidMaster", @"D:\Data\BidMaster.mdf", true)]
        [InlineData("hdlibrary", @"D:\Data\HDLibrary.mdf", true)]
        [InlineData("J1001", @"c:\JOBS\J1001\J1001.mdf", true)]
        [InlineData("Payroll", @"D:\Data\Payroll.mdf", false)]
        public void DatabaseInfo_JobDatabaseRule(string name, string path, bool isJobDatabase)
        {
            // In these cases, a database file sitting directly in the jobs folder is not a job
            // database, but one in a subfolder of it is, and the case of the path is ignored. Two
            // of the names count as job databases wherever their file lies.
            var server = new ServerInfo { DatabaseServerDatabasesPath = @"C:\Jobs\" };
            Assert.Equal(isJobDatabase, new DatabaseInfo(server, name, path).IsJobDatabase);
        }
    }
}
