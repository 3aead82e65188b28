/*
 * Builds the cost summary tree columns, shows or hides the employment grid, and routes cell edits
 * from the cost summary and plug tree lists into batched updates of the selected cost items. An
 * edit enters through HandleTreeListColumnChanged, which parses the cell text and finds the row's
 * category, then calls SetAdjustmentValue, SetPluggedValue or SetPlugBillingRate. Each of these
 * first builds a change-log task name from the items' current values, then passes the name of a
 * static work method and its arguments to BusinessObjectFactory.RequestWork, then marks the record
 * dirty. The work methods wrap their writes in BeginBatchOperation and EndBatchOperation on the
 * factories. On each focus change, UpdateReadOnlyTreeListColumns decides which columns may be
 * edited, so edits that the work methods could not handle are blocked before they start.
 */
namespace TalvoNix.CostItemServices.GUI
{
    using System;
    using System.Collections;
    using System.Drawing;
    using System.Drawing.Design;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;
    using DevExpress.Utils;
    using DevExpress.XtraEditors;
    using DevExpress.XtraEditors.Repository;
    using DevExpress.XtraGrid.Views.Grid;
    using DevExpress.XtraTreeList;
    using DevExpress.XtraTreeList.Columns;
    using TalvoNix.JobServices;
    using TalvoNix.UnitConversionServices;
    using TalvoNix.UserInterface;
    using TalvoNix.UtilityServices.Configuration;

    public partial class CostItemDialog : CostItemRecordForm, IRecordDialog, ICostChangedHandler, IQuoteableRecordDialog, INavigableRecord
    {
        /// <summary>
        /// used to update cost tab columns, differnt for superior than standard.
        /// </summary>
        private void UpdateCostSummaryColumns()
        {
            // The layout is saved before the columns are cleared, except on the first build, when
            // there are no earlier columns whose layout could be kept.
            if (!mIsFirstTime)
            {
                tlCostSummary.SaveLayout();
            }
            // BeginUpdate and EndUpdate bracket the whole clear-and-rebuild, so the tree list is
            // not redrawn with a half-built set of columns.
            this.tlCostSummary.BeginUpdate();
            this.tlCostSummary.Columns.Clear();
            // These three columns are added for every kind of item and are read-only in every
            // case.
            TreeListEx.SetColumnReadOnly(AddTreeListColumn(tlCostSummary, "Cost Category", TreeListColumnCaptionCostCategory, null, FieldFormat.Number), true);
            TreeListEx.SetColumnReadOnly(AddTreeListColumn(tlCostSummary, "Unit Cost", TreeListColumnCaptionUnitCost, null, FieldFormat.Currency), true);
            TreeListEx.SetColumnReadOnly(AddTreeListColumn(tlCostSummary, "Total Cost", TreeListColumnCaptionTotalCost, null, FieldFormat.Currency), true);
            // Superior items get no adjustment columns. Standard items get the unadjusted total,
            // an editable rate, a percent indicator and an editable amount.
            if (!mIsSuperior)
            {
                TreeListEx.SetColumnReadOnly(AddTreeListColumn(tlCostSummary, "Detail Cost Total", TreeListColumnCaptionUnadjustedCostTotal, null, FieldFormat.Currency), true);
                // The rate and amount columns are not made read-only here.
                // UpdateReadOnlyTreeListColumns decides their read-only state for each focused
                // node.
                AddTreeListColumn(tlCostSummary, "Adjustment Rate", TreeListColumnCaptionAdjustmentRate, this.repositoryItemPercents, FieldFormat.Percent);
                // The indicator column has an empty caption. Its header shows the image set below
                // instead, and its editor is replaced by repositoryItemIndicator two lines down.
                TreeListEx.SetColumnReadOnly(AddTreeListColumn(tlCostSummary, "Is Percent", string.Empty, this.repositoryItemIsPercent, FieldFormat.Number, 0x24), true);
                AddTreeListColumn(tlCostSummary, "Adjustment Amount", TreeListColumnCaptionAdjustmentAmount, this.repositoryItemAmounts, FieldFormat.Currency);
                tlCostSummary.Columns["Is Percent"].ColumnEdit = this.repositoryItemIndicator;
                tlCostSummary.Columns["Is Percent"].ImageOptions.Image = ImageUtility.GetImage("DriverLeftRight.svg", new Size(24, 24), true);
                tlCostSummary.Columns["Is Percent"].ImageOptions.Alignment = StringAlignment.Center;
            }
            // The billing columns appear only when the billing view is enabled. Inside this block,
            // the superior/standard split is applied again, so superior items get only the two
            // billing cost columns.
            if (GetIsBillingViewEnabled())
            {
                TreeListEx.SetColumnReadOnly(AddTreeListColumn(tlCostSummary, "Unit Cost Billing", TreeListColumnCaptionUnitCostBilling, null, FieldFormat.Currency), true);
                TreeListEx.SetColumnReadOnly(AddTreeListColumn(tlCostSummary, "Total Cost Billing", TreeListColumnCaptionTotalCostBilling, null, FieldFormat.Currency), true);
                if (!mIsSuperior)
                {
                    TreeListEx.SetColumnReadOnly(AddTreeListColumn(tlCostSummary, "Detail Cost Total Billing", TreeListColumnCaptionUnadjustedTotalBilling, null, FieldFormat.Currency), true);
                    AddTreeListColumn(tlCostSummary, "Adjustment Rate Billing", TreeListColumnCaptionAdjustmentRateBilling, this.repositoryItemPercents, FieldFormat.Percent);
                    TreeListEx.SetColumnReadOnly(AddTreeListColumn(tlCostSummary, "Is Percent Billing", string.Empty, this.repositoryItemIsPercent, FieldFormat.Number, 0x24), true);
                    AddTreeListColumn(tlCostSummary, "Adjustment Amount Billing", TreeListColumnCaptionAdjustmentAmountBilling, this.repositoryItemAmounts, FieldFormat.Currency);
                    tlCostSummary.Columns["Is Percent Billing"].ColumnEdit = this.repositoryItemIndicator;
                    tlCostSummary.Columns["Is Percent Billing"].ImageOptions.Image = ImageUtility.GetImage("DriverLeftRight.svg", new Size(24, 24), true);
                    tlCostSummary.Columns["Is Percent Billing"].ImageOptions.Alignment = StringAlignment.Center;
                    // Both billing markup columns are read-only. The percent one reuses the
                    // percent editor only for display.
                    TreeListEx.SetColumnReadOnly(AddTreeListColumn(tlCostSummary, "Billing Markup", TreeListColumnCaptionBillingMarkup, null, FieldFormat.Currency), true);
                    TreeListEx.SetColumnReadOnly(AddTreeListColumn(tlCostSummary, "Billing Markup Percent", TreeListColumnCaptionBillingMarkupPercent, this.repositoryItemPercents, FieldFormat.Percent), true);
                }
            }
            // The two indicator columns, which have empty captions, are named to
            // InitCustomCaptions. The layout is then set up with the same key as the custom
            // captions.
            tlCostSummary.InitCustomCaptions(mTreeLayoutKeyCostSummary, new string[] { "Is Percent", "Is Percent Billing" });
            this.tlCostSummary.InitLayout(mTreeLayoutKeyCostSummary);
            this.tlCostSummary.EndUpdate();
        }

