using System;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Threading;
using System.Threading.Tasks;

namespace ElraLia.Core
{
   /// <summary>
   /// ProcessMonitor class use to launch installation programs against 
   /// local or downloaded resources such as install packages and updates.
   /// </summary>
   public static class ProcessMonitor
   {
      // Number of milliseconds to wait between refreshing the progress elements
      private const int kProgressRefreshInterval = 1000;

      //================================================================
      #region INNO SETUP LAUNCHING
      //================================================================
      /// <summary>
      /// Exit codes returned by InnoSetup
      /// </summary>
      /// <remarks>
      /// Reference: https://jrsoftware.org/ishelp/index.php?topic=setupexitcodes
      /// </remarks>
      public enum InnoSetupExitCode
      {
         /// <summary>
         /// Unexpected or unknown
         /// </summary>
         UnexpectedError = -1,

         /// <summary>
         /// Successful execution
         /// </summary>
         OK = 0,

         /// <summary>
         /// Setup failed to initialize
         /// </summary>
         FailureInit = 1,

         /// <summary>
         /// Setup was cancelled
         /// </summary>
         Cancel = 2,

         /// <summary>
         /// Setup was terminated with an error and was not completed
         /// </summary>
         FailurePhase = 3,

         /// <summary>
         /// Setup failed/the installation was terminated partway through by the 
         /// user choosing Abort at an "Abort Retry Ignore" message box.
         /// </summary>
         FailureInstall = 4,

         /// <summary>
         /// Setup having trouble running the script
         /// </summary>
         Abort = 5,

         /// <summary>
         /// Setup was killed before it could finish. 
         /// </summary>
         Killed = 6,

         /// <summary>
         /// Setup failed in the PrepareToInstall event function
         /// </summary>
         FailurePrep = 7,

         /// <summary>
         /// The user clicked Cancel in the wizard, and then indicated that 
         /// they wanted to restart anyway. 
         /// </summary>
         FailurePrepRestart = 8
      }

      /// <summary>
      /// Prepares for a launch and monitor of the Inno setup process
      /// </summary>
      public static void InnoSetupPreparation( FileSystemInfo target, CancellationToken? cancel, IProgress<ProgressStateStaged>? progress = null )
      {
      }

      /// <summary>
      /// Reports on the exit status of an Inno Setup deployment based on the process Exit Code.
      /// </summary>
      public static void InnoSetupFollowup(FileSystemInfo target, InnoSetupExitCode exitCode, CancellationToken? cancel, IProgress<ProgressStateStaged>? progress = null)
      {
         // Built fresh on every call, so nothing from the launch's progress report carries over;
         // both bars start indeterminate and the overall prompt defaults to the error caption,
         // which only the OK branch replaces.
         ProgressStateStaged report = new ProgressStateStaged()
                                      {
                                        ProgressTitle = string.Empty,
                                        OverallMin = 0,
                                        OverallMax = 100,
                                        OverallPercent = 0.0,
                                        OverallIsIndeterminate = true,
                                        OverallPrompt = Localization.CaptionError,
                                        StageMin = 0,
                                        StageMax = 100,
                                        StagePercent = 0.0,
                                        StageIsIndeterminate = true,
                                        ProgressDetail = string.Empty
                                      };
         // Only OK and Cancel get their own handling; every other value, including UnexpectedError
         // and codes outside the enum, takes the default error branch.
         switch (exitCode)
         {
            // On success the overall prompt is switched from the error caption to the finishing
            // text before the report goes out.
            case InnoSetupExitCode.OK:
               report.OverallPrompt = Localization.ProgressFinishing;
               // StagePrompt is left out of the initializer, so each branch that reports must set
               // it.
               report.StagePrompt = string.Format(Localization.ProgressFinishingTarget, target.Name);
               progress?.Report(report);
               break;

            // Cancel sends no report at all, so whatever the display last showed stays on screen.
            case InnoSetupExitCode.Cancel:
               // Do not interpret this as an error since it is an expected event
               break;

            // The raw exit code is shown beside the file name; a value with no enum member prints
            // as its number.
            default:
               // The overall prompt keeps the error caption from the initializer here.
               report.StagePrompt = $"{Localization.MessageUnexpectedError} ({target.Name} - {exitCode})";
               progress?.Report(report);
               break;
         }
      }

