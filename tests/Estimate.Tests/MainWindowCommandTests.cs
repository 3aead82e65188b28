using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraBars.Ribbon;
using TalvoNix.DataFoundationServices.Tests;
using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.JobServices.Windows.Tests;
using TalvoNix.MainInterface.GUI;
using TalvoNix.ResourceServices;
using TalvoNix.ResourceServices.GUI;
using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;
using Xunit;

namespace TalvoNix.MainInterface.Tests
{
	/// <summary>
	/// The main window's own commands, run through its action manager on the BidMaster loaded
	/// behind the in-process server connection of the job window tests.
	/// </summary>
	[Collection(FoundationJobEnvironment.CollectionName)]
	public class MainWindowCommandTests
	{
		private static readonly Lazy<Job> mJob = new Lazy<Job>(LoadJob);
		private static readonly Lazy<frmMainDialog> mMainDialog = new Lazy<frmMainDialog>(GetMainDialog);

		/// <summary>
		/// The program's main window, shown by the environment before the start-up's actions were
		/// registered; its menus are built now, as the program builds them on Load after them.
		/// </summary>
		private static frmMainDialog GetMainDialog()
		{
			mJob.Value.ToString();
			frmMainDialog mainDialog = GuiThreadInvoker.GetMainDialogs().OfType<frmMainDialog>().First();
			mainDialog.ActionManager.CreateInterface();
			return mainDialog;
		}

		/// <summary>
		/// A job of its own, Main-303, added to the BidMaster's jobs, with one competitor; the stored
		/// states handed in as the server does (the start-up's contact and competitor factories made
		/// first).
		/// </summary>
		private static Job LoadJob()
		{
			Job bidMaster = WindowTestEnvironment.BidMasterJob;
			ContactFactory.Initialize();
			CompetitorFactory.Initialize();
			JobFactory jobs = JobFactory.GetFactory();
			typeof(BusinessObjectFactory).GetMethod("LoadBusinessObjects", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(jobs,
				new object[] { bidMaster, Rows(jobs, "Code", "Main-303", "AppVersion", AppConfiguration.CurrentVersion, "IsTempJob", false, "IsTemplate", false) });
			Job job = jobs.GetJob("Main-303");
			Guid contact = Guid.NewGuid();
			StoredJobState stored = new StoredJobState(job.Code, false, false);
			stored.SetBusinessObjectValues(ContactFactory.GetFactory().TableName, Rows(ContactFactory.GetFactory(), "UID", contact, "CompanyName", "Rival Paving"));
			stored.SetBusinessObjectValues(CompetitorFactory.GetFactory().TableName, Rows(CompetitorFactory.GetFactory(), "ContactUID", contact));
			CompleteJobState state = new CompleteJobState(stored, null);
			BusinessObjectManager.Instance.HandleJobLoaded(job, state);
			typeof(JobFactory).GetMethod("OnJobLoaded", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(jobs, new object[] { job, state });
			return job;
		}

		/// <summary>One stored row with a new UID: a column not given holds its default.</summary>
		private static ArrayList Rows(BusinessObjectFactory factory, params object[] namesAndValues)
		{
			object[] values = WindowTestEnvironment.NewRow(factory, Guid.NewGuid());
			for (int i = 0; i < namesAndValues.Length; i += 2)
				values[factory.GetColumnInfo((string)namesAndValues[i]).mColumnIndex] = namesAndValues[i + 1];
			return new ArrayList { new BusinessObjectDataState(values, BusinessObjectState.Unchanged, null) };
		}

		/// <summary>
		/// OpenJob, pressed in the main window's File (backstage) view, shows the job register modally;
		/// the job chosen there and accepted is loaded and shown in the main window with the user's
		/// default window of the job.
		/// </summary>
		[Fact]
		public void OpenJobLoadsTheChosenJobIntoItsDefaultWindow()
		{
			Job job = mJob.Value;
			UserPreferences.FilePath = Path.Combine(Path.GetTempPath(), "EstimateTests-" + Guid.NewGuid().ToString("N") + ".xml");
			DefaultFormPreference.SetDefaultForm(DefaultForm.JobProperties);
			bool chosen = false;
			EventHandler choose = (sender, e) =>
			{
				JobRegisterDialog register = Application.OpenForms.OfType<JobRegisterDialog>().FirstOrDefault(x => x.Modal && x.Visible);
				if (register == null || chosen)
					return;
				chosen = true;
				register.GridView.FocusedRowHandle = Enumerable.Range(0, register.GridView.RowCount).Single(i => (string)register.GridView.GetRowCellValue(i, "Code") == job.Code);
				register.Controls.Find("btnOk", true).OfType<Button>().Single().PerformClick();
			};
			// A timer, not Application.Idle: the register's modal loop runs inside DoEvents, which raises no Idle.
			Timer chooser = new Timer { Interval = 50 };
			chooser.Tick += choose;
			chooser.Start();
			frmMainDialog mainDialog = mMainDialog.Value;
			try
			{
				mainDialog.MakeJobVisible(null);
				BackstageViewControl fileView = (BackstageViewControl)mainDialog.Ribbon.ApplicationButtonDropDownControl;
				fileView.Items.OfType<BackstageViewButtonItem>().Single(i => i.Name == "OpenJob").PerformClick();
				Application.DoEvents(); // the File view runs its command once it has closed

				Assert.True(chosen);
				Assert.Same(job, mainDialog.CheckCurrentOpenJob());
				Form shown = DialogManager.Instance.GetJobForms(job.Code, false).Single();
				Assert.IsType<JobPropertiesDialog>(shown);
				Assert.Same(mainDialog, shown.MdiParent);
			}
			finally
			{
				chooser.Dispose();
				DialogManager.Instance.CloseAllForms(job);
				mainDialog.MakeJobVisible(null);
				File.Delete(UserPreferences.FilePath);
			}
		}

		/// <summary>
		/// With a job shown, the Forms command FormCompetitors opens the job's competitor register
		/// inside the main window, listing the job's competitor.
		/// </summary>
		[Fact]
		public void FormCompetitorsOpensTheJobsCompetitorRegisterInTheMainWindow()
		{
			Job job = mJob.Value;
			frmMainDialog mainDialog = mMainDialog.Value;
			try
			{
				mainDialog.MakeJobVisible(job);
				mainDialog.ActionManager.DoAction("FormCompetitors", InterfaceFlags.Menu);

				Form register = DialogManager.Instance.GetRegisterDialog(job, CompetitorFactory.GetFactory());
				Assert.IsType<CompetitorRegisterDialog>(register);
				Assert.Same(mainDialog, register.MdiParent);
				Assert.Equal(1, ((SelectionRegister)register).GridView.RowCount);
			}
			finally
			{
				DialogManager.Instance.CloseAllForms(job);
				mainDialog.MakeJobVisible(null);
			}
		}
	}
}
