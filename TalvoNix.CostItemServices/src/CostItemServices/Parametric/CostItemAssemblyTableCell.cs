/*
 * Represents one cell of a parametric assembly table, linked to its row and column only through
 * stored UIDs. The row, column and table are looked up again through their factories on every
 * call. A cell holds either a text or a numeric value. Both setters check uniqueness when the
 * column is a unique key, store the value, then notify the row and refresh the table's security
 * fields. Internal helpers produce replacement or default values that do not clash with the
 * column's other cells.
 */
using System;
using System.Linq;

using System.Data;

using TalvoNix.JobServices;
using TalvoNix.UserInterface;

namespace TalvoNix.CostItemServices.Parametric
{
  //============================================================
  //= CostItemAssemblyTableCell ...
  //============================================================
  [Serializable]
  public class CostItemAssemblyTableCell : BusinessObject, ICostItemAssemblyTableComponent, ICostItemAssemblyComponent
  {
    //--------------------------------------------------------
    protected internal CostItemAssemblyTableCell() { }
    protected internal CostItemAssemblyTableCell(Job job, CostItemAssemblyTableRow row, CostItemAssemblyTableColumn column, CostItemAssemblyTableCellFactory factory)
      : base(job, factory)
    {
      // Row and column are kept only as UID columns. GetRow and GetColumn resolve them later.
      SetColumnValueDirect("CostItemAssemblyTableRowUID", row.UID);
      SetColumnValueDirect("CostItemAssemblyTableColumnUID", column.UID);
    }
    protected internal CostItemAssemblyTableCell(Job job, object[] columnValues, CostItemAssemblyTableCellFactory factory)
      : base(job, columnValues, factory) { }
    //--------------------------------------------------------
    public override TalvoNix.JobServices.BusinessObject GetLikeInstance(Job job, BusinessObject parent)
    {
      CostItemAssemblyTableCell toReturn = null;
      CostItemAssemblyTableRow parentRow = parent as CostItemAssemblyTableRow;
      if (parentRow != null)
      {
        // Maps this cell's column onto its counterpart in the parent row's table, then takes that
        // row's cell for it. Returns null when the parent is not a row or no matching column is
        // found.
        CostItemAssemblyTableColumn column = (CostItemAssemblyTableColumn)GetColumn().GetLikeInstance(job, parentRow?.GetTable());
        if (column != null)
        {
          toReturn = parentRow.GetCell(column);
        }
      }

      return toReturn;
    }
    //--------------------------------------------------------
    [DatabaseColumn("CostItemAssemblyTableRowUID", SqlDbType.UniqueIdentifier, 16,
      FactoryName = "TalvoNix.CostItemServices.Parametric.CostItemAssemblyTableRowFactory",
      IsOwner = true)]
    public Guid CostItemAssemblyTableRowUID
    {
      get { return GetColumnGuid("CostItemAssemblyTableRowUID"); }
      set { SetColumnValueDirect("CostItemAssemblyTableRowUID", ConvertGuid(value)); }
    }
    [DatabaseColumn("CostItemAssemblyTableColumnUID", SqlDbType.UniqueIdentifier, 16,
      FactoryName = "TalvoNix.CostItemServices.Parametric.CostItemAssemblyTableColumnFactory",
      IsOwner = true)]
    public Guid CostItemAssemblyTableColumnUID
    {
      get
      {
        return GetColumnGuid("CostItemAssemblyTableColumnUID");
      }
      set { SetColumnValueDirect("CostItemAssemblyTableColumnUID", ConvertGuid(value)); }
    }

