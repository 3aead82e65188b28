/*
 * Collects a new job's code, description, optional auto-archive location and connected-analytics
 * choice, then creates the job. The dialog opens collapsed, and the path link toggles an area for
 * a custom archive path; the link is hidden on network deployments and for templates. OK validates
 * the code and archive name, copies the field values, closes the form and queues the static
 * CreateJob on the GUI thread. CreateJob creates, fills and saves the job and may open its record
 * dialog, and the static CreatingJob flag is true while it runs.
 */
using System;
using System.Windows.Forms;

using TalvoNix.DataAccess;
using TalvoNix.NetworkServices.BidBuild.Common;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices.GUI
{
    public class JobRecordDialog : TalvoNix.UserInterface.JobRecordForm
    {
        /// <summary>
        /// Link caption while the path area is hidden; AdvancedText is shown while the area is
        /// expanded.
        /// </summary>
        private static readonly string SimpleText = string.Format("{0} >>", UIContent.JobRecordDialogAutoArchiveShow);

        private static readonly string AdvancedText = string.Format("{0} <<", UIContent.JobRecordDialogAutoArchiveHide);

        /// <summary>
        /// Form heights for the two states. HandleJobPathClicked decides the current state by
        /// comparing the height with SimpleHeight.
        /// </summary>
        private const int SimpleHeight = 210;

        private const int AdvancedHeight = 290;

        /// <summary>
        /// Set only while CreateJob runs, and cleared in its finally block even when creation
        /// throws.
        /// </summary>
        private static bool mCreatingJob = false;

        /// <summary>
        /// Derived dialogs may return true. The constructor reads this value to hide the path and
        /// analytics controls, and the archive extension depends on it.
        /// </summary>
        protected virtual bool IsTemplate
        {
            get
            {
                return false;
            }
        }

        public JobRecordDialog()
        {
            AutoScroll = false;
            ControlBox = false;
            Name = "JobRecordDialog";
            // The description starts with the description of the HDLibrary job.
            txtDescription.Text = JobFactory.GetFactory().GetJob("HDLibrary").Description;
            btnOk.Click += new EventHandler(btnOk_Click);
            btnCancel.Click += new EventHandler(btnCancel_Click);

            // Without the path link the expanding area cannot be reached, so the description box
            // takes 12 pixels of the freed space.
            if (AppConfiguration.Instance.IsNetworkDeployment || IsTemplate)
            {
                linkLabelJobPath.Visible = false;
                txtDescription.Height += 12;
            }
            else
            {
                linkLabelJobPath.Click += new EventHandler(HandleJobPathClicked);
                btnBrowse.Click += new EventHandler(HandleBrowseButtonClicked);
            }

            if (IsTemplate || AppConfiguration.Instance.IsStandaloneDeployment)
            {
                chkAutoIncludeJobToConnectedAnalytics.Visible = false;
            }
            else
            {
                var consumer = AppConfiguration.Instance.IsCloudDeployment
                    ? UIContent.AccessibleObjectConnectedAnalytics
                    : UIContent.DataWarehouse;
                chkAutoIncludeJobToConnectedAnalytics.Text = string.Format(
                    UIContent.AutoupdateJobInConnectedAnalytics, consumer);
                // Enabled only when the server reports at least one connected consumer for
                // JobConsolidationServerRequest. The handler is attached after Checked is set, so
                // loading the preference does not write it back.
                chkAutoIncludeJobToConnectedAnalytics.Enabled =
                    BusinessObjectFactory.ServerProxy.CheckForConnectedConsumers(
                        "JobConsolidationServerRequest") > 0;
                if (chkAutoIncludeJobToConnectedAnalytics.Enabled)
                {
                    chkAutoIncludeJobToConnectedAnalytics.Checked =
                        UserPreferences.AutoIncludeJobInConnectedAnalytics;
                    chkAutoIncludeJobToConnectedAnalytics.CheckedChanged +=
                        HandleCheckAutoUpdateInConnectedAnalytics;
                }
            }

            Height = SimpleHeight;
            linkLabelJobPath.Text = SimpleText;
            txtCustomPath.Visible = btnBrowse.Visible = lblPath.Visible = false;
        }

        private void HandleCheckAutoUpdateInConnectedAnalytics(object sender, EventArgs e)
        {
            UserPreferences.AutoIncludeJobInConnectedAnalytics = chkAutoIncludeJobToConnectedAnalytics.Checked;
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);

            if (Visible)
            {
                // Activation is queued through BeginInvoke rather than called directly, so it runs
                // after the visibility change has been handled.
                GuiThreadInvoker.BeginInvoke(new MethodInvoker(this.Activate));
            }
        }

        void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// A failed code check does nothing further and leaves the dialog open. The archive check
        /// works on a copy of the field text, and the job is later built from txtCustomPath again
        /// through GetAutoArchivePath. Any exception is logged and then shown with its full text.
        /// </summary>
        void btnOk_Click(object sender, EventArgs e)
        {
            try
            {
                if (JobValidationUtilities.ValidateJobCode(txtCode.Text.Trim(), true))
                {
                    string autoArchivePath = txtCustomPath.Text;
                    var validationResult = new ValidationResult();
                    if (!Utility.ValidateAutoArchiveFilename(null, ref autoArchivePath, validationResult, false))
                    {
                        ErrorHandler.Instance.ShowValidationError(validationResult);
                    }
                    else
                    {
                        BeginCreateJob();
                        Close();

                        DialogManager.Instance.RefreshMainMdiWindow();
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Log(ex);

                ErrorHandler.Instance.ShowError(UIContent.Error,
                                                UIContent.JobRecordDialogError,
                                                ex.ToString());
            }
        }

        public static bool CreatingJob => mCreatingJob;

        /// <summary>
        /// Reads every field while the form is still open, because CreateJob runs later through
        /// BeginInvoke after Close and is static, using only these values.
        /// </summary>
        private void BeginCreateJob()
        {
            var code = txtCode.Text.Trim();
            var isTemplate = IsTemplate;
            var description = txtDescription.Text;
            var autoArchivePath = GetAutoArchivePath(code);
            var autoIncludeToConnectedAnalytics = chkAutoIncludeJobToConnectedAnalytics.Checked;

            GuiThreadInvoker.BeginInvoke(
                (Action<string, bool, string, string, bool>) CreateJob, code, isTemplate,
                description, autoArchivePath, autoIncludeToConnectedAnalytics);
        }

        /// <summary>
        /// Stops when the factory returns null. The description and archive path go through
        /// ProcessDataColumnEvent as normal input before Save, and the autoApply results are not
        /// read. The record dialog opens on the overview tab only when a library job exists.
        /// </summary>
        private static void CreateJob(string code, bool isTemplate, string description, string autoArchivePath,
            bool autoIncludeToConnectedAnalytics)
        {
            mCreatingJob = true;
            try
            {
                using (new WaitCursor())
                {
                    var newJob = JobFactory.GetFactory()
                        .CreateJob(code, false, isTemplate, autoIncludeToConnectedAnalytics);

                    if (newJob != null)
                    {
                        bool autoApply;
                        JobFactory.GetFactory().ProcessDataColumnEvent(newJob, "Description", description,
                            InputSource.Normal
                            , out autoApply);

                        JobFactory.GetFactory().ProcessDataColumnEvent(newJob, "AutoArchiveFilename", autoArchivePath,
                            InputSource.Normal, out autoApply);

                        newJob.Save(true);

                        if (JobFactory.LibraryJob != null)
                        {
                            var jobs = new System.Collections.ArrayList();
                            jobs.Add(newJob);
                            if (DialogManager.Instance.ShowRecordDialog(BidMaster.Instance, jobs, false, false) is HDBaseForm dlg)
                            {
                                dlg.SelectTab("tabpgOverVw");
                            }
                        }
                    }
                }
            }
            finally
            {
                mCreatingJob = false;
            }
        }

        /// <summary>
        /// Returns null for a blank field. Example with job code J1: C:\Arc becomes C:\Arc\ and
        /// then C:\Arc\J1 followed by the archive extension. C:\Arc\x.y has a dot after its last
        /// backslash and is returned unchanged.
        /// </summary>
        private string GetAutoArchivePath(string jobCode)
        {
            string result = null;

            if (txtCustomPath.Text != null && txtCustomPath.Text.Trim().Length > 0)
            {
                result = txtCustomPath.Text.Trim();
                if (!result.EndsWith(@"\") && result.LastIndexOf('.') <= result.LastIndexOf('\\'))
                {
                    result += @"\";
                }

                // A dot after the last backslash means a file name was already given, so nothing
                // is appended. The trailing backslash was added just before this check only when
                // no file name was given.
                if (result.LastIndexOf('.') < result.LastIndexOf('\\'))
                {
                    result += jobCode +
                              DataAccessManager.GetJobArchiveExtension(false,
                                  IsTemplate);
                }
            }

            return result;
        }

        /// <summary>
        /// Any height other than SimpleHeight collapses the area. Collapsing clears the custom
        /// path, so a path that was typed and then hidden is not used.
        /// </summary>
        private void HandleJobPathClicked(Object sender, EventArgs e)
        {
            if (Size.Height == SimpleHeight)
            {
                Size = new System.Drawing.Size(Size.Width, AdvancedHeight);
                linkLabelJobPath.Text = AdvancedText;
                txtCustomPath.Visible = btnBrowse.Visible = lblPath.Visible = true;
            }
            else
            {
                Size = new System.Drawing.Size(Size.Width, SimpleHeight);
                linkLabelJobPath.Text = SimpleText;
                txtCustomPath.Text = "";
                txtCustomPath.Visible = btnBrowse.Visible = lblPath.Visible = false;
            }
        }

        private void HandleBrowseButtonClicked(Object sender, EventArgs e)
        {
            // A null result leaves the current text unchanged.
            string autoArchivePath = Utility.PromptForAutoArchivePath(this, txtCustomPath.Text);
            if (autoArchivePath != null)
            {
                txtCustomPath.Text = autoArchivePath;
            }
        }
    }
}