        /// <summary>
        /// sets gridEmployment visible if not multiselect and not for superior
        /// adds a message to the employment tab
        /// </summary>
        private void UpdateEmploymentGridVisibility()
        {
            // The grid is shown only for a single selected item that is not superior. Multi-select
            // or superior selections get the call-out label built below.
            gridEmployment.Visible = !mIsMultiselect && !mIsSuperior;
            // The parent panel turns darker when the grid is hidden, so the message label stands
            // out against the empty tab.
            gridEmployment.Parent.BackColor = gridEmployment.Visible ? SystemColors.Control : SystemColors.ControlDark;
            if (!gridEmployment.Visible)
            {
                // The first Label with an empty Name in the parent is treated as the call-out. The
                // label created below is never given a Name, so repeated calls find and reuse it
                // instead of adding another.
                Label callOutLabel = null;
                foreach (Control ctrl in gridEmployment.Parent.Controls)
                {
                    if (ctrl is Label && ctrl.Name == string.Empty)
                    {
                        callOutLabel = (Label)ctrl;
                        break;
                    }
                }

                if (callOutLabel == null)
                {
                    callOutLabel = new Label();
                    callOutLabel.Location = new Point(10, 10);
                    // The label starts at (10,10) and is 12 pixels smaller than the parent's
                    // client area. For example, a 400×300 client area gives a 388×288 label, and
                    // the four-way anchor keeps it growing with the panel.
                    callOutLabel.Size = new Size(gridEmployment.Parent.ClientSize.Width - 12, gridEmployment.Parent.ClientSize.Height - 12);
                    callOutLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    gridEmployment.Parent.Controls.Add(callOutLabel);
                }

                // The text is assigned fresh on every call, not appended, so switching between the
                // multi-select and superior states never mixes the two messages.
                if (mIsMultiselect)
                {
                    callOutLabel.Text = UIContent.CostItemDialogLabelEmploymentsMultiEdit;
                }
                else
                {
                    callOutLabel.Text = UIContent.CostItemDialogLabelEmploymentsSuperior + "\n";
                    // The closing hint depends on the dialog's next button. If it exists and is
                    // enabled, the text tells the user to open the next item; otherwise it points
                    // to a subordinate item.
                    if (mDialogController.mNextButton != null && mDialogController.mNextButton.Enabled)
                    {
                        callOutLabel.Text += UIContent.CostItemDialogLabelEmploymentsOpenNext;
                    }
                    else
                    {
                        callOutLabel.Text += UIContent.CostItemDialogLabelEmploymentsOpenSubordinate;
                    }
                }
            }
        }