    [DatabaseColumn("TextValue", SqlDbType.NVarChar, 1000)]
    public string TextValue
    {
      get { return GetColumnString("TextValue"); }
      set
      {
        // The uniqueness check is skipped while the column is converting data type. A duplicate
        // value is dropped: the setter only shows a message, stores nothing and sends no
        // notification.
        if (GetColumn().IsConvertingDataType || ValidateUniqueTextValue(value))
        {
          // The row notification and security refresh happen only when SetColumnValueDirect
          // returns true.
          if (SetColumnValueDirect("TextValue", value))
          {
            // Reads TextValue back, so the row receives the value as stored rather than the raw
            // argument.
            GetRow().OnBusinessObjectUpdated(GetColumn().GetColumnName(), TextValue);
            GetTable().UpdateSecurityFields();
          }
        }
      }
    }
    [DatabaseColumn("NumericValue", SqlDbType.Float, 8)]
    public double NumericValue
    {
      get { return GetColumnDouble("NumericValue"); }
      set
      {
        if (GetColumn().IsConvertingDataType || ValidateUniqueNumericValue(value))
        {
          if (SetColumnValueDirect("NumericValue", value))
          {
            GetRow().OnBusinessObjectUpdated(GetColumn().GetColumnName(), NumericValue);
            GetTable().UpdateSecurityFields();
          }
        }
      }
    }

    //--------------------------------------------------------
    public Guid CostItemAssemblyUID { get { return GetTable()?.CostItemAssemblyUID ?? Guid.Empty; } }
    public CostItemAssembly GetCostItemAssembly() { return GetTable()?.GetCostItemAssembly(); }
    /// <summary>
    /// The table is reached through the column, so this and the assembly members above give null or
    /// Guid.Empty when the column cannot be resolved.
    /// </summary>
    public CostItemAssemblyTable GetTable() { return GetColumn()?.GetTable(); }
    /// <summary>
    /// There is no caching: each call asks the factory for the row by UID.
    /// </summary>
    public CostItemAssemblyTableRow GetRow() { return CostItemAssemblyTableRowFactory.GetFactory().GetCostItemAssemblyTableRow(mJob, CostItemAssemblyTableRowUID); }
    public CostItemAssemblyTableColumn GetColumn() { return CostItemAssemblyTableColumnFactory.GetFactory().GetCostItemAssemblyTableColumn(mJob, CostItemAssemblyTableColumnUID); }

    //--------------------------------------------------------
    private bool ValidateUniqueTextValue(string value)
    {
      bool toReturn = true;

      CostItemAssemblyTableColumn column = GetColumn();

      if (column.IsUniqueKey)
      {
        // Comparison ignores case and treats null as empty, so "abc" clashes with another cell's
        // "ABC".
        string searchValue = (value ?? string.Empty).ToUpper();

        toReturn = !column.GetCells()
          .Where(x => x != this)
          .Select(x => (x.TextValue ?? string.Empty).ToUpper())
          .Contains(searchValue);

        if (!toReturn)
        {
          ShowUniqueConstraintViolatedMessage(column, value);
        }
      }

      return toReturn;
    }
    private bool ValidateUniqueNumericValue(double value)
    {
      bool toReturn = true;

      CostItemAssemblyTableColumn column = GetColumn();

      if (column.IsUniqueKey)
      {
        // Uses exact double equality, so 2.0 and 2.0000001 count as different values.
        toReturn = !column.GetCells()
          .Where(x => x != this)
          .Select(x => x.NumericValue)
          .Contains(value);

        if (!toReturn)
        {
          ShowUniqueConstraintViolatedMessage(column, value);
        }
      }

      return toReturn;
    }

    /// <summary>
    /// Display a message about the violation to the user
    /// </summary>
    private void ShowUniqueConstraintViolatedMessage(CostItemAssemblyTableColumn column, object value)
    {
      // When user interaction is not allowed, no message is shown, but the caller still gets false
      // and the value is not stored.
      if (!UIHelper.IsUserInteractionAllowed)
      {
        return;
      }

      string columnCaption = Utility.RemoveLineFeedCarriageReturn(column.GetColumnCaption());
      string errorMessage = string.Format(UIContent.BusinessObjectErrorUniqueConstraintViolated,
                                          ReadableName,
                                          columnCaption,
                                          value);

      ErrorHandler.Instance.ShowError(errorMessage, null);
    }

