/*
 * Edits business-tax cost items in a Windows Forms record dialog. Init attaches the dialog to a
 * RecordDialogController. When exactly one record is open, it builds or re-targets register grids
 * for schedule relations and tax add-ons. On its first completed run it binds the header, notes,
 * setup and schedule controls to cost item fields. It also subscribes to cost item, currency, job,
 * display-currency and target-price PBS item changes, and those handlers end in UpdateCosts, which
 * runs on the GUI thread and refreshes the total cost and the target-price label.
 * HandleFormAboutToClose saves the layout and detaches the factory, configuration, controller and
 * PBS item subscriptions, and Init may be called again with another controller or job.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraGrid.Views.Base;
using TalvoNix.JobServices;
using TalvoNix.PayItemServices;
using TalvoNix.UnitConversionServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;


namespace TalvoNix.CostItemServices.GUI
{
    public class BusinessTaxDialog : TalvoNix.UserInterface.BusinessTaxCostItemRecordForm, IRecordDialog
    {
        /// <summary>
        /// Controller that supplies the open records and undo support; replaced on each Init, which
        /// moves the close handler from the old controller to the new one.
        /// </summary>
        private RecordDialogController mDialogController = null;
        /// <summary>
        /// Stays true until an Init gets past the empty-record check; it gates the control bindings
        /// and the JobFactory subscription so they run only once.
        /// </summary>
        private bool mIsFirstTime = true;
        /// <summary>
        /// Grid controller for the tax add-ons of the single open cost item; rebuilt whenever the
        /// job changes because it is constructed with mJob.
        /// </summary>
        private RegisterController mAddOnsRegisterController;
        /// <summary>
        /// Grid controller for schedule relations; created once, and later calls only refilter it
        /// and swap its records.
        /// </summary>
        private RegisterController mRelationRegisterController;
        /// <summary>
        /// Job whose factories the update handlers are registered with; Init compares it with
        /// controller.Job to detect a job switch.
        /// </summary>
        private Job mJob;
        private EventHandler mSetDefaultLayoutHandler;
        /// <summary>
        /// Kept so the same delegate instance can be removed from AppConfiguration on close; null
        /// means not currently subscribed.
        /// </summary>
        private EventHandler<CurrentDisplayCurrencyChangedEventArgs> mCurrentDisplayCurrencyChangedHandler;
        /// <summary>
        /// True when more than one record is open; the register grids are neither built nor
        /// refreshed then.
        /// </summary>
        private bool mIsMultiselect;

        /// <summary>
        /// The job's predefined target-price PBS item, whose total is shown in
        /// lblTargetPriceDependence and whose updates trigger UpdateCosts.
        /// </summary>
        private PBSItem mPBSItemTargetPrice;


        public BusinessTaxDialog()
            : base()
        {
        }

        public void Init(RecordDialogController controller)
        {
            try
            {
                // Detach from the previous controller first, so a reused dialog handles only one
                // close event.
                if (mDialogController != null)
                {
                    mDialogController.FormAboutToClose -= HandleFormAboutToClose;
                }
                mDialogController = controller;
                mDialogController.FormAboutToClose += HandleFormAboutToClose;

                // Also true on the first call when the controller has a job, since mJob starts out
                // null.
                var resetTabs = controller.Job != mJob;
                if (resetTabs)
                {
                    // The factory handlers are registered per job, so they must come off the old
                    // job before mJob is replaced.
                    if (mJob != null)
                    {
                        CostItemFactory.GetFactory().RemoveBusinessObjectsUpdatedEventHandler(mJob, HandleCostItemsUpdated);
                        CurrencyFactory.GetFactory().RemoveBusinessObjectsUpdatedEventHandler(mJob, HandleCurrenciesUpdated);
                    }
                    mJob = controller.Job;
                }
                ArrayList recordObjects = controller.GetBusinessObjects();
                // With no records Init returns before any subscription or binding, and
                // mIsFirstTime stays true, so the next call still performs the one-time setup.
                if (recordObjects == null || recordObjects.Count == 0)
                    return;
                mIsMultiselect = recordObjects != null && recordObjects.Count > 1;
                if (!mIsMultiselect)
                {
                    // Relation grid is filtered on CostItemUID against the UID of the first open
                    // record.
                    if (mRelationRegisterController == null)
                    {
                        mRelationRegisterController = new RegisterController(
                            mJob,
                            this.mScheduleSetupControl,
                            ScheduleRelationComponentFactory.GetFactory(),
                            mScheduleSetupControl.gridLogic,
                            recordObjects,
                            false,
                            CostItemFactory.Fields.CostItemUID,
                            CostItem.UID);
                        // New rows in the relation grid come from a pick list of cost items rather
                        // than a blank record.
                        mRelationRegisterController.NewBusinessObjectRequest +=
                            HandleScheduleRelationNewBusinessObjectRequest;
                        mDialogController.UndoController.AddChildController(mRelationRegisterController);
                        // While inserting, every readable column except RelatedCostItemUID is
                        // read-only, so only the related cost item can be chosen.
                        mScheduleSetupControl.gridLogic.ReadOnlyWhenInsertColumns =
                            ScheduleRelationComponentFactory.GetFactory().ReadableColumnNames.OfType<string>()
                                .Where(x => x != ScheduleRelationFactory.Fields.RelatedCostItemUID).ToArray();
                        mScheduleSetupControl.gridLogic.PrimaryView.EnableHiddenSortColumn("HiddenSort", ScheduleRelationFactory.Fields.RelatedCostItemUID);
                    }
                    else
                    {
                        // Later Init calls refilter the grid to the current cost item and hand
                        // over the new records instead of rebuilding the controller.
                        mRelationRegisterController.SetDefaultFilter(CostItemFactory.Fields.CostItemUID, CostItem);
                        mRelationRegisterController.RecordBusinessObjects = recordObjects;
                    }
                    // A job switch forces a new add-ons controller, because the old one was
                    // created for the previous job.
                    if (mAddOnsRegisterController == null || resetTabs)
                    {
                        mAddOnsRegisterController = new RegisterController(
                            mJob,
                            this,
                            TaxAddOnFactory.GetFactory(),
                            gridDetails,
                            recordObjects,
                            false,
                            TaxAddOn.COL_CostItemUID,
                            CostItem.UID);
                        mDialogController.UndoController.AddChildController(mAddOnsRegisterController);
                    }
                    else
                    {
                        mAddOnsRegisterController.SetDefaultFilter(CostItemFactory.Fields.CostItemUID, CostItem);
                        mAddOnsRegisterController.RecordBusinessObjects = recordObjects;
                    }
                }

                // Registered for the current job on every call where records exist; the matching
                // removal is in HandleFormAboutToClose or on a job switch.
                CostItemFactory.GetFactory().AddBusinessObjectsUpdatedEventHandler(mJob, HandleCostItemsUpdated);
                // Subscribe only when not already subscribed; close resets the field, so a
                // reopened dialog subscribes again.
                if (mCurrentDisplayCurrencyChangedHandler == null)
                {
                    mCurrentDisplayCurrencyChangedHandler = HandleCurrentDisplayCurrencyChanged;
                    AppConfiguration.Instance.CurrentDisplayCurrencyChanged += mCurrentDisplayCurrencyChangedHandler;
                }
                if (mSetDefaultLayoutHandler == null)
                {
                    gridDetails.MouseMove += CostItemGUIUtils.MouseOverHandler;
                }

                // Detach from the previous PBS item before fetching the one for the current job;
                // the new one is attached after the bindings below.
                if (mPBSItemTargetPrice != null)
                    mPBSItemTargetPrice.BusinessObjectUpdated -= HandlePBSItemTargetPriceUpdated;
                mPBSItemTargetPrice = PBSItemFactory.GetFactory().GetPBSItem(mJob, PBSItemFactory.PredefinedID.TargetPrice);
               
                // JobFactory's event is not keyed by job, and the bindings persist on the
                // controls, so both are done only on the first completed run.
                if (mIsFirstTime)
                {
                    JobFactory.GetFactory().BusinessObjectsUpdated += HandleJobsUpdated;
                    controller.BindControlToProperty(mHeaderControl.lblCbsCode, CostItemFactory.Fields.WbsCode);
                    controller.BindControlToProperty(mHeaderControl.txtDescription, CostItemFactory.Fields.Description);
                    controller.BindControlToProperty(mHeaderControl.lblTotalCost, CostItemFactory.Fields.TotalCost);
                    controller.BindControlToProperty(mHeaderControl.lkupCurrency, CostItemFactory.Fields.CurrencyUID);
                    controller.BindControlToProperty(mHeaderControl.lkupPayItem, CostItemFactory.Fields.PayItemUID);
                    controller.BindControlToProperty(mHeaderControl.lblPayItemLineNumber, CostItemFactory.Fields.PayItemLineNumber);
                    controller.BindControlToProperty(mHeaderControl.lblPayItemDescription, CostItemFactory.Fields.PayItemDescription);
                    controller.BindControlToProperty(mHeaderControl.lkupCostSegment, CostItemFactory.Fields.CostSegmentUID);
                    controller.BindControlToProperty(mHeaderControl.lblPayQuantity, CostItemFactory.Fields.PayQuantity);

                    controller.BindControlToProperty(mNotesControl.NotesEditor, CostItemFactory.Fields.Notes);

                    controller.BindControlToProperty(mSetupControl.lblLastChanged, CostItemFactory.Fields.LastChanged);
                    controller.BindControlToProperty(mSetupControl.lblLastChangedBy, CostItemFactory.Fields.LastChangedBy);
                    controller.BindControlToProperty(mSetupControl.lkupAccountCode, CostItemFactory.Fields.DefaultAccountUID);
                    controller.BindControlToProperty(mSetupControl.lkupCostCurve, CostItemFactory.Fields.DefaultCostCurveUID);
                    controller.BindControlToProperty(mSetupControl.lkupUserTag1, CostItemFactory.Fields.UserTag1UID, mSetupControl.labelUserTag1);
                    controller.BindControlToProperty(mSetupControl.lkupUserTag2, CostItemFactory.Fields.UserTag2UID, mSetupControl.labelUserTag2);
                    controller.BindControlToProperty(mSetupControl.lkupUserTag3, CostItemFactory.Fields.UserTag3UID, mSetupControl.labelUserTag3);
                    controller.BindControlToProperty(mSetupControl.txtPhaseCode, CostItemFactory.Fields.PhaseCode);
                    controller.BindControlToProperty(mSetupControl.chkIsSuspended, CostItemFactory.Fields.IsSuspendedByUser);
                    controller.BindControlToProperty(mSetupControl.cmbAllowAsBuilt, CostItemFactory.Fields.AllowAsBuiltChoice, mSetupControl.lblAllowAsBuilt);
                    controller.BindControlToProperty(mScheduleSetupControl.txtScheduleID, CostItemFactory.Fields.ScheduleID);
                    controller.BindControlToProperty(mScheduleSetupControl.chkSchedule, CostItemFactory.Fields.IsScheduled);
                    controller.BindControlToProperty(mScheduleSetupControl.chkIsScheduleRolledUp, CostItemFactory.Fields.IsScheduleRolledUp);
                    controller.BindControlToProperty(mScheduleSetupControl.chkIsScheduleWBS, CostItemFactory.Fields.IsScheduleWbsByUser);
                    controller.BindControlToProperty(mScheduleSetupControl.chkSchedulePlugDays, CostItemFactory.Fields.SchedulePlugDays);
                    controller.BindControlToProperty(mScheduleSetupControl.txtPlugDays, CostItemFactory.Fields.PlugDays);
                    controller.BindControlToProperty(mScheduleSetupControl.dtStart, CostItemFactory.Fields.Start);
                    controller.BindControlToProperty(mScheduleSetupControl.dtFinish, CostItemFactory.Fields.Finish);
                    controller.BindControlToProperty(mScheduleSetupControl.dtEarlyStart, CostItemFactory.Fields.EarlyStart);
                    controller.BindControlToProperty(mScheduleSetupControl.dtEarlyFinish, CostItemFactory.Fields.EarlyFinish);
                    controller.BindControlToProperty(mScheduleSetupControl.dtLateStart, CostItemFactory.Fields.LateStart);
                    controller.BindControlToProperty(mScheduleSetupControl.dtLateFinish, CostItemFactory.Fields.LateFinish);
                    controller.BindControlToProperty(mScheduleSetupControl.dtActualStart, CostItemFactory.Fields.ActualStart);
                    controller.BindControlToProperty(mScheduleSetupControl.dtActualFinish, CostItemFactory.Fields.ActualFinish);
                    lblTargetPriceDependence.TextAlign = System.Drawing.ContentAlignment.TopLeft;
                }

                // Attached on every Init; the earlier item was detached above, so close detaches
                // the only subscription.
                mPBSItemTargetPrice.BusinessObjectUpdated += HandlePBSItemTargetPriceUpdated;

                // Re-registered for mJob, which may differ from the job of the previous call.
                CurrencyFactory.GetFactory().AddBusinessObjectsUpdatedEventHandler(mJob, HandleCurrenciesUpdated);

                gridDetails.PrimaryView.ClearSelection();
                mIsFirstTime = false;

                DependentCostItemDialogUtils.UpdateDetailMethod(mSetupControl, CostItems.OfType<CostItem>());
                // The label's "Target Price" wording is replaced by the PBS item's own name. After
                // one replacement the wording is gone, so later calls leave the label as it is.
                if (mPBSItemTargetPrice.Description != null)
                {
                    label1.Text = label1.Text.Replace("Target Price", mPBSItemTargetPrice.Description);
                }
                // Runs last, so the total and the target-price label reflect the records and the
                // PBS item set above.
                UpdateCosts();
            }
            catch (Exception ex)
            {
                // The exception is logged, then rethrown wrapped in an ApplicationException with
                // an empty message and the original as its inner exception.
                LogManager.Log(ex);
                throw new ApplicationException(string.Empty, ex);
            }
        }

        /// <summary>
        /// Recomputes costs only when the job's display currency had its Code changed. Other
        /// currencies and other fields are ignored. For example, in an update of two currencies
        /// where only the display currency's Code changed, the loop sets propUpdated, breaks and
        /// refreshes once.
        /// </summary>
        private void HandleCurrenciesUpdated(BusinessObjectsUpdatedEventArgs e)
        {
            if (IsAlive)
            {
                var displayCurrency = CurrencyFactory.GetFactory().GetDisplayCurrency(mJob, true);
                if (displayCurrency != null)
                {
                    bool propUpdated = false;
                    foreach (BusinessObjectUpdatedEventArgs args in e.UpdatedArgsList)
                    {
                        if (displayCurrency.Equals(args.UpdatedObject) && args.Contains(CurrencyFactory.Fields.Code))
                        {
                            propUpdated = true;
                            break;
                        }
                    }
                    if (propUpdated)
                    {
                        UpdateCosts();
                    }
                }
            }
        }
        /// <summary>
        /// Any change to the target-price item refreshes both the total and the target-price label.
        /// </summary>
        private void HandlePBSItemTargetPriceUpdated(BusinessObjectUpdatedEventArgs args)
        {
            UpdateCosts();
        }

        /// <summary>
        /// Re-evaluates the controls when any updated job changed PayItemLocked; the jobs are not
        /// filtered to mJob here.
        /// </summary>
        private void HandleJobsUpdated(BusinessObjectsUpdatedEventArgs arg)
        {
            if (arg.UpdatedArgsList.OfType<BusinessObjectUpdatedEventArgs>().Any(e => e.IsChanged(JobFactory.Fields.PayItemLocked)))
            {
                mDialogController.UpdateControls();
            }
        }

        /// <summary>
        /// Refreshes the controls only when the IsSuspended change touches one of the open records;
        /// a missing controller or a null record list means no refresh.
        /// </summary>
        private void HandleCostItemsUpdated(BusinessObjectsUpdatedEventArgs arg)
        {
            var costItems = mDialogController?.GetBusinessObjects();

            if (costItems != null &&
                arg.GetAffectedBusinessObjects(new[] { CostItemFactory.Fields.IsSuspended }).Any(ci => costItems.Contains(ci)))
            {
                mDialogController.UpdateControls();
            }
        }
        /// <summary>
        /// Called from event handlers that may fire on another thread. Off the GUI thread it queues
        /// itself with BeginInvoke and returns, and the queued call checks IsAlive again.
        /// </summary>
        private void UpdateCosts()
        {
            if (IsAlive)
            {
                if (GuiThreadInvoker.InvokeRequired)
                {
                    GuiThreadInvoker.BeginInvoke(new MethodInvoker(UpdateCosts));
                    return;
                }
                // Refreshes only the TotalCost binding, not every bound control.
                mDialogController.UpdateControls(true, CostItemFactory.Fields.TotalCost);
                RefreshTargetPrice();
            }
        }

        /// <summary>
        /// Shows the target-price item's displayed total in the job's display currency with two
        /// decimals; mPBSItemTargetPrice must already be set by Init.
        /// </summary>
        private void RefreshTargetPrice()
        {
            Currency displayCurrency = CurrencyFactory.GetFactory().GetDisplayCurrency(mJob, true);
            lblTargetPriceDependence.Text = DecimalPrecisionController.FormatValue(DecimalPrecision.Two, FieldFormat.Currency, displayCurrency,
                mPBSItemTargetPrice.GetDisplayedTotalCostValue(mPBSItemTargetPrice.TotalCost));
        }
        /// <summary>
        /// Read from the controller each time, so it always reflects the controller's current
        /// records.
        /// </summary>
        private ArrayList CostItems
        {
            get
            {
                return mDialogController.GetBusinessObjects();
            }
        }
        /// <summary>
        /// First open record as a BusinessTaxCostItem; null when the list is null or empty, or when
        /// the first record is another type.
        /// </summary>
        private BusinessTaxCostItem CostItem
        {
            get
            {
                ArrayList list = CostItems;
                return list == null || list.Count <= 0 ? null : list[0] as BusinessTaxCostItem;
            }
        }

        private void HandleHDSupportItemSelected(object sender, EventArgs e)
        {
            RestoreDefaultLayout();
        }

        /// <summary>
        /// The layout is saved before teardown. Clearing the stored delegates lets the next Init
        /// subscribe again.
        /// </summary>
        private void HandleFormAboutToClose(object sender, EventArgs e)
        {
            SaveLayout();

            AppConfiguration.Instance.CurrentDisplayCurrencyChanged -= mCurrentDisplayCurrencyChangedHandler;
            CurrencyFactory.GetFactory().RemoveBusinessObjectsUpdatedEventHandler(mJob, HandleCurrenciesUpdated);
            CostItemFactory.GetFactory().RemoveBusinessObjectsUpdatedEventHandler(mJob, HandleCostItemsUpdated);
            JobFactory.GetFactory().BusinessObjectsUpdated -= HandleJobsUpdated;
            mDialogController.FormAboutToClose -= HandleFormAboutToClose;
            gridDetails.MouseMove -= CostItemGUIUtils.MouseOverHandler;
            mPBSItemTargetPrice.BusinessObjectUpdated -= HandlePBSItemTargetPriceUpdated;
            mCurrentDisplayCurrencyChangedHandler = null;
            mSetDefaultLayoutHandler = null;
        }

        /// <summary>
        /// Display-currency changes for other jobs are ignored; with no job set, the comparison is
        /// against null.
        /// </summary>
        private void HandleCurrentDisplayCurrencyChanged(object sender, CurrentDisplayCurrencyChangedEventArgs e)
        {
            if (e.JobCode != mJob?.Code)
            {
                return;
            }
            UpdateCosts();
        }

        /// <summary>
        /// Opens a pick register of the job's cost items on the relation grid and returns null, so
        /// this handler supplies no new object itself.
        /// </summary>
        private BusinessObject HandleScheduleRelationNewBusinessObjectRequest(RegisterController sender,
            BusinessObjectFactory factory, ArrayList defaultParents)
        {
            sender.ShowPickRegister(mJob, CostItemFactory.GetFactory(), sender.GridControl.PrimaryView, false, false);
            return null;
        }
    }
}
