/*
 * Builds and refreshes a read-only DevExpress tree that breaks a pay item's price down into
 * distribution, markup, profit, unassigned cost and assigned cost, with balanced and current
 * totals and per-unit values for each row. Init must be called first. It builds an image list with
 * an extra blank image, creates a keyed DataTable, seeds a fixed set of rows whose parent links
 * depend on job.IsBusinessOverheadMarkup, and binds the table to the tree. SetPayItem then fills
 * the amounts, converting them to the displayed currency and dividing by the original pay quantity
 * for leaf items, or blanks them when given null. A cell-style handler sets background colors and
 * marks negative amounts.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;
using TalvoNix.UserInterface;
using JobServices = TalvoNix.JobServices;
using System.Data;
using DevExpress.XtraTreeList;
using System.Collections.Generic;
using TalvoNix.CostItemServices;

namespace TalvoNix.PayItemServices.GUI
{
	#region PayItemRecapTreeController Class

	/// <summary>
	/// Owns the DataTable, image list and precision controller it creates; the tree list itself is
	/// supplied by the caller in Init.
	/// </summary>
	public class PayItemRecapTreeController : DisposableBaseController
	{
		#region Public Methods

		public PayItemRecapTreeController()
		{
		}

		/// <summary>
		/// Order matters here: the image list and blank index must exist before InitData, because
		/// AddRow writes mBlankImageIndex for rows without an icon. The table must also be built
		/// and filled before SetupTree binds it as the DataSource.
		/// </summary>
		public void Init(JobServices.Job job, TreeListEx treeList)
		{
			// NOTE: The ImageIndexFieldName option does not seem to work when rows are in
			// different orders (even if one is completely blank).  To fix this, a blank
			// image has been added to the list and corresponding rows use it.

			mImageList = new ImageList();
			PBSForm.AddPbsImages(mImageList);
			// The blank image's index equals the count before it is added, so it lands at the end
			// of the list; for example, with 10 PBS images it gets index 10.
			mBlankImageIndex = mImageList.Images.Count;
			// The blank bitmap copies the size of the first image, so AddPbsImages must have added
			// at least one image.
			mImageList.Images.Add(new Bitmap(mImageList.Images[0].Width, mImageList.Images[0].Height));
			
			mTreeList = treeList;
			mJob = job;
			mJobArray = new JobServices.Job[] { mJob };
			CreateDataTable();
			InitData(job);
			SetupTree();
		}

		#endregion

		#region Private Methods
		private void SetupTree()
		{
		  // Only Description gets a custom width here; the loop below sets every other column to
		  // 80.
		  AddTreeColumn(TreeColumns.Description, DefaultColumnCaptions.PayItems_Description, FieldFormat.Text).Width = 225;
		  AddTreeColumn(TreeColumns.BalancedUnit, DefaultColumnCaptions.PayItems_BalancedUnitPrice, FieldFormat.Currency);
		  AddTreeColumn(TreeColumns.BalancedTotal, DefaultColumnCaptions.PayItems_BalancedTotalPrice, FieldFormat.Currency);
		  AddTreeColumn(TreeColumns.CurrentUnit, DefaultColumnCaptions.PayItems_UnitPrice, FieldFormat.Currency);
		  AddTreeColumn(TreeColumns.CurrentTotal, DefaultColumnCaptions.PayItems_TotalPrice, FieldFormat.Currency);

      // Rows link to their parents through Key and ParentID. The only row whose ParentID is the
      // empty string is Price, so it is the single root.
      mTreeList.KeyFieldName = TreeColumns.Key;
      mTreeList.ParentFieldName = TreeColumns.ParentID;
      mTreeList.RootValue = string.Empty;
      mTreeList.ImageIndexFieldName = TreeColumns.ImageIndex;
      mTreeList.SelectImageList = mImageList;
      mTreeList.DataSource = mDataTable;
      mTreeList.BeginUpdate();

      // Nodes exist once DataSource is set, so this walk expands the whole seeded hierarchy.
      foreach (TreeListNode node in mTreeList.Nodes)
      {
        RecurseExpandNodes(node);
      }

		  foreach (TreeListColumn column in mTreeList.Columns)
		  {
		    if (column.FieldName != TreeColumns.Description)
            column.Width = 80;
		  }

      // Captions and layout are applied by mTreeLayoutKey after the columns above exist.
      mTreeList.InitCustomCaptions(mTreeLayoutKey);
      mTreeList.InitLayout(mTreeLayoutKey);
      mTreeList.NodeCellStyle += HandleNodeCellStyle;
      mTreeList.EndUpdate();
		}

		internal void SaveTreeLayout()
		{
		  // Does nothing if Init has not yet set the tree list.
		  mTreeList?.SaveLayout();
		}

    /// <summary>
    /// Runs for every drawn cell. Selected cells get ColorHR as background, and all other cells get
    /// ColorR. The ColorHSB branch depends on dirty, which is set to true here. For the text,
    /// selected cells use ColorHS; otherwise negative currency values use ColorN.
    /// </summary>
    private void HandleNodeCellStyle(object sender, GetCustomNodeCellStyleEventArgs e)
    {
      bool dirty = true;
      bool negative = false;
      // A cell counts as selected only when its node is selected and it is not in the focused
      // column, so the focused column of a selected row gets the unselected colors.
      bool selected = e.Node.Selected && e.Column != mTreeList.FocusedColumn;
      var fieldName = e.Column.FieldName;
	    if (TreeColumns.IsCurrencyField(fieldName))
	    {
        var val = e.Node[fieldName];
	      // Cleared cells hold DBNull rather than double, so they are never treated as negative.
	      if (val is double)
	      {
          double value = (double)val;
	        // Values that IsZero accepts count as zero, so a tiny negative residue is not drawn in
	        // the negative color.
	        if ((value < 0) && (!JobServices.BusinessObject.IsZero(value)))
	          negative = true;
	      }
	    }

      Color? backColor = null;
      if (selected)
      {
        if (dirty)
          backColor = JobServices.Variation.ColorHR;
        else
          backColor = JobServices.Variation.ColorHSB;
      }
      else if (dirty)
        backColor = JobServices.Variation.ColorR;

      if (backColor != null)
      {
        e.Appearance.Options.UseBackColor = true;
        e.Appearance.BackColor = backColor.Value;
      }

      Color? foreColor = null;
      if (selected)
        foreColor = JobServices.Variation.ColorHS;
      else if (negative)
        foreColor = JobServices.Variation.ColorN;

      if (foreColor != null)
      {
        e.Appearance.Options.UseForeColor = true;
        e.Appearance.ForeColor = foreColor.Value;
      }
    }

    /// <summary>
    /// Depth-first: expands the node and then every descendant.
    /// </summary>
    private void RecurseExpandNodes(TreeListNode node)
    {
      node.Expanded = true;
      foreach (TreeListNode child in node.Nodes)
      {
        RecurseExpandNodes(child);
      }
    }

    #region data Tables

    /// <summary>
    /// Key is the primary key, which lets RefreshData use Rows.Find. A duplicate key raises a
    /// constraint error, at the latest when EndLoadData runs.
    /// </summary>
    private void CreateDataTable()
    {
      mDataTable = new DataTable();
      DataColumn key = mDataTable.Columns.Add(TreeColumns.Key, typeof(string));
      DataColumn[] primaryKey = new DataColumn[] { key};
      mDataTable.Columns.Add(TreeColumns.ParentID, typeof(string));
      mDataTable.Columns.Add(TreeColumns.Description, typeof(string));
      // Amounts are stored as double, and both HandleNodeCellStyle and RefreshData rely on that
      // when reading them back.
      mDataTable.Columns.Add(TreeColumns.BalancedUnit, typeof(double));
      mDataTable.Columns.Add(TreeColumns.BalancedTotal, typeof(double));
      mDataTable.Columns.Add(TreeColumns.CurrentUnit, typeof(double));
      mDataTable.Columns.Add(TreeColumns.CurrentTotal, typeof(double));
      mDataTable.Columns.Add(TreeColumns.ImageIndex, typeof(int));
      mDataTable.PrimaryKey = primaryKey;
    }

    /// <summary>
    /// Rows are seeded without amounts. When IsBusinessOverheadMarkup is true,
    /// UnassignedBusinessOverhead goes under Markup and an AssignedMarkup row holds
    /// AssignedBusinessOverhead. When it is false, the two business overhead rows go under
    /// Unassigned and Cost, and no AssignedMarkup row is created.
    /// </summary>
    private void InitData(JobServices.Job job)
    {
      // BeginLoadData suspends notifications, index upkeep and constraints while the fixed rows
      // are added; EndLoadData restores them.
      mDataTable.BeginLoadData();
      // Price's parent is the empty string that SetupTree uses as RootValue, which makes it the
      // root.
      AddRow(string.Empty, Keys.Price, PBSDialog.ImageIndex.TargetPrice);
      AddRow(Keys.Price, Keys.Distribution);
      AddRow(Keys.Distribution, Keys.Markup, PBSDialog.ImageIndex.Profit);
      AddRow(Keys.Markup, Keys.Profit, PBSDialog.ImageIndex.Profit);
      if (job.IsBusinessOverheadMarkup)
        AddRow(Keys.Markup, Keys.UnassignedBusinessOverhead, PBSDialog.ImageIndex.BusinessOverhead);
      AddRow(Keys.Distribution, Keys.Unassigned);
      if (!job.IsBusinessOverheadMarkup)
        AddRow(Keys.Unassigned, Keys.UnassignedBusinessOverhead, PBSDialog.ImageIndex.BusinessOverhead);
      AddRow(Keys.Unassigned, Keys.UnassignedJobOverhead, PBSDialog.ImageIndex.JobOverhead);
      AddRow(Keys.Unassigned, Keys.UnassignedDirectCost, PBSDialog.ImageIndex.DirectCost);
      AddRow(Keys.Price, Keys.Assigned);
      if (job.IsBusinessOverheadMarkup)
      {
        // AssignedMarkup
        AddRow(Keys.Assigned, Keys.AssignedMarkup, PBSDialog.ImageIndex.Profit);
        AddRow(Keys.AssignedMarkup, Keys.AssignedBusinessOverhead, PBSDialog.ImageIndex.BusinessOverhead);
      }
      AddRow(Keys.Assigned, Keys.Cost);
      if (!job.IsBusinessOverheadMarkup)
        AddRow(Keys.Cost, Keys.AssignedBusinessOverhead, PBSDialog.ImageIndex.BusinessOverhead);
      AddRow(Keys.Cost, Keys.AssignedJobOverhead, PBSDialog.ImageIndex.JobOverhead);
      AddRow(Keys.Cost, Keys.AssignedDirectCost, PBSDialog.ImageIndex.DirectCost);
      mDataTable.EndLoadData();
    }

    /// <summary>
    /// A null imageIndex maps to mBlankImageIndex, so a row without an icon still points at a real
    /// image in the list.
    /// </summary>
    private void AddRow(string parentID, string key, PBSDialog.ImageIndex? imageIndex = null)
    {
      DataRow newRow = mDataTable.NewRow();
      newRow[TreeColumns.ParentID] = parentID;
      newRow[TreeColumns.Key] = key;
      newRow[TreeColumns.Description] = GetRowDescription(key);
      newRow[TreeColumns.ImageIndex] = imageIndex != null ? (int)imageIndex.Value : mBlankImageIndex;
      mDataTable.Rows.Add(newRow);
    }

    /// <summary>
    /// Cost-category rows take their titles from CustomTitlesManager by predefined PBS ID, so the
    /// assigned and unassigned variants share one title. Every other key is read as the resource
    /// "PayItemRecapTreeRow_" plus the key, for example "PayItemRecapTreeRow_Price".
    /// </summary>
    private string GetRowDescription(string key)
    {
      PBSItemFactory.PredefinedID? id = null;
      if ((key == Keys.AssignedDirectCost) ||
          (key == Keys.UnassignedDirectCost))
        id = PBSItemFactory.PredefinedID.DirectCost;
      else if ((key == Keys.AssignedJobOverhead) ||
               (key == Keys.UnassignedJobOverhead))
        id = PBSItemFactory.PredefinedID.JobOverhead;
      else if ((key == Keys.AssignedBusinessOverhead) ||
               (key == Keys.UnassignedBusinessOverhead))
        id = PBSItemFactory.PredefinedID.BusinessOverhead;
      else if ((key == Keys.Markup) ||
               (key == Keys.AssignedMarkup))
        id = PBSItemFactory.PredefinedID.Markup;

      if (id != null)
        return JobServices.CustomTitlesManager.GetPbsDescription((int)id);

      return UIContent.ResourceManager.GetString("PayItemRecapTreeRow_" + key);
    }

    /// <summary>
    /// The four currency columns are registered again on every non-null call so they use this pay
    /// item's DisplayedCurrency. Unit columns get UnitCost precision and total columns get
    /// CostSummary. A null item skips formatting and only blanks the values.
    /// </summary>
    public void SetPayItem(PayItem payItem)
    {
      mTreeList.BeginUpdate();
      if (payItem != null)
      {
        var currency = payItem.DisplayedCurrency;
        mDpController.AddTreeListColumn(mTreeList.Columns.ColumnByFieldName(TreeColumns.BalancedUnit), DecimalPrecision.UnitCost, FieldFormat.Currency, currency);
        mDpController.AddTreeListColumn(mTreeList.Columns.ColumnByFieldName(TreeColumns.BalancedTotal), DecimalPrecision.CostSummary, FieldFormat.Currency, currency);
        mDpController.AddTreeListColumn(mTreeList.Columns.ColumnByFieldName(TreeColumns.CurrentUnit), DecimalPrecision.UnitCost, FieldFormat.Currency, currency);
        mDpController.AddTreeListColumn(mTreeList.Columns.ColumnByFieldName(TreeColumns.CurrentTotal), DecimalPrecision.CostSummary, FieldFormat.Currency, currency);
      }
      RefreshData(payItem);
      mTreeList.EndUpdate();
      // RefreshData sets this flag when it adds or removes the AssignedMarkup row. ExpandAll runs
      // after EndUpdate so the reshaped hierarchy stays open.
      if (mIsRecurseNodeExpandRequired)
      {
        mTreeList.ExpandAll();
        mIsRecurseNodeExpandRequired = false;
      }
    }

    /// <summary>
    /// First writes raw totals into each row, then a final pass converts every non-null total to
    /// the displayed currency and derives the unit values. The leaf cost rows under Unassigned and
    /// Cost get only a balanced total, so their current columns stay empty.
    /// </summary>
    private void RefreshData(PayItem payItem)
    {
      if (payItem != null)
      {
        // Both values are zero unless IsBusinessOverheadMarkup is set, so the markup and profit
        // adjustments below apply only in that mode.
        double certifiedBusinessOverhead = mJob.IsBusinessOverheadMarkup ? payItem.AssignedBusinessOverhead : 0;
        double earnedBusinessOverhead = mJob.IsBusinessOverheadMarkup ? payItem.UnassignedBusinessOverhead : 0;
        // Example: assigned direct cost 100, job overhead 20 and business overhead 10 give an
        // assignedTotal of 130. With a balanced price of 500, the Distribution row then shows 370.
        double assignedTotal = payItem.AssignedDirectCost + payItem.AssignedJobOverhead + payItem.AssignedBusinessOverhead;
	      DataRow row;
        row = mDataTable.Rows.Find(Keys.Price);
        row[TreeColumns.BalancedTotal] = payItem.BalancedTotalPrice;
        row[TreeColumns.CurrentTotal] = payItem.TotalPrice;

        row = mDataTable.Rows.Find(Keys.Distribution);
        row[TreeColumns.BalancedTotal] = payItem.BalancedTotalPrice - assignedTotal;
        row[TreeColumns.CurrentTotal] = payItem.TotalPrice - assignedTotal;

        row = mDataTable.Rows.Find(Keys.Markup);
        row[TreeColumns.BalancedTotal] = payItem.BalancedDirectProfit + payItem.BalancedIndirectProfit + earnedBusinessOverhead;
        // Example in markup mode: CurrentMarkup 80, certified 10 and earned 15 give a current
        // Markup of 70 here, and a current Profit of 55 below.
        row[TreeColumns.CurrentTotal] = payItem.CurrentMarkup - certifiedBusinessOverhead;

        row = mDataTable.Rows.Find(Keys.Profit);
        row[TreeColumns.BalancedTotal] = payItem.BalancedDirectProfit + payItem.BalancedIndirectProfit;
        row[TreeColumns.CurrentTotal] = payItem.CurrentMarkup - certifiedBusinessOverhead - earnedBusinessOverhead;

        row = mDataTable.Rows.Find(Keys.UnassignedBusinessOverhead);
        row[TreeColumns.BalancedTotal] = payItem.UnassignedBusinessOverhead;
        // Re-parented on every refresh to match the job's current setting, since InitData seeded
        // it under only one of the two parents.
        row[TreeColumns.ParentID] = mJob.IsBusinessOverheadMarkup ? Keys.Markup : Keys.Unassigned;
        // For cost rows the current total is copied from the balanced total; only Price,
        // Distribution, Markup and Profit compute the two columns separately.
        row[TreeColumns.CurrentTotal] = row[TreeColumns.BalancedTotal];

        row = mDataTable.Rows.Find(Keys.Unassigned);
        row[TreeColumns.BalancedTotal] = payItem.UnassignedCost;
        row[TreeColumns.CurrentTotal] = row[TreeColumns.BalancedTotal];

        row = mDataTable.Rows.Find(Keys.UnassignedDirectCost);
        row[TreeColumns.BalancedTotal] = payItem.UnassignedDirectCost;

        row = mDataTable.Rows.Find(Keys.UnassignedJobOverhead);
        row[TreeColumns.BalancedTotal] = payItem.UnassignedJobOverhead;

        row = mDataTable.Rows.Find(Keys.Assigned);
        row[TreeColumns.BalancedTotal] = assignedTotal;
        row[TreeColumns.CurrentTotal] = row[TreeColumns.BalancedTotal];

        // AssignedMarkup must exist only in markup mode. It is created or removed here when the
        // seeded rows no longer match the job setting.
        row = mDataTable.Rows.Find(Keys.AssignedMarkup);
        if (mJob.IsBusinessOverheadMarkup)
        {
          if (row == null)
          {
            row = mDataTable.NewRow();
            row[TreeColumns.ParentID] = Keys.Assigned;
            row[TreeColumns.Key] = Keys.AssignedMarkup;
            row[TreeColumns.Description] = GetRowDescription(Keys.AssignedMarkup);
            row[TreeColumns.ImageIndex] = PBSDialog.ImageIndex.Profit;
            mDataTable.Rows.InsertAt(row, 1);
            // The bound tree has created the node by this point. HasChildren and Expanded are set
            // so that AssignedBusinessOverhead, re-parented below, shows open under it.
            TreeListNode addedNode = mTreeList.FindNodeByFieldValue(TreeColumns.Key, Keys.AssignedMarkup);
            addedNode.HasChildren = true;
            addedNode.Expanded = true;
            mIsRecurseNodeExpandRequired = true;
          }
          row[TreeColumns.BalancedTotal] = payItem.AssignedBusinessOverhead;
          row[TreeColumns.CurrentTotal] = row[TreeColumns.BalancedTotal];
        }
        else if (row != null)
        {
          // The row is removed before AssignedBusinessOverhead is moved back under Cost below; the
          // flag forces a full expand after the update.
          mDataTable.Rows.Remove(row);
          mIsRecurseNodeExpandRequired = true;
        }

        row = mDataTable.Rows.Find(Keys.Cost);
        row[TreeColumns.BalancedTotal] = payItem.AssignedCost;
        row[TreeColumns.CurrentTotal] = row[TreeColumns.BalancedTotal];

        row = mDataTable.Rows.Find(Keys.AssignedDirectCost);
        row[TreeColumns.BalancedTotal] = payItem.AssignedDirectCost;

        row = mDataTable.Rows.Find(Keys.AssignedJobOverhead);
        row[TreeColumns.BalancedTotal] = payItem.AssignedJobOverhead;

        row = mDataTable.Rows.Find(Keys.AssignedBusinessOverhead);
        // Must follow the AssignedMarkup handling above so the parent row already exists when this
        // row points to it in markup mode.
        row[TreeColumns.ParentID] = mJob.IsBusinessOverheadMarkup ? Keys.AssignedMarkup : Keys.Cost;
        row[TreeColumns.BalancedTotal] = payItem.AssignedBusinessOverhead;

        var currency = payItem.DisplayedCurrency;
        bool isLeaf = payItem.IsLeaf;
        // Totals are overwritten with their display values, so every non-null total must be
        // rewritten from the pay item above before this pass runs. Each unit value divides the raw
        // total by OriginalPayQuantity; for example, 1000 over a quantity of 50 gives 20 before
        // display conversion. Non-leaf items show no unit values, and a stored quantity of zero
        // gives 0 instead of dividing.
        foreach (DataRow dataRow in mDataTable.Rows)
        {
          if (!dataRow.IsNull(TreeColumns.BalancedTotal))
          {
            var balancedTotalValue = (double)dataRow[TreeColumns.BalancedTotal];
            dataRow[TreeColumns.BalancedTotal] = JobServices.CurrencyValue.GetDisplayValue(balancedTotalValue, payItem.DisplayedCurrency);
            dataRow[TreeColumns.BalancedUnit] = isLeaf
                                                  ? (object)(payItem.OriginalPayQuantity.StoredValue == 0 ? 0
                                                        : JobServices.CurrencyValue.GetDisplayValue(
                                                            ((JobServices.Quantity)(balancedTotalValue/payItem.OriginalPayQuantity)).DisplayValue,
                                                            currency))
                                                  : DBNull.Value;
          }
          else
          {
            dataRow[TreeColumns.BalancedUnit] = DBNull.Value;
          }

          if (!dataRow.IsNull(TreeColumns.CurrentTotal))
          {
            var currentTotalValue = (double)dataRow[TreeColumns.CurrentTotal];
            dataRow[TreeColumns.CurrentTotal] = JobServices.CurrencyValue.GetDisplayValue(currentTotalValue, payItem.DisplayedCurrency);
            dataRow[TreeColumns.CurrentUnit] = isLeaf ? (object)(payItem.OriginalPayQuantity.StoredValue == 0 ? 0 : JobServices.CurrencyValue.GetDisplayValue(((JobServices.Quantity)(currentTotalValue / payItem.OriginalPayQuantity)).DisplayValue, currency)) : DBNull.Value;
          }
          else
          {
            dataRow[TreeColumns.CurrentUnit] = DBNull.Value;
          }
          // Descriptions are refreshed as well, so custom titles changed since Init appear.
          dataRow[TreeColumns.Description] = GetRowDescription(dataRow[TreeColumns.Key].ToString());
        }
      }
      else
      {
        // A null pay item blanks every amount and unit cell but keeps the rows, and it still
        // refreshes their descriptions.
        foreach (DataRow row in mDataTable.Rows)
        {
          row[TreeColumns.BalancedUnit] = DBNull.Value;
          row[TreeColumns.BalancedTotal] = DBNull.Value;
          row[TreeColumns.CurrentUnit] = DBNull.Value;
          row[TreeColumns.CurrentTotal] = DBNull.Value;
          row[TreeColumns.Description] = GetRowDescription(row[TreeColumns.Key].ToString());
        }
      }
    }

    #endregion

    #region UI Content and Layout
    
    /// <summary>
    /// Each column is appended at the end, fixed in place, unsortable and read-only. Currency
    /// columns start with CostSummary precision until SetPayItem registers them again with a
    /// currency.
    /// </summary>
    private TreeListColumn AddTreeColumn(string fieldName, string caption, FieldFormat fType)
    {
      TreeListColumn column = mTreeList.Columns.AddField(fieldName);
		  column.Caption = caption;
      column.VisibleIndex = mTreeList.Columns.Count;
      column.OptionsColumn.AllowMove = false;
      column.OptionsColumn.AllowSort = false;
		  DecimalPrecision? precision = null;
		  if (fType == FieldFormat.Currency)
        precision = DecimalPrecision.CostSummary;
      else if (fType == FieldFormat.Currency)
        precision = DecimalPrecision.Four;
      if (precision != null)
        mDpController.AddTreeListColumn(column, precision.Value, fType);
      TreeListEx.SetColumnReadOnly(column, true);
		  return column;
    }

    #endregion

    #endregion

    #region Private fields

    JobServices.Job mJob;
      private string mTreeLayoutKey = "PayItemRecapTreeController.mTreeList";

		JobServices.Job[] mJobArray;
		DataTable mDataTable;
	  /// <summary>
	  /// Set by RefreshData when the AssignedMarkup structure changes; SetPayItem clears it after
	  /// ExpandAll.
	  /// </summary>
	  bool mIsRecurseNodeExpandRequired;

	  TreeListEx mTreeList;
		/// <summary>
		/// Holds the precision and currency format for each currency column; AddTreeColumn and
		/// SetPayItem register columns with it.
		/// </summary>
		DecimalPrecisionController mDpController = new DecimalPrecisionController();

    ImageList mImageList;

    /// <summary>
    /// Index of the blank bitmap appended in Init; AddRow uses it for rows without an icon.
    /// </summary>
    private int mBlankImageIndex;

		#endregion

	  #region TreeColumns

	  /// <summary>
	  /// Field names shared by the DataTable columns and the tree columns. The Is*Field helpers
	  /// decide which cells HandleNodeCellStyle checks for negative values.
	  /// </summary>
	  private static class TreeColumns
	  {
      public const string Key = "Key";
      public const string ParentID = "ParentID";
      public const string ImageIndex = "ImageIndex";
      public const string Description = "Description";
      public const string BalancedUnit = "BalancedUnit";
      public const string BalancedTotal = "BalancedTotal";
      public const string CurrentUnit = "CurrentUnit";
      public const string CurrentTotal = "CurrentTotal";

      public static bool IsTotalField(string fieldName)
      {
        return fieldName == CurrentTotal ||
               fieldName == BalancedTotal;
      }

      public static bool IsUnitField(string fieldName)
      {
        return fieldName == CurrentUnit ||
               fieldName == BalancedUnit;
      }

      public static bool IsCurrencyField(string fieldName)
      {
        return IsUnitField(fieldName) || IsTotalField(fieldName);
      }
    }

    /// <summary>
    /// Row keys, which also serve as resource-name suffixes in GetRowDescription, so renaming a key
    /// changes which resource string it reads.
    /// </summary>
    private static class Keys
	  {
	    public const string Assigned = "Assigned";
	    public const string AssignedBusinessOverhead = "AssignedBusinessOverhead";
	    public const string AssignedDirectCost = "AssignedDirectCost";
	    public const string AssignedJobOverhead = "AssignedJobOverhead";
	    public const string AssignedMarkup = "AssignedMarkup";
	    public const string Cost = "Cost";
	    public const string Distribution = "Distribution";
	    public const string Markup = "Markup";
	    public const string Price = "Price";
	    public const string Profit = "Profit";
	    public const string Unassigned = "Unassigned";
      public const string UnassignedBusinessOverhead = "UnassignedBusinessOverhead";
      public const string UnassignedDirectCost = "UnassignedDirectCost";
      public const string UnassignedJobOverhead = "UnassignedJobOverhead";
    }

    #endregion
	}

	#endregion
}