    internal void MakeCellValueUnique()
    {
      // Writes directly, bypassing the property setters. No uniqueness prompt, row notification or
      // security update happens here.
      if (GetColumn().IsNumericColumn)
      {
        SetColumnValueDirect("NumericValue", GetUniqueNumericValue());
      }
      else
      {
        SetColumnValueDirect("TextValue", GetUniqueTextValue());
      }
    }
    private string GetUniqueTextValue()
    {
      var otherValues = GetColumn().GetCells()
        .Where(x => x != this)
        .Select(x => (x.TextValue ?? "").ToUpper())
        .OrderBy(x => x)
        .ToList();

      // The maximum length comes from the factory's column info, and suffixed names are kept
      // within it.
      int length = mFactory.GetColumnInfo("TextValue").Length;

      int count = 0;
      string original = TextValue;
      string toReturn = original;
      if (string.IsNullOrEmpty(original))
      {
        // An empty value is replaced by "A0", and the loop below counts up from there.
        toReturn = GetUniqueDefaultTextValue(count);
      }
      // The list was sorted with the same default string comparer that BinarySearch uses, so the
      // lookup is consistent. Example: the value "Pump" with others "PUMP" and "PUMP (1)" gives
      // "Pump (1)", which clashes, and then "Pump (2)".
      while (otherValues.BinarySearch(toReturn.ToUpper()) > -1)
      {
        ++count;

        if (string.IsNullOrEmpty(original))
        {
          toReturn = GetUniqueDefaultTextValue(count);
        }
        else
        {
          toReturn = string.Format("{0} ({1})", original, count);
          if (toReturn.Length > length)
          {
            // Trims the end of the original to make room for the suffix. Example: with a limit of
            // 1000, a 998-character original plus " (1)" is 1002 characters, so 2 characters are
            // cut from the original.
            int remove = toReturn.Length - length;
            toReturn = string.Format("{0} ({1})", original.Substring(0, original.Length - remove), count);
          }
        }
      }

      return toReturn;
    }
    private double GetUniqueNumericValue()
    {
      var otherValues = GetColumn().GetCells()
        .Where(x => x != this)
        .Select(x => x.NumericValue)
        .OrderBy(x => x)
        .ToList();

      double toReturn = NumericValue;
      // The value is kept unless it duplicates another cell's value. In that case it jumps above
      // the largest other value. Example: others {1, 2.5} with the value 2.5 give 3. Others {1, 3}
      // with the value 3 give ceiling 3, which equals the last value, so the result is 4.
      if (otherValues.BinarySearch(toReturn) > -1)
      {
        double lastValue = otherValues.Last();
        toReturn = Math.Ceiling(lastValue);
        if (toReturn == lastValue)
        {
          toReturn++;
        }
      }

      return toReturn;
    }

    internal double GetDefaultUniqueNumericValue()
    {
      // Unlike GetUniqueNumericValue, this does not exclude this cell from the scan. Example: a
      // max of 4.2 gives 5, and a max of 4 gives 5.
      var max = GetColumn().GetCells().Select(x => x.NumericValue).Max();
      double toReturn = Math.Ceiling(max);
      if (toReturn == max)
      {
        toReturn++;
      }

      return toReturn;
    }
    internal string GetDefaultUniqueTextValue()
    {
      int count = 1;
      // Starts at "A1" and compares against every cell in the column, including this one. Example:
      // with "A1" and "a2" present, the result is "A3".
      string toReturn = GetUniqueDefaultTextValue(count);

      var otherValues = GetColumn().GetCells()
        .Select(x => (x.TextValue ?? "").ToUpper())
        .OrderBy(x => x)
        .ToList();
      while (otherValues.BinarySearch(toReturn.ToUpper()) > -1)
      {
        ++count;
        toReturn = GetUniqueDefaultTextValue(count);
      }

      return toReturn;
    }
    private static string GetUniqueDefaultTextValue(int count)
    {
      return string.Format("A{0}", count);
    }
  }
}
