/*
 * Shows a job's resources in a grid with their rates, utilization figures and cost totals per cost
 * category. Init builds the columns, fills the grid, wires the handlers and then loads the saved
 * layout. RefreshGrid loads the report table from ResourceCostFactory and copies it. It then fills
 * extra columns from each Resource and its employments, and records per-resource raw costs in
 * ResourceInfo objects, which the custom summary handler reads. Changes to the display currency
 * rebuild the grid, while a change to the job's default currency only recomputes the summaries.
 * Both are moved to the GUI thread first, and HDDispose removes the subscriptions that Init made
 * on shared singletons.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using TalvoNix.JobServices;
using TalvoNix.ResourceServices;
using TalvoNix.ResourceServices.GUI;
using TalvoNix.SecurityServices;
using TalvoNix.UnitConversionServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.CostItemServices.GUI
{
    /// <summary>
    /// Register dialog over one job's resources. Call Init before the dialog is used: most members
    /// rely on mJob and the helpers that Init creates.
    /// </summary>
    public class ResourceUtilizationRegisterDialog : ResourceUtilizationRegisterForm, IRegisterDialog
    {
        /// <summary>
        /// Serves as the key for saving and loading grid layouts and as the name of the bound
        /// DataTable, so the saved layout and the data line up under the same name.
        /// </summary>
        private const string mTableName = "ResourceUtilization";

        /// <summary>
        /// Set only in Init, so it is null until then, which the caption handler checks for.
        /// </summary>
        private Job                             mJob;
        private ResourceFactory                 mResourceFactory;
        private ResourceCostFactory             mResourceCostFactory;
        private EmploymentFactory               mEmploymentFactory;
        private GridCellStyleController         mStyleController;
        private GridHyperlinkHelper             mHyperlinkHelper;

        /// <summary>
        /// The private copy bound to the grid. Each RefreshGrid disposes it and replaces it, and
        /// HandleViewLoaded compares grid columns against its columns.
        /// </summary>
        private DataTable                       mTable;
        /// <summary>
        /// Built once on the first RefreshGrid from the grid columns present at that moment, then
        /// reused while it is non-null, so later column changes do not alter which report columns
        /// are requested.
        /// </summary>
        private string[]                        mSpecificColumns;

        /// <summary>
        /// One entry per resource UID for the current table. RefreshGrid clears and rebuilds it,
        /// and GetResourceInfo reads it during summary calculation.
        /// </summary>
        private readonly Dictionary<Guid, ResourceInfo> mResourceInfos = new Dictionary<Guid, ResourceInfo>();

        /// <summary>
        /// Snapshot of one resource for custom summaries. It holds the raw cost-category totals and
        /// the utilization count, while the grid cells hold values converted for display.
        /// </summary>
        private class ResourceInfo : ICustomSummaryObject
        {
            /// <summary>
            /// Keyed by the indexed cost column names that RefreshGrid passes to SetCost.
            /// </summary>
            private readonly Dictionary<string, double> mCosts;
            /// <summary>
            /// Captured once in the constructor and not updated afterwards.
            /// </summary>
            private readonly double mUtilizationCount;

            public Guid      ResourceUID { get; }

            public ResourceInfo(Resource resource)
            {
                JobAttachedTo           = resource.JobAttachedTo;
                ResourceUID             = resource.UID;
                mCosts                  = new Dictionary<string, double>();
                mUtilizationCount       = resource.UtilizationCount.DisplayValue;
                DisplayedUnitOfMeasureUID   = resource.DisplayedUnitOfMeasureUID;
                DisplayedCurrencyUID        = resource.DisplayedCurrencyUID;
            }

            /// <summary>
            /// Overwrites any earlier value stored for the same field name.
            /// </summary>
            public void SetCost(string fieldName, double value)
            {
                mCosts[fieldName] = value;
            }

            /// <summary>
            /// Returns 0 for a null or empty name or a name that was never set, so summaries treat
            /// a missing cost as zero.
            /// </summary>
            public double GetCost(string fieldName)
            {
                if(string.IsNullOrEmpty(fieldName) || !mCosts.ContainsKey(fieldName))
                    return 0;

                return mCosts[fieldName];
            }

            #region ICustomSummaryObject Members

            public Job JobAttachedTo { get; }

            public Guid DisplayedUnitOfMeasureUID { get; }

            public Guid DisplayedCurrencyUID { get; }

            /// <summary>
            /// Always reports ready, because RefreshGrid stores all costs before it reattaches the
            /// summary handler.
            /// </summary>
            public bool IsReadyForCustomSummary(string fieldName, bool isUnitOfMeasureDependent, bool isCollapsed)
            {
                return true;
            }

            /// <summary>
            /// Only the UtilizationCount column has its own value. Any other column name goes
            /// through GetCost, so a column that is not a cost column yields 0.
            /// </summary>
            public object GetPropertyValueForCustomSummary(ColumnInfo info, bool isCollapsed)
            {
                if("UtilizationCount" == info.mColumnName)
                    return mUtilizationCount;
                else
                    return GetCost(info.mColumnName);
            }

            /// <summary>
            /// Looks up the factory on every access rather than storing it.
            /// </summary>
            public BusinessObjectFactory Factory => ResourceCostFactory.GetFactory();

            #endregion
        }

        /// <summary>
        /// Only caches the factories; the grid stays empty until Init runs.
        /// </summary>
        public ResourceUtilizationRegisterDialog() : base()
        {
            mResourceFactory        = ResourceFactory.GetFactory();
            mResourceCostFactory    = ResourceCostFactory.GetFactory();
            mEmploymentFactory      = EmploymentFactory.GetFactory();
        }

        /// <summary>
        /// Init the dialog
        /// </summary>
        /// <param name="job"></param>
        public void Init(Job job, BusinessObjectFactory factory)
        {
            // The order matters: the columns must exist before RefreshGrid, because RefreshGrid
            // derives mSpecificColumns from the grid's columns.
            mJob = job;

            PopulateGridColumns();
            RefreshGrid();

            // Its CustomDisplayStyle callback marks hyperlink cells in UserField columns.
            mStyleController = new GridCellStyleController(gridResources, new object[2]);
            mStyleController.CustomDisplayStyle += HandleCustomDisplayStyle;

            mHyperlinkHelper = new GridHyperlinkHelper(gridResources, ResourceFactory.GetFactory());

            ((ActionManager) ActionManager).AddActionConsumer(DirectReportPrintManager.Instance, gridResources.PrimaryView, null);
            ((ActionManager) ActionManager).AddActionConsumer(GridClipboardHelper.Instance, gridResources.PrimaryView, null);
            ((ActionManager) ActionManager).AddActionConsumer(ExcelRegisterExport.Instance, gridResources.PrimaryView, null);
            // Appends the job's code and description to the window caption.
            mCaptionController.CustomizeFormCaption += mCaptionController_CustomizeFormCaption;

            // Formats the currency columns of each row in that row's resource currency.
            gridResources.PrimaryView.CustomColumnDisplayText       += HandleCustomColumnDisplayText;
            gridResources.PrimaryView.ColumnChanged                 += HandlePrimaryViewColumnChanged;
            // These two subscriptions are on shared singletons and are removed in HDDispose.
            CurrencyFactory.GetFactory().JobDefaultCurrencyChanged  += HandleJobDefaultCurrencyChanged;
            AppConfiguration.Instance.CurrentDisplayCurrencyChanged += HandleCurrentDisplayCurrencyChanged;

            // Registers the grid with ResourceCostFactory as an updateable for this job; HDDispose
            // removes it.
            mResourceCostFactory.AddUpdateable(mJob, gridResources);
            // Subscribed before LoadLayout, so any ViewLoaded raised while the saved view manager
            // initialises reaches HandleViewLoaded.
            gridResources.ViewLoaded += HandleViewLoaded;
            LoadLayout();
        }

        /// <summary>
        /// Rebuilds the whole grid, because the values stored in the rows are converted to the
        /// display currency when they are built. Events for other jobs and events after disposal
        /// are ignored.
        /// </summary>
        private void HandleCurrentDisplayCurrencyChanged(object sender, CurrentDisplayCurrencyChangedEventArgs e)
        {
            if (IsHDDisposed)
                return;

            // With no job, mJob?.Code is null, so only an event whose JobCode is also null gets
            // past this check.
            if (e.JobCode != mJob?.Code)
                return;

            if (GuiThreadInvoker.InvokeRequired)
            {
                // Posts this same handler with the same arguments to the GUI thread; there
                // InvokeRequired is false and RefreshGrid runs.
                GuiThreadInvoker.BeginInvoke(new EventHandler<CurrentDisplayCurrencyChangedEventArgs>(HandleCurrentDisplayCurrencyChanged), new object[] { sender, e });
                return;
            }

            RefreshGrid();
        }

        /// <summary>
        /// Only the first cost category column (field "_UnitCost@0") gets its caption rebuilt with
        /// the total caption format; all other columns are left alone.
        /// </summary>
        private void HandlePrimaryViewColumnChanged(object sender, EventArgs e)
        {
            var column = (GridColumn)sender;
            if ("_UnitCost@0" == column.FieldName)
            {
                var info        = ResourceCostFactory.GetFactory().GetColumnInfo(column.FieldName);
                column.Caption  = string.Format(UIContent.ResourceUtilizationRegisterDialogColumnCaptionTotalFormat, info.mCaption);
            }
        }

        /// <summary>
        /// Assumes Init has run, since mHyperlinkHelper is created there. Undoes the updateable
        /// registration and the singleton subscriptions from Init before the base disposal.
        /// </summary>
        public override void HDDispose()
        {
            mHyperlinkHelper.Dispose();
            mResourceCostFactory.RemoveUpdateable(mJob, gridResources);
            CurrencyFactory.GetFactory().JobDefaultCurrencyChanged -= HandleJobDefaultCurrencyChanged;
            AppConfiguration.Instance.CurrentDisplayCurrencyChanged -= HandleCurrentDisplayCurrencyChanged;
            base.HDDispose();
        }

        /// <summary>
        /// Recomputes only the summaries, not the row values. It acts only when the dialog is live
        /// and the job matches mJob, and posts itself to the GUI thread when needed.
        /// </summary>
        private void HandleJobDefaultCurrencyChanged(Job job)
        {
            if (!IsHDDisposed && (mJob == job))
            {
                if (GuiThreadInvoker.InvokeRequired)
                {
                    GuiThreadInvoker.BeginInvoke(new Action<Job>(HandleJobDefaultCurrencyChanged), new object[] { job });
                    return;
                }

                gridResources.PrimaryView.UpdateSummary();
            }
        }

        /// <summary>
        /// Formats double cells in currency-dependent columns using the displayed currency of the
        /// row's resource. "UnitCostScale2" and "BillingRate1" take their column info from the
        /// resource factory, "_UnitCost@3" from the resource cost factory. The leading underscore
        /// keeps "_UnitCost@" from matching StartsWith("UnitCost"). Other columns keep their
        /// default text.
        /// </summary>
        private void HandleCustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs e)
        {
            GridViewEx gridView = (GridViewEx)sender;

            if (e.Column != null && e.Value is double)
            {
                BusinessObjectFactory factory = null;
                if (e.Column.FieldName.StartsWith("UnitCost") || e.Column.FieldName.Contains("Billing"))
                    factory = mResourceFactory;
                else if (e.Column.FieldName.StartsWith("_UnitCost@"))
                    factory = mResourceCostFactory;

                if (factory != null)
                {
                    ColumnInfo columnInfo = factory.GetColumnInfo(e.Column.FieldName);
                    if (columnInfo != null)
                    {
                        if (columnInfo.mIsCurrencyDependentColumn)
                        {
                            // The event supplies a data source index, while GetResource expects a
                            // view row handle, so the index is converted first.
                            var rowHandle = gridView.GetRowHandle(e.ListSourceRowIndex);
                            Resource resource = GetResource(gridView, rowHandle);
                            ICurrency displayedCurrency = resource == null ? null : resource.DisplayedCurrency;
                            // A missing or deleted resource has no currency, so the value is
                            // formatted with FieldFormat.None and no currency symbol.
                            if (displayedCurrency != null)
                                e.DisplayText = DecimalPrecisionController.FormatValue(columnInfo.DecimalPrecision, columnInfo.FieldFormat, displayedCurrency, e.Value);
                            else
                                e.DisplayText = DecimalPrecisionController.FormatValue(columnInfo.DecimalPrecision, FieldFormat.None, null, e.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for an invalid row handle, for an unknown UID and for a resource marked
        /// deleted. It reads ResourceUID from the DataRowView behind the row.
        /// </summary>
        private Resource GetResource(GridView view, int rowHandle)
        {
            Resource result = null;

            if (GridControlEx.IsValidRow(view, rowHandle))
            {
                result = mResourceFactory.GetResource(mJob, (Guid)((DataRowView)view.GetRow(rowHandle))["ResourceUID"]);
                if (result != null && result.IsDeleted)
                    result = null;
            }

            return result;
        }

        /// <summary>
        /// Returns null while no job is set; otherwise it adds the job's readable code and
        /// description to the proposed caption.
        /// </summary>
        private string mCaptionController_CustomizeFormCaption(CaptionController sender, Form form, string proposedCaption)
        {
            if (mJob == null)
                return null;

            return CaptionController.AddJobInfoToCaption(proposedCaption, mJob.ReadableCode, mJob.Description);
        }

        /// <summary>
        /// Handles only the "PrintReport" and "PreviewReport" identifiers and needs mJob to be set.
        /// </summary>
        private void HandlePrintAction(object sender, ActionEventArgs e)
        {
            if (e.Action.Identifier == "PrintReport")
            {
                DirectReportPrintManager.Instance.PrintReport(gridResources, mJob.Code, mJob.Description, ActionDestinationRepository.Instance.GetDescription(this));
            }
            else if (e.Action.Identifier == "PreviewReport")
            {
                DirectReportPrintManager.Instance.PreviewReport(gridResources, mJob.Code, mJob.Description, ActionDestinationRepository.Instance.GetDescription(this));
            }
        }

        /// <summary>
        /// Opens the previous view if one is saved under mTableName, and falls back to the standard
        /// view otherwise. The report option is hidden while selection mode is active.
        /// </summary>
        private void LoadLayout()
        {
            ArrayList viewNames = Utility.GetViewNames(mTableName, gridResources);

            string defaultView;
            if(viewNames.Contains(PreDefinedSpecialView.Instance.PreviousView))
                defaultView = PreDefinedSpecialView.Instance.PreviousView;
            else
                defaultView = PreDefinedSpecialView.Instance.DisplayStandardView;

            gridResources.SavedViewManager.Init(mTableName, gridResources, false, defaultView);
            gridResources.SavedViewManager.ShowReportOption = !IsSelectionModeActive;
        }

        /// <summary>
        /// Saves the layout under mTableName whenever the dialog is hidden, the same name that
        /// LoadLayout reads from.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);

            if (!Visible)
                Utility.SaveGridLayout(null, mTableName, gridResources);
        }

        /// <summary>
        /// Called from Init and again after each saved view loads. It reuses the ResourceTypeString
        /// and ResourceUID-D columns if they exist, and pins and sorts them only when one was
        /// missing, so a loaded view keeps its own sorting.
        /// </summary>
        private void PopulateGridColumns()
        {
            GridControlEx gridControl = gridResources;
            gridControl.BeginUpdate();

            gridControl.PrimaryView.GroupSummary.Clear(); // need to clear summaries for populating grid since Columns.Clear doesn't clear summaries, so duplication would etc.

            GridColumn resourceTypeColumn   = gridControl.PrimaryView.Columns.ColumnByFieldName("ResourceTypeString");
            GridColumn resourceUIDcolumn    = gridControl.PrimaryView.Columns.ColumnByFieldName("ResourceUID-D");

            // True when either key column had to be created, which is treated as a fresh layout.
            bool newView = resourceTypeColumn == null || resourceUIDcolumn == null;

            if(resourceTypeColumn == null)
            {
                string resourceTypeFieldName = "ResourceTypeString";
                resourceTypeColumn          = gridControl.AddColumn(
                    gridControl.PrimaryView,
                    resourceTypeFieldName,
                    ColumnCaptionManager.GetColumnCaption(mResourceCostFactory.TableName, resourceTypeFieldName));
            }
            else
                resourceTypeColumn.Caption  = ColumnCaptionManager.GetColumnCaption(mResourceCostFactory.TableName, "ResourceTypeString");

            // The caption is set only when the column is created here; HandleViewLoaded sets it
            // again for views that were loaded.
            if(resourceUIDcolumn == null)
            {
                string resourceUIDFieldName = "ResourceUID-D";
                resourceUIDcolumn = gridControl.AddColumn(
                    gridControl.PrimaryView,
                    resourceUIDFieldName,
                    ColumnCaptionManager.GetColumnCaption(mResourceCostFactory.TableName, "ResourceUID"),
                    -1);    // so that grouping or other views won't mess it up
            }

            if(newView)
            {
                resourceUIDcolumn.Fixed     = FixedStyle.Left;
                resourceTypeColumn.Fixed    = FixedStyle.Left;

                int index = 0;
                // Rows sort by resource type and then by resource, in visible positions 0 and 1.
                resourceTypeColumn.SortIndex = resourceTypeColumn.VisibleIndex = index;
                resourceUIDcolumn.SortIndex  = resourceUIDcolumn.VisibleIndex  = ++index;

                resourceTypeColumn.SortOrder    = ColumnSortOrder.Ascending;
                resourceUIDcolumn.SortOrder     = ColumnSortOrder.Ascending;
            }

            // Adds a count of resources to the footer and to each group row.
            AddColumnSummary(resourceUIDcolumn, SummaryItemType.Count, "{0:n0}");

            SetupResourceColumn(mResourceCostFactory, "ResourceFileString");
            SetupResourceColumn(mResourceCostFactory, "ResourceDescription");
            SetupResourceColumn(mResourceCostFactory, "OrganizationalCategoryString");
            SetupResourceColumn(mResourceCostFactory, "GeographicAreaString");
            SetupResourceColumn(mResourceCostFactory, "WageZoneString");
            SetupResourceColumn(mResourceCostFactory, "QuoteGroupString");
            SetupResourceColumn(mResourceCostFactory, "QuotedCompanyName");
            SetupResourceColumn(mResourceCostFactory, "AccountCodeString");
            SetupResourceColumn(mResourceCostFactory, "CostDriverString");
            SetupResourceColumn(mResourceCostFactory, "CostCurveString");
            SetupResourceColumn(mResourceCostFactory, "Tag1String");
            SetupResourceColumn(mResourceCostFactory, "Tag2String");
            SetupResourceColumn(mResourceCostFactory, "Tag3String");
            SetupResourceColumn(mResourceCostFactory, "UnitOfMeasureString");

            // Overloads with a precision and a format also pass mDpController; the plain overload
            // sets up text columns.
            SetupResourceColumn(mResourceCostFactory, "DefaultQuantity", DecimalPrecision.CostSummary, FieldFormat.None);

            // resource fields
            SetupResourceColumn(mResourceFactory, "WastePercent", DecimalPrecision.ShortPercent, FieldFormat.Percent);
            SetupResourceColumn(mResourceFactory, "ProductivityFactor", DecimalPrecision.CostSummary, FieldFormat.None);

            SetupResourceColumn(mResourceCostFactory, "CurrencyString");

            SetupResourceColumn(mResourceFactory, "MinorityGoalAllowance", DecimalPrecision.CostSummary, FieldFormat.None);

            SetupCheckResourceColumn(mResourceFactory, "IsTaxStandard");

            SetupResourceColumn(mResourceFactory, "SalesTaxRate", DecimalPrecision.CostSummary, FieldFormat.None);

            SetupResourceColumn(mResourceCostFactory, "FuelType");
            SetupResourceColumn(mResourceFactory, "FuelConsumption", DecimalPrecision.CostSummary, FieldFormat.None);
            SetupResourceColumn(mResourceFactory, "FuelTypeUnitOfMeasureName");
            SetupResourceColumn(mResourceCostFactory, "FuelAccountCodeString");

            // These currency columns are the ones HandleCustomColumnDisplayText formats, because
            // their names start with "UnitCost" or contain "Billing".
            SetupResourceColumn(mResourceFactory, "UnitCost", DecimalPrecision.CostSummary, FieldFormat.Currency);
            SetupResourceColumn(mResourceFactory, "UnitCostScale2", DecimalPrecision.CostSummary, FieldFormat.Currency);
            SetupResourceColumn(mResourceFactory, "UnitCostScale3", DecimalPrecision.CostSummary, FieldFormat.Currency);
            SetupResourceColumn(mResourceFactory, "BillingRate1", DecimalPrecision.CostSummary, FieldFormat.Currency);
            SetupResourceColumn(mResourceFactory, "BillingRate2", DecimalPrecision.CostSummary, FieldFormat.Currency);
            SetupResourceColumn(mResourceFactory, "BillingRate3", DecimalPrecision.CostSummary, FieldFormat.Currency);

            // utilization fields
            SetupResourceColumnWithSummary(mResourceFactory, "UtilizationCount", DecimalPrecision.CostSummary, FieldFormat.None, SummaryItemType.Sum, "{0:n}");
            // PeriodType is text and has no summary.
            SetupResourceColumn(mResourceFactory, "PeriodType");
            SetupResourceColumnWithSummary(mResourceFactory, "AmountPerPeriod", DecimalPrecision.CostSummary, FieldFormat.Currency, SummaryItemType.Sum, "{0:c}");
            // These columns all get the same precision, no field format and a summed "{0:n}"
            // summary.
            string[] additionalColumns = new string[] { "HoursPerPeriod", "UtilizedDays", "UtilizedWeeks", "UtilizedMonths", "UtilizedYears" };
            for (int i = 0; i < additionalColumns.Length; i++)
            {
                string column = additionalColumns[i];
                SetupResourceColumnWithSummary(mResourceFactory, column, DecimalPrecision.CostSummary, FieldFormat.None, SummaryItemType.Sum, "{0:n}");
            }

            // Index 0 gets the total caption format and every other category uses its plain
            // caption through "{0}".
            ResourceDetailRegisterUtility.PopulateCostCategoryColumns(mJob, gridControl, mDpController, true, x => x.Index == 0 ? UIContent.ResourceUtilizationRegisterDialogColumnCaptionTotalFormat : "{0}");

            // System Fields
            SetupResourceColumn(mResourceFactory, "UserField1");
            // The UserField columns are the ones HandleCustomDisplayStyle checks for hyperlinks.
            SetupResourceColumn(mResourceFactory, "UserField2");
            SetupResourceColumn(mResourceFactory, "UserField3");
            SetupResourceColumn(mResourceFactory, "UserField4");
            SetupResourceColumn(mResourceFactory, "UserField5");
            SetupResourceColumn(mResourceFactory, "UserField6");
            SetupResourceColumn(mResourceFactory, "UserField7");
            SetupResourceColumn(mResourceFactory, "UserField8");
            SetupResourceColumn(mResourceFactory, "UserField9");
            SetupResourceColumn(mResourceFactory, "UserField10");

            // Uses the grid's memo editor so long notes can be shown.
            SetupMemoResourceColumn(mResourceFactory, "Notes");

            SetupResourceColumn(mResourceFactory, "SourceJobCode");
            SetupResourceColumn(mResourceFactory, "SourceSystemName");
            SetupResourceColumn(mResourceFactory, "LastChanged");
            SetupResourceColumn(mResourceFactory, "LastChangedBy");

            // Matches the BeginUpdate at the top, so the grid redraws once after all columns are
            // set up.
            gridControl.EndUpdate();
        }

        /// <summary>
        /// The grid column it returns is what SetupResourceColumnWithSummary attaches a summary to.
        /// </summary>
        private GridColumn SetupResourceColumn(BusinessObjectFactory factory, string columnName, DecimalPrecision decimalPrecision, FieldFormat fieldFormat)
        {
            return ResourceDetailRegisterUtility.SetupResourceColumn(gridResources, mDpController, factory, columnName, decimalPrecision, fieldFormat);
        }

        private GridColumn SetupResourceColumn(BusinessObjectFactory factory, string columnName)
        {
            return ResourceDetailRegisterUtility.SetupResourceColumn(gridResources, factory, columnName);
        }

        /// <summary>
        /// Sets the column's footer summary and adds a matching group summary. Because
        /// PopulateGridColumns clears GroupSummary first, calling it again does not stack
        /// duplicates.
        /// </summary>
        private void AddColumnSummary(GridColumn column, SummaryItemType summaryType, string displayFormat)
        {
            column.SummaryItem.SummaryType      = summaryType;
            column.SummaryItem.FieldName        = column.FieldName;
            column.SummaryItem.DisplayFormat    = displayFormat;
            gridResources.PrimaryView.GroupSummary.Add(column.SummaryItem.SummaryType, column.SummaryItem.FieldName, column, column.SummaryItem.DisplayFormat);
        }

        /// <summary>
        /// Combines column setup with a footer and group summary of the given type and format.
        /// </summary>
        private void SetupResourceColumnWithSummary(BusinessObjectFactory factory, string columnName, DecimalPrecision decimalPrecision, FieldFormat fieldFormat, SummaryItemType summaryType, string displayFormat)
        {
            GridColumn column = SetupResourceColumn(factory, columnName, decimalPrecision, fieldFormat);
            AddColumnSummary(column, summaryType, displayFormat);
        }

        /// <summary>
        /// Shows the column with the grid's check box editor.
        /// </summary>
        private GridColumn SetupCheckResourceColumn(BusinessObjectFactory factory, string columnName)
        {
            return ResourceDetailRegisterUtility.SetupResourceColumn(gridResources, factory, columnName, gridResources.CheckEditor);
        }

        private GridColumn SetupMemoResourceColumn(BusinessObjectFactory factory, string columnName)
        {
            return ResourceDetailRegisterUtility.SetupResourceColumn(gridResources, factory, columnName, gridResources.MemoEditor);
        }

        /// <summary>
        /// Detaches the custom summary handler while mResourceInfos and the table are rebuilt, and
        /// reattaches it once both are complete.
        /// </summary>
        private void RefreshGrid()
        {
            gridResources.PrimaryView.CustomSummaryValue -= HandleCustomSummaryValue;

            gridResources.BeginUpdate();

            mResourceInfos.Clear();

            // The grid is unbound before the old table is disposed, so it never points at a
            // disposed table.
            if(mTable != null)
            {
                gridResources.DataSource = null;
                mTable.Dispose();
            }

            // For example, "ResourceUID-D" becomes "ResourceUID". Fields starting with "_", such
            // as "_UnitCost@0", are skipped, as are names unknown to the cost factory and repeats.
            // "UID" comes first and "WageScale" is always appended.
            if(mSpecificColumns == null)
            {
                List<string> specificColumns = new List<string>();
                specificColumns.Add("UID");
                foreach (GridColumn column in gridResources.PrimaryView.Columns)
                {
                    string mappingName = column.FieldName.Replace("-D", "");
                    if(!mappingName.StartsWith("_") && mResourceCostFactory.GetColumnInfo(mappingName) != null && !specificColumns.Contains(mappingName))
                    {
                        specificColumns.Add(mappingName);
                    }                    
                }
                // need to add WageScale so they get included, cannot add to grid
                specificColumns.Add("WageScale");
                mSpecificColumns = specificColumns.ToArray();
            }

            // Rows are limited by the filter expression "WageScale=1".
            mTable = ResourceCostFactory.GetFactory().GetReportDataTable(mJob.Code, null, "WageScale=1", mSpecificColumns);

            if(mTable != null)
            {
                mTable              = mTable.Copy(); // the Dataview on GridControl causes table to be readonly and cannot add columns
                mTable.TableName    = mTableName;
                
                // Suspends notifications and constraint checks during the bulk fill; EndLoadData
                // below turns them back on.
                mTable.BeginLoadData();

                // These columns are not requested from the report; they are filled per row from
                // the Resource object.
                mTable.Columns.Add("UnitCost", typeof(double));
                mTable.Columns.Add("UnitCostScale2", typeof(double));
                mTable.Columns.Add("UnitCostScale3", typeof(double));
                mTable.Columns.Add("BillingRate1", typeof(double));
                mTable.Columns.Add("BillingRate2", typeof(double));
                mTable.Columns.Add("BillingRate3", typeof(double));
                mTable.Columns.Add("PeriodType", typeof(string));
                mTable.Columns.Add("AmountPerPeriod", typeof(double));
                mTable.Columns.Add("HoursPerPeriod", typeof(double));
                // One double column per cost category. This needs IndexedColumnNames to have at
                // least NumberOfCostCategories entries.
                for (int i = 0; i < CostCategoryManager.NumberOfCostCategories; i++)
                {
                    mTable.Columns.Add(ResourceDetailRegisterUtility.IndexedColumnNames[i], typeof(double));
                }

                foreach (DataRow row in mTable.Rows)
                {
                    // A row whose resource is not found keeps only the report values and gets no
                    // ResourceInfo, so GetResourceInfo returns null for it.
                    Resource resource = mResourceFactory.GetResource(mJob, (Guid)row["ResourceUID"]);
                    if(resource != null)
                    {
                        row.BeginEdit();

                        row["ResourceTypeString"]   = resource.ResourceTypeString;
                        row["ResourceDescription"]  = resource.Description;
                        // Without a resource file the ResourceFileString value from the report is
                        // left in place.
                        if (resource.ResourceFile != null)
                        {
                            row["ResourceFileString"] = resource.ResourceFile.Description;
                        }
                        // Rates are stored as displayed values, which is why a change of display
                        // currency needs a full refresh.
                        row["UnitCost"]             = resource.GetDisplayedUnitCostValue(resource.UnitCost);
                        row["UnitCostScale2"]       = resource.GetDisplayedUnitCostValue(resource.UnitCostScale2);
                        row["UnitCostScale3"]       = resource.GetDisplayedUnitCostValue(resource.UnitCostScale3);
                        row["BillingRate1"]         = resource.GetDisplayedUnitCostValue(resource.BillingRate1);
                        row["BillingRate2"]         = resource.GetDisplayedUnitCostValue(resource.BillingRate2);
                        row["BillingRate3"]         = resource.GetDisplayedUnitCostValue(resource.BillingRate3);
                        row["UtilizationCount"]     = resource.UtilizationCount.DisplayValue;
                        row["PeriodType"]           = resource.PeriodType;
                        row["AmountPerPeriod"]      = resource.AmountPerPeriod;
                        row["HoursPerPeriod"]       = resource.HoursPerPeriod;

                        double[] costs              = CostCategoryManager.CreateCostsArray();
                        // Cost contributions from every qualifying employment of the resource add
                        // up into one costs array.
                        foreach (Employment employment in mEmploymentFactory.GetEmployments(mJob, resource))
                        {
                                                                        //don't get cost of change orders, progress-earned, or suspended items
                            if(employment.CostItem.IsCBSItem && employment.CostItem.CostSource.IsDetail && !employment.CostItem.IsSuspended)
                                employment.GetCostContribution(costs, false, false, null);
                        }

                        ResourceInfo info;
                        // A resource that appears on more than one row reuses its existing info,
                        // and SetCost below overwrites it with the freshly computed totals.
                        if (!mResourceInfos.TryGetValue(resource.UID, out info) || info == null)
                        {
                            info = new ResourceInfo(resource);
                            mResourceInfos[resource.UID] = info;
                        }

                        // The ResourceInfo receives the raw cost costs[i] and the row cell
                        // receives its displayed value. For i = 0, IndexedColumnNames[0] gets
                        // costs[0] both ways.
                        for(int i = 0; i < ResourceDetailRegisterUtility.IndexedColumnNames.Length; i++)
                        {
                            string indexedColumnName = ResourceDetailRegisterUtility.IndexedColumnNames[i];
                            info.SetCost(indexedColumnName,costs[i]);
                            row[indexedColumnName]  = resource.GetDisplayedTotalCostValue(costs[i]);
                        }

                        row.EndEdit();
                    }
                }
                mTable.EndLoadData();

                // Bound only after EndLoadData, so the grid sees the finished table.
                gridResources.SetDataSource(mTable);
            }

            gridResources.EndUpdate();

            // UpdateSummary forces the summaries to recompute from the rebuilt ResourceInfo
            // entries.
            gridResources.PrimaryView.CustomSummaryValue += HandleCustomSummaryValue;
            gridResources.PrimaryView.UpdateSummary();

            //clear the table pools
            BusinessObjectFactory.ClearReportDataTables(mJob.Code);
        }

        /// <summary>
        /// Maps the row of a summary callback to its ResourceInfo. It returns null when the data
        /// object is not a DataRowView or its UID has no entry.
        /// </summary>
        private ICustomSummaryObject GetResourceInfo(GridViewEx v, GridViewEx.CustomSummaryValueEventArgs e)
        {
            DataRowView row = e.DataObject as DataRowView;
            if (row != null)
            {
                Guid resourceUID = (Guid)row["ResourceUID"];
                if (mResourceInfos.ContainsKey(resourceUID))
                    return mResourceInfos[resourceUID];
            }

            return null;
        }
        /// <summary>
        /// Created lazily on first use and reused, so the calculator receives the same delegate on
        /// every call.
        /// </summary>
        private Func<GridViewEx, GridViewEx.CustomSummaryValueEventArgs, ICustomSummaryObject> mGetBODelegate;
        /// <summary>
        /// Leaves the summary value to CustomGridSummaryCalculator, which reads each row's values
        /// through GetResourceInfo.
        /// </summary>
        private void HandleCustomSummaryValue(GridViewEx sender, GridViewEx.CustomSummaryValueEventArgs e)
        {
            if (mGetBODelegate == null)
                mGetBODelegate = GetResourceInfo;

            CustomGridSummaryCalculator.Calculate(sender, mGetBODelegate, e);
        }

        /// <summary>
        /// A loaded view may carry columns of its own, so the columns are rebuilt and the resource
        /// caption reset. Then every grid column with no matching column in mTable is dropped. This
        /// relies on mTable having been set by an earlier RefreshGrid.
        /// </summary>
        private void HandleViewLoaded(GridViewEx gridView)
        {
            PopulateGridColumns();

            GridColumn resourceColumn   = gridResources.PrimaryView.Columns.ColumnByFieldName("ResourceUID-D");
            if(resourceColumn != null)
            {
                resourceColumn.Caption = ColumnCaptionManager.GetColumnCaption(mResourceCostFactory.TableName, "ResourceUID");
            }

            // ToList takes a snapshot first, because removing columns while the collection is
            // being enumerated would break the enumeration.
            gridResources.PrimaryView.Columns.Cast<GridColumn>().Where(primaryViewColumn => { 
                return !mTable.Columns.Contains(primaryViewColumn.FieldName); }
                ).ToList().ForEach(RemoveColumn);
        }

        /// <summary>
        /// A null column is ignored.
        /// </summary>
        private void RemoveColumn(GridColumn gridColumn)
        {
            if (gridColumn != null) {
                gridResources.PrimaryView.Columns.Remove(gridColumn);
            }
        }

        /// <summary>
        /// Only UserField cells of data rows can become hyperlinked, and only when the value is a
        /// valid hyperlink; a null value is tested as an empty string.
        /// </summary>
        private DisplayStyle HandleCustomDisplayStyle(GridColumn column, object row)
        {
            DisplayStyle result = DisplayStyle.Normal;

            if (row is DataRowView)
            {
                if (column != null && column.FieldName.StartsWith("UserField", StringComparison.CurrentCulture))
                {
                    object value = ((DataRowView)row)[column.FieldName];
                    if (Utility.IsValidHyperlink(value == null ? string.Empty : value.ToString()))
                        result = result | DisplayStyle.HyperLinked;
                }
            }
            return result;
        }

        /// <summary>
        /// Saves the extended column filters by field name before the rebuild and puts them back on
        /// same-named columns afterwards. Columns that no longer exist are skipped, and only
        /// ColumnFilterInfoEx entries with a non-null Filter are kept.
        /// </summary>
        private void HandleRefresh(object sender, EventArgs e)
        {
            Hashtable filters = new Hashtable();

            for (int index = 0; index < gridResources.PrimaryView.Columns.Count; index++)
            {
                ColumnFilterInfoEx filterInfo = gridResources.PrimaryView.Columns[index].FilterInfo as ColumnFilterInfoEx;

                if(filterInfo != null && filterInfo.Filter != null)
                {
                    filters[gridResources.PrimaryView.Columns[index].FieldName] = filterInfo;
                }
            }

            RefreshGrid();

            foreach (string column in filters.Keys)
            {
                GridColumn gridColumn = gridResources.PrimaryView.Columns[column];

                if (gridColumn != null)
                {
                    gridColumn.FilterInfo = (ColumnFilterInfoEx)filters[column];
                }
            }
        }
    }
    
}
