using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using TalvoNix.CommonStrings;
using TalvoNix.CostItemServices;
using TalvoNix.CostItemServices.Parametric;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.PayItemServices;
using TalvoNix.PayItemServices.Budget;
using TalvoNix.PayItemServices.ImportExport;
using TalvoNix.ResourceServices;
using TalvoNix.ResourceServices.GUI;
using TalvoNix.SecurityServices;
using TalvoNix.TimesheetServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;
using Action = TalvoNix.SecurityServices.Action;

namespace TalvoNix.MainInterface.GUI
{
    /// <summary>
    /// The program's main window: the MDI parent of the job windows, with the menus and ribbon
    /// its action manager builds from the actions registered for it. It shows one job at a time
    /// (FormJob), opened through the job actions (JobFactoryActionConsumer).
    /// </summary>
    public class frmMainDialog : frmMainForm, IManagedMainDialog
    {
        private Job mFormJob;

        /// <summary>
        /// The factories whose registers the Forms commands open for the window's job: the
        /// register windows that no other window or command opens.
        /// </summary>
        private static readonly Dictionary<string, Func<BusinessObjectFactory>> mFormFactories = new Dictionary<string, Func<BusinessObjectFactory>>
        {
            { "FormCompetitors", CompetitorFactory.GetFactory }, { "FormTimesheets", TimesheetFactory.GetFactory },
            { "FormContacts", ContactFactory.GetFactory }, { "FormResourceEmployments", EmploymentFactory.GetFactory },
            { "FormResourceUtilization", EmploymentCostFactory.GetFactory }, { "FormAccessControl", AccessibleObjectFactory.GetFactory },
            { "FormUserRoles", RoleFactory.GetFactory }, { "FormAttachments", AttachmentFactory.GetFactory },
            { "FormBudgetAndContractChanges", CompositeChangeDetailFactory.GetFactory }, { "FormPayItemBudgetItems", PayItemBudgetItemFactory.GetFactory },
            { "FormShiftRateCalculators", ShiftRateCalculatorFactory.GetFactory }, { "FormCostItemAssemblyTables", CostItemAssemblyTableFactory.GetFactory },
            { "FormQuoteGroups", QuoteGroupTagFactory.GetFactory },
        };

        public frmMainDialog()
        {
            this.InitializeComponent();

            // Windows get their action manager when they are made once the window layer
            // (DialogManager) is in use; the main window may be made before that.
            if (this.ActionManager == null)
            {
                this.ActionManager = new ActionManager(this);
            }

            // Registered in the constructor, so the window is the invoke target and owner of the
            // program's windows before the start-up runs on it.
            GuiThreadInvoker.Initialize(this);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // The actions are registered and the menu structure built by now (start-up).
            this.ActionManager.CreateInterface();
        }

        #region IMainDialog Members

        /// <summary>The display currency of the job the window shows.</summary>
        public string CurrentDisplayCurrencyName
        {
            get { return AppConfiguration.Instance.GetDisplayCurrencyName(mFormJob?.Code); }
            set
            {
                if (mFormJob != null)
                {
                    AppConfiguration.Instance.SetDisplayCurrencyName(mFormJob.Code, value);
                }
            }
        }

        /// <summary>
        /// Saves the job the window shows; closes the program after it when asked to.
        /// </summary>
        public bool SaveViaGUI(bool closeBidBuild)
        {
            Job job = this.CheckCurrentOpenJob();
            if (job == null || !DialogManager.Instance.RecurseCloseEditors())
            {
                return false;
            }

            JobFactory.GetFactory().SaveJobsFromGUI(new ArrayList { job });

            if (closeBidBuild)
            {
                this.Close();
            }
            return true;
        }

        /// <summary>The job the window shows while it is loaded, else null.</summary>
        public Job CheckCurrentOpenJob()
        {
            return mFormJob != null && mFormJob.IsLoaded ? mFormJob : null;
        }

        /// <summary>
        /// The job the window shows; without one, the user picks a job from the job register and
        /// it is loaded and shown. Null when the user cancels or the job does not load.
        /// </summary>
        public Job GetCurrentJobOrPrompt()
        {
            return this.CheckCurrentOpenJob() ?? this.PromptForJob();
        }

        /// <summary>
        /// The user picks a job from the job register; it is loaded and shown with its default
        /// window. Null when the user cancels or the job does not load.
        /// </summary>
        private Job PromptForJob()
        {
            Job selected = this.ChooseJob(null);
            return JobFactoryActionConsumer.LoadJobWithDefaultForm(selected, this) ? selected : null;
        }

        /// <summary>The job the user picks from the job register (within the filter); null when cancelled.</summary>
        private Job ChooseJob(Filter filter)
        {
            SelectionRegister register = DialogManager.Instance.ShowSelectionRegisterDialog(BidMaster.Instance,
                JobFactory.GetFactory(), false, this, filter);
            return register == null || register.Cancelled ? null : register.SelectedRow as Job;
        }

        #endregion

