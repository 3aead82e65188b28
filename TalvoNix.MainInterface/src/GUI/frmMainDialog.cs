using System;
using System.Collections;
using TalvoNix.CommonStrings;
using TalvoNix.CostItemServices;
using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.PayItemServices;
using TalvoNix.ResourceServices.GUI;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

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
            Job job = this.CheckCurrentOpenJob();
            if (job == null)
            {
                SelectionRegister register = DialogManager.Instance.ShowSelectionRegisterDialog(BidMaster.Instance,
                    JobFactory.GetFactory(), false, this);
                Job selected = register == null || register.Cancelled ? null : register.SelectedRow as Job;
                if (JobFactoryActionConsumer.LoadJobWithDefaultForm(selected, this))
                {
                    job = selected;
                }
            }
            return job;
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
