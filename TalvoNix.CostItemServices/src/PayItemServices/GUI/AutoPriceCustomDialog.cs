using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using TalvoNix.UnitConversionServices;
using TalvoNix.JobServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;
using DevExpress.XtraTreeList.Columns;
using static TalvoNix.UserInterface.DecimalPrecisionController;

namespace TalvoNix.PayItemServices.GUI
{
    /// <summary>
    /// This class handles the user interface related code for the "Auto Price" dialog window. It is used to "auto-price" the schedule of values without the 
    /// user having to manually enter the quantities for the schedule of values items. The auto pricing depends on the user settings stored in the "AutoPriceCustomPreferences" business object.
    /// </summary>
    public class AutoPriceCustomDialog : AutoPriceCustomForm, IRecordDialog
    {
        #region data members
        private RecordDialogController mRecordController;
        private DataTable mPBSItemsTable;
        private BusinessObjectFactory.BusinessObjectsChangedEventHandler mPbsItemsChangedHandler;
        private BusinessObjectFactory.BusinessObjectsChangedEventHandler mPayItemsChangedHandler;
        private EventHandler mCheckedChangedHandler = null;
        /// <summary>
        /// Guid.Empty means the fake root row has not been created yet; LoadPBSItems uses this to
        /// tell a first load from a reload.
        /// </summary>
        private Guid mDummyParentUID = Guid.Empty;
        private Job mJob;
        private AutoPriceCustomPreferences mSpreadPreferences;
        /// <summary>
        /// Guards Init so the controls, tree, bindings and listeners are set up only once, even if
        /// Init is called again with the same dialog.
        /// </summary>
        private bool mFirstPass = true;
        /// <summary>
        /// Reused one-element key array for DataRowCollection.Find, so no new array is allocated
        /// per item.
        /// </summary>
        object[] mPrimaryKey = new object[1];

        #endregion

        #region initialization

        /// <summary>
        /// Create an instance of this dialog.
        /// </summary>
        public AutoPriceCustomDialog()
        {}

        /// <summary>
        /// This method initializes the "AutoPriceCustomDialog" user interface. This method loads initial preferences for auto pricing, sets up business object listeners, and sets up event handlers
        /// for responding to changes in the checkboxes on the "Auto Price" dialog window.
        /// </summary>
        public void Init(RecordDialogController controller)
        {
            if (mFirstPass)
            {
                mRecordController = controller;
                mJob = mRecordController.JobArray[0];

                InitPreferences();
                BindControls();
                CreateDataTable();
                LoadPBSItems();
                SetupTree(false);
                
                // clears and updates the current price, auto price target and difference numbers displayed on the dialog window
                UpdateAutoPriceTarget();

                // TreeList control customization for better UI
                tlstExPBS.OptionsView.AutoWidth = true;

                // event related to the working only with subcontracted pay items
                btnTogglePBS.Click += new EventHandler(btnTogglePBS_Clicked);
                // The Tag holds the value passed on the next toggle click; it starts as false and
                // flips after each click.
                btnTogglePBS.Tag = false;

                // event handlers for checked processing
                mCheckedChangedHandler = new EventHandler(HandleCheckedChanged);
                chkbxEvenRuns.CheckedChanged += mCheckedChangedHandler;
                chkbxOverRuns.CheckedChanged += mCheckedChangedHandler;
                chkbxUnderRuns.CheckedChanged += mCheckedChangedHandler;
                chkbxOverwriteLocked.CheckedChanged += mCheckedChangedHandler;
                chkbxQuote.CheckedChanged += mCheckedChangedHandler;
                // Applies the initial quoted-price state to the dependent controls, since the
                // handler only runs on later changes.
                HandleSubcontractOnlyChanged();

                mPbsItemsChangedHandler = new BusinessObjectFactory.BusinessObjectsChangedEventHandler(HandlePbsItemsChanged);
                PBSItemFactory.GetFactory().AddBusinessObjectsChangedEventHandler(mJob, mPbsItemsChangedHandler);

                mPayItemsChangedHandler = new BusinessObjectFactory.BusinessObjectsChangedEventHandler(HandlePayItemsChanged);
                PayItemFactory.GetFactory().AddBusinessObjectsChangedEventHandler(mJob, mPayItemsChangedHandler);

                mJob.BusinessObjectUpdated += HandleJobUpdated;

                // Set last, so an exception during setup leaves the dialog set to retry the setup
                // on the next Init.
                mFirstPass = false;
            }

            // Runs on every Init, not just the first, so the record is marked dirty each time the
            // dialog is initialised.
            controller.SetRecordDirty();
        }

