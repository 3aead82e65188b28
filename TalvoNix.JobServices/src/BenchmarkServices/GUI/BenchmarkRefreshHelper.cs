/*
 * Runs the user-driven refresh of a job's benchmarks. It picks the job's as-estimated and as-built
 * data sources and drops any that lack the factory's object type. It then authenticates them,
 * counts the matching jobs, asks the user to confirm, and starts an asynchronous refresh through
 * the factory. The status dialog is passed by ref, so one dialog can be reused across calls; a new
 * one is built only when it is missing or disposed. When the refresh ends,
 * HandleRefreshBenchmarksComplete hides the status row under the Guid made for it. If neither
 * source qualifies, the user is offered the job's record dialog instead.
 */
using System;
using System.Collections;
using System.Windows.Forms;

using TalvoNix.DataAccess;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;
using TalvoNix.UnitConversionServices;
using TalvoNix.SecurityServices;

namespace TalvoNix.JobServices.BenchmarkServices.GUI
{
    public static class BenchmarkRefreshHelper
    {
		public static void RefreshBenchmarks(Job job, BenchmarkFactory benchmarkFactory, 
			Form parentForm, ref BenchmarkStatusDialog statusDialog)
		{
			try
			{
				BenchmarkObjectType objectType = benchmarkFactory.GetBenchmarkObjectType();
				IBenchmarkDataSource dataSourceAsEstimated = job.GetBenchmarkDataSourceAsEstimated();
				IBenchmarkDataSource dataSourceAsBuilt = job.GetBenchmarkDataSourceAsBuilt();

				// A source that cannot serve this object type is set to null here. The later null
				// checks then cover both a missing source and an unsuitable one.
				if (dataSourceAsEstimated != null && !dataSourceAsEstimated.HasBenchmarkObjectType(objectType))
					dataSourceAsEstimated = null;
				if (dataSourceAsBuilt != null && !dataSourceAsBuilt.HasBenchmarkObjectType(objectType))
					dataSourceAsBuilt = null;

				// With no usable source there is nothing to refresh, so the user is sent to enable
				// benchmarking instead.
				if (dataSourceAsEstimated == null && dataSourceAsBuilt == null)
				{
					PromptShowJobPropertiesBenchmarking(job, parentForm);
					return;
				}

				try
				{
					if (dataSourceAsEstimated != null) dataSourceAsEstimated.Authenticate();
					// One object may fill both roles. The reference comparison keeps it from being
					// authenticated twice.
					if (dataSourceAsBuilt != dataSourceAsEstimated && dataSourceAsBuilt != null) 
						dataSourceAsBuilt.Authenticate();
				}
				catch (Exception ex)
				{
					// An authentication failure ends the call before any prompt or status row
					// appears.
					ErrorHandler.Instance.ShowError(ex.Message, ex.InnerException?.Message);
					return;
				}

				// One settings object built from the job drives both the count below and the
				// refresh started at the end.
				BenchmarkJobSettings workJobSettings = new BenchmarkJobSettings(job);

                DateTime lastRefreshDateTime = DataAccessManager.EmptyDateTime;
                int numberOfMatchingJobs = 0;

                using (new WaitCursor())
                {
                    lastRefreshDateTime = benchmarkFactory.GetLastRefreshDateTime(job);

					// When a single source fills both roles, it is queried once with the full
					// settings so its jobs are not counted twice.
					if (dataSourceAsEstimated != null && dataSourceAsEstimated == dataSourceAsBuilt)
					{
						numberOfMatchingJobs += dataSourceAsEstimated.GetNumberOfMatchingJobs(
							objectType, workJobSettings);
					}
					else
					{
						// Otherwise each source is counted only for its own role. The as-estimated
						// copy clears IsBenchmarkAsBuilt, and the as-built copy clears the
						// reverse. A role is skipped when the job settings turn it off, even if
						// its source exists.
						if (workJobSettings.IsBenchmarkAsEstimated && dataSourceAsEstimated != null)
						{
							BenchmarkJobSettings asEstimatedJobSettings = new BenchmarkJobSettings(workJobSettings);
							asEstimatedJobSettings.IsBenchmarkAsBuilt = false;
							numberOfMatchingJobs += dataSourceAsEstimated.GetNumberOfMatchingJobs(
								objectType, asEstimatedJobSettings);
						}
						if (workJobSettings.IsBenchmarkAsBuilt && dataSourceAsBuilt != null)
						{
							BenchmarkJobSettings asBuiltJobSettings = new BenchmarkJobSettings(workJobSettings);
							asBuiltJobSettings.IsBenchmarkAsEstimated = false;
							numberOfMatchingJobs += dataSourceAsBuilt.GetNumberOfMatchingJobs(
								objectType, asBuiltJobSettings);
						}
					}
				}

				DialogResult result;
				// The prompt shows the last refresh time, the count and MaxNumberOfMatchingJobs.
				// Any result other than OK cancels the refresh.
				using (var dialog = new RefreshBenchmarksPromptForm(lastRefreshDateTime,
					numberOfMatchingJobs, BenchmarkFactory.MaxNumberOfMatchingJobs))
				{
					result = dialog.ShowDialog(parentForm);
				}
				if (result != DialogResult.OK) return;

				// A fresh Guid ties this job's status row to the completion callback.
				Guid statusUid = Guid.NewGuid();

				// An open dialog is reused and keeps the sources it was built with. Otherwise a
				// new dialog is built from these sources and handed back through ref.
				if (statusDialog == null || statusDialog.IsDisposed)
				{
					statusDialog = new BenchmarkStatusDialog(dataSourceAsEstimated, dataSourceAsBuilt);
					statusDialog.Show();
				}

				string statusMessage = null;
				// A single name is used when as-built is absent or is the same object as
				// as-estimated, and the as-built name alone when only it exists. Both names are
				// used when the two sources differ.
				if (dataSourceAsBuilt == null || dataSourceAsBuilt == dataSourceAsEstimated)
				{
					statusMessage = String.Format(UIContent.StatusMessageUpdatingBenchmarksSingleSource,
						dataSourceAsEstimated.DataSourceName);
				}
				else if (dataSourceAsEstimated == null)
				{
					statusMessage = String.Format(UIContent.StatusMessageUpdatingBenchmarksSingleSource,
						dataSourceAsBuilt.DataSourceName);
				}
				else if (dataSourceAsEstimated != null && dataSourceAsBuilt != null
					&& dataSourceAsEstimated != dataSourceAsBuilt)
				{
					statusMessage = String.Format(UIContent.StatusMessageUpdatingBenchmarksTwoSources,
						dataSourceAsEstimated.DataSourceName, dataSourceAsBuilt.DataSourceName);
				}

				statusDialog.AddStatus(new TalvoNix.JobServices.GUI.StatusInfo(
					statusUid, Guid.Empty, job.Code, statusMessage));

				// The callback state is an object array holding the status Guid, then the dialog.
				// HandleRefreshBenchmarksComplete unpacks it by position.
				benchmarkFactory.BeginRefreshBenchmarks(workJobSettings, new Action<object>(HandleRefreshBenchmarksComplete),
					new object[] { statusUid, statusDialog });
			}
			catch (Exception ex)
			{
				// Any other failure is logged and shown to the user instead of being thrown to the
				// caller.
				LogManager.Log(ex);
				ErrorHandler.Instance.ShowError(ex.Message, ex.InnerException?.Message);
			}
		}

