/*
 * Shows a read-only, single-select grid of cost item rows from a caller-supplied DataView and
 * reports the user's pick through the SelectionFinished event. The constructor builds the columns
 * once in SetupGrid; each ShowView call rebinds the grid to a new view, records the job code and
 * source row, and shows the form modally. OK and a grid double-click go through
 * DeterminedCandidateCostItem, which copies the focused row's fields into a
 * BidWizardCostItemSubInfo. Cancel and the HideAllSelectionRegisters notification raise the event
 * with null details and cancelled true. If the bound view is disposed while the form is visible,
 * the form hides itself.
 */
using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using TalvoNix.CostItemServices;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.UserInterface;
using TalvoNix.SecurityServices;
using DevExpress.XtraGrid.Views.Base;

namespace TalvoNix.PayItemServices.ImportExport.GUI
{
	public class BidWizardCostItemSelectionDialog : BidWizardCostItemSelectionForm
	{
		/// <summary>
		/// On OK or double-click, subscribers get the focused row's details with cancelled false,
		/// and details stay null when no valid row is focused. On Cancel they get null with
		/// cancelled true.
		/// </summary>
		public event SelectionFinishedHandler SelectionFinished;
		/// <summary>
		/// Assigned in ShowView and not read in this class. Because it is public, it can be reached
		/// through the sender passed to SelectionFinished.
		/// </summary>
		public DataRow SourceRow;

		/// <summary>
		/// Copied into SourceJobCode of every result built by DeterminedCandidateCostItem.
		/// </summary>
		private string mJobCode;
		private ArrayList mFieldNames;
		private GridCellStyleController mStyleController;
		private CollapsibleGridController mCollapsibleGridController;

		/// <summary>
		/// SetupGrid runs before the button handlers are wired. Turning off ControlBox removes the
		/// title-bar close box, which leaves OK and Cancel as the visible ways out.
		/// </summary>
		public BidWizardCostItemSelectionDialog()
		{
			SetupGrid();

			btnOk.Click += HandleOkClick;
			btnCancel.Click += HandleCancelClick;

			ControlBox = false;
		}

		public void ShowView(string jobCode, DataRow sourceRow, DataView view)
		{
			// Unhooks the previous view, so that disposing a view no longer bound to the grid
			// cannot hide the form.
			if (mGrid.PrimaryView.DataSource != null)
			{
				((DataView)mGrid.PrimaryView.DataSource).Disposed -= HandleDataViewDisposed;
			}

			mJobCode = jobCode;
			SourceRow = sourceRow;

			// Clear previous filter
			mGrid.PrimaryView.HiddenFilter = null;

			mGrid.SetDataSource(view);
			mGrid.RefreshDataSource();
			// The layout key must match the one passed to Utility.SaveGridLayout in
			// OnVisibleChanged, or saved layouts will not round-trip.
			mGrid.SavedViewManager.Init("BidWizardCostItemSelection", mGrid, false, null);

			// Only the view bound here is watched. ShowDialog blocks until a handler sets
			// DialogResult or the form is hidden.
			view.Disposed += HandleDataViewDisposed;

			ShowDialog(); // Show after setting the DataSource so the grid renders correctly
		}

		private void HandleOkClick(object sender, EventArgs e)
		{
			// On a modal form, setting DialogResult closes it once this handler returns. The event
			// is raised first, while the grid still holds the focused row.
			DialogResult = DialogResult.OK;

			DeterminedCandidateCostItem();
		}

		private void DeterminedCandidateCostItem()
		{
			if (SelectionFinished is not null)
			{
				BidWizardCostItemSubInfo details = null;

				int focusedRowHandle = mGrid.PrimaryView.FocusedRowHandle;

				// Only a row accepted by GridControlEx.IsValidRow is read. Otherwise details stay
				// null, yet subscribers still receive cancelled false.
				if (GridControlEx.IsValidRow(mGrid.PrimaryView, focusedRowHandle))
				{
					DataRow row = ((DataRowView)mGrid.PrimaryView.GetRow(focusedRowHandle)).Row;

					details = new BidWizardCostItemSubInfo(null);
					details.SourceJobCode = mJobCode;
					// Each named column must exist in the view's table, because the DataRow
					// indexer throws for an unknown name. The unit of measure is read from the
					// same "-D" column the grid shows, not from the UID column.
					details.SourceUID = DataAccessManager.GetSafeDbGuid(row["UID"]);
					details.SourceWbsCode = DataAccessManager.GetSafeDbString(row["WbsCode"]);
					details.SourceDescription = DataAccessManager.GetSafeDbString(row["Description"]);
					details.SourceQuantity = DataAccessManager.GetSafeDbDouble(row["TakeOffQuantity"]);
					details.SourceUnitOfMeasure = DataAccessManager.GetSafeDbString(row["UnitOfMeasureUID-D"]);
					details.SourceCode = DataAccessManager.GetSafeDbString(row["Code"]);
				}

				SelectionFinished(this, details, false);
			}
		}

