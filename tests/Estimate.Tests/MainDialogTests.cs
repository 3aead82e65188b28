using System;
using System.IO;
using System.Linq;
using System.Reflection;
using TalvoNix.DataFoundationServices.Tests;
using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.JobServices.Windows.Tests;
using TalvoNix.MainInterface.GUI;
using TalvoNix.ResourceServices.GUI;
using TalvoNix.UserInterface;
using Xunit;

namespace TalvoNix.MainInterface.Tests
{
	/// <summary>
	/// The main window on the BidMaster loaded behind the in-process server connection of the job
	/// window tests.
	/// </summary>
	[Collection(FoundationJobEnvironment.CollectionName)]
	public class MainDialogTests
	{
		/// <summary>
		/// A job opened through the job actions' load (its stored state handed in as the server
		/// does) becomes the window's job and current job, and the window opens the user's default
		/// form of the job.
		/// </summary>
		[Fact]
		public void LoadedJobIsShownAndCurrentInTheMainWindow()
		{
			Job bidMaster = WindowTestEnvironment.BidMasterJob;
			UserPreferences.FilePath = Path.Combine(Path.GetTempPath(), "EstimateTests-" + Guid.NewGuid().ToString("N") + ".xml");
			DefaultFormPreference.SetDefaultForm(DefaultForm.JobProperties);
			Job job = JobFactory.GetFactory().GetJob(WindowTestEnvironment.JobCodes[1]);
			// The job's stored state as the server hands it to the business objects and the job factory.
			CompleteJobState state = new CompleteJobState(new StoredJobState(job.Code, false, false), null);
			BusinessObjectManager.Instance.HandleJobLoaded(job, state);
			typeof(JobFactory).GetMethod("OnJobLoaded", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(JobFactory.GetFactory(), new object[] { job, state });

			using (frmMainDialog mainDialog = new frmMainDialog())
			{
				mainDialog.Show();
				Assert.Null(mainDialog.CheckCurrentOpenJob());

				Assert.True(JobFactoryActionConsumer.LoadJobWithDefaultForm(job, mainDialog));

				Assert.Same(job, mainDialog.FormJob);
				Assert.Same(job, mainDialog.CheckCurrentOpenJob());
				Assert.False(mainDialog.IsLibraryWindow);
				Assert.Contains(job.ReadableCode, mainDialog.Text);
				Assert.IsType<JobPropertiesDialog>(DialogManager.Instance.GetJobForms(job.Code, false).Single());
				DialogManager.Instance.CloseAllForms(job);
			}
			File.Delete(UserPreferences.FilePath);
		}
	}
}
