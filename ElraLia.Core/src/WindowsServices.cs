/*
 * Installs and uninstalls service assemblies by running installutil.exe, and starts, stops, pauses
 * and resumes services by name. Install and uninstall find installutil under the Windows
 * Microsoft.NET\Framework tree and drive it through ProcessMonitor in a fixed order: preparation,
 * launch with monitoring, then follow-up with the launch's exit code. The four control helpers
 * each open a ServiceController, act only when the current status allows it, and block until the
 * target status is reached or a timeout passes. Every public method swallows its exceptions, so
 * callers get no success or failure signal.
 */
using System;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;

namespace ElraLia.Core
{
    public static class WindowsServices
    {
        #region Public static functions

        /// <summary>
        /// Being async void, it returns to the caller at its first await, so the caller cannot wait
        /// for the install or see its outcome. The service's full path is quoted in the /install
        /// argument, so a path with spaces reaches installutil as one argument.
        /// </summary>
        public static async void InstallService(FileInfo serviceInfo)
        {
            // Catches anything not handled inside, such as the folder search throwing when the
            // Framework directory does not exist.
            try
            {
                var systemFolderInfo = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Microsoft.NET", "Framework"));

                // Stays null if the search finds no installutil.exe, and is then passed on as
                // null.
                FileInfo installUtilInfo = null;

                // Find installutil built at the latest version.

                foreach (var fileInfo in systemFolderInfo.GetFiles("installutil.exe", SearchOption.AllDirectories))
                {
                    if (installUtilInfo == null)
                    {
                        installUtilInfo = fileInfo;
                        continue;
                    }

                    // The file with the latest creation time wins, not the one with the highest
                    // version number. On equal times the earlier match is kept; for copies created
                    // at T and T+5 minutes, the T+5 one is chosen.
                    if (fileInfo.CreationTime > installUtilInfo.CreationTime)
                    {
                        installUtilInfo = fileInfo;
                    }
                }

                // A TaskCanceledException from any of the three steps ends the sequence early and
                // quietly, and the later steps do not run.
                try
                {
                    // Nothing in this method ever cancels this source, so the token only matters
                    // to Task.Run and to the code ProcessMonitor runs.
                    var cancellationTokenSource = new CancellationTokenSource();
                    var cancellationToken = cancellationTokenSource.Token;


                    // Onetime preparation for running the console.
                    await Task.Run(() => ProcessMonitor.ApplicationPreparation(installUtilInfo, cancellationToken, null), cancellationToken);


                    // Part 1, launching the console.
                    var exitCode = await Task.Run(
                        () => ProcessMonitor.LaunchAndMonitorApplication(installUtilInfo, $"/install \"{serviceInfo.FullName}\"", cancellationToken, null),
                        cancellationToken);


                    // Part 3, the draw down.
                    await Task.Run(() => ProcessMonitor.ApplicationFollowup(installUtilInfo, exitCode, cancellationToken, null), cancellationToken);
                }
                catch (TaskCanceledException)
                {
                }
            }
            catch (Exception)
            {
                // Improbable to get here in a working system, but there is an edge case.
            }
        }

        /// <summary>
        /// Uses the same lookup and three-step sequence as InstallService but passes /uninstall. It
        /// is also async void and swallows every exception.
        /// </summary>
        public static async void UninstallService(FileInfo serviceInfo)
        {
            try
            {
                var systemFolderInfo = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Microsoft.NET", "Framework"));

                FileInfo installUtilInfo = null;

                // Find installutil built at the latest version.

                foreach (var fileInfo in systemFolderInfo.GetFiles("installutil.exe", SearchOption.AllDirectories))
                {
                    if (installUtilInfo == null)
                    {
                        installUtilInfo = fileInfo;
                        continue;
                    }

                    if (fileInfo.CreationTime > installUtilInfo.CreationTime)
                    {
                        installUtilInfo = fileInfo;
                    }
                }

                try
                {
                    var cancellationTokenSource = new CancellationTokenSource();
                    var cancellationToken = cancellationTokenSource.Token;


                    // Onetime preparation for running the console.
                    await Task.Run(() => ProcessMonitor.ApplicationPreparation(installUtilInfo, cancellationToken, null), cancellationToken);


                    // Part 1, launching the console.
                    var exitCode = await Task.Run(
                        () => ProcessMonitor.LaunchAndMonitorApplication(installUtilInfo, $"/uninstall \"{serviceInfo.FullName}\"", cancellationToken, null),
                        cancellationToken);


                    // Part 3, the draw down.
                    await Task.Run(() => ProcessMonitor.ApplicationFollowup(installUtilInfo, exitCode, cancellationToken, null), cancellationToken);
                }
                catch (TaskCanceledException)
                {
                }
            }
            catch (Exception)
            {
                // Improbable to get here in a working system, but there is an edge case.
            }
        }
        #endregion

        #region Helper methods

        /// <summary>
        /// Acts only on a Stopped service and leaves pending or paused ones as they are. An unknown
        /// name or a 60 second wait that runs out both throw and are hidden, so the method returns
        /// the same way whether or not the service started.
        /// </summary>
        public static void StartService(string serviceName)
        {
            try
            {
                using (var serviceController = new ServiceController(serviceName))
                {
                    if (serviceController.Status == ServiceControllerStatus.Stopped)
                    {
                        serviceController.Start();
                        // Blocks the calling thread until the service reports Running or the
                        // timeout passes.
                        serviceController.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(60));
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Unlike StartService, this acts on every status other than Stopped, including paused and
        /// pending ones. It then blocks up to 60 seconds for Stopped.
        /// </summary>
        public static void StopService(string serviceName)
        {
            try
            {
                using (var serviceController = new ServiceController(serviceName))
                {
                    if (serviceController.Status != ServiceControllerStatus.Stopped)
                    {
                        serviceController.Stop();
                        serviceController.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(60));
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Only pauses a Running service that reports it can pause and continue; in every other
        /// case it does nothing.
        /// </summary>
        public static void PauseService(string serviceName)
        {
            try
            {
                using (var serviceController = new ServiceController(serviceName))
                {
                    if (serviceController.CanPauseAndContinue && serviceController.Status == ServiceControllerStatus.Running)
                    {
                        serviceController.Pause();
                        serviceController.WaitForStatus(ServiceControllerStatus.Paused, TimeSpan.FromSeconds(30));
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Resumes only a Paused service that supports pause and continue. It uses the same 30
        /// second wait as PauseService and also swallows failures.
        /// </summary>
        public static void ContinueService(string serviceName)
        {
            try
            {
                using (var serviceController= new ServiceController(serviceName))
                {
                    if (serviceController.CanPauseAndContinue && serviceController.Status == ServiceControllerStatus.Paused)
                    {
                        serviceController.Continue();
                        serviceController.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