        /// <summary>
        /// Used to change values before validate.
        /// </summary>
        private void HandleTreeListColumnChanged(object sender, CellValueChangedEventArgs args)
        {
            ArrayList boList = CostItems;
            TreeListEx treeList = sender as TreeListEx;

            // The field name is read from the focused column and the row from the focused node, so
            // without both there is nothing to route and the edit is ignored here.
            if (treeList != null && treeList.FocusedColumn != null && treeList.FocusedNode != null)
            {
                string fieldName = treeList.FocusedColumn.FieldName;

                double value = 0.0;

                try
                {
                    IFormatProvider formatProv = null;

                    // When the column has format info, its provider is used, so the text is parsed
                    // with the same format it was shown in. Otherwise null is passed.
                    if (treeList.FocusedColumn.Format != null)
                    {
                        formatProv = treeList.FocusedColumn.Format.Format;
                    }

                    // The cell value is turned into text and parsed with styles that allow
                    // surrounding spaces, a sign, a decimal point, group separators and an
                    // exponent. For example, " -1,250.5 " gives -1250.5 under a provider that uses
                    // comma grouping.
                    value = NumberParser.ParseDouble(args.Value.ToString(), formatProv, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent);
                }
                catch (Exception e)
                {
                    // On any parse failure, the value's type, its text and the error message are
                    // logged, and the edit goes on with 0. An unreadable entry is therefore
                    // applied as zero, not rejected.
                    LogManager.Log(Level.Error, string.Format("{0}: type: {1} value: {2}", args.Value.GetType().FullName, args.Value, e.Message));

                    value = 0;
                }

                // Each row carries its category object in the CostCategoryInstance field. On the
                // plug tree, billing-rate rows have none, so this is null there.
                CostCategory costCategory = treeList.FocusedNode["CostCategoryInstance"] as CostCategory;

                //differentiate to know which data was clicked.
                if (sender == tlCostSummary)
                {
                    // The category's Index selects the position in the per-category adjustment
                    // values that the work method changes.
                    SetAdjustmentValue(fieldName, costCategory.Index, value);
                }
                else if (sender == tlPlug)
                {
                    // On the plug tree, rows with a category hold plugged cost values. Rows
                    // without one are billing-rate rows, identified only by their CostCategoryUID.
                    if (costCategory != null)
                    {
                        SetPluggedValue(fieldName, costCategory.Index, value);
                    }
                    else
                    {
                        // Here the row's UID is not a category key. SetPlugBillingRate turns it
                        // into a billing driver, and unknown ones are ignored.
                        SetPlugBillingRate(fieldName, (int)treeList.FocusedNode["CostCategoryUID"], value);
                    }
                }
            }
        }

        /// <summary>
        /// Each column that the precision controller registered as currency is registered again
        /// with its own precision and format, but with the dialog's current displayed currency.
        /// Columns that are not registered, or not currency, are left alone.
        /// </summary>
        private void RefreshCurrencyDependentTreeColumns(TreeListEx treeList)
        {
            foreach (TreeListColumn column in treeList.Columns)
            {
                DecimalPrecisionController.FormatInfo formatInfo = mDpController.GetFormatInfo(column);
                if (formatInfo != null && formatInfo.IsCurrency)
                {
                    mDpController.AddTreeListColumn(column, formatInfo.DecimalPrecision, formatInfo.FieldFormat, mDialogController.DisplayedCurrency);
                }
            }
        }

        #region  set and get adjustment value

        private void SetAdjustmentValue(string fieldName, int categoryIndex, double val)
        {
            // Whether the field is a percent field decides if old and new values are logged as
            // high-precision numbers or as currency.
            string taskName = GenerateAdjustmentTaskName(fieldName, categoryIndex, val, TreeColumnNames.IsPercentField(fieldName));
            // The work method is named by string and must match SetAdjustmentValueWork, with the
            // arguments array in the order of its parameters. The task name is built first, so the
            // old values it records are read before the work changes them.
            BusinessObjectFactory.RequestWork(mDialogController.JobArray, GetType(), "SetAdjustmentValueWork", true, false, taskName, new object[] { mJob, CostItems, fieldName, categoryIndex, val });
            mDialogController.SetRecordDirty();
        }