        /// <summary>
        /// Removes the factory and job listeners registered in Init; without this the factories
        /// would keep calling back into a disposed dialog.
        /// </summary>
        public override void HDDispose()
        {
            // dispose the business object factory change listeners (for both pbs and pay items)
            if (null != mPbsItemsChangedHandler)
                PBSItemFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(mJob, mPbsItemsChangedHandler);

            if (null != mPayItemsChangedHandler)
                PayItemFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(mJob, mPayItemsChangedHandler);

            if (null != mJob)
                mJob.BusinessObjectUpdated -= HandleJobUpdated;

            base.HDDispose();
        }

        /// <summary>
        /// This method handles the checked changed event for the checkboxes on the "Auto Price" window that determine the pricing method used for auto pricing.
        /// </summary>
        private void HandleCheckedChanged(object sender, EventArgs e)
        {
            // The quoted-price box only enables or disables controls and does not recalculate; the
            // other boxes change which items opt out, so they recompute the target.
            if (sender == chkbxQuote)
                HandleSubcontractOnlyChanged();
            else
                UpdateAutoPriceTarget();
        }

        /// <summary>
        /// This method handles disabling of the "lblCurrentPriceData", "lblAutoPriceTargetData", "lblDifferenceData", "btnTogglePBS", and "tlstExPBS" user interface controls based on the value of the
        /// "chkbxQuote" check box.
        /// </summary>
        private void HandleSubcontractOnlyChanged()
        {
            bool subcontractOnly = chkbxQuote.Checked;

            lblCurrentPriceData.Enabled = !subcontractOnly;
            lblAutoPriceTargetData.Enabled = !subcontractOnly;
            lblDifferenceData.Enabled = !subcontractOnly;
            btnTogglePBS.Enabled = !subcontractOnly;
            tlstExPBS.Enabled = !subcontractOnly;
        }

        /// <summary>
        /// This method fetches and displays the current price, auto price target and difference numbers displayed on the "Auto Price" form/window.
        /// </summary>
        private void UpdateAutoPriceTarget()
        {
            // assume we're not going to use new target price and use current price
            double currentPrice = PayItemFactory.GetFactory().GetCurrentPrice(mJob);
            double autoPriceTarget = 0;

            // proceed accordingly with current target calculation
            bool useCurrentPrice = false;

            // An item that opts out through any unchecked rule keeps its current total price in
            // the target. If any item remains to be priced, the target also gets the cost of the
            // included leaf cost items; if none remains, the target equals the current price. For
            // example, pay totals of 100 and 50 with the 50 item locked (overwrite off) give 50
            // plus the included costs.
            foreach (PayItem currentItem in PayItemFactory.GetFactory().GetBusinessObjects(mJob))
            {
                // ignore all items that opted out
                if ((currentItem.PriceLocked && !chkbxOverwriteLocked.Checked) ||
                    (currentItem.IsOverRun && !chkbxOverRuns.Checked) ||
                    (currentItem.IsUnderRun && !chkbxUnderRuns.Checked) ||
                    (currentItem.IsEvenRun && !chkbxEvenRuns.Checked))
                {
                    // add in the current pays total
                    autoPriceTarget += currentItem.TotalPrice;
                }
                else
                {
                    useCurrentPrice = true;
                }
            }

            // only if necessary...
            if (useCurrentPrice)
            {                
                foreach (PBSItem currentItem in PBSItemFactory.GetFactory().GetBusinessObjects(mJob))
                {
                    // Only leaf cost items are summed, so a parent's total is not counted again
                    // alongside its children.
                    if ((currentItem.IncludeWhenAutoPricing) && (currentItem.Children.Count == 0))
                        autoPriceTarget += mJob.IsPriceCalcUsingBillingRates ? currentItem.TotalCostBilling : currentItem.TotalCost;
                }
            }
            else
                autoPriceTarget = currentPrice;

            Currency currency = CurrencyFactory.GetFactory().GetDisplayCurrency(mJob, true);

            FormatInfo fi = new FormatInfo(DecimalPrecision.CostSummary, FieldFormat.Currency, currency);

            lblCurrentPriceData.Text =
                fi.Format(CurrencyValue.GetDisplayValue(currentPrice, currency));

            lblAutoPriceTargetData.Text =
                fi.Format(CurrencyValue.GetDisplayValue(autoPriceTarget, currency));

            lblDifferenceData.Text =
                fi.Format(CurrencyValue.GetDisplayValue((autoPriceTarget - currentPrice), currency));
        }

