using ElraLia.Core;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ElraLia.Estimate.Launcher
{
    /// <summary>
    /// Responsible for executing the process of installing the drivers on this PC in the most appropriate sequence and presenting progress and completion states.
    /// </summary>
    public static class InstallDrivers
    {
        /// <summary>
        /// Runs one component's packaged installer in three awaited stages: preparation, launch
        /// with monitoring, then follow-up. Each stage runs on a thread-pool task, so the UI thread
        /// stays free for progress reports. Because every stage is awaited, a stage never begins
        /// before the previous one finishes. The same cancel token and progress sink are passed to
        /// all three stages.
        /// </summary>
        internal async static Task InstallClientStandalone(LauncherSpec spec, CancellationToken cancel, IProgress<ProgressStateStaged> progress = null)
        {
            // Unpack InnoSetup self
            await System.Threading.Tasks.Task.Run(() =>
            { 
                // Preparation must finish before launch, since the launch stage works from the
                // same spec.Target. If this throws, or if cancel is signalled before the task
                // starts, the await rethrows and no installer is launched.
                ProcessMonitor.InnoSetupPreparation(spec.Target, cancel, progress);
            }, cancel);

            // Run the installer for this product as a child in the UI, such that it shows while the monitor is on the last step
            // but without blocking the UI thread
            ProcessMonitor.InnoSetupExitCode exitCode = await System.Threading.Tasks.Task.Run(() =>
            {
                // The exit code returned here is the only information carried into the follow-up
                // stage. Once the installer has been started, cancelling the token cannot stop
                // Task.Run. The monitor call only stops early if it checks cancel itself.
                return ProcessMonitor.LaunchAndMonitorInnoSetup(spec.Target, spec.TargetArgs, cancel, progress);
            }, cancel);

            // The follow-up runs only when the launch stage has returned an exit code rather than
            // thrown. If cancel is signalled between launch and follow-up, Task.Run skips this
            // stage and the returned Task ends as cancelled, even though the installer has already
            // run.
            await System.Threading.Tasks.Task.Run(() =>
            { 
                ProcessMonitor.InnoSetupFollowup(spec.Target, exitCode, cancel, progress);
            }, cancel);
        }

        /// <summary>
        /// Same three-stage sequence as InstallClientStandalone, applied to this component's spec.
        /// Target and TargetArgs are the only parts of the spec that are read.
        /// </summary>
        internal async static Task InstallClientNetwork(LauncherSpec spec, CancellationToken cancel, IProgress<ProgressStateStaged> progress = null)
        {
            // Unpack InnoSetup self
            await System.Threading.Tasks.Task.Run(() =>
            { 
                ProcessMonitor.InnoSetupPreparation(spec.Target, cancel, progress);
            }, cancel);

            // Run the installer for this product as a child in the UI, such that it shows while the monitor is on the last step
            // but without blocking the UI thread
            ProcessMonitor.InnoSetupExitCode exitCode = await System.Threading.Tasks.Task.Run(() =>
            {
                // TargetArgs are passed through unchanged, so any difference from the other
                // components must come from the spec.
                return ProcessMonitor.LaunchAndMonitorInnoSetup(spec.Target, spec.TargetArgs, cancel, progress);
            }, cancel);

            // Handles the installer's result. It runs only after the launch has returned an exit
            // code.
            await System.Threading.Tasks.Task.Run(() =>
            { 
                ProcessMonitor.InnoSetupFollowup(spec.Target, exitCode, cancel, progress);
            }, cancel);
        }

        /// <summary>
        /// Same three-stage sequence, applied to the server component's spec.
        /// </summary>
        internal async static Task InstallNetworkServer(LauncherSpec spec, CancellationToken cancel, IProgress<ProgressStateStaged> progress = null)
        {
            // Unpack InnoSetup self
            await System.Threading.Tasks.Task.Run(() =>
            { 
                ProcessMonitor.InnoSetupPreparation(spec.Target, cancel, progress);
            }, cancel);

            // Run the installer for this product as a child in the UI, such that it shows while the monitor is on the last step
            // but without blocking the UI thread
            ProcessMonitor.InnoSetupExitCode exitCode = await System.Threading.Tasks.Task.Run(() =>
            {
                // The server installer's exit code goes unchanged into the follow-up stage below.
                return ProcessMonitor.LaunchAndMonitorInnoSetup(spec.Target, spec.TargetArgs, cancel, progress);
            }, cancel);

            await System.Threading.Tasks.Task.Run(() =>
            { 
                ProcessMonitor.InnoSetupFollowup(spec.Target, exitCode, cancel, progress);
            }, cancel);
        }

        /// <summary>
        /// Same three-stage sequence, applied to the database engine spec. There is no special
        /// handling here beyond what the spec supplies.
        /// </summary>
        internal async static Task InstallSqlServerExpress(LauncherSpec spec, CancellationToken cancel, IProgress<ProgressStateStaged> progress = null)
        {
            // Unpack InnoSetup self
            await System.Threading.Tasks.Task.Run(() =>
            { 
                ProcessMonitor.InnoSetupPreparation(spec.Target, cancel, progress);
            }, cancel);

            // Run the installer for this product as a child in the UI, such that it shows while the monitor is on the last step
            // but without blocking the UI thread
            ProcessMonitor.InnoSetupExitCode exitCode = await System.Threading.Tasks.Task.Run(() =>
            {
                // Launch arguments come only from spec.TargetArgs. Nothing is added for this
                // component.
                return ProcessMonitor.LaunchAndMonitorInnoSetup(spec.Target, spec.TargetArgs, cancel, progress);
            }, cancel);

            await System.Threading.Tasks.Task.Run(() =>
            { 
                ProcessMonitor.InnoSetupFollowup(spec.Target, exitCode, cancel, progress);
            }, cancel);
        }

        /// <summary>
        /// Same three-stage sequence, applied to the licensing component's spec.
        /// </summary>
        internal async static Task InstallLicenseServer(LauncherSpec spec, CancellationToken cancel, IProgress<ProgressStateStaged> progress = null)
        {
            // Unpack InnoSetup self
            await System.Threading.Tasks.Task.Run(() =>
            { 
                ProcessMonitor.InnoSetupPreparation(spec.Target, cancel, progress);
            }, cancel);

            // Run the installer for this product as a child in the UI, such that it shows while the monitor is on the last step
            // but without blocking the UI thread
            ProcessMonitor.InnoSetupExitCode exitCode = await System.Threading.Tasks.Task.Run(() =>
            {
                // Monitors the licensing installer until it returns an exit code, reporting
                // through the shared progress sink.
                return ProcessMonitor.LaunchAndMonitorInnoSetup(spec.Target, spec.TargetArgs, cancel, progress);
            }, cancel);

            await System.Threading.Tasks.Task.Run(() =>
            { 
                ProcessMonitor.InnoSetupFollowup(spec.Target, exitCode, cancel, progress);
            }, cancel);
        }

        /// <summary>
        /// Same three-stage sequence, applied to this component's spec.
        /// </summary>
        internal async static Task InstallNetworkClientPortal(LauncherSpec spec, CancellationToken cancel, IProgress<ProgressStateStaged> progress = null)
        {
            // Unpack InnoSetup self
            await System.Threading.Tasks.Task.Run(() =>
            { 
                ProcessMonitor.InnoSetupPreparation(spec.Target, cancel, progress);
            }, cancel);

            // Run the installer for this product as a child in the UI, such that it shows while the monitor is on the last step
            // but without blocking the UI thread
            ProcessMonitor.InnoSetupExitCode exitCode = await System.Threading.Tasks.Task.Run(() =>
            {
                return ProcessMonitor.LaunchAndMonitorInnoSetup(spec.Target, spec.TargetArgs, cancel, progress);
            }, cancel);

            await System.Threading.Tasks.Task.Run(() =>
            { 
                ProcessMonitor.InnoSetupFollowup(spec.Target, exitCode, cancel, progress);
            }, cancel);
        }

        /// <summary>
        /// Same three-stage sequence, applied to this component's spec.
        /// </summary>
        internal async static Task InstallInfoMine(LauncherSpec spec, CancellationToken cancel, IProgress<ProgressStateStaged> progress = null)
        {
            // Unpack InnoSetup self
            await System.Threading.Tasks.Task.Run(() =>
            { 
                ProcessMonitor.InnoSetupPreparation(spec.Target, cancel, progress);
            }, cancel);

            // Run the installer for this product as a child in the UI, such that it shows while the monitor is on the last step
            // but without blocking the UI thread
            ProcessMonitor.InnoSetupExitCode exitCode = await System.Threading.Tasks.Task.Run(() =>
            {
                return ProcessMonitor.LaunchAndMonitorInnoSetup(spec.Target, spec.TargetArgs, cancel, progress);
            }, cancel);

            await System.Threading.Tasks.Task.Run(() =>
            { 
                ProcessMonitor.InnoSetupFollowup(spec.Target, exitCode, cancel, progress);
            }, cancel);
        }

        /// <summary>
        /// Same three-stage sequence, applied to this component's spec.
        /// </summary>
        internal async static Task InstallDrarotro(LauncherSpec spec, CancellationToken cancel, IProgress<ProgressStateStaged> progress = null)
        {
            // Unpack InnoSetup self
            await System.Threading.Tasks.Task.Run(() =>
            { 
                ProcessMonitor.InnoSetupPreparation(spec.Target, cancel, progress);
            }, cancel);

            // Run the installer for this product as a child in the UI, such that it shows while the monitor is on the last step
            // but without blocking the UI thread
            ProcessMonitor.InnoSetupExitCode exitCode = await System.Threading.Tasks.Task.Run(() =>
            {
                return ProcessMonitor.LaunchAndMonitorInnoSetup(spec.Target, spec.TargetArgs, cancel, progress);
            }, cancel);

            await System.Threading.Tasks.Task.Run(() =>
            { 
                ProcessMonitor.InnoSetupFollowup(spec.Target, exitCode, cancel, progress);
            }, cancel);
        }

        /// <summary>
        /// Same three-stage sequence, applied to this component's spec.
        /// </summary>
        internal async static Task InstallOnCenter(LauncherSpec spec, CancellationToken cancel, IProgress<ProgressStateStaged> progress = null)
        {
            // Unpack InnoSetup self
            await System.Threading.Tasks.Task.Run(() =>
            { 
                ProcessMonitor.InnoSetupPreparation(spec.Target, cancel, progress);
            }, cancel);

            // Run the installer for this product as a child in the UI, such that it shows while the monitor is on the last step
            // but without blocking the UI thread
            ProcessMonitor.InnoSetupExitCode exitCode = await System.Threading.Tasks.Task.Run(() =>
            {
                return ProcessMonitor.LaunchAndMonitorInnoSetup(spec.Target, spec.TargetArgs, cancel, progress);
            }, cancel);

            await System.Threading.Tasks.Task.Run(() =>
            { 
                ProcessMonitor.InnoSetupFollowup(spec.Target, exitCode, cancel, progress);
            }, cancel);
        }

        /// <summary>
        /// Same three-stage sequence, applied to this component's spec.
        /// </summary>
        internal async static Task InstallRichardson(LauncherSpec spec, CancellationToken cancel, IProgress<ProgressStateStaged> progress = null)
        {
            // Unpack InnoSetup self
            await System.Threading.Tasks.Task.Run(() =>
            { 
                ProcessMonitor.InnoSetupPreparation(spec.Target, cancel, progress);
            }, cancel);

            // Run the installer for this product as a child in the UI, such that it shows while the monitor is on the last step
            // but without blocking the UI thread
            ProcessMonitor.InnoSetupExitCode exitCode = await System.Threading.Tasks.Task.Run(() =>
            {
                return ProcessMonitor.LaunchAndMonitorInnoSetup(spec.Target, spec.TargetArgs, cancel, progress);
            }, cancel);

            await System.Threading.Tasks.Task.Run(() =>
            { 
                ProcessMonitor.InnoSetupFollowup(spec.Target, exitCode, cancel, progress);
            }, cancel);
        }

        /// <summary>
        /// Same three-stage sequence, applied to this component's spec.
        /// </summary>
        internal async static Task InstallRSMeans(LauncherSpec spec, CancellationToken cancel, IProgress<ProgressStateStaged> progress = null)
        {
            // Unpack InnoSetup self
            await System.Threading.Tasks.Task.Run(() =>
            { 
                ProcessMonitor.InnoSetupPreparation(spec.Target, cancel, progress);
            }, cancel);

            // Run the installer for this product as a child in the UI, such that it shows while the monitor is on the last step
            // but without blocking the UI thread
            ProcessMonitor.InnoSetupExitCode exitCode = await System.Threading.Tasks.Task.Run(() =>
            {
                return ProcessMonitor.LaunchAndMonitorInnoSetup(spec.Target, spec.TargetArgs, cancel, progress);
            }, cancel);

            await System.Threading.Tasks.Task.Run(() =>
            { 
                ProcessMonitor.InnoSetupFollowup(spec.Target, exitCode, cancel, progress);
            }, cancel);
        }

        /// <summary>
        /// Same three-stage sequence, applied to the API service spec.
        /// </summary>
        internal async static Task InstallAPIService(LauncherSpec spec, CancellationToken cancel, IProgress<ProgressStateStaged> progress = null)
        {
            // Unpack InnoSetup self
            await System.Threading.Tasks.Task.Run(() =>
            { 
                ProcessMonitor.InnoSetupPreparation(spec.Target, cancel, progress);
            }, cancel);

            // Run the installer for this product as a child in the UI, such that it shows while the monitor is on the last step
            // but without blocking the UI thread
            ProcessMonitor.InnoSetupExitCode exitCode = await System.Threading.Tasks.Task.Run(() =>
            {
                return ProcessMonitor.LaunchAndMonitorInnoSetup(spec.Target, spec.TargetArgs, cancel, progress);
            }, cancel);

            await System.Threading.Tasks.Task.Run(() =>
            { 
                ProcessMonitor.InnoSetupFollowup(spec.Target, exitCode, cancel, progress);
            }, cancel);
        }

        /// <summary>
        /// Same three-stage sequence, applied to the data provider service spec.
        /// </summary>
        internal async static Task InstallDataProviderService(LauncherSpec spec, CancellationToken cancel, IProgress<ProgressStateStaged> progress = null)
        {
            // Unpack InnoSetup self
            await System.Threading.Tasks.Task.Run(() =>
            { 
                ProcessMonitor.InnoSetupPreparation(spec.Target, cancel, progress);
            }, cancel);

            // Run the installer for this product as a child in the UI, such that it shows while the monitor is on the last step
            // but without blocking the UI thread
            ProcessMonitor.InnoSetupExitCode exitCode = await System.Threading.Tasks.Task.Run(() =>
            {
                return ProcessMonitor.LaunchAndMonitorInnoSetup(spec.Target, spec.TargetArgs, cancel, progress);
            }, cancel);

            await System.Threading.Tasks.Task.Run(() =>
            { 
                ProcessMonitor.InnoSetupFollowup(spec.Target, exitCode, cancel, progress);
            }, cancel);
        }

        /// <summary>
        /// Same three-stage sequence, applied to this integration's spec.
        /// </summary>
        internal async static Task InstallSAPIntegration(LauncherSpec spec, CancellationToken cancel, IProgress<ProgressStateStaged> progress = null)
        {
            // Unpack InnoSetup self
            await System.Threading.Tasks.Task.Run(() =>
            { 
                ProcessMonitor.InnoSetupPreparation(spec.Target, cancel, progress);
            }, cancel);

            // Run the installer for this product as a child in the UI, such that it shows while the monitor is on the last step
            // but without blocking the UI thread
            ProcessMonitor.InnoSetupExitCode exitCode = await System.Threading.Tasks.Task.Run(() =>
            {
                return ProcessMonitor.LaunchAndMonitorInnoSetup(spec.Target, spec.TargetArgs, cancel, progress);
            }, cancel);

            await System.Threading.Tasks.Task.Run(() =>
            { 
                ProcessMonitor.InnoSetupFollowup(spec.Target, exitCode, cancel, progress);
            }, cancel);
        }

        /// <summary>
        /// Same three-stage sequence, applied to the timesheet collector spec.
        /// </summary>
        internal async static Task InstallTimesheetCollector(LauncherSpec spec, CancellationToken cancel, IProgress<ProgressStateStaged> progress = null)
        {
            // Unpack InnoSetup self
            await System.Threading.Tasks.Task.Run(() =>
            { 
                ProcessMonitor.InnoSetupPreparation(spec.Target, cancel, progress);
            }, cancel);

            // Run the installer for this product as a child in the UI, such that it shows while the monitor is on the last step
            // but without blocking the UI thread
            ProcessMonitor.InnoSetupExitCode exitCode = await System.Threading.Tasks.Task.Run(() =>
            {
                return ProcessMonitor.LaunchAndMonitorInnoSetup(spec.Target, spec.TargetArgs, cancel, progress);
            }, cancel);

            await System.Threading.Tasks.Task.Run(() =>
            { 
                ProcessMonitor.InnoSetupFollowup(spec.Target, exitCode, cancel, progress);
            }, cancel);
        }

        /// <summary>
        /// Same three-stage sequence, applied to the timesheet sync handler spec. The bodies of all
        /// these methods are identical, so a change to the stage order must be repeated in each
        /// one.
        /// </summary>
        internal async static Task InstallTimesheetSyncHandler(LauncherSpec spec, CancellationToken cancel, IProgress<ProgressStateStaged> progress = null)
        {
            // Unpack InnoSetup self
            await System.Threading.Tasks.Task.Run(() =>
            { 
                ProcessMonitor.InnoSetupPreparation(spec.Target, cancel, progress);
            }, cancel);

            // Run the installer for this product as a child in the UI, such that it shows while the monitor is on the last step
            // but without blocking the UI thread            
            ProcessMonitor.InnoSetupExitCode exitCode = await System.Threading.Tasks.Task.Run(() =>
            {
                // A null progress is passed through to ProcessMonitor as it stands. The default
                // for this parameter is null, so the monitor receives null whenever the caller
                // omits it.
                return ProcessMonitor.LaunchAndMonitorInnoSetup(spec.Target, spec.TargetArgs, cancel, progress);
            }, cancel);

            await System.Threading.Tasks.Task.Run(() =>
            { 
                // Any exception from the follow-up stage propagates to the caller through the
                // returned Task.
                ProcessMonitor.InnoSetupFollowup(spec.Target, exitCode, cancel, progress);
            }, cancel);
        }
    }
}
