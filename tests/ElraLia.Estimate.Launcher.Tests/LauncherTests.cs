/*
 * Tests the Estimate launcher against one shared set of button settings that Configure writes into
 * Properties.Settings.Default. Configure writes them before LauncherSettings.Instance is first
 * read, and every test that uses those buttons calls it first. The tests check how MainForm shows
 * and enables each button, how targets and urls are resolved, that application and installer
 * buttons refuse an unverified target, and what ProcessMonitor returns and reports. A marker file
 * written by the script app.sh is the shared evidence that something was actually launched, so
 * tests delete it before acting. The scripts are run through /bin/sh and chmod, so these tests
 * need a Unix-like system.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using ElraLia.Core;
using ElraLia.Estimate.Launcher;
using Xunit;

namespace ElraLia.Estimate.Launcher.Tests
{
    /// <summary>
    /// The launcher's buttons are configured once (LauncherSettings is a singleton read on first
    /// use), so every test configures the same settings before touching it.
    /// </summary>
    public class LauncherTests
    {
        static readonly string Dir = Path.Combine(Path.GetTempPath(), "elralia-launcher-tests");
        /// <summary>
        /// app.sh writes this file, so its existence after a click proves the script ran.
        /// </summary>
        static readonly string Marker = Path.Combine(Dir, "launched.txt");
        static readonly object Gate = new object();
        /// <summary>
        /// Guarded by Gate so that settings are written at most once per process, even when tests
        /// call Configure at the same time.
        /// </summary>
        static bool sConfigured;

        /// <summary>
        /// Writes a /bin/sh script into Dir and marks it executable with chmod, waiting for chmod
        /// to finish so the script can be run at once.
        /// </summary>
        static string Script(string name, string body)
        {
            var path = Path.Combine(Dir, name);
            File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
            Process.Start(new ProcessStartInfo("chmod", "+x " + path) { UseShellExecute = false }).WaitForExit();
            return path;
        }

        static LauncherSettings Configure()
        {
            lock (Gate)
            {
                if (!sConfigured)
                {
                    Directory.CreateDirectory(Dir);
                    // Clears a marker left by an earlier run, so the first test cannot see a stale
                    // launch.
                    File.Delete(Marker);
                    var app = Script("app.sh", "echo app > " + Marker);
                    File.WriteAllText(Path.Combine(Dir, "readme.txt"), "read me");
                    var s = Properties.Settings.Default;
                    // Sets the caption, type, target, url and function settings of one button; the
                    // ones not given are set to empty.
                    void Set(int id, string text, string type, string target = "", string url = "", string function = "")
                    {
                        s[$"Button{id}Text_enUS"] = text; s[$"Button{id}Type"] = type; s[$"Button{id}Target"] = target;
                        s[$"Button{id}Url"] = url; s[$"Button{id}Function"] = function;
                    }
                    Set(1, "Application", "application", app);
                    Set(2, "Missing file", "File", "no-such-file.txt");
                    // A Directory button pointed at a file; the test at 865 expects the launcher
                    // to use the file's folder.
                    Set(3, "Folder", "Directory", Path.Combine(Dir, "readme.txt"));
                    Set(4, "Bad link", "Browser", url: "not/a/url");
                    Set(5, "Link", "Browser", url: "http://127.0.0.1/");
                    Set(6, "Contacts", "Function", function: "ShowContacts");
                    Set(7, "No function", "Function", function: "Nothing");
                    Set(8, "Unknown type", "Bogus", app);
                    // Button 9 is left unset, so the form test can check that a button without a
                    // caption keeps its designed state.
                    Set(10, "Installer", "InnoSetup", app);
                    sConfigured = true;
                }
                return LauncherSettings.Instance;
            }
        }

        [Fact]
        public void MainForm_EnablesEachButtonByItsTarget_AndHidesUnknownTypes()
        {
            Configure();
            using (var form = new MainForm())
            {
                form.Show();
                // Searches child controls recursively by the name "button" plus the id; Single
                // fails the test unless exactly one control matches.
                Button B(int id) => (Button)form.Controls.Find("button" + id, true).Single();

                Assert.Equal("Application", B(1).Text);
                Assert.True(B(1).Visible && B(1).Enabled);                   // existing executable
                Assert.True(B(2).Visible && !B(2).Enabled);                  // missing file: shown, disabled
                Assert.True(B(3).Enabled);                                   // folder of an existing file
                Assert.False(B(4).Enabled);                                  // relative url
                Assert.True(B(5).Enabled);                                   // absolute url
                Assert.True(B(6).Enabled);                                   // known function
                Assert.True(B(7).Visible && !B(7).Enabled);                  // unknown function
                Assert.False(B(8).Visible);                                  // unknown type
                Assert.False(B(9).Visible);                                  // no caption: left as designed
                form.Close();
            }
        }

        [Fact]
        public void TargetPath_IsResolvedBesideTheLauncher_AndAFolderButtonOnAFileUsesItsFolder()
        {
            var settings = Configure();

            // A relative target is expected to resolve against the folder of the running
            // executable, not the current directory.
            Assert.Equal(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "no-such-file.txt"), settings.Button2.Target.FullName);
            Assert.IsType<DirectoryInfo>(settings.Button3.Target);
            // Trailing '/' is trimmed so that the comparison passes whether or not FullName ends
            // with a separator.
            Assert.Equal(Dir, settings.Button3.Target.FullName.TrimEnd('/'));
            Assert.Null(settings.Button4.Url);
            Assert.Equal(LauncherButtonType.Unknown, settings.Button8.Type);
            Assert.Null(settings.Button8.Target);
        }

        [Theory]
        [InlineData(1)]
        [InlineData(10)]
        public async Task ApplicationAndInstallerButtons_CheckTheSignatureFirst_AndNeverLaunchAnUnverifiedTarget(int id)
        {
            // Runs once for button 1 (application) and once for button 10 (installer), both
            // pointing at the same unsigned app.sh.
            var settings = Configure();
            var spec = id == 1 ? settings.Button1 : settings.Button10;
            File.Delete(Marker);

            // Unsigned on Windows (CodeSigningException); without Wintrust (Mono on Linux) the
            // check itself fails. Either way the click ends in the launcher's error message.
            await Assert.ThrowsAnyAsync<Exception>(() => spec.ExecuteButton());
            // Waits half a second so that a process launched by mistake would have had time to
            // write the marker before the check.
            Thread.Sleep(500);
            Assert.False(File.Exists(Marker));
        }

        [Fact]
        public async Task FunctionButton_ShowContacts_OpensTheContactWindow()
        {
            var spec = Configure().Button6;

            await spec.ExecuteButton();

            var contact = Application.OpenForms.OfType<ContactForm>().Single();
            Assert.True(contact.Visible);
            contact.Close();
        }

        [Fact]
        public async Task FileButton_HandsItsTargetToTheShell_AndAMissingTargetIsIgnored()
        {
            Configure();
            File.Delete(Marker);
            // A LauncherSpec is built directly, without the shared settings; Configure is still
            // called so that Dir and app.sh exist.
            var file = new LauncherSpec { Type = LauncherButtonType.File, Target = new FileInfo(Path.Combine(Dir, "app.sh")) };

            await file.ExecuteButton();
            // Polls up to 50 times at 100 ms (5 s) for the shell-launched script to write the
            // marker.
            for (int i = 0; i < 50 && !File.Exists(Marker); i++) Thread.Sleep(100);
            Assert.True(File.Exists(Marker));

            var missing = new LauncherSpec { Type = LauncherButtonType.File, Target = new FileInfo(Path.Combine(Dir, "none.sh")) };
            // Record.ExceptionAsync returns null when nothing is thrown, so a missing file target
            // must be ignored silently.
            Assert.Null(await Record.ExceptionAsync(() => missing.ExecuteButton()));
        }

        [Fact]
        public void ProcessMonitor_ReturnsTheExitCode_AndReportsWhileWaiting()
        {
            Configure();
            var reports = new List<string>();
            var progress = new SyncProgress(r => reports.Add(r.StagePrompt));

            // The script sleeps 2 s before exiting with 3, giving the monitor time to send
            // progress reports while it waits.
            var exit = ProcessMonitor.LaunchAndMonitorApplication(new FileInfo(Script("exit3.sh", "sleep 2; exit 3")), "", null, progress);

            Assert.Equal(3, exit);
            Assert.NotEmpty(reports);
            // A target that does not exist is expected to give -1 instead of an exit code.
            Assert.Equal(-1, ProcessMonitor.LaunchAndMonitorApplication(new FileInfo(Path.Combine(Dir, "none.sh")), "", null));
        }

        [Fact]
        public void InnoSetupFollowup_ReportsFinishingOnOk_AnErrorOnFailure_AndNothingOnCancel()
        {
            // The setup file need not exist, because only the follow-up reporting is tested and no
            // process is started.
            var target = new FileInfo(Path.Combine(Dir, "setup.exe"));
            ProgressStateStaged Report(ProcessMonitor.InnoSetupExitCode code)
            {
                // Keeps only the last report; null afterwards means nothing was reported, which
                // the Cancel case expects.
                ProgressStateStaged last = null;
                ProcessMonitor.InnoSetupFollowup(target, code, null, new SyncProgress(r => last = r));
                return last;
            }

            var ok = Report(ProcessMonitor.InnoSetupExitCode.OK);
            var failed = Report(ProcessMonitor.InnoSetupExitCode.FailureInstall);

            Assert.Equal("Finishing...", ok.OverallPrompt);
            Assert.Equal("Error", failed.OverallPrompt);
            Assert.Contains("setup.exe - FailureInstall", failed.StagePrompt);
            Assert.Null(Report(ProcessMonitor.InnoSetupExitCode.Cancel));
        }

        /// <summary>
        /// Calls the callback synchronously on the reporting thread, unlike Progress&lt;T&gt;,
        /// which posts to a captured synchronization context; this makes reports visible as soon as
        /// the call returns.
        /// </summary>
        class SyncProgress : IProgress<ProgressStateStaged>
        {
            readonly Action<ProgressStateStaged> mOnReport;
            public SyncProgress(Action<ProgressStateStaged> onReport) { mOnReport = onReport; }
            public void Report(ProgressStateStaged value) => mOnReport(value);
        }
    }
}
