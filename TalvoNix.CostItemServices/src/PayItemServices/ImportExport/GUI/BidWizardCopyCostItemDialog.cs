/*
 * Runs a bid wizard page where the user picks a source job and ticks an Include box on that job's
 * cost items; the ticked rows become the wizard's import lists. Choosing a job reloads a copied
 * cost item table and a copied currency table, rebuilds the grid columns and clears every box.
 * Changing a row's Include value pushes the same value down to all of its descendants through a
 * ColumnChanging handler. The handler is detached whenever code writes Include itself, so the
 * cascade's own writes don't start it again. On Next the selection is checked against the
 * destination job for overwrites, and StoreEntries builds sorted cost item and pay item lists and
 * stores them in the wizard options.
 */
namespace TalvoNix.PayItemServices.ImportExport.GUI {
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Data;
    using System.Data.SqlClient;
    using System.Drawing.Design;
    using System.Text;
    using System.Windows.Forms;
    using DevExpress.Data;
    using DevExpress.XtraEditors;
    using DevExpress.XtraEditors.Repository;
    using DevExpress.XtraGrid;
    using DevExpress.XtraGrid.Columns;
    using DevExpress.XtraGrid.Views.Base;
    using DevExpress.XtraGrid.Views.Grid;
    using TalvoNix.CostItemServices;
    using TalvoNix.DataAccess;
    using TalvoNix.JobServices;
    using TalvoNix.JobServices.GUI;
    using TalvoNix.SecurityServices;
    using TalvoNix.UnitConversionServices;
    using TalvoNix.UserInterface;
    using TalvoNix.UtilityServices.Configuration;

    public class BidWizardCopyCostItemDialog : BidWizardCopyCostItemForm {

        /// <summary>
        /// Copy of the source job's cost item report table with an added Include column; the grid
        /// binds to a DataView over it. It is null when no source job is chosen.
        /// </summary>
        DataTable mCostItemTable;
        /// <summary>
        /// Copy of the source job's currency report table. Cost cells are formatted by looking up a
        /// row's currency here by Name.
        /// </summary>
        DataTable mCurrencyTable;

        GridCellStyleController mStyleController;
        /// <summary>
        /// The delegate is created once in PrepareGrid. mColumnChangeHandlersEnabled records
        /// whether it is currently attached to mCostItemTable.ColumnChanging, so it is never
        /// attached or detached twice.
        /// </summary>
        DataColumnChangeEventHandler mColumnChangingHandler;
        bool mColumnChangeHandlersEnabled;

        /// <summary>
        /// Job whose cost items are listed. If it is null or empty, the grid gets no data source.
        /// </summary>
        string mSourceJobCode;

        CollapsibleGridController mCollapsibleGridController;

        /// <summary>
        /// Order matters: the job code is read from the options before the grid is filled, and
        /// PrepareGrid builds the columns before the saved view manager starts.
        /// SetIncludeAll(false) runs last so every loaded row starts unchecked instead of DBNull.
        /// </summary>
        public BidWizardCopyCostItemDialog() {
            mSourceJobCode = BidWizard.Instance.Options.SourceJobCodeCostItems;
            BidWizard.Instance.SetupJobLookUpEdit(lkupSourceJob, null, mSourceJobCode, false);
            lkupSourceJob.EditValueChanged += new EventHandler(HandleJobEditValueChanged);

            btnToggle.Click += new EventHandler(btnToggle_Click);
            gridCostItems.CheckEditor.EditValueChanged += new EventHandler(CheckEditor_EditValueChanged);

            mCollapsibleGridController = new CollapsibleGridController(gridCostItems, null);
            ActionManager.AddActionConsumer(mCollapsibleGridController, gridCostItems.PrimaryView, null);

            PrepareGrid();
            gridCostItems.SavedViewManager.Init("BidWizardCostItems", gridCostItems, false, null, true);
            SetIncludeAll(false);
        }

