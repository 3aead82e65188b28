/*
 * Serves as the single shared factory that loads, looks up and creates table cells. Initialize
 * must run first to register the prototype cell and the "CostItemAssemblyTableCells" table. New
 * cells are made only from a row and a column, through CreateBusinessObject, which receives a
 * create command and a get command. Lookups go by UID, or by row UID and then column UID.
 */
using System;
using System.Linq;

using TalvoNix.JobServices;

namespace TalvoNix.CostItemServices.Parametric
{
  //============================================================
  //= CostItemAssemblyTableCellFactory
  //============================================================
  public partial class CostItemAssemblyTableCellFactory : BusinessObjectFactory
  {
    /// <summary>
    /// The sole instance. The constructor is private, and GetFactory returns this instance.
    /// </summary>
    private static readonly CostItemAssemblyTableCellFactory mInstance = new CostItemAssemblyTableCellFactory();

    public static void Initialize()
    {
      mInstance.Init(new CostItemAssemblyTableCell(), "CostItemAssemblyTableCells");
    }

    private CostItemAssemblyTableCellFactory() : base() { }

    public static CostItemAssemblyTableCellFactory GetFactory()
    {
      return mInstance;
    }

    //--------------------------------------------------------
    protected override BusinessObject CreateDefaultBusinessObject(Job job)
    {
      // Returns no default object, because a cell cannot exist without a row and a column.
      return null;
    }

    protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
    {
      return new CostItemAssemblyTableCell(job, columnValues, this);
    }

    //--------------------------------------------------------
    public CostItemAssemblyTableCell CreateCostItemAssemblyTableCell(Job job, CostItemAssemblyTableRow row, CostItemAssemblyTableColumn column)
    {
      // Passes both commands to the base factory. The create command builds the cell, and the get
      // command finds a cell already in the row.
      return (CostItemAssemblyTableCell)CreateBusinessObject(job, new CreateCommand(job, row, column), new GetCommand(row, column));
    }
    public CostItemAssemblyTableCell GetCostItemAssemblyTableCell(Job job, Guid UID)
    {
      return (CostItemAssemblyTableCell)GetBusinessObject(job, UID);
    }
    public CostItemAssemblyTableCell GetCostItemAssemblyTableCell(Job job, CostItemAssemblyTableRow row, CostItemAssemblyTableColumn column)
    {
      // Loads the row's cells and picks the first one whose column UID matches. Returns null if
      // there is none.
      return GetBusinessObjects(job, "CostItemAssemblyTableRowUID", row.UID)
        .OfType<CostItemAssemblyTableCell>()
        .FirstOrDefault
        (
          x => x.CostItemAssemblyTableColumnUID == column.UID
        );
    }
    //--------------------------------------------------------
    public override bool IsAllowedToCloneRelation(Job job, TalvoNix.JobServices.BusinessObject bo, TalvoNix.JobServices.BusinessObject existingParent, string columnName)
    {
      // The column link is never cloned as a relation. Any other column falls through to the base
      // rule.
      if (columnName == "CostItemAssemblyTableColumnUID")
      {
        return false;
      }

      return base.IsAllowedToCloneRelation(job, bo, existingParent, columnName);
    }

    //--------------------------------------------------------

    protected class GetCommand : GetBusinessObjectCommand
    {
      CostItemAssemblyTableRow mRow;
      CostItemAssemblyTableColumn mColumn;

      public GetCommand(CostItemAssemblyTableRow row, CostItemAssemblyTableColumn column)
      {
        mRow = row;
        mColumn = column;
      }

      public override BusinessObject GetBusinessObject(Job job)
      {
        // Finds the cell by the column's DisplayOrder rather than its UID, so it relies on the
        // row's cell order matching the column order.
        return mRow.GetCell(mColumn.DisplayOrder);
      }
    }

    //--------------------------------------------------------
    protected class CreateCommand : CreateBusinessObjectCommand
    {
      Job mJob;
      CostItemAssemblyTableRow mRow;
      CostItemAssemblyTableColumn mColumn;

      public CreateCommand(Job job, CostItemAssemblyTableRow row, CostItemAssemblyTableColumn column)
      {
        mJob = job;
        mRow = row;
        mColumn = column;
      }

      public override TalvoNix.JobServices.BusinessObject NewBusinessObject(BusinessObjectFactory factory)
      {
        return new CostItemAssemblyTableCell(mJob, mRow, mColumn, (CostItemAssemblyTableCellFactory)factory);
      }

      /// <summary>
      /// Returns true to mark that this command always creates a new cell.
      /// </summary>
      public override bool IsAlwaysCreateNew { get { return true; } }
    }
    //--------------------------------------------------------
  }
}
