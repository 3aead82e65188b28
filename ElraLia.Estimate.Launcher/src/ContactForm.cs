/*
 * Builds a small fixed dialog with one column: the company name, a home-page link and a support
 * mail link, above an OK button. Clicking a link hands its target string to the shell.
 */
using System.Diagnostics;
using System.Windows.Forms;

namespace ElraLia.Estimate.Launcher
{
    /// <summary>
    /// The contacts window of the ShowContacts function: company name, home page and support
    /// e-mail from the launcher's Localization; the links open in the default program.
    /// </summary>
    internal class ContactForm : Form
    {

        public ContactForm(Form parent)
        {
            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, Padding = new Padding(16) };
            table.Controls.Add(new Label { Text = Localization.CompanyName, AutoSize = true });
            table.Controls.Add(Link(Localization.CompanyHomeUrl, Localization.CompanyHomeUrl));
            // The mailto: prefix makes the shell open the default mail program for the address,
            // while the link text still shows the bare address.
            table.Controls.Add(Link(Localization.CompanySupportEmail, "mailto:" + Localization.CompanySupportEmail));
            var close = new Button { Text = "OK", DialogResult = DialogResult.OK, Anchor = AnchorStyles.Right };
            close.Click += (s, e) => Close();
            table.Controls.Add(close);

            Text = Localization.ContactTitle;
            ClientSize = new System.Drawing.Size(360, 170);
            Controls.Add(table);
            // AcceptButton lets Enter trigger OK as well as a click.
            AcceptButton = close;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterScreen;
        }

        private static LinkLabel Link(string text, string target)
        {
            var link = new LinkLabel { Text = text, AutoSize = true };
            // Each link captures its own target, and the lambda asks the shell to open that string
            // when the link is clicked.
            link.LinkClicked += (s, e) => Process.Start(target);
            return link;
        }
    }
}
