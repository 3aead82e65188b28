/*
 * Shows the job list as a register grid, filtered by static switches that callers set before
 * opening it. Outside selection mode it works as an editor: an undo controller tracks edits, and
 * the first queued undo turns OK into a wider save-and-close button and enables Cancel. Closing
 * with unsaved edits then asks whether to save, discard or stay. In selection mode it can show a
 * one-time purpose line above the grid, and for job upgrade selection it refuses to close with
 * more than JobFactory.MaxJobsToUpgrade rows selected.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using TalvoNix.DataAccess;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices.GUI
{
    public class JobRegisterDialog : StandardRegisterDialog
    {
        #region Statics

        /// <summary>
        /// Filter switches read by SetJobsFilter each time it runs. Being static, they apply to
        /// every instance until reset.
        /// </summary>
        public static bool ShowLibraryJob = false;
        public static bool ShowTemplateJobs = false;
        public static bool IsJobUpgradeSelectionDialog = false;
        public static string[] OtherJobsToHide;

        #endregion

        /// <summary>
        /// Created only outside selection mode, and the save, cancel and closing handlers that use
        /// it are wired only then.
        /// </summary>
        private UndoController mUndoController;
        /// <summary>
        /// Set after a successful save or a cancel, so HandleClosing skips its prompt.
        /// </summary>
        private bool mIsActionChosen;
        private Label lblPurpose;

        /// <summary>
        /// Consumed by ShowSummaryOfPurpose, which resets it to empty after use.
        /// </summary>
        public static string SummaryOfPurpose { get; set; } = string.Empty;

        private bool IsTemplate { get; }

        #region Construction

        public JobRegisterDialog() : this(false)
        {
        }

        public JobRegisterDialog(bool isTemplate)
        {
            IsTemplate = isTemplate;
        }

        /// <summary>
        /// Outside selection mode Cancel starts disabled, and HandleUndoQueued enables it on the
        /// first edit. The caption always resolves to the fixed register title.
        /// </summary>
        public override void Init(Job job, BusinessObjectFactory factory)
        {
            base.Init(job, factory);

            SetJobsFilter();

            // don't let user add another row
            mRegisterController.AllowNewItemRow = false;

            if (!IsSelectionModeActive)
            {
                mUndoController = new UndoController(mRegisterController);
                mUndoController.UndoQueued += HandleUndoQueued;
                btnOk.Text = UIContent.JobRegisterDialogButtonOkCloseText;
                btnOk.Click += HandleSave;
                btnCancel.Enabled = false;
                btnCancel.Click += HandleCancel;
                Closing += HandleClosing;

                ShowButtons();
            }

            mCaptionController.CustomizeFormCaption += mCaptionController_CustomizeFormCaption;
        }

        /// <summary>
        /// Runs for every close. Setting Cancel keeps the form open until the selection is within
        /// the limit.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);

            if (IsJobUpgradeSelectionDialog 
                && SelectedRows != null 
                && SelectedRows.Length > JobFactory.MaxJobsToUpgrade)
            {
                Utility.MessageBoxShow(string.Format(UIContent.JobFactoryPromptMaxJobsToUpgradeExceeded, JobFactory.MaxJobsToUpgrade),
                                       UIContent.Attention, MessageBoxButtons.OK, MessageBoxIcon.None);
                e.Cancel = true;
            }
        }

        string mCaptionController_CustomizeFormCaption(CaptionController sender, Form form, string proposedCaption)
        {
            return UIContent.JobRegisterDialogTitle;
        }

        #endregion

        public override void ActivateSelectionMode(bool allowMultiSelect, Filter filter)
        {
            base.ActivateSelectionMode(allowMultiSelect, filter);
            ShowSummaryOfPurpose();
            SetJobsFilter();
        }

        /// <summary>
        /// Temporary jobs are always excluded. Unless ShowTemplateJobs is set, a template dialog
        /// lists only templates and any other dialog lists none. The HDLibrary job is excluded
        /// unless ShowLibraryJob is set, and each code in OtherJobsToHide is always excluded. Items
        /// reload only when SetRawFilter returns true.
        /// </summary>
        private void SetJobsFilter()
        {
            var jobFilter = new Filter();
            jobFilter.AddCondition("IsTempJob", Condition.OperatorType.EQUAL, false);
            if (!ShowTemplateJobs)
            {
                jobFilter.AddCondition("IsTemplate", IsTemplate ? Condition.OperatorType.EQUAL : Condition.OperatorType.NOT_EQUAL, true);
            }

            if (!ShowLibraryJob)
            {
                jobFilter.AddCondition("Code", Condition.OperatorType.NOT_EQUAL, "HDLibrary");
            }
            if (OtherJobsToHide != null)
            {
                foreach (var hideThisJob in OtherJobsToHide)
                {
                    jobFilter.AddCondition("Code", Condition.OperatorType.NOT_EQUAL, hideThisJob);
                }
            }

            if (mRegisterController.View.SetRawFilter(jobFilter))
            {
                mRegisterController.View.ResetItems();
            }
        }

        #region Event Handlers

        /// <summary>
        /// The body runs once, while Cancel is still disabled. The adjustment is twice the button
        /// width and OK grows leftward by it, so its right edge stays put: a width of 75 becomes
        /// 225 and Left drops by 150.
        /// </summary>
        private void HandleUndoQueued(object sender, EventArgs e)
        {
            if (!IsHDDisposed && !btnCancel.Enabled)
            {
                int adjustment = btnOk.Width * 3 - btnOk.Width;
                SuspendLayout();
                btnOk.Left -= adjustment;
                btnOk.Width += adjustment;
                btnOk.Text = UIContent.JobRegisterDialogButtonOkSaveCloseText;
                btnCancel.Enabled = true;
                ResumeLayout();
            }
        }

        /// <summary>
        /// A failed Commit leaves mIsActionChosen false, so a later close still prompts.
        /// </summary>
        private void HandleSave(object sender, EventArgs e)
        {
            mIsActionChosen = Commit(true);
        }

        private void HandleCancel(object sender, EventArgs e)
        {
            mIsActionChosen = true;
            Reset(true);
        }

        /// <summary>
        /// Yes saves without calling Close again, since the form is already closing, and cancels
        /// the close if Commit fails. No undoes the edits. Cancel keeps the form open.
        /// </summary>
        private void HandleClosing(object sender, CancelEventArgs args)
        {
            if (!mIsActionChosen && mUndoController.HasUndo)
            {
                switch (Utility.MessageBoxShow(this, UIContent.JobRegisterDialogPromptSaveText, UIContent.Attention,
                                               MessageBoxButtons.YesNoCancel))
                {
                    case DialogResult.Yes:
                        args.Cancel = !Commit(false);
                        return;

                    case DialogResult.No:
                        Reset(false);
                        return;

                    case DialogResult.Cancel:
                        args.Cancel = true;
                        break;
                }
            }
        }

        #endregion

        #region Actions

        /// <summary>
        /// Returns false without saving when RecurseCloseEditors fails. The undo history is cleared
        /// in finally, so it is gone even when SaveJobsFromGUI throws; that exception then
        /// propagates.
        /// </summary>
        private bool Commit(bool closeForm)
        {
            bool ret = false;

            if (RecurseCloseEditors())
            {
                ret = true;
                try
                {
                    JobFactory.GetFactory().SaveJobsFromGUI(mUndoController.GetChangedBusinessObjects(false));
                }
                finally
                {
                    mUndoController.ClearUndo();
                }

                if (closeForm)
                {
                    Close();
                }
            }

            return ret;
        }

        /// <summary>
        /// Does nothing once the form has been disposed.
        /// </summary>
        private void Reset(bool closeForm)
        {
            if (!IsHDDisposed)
            {
                mUndoController.Undo();

                if (closeForm)
                {
                    Close();
                }
            }
        }

        #endregion

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (!Visible)
            {
                HideSummaryOfPurpose();
            }
        }

        #region Summary of Purpose

        /// <summary>
        /// No menu while a purpose label is shown or while selection mode is active.
        /// </summary>
        public override bool CanShowMenu
        {
            get { return lblPurpose == null && !IsSelectionModeActive; }
        }

        /// <summary>
        /// A non-empty summary creates the docked label once inside pnlGrid, with 8 extra pixels of
        /// left and top padding, and sets its text. Clearing the static means a later activation
        /// adds no new text unless a caller sets another summary.
        /// </summary>
        private void ShowSummaryOfPurpose()
        {
            if (SummaryOfPurpose != null && SummaryOfPurpose.Length > 0)
            {
                SuspendLayout();
                if (lblPurpose == null)
                {
                    lblPurpose = new Label();
                    lblPurpose.Size = new Size(ClientSize.Width - 16, 40);
                    lblPurpose.Padding = new Padding(lblPurpose.Padding.Left + 8, lblPurpose.Padding.Top + 8, lblPurpose.Padding.Right, lblPurpose.Padding.Bottom);
                    lblPurpose.Dock = DockStyle.Top;
                    lblPurpose.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
                    pnlGrid.Controls.Add(lblPurpose);
                }
                lblPurpose.Text = SummaryOfPurpose;
                SummaryOfPurpose = string.Empty;
                ResumeLayout(false);
            }
        }

        /// <summary>
        /// Dropping the reference lets CanShowMenu return true again and makes the next summary
        /// build a fresh label.
        /// </summary>
        private void HideSummaryOfPurpose()
        {
            if (lblPurpose != null)
            {
                SuspendLayout();
                pnlGrid.Controls.Remove(lblPurpose);
                lblPurpose = null;
                ResumeLayout(false);
            }
        }

        #endregion
    }
}
