using System;

namespace TalvoNix.DetachUtility
{
    /// <summary>
    /// Command-line switches are found by substring search over the whole command line, the program
    /// path included, so a switch counts wherever its text appears.
    /// </summary>
    class CommandLineHelp
    {
        /// <summary>
        /// help command line token
        /// </summary>
        public const string Help = "-?";
        /// <summary>
        /// silent command line token
        /// </summary>
        public const string Silent = "-S";
        /// <summary>
        /// log command line token
        /// </summary>
        public const string Log = "-L";
        /// <summary>
        /// all databases command line token
        /// </summary>
        public const string AllDatabases = "-A";

        /// <summary>
        /// The owner is the active form, which is null when no window is open yet, as when called
        /// from Main.
        /// </summary>
        internal static void ShowHelpDialog()
        {
            const string Message = @"Usage: DetachUtility [-S silent mode] [-L log errors] [-A detach all databases]

Notes:
 ""-S"" detaches without user input.
 ""-L"" logs errors to the file ""DetachUtilityErrors.log"".
 ""-A"" detaches all databases.  Without this option, only BidMaster, HDLibrary and the job databases are detached.

Typical usage:
 DetachUtility.exe -S -L";

            System.Windows.Forms.MessageBox.Show(System.Windows.Forms.Form.ActiveForm,
                                                 Message,
                                                 "Command Line Options",
                                                 System.Windows.Forms.MessageBoxButtons.OK,
                                                 System.Windows.Forms.MessageBoxIcon.Asterisk);
        }

        private static string CommandLine
        {
            // Slashes become dashes and the text is upper-cased, so "/s", "-s" and "-S" all match
            // the "-S" token.
            get { return Environment.CommandLine.Replace('/', '-').ToUpper(); }
        }

        /// <summary>
        /// Returns true if the help token is present in the command line.
        /// </summary>
        internal static bool IsHelp
        {
            get { return CommandLine.IndexOf(CommandLineHelp.Help) > -1; }
        }

        /// <summary>
        /// Returns true if the silent token is present in the command line.
        /// </summary>
        internal static bool IsSilent
        {
            get { return CommandLine.Replace('/', '-').IndexOf(CommandLineHelp.Silent) > -1; }
        }

        /// <summary>
        /// Returns true if the log token is present in the command line.
        /// </summary>
        internal static bool IsLog
        {
            get { return CommandLine.Replace('/', '-').IndexOf(CommandLineHelp.Log) > -1; }
        }

        /// <summary>
        /// Returns true if the all databases token is present in the command line.
        /// </summary>
        internal static bool IsAllDatabases
        {
            get { return CommandLine.Replace('/', '-').IndexOf(CommandLineHelp.AllDatabases) > -1; }
        }
    }
}
