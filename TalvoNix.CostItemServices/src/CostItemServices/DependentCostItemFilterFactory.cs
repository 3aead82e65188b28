/*
 * Creates, finds and upgrades dependent cost item filter records through one shared factory
 * instance, each record keyed by a dependent cost item's UID and a table name. Lookups query the
 * base factory by DependentCostItemUID and then pick the record whose TableName matches. Creation
 * hands the base CreateBusinessObject a CreateCommand, which builds the object, and a GetCommand,
 * which carries the same key values. UpgradeData rewrites stored filter rows according to the
 * version the data was saved with: it deletes rows for resource assemblies, replaces filters still
 * equal to an old predefined default, converts DateTime filter values to UTC, and, in library
 * jobs, resets the filters of predefined items 9 and 10.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.ResourceServices;
using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;
using System.Data;
using DevExpress.XtraEditors;

namespace TalvoNix.CostItemServices
{
    public class DependentCostItemFilterFactory : BusinessObjectFactory
    {
        /// <summary>
        /// This method simply triggers the static constructor.
        /// The BusinessObjectManager will call this method when
        /// it needs to initialize this factory.
        /// </summary>
        public static void Initialize()
        {
            // Passes the base factory an empty prototype filter and the table name; mInstance
            // already exists here because the static field initializer runs before any static
            // method.
            mInstance.Init(new DependentCostItemFilter(), "DependentCostItemFilters");
        }

        /// <summary>
        /// The constructor is private, so mInstance is the only instance and GetFactory hands out
        /// that one object.
        /// </summary>
        private DependentCostItemFilterFactory()
        {
        }

        public static DependentCostItemFilterFactory GetFactory()
        {
            return mInstance;
        }

        private static readonly DependentCostItemFilterFactory mInstance = new DependentCostItemFilterFactory();

        /// <summary>
        /// DependentCostItemFilter
        /// </summary>
        public DependentCostItemFilter GetDependentCostItemFilter(Job job, Guid uid)
        {
            // A null result passes through the cast as null, but an object of another type would
            // throw InvalidCastException.
            return (DependentCostItemFilter)GetBusinessObject(job, uid);
        }

        /// <summary>
        /// Unique Constraint: DependentCostItemUID, TableName
        /// </summary>
        public DependentCostItemFilter GetDependentCostItemFilter(Job job, DependentCostItemBase costItem,
            BusinessObjectFactory factory)
        {
            return GetDependentCostItemFilter(job, costItem, factory.TableName);
        }

        public DependentCostItemFilter GetDependentCostItemFilter(Job job, DependentCostItemBase costItem, string tableName)
        {
            // Compares table names with case-sensitive string equality and returns null when none
            // match. The unique constraint on UID and table name means at most one record should
            // match.
            return GetDependentCostItemFilters(job, costItem).FirstOrDefault(f => f.TableName == tableName);
        }

        public IEnumerable<DependentCostItemFilter> GetDependentCostItemFilters(Job job, DependentCostItemBase costItem)
        {
            // OfType drops any returned objects that are not filters, as well as null entries.
            return GetBusinessObjects(job, "DependentCostItemUID", costItem.UID)
                .OfType<DependentCostItemFilter>();
        }


        public DependentCostItemFilter CreateDependentCostItemFilter(Job job)
        {
            // Builds an unkeyed filter, so GetCommand records Guid.Empty and a null table name as
            // its key values.
            return (DependentCostItemFilter) CreateBusinessObject(job,
                new CreateCommand(job, null, null), new GetCommand(null, null));
        }

        public DependentCostItemFilter CreateDependentCostItemFilter(Job job, DependentCostItemBase costItem,
            BusinessObjectFactory factory)
        {
            return CreateDependentCostItemFilter(job, costItem, factory.TableName);
        }

        public DependentCostItemFilter CreateDependentCostItemFilter(Job job, DependentCostItemBase costItem,
            string tableName)
        {
            // The same cost item and table name go to both commands, so the new object and the key
            // values used to fetch it agree.
            return (DependentCostItemFilter) CreateBusinessObject(job,
                new CreateCommand(job, costItem, tableName),
                new GetCommand(costItem, tableName));
        }

        protected class GetCommand : GetBusinessObjectCommand
        {
            public GetCommand(DependentCostItemBase costItem,
                string tableName)
            {
                // A null cost item maps to Guid.Empty rather than being dereferenced.
                mColumnValues["DependentCostItemUID"] = costItem == null ? Guid.Empty : costItem.UID;
                mColumnValues["TableName"] = tableName;
            }
        }

        /// <summary>
        /// Holds the constructor arguments until the base factory asks for the new object through
        /// NewBusinessObject.
        /// </summary>
        protected class CreateCommand : CreateBusinessObjectCommand
        {
            private Job Job { get; set; }
            private DependentCostItemBase CostItem { get; set; }
            private string TableName { get; set; }

            public CreateCommand(Job job, DependentCostItemBase costItem, string tableName)
            {
                Job = job;
                CostItem = costItem;
                TableName = tableName;
            }

            public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
            {
                // The keyed constructor needs both a cost item and a non-empty table name. A cost
                // item with a table name of "" or null falls through to the unkeyed constructor.
                if (CostItem != null && !string.IsNullOrEmpty(TableName))
                {
                    return new DependentCostItemFilter(Job, CostItem, TableName,
                                                       (DependentCostItemFilterFactory) factory);
                }
                else
                {
                    return new DependentCostItemFilter(Job,
                                                       (DependentCostItemFilterFactory) factory);
                }
            }
        }

        /// <summary>
        /// The default object takes the same unkeyed path as CreateDependentCostItemFilter(job).
        /// </summary>
        protected override BusinessObject CreateDefaultBusinessObject(Job job)
        {
            return CreateDependentCostItemFilter(job);
        }

        protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
        {
            // Rebuilds a filter from the column values of a stored row.
            return new DependentCostItemFilter(job, columnValues, this);
        }

        /// <summary>
        /// Each block runs only when originalVersionNumber is older than its own version, and the
        /// blocks run in order. Data saved by 11.0.0 therefore passes through all of them, the last
        /// only in library jobs.
        /// </summary>
        protected override void UpgradeData(Job job, string originalVersionNumber, bool isInternalRelease, DataTable table)
        {
            #region Config 11.0.5 update

            if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "11.0.5"))
            {
                //----------------------------------------------------------------------
                // Delete all rows belonging to resource assemblies
                //----------------------------------------------------------------------
                string filter = string.Format("TableName={0}",
                    DataAccessManager.PrepForSql(ResourceAssemblyFactory.GetFactory().TableName));
                // Each matching row is marked deleted, and later blocks skip such rows through
                // their row state checks.
                foreach (DataRow row in table.Select(filter))
                {
                    row.Delete();
                }
            }

            #endregion

            if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "18.0.0.1"))
            {
                string tableName = CostItemFactory.GetFactory().TableName;
                // The cost item table is taken from the same DataSet, and Rows.Find below relies
                // on that table's primary key.
                DataTable costItemTable = table.DataSet.Tables[tableName];

                foreach (
                    DataRow row in
                        table.Select(string.Format("TableName={0}", DataAccessManager.PrepForSql(tableName))).Where(
                            x => (x.RowState != DataRowState.Detached && x.RowState != DataRowState.Deleted)))
                {
                    // NOTE: cost item may have been deleted
                    DataRow costItemRow = costItemTable.Rows.Find(DataAccessManager.GetSafeDbGuid(row["DependentCostItemUID"]));
                    // Filter rows whose cost item no longer exists are left unchanged.
                    if (costItemRow != null)
                    {
                        int predefinedId = DataAccessManager.GetSafeDbInt(costItemRow["PredefinedID"]);
                        // The old and new predefined filters differ only in the last flag passed
                        // to GetPredefinedFilter.
                        FilterComposite oldFilter =
                            new FilterComposite(DependentCostItemBase.GetPredefinedFilter(predefinedId, true, false, true, false));
                        FilterComposite newFilter =
                            new FilterComposite(DependentCostItemBase.GetPredefinedFilter(predefinedId, true, false, true, true));
                        byte[] tempFilterImage = DataAccessManager.GetSafeDbImage(row["Filter"]);
                        // A null or empty image means no filter is stored, so the row is left as
                        // is.
                        if (tempFilterImage != null && tempFilterImage.Length > 0)
                        {
                            FilterComposite existingFilter = FilterComposite.ConstructFromImage(tempFilterImage);
                            // Filters are compared by their string form. Only a filter identical
                            // to the old predefined default is replaced; a filter the user edited
                            // is kept and the skip is logged at Debug level.
                            if (existingFilter != null && oldFilter != null && newFilter != null && Equals(existingFilter.ToString(), oldFilter.ToString()))
                            {
                                row["Filter"] = newFilter.GetImage();
                            }
                            else
                            {
                                LogManager.Log(Level.Debug, "Skipping upgrade of dependency filter for cost item '{0} - {1}'",
                                        DataAccessManager.GetSafeDbString(costItemRow["WbsCode"]),
                                        DataAccessManager.GetSafeDbString(costItemRow["Description"]));
                            }
                        }
                    }
                }
            }

            if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "20.1.0.9"))
            {
                DataTable depenCostItemFilterFactory = table.DataSet.Tables[CostItemFactory.GetFactory().TableName];
                // Unlike the previous block, this one visits filter rows for every table name, not
                // only cost items.
                foreach (DataRow row in table.Rows.OfType<DataRow>().Where(x => x.RowState != DataRowState.Detached && x.RowState != DataRowState.Deleted))
                {
                    byte[] sourceFilterImage = DataAccessManager.GetSafeDbImage(row["Filter"]);
                    if (sourceFilterImage != null && sourceFilterImage.Length > 0)
                    {
                        // The row's TableName selects the factory whose columns the filter refers
                        // to. Rows with no registered factory are skipped.
                        BusinessObjectFactory factory = BusinessObjectManager.Instance.GetFactory(DataAccessManager.GetSafeDbString(row["TableName"]));
                        if (factory != null)
                        {
                            FilterComposite existingFilter = FilterComposite.ConstructFromImage(sourceFilterImage);
                            bool updated = false;
                            // ToArray takes a snapshot of the column names before any filter entry
                            // is converted.
                            foreach (string columnName in existingFilter.ColumnNames.OfType<string>().ToArray())
                            {
                                if (string.IsNullOrEmpty(columnName)) continue;
                                ColumnInfo columnInfo = factory.GetColumnInfo(columnName);
                                // Only DateTime columns that are not date-only are converted. When
                                // GetColumnInfo returns null, the ?. yields null, which is not
                                // typeof(DateTime), so the column is skipped.
                                if (columnInfo?.mDotNetType == typeof(DateTime) && !columnInfo.IsDateOnly)
                                {
                                    Filter.ConvertToUtc(existingFilter[columnName].Filter);
                                    updated = true;
                                }
                            }
                            // The image is rewritten only when at least one column was converted.
                            if (updated)
                            {
                                // The cost item lookup serves only the log message, so any
                                // exception it throws is logged at Debug level and does not stop
                                // the write below.
                                try
                                {
                                    DataRow dependenCostItem = depenCostItemFilterFactory.Rows.Find(DataAccessManager.GetSafeDbGuid(row["DependentCostItemUID"]));
                                    if (dependenCostItem != null)
                                    {
                                        string wbscode = DataAccessManager.GetSafeDbString(dependenCostItem["WbsCode"]);
                                        string description = DataAccessManager.GetSafeDbString(dependenCostItem["Description"]);
                                        LogManager.Log(Level.Information, "DependentCostItemFilterFactory.UpgradeData() converted a DateTime filter to UTC for Cost Item " + wbscode + " '" + description + "'.");
                                    }
                                }
                                catch (Exception e)
                                {
                                    LogManager.Log(Level.Debug, e);
                                }
                                // This assignment sits outside the try, so the converted filter is
                                // saved even when the logging lookup fails.
                                row["Filter"] =
                                    existingFilter.GetImage();
                            }
                        }
                    }
                }
            }

            // In library jobs only, the cost item filters of predefined items 9 and 10 are reset to the
            // current predefined filter. Any edits to them are overwritten.
            if (job.IsLibraryJob && BidBuildVersion.IsVersionOlder(originalVersionNumber, "20.2.0.4"))
            {
                DataTable depenCostItemFilterFactory = table.DataSet.Tables[CostItemFactory.GetFactory().TableName];
                foreach (DataRow row in table.Rows.OfType<DataRow>().Where(x => x.RowState != DataRowState.Detached && x.RowState != DataRowState.Deleted))
                {
                    // NOTE: cost item may have been deleted
                    DataRow costItemRow = depenCostItemFilterFactory.Rows.Find(DataAccessManager.GetSafeDbGuid(row["DependentCostItemUID"]));
                    if (costItemRow != null)
                    {
                        int predefinedId = DataAccessManager.GetSafeDbInt(costItemRow["PredefinedID"]);
                        // Both tests must pass: the predefined id is 9 or 10, and the filter
                        // applies to the cost item table rather than another table.
                        if ((predefinedId == 9 || predefinedId == 10) &&
                            DataAccessManager.GetSafeDbString(row["TableName"]) == CostItemFactory.GetFactory().TableName)
                        {
                            FilterComposite newFilter =
                                 new FilterComposite(DependentCostItemBase.GetPredefinedFilter(predefinedId, true, false, true, true));
                            row["Filter"] =
                              newFilter.GetImage();
                        }
                    }
                }
            }
        }
    }
}