      /// <summary>
      /// OnExited event handler for the Inno Setup process
      /// </summary>
      private static void InnoSetupOnExited( object sender, EventArgs eventArgs )
      {
      }

      /// <summary>
      /// OnOutputDataReceived event handler for the Inno Setup process
      /// </summary>
      private static void InnoSetupOnOutputDataReceived( object sender, DataReceivedEventArgs dataReceivedEventArgs )
      {
      }

      /// <summary>
      /// OnErrorDataReceived event handler for the Inno Setup process
      /// </summary>
      private static void InnoSetupOnErrorDataReceived( object sender, DataReceivedEventArgs dataReceivedEventArgs )
      {
      }

      /// <summary>
      /// Launches and monitors the execution of an Inno Setup executable file.
      /// </summary>
      /// <param name="target">The executable file that was constructed via Inno Setup</param>
      /// <param name="args">The arguments to the executable</param>
      /// <param name="cancellation">The Cancellation Token to honour</param>
      /// <param name="progress">The provider of progress information</param>
      /// <returns>Exit code per the Inno Setup documentation</returns>
      public static InnoSetupExitCode LaunchAndMonitorInnoSetup(FileSystemInfo target, string? args, CancellationToken? cancellation, IProgress<ProgressStateStaged>? progress = null)
      {
         // Stays UnexpectedError when Start returns false, when the launch throws, or on
         // cancellation, because the exit code is only read after a successful start and wait.
         InnoSetupExitCode result = InnoSetupExitCode.UnexpectedError;

         // The outer try turns every failure into the UnexpectedError return value, so callers see
         // no exceptions from this method.
         try
         {
            // One report object is reused and changed in place on every tick, so a progress
            // consumer that keeps the reference sees later values.
            ProgressStateStaged report = new ProgressStateStaged()
                                         {
                                           ProgressTitle = string.Empty,
                                           OverallMin = 0,
                                           OverallMax = 100,
                                           OverallPercent = 0.0,
                                           OverallIsIndeterminate = true,
                                           OverallPrompt = Localization.ProgressWaiting,
                                           StageMin = 0,
                                           StageMax = 100,
                                           StagePercent = 0.0,
                                           StageIsIndeterminate = true,
                                           ProgressDetail = string.Empty
                                         };

            // Set up the parameters that will launch the application
            ProcessStartInfo startInfo = new ProcessStartInfo(target.FullName)
                                         {
                                           Verb = "runas",
                                           LoadUserProfile = true,
                                           UseShellExecute = true,
                                           CreateNoWindow = false,
                                           WindowStyle = ProcessWindowStyle.Normal
                                         };
            // Working directory and arguments are only set when the target is a file; a directory
            // target starts with neither, and args is ignored.
            if (target is FileInfo fileInfo)
            {
               // DirectoryName is null for a root path; the empty string then leaves the working
               // directory to the shell.
               startInfo.WorkingDirectory = fileInfo.DirectoryName ?? string.Empty;
               startInfo.Arguments = args ?? string.Empty;
            }

            // Create the process
            using (Process pid = new Process())
            {
               // Set up the start information
               pid.StartInfo = startInfo;

               // Throw event upon exit
               pid.EnableRaisingEvents = true;

               // Set up the associated event handlers
               pid.Exited += InnoSetupOnExited;
               // With UseShellExecute set the output streams are not redirected, so these two
               // handlers receive no data.
               pid.OutputDataReceived += InnoSetupOnOutputDataReceived;
               pid.ErrorDataReceived += InnoSetupOnErrorDataReceived;

               // The inner try exists so a failure after the process is started still tries to
               // kill the process tree before the outer catch hides the error.
               try
               {
                  // Start the Inno Setup running
                  if (pid.Start())
                  {
                     // Wait for the application to be ready to accept input
                     pid.WaitForInputIdle();

                     // Prepare to compute a progress timer in seconds
                     int timeCounter = 0;

                     // Wait for the process to exit, but while doing so, update the
                     // general progress information every second
                     while (!pid.WaitForExit(kProgressRefreshInterval))
                     {
                        if (cancellation?.IsCancellationRequested == true)
                           throw new TaskCanceledException();

                        // Report elapsed time
                        timeCounter += 1;

                        // Check indeterminate exits
                        if (pid.HasExited)
                           break;

                        // Update the progress state
                        report.StagePrompt = $"{string.Format(Localization.ProgressWaitingForTarget, target.Name)} ({timeCounter})";

                        // Report progress
                        progress?.Report(report);
                     }

                     // Specify the exit status
                     result = (InnoSetupExitCode)pid.ExitCode;
                  }
               }
               catch
               {
                  // In case of a problem, kill this and any child processes... or at
                  // least try to...
                  ExitProcessTree(pid.Id);
                  // The rethrow only reaches the outer catch, which swallows it; the kill attempt
                  // is the only visible effect.
                  throw;
               }
            }
         }
         catch (TaskCanceledException)
         {
            // Throw an update to wipe out the progress state
            progress?.Report(new ProgressStateStaged());

            // No need to rethrow the canceled task to calling code.
         }
         catch
         {
            // Hide errors at the moment.
         }

         // Pass result back to sporomic execution
         return result;
      }
      #endregion
      //================================================================


