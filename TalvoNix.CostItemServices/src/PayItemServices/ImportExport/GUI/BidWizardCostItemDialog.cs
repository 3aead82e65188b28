/*
 * Lets the user pick, for each cost item of the destination job, a source cost item from some job,
 * and keeps those picks in the wizard options. RefreshData copies the destination items into a
 * local table, adds seven Source columns and fills them from the options' saved list; PrepareGrid
 * binds that table to the grid through a DataView. Edits to SourceJobCode or SourceWbsCode go
 * through a ColumnChanging handler, which clears the other source fields or copies them from a
 * cached per-job view. The handler detaches itself while it writes, so its own writes don't call
 * it again. StoreEntries writes the picks back to the options, OnClosed clears the cached report
 * tables and saves the grid layout, and HDDispose disposes the tables.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;

using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

using TalvoNix.CostItemServices;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.UserInterface;

namespace TalvoNix.PayItemServices.ImportExport.GUI
{
	public class BidWizardCostItemDialog : UserInterface.BidWizardCostItemForm
	{
		/// <summary>
		/// Destination cost items copied from the factory report table, plus the Source columns.
		/// RefreshData rebuilds it, and the grid and the collapsible controller use it through one
		/// DataView.
		/// </summary>
		private DataTable mCostItemTable;
		private GridCellStyleController mStyleController;
		/// <summary>
		/// Kept in a field so the same delegate can be attached and later removed; the flag below
		/// records whether it is attached, so it is never added or removed twice.
		/// </summary>
		private DataColumnChangeEventHandler mColumnChangingHandler;
		private bool mColumnChangeHandlersEnabled;
		private BidWizardCostItemSelectionDialog mCostItemSelectionDialog;
		/// <summary>
		/// UIDs of destination cost items that have employments, kept sorted with no duplicates, so
		/// HandleCostItemColumnChanging can use BinarySearch on it.
		/// </summary>
		private ArrayList mCostItemUidsWithEmployments = new ArrayList();
		private CollapsibleGridController mCollapsibleGridController;

		/// <summary>
		/// Cache of DataViews over each source job's cost items, keyed by job code.
		/// GetCostItemDataView fills it when first needed, and HDDispose disposes it.
		/// </summary>
		private Hashtable mCostItemViews = new Hashtable();


		public BidWizardCostItemDialog()
		{
			BidWizard.Instance.SetupJobLookUpEdit(lkupDefaultSourceJob, null, BidWizard.Instance.Options.SourceDefaultJobCodeCostItemSubs, false);
			lkupDefaultSourceJob.EditValueChanged += HandleJobEditValueChanged;

			PrepareCostItemSelectionDialog();
			PrepareGrid();

			// ViewLoaded is subscribed before the saved-view manager is initialised, so layouts
			// loaded from then on pass through HandleSavedViewLoaded.
			gridCostItems.ViewLoaded += HandleSavedViewLoaded;

			gridCostItems.SavedViewManager.Init("BidWizardCostItems", gridCostItems, false, null, true);
		}


		/// <summary>
		/// When the page is shown with a CostItem as the first optional parameter, its row is
		/// selected and the SourceJobCode column is focused if visible. Grid focus is posted with
		/// BeginInvoke, so it runs after the current show processing.
		/// </summary>
		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);

			if(Visible == true)
			{
				object[] optionalParameters = BidWizard.Instance.Options.OptionalParameters;

				if(optionalParameters != null && optionalParameters.Length > 0)
				{
					if(optionalParameters[0] is CostItem costItem)
					{
						DataRow row = mCostItemTable.Rows.Find(costItem.UID);

						if(row != null && gridCostItems.SelectRowByKey(gridCostItems.PrimaryView, row) == true)
						{
							GridColumn column = gridCostItems.PrimaryView.Columns["SourceJobCode"];

							if(column != null && column.VisibleIndex > -1)
							{
								gridCostItems.PrimaryView.FocusedColumn = column;
							}

							gridCostItems.BeginInvoke(new MethodInvoker(gridCostItems.Select));
						}
					}
				}
			}
		}


		private void PrepareCostItemSelectionDialog()
		{
			mCostItemSelectionDialog = new BidWizardCostItemSelectionDialog();

			mCostItemSelectionDialog.SelectionFinished += HandleCostItemSelectionFinished;
		}


		/// <summary>
		/// RefreshData must run first because it creates mCostItemTable. Inside it the handler is
		/// still null, so its enable and disable calls do nothing; the handler is first attached
		/// only once it has been assigned below.
		/// </summary>
		private void PrepareGrid()
		{
			gridCostItems.BeginUpdate();

			RefreshData();

			DataView view = new DataView(mCostItemTable);

			gridCostItems.SetDataSource(view);
			gridCostItems.FocusedCellChanged += gridCostItems_FocusedCellChanged;

			gridCostItems.PrimaryView.CustomDrawCell += HandleCustomDrawCell;
			gridCostItems.ProcessGridKey += gridCostItems_ProcessGridKey;

			// No new-item row: the grid only edits existing destination cost items.
			gridCostItems.PrimaryView.OptionsView.NewItemRowPosition = NewItemRowPosition.None;

			mColumnChangingHandler = HandleCostItemColumnChanging;
			SetColumnChangeHandlersEnabled(true);

			AddColumns();

			//set up styles
			object[] styleFactories = { CostItemFactory.GetFactory(), null };
			mStyleController = new GridCellStyleController(gridCostItems, styleFactories);
			mStyleController.CustomDisplayStyle += HandleGridCustomDisplayStyle;

			mCollapsibleGridController = new CollapsibleGridController(gridCostItems, view);
			ActionManager.AddActionConsumer(mCollapsibleGridController, gridCostItems.PrimaryView, null);

			gridCostItems.EndUpdate();
		}


		private void AddColumns()
		{
			// The job editor shares HandleJobEditValueChanged with the default-job lookup. The WBS
			// editor never opens its own popup (QueryPopUp cancels it); F4 and its button open the
			// selection dialog instead.
			RepositoryItemLookUpEdit jobLookUpEditor = gridCostItems.GetLookUpEdit();

			BidWizard.Instance.SetupJobLookUpEdit(jobLookUpEditor, null, null, false);
			jobLookUpEditor.EditValueChanged += HandleJobEditValueChanged;

			RepositoryItemLookUpEdit wbsLookUpEditor = gridCostItems.GetLookUpEdit();

			wbsLookUpEditor.KeyDown += HandleCostItemLookUpKeyDown;
			wbsLookUpEditor.ButtonClick += HandleCostItemLookUpButtonClick;
			wbsLookUpEditor.QueryPopUp += HandleCostItemLookUpQueryPopUp;
			wbsLookUpEditor.Enter += HandleCostItemLookUpEnter;

			wbsLookUpEditor.SearchMode = SearchMode.AutoComplete;
			// Value and display member are both WbsCode, so the cell stores the code string that
			// the column-changing handler looks up.
			wbsLookUpEditor.ValueMember = "WbsCode";
			wbsLookUpEditor.DisplayMember = "WbsCode";
			wbsLookUpEditor.NullText = "";

			ArrayList decimalPrecisionedColumns = new ArrayList();

			// Existing columns are removed first, so the layout built here is the only one in the
			// view.
			gridCostItems.PrimaryView.Columns.Clear();

			GridColumn wbsCodeColumn = AddColumn("WbsCode", true);
			wbsCodeColumn.Fixed = FixedStyle.Left;

			GridColumn descriptionColumn = AddColumn("Description", true);
			descriptionColumn.Fixed = FixedStyle.Left;

			AddColumn("Code", true);
			decimalPrecisionedColumns.Add(AddColumn("TakeOffQuantity", true));
			AddColumn("UnitOfMeasureUID-D", true);

			// SourceJobCode and SourceWbsCode are added as editable; the other source columns are
			// read-only because the column-changing handler fills them.
			gridCostItems.AddColumn(gridCostItems.PrimaryView, "SourceJobCode", UIContent.BidWizardCostItemsSourceJobColumn, -1, jobLookUpEditor, false);
			gridCostItems.AddColumn(gridCostItems.PrimaryView, "SourceWbsCode", UIContent.BidWizardCostItemsSourceWbsColumn, -1, wbsLookUpEditor, false);
			gridCostItems.AddColumn(gridCostItems.PrimaryView, "SourceDescription", UIContent.BidWizardCostItemsSourceDescriptionColumn, -1,
				gridCostItems.TextEditor, true);
			gridCostItems.AddColumn(gridCostItems.PrimaryView, "SourceCode", UIContent.BidWizardCostItemsSourceCodeColumn, -1,
				gridCostItems.TextEditor, true);
			decimalPrecisionedColumns.Add(gridCostItems.AddColumn(gridCostItems.PrimaryView, "SourceQuantity", UIContent.BidWizardCostItemsSourceQuantityColumn, -1,
				gridCostItems.TextEditor, true));
			gridCostItems.AddColumn(gridCostItems.PrimaryView, "SourceUnitOfMeasure", UIContent.BidWizardCostItemsSourceUnitOfMeasureColumn, -1,
				gridCostItems.TextEditor, true);

			// The grid sorts ascending on WbsCode using the HiddenSort field; the per-job views in
			// GetCostItemDataView sort on the same field name.
			wbsCodeColumn.SortIndex = 0;
			wbsCodeColumn.SortOrder = ColumnSortOrder.Ascending;
			gridCostItems.PrimaryView.EnableHiddenSortColumn("HiddenSort", "WbsCode");

			foreach(GridColumn column in decimalPrecisionedColumns)
			{
				mDpController.AddGridColumn(column, DecimalPrecision.Quantity);
			}

			gridCostItems.PrimaryView.RefreshColumnHeaderHeight();
		}


		/// <summary>
		/// The caption is looked up under the name without "-D", while the column stays bound to
		/// the full name; e.g. "UnitOfMeasureUID-D" takes the caption of "UnitOfMeasureUID".
		/// </summary>
		private GridColumn AddColumn(string columnName, bool readOnly)
		{
			ColumnInfo info = CostItemFactory.GetFactory().GetColumnInfo(columnName.Replace("-D", string.Empty));

			return gridCostItems.AddColumn(gridCostItems.PrimaryView, columnName, info.mCaption, -1, gridCostItems.TextEditor, readOnly);
		}


		/// <summary>
		/// Detaching the handler first keeps the row copies and the new columns from setting off
		/// source resets or prompts.
		/// </summary>
		private void RefreshData()
		{
			SetColumnChangeHandlersEnabled(false);

			if(mCostItemTable != null)
			{
				mCostItemTable.Rows.Clear();
				mCostItemTable.Dispose();
			}

			//we need to know which items have employments....
			DataTable employments = EmploymentFactory.GetFactory().GetReportDataTable(BidWizard.Instance.Options.DestinationJobCode, null, null,
				new string[]{"UID", "CostItemUID"});

			// Each CostItemUID is placed at its sorted position. BinarySearch returns the
			// complement of the insertion point when the key is absent: for [A, C] and key B it
			// returns -2, and ~(-2) = 1 puts B between them. A key found again returns an index of
			// 0 or more and is skipped, so duplicates never enter.
			mCostItemUidsWithEmployments.Clear();

			foreach(DataRow employment in employments.Rows)
			{
				Guid key = (Guid)employment["CostItemUID"];
				int indexOf = mCostItemUidsWithEmployments.BinarySearch(key);

				if(indexOf < 0)
				{
					mCostItemUidsWithEmployments.Insert(~indexOf, key);
				}
			}
			
			// Only non-predefined items with an empty DistributionSourceCostItemUID are shown as
			// destinations.
			string filter = $"PredefinedID=0 AND DistributionSourceCostItemUID={DataAccessManager.PrepForSql(Guid.Empty)}"; 
			DataTable factoryTable = CostItemFactory.GetFactory().GetReportDataTable(BidWizard.Instance.Options.DestinationJobCode, null, filter);
			// Clone copies only the schema, and rows are added from ItemArray, so the Source
			// columns below are added to the local copy alone and start as DBNull.
			mCostItemTable = factoryTable.Clone();

			foreach(DataRow row in factoryTable.Rows)
			{
				mCostItemTable.Rows.Add(row.ItemArray);
			}

			mCostItemTable.Columns.Add("SourceJobCode", typeof(string));
			mCostItemTable.Columns.Add("SourceWbsCode", typeof(string));
			mCostItemTable.Columns.Add("SourceDescription", typeof(string));
			mCostItemTable.Columns.Add("SourceCode", typeof(string));
			mCostItemTable.Columns.Add("SourceUID", typeof(Guid));
			mCostItemTable.Columns.Add("SourceQuantity", typeof(double));
			mCostItemTable.Columns.Add("SourceUnitOfMeasure", typeof(string));

			SetSourceItemsFromOptions();

			SetColumnChangeHandlersEnabled(true);
		}


		/// <summary>
		/// CostItemsToSub is searched by UID with BinarySearch, so it must be sorted in an order
		/// that matches UID comparison; StoreEntries sorts it before saving. RefreshData calls this
		/// while the handler is detached, so these writes neither reset fields nor prompt.
		/// </summary>
		private void SetSourceItemsFromOptions()
		{
			if(BidWizard.Instance.Options.CostItemsToSub != null)
			{
				foreach(DataRow costItem in mCostItemTable.Rows)
				{
					int indexOf = BidWizard.Instance.Options.CostItemsToSub.BinarySearch(costItem["UID"]);

					if(indexOf > -1)
					{
						BidWizardCostItemSubInfo subInfo = (BidWizardCostItemSubInfo)BidWizard.Instance.Options.CostItemsToSub[indexOf];

						costItem["SourceJobCode"] = subInfo.SourceJobCode;
						costItem["SourceWbsCode"] = subInfo.SourceWbsCode;
						costItem["SourceDescription"] = subInfo.SourceDescription;
						costItem["SourceUID"] = subInfo.SourceUID;
						costItem["SourceQuantity"] = subInfo.SourceQuantity;
						costItem["SourceUnitOfMeasure"] = subInfo.SourceUnitOfMeasure;
						costItem["SourceCode"] = subInfo.SourceCode;
					}
				}
			}
		}


		/// <summary>
		/// The assignment inside the condition both stores the new state and picks between
		/// attaching and detaching.
		/// </summary>
		private void SetColumnChangeHandlersEnabled(bool enabled)
		{
			if(enabled != mColumnChangeHandlersEnabled && mColumnChangingHandler != null)
			{
				if((mColumnChangeHandlersEnabled = enabled) == true)
				{
					mCostItemTable.ColumnChanging += mColumnChangingHandler;
				}
				else
				{
					mCostItemTable.ColumnChanging -= mColumnChangingHandler;
				}
			}
		}
		
		/// <summary>
		/// Runs before a new value is committed. A new job, or a cleared WBS code, empties every
		/// other source field; the new job value itself is applied after this returns.
		/// </summary>
		private void HandleCostItemColumnChanging(object sender, DataColumnChangeEventArgs e)
		{
			//we need to keep the source fields up-to-date
			if(e.Column.ColumnName == "SourceWbsCode" || e.Column.ColumnName == "SourceJobCode")
			{
				SetColumnChangeHandlersEnabled(false);

				if(e.Column.ColumnName == "SourceJobCode" || e.ProposedValue == null || Convert.IsDBNull(e.ProposedValue) == true)
				{
					//reset everything
					e.Row["SourceWbsCode"] = Convert.DBNull;
					e.Row["SourceDescription"] = Convert.DBNull;
					e.Row["SourceUID"] = Convert.DBNull;
					e.Row["SourceQuantity"] = Convert.DBNull;
					e.Row["SourceUnitOfMeasure"] = Convert.DBNull;
					e.Row["SourceCode"] = Convert.DBNull;
				}
				else if(e.Column.ColumnName == "SourceWbsCode")
				{
					bool refuseChange = false;
					string jobCode = GetSourceJobCode(e.Row, -1);
					DataView view = GetCostItemDataView(jobCode);

					//this works BTW...you can search with a SELECT statement...didn't know that could be done
					DataRow source = view.Table.Select("WbsCode='" + e.ProposedValue.ToString().Replace("'", "''") + "'")[0];

					// The change is refused if the source is the same item in the destination job.
					// It is also refused if the destination item has employments and the user
					// declines the make-branch prompt.
					if(Equals(source["UID"], e.Row["UID"]) == true && string.Equals(jobCode, BidWizard.Instance.Options.DestinationJobCode) == true)
					{
						ErrorHandler.Instance.ShowError(UIContent.BidWizardErrorSourceCostItemEqualsDestination);

						refuseChange = true;
					}
					else if(mCostItemUidsWithEmployments.BinarySearch(e.Row["UID"]) > -1
						&& BusinessObjectManager.Instance.GetConfirmationFromUser("BidWizard" + CostItem.MakeBranchResponseCode,
						string.Format(UIContent.BidWizardPromptMakeBranch, e.Row["WbsCode"])) == false)
					{
						refuseChange = true;
					}

					if(refuseChange == true)
					{
						// Putting the current value back as the proposed value leaves the cell
						// unchanged.
						e.ProposedValue = e.Row[e.Column, DataRowVersion.Current]; //Restore to original value
					}
					else
					{
						// The job is written explicitly because the code may have been resolved
						// through the default job, so the row records which job it came from.
						e.Row["SourceJobCode"] = jobCode;
						e.Row["SourceDescription"] = DataAccessManager.GetSafeDbString(source["Description"]);
						e.Row["SourceUID"] = DataAccessManager.GetSafeDbGuid(source["UID"]);
						e.Row["SourceQuantity"] = DataAccessManager.GetSafeDbDouble(source["TakeOffQuantity"]);
						e.Row["SourceUnitOfMeasure"] = DataAccessManager.GetSafeDbString(source["UnitOfMeasureUID-D"]);
						e.Row["SourceCode"] = DataAccessManager.GetSafeDbString(source["Code"]);
					}
				}

				SetColumnChangeHandlersEnabled(true);
			}
		}

		/// <summary>
		/// The WBS column is read-only on rows where neither the row nor the default lookup gives a
		/// source job.
		/// </summary>
		private void gridCostItems_FocusedCellChanged(GridControlEx sender, GridViewEx focusedView, GridColumn focusedColumn)
		{
			//we only allow the user to edit the SourceWbsCode column if 
			//there is a Source Job selected
			if(focusedColumn != null && focusedColumn.FieldName == "SourceWbsCode")
			{
				bool readOnly = GetSourceJobCode(null, gridCostItems.PrimaryView.FocusedRowHandle) == null;
				
				GridControlEx.SetColumnReadOnly(focusedColumn, readOnly);
			}
		}


		/// <summary>
		/// Raised by both the default-job lookup and the grid's job editor. After a valid value,
		/// the read-only state of the focused WBS cell is worked out again, since the source job
		/// may have changed.
		/// </summary>
		private void HandleJobEditValueChanged(object sender, EventArgs e)
		{
			if(BidWizard.Instance.VerifyJobLookUpEditValue((LookUpEdit)sender) == true)
			{
				gridCostItems.Refresh();
				gridCostItems_FocusedCellChanged(gridCostItems, gridCostItems.PrimaryView, gridCostItems.PrimaryView.FocusedColumn);
			}
		}


		/// <summary>
		/// Returns the row's own SourceJobCode, else the default lookup's value, else null. When no
		/// row is passed and the handle is 0 or more, the row is taken from the grid; passing -1
		/// skips that.
		/// </summary>
		private string GetSourceJobCode(DataRow row, int handleIfNoRow)
		{
			string jobCode = null;
			
			if(row == null && handleIfNoRow > -1)
			{
				DataRowView drView = (DataRowView)gridCostItems.PrimaryView.GetRow(handleIfNoRow);

				if(drView != null)
				{
					row = drView.Row;
				}
			}

			if(row != null && Convert.IsDBNull(row["SourceJobCode"]) == false)
			{
				jobCode = (string)row["SourceJobCode"];
			}
			else if(Convert.IsDBNull(lkupDefaultSourceJob.EditValue) == false)
			{
				jobCode = (string)lkupDefaultSourceJob.EditValue;
			}

			return jobCode;
		}


		/// <summary>
		/// Delete or Back on a lookup cell with no open editor opens the editor with that key, so
		/// the editor's KeyDown handler can clear the value.
		/// </summary>
		private void gridCostItems_ProcessGridKey(object sender, KeyEventArgs e)
		{
			GridViewEx gridView = gridCostItems.PrimaryView;

			//if we process the need to doubleclick on lookup columns and press the delete or back key
			if(gridView.FocusedColumn != null && gridView.FocusedColumn.ColumnEdit is RepositoryItemLookUpEdit
				&& gridView.ActiveEditor == null)
			{
				if(e.KeyCode == Keys.Delete || e.KeyCode == Keys.Back)
				{
					gridView.ShowEditorByKey(e);
				}
			}
		}


		/// <summary>
		/// Setting null reaches the column-changing handler as a cleared code, which empties the
		/// source fields. The event arguments are null when F4 calls the button handler.
		/// </summary>
		private void HandleCostItemLookUpKeyDown(object sender, KeyEventArgs e)
		{
			if(e.KeyCode == Keys.F4)
			{
				HandleCostItemLookUpButtonClick(sender, null);
			}
			else if(e.KeyCode == Keys.Delete || e.KeyCode == Keys.Back)
			{
				((LookUpEdit)sender).EditValue = null;
			}
		}


		/// <summary>
		/// Opens the selection dialog with the focused row, its resolved job and that job's cached
		/// view.
		/// </summary>
		private void HandleCostItemLookUpButtonClick(object sender, ButtonPressedEventArgs e)
		{
			DataRow row = ((DataRowView)gridCostItems.PrimaryView.GetRow(gridCostItems.PrimaryView.FocusedRowHandle)).Row;
			string jobCode = GetSourceJobCode(null, gridCostItems.PrimaryView.FocusedRowHandle);

			mCostItemSelectionDialog.ShowView(jobCode, row, GetCostItemDataView(jobCode));
		}


		/// <summary>
		/// The job is written first, which through the column-changing handler clears the old
		/// source fields. The WBS code, written only when a job was set, then copies the chosen
		/// item's fields.
		/// </summary>
		private void HandleCostItemSelectionFinished(object sender, BidWizardCostItemSubInfo info, bool cancelled)
		{
			if(info != null && cancelled == false)
			{
				DataRow sourceRow = mCostItemSelectionDialog.SourceRow; // Contents are destination

				sourceRow["SourceJobCode"] = info.SourceJobCode;

				if(Convert.IsDBNull(sourceRow["SourceJobCode"]) == false)
				{
					sourceRow["SourceWbsCode"] = info.SourceWbsCode;
				}

				gridCostItems.PrimaryView.InvalidateRows();
				gridCostItems.PrimaryView.RefreshEditor(true);
			}
		}

		private void HandleCostItemLookUpQueryPopUp(object sender, CancelEventArgs e)
		{
			// The popup is always suppressed, leaving selection to the dialog and to
			// auto-complete.
			e.Cancel = true;
		}


		/// <summary>
		/// On entry the editor's data source becomes the focused row's job view, so auto-complete
		/// offers that job's codes.
		/// </summary>
		private void HandleCostItemLookUpEnter(object sender, EventArgs e)
		{
			string jobCode = GetSourceJobCode(null, gridCostItems.PrimaryView.FocusedRowHandle);

			((LookUpEdit)sender).Properties.DataSource = GetCostItemDataView(jobCode);
		}


		/// <summary>
		/// Returns null when no job is known. On a cache miss, the factory's report tables for the
		/// job are cleared before reading, and the view is kept and reused for every row with that
		/// job. Only PredefinedID is filtered here, unlike the destination filter.
		/// </summary>
		private DataView GetCostItemDataView(string jobCode)
		{
			DataView view = null;

			if(jobCode != null)
			{
				view = (DataView)mCostItemViews[jobCode];

				if(view == null)
				{
					BusinessObjectFactory.ClearReportDataTables(jobCode);

					view = new DataView(CostItemFactory.GetFactory().GetReportDataTable(jobCode, null, "PredefinedID = 0"), null, 
						"HiddenSort", DataViewRowState.CurrentRows);

					mCostItemViews.Add(jobCode, view);
				}
			}

			return view;
		}


		/// <summary>
		/// Draws the stored code string directly as the cell text.
		/// </summary>
		private void HandleCustomDrawCell(object sender, RowCellCustomDrawEventArgs e)
		{
			//this displays the SourceWbsCode column's display text properly
			if(e.Column.FieldName == "SourceWbsCode"
				&& Convert.IsDBNull(e.CellValue) == false)
			{
				e.DisplayText = (string)e.CellValue;
			}
		}


		/// <summary>
		/// Starts from Editable and ORs in the cost item's own style from its predefined flag, WBS
		/// code and level. Editable is then removed for SourceJobCode always, and for SourceWbsCode
		/// when a job is resolved for the row.
		/// </summary>
		private DisplayStyle HandleGridCustomDisplayStyle(GridColumn column, object row)
		{
			DisplayStyle ds = DisplayStyle.Editable;
			DataRow dataRow = ((DataRowView)row).Row;

			bool projectCostItem = (int)dataRow["PredefinedID"] > 0;
			string wbsCode = (string)dataRow["WbsCode"];
			int level = CostItem.GetLevel(wbsCode);

			ds |= CostItem.GetDisplayStyle(ds, column.FieldName, projectCostItem, wbsCode, level);
			if(column.FieldName == "SourceJobCode" || (column.FieldName == "SourceWbsCode" && 
				GetSourceJobCode(dataRow, -1) != null))
			{
				ds &= ~DisplayStyle.Editable;
			}

			return ds;
		}


		/// <summary>
		/// The existing list object is cleared and reused when present. Only rows with a SourceUID
		/// are kept, and the list is sorted so SetSourceItemsFromOptions can use BinarySearch on
		/// it.
		/// </summary>
		public override void StoreEntries()
		{
			ArrayList costItems = BidWizard.Instance.Options.CostItemsToSub;

			//recreate the options list
			if(costItems == null)
			{
				costItems = BidWizard.Instance.Options.CostItemsToSub = new ArrayList();
			}

			costItems.Clear();

			foreach(DataRow row in mCostItemTable.Rows)
			{
				if(Convert.IsDBNull(row["SourceUID"]) == false)
				{
					costItems.Add(new BidWizardCostItemSubInfo(row));
				}
			}

			costItems.Sort();

			BidWizard.Instance.Options.SourceDefaultJobCodeCostItemSubs = lkupDefaultSourceJob.EditValue as string;
		}


		/// <summary>
		/// Clears the report tables for every cached source job and for the destination job. The
		/// layout is saved under the same name the saved-view manager was started with.
		/// </summary>
		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);

			foreach(string jobCode in mCostItemViews.Keys)
			{
				BusinessObjectFactory.ClearReportDataTables(jobCode);
			}

			BusinessObjectFactory.ClearReportDataTables(BidWizard.Instance.Options.DestinationJobCode);

			Utility.SaveGridLayout(null, "BidWizardCostItems", gridCostItems);
		}


		/// <summary>
		/// Each cached view is disposed before its table, then the local table and the selection
		/// dialog, and the base class last.
		/// </summary>
		public override void HDDispose()
		{
			foreach(DataView view in mCostItemViews.Values)
			{
				DataTable table = view.Table;

				view.Dispose();

				table.Rows.Clear();
				table.Dispose();
			}

			mCostItemTable.Rows.Clear();
			mCostItemTable.Dispose();

			mCostItemSelectionDialog?.Dispose();

			base.HDDispose();
		}

		/// <summary>
		/// Stops edits to SourceQuantity in a loaded layout. Captions are then reset from the
		/// factory (names without "-D") and from UIContent, so a saved layout doesn't bring its own
		/// captions back.
		/// </summary>
		private void HandleSavedViewLoaded(GridViewEx gridView)
		{
			GridColumn column = gridView.Columns.ColumnByFieldName("SourceQuantity");

			if(column != null && column.ReadOnly == false)
			{
				column.OptionsColumn.AllowEdit = false; // We can't decide whether this is read only or not at application launch, so make it true after user saved view
			}

			foreach(GridColumn gridColumn in gridView.Columns)
			{
				string name = gridColumn.FieldName.Replace("-D", "");
				ColumnInfo columnInfo = CostItemFactory.GetFactory().GetColumnInfo(name);

				if(columnInfo != null && columnInfo.IsHumanReadable == true)
				{
					gridColumn.Caption = columnInfo.mCaption;
				}
			}

			gridCostItems.PrimaryView.Columns["SourceJobCode"].Caption = UIContent.BidWizardCostItemsSourceJobColumn;
			gridCostItems.PrimaryView.Columns["SourceWbsCode"].Caption = UIContent.BidWizardCostItemsSourceWbsColumn;
			gridCostItems.PrimaryView.Columns["SourceDescription"].Caption = UIContent.BidWizardCostItemsSourceDescriptionColumn;
			gridCostItems.PrimaryView.Columns["SourceCode"].Caption = UIContent.BidWizardCostItemsSourceCodeColumn;
			gridCostItems.PrimaryView.Columns["SourceQuantity"].Caption = UIContent.BidWizardCostItemsSourceQuantityColumn;
			gridCostItems.PrimaryView.Columns["SourceUnitOfMeasure"].Caption = UIContent.BidWizardCostItemsSourceUnitOfMeasureColumn;
		}
	}
}
