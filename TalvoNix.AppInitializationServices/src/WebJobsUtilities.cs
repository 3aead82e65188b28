using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Extensions.Hosting;

namespace TalvoNix.AppInitializationServices
{
    /// <summary>
    /// Lets hosted WebJobs run cleanup handlers and stop their host when the platform creates the
    /// shutdown file.
    /// </summary>
    public static class WebJobsUtilities
    {
        static WebJobsUtilities()
        {
            // The static constructor runs on first use. If WEBJOBS_SHUTDOWN_FILE is not set, no
            // watcher is created and registered handlers are never run.
            string shutdownFile = Environment.GetEnvironmentVariable("WEBJOBS_SHUTDOWN_FILE");
            if (string.IsNullOrEmpty(shutdownFile))
            {
                return;
            }
            FileSystemWatcher fileWatcher = new FileSystemWatcher(Path.GetDirectoryName(shutdownFile)) { EnableRaisingEvents = true, IncludeSubdirectories = false };
            fileWatcher.Created += (object o, FileSystemEventArgs a) =>
            {
                // Names are compared ignoring case, to match how Windows treats file names.
                if (string.Equals(a.Name, Path.GetFileName(shutdownFile), StringComparison.OrdinalIgnoreCase))
                {
                    //Loop through each method that was registered with the given IHost instance to clean up.
                    foreach (Action handler in mShutdownHandlers)
                    {
                        // Handlers run in the order they were registered. A null handler is
                        // skipped.
                        try
                        {
                            // If one registered method throws an exception don't allow the rest to abort
                            handler?.Invoke();
                        }
                        catch
                        {
                        }
                    }

                    // Gracefully stop the host.
                    mHost?.StopAsync().Wait(3000);
                }
            };
        }

        /// <summary>
        /// Handlers are only added, never removed, and are run on every matching create event.
        /// </summary>
        private static readonly List<Action> mShutdownHandlers = new List<Action>();
        /// <summary>
        /// Only the last registered host is kept; each registration replaces the earlier one.
        /// </summary>
        private static IHost mHost;

        /// <summary>
        /// Registers a cleanup handler and sets which host is stopped after all handlers have run,
        /// waiting up to 3 seconds for it to stop.
        /// </summary>
        public static void RegisterWebJobsShutdownNotificationHandler(this IHost host, Action onShutdown)
        {
            mHost = host;
            mShutdownHandlers.Add(onShutdown);
        }
    }
}