      //================================================================
      #region MANAGED APPLICATION LAUNCHING
      //================================================================

      /// <summary>
      /// Prepares for a launch and monitor of a managed applicaito
      /// </summary>
      public static void ApplicationPreparation( FileSystemInfo target, CancellationToken? cancel, IProgress<ProgressStateStaged>? progress = null )
      {
      }

      /// <summary>
      /// Reports on the exit status of a managed application based on the process Exit Code.
      /// </summary>
      public static void ApplicationFollowup( FileSystemInfo target, int exitCode, CancellationToken? cancel, IProgress<ProgressStateStaged>? progress = null )
      {
         // Reports the same finishing text for every exit code; exitCode and cancel are not looked
         // at.
         ProgressStateStaged report = new ProgressStateStaged()
                                      {
                                        ProgressTitle = string.Empty,
                                        OverallMin = 0,
                                        OverallMax = 100,
                                        OverallPercent = 0.0,
                                        OverallIsIndeterminate = true,
                                        OverallPrompt = Localization.ProgressFinishing,
                                        StageMin = 0,
                                        StageMax = 100,
                                        StagePercent = 0.0,
                                        StageIsIndeterminate = true,
                                        StagePrompt = string.Format(Localization.ProgressFinishingTarget, target.Name),
                                        ProgressDetail = string.Empty,
                                      };
         // One report per call, and nothing is sent when progress is null.
         progress?.Report(report);
      }

      /// <summary>
      /// OnExited event handler for the managed process
      /// </summary>
      private static void ApplicationOnExited(object sender, EventArgs eventArgs)
      {
      }

      /// <summary>
      /// OnOutputDataReceived event handler for the managed process
      /// </summary>
      private static void ApplicationOnOutputDataReceived( object sender, DataReceivedEventArgs dataReceivedEventArgs )
      {
      }

      /// <summary>
      /// OnErrorDataReceived event handler for the managed process
      /// </summary>
      private static void ApplicationOnErrorDataReceived( object sender, DataReceivedEventArgs dataReceivedEventArgs )
      {
      }

