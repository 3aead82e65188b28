/*
 * Connects a grid of rate ranges to the default rate master of a bond cost item. The constructor
 * wraps the grid in a RegisterController over the shared RateRangeFactory and fixes the grid's
 * layout. It then filters the rows to the current master and subscribes to cost item, currency and
 * display currency changes; HDDispose removes the same three subscriptions. Handlers post their
 * work to the GUI thread, and that work checks for disposal before touching controls. mRateMaster
 * holds the master being shown and is reloaded whenever the default bond rate table changes.
 */
using System;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraEditors.Repository;

using TalvoNix.JobServices;
using TalvoNix.UserInterface;
using TalvoNix.UnitConversionServices;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.CostItemServices
{
	public class RateTableController : DisposableBaseController
	{
		#region Constructors
		public RateTableController(Job job,
			Control container,
			GridControlEx rateGrid,
			Label dateTimeLabel,
			CostItem bondCostItem)
		{
			mJob = job;
			mContainer = container;

			mRateGrid = rateGrid;
			mDateTimeLabel = dateTimeLabel;

			mBondCostItem = bondCostItem;

			mRateMasterFactory = RateMasterFactory.GetFactory();
			mRateRangeFactory = RateRangeFactory.GetFactory();

			mRegisterController = new RegisterController(mJob,
				mContainer,
				mRateRangeFactory,
				mRateGrid);

			mGridView = mRegisterController.GridControl.PrimaryView;
			// New rows may not be started from EndRange or Rate, and the blank new-item row is
			// turned off. This matches the factory aborting creation from those columns.
			mRegisterController.GridControl.ReadOnlyWhenInsertColumns =
				new String[] { "EndRange", "Rate" };
			mRegisterController.AllowNewItemRow = false;

			// The grid is set up before the first group loads. SetColumnNames, called from
			// InitRateRangeGrid, therefore fetches the rate master on its own while mRateMaster is
			// still null.
			InitRateRangeGrid();
			InitFirstGroup();

            CostItemFactory.GetFactory().AddBusinessObjectsUpdatedEventHandler(
                mJob, HandleCostItemsUpdated);
            ((BusinessObjectFactory)CurrencyFactory.GetFactory()).AddBusinessObjectsUpdatedEventHandler(
                mJob, HandleCurrenciesUpdated);
            UtilityServices.Configuration.AppConfiguration.Instance.CurrentDisplayCurrencyChanged +=
                HandleCurrentDisplayCurrencyChanged;
        }
		/// <summary>
		/// Builds a new exception on every read and does not throw it.
		/// </summary>
		public Exception ParameterNullException
		{
			get {
				return new ApplicationException("Null value detected.");
			}
		}
        #endregion
        private void HandleCurrentDisplayCurrencyChanged(object sender,
            UtilityServices.Configuration.CurrentDisplayCurrencyChangedEventArgs e)
        {
            // Ignores display currency changes raised for other jobs.
            if (e.JobCode != mJob?.Code)
                return;
            SetColumnNames();
        }
        public override void HDDispose()
        {
            CostItemFactory.GetFactory().RemoveBusinessObjectsUpdatedEventHandler(
                mJob, HandleCostItemsUpdated);
            ((BusinessObjectFactory)CurrencyFactory.GetFactory()).RemoveBusinessObjectsUpdatedEventHandler(
                mJob, HandleCurrenciesUpdated);
            UtilityServices.Configuration.AppConfiguration.Instance.CurrentDisplayCurrencyChanged -=
                HandleCurrentDisplayCurrencyChanged;
            base.HDDispose();
        }
        #region Message Handling


        private void InitFirstGroup() 
		{
			mRateMaster = mRateMasterFactory.GetDefaultRateMaster(mJob, mBondCostItem);

			// For a reserved table, the label and filter are cleared and the rows are then
			// filtered on a null RateMasterUID rather than on that master.
			if (mRateMaster.IsReservedTable) 
			{
				ResetAll();
				mRegisterController.SetDefaultFilter(
					"RateMasterUID", null);
			} 
			else 
			{
				LoadTableGroup();
			}
		}

		private void InitRateRangeGrid()
		{
			GridColumnCollection columns = mGridView.Columns;
			mGridView.VertScrollVisibility = DevExpress.XtraGrid.Views.Base.ScrollVisibility.Always;

			// BeginRange is the fixed ascending sort and can't be edited or focused. User sorting,
			// filtering, grouping and column moves are disabled, so that order stays as set.
			columns.ColumnByFieldName("BeginRange").SortIndex = 0;
			mGridView.Columns.ColumnByFieldName("BeginRange").SortOrder = ColumnSortOrder.Ascending;
			columns.ColumnByFieldName("BeginRange").OptionsColumn.AllowEdit = false;
			columns.ColumnByFieldName("BeginRange").OptionsColumn.AllowFocus = false;

			mGridView.OptionsCustomization.AllowFilter = false;
			mGridView.OptionsCustomization.AllowGroup = false;
			mGridView.OptionsCustomization.AllowSort = false;
			mGridView.OptionsCustomization.AllowColumnMoving = false;
			mGridView.OptionsCustomization.AllowQuickHideColumns = false;
			mGridView.OptionsCustomization.AllowRowSizing = false;
			mGridView.OptionsView.ShowGroupPanel = false;
			mGridView.OptionsView.ColumnAutoWidth = true;

			// This runs after BeginRange is made read-only, so only visible, editable columns such
			// as EndRange and Rate get the shared text editor.
			foreach (GridColumn column in mGridView.Columns)
			{
				column.OptionsColumn.ShowInCustomizationForm = false;
				if (column.VisibleIndex >= 0 && column.OptionsColumn.AllowEdit)
				{
					column.ColumnEdit = mGridView.GridControlEx.TextEditor;
				}
			}

			// Captions are set before BestFitColumns so that the widths fit the final caption
			// text.
			SetColumnNames();
			mGridView.BestFitColumns();
		}

		private void LoadTableGroup() 
		{
			mRegisterController.SetDefaultFilter("RateMasterUID", mRateMaster);
			object lastChanged = mRateMaster.GetDisplayColumnValue("LastChanged");
			// A missing LastChanged value shows as an empty label rather than failing.
			mDateTimeLabel.Text = lastChanged == null ? string.Empty : lastChanged.ToString();
		}

        private void HandleCostItemsUpdated(BusinessObjectsUpdatedEventArgs args)
        {
            bool bondRateTableChanged = false;
            bool currencyChanged = false;
            // Watches updates to any BondCostItem, not only mBondCostItem. The scan stops early
            // once both kinds of change have been seen.
            foreach (BusinessObjectUpdatedEventArgs arg in args.UpdatedArgsList)
            {
                if (arg.UpdatedObject is BondCostItem)
                {
                    if (arg.IsChanged("DefaultBondRateTable"))
                        bondRateTableChanged = true;
                    if (arg.IsChanged("CurrencyUID"))
                        currencyChanged = true;
                }
                if (bondRateTableChanged && currencyChanged)
                    break;
            }

            if (bondRateTableChanged)
            {
                // BeginInvoke queues the work on the GUI thread without waiting. When both flags
                // are set, both calls are queued, with the table reload first.
                GuiThreadInvoker.BeginInvoke(
                    new MethodInvoker(TableNameChanged));
            }
            if (currencyChanged)
            {
                GuiThreadInvoker.BeginInvoke(
                    new MethodInvoker(SetColumnNames));
            }
        }

        private void HandleCurrenciesUpdated(BusinessObjectsUpdatedEventArgs e)
        {
             // Uses the job's display currency when there is one, otherwise the displayed currency
             // of the default rate master. Captions are refreshed only when that currency's Code
             // is among the updated values.
             Currency displayCurrency = CurrencyFactory.GetFactory().GetDisplayCurrency(mJob);
            if (displayCurrency == null)
            {
                RateMaster defaultRateMaster =
                    RateMasterFactory.GetFactory().GetDefaultRateMaster(mJob, mBondCostItem);
                if (defaultRateMaster != null)
                    displayCurrency = (Currency)defaultRateMaster.DisplayedCurrency;
            }

            if (displayCurrency != null)
            {
                bool found = false;
                foreach (BusinessObjectUpdatedEventArgs args in e.UpdatedArgsList)
                {
                    if (displayCurrency.Equals(args.UpdatedObject) &&
                        (args.Contains("Code")))
                    {
                        found = true;
                        break;
                    }
                }

                if (found)
                {
                    GuiThreadInvoker.BeginInvoke(
                        new MethodInvoker(SetColumnNames));
                }
            }
        }

		private void TableNameChanged()
		{
			// Check for disposing because this method will be called from the main
			// frame controller and invoked on the gui thread. 
			if (!IsHDDisposed && !IsHDDisposing && !mContainer.IsDisposed)
			{
				// Reloads the default master and applies the same reserved-table check as
				// InitFirstGroup.
				mRateMaster = mRateMasterFactory.GetDefaultRateMaster(mJob, mBondCostItem);

				if (mRateMaster.IsReservedTable)
				{
					ResetAll();
					mRegisterController.SetDefaultFilter(
						"RateMasterUID", null);
				}
				else 
				{
					LoadTableGroup();
				}
			}
		}

		private void SetColumnNames()
		{
			// Check for disposing because this method will be called from the main
			// frame controller and invoked on the gui thread. 
			if (!IsHDDisposed && !IsHDDisposing && !mContainer.IsDisposed)
			{
				GridColumnCollection columns = mGridView.Columns;

				if (mRateMaster == null)
				{
					mRateMaster = mRateMasterFactory.GetDefaultRateMaster(mJob, mBondCostItem);
				}
				// The Rate caption shows 1000 formatted in the master's displayed currency at
				// calculated precision, placed inside the localized caption text.
				ICurrency currency = mRateMaster.DisplayedCurrency;
				IFormatProvider format;
				string formatString =
					DecimalPrecisionController.GetFormatString(
					  DecimalPrecision.Calculated,
					  FieldFormat.Currency,
					  currency,
					  out format);


				columns.ColumnByFieldName("BeginRange").Caption =
					UIContent.RateTableControllerGridColumnBeginRange;
				columns.ColumnByFieldName("EndRange").Caption =
					UIContent.RateTableControllerGridColumnEndRange;
				columns.ColumnByFieldName("Rate").Caption =
					String.Format(UIContent.RateTableControllerGridColumnRate,
						  string.Format(
							  format, formatString, 1000
						  ));
			}
		}

		/// <summary>
		/// Removes the default filter and blanks the last-changed label.
		/// </summary>
		private void ResetAll()
		{
			mRegisterController.ClearDefaultFilter();
			mDateTimeLabel.Text = "";
		}

		#endregion Message Handling
		#region Public

		public RegisterController GetRegisterController()
		{
			return mRegisterController ;
		}
		#endregion Public
		
		#region Fields
		Job mJob;

		RegisterController mRegisterController;
		RateMasterFactory mRateMasterFactory;
		RateRangeFactory mRateRangeFactory;

		RateMaster mRateMaster;

		GridViewEx mGridView;

		Control mContainer;
		GridControlEx mRateGrid;
		Label mDateTimeLabel;

		CostItem mBondCostItem;
		#endregion Fields
	}
}