        /// <summary>
        /// Reloads the data and columns while the change handler is detached. The style controller,
        /// the handler delegate and the event subscriptions are created only on the first call,
        /// while mStyleController is still null, so later job changes don't subscribe twice.
        /// </summary>
        void PrepareGrid() {
            SetColumnChangeHandlersEnabled(false);
            gridCostItems.BeginUpdate();

            RefreshData();
            AddColumns(false);
            if (mStyleController == null) {
                mStyleController = new GridCellStyleController(gridCostItems, CostItemFactory.GetFactory(), null);

                mColumnChangingHandler = new DataColumnChangeEventHandler(HandleCostItemColumnChanging);
                gridCostItems.ViewLoaded += new GridControlEx.ViewLoadedHandler(HandleSavedViewLoaded);

                gridCostItems.PrimaryView.CustomColumnDisplayText += new CustomColumnDisplayTextEventHandler(HandleCustomColumnDisplayText);
                mStyleController.CustomDisplayStyle += new GridCellStyleController.CustomDisplayStyleHandler(HandleGridCustomDisplayStyle);

                gridCostItems.PrimaryView.OptionsView.NewItemRowPosition = NewItemRowPosition.None;
            }

            gridCostItems.EndUpdate();

            if (mCostItemTable != null && gridCostItems.PrimaryView.DataSource != null) {
                ((DataView) gridCostItems.PrimaryView.DataSource).RowFilter = string.Format("IsVisible=true");
            }
            // On the first call the handler delegate exists only from this point, so this call
            // attaches it to the new table. On later calls RefreshData has already reattached it
            // and this call does nothing.
            SetColumnChangeHandlersEnabled(true);
        }

