/*
 * Edits one bond cost item in a record dialog. Init takes the first business object from the
 * controller and binds the header, bond table, setup and schedule controls to its properties. It
 * then loads the bond rate table panel and sets up a register of the item's schedule relations.
 * Init subscribes to events from the controller, the app configuration, the job and cost item
 * factories and the job's target price item; these refresh currency symbols, the target price
 * label or the dialog's controls. HandleFormAboutToClose saves the layout and removes those
 * subscriptions.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using TalvoNix.JobServices;
using TalvoNix.PayItemServices;
using TalvoNix.UnitConversionServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.CostItemServices.GUI
{
    public class BondCostItemDialog : BondCostItemRecordForm, IRecordDialog
    {
        /// <summary>
        /// Set by Init; its business objects are the records being edited, and its events drive the
        /// dirty check and the cleanup on close.
        /// </summary>
        private RecordDialogController mDialogController;
        /// <summary>
        /// Created on the first Init that has records; later Init calls reuse it and only retarget
        /// its filter and records.
        /// </summary>
        private RegisterController mRelationRegisterController;

        private Job mJob;
        private BondCostItem mBondCostItem;
        /// <summary>
        /// Lookup for the bond rate table name; the same controller is handed to the bond table
        /// panel and used by the Delete/Backspace handler.
        /// </summary>
        private BusinessObjectLookUpController mTableNameController;
        /// <summary>
        /// These three bindings are kept so their currency symbols can be refreshed when the
        /// display currency changes.
        /// </summary>
        private ControlPropertyBinding mTotalCostBinding;
        private ControlPropertyBinding mBondCostWithoutAdjustment;
        private ControlPropertyBinding mBondAdjustmentAmount;
        /// <summary>
        /// The job's predefined target price item; Init subscribes to its updates and its total is
        /// shown in lblTargetPriceDependence.
        /// </summary>
        private PBSItem mPBSItemTargetPrice;

        public BondCostItemDialog()
        {
            // Assigned as the concrete panel type because Init later casts mBondTableControl back
            // to BondTableControlPanel to load the rate table.
            mBondTableControl = new BondTableControlPanel();
            InitializeDockManager();
        }

        /// <summary>
        /// A null or empty record list returns before any field is set or any handler attached; any
        /// other exception is logged and rethrown.
        /// </summary>
        public void Init(RecordDialogController controller)
        {
            try
            {
                var businessObjects = controller.GetBusinessObjects();

                if (businessObjects == null || businessObjects.Count == 0)
                {
                    return;
                }

                mDialogController = controller;
                mJob = mDialogController.Job;
                // Only the first record is edited; if it is not a BondCostItem the cast throws,
                // and the catch below logs and rethrows.
                mBondCostItem = (BondCostItem) businessObjects[0];

                mPBSItemTargetPrice = PBSItemFactory.GetFactory().GetPBSItem(mJob, PBSItemFactory.PredefinedID.TargetPrice);

                // Binding creates the currency bindings used by
                // HandleCurrentDisplayCurrencyChanged, and RefreshTargetPrice needs mJob and
                // mPBSItemTargetPrice set just above.
                BindControls(mDialogController);
                RefreshTargetPrice();

                // Each of these six subscriptions is removed again in HandleFormAboutToClose.
                mDialogController.IsRecordDirty2 += HandleIsRecordDirty;
                mDialogController.FormAboutToClose += HandleFormAboutToClose;
                AppConfiguration.Instance.CurrentDisplayCurrencyChanged += HandleCurrentDisplayCurrencyChanged;
                JobFactory.GetFactory().BusinessObjectsUpdated += HandleJobsUpdated;
                CostItemFactory.GetFactory().AddBusinessObjectsUpdatedEventHandler(mJob, HandleCostItemsUpdated);
                mPBSItemTargetPrice.BusinessObjectUpdated += HandlePBSItemTargetPriceUpdated;

                // Each pair of radio buttons is set from one flag with opposite values, so exactly
                // one button of each pair starts checked.
                mSetupControl.rbCostBreakdown.Checked = !mBondCostItem.UsesLayeredTable;
                mSetupControl.rbLayeredTable.Checked = mBondCostItem.UsesLayeredTable;
                mSetupControl.rbUsePayCosts.Checked = mBondCostItem.UsesPayCost;
                mSetupControl.rbUseTakeoffCosts.Checked = !mBondCostItem.UsesPayCost;

                mTableNameController = mDialogController.GetLookUpController(mBondTableControl.lkupBondRateTableName);

                // this needs to be done after Job is set
                ((BondTableControlPanel) mBondTableControl).LoadBondTable(mJob, mTableNameController, mBondCostItem);

                var prtarget = PBSItemFactory.GetFactory().GetPBSItem(mJob, PBSItemFactory.PredefinedID.TargetPrice);
                if (prtarget != null && prtarget.Description != null)
                {
                    // If the label has no "Target Price" text, Replace leaves it unchanged;
                    // otherwise a label like "% of Target Price" takes the job's own description
                    // of that item.
                    label1.Text = label1.Text.Replace("Target Price", prtarget.Description);
                }

                if (mRelationRegisterController == null)
                {
                    // The register lists relations whose CostItemUID is this item's UID, and joins
                    // the dialog's undo controller so its edits undo with the record.
                    mRelationRegisterController = new RegisterController(mJob, mScheduleSetupControl, ScheduleRelationComponentFactory.GetFactory(), mScheduleSetupControl.gridLogic, businessObjects, false, "CostItemUID", mBondCostItem.UID);
                    mRelationRegisterController.NewBusinessObjectRequest += HandleScheduleRelationNewBusinessObjectRequest;
                    mDialogController.UndoController.AddChildController(mRelationRegisterController);
                    // On insert, every readable column except RelatedCostItemUID is read-only, so
                    // a new row only chooses the related cost item.
                    mScheduleSetupControl.gridLogic.ReadOnlyWhenInsertColumns = ScheduleRelationComponentFactory.GetFactory().ReadableColumnNames.OfType<string>().Where(x => x != "RelatedCostItemUID").ToArray();
                    mScheduleSetupControl.gridLogic.PrimaryView.EnableHiddenSortColumn("HiddenSort", "RelatedCostItemUID");
                }
                else
                {
                    // A reused register is pointed at the current item and records instead of
                    // being rebuilt.
                    mRelationRegisterController.SetDefaultFilter("CostItemUID", mBondCostItem);
                    mRelationRegisterController.RecordBusinessObjects = businessObjects;
                }
            }
            catch (Exception ex)
            {
                UtilityServices.Configuration.LogManager.Log(ex);
                throw;
            }
        }

        private void HandlePBSItemTargetPriceUpdated(BusinessObjectUpdatedEventArgs args)
        {
            // The refresh is queued through GuiThreadInvoker rather than run inside the update
            // event.
            GuiThreadInvoker.BeginInvoke(new MethodInvoker(RefreshTargetPrice));
        }

        private void RefreshTargetPrice()
        {
            // A queued refresh can run after the form has gone; IsAlive stops it from touching the
            // label then.
            if (!IsAlive)
            {
                return;
            }

            var currency = CurrencyFactory.GetFactory().GetDisplayCurrency(mJob, true);

            // The target price total is formatted with cost-summary precision in the job's display
            // currency.
            lblTargetPriceDependence.Text = DecimalPrecisionController.FormatValue(DecimalPrecision.CostSummary, FieldFormat.Currency, currency, mPBSItemTargetPrice.GetDisplayedTotalCostValue(mPBSItemTargetPrice.TotalCost));
        }

        private void HandleCurrentDisplayCurrencyChanged(object sender, CurrentDisplayCurrencyChangedEventArgs e)
        {
            // The event fires for any job; only a change for this dialog's job code refreshes
            // anything.
            if (e.JobCode != mJob?.Code)
            {
                return;
            }

            mTotalCostBinding.RefreshCurrencySymbol();
            mBondAdjustmentAmount.RefreshCurrencySymbol();
            mBondCostWithoutAdjustment.RefreshCurrencySymbol();
            RefreshTargetPrice();
        }

        private bool HandleIsRecordDirty(BusinessObject[] businessObjects, Guid[] snapshots)
        {
            var isDirty = false;

            // Only a single record with a single snapshot is compared; several records or a
            // non-bond record report not dirty.
            if (businessObjects.Length == 1 && snapshots.Length == 1 && businessObjects[0] is BondCostItem)
            {
                isDirty = ((BondCostItem) businessObjects[0]).HasDataChanged(snapshots[0]);
            }

            return isDirty;
        }

        private void HandleJobsUpdated(BusinessObjectsUpdatedEventArgs arg)
        {
            // Of all job updates, only a PayItemLocked change refreshes the controls.
            if (arg.UpdatedArgsList.OfType<BusinessObjectUpdatedEventArgs>().Any(e => e.IsChanged("PayItemLocked")))
            {
                mDialogController.UpdateControls();
            }
        }

        private void HandleCostItemsUpdated(BusinessObjectsUpdatedEventArgs arg)
        {
            var costItems = mDialogController?.GetBusinessObjects();

            // Only an IsSuspended change on one of the records open in this dialog refreshes the
            // controls.
            if (costItems != null && arg.GetAffectedBusinessObjects(new[] { "IsSuspended" }, null).Any(ci => costItems.Contains(ci)))
            {
                mDialogController.UpdateControls();
            }
        }

        private void HandleFormAboutToClose(object sender, EventArgs e)
        {
            // The layout is saved before the handlers are detached.
            SaveLayout();
            mDialogController.IsRecordDirty2 -= HandleIsRecordDirty;
            JobFactory.GetFactory().BusinessObjectsUpdated -= HandleJobsUpdated;
            CostItemFactory.GetFactory().RemoveBusinessObjectsUpdatedEventHandler(mJob, HandleCostItemsUpdated);
            mDialogController.FormAboutToClose -= HandleFormAboutToClose;
            AppConfiguration.Instance.CurrentDisplayCurrencyChanged -= HandleCurrentDisplayCurrencyChanged;
            mPBSItemTargetPrice.BusinessObjectUpdated -= HandlePBSItemTargetPriceUpdated;
        }

        public override void HDDispose()
        {
            // Detaching here too keeps the static AppConfiguration event from holding this dialog
            // if it is disposed without the close event; removing an unattached handler does
            // nothing.
            AppConfiguration.Instance.CurrentDisplayCurrencyChanged -= HandleCurrentDisplayCurrencyChanged;
            base.HDDispose();
        }

        private void BindControls(RecordDialogController controller)
        {
            controller.BindControlToProperty(mHeaderControl.lblCbsCode, "WbsCode");
            controller.BindControlToProperty(mHeaderControl.txtDescription, "Description");
            // Only the currency-valued bindings keep their return value, for the symbol refreshes
            // below and on currency change.
            mTotalCostBinding = controller.BindControlToProperty(mHeaderControl.lblTotalCost, "TotalCost");
            mBondCostWithoutAdjustment = controller.BindControlToProperty(mBondTableControl.txtAmountCalculatedFromRateTable, "BondCostWithoutAdjustment");
            controller.BindControlToProperty(mHeaderControl.lkupCurrency, "CurrencyUID");
            controller.BindControlToProperty(mHeaderControl.lkupPayItem, "PayItemUID");
            controller.BindControlToProperty(mHeaderControl.lblPayItemLineNumber, "PayItemLineNumber");
            controller.BindControlToProperty(mHeaderControl.lblPayItemDescription, "PayItemDescription");
            controller.BindControlToProperty(mHeaderControl.lkupCostSegment, "CostSegmentUID");
            controller.BindControlToProperty(mHeaderControl.lblPayQuantity, "PayQuantity");
            mTotalCostBinding.RefreshCurrencySymbol();
            mBondCostWithoutAdjustment.RefreshCurrencySymbol();
            controller.BindControlToProperty(mNotesControl.NotesEditor, "Notes");

            // The key handler is attached to the lookup's editor properties before the lookup is
            // bound.
            mBondTableControl.lkupBondRateTableName.Properties.KeyDown += HandleLookUpKeyDown;
            controller.BindControlToProperty(mBondTableControl.lkupBondRateTableName, "DefaultBondRateTable");
            mBondAdjustmentAmount = controller.BindControlToProperty(mBondTableControl.txtAdjustmentAmount, "BondAdjustmentAmount");
            mBondAdjustmentAmount.RefreshCurrencySymbol();

            controller.BindControlToProperty(mSetupControl.lblLastChanged, "LastChanged");
            controller.BindControlToProperty(mSetupControl.lblLastChangedBy, "LastChangedBy");
            controller.BindControlToProperty(mSetupControl.lkupAccountCode, "DefaultAccountUID");
            controller.BindControlToProperty(mSetupControl.lkupCostCurve, "DefaultCostCurveUID");
            // The third argument passes the label that goes with each user tag lookup.
            controller.BindControlToProperty(mSetupControl.lkupUserTag1, "UserTag1UID", mSetupControl.labelUserTag1);
            controller.BindControlToProperty(mSetupControl.lkupUserTag2, "UserTag2UID", mSetupControl.labelUserTag2);
            controller.BindControlToProperty(mSetupControl.lkupUserTag3, "UserTag3UID", mSetupControl.labelUserTag3);
            controller.BindControlToProperty(mSetupControl.txtPhaseCode, "PhaseCode");
            controller.BindControlToProperty(mSetupControl.chkIsSuspended, "IsSuspendedByUser");
            controller.BindControlToProperty(mSetupControl.cmbAllowAsBuilt, "AllowAsBuiltChoice", mSetupControl.lblAllowAsBuilt);

            controller.BindControlToProperty(mScheduleSetupControl.txtScheduleID, "ScheduleID");
            controller.BindControlToProperty(mScheduleSetupControl.chkSchedule, "IsScheduled");
            controller.BindControlToProperty(mScheduleSetupControl.chkIsScheduleRolledUp, "IsScheduleRolledUp");
            controller.BindControlToProperty(mScheduleSetupControl.chkIsScheduleWBS, "IsScheduleWbsByUser");
            controller.BindControlToProperty(mScheduleSetupControl.chkSchedulePlugDays, "SchedulePlugDays");
            controller.BindControlToProperty(mScheduleSetupControl.txtPlugDays, "PlugDays");
            controller.BindControlToProperty(mScheduleSetupControl.dtStart, "Start");
            controller.BindControlToProperty(mScheduleSetupControl.dtFinish, "Finish");
            controller.BindControlToProperty(mScheduleSetupControl.dtEarlyStart, "EarlyStart");
            controller.BindControlToProperty(mScheduleSetupControl.dtEarlyFinish, "EarlyFinish");
            controller.BindControlToProperty(mScheduleSetupControl.dtLateStart, "LateStart");
            controller.BindControlToProperty(mScheduleSetupControl.dtLateFinish, "LateFinish");
            controller.BindControlToProperty(mScheduleSetupControl.dtActualStart, "ActualStart");
            controller.BindControlToProperty(mScheduleSetupControl.dtActualFinish, "ActualFinish");
        }

        private void HandleLookUpKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Delete or Backspace selects the "No Bond Required" rate master instead of
                // clearing the lookup; e.Handled stops the editor from handling the key itself.
                if (e.KeyCode == Keys.Delete || e.KeyCode == Keys.Back)
                {
                    var rateMaster = RateMasterFactory.GetFactory().GetRateMaster(mJob, "No Bond Required");
                    mTableNameController.SelectedValue = rateMaster;
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                UtilityServices.Configuration.LogManager.Log(ex);
                throw;
            }
        }

        private void HandleHDSupportItemSelected(object sender, EventArgs e)
        {
            RestoreDefaultLayout();
        }

        /// <summary>
        /// The user picks cost items in a pick register instead; returning null means the register
        /// creates no object itself.
        /// </summary>
        private BusinessObject HandleScheduleRelationNewBusinessObjectRequest(RegisterController sender, BusinessObjectFactory factory, System.Collections.ArrayList defaultParents)
        {
            sender.ShowPickRegister(mJob, CostItemFactory.GetFactory(), sender.GridControl.PrimaryView, false, false);
            return null;
        }
    }
}