        /// <summary>
        /// Loads the user's preferences for auto pricing into the super class here.
        /// </summary>
        private void InitPreferences()
        {
            mSpreadPreferences = AutoPriceCustomPreferencesFactory.GetFactory().GetAutoPriceCustomPreferences(mJob);
        }

        /// <summary>
        /// This method binds the checkboxes, radio buttons and other labels on the "Auto Price" form to their corresponding layout controllers. It also establishes how the displayed currency
        /// amount is formatted.
        /// </summary>
        private void BindControls()
        {
            mRecordController.BindControlToProperty(chkbxOverRuns, "IncludeOverRuns");
            mRecordController.BindControlToProperty(chkbxUnderRuns, "IncludeUnderRuns");
            mRecordController.BindControlToProperty(chkbxEvenRuns, "IncludeEvenRuns");
            mRecordController.BindControlToProperty(rdobtnCostWeights, "UseCostsAsWeight");
            mRecordController.BindControlToProperty(rdobtnUnitPriceWeights, "UseUnitPricesAsWeight");
            mRecordController.BindControlToProperty(chkbxQuote, "UseQuotedPrice");
            mRecordController.BindControlToProperty(chkbxOverwriteLocked, "OverwriteLockedItems");

            Currency displayCurrency = CurrencyFactory.GetFactory().GetDisplayCurrency(mJob, true);

            mDpController.AddControl(lblAutoPriceTargetData, DecimalPrecision.CostSummary, FieldFormat.Currency, displayCurrency);
            mDpController.AddControl(lblDifferenceData, DecimalPrecision.CostSummary, FieldFormat.Currency, displayCurrency);
            mDpController.AddControl(lblCurrentPriceData, DecimalPrecision.CostSummary, FieldFormat.Currency, displayCurrency);
        }

        /// <summary>
        /// This method sets up event handlers for the "btnTogglePBS" user interface control.
        /// </summary>
        private void btnTogglePBS_Clicked(object sender, EventArgs e)
        {
            // Passes the value stored in the Tag and then flips it, so successive clicks alternate
            // between false and true.
            PBSItemFactory.GetFactory().ToggleIncludeWhenAutoPricing(mJob, (bool)btnTogglePBS.Tag);
            btnTogglePBS.Tag = !(bool)btnTogglePBS.Tag;
        }

        /// <summary>
        /// This method creates a table for items presented on the "Auto Price" form/window. Mainly used for the grid displayed for the PBS items' easy-selection.
        /// </summary>
        private void CreateDataTable()
        {
            mPBSItemsTable = new System.Data.DataTable();

            DataColumn column = new DataColumn("UID", typeof(System.Guid));
            mPBSItemsTable.Columns.Add(column);
            DataColumn[] primaryKeyColumns = new DataColumn[] { column };

            column = new DataColumn("ParentUID", typeof(System.Guid));
            mPBSItemsTable.Columns.Add(column);

            column = new DataColumn("Description", typeof(string));
            mPBSItemsTable.Columns.Add(column);

            column = new DataColumn("Cost", typeof(double));
            mPBSItemsTable.Columns.Add(column);

            column = new DataColumn("Include", typeof(bool));
            mPBSItemsTable.Columns.Add(column);

            column = new DataColumn("ImageIndex", typeof(int));
            mPBSItemsTable.Columns.Add(column);

            column = new DataColumn("PBSItem", typeof(PBSItem));
            mPBSItemsTable.Columns.Add(column);

            mPBSItemsTable.PrimaryKey = primaryKeyColumns;
        }

        /// <summary>
        /// This method loads the PBS items into the data table that is used to display the PBS items on the "Auto Price" window.
        /// </summary>
        private void LoadPBSItems()
        {
            // A non-empty root id means the table was already built; then existing item rows are
            // deleted and the root row is kept.
            bool tableForTreeView = (mDummyParentUID != Guid.Empty);

            mPBSItemsTable.BeginLoadData();

            if (!tableForTreeView)
            {
                // add the fake root for now
                DataRow rootRow = mPBSItemsTable.NewRow();
                mDummyParentUID = Guid.NewGuid();
                rootRow["UID"] = mDummyParentUID;
                rootRow["Description"] = DefaultFormCaptions.PBSDialog;
                rootRow["Include"] = false;
                mPBSItemsTable.Rows.Add(rootRow);
            }
            else
            {
                // Deleted rows stay in the table until changes are accepted, so LoadPBSItem can
                // still find them by key; it writes to them and does not add a second row.
                foreach (DataRow row in mPBSItemsTable.Select(string.Format("UID <> '{0}'", mDummyParentUID)))
                    row.Delete();
            }

            var items = PBSItemFactory.GetFactory().GetBusinessObjects(mJob);
            // Items are sorted by HiddenSort before loading so rows enter the table in display
            // order.
            items.Sort(new BusinessObjectFieldComparer(new string[] { "HiddenSort" }));

            foreach (PBSItem item in items)
            {
                LoadPBSItem(item);
            }

            mPBSItemsTable.EndLoadData();

            // Only a reload refreshes the tree; on first load the tree is not yet bound and
            // SetupTree sets the data source.
            if (tableForTreeView)
                tlstExPBS.RefreshDataSource();
        }