        private string GenerateAdjustmentTaskName(string fieldName, int categoryIndex, double val, bool isRate)
        {
            // With change tracking off, a fixed name is used, and no old values are read or
            // formatted.
            if (!mJob.IsTrackingChanges)
            {
                return "Set Cost Item Adjustment";
            }
            string tabName = "Cost Summary";
            string GenerateTaskName = "";
            double oldValue = 0.0;
            IFormatProvider formatProvider;
            // One format is chosen for the whole selection and is used for the new value in the
            // log entry.
            string formatString = GetFormatString(CostItems, isRate, out formatProvider);
            if (CostItems.Count == 1)
            {
                // For a single item, its old value goes straight into the entry beside the new
                // value.
                oldValue = GetOldAdjustmentValue(fieldName, (CostItem)CostItems[0], categoryIndex);
                GenerateTaskName = GenerateFormattedTaskNameForOneCostItem(tabName, fieldName, categoryIndex, val, oldValue, formatProvider, formatString);
            }
            else
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                foreach (CostItem costItem in CostItems)
                {
                    oldValue = GetOldAdjustmentValue(fieldName, costItem, categoryIndex);
                    // In the per-item notes, rates use the shared number format. Amounts use each
                    // item's own low-precision currency format, so mixed-currency selections show
                    // each old value in that item's currency.
                    if (isRate)
                    {
                        sb.AppendFormat("{0}    Old Value {1}\r\n", costItem, oldValue.ToString(formatString));
                    }
                    else
                    {
                        string lowFormatString = DecimalPrecisionController.GetFormatString(DecimalPrecision.Low, FieldFormat.Currency, costItem.DisplayedCurrency, out IFormatProvider lowFormatProvider);
                        sb.AppendFormat("{0}    Old Value {1}\r\n", costItem, string.Format(lowFormatProvider, lowFormatString, oldValue));
                    }
                }
                GenerateTaskName = GenerateFormattedTaskNameForManyCostItems(tabName, fieldName, categoryIndex, val, sb.ToString(), formatProvider, formatString);
            }
            return GenerateTaskName;
        }

        /// <summary>
        /// Maps a cost summary column name to the matching getter for one category. Billing values
        /// are read from arrays indexed by category, and any other column name gives 0.
        /// </summary>
        private double GetOldAdjustmentValue(string fieldName, CostItem costItem, int categoryIndex)
        {
            double oldValue = 0.0;
            if (fieldName == "Adjustment Rate")
            {
                oldValue = costItem.GetAdjustmentRate(categoryIndex);
            }
            else if (fieldName == "Adjustment Amount")
            {
                oldValue = costItem.GetAdjustmentAmount(categoryIndex);
            }
            else if (fieldName == "Adjustment Rate Billing")
            {
                oldValue = costItem.GetAdjustmentRatesBilling()[categoryIndex];
            }
            else if (fieldName == "Adjustment Amount Billing")
            {
                oldValue = costItem.GetAdjustmentAmountsBilling()[categoryIndex];
            }
            return oldValue;
        }

        /// <summary>
        /// Static, so it can be called by name with only its explicit arguments. Fields that are
        /// not editable cost summary fields change nothing and open no batch.
        /// </summary>
        protected static void SetAdjustmentValueWork(Job job, ArrayList costItems, string fieldName, int categoryIndex, double value)
        {
            if (TreeColumnNames.IsEditableCostSummaryField(fieldName))
            {
                CostItemFactory.GetFactory().BeginBatchOperation(job);
                // Each branch applies the same entered value to every selected item and marks each
                // item's immediate cost dirty, so the adjusted totals are recomputed.
                if (fieldName == "Adjustment Rate")
                {
                    foreach (CostItem ci in costItems)
                    {
                        ci.SetAdjustmentRate(categoryIndex, value);
                        ci.SetImmediateCostDirty();
                    }
                }
                else if (fieldName == "Adjustment Amount")
                {
                    foreach (CostItem ci in costItems)
                    {
                        // Amounts pass through each item's GetStoredTotalCostValue before storing,
                        // while rates are stored as entered. The converted amount can therefore
                        // differ from item to item.
                        ci.SetAdjustmentAmount(categoryIndex, ci.GetStoredTotalCostValue(value));
                        ci.SetImmediateCostDirty();
                    }
                }
                else if (fieldName == "Adjustment Rate Billing")
                {
                    foreach (CostItem ci in costItems)
                    {
                        ci.SetAdjustmentRateBilling(categoryIndex, value);
                        ci.SetImmediateCostDirty();
                    }
                }
                else if (fieldName == "Adjustment Amount Billing")
                {
                    foreach (CostItem ci in costItems)
                    {
                        ci.SetAdjustmentAmountBilling(categoryIndex, ci.GetStoredTotalCostValue(value));
                        ci.SetImmediateCostDirty();
                    }
                };
                // Closes the batch opened above on the same job, after all items are updated.
                CostItemFactory.GetFactory().EndBatchOperation(job);
            }
        }
        #endregion

