/*
 * Decides whether employment actions are enabled and visible, and handles them: haul calculator,
 * resource periods, insert resource or assembly, edit resource, edit cost item, and explode
 * assembly. When the parent form is a resource employment record dialog, the selection is first
 * replaced by that dialog's employments, so checks and handlers see the same objects. The haul
 * calculator path collects undo requests for quantity, the parent assembly's IsDelta flag and the
 * cost item's hours, and its handler passes them to the controller in that order. Exploding asks
 * for confirmation, collapses selected master rows, then asks the cost item factory to explode the
 * employments.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.ResourceServices;
using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;
using System.Windows.Forms;
using TalvoNix.NetworkServices.Common;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using Action = TalvoNix.SecurityServices.Action;

namespace TalvoNix.CostItemServices.GUI
{
    public class EmploymentFactoryActionConsumer : BusinessObjectFactoryActionConsumer
	{
		#region Constructors

		public EmploymentFactoryActionConsumer(EmploymentFactory factory)
			: base(factory)
        {
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Starts from the base result. The haul calculator, resource periods and insert actions
        /// replace it outright. Edit resource, explode and edit cost item can only turn it off. Any
        /// other identifier keeps the base result.
        /// </summary>
        public override bool IsActionEnabled(Action action, ActionEventArgs e)
        {
            // The direct cast throws if the event data is not business-object event data.
            var args = (BusinessObjectActionEventArgs)e;
            // This must run before the selection is read, so that a record dialog's employments
            // are the ones checked.
            UpdateSelectedObjects(args);

            // This is the first selected employment's cost item, or null when the first object is
            // not an Employment.
            var costItem = args.FirstObject is Employment ? ((Employment)args.FirstObject).CostItem : null;
            var isActionEnabled = base.IsActionEnabled(action, e);

            if (args.Action.Identifier == "OpenHaulCalculator")
            {
                isActionEnabled = args.SelectedObjectCount == 1
                    && args.FirstObject is Employment
                    && HaulCalculator.IsSupported((Employment)args.FirstObject);
            }
            else if (args.Action.Identifier == "EditResourcePeriods")
            {
                // Only the first object is checked here; the selection count is not.
                isActionEnabled = args.FirstObject is Employment && PeriodResourceQuantityDialog.IsMenuEnabled(((Employment)args.FirstObject).CostItem);
            }
            else if (args.Action.Identifier == "InsertResource" || args.Action.Identifier == "InsertAssembly")
            {
                // Insertion is blocked when the first object is an assembly employment, or a
                // resource employment inside an assembly (non-empty ResourceAssemblyUID).
                isActionEnabled = !(args.FirstObject is AssemblyEmployment)
                    && !(args.FirstObject is ResourceEmployment &&
                        ((ResourceEmployment)args.FirstObject).ResourceAssemblyUID != Guid.Empty);
                if (isActionEnabled)
                {
                    // With no employment selected, the controller's first record is used as the
                    // cost item, if it is one.
                    if (costItem == null && args.Controller.RecordBusinessObjects != null && args.Controller.RecordBusinessObjects.Count > 0)
                    {
                        costItem = args.Controller.RecordBusinessObjects[0] as CostItem;
                    }

                    // When no cost item can be found, the action stays enabled.
                    if (costItem != null)
                    {
                        isActionEnabled = costItem.CanInsertResource;
                    }
                }
            }
            else if (args.Action.Identifier == "EditResource")
            {
                // Example: selecting two employments whose resource types differ gives a distinct
                // count of 2, so editing is disabled. It is also disabled for an empty selection,
                // an employment with no resource, or a merge-preview cost item.
                if (args.IsEmptySelection ||
                    args.SelectedObjects.OfType<Employment>().Any(emp => emp.Resource == null) ||
                    args.SelectedObjects.OfType<Employment>().Select(x => x.ResourceType).Distinct().Count() > 1 ||
                    (costItem != null && costItem.IsMergePreview))
                {
                    isActionEnabled = false;
                }
            }
            else if (args.Action.Identifier == "ExplodeResourceAssembly")
            {
                // Every selected employment must be explodable; one that cannot be exploded
                // disables the action for the whole selection.
                if (args.IsEmptySelection || args.SelectedObjects.OfType<Employment>().Any(emp => !emp.CanBeExploded))
                {
                    isActionEnabled = false;
                }
            }
            else if (args.Action.Identifier == "EditCostItem")
            {
                // Disabled for an empty selection, for any employment without a cost item, or when
                // the first cost item is a merge preview.
                if (args.IsEmptySelection ||
                    args.SelectedObjects.OfType<Employment>().Any(emp => emp.CostItem == null) ||
                    (costItem != null && costItem.IsMergePreview))
                {
                    isActionEnabled = false;
                }
            }

            return isActionEnabled;
        }

        /// <summary>Determines whether the specified action is visible.</summary>
        /// <param name="action">The action.</param>
        /// <param name="e">The <see cref="ActionEventArgs"/> instance containing the event data.</param>
        /// <returns>
        ///   <c>true</c> if the specified action is visible; otherwise, <c>false</c>.
        /// </returns>
        public override bool IsActionVisible(Action action, ActionEventArgs e)
        {
            var visible = base.IsActionVisible(action, e);

            // EditCostItem is hidden in both cost item dialogs and ExplodeResourceAssembly in the
            // employment register. Every other combination keeps the base visibility.
            if (e.ParentForm is CostItemDialog)
            {
                if (e.Action.Identifier == "EditCostItem")
                {
                    visible = false;
                }
            }

            if (e.ParentForm is CostItemRegisterDialog)
            {
                if (e.Action.Identifier == "EditCostItem")
                {
                    visible = false;
                }
            }

            if (e.ParentForm is ResourceEmploymentRegisterDialog)
            {
                if (e.Action.Identifier == "ExplodeResourceAssembly")
                {
                    visible = false;
                }
            }
            return visible;
        }

        /// <summary>
        /// Changes the selection only when the parent form is a resource employment record dialog.
        /// Otherwise the event's selection is left untouched.
        /// </summary>
        internal void UpdateSelectedObjects(BusinessObjectActionEventArgs args)
        {
            var ownerDialog = args.ParentForm as ResourceEmploymentRecordDialog;

            if (ownerDialog != null)
            {
                args.SelectedObjects = ownerDialog.ResourceEmployments;
            }
        }

        public void HandleEditCostItem(object sender, BusinessObjectActionEventArgs e)
        {
            // Employments that share a cost item open it once, because of Distinct. Employments
            // without a cost item are skipped.
            var employments = e.SelectedObjects.OfType<Employment>().Where(x => x.CostItem != null).Select(x => x.CostItem).Distinct().Cast<CostItem>().ToList();

            e.Controller.OpenBusinessObjects(new System.Collections.ArrayList(employments));
        }

        /// <summary>Handles the edit resource rate.</summary>
        public void HandleEditResourceRate(object sender, BusinessObjectActionEventArgs e)
        {
            // Resources are gathered the same way: null ones are skipped and duplicates are opened
            // once.
            var resources = e.SelectedObjects.OfType<Employment>().Where(x => x.Resource != null).Select(x => x.Resource).Distinct().Cast<Resource>().ToList();

            e.Controller.OpenBusinessObjects(new System.Collections.ArrayList(resources));
        }

        /// <summary>Handles the explode resource assembly.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="BusinessObjectActionEventArgs"/> instance containing the event data.</param>
        private void HandleExplodeResourceAssembly(object sender, ActionEventArgs e)
        {
            BusinessObjectActionEventArgs args = e as BusinessObjectActionEventArgs;
            // Every selected object must be an Employment, or Cast throws when ToList enumerates
            // it.
            var emps = args.SelectedObjects.Cast<Employment>().ToList();
            DevExpress.XtraGrid.Views.Grid.GridView gridView = args.ActualView;

            // Answering No returns before the grid or data are touched. No is the default button.
            if (System.Windows.Forms.DialogResult.No == Utility.MessageBoxShow(UIContent.CostItemFactoryExplodeResourceAssembly, UIContent.ExplodeResourceAssembly,
                System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxDefaultButton.Button2))
            {
                return;
            }

            Cursor defaultCursor = Cursor.Current;

            // When no selected rows are reported, only the focused row is handled. The wait cursor
            // appears only for more than one row.
            int[] selectedRows = gridView.GetSelectedRows();
            if (selectedRows == null)
            {
                selectedRows = new int[] { gridView.FocusedRowHandle };
            }
            else if (selectedRows.Length > 1)
            {
                Cursor.Current = Cursors.WaitCursor;
            }
            try
            {
                gridView.BeginUpdate();

                // Collapses each selected row that is a master row, between BeginUpdate and
                // EndUpdate so the grid redraws once.
                for (int i = 0; i < selectedRows.Length; i++)
                {
                    if (gridView.IsMasterRow(selectedRows[i]))
                    {
                        gridView.SetMasterRowExpanded(selectedRows[i], false);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure while collapsing is logged and the cursor restored, and the explosion
                // below is still requested.
                Cursor.Current = defaultCursor;
                LogManager.Log(ex);
            }
            finally
            {
                // The cursor is restored only when it was changed above. EndUpdate always balances
                // BeginUpdate.
                if (selectedRows.Length > 1)
                {
                    Cursor.Current = defaultCursor;
                }
                gridView.EndUpdate();
            }
            
            CostItemFactory factory = CostItemFactory.GetFactory();

            // The job comes from the first employment and is used for the whole list. The enable
            // check turns this action off for an empty selection.
            factory.RequestExplodeResourceAssembly(emps, emps.First().JobAttachedTo);
        }

        /// <summary>Handles the insert resource.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="BusinessObjectActionEventArgs"/> instance containing the event data.</param>
        private void HandleInsertResource(object sender, BusinessObjectActionEventArgs e)
        {
            // Without a grid view there is nowhere to insert the picked items, so nothing happens.
            if (e.ActualView != null)
            {
                e.Controller.ShowPickRegister(e.Job, ResourceFactory.GetFactory(), e.ActualView, false, false);
            }
        }

        /// <summary>Handles the insert assembly.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="BusinessObjectActionEventArgs"/> instance containing the event data.</param>
        private void HandleInsertAssembly(object sender, BusinessObjectActionEventArgs e)
        {
            if (e.ActualView != null)
            {
                e.Controller.ShowPickRegister(e.Job, ResourceAssemblyFactory.GetFactory(), e.ActualView, false, false);
            }
        }

        private void HandleOpenHaulCalculator(object sender, BusinessObjectActionEventArgs e)
        {
            // Requests arrive in order (quantity, assembly IsDelta, hours) and each is passed to
            // the controller's undo handling. An empty list does nothing.
            List<IRequest> requests = OpenHaulCalculator(e);
            foreach (IRequest request in requests)
            {
                e.Controller.HandleUndoRequest(request);
            }
        }

        /// <summary>
        /// Returns an empty list, with no dialog, when the selection is not exactly one object,
        /// when the unit-of-measure view mode is not Normal (a message is shown), or when the cost
        /// driver is a quantity (an error is shown).
        /// </summary>
        internal List<IRequest> OpenHaulCalculator(BusinessObjectActionEventArgs e)
        {
            List<IRequest> requests = new List<IRequest>();
            UpdateSelectedObjects(e);
            if (e.SelectedObjectCount != 1)
            {
                return requests;
            }
            if (AppConfiguration.Instance.UMViewMode != UnitOfMeasureViewMode.Normal)
            {
                Utility.MessageBoxShow(e.ParentForm, UIContent.UnitOfMeasureHaulCalculator, UIContent.Attention, MessageBoxButtons.OK);
                return requests;
            }

            Employment emp = (Employment)e.FirstObject;
            if (emp.CostDriver.IsQuantity)
            {
                ErrorHandler.Instance.ShowError(UIContent.Attention, String.Format(UIContent.HaulCalculatorErrorCostDriver, emp.CostDriver.Description));
                return requests;
            }
            Job job = emp.JobAttachedTo;
            Job[] jobs = new[] { job };
            // An existing haul calculator is reused; otherwise one is created through a work
            // request. The createdNewHaulCalculator flag is passed on to the dialog.
            HaulCalculator hc = HaulCalculatorFactory.GetFactory().GetHaulCalculator(job, emp);
            bool createdNewHaulCalculator = (null == hc);
            if (createdNewHaulCalculator)
            {
                hc = (HaulCalculator)BusinessObjectFactory.RequestWork(jobs, HaulCalculatorFactory.GetFactory(), "CreateHaulCalculator", true, job, emp);
            }
            if (hc != null)
            {
                System.Collections.ArrayList hcs = new System.Collections.ArrayList(1);
                hcs.Add(hc);
                // Start from the current values, so cancelling the dialog produces no change
                // requests.
                Quantity resultingQty = emp.Quantity;
                double resultingHours = emp.CostItem.Hours;
                if (((HaulCalculatorDialog)DialogManager.Instance.ShowRecordDialog(job, hcs, createdNewHaulCalculator, true)).DialogResult == DialogResult.OK)
                {
                    // On OK, quantity comes from the total concurrent haulers and hours from the
                    // total duration. Example: 3 haulers against a current quantity of 2 adds a
                    // quantity request.
                    resultingQty = new Quantity(emp, hc.ConcurrentHaulersTotal, ViewDependentValueType.Normal);
                    resultingHours = hc.TotalDurationTotal;
                }
                // The main window refreshes whether the dialog was accepted or not.
                DialogManager.Instance.RefreshMainMdiWindow();
                if (resultingQty != emp.Quantity)
                {
                    requests.Add(BusinessObjectFactory.RequestWorkOnProperty(jobs, emp, "Quantity", true, resultingQty));
                    AssemblyEmployment asyEmp = emp.Parent as AssemblyEmployment;
                    // A quantity change inside an assembly whose IsDelta is false shows a bubble
                    // warning and adds a request setting IsDelta to true.
                    if (asyEmp != null && !asyEmp.IsDelta)
                    {
                        BubbleHelp.Show("CustomizeEmployedAssemblyWarning", UIContent.ResourceEmploymentUnlinkAssembly, null);
                        requests.Add(BusinessObjectFactory.RequestWorkOnProperty(jobs, asyEmp, "IsDelta", true, true));
                    }
                }
                // Hours are compared exactly, so any difference in the double value adds a
                // request.
                if (resultingHours != emp.CostItem.Hours)
                {
                    requests.Add(BusinessObjectFactory.RequestWorkOnProperty(jobs, emp.CostItem, "Hours", true, resultingHours));
                }
            }
            return requests;
        }

        /// <summary>Handles the edit resource periods.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="BusinessObjectActionEventArgs"/> instance containing the event data.</param>
        internal void HandleEditResourcePeriods(object sender, BusinessObjectActionEventArgs e)
        {
            UpdateSelectedObjects(e);

            // The direct cast throws if the first object is not an Employment. A null first object
            // falls through to the help message.
            var emp = (Employment)e.FirstObject;
            // When no employment is found or the dialog is not supported for its cost item, a help
            // message is shown instead.
            if (emp != null && PeriodResourceQuantityDialog.IsDialogSupported(emp.CostItem))
            {
                CostItemDialog.HandleEditResourcePeriodsCommon(e.ParentForm, emp.CostItem);
            }
            else
            {
                Utility.MessageBoxShow(UIContent.PeriodResourceQuantityDialogMenuHelp);
            }
        }

        #endregion Methods
    }
}