        /// <summary>
        /// Loads the PBS items into a data row; used to display PBS items on the "Auto Price" window.
        /// </summary>
        private void LoadPBSItem(PBSItem item)
        {
            bool newRow = false;

            mPrimaryKey[0] = item.UID;
            DataRow row = mPBSItemsTable.Rows.Find(mPrimaryKey);
            if (null == row)
            {
                row = mPBSItemsTable.NewRow();
                newRow = true;
            }

            row["UID"] = item.UID;
            row["Description"] = item.Description;
            row["Cost"] = item.GetDisplayedTotalCostValue(
                mJob.IsPriceCalcUsingBillingRates ? item.TotalCostBilling : item.TotalCost);
            row["Include"] = item.IncludeWhenAutoPricing;
            row["PBSItem"] = item;
            row["ImageIndex"] = PBSDialog.GetImageIndex(item);
            // Top-level items point at the fake root so the tree's RootValue puts them under one
            // node.
            row["ParentUID"] = (item.ParentUID == Guid.Empty) ? mDummyParentUID : item.ParentUID;

            if (newRow)
                mPBSItemsTable.Rows.Add(row);
        }

        /// <summary>
        /// Handles the job updated event.
        /// </summary>
        /// 
        private void HandleJobUpdated(BusinessObjectUpdatedEventArgs arg)
        {
            // Only a change to the billing-rates flag matters here, since it decides whether
            // TotalCostBilling or TotalCost feeds the target. The update is posted to the GUI
            // thread, and IsAlive is checked again because the dialog may close before it runs.
            if (IsAlive && (arg.Contains("IsPriceCalcUsingBillingRates")))
            {
                GuiThreadInvoker.BeginInvoke((Action)(() =>
                {
                    if (IsAlive) UpdateAutoPriceTarget();
                }));
            }
        }

        /// <summary>
        /// Handles the payitems changed event.
        /// </summary>
        /// <param name="args"></param>
        private void HandlePayItemsChanged(BusinessObjectsChangedEventArgs args)
        {
            if (IsAlive)
            {
                if (!InvokeRequired)
                {
                    // Any created or deleted pay item changes the target; updates count only for
                    // properties that feed the price or the opt-out rules.
                    bool update = ((args.CreatedArgsList.Count > 0) || (args.DeletedArgsList.Count > 0));

                    if (!update)
                    {
                        foreach (BusinessObjectUpdatedEventArgs updated in args.UpdatedArgsList)
                        {
                            if (updated.Contains("OriginalForecastQuantity") ||
                                updated.Contains("OriginalPayQuantity") ||
                                updated.Contains("PriceLocked") ||
                                updated.Contains("TotalPrice") || 
                                updated.Contains("CurrencyUID"))
                            {
                                update = true;
                                break;
                            }
                        }
                    }

                    if (update)
                        UpdateAutoPriceTarget();
                }
                else if (IsHandleCreated)
                {
                    // On another thread the same handler is posted back to the form's thread;
                    // without a window handle the event is dropped.
                    BeginInvoke(mPayItemsChangedHandler, new object[] { args });
                }
            }
        }

