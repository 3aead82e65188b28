/*
 * Starts the main form only when the process has administrator rights; otherwise shows a stop
 * message and exits.
 */
using System;
using System.Windows.Forms;
using ElraLia.Core;

namespace ElraLia.Estimate.Launcher
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            // Any exception from the check or the form is swallowed, so the process ends silently.
            try
            {
                if (!Win32.IsAdministrator())
                {
                    // The new TopMost owner form keeps the message above other windows.
                    MessageBox.Show(new Form { TopMost = true }, Localization.RunAs, Localization.CaptionError, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }
                else
                {
                    // Both rendering settings must be applied before Application.Run creates the
                    // first window.
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    Application.Run(new MainForm());
                }
            }
            catch
            {
            }
        }
    }
}
