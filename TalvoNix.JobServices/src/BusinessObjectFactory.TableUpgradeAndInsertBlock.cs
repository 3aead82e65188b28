/*
 * Keeps a job's SQL Server table in line with the factory's column metadata, and also handles
 * pasting blocks of text into objects and inserting dropped objects. UpgradeTable runs in two
 * passes that share the cached syscolumns and sysobjects snapshots, the table id, the
 * table-created flag and the list of checked column names. The pass with removeObsolete false
 * creates the table or adds, renames and widens its columns. The later pass with removeObsolete
 * true drops the columns the first pass did not name. InsertBlock converts pasted text cells into
 * typed values and applies them to existing objects or to newly created ones, collecting undo
 * requests. Per-job depth counters keep nested batch-questioning scopes together, and the
 * RemoveChildren and RemoveParents helpers prune parent/child pairs from object lists.
 */
using System;
using System.Text;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.XtraGrid.Columns;
using TalvoNix;
using TalvoNix.DataAccess;
using TalvoNix.NetworkServices.Common;
using TalvoNix.UserInterface;

namespace TalvoNix.JobServices
{
    /// <summary>
    /// Base class for factories that create and manage BusinessObject-derived classes.
    /// </summary>
    /// <remarks>
    /// All derived classes are required to include a UID field in the database table that acts as a primary key.
    /// </remarks>
    public abstract partial class BusinessObjectFactory : IComparable, DataAccess.ICaptionProvider
    {
		#region Methods
		#region Database Methods
        /// <summary>
        /// Must be called first with removeObsolete false and later with removeObsolete true. The
        /// removal pass reads mCheckedColumnNames, mSysColumnsTable and mSqlTableID, and only the
        /// earlier pass sets them. When the earlier pass had to create the table, the removal pass
        /// does nothing.
        /// </summary>
        internal void UpgradeTable(Job job, SqlConnection connection, TransactionWrapper transaction, bool removeObsolete)
        {
            // A factory that is not active for this job leaves the database untouched in both
            // passes.
            if (!IsActive(job)) return;

            // Tables that use the bid master prefix are upgraded in the bid master database, and
            // all others in the connection's database. Every DDL statement below prefixes the
            // table name with context.TablePrefix.
            using (ConnectionContext context = DataAccessManager.GetConnectionContext(TablePrefix == DataAccessManager.BidMasterTablePrefix ?
                DatabaseServer.BidMasterDatabaseName : connection.Database,
                connection, transaction))
            {
                if (removeObsolete)
                {
                    // Only a table that existed before the upgrade pass is scanned. A freshly
                    // created table holds just the columns that pass added, so none of them can be
                    // obsolete.
                    if (!mAddedTable)
                    {
                        StringBuilder removeColumnsSqlBuilder = new StringBuilder();
                        // BinarySearch on an ArrayList only works on a sorted list. Sort and
                        // BinarySearch both use the default comparer, so each name is matched by
                        // the same comparison it was sorted with.
                        mCheckedColumnNames.Sort();
                        // Uses the syscolumns snapshot cached by the upgrade pass, filtered to
                        // this table's object id. Columns renamed by sp_rename were updated in
                        // that snapshot, so they appear under their new names and are not dropped.
                        DataRow[] columnsRows = mSysColumnsTable.Select("id=" + mSqlTableID.ToString(),null);
                        if (columnsRows != null)
                        {
                            foreach (DataRow dr in columnsRows)
                            {
                                string columnName = (string)dr["name"];
                                // A database column whose name is not in the checked list is
                                // collected for dropping. Example: the table has UID, Name and
                                // OldCost and the checked list is [Name, UID]; only OldCost is
                                // dropped.
                                if (mCheckedColumnNames.BinarySearch(columnName) < 0)
                                {
                                    if (removeColumnsSqlBuilder.Length == 0)
                                    {
                                        // All obsolete columns are dropped in one statement of the
                                        // form ALTER TABLE prefixTable DROP COLUMN a,b,c.
                                        removeColumnsSqlBuilder.AppendFormat("ALTER TABLE {0}{1} DROP COLUMN ", context.TablePrefix, mTableName);
                                    }
                                    removeColumnsSqlBuilder.Append(columnName);
                                    removeColumnsSqlBuilder.Append(",");
                                }
                            }
                            if (removeColumnsSqlBuilder.Length > 0)
                            {
                                // Strips the trailing comma that follows the last column name.
                                removeColumnsSqlBuilder.Remove(removeColumnsSqlBuilder.Length - 1, 1);
                                using (SqlCommand removeColumnsCommand = DataAccessManager.CreateSqlCommand(removeColumnsSqlBuilder.ToString(), context))
                                {
                                    UtilityServices.Configuration.LogManager.Log(UtilityServices.Configuration.Level.Detailed, removeColumnsCommand.CommandText);
                                    removeColumnsCommand.ExecuteNonQuery();
                                }
                            }
                        }
                        // The list is released after the removal pass. Another removal pass needs
                        // a new upgrade pass first, because that pass rebuilds the list.
                        mCheckedColumnNames = null;
                        return;
                    }
                }
                else
                {
                    // Reset on each upgrade pass. It becomes true only if CREATE TABLE runs below,
                    // and both this pass and the removal pass read it.
                    mAddedTable = false;
                    // The syscolumns and sysobjects snapshots are loaded only once and reused by
                    // later passes. The primary keys let Rows.Find look up syscolumns by (name,
                    // id) and sysobjects by name.
                    if (mSysColumnsTable == null)
                    {
                        mSysColumnsTable = DataAccessManager.LoadTable(job.Code, "syscolumns", null, connection, transaction);
                        mSysObjectsTable = DataAccessManager.LoadTable(job.Code, "sysobjects", null, connection, transaction);
                        mSysColumnsTable.PrimaryKey = new DataColumn[] { mSysColumnsTable.Columns["name"], mSysColumnsTable.Columns["id"] };
                        mSysObjectsTable.PrimaryKey = new DataColumn[] { mSysObjectsTable.Columns["name"] };
                    }
                    // The lookup uses mTableName without the context prefix. If no row is found,
                    // the table is treated as missing and created.
                    DataRow tableRow = mSysObjectsTable.Rows.Find(mTableName);
                    if (tableRow == null)
                    {
                        // A new table starts with only a UID uniqueidentifier primary key. Every
                        // column info except the one matching KeyColumnName is then added by the
                        // ALTER TABLE ADD built below.
                        using (SqlCommand createTableCommand = DataAccessManager.CreateSqlCommand(string.Format("CREATE TABLE {0}{1} (UID uniqueidentifier primary key)", context.TablePrefix, mTableName), context))
                        {
                            UtilityServices.Configuration.LogManager.Log(UtilityServices.Configuration.Level.Detailed, createTableCommand.CommandText);
                            createTableCommand.ExecuteNonQuery();
                            mAddedTable = true;
                        }
                    }
                    else
                    {
                        // The table's object id is used as the syscolumns key and the sysobjects
                        // parent. When it comes back 0, the constraint removal step is skipped.
                        mSqlTableID = DataAccessManager.GetSafeDbInt(tableRow["id"]);
                        if (mSqlTableID != 0)
                        {
                            // Drops every foreign key ('F') and unique ('UQ') constraint owned by
                            // the table, in name order. SQL Server refuses to alter or drop
                            // columns that such constraints reference, so removing them keeps the
                            // later ALTER COLUMN and DROP COLUMN statements from being blocked.
                            // The cached sysobjects snapshot still lists the dropped constraints
                            // afterwards.
                            DataRow[] rows = mSysObjectsTable.Select(string.Format("parent_obj = {0} AND (xtype = 'F' OR xtype = 'UQ')", mSqlTableID), "name ASC");
                            if (rows.Length > 0)
                            {
                                // One command is reused, and only its CommandText changes for each
                                // constraint.
                                using (SqlCommand deleteConstraintCommand = DataAccessManager.CreateSqlCommand(string.Empty, context))
                                {
                                    foreach (DataRow deleteConstraintRow in rows)
                                    {
                                        string constraintName = DataAccessManager.GetSafeDbString(deleteConstraintRow["name"]);
                                        if (constraintName != null)
                                        {
                                            deleteConstraintCommand.CommandText = string.Format("ALTER TABLE {0}{1} DROP {2}", context.TablePrefix, mTableName, constraintName);
                                            deleteConstraintCommand.ExecuteNonQuery();
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Reused key buffer for syscolumns Rows.Find: slot 0 holds the column name and
                    // slot 1 the table id, in the same order as the primary key set on the
                    // snapshot.
                    object[] primaryKeys = new object[2];
                    StringBuilder alterSqlBuilder = new StringBuilder();
                    // Rebuilt on every upgrade pass and consumed by the removal pass. It lists
                    // each column name that must survive.
                    mCheckedColumnNames = new ArrayList();

                    // Set when the key column had to be added to an existing table. After the ADD
                    // statement runs, this triggers dropping the default constraint that the key
                    // column definition created.
                    bool columnAdded = false;
                    // Takes the key column's name when its info is met. Every column added to the
                    // ALTER TABLE ADD list clears it again. So it ends non-null only when the key
                    // column already exists and no column listed after it needed adding, and only
                    // then does the primary key check at the end run.
                    string primaryKeyColumnName = null;
                    // The Timesheet table keeps an ID column that no column info describes.
                    // Listing it here stops the removal pass from dropping it.
                    if (mTableName == "Timesheet")
                    {
                        mCheckedColumnNames.Add("ID"); // Hardcoded!!
                    }
                    // Each column info is recorded as checked and then handled in one of four
                    // ways: found as is, renamed from an old name, queued for ALTER TABLE ADD, or
                    // widened.
                    foreach (ColumnInfo columnInfo in mDatabaseCommandColumnInfos)
                    {
                        mCheckedColumnNames.Add(columnInfo.mColumnName);

                        bool validateColumn = false;
                        if (columnInfo.IsKeyField)
                        {
                            primaryKeyColumnName = columnInfo.mColumnName;
                        }

                        // On a table created in this pass, only the column named KeyColumnName
                        // counts as existing. Every other column is added.
                        bool columnExists = mAddedTable && columnInfo.mColumnName == KeyColumnName;
                        // On an existing table the column is looked up by (name, table id) in the
                        // cached syscolumns snapshot. validateColumn marks it for the width check
                        // further down.
                        if (!columnExists && !mAddedTable)
                        {
                            primaryKeys[0] = columnInfo.mColumnName;
                            primaryKeys[1] = mSqlTableID;
                            tableRow = mSysColumnsTable.Rows.Find(primaryKeys);
                            columnExists = tableRow != null;
                            validateColumn = true;
                        }

                        if (!columnExists)
                        {
                            bool foundUpgradedColumnName = false;
                            // UpgradedColumnNames maps a current column name to its former name.
                            // If the former column still exists it is renamed with sp_rename,
                            // which keeps its data, instead of adding an empty new column.
                            if (UpgradedColumnNames != null && UpgradedColumnNames.ContainsKey(columnInfo.mColumnName))
                            {
                                string oldColumnName = (string)UpgradedColumnNames[columnInfo.mColumnName];

                                primaryKeys[0] = oldColumnName;
                                primaryKeys[1] = mSqlTableID;
                                tableRow = mSysColumnsTable.Rows.Find(primaryKeys);
                                if (tableRow != null)
                                {
                                    using (SqlCommand renameColumnCommand = DataAccessManager.CreateSqlCommand(string.Format("sp_rename N'dbo.{0}.{1}', N'{2}', 'COLUMN'", mTableName, oldColumnName, columnInfo.mColumnName), context))
                                    {
                                        UtilityServices.Configuration.LogManager.Log(UtilityServices.Configuration.Level.Detailed, renameColumnCommand.CommandText);
                                        renameColumnCommand.ExecuteNonQuery();
                                        // The sp_rename doesn't update our local table, so we'll do it manually.
                                        tableRow["name"] = columnInfo.mColumnName;
                                        // The renamed column is not added. Because the cached row
                                        // now carries the new name, the width check below finds
                                        // it.
                                        foundUpgradedColumnName = true;
                                    }
                                }
                            }

                            if (!foundUpgradedColumnName)
                            {
                                // Adding the IsStatic column to DependentAssignments flags the job
                                // as needing unit-of-measure work. This happens only when the
                                // column is truly added, not when it is renamed.
                                if (mTableName == "DependentAssignments" && columnInfo.mColumnName == "IsStatic")
                                {
                                    job.mNeedsUnitOfMeasureWork = true;
                                }

                                // A table can hold only one PRIMARY KEY. The new key column's
                                // definition declares one, so any existing constraint on the table
                                // must be removed first.
                                if (columnInfo.IsKeyField && !mAddedTable)
                                {
                                    // Drop the constraint on the key field so we can alter the table
                                    using (SqlCommand constraintCommand = DataAccessManager.CreateSqlCommand("SELECT CONSTRAINT_NAME FROM INFORMATION_SCHEMA.CONSTRAINT_COLUMN_USAGE WHERE TABLE_NAME=@TABLE_NAME", context))
                                    {
                                        // The table name is passed as a parameter of up to 128
                                        // characters and matched without the prefix or a schema.
                                        constraintCommand.Parameters.Add("@TABLE_NAME", SqlDbType.NVarChar, 128).Value = this.mTableName;
                                        // ExecuteScalar yields the first row's constraint name, so
                                        // at most one constraint is dropped. No rows, or a DBNull
                                        // value, gives null and the drop is skipped.
                                        string constraintName = constraintCommand.ExecuteScalar() as string;
                                        if (constraintName != null)
                                        {
                                            constraintCommand.CommandText = string.Format("ALTER TABLE {0}{1} DROP {2}", context.TablePrefix, mTableName, constraintName);
                                            constraintCommand.ExecuteNonQuery();
                                        }
                                    }
                                    columnAdded = true;
                                }

                                if (alterSqlBuilder.Length == 0)
                                {
                                    // All missing columns are joined into one statement, for
                                    // example ALTER TABLE prefixTable ADD Cost float,Flag bit.
                                    alterSqlBuilder.AppendFormat("ALTER TABLE {0}{1} ADD ", context.TablePrefix, mTableName);
                                }

                                // Maps the SqlDbType to a SQL type name. Any type not listed falls
                                // back to int. Example: NVarChar with Length 50 becomes
                                // nvarchar(50), and Text with Length 10000 becomes nvarchar(MAX).
                                string dataType = "int";
                                if (columnInfo.Type == SqlDbType.Bit)
                                {
                                    dataType = "bit";
                                }
                                else if (columnInfo.Type == SqlDbType.Char ||
                                    columnInfo.Type == SqlDbType.NChar ||
                                    columnInfo.Type == SqlDbType.VarChar ||
                                    columnInfo.Type == SqlDbType.NVarChar ||
                                    columnInfo.Type == SqlDbType.Text)
                                {
                                    // nvarchar(n) allows at most 4000 characters, so longer
                                    // lengths use nvarchar(MAX). Every character type, including
                                    // Text, is created as nvarchar.
                                    dataType = "nvarchar(" + ((columnInfo.Length > 4000) ? "MAX" : columnInfo.Length.ToString()) + ")";
                                }
                                else if (columnInfo.Type == SqlDbType.Float)
                                {
                                    dataType = "float";
                                }
                                else if (columnInfo.Type == SqlDbType.DateTime)
                                {
                                    dataType = "datetime";
                                }
                                else if (columnInfo.Type == SqlDbType.Decimal)
                                {
                                    // A bare decimal takes SQL Server's default precision and
                                    // scale, which is (18,0).
                                    dataType = "decimal";
                                }
                                else if (columnInfo.Type == SqlDbType.Int)
                                {
                                    dataType = "int";
                                }
                                else if (columnInfo.Type == SqlDbType.Image)
                                {
                                    dataType = "image";
                                }
                                else if (columnInfo.Type == SqlDbType.UniqueIdentifier)
                                {
                                    dataType = "uniqueidentifier";
                                }
                                // Only the key column gets extra attributes. NOT NULL with DEFAULT
                                // newid() lets SQL Server fill in GUIDs for rows that already
                                // exist, and the constraint is named PK_ followed by the table
                                // name.
                                string columnAttributes = (!columnInfo.IsKeyField) ? string.Empty : string.Format(" NOT NULL DEFAULT newid() CONSTRAINT PK_{0} PRIMARY KEY CLUSTERED", mTableName);

                                alterSqlBuilder.Append(columnInfo.mColumnName);
                                alterSqlBuilder.Append(" ");
                                alterSqlBuilder.Append(dataType);
                                alterSqlBuilder.Append(columnAttributes);
                                alterSqlBuilder.Append(",");

                                // A column added in this pass already has the requested width, so
                                // it skips the width check.
                                validateColumn = false;
                                primaryKeyColumnName = null;
                            }
                        }

                        // The width check runs only for Char, NChar, VarChar and NVarChar columns
                        // that already existed or were renamed. Text columns are never altered.
                        if (validateColumn)
                        {
                            if (columnInfo.Type == SqlDbType.Char ||
                                columnInfo.Type == SqlDbType.NChar ||
                                columnInfo.Type == SqlDbType.VarChar ||
                                columnInfo.Type == SqlDbType.NVarChar)
                            {
                                primaryKeys[0] = columnInfo.mColumnName;
                                primaryKeys[1] = mSqlTableID;
                                tableRow = mSysColumnsTable.Rows.Find(primaryKeys);
                                // The column is only widened, never narrowed. Example: the
                                // database has width 50 and the info asks for 100, so the column
                                // is altered to nvarchar(100); an info length of 30 changes
                                // nothing. The altered column is always nvarchar, whatever its
                                // previous character type was.
                                if (tableRow != null && columnInfo.Length > short.Parse(tableRow["prec"].ToString()))
                                {
                                    using (SqlCommand alterColumnCommand = DataAccessManager.CreateSqlCommand(string.Format("ALTER TABLE {0}{1} ALTER COLUMN {2} nvarchar({3})", context.TablePrefix, mTableName, columnInfo.mColumnName, (columnInfo.Length > 4000) ? "MAX" : columnInfo.Length.ToString()), context))
                                    {
                                        alterColumnCommand.ExecuteNonQuery();
                                    }
                                }
                            }
                        }
                    }
                    // The trailing comma is removed and the ADD list runs as a single logged
                    // statement.
                    if (alterSqlBuilder.Length > 0)
                    {
                        alterSqlBuilder.Remove(alterSqlBuilder.Length - 1, 1);
                        using (SqlCommand alterTableCommand = DataAccessManager.CreateSqlCommand(alterSqlBuilder.ToString(), context))
                        {
                            UtilityServices.Configuration.LogManager.Log(UtilityServices.Configuration.Level.Detailed, alterTableCommand.CommandText);
                            alterTableCommand.ExecuteNonQuery();
                            // When the key column was added to an existing table, its DEFAULT
                            // newid() created a default constraint, found here as the first
                            // sysobjects entry of type 'D' owned by the table. Dropping it leaves
                            // the key column with no default value.
                            if (columnAdded)
                            {
                                alterTableCommand.CommandText = string.Format("SELECT name FROM sysobjects WHERE parent_obj={0} AND type='D'", mSqlTableID);
                                string defaultConstraintName = alterTableCommand.ExecuteScalar() as string;
                                if(defaultConstraintName != null)
                                {
                                alterTableCommand.CommandText = string.Format("ALTER TABLE {0}{1} DROP {2}", context.TablePrefix, mTableName, defaultConstraintName);
                                alterTableCommand.ExecuteNonQuery();
                            }
                            }
                        }
                    }
                    // The key column already existed. If the table has no constraint at all, the
                    // key column is rebuilt below and given a primary key.
                    if (primaryKeyColumnName != null)
                    {
                        object constraintValue = null;
                        using (SqlCommand constraintCommand = DataAccessManager.CreateSqlCommand("SELECT CONSTRAINT_NAME FROM INFORMATION_SCHEMA.CONSTRAINT_COLUMN_USAGE WHERE TABLE_NAME=@TABLE_NAME", context))
                        {
                            constraintCommand.Parameters.Add("@TABLE_NAME", SqlDbType.NVarChar, 128).Value = this.mTableName;
                            constraintValue = constraintCommand.ExecuteScalar();
                        }

                        if (constraintValue == null)
                        {
                            // Get a new copy of the Primary Key, delete the old one, and create the primary key
                            using (SqlCommand alterTableCommand = DataAccessManager.CreateSqlCommand(string.Empty, context))
                            {
                                // The temporary column is named after the key column, then an
                                // underscore, then 32 hex digits with no hyphens, so it cannot
                                // clash with an existing column.
                                string guidColumnName = string.Format("{0}_{1}", primaryKeyColumnName, Guid.NewGuid().ToString("N"));

                                alterTableCommand.CommandText = string.Format("ALTER TABLE {0}{1} ADD {2} uniqueidentifier", context.TablePrefix, mTableName, guidColumnName);
                                alterTableCommand.ExecuteNonQuery();

                                // Copies every key value into the temporary column before the
                                // original column is dropped.
                                alterTableCommand.CommandText = string.Format("UPDATE {0}{1} SET {2}={3}", context.TablePrefix, mTableName, guidColumnName, primaryKeyColumnName);
                                alterTableCommand.ExecuteNonQuery();

                                alterTableCommand.CommandText = string.Format("ALTER TABLE {0}{1} DROP COLUMN {2}", context.TablePrefix, mTableName, primaryKeyColumnName);
                                alterTableCommand.ExecuteNonQuery();

                                // The key column is re-added as NOT NULL, with default GUIDs for
                                // all rows. The next UPDATE overwrites those GUIDs with the saved
                                // values.
                                alterTableCommand.CommandText = string.Format("ALTER TABLE {0}{1} ADD {2} uniqueidentifier NOT NULL DEFAULT newid()", context.TablePrefix, mTableName, primaryKeyColumnName);
                                alterTableCommand.ExecuteNonQuery();

                                alterTableCommand.CommandText = string.Format("UPDATE {0}{1} SET {2}={3}", context.TablePrefix, mTableName, primaryKeyColumnName, guidColumnName);
                                alterTableCommand.ExecuteNonQuery();

                                alterTableCommand.CommandText = string.Format("ALTER TABLE {0}{1} DROP COLUMN {2}", context.TablePrefix, mTableName, guidColumnName);
                                alterTableCommand.ExecuteNonQuery();

                                // WITH CHECK validates the existing rows, so duplicate key values
                                // make this statement fail. The clustered key PK_ followed by the
                                // table name is placed on the PRIMARY filegroup.
                                alterTableCommand.CommandText = string.Format("ALTER TABLE {0}{1} WITH CHECK ADD CONSTRAINT PK_{2} PRIMARY KEY CLUSTERED ({3}) ON [PRIMARY]", context.TablePrefix, mTableName, mTableName, primaryKeyColumnName);
                                alterTableCommand.ExecuteNonQuery();
                            } 
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks up the parent chain of businessObject and inserts each ancestor into parents. The
        /// list is kept sorted by the typed UID comparer of each parent's factory. Climbing stops
        /// at the first ancestor already in the list, because its own ancestors were added when it
        /// was inserted. Example: A's parent is B and B's parent is C. Adding A inserts B and C.
        /// Adding D, whose parent is B, finds B and stops at once.
        /// </summary>
        private static void AddParents(List<BusinessObject> parents, BusinessObject businessObject)
        {
            BusinessObject parent = businessObject.Parent;
            if (parent == null)
            {
                return;
            }

            // A negative BinarySearch result is the bitwise complement of the insertion point, so
            // ~index keeps the list sorted.
            int index = parents.BinarySearch(parent, parent.mFactory.mTypedUidComparer);
            if (index < 0)
            {
                parents.Insert(~index, parent);
                AddParents(parents, parent);
            }
        }

        /// <summary>
        /// Remove all entries from the <paramref name="businessObjects"/> <see cref="ArrayList"/>, if they have <b>any</b> parents in the <paramref name="businessObjects"/> <see cref="ArrayList"/>.
        /// </summary>
        /// <param name="businessObjects">The <see cref="BusinessObject"/> list to modify in-place.</param>
        public static void RemoveChildren(ArrayList businessObjects)
        {
            // A null list is left alone.
            if (businessObjects == null)
            {
                return;
            }

            // Index x is decremented after RemoveAt, so the entry that shifts into slot x is
            // checked on the next turn. Each entry is compared with the list as it stands at that
            // moment.
            for (int x = 0; x < businessObjects.Count; ++x)
            {
                if (((BusinessObject)businessObjects[x]).GetFirstParent(businessObjects) != null)
                {
                    businessObjects.RemoveAt(x--);
                }
            }
        }

        /// <summary>
        /// Remove all entries from the <paramref name="businessObjects"/> <see cref="ArrayList"/>, if they are parents of another entry in the <paramref name="businessObjects"/> <see cref="ArrayList"/>.
        /// </summary>
        /// <param name="businessObjects">The <see cref="BusinessObject"/> list to modify in-place.</param>
        public static void RemoveParents(ArrayList businessObjects)
        {
            if (businessObjects == null)
            {
                return;
            }

            // All parents are gathered before anything is removed, so removing an entry cannot
            // change which entries count as parents.
            List<BusinessObject> parents = new List<BusinessObject>(businessObjects.Count);

            foreach (BusinessObject businessObject in businessObjects)
            {
                AddParents(parents, businessObject);
            }

            for (int x = 0; x < businessObjects.Count; ++x)
            {
                BusinessObject businessObject = (BusinessObject)businessObjects[x];
                // An entry is removed when it is an ancestor of any other entry. Example: the list
                // [Room, Building], where Room's parent is Building, gives parents [Building], so
                // Building is removed and Room stays.
                if (parents.BinarySearch(businessObject, businessObject.mFactory.mTypedUidComparer) > -1)
                {
                    businessObjects.RemoveAt(x--);
                }
            }
        }

        /// <summary>
        /// Remove all entries from the <paramref name="businessObjects"/> <see cref="ArrayList"/>, if they are parents of another entry in the <paramref name="businessObjects"/> <see cref="ArrayList"/>.
        /// </summary>
        /// <param name="businessObjects">The <see cref="BusinessObject"/> list to modify in-place.</param>
        public static void RemoveParents<T>(List<T> businessObjects) where T : BusinessObject
        {
            if (businessObjects == null)
            {
                return;
            }

            List<BusinessObject> parents = new List<BusinessObject>(businessObjects.Count);

            foreach (BusinessObject businessObject in businessObjects)
            {
                AddParents(parents, businessObject);
            }

            for (int x = 0; x < businessObjects.Count; ++x)
            {
                // Same rule as the ArrayList overload, applied to a typed list in place.
                if (parents.BinarySearch(businessObjects[x], businessObjects[x].mFactory.mTypedUidComparer) > -1)
                {
                    businessObjects.RemoveAt(x--);
                }
            }
        }

        /// <summary>
        /// This is an iterator, so nothing, including the null check, runs until the result is
        /// enumerated. A null input yields an empty sequence. The input is copied into a new list,
        /// so only the copy is pruned.
        /// </summary>
        public static IEnumerable<T> RemoveParents<T>(IEnumerable<T> businessObjects) where T : BusinessObject
        {
            if (businessObjects is null)
            {
                yield break;
            }

            List<T> nonNullResult = businessObjects.ToList();

            RemoveParents(nonNullResult);

            foreach (T businessObject in nonNullResult)
            {
                yield return businessObject;
            }
        }
        #endregion
        /// <summary>
        /// Increases the batch questioning depth count of the factory for a specific job, so that any GetConfirmationFromUser calls following the initial BeginBatchQuestioning call for the same factory and same job will not cause a question to be asked to the user.
        /// Once the depth reaches 0 (due to a call to <see cref="EndBatchQuestioning(Job)"/> for each call to <see cref="BeginBatchQuestioning(Job)"/>),
        /// the caches for the initial question and answer, along with control variables for further caching of questions of distinct choices are free.
        /// </summary>
        /// <remarks>
        /// This method should be called from any code that insert/creates/inits/moves/deletes multiple objects into this factory at a time, when the user will otherwise be asked redundant questions.
        /// </remarks>
        /// <param name="job">The process scope to increase the batch count for.</param>
        public void BeginBatchQuestioning(Job job)
        {
            // The first Begin for a job stores depth 1, and each nested Begin adds 1. Example:
            // Begin and Begin give 2; End gives 1; a second End removes the entry.
            if (!mBatchQuestioningDepthsByJob.ContainsKey(job))
            {
                mBatchQuestioningDepthsByJob.Add(job, 1);
                return;
            }

            int questioningDepth = (int)mBatchQuestioningDepthsByJob[job];
            mBatchQuestioningDepthsByJob[job] = questioningDepth + 1;
        }

        /// <summary>
        /// Decreases the batch questioning depth count of the factory for a specific job, clearing the cache of questions and answeres if the depth hits 0. 
        /// </summary>
        /// <param name="job">The process scope to decrease the batch count for.</param>
        public void EndBatchQuestioning(Job job)
        {
            // An End for a job with no recorded depth is ignored.
            if (mBatchQuestioningDepthsByJob.ContainsKey(job))
            {
                int questioningDepth = (int)mBatchQuestioningDepthsByJob[job];
                // Are we the last request in the batch?
                if (questioningDepth == 1)
                {
                    // The entry is removed before the manager is notified. While
                    // HandleFactoryBatchComplete runs, this factory's own counter no longer
                    // reports questioning for the job.
                    mBatchQuestioningDepthsByJob.Remove(job);

                    BusinessObjectManager.Instance.HandleFactoryBatchComplete(job, this);
                    return;
                }

                // Inner scopes only lower the count, and the manager is notified once, when the
                // outermost scope ends.
                mBatchQuestioningDepthsByJob[job] = questioningDepth - 1;
            }
        }

        /// <summary>
        /// Verifies that we are in the process of questioning the user about a batch of inserts into this factory.  Can be called from any code to alter its behavior, such as a GetConfirmationFromUser call after calling BeginBatchQuestioning.
        /// </summary>
        /// <remarks>
        /// This method just verifies the current cache status.
        /// </remarks>
        /// <param name="job">The process scope we are querying the user for choices of how to react to inserts into this table, if the user had not yet answered the questions.</param>
        /// <returns><b>True</b> if we are in the middle of a series of inserts into this factory, <b>false</b> if this is a stand-alone insert into this factory.</returns>
        public bool IsBatchQuestioningInProgress(Job job)
        {
            // Also true while a batch operation is in progress for the job, even if no Begin call
            // is pending.
            return IsBatchOperationInProgress(job) || mBatchQuestioningDepthsByJob.ContainsKey(job);
        }

		#region Initialization Methods
        /// <summary>
        /// A drop is handled as an ordinary insert of the dragged objects under the drop target's
        /// parents with the requested action. Post-insert processing is not suppressed.
        /// </summary>
        public virtual ArrayList ProcessDragDrop(DragDropData dragDropData)
        {
            return this.InsertBusinessObjects(dragDropData.Job, dragDropData.ParentBusinessObjects, dragDropData.BusinessObjects, dragDropData.InsertAction);
        }

        /// <summary>
        /// Each entry in gridColumnNames holds the column name in slot 0 and the displayed caption
        /// in slot 1. Every pasted row is first converted to typed values; any error stops
        /// conversion and nothing is changed. After confirmation, row i is applied to
        /// existingObjects[i], and rows beyond that list create new objects when allowed. Returns
        /// the collected requests, or null when none were made.
        /// </summary>
        public ArrayList InsertBlock(Job job, bool canCreateNewObjects, ArrayList defaultParents, ArrayList existingObjects, List<string[]> gridColumnNames, string block)
		{
			ArrayList newRequests = new ArrayList();

            // A null result means the block could not be split into rows. The error dialog at the
            // end is then shown with no specific message.
            List<string[]> columnValues = BlockSelectionInfo.GetRealRows(block);

			// Once set, this message stops the row and column loops and prevents any insert.
			string errorMessage = null;
            if (columnValues != null)
            {
                ArrayList unmappedColumnValues = new ArrayList();
                for (int i = 0; i < columnValues.Count && errorMessage == null; i++)
                {
                    // The row at index i belongs to the existing object at the same index. Rows
                    // with no matching object stand for new objects.
                    BusinessObject existingRow = null;
                    if (existingObjects != null && i < existingObjects.Count)
                    {
                        existingRow = (BusinessObject)existingObjects[i];
                    }

                    string[] columnValue = columnValues[i];
                    if (columnValue.Length < gridColumnNames.Count)
                    {
                        columnValue = columnValue.Concat(Enumerable.Repeat(string.Empty, gridColumnNames.Count - columnValue.Length)).ToArray();
                    }
                    // Sized to the row's cell count, so cells beyond the last grid column leave
                    // null slots in the converted row.
                    object[] mappedColumnValues = new object[columnValue.Length];

                    // Columns are walked by gridColumnNames. A row with fewer cells than there are
                    // grid columns is padded with empty cells.
                    for (int j = 0; j < gridColumnNames.Count && errorMessage == null; j++)
                    {
                        string columnName = gridColumnNames[j][0];
                        string displayedColumnName = UserInterface.Utility.RemoveLineFeedCarriageReturn(gridColumnNames[j][1]);

                        ColumnInfo columnInfo = null;
                        if (existingRow != null)
                        {
                            // For an existing object the grid column may be mapped to another
                            // column before its info is read. The read-only check is made only for
                            // rows that will become new objects.
                            columnName = existingRow.MapColumnNameForPaste(columnName);
                            columnInfo = this.GetColumnInfo(columnName);
                        }
                        else
                        {
                            columnInfo = this.GetColumnInfo(columnName);
                            // A single read-only column rejects the whole paste when new objects
                            // would be created.
                            if (columnInfo.IsReadOnly(job))
                            {
                                errorMessage = string.Format(UIContent.BusinessObjectFactoryErrorBlockPasteReadOnlyColumn, displayedColumnName);
                                break;
                            }
                        }

						object convertedColumnValue = columnValue[j];
						// ValidatePredefinedValue may replace the cell value through ref and
						// return an error. The possibly changed value is written back as text for
						// the steps below.
						errorMessage = this.ValidatePredefinedValue(columnName, ref convertedColumnValue);
						columnValue[j] = convertedColumnValue == null ? null : convertedColumnValue.ToString();

						if (errorMessage != null) break;

                        // Reference columns take the pasted text as the display value of a row in
                        // the referenced factory and store that row's UID.
                        if (columnInfo.Type == SqlDbType.UniqueIdentifier)
                        {
                            BusinessObject reference = null;
                            if (!string.IsNullOrEmpty(columnValue[j]))
                            {
                                // Columns flagged for the library job search the library job
                                // instead of the current one. If the chosen job is null, no lookup
                                // happens and the cell is treated as unmatched.
                                Job searchJob = (columnInfo.UseLibraryJobInPickRegister ? JobFactory.LibraryJob : job);
                                if (searchJob != null)
                                {
                                    Filter validChoicesFilter = null;
                                    if (existingRow == null)
                                    {
                                        // New rows use the factory's filter for the column.
                                        // Existing rows use the row's own filter, which can depend
                                        // on that row.
                                        validChoicesFilter = this.GetValidChoicesFilter(searchJob, columnInfo);
                                    }
                                    else
                                    {
                                        validChoicesFilter = existingRow.GetValidChoicesFilter(columnInfo);
                                    }

                                    if (validChoicesFilter != null)
                                    {
                                        // The filter is narrowed to rows whose display member
                                        // equals the pasted text, and the first match is used.
                                        validChoicesFilter.AddCondition(columnInfo.LookupDisplayMember, Condition.OperatorType.EQUAL, Condition.BooleanType.AND, columnValue[j]);
                                        ArrayList rows = columnInfo.Factory.GetBusinessObjects(searchJob, validChoicesFilter);
                                        if (rows.Count > 0)
                                        {
                                            reference = (BusinessObject)rows[0];
                                        }
                                    }
                                    else if (columnInfo.Factory.GetColumnInfo(columnInfo.LookupDisplayMember).GetIsUnique(searchJob))
                                    {
                                        // With no filter and a display member that is unique in
                                        // the job, a single-object lookup is enough.
                                        reference = columnInfo.Factory.GetBusinessObject(searchJob, columnInfo.LookupDisplayMember, columnValue[j]);
                                    }
                                    else
                                    {
                                        // If the display member is not unique, the first of the
                                        // matching objects is taken.
                                        ArrayList rows = columnInfo.Factory.GetBusinessObjects(searchJob, columnInfo.LookupDisplayMember, columnValue[j]);
                                        if (rows.Count > 0)
                                        {
                                            reference = (BusinessObject)rows[0];
                                        }
                                    }
                                }
                            }

                            if (reference == null)
                            {
                                // An empty cell in a nullable reference column stores DBNull.
                                // Unmatched text, or an empty cell in a non-nullable column, sets
                                // an error naming the value and the column.
                                if (columnInfo.IsNullAllowed && string.IsNullOrEmpty(columnValue[j]))
                                {
                                    mappedColumnValues[j] = Convert.DBNull;
                                }
                                else
                                {
                                    errorMessage = string.Format(UIContent.BusinessObjectFactoryErrorBlockPasteForeignKeyMissing, columnValue[j], displayedColumnName);
                                }
                            }
                            else
                            {
                                mappedColumnValues[j] = reference.UID;
                            }
                        }
                        else
                        {
                            IFormatProvider numberFormat = null;
                            if (existingRow != null)
                            {
                                // Currency columns of existing rows are parsed with a format for
                                // that row's displayed currency. Every other cell gets a null
                                // format provider.
                                if (existingRow.mFactory.IsCurrencyFormatColumn(columnInfo))
                                {
                                    numberFormat = CurrencyUtils.CreateCurrencyFormatProvider(existingRow.DisplayedCurrency);
                                }                                
                            }

                            // The out parameter overwrites errorMessage, so a failed conversion
                            // ends the column loop and the row loop.
                            mappedColumnValues[j] = columnInfo.ConvertColumnValue(numberFormat, columnValue[j], out errorMessage);
                        }
                    }

                    unmappedColumnValues.Add(mappedColumnValues);
                }

                // Nothing is applied unless every cell of every row converted without error.
                if (errorMessage == null)
                {
                    // Any non-empty stored response to ConfirmInsertBlock skips the prompt,
                    // whatever its content.
                    if (UserPreferences.GetUserResponse("ConfirmInsertBlock").Length > 0 ||
                        BusinessObjectManager.Instance.GetConfirmationFromUser("ConfirmInsertBlock", UIContent.BusinessObjectFactoryPromptConfirmInsertBlock, null, true, true))
                    {
                        try
                        {
                            // If any pasted column is a unique descriptor, slot 0 is reserved for
                            // it and unit-of-measure columns start at slot 1; otherwise they start
                            // at slot 0. firstUnitOfMeasureIndex remembers that starting slot.
                            int unitOfMeasureIndex = gridColumnNames.Select(x => x[0]).Any(x => { ColumnInfo columnInfo = GetColumnInfo(x); return columnInfo != null && columnInfo.IsUniqueDescriptor; }) ? 1 : 0;
                            int firstUnitOfMeasureIndex = unitOfMeasureIndex;
                            bool hasUnitOfMeasureWork = false;

                            if (gridColumnNames.Count > 1)
                            {
                                // Every column, the last included, can be moved or be the swap
                                // target. Each swap must move the cell values of every row
                                // too, or the values would go under the wrong column names.
                                // The descriptor goes to slot 0 in a first pass and the unit
                                // columns follow it in a second, so a unit column left of the
                                // descriptor is not moved twice or past the last column.
                                for (int pass = 0; pass < 2; pass++)
                                for (int i = 0; i < gridColumnNames.Count; i++)
                                {
                                    // Example: columns [Cost, Unit, Name], where Name is the
                                    // descriptor and Unit references units of measure.
                                    // unitOfMeasureIndex is 1. Pass 0 meets Name at i=2 and swaps
                                    // it to slot 0, giving [Name, Unit, Cost]. Pass 1 meets Unit
                                    // at i=1, which equals its target slot 1, so it does not move,
                                    // and the index becomes 2.
                                    ColumnInfo columnInfo = this.GetColumnInfo(gridColumnNames[i][0]);
                                    if (pass == 0 ? columnInfo.IsUniqueDescriptor :
                                        columnInfo.Factory == UnitConversionServices.UnitOfMeasureFactory.GetFactory())
                                    {
                                        int needSwapIndex = 0;
                                        if (columnInfo.Factory == UnitConversionServices.UnitOfMeasureFactory.GetFactory())
                                        {
                                            hasUnitOfMeasureWork = true;
                                            needSwapIndex = unitOfMeasureIndex;
                                            unitOfMeasureIndex++;
                                        }

                                        if (needSwapIndex != i)
                                        {
                                            // Make sure the first column is always the name, description or unit of measure!!  This allows us to support objects that didn't already exist.
                                            string[] temporaryColumnNames = gridColumnNames[needSwapIndex];
                                            gridColumnNames[needSwapIndex] = gridColumnNames[i];
                                            gridColumnNames[i] = temporaryColumnNames;

                                            // Swap the column values too.
                                            for (int k = 0; k < unmappedColumnValues.Count; k++)
                                            {
                                                object[] temporaryMappedColumnValues = (object[])unmappedColumnValues[k];
                                                object temporaryColumnValue = temporaryMappedColumnValues[needSwapIndex];
                                                temporaryMappedColumnValues[needSwapIndex] = temporaryMappedColumnValues[i];
                                                temporaryMappedColumnValues[i] = temporaryColumnValue;
                                            }
                                        }
                                    }
                                }
                            }

                            // Set only when more than one row is pasted. The finally block clears
                            // it even if the insert throws.
                            mIsInsertingMultiRowBlock = unmappedColumnValues.Count > 1;

                            #region PreInsertSteps
                            // A derived factory can take over the whole insert by returning
                            // requests. Any non-null result, even an empty one, skips the built-in
                            // path below.
                            IEnumerable<IRequest> extraBurstRequests = this.PreInsertBlock(job, canCreateNewObjects, defaultParents?.OfType<BusinessObject>(), existingObjects?.OfType<BusinessObject>(), gridColumnNames.Select(x => x[0]), unmappedColumnValues.OfType<object[]>());
                            #endregion

                            if (extraBurstRequests != null)
                            {
                                newRequests.AddRange(extraBurstRequests.ToArray());
                            }
                            else
                            {
                                // The row index is shared by both loops, so new objects start at
                                // the first row not used by an existing object. Example: with 5
                                // rows and 2 existing objects, rows 0 and 1 edit those objects and
                                // rows 2 to 4 create new ones.
                                int i = 0;
                                if (existingObjects != null)
                                {
                                    foreach (BusinessObject businessObject in existingObjects)
                                    {
                                        for (int j = 0; j < gridColumnNames.Count; j++)
                                        {
                                            // Pending requests are completed just before the first
                                            // unit column of each object, so units are looked up
                                            // in a primed cache.
                                            if (hasUnitOfMeasureWork && j == firstUnitOfMeasureIndex)
                                            {
                                                CompletePendingRequests(); // The UnitOfMeasure cache needs to be primed before we edit units.
                                            }

                                            string columnName = gridColumnNames[j][0];
                                            columnName = businessObject.MapColumnNameForPaste(columnName);

                                            // Each cell goes through the normal column-change path
                                            // as block-insert input, and every request it returns
                                            // is kept for the caller.
                                            IRequest workRequest = ProcessDataColumnEvent(businessObject, columnName, ((object[])unmappedColumnValues[i])[j], InputSource.BlockInsert, out bool undoIndexChanged);
                                            if (workRequest != null)
                                            {
                                                newRequests.Add(workRequest);
                                            }
                                        }

                                        i++;
                                    }
                                }

                                // Extra rows create objects only when the caller allows it, rows
                                // remain, and the factory is not locked.
                                if (canCreateNewObjects && i < unmappedColumnValues.Count && !IsLockedFactory)
                                {
                                    for (; i < unmappedColumnValues.Count; i++)
                                    {
                                        object[] values = (object[])unmappedColumnValues[i];

                                        // After reordering, column 0 holds the descriptor or the
                                        // first unit value, and it alone is used to create the
                                        // objects under the default parents. The returned list may
                                        // hold several objects, and the remaining columns are
                                        // applied to all of them together.
                                        List<BusinessObject> insertedRows = InsertNewObjects(job, defaultParents, gridColumnNames[0][0],  values[0], false);

                                        if (insertedRows == null || insertedRows.Count == 0)
                                        {
                                            // A row that creates nothing records an error, but
                                            // later rows are still processed. The message is shown
                                            // at the end along with any requests already made.
                                            errorMessage = UIContent.BusinessObjectFactoryErrorBlockPasteObjectNotCreated;
                                        }
                                        else
                                        {
                                            foreach (BusinessObject insertedRow in insertedRows)
                                            {
                                                // Each created object gets a Delete request that
                                                // undoes its creation. The request is linked through
                                                // UndoOfRequestUID to the current creation request.
                                                IRequest undoDeleteRequest = GetWorkRequest(new Job[] { job }, insertedRow, "Delete", false, true,
                                                    false, false, "Undo creation of " + insertedRow.ToString(),
                                                    null);
                                                ((IBusinessObjectRequestData)undoDeleteRequest.Data).UndoOfRequestUID = CurrentCreatedObjectRequestID;
                                                newRequests.Add(undoDeleteRequest);
                                            }

                                            // Column 0 was already used to create the objects, so
                                            // values start at column 1.
                                            for (int j = 1; j < gridColumnNames.Count; j++)
                                            {
                                                if (hasUnitOfMeasureWork && j == firstUnitOfMeasureIndex)
                                                {
                                                    CompletePendingRequests(); // UnitOfMeasures cache needs to be primed before we edit units
                                                }

                                                ProcessDataColumnEvent(new ArrayList(insertedRows), gridColumnNames[j][0],
                                                    values[j], InputSource.BlockInsert, out bool undoIndexChanged);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        finally
                        {
                            mIsInsertingMultiRowBlock = false;
                        }
                    }
                }
            }

            // Shown when parsing failed or any step set an error, including after a partial
            // insert.
            if (columnValues == null || errorMessage != null)
            {
                ErrorHandler.Instance.ShowError(UIContent.BusinessObjectFactoryErrorBlockPasteTitle, UIContent.BusinessObjectFactoryErrorBlockPasteText, errorMessage);
            }

            // An empty result is returned as null.
            if (newRequests.Count == 0)
            {
                newRequests = null;
            }

			return newRequests;
		}

		/// <summary>
		/// Default hook that returns null, which leaves the built-in path of InsertBlock in charge.
		/// </summary>
		protected virtual IEnumerable<IRequest> PreInsertBlock(Job job, bool canCreateNewObjects, IEnumerable<BusinessObject> defaultParents, IEnumerable<BusinessObject> existingObjects, IEnumerable<string> columnNames, IEnumerable<object[]> columnValues)
		{
			return null;
		}

		/// <summary>
		/// Acts only when the first object belongs to this factory; an empty list returns false.
		/// For each object with a counterpart at the destination, it rejects a type mismatch or
		/// asks whether to overwrite, removing declined objects from objects in place.
		/// </summary>
		protected virtual bool PreInsertBusinessObjects(Job job, ArrayList parentObjects, ArrayList objects, InsertActionFlags action, Hashtable userResponses)
		{
			bool proceed = objects.Count > 0;
			if (objects.Count > 0 && objects[0] is BusinessObject && ((BusinessObject)objects[0]).Factory == this)
			{
				// The first BusinessObject among parentObjects is the destination parent, or null
				// when there is none.
				BusinessObject parent = parentObjects == null ? null : (from row in parentObjects.OfType<BusinessObject>() select row).FirstOrDefault<BusinessObject>();
				// The loop runs inside a batch-questioning scope, so repeated overwrite prompts
				// for this factory belong to one batch.
				BeginBatchQuestioning(job);
				for (int i = 0; i < objects.Count; i++)
				{
					BusinessObject objectToBeInserted = (BusinessObject)objects[i];
					BusinessObject objectAtDestination = objectToBeInserted.GetLikeInstance(job, parent);
					// A counterpart counts as a conflict on a move, when the object comes from
					// another job, or when the factory has no unique descriptor column.
					if (objectAtDestination != null && (DragDropHelper.IsActionActive(InsertActionFlags.Move, action) || objectToBeInserted.JobAttachedTo != job || this.UniqueDescriptorColumnInfo == null))
					{
						// A counterpart of a different type aborts the whole insert. The error is
						// shown only when user interaction is allowed.
						if (!objectAtDestination.GetType().Equals(objectToBeInserted.GetType()))
						{
							if (UIHelper.IsUserInteractionAllowed)
							{
								ErrorHandler.Instance.ShowError(string.Format(UIContent.BusinessObjectFactoryErrorOverwite, objectAtDestination.ReadableName, objectToBeInserted.ReadableName), string.Format(UIContent.BusinessObjectFactoryErrorOverwriteAlreadyExists, objectAtDestination.ReadableName, objectAtDestination.UniqueDescriptor));
							}
							proceed = false;
							break;
						}
						else if (this.UniqueDescriptorColumnInfo != null)
						{
							string promptMessage = string.Format(UIContent.BusinessObjectFactoryPromptConfirmOverwrite, objectAtDestination.PluralReadableName);

                            if (!BusinessObjectManager.Instance.GetConfirmationFromUser(promptMessage, objectAtDestination, null, false, out bool applyToAll, out ConfirmationCode confirmationCode))
                            {
                                // A declined object is dropped from the caller's list and i steps
                                // back to the entry that shifted into its place. If no objects
                                // remain, the insert does not proceed.
                                objects.RemoveAt(i--);
                                if (objects.Count == 0)
                                {
                                    proceed = false;
                                    break;
                                }
                            }
						}
					}
				}
				EndBatchQuestioning(job);
			}
			return proceed;
		}

		/// <summary>
		/// Empty hook that derived factories can override to act after objects are inserted.
		/// </summary>
		protected internal virtual void PostInsertBusinessObjects(IEnumerable<BusinessObject> insertedObjects)
		{

		}

		#endregion

		#region Control Methods

        /// <summary>
        /// The helper method responsible for validating and inserting a list of <see cref="BusinessObject"/> instances into a job's timeline, processing work and some ad-hoc validations required by Estimation, Estimation Master, and the Pick Registre.
        /// </summary>
        /// <param name="job">The explicit <see cref="Job"/> timeline to process <paramref name="objects"/> against.</param>
        /// <returns>Whether the bulk insert was a success.</returns>
        public ArrayList InsertBusinessObjects(Job job, ArrayList parentObjects, ArrayList objects, InsertActionFlags action, bool suppressPostInsertBusinessObjects = false)
        {
            // Passes no stored user responses, so the extended insert starts with none.
            return this.InsertBusinessObjectsEx(job, parentObjects, objects, action, null, suppressPostInsertBusinessObjects);
        }
        #endregion
		#endregion
	}
}
