/*
 * Lists every InstallSelections value except Unknown as a checkbox, plus OK and Cancel buttons
 * that set the form's DialogResult. After the dialog closes, the caller reads Selections.
 * Cancelling the token closes the form by posting Close to the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace ElraLia.Estimate.Launcher
{
    /// <summary>
    /// Lets the user tick the components the master installer installs; Selections holds the
    /// ticked ones in list order after OK.
    /// </summary>
    internal class SelectionForm : Form
    {
        /// <summary>
        /// CheckOnClick makes one click toggle an item, rather than first selecting it and then
        /// checking it on a second click.
        /// </summary>
        private readonly CheckedListBox list = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };

        public SelectionForm(Form parent, CancellationToken cancel)
        {
            foreach (InstallSelections selection in Enum.GetValues(typeof(InstallSelections)))
            {
                // Unknown is never added, so it can never be returned in Selections.
                if (selection != InstallSelections.Unknown)
                {
                    list.Items.Add(selection);
                }
            }
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            // With right-to-left flow, the first control added sits at the right edge, so Cancel
            // is rightmost and OK is to its left.
            buttons.Controls.AddRange(new Control[] { cancelButton, ok });
            // The token can fire on any thread, so BeginInvoke posts Close to the thread that owns
            // the form.
            cancel.Register(() => BeginInvoke((Action)Close));

            Text = Localization.SelectionTitle;
            ClientSize = new System.Drawing.Size(320, 380);
            Controls.Add(list);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancelButton;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterScreen;
        }

        /// <summary>
        /// Rebuilt on each read from CheckedItems. It follows list order, not the order the boxes
        /// were ticked, and it is empty when nothing is ticked.
        /// </summary>
        public List<InstallSelections> Selections => list.CheckedItems.Cast<InstallSelections>().ToList();
    }
}