        /// <summary>
        /// Handles the PBS item changed event.
        /// </summary>
        /// <param name="args"></param>
        private void HandlePbsItemsChanged(BusinessObjectsChangedEventArgs args)
        {
            if (IsAlive && IsHandleCreated)
            {
                if (!GuiThreadInvoker.InvokeRequired)
                {
                    //
                    // if objects came and went or if the tree structure changed, then we need to reload the tree completely
                    //
                    if ((args.CreatedArgsList.Count > 0) ||
                        (args.DeletedArgsList.Count > 0) ||
                        args.UpdatedArgsList.OfType<BusinessObjectUpdatedEventArgs>().Any(e => e.Contains("ParentUID") || e.Contains("HiddenSort")))
                    {
                        LoadPBSItems();
                        SetupTree(true);

                        UpdateAutoPriceTarget();
                    }
                    else
                    {
                        tlstExPBS.BeginUpdate();

                        foreach (BusinessObjectUpdatedEventArgs updated in args.UpdatedArgsList)
                        {
                            if (
                                updated.Contains("TotalCost") ||
                                updated.Contains("TotalCostBilling") ||
                                updated.Contains("IncludeWhenAutoPricing") || 
                                updated.Contains("CurrencyUID") || 
                                updated.Contains("Description"))
                            {
                                // Find is given a single value here, which works because the
                                // table's primary key has one column.
                                DataRow row = mPBSItemsTable.Rows.Find(updated.UpdatedObject.UID);
                                if (null != row)
                                {
                                    PBSItem item = (PBSItem)row["PBSItem"];
                                    if (null != item)
                                    {
                                        row["Cost"] = item.GetDisplayedTotalCostValue(
                                            mJob.IsPriceCalcUsingBillingRates ? item.TotalCostBilling : item.TotalCost);
                                        row["Description"] = item.Description;
                                        row["Include"] = item.IncludeWhenAutoPricing;
                                    }
                                }
                            }
                        }

                        tlstExPBS.EndUpdate();
                        UpdateAutoPriceTarget();
                    }
                }
                else
                {
                    GuiThreadInvoker.BeginInvoke((Action)delegate() { HandlePbsItemsChanged(args); });
                }
            }
        }

        private void SetupTree(bool reload)
        {
            // Tree setup is posted to the GUI thread, so it runs after Init returns and only if
            // the handle exists by then.
            GuiThreadInvoker.BeginInvoke((Action<bool>)delegate(bool r) { SetupTreeWork(r); }, reload);
        }

        private void SetupTreeWork(bool reload) {
            if (IsAlive && IsHandleCreated) {
                // On reload the handlers are removed first so adding them again below does not
                // attach them twice; columns and the data source are set only on the first pass.
                if (reload) {
                    tlstExPBS.FocusedNodeChanged -= HandleFocusedNodeChanged;
                    tlstExPBS.CustomDrawNodeCell -= HandleCustomDrawNodeCell;
                    repositoryItemCheckBox.MouseUp -= HandleCheckBoxMouseUp;
                }
                else {
                    AddColumn("Description", UIContent.AutoPriceCustomDialogTreeColumnDescription, repositoryItemReadOnly, FieldFormat.Text, 200);
                    AddColumn("Cost", UIContent.AutoPriceCustomDialogTreeColumnCost, repositoryItemReadOnly, FieldFormat.Currency, 75);
                    AddColumn("Include", UIContent.ColumnCaptionInclude, repositoryItemCheckBox, FieldFormat.Text, 50);

                    TreeListEx.SetColumnReadOnly(tlstExPBS.Columns["Description"], true);
                    TreeListEx.SetColumnReadOnly(tlstExPBS.Columns["Cost"], true);
                    TreeListEx.SetColumnReadOnly(tlstExPBS.Columns["Include"], true);

                    tlstExPBS.KeyFieldName = "UID";
                    tlstExPBS.ParentFieldName = "ParentUID";

                    tlstExPBS.RootValue = mDummyParentUID;
                    tlstExPBS.ImageIndexFieldName = "ImageIndex";
                    tlstExPBS.SelectImageList = imagesWBS;

                    tlstExPBS.DataSource = mPBSItemsTable;
                }

                tlstExPBS.FocusedNodeChanged += HandleFocusedNodeChanged;
                tlstExPBS.CustomDrawNodeCell += HandleCustomDrawNodeCell;
                repositoryItemCheckBox.MouseUp += HandleCheckBoxMouseUp;

                tlstExPBS.ExpandAll();
                tlstExPBS.Columns["Description"].BestFit();

                // These widths replace the ones given in AddColumn, and since AutoWidth is on they
                // act as proportions.
                tlstExPBS.Columns["Cost"].Width = 30;
                tlstExPBS.Columns["Include"].Width = 20;
            }
        }

