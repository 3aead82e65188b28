/*
 * Shows a progress dialog for each job while job operations run, driven by
 * JobOperationStatusNotification requests. ProcessRequest works under a shared lock. A Start stage
 * closes any dialog still open for that job, then launches a new dialog on its own background
 * thread with its own message loop, and waits until that thread has put the dialog in the static
 * job-to-dialog map. Later stages advance the existing dialog's spinners through FinishOperation.
 * A dialog closes itself when its last step completes, when the server proxy shuts down or when
 * its job is gone, and CloseSafely removes it from the map so a new Start for the same job can
 * register.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using TalvoNix.NetworkServices.BidBuild.Common;
using TalvoNix.NetworkServices.Common;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices.GUI
{
    public class JobOperationStatusHandler : BaseRequestConsumer
    {
        /// <summary>
        /// The only instance, since the constructor is private.
        /// </summary>
        public static readonly JobOperationStatusHandler Instance = new JobOperationStatusHandler();

        /// <summary>
        /// Guards mDialogsByJobUID and also serves as the monitor for the Wait/Pulse handshake
        /// between StartNewOperation and JobOperationStatusDialog.Run.
        /// </summary>
        private static readonly object mDialogsLockObject = new object();
        /// <summary>
        /// Holds at most one registered dialog per job. Run uses Add, so CloseSafely must remove an
        /// entry before another dialog for the same job can register.
        /// </summary>
        private static readonly Dictionary<Guid, JobOperationStatusDialog> mDialogsByJobUID = new Dictionary<Guid, JobOperationStatusDialog>();

        /// <summary>
        /// Milliseconds of pause on the dialog's own thread before the next step's spinner starts.
        /// </summary>
        private const int SleepBetweenSteps = 50;
        /// <summary>
        /// Milliseconds of pause after the final step before the dialog closes.
        /// </summary>
        private const int SleepBeforeClose = 300;

        private JobOperationStatusHandler()
            : base(ThreadingModel.MultipleSeparateBackgroundThreads)
        { }

        public override string[] GetTypesConsumed()
        {
            return new[] { "JobOperationStatusNotification" };
        }

        /// <summary>
        /// Returns true on every path, including ignored and out-of-order notifications, and
        /// response and result are always null.
        /// </summary>
        protected override bool ProcessRequest(IRequest request, out IRequest response,
            out object result)
        {
            response = null;
            result = null;

            if (request.Type == "JobOperationStatusNotification")
            {
                var status = (JobOperationStatus)request.Data;
                // Notifications for the BidMaster.StaticUID job never get a dialog.
                if (status.JobUID == BidMaster.StaticUID)
                {
                    return true;
                }

                // Monitor is reentrant, so CloseSafely, reached from FinishPreviousOperation on
                // this thread, can take the same lock again. StartNewOperation's Wait releases the
                // lock while the dialog thread registers.
                lock (mDialogsLockObject)
                {
                    mDialogsByJobUID.TryGetValue(status.JobUID, out var dialog);
                    if (status.Stage == JobOperationStatus.OperationStage.Start)
                    {
                        if (dialog != null)
                        {
                            // Removes the old entry from the map before the new dialog's Run calls
                            // Add, which would otherwise throw on the duplicate job key.
                            FinishPreviousOperation(dialog);
                        }

                        StartNewOperation(status);
                    }
                    else if (dialog == null)
                    {
                        // A non-Start stage with no registered dialog is only logged and nothing
                        // is shown.
                        LogManager.Log(Level.Error, $"Received {"JobOperationStatusNotification"} out of order: {status}");
                    }
                    else
                    {
                        // FinishOperation ignores this value unless it is still in the dialog's
                        // remaining list.
                        dialog.FinishOperation(status.Operations);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Marks every still-pending step done without closing. FinishOperation completes each
        /// remaining step at or below the value given, and the last remaining step is the largest.
        /// A dialog with nothing left reports 0 and skips that call. Both cases are logged as
        /// errors before the old dialog is closed.
        /// </summary>
        private void FinishPreviousOperation(JobOperationStatusDialog dialog)
        {
            var remainingOperations = dialog.LastRemainingOperation;
            if (remainingOperations != 0)
            {
                LogManager.Log(Level.Error, $"Finishing {remainingOperations} for previous {nameof(JobOperationStatusDialog)} for job {dialog.JobUID}");
                dialog.FinishOperation(remainingOperations, false);
            }

            LogManager.Log(Level.Error, $"Closing previous {nameof(JobOperationStatusDialog)} for job {dialog.JobUID}");
            dialog.CloseSafely();
        }

        /// <summary>
        /// Called with mDialogsLockObject held. The thread starts before Wait, but Run cannot Pulse
        /// until it acquires the lock, which Wait releases. So the pulse cannot be lost, and the
        /// caller resumes only after the dialog has registered or its construction failed.
        /// </summary>
        private void StartNewOperation(JobOperationStatus status)
        {
            var thread = new System.Threading.Thread(() => JobOperationStatusDialog.Run(status))
            {
                IsBackground = true,
                Name = "JobOperationStatusDialogThread"
            };

            ThreadCultureHelper.AssignCulture(thread);
            thread.Start();

            System.Threading.Monitor.Wait(mDialogsLockObject);
        }

        /// <summary>
        /// Progress window listing the requested steps as numbered spinners joined by vertical
        /// lines. Each instance runs on the thread that StartNewOperation starts for it.
        /// </summary>
        private class JobOperationStatusDialog : Form
        {
            /// <summary>
            /// Requested flags still pending, in the order Enum.GetValues returns them (ascending
            /// by value). FinishOperation removes them from the front.
            /// </summary>
            private List<JobOperationStatus.OperationFlags> RemainingOperations { get; } =
                new List<JobOperationStatus.OperationFlags>();

            /// <summary>
            /// Maps each step to its own spinner, the next step's spinner and the line between
            /// them. The final step maps to (its spinner, null, null), which FinishOperation reads
            /// as the end.
            /// </summary>
            private Dictionary<JobOperationStatus.OperationFlags, (ProgressSpinnerControl Source, ProgressSpinnerControl Dest, Panel ConnectionLine)> ControlsByOperation { get; } =
                new Dictionary<JobOperationStatus.OperationFlags, (ProgressSpinnerControl Source, ProgressSpinnerControl Dest, Panel ConnectionLine)>();

            /// <summary>
            /// Pulses in finally so the waiting caller is released even when the constructor or Add
            /// throws; that exception then ends this thread without a dialog. Application.Run gives
            /// the dialog a message loop on this thread, and the loop ends when the form closes.
            /// </summary>
            public static void Run(JobOperationStatus status)
            {
                JobOperationStatusDialog dialog;
                try
                {
                    dialog = new JobOperationStatusDialog(status.JobUID, status.Operations);
                    lock (mDialogsLockObject)
                    {
                        mDialogsByJobUID.Add(status.JobUID, dialog);
                    }
                }
                finally
                {
                    lock (mDialogsLockObject)
                    {
                        System.Threading.Monitor.Pulse(mDialogsLockObject);
                    }
                }

                System.Windows.Forms.Application.Run(dialog);
            }

            public JobOperationStatusDialog(Guid jobUid, JobOperationStatus.OperationFlags operations)
            {
                JobUID = jobUid;
                Operations = operations;

                // Example: Operations holding flags valued 1 and 4 gives RemainingOperations [1,
                // 4]. A flag valued 0 is never added, because the test needs a non-zero overlap.
                foreach (var flag in (JobOperationStatus.OperationFlags[]) Enum.GetValues(typeof(JobOperationStatus.OperationFlags)))
                {
                    if ((Operations & flag) > 0)
                    {
                        RemainingOperations.Add(flag);
                    }
                }

                InitializeComponent();

                InitJobOperationControls();

                // Job may be null. The title then has no code, and the visibility watcher closes
                // the dialog on its first check.
                Job = JobFactory.GetFactory().GetJob(jobUid);

                var jobLabel = Job == null ? string.Empty : Job.ReadableCode;
                // Export takes precedence over UpgradeData, and with neither flag the title uses
                // the loading verb.
                var titleBarVerb = UIContent.JobOperationStatusHandlerLoading;
                if ((operations & JobOperationStatus.OperationFlags.Export) > 0)
                {
                    titleBarVerb = UIContent.JobOperationStatusHandlerSaving;
                }
                else if ((operations & JobOperationStatus.OperationFlags.UpgradeData) > 0)
                {
                    titleBarVerb = UIContent.JobOperationStatusHandlerUpgrading;
                }

                Text = $"{titleBarVerb} {jobLabel}";
            }

            public Guid JobUID { get; }
            /// <summary>
            /// 0 when no steps remain.
            /// </summary>
            public JobOperationStatus.OperationFlags LastRemainingOperation => RemainingOperations.LastOrDefault();
            private Job Job { get; }
            private JobOperationStatus.OperationFlags Operations { get; }

            private void InitializeComponent()
            {
                AutoScaleBaseSize = new System.Drawing.Size(5, 13);
                ClientSize = new System.Drawing.Size(432, 258);
                ControlBox = false;
                Cursor = Cursors.WaitCursor;
                FormBorderStyle = FormBorderStyle.FixedToolWindow;
                MaximizeBox = false;
                MinimizeBox = false;
                Name = $"JobOperationStatusDialog{JobUID}";
                ShowInTaskbar = false;
                StartPosition = FormStartPosition.CenterScreen;
                TopMost = true;
            }

            /// <summary>
            /// Together with TopMost, bringing the form to the front on each activation keeps the
            /// dialog above other windows.
            /// </summary>
            protected override void OnActivated(EventArgs e)
            {
                base.OnActivated(e);
                BringToFront();
            }

            /// <summary>
            /// Lays spinners down a column with labels to their right. connectionHeight is half the
            /// width difference between an animated and a resting spinner, so each line starts that
            /// far inside its upper spinner and ends that far inside the lower one. With widths 40
            /// and 30, connectionHeight is 5, spacing is 20, the first spinner sits at (19, 19) and
            /// each line is 30 high.
            /// </summary>
            private void InitJobOperationControls()
            {
                const int connectionWidth = 1;
                var connectionHeight = (ProgressSpinnerControl.AnimatedSize.Width - ProgressSpinnerControl.NonAnimatedSize.Width) / 2;
                var textLeft = 16 - connectionHeight;
                var textTop = 2;
                var labelWidth = 400;

                var spacing = 30 - connectionHeight * 2;
                var x = 24 - connectionHeight;
                var y = x;

                JobOperationStatus.OperationFlags prevOp = 0;
                ProgressSpinnerControl prevControl = null;
                Panel prevConnectionControl = null;
                var index = 1;
                foreach (var op in RemainingOperations)
                {
                    var current = new ProgressSpinnerControl { Location = new System.Drawing.Point(x, y), Text = (index++).ToString() };
                    current.Name = $"spin{op}";
                    Controls.Add(current);

                    var label = new Label
                    {
                        Font = new System.Drawing.Font("Tahoma", 10f),
                        Text = JobOperationStatus.GetOperationDescription(op),
                        TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
                        Location = new System.Drawing.Point(current.Right + textLeft - textTop, y),
                        Size = new System.Drawing.Size(labelWidth, current.Height),
                        Name = $"lbl{op}"
                    };
                    Controls.Add(label);

                    Panel connectionControl = null;
                    var isLastOperation = op == LastRemainingOperation;
                    if (!isLastOperation)
                    {
                        connectionControl = new Panel
                        {
                            Top = current.Bottom - connectionHeight,
                            Left = x + current.Width / 2,
                            Width = connectionWidth,
                            Height = spacing + connectionHeight * 2,
                            BackColor = ProgressSpinnerControl.StartTextColor
                        };
                        Controls.Add(connectionControl);
                    }

                    // With exactly one step, its spinner animates at once and the step maps to
                    // itself with no next spinner.
                    if (isLastOperation && prevOp == 0)
                    {
                        current.BeginAnimation();
                        ControlsByOperation.Add(op, (current, null, null));
                        Height = current.Bottom + spacing;
                        return;
                    }

                    // From the second step on, the previous step is recorded as pointing at this
                    // spinner. The empty-map check makes sure only the first step's spinner starts
                    // animating.
                    if (prevOp != 0)
                    {
                        if (ControlsByOperation.Count == 0)
                        {
                            prevControl.BeginAnimation();
                        }

                        // Raises the line above the spinners it overlaps at both ends.
                        prevConnectionControl.BringToFront();
                        ControlsByOperation.Add(prevOp, (prevControl, current, prevConnectionControl));

                        // The last step maps to itself with no next spinner, which FinishOperation
                        // treats as the end. The height is set here; with exactly one operation
                        // this point is never reached and the single step is recorded above.
                        if (isLastOperation)
                        {
                            ControlsByOperation.Add(op, (current, null, null));
                            Height = current.Bottom + spacing;
                            return;
                        }
                    }

                    prevOp = op;
                    prevControl = current;
                    prevConnectionControl = connectionControl;
                    y = current.Bottom + spacing;
                }
            }

            protected override void OnVisibleChanged(EventArgs e)
            {
                base.OnVisibleChanged(e);

                if (Visible)
                {
                    // Polls every 500 ms on a pool thread while the form is shown. It closes the
                    // dialog once the server proxy has shut down or the job is missing or deleted,
                    // and the loop ends when the form stops being visible.
                    System.Threading.Tasks.Task.Run(() =>
                    {
                        while (Visible)
                        {
                            if (BusinessObjectFactory.ServerProxy.IsShutDown
                                || Job == null || Job.IsDeleted)
                            {
                                CloseSafely();
                                return;
                            }

                            System.Threading.Thread.Sleep(500);
                        }
                    });
                }
            }

            /// <summary>
            /// Runs on the dialog's thread. Because RemainingOperations is ascending, the loop
            /// removes from the front every step up to and including complete, and i-- keeps the
            /// index at 0. Example: remaining [1, 2, 4] and complete 2 removes 1 and 2, thickens
            /// the line into step 4 and starts its spinner. A later complete 4 reaches the null
            /// Dest and closes the dialog after 300 ms, unless closeIfComplete is false.
            /// </summary>
            public void FinishOperation(JobOperationStatus.OperationFlags complete, bool closeIfComplete = true)
            {
                GuiThreadInvoker.AutoBeginInvoke(this, () =>
                {
                    // Repeated or unknown steps are ignored.
                    if (!RemainingOperations.Contains(complete))
                    {
                        return;
                    }

                    for (var i = 0; i < RemainingOperations.Count && complete >= RemainingOperations[i]; ++i)
                    {
                        var op = RemainingOperations[i];
                        RemainingOperations.RemoveAt(i--);

                        if (ControlsByOperation.TryGetValue(op, out var pair))
                        {
                            pair.Source.EndAnimation();

                            if (pair.Dest != null)
                            {
                                System.Threading.Thread.Sleep(SleepBetweenSteps);
                                // Thickens the finished link and shifts it left by one pixel so it
                                // stays centred under the spinner.
                                pair.ConnectionLine.Width = 2;
                                pair.ConnectionLine.Left -= 1;
                                pair.Dest.BeginAnimation();
                            }
                            else if (closeIfComplete)
                            {
                                System.Threading.Thread.Sleep(SleepBeforeClose);
                                CloseSafely();
                                return;
                            }
                        }
                    }
                });
            }

            /// <summary>
            /// Only the dialog currently registered for its job removes itself and closes, so later
            /// calls from the watcher, FinishOperation or a newer Start return early. The map entry
            /// is dropped under the lock at once, while Close and the main window refresh are
            /// posted to the dialog's thread.
            /// </summary>
            public void CloseSafely()
            {
                lock (mDialogsLockObject)
                {
                    if (!mDialogsByJobUID.TryGetValue(JobUID, out var dialog) || dialog != this)
                    {
                        return;
                    }

                    mDialogsByJobUID.Remove(JobUID);
                }

                GuiThreadInvoker.AutoBeginInvoke(this, () =>
                {
                    Close();
                    DialogManager.Instance.RefreshMainMdiWindow();
                });
            }
        }
    }
}