		/// <summary>
		/// Completion callback. It does nothing when the dialog or its owner form is already
		/// disposed, so a closed window is never touched.
		/// </summary>
		private static void HandleRefreshBenchmarksComplete(object state)
		{
			object[] stateArray = (object[])state;
			Guid statusUid = (Guid)stateArray[0];
			BenchmarkStatusDialog statusDialog = (BenchmarkStatusDialog)stateArray[1];
			if (statusDialog == null || statusDialog.IsDisposed || (statusDialog.Owner?.IsDisposed ?? false)) return;
			statusDialog.HideStatus(statusUid, false);
		}

        /// <summary>
        /// On Yes, opens the job's record dialog and selects the destination named
        /// tabpgBenchmarking in it. A null dialog or a missing destination is skipped.
        /// </summary>
        private static void PromptShowJobPropertiesBenchmarking(Job job, Form parentForm)
        {
            DialogResult result;
            result = Utility.MessageBoxShow(parentForm, UIContent.BenchmarkPromptEnableBenchmarking,
                UIContent.Attention, MessageBoxButtons.YesNo);

            if (result == DialogResult.Yes)
            {
                ArrayList businessObjects = new ArrayList();
                businessObjects.Add(job);
                Form recordDialog = DialogManager.Instance.ShowRecordDialog(BidMaster.Instance,
					businessObjects, false, false);
                if (recordDialog != null)
                {
                    ChildActionDestination dest = ActionDestinationRepository.Instance.
						GetChildActionDestination(job.GetRecordDialogType(), "tabpgBenchmarking");
                    dest?.Select(recordDialog);
                }
            }
        }
	}	// class
}	// namespace