        /// <summary>
        /// Changes only the displayed text; cell values stay as they are. Example: a WbsCode of
        /// "0012" shows blank and "1.2" shows as is. A UnitCost or TotalCost double is formatted
        /// with its row's currency; if no currency is found, the default text stays.
        /// </summary>
        void HandleCustomColumnDisplayText(object sender, DevExpress.XtraGrid.Views.Base.CustomColumnDisplayTextEventArgs e) {
            if (e.Column.FieldName == "WbsCode") {
                if (e.Value != null && !Convert.IsDBNull(e.Value)) {
                    String s = (String) e.Value;
                    e.DisplayText = s.StartsWith("0") ? "" : s; // Hide all fake wbs codes
                }
            } else if (e.Column.FieldName == "UnitCost" || e.Column.FieldName == "TotalCost") {
                if (e.Value is double) {
                    // The event gives a data source index, so it is turned into a row handle
                    // before the row can be read.
                    int handle = ((GridViewEx) sender).GetRowHandle(e.ListSourceRowIndex);
                    ICurrency currency = GetCurrencyFromRowHandle((GridViewEx) sender, handle);
                    if (currency != null) {
                        DecimalPrecision decimalPrecision = e.Column.FieldName == "UnitCost" ? UserInterface.DecimalPrecision.CostSummary : UserInterface.DecimalPrecision.CostSummary;
                        e.DisplayText = DecimalPrecisionController.FormatValue(decimalPrecision, FieldFormat.Currency, currency, e.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for an invalid handle, a row that is not a DataRowView, an empty currency
        /// name, or a name with no match. The row's CurrencyUID-D text is escaped with PrepForSql
        /// and matched against the Name column of mCurrencyTable.
        /// </summary>
        ICurrency GetCurrencyFromRowHandle(GridViewEx v, int rowHandle) {
            if (GridControlEx.IsValidRow(v, rowHandle)) {
                DataRowView row = v.GetRow(rowHandle) as DataRowView;
                if (row != null) {
                    String uid = (String) row["CurrencyUID-D"];
                    if (!String.IsNullOrEmpty(uid)) {
                        DataRow[] rows = mCurrencyTable.Select(string.Format("Name = {0}", DataAccessManager.PrepForSql(uid)));
                        if (rows.Length > 0) {
                            return CurrencyUtils.CreateCurrencyInfo(rows[0]);
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// With rebuild false, all columns are cleared and created again: Include, WbsCode and
        /// Description are pinned left, and WbsCode becomes the ascending sort. With rebuild true,
        /// columns the loaded view already has are reused, and pinning and sorting are left as the
        /// view set them.
        /// </summary>
        void AddColumns(bool rebuild) {
            if (!rebuild) {
                ((CollectionBase) gridCostItems.PrimaryView.Columns).Clear();
            }

            GridColumn includeColumn = gridCostItems.AddColumn(gridCostItems.PrimaryView, "Include", UIContent.BidWizardCopyCostItemDialogIncludeColumnCaption, gridCostItems.CheckEditor, false);
            GridColumn wbsCodeColumn = AddColumn("WbsCode");
            GridColumn descriptionColumn = AddColumn("Description");
            if (!rebuild) {
                includeColumn.Fixed = FixedStyle.Left;
                wbsCodeColumn.Fixed = FixedStyle.Left;
                descriptionColumn.Fixed = FixedStyle.Left;
            }

            AddColumn("Code");
            GridColumn tkoffQuantityColumn = AddColumn("TakeOffQuantity");
            mDpController.AddGridColumn(tkoffQuantityColumn, DecimalPrecision.Quantity, FieldFormat.Number);

            AddColumn("UnitOfMeasureUID-D");
            AddColumn("UnitCost");
            AddColumn("TotalCost");
            AddColumn("CurrencyUID-D");
            AddColumn("DefaultAccountUID-D");
            AddColumn("CostSourceUID-D");
            AddColumn("QuantityDriverUID-D");

            // The 25 user tag columns, UserTag1UID-D through UserTag25UID-D, then the 15 user
            // defined columns.
            for (int i = 1; i <= 25; ++i) {
                AddColumn(String.Format("UserTag{0}UID-D", i));
            }

            for (int i = 1; i <= 15; ++i) {
                AddColumn(String.Format("UserDefined{0}", i));
            }

            AddColumn("QuoteGroupUID-D");

            if (!rebuild) {
                wbsCodeColumn.SortIndex = 0;
                wbsCodeColumn.SortOrder = ColumnSortOrder.Ascending;
                gridCostItems.PrimaryView.EnableHiddenSortColumn("HiddenSort", "WbsCode");
            }

            // The user defined columns get a width of 90 on both fresh builds and rebuilds.
            for (int i = 1; i <= 15; ++i) {
                gridCostItems.PrimaryView.Columns[String.Format("UserDefined{0}", i)].Width = 90;
            }
            gridCostItems.PrimaryView.RefreshColumnHeaderHeight();
        }

        /// <summary>
        /// Column info is looked up by the name without "-D"; for example, "CurrencyUID-D" uses the
        /// info for "CurrencyUID". A missing column is added with the info caption and the text
        /// editor. An existing column gets its caption refreshed and editing turned off only when
        /// the info marks it human readable.
        /// </summary>
        GridColumn AddColumn(String columnName) {
            GridColumn column = gridCostItems.PrimaryView.Columns[columnName];
            ColumnInfo info = CostItemFactory.GetFactory().GetColumnInfo(columnName.Replace("-D", string.Empty));
            if (column == null) {
                column = gridCostItems.AddColumn(gridCostItems.PrimaryView, columnName, info.mCaption, -1, gridCostItems.TextEditor, true);
            } else if (info.IsHumanReadable) {
                column.Caption = info.mCaption;
                column.OptionsColumn.AllowEdit = false;
            }
            return column;
        }

        /// <summary>
        /// Detaches the handler and disposes the old tables. For a non-empty job code it then binds
        /// a DataView over a copy of the job's cost items that match PredefinedID = 0. The added
        /// Include column holds DBNull in every row until something sets it.
        /// </summary>
        void RefreshData() {
            SetColumnChangeHandlersEnabled(false);
            // dispose of our existing tables if we have any
            if (mCostItemTable != null) {
                DataAccessManager.DisposeDataSource(mCostItemTable);
                mCostItemTable = null;
            }

            if (mCurrencyTable != null) {
                DataAccessManager.DisposeDataSource(mCurrencyTable);
                mCurrencyTable = null;
            }

            if (string.IsNullOrEmpty(mSourceJobCode) == false) {
                DataTable table = CostItemFactory.GetFactory().GetReportDataTable(mSourceJobCode, null, "PredefinedID = 0");
                // Include is added to the copy, so the factory's report table does not get the
                // extra column.
                mCostItemTable = table.Copy();
                mCostItemTable.Columns.Add("Include", typeof(Boolean));

                DataView view = new DataView(mCostItemTable);
                // Clears any hidden filter left over from the previous job before the new view is
                // bound.
                gridCostItems.PrimaryView.HiddenFilter = null;
                gridCostItems.SetDataSource(view);

                table = CurrencyFactory.GetFactory().GetReportDataTable(mSourceJobCode, null, null);
                mCurrencyTable = table.Copy();
            } else {
                gridCostItems.DataSource = null;
            }
            SetColumnChangeHandlersEnabled(true);
        }

        /// <summary>
        /// Acts only when a table exists, the delegate has been created and the requested state
        /// differs from the current one; otherwise the flag stays unchanged. The assignment inside
        /// the condition both stores the new state and chooses the branch.
        /// </summary>
        void SetColumnChangeHandlersEnabled(bool enabled) {
            if (mCostItemTable != null && enabled != mColumnChangeHandlersEnabled && mColumnChangingHandler != null) {
                if (mColumnChangeHandlersEnabled = enabled) {
                    mCostItemTable.ColumnChanging += mColumnChangingHandler;
                } else {
                    mCostItemTable.ColumnChanging -= mColumnChangingHandler;
                }
            }
        }

        /// <summary>
        /// Runs before an Include value is committed, so the proposed value is cascaded to the
        /// children. The handler is detached so the children's writes don't re-enter this method.
        /// The finally block reattaches it even if cascading throws.
        /// </summary>
        void HandleCostItemColumnChanging(object sender, DataColumnChangeEventArgs e) {
            if (e.Column.ColumnName == "Include") {
                try {
                    SetColumnChangeHandlersEnabled(false);
                    CascadeCheckStatus(e.Row, Convert.ToBoolean(e.ProposedValue));
                } finally {
                    SetColumnChangeHandlersEnabled(true);
                }
            }
        }

        /// <summary>
        /// Sets Include on every direct child, meaning rows whose ParentUID equals this row's UID,
        /// and recurses so the whole subtree gets the value. A bool argument is used when given;
        /// otherwise the row's own Include value is used.
        /// </summary>
        void CascadeCheckStatus(DataRow parentRow, object includeObj) {
            bool included = includeObj != null && includeObj is bool ? (bool) includeObj : (bool)parentRow["Include"];
            // The filter compares Include as text against the bool's string form, so rows already
            // holding the target value are skipped. Rows whose Include is still DBNull are
            // matched as well.
            DataRow[] rows = mCostItemTable.Select(String.Format("ParentUID='{0}' and (Include <> '{1}' or Include is null)", parentRow["UID"], included));
            // Example: checking a root with children A and B, where A has a child A1, sets A and
            // B, and the recursion from A then sets A1.
            foreach (DataRow row in rows) {
                row["Include"] = included;
                CascadeCheckStatus(row, included);
            }
        }

        /// <summary>
        /// Combines Normal with the style CostItem computes from the column name, the predefined
        /// flag (PredefinedID above zero), the WBS code and that code's level.
        /// </summary>
        DisplayStyle HandleGridCustomDisplayStyle(GridColumn column, object row) {
            DisplayStyle style = DisplayStyle.Normal;

            DataRow r = ((DataRowView) row).Row;
            bool predefined = (int) r["PredefinedID"] > 0;
            string wbsCode = (string)r["WbsCode"];
            int level = CostItem.GetLevel(wbsCode);

            return style | CostItem.GetDisplayStyle(style, column.FieldName, predefined, wbsCode, level);
        }

        /// <summary>
        /// Checks every row if any visible row is unchecked, and unchecks every row otherwise.
        /// Example: with three rows and one false, toggleStatus becomes true and all rows are
        /// checked; with all three true, all are cleared. A DBNull Include does not count as
        /// unchecked.
        /// </summary>
        void btnToggle_Click(object sender, EventArgs e) {
            if (mCostItemTable != null) {
                bool toggleStatus = false;

                GridViewEx v = gridCostItems.PrimaryView;
                for (int rowHandle = 0; rowHandle < v.DataRowCount; rowHandle++) {
                    // The loop counter goes through GetVisibleRowHandle, and the cell is read with
                    // the handle it returns.
                    int rowVisibleIndex = v.GetVisibleRowHandle(rowHandle);
                    object includeObj = v.GetRowCellValue(rowVisibleIndex, "Include");
                    if (includeObj is bool && (bool)includeObj == false) {
                        toggleStatus = true;
                        break;
                    }
                }
                SetIncludeAll(toggleStatus);
            }
        }

        /// <summary>
        /// Closing the editor and updating the current row first commits the focused row's pending
        /// edit before the loop overwrites Include. The handler is detached because the loop
        /// cascades each row itself.
        /// </summary>
        void SetIncludeAll(bool include) {
            if (mCostItemTable != null) {
                GridViewEx v = (GridViewEx)gridCostItems.FocusedView;
                v.CloseEditor();
                v.UpdateCurrentRow();

                SetColumnChangeHandlersEnabled(false);
                for (int rowHandle = 0; rowHandle < v.DataRowCount; rowHandle++) {
                    int rowVisibleIndex = v.GetVisibleRowHandle(rowHandle);
                    DataRowView rowView = v.GetRow(rowVisibleIndex) as DataRowView;
                    DataRow row = rowView != null ? rowView.Row : null;
                    if (row != null) {
                        row["Include"] = include;
                        CascadeCheckStatus(row, include);
                    }
                }
                SetColumnChangeHandlersEnabled(true);

                // Only the focused row is repainted here.
                v.InvalidateRow(v.FocusedRowHandle);
            }
        }

        /// <summary>
        /// Posts the checkbox value as soon as it changes, so the Include change and its cascade
        /// happen on the click, not when the cell loses focus.
        /// </summary>
        void CheckEditor_EditValueChanged(object sender, EventArgs e) {
            gridCostItems.FocusedView.PostEditor();
        }

        /// <summary>
        /// Checks the lookup value, makes it the new source job, reloads the grid and starts with
        /// every row unchecked.
        /// </summary>
        void HandleJobEditValueChanged(object sender, EventArgs e) {
            BidWizard.Instance.VerifyJobLookUpEditValue(lkupSourceJob);
            mSourceJobCode = (string) lkupSourceJob.EditValue;
            PrepareGrid();
            SetIncludeAll(false);
        }

        /// <summary>
        /// Cancels navigation when no source job is chosen. For wizard types other than NewJob,
        /// when the destination job maintains its CBS structure and cost items are loaded, the user
        /// is asked to confirm before matching items are overwritten.
        /// </summary>
        protected override void HandleNext(CancelEventArgs e) {
            if (mSourceJobCode == null) {
                Utility.MessageBoxShow(this, UIContent.BidWizardMessageSelectSourceJob, UIContent.Attention, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                e.Cancel = true;
                return;
            }

            // If the destination job already has cost items, we need prompt the user
            // that those cost items will be overwritten. Rather than analyzing the entire
            // job, we will follow the precedent that Select Job and Bid Breakdown Import
            // has been set by prompting for only job level matches.
            if (BidWizard.Instance.Options.WizardType != BidWizard.WizardType.NewJob) {
                string jobCode = BidWizard.Instance.Options.DestinationJobCode;
                if (mCostItemTable != null && Job.GetIsMaintainingCBSStructure(jobCode)) {
                    bool prompt = true;

                    StringBuilder sb = new StringBuilder();
                    // If the destination job is loaded, the prompt appears only when at least one
                    // checked source row's UID is found in that job. If the job is not loaded,
                    // prompt stays true and the single heading is shown without a list.
                    if (JobFactory.GetFactory().IsLoaded(jobCode)) {
                        prompt = false;
                        Job destinationJob = Job.LoadJob(jobCode);

                        int count = 0;
                        foreach (DataRow sourceCostItemRow in mCostItemTable.Rows) {
                            if (sourceCostItemRow["Include"] is bool && (bool) sourceCostItemRow["Include"]) {
                                Guid sourceCostItemUID = (Guid) sourceCostItemRow["UID"];
                                BusinessObject matchingCostItem = CostItemFactory.GetFactory().GetBusinessObject(destinationJob, "UniqueIdentifier", sourceCostItemUID);
                                if (matchingCostItem != null) {
                                    ++count;
                                    prompt = true;
                                    sb.Append(matchingCostItem.ToString() + "\n");
                                    // Stops after 20 matches and appends "..." to keep the message
                                    // short.
                                    if (count == 20) {
                                        sb.Append("...");
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // The multiple-items heading goes in front of a listed set of matches; the
                    // single heading is used when nothing was listed.
                    if (sb.Length > 0) {
                        sb.Insert(0, string.Format(UIContent.JobMaintainCBSStructureBidWizardMultiple, jobCode));
                    } else {
                        sb.Insert(0, string.Format(UIContent.JobMaintainCBSStructureBidWizardSingle, jobCode));
                    }

                    // Choosing Cancel keeps the user on this page. The second button, Cancel, is
                    // the default.
                    if (prompt && DialogResult.Cancel == Utility.MessageBoxShow(this,
                        sb.ToString(), UIContent.BidWizardPromptOverwriteMatchingData,
                        MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2)) {
                        e.Cancel = true;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the lists from every row, not just the checked ones, and prunes them afterwards.
        /// The first pass inserts each row's import info in UID order, indexes it by parent UID and
        /// by pay item UID, and links it to a shared pay item info. The second pass removes rows
        /// that are neither checked nor have a checked descendant. Both lists are then sorted and
        /// stored with the source job code.
        /// </summary>
        public override void StoreEntries() {
            // import to business object model
            if (mSourceJobCode != null) {
                ArrayList importCostItems = BidWizard.Instance.Options.CostItemsToImport;
                // A list created here is not assigned back to CostItemsToImport; it reaches the
                // options only through CostItemsToImportByJobCode.
                if (importCostItems == null) {
                    importCostItems = new ArrayList(); // empty array
                }
                importCostItems.Clear();

                ArrayList importPayItems = BidWizard.Instance.Options.PayItemsToImport;
                if (importPayItems == null) {
                    importPayItems = BidWizard.Instance.Options.PayItemsToImport = new ArrayList(); // empty array
                }
                importPayItems.Clear();

                Hashtable costItemImportInfoByParentUID = new Hashtable();
                Hashtable costItemImportInfoByPayItemUID = new Hashtable();
                if (mCostItemTable != null) {
                    foreach (DataRow row in mCostItemTable.Rows) {
                        BidWizardCostItemImportInfo costItemImportInfo = new BidWizardCostItemImportInfo(row);
                        costItemImportInfo.IsIncluded = row["Include"] is bool && (bool) row["Include"];
                        // When the UID is not found, BinarySearch returns the complement of the
                        // insertion point, so ~ gives the position that keeps the list in search
                        // order.
                        importCostItems.Insert(~(importCostItems.BinarySearch(costItemImportInfo.UID)), costItemImportInfo);

                        Guid parentUID = costItemImportInfo.ParentUID;
                        ArrayList costItemImportInfoList = (ArrayList) costItemImportInfoByParentUID[parentUID];
                        if (costItemImportInfoList == null) {
                            costItemImportInfoList = new ArrayList();
                            costItemImportInfoByParentUID[parentUID] = costItemImportInfoList;
                        }
                        costItemImportInfoList.Add(costItemImportInfo);

                        // Rows whose pay item UID comes back as Guid.Empty share one bucket but
                        // are linked to no pay item below.
                        Guid payItemUID = DataAccessManager.GetSafeDbGuid(row["PayItemUID"]);
                        costItemImportInfoList = (ArrayList) costItemImportInfoByPayItemUID[payItemUID];
                        if (costItemImportInfoList == null) {
                            costItemImportInfoList = new ArrayList();
                            costItemImportInfoByPayItemUID[payItemUID] = costItemImportInfoList;
                        }
                        costItemImportInfoList.Insert(~(costItemImportInfoList.BinarySearch(costItemImportInfo.UID)), costItemImportInfo);

                        if (payItemUID != Guid.Empty) {
                            int payItemIndex = importPayItems.BinarySearch(payItemUID);
                            if (payItemIndex < 0) {
                                costItemImportInfo.PayItem = new BidWizardPayItemImportInfo(payItemUID);
                                importPayItems.Insert(~payItemIndex, costItemImportInfo.PayItem);
                            } else {
                                costItemImportInfo.PayItem = (BidWizardPayItemImportInfo) importPayItems[payItemIndex];
                            }

                            // maintain all the cost items for this pay item
                            if (costItemImportInfo.PayItem.IsIncluded == false && costItemImportInfo.IsIncluded == true) {
                                costItemImportInfo.PayItem.IsIncluded = true;
                            }
                        }
                    }
                }

                // remove excluded cost items after we have worked everything together
                importCostItems.Sort(BidWizard.CostItemImportInfoSorter.Instance);
                // Walks backwards so RemoveAt doesn't shift entries not yet visited. An unchecked
                // parent is kept when any descendant is checked, so the path to included items
                // stays in the list.
                for (int i = importCostItems.Count - 1; i >= 0; i--) {
                    BidWizardCostItemImportInfo costItemImportInfo = (BidWizardCostItemImportInfo) importCostItems[i];
                    if (costItemImportInfo.IsIncluded == false && IsAnyChildIncluded(costItemImportInfo.UID, costItemImportInfoByParentUID) == false) {
                        importCostItems.RemoveAt(i);
                        // Also drops the bucket of this item's children, none of which are
                        // checked, so later searches skip it.
                        costItemImportInfoByParentUID.Remove(costItemImportInfo.UID);

                        if (costItemImportInfo.PayItem != null) {
                            ArrayList costItemImportInfoList = (ArrayList) costItemImportInfoByPayItemUID[costItemImportInfo.PayItem.UID];

                            int index = costItemImportInfoList.BinarySearch(costItemImportInfo.UID);
                            if (index >= 0) {
                                costItemImportInfoList.RemoveAt(index);
                            }

                            // Once a pay item's last cost item is removed, the pay item leaves the
                            // import list and its bucket is dropped.
                            if (costItemImportInfoList.Count == 0) {
                                index = importPayItems.BinarySearch(costItemImportInfo.PayItem.UID);
                                if (index >= 0) {
                                    importPayItems.RemoveAt(index);
                                }
                                costItemImportInfoByPayItemUID.Remove(costItemImportInfo.PayItem.UID);
                            }
                        }
                    }
                }
                importPayItems.Sort(BidWizard.PayItemImportInfoSorter.Instance);
                
                BidWizard.Instance.Options.SourceJobCodeCostItems = mSourceJobCode;
                BidWizard.Instance.Options.SourceJobCodePayItems = mSourceJobCode;

                // Marks pay items as coming from the source job rather than a file, and replaces
                // any earlier per-job map with a single entry for this job.
                BidWizard.Instance.Options.ImportPayItemsFromFile = false;
                BidWizard.Instance.Options.CostItemsToImportByJobCode = new Hashtable();
                BidWizard.Instance.Options.CostItemsToImportByJobCode.Add(mSourceJobCode, importCostItems);
            }
        }

        /// <summary>
        /// Depth-first search through the parent index. It returns true once any child is checked
        /// and otherwise recurses into each unchecked child; a missing bucket means no children.
        /// Example: parent P with an unchecked child C whose child G is checked returns true
        /// through C.
        /// </summary>
        bool IsAnyChildIncluded(Guid parentUID, Hashtable costItemImportInfoByParentUID) {
            bool isAnyChildIncluded = false;
            ArrayList costItemImportInfoList = (ArrayList) costItemImportInfoByParentUID[parentUID];
            if (costItemImportInfoList != null) {
                costItemImportInfoList.Sort(BidWizard.CostItemImportInfoSorter.Instance);
                for (int i = costItemImportInfoList.Count - 1; isAnyChildIncluded == false && i >= 0; i--) {
                    BidWizardCostItemImportInfo costItemImportInfo = (BidWizardCostItemImportInfo) costItemImportInfoList[i];
                    if (costItemImportInfo.IsIncluded == true) {
                        isAnyChildIncluded = true;
                    } else {
                        isAnyChildIncluded = IsAnyChildIncluded(costItemImportInfo.UID, costItemImportInfoByParentUID);
                    }
                }
            }
            return isAnyChildIncluded;
        }

        /// <summary>
        /// After the base handling, clears the factory's cached report tables for the source job.
        /// It then saves the grid layout under the name the saved view manager uses and disposes
        /// both working tables.
        /// </summary>
        protected override void OnClosed(EventArgs e) {
            base.OnClosed(e);

            // Clear the cached report data of the source job
            if (string.IsNullOrEmpty(mSourceJobCode) == false) {
                BusinessObjectFactory.ClearReportDataTables(mSourceJobCode);
            }

            // clean up
            Utility.SaveGridLayout(null, "BidWizardCostItems", gridCostItems);
            DataAccessManager.DisposeDataSource(mCostItemTable);
            DataAccessManager.DisposeDataSource(mCurrencyTable);
        }

        /// <summary>
        /// After a saved view loads, columns are added again in rebuild mode, which keeps the
        /// view's own pinning and sort.
        /// </summary>
        void HandleSavedViewLoaded(GridViewEx gridView) {
            AddColumns(true);
        }

    }

}