        private void AddColumn(string fieldName,
            string caption,
            DevExpress.XtraEditors.Repository.RepositoryItem editor,
            FieldFormat fType,
            int width) {
            TreeListColumn column = tlstExPBS.Columns.AddField(fieldName);
            column.Caption = caption;
            column.ColumnEdit = (null != editor) ? editor : repositoryItemReadOnly;
            // Using the current column count as the visible index places each new column after the
            // ones added before it.
            column.VisibleIndex = tlstExPBS.Columns.Count;

            // Any field whose name contains Cost gets money formatting in the job's display
            // currency.
            if (fieldName.IndexOf("Cost") >= 0) {

                Currency currency = CurrencyFactory.GetFactory().GetDisplayCurrency(mJob, true);

                mDpController.AddTreeListColumn(column, DecimalPrecision.CostSummary, fType, currency);
            }

            column.OptionsColumn.AllowMove = false;
            column.OptionsColumn.AllowSort = false;
            column.Width = width;
        }

        private void HandleCustomDrawNodeCell(object sender, DevExpress.XtraTreeList.CustomDrawNodeCellEventArgs e) {
            try {
                if (e.Column.FieldName.Equals("Include")) {
                    // The Include cell is painted as an empty box (no check mark) for the root and
                    // for any node whose parent is included, since a parent's inclusion covers its
                    // children.
                    if (e.Node.ParentNode == null || ((e.Node.ParentNode != null) && (bool)e.Node.ParentNode["Include"])) {
                        e.Graphics.FillRectangle(e.Appearance.GetBackBrush(e.Cache), e.Bounds);

                        if (e.Node == e.Node.TreeList.FocusedNode && e.Column == e.Node.TreeList.FocusedColumn) {
                            CostItemServices.GUI.CostItemGUIUtils.DrawFocusRectangle(e.Graphics, e.Bounds, e.Appearance.ForeColor, e.Appearance.BackColor);
                        }
                        else {
                            CostItemServices.GUI.CostItemGUIUtils.DrawRectangle(e.Graphics, e.Appearance.GetBackPen(e.Cache), e.Bounds);
                        }
                        e.Handled = true;
                    }
                }
                
                // Cost text is formatted here with each item's own displayed currency.
                if (e.Column.FieldName == "Cost"
                    && e.CellValue is double && e.Node != null 
                    && e.Node["PBSItem"] != null && !Convert.IsDBNull(e.Node["PBSItem"])) {
                        PBSItem pbsItem = (PBSItem)e.Node["PBSItem"];
                        // Using DecimalPrecisionController in UltraTreeListStyleObject.SubObjectDisplayFormat to format
                        // values not working as the Cost property type is a Struct and DecimalPrecisionController
                        // doesn't format Struct values
                        e.CellText = DecimalPrecisionController.FormatValue(
                            DecimalPrecision.CostSummary, FieldFormat.Currency, pbsItem.DisplayedCurrency, e.CellValue);
                }
            }
            catch (Exception ex) {
                // Drawing errors are logged and swallowed so one bad cell does not break painting
                // of the tree.
                LogManager.Log(ex);
            }
        }

        private void HandleFocusedNodeChanged(object sender, DevExpress.XtraTreeList.FocusedNodeChangedEventArgs args) {
            if (tlstExPBS.FocusedNode != null && tlstExPBS.FocusedColumn != null &&
                tlstExPBS.FocusedColumn.FieldName.Equals("Include")) {
            
                // The Include cell is read-only on the root and under an included parent, and
                // editable under an excluded parent.
                if (tlstExPBS.FocusedNode.ParentNode == null) {
                    TreeListEx.SetColumnReadOnly(tlstExPBS.FocusedColumn, true);
                }
                else {
                    TreeListEx.SetColumnReadOnly(tlstExPBS.FocusedColumn, (bool)tlstExPBS.FocusedNode.ParentNode["Include"]);
                }
            }
        }

        private void HandleCheckBoxMouseUp(object sender, MouseEventArgs e) {
            // The root row has no PBSItem, so clicks on it are ignored. The edited check value is
            // applied to the item and its descendants through a factory work request.
            if (tlstExPBS.FocusedNode != null && tlstExPBS.FocusedNode.ParentNode != null && tlstExPBS.FocusedNode["PBSItem"] != null && !Convert.IsDBNull(tlstExPBS.FocusedNode["PBSItem"])) {
                BusinessObjectFactory.RequestWork(new Job[] { mJob },
                    (PBSItem)tlstExPBS.FocusedNode["PBSItem"],
                    "SetIncludeWhenAutoPricingRecursively", false, false,
                    "IncludeWhenAutoPricing", new object[] { (bool)tlstExPBS.EditingValue });
            }
        }
        #endregion
    }
}
