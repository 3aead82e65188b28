/*
 * Carries one launcher button's settings and performs its action when the button is used.
 * ExecuteButton stores the owning form and dispatches on Type. Installer and application buttons
 * run a license prompt, a signature check and three awaited stages on worker tasks: preparation,
 * launch and monitoring, then follow-up. Directory, file and browser buttons hand a path or URI to
 * Process.Start, while function and plugin buttons show the contact form or run the update check.
 * Flags inside TargetArgs switch on the license prompt, the progress form and cancellation.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;
using INFO = System.Diagnostics.FileVersionInfo;
using Core = ElraLia.Core;
using System.Collections.Generic;
using System.Collections.Concurrent;

namespace ElraLia.Estimate.Launcher
{
    [Serializable]
    public class LauncherSpec
    {
        /// <summary>
        /// Flags are found with a case-sensitive substring test on TargetArgs. The whole TargetArgs
        /// string, flags included, is handed to the ProcessMonitor launch call.
        /// </summary>
        private const string kShowLicense  = @"-showLicense";     // Show license agreement
        private const string kShowProgress = @"-showProgress";    // Show progress meter or modal dialog
        private const string kAllowCancel  = @"-allowCancel";     // Allow cancellation to occur
        
        /// <summary>
        /// Owner for every form this instance opens; replaced on each ExecuteButton call, and null
        /// when no parent is given.
        /// </summary>
        private Form mParent;
        /// <summary>
        /// Most recent contact form shown by ShowContacts, kept so the next call can dispose it.
        /// </summary>
        private Form mContactForm;

        /// <summary>
        /// Button identifier
        /// </summary>
        internal int Id;

        /// <summary>
        /// Displayed button text
        /// </summary>
        internal string Text = String.Empty;

        /// <summary>
        /// Tab stop flag
        /// </summary>
        internal bool TabStop;

        /// <summary>
        /// Type of button
        /// </summary>
        internal LauncherButtonType Type;

        /// <summary>
        /// Executable or document target
        /// </summary>
        internal FileSystemInfo Target;

        /// <summary>
        /// Executable arguments or base url reference
        /// </summary>
        internal string TargetArgs = String.Empty;

        /// <summary>
        /// Network target location
        /// </summary>
        internal Uri Url;

        /// <summary>
        /// Client function
        /// </summary>
        internal LauncherFunctionType Function;

        /// <summary>
        /// Software update manager plugin
        /// </summary>
        internal LauncherPluginType Plugin;

        /// <summary>
        /// Execute button specification
        /// </summary>
        internal async Task ExecuteButton(Form parent = null)
        {
            // Stored before dispatch because the helper methods read the parent from this field
            // rather than from a parameter.
            mParent = parent;

            // Directory, File, Browser and Function run synchronously; the other three are
            // awaited. A Type with no matching case does nothing.
            switch (Type)
            {
                case LauncherButtonType.InnoSetup:
                    await ExecuteInnoSetupButton();
                    break;
                case LauncherButtonType.Application:
                    await ExecuteApplicationButton();
                    break;
                case LauncherButtonType.Directory:
                    ExecuteDirectoryButton();
                    break;
                case LauncherButtonType.File:
                    ExecuteFileButton();
                    break;
                case LauncherButtonType.Browser:
                    ExecuteBrowserButton();
                    break;
                case LauncherButtonType.Function:
                    ExecuteFunctionButton();
                    break;
                case LauncherButtonType.Plugin:
                    await ExecutePluginButton ();
                    break;
            }
        }

        /// <summary>
        /// Execute Inno Setup button activity
        /// </summary>
        /// <returns></returns>
        private async Task ExecuteInnoSetupButton()
        {
            try
            {
                // The staged progress form supplies both the progress sink and the cancellation
                // token. It is not shown here, and it is disposed when the block ends, whether the
                // stages finish or an exception leaves.
                using (Core.ProgressFormStaged pf = new Core.ProgressFormStaged (mParent))
                {
                    var progress = pf.Progress;
                    var cancel = pf.CancelToken;
                    
                    cancel.ThrowIfCancellationRequested();

                    // Declining the license returns before any signature check or process work.
                    if (TargetArgs.Contains(kShowLicense) && !LicenseForm.ShowLicenseForm(mParent, cancel))
                    {
                        return;
                    }
                    // Only an existing file is checked; a missing file or a directory skips the
                    // check. An untrusted file raises CodeSigningException, which is not caught
                    // here and reaches the caller of ExecuteButton.
                    if ((Target is FileInfo info) && info.Exists && !Core.CodeSigning.IsTrusted(info))
                    {
                        throw new Core.CodeSigningException("Digital Signature Verification Failed: " + info.FullName);
                    }

                    // The stages run in order on the thread pool, and the launch stage's exit code
                    // feeds the follow-up stage. If the token is already cancelled, Task.Run does
                    // not start the stage, and awaiting it throws TaskCanceledException, which the
                    // outer catch absorbs.
                    await Task.Run(() => Core.ProcessMonitor.InnoSetupPreparation(Target, cancel, progress), cancel);

                    var exitCode = await Task.Run(()
                        => Core.ProcessMonitor.LaunchAndMonitorInnoSetup(Target, TargetArgs, cancel, progress), cancel);

                    await Task.Run(() 
                        => Core.ProcessMonitor.InnoSetupFollowup(Target, exitCode, cancel, progress), cancel);
                }
            }
            catch (TaskCanceledException) { }
        }

        /// <summary>
        /// Execute application button actions
        /// </summary>
        /// <returns></returns>
        private async Task ExecuteApplicationButton()
        {
            // A default CancellationToken can never be cancelled, so without -allowCancel the
            // stages below cannot be stopped from the progress form.
            CancellationToken cancel = new CancellationToken();

            // Unlike the installer path, the license form here is shown before the progress form
            // exists and without a token.
            if (TargetArgs.Contains(kShowLicense))
            {
                if (!LicenseForm.ShowLicenseForm(mParent))
                {
                    return;
                }
            }

            using (Core.ProgressFormStaged pf = new Core.ProgressFormStaged (mParent))
            {
                // Stays null unless -showProgress is given, and in that case the ProcessMonitor
                // calls receive no progress sink.
                IProgress<Core.ProgressStateStaged> progress = null;

                try
                {
                    // With -showProgress the form is shown modeless, owned by and topmost over the
                    // parent; without it the form is created but never shown.
                    if (TargetArgs.Contains(kShowProgress))
                    {
                        progress = pf.Progress;
                        pf.Owner = mParent;
                        pf.TopMost = true;
                        pf.Show(mParent);
                    }
                    
                    if (TargetArgs.Contains(kAllowCancel))
                    {
                        cancel = pf.CancelToken;
                    }
                    // Same signature rule as the installer path. The exception escapes this
                    // method, since only TaskCanceledException is caught.
                    if ((Target is FileInfo info) && info.Exists && !Core.CodeSigning.IsTrusted(info))
                    {
                        throw new Core.CodeSigningException("Digital Signature Verification Failed: " + info.FullName);
                    }

                    // Same three ordered stages as the installer path, using the
                    // application-specific ProcessMonitor calls.
                    await Task.Run(() 
                        => Core.ProcessMonitor.ApplicationPreparation(Target, cancel, progress), cancel);

                    var exitCode = await Task.Run(() 
                        => Core.ProcessMonitor.LaunchAndMonitorApplication(Target, TargetArgs, cancel, progress), cancel);

                    await Task.Run(() 
                        => Core.ProcessMonitor.ApplicationFollowup(Target, exitCode, cancel, progress), cancel);
               }
                catch (TaskCanceledException) { }
            }
        }

        /// <summary>
        /// Execute directory button processing
        /// </summary>
        /// <returns></returns>
        private void ExecuteDirectoryButton()
        {
            try
            {
                // Any failure is caught and discarded, including a null Target when the settings
                // gave no usable path.
                Process.Start(Target.FullName);
            }
            catch (Exception exc)
            {
                // ToString only reads the exception; nothing is logged or shown.
                exc.ToString();  // eat the exception
            }
        }

        /// <summary>
        /// Execute file button processing
        /// </summary>
        /// <returns></returns>
        private void ExecuteFileButton()
        {
            try
            {
                Process.Start(Target.FullName);
            }
            catch (Exception exc)
            {
                exc.ToString();  // eat the exception
            }
        }

        /// <summary>
        /// Execute browser button processing
        /// </summary>
        /// <returns></returns>
        private void ExecuteBrowserButton()
        {
            try
            {
                // AbsoluteUri gives the full escaped URI. If Url is null because the setting was
                // blank or not an absolute URI, the resulting exception is caught like any other.
                Process.Start(Url.AbsoluteUri);
            }
            catch (Exception exc)
            {
                exc.ToString();  // eat the exception
            }
        }

        /// <summary>
        /// Execute function button processing
        /// </summary>
        /// <returns></returns>
        private void ExecuteFunctionButton()
        {
            // Only ShowContacts is handled; any other Function value does nothing.
            if (Function == LauncherFunctionType.ShowContacts)
            {
                ShowContacts ();
            }
        }
        
        /// <summary>
        /// Execute plugin button processing
        /// </summary>
        /// <returns></returns>
        private async Task ExecutePluginButton()
        {
            // Only CheckForUpdate is handled; any other Plugin value completes at once.
            if (Plugin == LauncherPluginType.CheckForUpdate)
            {
                await CheckForUpdate ();
            }
        }

        /// <summary>
        /// Execute Master Inno Setup button activity
        /// </summary>
        /// <returns></returns>
        private async Task ExecuteMasterInnoSetupButton()
        {
            // Uses the same cancellation and license steps as the installer path, then lets the
            // user pick components in a modal SelectionForm.
            try
            {
                using (Core.ProgressFormStaged pf = new Core.ProgressFormStaged(mParent))
                {
                    var progress = pf.Progress;
                    var cancel = pf.CancelToken;

                    cancel.ThrowIfCancellationRequested();

                    if (TargetArgs.Contains(kShowLicense) && !LicenseForm.ShowLicenseForm(mParent, cancel))
                    {
                        return;
                    }
                    List<InstallSelections> selections = null;
                    
                    // The selection form is disposed before any install starts. Any dialog result
                    // other than OK ends the method without installing anything.
                    using (SelectionForm select = new SelectionForm (mParent, cancel))
                    {
                        if (select.ShowDialog (mParent) != DialogResult.OK)
                        {
                            return;
                        }
                        selections = select.Selections;
                    }
                    if (selections != null)
                    {
                        // Selections install one at a time in list order, each awaited before the
                        // next, all sharing one token and progress sink. Each gets a fresh
                        // LauncherSpec with default field values, not this instance. A selection
                        // with no matching case is skipped.
                        foreach (var selection in selections)
                        {
                            switch (selection)
                            {
                                case InstallSelections.ClientStandalone:
                                    await InstallDrivers.InstallClientStandalone (new LauncherSpec (), cancel, progress);
                                    break;
                                case InstallSelections.ClientNetwork:
                                    await InstallDrivers.InstallClientNetwork (new LauncherSpec (), cancel, progress);
                                    break;
                                case InstallSelections.ServerService:
                                    await InstallDrivers.InstallNetworkServer (new LauncherSpec (), cancel, progress);
                                    break;
                                case InstallSelections.SqlServerExpress:
                                    await InstallDrivers.InstallSqlServerExpress (new LauncherSpec (), cancel, progress);
                                    break;
                                case InstallSelections.LicenseServer:
                                    await InstallDrivers.InstallLicenseServer (new LauncherSpec (), cancel, progress);
                                    break;
                                case InstallSelections.NetworkClientPortal:
                                    await InstallDrivers.InstallNetworkClientPortal (new LauncherSpec (), cancel, progress);
                                    break;
                                case InstallSelections.InfoMine:
                                    await InstallDrivers.InstallInfoMine (new LauncherSpec (), cancel, progress);
                                    break;
                                case InstallSelections.Drarotro:
                                    await InstallDrivers.InstallDrarotro (new LauncherSpec (), cancel, progress);
                                    break;
                                case InstallSelections.OnCenter:
                                    await InstallDrivers.InstallOnCenter (new LauncherSpec (), cancel, progress);
                                    break;
                                case InstallSelections.Richardson:
                                    await InstallDrivers.InstallRichardson (new LauncherSpec (), cancel, progress);
                                    break;
                                case InstallSelections.RSMeans:
                                    await InstallDrivers.InstallRSMeans (new LauncherSpec (), cancel, progress);
                                    break;
                                case InstallSelections.APIService:
                                    await InstallDrivers.InstallAPIService (new LauncherSpec (), cancel, progress);
                                    break;
                                case InstallSelections.DataProviderService:
                                    await InstallDrivers.InstallDataProviderService (new LauncherSpec (), cancel, progress);
                                    break;
                                case InstallSelections.SAPIntegration:
                                    await InstallDrivers.InstallSAPIntegration (new LauncherSpec (), cancel, progress);
                                    break;
                                case InstallSelections.TimesheetCollector:
                                    await InstallDrivers.InstallTimesheetCollector (new LauncherSpec (), cancel, progress);
                                    break;
                                case InstallSelections.TimesheetSyncHandler:
                                    await InstallDrivers.InstallTimesheetSyncHandler (new LauncherSpec (), cancel, progress);
                                    break;
                            }
                        }
                    }
                }
            }
            catch (TaskCanceledException) { }
        }

        /// <summary>
        /// Display Contact Form
        /// </summary>
        private void ShowContacts()
        {
            // The previous form is set aside and the field cleared first. The new modeless form is
            // then shown and stored, and only then is the old one disposed, so this instance
            // tracks at most one contact form.
            var tmpForm = mContactForm;
            mContactForm = null;

            var newForm = new ContactForm(mParent);
            newForm.Owner = mParent;
            newForm.TopMost = true;
            newForm.Show(mParent);

            mContactForm = newForm;
            tmpForm?.Dispose();
        }

        /// <summary>
        /// Check for software updates if any are available
        /// </summary>
        /// <returns></returns>
        private async Task CheckForUpdate()
        {
            // The ProgressFormDownUp form provides the token and progress sink and is disposed
            // when the method ends.
            using (Core.ProgressFormDownUp pf = new Core.ProgressFormDownUp (mParent))
            {
                var progress = pf.Progress;
                var cancel = pf.CancelToken;

                // On TaskCanceledException, a new default ProgressStateDownUp is reported through
                // the form's progress sink before the form is disposed.
                try
                {
                    cancel.ThrowIfCancellationRequested();

                    var downloads = new ConcurrentBag<Core.DownloadInfo>();

                    // The form is shown and DownloadUpdates runs only when the bag holds at least
                    // one entry.
                    if (downloads.Count > 0)
                    {
                        pf.Owner = mParent;
                        pf.TopMost = true;
                        pf.Show(mParent);
                        await DownloadUpdates (downloads, cancel, progress);
                    }
                }
                catch (TaskCanceledException) { ((IProgress<Core.ProgressStateDownUp>)progress).Report(new Core.ProgressStateDownUp()); }
            }
        }

        /// <summary>
        /// Check to see if a software update is available
        /// </summary>
        /// <param name="info"></param>
        /// <param name="cancel"></param>
        /// <param name="progress"></param>
        /// <returns></returns>
        private async Task<bool> IsUpdateAvailable(Core.DownloadInfo info, CancellationToken cancel, IProgress<Core.ProgressStateDownUp> progress = null)
        {
            // Each check opens its own HTTPS downloader with a new authorization object, disposed
            // when the check returns.
            using (Core.HTTPSDownload http = new Core.HTTPSDownload (new Core.HTTPSAuthorization (), cancel, progress))
            {
                // The server's hash for the source is compared with the local destination file,
                // and a mismatch counts as an available update.
                var hash = await http.GetComponentHash(info.Source);
                return !Core.SHA1.VerifyHash(info.Destination, hash);
            }
        }

        /// <summary>
        /// Download a set of software updates
        /// </summary>
        /// <param name="downloads"></param>
        /// <param name="cancel"></param>
        /// <param name="progress"></param>
        /// <returns></returns>
        private async Task DownloadUpdates(ConcurrentBag<Core.DownloadInfo> downloads, CancellationToken cancel, IProgress<Core.ProgressStateDownUp> progress = null)
        {
            // One downloader handles the whole bag and is disposed only after DownloadFiles
            // completes or throws.
            using (Core.HTTPSDownload http = new Core.HTTPSDownload (new Core.HTTPSAuthorization (), cancel, progress))
            {
                await http.DownloadFiles(downloads);
            }
        }
    }
}