		private void HandleCancelClick(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;

			// Raised with null even if a row is focused, so the cancelled flag is what subscribers
			// must test.
			if (SelectionFinished is not null)
			{
				SelectionFinished(this, null, true);
			}
		}

		private void SetupGrid()
		{
			// Columns, sorting, widths and handlers are set up between BeginInit and EndInit. The
			// collapsible controller is created only after EndInit.
			mGrid.BeginInit();

			mGrid.PrimaryView.ReadOnly = true;
			mGrid.PrimaryView.OptionsSelection.MultiSelect = false;
			mGrid.PrimaryView.OptionsView.NewItemRowPosition = NewItemRowPosition.None;

			string[] fieldNames = new string[]
			{
				"WbsCode",
				"Description",
				"Code",
				"UnitOfMeasureUID-D",
				"TakeOffQuantity",
				"UnitCost",
				"TotalCost",
				"UserTag1UID-D",
				"UserTag2UID-D",
				"UserTag3UID-D",
				"UserTag4UID-D",
				"UserTag5UID-D",
				"UserTag6UID-D",
				"UserTag7UID-D",
				"UserTag8UID-D",
				"UserTag9UID-D",
				"UserTag10UID-D",
				"UserTag11UID-D",
				"UserTag12UID-D",
				"UserTag13UID-D",
				"UserTag14UID-D",
				"UserTag15UID-D",
			};

			foreach (string fieldName in fieldNames)
			{
				GridColumn column = mGrid.AddColumn(mGrid.PrimaryView, fieldName, fieldName, null, true);

				// Strips a trailing "-D" before the factory lookup, so "UserTag3UID-D" looks up
				// "UserTag3UID" and "WbsCode" stays unchanged. The lookup result is used without a
				// null check, so every listed field must be known to the factory.
				string itemField = (fieldName.EndsWith("-D") ? fieldName.Substring(0, fieldName.Length - 2) : fieldName);
				ColumnInfo factoryColumn = CostItemFactory.GetFactory().GetColumnInfo(itemField);

				column.Caption = factoryColumn.mCaption;

				// Only formatable columns are registered with mDpController for decimal precision
				// and field format.
				if (factoryColumn.IsFormatable)
				{
					mDpController.AddGridColumn(column, factoryColumn.DecimalPrecision, factoryColumn.FieldFormat);
				}
			}

			mFieldNames = new ArrayList();

			foreach (GridColumn column in mGrid.PrimaryView.Columns)
			{
				mFieldNames.Add(column.FieldName);
			}

			// Rows are ordered by WbsCode ascending through a hidden "HiddenSort" column.
			mGrid.PrimaryView.EnableHiddenSortColumn("HiddenSort", "WbsCode", ColumnSortOrder.Ascending, false);

			// Pinned left, so WbsCode and Description stay in view while the many tag columns
			// scroll horizontally.
			mGrid.PrimaryView.Columns["WbsCode"].Fixed = DevExpress.XtraGrid.Columns.FixedStyle.Left;
			mGrid.PrimaryView.Columns["Description"].Fixed = DevExpress.XtraGrid.Columns.FixedStyle.Left;

			// Widths are set by field name, so each name here must match an entry in fieldNames.
			mGrid.PrimaryView.Columns["WbsCode"].Width = 72;
			mGrid.PrimaryView.Columns["Description"].Width = 226;
			mGrid.PrimaryView.Columns["Code"].Width = 96;
			mGrid.PrimaryView.Columns["UnitOfMeasureUID-D"].Width = 124;
			mGrid.PrimaryView.Columns["TakeOffQuantity"].Width = 131;
			mGrid.PrimaryView.Columns["UnitCost"].Width = 78;
			mGrid.PrimaryView.Columns["TotalCost"].Width = 91;

			mGrid.PrimaryView.Columns["UserTag1UID-D"].Width = 100;
			mGrid.PrimaryView.Columns["UserTag2UID-D"].Width = 100;
			mGrid.PrimaryView.Columns["UserTag3UID-D"].Width = 100;
			mGrid.PrimaryView.Columns["UserTag4UID-D"].Width = 100;
			mGrid.PrimaryView.Columns["UserTag5UID-D"].Width = 100;
			mGrid.PrimaryView.Columns["UserTag6UID-D"].Width = 100;
			mGrid.PrimaryView.Columns["UserTag7UID-D"].Width = 100;
			mGrid.PrimaryView.Columns["UserTag8UID-D"].Width = 100;
			mGrid.PrimaryView.Columns["UserTag9UID-D"].Width = 100;
			mGrid.PrimaryView.Columns["UserTag10UID-D"].Width = 100;
			mGrid.PrimaryView.Columns["UserTag11UID-D"].Width = 100;
			mGrid.PrimaryView.Columns["UserTag12UID-D"].Width = 100;
			mGrid.PrimaryView.Columns["UserTag13UID-D"].Width = 100;
			mGrid.PrimaryView.Columns["UserTag14UID-D"].Width = 100;
			mGrid.PrimaryView.Columns["UserTag15UID-D"].Width = 100;

			// The controller calls HandleGridCustomDisplayStyle to style each cell.
			mStyleController = new GridCellStyleController(mGrid, new object[] { CostItemFactory.GetFactory(), null });
			mStyleController.CustomDisplayStyle += HandleGridCustomDisplayStyle;

			mGrid.DoubleClick += HandleGridDoubleClick;
			mGrid.ViewLoaded += HandleViewLoaded;

			mGrid.EndInit();

			mCollapsibleGridController = new CollapsibleGridController(mGrid, null);
			base.ActionManager.AddActionConsumer(mCollapsibleGridController, mGrid.PrimaryView, null);
		}

