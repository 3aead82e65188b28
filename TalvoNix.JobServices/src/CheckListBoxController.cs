using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using TalvoNix.UserInterface;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// Saves jobs before they are closed, hidden or snapshotted. With a message, the user is asked
	/// first in a CheckListBoxDialog listing the jobs that have changes, all checked: Yes saves the
	/// checked jobs, No goes on without saving, Cancel stops. Without a message the jobs are saved
	/// without asking.
	/// </summary>
	public class CheckListBoxController
	{
		private static readonly CheckListBoxController mInstance = new CheckListBoxController();

		private CheckListBoxController()
		{
		}

		public static CheckListBoxController Instance
		{
			get { return mInstance; }
		}

		public bool SaveJob(Job[] jobs, string message)
		{
			return SaveJob(null, jobs, message, false);
		}

		public bool SaveJob(Job[] jobs, string message, bool includeCleanJobs)
		{
			return SaveJob(null, jobs, message, includeCleanJobs);
		}

		/// <summary>
		/// Saves the jobs (those with changes, or all with includeCleanJobs).
		/// </summary>
		/// <returns>False when the user cancelled or a job that can be saved kept its changes.</returns>
		public bool SaveJob(Form parent, Job[] jobs, string message, bool includeCleanJobs)
		{
			if (jobs == null)
			{
				return true;
			}

			List<Job> jobsToSave = jobs.Where(job => job != null && (includeCleanJobs || job.IsJobDirty)).ToList();
			if (jobsToSave.Count == 0)
			{
				return true;
			}

			if (message != null)
			{
				using (CheckListBoxDialog dialog = new CheckListBoxDialog(true, UIContent.Attention))
				{
					dialog.lblMessage.Text = message;
					foreach (Job job in jobsToSave)
					{
						dialog.chkListJob.Items.Add(new JobListItem(job));
					}
					dialog.SelectAll();

					DialogResult result = dialog.ShowDialog(parent ?? DialogManager.Instance.ActiveMdiParent);
					if (result == DialogResult.Cancel)
					{
						return false;
					}
					if (result == DialogResult.No)
					{
						return true;
					}
					jobsToSave = dialog.chkListJob.CheckedItems.Cast<JobListItem>().Select(item => item.Job).ToList();
				}
			}

			if (jobsToSave.Count > 0)
			{
				JobFactory.GetFactory().SaveJobsFromGUI(new ArrayList(jobsToSave));
			}

			// Jobs that cannot be saved (read-only, in use elsewhere) were reported by the save.
			return !jobsToSave.Any(job => job.CanSave && job.IsJobDirty);
		}

		/// <summary>
		/// A job as listed in the dialog: its code and description.
		/// </summary>
		private class JobListItem
		{
			public readonly Job Job;

			public JobListItem(Job job)
			{
				Job = job;
			}

			public override string ToString()
			{
				return string.IsNullOrEmpty(Job.Description) ? Job.ReadableCode : Job.ReadableCode + " - " + Job.Description;
			}
		}
	}
}
