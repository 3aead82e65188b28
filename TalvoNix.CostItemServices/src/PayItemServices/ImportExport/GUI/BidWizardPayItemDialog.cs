namespace TalvoNix.PayItemServices.ImportExport.GUI
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Data;
  using System.Data.SqlClient;
  using System.Linq;
  using System.Windows.Forms;
  using TalvoNix.CostItemServices;
  using TalvoNix.DataAccess;
  using TalvoNix.JobServices;
  using TalvoNix.JobServices.GUI;
  using TalvoNix.UnitConversionServices;
  using TalvoNix.UserInterface;
  using TalvoNix.UtilityServices.Configuration;
  using DevExpress.Data;
  using DevExpress.XtraGrid;
  using DevExpress.XtraGrid.Columns;
  using DevExpress.XtraGrid.Views.Base;
  using DevExpress.XtraGrid.Views.Grid;
  using DevExpress.XtraEditors.Repository;

  public class BidWizardPayItemDialog : BidWizardPayItemForm
  {
    #region Constants
    private const bool IncludeByDefault = false;
    private static readonly string[] mPayItemReportTableColumns = new string[] { "UID", "PositionCode", "ParentUID", "HiddenSort", "PayItemID", "LineID", "Description", "OriginalPayQuantity", "OriginalForecastQuantity", "UserTag1UID", "UserTag2UID", "UserTag3UID", "UserTag4UID", "UserTag5UID", "UserTag6UID", "UserTag7UID", "UserTag8UID", "UserTag9UID", "UserTag10UID", "UnitOfMeasureUID", "AlternateUnitOfMeasureUID", "UserDefined1", "UserDefined2", "UserDefined3", "UserDefined4", "UserDefined5", "UserDefined6", "UserDefined7", "UserDefined8", "UserDefined9", "UserDefined10" };
    private static readonly string[] mCostItemReportTableColumns = new string[] { "UID", "ParentUID", "PayItemUID", "PredefinedID", "Code", "Description", "WbsCode", "HiddenSort", "TakeOffQuantity", "QuantityDriverUID", "UnitOfMeasureUID", "AlternateUnitOfMeasureUID", "UserTag1UID", "UserTag2UID", "UserTag3UID", "UserTag4UID", "UserTag5UID", "UserTag6UID", "UserTag7UID", "UserTag8UID", "UserTag9UID", "UserTag10UID", "UserTag11UID", "UserTag12UID", "UserTag13UID", "UserTag14UID", "UserTag15UID" };
    private static Guid mUnassignedGuid = Guid.NewGuid();
    private const string UnassignedGroupNumberText = "Z";
    #endregion

    #region Fields
    private DataSet mDataSet;
    private DataTable mPayItemTable;
    private DataTable mCostItemTable;
    private Hashtable mCostItemsByPayItemUid = new Hashtable();
    private Hashtable mCostItemsByJobCodeAndParentUid = new Hashtable();
    private GridCellStyleController mStyleController;
    private CollapsibleGridController mCollapsibleGridController;
    private DataColumnChangeEventHandler mPayItemColumnChangingHandler;
    private DataColumnChangeEventHandler mCostItemColumnChangingHandler;
    private DataColumnChangeEventHandler mPayItemColumnChangedHandler;
    private DataColumnChangeEventHandler mCostItemColumnChangedHandler;
    private string mErrorPayItems;
    private bool mEntriesValidated;
    private bool mColumnChangedHandlersEnabled;
    private ArrayList mReadOnlyUnassignedColumns = new ArrayList(new string[] { "Description", "OriginalForecastQuantity", "OriginalPayQuantity", "PositionCode" });
    private bool mWarnAboutLosingModifiedQuantities;
    internal static bool mRebuildIncludedCostItems = false;
    private List<string> mPreviousMatchedCostItems = null;
    #endregion

    // ctor()
    public BidWizardPayItemDialog()
      : base()
    {
      btnChangeMatchingRules.Visible = this.CanMatch;
      btnChangeMatchingRules.Click += new EventHandler(btnChangeMatchingRules_Click);
      btnToggle.Click += new EventHandler(btnToggle_Click);

      mCollapsibleGridController = new CollapsibleGridController(gridPayItems, null);
      ActionManager.AddActionConsumer(mCollapsibleGridController, gridPayItems.PrimaryView, null);

      PrepareGrid();
    }

    // btnChangeMatchingRules_Click()
    // Displays the dialog for modifying the matching rules.
    void btnChangeMatchingRules_Click(object sender, EventArgs e)
    {
      BidWizardMatchOptionsDialog dialog = new BidWizardMatchOptionsDialog();
      dialog.ShowDialog(this);
      if (dialog.Changed)
      {
        // We need to store the selections so they aren't lost when this table is rebuilt.
        StoreEntries();
        RefreshData();
      }
    }

    // SetIncludeAll()
    // Places a check in the include checkboxes for every pay item and cost item represented
    // by the list.
    private void SetIncludeAll(bool include)
    {
      GridViewEx gridView = (GridViewEx)gridPayItems.FocusedView;
      gridView.HideEditor();
      SetColumnChangeHandlersEnabled(false);
      gridPayItems.BeginUpdate();
      try
      {
        for (int i = 0; i < gridPayItems.PrimaryView.DataRowCount; ++i)
        {
          int rowHandle = gridView.GetVisibleRowHandle(i);
          gridView.SetRowCellValue(i, "Include", include);
          object uid = gridView.GetRowCellValue(rowHandle, "UID");
          DataRow[] costItemRows = mCostItemTable.Select("[PayItemUID] = '" + (uid != null ? uid.ToString() : null) + "' ");
          foreach (DataRow costItemRow in costItemRows)
          {
            costItemRow.BeginEdit();
            costItemRow["Include"] = include;
            costItemRow.EndEdit();
          }
        }
      }
      finally
      {
        gridPayItems.EndUpdate();
      }
      SetColumnChangeHandlersEnabled(true);
      gridView.InvalidateRow(gridView.FocusedRowHandle);
    }

    // btnToggle_Click()
    private void btnToggle_Click(object sender, EventArgs e)
    {
      if (mPayItemTable != null)
      {
        bool include = false;
        for (int i = 0; i < gridPayItems.PrimaryView.DataRowCount; ++i)
        {
          int rowHandle = gridPayItems.PrimaryView.GetVisibleRowHandle(i);
          object val = gridPayItems.PrimaryView.GetRowCellValue(rowHandle, "Include");
          if ((val is bool) && !(bool)val)
          {
            // Check the pay items to be imported
            include = true;
            break;
          }
        }
        SetIncludeAll(include);
      }
    }

    // PrepareGrid()
    // Creates grid columns and loads data.
    private void PrepareGrid()
    {
      gridPayItems.BeginUpdate();
      RefreshData();
      BusinessObjectFactory factory = PayItemFactory.GetFactory();

      gridPayItems.PrimaryView.OptionsView.NewItemRowPosition = NewItemRowPosition.None;

      gridPayItems.PrimaryView.Columns.Clear();

      ArrayList repositoryItemCandidates = new ArrayList();
      GridColumn includeColumn = gridPayItems.AddColumn(gridPayItems.PrimaryView, "Include", UIContent.ColumnCaptionInclude, gridPayItems.CheckEditor, false);
      includeColumn.Fixed = FixedStyle.Left;
      GridColumn payItemIDColumn = this.AddColumn(gridPayItems.PrimaryView, factory, "PayItemID", true);
      payItemIDColumn.Fixed = FixedStyle.Left;
      GridColumn posCodeColumn = AddColumn(gridPayItems.PrimaryView, factory, "PositionCode", true);
      GridColumn parentUid = AddColumn(gridPayItems.PrimaryView, factory, "ParentUID", true);
      parentUid.Visible = false;
      GridColumn lineId = AddColumn(gridPayItems.PrimaryView, factory, "LineID", true);
      lineId.Visible = true;
      AddColumn(gridPayItems.PrimaryView, factory, "Description", false);
      repositoryItemCandidates.Add(AddColumn(gridPayItems.PrimaryView, factory, "OriginalPayQuantity", false));
      repositoryItemCandidates.Add(AddColumn(gridPayItems.PrimaryView, factory, "OriginalForecastQuantity", false));

      AddColumn(gridPayItems.PrimaryView, factory, "UnitOfMeasureUID-D", true);

      for (int i = 1; i <= 10; ++i)
      {
        AddColumn(gridPayItems.PrimaryView, factory, string.Format("UserTag{0}UID-D", i), true);
      }
      for (int i = 1; i <= 10; ++i)
      {
        AddColumn(gridPayItems.PrimaryView, factory, string.Format("UserDefined{0}", i), true);
      }
      // Hidden sort
      gridPayItems.PrimaryView.EnableHiddenSortColumn("HiddenSort", "PositionCode");
      // PosCode sort
      posCodeColumn.SortIndex = 0;
      posCodeColumn.SortOrder = ColumnSortOrder.Ascending;

      gridPayItems.ViewLoaded += new GridControlEx.ViewLoadedHandler(HandleSavedViewLoaded);

      repositoryItemCandidates.AddRange(PrepareDetailGrid());

      foreach (GridColumn column in repositoryItemCandidates)
      {
        mDpController.AddGridColumn(column, DecimalPrecision.Calculated, FieldFormat.None);
      }

      mStyleController = new GridCellStyleController(gridPayItems, factory, CostItemFactory.GetFactory());
      mStyleController.CustomDisplayStyle += new GridCellStyleController.CustomDisplayStyleHandler(HandleGridCustomDisplayStyle);
      mStyleController.ColumnsToColorForLevels = (this.ShowCostItemJobCode) ? 3 : 2;

      // In order toh ave better performance, we register the ColumnChanging and ColumnChanged
      // events after the data is stable in the gird control.
      mPayItemColumnChangingHandler = new DataColumnChangeEventHandler(this.HandlePayItemColumnChanging);
      mCostItemColumnChangingHandler = new DataColumnChangeEventHandler(this.HandleCostItemColumnChanging);
      mPayItemColumnChangedHandler = new DataColumnChangeEventHandler(this.HandlePayItemColumnChanged);
      mCostItemColumnChangedHandler = new DataColumnChangeEventHandler(this.HandleCostItemColumnChanged);
      SetColumnChangeHandlersEnabled(true);

      // Set the turned off columns width to a fixed value so that 10 columns are viewed at a time.
      for (int i = 1; i <= 10; ++i)
      {
        gridPayItems.PrimaryView.Columns[string.Format("UserDefined{0}", i)].Width = 90;
      }

      gridPayItems.PrimaryView.RefreshColumnHeaderHeight();
      gridPayItems.EndUpdate();

      gridPayItems.CheckEditor.EditValueChanged += new EventHandler(CheckEditor_EditValueChanged);
      gridPayItems.FocusedCellChanged += new GridControlEx.FocusedCellChangedHandler(HandleFocusedCellChanged);
      gridPayItems.SavedViewManager.Init("BidWizardPayItems", gridPayItems, false, null, true);
    }

    /// <summary>
    /// Gets whether the Job Code should be displayed as a tree column in the CostItem grid.
    /// </summary>
    private bool ShowCostItemJobCode
    {
      get
      {
        return BidWizard.Instance.Options.ReproduceCostItems && BidWizard.Instance.Options.SourceJobCodesCostItems.Length > 1;
      }
    }

    // PrepareDetailGrid()
    // Process detail view columns for 2nd level grid (cost items).
    private ArrayList PrepareDetailGrid()
    {
      ArrayList repositoryItemCandidates = new ArrayList();
      BusinessObjectFactory factory = CostItemFactory.GetFactory();

      GridViewEx detailView = gridPayItems.GetDetailView(0);
      detailView.Columns.Clear();
      GridColumn includeColumn = gridPayItems.AddColumn(detailView, "Include", "Include", gridPayItems.CheckEditor, false);
      includeColumn.Fixed = FixedStyle.Left;
      if (this.ShowCostItemJobCode)
      {
        gridPayItems.AddColumn(detailView, "JobCode", "Job Code", null, true).Fixed = FixedStyle.Left;
      }
      GridColumn wbsCodeColumn = AddColumn(detailView, factory, "WbsCode", true);
      wbsCodeColumn.Fixed = FixedStyle.Left;
      AddColumn(detailView, factory, "Description", true).Fixed = FixedStyle.Left;
      AddColumn(detailView, factory, "Code", true);
      repositoryItemCandidates.Add(AddColumn(detailView, factory, "TakeOffQuantity", false));

      AddColumn(detailView, factory, "UnitOfMeasureUID-D", true);
      AddColumn(detailView, factory, "UserTag1UID-D", true);
      AddColumn(detailView, factory, "UserTag2UID-D", true);
      AddColumn(detailView, factory, "UserTag3UID-D", true);
      AddColumn(detailView, factory, "UserTag4UID-D", true);
      AddColumn(detailView, factory, "UserTag5UID-D", true);
      AddColumn(detailView, factory, "UserTag6UID-D", true);
      AddColumn(detailView, factory, "UserTag7UID-D", true);
      AddColumn(detailView, factory, "UserTag8UID-D", true);
      AddColumn(detailView, factory, "UserTag9UID-D", true);
      AddColumn(detailView, factory, "UserTag10UID-D", true);
      AddColumn(detailView, factory, "UserTag11UID-D", true);
      AddColumn(detailView, factory, "UserTag12UID-D", true);
      AddColumn(detailView, factory, "UserTag13UID-D", true);
      AddColumn(detailView, factory, "UserTag14UID-D", true);
      AddColumn(detailView, factory, "UserTag15UID-D", true);

      // Position Code sort
      wbsCodeColumn.SortIndex = 0;
      wbsCodeColumn.SortOrder = ColumnSortOrder.Ascending;
      // Hidden sort
      detailView.EnableHiddenSortColumn("HiddenSort", "WbsCode");
      detailView.RefreshColumnHeaderHeight();
      return repositoryItemCandidates;
    }

    // AddColumn()
    private GridColumn AddColumn(GridViewEx view,
      BusinessObjectFactory factory,
      string columnName,
      bool readOnly)
    {
      ColumnInfo info = factory.GetColumnInfo(columnName.Replace("-D", string.Empty));
      return gridPayItems.AddColumn(view, columnName, info.mCaption, -1, gridPayItems.TextEditor, readOnly);
    }

    // RefreshData()
    // Populates the data table records.
    private void RefreshData()
    {
      gridPayItems.BeginUpdate();
      try
      {
        SetColumnChangeHandlersEnabled(false);
        this.PopulatePayItemTable();
        this.PopulateCostItemTable();

        this.Match();

        RebuildIncludedCostItems();

        SetColumnChangeHandlersEnabled(true);
        if (mDataSet == null)
        {
          mDataSet = new DataSet();
          mDataSet.Tables.Add(mPayItemTable);
          mDataSet.Tables.Add(mCostItemTable);
          mDataSet.Relations.Add("MainRelation", mPayItemTable.Columns["UID"], mCostItemTable.Columns["PayItemUID"], false);
          gridPayItems.SetDataSource(mDataSet, "MainRelation");
        }
        else
        {
          // When the dataset is changed, the master/detail views get out of sync. This seems to be a bug.
          // To get around it, we reset the data source before setting it again.
          gridPayItems.SetDataSource(null);
          gridPayItems.SetDataSource(mDataSet, "MainRelation");
        }
      }
      finally
      {
        gridPayItems.EndUpdate();
      }
    }

    /// <summary>
    /// Gets whether this operation supports importing unassigned items from the library.
    /// </summary>
    private bool CanImportUnassignedItems
    {
      get
      {
        return BidWizard.Instance.Options.ReproduceCostItems && 
          (BidWizard.Instance.Options.WizardType != BidWizard.WizardType.NewJob || !BidWizard.Instance.Options.IsUnassignedCostItemsUsingLibrary);
      }
    }

    /// <summary>
    /// Gets whether matching is enabled for copy cost items and pay items.
    /// </summary>
    private bool CanMatch
    {
      get { return BidWizard.Instance.Options.ReproduceCostItems && (BidWizard.Instance.Options.ImportPayItemsFromFile || BidWizard.Instance.Options.SourceJobCodeCostItems != BidWizard.Instance.Options.SourceJobCodePayItems || BidWizard.Instance.Options.SourceJobCodesCostItems.Length > 1); }
    }

    /// <summary>
    /// Will match/link pay items and cost items up by different properties as specified in the Match Options.
    /// </summary>
    private void Match()
    {
      // Match pay items first
      Hashtable importPayItemLookup = new Hashtable();
      if (this.CanMatch)
      {
        this.mCostItemsByPayItemUid.Clear();
        foreach (DataRow payItemRow in this.mPayItemTable.Rows)
        {
          this.mCostItemsByPayItemUid.Add(payItemRow["UID"], new ArrayList());
        }
        ArrayList matchColumns = new ArrayList();
        if ((BidWizard.Instance.Options.PayItemMatchOption & BidWizard.MatchOption.PayItemID) > 0)
        {
          matchColumns.Add("PayItemID");
        }
        if ((BidWizard.Instance.Options.PayItemMatchOption & BidWizard.MatchOption.Description) > 0)
        {
          matchColumns.Add("Description");
        }
        // We don't allow matching on position code. There are time (loading from job code) where
        // unexpected results occur. See Bid Wizard Match Options.

        if (matchColumns.Count > 0)
        {
          // The UIDs of the matched temp cost items will be stored in this List for later reference.
          List<string> matchedCostItemUids = new List<string>();

          // Match the pay items that exist in destination job code.
          foreach (string costJobCode in BidWizard.Instance.Options.SourceJobCodesCostItems)
          {
            // We make one instance query per sub-table 
            // If performance is an issue (it won't likely be and I think I've tested pretty
            // well that it isn't an issue) we can combine into one query.
            DataTable payItemSourceTable = PayItemFactory.GetFactory().GetReportDataTable(costJobCode, null, null, mPayItemReportTableColumns);
            Hashtable tempProcessedSourceTable = new Hashtable();
            foreach (DataRow sourceRow in payItemSourceTable.Rows)
            {
              foreach (DataRow destRow in mPayItemTable.Rows)
              {
                Guid destUid = (Guid)destRow["UID"];
                // A source row is paired with at most one destination row and each destination row
                // with at most one source row; the unassigned row never takes part. The first
                // matching destination in table order wins, so duplicate IDs leave later
                // duplicates unmatched.
                if (!mUnassignedGuid.Equals(destUid) && !tempProcessedSourceTable.ContainsKey(sourceRow["UID"]) && !importPayItemLookup.ContainsKey(destUid))
                {
                  bool match = true;
                  foreach (string s in matchColumns)
                  {
                    // Every selected match column must be equal, compared without case, so
                    // choosing both ID and description is an AND of the two.
                    if (string.Compare(DataAccessManager.GetSafeDbString(sourceRow[s]), DataAccessManager.GetSafeDbString(destRow[s]), true) != 0)
                    {
                      match = false;
                      break;
                    }
                  }
                  if (match)
                  {
                    if (BidWizard.Instance.Options.ImportPayItemsFromFile)
                    {
                      destRow["SourcePayItemJobCode"] = costJobCode;
                      destRow["SourcePayItemUID"] = sourceRow["UID"];
                      destRow["UserTag1UID-D"] = sourceRow["UserTag1UID-D"];
                      destRow["UserTag2UID-D"] = sourceRow["UserTag2UID-D"];
                      destRow["UserTag3UID-D"] = sourceRow["UserTag3UID-D"];
                    }

                    // Remember forecast quantities to update them on TakeOffQuantity
                    // adjusted by the conversion factor.
                    importPayItemLookup.Add(destUid, ((double)sourceRow["OriginalForecastQuantity"] * this.GetConversionFactor(destRow, sourceRow, costJobCode)));
                    tempProcessedSourceTable.Add(sourceRow["UID"], destUid);
                    break;
                  }
                }
              }
            }
            // Match the cost items.
            foreach (DataRow row in this.mCostItemTable.Rows)
            {
              // Cost items of one job code are relinked only against the pay items matched from
              // that same job code, because source UIDs are only unique within a job.
              if (costJobCode.Equals(row["JobCode"]))
              {
                // NOTE: We do not set "Include" to all the parent rows now, because the AND/OR cost
                // item matching logic does not necessarily match ALL the rows in a given parent hierarchy.
                object puid = row["PayItemUID"];
                bool cachePosCode = false;
                if (tempProcessedSourceTable.ContainsKey(puid))
                {
                  object destUid = tempProcessedSourceTable[puid];
                  // The cost item now points at the destination pay item's UID, which is what the
                  // MainRelation and the later cascades use to find it.
                  row["PayItemUID"] = destUid;
                  this.AddObjectToList(this.mCostItemsByPayItemUid, destUid, row);
                  cachePosCode = true;
                }
                // See if this cost item links to an unassigned pay item. 
                // (We put this row in the dictionary but not in the list of imported).
                else if (mUnassignedGuid.Equals(puid))
                {
                  this.AddObjectToList(this.mCostItemsByPayItemUid, puid, row);
                  cachePosCode = this.CanImportUnassignedItems;
                }
                else
                {
                  // We have a dangling cost item. (Parent not found)
                  row["PayItemUID"] = DBNull.Value;
                }

                if (cachePosCode)
                {
                  string costItemKey = costJobCode + "|" + row["UID"];
                  matchedCostItemUids.Add(costItemKey);
                  // Only items that were not matched on the previous pass get Include set to true.
                  // Items matched before keep whatever check the user gave them, so a rebuild does
                  // not override their choice. The list is sorted so BinarySearch is valid.
                  if (mPreviousMatchedCostItems != null && mPreviousMatchedCostItems.BinarySearch(costItemKey) < 0)
                  {
                    row["Include"] = true;
                  }
                }
              }
            }
          }

          // Save the List of matched cost items to reduce how often we Check or Uncheck them.
          matchedCostItemUids.Sort();
          mPreviousMatchedCostItems = matchedCostItemUids;
        }
      }

      // If a job code does not contain the pay item, then all those children should not exist.
      // Remove them.
      ArrayList toBeRemoved = new ArrayList();
      foreach (DataRow row in this.mCostItemTable.Rows)
      {
        object puid = row["PayItemUID"];
        // The Hashtable keys are the pay item UIDs of the current table (plus the unassigned row),
        // so any cost item not linked to one of them is dropped.
        if (Convert.IsDBNull(puid) || !this.mCostItemsByPayItemUid.ContainsKey(puid))
        {
          toBeRemoved.Add(row);
        }
      }

      // Remove dangling cost items
      foreach (DataRow row in toBeRemoved)
      {
        if (null != BidWizard.Instance.Options.CostItemsToImportByJobCode)
        {
          foreach (ArrayList list in BidWizard.Instance.Options.CostItemsToImportByJobCode.Values)
          {
            // BinarySearch assumes each stored list is sorted; StoreEntries sorts each list before
            // storing it.
            int indexDel = list.BinarySearch(row["UID"]);
            if (indexDel > -1)
              list.RemoveAt(indexDel);
          }
        }
        {
          // The parent index key is the job code followed by the parent UID, the same key
          // PopulateCostItemTable built. Removing the row here stops quantity cascades from
          // reaching deleted rows.
          ArrayList list = (ArrayList)this.mCostItemsByJobCodeAndParentUid[row["JobCode"].ToString() + row["ParentUID"].ToString()];
          if (null != list)
            list.Remove(row);
        }
        // Delete marks the row removed while the loop walks a separate list, so the table is not
        // changed during its own enumeration.
        row.Delete();
      }

      // Update hierarchical quantities (forecast and pay items) and pay item attributes from cost items.
      String jobCode = (BidWizard.Instance.Options.WizardType == BidWizard.WizardType.NewJob) ? BidWizard.Instance.Options.SourceJobCodeJobProperties : BidWizard.Instance.Options.DestinationJobCode;
      Job destination = JobFactory.GetFactory().GetJob(jobCode);
      // A missing destination job counts as not locked.
      bool payItemsLocked = (destination != null) && destination.PayItemLocked;
      foreach (DataRow payItemRow in this.mPayItemTable.Rows)
      {
        Guid uid = (Guid)payItemRow["UID"];
        // Don't update quantities for the unassigned item.
        if (!mUnassignedGuid.Equals(uid))
        {
          double oldQty = (double)payItemRow["OriginalForecastQuantity"];
          double newQty = importPayItemLookup.Contains(uid) ? (double)importPayItemLookup[uid] : oldQty;
          // Arguments are passed as (row, newQty, oldQty) while the parameters are (oldQty,
          // newQty). When nothing matched, both values are the same and the factor is 1.
          this.UpdateQuantitiesFromPayItem(payItemRow, newQty, oldQty, payItemsLocked);
        }
      }
    }

    // GetConversionFactor()
    /// <summary>
    /// Gets the conversion factor to adjust quantities for Pay Items that are matched but
    /// have different Units of Measures.
    /// </summary>
    /// <param name="payItemRow">The Pay Item row from the source pay item job code or <see cref="BidWizard.Options.PayItemImportPath">file</see>.</param>
    /// <param name="jobCodePayItemRow">The matching row from the given job code.</param>
    /// <param name="jobCode">The job code the matching row is from.</param>
    /// <remarks>This method checks the View Mode to determine the type of UM being imported.</remarks>
    private double GetConversionFactor(DataRow payItemRow, DataRow jobCodePayItemRow, string jobCode)
    {
      double factor = 1.0;
      UnitOfMeasureViewMode viewMode = BusinessObjectFactory.CurrentViewMode;
      // The && binds tighter than ||. Conversion runs for any job code other than the pay item
      // source, or for a file import when the view mode is Regular.
      if (BidWizard.Instance.Options.SourceJobCodePayItems != jobCode || BidWizard.Instance.Options.ImportPayItemsFromFile && viewMode == UnitOfMeasureViewMode.Normal)
      {
        // Get the UMs for the job code the row exists in.
        DataTable unitsOfMeasure = UnitOfMeasureFactory.GetFactory().GetReportDataTable(jobCode, null, null, "UID", "Name", "Factor", "MeasurementTypeUID", "MeasurementSystemUID", "DefaultAlternateUID");

        // Get the UMs for the job code the row came from.
        DataTable sourceUnitsOfMeasure = ((!BidWizard.Instance.Options.ImportPayItemsFromFile) ? UnitOfMeasureFactory.GetFactory().GetReportDataTable(BidWizard.Instance.Options.SourceJobCodePayItems, null, null, "UID", "Name", "Factor", "MeasurementTypeUID", "MeasurementSystemUID", "DefaultAlternateUID") : unitsOfMeasure);

        DataRow destUm = null;
        DataRow sourceUm = null;
        // If imported from a file, search for the units of measure by string since they don't match the database.
        if (BidWizard.Instance.Options.ImportPayItemsFromFile)
        {
          // File rows carry only a unit name, so units are looked up by the Name column and the
          // first hit is used. No hit leaves the factor at 1.
          DataRow[] rows = unitsOfMeasure.Select(string.Format("Name = '{0}'", DataAccessManager.GetSafeDbString(jobCodePayItemRow["UnitOfMeasureUID-D"])));
          if (rows.Length != 0)
          {
            destUm = rows[0];
          }
          rows = sourceUnitsOfMeasure.Select(string.Format("Name = '{0}'", DataAccessManager.GetSafeDbString(payItemRow["UnitOfMeasureUID-D"])));
          if (rows.Length != 0)
          {
            sourceUm = rows[0];
          }
        }
        // Otherwise, find the UMs by their UID.
        else
        {
          destUm = unitsOfMeasure.Rows.Find(DataAccessManager.GetSafeDbGuid(jobCodePayItemRow["UnitOfMeasureUID"]));
          sourceUm = sourceUnitsOfMeasure.Rows.Find(DataAccessManager.GetSafeDbGuid(payItemRow["UnitOfMeasureUID"]));

          if (viewMode == UnitOfMeasureViewMode.Alternate)
          {
            // Get the alternate UMs
            destUm = unitsOfMeasure.Rows.Find(DataAccessManager.GetSafeDbGuid(jobCodePayItemRow["AlternateUnitOfMeasureUID"]));
            sourceUm = sourceUnitsOfMeasure.Rows.Find(DataAccessManager.GetSafeDbGuid(payItemRow["AlternateUnitOfMeasureUID"]));
          }
          // For Mixed and Standard mode use the default alternate UMs if the UM is in
          // a different measurement system than we are expecting
          else if (viewMode == UnitOfMeasureViewMode.English || viewMode == UnitOfMeasureViewMode.Metric)
          {
            if (destUm != null)
            {
              DataRow msRow = MeasurementSystemFactory.GetFactory().GetReportDataTable(jobCode, null, null, "UID", "Name").Rows.Find(destUm["MeasurementSystemUID"]);
              if (msRow != null)
              {
                string measurement = DataAccessManager.GetSafeDbString(msRow["Name"]);
                if ((viewMode == UnitOfMeasureViewMode.English && measurement != "English") || (viewMode == UnitOfMeasureViewMode.Metric && measurement != "Metric"))
                {
                  // This replaces the unit with its default alternate. A missing alternate gives
                  // null, which leaves the factor at 1.
                  destUm = unitsOfMeasure.Rows.Find(destUm["DefaultAlternateUID"]);
                }
              }
            }
            if (sourceUm != null)
            {
              DataRow msRow = MeasurementSystemFactory.GetFactory().GetReportDataTable(BidWizard.Instance.Options.SourceJobCodePayItems, null, null, "UID", "Name").Rows.Find(sourceUm["MeasurementSystemUID"]);
              if (msRow != null)
              {
                string measurement = DataAccessManager.GetSafeDbString(msRow["Name"]);
                if ((viewMode == UnitOfMeasureViewMode.English && measurement != "English") || (viewMode == UnitOfMeasureViewMode.Metric && measurement != "Metric"))
                {
                  sourceUm = sourceUnitsOfMeasure.Rows.Find(sourceUm["DefaultAlternateUID"]);
                }
              }
            }
          }
        }

        if (destUm != null && sourceUm != null)
        {
          DataTable measurementTypes = MeasurementTypeFactory.GetFactory().GetReportDataTable(jobCode, null, null);
          DataTable sourceMeasurementTypes = (BidWizard.Instance.Options.ImportPayItemsFromFile ? measurementTypes : MeasurementTypeFactory.GetFactory().GetReportDataTable(BidWizard.Instance.Options.SourceJobCodePayItems, null, null));

          string destType = null;
          DataRow typeRow = measurementTypes.Rows.Find(destUm["MeasurementTypeUID"]);
          if (null != typeRow)
            destType = DataAccessManager.GetSafeDbString(typeRow["Name"]);

          string sourceType = null;
          DataRow sourceTypeRow = sourceMeasurementTypes.Rows.Find(sourceUm["MeasurementTypeUID"]);
          if (null != sourceTypeRow)
            sourceType = DataAccessManager.GetSafeDbString(sourceTypeRow["Name"]);

          // The conversion only applies within the same measurement type and never for the "Unit"
          // type. For example, a destination Factor of 1000 and a source Factor of 1 give a factor
          // of 1000.
          if (destType != null && sourceType != null && destType == sourceType && string.Compare(destType, "Unit", true) != 0)
          {
            // Source and destination factors are both read from the report tables. A zero source
            // factor would make the division infinite or NaN.
            factor = DataAccessManager.GetSafeDbDouble(destUm["Factor"]) / DataAccessManager.GetSafeDbDouble(sourceUm["Factor"]);
          }
        }
      }
      return factor;
    }

    // PopulatePayItemTable()
    private void PopulatePayItemTable()
    {
      if (this.mPayItemTable != null)
      {
        // The table object is kept and only its rows are cleared, because the DataSet and its
        // relation hold this same table.
        this.mPayItemTable.Rows.Clear();
      }
      if (BidWizard.Instance.Options.ImportPayItemsFromFile)
      {
        this.FillTableFromImportFile();
      }
      else
      {
        DataTable sourceTable = PayItemFactory.GetFactory().GetReportDataTable(BidWizard.Instance.Options.SourceJobCodePayItems, null, null, mPayItemReportTableColumns);
        if (this.mPayItemTable == null)
        {
          // Clone copies the schema only; the rows are added one by one below.
          this.mPayItemTable = sourceTable.Clone();
        }
        foreach (DataRow row in sourceTable.Rows)
        {
          this.mPayItemTable.Rows.Add(row.ItemArray);
        }
      }
      if (!this.mPayItemTable.Columns.Contains("Include"))
      {
        this.mPayItemTable.Columns.Add("Include", typeof(bool));
      }

      // Add a row for unassigned cost items (if enabled).
      if (this.CanImportUnassignedItems)
      {
        DataRow newRow = this.mPayItemTable.NewRow();
        newRow["UID"] = mUnassignedGuid;
        newRow["PositionCode"] = UIContent.BidWizardPayItemUnassigned;  // Visible
        // HiddenSort "Z" makes the unassigned heading sort after the numbered pay items.
        newRow["HiddenSort"] = UnassignedGroupNumberText;  // Unassigned heading at bottom

        // Blank out the additional fields.
        newRow["PayItemID"] = UIContent.BidWizardPayItemUnassigned;
        newRow["Description"] = UIContent.BidWizardPayItemUnassigned;
        // Quantities are set to 1, not 0, because the quantity handlers reject values at or below
        // zero and the ratio math divides by the old quantity.
        newRow["OriginalPayQuantity"] = 1;
        newRow["OriginalForecastQuantity"] = 1;
        // Put UM "Lump Sum" in that column because UM is required by cost item (server is failing to update without this).
        newRow["UnitOfMeasureUID-D"] = UIContent.BidWizardLumpSumUM;
        if (newRow.Table.Columns.Contains("SourcePayItemUID"))
        {
          newRow["SourcePayItemJobCode"] = string.Empty;
          newRow["SourcePayItemUID"] = Guid.Empty;
        }

        this.mPayItemTable.Rows.Add(newRow);
      }

      this.mCostItemsByPayItemUid.Clear();
      foreach (DataRow row in this.mPayItemTable.Rows)
      {
        // Every pay item starts with an empty cost item list, so ContainsKey in Match treats it as
        // a valid parent even when it has no children.
        this.mCostItemsByPayItemUid.Add(row["UID"], new ArrayList());

        // Use the IsVisible field, if it exists to a value of true.
        if (row.Table.Columns.Contains("IsVisible"))
          row["IsVisible"] = true;
      }

      // Set the includeKey based upon whether we are importing from a file.
      string includeKey = (BidWizard.Instance.Options.ImportPayItemsFromFile) ? "PayItemImportInfo" : "UID";
      // File-imported rows get a fresh Guid on each load, so saved selections are matched by their
      // PayItemImportInfo instead of by UID.
      this.SetIncludeFromOptions(BidWizard.Instance.Options.PayItemsToImport, this.mPayItemTable.Rows, includeKey);
      this.SetDescriptionFromOptions();
      this.WarnIfDuplicatePayItemNumbers();
    }

    // OnVisibleChanged()
    protected override void OnVisibleChanged(EventArgs e)
    {
      base.OnVisibleChanged(e);
      if (this.Visible)
      {
        this.WarnIfDuplicatePayItemNumbers();
      }
    }

    // WarnIfDuplicatePayItemNumbers()
    private void WarnIfDuplicatePayItemNumbers()
    {
      // We only warn about the duplicate item IDs if match description is not checked.
      if (this.Visible && this.CanMatch && ((BidWizard.Instance.Options.PayItemMatchOption & BidWizard.MatchOption.Description) == 0))
      {
        bool warn = false;
        ArrayList currentits = new ArrayList();
        foreach (DataRow row in this.mPayItemTable.Rows)
        {
          // IDs are kept in a sorted list by inserting at the complement of the BinarySearch
          // result, so any repeat ID is found in O(log n).
          int checkIndex = currentits.BinarySearch(row["PayItemID"]);
          if (checkIndex < 0)
          {
            currentits.Insert(~checkIndex, row["PayItemID"]);
          }
          else
          {
            warn = true;
          }
        }
        if (warn)
        {
          BubbleHelp.Show("BidWizardWarnDuplicatePayItemIDs", UIContent.BidWizardBubbleHelpDuplicatePayItemID, this.btnChangeMatchingRules, false, true);
        }
      }
    }

    // FillTableFromImportFile()
    private void FillTableFromImportFile()
    {
      if (this.mPayItemTable == null)
      {
        // The library table is read only to copy its schema; its rows are cleared right away.
        DataTable sourceTable = PayItemFactory.GetFactory().GetReportDataTable("HDLibrary", null, null, mPayItemReportTableColumns);
        this.mPayItemTable = sourceTable.Clone();

        // Clear out all the data from source job code
        this.mPayItemTable.Rows.Clear();

        // Add data type
        this.mPayItemTable.Columns.Add("PayItemImportInfo", typeof(PayItemImportInfo));

        // Add new columns to reference the import
        this.mPayItemTable.Columns.Add("SourcePayItemUID", typeof(Guid));
        this.mPayItemTable.Columns.Add("SourcePayItemJobCode", typeof(string));
      }

      ImportEngine importEngine = BidWizard.Instance.Options.PayItemImportFormat.GetImportEngine();
      ArrayList dotImportPayItemInfos = PayItemImport.Instance.GetPayItemInfo(BidWizard.Instance.Options.PayItemImportPath, importEngine);

      if (dotImportPayItemInfos != null)
      {
        this.MergePayItems(dotImportPayItemInfos);

        if (dotImportPayItemInfos.Count > 0)
        {
          int i = 1;
          foreach (PayItemImportInfo ii in dotImportPayItemInfos)
          {
            DataRow row = this.mPayItemTable.NewRow();
            row["UID"] = Guid.NewGuid();
            if (ii.mLineNumber != null && ii.mLineNumber.Trim().Length > 0)
            {
              row["LineID"] = ii.mLineNumber.Trim();
            }
            // Position codes are the 1-based order in the file. HiddenSort holds a sortable form
            // of the same number so that 10 sorts after 9.
            row["HiddenSort"] = HiddenSortHelper.GetSortableCode(i.ToString());
            row["PositionCode"] = i++.ToString();
            row["PayItemID"] = ii.mItemCode;
            row["Description"] = ii.mDescription;
            row["OriginalPayQuantity"] = ii.mQuantity;
            if (ii.ExtraFields)
            {
              row["OriginalForecastQuantity"] = ii.mForecastQuantity;
            }
            else
            {
              row["OriginalForecastQuantity"] = ii.mQuantity;
            }
            row["UnitOfMeasureUID-D"] = ii.mUnitOfMeasure;
            row["PayItemImportInfo"] = ii;
            row["SourcePayItemUID"] = Guid.Empty;
            row["SourcePayItemJobCode"] = string.Empty;
            this.mPayItemTable.Rows.Add(row);
          }
        }
      }
    }

    // MergePayItems()
    private void MergePayItems(ArrayList dotImportPayItemInfos)
    {
      DataTable sourceTable = null;
      // We only want to merge if we're not importing into a new job
      if (BidWizard.Instance.Options.WizardType != BidWizard.WizardType.NewJob)
      {
        // Get pay items from current job & pop a merge dialog if necessary
        sourceTable = PayItemFactory.GetFactory().GetReportDataTable(BidWizard.Instance.Options.DestinationJobCode, null, null, mPayItemReportTableColumns);
        if (sourceTable.Rows.Count > 0)
        {
          MergeAppendOptionDialog dialog = new MergeAppendOptionDialog(false);
          dialog.ShowDialog();
          if (dialog.Success)
          {
            if (dialog.DoMerge)
            {
              foreach (DataRow row in sourceTable.Rows)
              {
                for (int i = 0; i < dotImportPayItemInfos.Count; i++)
                {
                  PayItemImportInfo payItemInfo = (PayItemImportInfo)dotImportPayItemInfos[i];
                  // A file entry is dropped when it matches an existing pay item on every field
                  // the dialog selected. If no field is selected, every entry matches and all
                  // entries are dropped.
                  if ((!dialog.UseLineID || (string.Compare(DataAccessManager.GetSafeDbString(row["LineID"]), payItemInfo.mLineNumber, true) == 0)) && (!dialog.UseDescription || (string.Compare(DataAccessManager.GetSafeDbString(row["Description"]), payItemInfo.mDescription, true) == 0)) && (!dialog.UsePayItemID || (string.Compare(DataAccessManager.GetSafeDbString(row["PayItemID"]), payItemInfo.mItemCode, true) == 0)))
                  {
                    // The index is decremented after removal so the next entry, which shifts into
                    // this slot, is not skipped.
                    dotImportPayItemInfos.RemoveAt(i--);
                  }
                }
                if (dotImportPayItemInfos.Count == 0)
                {
                  break;
                }
              }
            }
          }
        }
      }
    }

    // PopulateCostItemTable()
    private void PopulateCostItemTable()
    {
      if (this.mCostItemTable != null)
      {
        this.mCostItemTable.Rows.Clear();
      }
      this.mCostItemsByJobCodeAndParentUid.Clear();

      ArrayList jobCodesToProcess = new ArrayList(2);
      // If we are importing cost items, then we need to do it for each job code.
      if (BidWizard.Instance.Options.ReproduceCostItems)
      {
        jobCodesToProcess.AddRange(BidWizard.Instance.Options.SourceJobCodesCostItems);
      }
      // But we still need to make this run at least once even if we aren't importing
      // cost items (using the library)
      else
      {
        // This one pass loads the library cost items when cost items are not being reproduced. The
        // string itself is only used as the JobCode tag.
        jobCodesToProcess.Add("placeholder");
      }

      // If we're importing unassigned
      bool importUnassigned = this.CanImportUnassignedItems;
      bool firstPass = true;
      foreach (string jobCode in jobCodesToProcess)
      {
        DataTable sourceTable = null;
        if (BidWizard.Instance.Options.ReproduceCostItems)
        {
          sourceTable = CostItemFactory.GetFactory().GetReportDataTable(jobCode, null, "PredefinedID=0", mCostItemReportTableColumns);
        }
        else
        {
          sourceTable = CostItemFactory.GetFactory().GetReportDataTable("HDLibrary", null, "PredefinedId=-1", mCostItemReportTableColumns);
        }
        if (this.mCostItemTable == null)
        {
          this.mCostItemTable = sourceTable.Clone();

          if (!this.mCostItemTable.Columns.Contains("Include"))
          {
            this.mCostItemTable.Columns.Add("Include", typeof(bool));
          }

          if (!this.mCostItemTable.Columns.Contains("JobCode"))
          {
            this.mCostItemTable.Columns.Add("JobCode", typeof(string));
          }

          // The primary key is cleared because rows from several job codes can share a UID.
          this.mCostItemTable.PrimaryKey = null;
        }

        bool matching = this.CanMatch;
        // A list of the good, valid cost items that were added new (not as a result of linking).
        ArrayList addedItems = new ArrayList();
        foreach (DataRow row in sourceTable.Rows)
        {
          object puid = row["PayItemUID"];
          // If the pay item link is missing, set the pay item link to the library row &
          // add it when importing unassigned items.
          bool danglingCostItem = Convert.IsDBNull(puid) || Guid.Empty.Equals(puid);
          // Cost items without a pay item link are taken only from the first job code, and only
          // when unassigned items can be imported.
          if (!danglingCostItem || (importUnassigned && firstPass))
          {
            DataRow newRow = this.mCostItemTable.Rows.Add(row.ItemArray);
            addedItems.Add(newRow);

            newRow["JobCode"] = jobCode;
            this.AddObjectToList(this.mCostItemsByJobCodeAndParentUid, jobCode + newRow["ParentUID"].ToString(), newRow);

            // Link any cost items that don't have a pay item link to the library pay item.
            // Note: This won't hurt if we are is not import cost items from the library.
            if (danglingCostItem)
            {
              newRow["PayItemUID"] = puid = mUnassignedGuid;
            }

            // When matching is on, Match rebuilds this index after relinking, so it is only filled
            // here when there is no matching.
            if (!matching)
              this.AddObjectToList(this.mCostItemsByPayItemUid, puid, newRow);
          }
        }
        ArrayList list = BidWizard.Instance.Options.GetCostItemsToImport(jobCode);
        // When selections were stored but this job has none, an empty list makes every cost item
        // start unchecked instead of keeping its default.
        if (list == null && null != BidWizard.Instance.Options.PayItemsToImport)
          list = new ArrayList();
        this.SetIncludeFromOptions(list, addedItems, "UID");

        firstPass = false;
      }
    }

    // AddObjectToList()
    private void AddObjectToList(Hashtable keyedList, object key, object row)
    {
      ArrayList list = (ArrayList)keyedList[key];
      if (list == null)
      {
        list = new ArrayList();
        keyedList.Add(key, list);
      }
      list.Add(row);
    }

    // SetIncludeFromOptions()
    private void SetIncludeFromOptions(ArrayList includeList, System.Collections.ICollection rows, string keyField)
    {
      if (includeList == null)
      {
        foreach (DataRow row in rows)
        {
          row["Include"] = false;
        }
      }
      else
      {
        foreach (DataRow row in rows)
        {
          bool hasUnassignedGuid = false;
          // The unassigned row is stored with Guid.Empty, so its check state is looked up through
          // that stored value rather than through its own runtime UID.
          if ((Guid)row["UID"] == mUnassignedGuid)
          {
            // Default unassigned row is in building from library. The unassigned Guid.Empty was
            // imported for unassigned. If we're importing from a job, we can uncheck this in matching dialog.
            hasUnassignedGuid = (!BidWizard.Instance.Options.ImportPayItemsFromFile && (includeList.BinarySearch(Guid.Empty) > -1))
            // Default unassigned row is in building from library. The unassigned Guid.Empty is 
            // stored in the first PayItemImportInfo since all others were from job. We should
            // be able to uncheck this in the matching dialog.
              || (BidWizard.Instance.Options.ImportPayItemsFromFile 
                  && includeList.OfType<BidWizardPayItemImportInfo>().Where(x => x.UID == Guid.Empty).Count() > 0);
          }
          // BinarySearch requires includeList to be sorted in a way that is comparable with the
          // key field; StoreEntries sorts it before saving.
          row["Include"] = (includeList.BinarySearch(row[keyField]) > -1) || hasUnassignedGuid;
        }
      }
    }

    // SetDescriptionFromOptions()
    private void SetDescriptionFromOptions()
    {
      ArrayList payItemIncludeList = BidWizard.Instance.Options.PayItemsToImport;
      if (payItemIncludeList != null)
      {
        string keyField = (BidWizard.Instance.Options.ImportPayItemsFromFile) ? "PayItemImportInfo" : "UID";
        foreach (DataRow row in this.mPayItemTable.Rows)
        {
          // This relies on the same sorted PayItemsToImport list. A found entry restores the
          // description the user edited.
          int indx = payItemIncludeList.BinarySearch(row[keyField]);
          if (indx > -1)
          {
            BidWizardPayItemImportInfo info = (BidWizardPayItemImportInfo)payItemIncludeList[indx];
            row["Description"] = info.Description;
          }
        }
      }
    }

    // SetColumnChangeHandlersEnabled()
    private void SetColumnChangeHandlersEnabled(bool enabled)
    {
      // Handlers are only attached after PrepareGrid creates the delegates. The flag prevents a
      // handler from being attached twice or removed twice.
      if (enabled != this.mColumnChangedHandlersEnabled && this.mPayItemColumnChangedHandler != null)
      {
        // This is an assignment, not a comparison: it records the new state and then branches on
        // it.
        if (this.mColumnChangedHandlersEnabled = enabled)
        {
          this.mPayItemTable.ColumnChanging += this.mPayItemColumnChangingHandler;
          this.mCostItemTable.ColumnChanging += this.mCostItemColumnChangingHandler;
          this.mPayItemTable.ColumnChanged += this.mPayItemColumnChangedHandler;
          this.mCostItemTable.ColumnChanged += this.mCostItemColumnChangedHandler;
        }
        else
        {
          this.mPayItemTable.ColumnChanging -= this.mPayItemColumnChangingHandler;
          this.mCostItemTable.ColumnChanging -= this.mCostItemColumnChangingHandler;
          this.mPayItemTable.ColumnChanged -= this.mPayItemColumnChangedHandler;
          this.mCostItemTable.ColumnChanged -= this.mCostItemColumnChangedHandler;
        }
      }
    }

    // HandleGridCustomDisplayStyle()
    private DisplayStyle HandleGridCustomDisplayStyle(GridColumn column, object row)
    {
      DisplayStyle style = DisplayStyle.Editable;
      DataRow data = ((DataRowView)row).Row;
      string columnName = column.FieldName;
      if (data.Table == this.mCostItemTable)
      {
        bool primaryColumn = false;
        string wbsCode = (string)data["WbsCode"];
        int level = CostItem.GetLevel(wbsCode);
        style |= CostItem.GetDisplayStyle(style, columnName, primaryColumn, wbsCode, level);
      }
      else if (columnName == "Description")
      {
        style &= ~DisplayStyle.Editable;
      }

      if (columnName == "Include" || columnName == "OriginalPayQuantity" || columnName == "OriginalForecastQuantity" || columnName == "TakeOffQuantity")
      {
        style &= ~DisplayStyle.Editable;
      }

      // Restyle the fixed columns of the unassigned pay items.
      if (data.Table == this.mPayItemTable)
      {
        if (Guid.Empty.Equals(data["UID"]) || mUnassignedGuid.Equals(data["UID"]))
        {
          // BinarySearch on mReadOnlyUnassignedColumns depends on its alphabetical order. Adding a
          // name out of order would make the search miss it.
          if (mReadOnlyUnassignedColumns.BinarySearch(columnName) > -1)
          {
            style |= DisplayStyle.Editable;
          }
        }
      }
      // Process pay items
      if (data.Table == this.mPayItemTable)
      {
        string posCode = (string)data["PositionCode"];
        int level = CostItem.GetLevel(posCode);
        style |= PayItem.GetDisplayStyle(style, columnName, posCode, level);
      }

      return style;
    }

    // HandleFocusedCellChanged()
    private void HandleFocusedCellChanged(GridControlEx sender, GridViewEx focusedView, GridColumn focusedColumn)
    {
      if (focusedView == sender.PrimaryView)
      {
        if (null != focusedColumn && mReadOnlyUnassignedColumns.BinarySearch(focusedColumn.FieldName) > -1)
        {
          bool colRO = false;
          int handle = focusedView.FocusedRowHandle;
          if (GridControlEx.IsValidRow(focusedView, handle))
          {
            DataRowView data = focusedView.GetRow(handle) as DataRowView;
            if (null != data)
            {
              if (Guid.Empty.Equals(data.Row["UID"]) || mUnassignedGuid.Equals(data.Row["UID"]) || 
                focusedColumn.FieldName == "PositionCode" || focusedColumn.FieldName == "LineID")
              {
                colRO = true;
              }
            }
          }
          GridControlEx.SetColumnReadOnly(focusedColumn, colRO);
        }
      }
    }

    // HandlePayItemColumnChanging()
    private void HandlePayItemColumnChanging(object sender, DataColumnChangeEventArgs e)
    {
      if (e.Column.ColumnName == "OriginalPayQuantity" || e.Column.ColumnName == "OriginalForecastQuantity")
      {
        double val = Convert.ToDouble(e.ProposedValue);
        if (val <= 0)
        {
          ErrorHandler.Instance.ShowError(UIContent.ValidateNumericValueMustBePositive, null);
          // A value of zero or less is rejected by restoring the current value. Checking zero also
          // keeps the quantity ratio math from dividing by zero.
          e.ProposedValue = e.Row[e.Column, DataRowVersion.Current];
          return;
        }
      }
      // We don't need to worry about unflagging this value, because it only happens
      // in the dtatable, which we are disposing of.
      this.SetColumnChangeHandlersEnabled(false);
      try
      {
        if (e.Column.ColumnName == "Include")
        {
          // Don't let the checkbox toggle if we're updating the table directly. In that case, the
          // check is already being processed, so there's nothing to do.
          this.CascadeCheckStatus(e.Row, Convert.ToBoolean(e.ProposedValue));
        }
        else if (e.Column.ColumnName == "OriginalPayQuantity" || e.Column.ColumnName == "OriginalForecastQuantity")
        {
          this.mWarnAboutLosingModifiedQuantities = true;
          double oldQty = (double)e.Row["OriginalForecastQuantity"];
          double newQty = Convert.ToDouble(e.ProposedValue);
          if (e.Column.ColumnName == "OriginalPayQuantity")
          {
            // A change to the pay quantity also overwrites the forecast quantity.
            e.Row["OriginalForecastQuantity"] = newQty;
          }
          // Arguments are passed as (old, new), in the order the parameters are declared. For
          // example, a forecast going from 10 to 20 doubles the directly driven cost items.
          this.UpdateQuantitiesFromPayItem(e.Row, oldQty, newQty, false);
        }
      }
      finally
      {
        this.SetColumnChangeHandlersEnabled(true);
      }
    }

    // HandleCostItemColumnChanging()
    private void HandleCostItemColumnChanging(object sender, DataColumnChangeEventArgs e)
    {
      try
      {
        this.SetColumnChangeHandlersEnabled(false);
        if (e.Column.ColumnName == "Include")
        {
          this.CascadeCheckCostItemStatus(e.Row, Convert.ToBoolean(e.ProposedValue), true, true);
        }
        else if (e.Column.ColumnName == "TakeOffQuantity")
        {
          this.mWarnAboutLosingModifiedQuantities = true;
          double oldQty = (double)e.Row["TakeOffQuantity"];
          double newQty = Convert.ToDouble(e.ProposedValue);
          // Get the level and if it is 1, update the parent row's forecast quantity.
          string wbsCode = (string)e.Row["WbsCode"];
          if (CostItem.GetLevel(wbsCode) == 1)
          {
            // A level 1 cost item sets its pay item's forecast quantity. If the pay item row is
            // not found, Find returns null and this line throws.
            this.mPayItemTable.Rows.Find
            (
              e.Row["PayItemUID"]
            )["OriginalForecastQuantity"] = newQty;
          }
          this.UpdateQuantitiesFromCostItem(e.Row, oldQty, newQty);
        }
      }
      finally
      {
        this.SetColumnChangeHandlersEnabled(true);
      }
    }

    // HandlePayItemColumnChanged()
    private void HandlePayItemColumnChanged(object sender, DataColumnChangeEventArgs e)
    {
    }

    // HandleCostItemColumnChanged()
    private void HandleCostItemColumnChanged(object sender, DataColumnChangeEventArgs e)
    {
    }

    // UpdateQuantitiesFromPayItem()
    // Updates the quantities for cost items linked to the pay item and can cascade to its
    // child cost items.
    private void UpdateQuantitiesFromPayItem(DataRow payItemRow, double oldQty, double newQty, bool setEqual)
    {
      // For example, a change from 10 to 25 gives a factor of 2.5. An old quantity of 0 gives a
      // factor of 0, which sets the driven quantities to 0 unless setEqual is true.
      double factor = (oldQty == 0) ? 0 : newQty / oldQty;
      // Get the cost items that are tied to this pay item directly.
      ArrayList costItems = (ArrayList)this.mCostItemsByPayItemUid[payItemRow["UID"]];
      if (costItems != null)
      {
        // The list is cloned because direct children of direct cost items are removed below, and
        // that must not change the shared index.
        costItems = (ArrayList)costItems.Clone();
        ArrayList topLevelComparisonRows = (ArrayList)costItems.Clone();
        for (int i = 0; i < costItems.Count; ++i)
        {
          DataRow row = (DataRow)costItems[i];
          foreach (DataRow compareRow in topLevelComparisonRows)
          {
            if (row["ParentUID"].Equals(compareRow["UID"]))
            {
              // The cost item is a child of a direct cost item.  Don't update it since the direct cost item update
              // will cascade to the child.
              costItems.RemoveAt(i--);
              break;
            }
          }
        }
        foreach (DataRow row in costItems)
        {
          // Only update direct cost items and not those that are driven by the quantity of their
          // direct parent cost item.
          if (object.Equals(row["QuantityDriverUID-D"], "Pay Item"))
          {
            double oldCiQty = (double)row["TakeOffQuantity"];
            // When setEqual is true, each driven cost item takes the pay item quantity itself
            // instead of a scaled one.
            double newCiQty = setEqual ? newQty : (oldCiQty * factor);
            row["TakeOffQuantity"] = newCiQty;
            this.UpdateQuantitiesFromCostItem(row, oldCiQty, newCiQty);
          }
        }
      }
    }

    // UpdateQuantitiesFromCostItem()
    // Changes the child cost items quantities if set to be driven by their parent.
    // This changes the pay item forecast quantity if it was originally equal.
    private void UpdateQuantitiesFromCostItem(DataRow costItemRow, double oldQty, double newQty)
    {
      double factor = (oldQty == 0) ? 0 : newQty / oldQty;
      ArrayList childCostItems = (ArrayList)this.mCostItemsByJobCodeAndParentUid[costItemRow["JobCode"].ToString() + costItemRow["UID"].ToString()];
      if (childCostItems != null)
      {
        foreach (DataRow childRow in childCostItems)
        {
          // Only update direct cost items driven by the parent (aka superiors)
          if (costItemRow["PayItemUID"].Equals(childRow["PayItemUID"])
            && object.Equals(childRow["QuantityDriverUID-D"], "Superior CI"))
          {
            double oldCiQty = (double)childRow["TakeOffQuantity"];
            // A child whose quantity equals the parent's old quantity takes the new quantity
            // exactly, which avoids floating point drift. Other children are scaled by the ratio.
            double newCiQty = ((oldCiQty == oldQty) ? newQty : (oldCiQty * factor));
            childRow["TakeOffQuantity"] = newCiQty;
            this.UpdateQuantitiesFromCostItem(childRow, oldCiQty, newCiQty);
          }
        }
      }
    }

    // RebuildIncludedCostItems()
    private void RebuildIncludedCostItems()
    {
      // This static flag is set outside this class and is cleared after one rebuild, so it affects
      // only the next refresh.
      if (mRebuildIncludedCostItems)
      {
        foreach (DataRow row in mPayItemTable.Rows)
        {
          CascadeCheckStatus(row, null);
        }
        mRebuildIncludedCostItems = false;
      }
    }

    // CascadeCheckStatus()
    private void CascadeCheckStatus(DataRow parentRow, object includeObj)
    {
      bool include = (includeObj == null) ? (bool)parentRow["Include"] : (bool)includeObj;
      ArrayList childRows = null;
      if (parentRow.Table == mPayItemTable)
      {
        // The Select builds its filter text from the values, so it depends on how a Guid and a
        // bool are written as strings.
        DataRow[] rows = mPayItemTable.Select(string.Format("ParentUID='{0}' and Include <> '{1}'", parentRow["UID"], include));
        // Cost items are cascaded only when there are no child pay items with a different Include
        // value; otherwise the child pay items are cascaded instead.
        if (rows != null && rows.Length == 0)
        {
          childRows = (ArrayList)this.mCostItemsByPayItemUid[parentRow["UID"]];
        }
        else
        {
          foreach (DataRow childRow in rows)
          {
            childRow["Include"] = include;
            // Call recursively.
            CascadeCheckStatus(childRow, include);
          }
        }
      }
      else
      {
        // This row is a cost item.
        childRows = (ArrayList)this.mCostItemsByJobCodeAndParentUid[parentRow["JobCode"].ToString() + parentRow["UID"].ToString()];
      }

      if (childRows != null)
      {
        foreach (DataRow childRow in childRows)
        {
          childRow["Include"] = include;
          // Call recursively.
          CascadeCheckStatus(childRow, include);
        }
      }
    }

    // CascadeCheckStatus()
    private void CascadeCheckCostItemStatus(DataRow childRow, bool include, bool updateParents, bool updateChildren)
    {
      if (include && updateParents)
      {
        // Checking a cost item also checks its pay item. This assumes the pay item exists; if it
        // does not, the [0] index throws.
        this.mPayItemTable.Select(string.Format("UID='{0}'", childRow["PayItemUID"]))[0]["Include"] = include;
        // Get all cost items in this hierarchy for this parent and destination job
        DataRow[] rows = this.mCostItemTable.Select(string.Format("UID='{0}' AND PayItemUID='{1}' AND JobCode='{2}'", childRow["ParentUID"], childRow["PayItemUID"], childRow["JobCode"]));
        foreach (DataRow row in rows)
        {
          row["Include"] = include;
          // Going upward, the recursion passes updateChildren false, so checking a cost item does
          // not check its siblings.
          this.CascadeCheckCostItemStatus(row, include, true, false);
        }
      }
      if (updateChildren)
      {
        DataRow[] rows = this.mCostItemTable.Select(string.Format("ParentUID='{0}' AND PayItemUID='{1}' AND JobCode='{2}'", childRow["UID"], childRow["PayItemUID"], childRow["JobCode"]));
        foreach (DataRow row in rows)
        {
          row["Include"] = include;
          this.CascadeCheckCostItemStatus(row, include, false, true);
        }
      }
    }

    // CheckEditor_EditValueChanged()
    private void CheckEditor_EditValueChanged(object sender, EventArgs e)
    {
      // The check value is posted right away so the ColumnChanging cascade runs on each click
      // instead of waiting for the cell to lose focus.
      gridPayItems.FocusedView.PostEditor();
    }

    // HandleBack()
    protected override void HandleBack(CancelEventArgs e)
    {
      if (this.mWarnAboutLosingModifiedQuantities && (DialogResult.Cancel ==
        Utility.MessageBoxShow(UIContent.BidWizardPromptRevertQuantities,
        UIContent.BidWizardPromptRevertQuantitiesTitle, MessageBoxButtons.OKCancel,
        MessageBoxIcon.Warning)))
      {
        e.Cancel = true;
      }
    }

    /// <summary>
    /// Validates that the ui is as the user wants it for go forward.
    /// </summary>
    public override bool ValidateEntries()
    {
      this.StoreEntries();
      // The flag makes later StoreEntries calls return without doing anything. It is reset below
      // when validation fails, so a failed validation stores the entries again on the next
      // attempt.
      this.mEntriesValidated = true;
      if (mErrorPayItems != null)
      {
        ErrorHandler.Instance.ShowError(UIContent.Attention, UIContent.UnableToCreateJob,
          string.Join(Environment.NewLine, new string[]
          {
            UIContent.PayItemLockedMultipleCostItemAssigned, mErrorPayItems
          }));
        mEntriesValidated = false;
        // The error text is cleared after it is shown, so the same message is not shown again on
        // the next validation.
        mErrorPayItems = null;
      }
      return this.mEntriesValidated;
    }

    /// <summary>
    /// If needed, stores the entries from the ui into <see cref="BidWizard.Options"/>.
    /// </summary>
    /// <remarks>
    /// This should always be called before opening a new UI or accessing the
    /// BidWizard.Options outside the control of this UI.  This includes any time the current
    /// page variable is incremented or when <see cref="BidWizard.Options"/> are needed.
    /// </remarks>
    public override void StoreEntries()
    {
      // Don't store if we already passed validation.
      if (this.mEntriesValidated)
      {
        return;
      }

      // Keep track whether we have any pay items selected from import before clearing them to store selection.
      // Guid matched pay items and options.
      ArrayList payItemIncludeList = BidWizard.Instance.Options.PayItemsToImport;
      Hashtable selectedPayItems = new Hashtable();
      if (payItemIncludeList == null)
      {
        payItemIncludeList = BidWizard.Instance.Options.PayItemsToImport = new ArrayList();
      }
      payItemIncludeList.Clear();
      foreach (DataRow row in this.mPayItemTable.Rows)
      {
        if ((bool)row["Include"])
        {
          BidWizardPayItemImportInfo info = new BidWizardPayItemImportInfo(row);
          if (mUnassignedGuid.Equals(info.UID))
            info.UID = Guid.Empty;
          payItemIncludeList.Add(info);
          selectedPayItems.Add(info.UID, info);
        }
      }
      // The list is sorted because every reader of it uses BinarySearch.
      payItemIncludeList.Sort();

      // Only, save the list of cost items if we will be importing cost items.
      if (BidWizard.Instance.Options.ReproduceCostItems)
      {
        // We need to store a list for each Job Code.
        Hashtable cache = new Hashtable();
        List<BidWizardCostItemImportInfo> allCostItems = new List<BidWizardCostItemImportInfo>();
        foreach (string sourceJobCode in BidWizard.Instance.Options.SourceJobCodesCostItems)
        {
          List<BidWizardCostItemImportInfo> jobList = new List<BidWizardCostItemImportInfo>();
          foreach (DataRow row in mCostItemTable.Rows)
          {
            // This is O(n) because of selections have Uid tied to the ungrouped cost items (unchained)
            // in pay items.  Extra Cost items will imported for bid item
            if ((bool)row["Include"] && sourceJobCode.Equals(row["JobCode"]))
            {
              BidWizardCostItemImportInfo info = new BidWizardCostItemImportInfo(row);
              info.PayItem = (BidWizardPayItemImportInfo)selectedPayItems[row["PayItemUID"]];
              jobList.Add(info);
            }
          }
          if (jobList.Count > 0)
          {
            jobList.Sort();
            cache.Add(sourceJobCode, new ArrayList(jobList));
            allCostItems.AddRange(jobList);
          }
        }

        bool isNewJob = (BidWizard.Instance.Options.WizardType == BidWizard.WizardType.NewJob);
        String jobCode = isNewJob ? BidWizard.Instance.Options.SourceJobCodeJobProperties : BidWizard.Instance.Options.DestinationJobCode;
        Job destination = JobFactory.GetFactory().GetJob(jobCode);
        // As in Match, a missing destination job counts as not locked.
        bool payItemsLocked = (destination != null) && destination.PayItemLocked;
        if (payItemsLocked)
        {
          List<BidWizardPayItemImportInfo> badPositionCodes = new List<BidWizardPayItemImportInfo>();
          foreach (BidWizardPayItemImportInfo payItem in payItemIncludeList)
          {
            if (!payItem.UID.Equals(Guid.Empty))
            {
              var payItemCostItems = allCostItems.Where(costItem => costItem.PayItem?.UID == payItem.UID).ToList();
              string firstGroupPos = null;
              foreach (var costItem in payItemCostItems)
              {
                // The group is the part of HiddenSort before the first dot. A locked pay item
                // whose cost items come from more than one group is reported.
                int posDotIndex = costItem.HiddenSort.IndexOf('.');
                if (null == firstGroupPos)
                {
                  firstGroupPos = posDotIndex < 0 ? costItem.HiddenSort : costItem.HiddenSort.Substring(0, posDotIndex);
                }
                else if (firstGroupPos != (posDotIndex < 0 ? costItem.HiddenSort : costItem.HiddenSort.Substring(0, posDotIndex)))
                {
                  // A pay item can be added once for each mismatching cost item; Distinct below
                  // removes the repeats.
                  badPositionCodes.Add(payItem);
                }
              }
            }
          }
          if (badPositionCodes.Any())
          {
            badPositionCodes.Sort();
            this.mErrorPayItems = string.Format(UIContent.BidWizardPayItemsSourceWbsColumn,
              string.Join(Environment.NewLine, badPositionCodes.Select(pi => pi.PositionCode.ToString()).Distinct().ToArray()));
          }
        }
        
        BidWizard.Instance.Options.CostItemsToImportByJobCode = cache;
      }
    }


    // OnClosed()
    protected override void OnClosed(EventArgs e)
    {
      base.OnClosed(e);
      if (BidWizard.Instance.Options.ImportPayItemsFromFile)
      {
        BusinessObjectFactory.ClearReportDataTables("HDLibrary");
      }
      else
      {
        BusinessObjectFactory.ClearReportDataTables(BidWizard.Instance.Options.SourceJobCodePayItems);
      }
      if (BidWizard.Instance.Options.ReproduceCostItems)
      {
        foreach (string jobCode in BidWizard.Instance.Options.SourceJobCodesCostItems)
        {
          BusinessObjectFactory.ClearReportDataTables(jobCode);
        }
      }
      else
      {
        BusinessObjectFactory.ClearReportDataTables("HDLibrary");
      }
      if(BidWizard.Instance.Options.WizardType != BidWizard.WizardType.NewJob)
      {
        BusinessObjectFactory.ClearReportDataTables(BidWizard.Instance.Options.DestinationJobCode);
      }
      // Save the grid state
      Utility.SaveGridLayout(null, "BidWizardPayItems", this.gridPayItems);

      // The tables are emptied and disposed so the grid releases the data once the wizard page
      // closes.
      mPayItemTable.Rows.Clear();
      mPayItemTable.Dispose();
      mCostItemTable.Rows.Clear();
      mCostItemTable.Dispose();
    }

    // HandleSavedViewLoaded()
    private void HandleSavedViewLoaded(GridViewEx gridView)
    {
      // If we're reloading from a saved look because the datasource changed, the saved look will have no columns
      if (gridView.IsDetailView)
      {
        // A saved view that has fewer than two columns has lost its detail columns, so they are
        // rebuilt.
        if (gridView.Columns.Count < 2)
        {
          // Redo the columns for the detail view
          gridPayItems.BeginUpdate();

          ArrayList repositoryItemCandidates = PrepareDetailGrid();
          foreach (GridColumn column in repositoryItemCandidates)
          {
            mDpController.AddGridColumn(column, DecimalPrecision.Calculated, FieldFormat.None);
          }
          mStyleController.Reset();
          gridPayItems.EndUpdate();
        }
        else
        {
          GridColumn jobCodeCol = gridView.Columns.ColumnByFieldName("JobCode");
          if (this.ShowCostItemJobCode)
          {
            mStyleController.ColumnsToColorForLevels = 3;
            if (null == jobCodeCol)
            {
              jobCodeCol = gridPayItems.AddColumn(gridView, "JobCode", "Job Code", null, true);
              jobCodeCol.Fixed = FixedStyle.Left;
              GridColumn wbsCol = gridView.Columns.ColumnByFieldName("WbsCode");
              if (null != wbsCol)
              {
                jobCodeCol.VisibleIndex = wbsCol.VisibleIndex;
              }
            }
          }
          else
          {
            mStyleController.ColumnsToColorForLevels = 2;
            if (null != jobCodeCol)
            {
              try
              {
                // Disposing the column removes it when the job code column should not be shown.
                // Any exception from the dispose is ignored.
                jobCodeCol.Dispose();
              }
              catch { }
            }
          }
        }
      }
      else
      {
        GridColumn PayItemOrderCol = gridPayItems.PrimaryView.Columns["PayItemOrder"];  // Pre 1.13
        if (null != PayItemOrderCol && null == gridPayItems.PrimaryView.Columns["PositionCode"])
        {
          gridPayItems.BeginUpdate();
          GridColumn posCodeColumn = AddColumn(gridPayItems.PrimaryView, PayItemFactory.GetFactory(), "PositionCode", false);
          posCodeColumn.VisibleIndex = 0;
          posCodeColumn.SortIndex = 0;
          posCodeColumn.SortOrder = ColumnSortOrder.Ascending;
          gridPayItems.PrimaryView.Columns.Remove(PayItemOrderCol);
          gridPayItems.EndUpdate();
        }

        GridColumn col = gridView.Columns.ColumnByFieldName("OriginalUoMUID-D");
        if (null != col)
        {
          // Older saved views use an earlier field name, which is mapped to the current one.
          col.FieldName = "UnitOfMeasureUID-D";
        }
        // Reset the column options of a saved look for the columns below.
        col = gridView.Columns.ColumnByFieldName("Description");
        if (null != col)
        {
          col.OptionsColumn.AllowEdit = true;
          col.OptionsColumn.ReadOnly = false;
        }
        col = gridView.Columns.ColumnByFieldName("PositionCode");
        if (null != col)
        {
          col.OptionsColumn.AllowEdit = true;
          col.OptionsColumn.ReadOnly = false;
        }
        col = gridView.Columns.ColumnByFieldName("LineID");
        if (null != col)
        {
          col.OptionsColumn.AllowEdit = true;
          col.OptionsColumn.ReadOnly = false;
        }
      }

      // Fix up old look columns captions
      BusinessObjectFactory factory = gridView.IsDetailView ? (BusinessObjectFactory)CostItemFactory.GetFactory()
        : PayItemFactory.GetFactory();
      foreach (GridColumn col in gridView.Columns)
      {
        string fieldName = col.FieldName.Replace("-D", "");
        ColumnInfo info = factory.GetColumnInfo(fieldName);
        if (null != info && info.IsHumanReadable)
        {
          col.Caption = info.mCaption;
        }
      }
    }

  }
}
