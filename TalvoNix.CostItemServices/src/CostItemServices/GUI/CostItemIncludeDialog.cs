/*
 * Shows a job's cost items in a grid with an Include check box, lets the user choose which of a
 * given set to keep, and returns the checked ones through CostItems. The caller sets CostItems
 * before Init, because RefreshGrid reads mCostItems and mCostItemUids to pick the rows and their
 * first check state. RefreshGrid rebuilds mTable from the factory's report table on Init and on
 * each hierarchy toggle, keeping the user's checks by WBS code. A ColumnChanging handler on mTable
 * copies a changed check down to child rows. Only rows whose UID is in mCostItemUids can be
 * edited, are styled as editable or are returned.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using DevExpress.Data;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.UnitConversionServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.CostItemServices.GUI
{
	#region CostItemIncludeDialog

	public class CostItemIncludeDialog : CostItemIncludeForm, IRegisterDialog
	{
		private const string mTableName = "CostItemInclude";
		private Job mJob;
		private GridCellStyleController mStyleController;
		/// <summary>
		/// Kept in a field so the same delegate can be added to and removed from
		/// mTable.ColumnChanging; while it is null, SetColumnChangeHandlersEnabled does nothing.
		/// </summary>
		private DataColumnChangeEventHandler mColumnChangingHandler;
		private DataTable mTable;
		private DataTable mCurrencyTable;
		private ArrayList mCostItems;
		/// <summary>
		/// UIDs of the items passed in through CostItems; other rows, such as parents added by the
		/// hierarchy toggle, stay read-only and are never returned.
		/// </summary>
		private HashSet<Guid> mCostItemUids;
		/// <summary>
		/// Tracks whether the handler is attached to the current mTable, so it is never attached
		/// twice.
		/// </summary>
		private bool mColumnChangeHandlersEnabled;
		private bool mIncludeParents;
		/// <summary>
		/// Starts true, so the first press of the toggle button clears the checks.
		/// </summary>
		private bool mIncludeAll = true;


		public CostItemIncludeDialog()
		{
			btnToggleInclude.Click += btnToggleInclude_Click;
			btnToggleHierarchy.Click += this.btnToggleHierarchy_Click;
			this.gridCostItems.CheckEditor.EditValueChanged += this.CheckEditor_EditValueChanged;
		}

		public void Init(Job job, BusinessObjectFactory factory)
		{
			mJob = job;
			BusinessObjectFactory.ClearReportDataTables(mJob.Code);
			PopulateGridColumns();
			RefreshGrid();

			mStyleController = new GridCellStyleController(gridCostItems, new object[2]);
			mStyleController.CustomDisplayStyle += HandleCustomDisplayStyle;
			gridCostItems.PrimaryView.ShowingEditor += PrimaryView_ShowingEditor;
			gridCostItems.PrimaryView.OptionsView.NewItemRowPosition = NewItemRowPosition.None;

			// Set after RefreshGrid, so the first refresh leaves the handler detached; the next
			// call that enables handlers attaches it, such as PopulateGridColumns after a view
			// loads.
			mColumnChangingHandler = HandleCostItemColumnChanging;

			gridCostItems.PrimaryView.CustomColumnDisplayText += HandleCustomColumnDisplayText;
		}

		/// <summary>
		/// Blocks the in-cell editor unless the focused row belongs to the passed-in items; with no
		/// focused row the edit is cancelled too.
		/// </summary>
		private void PrimaryView_ShowingEditor(object sender, System.ComponentModel.CancelEventArgs e)
		{
			DataRow row = this.gridCostItems.PrimaryView.GetFocusedDataRow();
			if (row != null)
			{
				Guid uid = (Guid) row["UID"];
				if (mCostItemUids.Contains(uid))
				{
					return;
				}
			}
			e.Cancel = true;
		}

		private void HandleCustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs e)
		{
			if (e.Column.FieldName == "UnitCost" || e.Column.FieldName == "TotalCost")
			{
				if (e.Value is double)
				{
					GridView v = (GridView) sender;
					int rowHandle = v.GetRowHandle(e.ListSourceRowIndex);
					ICurrency cur = GetCurrencyFromRowHandle((GridViewEx) sender, rowHandle);
					if (cur != null)
					{
						// Unit cost shows three decimals and total cost two, in the row's own
						// currency; if no currency is found the grid's default text stays.
						DecimalPrecision precision = e.Column.FieldName == "UnitCost" ? DecimalPrecision.Three : DecimalPrecision.Two;
						e.DisplayText = DecimalPrecisionController.FormatValue(precision, FieldFormat.Currency, cur, e.Value);
					}
				}
			}
		}
		/// <summary>
		/// Reads the row's currency name from the display column and looks it up by Name in
		/// mCurrencyTable; returns null for an invalid row, an empty name or no match.
		/// </summary>
		private ICurrency GetCurrencyFromRowHandle(GridViewEx v, int rowHandle)
		{
			if (GridControlEx.IsValidRow(v, rowHandle))
			{
				DataRowView row = v.GetRow(rowHandle) as DataRowView;
				if (row != null)
				{
					string uid = (string) row["CurrencyUID-D"];
					if (!string.IsNullOrEmpty(uid))
					{
						DataRow[] rows = mCurrencyTable.Select(string.Format("Name = {0}", DataAccessManager.PrepForSql(uid)));
						if (rows.Length > 0)
						{
							return CurrencyUtils.CreateCurrencyInfo(rows[0]);
						}
					}
				}
			}
			return null;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// Subscribed before LoadLayout so that loading the saved view rebuilds the columns
			// through PopulateGridColumns.
			gridCostItems.ViewLoaded += HandleViewLoaded;

			LoadLayout();
		}
		private void LoadLayout()
		{
			ArrayList viewNames = Utility.GetViewNames(mTableName, gridCostItems);
			string viewToLoad = null;
			//// if we have the PreviousView, restore it
			if (viewNames.Contains(PreDefinedSpecialView.Instance.PreviousView))
				viewToLoad = PreDefinedSpecialView.Instance.PreviousView;
			else
				viewToLoad = PreDefinedSpecialView.Instance.DisplayStandardView;

			gridCostItems.SavedViewManager.Init(mTableName, gridCostItems, false, viewToLoad);
		}
		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			if (!Visible)
				Utility.SaveGridLayout(null, mTableName, gridCostItems);
		}

		private void RefreshGrid()
		{
			// Detaches the cascade handler from the old table first, so copying rows does not
			// cascade and the enabled flag is reset for the new table.
			SetColumnChangeHandlersEnabled(false);
			var savedWbsSelection = new Dictionary<string, bool>();
			// Remembers each visible row's check by WBS code so a rebuild keeps the user's
			// choices; rows hidden by a filter are not saved, and WBS codes must be unique among
			// visible rows because Add throws on a repeat.
			if (mTable != null)
			{
				int index = 0;
				int rowHandle;
				while ((rowHandle = gridCostItems.PrimaryView.GetVisibleRowHandle(index)) != GridControl.InvalidRowHandle)
				{
					var dataRow = gridCostItems.PrimaryView.GetDataRow(rowHandle); //handler to original dataRow
					var wbsCode = dataRow["WbsCode"] as string;
					if (!string.IsNullOrWhiteSpace(wbsCode))
					{
						savedWbsSelection.Add(wbsCode, true.Equals(dataRow["Include"]));
					}
					++index;
				}
			}
			if (mTable != null)
			{
				DataAccessManager.DisposeDataSource(mTable);
				mTable = null;
			}
			if (mCurrencyTable != null)
			{
				DataAccessManager.DisposeDataSource(mCurrencyTable);
				mCurrencyTable = null;
			}
			// Asks the factory only for the grid's fields plus UID and ParentUID, which the editor
			// check and the cascade need; the -D suffix of display columns is stripped to get the
			// stored field name.
			ArrayList viewColumnNames = new ArrayList();
			viewColumnNames.Add("UID");
			viewColumnNames.Add("ParentUID");
			foreach (GridColumn item in gridCostItems.PrimaryView.Columns)
				viewColumnNames.Add(item.FieldName.Replace("-D", ""));

			string[] cols =(string[])viewColumnNames.ToArray(typeof(string));
			DataTable data = CostItemFactory.GetFactory().GetReportDataTable(mJob.Code, null, null, cols);

			//create a new table by cloning the table.
			mTable = data.Clone();

			//Make a list of all the costItems
			HashSet<CostItem> included = new HashSet<CostItem>(mCostItems.OfType<CostItem>());
			//if we should include parents then add parent items to the list
			if (mIncludeParents)
			{
				//Each parent item is added to the list
				foreach (CostItem i in mCostItems)
				{
					// Walks up from each item and adds ancestors until it reaches the job item, a
					// disconnected root or the top. Example: item A under P under job item J adds
					// P but not J.
					CostItem parentCI = i.ParentCostItem;
					while (parentCI != null && parentCI.IsJobItem == false && parentCI.IsDisconnectedRoot == false)
					{
						included.Add(parentCI);
						parentCI = parentCI.ParentCostItem;
					}
				}

			}

			//Now should go through all the rows and for each, set it's check value based on whether or not it is in the list.
			foreach (CostItem i in included)
			{
				// Because && binds tighter than ||, a row is kept if it is utilization-dependent
				// while that option is on, or if it is a plain cost item other than the job item.
				if ((IncludeResourceUtilizationDependentCostItem && i is UtilizationDependentCostItemBase) ||
					i.CostItemType == (int)CostItem.CostItemTypes.CostItem && i.PredefinedID != (int)CostItem.PredefinedItemIds.Job)

				{
					//Copy rows from the data table that is returned from the database to the new table we are making.
					DataRow[] rows = data.Select(string.Format("UID = {0}", DataAccessManager.PrepForSql(i.UID)));
					if (rows.Length > 0)
					{
						DataRow row = rows[0];
						// The readable code is written into WbsCode and is also the key for the
						// saved check state.
						row["WbsCode"] = i.ReadableWbsCode;
						// Without saved state, Include reflects membership in the passed-in set,
						// so ancestors added by the toggle start unchecked.
						if (savedWbsSelection.ContainsKey(i.ReadableWbsCode))
							row["Include"] = savedWbsSelection[i.ReadableWbsCode];
						else
							row["Include"] = mCostItemUids.Contains(i.UID);
						// Rows are added in HashSet order; the grid's WbsCode sort decides the
						// order the user sees.
						mTable.Rows.Add(row.ItemArray);
					}
				}
			}
			DataView dview = new DataView(mTable);
			gridCostItems.SetDataSource(dview);


			// The currency table is reloaded on each refresh and read by GetCurrencyFromRowHandle
			// for display text.
			data = ((BusinessObjectFactory)CurrencyFactory.GetFactory()).GetReportDataTable(mJob.Code, null, null);
			mCurrencyTable = data.Copy();
			SetColumnChangeHandlersEnabled(true);

		}

		private void SetColumnChangeHandlersEnabled(bool enabled)
		{
			// Changes nothing when the state already matches or when no table or handler exists,
			// so calls can pair up without attaching twice.
			if (mTable != null && enabled != mColumnChangeHandlersEnabled && mColumnChangingHandler != null)
			{
				if ((mColumnChangeHandlersEnabled = enabled))
					mTable.ColumnChanging += mColumnChangingHandler;
				else
					mTable.ColumnChanging -= mColumnChangingHandler;
			}
		}

		private void PopulateGridColumns()
		{
			SetColumnChangeHandlersEnabled(false);
			GridColumn col = gridCostItems.AddColumn(gridCostItems.PrimaryView, "Include", UIContent.ColumnCaptionInclude, this.gridCostItems.CheckEditor, false);
			var wbsCol = AddColumn("WbsCode");
			var descCol = AddColumn("Description");
			// Include, WbsCode and Description stay pinned at the left while scrolling.
			col.Fixed = wbsCol.Fixed = descCol.Fixed = FixedStyle.Left;
			AddColumn("Code");
			GridColumn qtyCol = AddColumn("TakeOffQuantity");
			mDpController.AddGridColumn(qtyCol, DecimalPrecision.Quantity, FieldFormat.Number);
			AddColumn("UnitOfMeasureUID-D");
			AddColumn("UnitCost");
			AddColumn("TotalCost");
			AddColumn("CurrencyUID-D");
			AddColumn("CostSourceUID-D");

			// Adds display columns for user tags 1 to 25.
			for (int userTagNumber = 1; userTagNumber <= 25; userTagNumber++)
			{
				AddColumn(string.Format("UserTag{0}UID-D", userTagNumber));
			}
			AddColumn("QuoteGroupUID-D");
			AddColumn("HiddenSort").VisibleIndex = -1;
			// WbsCode is sorted ascending by default, with the hidden HiddenSort column registered
			// for it through EnableHiddenSortColumn.
			wbsCol.SortIndex = 0;
			wbsCol.SortOrder = ColumnSortOrder.Ascending;
			gridCostItems.PrimaryView.EnableHiddenSortColumn("HiddenSort", "WbsCode");
			gridCostItems.PrimaryView.RefreshColumnHeaderHeight();
			SetColumnChangeHandlersEnabled(true);
		}

		private GridColumn AddColumn(string columnName)
		{
			// Reuses a column that already exists, as after a saved view loads, and only updates
			// its caption and makes it read-only when the column info is human-readable; otherwise
			// it adds a new column captioned from the column info of the field without -D.
			GridColumn result = gridCostItems.PrimaryView.Columns[columnName];
			ColumnInfo cInfo = CostItemFactory.GetFactory().GetColumnInfo(columnName.Replace("-D", string.Empty));
			if (result == null)
				result = gridCostItems.AddColumn(gridCostItems.PrimaryView, columnName, cInfo.mCaption, -1, gridCostItems.TextEditor, true);
			else if (cInfo.IsHumanReadable)
			{
				result.Caption = cInfo.mCaption;
				result.OptionsColumn.AllowEdit = false;
			}
			return result;
		}

		private void HandleViewLoaded(GridViewEx gridView)
		{
			// A loaded saved view can change the column set, so the columns are added again;
			// AddColumn reuses existing ones.
			PopulateGridColumns();
		}

		private DisplayStyle HandleCustomDisplayStyle(GridColumn column, object row)
		{
			// Only Include cells of passed-in items are styled as editable, matching
			// PrimaryView_ShowingEditor.
			if (column?.FieldName == "Include" && row != null)
			{
				object oDataKeyValue = ((DataRowView) row)["UID"];
				if (mCostItemUids.Contains((Guid)oDataKeyValue))
					return DisplayStyle.Editable;
			}

			return DisplayStyle.Normal;
		}
		#region handle set Include fleg for all children when we set new value for parent's Include
		private void HandleCostItemColumnChanging(object sender, DataColumnChangeEventArgs e)
		{
			// ColumnChanging fires before the new value is stored, so the cascade uses
			// ProposedValue. The handler is detached during the cascade so child assignments don't
			// trigger it again, and finally reattaches it even if the cascade throws.
			if (e.Column.ColumnName == "Include")
			{
				try
				{
					SetColumnChangeHandlersEnabled(false);
					CascadeCheckStatus(e.Row, Convert.ToBoolean(e.ProposedValue));
				}
				finally
				{
					SetColumnChangeHandlersEnabled(true);
				}
			}
		}
		private void CascadeCheckStatus(DataRow parentRow, object includeObj)
		{
			// Uses includeObj when it is a bool, otherwise the parent's stored Include value.
			bool flag = includeObj == null || !(includeObj is bool) ? (bool)parentRow["Include"] : (bool)includeObj;
			// Children are matched by their ParentUID text and visited depth-first. Example:
			// unchecking A sets its child B to false, then B's children.
			foreach (DataRow row in mTable.Select(string.Format("ParentUID='{0}'", parentRow["UID"])))
			{
				row["Include"] = flag;
				CascadeCheckStatus(row, flag);
			}
		}
		#endregion

		#region handlers of all buttons

		private void CheckEditor_EditValueChanged(object sender, EventArgs e)
		{
			// Commits the check box at once, so ColumnChanging and the cascade run on click rather
			// than when the cell loses focus.
			gridCostItems.FocusedView.PostEditor();
		}

		private void btnToggleHierarchy_Click(object sender, EventArgs e)
		{
			mIncludeParents = !mIncludeParents;
			// The rebuild keeps the user's checks through the saved WBS state.
			RefreshGrid();
		}

		private void btnToggleInclude_Click(object sender, EventArgs e)
		{

			if (mTable != null)
			{
				//here we populate rows and iclude false or true depends on mIncludeAll
				bool newValue = !mIncludeAll;


				ArrayList rows = new ArrayList();
				int index = 0, rowHandle;
				// Only visible rows are changed, so rows hidden by a filter keep their checks.
				while ((rowHandle = gridCostItems.PrimaryView.GetVisibleRowHandle(index++)) != GridControl.InvalidRowHandle)
					rows.Add(gridCostItems.PrimaryView.GetDataRow(rowHandle));

				gridCostItems.BeginUpdate();
				// Each assignment fires the cascade handler, so descendants follow their parent;
				// BeginUpdate and EndUpdate hold back redraws until the loop ends.
				SetIncludeAll(newValue, rows);
				gridCostItems.EndUpdate();

				// Flipped so presses alternate: the first clears the checks, the second sets them.
				mIncludeAll = newValue;
			}
		}

		private void SetIncludeAll(bool include, ArrayList rows)
		{
			if (mTable != null)
			{
				foreach (DataRow row in rows)
				{
					Guid uid = (Guid)row["UID"];
					// Rows outside the passed-in set, such as ancestors shown by the hierarchy
					// toggle, are skipped.
					if (mCostItemUids.Contains(uid))
					{
						//here is where the check mark is set
						row["Include"] = include;
					}
				}
			}
		}

		#endregion

		public ArrayList CostItems  // we need this because the form may still be shown after OK is clicked
		{
			get
			{
				// Built from mTable on each read, so it reflects the current checks.
				return GetSelectedCostItems();
			}
			set
			{
				mCostItems = value;
				// Entries that are not CostItem are left out of the UID set.
				mCostItemUids = new HashSet<Guid>(from x in mCostItems.OfType<CostItem>()
				                                  select x.UID);
			}
		}

		public bool IncludeResourceUtilizationDependentCostItem { get; set; }

		private ArrayList GetSelectedCostItems()
		{
			ArrayList result = new ArrayList();
			//go through each row in the table
			foreach (DataRow row in mTable.Rows)
			{
				string uidStr = Convert.ToString(row["UID"]);
				// A row counts only when checked; its UID text is parsed back to a Guid and the
				// item is fetched from the factory for this job.
				if (Convert.ToBoolean(row["Include"]) && uidStr != null)
				{
					//compare UIDs
					Guid uid = new Guid(uidStr);
					// from the cost item factory
					CostItem item = CostItemFactory.GetFactory().GetCostItem(mJob, uid);
					// Items the factory does not return, and items that were not passed in, such
					// as ancestors, are left out.
					if (item != null && mCostItemUids.Contains(uid))
						result.Add(item);
				}
			}
			return result;
		}

		public override void HDDispose()
		{
			// Clears the job's report data tables, as Init does, and disposes both grid tables.
			BusinessObjectFactory.ClearReportDataTables(mJob.Code);
			DataAccessManager.DisposeDataSource(mTable);
			DataAccessManager.DisposeDataSource(mCurrencyTable);
			base.HDDispose();
		}
	}
	#endregion
}
