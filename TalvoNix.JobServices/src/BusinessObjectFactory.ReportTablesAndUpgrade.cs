/*
 * Builds DataTables shaped from this factory's column metadata and upgrades a job's loaded table
 * data from older job versions. CreateEmptyReportTable and CreateDataTable turn ColumnInfo entries
 * into typed DataColumns, and a static per-job cache of report tables is released through
 * ClearReportDataTables. The upgrade path runs per factory: LoadData fills this factory's table in
 * a shared DataSet, UpgradeData applies version-gated fixes and then the subclass hook, and
 * PostUpgradeData rescales values that depend on unit of measure. The unit of measure, measurement
 * type and currency tables must already be in the same DataSet for those steps to act. Unit of
 * measure lookups go through a static cache keyed only by Guid, which
 * ClearCachedUpgradeSystemTables and ClearCachedUpgradeUnitOfMeasureRows empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using TalvoNix.DataAccess;
using TalvoNix.UnitConversionServices;
using TalvoNix.UtilityServices.Configuration;
using TalvoNix.UserInterface;

namespace TalvoNix.JobServices
{
    /// <summary>
    /// Serves as the base class for BusinessObjectFactory objects for Access databases.
    ///
    /// A BusinessObjectFactory correlates closely to a table in the database.
    /// </summary>
    public abstract partial class BusinessObjectFactory : IComparable, ICaptionProvider
    {
        #region Report Tables

        /// <summary>
        /// Returns an empty report table that contains columns of similar type
        ///  as those serviced by the BusinessObjectFactory instance, but contains
        ///  no rows.
        /// Callers are responsible for disposing the returned value.
        /// </summary>
        /// <param name="specificColumns">Optional list of names of factory columns
        ///		to include in the report table. If omitted, all readable columns are included.</param>
        /// <param name="guidDataColumns">List of columns in the returned table that
        ///		are of type Guid.</param>
        /// <param name="readableGuidColumnNameMap">Map of Guid columns in the returned
        ///		table to their associated display columns, named with the
        ///		<see cref="ReportDataTableForeignKeyDisplayColumnSuffix"/>.</param>
        /// <returns></returns>
        public DataTable CreateEmptyReportTable(string[] specificColumns,
            out List<DataColumn> guidDataColumns, out Dictionary<string, string> readableGuidColumnNameMap,
            out List<string> quantityColumnNames, out List<string> unitQuantityColumnNames, out List<string> currencyColumnNames)
        {
            // Every out collection is created fresh on each call, so callers get empty lists or an
            // empty map rather than null when no column qualifies.
            guidDataColumns = new List<DataColumn>();
            readableGuidColumnNameMap = new Dictionary<string, string>();
            quantityColumnNames = new List<string>();
            unitQuantityColumnNames = new List<string>();
            currencyColumnNames = new List<string>();

            DataTable retVal = new DataTable(mTableName);
            ArrayList columnInfos = null;
            // With no column list, the table gets every readable column plus the command column
            // infos that are not human readable; human-readable entries of
            // mDatabaseCommandColumnInfos are not added from that list.
            if ((specificColumns == null) || (specificColumns.Length == 0))
            {
                columnInfos = new ArrayList(ReadableColumns);
                // Also create report columns for any commands that return columns
                foreach (ColumnInfo cInfo in mDatabaseCommandColumnInfos)
                {
                    if (!cInfo.IsHumanReadable)
                    {
                        columnInfos.Add(cInfo);
                    }
                }
            }
            else
            {
                // With an explicit list, report columns follow the order of specificColumns, and
                // only the named columns appear.
                columnInfos = new ArrayList();
                foreach (string colName in specificColumns)
                {
                    columnInfos.Add(GetColumnInfo(colName));
                }
            }
            foreach (ColumnInfo cInfo in columnInfos)
            {
                // Each report column takes the ColumnInfo's name and .NET type, so values copied
                // from factory data fit without conversion.
                DataColumn rdColumn = new DataColumn(cInfo.mColumnName, cInfo.mDotNetType);
                if (cInfo.IsHumanReadable)
                {
                    rdColumn.Caption = cInfo.mCaption;
                }
                else
                {
                    // DataColumn.Caption otherwise defaults to the column name, so non-readable
                    // columns are given an explicitly empty caption instead.
                    rdColumn.Caption = string.Empty;
                }
                if (rdColumn.DataType == typeof(string))
                {
                    rdColumn.MaxLength = cInfo.Length;
                }

                retVal.Columns.Add(rdColumn);

                // A column goes into at most one of these two lists: the true call matches
                // ColumnInfos whose mIsUnitValue is true, and the false call matches the rest.
                // Unit-value columns land in unitQuantityColumnNames; other
                // unit-of-measure-dependent columns land in quantityColumnNames.
                if (IsUnitOfMeasureUpgradeRequired(rdColumn, true))
                {
                    unitQuantityColumnNames.Add(rdColumn.ColumnName);
                }
                if (IsUnitOfMeasureUpgradeRequired(rdColumn, false))
                {
                    quantityColumnNames.Add(rdColumn.ColumnName);
                }

                // Only real database columns flagged as currency dependent are reported, so
                // command-only columns are never listed here even if flagged.
                if ((cInfo.IsDatabaseColumn) && (cInfo.mIsCurrencyDependentColumn))
                {
                    currencyColumnNames.Add(rdColumn.ColumnName);
                }

                // Human-readable Guid foreign keys, excluding this table's own key, get a
                // companion string column that holds the display text for the referenced record.
                if ((rdColumn.DataType == typeof(Guid)) &&
                    (rdColumn.ColumnName != KeyColumnName) &&
                    (cInfo.IsHumanReadable))
                {
                    guidDataColumns.Add(rdColumn);
                    // Must create a string column to hold the display value for this Guid foreign key
                    DataColumn frColumn = new DataColumn(cInfo.mColumnName +
                        BusinessObjectFactory.ReportDataTableForeignKeyDisplayColumnSuffix,
                        typeof(string));
                    // The display column must copy the human caption before the next statement
                    // overwrites it. For example, a Guid column captioned "Category" yields a
                    // display column captioned "Category", and the Guid column's caption becomes
                    // the related factory's TableName.
                    frColumn.Caption = rdColumn.Caption;
                    // Set the caption of the Guid column to the TableName of its related BusinessObjectFactory
                    rdColumn.Caption = cInfo.Factory.TableName;

                    // Because it is added right after its Guid column, each display column sits
                    // immediately after the key it describes.
                    retVal.Columns.Add(frColumn);

                    // Add both the fk column and the associated display column to the map
                    readableGuidColumnNameMap.Add(rdColumn.ColumnName, frColumn.ColumnName);
                }
            }
            // The primary key is set only when the key column was included; a table built from a
            // list without it has no key, and DataRowCollection.Find on it throws
            // MissingPrimaryKeyException.
            if (retVal.Columns.Contains(KeyColumnName))
            {
                retVal.PrimaryKey = new DataColumn[] { retVal.Columns[KeyColumnName] };
            }
            return retVal;
        }

        /// <summary>
        /// Clear the stored minimal report tables associated with the given jobCode.
        /// This function should be called before users log out or disconnect so they
        ///  don't persist after a user has loged out.
        /// </summary>
        public static void ClearReportDataTables(string jobCode)
        {
            // mReportTables maps a job code to that job's cached report tables.
            Dictionary<string, DataTable> minReportTables;
            // A null job code or an unknown one does nothing. A known job's tables are each
            // disposed and the inner map cleared before the job entry is removed, so nothing still
            // holds them.
            if ((jobCode != null) && mReportTables.TryGetValue(jobCode, out minReportTables))
            {
                if (minReportTables != null)
                {
                    foreach (DataTable dt in minReportTables.Values)
                    {
                        DataAccessManager.DisposeDataSource(dt);
                    }
                    minReportTables.Clear();
                }
                mReportTables.Remove(jobCode);
            }
        }

        /// <summary>
        /// Returns a row of from the given data table that contains data from the
        ///  currency record that should be displayed by the report for this target table.
        /// </summary>
        /// <returns>The indicated currency row</returns>
        private DataRow GetDisplayedCurrencyRowForReportTable(string jobCode, SqlConnection connection, DataTable table, DataRow row, string displayedCurrencyName)
        {
            // Returns null when the target table has no currency column, or when neither the named
            // nor the row's own currency is found.
            DataRow foundRow = null;
            // Check to see if the table has a displayed currency
            if (table.Columns.Contains(CurrencyColumnName))
            {
                // KeyColumnName is requested along with the display fields so the Rows.Find
                // fallback below can search by key.
                DataTable currencyTable = CurrencyFactory.GetFactory().GetReportDataTable(jobCode, connection, null, new string[] { KeyColumnName, "Name", "Code", "ConversionRate" });

                if (!string.IsNullOrEmpty(displayedCurrencyName))
                {
                    // The name goes through PrepForSql before it enters the Select filter; if
                    // several currencies share the name, the first match wins.
                    DataRow[] tmpRows = currencyTable.Select(string.Format("Name={0}", DataAccessManager.PrepForSql(displayedCurrencyName)));
                    if (tmpRows.Length > 0)
                    {
                        foundRow = tmpRows[0];
                    }
                }

                // If we didn't find a displayed currency, just use the designated currency
                if (foundRow == null)
                {
                    // Select the row from the currency table with the UID of the currency column for this data row
                    foundRow = currencyTable.Rows.Find(row[CurrencyColumnName]);
                }
            }
            // An explicitly named currency takes precedence over the currency stored on the row.
            return foundRow;
        }

        /// <summary>
        /// Returns a row of from the given data table that contains data from the
        ///  unit of measure record that should be displayed by the report for this target table.
        /// </summary>
        /// <returns>The indicated unit of measure row</returns>
        private DataRow GetDisplayedUnitOfMeasureRowForReportTable(string jobCode, SqlConnection connection, DataTable table, DataRow row, UnitOfMeasureViewMode viewMode)
        {
            // Resolves the unit row to show for the given view mode, starting from the row's own
            // unit and possibly switching to an alternate.
            DataRow foundRow = null;
            // Check to see if the table has a unit of measure column
            if (table.Columns.Contains(UnitOfMeasureColumnName))
            {
                // Key, factor, measurement system and default alternate are loaded because the
                // mode checks below need MeasurementSystemUID and DefaultAlternateUID from the
                // base unit row.
                DataTable uomTable = UnitOfMeasureFactory.GetFactory().GetReportDataTable(jobCode, connection, null, new string[] { KeyColumnName, "Name", "Factor", "MeasurementSystemUID", "DefaultAlternateUID" });

                // Regardless of what we find, we always need the base here first
                foundRow = uomTable.Rows.Find(row[UnitOfMeasureColumnName]);

                // Retrieve measurement systems
                DataTable measurementSystemTable = MeasurementSystemFactory.GetFactory().GetReportDataTable(jobCode, connection, null, new string[] { KeyColumnName, "Name" });

                // Alternate mode switches to the row's alternate unit only when the table has that
                // column; without it the base unit row is kept, because the English/Metric branch
                // does not match Alternate.
                if ((viewMode == UnitOfMeasureViewMode.Alternate) && table.Columns.Contains(AlternateUnitOfMeasureColumnName))
                {
                    foundRow = uomTable.Rows.Find(row[AlternateUnitOfMeasureColumnName]);
                }
                else if ((viewMode == UnitOfMeasureViewMode.English) || (viewMode == UnitOfMeasureViewMode.Metric))
                {
                    // Find the measurement system associated with the unit of measure
                    DataRow measurementSystemRow = (foundRow != null) ? measurementSystemTable.Rows.Find(foundRow["MeasurementSystemUID"]) : null;
                    // If the base unit or its measurement system cannot be found, the base unit
                    // row (possibly null) is returned unchanged.
                    if (measurementSystemRow != null)
                    {
                        string measurementSystemName = DataAccessManager.GetSafeDbString(measurementSystemRow["Name"]);
                        // Only a mismatch triggers a swap. For example, a base unit whose system
                        // is "Metric", viewed in English mode, is replaced by its
                        // DefaultAlternateUID row; if that row is missing, Find returns null.
                        if (((viewMode == UnitOfMeasureViewMode.English) && (measurementSystemName != "English")) ||
                            ((viewMode == UnitOfMeasureViewMode.Metric) && (measurementSystemName != "Metric")))
                        {
                            foundRow = uomTable.Rows.Find(foundRow["DefaultAlternateUID"]);
                        }
                    }
                }
            }
            return foundRow;
        }

        #endregion

        #region Schema

        /// <summary>
        /// Returns a dataable that with columns for all servicable ColumnInfo values
        /// </summary>
        /// <returns></returns>
        public DataTable CreateDataTable()
        {
            // A null or empty mTableName produces an unnamed DataTable rather than one with an
            // empty name.
            DataTable retVal = string.IsNullOrEmpty(mTableName) ? new DataTable() : new DataTable(mTableName);

            // Unlike the report table, this schema uses only mDatabaseCommandColumnInfos, and
            // non-readable columns keep the default caption, which is the column name.
            foreach (ColumnInfo cInfo in mDatabaseCommandColumnInfos)
            {
                DataColumn dataColumn = new DataColumn(cInfo.mColumnName, cInfo.mDotNetType);
                if (cInfo.IsHumanReadable)
                {
                    dataColumn.Caption = cInfo.mCaption;
                }
                if (dataColumn.DataType == typeof(string))
                {
                    dataColumn.MaxLength = cInfo.Length;
                }
                retVal.Columns.Add(dataColumn);

                // Setting the primary key when the key column appears lets a later adapter Fill
                // merge rows by key and lets Rows.Find work.
                if (dataColumn.ColumnName == KeyColumnName)
                {
                    retVal.PrimaryKey = new DataColumn[] { dataColumn };
                }
            }
            return retVal;
        }

        #endregion

        #region Upgrade

        /// <summary>
        /// Disposes the cached system tables and nulls the fields so the next use must rebuild
        /// them.
        /// </summary>
        internal static void ClearCachedUpgradeSystemTables()
        {
            if (mSysColumnsTable != null)
            {
                mSysColumnsTable.Dispose();
                mSysColumnsTable = null;
            }
            if (mSysObjectsTable != null)
            {
                mSysObjectsTable.Dispose();
                mSysObjectsTable = null;
            }
            // Calling here since anything that affects system tables will also affect
            //  unit of measure rows.
            ClearCachedUpgradeUnitOfMeasureRows();
        }

        /// <summary>
        /// Loads the data of this Factory's table into the provided dataset.
        /// </summary>
        /// <param name="job"></param>
        /// <param name="connection"></param>
        /// <param name="transaction"></param>
        /// <param name="ds"></param>
        protected internal void LoadData(Job job, SqlConnection connection, TransactionWrapper transaction, DataSet ds)
        {
            // Factories for which CanUpgrade is false contribute no table to the DataSet, so later
            // upgrade steps for them find nothing.
            if (!CanUpgrade(job))
            {
                return;
            }
            try
            {
                // An existing table in the DataSet is reused, so rows from repeated loads merge by
                // primary key instead of duplicating.
                DataTable table = ds.Tables[this.TableName];
                if (table == null)
                {
                    table = CreateDataTable();
                    ds.Tables.Add(table);
                }
                // Tables with the BidMaster prefix are read from the BidMaster database; all
                // others come from the database the connection is currently on.
                using (ConnectionContext context = DataAccessManager.GetConnectionContext(
                    (this.TablePrefix == DataAccessManager.BidMasterTablePrefix) ?
                        DatabaseServer.BidMasterDatabaseName : connection.Database,
                    connection, transaction))
                {
                    using (SqlDataAdapter adapter = new SqlDataAdapter())
                    {
                        // The context supplies the table prefix, so the physical table name is
                        // prefix plus mTableName.
                        string table1Name = context.TablePrefix + mTableName;
                        adapter.SelectCommand = DataAccessManager.CreateSqlCommand(
                            "SELECT * FROM " + table1Name,
                            context);
                        // DataAdapter.Fill adds to the existing table; when the table has a
                        // primary key, incoming rows with a matching key update the existing rows.
                        adapter.Fill(table);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and shown only when UI interaction is allowed; nothing is
                // rethrown, so the caller continues with whatever rows were filled.
                LogManager.Log(ex);
                if (UIHelper.IsUserInteractionAllowed)
                {
                    ErrorHandler.Instance.HandleException(ex);
                }
            }
        }

        /// <summary>
        /// Runs the version-gated fixes on this factory's table in the DataSet; LoadData must run
        /// first so that table exists.
        /// </summary>
        protected internal void UpgradeData(Job job, DataSet ds, string originalVersionNumber)
        {
            if (!CanUpgrade(job))
            {
                return;
            }
            InternalUpgradeData(job, originalVersionNumber, ds.Tables[TableName]);
        }

        /// <summary>
        /// True when the job was last saved by a version older than "2004.1.5", which decides both
        /// whether rescaling runs and which column holds the stored unit.
        /// </summary>
        protected internal bool NeedsUnitOfMeasureUpgrade(string originalVersionNumber)
        {
            return BidBuildVersion.IsVersionOlder(originalVersionNumber, "2004.1.5");
        }

        /// <summary>
        /// True for jobs older than version "10.0", the same threshold InternalUpgradeData uses for
        /// assigning the default currency.
        /// </summary>
        protected internal bool NeedsCurrencyUpgrade(string originalVersionNumber)
        {
            return BidBuildVersion.IsVersionOlder(originalVersionNumber, "10.0");
        }

        /// <summary>
        /// Runs after UpgradeData. It rescales unit-of-measure-dependent values for old jobs once
        /// the job and version both call for it.
        /// </summary>
        protected internal void PostUpgradeData(Job job, DataSet ds, string originalVersionNumber)
        {
            if (!CanUpgrade(job))
            {
                return;
            }
            // Performs the conversion of all human-readable units to the current conversion factor
            if (job.NeedsUnitOfMeasureWork && NeedsUnitOfMeasureUpgrade(originalVersionNumber))
            {
                // The provider factory defaults to this one; subclasses can point to a different
                // table that holds the unit of measure for these rows.
                DataTable table = ds.Tables[this.TableName];

                // find column name of unit of measure column
                BusinessObjectFactory unitOfMeasureProviderFactory = this.GetUnitOfMeasureProviderFactory(originalVersionNumber, null);
                DataTable unitOfMeasureTable = ds.Tables[unitOfMeasureProviderFactory.TableName];

                if (unitOfMeasureTable != null)
                {
                    // Each column name is replaced with null when the provider table lacks it, so
                    // the checks below can test for null instead of calling Columns.Contains
                    // again.
                    string unitOfMeasureColumnName = unitOfMeasureProviderFactory.UnitOfMeasureColumnName;
                    if (!unitOfMeasureTable.Columns.Contains(unitOfMeasureColumnName))
                    {
                        unitOfMeasureColumnName = null;
                    }
                    string alternateUnitOfMeasureColumnName = unitOfMeasureProviderFactory.AlternateUnitOfMeasureColumnName;
                    if (!unitOfMeasureTable.Columns.Contains(alternateUnitOfMeasureColumnName))
                    {
                        alternateUnitOfMeasureColumnName = null;
                    }
                    // When the version-specific stored unit column is absent, the current unit
                    // column is used as the source of each row's original unit.
                    string storedUnitOfMeasureColumnName = unitOfMeasureProviderFactory.GetStoredUnitOfMeasureColumnName(originalVersionNumber);
                    if (!unitOfMeasureTable.Columns.Contains(storedUnitOfMeasureColumnName))
                    {
                        storedUnitOfMeasureColumnName = unitOfMeasureColumnName;
                    }
                    if (storedUnitOfMeasureColumnName != null)
                    {
                        // Rescaling needs both the unit and measurement type tables in the same
                        // DataSet; if either is missing, values are left untouched.
                        DataTable unitTable = table.DataSet.Tables[UnitOfMeasureFactory.GetFactory().TableName];
                        DataTable measurementTypeTable = table.DataSet.Tables[MeasurementTypeFactory.GetFactory().TableName];
                        if ((unitTable != null) && (measurementTypeTable != null))
                        {
                            string currentVersionNumber = AppConfiguration.CurrentVersion;

                            ArrayList unitValueColumnInfos = new ArrayList();
                            ArrayList quantityColumnInfos = new ArrayList();
                            // The list names are crossed: quantityColumnInfos collects unit-value
                            // columns, which UpdateColumnValue divides by the factor, and
                            // unitValueColumnInfos collects the others, which it multiplies.
                            foreach (DataColumn column in table.Columns)
                            {
                                if (IsUnitOfMeasureUpgradeRequired(column, true))
                                {
                                    quantityColumnInfos.Add(column);
                                }
                                if (IsUnitOfMeasureUpgradeRequired(column, false))
                                {
                                    unitValueColumnInfos.Add(column);
                                }
                            }
                            if ((quantityColumnInfos.Count > 0) || (unitValueColumnInfos.Count > 0))
                            {
                                // BeginLoadData suspends notifications, index maintenance and
                                // constraints while many values change; EndLoadData restores them
                                // after the loop.
                                table.BeginLoadData();
                                foreach (DataRow row in table.Rows)
                                {
                                    // Deleted and detached rows are skipped, since their current
                                    // values cannot be read or written.
                                    if ((row.RowState == DataRowState.Deleted) || (row.RowState == DataRowState.Detached))
                                    {
                                        continue;
                                    }

                                    // The row-level factor is NaN when the row's original unit is
                                    // not in the unit table; UpdateColumnValue may still find a
                                    // per-column factor.
                                    double factor = GetConversionFactorForUpgrade(table, unitTable, row, originalVersionNumber, currentVersionNumber, null);
                                    // changed records whether BeginEdit has been called on this
                                    // row, so EndEdit is called once and only when a value was
                                    // scaled.
                                    bool changed = false;

                                    foreach (DataColumn column in unitValueColumnInfos)
                                    {
                                        changed = UpdateColumnValue(table, row, column, false, changed, unitTable, factor, originalVersionNumber, currentVersionNumber);
                                    }
                                    foreach (DataColumn column in quantityColumnInfos)
                                    {
                                        changed = UpdateColumnValue(table, row, column, true, changed, unitTable, factor, originalVersionNumber, currentVersionNumber);
                                    }

                                    if (changed)
                                    {
                                        row.EndEdit();
                                    }
                                }
                                table.EndLoadData();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The base factory supplies its own unit of measure; both arguments are ignored here and
        /// exist for overrides.
        /// </summary>
        protected virtual BusinessObjectFactory GetUnitOfMeasureProviderFactory(string originalVersionNumber, string columnName)
        {
            return this;
        }

        /// <summary>
        /// Jobs older than "2004.1.5" keep the original unit in StoredUnitOfMeasureColumnName;
        /// newer jobs read it from UnitOfMeasureColumnName.
        /// </summary>
        public string GetStoredUnitOfMeasureColumnName(string versionNumber)
        {
            if (NeedsUnitOfMeasureUpgrade(versionNumber))
            {
                return this.StoredUnitOfMeasureColumnName;
            }
            return this.UnitOfMeasureColumnName;
        }

        /// <summary>
        /// Falls back to the current unit column when the stored one is null or absent, and returns
        /// Guid.Empty when neither column exists; the base version ignores columnName.
        /// </summary>
        protected virtual Guid GetStoredUnitOfMeasureUID(DataTable table, DataRow row, string versionNumber, string columnName)
        {
            string tableUOMColumnName = GetStoredUnitOfMeasureColumnName(versionNumber);
            if ((tableUOMColumnName == null) || (!table.Columns.Contains(tableUOMColumnName)))
            {
                tableUOMColumnName = this.UnitOfMeasureColumnName;
            }
            if ((tableUOMColumnName != null) && table.Columns.Contains(tableUOMColumnName))
            {
                return DataAccessManager.GetSafeDbGuid(row[tableUOMColumnName]);
            }
            return Guid.Empty;
        }

        /// <summary>
        /// For rows whose unit lives in another factory's table, the provider row whose UID equals
        /// row[providerColumnName] is found first, and its stored (or fallback current) unit column
        /// is read. Guid.Empty results when the table, the column or the provider row is missing.
        /// </summary>
        protected Guid GetStoredUnitOfMeasureUID(BusinessObjectFactory providerFactory, string providerColumnName, DataRow row, string versionNumber)
        {
            Guid unitOfMeasureUID = Guid.Empty;
            DataTable unitOfMeasureTable = row.Table.DataSet.Tables[providerFactory.TableName];
            if (unitOfMeasureTable != null)
            {
                string unitOfMeasureColumnName = providerFactory.GetStoredUnitOfMeasureColumnName(versionNumber);
                if (!unitOfMeasureTable.Columns.Contains(unitOfMeasureColumnName))
                {
                    unitOfMeasureColumnName = providerFactory.UnitOfMeasureColumnName;
                }

                if (unitOfMeasureTable.Columns.Contains(unitOfMeasureColumnName))
                {
                    Guid unitOfMeasureProviderUID = DataAccessManager.GetSafeDbGuid(row[providerColumnName]);
                    DataRow[] foundRows = unitOfMeasureTable.Select(
                        "UID='" + unitOfMeasureProviderUID.ToString() + "'");
                    if (foundRows.Length > 0)
                    {
                        unitOfMeasureUID = DataAccessManager.GetSafeDbGuid(foundRows[0][unitOfMeasureColumnName]);
                    }
                }
            }
            return unitOfMeasureUID;
        }

        /// <summary>
        /// Must be called whenever the unit table contents may change, because cached lookups are
        /// keyed only by Guid.
        /// </summary>
        protected internal static void ClearCachedUpgradeUnitOfMeasureRows()
        {
            mUpgradeUmRows.Clear();
        }

        /// <summary>
        /// Returns NaN when the original unit is not found. If the original unit and the unit read
        /// for the current version share a measurement type, the original unit's Factor is
        /// returned; otherwise 1, which means no scaling. For example, an original unit with Factor
        /// 12 of the same type as the current unit gives 12.
        /// </summary>
        private double GetConversionFactorForUpgrade(DataTable table, DataTable unitOfMeasureTable, DataRow row, string originalVersionNumber, string currentVersionNumber, string columnName)
        {
            double factor = double.NaN;

            // With the original version, the stored column is read; with the current version,
            // GetStoredUnitOfMeasureColumnName normally yields the current unit column, so the two
            // lookups can differ.
            Guid unitOfMeasureUID = GetStoredUnitOfMeasureUID(table, row, originalVersionNumber, columnName);
            Guid unitOfMeasureMeasurementTypeUID = Guid.Empty;
            DataRow[] foundUnitOfMeasureRows = GetUpgradeUnitOfMeasureDataRows(unitOfMeasureTable, unitOfMeasureUID);
            DataRow foundUnitOfMeasureRow = null;
            if (foundUnitOfMeasureRows.Length > 0)
            {
                foundUnitOfMeasureRow = foundUnitOfMeasureRows[0];
                unitOfMeasureMeasurementTypeUID = DataAccessManager.GetSafeDbGuid(foundUnitOfMeasureRow["MeasurementTypeUID"]);
            }

            Guid tableUnitOfMeasureUID = GetStoredUnitOfMeasureUID(table, row, currentVersionNumber, columnName);
            Guid tableUnitOfMeasureMeasurementTypeUID = Guid.Empty;
            DataRow[] foundTableUnitOfMeasureRows = GetUpgradeUnitOfMeasureDataRows(unitOfMeasureTable, tableUnitOfMeasureUID);
            if (foundTableUnitOfMeasureRows.Length > 0)
            {
                tableUnitOfMeasureMeasurementTypeUID = DataAccessManager.GetSafeDbGuid(foundTableUnitOfMeasureRows[0]["MeasurementTypeUID"]);
            }

            if (foundUnitOfMeasureRow != null)
            {
                factor = (unitOfMeasureMeasurementTypeUID == tableUnitOfMeasureMeasurementTypeUID) ?
                    DataAccessManager.GetSafeDbDouble(foundUnitOfMeasureRow["Factor"]) : 1;
            }
            return factor;
        }

        /// <summary>
        /// Returns the updated changed flag so the caller can call EndEdit once per row after all
        /// columns are processed.
        /// </summary>
        private bool UpdateColumnValue(DataTable table, DataRow row, DataColumn column, bool isUnitValue,
                bool changed, DataTable unitOfMeasureTable, double factor, string originalVersionNumber, string currentVersionNumber)
        {
            double value = DataAccessManager.GetSafeDbDouble(row[column]);
            // Zero values are left alone; scaling cannot change them, and skipping them avoids the
            // per-column factor lookup.
            if (value != 0)
            {
                // see if row is different from what's expected
                double conversionFactor = GetConversionFactorForUpgrade(table, unitOfMeasureTable, row, originalVersionNumber, currentVersionNumber, column.ColumnName);
                // A per-column factor, which overrides can derive from the column name, replaces
                // the row-level factor whenever one is found.
                if (!double.IsNaN(conversionFactor))
                {
                    // use new conversion factor
                    factor = conversionFactor;
                }

                // scale the row
                if (!double.IsNaN(factor) && (factor != 1))
                {
                    // BeginEdit is called only on the first scaled column of a row, so one edit
                    // spans all of the row's changes.
                    if (!changed)
                    {
                        changed = true;
                        row.BeginEdit();
                    }

                    // Unit values are divided and other values multiplied. With factor 12, a unit
                    // value of 24 becomes 2, and a quantity of 3 becomes 36.
                    if (isUnitValue)
                    {
                        row[column] = value / factor;
                    }
                    else
                    {
                        row[column] = value * factor;
                    }
                }
            }
            return changed;
        }

        /// <summary>
        /// Returns true if the given data column is dependent on the unit of measure
        ///   and matches whether or not the value is a single "unit" (versus a quantity).
        /// </summary>
        protected virtual bool IsUnitOfMeasureUpgradeRequired(DataColumn column, bool isUnitValue)
        {
            // All four conditions must hold: a known ColumnInfo, a real database column, unit of
            // measure dependence, and a matching unit-value flag.
            ColumnInfo columnInfo = GetColumnInfo(column.ColumnName);
            return (columnInfo != null) && columnInfo.IsDatabaseColumn && columnInfo.mIsUnitOfMeasureDependentColumn &&
                (columnInfo.mIsUnitValue == isUnitValue);
        }

        /// <summary>
        /// Applies fixes in a fixed order: alternate unit repair for pre-"2004.2" jobs, whitespace
        /// cleanup and date-only truncation for pre-"2004.1" jobs, base and default currency setup,
        /// and finally the subclass UpgradeData hook with isInternalRelease false.
        /// </summary>
        private void InternalUpgradeData(Job job, string originalVersionNumber, DataTable table)
        {
            string unitOfMeasureColumnName = UnitOfMeasureColumnName;
            string alternateUnitOfMeasureColumnName = AlternateUnitOfMeasureColumnName;
            string storedUnitOfMeasureColumnName = GetStoredUnitOfMeasureColumnName(originalVersionNumber);
            // Names of columns this table lacks become null, which both disables the alternate
            // unit repair and guards the stored-column write.
            if (!table.Columns.Contains(unitOfMeasureColumnName))
            {
                unitOfMeasureColumnName = null;
            }
            if (!table.Columns.Contains(alternateUnitOfMeasureColumnName))
            {
                alternateUnitOfMeasureColumnName = null;
            }
            if (!table.Columns.Contains(storedUnitOfMeasureColumnName))
            {
                storedUnitOfMeasureColumnName = null;
            }

            if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "2004.2") &&
                (unitOfMeasureColumnName != null) && (alternateUnitOfMeasureColumnName != null))
            {
                // before version 2004.2, the Alt UOM could be a duplicate of the
                // primary UOM, so it is corrected at load time.
                DataTable unitOfMeasureTable = table.DataSet.Tables[UnitOfMeasureFactory.GetFactory().TableName];
                if (unitOfMeasureTable != null)
                {
                    // Stays Guid.Empty if no measurement type named "Unit" exists, in which case
                    // the first branch below matches only units whose MeasurementTypeUID compares
                    // equal to Guid.Empty.
                    Guid fallBackAlternateUID = Guid.Empty;

                    //requires the unit of measure measurement types to be already loaded in the data set
                    DataRow[] foundMeasurementTypeRows = table.DataSet.Tables[MeasurementTypeFactory.GetFactory().TableName].Select("Name=" + DataAccessManager.PrepForSql("Unit"));
                    if (foundMeasurementTypeRows.Length > 0)
                    {
                        fallBackAlternateUID = (Guid)foundMeasurementTypeRows[0][KeyColumnName];
                    }

                    table.BeginLoadData();
                    foreach (DataRow row in table.Rows)
                    {
                        if ((row.RowState == DataRowState.Deleted) || (row.RowState == DataRowState.Detached))
                        {
                            continue;
                        }

                        // Both lookups use the shared Guid-keyed cache, so repeated units across
                        // rows cost one Select each.
                        Guid uomUID = DataAccessManager.GetSafeDbGuid(row[unitOfMeasureColumnName]);
                        Guid altUomUID = DataAccessManager.GetSafeDbGuid(row[alternateUnitOfMeasureColumnName]);

                        DataRow[] foundUOMRows = GetUpgradeUnitOfMeasureDataRows(unitOfMeasureTable, uomUID);
                        DataRow[] foundAltUOMRows = GetUpgradeUnitOfMeasureDataRows(unitOfMeasureTable, altUomUID);

                        // A unit of the "Unit" type becomes its own alternate. Otherwise a missing
                        // alternate, or one of a different measurement type, is replaced by the
                        // unit's DefaultAlternateUID, and a matching alternate is kept. An unknown
                        // primary unit is copied into the alternate column.
                        if (foundUOMRows.Length > 0)
                        {
                            if (object.Equals(fallBackAlternateUID, foundUOMRows[0]["MeasurementTypeUID"]))
                            {
                                row[alternateUnitOfMeasureColumnName] = uomUID;
                            }
                            else if ((foundAltUOMRows.Length == 0) || !object.Equals(foundAltUOMRows[0]["MeasurementTypeUID"], foundUOMRows[0]["MeasurementTypeUID"]))
                            {
                                row[alternateUnitOfMeasureColumnName] = foundUOMRows[0]["DefaultAlternateUID"];
                            }
                        }
                        else
                        {
                            row[alternateUnitOfMeasureColumnName] = row[unitOfMeasureColumnName];
                        }

                        // keep the original unit of measure in the stored unit of measure column
                        if (storedUnitOfMeasureColumnName != null)
                        {
                            // The pre-repair unit Guid is recorded in the stored column, so
                            // PostUpgradeData can later compute factors from the original unit.
                            row[storedUnitOfMeasureColumnName] = uomUID;
                        }
                    }
                    table.EndLoadData();
                }
            }

            // Trims string values in pre-"2004.1" jobs and turns whitespace-only values into null.
            if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "2004.1"))
            {
                ConvertEmptyStringsToNull(table);
            }

            if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "2004.1"))
            {
                // convert any dateonly fields to datetime, and zero the time
                ArrayList dateTimeColumnInfos = new ArrayList();
                // Only database columns marked date-only are gathered, and only those present in
                // this table.
                foreach (ColumnInfo columnInfo in mDateTimeColumnInfos)
                {
                    if (columnInfo.IsDatabaseColumn && columnInfo.IsDateOnly)
                    {
                        DataColumn column = table.Columns[columnInfo.mColumnName];
                        if (column != null)
                        {
                            dateTimeColumnInfos.Add(column);
                        }
                    }
                }

                table.BeginLoadData();

                foreach (DataRow row in table.Rows)
                {
                    foreach (DataColumn column in dateTimeColumnInfos)
                    {
                        object columnValue = row[column];
                        // A null value is checked as EmptyDateTime; the cell is written back only
                        // when its time of day is nonzero.
                        if ((columnValue == null) || Convert.IsDBNull(columnValue))
                        {
                            columnValue = DataAccessManager.EmptyDateTime;
                        }
                        // The time is dropped while the date is kept; for example, a value at
                        // 14:30 becomes midnight of the same day.
                        if (((DateTime)columnValue).TimeOfDay != TimeSpan.Zero)
                        {
                            // because DateTimes are not writable, reset to a new value
                            row[column] = ((DateTime)columnValue).Date;
                        }
                    }
                }

                table.EndLoadData();
            }

            // Currency steps run for any version, but only when the currency table is loaded in
            // the same DataSet.
            DataTable currencyTable = table.DataSet.Tables[CurrencyFactory.GetFactory().TableName];
            if (currencyTable != null)
            {
                // Adding the base currency first means the IsJobDefault lookup below can find the
                // row created here.
                CreateBaseCurrencyOnUpgrade(job, originalVersionNumber, currencyTable);

                // For jobs older than the multi-currency version, point the currency column
                // of every row at the job default currency.
                if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "10.0")
                    && table.Rows.Count > 0 && CurrencyColumnInfo != null && CurrencyColumnInfo.IsDatabaseColumn
                    && (CurrencyColumnInfo.Factory != null) && (CurrencyColumnInfo.Factory == CurrencyFactory.GetFactory()))
                {
                    // The first row flagged as job default is used; with none, row currencies are
                    // left unchanged.
                    DataRow[] resultRowArray = currencyTable.Select("IsJobDefault=1");
                    if (resultRowArray.Length != 0)
                    {
                        Guid jobDefaultCurrencyRowUID = DataAccessManager.GetSafeDbGuid(resultRowArray[0][KeyColumnName]);

                        table.BeginLoadData();

                        foreach (DataRow row in table.Rows)
                        {
                            // Every row's currency is overwritten with the job default, whatever
                            // it held before.
                            row[CurrencyColumnInfo.mColumnName] = jobDefaultCurrencyRowUID;
                        }

                        table.EndLoadData();
                    }
                }
            }

            // Last, wind through any subclass-specific upgrade tasks
            UpgradeData(job, originalVersionNumber, false, table);
        }

        /// <summary>
        /// Adds the base currency record to the currency table if no record with its name
        ///	already exists.
        /// </summary>
        private void CreateBaseCurrencyOnUpgrade(Job job, string originalVersionNumber, DataTable currencyTable)
        {
            // find the selected currency
            CurrencyInfo curr = Utility.BaseCurrencyInfo;
            // if none, default to the US dollar
            if (curr == null)
            {
                // When no base currency is configured, the US dollar definition is used.
                curr = CurrencyUtils.USDollar;
            }
            DataRow masterRow = null;
            // add the currency record if it doesn't already exist
            DataRow[] rows = currencyTable.Select(string.Format("Name={0}", DataAccessManager.PrepForSql(curr.Name)));
            // Matching is by name only, so running the upgrade for several tables adds the base
            // currency at most once.
            if (rows.Length == 0)
            {
                masterRow = currencyTable.NewRow();
                masterRow[KeyColumnName] = Guid.NewGuid();
                masterRow["Name"] = curr.Name;
                masterRow["Code"] = curr.Code;
                masterRow["ConversionRate"] = curr.ConversionRate;
                masterRow["DecimalSeparator"] = curr.DecimalSeparator;
                masterRow["DigitGroupingSeparator"] = curr.DigitGroupingSeparator;
                masterRow["PositiveValuePattern"] = curr.PositiveValuePattern;
                masterRow["NegativeValuePattern"] = curr.NegativeValuePattern;
                masterRow["DigitGroupSize"] = curr.DigitGroupSize;
                // The new row is marked both as system base and as job default, so a following
                // IsJobDefault=1 Select can find it.
                masterRow["IsSystemBase"] = true;
                masterRow["IsJobDefault"] = true;
                currencyTable.Rows.Add(masterRow);
            }
        }

        /// <summary>
        /// Trims every string column of live rows and writes back only changed values; for example,
        /// "  abc " becomes "abc" and "   " becomes null.
        /// </summary>
        protected void ConvertEmptyStringsToNull(DataTable table)
        {
            ArrayList columnInfos = new ArrayList();
            foreach (DataColumn column in table.Columns)
            {
                if (column.DataType == typeof(string))
                {
                    columnInfos.Add(column);
                }
            }

            table.BeginLoadData();
            foreach (DataRow row in table.Rows)
            {
                if ((row.RowState == DataRowState.Deleted) || (row.RowState == DataRowState.Detached))
                {
                    continue;
                }

                foreach (DataColumn column in columnInfos)
                {
                    string value = DataAccessManager.GetSafeDbString(row[column]);
                    if (value != null)
                    {
                        // trim
                        string trimmedValue = value.Trim();
                        if (trimmedValue == string.Empty)
                        {
                            trimmedValue = null;
                        }

                        // Comparing the trimmed value with the original avoids writing unchanged
                        // cells, so rows that need no trimming are left unmodified.
                        if (trimmedValue != value)
                        {
                            row[column] = trimmedValue;
                        }
                    }
                }
            }
            table.EndLoadData();
        }

        /// <summary>
        /// A key missing from the Hashtable yields null, which triggers a Select. The result is
        /// cached even when empty, so misses are not queried again. Because the key is only the
        /// Guid, the first table queried for a Guid decides what later callers get until the cache
        /// is cleared.
        /// </summary>
        private static DataRow[] GetUpgradeUnitOfMeasureDataRows(DataTable unitOfMeasureTable, Guid umUid)
        {
            DataRow[] rows = (DataRow[])mUpgradeUmRows[umUid];
            if (rows == null)
            {
                rows = unitOfMeasureTable.Select("UID=" + DataAccessManager.PrepForSql(umUid));
                mUpgradeUmRows.Add(umUid, rows);
            }
            return rows;
        }

        /// <summary>
        /// Subclasses can override this method to do any custom data upgrades for specific versions
        /// </summary>
        /// <param name="job">Job</param>
        /// <param name="originalVersionNumber">Version number of job at it's LAST checkpoint in the database</param>
        /// <param name="isInternalRelease">If True, then this is an inbetween release (i.e. not a checkpoint done on a previous release)</param>
        /// <param name="table">Data Table</param>
        protected virtual void UpgradeData(Job job, string originalVersionNumber, bool isInternalRelease, DataTable table)
        {
        }

        /// <summary>
        /// The base implementation returns null, so any caller must handle a null Hashtable.
        /// </summary>
        protected virtual System.Collections.Hashtable UpgradedColumnNames
        {
            get
            {
                return null;
            }
        }

        #endregion
    }
}
