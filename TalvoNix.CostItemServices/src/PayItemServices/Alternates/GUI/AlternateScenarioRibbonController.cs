/*
 * Drives a checked combo box in the ribbon that lists a job's alternates and lets the user switch
 * them on and off. Init must run first to create the shared repository item; AddToRibbon then
 * attaches it to named ribbon items, and SetJob subscribes to alternate, job and input-status
 * changes that queue RefreshItems on the GUI thread. RefreshItems rebuilds the list and copies the
 * checked items into every attached editor, and choices are applied when the dropdown closes,
 * through AlternateScenarioSelectionControl.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using TalvoNix.JobServices;
using TalvoNix.UserInterface;

namespace TalvoNix.PayItemServices.Alternates.GUI
{
    public class AlternateScenarioRibbonController : DisposableBaseController
    {
        #region Constants

        public const string RibbonID_Estimate_Edit = "EstimateAltScenarioEdit";
        public const string RibbonID_Estimate_Label = "EstimateAltScenarioLabel";
        public const string RibbonID_Pricing_Edit = "PricingAltScenarioEdit";
        public const string RibbonID_Pricing_Label = "PricingAltScenarioLabel";

        #endregion

        #region Private Members

        private Job mJob;

        /// <summary>
        /// A single repository item is shared by every attached ribbon editor, so all of them show
        /// the same list.
        /// </summary>
        private RepositoryItemCheckedComboBoxEdit mRepositoryItem;
        private HDBaseForm mRegisterForm;

        private List<BarEditItem> mRibbonEditors;
        private List<BarItem> mRibbonLabels;

        #endregion

        #region Public Members

        public void Init(HDBaseForm registerForm)
        {
            mRegisterForm = registerForm;
            mRibbonEditors = new List<BarEditItem>();
            mRibbonLabels = new List<BarItem>();

            mRepositoryItem = new RepositoryItemCheckedComboBoxEdit();
            mRepositoryItem.SelectAllItemCaption = UIContent.AlternateScenarioSelectionControlSelectAll;
            mRepositoryItem.SeparatorChar = '+';
            mRepositoryItem.CloseUp += HandleAlternatesCloseUp;
        }

        public void AddToRibbon(string ribbonIDEdit, string ribbonIDLabel)
        {
            BarEditItem ribbonItemEdit = (BarEditItem)mRegisterForm.Ribbon.Items[ribbonIDEdit];
            // IDs the ribbon does not contain are skipped, so a form can attach only the items it
            // defines.
            if (ribbonItemEdit != null)
            {
                ribbonItemEdit.Edit = mRepositoryItem;

                foreach (BarItemLink link in ribbonItemEdit.Links)
                {
                    link.Width = 150;
                }

                mRibbonEditors.Add(ribbonItemEdit);
            }

            BarItem ribbonItemLabel = mRegisterForm.Ribbon.Items[ribbonIDLabel];
            if (ribbonItemLabel != null)
            {
                mRibbonLabels.Add(ribbonItemLabel);
            }
        }

        #endregion

        #region Private Methods

        public void SetJob(Job job)
        {
            // The previous job's handlers are detached before mJob is replaced, because
            // DetachEventHandlers unsubscribes using the job still stored there.
            if (mJob != null)
            {
                DetachEventHandlers();
            }

            mJob = job;

            if (mJob != null)
            {
                AlternateFactory.GetFactory().AddBusinessObjectsChangedEventHandler(mJob, HandleAlternatesChanged);
                JobFactory.GetFactory().BusinessObjectsUpdated += HandleJobsUpdated;
                InputController.Instance.InputStatusChanged += HandleInputStatusChanged;
            }

            mRegisterForm.ActionManager.UpdateActionAvailability();

            RefreshItems();
        }

        private void DetachEventHandlers()
        {
            AlternateFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(mJob, HandleAlternatesChanged);
            JobFactory.GetFactory().BusinessObjectsUpdated -= HandleJobsUpdated;
            InputController.Instance.InputStatusChanged -= HandleInputStatusChanged;
        }

        public override void HDDispose()
        {
            if (mJob != null)
            {
                DetachEventHandlers();
                mJob = null;
            }

            base.HDDispose();
        }

        private void HandleJobsUpdated(BusinessObjectsUpdatedEventArgs arg)
        {
            // Refreshes only when this job's IsOriginalBudgetEstablished changes, because that
            // flag decides whether the control is editable.
            if (arg.UpdatedArgsList.OfType<BusinessObjectUpdatedEventArgs>().Any(x => x.AffectedBusinessObject == mJob &&
                x.IsChanged(Job.ColumnName_IsOriginalBudgetEstablished)))
            {
                // BeginInvoke queues the rebuild on the GUI thread instead of running it inside
                // the event.
                GuiThreadInvoker.BeginInvoke(new MethodInvoker(RefreshItems));
            }
        }

        private void HandleAlternatesChanged(BusinessObjectsChangedEventArgs e)
        {
            GuiThreadInvoker.BeginInvoke(new MethodInvoker(RefreshItems));
        }

        private void HandleInputStatusChanged(InputStatusEventArgs e)
        {
            // Only input-status changes that involve an Alternate trigger a refresh.
            if (e.BusinessObjects.OfType<Alternate>().Any())
            {
                GuiThreadInvoker.BeginInvoke(new MethodInvoker(RefreshItems));
            }
        }

        /// <summary>
        /// Add all alternates to the list and set the checkboxes accordingly.
        /// </summary>
        private void RefreshItems()
        {
            mRepositoryItem.Items.Clear();

            if (mJob != null)
            {
                // An empty sort key puts the base alternate first; the rest sort by code, and
                // fresh checkbox items are built on every refresh.
                AlternateCheckboxItem[] items = AlternateFactory.GetFactory().GetBusinessObjects(mJob).OfType<Alternate>().OrderBy(x => x.IsBase ? string.Empty : x.Code).ToList().Select(x => new AlternateCheckboxItem(x)).ToArray();
                mRepositoryItem.Items.AddRange(items);
            }

            mRepositoryItem.DropDownRows = 10;

            bool isEnabled = GetIsEnabledForJob();

            mRepositoryItem.ReadOnly = !isEnabled;

            // The checked items become the EditValue of every attached editor and its tooltip
            // text, with an empty tooltip when null.
            object editValue = mRepositoryItem.GetCheckedItems();

            foreach (BarEditItem button in mRibbonEditors)
            {
                button.EditValue = editValue;
                button.SuperTip = new DevExpress.Utils.SuperToolTip();
                button.SuperTip.Items.Add(editValue?.ToString() ?? "");
            }

            // Labels are enabled only when the job allows editing and at least one attached editor
            // is enabled; with no editors attached they are disabled.
            bool isRibbonItemEnabled = isEnabled && mRibbonEditors.Any(edit => edit.Enabled);

            foreach (BarItem label in mRibbonLabels)
            {
                label.Enabled = isRibbonItemEnabled;
            }
        }

        private bool GetIsEnabledForJob()
        {
            // Editing is allowed only while the original budget is not established; with no job
            // the control is disabled.
            return mJob != null ? mJob.IsOriginalBudgetEstablished == false : false;
        }

        private void HandleAlternatesCloseUp(object sender, CloseUpEventArgs e)
        {
            // Rebuilds the list only when the selection handler reports true, so the check marks
            // are re-read from the alternates.
            if (AlternateScenarioSelectionControl.HandleAlternatesCloseUp(mJob, mRepositoryItem, e))
            {
                RefreshItems();
            }
        }
        #endregion
    }
}
