/*
 * Edits one or more selected resource employments in a record dialog. The dialog also shows a
 * read-only panel for the employments' cost items and a cost breakdown tree. Init wires three
 * controllers: a main RecordDialogController for the employments, a child RecordDialogController
 * for the cost item panel that shares its undo controller, and a CostCategoryTreeController for
 * the breakdown. Whenever the main controller's objects are set, HandleBusinessObjectsSet passes
 * the distinct cost items to the child, gives the tree the employment when only one is selected,
 * and refreshes which cost columns are read-only. Edits made in the tree come back through
 * HandleCostChanged, which names the change for the log and runs it through
 * BusinessObjectFactory.RequestWork using static batch methods. Init must run before any handler,
 * because every handler uses the controllers it creates, and HDDispose removes the subscriptions
 * Init made.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList.Columns;

using TalvoNix.DataFoundationServices;
using TalvoNix.JobServices;
using TalvoNix.NetworkServices;
using TalvoNix.NetworkServices.Common;
using TalvoNix.SecurityServices;
using TalvoNix.UnitConversionServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;
using TalvoNix.JobServices.GUI;

using Action = TalvoNix.SecurityServices.Action;

namespace TalvoNix.CostItemServices.GUI
{
    /// <summary>
    /// Init registers the dialog as the breakdown tree's CostChangedHandler, so cell edits in the
    /// tree arrive at HandleCostChanged rather than being written directly.
    /// </summary>
    public class ResourceEmploymentRecordDialog : ResourceEmploymentRecordForm, IRecordDialog, ICostChangedHandler, INavigableRecord
    {        
        #region Constructor

        /// <summary>
        /// Only sets the default buttons and the navigation captions; the controllers are created
        /// later in Init, so no controller field can be used before Init has run.
        /// </summary>
        public ResourceEmploymentRecordDialog()
        {            
            // Enter then triggers btnOK and Escape triggers btnCancel, as standard WinForms form
            // behaviour.
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;

            // The previous and next captions come from static texts on RecordDialogController, so
            // every record dialog shows the same wording.
            btnPrev.Text = RecordDialogController.mPrevText;
            btnNext.Text = RecordDialogController.mNextText;
        }
        #endregion

        #region Init Record Dialog
        /// <summary>
        /// Safe to call repeatedly: only the first call, while mDialogController is still null,
        /// builds the controllers and subscribes the handlers. Later calls ignore the controller
        /// argument and only refresh from the current business objects.
        /// </summary>
        public void Init(RecordDialogController controller)
        {
            if (mDialogController == null)
            {
                // Keep the record dialog controller for the employment dialog
                mDialogController = controller;
                // mJob is captured once and used for every later factory call, for the work
                // requests and for the unsubscription in HDDispose.
                this.mJob = controller.Job;
                mDialogController.BusinessObjectsSet += new System.EventHandler(HandleBusinessObjectsSet);
                 
                // Create the record dialog controller for the cost item part of resource employment.
                // Pass in the control panel of the cost item dialog inside the resource employment dialog.
                // The cost item record dialog controller will set the down and read the data of this
                // control panel. The properties will be share with the resource employment dialog.
                mCostItemController = new RecordDialogController(mJob, 
                                                                 mCostItemDetailsControl, 
                                                                 CostItemFactory.GetFactory(), 
                                                                 typeof(CostItem));

                // Share the undo controller between record dialogs.                  
                mDialogController.UndoController.AddChildController(mCostItemController);
                // Registers the employment factory's consumer with ActionManager; IsActionEnabled
                // and the haul calculator handler later cast this same consumer to
                // EmploymentFactoryActionConsumer.
                ActionManager.AddActionConsumer(EmploymentFactory.GetFactory().ActionConsumer);

                // Subscribed per job, and HDDispose removes the same handler for the same mJob, so
                // mJob must not change between the two calls.
                EmploymentFactory.GetFactory().AddBusinessObjectsUpdatedEventHandler(mJob, HandleEmploymentUpdated);
                AppConfiguration.Instance.CurrentDisplayCurrencyChanged += HandleCurrentDisplayCurrencyChanged;
                // BindControls must run after mCostItemController is created, because it also
                // binds the cost item panel through that controller.
                BindControls();

                // Customize styles
                mDialogController.CustomizeControlStyle += HandleEmploymentSetupCustomizeControlStyle;

                // Intialize and bind the employment breakdown controller
                mResourceBreakdownController = new CostCategoryTreeController(mJob, mEmploymentBreakdownControl,this);
                // The tree shows billing rates and delta columns; whether the delta information
                // starts visible comes from the saved user preference, and
                // HandleToggleShowEmploymentDeltaInfo changes it later.
                mResourceBreakdownController.ShowBillingRates = true;
                mResourceBreakdownController.ShowDeltaInfo = true;
                mResourceBreakdownController.DeltaInfoIsVisible = GetIsEmploymentDeltaInfoVisible();
                // Routes the tree's cost edits back to HandleCostChanged on this dialog.
                mResourceBreakdownController.CostChangedHandler = this;
            }

            // Runs on every Init so the panel and the tree show the objects the controller already
            // holds, without waiting for a later BusinessObjectsSet event.
            HandleBusinessObjectsSet(null, null);            
        }

        /// <summary>
        /// Redraws the breakdown costs when the application-wide display currency changes, so the
        /// amounts shown follow the new setting.
        /// </summary>
        private void HandleCurrentDisplayCurrencyChanged(object sender, CurrentDisplayCurrencyChangedEventArgs e)
        {
            mResourceBreakdownController.DisplayCosts();
        }

        /// <summary>
        /// Receives updates for employments anywhere in the job and schedules a refresh only when
        /// an updated object is one of the current selection. The flag merges bursts of updates:
        /// once a refresh is queued, further updates are ignored until UpdateEmploymentControls
        /// clears the flag. For example, ten updated employments in one event, or ten events before
        /// the queued call runs, cause one refresh.
        /// </summary>
        private void HandleEmploymentUpdated(BusinessObjectsUpdatedEventArgs e)
        {
            if (mIsUpdateEmploymentsInvoked) return;

            ArrayList selectedEmployments = ResourceEmployments;
            foreach (BusinessObjectUpdatedEventArgs updatedArg in e.UpdatedArgsList)
            {
                if (selectedEmployments.Contains(updatedArg.UpdatedObject))
                {
                    mIsUpdateEmploymentsInvoked = true;
                    // BeginInvoke queues the refresh on the form's UI thread instead of running it
                    // inside the update notification; the break stops after the first match,
                    // because one refresh covers every change.
                    BeginInvoke(new MethodInvoker(UpdateEmploymentControls));
                    break;
                }
            }
        }

        /// <summary>
        /// Clears the flag before the IsAlive check, so later updates can queue a new refresh even
        /// when this call returns early for a closed dialog. It then refreshes the tree, the
        /// employment fields and the cost item panel.
        /// </summary>
        private void UpdateEmploymentControls()
        {
            mIsUpdateEmploymentsInvoked = false;

            if (!IsAlive) return;

            mResourceBreakdownController.DisplayCosts();
            mDialogController.UpdateControls();
            mCostItemController.UpdateControls();
        }

        /// <summary>
        /// The currency and employment-update subscriptions are removed here; otherwise the shared
        /// AppConfiguration instance and the factory would keep delegates that point at this
        /// disposed dialog.
        /// </summary>
        public override void HDDispose()
        {
            AppConfiguration.Instance.CurrentDisplayCurrencyChanged -= HandleCurrentDisplayCurrencyChanged;
            EmploymentFactory.GetFactory().RemoveBusinessObjectsUpdatedEventHandler(mJob, HandleEmploymentUpdated);

            // Tear down dialog controller
            // Do not tear down the cost item controller. It is a child controller of mDialogController, and
            // any child controller will have its HDDispose method invoked.
            mDialogController.BusinessObjectsSet -= new System.EventHandler(this.HandleBusinessObjectsSet);
            mDialogController.CustomizeControlStyle -= HandleEmploymentSetupCustomizeControlStyle;

            // The base teardown runs last, after this dialog's own handlers have been detached.
            base.HDDispose();
        }
        #endregion
        #region Event Experts 
        /// <summary>
        /// Re-reads the saved delta-info preference each time the dialog becomes visible, so the
        /// menu check matches the stored value.
        /// </summary>
        protected override void OnVisibleChanged(System.EventArgs e)
        {
            if (this.Visible)   // do not update unless the dialog is visible
            {
                ActionManager.SetCheckStatus("CostItemRecShowEmploymentDeltaInfo", GetIsEmploymentDeltaInfoVisible());                
            }
            base.OnVisibleChanged(e);
        }
        #endregion Access Controller Expert
        #region Implements the Activity Manager Service
        /// <summary>
        /// Casts e to BusinessObjectActionEventArgs without a check, so any other argument type
        /// throws InvalidCastException. The current selection is handed to the employment consumer
        /// before the base check, so that check sees up-to-date objects.
        /// </summary>
        public override bool IsActionEnabled(Action action, ActionEventArgs e)
        {
            // Update data for employment factory action consumer. DO IT NOW!
            BusinessObjectActionEventArgs objectEventArgs = (BusinessObjectActionEventArgs)e;
            GetEmploymentFactoryActionConsumer().UpdateSelectedObjects(objectEventArgs);

            bool check = base.IsActionEnabled(action, e);
            // For the haul calculator action, the base result is replaced rather than combined.
            // The action is enabled only for exactly one selected Employment that HaulCalculator
            // supports; for example, two selected employments give false even if the base check
            // returned true.
            if (objectEventArgs.Action.Identifier == "EmploymentRecToolsOpenHaulCalculator")
            {
                check = (objectEventArgs.SelectedObjectCount == 1 &&
                    (objectEventArgs.FirstObject is Employment) &&
                    HaulCalculator.IsSupported((Employment)objectEventArgs.FirstObject));
            }
            return check;
        }
        #endregion Implements the Activity Manager Service
        #region Properties
        /// <summary>
        /// Not cached: each access returns whatever the main controller currently holds.
        /// </summary>
        public ArrayList ResourceEmployments
        {
            get
            {
                return mDialogController.GetBusinessObjects();
            }
        }

        /// <summary>
        /// Yields the distinct, non-null cost items of the selected Employment objects and is
        /// evaluated again on each enumeration. For example, three employments, two under the same
        /// cost item and one with none, yield one cost item; an empty result makes the First()
        /// calls in this class throw.
        /// </summary>
        private IEnumerable<CostItem> CostItems
        {
            get
            {
                return ResourceEmployments
                    .OfType<Employment>()
                    .Where(x => x.CostItem != null)
                    .Select(x => x.CostItem)
                    .Distinct();
            }
        }
        #endregion
        #region Open Haul Calculator
        /// <summary>
        /// The cast relies on the factory's consumer being the EmploymentFactoryActionConsumer
        /// registered in Init.
        /// </summary>
        private EmploymentFactoryActionConsumer GetEmploymentFactoryActionConsumer()
        {
            return (EmploymentFactoryActionConsumer)EmploymentFactory.GetFactory().ActionConsumer;
        }


        /// <summary>
        /// Each request that the haul calculator returns is pushed onto the shared undo controller,
        /// so those changes join the dialog's other undoable edits.
        /// </summary>
        private void HandleOpenHaulCalculator(object sender, BusinessObjectActionEventArgs e)
        {
            foreach (IRequest request in GetEmploymentFactoryActionConsumer().OpenHaulCalculator(e))
            {
                mDialogController.UndoController.Push(request);
            }
        }
        #endregion Open Haul Calculator

        #region Implementation

        #region HandleBusinessObjectsSet
        /// <summary>
        /// Runs on the main controller's BusinessObjectsSet event and directly from Init. The order
        /// matters: first the cost item panel gets its objects, then the selection mode is decided,
        /// then the tree is filled, and finally the read-only columns, which depend on the
        /// selection mode, are updated.
        /// </summary>
        private void HandleBusinessObjectsSet(object sender, System.EventArgs e)
        {
            // Set business objects for cost item record dialog controller. 
            mCostItemController.SetBusinessObjects(
                new ArrayList(CostItems.ToArray())
                , false, true);

            ArrayList resourceEmployments = ResourceEmployments;

            // Only two or more employments count as a multiselect; with zero, the tree receives
            // the empty list through the single-selection branch.
            mIsMultiselect = resourceEmployments.Count > 1;

            if (!mIsMultiselect)
            {
                // The tree receives the employment list itself, not the cost items.
                mResourceBreakdownController.SetCostItems(resourceEmployments);
            }
            else
            {
                // Clear cost breakdown when multiple rows are selected
                mResourceBreakdownController.SetCostItems(new ArrayList());
            }

            // Must follow the assignment of mIsMultiselect, because the read-only decision reads
            // it.
            UpdateEmploymentsReadOnly();
        }

        /// <summary>
        /// Locks the three unit cost scale columns of the tree when the single selection's cost
        /// item is an allocation distribution or an assembly employment. A multiselect always
        /// leaves them editable.
        /// </summary>
        private void UpdateEmploymentsReadOnly()
        {
            // With one selection, the first cost item is used; an empty CostItems sequence
            // gives null here.
            CostItem costItem = mIsMultiselect ? null : CostItems.FirstOrDefault();

            // The null-conditional access combined with "== true" turns a missing cost item into
            // "not read-only" instead of throwing.
            bool isReadOnly = costItem?.IsAllocationDistribution == true || costItem?.IsCostItemAssemblyEmployment == true;

            // Update 'ReadOnly' property for cost fields on 'Cost Item Details' tab
            if (mResourceBreakdownController != null)
            {
                mResourceBreakdownController.SetColumnReadOnly("UnitCostScale1", isReadOnly);
                mResourceBreakdownController.SetColumnReadOnly("UnitCostScale2", isReadOnly);
                mResourceBreakdownController.SetColumnReadOnly("UnitCostScale3", isReadOnly);
            }
        }

        #endregion HandleBusinessObjectsSet

        #region Employment details

        /// <summary>
        /// Reads the saved visibility of the delta information, passing true as the default
        /// argument; the initial tree setup, OnVisibleChanged, the style handler and the toggle all
        /// share this key.
        /// </summary>
        private bool GetIsEmploymentDeltaInfoVisible()
        {
            return UserPreferences.IsCheckedByDefault(UserPrefEmploymentDeltaInfoVisible, true);
        }

        #region HandleEmploymentSetupCustomizeControlStyle
        /// <summary>
        /// Adds the CostItemDelta style to a bound control only while delta info is visible and at
        /// least one selected object is a delta whose bound property is flagged as changed. For
        /// example, with two employments where one is a delta with a changed Quantity, txtQuantity
        /// is styled.
        /// </summary>
        private void HandleEmploymentSetupCustomizeControlStyle(object sender, CustomizeControlStyleEventArgs e)
        {
            if (GetIsEmploymentDeltaInfoVisible())
            {
                if (e.BusinessObjects.Any(bo => bo.IsDelta && bo.GetFieldIsDelta(e.Binding.mPropertyInfo.Name)))
                {
                    e.Style = e.Style | DisplayStyle.CostItemDelta;
                }
            }
        }
        #endregion HandleEmploymentSetupCustomizeControlStyle
        #region HandleShiftRateCalculator
        /// <summary>
        /// Uses the first cost item of the selection, so CostItems.First() throws
        /// InvalidOperationException if no selected employment has one. The flow is: find this cost
        /// item's calculators by CostItemUID, create one if there is none, show it for editing, and
        /// on OK push an ApplyShiftRates request with the calculator's values.
        /// </summary>
        private void HandleShiftRateCalculator(object sender, System.EventArgs args)
        {
            CostItem costItem = CostItems.First();

            // Get a list of cost item's shift rate calculators. If none exist on this job, create one. 
            // Then go edit it. If user cancels the edit, we just delete the one we created (if that's what happened).
            // This invoke could be an update. We already have a lock out on this object. Thus, we can not use
            // the local underlying shared data to construct a job.
            ArrayList shiftRateCalcList =
                new ArrayList(ShiftRateCalculatorFactory.GetFactory().GetBusinessObjects(mJob, "CostItemUID", costItem.UID));

            
            bool newCreated = false;
            // newCreated is passed to ShowRecordDialog, so the dialog is told whether the record
            // was created just now.
            if (shiftRateCalcList.Count == 0)
            {
                // does not exist - create a new one.
                ShiftRateCalculator newRec =
                    (ShiftRateCalculator)BusinessObjectFactory.RequestWork(
                    new Job[] { this.mJob }, ShiftRateCalculatorFactory.GetFactory(), "CreateShiftRateCalculator", true,
                    new object[] { this.mJob, "", costItem.UID });
                shiftRateCalcList.Add(newRec);

                newCreated = true;
            }

            // Edit the record that should be on the list (whether original or just created)
            // Edit it.
            ShiftRateCalculator shiftRateCalc = null;
            // Only a DialogResult of OK goes on; after a cancel, shiftRateCalc stays null and
            // nothing is applied to the cost item.
            if (((Form)DialogManager.Instance.ShowRecordDialog(this.mJob, shiftRateCalcList, null, newCreated, true)).DialogResult
                == DialogResult.OK)
            {
                // should only be one on the list coming back.
                foreach (ShiftRateCalculator rec in shiftRateCalcList)
                {
                    // The first record that is neither null nor deleted is taken; the loop then
                    // stops.
                    if (rec != null && !rec.IsDeleted)
                    {
                        shiftRateCalc = rec;
                        break;
                    }
                }
            }

            // Note that shiftRateCalc should be the calculator we want to use (if dialog succeeded -- otherwise, null).
            if (shiftRateCalc != null)
            {
                // get the new values from the calculator.
                double[] newValues = new double[] { 
                    shiftRateCalc.GetColumnDouble("WorkHoursPerShift"),
                    shiftRateCalc.GetColumnDouble("WorkHoursPerShift"),
                    shiftRateCalc.GetColumnDouble("PayHoursPerShift"),
                    shiftRateCalc.GetColumnDouble("ShiftsPerDay"),
                    shiftRateCalc.GetColumnDouble("DaysPerWeek"),
					shiftRateCalc.GetColumnDouble("Scale1"),
					shiftRateCalc.GetColumnDouble("Scale2"),
					shiftRateCalc.GetColumnDouble("Scale3") };

                // wrap everything in a request so the changes are correctly tracked.
                    IRequest request = (IRequest)BusinessObjectFactory.RequestWork(
                        new Job[] { this.mJob }, this.GetType(), "ApplyShiftRates", true, false,
                        "Shift / Rate Calculator on Cost Item " + costItem.ReadableWbsCode, new object[] { costItem, newValues });

                 // The request comes from RequestWork invoking this type's static ApplyShiftRates;
                 // pushing it onto the shared undo controller records the change together with the
                 // dialog's other edits.
                 mDialogController.UndoController.Push(request);

              
                // Refreshes only the named fields, so the new shift values show without rebinding
                // the whole dialog.
                mDialogController.UpdateControlGUI(new string[]{"DefaultWorkHours", "HoursPerShift",
					"DefaultPayHours", "ShiftsPerDay", "DaysPerPeriod",
					"DefaultScale1Composite", "DefaultScale2Composite", "DefaultScale3Composite"});
            }
        }

        /// <summary>
        /// Static, so RequestWork can call it by name. The newValues positions must match the
        /// oldValues order: work hours, hours per shift, pay hours, shifts per day, days per
        /// period, then the three scale composites. It snapshots the old values, assigns the new
        /// ones and returns a request for ApplyShiftRates that carries the captured old values.
        /// </summary>
        private static IRequest ApplyShiftRates(CostItem costItem, double[] newValues)
        {
            IRequest request = null;
            try
            {
                // prep factories
                EmploymentFactory.GetFactory().BeginBatchOperation(costItem.JobAttachedTo);

                // The snapshot must be taken before any assignment below, or the request would
                // carry the new values.
                double[] oldValues = new double[] { costItem.DefaultWorkHours, costItem.HoursPerShift, costItem.DefaultPayHours, costItem.ShiftsPerDay, costItem.DaysPerPeriod,
					costItem.DefaultScale1Composite, costItem.DefaultScale2Composite, costItem.DefaultScale3Composite };

                // modify the value.
                costItem.DefaultWorkHours = newValues[0];
                // Each index maps to the same position in oldValues, so reordering one array
                // without the other mixes up fields.
                costItem.HoursPerShift = newValues[1];
                costItem.DefaultPayHours = newValues[2];
                costItem.ShiftsPerDay = newValues[3];
                costItem.DaysPerPeriod = newValues[4];

                // Positions 5 to 7 are the three scale composites; they are validated as one group
                // before SetWageScales stores them.
                double[] newWageScales = { newValues[5], newValues[6], newValues[7] };
                JobValidationUtilities.ValidateWageScale(0, newWageScales);
                costItem.SetWageScales(newWageScales);
                               

                // wrap in the request object.
                request = BusinessObjectFactory.GetWorkRequest(new Job[] { costItem.JobAttachedTo }, typeof(CostItemDialog), "ApplyShiftRates", false, true,
                    false, true, null, null, costItem, oldValues);
            }
            finally
            {
                // In finally, so the employment batch is closed even if validation or assignment
                // throws; in that case the exception propagates and no request is returned.
                EmploymentFactory.GetFactory().EndBatchOperation(costItem.JobAttachedTo);
            }
            return request;
        }
        #endregion HandleShiftRateCalculator
        #region Bind Controls
        /// <summary>
        /// Binds controls by property name string, so each name must match a property on the bound
        /// objects. Employment fields go through the main controller, and the cost item panel goes
        /// through the child controller.
        /// </summary>
        private void BindControls() {
            // Employment details tab
            mDialogController.BindControlToProperty(txtCode, "Code");
            mDialogController.BindControlToProperty(txtType, "ResourceTypeString");
            mDialogController.BindControlToProperty(txtDescription, "Description");
            mDialogController.BindControlToProperty(txtQuantity, "Quantity");
            mDialogController.BindControlToProperty(lkupUOM, "UnitOfMeasureUID");
            mDialogController.BindControlToProperty(txtUnitCost, "UnitCost");
            mDialogController.BindControlToProperty(txtTotalCost, "TotalCost");
            mDialogController.BindControlToProperty(lkupCurrency, "CurrencyUID");
            mDialogController.BindControlToProperty(txtQuantityLessWaste, "QuantityLessWaste");
            mDialogController.BindControlToProperty(lkupCostDriver, "CostDriverUID");
            mDialogController.BindControlToProperty(txtWasteAddon, "WastePercent");
            mDialogController.BindControlToProperty(txtProductivityFactor, "ProductivityFactor");
            mDialogController.BindControlToProperty(lkupAccount, "AccountUID");
            mDialogController.BindControlToProperty(txtResourceAssemblyCode, "ResourceAssemblyString");
            mDialogController.BindControlToProperty(lkupCostCurve, "CostCurveUID");
            mDialogController.BindControlToProperty(lkupWorkerComp, "WorkersCompOverrideUID");
            mDialogController.BindControlToProperty(lkupGeoArea, "GeographicAreaUID");
            mDialogController.BindControlToProperty(txtWorkerCompOverridePercent, "WorkersCompRate");
            mDialogController.BindControlToProperty(lkupRollupQuantity, "QuantityRollUpUID");
            mDialogController.BindControlToProperty(lkupOrgCategory, "OrganizationalCategoryUID");
            mDialogController.BindControlToProperty(lkupWageZone, "WageZoneUID");
            mDialogController.BindControlToProperty(lkupResourceFile, "ResourceFileUID");
            mDialogController.BindControlToProperty(lkupTag1, "UserTag1UID");
            mDialogController.BindControlToProperty(lkupTag2, "UserTag2UID");
            mDialogController.BindControlToProperty(lkupTag3, "UserTag3UID");
            mDialogController.BindControlToProperty(txtCustom1, "UserDefined1");
            mDialogController.BindControlToProperty(txtCustom2, "UserDefined2");
            mDialogController.BindControlToProperty(txtCustom3, "UserDefined3");
            mDialogController.BindControlToProperty(txtCustom4, "UserDefined4");
            mDialogController.BindControlToProperty(txtCustom5, "UserDefined5");
            mDialogController.BindControlToProperty(lblMaintUnitCost, "MaintenanceLaborUnitCost");
            mDialogController.BindControlToProperty(lblMainTotalCost, "MaintenanceLaborTotalCost"); 
            mDialogController.BindControlToProperty(txtScale1Composite, "Scale1Composite");
            mDialogController.BindControlToProperty(txtScale2Composite, "Scale2Composite");
            mDialogController.BindControlToProperty(txtScale3Composite, "Scale3Composite");
            mDialogController.BindControlToProperty(txtWorkHours, "WorkHours");
            mDialogController.BindControlToProperty(txtPayHours, "PayHours");

            // Audit tab
            mDialogController.BindControlToProperty(lblLastChangedBy, "LastChangedBy");
            mDialogController.BindControlToProperty(lblLastChangedOn, "LastChanged");            

            // Cost Item panel
            mCostItemController.BindControlToProperty(mCostItemDetailsControl.txtCode, "WbsCode").IsReadOnly = true;
            // Like the code field above, every cost item panel binding is marked read-only, so the
            // panel only displays the parent cost item.
            mCostItemController.BindControlToProperty(mCostItemDetailsControl.txtDescription, "Description").IsReadOnly = true;
            mCostItemController.BindControlToProperty(mCostItemDetailsControl.txtForecastQuantity, "TakeOffQuantity").IsReadOnly = true;
            mCostItemController.BindControlToProperty(mCostItemDetailsControl.lkupCostItemUOM, "UnitOfMeasureUID").IsReadOnly = true;
            mCostItemController.BindControlToProperty(mCostItemDetailsControl.txtUnitCost, "UnitCost").IsReadOnly = true;
            mCostItemController.BindControlToProperty(mCostItemDetailsControl.txtTotalCost, "TotalCost").IsReadOnly = true;
            mCostItemController.BindControlToProperty(mCostItemDetailsControl.lkupCostItemCurrency, "CurrencyUID").IsReadOnly = true;
            mCostItemController.BindControlToProperty(mCostItemDetailsControl.lkupCostItemCostSource, "CostSourceUID").IsReadOnly = true;
            mCostItemController.BindControlToProperty(mCostItemDetailsControl.lkupCostItemAccountCode, "DefaultAccountUID").IsReadOnly = true;
            mCostItemController.BindControlToProperty(mCostItemDetailsControl.lkupCostItemQuantityDriver, "QuantityDriverUID").IsReadOnly = true;
            mCostItemController.BindControlToProperty(mCostItemDetailsControl.lblLastChangedBy, "LastChangedBy").IsReadOnly = true;
            mCostItemController.BindControlToProperty(mCostItemDetailsControl.lblLastChangedOn, "LastChanged").IsReadOnly = true;
        }
        #endregion bind controls
       
        #region HandleViewDefaultDataBlocks
        /// <summary>
        /// Menu handler that puts the dialog's data blocks back to their default layout.
        /// </summary>
        private void HandleViewDefaultDataBlocks(object sender, EventArgs e)
        {
            RestoreDefaultLayout();
        }
        #endregion HandleViewDefaultDataBlocks
        /// <summary>
        /// Flips the current check state of the menu command, stores it as a string preference, and
        /// applies it to the tree. The tree is then laid out again and the bound controls are
        /// refreshed with the new setting.
        /// </summary>
        private void HandleToggleShowEmploymentDeltaInfo(object sender, BusinessObjectActionEventArgs e)
        {
            bool visible = !((ToolStripMenuItem)e.ActionManager.GetMenuCommand(e.Action.Identifier)).Checked;
            ActionManager.SetCheckStatus(e.Action.Identifier, visible);
            UserPreferences.SaveUserPreference(UserPrefEmploymentDeltaInfoVisible, visible.ToString());

            mResourceBreakdownController.DeltaInfoIsVisible = visible;
            mEmploymentBreakdownControl.treeListEx1.LayoutChanged();
            mDialogController.UpdateControls();
        }
        #endregion Employment details

        #region Cost Breakdown
        /// <summary>
        /// Ignores a multiselect, events from other senders and an empty selection. A cost category
        /// in args means a unit cost edit; otherwise args.ID is mapped to a billing driver. The
        /// task name is built before RequestWork because the name generators read the current,
        /// still unchanged values as "old" values. The record is marked dirty even when the driver
        /// is None and no work runs.
        /// </summary>
        public void HandleCostChanged(Object sender, CostChangedEventArgs args)
        {
            
            if (mIsMultiselect || (sender != mResourceBreakdownController))
            {
                // shouldn't be possible, but we are avoiding internal errors if this gets here somehow.
                return;
            }

            ArrayList resourceEmployments = ResourceEmployments;
            if (resourceEmployments == null || resourceEmployments.Count == 0)
            {
                return;
            }            

            int scale = args.Scale;
            if (args.CostCategory != null)
            {
                int category = args.CostCategory.Index;
                double newValue = args.NewCost;
                // isRate is false here, so the log values are formatted as currency.
                string taskName = GenerateEmploymentCostsTaskName(args.ColumnName, category, scale, newValue, false);                
                BusinessObjectFactory.RequestWork(mDialogController.JobArray, this.GetType(),
                    "SetEmploymentCostsWork", false, false, taskName, new object[] { mJob, resourceEmployments, scale, category, newValue });
            }
            else
            {
                BillingInfoDrivers driver = BillingRateUtil.GetDriver(args.ID);
                if (driver != BillingInfoDrivers.None)
                {
                    // Only the first employment's old value and cost item appear in this log
                    // entry, even if several employments are passed.
                    string taskName = GenerateEmploymentBillingRatesTaskName(args.ColumnName, resourceEmployments, driver, scale, (double)args.NewCost);
                    BusinessObjectFactory.RequestWork(mDialogController.JobArray, this.GetType(),
                        "SetEmploymentBillingRatesWork", false, false, taskName, new object[] { mJob, resourceEmployments, scale, driver, args.NewCost });
                }
            }

            // Marks the main record dirty, so the dialog treats it as changed.
            mDialogController.SetRecordDirty();              
        }

        /// <summary>
        /// Static, so RequestWork can call it by name. OfType skips every entry that is not a
        /// ResourceEmployment, and each changed employment recalculates its delta flag right after
        /// its value is set. All writes happen inside one employment batch.
        /// </summary>
        protected static void SetEmploymentBillingRatesWork(Job job, ArrayList employments, int scale, BillingInfoDrivers driver, double newValue)
        {
            EmploymentFactory.GetFactory().BeginBatchOperation(job);

            foreach(ResourceEmployment employment in employments.OfType<ResourceEmployment>())
            {
                employment.SetDisplayedBillingInfo(scale, driver, newValue);
                employment.UpdateIsDelta();
            }

            EmploymentFactory.GetFactory().EndBatchOperation(job);
        }

        /// <summary>
        /// Returns fixed text when the job does not track changes. Otherwise it builds a detailed
        /// log entry from the first employment; MarkupPercent is formatted as a six-decimal percent
        /// and the other drivers as currency.
        /// </summary>
        private string GenerateEmploymentBillingRatesTaskName(string fieldName, ArrayList employments, BillingInfoDrivers driver, int scale, double value)
        {
            if (!mJob.IsTrackingChanges)
            {
                return "Set Employed Resource Billing Rate";
            }

            string tabName = "Resource Cost Breakdown";

            var employment = (ResourceEmployment)employments[0];
            double oldValue = GetOldEmploymentBillingRateValue(employment, driver, scale);           

            IFormatProvider formatProvider;
            string formatString = GetFormatString(employments, driver == BillingInfoDrivers.MarkupPercent, out formatProvider);

            return GenerateFormattedTaskNameForOneCostItem(employment.CostItem, tabName, fieldName, BillingRateUtil.GetCaption(driver), 
                value, oldValue, formatProvider, formatString);
        }

        /// <summary>
        /// Rate and MarkupAmount are read as quantities and normalised with
        /// CurrencyValue.GetNormalValue, while MarkupPercent is returned as is; any other driver
        /// gives 0.
        /// </summary>
        private double GetOldEmploymentBillingRateValue(ResourceEmployment emp, BillingInfoDrivers driver, int scale)
        {
            double oldValue = 0;
            if(driver == BillingInfoDrivers.Rate)
            {
                oldValue = CurrencyValue.GetNormalValue(((Quantity)emp.GetBillingRate(scale)).Value, emp);
            }
            else if (driver == BillingInfoDrivers.MarkupPercent)
            {
                oldValue = emp.GetBillingRateMarkupPercent(scale);
            }
            else if (driver == BillingInfoDrivers.MarkupAmount)
            {
                oldValue = CurrencyValue.GetNormalValue(((Quantity)emp.GetBillingRateMarkup(scale)).Value, emp);
            }
            return oldValue;
        }

        /// <summary>
        /// The typed foreach casts each ArrayList entry to Employment, so a non-Employment entry
        /// throws InvalidCastException. Each employment then recalculates its delta flag after the
        /// new unit cost is set.
        /// </summary>
        protected static void SetEmploymentCostsWork(Job job, ArrayList employments, int scale, int categoryIndex, double newValue)
        {
            EmploymentFactory.GetFactory().BeginBatchOperation(job);

            foreach (Employment employment in employments)
            {
                employment.SetDisplayedUnitCost(scale, categoryIndex, newValue);
                employment.UpdateIsDelta();
            }

            EmploymentFactory.GetFactory().EndBatchOperation(job);
        }

        /// <summary>
        /// Returns fixed text when the job does not track changes. With one employment it writes a
        /// single old/new entry; with several it writes one note line per employment holding its
        /// old value. For example, two employments give two note lines and an entry whose old value
        /// reads "see Notes".
        /// </summary>
        private string GenerateEmploymentCostsTaskName(string fieldName, int categoryIndex, int scale, double value, bool isRate)
        {
            if (!mJob.IsTrackingChanges)
            {
                return "Set Employed Resource Cost";
            }

            string tabName = "Resource Cost Breakdown";
            string taskName = "";
            double oldValue = 0;

            ArrayList resourceEmployments = ResourceEmployments;

            IFormatProvider formatProvider;
            string formatString = GetFormatString(resourceEmployments, isRate, out formatProvider);

            if (resourceEmployments.Count == 1)
            {
                // The single-item overload calls CostItems.First(), so this path needs the
                // employment to have a cost item.
                oldValue = GetOldEmploymentCost((Employment)resourceEmployments[0], scale, categoryIndex);
                taskName = GenerateFormattedTaskNameForOneCostItem(tabName, fieldName, categoryIndex, value, oldValue, formatProvider, formatString);
            }
            else
            {
                StringBuilder notes = new StringBuilder();
                foreach (Employment employment in resourceEmployments)
                {
                    oldValue = GetOldEmploymentCost(employment, scale, categoryIndex);
                    if (isRate)
                    {
                        // Note lines are separated by "\r\r"; rate values use the shared format
                        // string.
                        notes.AppendFormat("{0}    Old Value {1}\r\r", employment, oldValue.ToString(formatString));
                    }
                    else
                    {
                        // Non-rate old values are formatted in each employment's own displayed
                        // currency with two decimals, so mixed currencies still read correctly in
                        // the notes.
                        DecimalPrecision formatStyle = DecimalPrecision.Two;
                        IFormatProvider employmentFormatProvider;
                        string formatStringEmploymentCurrency = DecimalPrecisionController.GetFormatString(formatStyle, FieldFormat.Currency, employment.DisplayedCurrency, out employmentFormatProvider);

                        notes.AppendFormat("{0}    Old Value {1}\r\r", employment, string.Format(employmentFormatProvider, formatStringEmploymentCurrency, oldValue));
                    }
                }

                taskName = GenerateFormattedTaskNameForManyCostItems(tabName, fieldName, categoryIndex, value, notes.ToString(), formatProvider, formatString);
            }

            return taskName;
        }

        /// <summary>
        /// The unit cost is read as a Quantity for the given scale and category and normalised with
        /// CurrencyValue.GetNormalValue.
        /// </summary>
        private double GetOldEmploymentCost(Employment employment, int scale, int categoryIndex)
        {
            return CurrencyValue.GetNormalValue(((Quantity)employment.GetUnitCost(scale, categoryIndex)).Value, employment);            
        }

        private string GenerateFormattedTaskNameForOneCostItem(string tabName, string fieldName, int categoryIndex, double val, double oldValue, IFormatProvider formatProvider, string formatString)
        {
            // Uses the first cost item of the selection as the subject of the log entry.
            return GenerateFormattedTaskNameForOneCostItem(CostItems.First(), tabName, fieldName, categoryIndex, val, oldValue, formatProvider, formatString);
        }


        /// <summary>
        /// categoryIndex indexes CostCategoryManager.CostCategories directly, so it must be a valid
        /// index; the category caption becomes "Cost Category - " followed by the caption.
        /// </summary>
        public static string GenerateFormattedTaskNameForOneCostItem(
            CostItem costItem, string tabName, string fieldName, int categoryIndex, double val, double oldValue, IFormatProvider formatProvider, string formatString)
        {
            CostCategory category = (CostCategory)CostCategoryManager.CostCategories[categoryIndex];
            return GenerateFormattedTaskNameForOneCostItem(costItem, tabName, fieldName, "Cost Category - " + category.Caption, val, oldValue, formatProvider, formatString);
        }

        private static string GenerateFormattedTaskNameForOneCostItem(CostItem costItem, string tabName, string fieldName, string categoryDescriptor, double val, double oldValue, IFormatProvider formatProvider, string formatString)
        {
            // Builds the field as tab, category descriptor and column, for example "Resource Cost
            // Breakdown, Cost Category - {caption}, Column - {fieldName}".
            string field = tabName + ", " + categoryDescriptor + ", Column - " + fieldName;

            string descriptor = BusinessObjectFactory.ConstructLogDescriptor(costItem);
            return BusinessObjectFactory.ConstructFormattedLogEntry(CostItemFactory.GetFactory().ToString(), descriptor, field, oldValue, val, null, formatProvider, formatString);
        }

        private string GenerateFormattedTaskNameForManyCostItems(string tabName, string fieldName, int categoryIndex, double val, string notes, IFormatProvider formatProvider, string formatString)
        {
            CostCategory category = (CostCategory)CostCategoryManager.CostCategories[categoryIndex];
            return GenerateFormattedTaskNameForManyCostItems(tabName, fieldName, "Cost Category - " + category.Caption, val, notes, formatProvider, formatString);
        }
        
        private string GenerateFormattedTaskNameForManyCostItems(string tabName, string fieldName, string categoryDescriptor, double val, string notes, IFormatProvider formatProvider, string formatString)
        {            
            // The field text uses the same "tab, category, Column - name" pattern as the
            // single-item entry.
            string formatStringFieldName = String.Format("{0}, {1}, Column - {2}", tabName, categoryDescriptor, fieldName);
            notes = "Multiple cost items modified:\r\n\r\n" + notes;
            const int notesLength = 2000;
            // The length is checked after the header is added, so the header counts toward the
            // 2000 characters. For example, 2500 characters of notes are cut to the first 2000 and
            // the rest is dropped.
            if (notes.Length > notesLength)
            {
                notes = notes.Substring(0, notesLength);
            }

            // The descriptor names only the first cost item and points to the notes, which list
            // every employment.
            string descriptor = CostItems.First().ReadableName + " (see Notes)";
            return BusinessObjectFactory.ConstructFormattedLogEntry(CostItemFactory.GetFactory().ToString(), descriptor, formatStringFieldName, "see Notes", val, notes, formatProvider, formatString);
        }

        /// <summary>
        /// For rates it returns a six-decimal percent format and leaves formatProvider null.
        /// Otherwise it uses the currency shared by all objects, falling back to the job's display
        /// currency when the list is empty or the currencies differ. For example, [EUR, EUR] gives
        /// EUR, while [EUR, USD] gives the display currency.
        /// </summary>
        private string GetFormatString(ArrayList boList, bool isRate, out IFormatProvider formatProvider)
        {
            formatProvider = null;

            if (isRate)
            {
                return DecimalPrecisionController.GetFormatString(DecimalPrecision.Six, FieldFormat.Percent);
            }

            ICurrency currency = null;
            for(int i = 0; i < boList.Count; i++)
            {
                ICurrency newCurrency = ((BusinessObject)boList[i]).DisplayedCurrency;
                if (i == 0)
                {
                    currency = newCurrency;
                    continue;
                }
                // "!=" on interface-typed references compares identity, so two distinct currency
                // objects count as different.
                if (currency != newCurrency)
                {
                    currency = null;
                    break;
                }
            }

            if (currency == null)
            {
                currency = CurrencyFactory.GetFactory().GetDisplayCurrency(mJob, true);
            }

            return DecimalPrecisionController.GetFormatString(DecimalPrecision.Two, FieldFormat.Currency, currency, out formatProvider);
        }
        #endregion Cost Breakdown
        #endregion Implementation
        #region Members
        /// <summary>
        /// Preference key for showing delta information, read through
        /// GetIsEmploymentDeltaInfoVisible and written by the toggle handler.
        /// </summary>
        private const string UserPrefEmploymentDeltaInfoVisible = "EmploymentDeltaInfoVisible";
        private RecordDialogController mDialogController; // The main dialog
        private RecordDialogController mCostItemController; // The child dialog controller
        private CostCategoryTreeController mResourceBreakdownController; // The tab's controller
        private Job mJob;
        /// <summary>
        /// Set by HandleBusinessObjectsSet; the read-only logic and HandleCostChanged read it.
        /// </summary>
        private bool mIsMultiselect;
        /// <summary>
        /// True while a refresh is queued through BeginInvoke; UpdateEmploymentControls clears it.
        /// </summary>
        private bool mIsUpdateEmploymentsInvoked;        
        
        #endregion
    }
}