		/// <summary>
		/// A static event holds a reference to its subscriber, so the handler is attached only
		/// while the form is visible. Each hide also saves the grid layout.
		/// </summary>
		protected override void OnVisibleChanged(EventArgs e)
		{
			if (Visible)
			{
				Utility.HideAllSelectionRegisters += HandleHideAllSelectionRegisters;
			}
			else
			{
				Utility.HideAllSelectionRegisters -= HandleHideAllSelectionRegisters;
				Utility.SaveGridLayout(null, "BidWizardCostItemSelection", mGrid);
			}

			base.OnVisibleChanged(e);
		}

		/// <summary>
		/// The cast requires every row to carry a non-null string WbsCode, because DBNull would
		/// throw. The row's level is derived from that code, and cells are never treated as
		/// read-only here.
		/// </summary>
		private DisplayStyle HandleGridCustomDisplayStyle(GridColumn column, object row)
		{
			DisplayStyle displayStyle = DisplayStyle.Normal;

			DataRowView view = (DataRowView)row;
			DataRow dr = view.Row;

			bool isReadOnly = false;

			string wbsCode = (string)dr["WbsCode"];
			int level = CostItem.GetLevel(wbsCode);

			displayStyle |= CostItem.GetDisplayStyle(displayStyle, column.FieldName, isReadOnly, wbsCode, level);

			return displayStyle;
		}

		private void HandleGridDoubleClick(object sender, EventArgs e)
		{
			// A double-click anywhere on the grid acts exactly like OK.
			HandleOkClick(this, null);
		}

		/// <summary>
		/// Reapplies factory captions after the grid raises ViewLoaded, overriding captions carried
		/// by the loaded view. Replace removes "-D" anywhere in the name, and fields unknown to the
		/// factory keep their current caption.
		/// </summary>
		private void HandleViewLoaded(GridViewEx gridView)
		{
			foreach (GridColumn column in gridView.Columns)
			{
				string itemField = column.FieldName.Replace("-D", string.Empty);
				ColumnInfo factoryColumn = CostItemFactory.GetFactory().GetColumnInfo(itemField);

				if (factoryColumn is not null)
				{
					column.Caption = factoryColumn.mCaption;
				}
			}
		}

		private void HandleHideAllSelectionRegisters(object sender, EventArgs e)
		{
			// Treated as a cancel: DialogResult becomes Cancel and subscribers get cancelled true.
			HandleCancelClick(sender, e);
		}

		private void HandleDataViewDisposed(object sender, EventArgs e)
		{
			// The data view gets disposed when the user switches to another job, while this window
			// is visible and active.  We need to hide the window in this case because we can't
			// function without the data view
			if (Visible)
			{
				Hide();
			}
		}

		/// <summary>
		/// selectedCostItemInfo is null when cancelled is true, and also on OK when no valid row
		/// was focused.
		/// </summary>
		public delegate void SelectionFinishedHandler(object sender,
		                                              BidWizardCostItemSubInfo selectedCostItemInfo,
		                                              bool cancelled);
	}
}
