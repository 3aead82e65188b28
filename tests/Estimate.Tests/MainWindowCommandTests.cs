using System;
using System.Collections;
using System.Collections.Generic;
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
		/// A job of its own, Main-303, added to the BidMaster's jobs, with one competitor, and a
		/// template job, Tmpl-404; the stored states handed in as the server does (the start-up's
		/// contact and competitor factories made first).
		/// </summary>
		private static Job LoadJob()
		{
			Job bidMaster = WindowTestEnvironment.BidMasterJob;
			ContactFactory.Initialize();
			CompetitorFactory.Initialize();
			JobFactory jobs = JobFactory.GetFactory();
			ArrayList rows = Rows(jobs, "Code", "Main-303", "AppVersion", AppConfiguration.CurrentVersion, "IsTempJob", false, "IsTemplate", false);
			rows.AddRange(Rows(jobs, "Code", "Tmpl-404", "Description", "Paving template", "AppVersion", AppConfiguration.CurrentVersion,
				"IsTempJob", false, "IsTemplate", true));
			typeof(BusinessObjectFactory).GetMethod("LoadBusinessObjects", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(jobs,
				new object[] { bidMaster, rows });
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
			frmMainDialog mainDialog = mMainDialog.Value;
			try
			{
				mainDialog.MakeJobVisible(null);
				PressFileView(mainDialog, null, "OpenJob", modal =>
				{
					if (chosen || !(modal is JobRegisterDialog register))
						return;
					chosen = true;
					register.GridView.FocusedRowHandle = Enumerable.Range(0, register.GridView.RowCount).Single(i => (string)register.GridView.GetRowCellValue(i, "Code") == job.Code);
					Press(register, "btnOk");
				});

				Assert.True(chosen);
				Assert.Same(job, mainDialog.CheckCurrentOpenJob());
				Form shown = DialogManager.Instance.GetJobForms(job.Code, false).Single();
				Assert.IsType<JobPropertiesDialog>(shown);
				Assert.Same(mainDialog, shown.MdiParent);
			}
			finally
			{
				DialogManager.Instance.CloseAllForms(job);
				mainDialog.MakeJobVisible(null);
				File.Delete(UserPreferences.FilePath);
			}
		}

		/// <summary>
		/// Presses the button of the main window's File view (on its page, File New for instance, or
		/// the view's own when no page is given), and acts on the modal windows its command opens
		/// until it returns: a message box is closed (its caption kept in
		/// the list returned), the others are handed to act (after the tick, as Mono's timer does
		/// not tick again inside its own Tick).
		/// </summary>
		private static List<string> PressFileView(frmMainDialog mainDialog, string page, string identifier, Action<Form> act)
		{
			List<string> messages = new List<string>();
			// A timer, not Application.Idle: the modal loops run inside DoEvents, which raises no Idle.
			using (Timer timer = new Timer { Interval = 50 })
			{
				timer.Tick += (sender, e) =>
				{
					Form modal = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Modal && x.Visible);
					if (modal != null && modal.GetType().Name == "MessageBoxForm")
					{
						messages.Add(modal.Text);
						modal.Close();
					}
					else if (modal != null)
						modal.BeginInvoke((MethodInvoker)(() => act(modal)));
				};
				timer.Start();
				BackstageViewControl fileView = (BackstageViewControl)mainDialog.Ribbon.ApplicationButtonDropDownControl;
				if (page == null)
					fileView.Items.OfType<BackstageViewButtonItem>().Single(i => i.Name == identifier).PerformClick();
				else
					((Button)((BackstageViewContentPanel)fileView.Items.OfType<BackstageViewTabItem>().Single(i => i.Name == page)
						.ContentControl.Controls[0]).GetButtons().Single(x => x.Name == identifier)).PerformClick();
				Application.DoEvents(); // the File view runs its command once it has closed
			}
			return messages;
		}

		private static void Press(Form form, string button)
		{
			form.Controls.Find(button, true).OfType<Button>().Single().PerformClick();
		}

		/// <summary>
		/// New Job From Template lists the template jobs only; for the one chosen it shows
		/// JobRestoreFromTemplateDialog with the template's description, and OK with no code is
		/// refused with the code's validation message (Attention), no job made. On .NET the dialog
		/// stays open (Cancel then); Mono closes it as OK sets its DialogResult, before the dialog's
		/// OK handler runs, so the factory's own code check refuses it (JobFactory.CreateJob).
		/// </summary>
		[Fact]
		public void NewJobFromTemplateAsksForTheNewJobOfTheChosenTemplate()
		{
			frmMainDialog mainDialog = mMainDialog.Value;
			Job template = JobFactory.GetFactory().GetJob("Tmpl-404");
			string[] listed = null;
			string description = null;
			List<string> messages = PressFileView(mainDialog, "FileNew", "FileNewJobFromTemplate", modal =>
			{
				if (modal is JobRegisterDialog register)
				{
					listed = Enumerable.Range(0, register.GridView.RowCount).Select(i => (string)register.GridView.GetRowCellValue(i, "Code")).ToArray();
					register.GridView.FocusedRowHandle = Array.IndexOf(listed, template.Code);
					Press(register, "btnOk");
				}
				else if (modal is JobRestoreFromTemplateDialog && description == null)
				{
					description = modal.Controls.Find("txtDescription", true).Single().Text;
					Press(modal, "btnOk");
				}
				else
					Press(modal, "btnCancel");
			});

			Assert.Equal(new[] { template.Code }, listed);
			Assert.Equal(template.Description, description);
			Assert.Contains(UIContent.Attention, messages);
			Assert.Null(mainDialog.CheckCurrentOpenJob());
		}

		/// <summary>
		/// With a job shown, File New Copy All shows JobRestoreAsDialog for a copy of that job (its
		/// code in the caption); OK with a new code reaches JobFactory.CreateJobAsCopy, whose copy of
		/// the job's database (the database server, through SMO) fails here with the factory's
		/// error, and the main window still shows the job.
		/// </summary>
		[Fact]
		public void CopyAllAsksForTheCopyOfTheJobShown()
		{
			Job job = mJob.Value;
			frmMainDialog mainDialog = mMainDialog.Value;
			string caption = null;
			try
			{
				mainDialog.MakeJobVisible(job);
				List<string> messages = PressFileView(mainDialog, "FileNew", "FileNewCopyAll", modal =>
				{
					caption = modal is JobRestoreAsDialog ? modal.Text : modal.GetType().Name;
					modal.Controls.Find("txtCode", true).Single().Text = "Copy-505";
					Press(modal, "btnOk");
				});

				Assert.Contains(job.ReadableCode, caption);
				Assert.Equal(new[] { UIContent.Error }, messages);
				Assert.Same(job, mainDialog.CheckCurrentOpenJob());
			}
			finally
			{
				mainDialog.MakeJobVisible(null);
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
