/*
 * Builds a fixed-size yes/no dialog in code. Its three-line message shows the last refresh time
 * and the matching job count, capped by the maximum. OK and Cancel set DialogResult for the caller
 * to act on.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TalvoNix.DataAccess;
using TalvoNix.UserInterface;

namespace TalvoNix.JobServices.BenchmarkServices.GUI
{
	/// <summary>
	/// Asks whether to refresh the benchmarks: tells when they were last refreshed and how many
	/// jobs match (and how many are used at most). OK refreshes.
	/// </summary>
	public class RefreshBenchmarksPromptForm : Form
	{
		public RefreshBenchmarksPromptForm(DateTime lastRefreshDateTime, int numberOfMatchingJobs, int maxNumberOfMatchingJobs)
		{
			Text = UIContent.Attention;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(420, 140);

			// The data layer's empty date sentinel reads "never". Any other time is shown in local
			// time as a short date and time ("g").
			string lastRefresh = lastRefreshDateTime == DataAccessManager.EmptyDateTime
				? "never"
				: lastRefreshDateTime.ToLocalTime().ToString("g");
			// For example, 250 matching jobs with a maximum of 200 gives "250 jobs match; the most
			// recent 200 are used.", while 200 of 200 gives "200 jobs match.".
			string matching = numberOfMatchingJobs > maxNumberOfMatchingJobs
				? string.Format("{0} jobs match; the most recent {1} are used.", numberOfMatchingJobs, maxNumberOfMatchingJobs)
				: string.Format("{0} jobs match.", numberOfMatchingJobs);
			Label label = new Label
			{
				Text = "Refresh the benchmarks now?\nLast refreshed: " + lastRefresh + "\n" + matching,
				Left = 10, Top = 10, Width = 400, Height = 80
			};
			Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 254, Top = 104, Width = 75 };
			Button cancel = new Button { Text = UIContent.ButtonCancelText ?? "Cancel", DialogResult = DialogResult.Cancel, Left = 335, Top = 104, Width = 75 };
			Controls.AddRange(new Control[] { label, ok, cancel });
			AcceptButton = ok;
			CancelButton = cancel;
		}
	}
}
