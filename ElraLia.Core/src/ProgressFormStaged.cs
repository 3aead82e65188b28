/*
 * Shows a progress window for a staged run, driven by ProgressStateStaged reports. Workers report
 * through the Progress object, which posts each report to ReportProgress on the thread that built
 * the form. ReportProgress spreads the title, the overall row, the stage row and the detail text
 * over the controls. Cancelling is opt-in: reading CancelToken reveals the cancel button, after
 * which the button, Escape or Ctrl+C cancel the shared token source. A left press anywhere on the
 * form drags it through the Win32 helpers.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace ElraLia.Core
{
    /// <summary>
    /// Progress form of a staged run (preparation, launch, follow-up): a title, the overall bar,
    /// the current stage's bar and a detail box; the staged twin of ProgressFormDownUp. Reports
    /// from worker threads are marshalled onto the UI thread through Progress.
    /// </summary>
    public class ProgressFormStaged : Form
    {
        private Form mParent;
        /// <summary>
        /// Progress&lt;T&gt; captures the SynchronizationContext current at construction, so the
        /// form must be created on the UI thread for reports to land there.
        /// </summary>
        private readonly Progress<ProgressStateStaged> mProgress;
        private readonly CancellationTokenSource mCancel = new CancellationTokenSource();
        private readonly Label labelTitle = new Label { AutoSize = true, Dock = DockStyle.Fill };
        private readonly Label labelOverall = new Label { AutoSize = true, Dock = DockStyle.Fill };
        /// <summary>
        /// Both bars start as marquees and stay so until a report brings a determinate, nonzero
        /// percent.
        /// </summary>
        private readonly ProgressBar progressBarOverall = new ProgressBar { Dock = DockStyle.Fill, Style = ProgressBarStyle.Marquee };
        private readonly Label labelStage = new Label { AutoSize = true, Dock = DockStyle.Fill };
        private readonly ProgressBar progressBarStage = new ProgressBar { Dock = DockStyle.Fill, Style = ProgressBarStyle.Marquee };
        private readonly TextBox textBoxDetail = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, Height = 64 };
        private readonly Button buttonCancel = new Button { Anchor = AnchorStyles.Right, Text = "Cancel", Visible = false };

        public ProgressFormStaged(Form parent = null)
        {
            mParent = parent;
            mProgress = new Progress<ProgressStateStaged>(ReportProgress);

            var tlpMain = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, Padding = new Padding(16), AutoSize = true };
            foreach (Control control in new Control[] { labelTitle, labelOverall, progressBarOverall, labelStage, progressBarStage, textBoxDetail, buttonCancel })
            {
                tlpMain.Controls.Add(control);
                // Every child and the panel forward a left press to Panel_MouseDown, so the window
                // can be dragged from any point in it.
                control.MouseDown += Panel_MouseDown;
            }
            tlpMain.MouseDown += Panel_MouseDown;
            labelTitle.Text = Localization.ProgressTitleDefault;

            ClientSize = new Size(444, 260);
            ControlBox = false;
            Controls.Add(tlpMain);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
        }

        /// <summary>
        /// The cancellation token; the first read shows the cancel button.
        /// </summary>
        public CancellationToken CancelToken
        {
            get
            {
                // Visible doubles as a once-only guard: nothing hides the button again, so the
                // Click handler is attached only on the first read.
                if (!buttonCancel.Visible)
                {
                    buttonCancel.Visible = true;
                    buttonCancel.Click += ButtonCancel_Click;
                }
                return mCancel.Token;
            }
        }

        public Progress<ProgressStateStaged> Progress => mProgress;

        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            labelTitle.Text = Localization.ProgressCanceling;
            labelOverall.Text = Localization.RequestingCancellation;
            progressBarOverall.Style = ProgressBarStyle.Marquee;
            mCancel.Cancel();
        }

        /// <summary>
        /// Fills the form from one report; a blank prompt disables its row.
        /// </summary>
        public void ReportProgress(ProgressStateStaged value)
        {
            // Must run on the UI thread, as reports posted through Progress do; a blank title
            // falls back to the default title.
            labelTitle.Text = string.IsNullOrWhiteSpace(value.ProgressTitle) ? Localization.ProgressTitleDefault : value.ProgressTitle;
            Show(labelOverall, progressBarOverall, value.OverallPrompt, value.OverallIsIndeterminate, value.OverallMin, value.OverallMax, value.OverallPercent);
            Show(labelStage, progressBarStage, value.StagePrompt, value.StageIsIndeterminate, value.StageMin, value.StageMax, value.StagePercent);
            // A blank detail disables the box but keeps its previous text.
            textBoxDetail.Enabled = !string.IsNullOrWhiteSpace(value.ProgressDetail);
            if (textBoxDetail.Enabled)
            {
                textBoxDetail.Text = value.ProgressDetail;
            }
        }

        private static void Show(Label label, ProgressBar bar, string prompt, bool indeterminate, int min, int max, double percent)
        {
            // A blank prompt disables both the label and its bar and leaves their text and value
            // as they were.
            label.Enabled = bar.Enabled = !string.IsNullOrWhiteSpace(prompt);
            if (!label.Enabled)
            {
                return;
            }
            label.Text = prompt;
            if (indeterminate)
            {
                bar.Style = ProgressBarStyle.Marquee;
            }
            else if (!(Math.Abs(percent) < double.Epsilon))
            {
                // Reached only for a nonzero percent; a zero percent leaves the bar as the
                // previous report set it.
                bar.Style = ProgressBarStyle.Continuous;
                bar.Minimum = min;
                bar.Maximum = max;
                // Scales the fraction onto the range: min 10, max 30 and percent 0.5 give floor(20
                // × 0.5) + 10 = 20. Percent has to stay within 0..1, since ProgressBar throws for
                // a Value outside Minimum..Maximum.
                bar.Value = (int)Math.Floor((max - min) * percent) + min;
            }
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // The keys cancel only after CancelToken has been read; unlike the button, they leave
            // the title and overall text as they are.
            if ((keyData == Keys.Escape || keyData == (Keys.Control | Keys.C)) && buttonCancel.Visible)
            {
                mCancel.Cancel();
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        private void Panel_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                Win32.ReleaseCapture();
                // Releases the capture and then sends WM_NCLBUTTONDOWN, so Windows treats the
                // press as a drag of the window; off Windows both calls do nothing.
                Win32.SendMessage(Handle, 0xA1, new IntPtr(2), IntPtr.Zero);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The form owns its token source and releases it along with the form.
                mCancel.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