      /// <summary>
      /// Launches and monitors the execution of an application executable file.
      /// </summary>
      /// <param name="target">The executable file of the application</param>
      /// <param name="args">The arguments to the executable</param>
      /// <param name="cancel">The Cancellation Token to honour</param>
      /// <param name="progress">The provider of progress information</param>
      /// <returns>Exit code of the application; -1 if it could not be determined</returns>
      public static int LaunchAndMonitorApplication( FileSystemInfo target, string? args, CancellationToken? cancel, IProgress<ProgressStateStaged>? progress = null )
      {
         // -1 is returned for a failed start, a thrown exception or a cancellation, so a real exit
         // code of -1 looks the same to the caller.
         int result = -1;

         // The outer try hides every failure and only returns the result value, as in the Inno
         // Setup launcher.
         try
         {
            // One report object is changed in place each second and passed again, so a consumer
            // that keeps it sees later values.
            ProgressStateStaged report = new ProgressStateStaged()
                                         {
                                           ProgressTitle = string.Empty,
                                           OverallMin = 0,
                                           OverallMax = 100,
                                           OverallPercent = 0.0,
                                           OverallIsIndeterminate = true,
                                           OverallPrompt = Localization.ProgressWaiting,
                                           StageMin = 0,
                                           StageMax = 100,
                                           StagePercent = 0.0,
                                           StageIsIndeterminate = true,
                                           ProgressDetail = string.Empty
                                         };

            // Set up the parameters that will launch the application
            ProcessStartInfo startInfo = new ProcessStartInfo( target.FullName )
                                         {
                                           Verb = "runas",
                                           LoadUserProfile = true,
                                           UseShellExecute = true,
                                           CreateNoWindow = false,
                                           WindowStyle = ProcessWindowStyle.Normal
                                         };
            // A directory target gets no working directory and no arguments, and args is dropped.
            if (target is FileInfo fileInfo)
            {
               // A null DirectoryName, as for a root path, becomes an empty string.
               startInfo.WorkingDirectory = fileInfo.DirectoryName ?? string.Empty;
               startInfo.Arguments = args ?? string.Empty;
            }

            // Create the process
            using (Process pid = new Process())
            {
               // Set up the start information
               pid.StartInfo = startInfo;

               // Throw event upon exit
               pid.EnableRaisingEvents = true;

               // Set up the associated event handlers
               pid.Exited += ApplicationOnExited;
               // UseShellExecute is true, so output is not redirected and these handlers receive
               // nothing.
               pid.OutputDataReceived += ApplicationOnOutputDataReceived;
               pid.ErrorDataReceived += ApplicationOnErrorDataReceived;

               // Unlike the Inno Setup launcher there is no WaitForInputIdle here, so polling
               // starts right after Start.
               try
               {
                  // Start the process running
                  if (pid.Start())
                  {
                     // Prepare to compute a progress timer in seconds
                     int timeCounter = 0;

                     // Wait for the process to exit, but while doing so, update the
                     // general progress information every second
                     while (!pid.WaitForExit(kProgressRefreshInterval))
                     {
                        if (cancel?.IsCancellationRequested == true)
                           throw new TaskCanceledException();

                        // Report elapsed time
                        timeCounter += 1;

                        // Check indeterminate exits
                        if (pid.HasExited)
                           break;

                        // Update the progress state
                        report.StagePrompt = $"{string.Format(Localization.ProgressWaitingForTarget, target.Name)} ({timeCounter})";

                        // Report progress
                        progress?.Report(report);
                     }

                     // Specify the exit status
                     result = pid.ExitCode;
                  }
               }
               catch
               {
                  // In case of a problem, kill this and any child processes... or at
                  // least try to...
                  ExitProcessTree(pid.Id);
                  // The outer catch swallows this rethrow, so the caller only sees the -1 result.
                  throw;
               }
            }
         }
         catch (TaskCanceledException)
         {
            // Throw an update to wipe out the progress state
            progress?.Report(new ProgressStateStaged());

            // No need to rethrow the canceled task to calling code.
         }
         catch
         {
            // Hide errors at the moment.
         }

         // Pass result back to sporomic execution
         return result;
      }

      /// <summary>
      /// Forcefully kills a process tree.
      /// </summary>
      /// <param name="pid">The root ID of the process tree to exit.</param>
      private static void ExitProcessTree(int pid)
      {
         // Retrieve the PID from WMI to find the process' family tree
         ManagementObjectSearcher searcher = new ManagementObjectSearcher($"SELECT * FROM Win32_Process Where ParentProcessID={pid}");
         // The children are listed before the parent is closed or killed, so they can still be
         // found by ParentProcessID when the loop below runs.
         ManagementObjectCollection collection = searcher.Get();

         // The parent is asked to close its main window first; Kill is only called when that fails
         // and the process is still running after one refresh interval.
         try
         {
            // Kill the parent process (hopefully nicely)
            Process proc = Process.GetProcessById(pid);
            if (!proc.CloseMainWindow()
                && !proc.HasExited
                && !proc.WaitForExit(kProgressRefreshInterval)
                && !proc.HasExited)
            {
               // closing main window didn't work, forcefully kill the process
               proc.Kill();
            }
         }
         catch (ArgumentException)
         {
         }

         // Kill each process in the the collection and all of ITS children
         foreach (ManagementBaseObject obj in collection)
         {
            // Recurses into each child, so the whole descendant tree is walked depth first; a
            // process that already exited throws ArgumentException and is skipped.
            ExitProcessTree(Convert.ToInt32(obj["ProcessID"]));
         }
      }
      #endregion
      //================================================================
   }
}
