/*
 * Migrates the timesheet tables of a library job's database during an upgrade, in two passes
 * picked by a flag: one before the factory upgrade and one after it. Upgrade compares the job's
 * original version with fixed thresholds. Before the factory upgrade it deletes orphans, fixes
 * data and drops functions, procedures, staging tables, triggers, keys and indexes. After it, the
 * matching steps recreate those objects. Table names come from the registered timesheet and
 * timesheet child factories and are cached in static fields, together with derived staging names
 * and a SQL union list used in catalog queries.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using TalvoNix.DataAccess;
using System.Xml.Serialization;
using System.Xml.Xsl;
using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices
{
    public static partial class NonFactoryUpgrade
	{
        #region Private Classes

        private static partial class TWUpgrade
        {
            #region Private Properties

            /// <summary>
            /// Built on first read and cached for the rest of the process. Order follows
            /// GetAllFactories. If no factory matches, an empty array is cached, not null, so the
            /// factories are not scanned again.
            /// </summary>
            private static string[] TimesheetTableNames
            {
                get
                {
                    if (mTimesheetTableNames == null)
                    {
                        // Get all the timesheet and timesheet child tables.
                        List<string> names = new List<string>();

                        foreach (BusinessObjectFactory factory in BusinessObjectManager.Instance.GetAllFactories())
                        {
                            if (factory is ITimesheetFactory || factory is ITimesheetChildFactory)
                            {
                                names.Add(factory.TableName);
                            }
                        }

                        mTimesheetTableNames = names.ToArray();
                    }

                    return mTimesheetTableNames;
                }
            }

            /// <summary>
            /// Two staging names per timesheet table, insert first and then delete. For example,
            /// "Timesheet" gives "_TW_I_Timesheet" and "_TW_D_Timesheet". The same prefixes are
            /// rebuilt inline by DropStagingTables and CreateStagingTables, so the formats must
            /// stay in step.
            /// </summary>
            private static string[] TimesheetStagingTableNames
            {
                get
                {
                    if (mTimesheetStagingTableNames == null)
                    {
                        List<string> names = new List<string>();

                        foreach (string tableName in TimesheetTableNames)
                        {
                            names.Add(string.Format("_TW_I_{0}", tableName));
                            names.Add(string.Format("_TW_D_{0}", tableName));
                        }

                        mTimesheetStagingTableNames = names.ToArray();
                    }

                    return mTimesheetStagingTableNames;
                }
            }

            /// <summary>
            /// A list of SQL select statements joined by union, with real tables first and staging
            /// tables after, that the format strings can use to filter catalog objects by table
            /// name.
            /// </summary>
            private static string TimesheetTableNamesString
            {
                get
                {
                    if (mTimesheetTableNamesString == null)
                    {
                        List<string> names = new List<string>();
                        names.AddRange(TimesheetTableNames);
                        names.AddRange(TimesheetStagingTableNames);

                        for (int i = 0; i < names.Count; i++)
                        {
                            // Only the first entry gets the TableName alias and no "union" prefix.
                            // For the names A and B, the joined result is "select N'A' as
                            // TableName union select N'B'".
                            names[i] = string.Format("{0}select N'{1}'{2}", i == 0 ? string.Empty : "union ", names[i], i == 0 ? " as TableName" : string.Empty);
                        }

                        mTimesheetTableNamesString = string.Join(" ", names.ToArray());
                    }

                    return mTimesheetTableNamesString;
                }
            }

            #endregion

            #region Public Methods

            /// <summary>
            /// Does nothing for jobs that are not library jobs. For each version threshold, the
            /// objects dropped in the pass before the factory upgrade are rebuilt in the pass after
            /// it.
            /// </summary>
            public static void Upgrade(Job job, string originalVersion, bool afterFactoryUpgrade, SqlCommand command)
			{
                if (job.IsLibraryJob)
                {
                    if (!afterFactoryUpgrade)
                    {

                        // All the deletes (if needed) should be in here

                        #region Delete Orphans

                        // Remove orphaned TW_ line item tables that exist for deleted values

                        DeleteOrphans(command);

                        #endregion

                        #region BidBuildVersion 2009.1

                        // Update Timesheet's Revised field from the Version column
                        // (removed from the factory and the Version column was never being populated due to a bug, so just update it)
                        if (BidBuildVersion.IsVersionOlder(originalVersion, "2009.1"))
                        {
                            // A timesheet is marked Revised when a later revision exists. Number 2
                            // with LatestRevision 3 gives 1; number 3 with LatestRevision 3 gives
                            // 0.
                            ExecuteNonQuery(command, "UPDATE Timesheet SET Revised = CASE WHEN TimesheetNumber < LatestRevision THEN CAST(1 as BIT) ELSE CAST(0 as BIT) END");
                        }

                        #endregion

                        #region BidBuildVersion 10.1
                        // Functions and procedures (and unused update statistics) may cause problems since they are no longer used and the code to maintain that logic is gone.  They could reference other objects that are deleted; which is why they are removed.

                        if (BidBuildVersion.IsVersionOlder(originalVersion, "10.1"))
                        {
                            // Runs before the staging tables are dropped, and each step checks for
                            // existence first, so running it again on a partly upgraded database
                            // skips objects already gone.
                            DropFunctionsAndProcedures(command);                            
                            DropTimesheetID(command);
                            DropStagingTables(command);
                        }

                        #endregion

                        #region BidBuildVersion 19.2

                        if (BidBuildVersion.IsVersionOlder(originalVersion, "19.2"))
                        {
                            // Triggers are removed before keys and indexes. Primary keys are
                            // rebuilt straight away as nonclustered, while the clustered and
                            // nonclustered indexes are only recreated in the pass after the
                            // factory upgrade.
                            DropTriggers(command);
                            DropPrimaryKeysAndIndexes(command);

                            //recreate primary keys
                            CreatePrimaryKeys(command);
                        }

                        #endregion
                    }
                    else
                    {
                        #region BidBuildVersion 10.1

                        // The currency updates run before the staging tables and functions are
                        // created, so those objects are built against data that already has
                        // currencies.
                        if (BidBuildVersion.IsVersionOlder(originalVersion, "10.1"))
                        {
                            // Everything TW necessary after factory upgrade

                            // Update the timesheet expenses with a currency
                            ExecuteNonQuery(command, UpdateTimesheetExpenseCurrency);

                            // Add default timesheet currencies that are missing in each job (so the update statement wont fail)
                            ExecuteNonQuery(command, CreateMissingTimesheetItemCurrencies);

                            // Tie the timesheet line items to a currency
                            ExecuteNonQuery(command, UpdateCostItemProgressCurrency);

                            CreateStagingTables(command);
                            CreateFunctionsAndProcedures(command);
                        }

                        #endregion

                        #region BidBuildVersion 19.2

                        if (BidBuildVersion.IsVersionOlder(originalVersion, "19.2"))
                        {
                            // Recreates the triggers and indexes that the 19.2 step dropped in the
                            // pass before the factory upgrade.
                            CreateTriggers(command);
                            CreateIndexes(command);
                        }

                        #endregion
                    }
                }
            }

            #endregion

            #region Private Migration Methods

            #region CreateAll
            /// <summary>
            /// Drops each staging table only if it is present, so tables that are already missing
            /// are skipped without error. Presence is checked in the library database on the
            /// current connection and transaction.
            /// </summary>
            private static void DropStagingTables(SqlCommand command)
            {
                foreach (string timesheetTable in TimesheetTableNames)
                {
                    if (DataAccessManager.IsTablePresent(DatabaseServer.LibraryDatabaseName, string.Format("_TW_I_{0}", timesheetTable), CurrentConnection, CurrentTransaction))
                    {
                        ExecuteNonQuery(command, string.Format(DropStagingInsertTableFormat, timesheetTable));
                    }

                    if (DataAccessManager.IsTablePresent(DatabaseServer.LibraryDatabaseName, string.Format("_TW_D_{0}", timesheetTable), CurrentConnection, CurrentTransaction))
                    {
                        ExecuteNonQuery(command, string.Format(DropStagingDeleteTableFormat, timesheetTable));
                    }
                }
            }
            /// <summary>
            /// Creates only the staging tables that are missing. The extra ALTER runs only on an
            /// insert table created here, not on one that already existed.
            /// </summary>
            private static void CreateStagingTables(SqlCommand command)
            {
                foreach (string timesheetTable in TimesheetTableNames)
                {
                    if (!DataAccessManager.IsTablePresent(DatabaseServer.LibraryDatabaseName, string.Format("_TW_I_{0}", timesheetTable), CurrentConnection, CurrentTransaction))
                    {
                        ExecuteNonQuery(command, string.Format(CreateStagingInsertTableFormat, timesheetTable));
                        ExecuteNonQuery(command, string.Format(AlterStagingInsertTableCommand, timesheetTable));
                    }

                    if (!DataAccessManager.IsTablePresent(DatabaseServer.LibraryDatabaseName, string.Format("_TW_D_{0}", timesheetTable), CurrentConnection, CurrentTransaction))
                    {
                        ExecuteNonQuery(command, string.Format(CreateStagingDeleteTableFormat, timesheetTable));
                    }

                    // Truncation runs on every call, whether or not the table was just created, so
                    // both staging tables for each timesheet table start empty.
                    ExecuteNonQuery(command, string.Format("TRUNCATE TABLE _TW_I_{0}", timesheetTable));
                    ExecuteNonQuery(command, string.Format("TRUNCATE TABLE _TW_D_{0}", timesheetTable));
                } 
            }

            /// <summary>
            /// Runs each statement of DeleteOrphansCommands in order on the shared command.
            /// </summary>
            private static void DeleteOrphans(SqlCommand command)
            {
                foreach (string commandText in DeleteOrphansCommands)
                {
                    ExecuteNonQuery(command, commandText);
                }
            }

            /// <summary>
            /// Gets the trigger names from the catalog query (filter "TR", name in column 1),
            /// skipping empty ones. It drops them only after the reader is disposed, because the
            /// same command is reused for the drops.
            /// </summary>
            private static void DropTriggers(SqlCommand command)
            {
                List<string> timesheetTriggers = new List<string>();

                using (SqlDataReader reader = ExecuteReader(command, string.Format(GetTimesheetObjectsFormat, TimesheetTableNamesString, "TR")))
                {
                    while (reader.Read())
                    {
                        string triggerName = reader.GetString(1);

                        if (!string.IsNullOrEmpty(triggerName))
                        {
                            timesheetTriggers.Add(triggerName);
                        }
                    }
                }

                foreach (string triggerName in timesheetTriggers)
                {
                    ExecuteNonQuery(command, string.Format(DropTriggerFormat, triggerName));
                }
            }

            private static void CreateTriggers(SqlCommand command)
            {
                foreach (string triggerText in Triggers)
                {
                    ExecuteNonQuery(command, triggerText);
                }
            }

            /// <summary>
            /// Each entry holds the object name at index 0 and its create script at index 1. An
            /// object is dropped only when the existence query returns a boxed int equal to 1; null
            /// or a value of another numeric type counts as absent. Procedures are dropped before
            /// functions.
            /// </summary>
            private static void DropFunctionsAndProcedures(SqlCommand command)
            {
                foreach (string[] info in StoredProcedures)
                {
                    if (object.Equals(1, ExecuteScalar(command, string.Format(IfStoredProcedureExistsFormat, info[0]))))
                    {
                        ExecuteNonQuery(command, string.Format("DROP PROCEDURE dbo.{0}", info[0]));
                    }
                }

                foreach (string[] info in Functions)
                {
                    if (object.Equals(1, ExecuteScalar(command, string.Format(IfFunctionExistsFormat, info[0]))))
                    {
                        ExecuteNonQuery(command, string.Format("DROP FUNCTION dbo.{0}", info[0]));
                    }
                }
            }

            /// <summary>
            /// Runs each stored create script with no existence check, functions first and then
            /// procedures, the reverse of the drop order. It relies on the pass before the factory
            /// upgrade having dropped them for the 10.1 threshold.
            /// </summary>
            private static void CreateFunctionsAndProcedures(SqlCommand command)
            {
                foreach (string[] info in Functions)
                {
                    ExecuteNonQuery(command, info[1]);
                }

                foreach (string[] info in StoredProcedures)
                {
                    ExecuteNonQuery(command, info[1]);
                }
            }

            /// <summary>
            /// Reads all indexes, then all primary key objects (filter "PK"), into lists before any
            /// drop runs, because each reader must be closed before the shared command runs another
            /// statement. Rows with an empty table name (column 0) or object name (column 1) are
            /// skipped. Indexes are dropped before the primary key constraints.
            /// </summary>
            private static void DropPrimaryKeysAndIndexes(SqlCommand command)
            {
                List<string[]> timesheetIndexInfos = new List<string[]>();

                using (SqlDataReader reader = ExecuteReader(command, string.Format(GetTimesheetIndexesFormat, TimesheetTableNamesString)))
                {
                    while (reader.Read())
                    {
                        string tableName = reader.GetString(0);
                        string indexName = reader.GetString(1);

                        if (!string.IsNullOrEmpty(tableName) && !string.IsNullOrEmpty(indexName))
                        {
                            timesheetIndexInfos.Add(new string[] { tableName, indexName });
                        }
                    }
                }

                List<string[]> timesheetPrimaryKeyInfos = new List<string[]>();

                using (SqlDataReader reader = ExecuteReader(command, string.Format(GetTimesheetObjectsFormat, TimesheetTableNamesString, "PK")))
                {
                    while (reader.Read())
                    {
                        string tableName = reader.GetString(0);
                        string indexName = reader.GetString(1);

                        if (!string.IsNullOrEmpty(tableName) && !string.IsNullOrEmpty(indexName))
                        {
                            timesheetPrimaryKeyInfos.Add(new string[] { tableName, indexName });
                        }
                    }
                }

                foreach (string[] idInfo in timesheetIndexInfos)
                {
                    ExecuteNonQuery(command, string.Format(DropIndexFormat, idInfo[0], idInfo[1]));
                }

                foreach (string[] pkInfo in timesheetPrimaryKeyInfos)
                {
                    ExecuteNonQuery(command, string.Format(DropConstraintFormat, pkInfo[0], pkInfo[1]));
                }
            }

            /// <summary>
            /// Adds one nonclustered primary key per timesheet table. The format takes only the
            /// table name.
            /// </summary>
            private static void CreatePrimaryKeys(SqlCommand command)
            {
                foreach (string timesheetTable in TimesheetTableNames)
                {
                    ExecuteNonQuery(command, string.Format(CreateNonClusteredPrimaryKeyFormat, timesheetTable));
                }
            }

            /// <summary>
            /// Each entry gives the table at index 0 and a second format argument at index 1. All
            /// clustered indexes are created before any nonclustered ones.
            /// </summary>
            private static void CreateIndexes(SqlCommand command)
            {
                foreach (string[] timesheetTableInfo in ClusteredIndexes)
                {
                    ExecuteNonQuery(command, string.Format(CreateClusteredIndexFormat, timesheetTableInfo[0], timesheetTableInfo[1]));
                }

                foreach (string[] timesheetTableInfo in NonClusteredIndexes)
                {
                    ExecuteNonQuery(command, string.Format(CreateNonClusteredIndexFormat, timesheetTableInfo[0], timesheetTableInfo[1]));
                }
            }

            /// <summary>
            /// Uses its own connection to "HDLibrary" and its own command, both disposed at the
            /// end, instead of the shared command that the other steps use, and runs the statistics
            /// statement once per timesheet table.
            /// </summary>
            private static void UpdateStatistics()
            {
                using (SqlConnection databaseConnection = DataAccessManager.GetDatabaseConnection("HDLibrary", true, false))
                {
                    using (SqlCommand scriptCommand = DataAccessManager.CreateSqlCommand())
                {
                        scriptCommand.Connection = databaseConnection;

                        foreach (string timesheetTable in TimesheetTableNames)
                        {
                            ExecuteNonQuery(scriptCommand, string.Format(UpdateStatisticsFormat, timesheetTable));
                        }
                    }
                }
            }

            /// <summary>
            /// Drops the ID column from Timesheet only when the existence check returns the int 1.
            /// </summary>
            private static void DropTimesheetID(SqlCommand command)
            {
                if (object.Equals(1, ExecuteScalar(command, string.Format(IfColumnExistsFormat, "Timesheet", "ID"))))
                {
                    ExecuteNonQuery(command, "ALTER TABLE dbo.Timesheet DROP COLUMN ID");
                }
            }


            #endregion
            #endregion
        }

        #endregion
    }
}
