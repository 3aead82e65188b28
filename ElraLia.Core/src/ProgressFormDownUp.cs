/*
 * Shows one overall task and up to four transfer rows, each with a bar, a prompt and a finish-time
 * label. Worker code sends ProgressStateDownUp snapshots through Progress, which marshals them
 * onto the form's thread and into ReportProgress. The constructor removes the cancel button's
 * space, and the first read of CancelToken adds it back. The cancel button runs RequestCancel,
 * which switches the display to a canceling state before signalling the token. Escape, Ctrl+C and
 * Ctrl+period signal the token directly. Since the form has no control box, pressing the left
 * button on most of its areas drags the window.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace ElraLia.Core
{
    /// <summary>
    /// Displays a progress bar form with the ability to update the UI from other threaded
    /// code.
    /// </summary>
    /// <seealso cref="System.Windows.Forms.Form"/>
    public partial class ProgressFormDownUp : Form
    {
        /// <summary>
        /// Parent control to center on.
        /// </summary>
        private Form mParent;

        /// <summary>
        /// Progress object that allows for marshaling between threads.
        /// </summary>
        private readonly Progress<ProgressStateDownUp> mProgress;

        /// <summary>
        /// Cancel flag, allowing for the progress form to be closed when needed.
        /// </summary>
        private readonly CancellationTokenSource mCancel;

        /// <summary>
        /// Flag to indicate if the cancel button was made visible ... Basically, if the button
        /// has been visible yet.
        /// </summary>
        private bool mCancelEnabled;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressFormDownUp"/> class.
        /// </summary>
        /// <param name="parent">Parent to center on.</param>
        public ProgressFormDownUp(Form parent = null)
        {
            // InitializeComponent must run first because the layout arithmetic below reads the
            // table's rows and the button's height, and those exist only after it.
            InitializeComponent();

            mParent = parent;
            // Progress<T> captures the SynchronizationContext current when it is created, so
            // constructing the form on the UI thread makes reports from worker threads run
            // ReportProgress on that thread.
            mProgress = new Progress<ProgressStateDownUp>(ReportProgress);
            mCancel = new CancellationTokenSource();

            // The button sits in row 19, so row is 18 and row - 2 is 16, a 16-pixel spacer in the
            // designer's row styles; with the designer's 23-pixel button the panel starts 23 + 16
            // = 39 pixels shorter, and CancelToken adds the same amount back.
            int row = tlpMain.GetRow(buttonCancel) - 1;
            int height = tlpMain.GetRowHeights()[row - 2];
            tlpMain.Height -= buttonCancel.Height + height;

            // Every display area gets the drag handler so a press almost anywhere moves the
            // window; the cancel button and the four remaining-time labels are left out, so clicks
            // on them behave normally.
            tlpMain.MouseDown += Panel_MouseDown;
            labelTitle.MouseDown += Panel_MouseDown;
            labelOverall.MouseDown += Panel_MouseDown;
            progressBarOverall.MouseDown += Panel_MouseDown;
            labelDownload1.MouseDown += Panel_MouseDown;
            progressBarDownload1.MouseDown += Panel_MouseDown;
            labelDownload2.MouseDown += Panel_MouseDown;
            progressBarDownload2.MouseDown += Panel_MouseDown;
            labelDownload3.MouseDown += Panel_MouseDown;
            progressBarDownload3.MouseDown += Panel_MouseDown;
            labelDownload4.MouseDown += Panel_MouseDown;
            progressBarDownload4.MouseDown += Panel_MouseDown;
            textBoxDetail.MouseDown += Panel_MouseDown;
        }

        /// <summary>
        /// Gets the cancellation token from the underlying cancellation source.
        /// </summary>
        /// <value>Token object indicating task cancellation.</value>
        public CancellationToken CancelToken
        {
            get
            {
                // The flag makes the resize and the Click subscription happen once; without it
                // each read would grow the panel again and attach another handler, so one click
                // would run RequestCancel several times. Because this touches controls, read the
                // property on the form's thread.
                if (!mCancelEnabled)
                {
                    // Uses the same row arithmetic as the constructor, so the height added back
                    // equals the height that was removed.
                    int row = tlpMain.GetRow(buttonCancel) - 1;

                    int height = tlpMain.GetRowHeights()[row - 2];
                    tlpMain.Height += buttonCancel.Height + height;
                    buttonCancel.Visible = true;
                    buttonCancel.Click += ButtonCancel_Click;
                    mCancelEnabled = true;
                }

                // Every read returns a token from the same source, so all callers observe the same
                // cancellation.
                return mCancel.Token;
            }
        }

        /// <summary>
        /// Gets the underlying <see cref="Progress{T}"/> that allows for progress messaging
        /// between threads.
        /// </summary>
        /// <value>Progress object with update method for this form.</value>
        public Progress<ProgressStateDownUp> Progress
        {
            get
            {
                // Worker code reports through IProgress<ProgressStateDownUp>.Report, which
                // Progress<T> implements explicitly. ReportProgress can also be called directly,
                // but only from the form's thread.
                return mProgress;
            }
        }

        /// <summary>
        /// Cancel button clicked event handler. Requests form cancellation.
        /// </summary>
        /// <param name="sender">Source of event.</param>
        /// <param name="e">Event that triggered this function call.</param>
        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            // While the button is disabled, ProcessCmdKey also ignores the cancel keys. The
            // finally re-enables the button even if Cancel throws because a registered callback
            // failed.
            buttonCancel.Enabled = false;
            try
            {
                RequestCancel();
            }
            finally
            {
                buttonCancel.Enabled = true;
            }
        }

        /// <summary>
        /// Requests cancellation of the running process.
        /// </summary>
        private void RequestCancel()
        {
            // The display switches before the token is signalled; Cancel runs registered callbacks
            // synchronously on this thread, so by then the form already shows its canceling state.
            labelTitle.Text = Localization.ProgressCanceling;
            labelOverall.Text = Localization.RequestingCancellation;
            labelOverall.Visible = true;
            // A marquee is used because no percentage is known while cancellation is pending.
            progressBarOverall.Style = ProgressBarStyle.Marquee;
            progressBarOverall.Visible = true;
            // The rows are hidden, not just disabled. ReportProgress changes only Text and
            // Enabled, never Visible, so these stay hidden through any later reports while the
            // overall row stays shown.
            labelDownload1.Text = string.Empty;
            labelDownload1.Visible = false;
            labelDownload1Remaining.Text = string.Empty;
            labelDownload1Remaining.Visible = false;
            progressBarDownload1.Style = ProgressBarStyle.Marquee;
            progressBarDownload1.Visible = false;
            labelDownload2.Text = string.Empty;
            labelDownload2.Visible = false;
            labelDownload2Remaining.Text = string.Empty;
            labelDownload2Remaining.Visible = false;
            progressBarDownload2.Style = ProgressBarStyle.Marquee;
            progressBarDownload2.Visible = false;
            labelDownload3.Text = string.Empty;
            labelDownload3.Visible = false;
            labelDownload3Remaining.Text = string.Empty;
            labelDownload3Remaining.Visible = false;
            progressBarDownload3.Style = ProgressBarStyle.Marquee;
            progressBarDownload3.Visible = false;
            labelDownload4.Text = string.Empty;
            labelDownload4.Visible = false;
            labelDownload4Remaining.Text = string.Empty;
            labelDownload4Remaining.Visible = false;
            progressBarDownload4.Style = ProgressBarStyle.Marquee;
            progressBarDownload4.Visible = false;
            textBoxDetail.Text = string.Empty;
            textBoxDetail.Visible = false;
            // Signalled last, after every control has been reset.
            mCancel.Cancel();
        }

        /// <summary>
        /// Report progress function.
        /// </summary>
        /// <param name="value">State of progress to use to fill out the form.</param>
        public void ReportProgress(ProgressStateDownUp value)
        {
            // A blank or whitespace title falls back to the localized default instead of keeping
            // the previous title.
            if (!string.IsNullOrWhiteSpace(value.ProgressTitle))
            {
                labelTitle.Text = value.ProgressTitle;
            }
            else
            {
                labelTitle.Text = Localization.ProgressTitleDefault;
            }

            // A blank prompt greys out the row instead of clearing it, so the last text and bar
            // value stay on screen but disabled.
            if (!string.IsNullOrWhiteSpace(value.OverallPrompt))
            {
                labelOverall.Text = value.OverallPrompt;
                labelOverall.Enabled = true;

                // The indeterminate flag takes precedence over any percent in the same report.
                if (value.OverallIsIndeterminate)
                {
                    progressBarOverall.Style = ProgressBarStyle.Marquee;
                    progressBarOverall.Enabled = true;
                }
                else if (!(Math.Abs(value.OverallPercent) < double.Epsilon))
                {
                    // Math.Abs(x) < double.Epsilon holds only for zero, so a percent of exactly 0
                    // skips this branch and the bar keeps its previous style, range and value.
                    progressBarOverall.Style = ProgressBarStyle.Continuous;
                    progressBarOverall.Minimum = value.OverallMin;
                    progressBarOverall.Maximum = value.OverallMax;
                    // Percent is a fraction of the range. For example, with min 10, max 110 and
                    // percent 0.257, the range is 100, 100 * 0.257 = 25.7, which floors to 25,
                    // plus 10 gives 35. A percent above 1 or below 0 yields a value outside
                    // Minimum..Maximum, which ProgressBar.Value rejects with
                    // ArgumentOutOfRangeException.
                    progressBarOverall.Value = (int)Math.Floor((value.OverallMax - value.OverallMin) * value.OverallPercent) + value.OverallMin;
                    progressBarOverall.Enabled = true;
                }
            }
            else
            {
                labelOverall.Enabled = false;
                progressBarOverall.Enabled = false;
            }

            // The four transfer rows follow the overall row's rules and add a remaining-time label
            // that is enabled only in determinate mode.
            if (!string.IsNullOrWhiteSpace(value.DownUp1Prompt))
            {
                labelDownload1.Text = value.DownUp1Prompt;
                labelDownload1.Enabled = true;

                if (value.DownUp1IsIndeterminate)
                {
                    progressBarDownload1.Style = ProgressBarStyle.Marquee;
                    // In indeterminate mode the remaining-time label is greyed out but keeps its
                    // last text.
                    labelDownload1Remaining.Enabled = false;
                    progressBarDownload1.Enabled = true;
                }
                else if (!(Math.Abs(value.DownUp1Percent) < double.Epsilon))
                {
                    // Shows the expected finish converted to local time as a short clock time, not
                    // a duration of time left.
                    labelDownload1Remaining.Text = value.DownUp1ExpectedFinish.ToLocalTime().ToShortTimeString();
                    progressBarDownload1.Style = ProgressBarStyle.Continuous;
                    progressBarDownload1.Minimum = value.DownUp1Min;
                    progressBarDownload1.Maximum = value.DownUp1Max;
                    // Same formula as the overall bar: the floored share of the range, offset by
                    // the minimum.
                    progressBarDownload1.Value = (int)Math.Floor((value.DownUp1Max - value.DownUp1Min) * value.DownUp1Percent) + value.DownUp1Min;
                    labelDownload1Remaining.Enabled = true;
                    progressBarDownload1.Enabled = true;
                }
            }
            else
            {
                // The prompt, remaining-time label and bar are disabled together; none of them is
                // cleared.
                labelDownload1.Enabled = false;
                labelDownload1Remaining.Enabled = false;
                progressBarDownload1.Enabled = false;
            }

            // The second row is handled exactly like the first, using its own DownUp2 fields.
            if (!string.IsNullOrWhiteSpace(value.DownUp2Prompt))
            {
                labelDownload2.Text = value.DownUp2Prompt;
                labelDownload2.Enabled = true;

                if (value.DownUp2IsIndeterminate)
                {
                    progressBarDownload2.Style = ProgressBarStyle.Marquee;
                    labelDownload2Remaining.Enabled = false;
                    progressBarDownload2.Enabled = true;
                }
                else if (!(Math.Abs(value.DownUp2Percent) < double.Epsilon))
                {
                    labelDownload2Remaining.Text = value.DownUp2ExpectedFinish.ToLocalTime().ToShortTimeString();
                    progressBarDownload2.Style = ProgressBarStyle.Continuous;
                    progressBarDownload2.Minimum = value.DownUp2Min;
                    progressBarDownload2.Maximum = value.DownUp2Max;
                    progressBarDownload2.Value = (int)Math.Floor((value.DownUp2Max - value.DownUp2Min) * value.DownUp2Percent) + value.DownUp2Min;
                    labelDownload2Remaining.Enabled = true;
                    progressBarDownload2.Enabled = true;
                }
            }
            else
            {
                labelDownload2.Enabled = false;
                labelDownload2Remaining.Enabled = false;
                progressBarDownload2.Enabled = false;
            }

            // The third row uses the same logic with the DownUp3 fields.
            if (!string.IsNullOrWhiteSpace(value.DownUp3Prompt))
            {
                labelDownload3.Text = value.DownUp3Prompt;
                labelDownload3.Enabled = true;

                if (value.DownUp3IsIndeterminate)
                {
                    progressBarDownload3.Style = ProgressBarStyle.Marquee;
                    labelDownload3Remaining.Enabled = false;
                    progressBarDownload3.Enabled = true;
                }
                else if (!(Math.Abs(value.DownUp3Percent) < double.Epsilon))
                {
                    labelDownload3Remaining.Text = value.DownUp3ExpectedFinish.ToLocalTime().ToShortTimeString();
                    progressBarDownload3.Style = ProgressBarStyle.Continuous;
                    progressBarDownload3.Minimum = value.DownUp3Min;
                    progressBarDownload3.Maximum = value.DownUp3Max;
                    progressBarDownload3.Value = (int)Math.Floor((value.DownUp3Max - value.DownUp3Min) * value.DownUp3Percent) + value.DownUp3Min;
                    labelDownload3Remaining.Enabled = true;
                    progressBarDownload3.Enabled = true;
                }
            }
            else
            {
                labelDownload3.Enabled = false;
                labelDownload3Remaining.Enabled = false;
                progressBarDownload3.Enabled = false;
            }

            // The fourth row uses the same logic with the DownUp4 fields.
            if (!string.IsNullOrWhiteSpace(value.DownUp4Prompt))
            {
                labelDownload4.Text = value.DownUp4Prompt;
                labelDownload4.Enabled = true;

                if (value.DownUp4IsIndeterminate)
                {
                    progressBarDownload4.Style = ProgressBarStyle.Marquee;
                    labelDownload4Remaining.Enabled = false;
                    progressBarDownload4.Enabled = true;
                }
                else if (!(Math.Abs(value.DownUp4Percent) < double.Epsilon))
                {
                    labelDownload4Remaining.Text = value.DownUp4ExpectedFinish.ToLocalTime().ToShortTimeString();
                    progressBarDownload4.Style = ProgressBarStyle.Continuous;
                    progressBarDownload4.Minimum = value.DownUp4Min;
                    progressBarDownload4.Maximum = value.DownUp4Max;
                    progressBarDownload4.Value = (int)Math.Floor((value.DownUp4Max - value.DownUp4Min) * value.DownUp4Percent) + value.DownUp4Min;
                    labelDownload4Remaining.Enabled = true;
                    progressBarDownload4.Enabled = true;
                }
            }
            else
            {
                labelDownload4.Enabled = false;
                labelDownload4Remaining.Enabled = false;
                progressBarDownload4.Enabled = false;
            }

            // The detail text is replaced only when the new text is non-blank; otherwise the old
            // text stays, greyed out.
            if (!string.IsNullOrWhiteSpace(value.ProgressDetail))
            {
                textBoxDetail.Text = value.ProgressDetail;
                textBoxDetail.Enabled = true;
            }
            else
            {
                textBoxDetail.Enabled = false;
            }
        }

        /// <summary>
        /// Handles keyboard input to determine process cancelation requests and window closing
        /// requests.
        /// </summary>
        /// <param name="msg">MSG structure passed by reference.</param>
        /// <param name="keyData">Key pressed.</param>
        /// <returns>True indicates the key was handled by this form.</returns>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Ctrl+C, Escape and Ctrl+period all request cancellation. They return true even when
            // the button is disabled, so the keys never reach child controls.
            switch (keyData)
            {
                case Keys.Control | Keys.C:
                case Keys.Escape:
                case Keys.Control | Keys.OemPeriod:
                    if (buttonCancel.Enabled)
                    {
                        // Unlike the button, these keys signal the token without calling
                        // RequestCancel, so the display does not switch to the canceling state.
                        // buttonCancel.Enabled is true whenever no click is being handled, even
                        // before the button is shown, so the keys work whether or not CancelToken
                        // was read.
                        mCancel.Cancel();
                    }

                    return true;

                // Ctrl+W minimizes only a normal or maximized window; an already minimized window
                // falls through to the base class.
                case Keys.Control | Keys.W:
                    FormWindowState state = WindowState;
                    if (state == FormWindowState.Normal || state == FormWindowState.Maximized)
                    {
                        WindowState = FormWindowState.Minimized;
                        return true;
                    }

                    break;
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Mouse down event handler. Used to simulate ability to move form with the mouse.
        /// </summary>
        /// <param name="sender">Source of event.</param>
        /// <param name="e">Event data.</param>
        private void Panel_MouseDown(object sender, EventArgs e)
        {
            // The cast relies on this handler being attached only to MouseDown events, whose
            // arguments are MouseEventArgs. Only a left press starts a move.
            if (((MouseEventArgs)e).Button == MouseButtons.Left)
            {
                // The capture release comes before the message. The message goes to the form's own
                // Handle rather than the clicked control, so the whole window moves.
                Win32.ReleaseCapture();
                Win32.SendMessage(Handle, 0xA1, new IntPtr(2), IntPtr.Zero);
            }
        }
    }
}
