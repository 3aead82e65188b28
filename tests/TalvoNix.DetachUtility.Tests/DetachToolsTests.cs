using System;
using System.Diagnostics;
using System.IO;
using TalvoNix.DetachUtility;
using Xunit;

namespace TalvoNix.DetachUtility.Tests
{
    /// <summary>
    /// The programs read their switches from the process command line, so they are run as processes (under mono)
    /// from a copy in a temporary folder. No SQL Server is needed: the configured server is a closed port on 127.0.0.1.
    /// </summary>
    public class DetachToolsTests : IDisposable
    {
        // The folder name must not start with s, l or a: switches are matched anywhere in the command line.
        private readonly string mDir = Path.Combine(Path.GetTempPath(), "dt" + Guid.NewGuid().ToString("N"));

        public DetachToolsTests()
        {
            Directory.CreateDirectory(mDir);
            string binDir = Path.GetDirectoryName(typeof(DetachToolsTests).Assembly.Location);
            foreach (string pattern in new[] { "*.exe", "*.dll", "*.xsd" })
                foreach (string file in Directory.GetFiles(binDir, pattern))
                    File.Copy(file, Path.Combine(mDir, Path.GetFileName(file)));
        }

        public void Dispose()
        {
            try { Directory.Delete(mDir, true); } catch (IOException) { }
        }

        private string ConfigFile => Path.Combine(mDir, "Configuration.xml");

        private void WriteConfiguration(string databasesPath)
        {
            File.WriteAllText(ConfigFile,
                "<Configuration><Application><DBHost>127.0.0.1,1</DBHost><DBInstanceName></DBInstanceName>" +
                "<DatabaseUser>sa</DatabaseUser><DatabasePassword>Secret1</DatabasePassword>" +
                "<DatabaseServerDatabasesPath>" + databasesPath + "</DatabaseServerDatabasesPath></Application></Configuration>");
        }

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
            Assert.Equal(before, File.ReadAllText(ConfigFile));
        }

        [Fact]
        public void SilentWithLog_WritesAConfigurationErrorToTheLogInsteadOfShowingIt()
        {
            File.WriteAllText(ConfigFile, "<Configuration><Application>");
            using (Process process = Start("DetachUtility.exe", "-S -L"))
                AssertExitsWithin(process, 60);

            string log = File.ReadAllText(Path.Combine(mDir, "DetachUtilityErrors.log"));
            Assert.Contains("Attempt to load XSD", log);
        }

        [Fact]
        public void DetachAllSilent_ReadsAndRewritesConfigurationAndEndsQuietlyWithoutServer()
        {
            string jobs = Path.Combine(mDir, "Jobs");
            Directory.CreateDirectory(Path.Combine(jobs, "J1001"));
            WriteConfiguration(jobs + "\\");

            using (Process process = Start("DetachAllSilent.exe", "hdw"))
                AssertExitsWithin(process, 60);

            string xml = File.ReadAllText(ConfigFile);
            Assert.Contains("<DBHost>127.0.0.1,1</DBHost>", xml);
            Assert.Contains("<Version>21.10.0.1</Version>", xml);
            Assert.DoesNotContain("Secret1", xml);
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
            var server = new ServerInfo { DatabaseServerDatabasesPath = @"C:\Jobs\" };
            Assert.Equal(isJobDatabase, new DatabaseInfo(server, name, path).IsJobDatabase);
        }
    }
}
