using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace ElraLia.Estimate.Launcher
{
    /// <summary>
    /// The license agreement asked for by a button's "-showLicense" argument: shows License.txt
    /// from the launcher's folder with accept and decline buttons.
    /// </summary>
    internal class LicenseForm : Form
    {
        private const string kLicenseFile = "License.txt";

        private LicenseForm()
        {
            var text = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
            var file = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), kLicenseFile);
            if (File.Exists(file))
            {
                text.Text = File.ReadAllText(file);
            }
            var accept = new Button { Text = Localization.LicenseAccept, DialogResult = DialogResult.OK, AutoSize = true };
            var decline = new Button { Text = Localization.LicenseDecline, DialogResult = DialogResult.Cancel, AutoSize = true };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            buttons.Controls.AddRange(new Control[] { decline, accept });

            Text = Localization.LicenseTitle;
            ClientSize = new System.Drawing.Size(520, 400);
            Controls.Add(text);
            Controls.Add(buttons);
            AcceptButton = accept;
            CancelButton = decline;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterScreen;
        }

        /// <summary>
        /// Shows the agreement; true when the user accepts it.
        /// </summary>
        internal static bool ShowLicenseForm(Form parent) => ShowLicenseForm(parent, CancellationToken.None);

        /// <summary>
        /// Shows the agreement; false when the user declines or the token is cancelled.
        /// </summary>
        internal static bool ShowLicenseForm(Form parent, CancellationToken cancel)
        {
            using (var form = new LicenseForm())
            using (cancel.Register(() => form.BeginInvoke((Action)form.Close)))
            {
                return form.ShowDialog(parent) == DialogResult.OK && !cancel.IsCancellationRequested;
            }
        }
    }
}