        #region IManagedMainDialog Members

        public Job FormJob
        {
            get { return mFormJob; }
        }

        /// <summary>The window shows the job from now on.</summary>
        public IManagedMainDialog MakeJobVisible(Job job)
        {
            mFormJob = job;
            this.Text = job == null ? Tokens.Components.ProductNameEstimate
                : CaptionController.AddJobInfoToCaption(Tokens.Components.ProductNameEstimate, job.ReadableCode, job.Description);
            this.ActionManager.UpdateActionAvailability();
            return this;
        }

        /// <summary>Opens the window the user chose to open jobs with.</summary>
        public void ShowDefaultForm(Job job)
        {
            switch (DefaultFormPreference.GetDefaultForm())
            {
                case DefaultForm.PayItemRegister:
                    DialogManager.Instance.ShowRegisterDialog(job, PayItemFactory.GetFactory());
                    break;
                case DefaultForm.JobProperties:
                    DialogManager.Instance.ShowFormAndCache(job, typeof(JobPropertiesDialog), false);
                    break;
                default:
                    DialogManager.Instance.ShowRegisterDialog(job, CostItemFactory.GetFactory());
                    break;
            }
        }

        /// <summary>Shows the job of the recent jobs list, loading it first when needed.</summary>
        public void OpenRecentJob(string jobCode)
        {
            Job job = JobFactory.GetFactory().GetJob(jobCode);
            if (job != null && job.IsLoaded)
            {
                this.MakeJobVisible(job);
            }
            else
            {
                JobFactoryActionConsumer.LoadJobWithDefaultForm(job, this);
            }
        }

        public bool IsLibraryWindow
        {
            get { return mFormJob != null && mFormJob.IsLibraryJob; }
        }

        #endregion

        #region Commands

        /// <summary>The job's own commands (its windows, save and close) need the job the window shows.</summary>
        public override bool IsActionEnabled(Action action, ActionEventArgs e)
        {
            return base.IsActionEnabled(action, e) && (this.CheckCurrentOpenJob() != null
                || (action.ParentIdentifier != "Forms" && !new[] { "SaveJob", "CloseJob", "CreateJobSnapshot" }.Contains(action.Identifier)));
        }

        private void HandleOpenJob(object sender, ActionEventArgs e)
        {
            this.PromptForJob();
        }

        private void HandleSaveJob(object sender, ActionEventArgs e)
        {
            this.SaveViaGUI(false);
        }

        private void HandleCloseJob(object sender, BusinessObjectActionEventArgs e)
        {
            this.CloseJobs(e, this.CheckCurrentOpenJob());
        }

        /// <summary>Closes the loaded jobs; the library stays loaded, as JobFactory.CloseAllJobs leaves it.</summary>
        private void HandleCloseAllJobs(object sender, BusinessObjectActionEventArgs e)
        {
            this.CloseJobs(e, JobFactory.GetFactory().GetLoadedJobs().Where(x => !x.IsLibraryJob).ToArray());
        }

        /// <summary>Runs the job actions' close (their FileClose) on the jobs.</summary>
        private void CloseJobs(BusinessObjectActionEventArgs e, params Job[] jobs)
        {
            IActionConsumer jobActions = JobFactory.GetFactory().ActionConsumer;
            Action close = ActionRepository.Instance.GetAction(jobActions, "FileClose");
            e.SelectedObjects = new ArrayList(jobs);
            close.Do(jobActions, new object[] { close, e });
            this.MakeJobVisible(this.CheckCurrentOpenJob());
        }

        private void HandleOpenLibrary(object sender, ActionEventArgs e)
        {
            JobFactoryActionConsumer.LoadJobWithDefaultForm(JobFactory.GetFactory().GetJob(Job.LibraryJobCode), this);
        }

        private void HandleFileNewJob(object sender, ActionEventArgs e)
        {
            JobFactoryActionConsumer.JobCreationHelper.CreateNewJob();
        }

        /// <summary>
        /// A new job from a template job that the user picks from the job register (its template
        /// jobs): the dialog asks for the new job's code and description, and the job is created
        /// from the template with that description.
        /// </summary>
        private void HandleFileNewJobFromTemplate(object sender, ActionEventArgs e)
        {
            Filter templates = new Filter();
            templates.AddCondition("IsTemplate", Condition.OperatorType.EQUAL, true);
            Job template = null;
            bool showTemplateJobs = JobRegisterDialog.ShowTemplateJobs;
            try
            {
                JobRegisterDialog.ShowTemplateJobs = true;
                template = this.ChooseJob(templates);
            }
            finally
            {
                JobRegisterDialog.ShowTemplateJobs = showTemplateJobs;
            }
            if (template == null)
            {
                return;
            }

            using (JobRestoreFromTemplateDialog dialog = new JobRestoreFromTemplateDialog(
                CaptionController.AddJobInfoToCaption(e.Action.CleanCaption, template.ReadableCode, template.Description), template.Description))
            {
                this.CreateJobFrom(template, dialog, () =>
                {
                    Job job = JobFactory.GetFactory().CreateJob(dialog.JobCode, template, !dialog.CopyCostDetails, false, true,
                        dialog.AutoUpdateJobInConnectedAnalytics);
                    if (job != null)
                    {
                        bool autoApply;
                        JobFactory.GetFactory().ProcessDataColumnEvent(job, "Description", dialog.JobDescription, InputSource.Normal, out autoApply);
                        job.Save(true);
                    }
                    return job;
                });
            }
        }