        #region set and get plug value

        /// <summary>
        /// Used to set values from the plug tab.
        /// </summary>
        private void SetPluggedValue(string fieldName, int categoryIndex, double value)
        {
            // As with adjustments, the log name is built from the current plugged values before
            // the work is requested.
            string taskName = GeneratePlugTaskName(fieldName, categoryIndex, value);
            // The name must match SetPluggedValueWork, with the arguments in the order of its
            // parameters.
            BusinessObjectFactory.RequestWork(mDialogController.JobArray, GetType(), "SetPluggedValueWork", false, false, taskName, new object[] { mJob, CostItems, fieldName, categoryIndex, value });
            mDialogController.SetRecordDirty();
        }

        /// <summary>
        /// Plug values are always logged as currency, so isRate is fixed to false. Per-item notes
        /// use each item's low-precision currency format.
        /// </summary>
        private string GeneratePlugTaskName(string fieldName, int categoryIndex, double value)
        {
            if (!mJob.IsTrackingChanges)
            {
                return "Set Cost Item Plug";
            }
            string tabName = "Plug";
            string GenerateTaskName = "";
            double oldValue = 0.0;
            IFormatProvider formatProvider;
            string formatString = GetFormatString(CostItems, false, out formatProvider);
            if (CostItems.Count == 1)
            {
                oldValue = GetOldPlugValue(fieldName, (CostItem)CostItems[0], categoryIndex);
                GenerateTaskName = GenerateFormattedTaskNameForOneCostItem(tabName, fieldName, categoryIndex, value, oldValue, formatProvider, formatString);
            }
            else
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                foreach (CostItem costItem in CostItems)
                {
                    oldValue = GetOldPlugValue(fieldName, costItem, categoryIndex);
                    string lowFormatString = DecimalPrecisionController.GetFormatString(DecimalPrecision.Low, FieldFormat.Currency, costItem.DisplayedCurrency, out IFormatProvider lowFormatProvider);
                    sb.AppendFormat("{0}    Old Value {1}\r\n", costItem, string.Format(lowFormatProvider, lowFormatString, oldValue));
                }
                GenerateTaskName = GenerateFormattedTaskNameForManyCostItems(tabName, fieldName, categoryIndex, value, sb.ToString(), formatProvider, formatString);
            }
            return GenerateTaskName;
        }

        /// <summary>
        /// For Unit Cost, the plugged unit value is used. For Total Cost, the unit value is
        /// multiplied by the takeoff quantity's stored value, so a plug of 12.5 on a quantity of 4
        /// gives 50 before normalizing. Any other column gives 0.
        /// </summary>
        private double GetOldPlugValue(string fieldName, CostItem costItem, int categoryIndex)
        {
            double oldValue = 0.0;
            if (fieldName == "Unit Cost")
            {
                oldValue = costItem.GetPluggedValue(categoryIndex).GetNormalValue(costItem, true);
            }
            else if (fieldName == "Total Cost")
            {
                oldValue = costItem.GetPluggedValue(categoryIndex) * costItem.TakeOffQuantity.StoredValue;
            }
            // Both branches end in a normalization for the item, so the logged old value is on the
            // same footing as the entered one.
            return oldValue.GetNormalValue(costItem);
        }

        /// <summary>
        /// Only the Unit Cost and Total Cost columns are handled. Both factories open a batch, and
        /// they are closed in reverse order, so the plug batch sits inside the cost item batch.
        /// </summary>
        public static void SetPluggedValueWork(Job job, ArrayList costItems, string fieldName, int categoryIndex, double value)
        {
            if (fieldName == "Unit Cost" || fieldName == "Total Cost")
            {
                CostItemFactory.GetFactory().BeginBatchOperation(job);
                CostItemPlugFactory.GetFactory().BeginBatchOperation(job);
                // Can't use UnitCost or TotalCost because we may be dealing with labor, and they're derived
                bool cal = fieldName == "Total Cost";
                foreach (CostItem ci in costItems)
                {
                    double unitValue = value;
                    if (cal)
                    {
                        // A total is turned into a per-unit value: the stored total divided by the
                        // takeoff quantity, then passed through GetGoodValue. For example, 100
                        // over a quantity of 4 gives 25. A zero quantity is kept out by
                        // UpdateReadOnlyTreeListColumns, which locks total columns in that case.
                        unitValue = ci.GetGoodValue(ci.GetStoredTotalCostValue(value) / ci.TakeOffQuantity.StoredValue);
                    }

                    // The last argument is true when a unit cost was entered and false when it was
                    // derived from a total.
                    ci.SetPluggedValue(categoryIndex, unitValue, !cal);
                    // Items whose cost source is the plug get all costs marked dirty. Other items
                    // keep the plug for later, and only their cost calculators are marked dirty.
                    if (ci.CostSource.IsPlug)
                    {
                        ci.SetCostsDirty();
                    }
                    else
                    {
                        ci.SetCostCalculatorsDirty();
                    }
                }
                CostItemPlugFactory.GetFactory().EndBatchOperation(job);
                CostItemFactory.GetFactory().EndBatchOperation(job);
            }
        }

        #endregion

        #region set and get billing delegates

        /// <summary>
        /// The row's UID is mapped to a billing driver. With no driver, nothing is requested and
        /// the record is not marked dirty.
        /// </summary>
        private void SetPlugBillingRate(string fieldName, int id, double value)
        {
            BillingInfoDrivers driver = BillingRateUtil.GetDriver(id);

            if (driver != BillingInfoDrivers.None)
            {
                ArrayList list = CostItems;
                var taskName = GeneratePlugBillingRateTaskName(fieldName, list, driver, value);
                // The driver is passed to SetPlugBillingRatesWork so it knows which billing value
                // to set. The argument order matches that method's parameters.
                BusinessObjectFactory.RequestWork(mDialogController.JobArray, GetType(), "SetPlugBillingRatesWork", false, false, taskName, new object[] { mJob, list, fieldName, driver, value });
                mDialogController.SetRecordDirty();
            }
        }

        /// <summary>
        /// Items without a plug report 0. A markup percent is returned as stored. The markup amount
        /// or billing rate is taken as a unit value for the Unit Cost column, or multiplied by the
        /// takeoff quantity for the total, then normalized for the item.
        /// </summary>
        private double GetOldPlugBillingRateValue(string fieldName, CostItem costItem, BillingInfoDrivers driver)
        {
            double oldValue = 0.0;

            if (costItem.CostItemPlug != null)
            {
                if (driver == BillingInfoDrivers.MarkupPercent)
                {
                    oldValue = costItem.CostItemPlug.BillingRateMarkupPercent;
                }
                else
                {
                    UnitQuantity rate = driver == BillingInfoDrivers.MarkupAmount
                        ? costItem.CostItemPlug.BillingRateMarkup
                        : costItem.CostItemPlug.BillingRate;

                    var value = fieldName == "Unit Cost" ? rate.Value : rate * costItem.TakeOffQuantity;
                    oldValue = value.GetNormalValue(costItem);
                }
            }
            return oldValue;
        }

        /// <summary>
        /// The driver's caption takes the place of the cost category in the log entry. The values
        /// are formatted as a rate only when the driver is the markup percent.
        /// </summary>
        private string GeneratePlugBillingRateTaskName(string fieldName, ArrayList costItems, BillingInfoDrivers driver, double value)
        {
            if (!mJob.IsTrackingChanges)
            {
                return "Set Cost Item Plug Billing Rate";
            }
            string tabName = "Plug";
            var formatString = GetFormatString(costItems, driver == BillingInfoDrivers.MarkupPercent, out IFormatProvider formatProvider);
            string driverDescription = BillingRateUtil.GetCaption(driver);
            string GenerateTaskName;
            if (costItems.Count == 1)
            {
                CostItem costItem = (CostItem)costItems[0];
                double oldValue = GetOldPlugBillingRateValue(fieldName, costItem, driver);
                GenerateTaskName = GenerateFormattedTaskNameForOneCostItem(costItem, tabName, fieldName, driverDescription, value, oldValue, formatProvider, formatString);
            }
            else
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                foreach (CostItem costItem in costItems)
                {
                    double oldValue = GetOldPlugBillingRateValue(fieldName, costItem, driver);
                    string lowFormatString = DecimalPrecisionController.GetFormatString(DecimalPrecision.Low, FieldFormat.Currency, costItem.DisplayedCurrency, out IFormatProvider lowFormatProvider);
                    sb.AppendFormat("{0}    Old Value {1}\r\n", costItem, string.Format(lowFormatProvider, lowFormatString, oldValue));
                }
                GenerateTaskName = GenerateFormattedTaskNameForManyCostItems(tabName, fieldName, driverDescription, value, sb.ToString(), formatProvider, formatString);
            }
            return GenerateTaskName;
        }

        /// <summary>
        /// Unlike the other work methods, this one does not filter on the field name. Any column
        /// other than Total Cost is treated as a unit entry.
        /// </summary>
        protected static void SetPlugBillingRatesWork(Job job, ArrayList costItems, string fieldName, BillingInfoDrivers driver, double value)
        {
            CostItemFactory.GetFactory().BeginBatchOperation(job);
            CostItemPlugFactory.GetFactory().BeginBatchOperation(job);

            bool total = fieldName == "Total Cost";
            foreach (CostItem ci in costItems)
            {
                double rate;
                // A markup percent is stored as entered, whichever column it came from.
                if (driver == BillingInfoDrivers.MarkupPercent)
                {
                    rate = value;
                }
                else if (total)
                {
                    // A total becomes a per-unit rate in the same way as plugged totals. For
                    // example, 200 over a quantity of 8 gives 25 before GetGoodValue.
                    rate = ci.GetGoodValue(ci.GetStoredTotalCostValue(value) / ci.TakeOffQuantity.StoredValue);
                }
                else
                {
                    rate = ci.GetStoredUnitCostValue(value);
                }
                ci.SetPlugBillingRate(driver, rate);
                // Only items whose cost source is the plug have their costs marked dirty, since
                // other items do not take their costs from the plug.
                if (ci.CostSource.IsPlug)
                {
                    ci.SetCostsDirty();
                }
            }

            CostItemPlugFactory.GetFactory().EndBatchOperation(job);
            CostItemFactory.GetFactory().EndBatchOperation(job);
        }

        #endregion

        private string GenerateFormattedTaskNameForOneCostItem(string tabName, string fieldName, int categoryIndex, double val, double oldValue, IFormatProvider formatProvider, string formatString)
        {
            // Uses the first selected item, so this overload is meant for the single-item path.
            return GenerateFormattedTaskNameForOneCostItem((CostItem)CostItems[0], tabName, fieldName, categoryIndex, val, oldValue, formatProvider, formatString);
        }

        public static string GenerateFormattedTaskNameForOneCostItem(CostItem costItem, string tabName, string fieldName, int categoryIndex, double val, double oldValue, IFormatProvider formatProvider, string formatString)
        {
            // The index is looked up in CostCategoryManager.CostCategories, and the category
            // caption becomes the descriptor "Cost Category - <caption>".
            CostCategory category = (CostCategory)CostCategoryManager.CostCategories[categoryIndex];
            return GenerateFormattedTaskNameForOneCostItem(costItem, tabName, fieldName, "Cost Category - " + category.Caption, val, oldValue, formatProvider, formatString);
        }

        private static string GenerateFormattedTaskNameForOneCostItem(CostItem costItem, string tabName, string fieldName, string categoryDescriptor, double val, double oldValue, IFormatProvider formatProvider, string formatString)
        {
            // This gives descriptors such as "Plug, Cost Category - <caption>, Column - Unit
            // Cost", which are passed with the old and new values to the log entry builder.
            string itemDescriptor = tabName + ", " + categoryDescriptor + ", Column - " + fieldName;
            string logDescriptor = BusinessObjectFactory.ConstructLogDescriptor(costItem);
            return BusinessObjectFactory.ConstructFormattedLogEntry(CostItemFactory.GetFactory().ToString(), logDescriptor, itemDescriptor, oldValue, val, null, formatProvider, formatString);
        }

        private string GenerateFormattedTaskNameForManyCostItems(string tabName, string fieldName, int categoryIndex, double val, string notes, IFormatProvider formatProvider, string formatString)
        {
            // Resolves the category caption in the same way as the single-item overload, then
            // hands off to the descriptor-based overload.
            CostCategory category = (CostCategory)CostCategoryManager.CostCategories[categoryIndex];
            return GenerateFormattedTaskNameForManyCostItems(tabName, fieldName, "Cost Category - " + category.Caption, val, notes, formatProvider, formatString);
        }

        private string GenerateFormattedTaskNameForManyCostItems(string tabName, string fieldName, string categoryDescriptor, double val, string notes, IFormatProvider formatProvider, string formatString)
        {
            string itemDescriptor = $"{tabName}, {categoryDescriptor}, Column - {fieldName}";
            // The notes get a header line. The first item's readable name with "(see Notes)"
            // stands for the whole selection, and the literal "see Notes" takes the old value's
            // place.
            notes = "Multiple cost items modified:" + "\r\n\r\n" + notes;
            // The notes, header included, are cut to 2000 characters, so with many items the later
            // old values are left out of the entry.
            if (notes.Length > 2000)
            {
                notes = notes.Substring(0, 2000);
            }
            return BusinessObjectFactory.ConstructFormattedLogEntry(CostItemFactory.GetFactory().ToString(), ((CostItem)CostItems[0]).ReadableName + " (see Notes)", itemDescriptor, "see Notes", val, notes, formatProvider, formatString);
        }

        /// <summary>
        /// Rates get the high-precision number format with no provider. Currency values use the
        /// displayed currency shared by every item, or the job's display currency when the items
        /// differ.
        /// </summary>
        private string GetFormatString(ArrayList boList, bool isRate, out IFormatProvider formatProvider)
        {
            formatProvider = null;
            if (isRate)
            {
                return DecimalPrecisionController.GetFormatString(DecimalPrecision.High, FieldFormat.Number);
            }

            ICurrency currency = null;
            for (int curr = 0; curr < boList.Count; ++curr)
            {
                ICurrency boCurrency = ((BusinessObject)boList[curr]).DisplayedCurrency;
                if (curr == 0)
                {
                    currency = boCurrency;
                }
                else if (currency != boCurrency)
                {
                    currency = null;
                    break;
                }
            }

            // Also reached for an empty list, where the loop never sets a currency.
            if (currency == null)
            {
                currency = CurrencyFactory.GetFactory().GetDisplayCurrency(mJob, true);
            }

            return DecimalPrecisionController.GetFormatString
                (DecimalPrecision.Low, FieldFormat.Currency, currency, out formatProvider);
        }

        /// <summary>
        /// call to update the column enable and disable, and to make sure category is expanded.
        /// </summary>
        private void HandleFocusedNodeChanged(object sender, FocusedNodeChangedEventArgs e)
        {
            // The read-only state depends on the focused row's category, so it is worked out again
            // whenever the focus moves.
            UpdateReadOnlyTreeListColumns();
        }

        private void UpdateReadOnlyTreeListColumns()
        {
            var boList = mDialogController.GetBusinessObjects().OfType<CostItem>().ToList();
            // Selections that include allocation-distribution or assembly-employment items make
            // every column read-only.
            bool isDistributionList = boList.Any(x => x.IsAllocationDistribution || x.IsCostItemAssemblyEmployment);

            TreeListEx[] treeListArray = new TreeListEx[] { tlCostSummary, tlPlug };
            foreach (TreeListEx treeList in treeListArray)
            {
                if (treeList.FocusedNode != null)
                {
                    CostCategory costCategory = treeList.FocusedNode["CostCategoryInstance"] as CostCategory;
                    // A category with no parent is a top-level total row. It is expanded when
                    // focused, and in the plug tree all its columns are read-only.
                    bool totalCategory = costCategory != null && costCategory.Parent == null;
                    if (totalCategory)
                    {
                        treeList.FocusedNode.Expanded = true;
                    }

                    // Selections whose items differ in currency are also fully locked, since one
                    // entered value could not mean the same amount for each of them.
                    if (isDistributionList || mDialogController.HaveDifferentValues("CurrencyUID"))
                    {
                        foreach (TreeListColumn column in treeList.Columns)
                        {
                            TreeListEx.SetColumnReadOnly(column, true);
                        }
                    }
                    else
                    {
                        // The lock setting and the zero-quantity check are computed once per tree,
                        // not once per column.
                        bool isLockEnabled = InputController.Instance.IsEnabled(mJob.Code);
                        bool isTakeOffQuantityZero = boList.Any(c => c.IsTakeOffQuantityZero);
                        foreach (TreeListColumn column in treeList.Columns)
                        {
                            bool isReadOnly;
                            if (treeList == tlCostSummary)
                            {
                                isReadOnly = !TreeColumnNames.IsEditableCostSummaryField(column.FieldName);
                            }
                            else
                            {
                                // The plug tree adds the total-row rule to the editable-field
                                // list. The cost summary tree uses only its own field list.
                                isReadOnly = totalCategory || !TreeColumnNames.IsEditablePlugField(column.FieldName);
                            }

                            if (!isReadOnly)
                            {
                                // the column is enabled - check for locking.
                                if (isLockEnabled)
                                {
                                    // The protection column name comes from the tree, the row's
                                    // category UID and the field. A null name means the cell has
                                    // no lock to check.
                                    int categoryUID = (int)treeList.FocusedNode["CostCategoryUID"];
                                    string protectionColumnName = GetProtectionColumnName(treeList, categoryUID, column.FieldName);
                                    if (protectionColumnName != null && InputController.Instance.IsInputLocked(boList, protectionColumnName))
                                    {
                                        // the column is locked
                                        isReadOnly = true;
                                    }
                                }

                                if (!isReadOnly)
                                {
                                    // Total columns are locked when any selected item has a zero
                                    // takeoff quantity, because the work methods divide totals by
                                    // that quantity.
                                    if (isTakeOffQuantityZero && TreeColumnNames.IsTotalField(column.FieldName))
                                    {
                                        isReadOnly = true;
                                    }
                                }
                            }

                            TreeListEx.SetColumnReadOnly(column, isReadOnly);
                        }
                    }
                }
            }
        }

        private DevExpress.XtraTreeList.Columns.TreeListColumn AddTreeListColumn(TreeListEx treeListEx, string fieldName, string caption, DevExpress.XtraEditors.Repository.RepositoryItem editor, FieldFormat fType)
        {
            // Forwards with -1 as the final argument, where the Is Percent columns pass 0x24.
            return AddTreeListColumn(treeListEx, fieldName, caption, editor, fType, -1);
        }
    }
}
