/*
 * Shows and manages the bond rate table chosen for a bond cost item. LoadBondTable stores the job,
 * lookup controller and item, builds a RateTableController over the range grid and timestamp
 * label, and wires the button, lookup and grid events. Every handler uses those fields, so
 * LoadBondTable must run before any of them can fire. Delete and Edit Name are enabled only while
 * the selected RateMaster can be deleted. Deleting first moves the selection to "No Bond
 * Required", then passes the delete request to the register's undo handling.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using TalvoNix.JobServices;
using TalvoNix.NetworkServices.Common;
using TalvoNix.UserInterface;

namespace TalvoNix.CostItemServices.GUI
{
    public class BondTableControlPanel : BondTableControl, IHDDisposable
    {
        private RateTableController mRateTableController;
        private BusinessObjectLookUpController mRateTableBoluc;
        private Job mJob;
        private CostItem mBondCostItem;


        /// <summary>
        /// Constructor
        /// </summary>
        public BondTableControlPanel()
        {
        }

        /// <summary>
        /// Called by the owning dialog once the job is known; the job and item are also handed to
        /// the rate table controller.
        /// </summary>
        public void LoadBondTable(Job job, BusinessObjectLookUpController boluc, CostItem bondCostItem)
        {
            mJob = job;
            mRateTableBoluc = boluc;
            mBondCostItem = bondCostItem;
            this.mRateTableController = new RateTableController(job, this, this.gridBondTableRateRanges, this.lblBondTableTimeStamp, bondCostItem);

            this.gridBondTableRateRanges.PrimaryView.CellValueChangedEx += HandleCellValueChangedEx;
            this.gridBondTableRateRanges.AllowChangeCaptions = false;
            this.btnDelete.Click += new EventHandler(DeleteBondTableRequest);
            this.btnEditName.Click += new EventHandler(EditBondTableRequest);
            this.lkupBondRateTableName.EditValueChanged += HandleEditValueChanged;
        }

        private void HandleEditValueChanged(object sender, EventArgs e)
        {

            // With no selection or a non-RateMaster, the null-conditional yields null, so "==
            // true" fails and both buttons are disabled.
            if (!((mRateTableBoluc.SelectedValue as RateMaster)?.CanBeDeleted == true))
            {
                btnDelete.Enabled = btnEditName.Enabled = false;
                return;
            }
            btnDelete.Enabled = btnEditName.Enabled = true;
        }
        private void DeleteBondTableRequest(object sender, System.EventArgs e)
        {
            var rateMasterToDelete = mRateTableBoluc.SelectedValue as RateMaster;
            if (rateMasterToDelete?.CanBeDeleted != true)
            {
                return;
            }

            // The selection moves off the table before it is deleted, so the lookup never points
            // at a removed table.
            var rateMaster = RateMasterFactory.GetFactory().GetRateMaster(mJob, "No Bond Required");
            mRateTableBoluc.SelectedValue = rateMaster;

            var array = new ArrayList(1);
            array.Add(rateMasterToDelete);
            IRequest request = RateMasterFactory.GetFactory().RequestDeleteBusinessObjects(mJob, array, true);
            // Passing the request to HandleUndoRequest routes the deletion through the register's
            // undo handling.
            this.mRateTableController.GetRegisterController().HandleUndoRequest(request);
        }

        private void EditBondTableRequest(object sender, System.EventArgs e)
        {
            var array = new ArrayList(1);
            // Opens the selected rate master through the register controller; with nothing
            // selected, nothing opens.
            if (mRateTableBoluc.SelectedValue is RateMaster rm && rm != null)
            {
                array.Add(rm);
                this.mRateTableController.GetRegisterController().OpenBusinessObjects(array);
            }
        }

        public RateTableController RateTableController
        {
            get
            {
                return this.mRateTableController;
            }
        }

        #region IHDDisposable Members

        private bool mDisposed = false;
        public bool IsHDDisposed
        {
            get { return mDisposed; }
            set { mDisposed = value; }
        }

        private bool mDisposing = false;
        public bool IsHDDisposing
        {
            get { return mDisposing; }
            set { mDisposing = value; }
        }

        public void HDDispose()
        {
            // Disposal is delegated to DisposableUtils with this panel as the IHDDisposable.
            DisposableUtils.Dispose(this);
        }

        #endregion IHDDisposable Members

        private void HandleCellValueChangedEx(GridViewEx sender, GridViewEx.CellValueChangedExEventArgs e)
        {
            // An edit in the last row is committed immediately; with 5 rows, only an edit at row
            // handle 4 triggers UpdateCurrentRow.
            if (e.RowHandle == gridBondTableRateRanges.PrimaryView.RowCount - 1)
            {
                gridBondTableRateRanges.PrimaryView.UpdateCurrentRow();
            }
        }
    }
}