        /// <summary>
        /// A copy of the job the window shows, else of one that the user picks from the job
        /// register: the dialog asks for the new job's code and what to copy.
        /// </summary>
        private void HandleFileNewCopyAll(object sender, ActionEventArgs e)
        {
            Job source = this.CheckCurrentOpenJob();
            if (source == null)
            {
                try
                {
                    JobRegisterDialog.SummaryOfPurpose = UIContent.BackupRestoreManagerPromptCopyJob;
                    source = this.ChooseJob(null);
                }
                finally
                {
                    JobRegisterDialog.SummaryOfPurpose = string.Empty;
                }
            }
            if (source == null)
            {
                return;
            }

            using (JobRestoreAsDialog dialog = new JobRestoreAsDialog(
                CaptionController.AddJobInfoToCaption(e.Action.CleanCaption, source.ReadableCode, source.Description)))
            {
                this.CreateJobFrom(source, dialog, () => JobFactory.GetFactory().CreateJobAsCopy(dialog.JobCode, source,
                    dialog.CopyCostDetails, dialog.CopyPriceChanges, dialog.CopyQuoteRelated, false, dialog.AutoIncludeJobToConnectedAnalytics));
            }
        }

        /// <summary>
        /// Makes a job from the source job in the order of TemplateJobRegisterDialog's
        /// CreateNewTemplateFromExistingJob: a dirty loaded source is offered a save, the dialog
        /// asks for the new job, and on OK the job is created; a new job that the user may not
        /// access is closed, else it opens with its default window.
        /// </summary>
        private void CreateJobFrom(Job source, Form dialog, Func<Job> create)
        {
            try
            {
                if (source.IsLoaded && source.IsJobDirty)
                {
                    string message = string.Format(UIContent.BackupRestoreManagerPromptSaveSourceBeforeCopy, source.Code);
                    if (DialogResult.Yes == Utility.MessageBoxShow(this, message, string.Format(UIContent.BackupRestoreManagerPromptSaveTitle, source.Code),
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question))
                    {
                        source.Save();
                    }
                }

                if (DialogResult.OK == dialog.ShowDialog(this))
                {
                    Job job = create();
                    if (job != null && !job.IsUserAuthorized)
                    {
                        ErrorHandler.Instance.ShowError(UIContent.AccessDeniedTitle, UIContent.AccessDenied, UIContent.AccessDeniedDetails);
                        job.Close();
                    }
                    else
                    {
                        JobFactoryActionConsumer.LoadJobWithDefaultForm(job, this);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Log(ex);
                ErrorHandler.Instance.HandleException(ex);
            }
        }

        private void HandleFileNewBidWizard(object sender, ActionEventArgs e)
        {
            BidWizard.Instance.RunWizard(this, this.CheckCurrentOpenJob(), BidWizard.WizardType.Any, BidWizard.WizardSubType.Any);
        }

        private void HandleCreateJobSnapshot(object sender, ActionEventArgs e)
        {
            JobSnapshotManager.Instance.CreateJobSnapshot(this.CheckCurrentOpenJob());
        }

        private void HandleFileTemplateJobsRegister(object sender, ActionEventArgs e)
        {
            TemplateJobRegisterDialog register = new TemplateJobRegisterDialog();
            register.Init(BidMaster.Instance, JobFactory.GetFactory());
            register.ActionManager.CreateInterface();
            register.MdiParent = this;
            register.Show();
        }

        private void HandleFileSnapshotManager(object sender, ActionEventArgs e)
        {
            DialogManager.Instance.ShowFormAndCache(BidMaster.Instance, typeof(JobSnapshotManagerDialog), false);
        }

        private void HandleSettings(object sender, ActionEventArgs e)
        {
            using (OptionsDialogEx dialog = new OptionsDialogEx())
            {
                dialog.ShowDialog(this);
            }
        }

        /// <summary>Opens the register that the Forms command names for the window's job.</summary>
        private void HandleForm(object sender, ActionEventArgs e)
        {
            DialogManager.Instance.ShowRegisterDialog(this.CheckCurrentOpenJob(), mFormFactories[e.Action.Identifier]());
        }

        private void HandleExit(object sender, ActionEventArgs e)
        {
            this.Close();
        }

        #endregion

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.Name = "frmMainDialog";
            this.Text = Tokens.Components.ProductNameEstimate;
            this.IsMdiContainer = true;
            this.ShowMenus = true;
            this.ResumeLayout(false);
        }
    }
}
