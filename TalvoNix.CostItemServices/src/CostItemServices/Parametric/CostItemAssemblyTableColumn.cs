/*
 * Represents one column of a parametric cost-item assembly table as a business object, owned by
 * its table through CostItemAssemblyTableUID, with its cells found through the cell factory by
 * this column's UID. Almost every member looks the table up again through the table factory rather
 * than holding a reference. The IsUniqueKey and IsSort setters move a single flag between the
 * table's columns and register an undo request for the column that lost it. ColumnTypeID rewrites
 * every cell between text and numeric storage after validation. Deletion removes the cells in a
 * batch, hands the sort flag to the key column and passes the table on to PostDelete so the
 * remaining display orders are renumbered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using TalvoNix.JobServices;
using TalvoNix.UserInterface;

namespace TalvoNix.CostItemServices.Parametric
{
    /// <summary>
    /// CostItemAssemblyTableColumn
    /// </summary>
    [Serializable]
    public class CostItemAssemblyTableColumn : BusinessObject, ICostItemAssemblyTableComponent, ICostItemAssemblyComponent
    {
        #region Enums
        /// <summary>
        /// The integer values are what ColumnTypeID stores. ColumnTypeText shows and parses the
        /// member names, so renaming a member changes the text that is shown and accepted.
        /// </summary>
        public enum ColumnType
        {
            Numeric = 0,

            Text = 1
        }
        #endregion

        #region Constructors
        protected internal CostItemAssemblyTableColumn()
            : base() { }

        /// <summary>
        /// Builds a new, empty column under the given table. The table UID must be written before
        /// SetDisplayOrder, because SetDisplayOrder finds the table through that UID.
        /// </summary>
        protected internal CostItemAssemblyTableColumn(Job job, CostItemAssemblyTable table,
            CostItemAssemblyTableColumnFactory factory)
            : base(job, factory) 
        {
            var columnTypeID = ColumnType.Numeric;

            SetColumnValueDirect(CostItemAssemblyTableColumnFactory.ColumnName.CostItemAssemblyTableUID, table.UID);
            // Written directly rather than through the ColumnTypeID property, so no cell
            // conversion or type validation runs for a column that has no cells yet.
            SetColumnValueDirect(CostItemAssemblyTableColumnFactory.ColumnName.ColumnTypeID, columnTypeID);
            // Int32.MaxValue asks for the last position. When the factory can find the table,
            // SetDisplayOrder clamps it to the table's column count. Otherwise the raw value is
            // stored.
            SetDisplayOrder(Int32.MaxValue, false);
        }

        /// <summary>
        /// Rebuilds a column from an existing row of column values instead of creating a new one.
        /// </summary>
        protected internal CostItemAssemblyTableColumn(Job job, object[] columnValues,
            CostItemAssemblyTableColumnFactory factory)
            : base(job, columnValues, factory) { }
        #endregion

        #region Base Class Override Methods
        protected override void SetDefaultValues()
        {
            base.SetDefaultValues();

            // Defaults are only filled in when the factory has default parents. Element 0 is cast
            // to CostItemAssemblyTable, so any other parent type there throws.
            if (mFactory.DefaultParentBusinessObjects != null)
            {

                // The name is seeded with the UID text, giving a distinct non-empty value before
                // PopulateRequiredField runs.
                SetColumnValueDirect(CostItemAssemblyTableColumnFactory.ColumnName.Name, UID.ToString());
                SetColumnValueDirect(CostItemAssemblyTableColumnFactory.ColumnName.CostItemAssemblyTableUID,
                    ((CostItemAssemblyTable)mFactory.DefaultParentBusinessObjects[0]).UID);

                PopulateRequiredField(CostItemAssemblyTableColumnFactory.ColumnName.Name);

                SetColumnValueDirect(CostItemAssemblyTableColumnFactory.ColumnName.IsVisible, true);
                // The table UID was written just above, so GetTable can find the table here and
                // place the column last.
                SetDisplayOrder(int.MaxValue, false);
            }
        }

        public override UndeleteInfo GetUndeleteInfo()
        {
            // The column's cells are carried in the undelete info so that they come back along
            // with the column.
            var cells = GetCells();

            return new UndeleteInfo(this, cells.ToArray());
        }

        protected override object[] DeleteEx(object caller)
        {
            using (new BatchHelper(mJob, 
                CostItemAssemblyTableCellFactory.GetFactory()))
            {
                // ToList takes a snapshot first, because GetCells is a live query and deleting
                // cells while enumerating it would change what it yields. Passing this as the
                // caller marks each cell delete as part of this column's delete.
                foreach (var cell in GetCells().ToList())
                {
                    cell.Delete(this, true);
                }
            }

            var table = GetTable();

            // Re-jigger the primary key so it's a valid key field and sorted.
            if (IsSort && !table.IsDeleting)
            {
                // When this column held the sort flag, the key column takes it. The IsSort setter
                // clears the flag on whichever column currently holds it. This is skipped while
                // the whole table is being deleted.
                var column = table.GetKeyColumn();

                if (column != null)
                {
                    column.IsSort = true;
                }
            }

            // A non-null caller means this delete is part of a cascade, so nothing is passed on. A
            // direct delete passes the table to PostDelete in args[0].
            if (caller != null)
            {
                return null;
            }
            else
            {
                return new object[] { table };
            }
        }


        protected override void PostDelete(object caller, object[] args)
        {
            // Only a direct delete renumbers the display orders, and only while the table still
            // exists. This closes the gap left by the removed column.
            if (caller == null)
            {
                var table = args[0] as CostItemAssemblyTable;

                if (table != null && (!table.IsDeleted))
                {
                    CostItemAssemblyTableColumnFactory.GetFactory().UpdateDisplayOrders(table.GetColumns().ToList());
                }
            }
        }

        public override void VerifyCanBeDeleted()
        {
            // The key column can only be removed as part of deleting its whole table, never on its
            // own.
            if (IsUniqueKey && !GetTable().IsDeleting)
            {
                throw new BusinessObjectDeleteException(UIContent.CostItemAssemblyTableColumnErrorCannotDeleteKey);
            }

            base.VerifyCanBeDeleted();
        }

        protected override string DefaultUniqueDescriptor
        {
            get { return "COL"; }
        }

        protected override string UniqueDescriptorSuffixNumberFormat
        {
            // The format "{0}" writes the suffix number with no padding or separator.
            get { return "{0}"; }
        }

        public override bool PreProcessDataColumnEvent(string columnName, InputSource inputSource,
            ref object proposedValue, ref ValidationResult validationResult)
        {
            // Returning false rejects the proposed value before it is applied, with the reason
            // added to validationResult. Anything not rejected here goes on to the base class. For
            // the key, only setting it to true is checked; clearing it passes here, but the
            // IsUniqueKey setter ignores it.
            if (columnName == CostItemAssemblyTableColumnFactory.ColumnName.IsUniqueKey)
            {                
                // Don't allow this column to be a unique key if it has non-unique values.
                if (true.Equals(proposedValue)
                    && (!ValidateUniqueValues(ref validationResult)))
                {
                    return false;
                }
            }
            else if (columnName == CostItemAssemblyTableColumnFactory.ColumnName.ColumnTypeText)
            {                
                // Don't allow this column to become numeric if its values can't be converted.
                if (UIContent.CostItemAssemblyTableColumnTypeNumeric.Equals(proposedValue)
                    && (!ValidateConvertToNumeric(ref validationResult)))
                {
                    return false;
                }
            }
            else if (columnName == CostItemAssemblyTableColumnFactory.ColumnName.Name)
            {
                // Reject names that are not valid variable names.
                if (!CostItemAssemblyFactory.ValidateVariableName(proposedValue as string, 
                    mFactory.GetColumnInfo(columnName), ref validationResult))
                {
                    return false;
                }
            }

            return base.PreProcessDataColumnEvent(columnName, inputSource, ref proposedValue, ref validationResult);
        }

        public override bool IsColumnReadOnly(string columnName, InputSource inputSource)
        {
            // The key column's key flag and visibility are locked. The key can only move by being
            // set on another column, and its setter forces the key column to be visible.
            if (IsUniqueKey)
            {
                if (columnName == CostItemAssemblyTableColumnFactory.ColumnName.IsUniqueKey)
                {
                    return true;
                }
                else if (columnName == CostItemAssemblyTableColumnFactory.ColumnName.IsVisible)
                {
                    return true;
                }
            }

            // Once a column is the sort column it cannot be unset here. The flag moves only when
            // another column is given IsSort.
            if (columnName == CostItemAssemblyTableColumnFactory.ColumnName.IsSort
                && IsSort)
            { 
                return true;
            }

            return base.IsColumnReadOnly(columnName, inputSource);
        }


        public override string GetUniqueConstraintViolatedText(string columnName, object newValue)
        {
            return base.GetUniqueConstraintViolatedText(columnName, newValue, false);
        }


        /// <summary>
        /// Finds this column's counterpart in a clone of its table, matching columns by Name. The
        /// result is null if no clone exists or the clone has no column with that name.
        /// </summary>
        public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
        {
            CostItemAssemblyTable parentTable = parent as CostItemAssemblyTable;

            // With no parent given, the table clone already made for this job's batch is reused,
            // so columns cloned across calls share one table. A parent that is not a
            // CostItemAssemblyTable leaves parentTable null.
            if (parent == null)
            {
                BusinessObject clonedTable = null;

                // Use the dictionary to maintain the columns across calls, for validation purposes.
                var clonedTableDictionary = CostItemAssemblyTableFactory.GetFactory().GetObjectsClonedInBatch(job);

                if (clonedTableDictionary != null)
                {
                    clonedTableDictionary.TryGetValue(GetTable(), out clonedTable);
                }

                parentTable = clonedTable as CostItemAssemblyTable;
            }

            CostItemAssemblyTableColumn likeInstance = null;

            var clone = (CostItemAssemblyTable)GetTable().GetLikeInstance(job, parentTable?.GetCostItemAssembly());

            if (clone != null)
            {
                likeInstance = clone.GetColumn(Name);
            }

            return likeInstance;
        }

        public override void UpdateSecurityFields(string userName, DateTime time)
        {
            // Nothing is stamped on the column itself; the user and time are forwarded to the
            // owning table. Nothing happens when the table cannot be found.
            GetTable()?.UpdateSecurityFields(userName, time);
        }
        #endregion

        #region Properties
        [DatabaseColumn(CostItemAssemblyTableColumnFactory.ColumnName.CostItemAssemblyTableUID, SqlDbType.UniqueIdentifier, 16,
            FactoryName = "TalvoNix.CostItemServices.Parametric.CostItemAssemblyTableFactory", IsOwner = true,
            IsMulticolumnUniqueField = true)]
        public Guid CostItemAssemblyTableUID
        {
            get { return GetColumnGuid(CostItemAssemblyTableColumnFactory.ColumnName.CostItemAssemblyTableUID); }
            // The setter writes the raw column value, so nothing moves the column to a different
            // table's display order. ConvertGuid is applied before storing.
            set { SetColumnValueDirect(CostItemAssemblyTableColumnFactory.ColumnName.CostItemAssemblyTableUID, ConvertGuid(value)); }
        }

        [DatabaseColumn(CostItemAssemblyTableColumnFactory.ColumnName.Name, SqlDbType.NVarChar, 50, HumanReadableIndex = 0f,
            IsDisplayField = true, IsUniqueDescriptor = true, IsMulticolumnUniqueField = true, IsNullAllowed = false,
            IsAllCaps = true)]
        public string Name
        {
            get { return GetColumnString(CostItemAssemblyTableColumnFactory.ColumnName.Name); }
            // Every assigned name passes through CleanVariableName before it is stored.
            // GetLikeInstance matches columns on this value.
            set { SetColumnValueDirect(CostItemAssemblyTableColumnFactory.ColumnName.Name, CostItemAssemblyFactory.CleanVariableName(value)); }
        }

        [DatabaseColumn(CostItemAssemblyTableColumnFactory.ColumnName.Description, SqlDbType.NVarChar, 200, HumanReadableIndex = 1f,
            IsNullAllowed = false)]
        public string Description
        {
            get { return GetColumnString(CostItemAssemblyTableColumnFactory.ColumnName.Description); }
            set { SetColumnValueDirect(CostItemAssemblyTableColumnFactory.ColumnName.Description, value); }
        }

        [DatabaseColumn(CostItemAssemblyTableColumnFactory.ColumnName.IsUniqueKey, SqlDbType.Bit, 1, HumanReadableIndex = 2f)]
        public bool IsUniqueKey
        {
            get { return GetColumnBool(CostItemAssemblyTableColumnFactory.ColumnName.IsUniqueKey); }
            set
            {
                // The key can only be moved to another column, never cleared directly.
                if (!value || IsUniqueKey || !ValidateUniqueValues())
                {
                    return;
                }

                // The previous key column is found before this column's flag is written, so
                // FirstOrDefault cannot return this column itself.
                var previousKeyColumn = GetTable().GetColumns().FirstOrDefault(x => x.IsUniqueKey);

                SetColumnValueDirect(CostItemAssemblyTableColumnFactory.ColumnName.IsUniqueKey, value);
                // The key column is always made visible, and IsColumnReadOnly then keeps it that
                // way.
                IsVisible = true;

                if (previousKeyColumn != null)
                {
                    // The old key column is cleared directly, bypassing its setter, which refuses
                    // false. The undo request is then registered so the move can be undone as one
                    // change.
                    previousKeyColumn.SetColumnValueDirect(CostItemAssemblyTableColumnFactory.ColumnName.IsUniqueKey, false);
                    OnUndoCustomWorkRequestForBooleanFlag(previousKeyColumn, CostItemAssemblyTableColumnFactory.ColumnName.IsUniqueKey);
                }
            }
        }

        [DatabaseColumn(CostItemAssemblyTableColumnFactory.ColumnName.IsSort, SqlDbType.Bit, 1, HumanReadableIndex = 3f)]
        public bool IsSort
        {
            get { return GetColumnBool(CostItemAssemblyTableColumnFactory.ColumnName.IsSort); }
            set
            {
                // The sort flag can only be moved to another column, never cleared directly.
                if (!value || IsSort)
                {
                    return;
                }

                // This is looked up before the write for the same reason as in IsUniqueKey, so
                // that this column is not found as the previous holder.
                var previousSortColumn = GetTable().GetColumns().FirstOrDefault(x => x.IsSort);

                SetColumnValueDirect(CostItemAssemblyTableColumnFactory.ColumnName.IsSort, value);

                if (previousSortColumn != null)
                {
                    previousSortColumn.SetColumnValueDirect(CostItemAssemblyTableColumnFactory.ColumnName.IsSort, false);
                    OnUndoCustomWorkRequestForBooleanFlag(previousSortColumn, CostItemAssemblyTableColumnFactory.ColumnName.IsSort);
                }
            }
        }

        [DatabaseColumn(CostItemAssemblyTableColumnFactory.ColumnName.ColumnTypeID, SqlDbType.Int, 4)]
        public int ColumnTypeID
        {
            get { return GetColumnInt(CostItemAssemblyTableColumnFactory.ColumnName.ColumnTypeID); }
            set
            {
                // When the factory rejects this column type for the table, nothing changes.
                if (!CostItemAssemblyTableColumnFactory.GetFactory().ValidateAddColumnType(GetTable(), (ColumnType)value))
                {
                    return;
                }

                // The cells are converted before the new type ID is stored. During conversion,
                // IsNumericColumn still reports the old type and IsConvertingDataType is true. If
                // the values cannot become numeric, the type is left unchanged.
                if (value == (int)ColumnType.Text)
                {
                    ConvertToText();
                }
                else if (ValidateConvertToNumeric())
                {
                    ConvertToNumeric();
                }
                else
                {
                    return;
                }

                SetColumnValueDirect(CostItemAssemblyTableColumnFactory.ColumnName.ColumnTypeID, value);
            }
        }

        [DatabaseColumn(CostItemAssemblyTableColumnFactory.ColumnName.ColumnTypeText, SqlDbType.NVarChar, 50,
            IsDatabaseColumn = false, UsePredefinedValues = true, IsLocalized = true, IsNullAllowed = false,
            HumanReadableIndex = 3f)]
        public string ColumnTypeText
        {
            // Not a database column. It shows the enum member name of the stored type ID, for
            // example 1 gives "Text".
            get { return ((ColumnType)ColumnTypeID).ToString(); }
            set
            {
                ColumnType columnType;

                // ignoreCase is false, so "Text" sets type 1 but "text" is ignored. Enum.TryParse
                // also accepts numeric strings, so "1" sets type 1 as well. Unparseable input
                // leaves the type unchanged.
                if (Enum.TryParse(value, false, out columnType))
                {
                    ColumnTypeID = (int)columnType;
                }
            }
        }

        [DatabaseColumn(CostItemAssemblyTableColumnFactory.ColumnName.DisplayOrder, SqlDbType.Int, 4, HumanReadableIndex = 4f)]
        public int DisplayOrder
        {
            get { return GetColumnInt(CostItemAssemblyTableColumnFactory.ColumnName.DisplayOrder); }
            // This always goes through SetDisplayOrder without force, so changing one column's
            // order renumbers the other columns around it.
            set { SetDisplayOrder(value, false); }
        }

        [DatabaseColumn(CostItemAssemblyTableColumnFactory.ColumnName.IsVisible, SqlDbType.Bit, 1, HumanReadableIndex = 5f)]
        public bool IsVisible
        {
            get { return GetColumnBool(CostItemAssemblyTableColumnFactory.ColumnName.IsVisible); }
            set { SetColumnValueDirect(CostItemAssemblyTableColumnFactory.ColumnName.IsVisible, value); }
        }

        public bool IsNumericColumn
        {
            get { return ColumnTypeID == (int)ColumnType.Numeric; }
        }
        #endregion

        #region Non-Base Class Methods
        public CostItemAssembly GetCostItemAssembly()
        {
            var table = GetTable();

            // Returns null when the owning table cannot be found.
            if (table == null)
            {
                return null;
            }

            return table.GetCostItemAssembly();
        }

        public Guid CostItemAssemblyUID
        {
            get
            {
                var table = GetTable();

                if (table == null)
                {
                    // Guid.Empty stands for "no table found", matching GetCostItemAssembly
                    // returning null.
                    return Guid.Empty;
                }

                return table.CostItemAssemblyUID;
            }
        }


        public CostItemAssemblyTable GetTable()
        {
            // The table is looked up on every call and never cached, so it always follows the
            // current CostItemAssemblyTableUID.
            return CostItemAssemblyTableFactory.GetFactory().GetCostItemAssemblyTable(mJob, CostItemAssemblyTableUID);
        }

        public IEnumerable<CostItemAssemblyTableCell> GetCells()
        {
            // Returns a lazy query, so each enumeration fetches the cells again. OfType keeps only
            // cell objects from the factory result.
            return CostItemAssemblyTableCellFactory.GetFactory().GetBusinessObjects(mJob, CostItemAssemblyTableCellFactory.ColumnName.CostItemAssemblyTableColumnUID,
                UID).OfType<CostItemAssemblyTableCell>();
        }

        /// <summary>
        /// Obtains the column name in the CostItemAssembly database corresponding to this column.
        /// </summary>
        public string GetColumnName()
        {
            string parsedName = null;

            // The prefix depends on the column type, and the number comes from the display order.
            // For example, a numeric column with DisplayOrder 3 gives "_NumericValue@2".
            // Reordering or retyping a column therefore changes this name.
            if (ColumnTypeID == (int)ColumnType.Numeric)
            {
                parsedName = "_NumericValue@";
            }
            else
            {
                parsedName = "_TextValue@";
            }

            int delinkedDisplayOrder = DisplayOrder - 1;

            return String.Format("{0}{1}", parsedName, delinkedDisplayOrder);
        }

        /// <summary>
        /// Obtains a human-readable caption for the column, including the description and the code.
        /// </summary>
        public string GetColumnCaption()
        {
            // For example, Description "Width" and Name "W" give "Width", a line break, then
            // "(W)".
            return string.Format("{0}\n({1})", Description, Name);
        }

        internal void SetDisplayOrder(int order, bool force)
        {
            // With no table to order against, the requested value is stored as is, including
            // values outside 1 to the column count.
            var table = GetTable();

            if (table == null)
            {
                SetColumnValueDirect(CostItemAssemblyTableColumnFactory.ColumnName.DisplayOrder, order);
                return;
            }

            var columns = table.GetColumns().ToList();

            // Normalize the order.
            if (order > columns.Count)
            {
                order = columns.Count;
            }
            else if (order < 1)
            {
                order = 1;
            }

            // Update this column's displayOrder, then call UpdateDisplayOrders to fix the display Orders.
            if (force || (order != DisplayOrder))
            {
                // The column is moved to its new index in the list, and the factory then assigns
                // orders to every column from the list. Requesting position 2 in A,B,C,D for D
                // gives A,D,B,C.
                columns.Remove(this);
                columns.Insert(order - 1, this);

                CostItemAssemblyTableColumnFactory.GetFactory().UpdateDisplayOrders(columns);
            }
            // Silently update this column's displayOrder so as not to trigger an infinite loop.
            else
            {
                // The third argument writes the value silently.
                SetColumnValueDirect(CostItemAssemblyTableColumnFactory.ColumnName.DisplayOrder, order, true);
            }
        }

        /// <summary>
        /// Provides a modified means of notifying the rest of the platform that a flag moved from another column.
        /// </summary>
        /// <param name="previousFlaggedColumn">The column that held the flag before.</param>
        /// <param name="columnName">The name of the flag column.</param>
        void OnUndoCustomWorkRequestForBooleanFlag(CostItemAssemblyTableColumn previousFlaggedColumn, string columnName)
        {
            // Runs only for a live column change, not while an undo is being replayed, so undoing
            // does not register yet another undo request.
            if (!BusinessObjectRequestProcessor.IsCurrentRequestUndoRequest
                && (BusinessObjectRequestProcessor.CurrentColumnChangeRequest != null))
            {
                var inputSource = BusinessObjectRequestProcessor.CurrentColumnChangeRequest.mInputSource;

                var columnChangeInfo = new ColumnChangeInfo(previousFlaggedColumn.UID, false, true);

                var columnChangeInfos = new ArrayList(new[] { columnChangeInfo });

                // The new request targets the column that lost the flag and records the flag's
                // column name.
                var nowActualChange = BusinessObjectRequestManager.CreateColumnChangeRequest(mJob,
                    mFactory, inputSource, columnName, -1, columnChangeInfos, null);

                // Must attach this request as an undo of the current request!
                ((ColumnChangeRequest)nowActualChange.Data).UndoOfRequestUID = 
                    BusinessObjectRequestProcessor.CurrentRequest.UID;

                // Ok, we are complete with this work request. It is enough to tell people that this request needs fixing.
                mFactory.OnUndoCustomWorkRequest(mJob, 
                    BusinessObjectRequestProcessor.CurrentRequest.UID, nowActualChange);
            }
        }

        /// <summary>
        /// Make sure every row has a unique, non-empty value in this column.
        /// </summary>
        private bool ValidateUniqueValues()
        {
            // A null result means failures return false without recording any error.
            ValidationResult validationResult = null;

            return ValidateUniqueValues(ref validationResult);
        }

        /// <summary>
        /// Make sure every row has a unique, non-empty value in this column.
        /// </summary>
        private bool ValidateUniqueValues(ref ValidationResult validationResult)
        {
            var isNumericColumn = IsNumericColumn;

            IEnumerable<object> values;

            // Numeric values are compared as boxed doubles. Text values are upper-cased, so "ab"
            // and "AB" count as duplicates.
            if (isNumericColumn)
            {
                values = GetCells()
                    .Select(x => (Object)x.NumericValue);
            }
            else
            {
                values = GetCells()
                    .Select(x => (x.TextValue ?? String.Empty).ToUpper());
            }

            var rowCount = GetTable().GetRowCount();

            // Valid only when every row has a cell in this column, no two values match, and no
            // text value is empty. With three rows and text cells "a", "A", "b", there are only
            // two distinct values (A and B), so the column is rejected.
            var isValid = (values.Count() == rowCount)
                && (values.Distinct().Count() == rowCount)
                && (isNumericColumn || (!values.Contains(String.Empty)));

            if (!isValid && (validationResult != null))
            {
                validationResult.AddError(CostItemAssemblyTableColumnFactory.ColumnName.IsUniqueKey,
                    mFactory.GetColumnInfo(CostItemAssemblyTableColumnFactory.ColumnName.IsUniqueKey).CleanCaption,
                    UIContent.CostItemAssemblyTableColumnErrorCannotAssignKey);
            }

            return isValid;
        }

        private bool ValidateConvertToNumeric()
        {
            ValidationResult validationResult = null;

            return ValidateConvertToNumeric(ref validationResult);
        }

        private bool ValidateConvertToNumeric(ref ValidationResult validationResult)
        {
            // trash only receives the parsed number that the test discards. Success is signalled
            // by a null error from ParseDoubleReturnError.
            double trash;
            bool isConvertable = true;
            var cells = GetCells();
            // A null text value is tested as an empty string.
            var values = cells.Select(x => x.TextValue ?? String.Empty);

            Func<string, bool> TestValue = x => (NumberParser.ParseDoubleReturnError(x, out trash) == null);

            if (!values.All(TestValue))
            {
                isConvertable = false;

                if (validationResult != null)
                {
                    var errorMessage = String.Format(UIContent.CostItemAssemblyTableColumnErrorCannotConvertNumeric,
                        UIContent.CostItemAssemblyTableColumnTypeText, UIContent.CostItemAssemblyTableColumnTypeNumeric);

                    validationResult.AddError(CostItemAssemblyTableColumnFactory.ColumnName.ColumnTypeText,
                            mFactory.GetColumnInfo(CostItemAssemblyTableColumnFactory.ColumnName.ColumnTypeText).CleanCaption, errorMessage);
                }
            }

            // Ensure the translated values are unique (e.g. 0.10 and 0.1 can't both be assigned)
            if (IsUniqueKey)
            {
                // For a key column, the parsed numbers must also stay distinct. For example,
                // "0.10" and "0.1" are different text but both parse to 0.1, so the conversion is
                // refused.
                if (values.Select(x => NumberParser.ParseDouble(x)).Distinct().Count() != cells.Count())
                {
                    isConvertable = false;

                    if (validationResult != null)
                    {
                        var errorMessage = String.Format(UIContent.CostItemAssemblyTableColumnErrorCannotConvertUniqueNumeric,
                            UIContent.CostItemAssemblyTableColumnTypeText, UIContent.CostItemAssemblyTableColumnTypeNumeric);

                        validationResult.AddError(CostItemAssemblyTableColumnFactory.ColumnName.ColumnTypeText,
                                 mFactory.GetColumnInfo(CostItemAssemblyTableColumnFactory.ColumnName.ColumnTypeText).CleanCaption, errorMessage);
                    }
                }
            }            

            return isConvertable;
        }

        /// <summary>
        /// Will be set to true when converting this column from one format to another.
        /// </summary>
        internal bool IsConvertingDataType { get; private set; }


        void ConvertToNumeric()
        {
            IsConvertingDataType = true;

            // Convert all of the associated cells to numeric values.
            using (new BatchHelper(mJob, 
                CostItemAssemblyTableRowFactory.GetFactory(), CostItemAssemblyTableCellFactory.GetFactory()))
            {
                foreach (var cell in GetCells())
                {
                    // Validation ran before this, so each text value is expected to parse.
                    double value = NumberParser.ParseDouble(cell.TextValue);

                    // Set the text value to null then the numeric value. This order helps with uniqueness.
                    cell.TextValue = null;
                    cell.NumericValue = value;
                }
            }

            IsConvertingDataType = false;
        }

        void ConvertToText()
        {
            IsConvertingDataType = true;

            // Convert all of the associated cells to text values.
            using (new BatchHelper(mJob, 
                CostItemAssemblyTableRowFactory.GetFactory(), CostItemAssemblyTableCellFactory.GetFactory()))
            {
                foreach (var cell in GetCells())
                {
                    // Set the text value to numeric value, then null. This order helps with uniqueness.
                    cell.TextValue = cell.NumericValue.ToString();
                    cell.NumericValue = 0d;
                }
            }

            IsConvertingDataType = false;
        }
        #endregion
    }
}
