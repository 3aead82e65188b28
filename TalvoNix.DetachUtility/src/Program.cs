/*
 * Entry point: -? shows the help box and exits. Otherwise the servers are loaded, and with -S
 * every listed database is detached without a window; without -S the form is shown.
 */
using System;
using System.Windows.Forms;

namespace TalvoNix.DetachUtility
{
	static class Program
	{
		[STAThread]
		private static void Main()
		{
			if (CommandLineHelp.IsHelp)
			{
				CommandLineHelp.ShowHelpDialog();
				return;
			}

			bool logErrorsToFile = CommandLineHelp.IsLog;
			Config.Initialize();

			// silent mode
			if (CommandLineHelp.IsSilent)
			{
				foreach (ServerInfo server in Config.Servers)
				{
					foreach (DatabaseInfo info in DatabaseTools.GetAttachedDatabases(server, !CommandLineHelp.IsAllDatabases))
					{
						string did_something = DatabaseTools.DetachDatabase(server, info.DatabaseName);
						// Failures go through HandleException, so with -S they reach only the log
						// file, and only when -L is set.
						if (!DatabaseTools.DetachSuccessText.Equals(did_something))
							DetachForm.HandleException(new ApplicationException(did_something));
					}
				}
				return;
			}

			// ui
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new DetachForm());
		}
	}
}
