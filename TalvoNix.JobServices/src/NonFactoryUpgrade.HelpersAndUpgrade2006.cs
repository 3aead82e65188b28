/*
 * Schema-upgrade helpers for a job database: they rewrite color setting strings, drop or retarget
 * tables, add columns by mapping a SqlDbType to a SQL type name, and run a one-time upgrade held
 * in the nested Upgrade2006 class. Upgrade2006 sends every step through the single SqlCommand it
 * is given, replacing CommandText before each statement, so each step sees the changes of the
 * steps before it. The Timesheet rebuild must run before the index list, which includes the new
 * Timesheet.ID column. FinishUpgrade only clears the static connection and transaction references
 * shared by the upgrade code.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using TalvoNix.DataAccess;
using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices
{
    public static partial class NonFactoryUpgrade
    {
        /// <summary>
        /// Both strings have the form code=R,G,B, with alpha ignored; for example, code BG with
        /// Color.FromArgb(255,0,0) gives "BG=255,0,0". StringBuilder.Replace changes every
        /// occurrence, not just the first.
        /// </summary>
        private static void ReplaceColorString(StringBuilder colorSettingStringBuilder, string code, Color oldColor, Color newColor)
        {
            string oldColorString = String.Format("{0}={1},{2},{3}", code, oldColor.R, oldColor.G, oldColor.B);
            string newColorString = String.Format("{0}={1},{2},{3}", code, newColor.R, newColor.G, newColor.B);
            colorSettingStringBuilder.Replace(oldColorString, newColorString);
        }

        /// <summary>
        /// The trailing "!" is part of the searched text, so each match is removed together with
        /// the "!" right after it; an entry not followed by "!" is left in place.
        /// </summary>
        private static void RemoveColorString(StringBuilder colorSettingStringBuilder, string code, Color oldColor)
        {
            string oldColorString = String.Format("{0}={1},{2},{3}!", code, oldColor.R, oldColor.G, oldColor.B);
            colorSettingStringBuilder.Replace(oldColorString, String.Empty);
        }

        /// <summary>
        /// The references are only set to null here, not closed or disposed.
        /// </summary>
        public static void FinishUpgrade()
        {
            mCurrentConnection = null;
            mCurrentTransaction = null;
        }

        private static void DropLocalCostCats(Job job, ConnectionContext context)
        {
            DataTable table = DataAccessManager.LoadTable(job.Code, "ResourceCategoryMap", null, context.Connection, context.Transaction);
            if (table != null)
            {
                // Rows.Find needs a primary key, so UID is set as the key before the lookup.
                table.PrimaryKey = new DataColumn[] { table.Columns["UID"] };

                // The flag is true when the loaded table has no row whose UID is 345; it stays
                // unchanged if the table could not be loaded.
                job.mNeedsSuppliesCostsShuffle = table.Rows.Find(345) == null;
            }


            // The three drops run even when the map table was null, because DropLocalTable
            // tolerates a missing table.
            DropLocalTable(job, context, "CostCategoriesAndDeterminants");
            DropLocalTable(job, context, "ResourceCategoryMap");
            DropLocalTable(job, context, "ResourceDeterminantMap");
        }

        private static bool DropLocalTable(Job job, ConnectionContext context, string tableName)
        {
            // The table name is qualified as prefix + "." + name.
            string sql = "DROP TABLE " + context.TablePrefix + "." + tableName;
            using (SqlCommand command = DataAccessManager.CreateSqlCommand(sql, context))
            {
                try
                {
                    command.ExecuteNonQuery();
                    return true;
                }
                catch (Exception ex)
                {
                    // A missing table is reported as false rather than an error; any other failure
                    // is rethrown with its original stack.
                    if (ex.Message.IndexOf("does not exist") >= 0)
                    {
                        return false;
                    }
                    else
                    {
                        throw;
                    }
                }
            }
        }

        private static void RenameTable(Job job, SqlCommand command, ConnectionContext context, string existingName, string newName)
        {
            if (DataAccessManager.IsTablePresent(job.Code, existingName, context.Connection, context.Transaction))
            {
                // The existing table is dropped, not renamed, so its rows are lost; only the
                // Factories registry is pointed at the new name.
                ExecuteNonQuery(command, "DROP TABLE " + existingName);
            }

            // Placeholder {1} is the new name and {0} the old one, so every Factories row naming
            // existingName is switched to newName.
            ExecuteNonQuery(command, string.Format("UPDATE Factories set TableName = '{1}' where TableName = '{0}'", existingName, newName));
        }

        private static void UpgradeColumn(string databaseName, string tableName, string columnName, SqlDbType type, bool allowNulls, int length, SqlConnection connection, TransactionWrapper transaction)
        {
            try
            {
                using (ConnectionContext context = DataAccessManager.GetConnectionContext(databaseName, connection, transaction))
                {
                    // Here the prefix is joined to the table name with no separator, so
                    // context.TablePrefix must already carry whatever delimiter the name needs.
                    StringBuilder sqlBuilder = new StringBuilder("ALTER TABLE " + context.TablePrefix + tableName + " ADD ");
                    string columnType = string.Empty;
                    if (type == SqlDbType.Bit)
                    {
                        columnType = "bit";
                    }
                    else if (type == SqlDbType.Char || type == SqlDbType.NChar || type == SqlDbType.NVarChar || type == SqlDbType.VarChar || type == SqlDbType.Text)
                    {
                        // All character types, Text included, become nvarchar of the given length;
                        // for example NVarChar with length 50 produces "ADD Col nvarchar(50)".
                        columnType = "nvarchar(" + length.ToString() + ")";
                    }
                    else if (type == SqlDbType.Float)
                    {
                        columnType = "float";
                    }
                    else if (type == SqlDbType.DateTime)
                    {
                        columnType = "datetime";
                    }
                    else if (type == SqlDbType.Decimal)
                    {
                        columnType = "decimal";
                    }
                    else if (type == SqlDbType.Int)
                    {
                        columnType = "int";
                    }
                    else if (type == SqlDbType.Image)
                    {
                        columnType = "image";
                    }
                    else if (type == SqlDbType.UniqueIdentifier)
                    {
                        columnType = "uniqueidentifier";
                    }
                    else
                    {
                        // This exception is caught by the outer handler below and only logged, so
                        // callers never see a failure from an unsupported type.
                        throw new ApplicationException("Unrecognized type: " + type.ToString());
                    }
                    sqlBuilder.Append(columnName);
                    sqlBuilder.Append(" ");
                    sqlBuilder.Append(columnType);

                    using (SqlCommand command = DataAccessManager.CreateSqlCommand(sqlBuilder.ToString(), context))
                    {
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                // SQL Server reports a duplicate column name as "specified more than once", so
                // adding a column that already exists is silently ignored; every other failure is
                // logged and then swallowed.
                if (ex.Message.IndexOf("specified more than once") < 0)
                {
                    LogManager.Log(ex);
                }
            }
        }

        private class Upgrade2006
        {
            /// <summary>
            /// Timesheet is copied to a temp table, emptied, given an identity ID, and refilled
            /// ordered by PeriodStart then TimesheetNumber, so IDs are assigned in that order. The
            /// {0} in the OriginalUID update is filled with a freshly generated Guid, so in
            /// practice the filter excludes no existing row.
            /// </summary>
            private static readonly string[] UpgradeCommands = new string[]
                {
                    "SELECT * INTO Timesheet_TEMP FROM Timesheet",
                    "DELETE FROM Timesheet",
                    "ALTER TABLE Timesheet ADD ID int NOT NULL IDENTITY (1, 1)",
                    "INSERT INTO Timesheet (Comment, ShiftStart, TotalEquipHours, TotalManHours, PeriodStart, ShiftEnd, TotalCost, ForemanUID, UID, PeriodEnd, TimesheetNumber, UserTag1UID, UserTag2UID, UserTag3UID, UserTag4UID, UserTag5UID, WeatherTagUID, PublishedTime, IsDelta, SaveID, OriginalUID, PreparedByUser, StatusNotes, UserTag6UID, UserTag7UID, UserTag8UID, UserTag9UID, UserTag10UID, UserTag11UID, UserTag12UID, UserTag13UID, UserTag14UID, UserTag15UID, TimesheetStatusUID) SELECT Comment, ShiftStart, TotalEquipHours, TotalManHours, PeriodStart, ShiftEnd, TotalCost, ForemanUID, UID, PeriodEnd, TimesheetNumber, UserTag1UID, UserTag2UID, UserTag3UID, UserTag4UID, UserTag5UID, WeatherTagUID, PublishedTime, IsDelta, SaveID, OriginalUID, PreparedByUser, StatusNotes, UserTag6UID, UserTag7UID, UserTag8UID, UserTag9UID, UserTag10UID, UserTag11UID, UserTag12UID, UserTag13UID, UserTag14UID, UserTag15UID, TimesheetStatusUID FROM Timesheet_TEMP ORDER BY PeriodStart,TimesheetNumber",
                    "DROP TABLE Timesheet_TEMP",
                    "UPDATE Timesheet SET OriginalUID = UID WHERE UID <> '{0}'",
                    "UPDATE Timesheet SET PreparedByUser = ar.Name FROM Timesheet t INNER JOIN ActualResources ar ON t.PreparedByUID = ar.UID",
                    "UPDATE TimesheetExpenseDetails SET TimesheetUID = (SELECT TimesheetUID FROM TimesheetExpenses WHERE UID = TimesheetExpenseDetails.TimesheetExpenseUID)"
                };

            /// <summary>
            /// {0} is the table and {1} the column, and the index is named after the column alone;
            /// for example "Timesheet.ID" yields CREATE NONCLUSTERED INDEX IX_ID ON Timesheet (ID)
            /// ON [PRIMARY].
            /// </summary>
            private static readonly string IndexTemplate = "CREATE NONCLUSTERED INDEX IX_{1} ON {0} ({1}) ON [PRIMARY]";
            /// <summary>
            /// Each entry is "Table.Column" and is split on the single dot in Upgrade.
            /// </summary>
            private static readonly string[] IndexesToCreate = new string[]
                {
                    "TimesheetDetail.TimesheetUID",
                    "TimesheetDetail.TimesheetAddOn1UID",
                    "TimesheetDetail.TimesheetAddOn2UID",
                    "TimesheetDetail.TimesheetAddOn3UID",
                    "TimesheetDetail.ActualResourceUID",
                    "TimesheetDetail.ResourceUID",
                    "TimesheetDetail.PayrollCodeUID",
                    "Timesheet.ForemanUID",
                    "Timesheet.WeatherTagUID",
                    "Timesheet.ID",
                    "Timesheet.PeriodStart",
                    "TimesheetExpenses.TimesheetUID",
                    "TimesheetExpenses.ResourceUID",
                    "TimesheetExpenses.UnitOfMeasureUID",
                    "TimesheetExpenses.AlternateUnitOfMeasureUID",                
                    "TimesheetExpenses.ContactUID",
                    "CostItemProgress.TimesheetUID",
                    "EmployeeTime.TimesheetUID",
                    "TimesheetExpenseDetails.TimesheetUID"
                };

            internal static void Upgrade(Job job, SqlCommand command, ConnectionContext jobContext)
            {
                // IX_SaveID is created later in this same method, so its presence under any table
                // marks the whole upgrade as done. A run that fails before that point will start
                // again from the first command.
                command.CommandText = string.Format("SELECT COUNT(*) FROM SYSINDEXES WHERE NAME='IX_SaveID'");
                if ((int)command.ExecuteScalar() > 0)
                {
                    // we've already done this upgrade.
                    return;
                }

                foreach (string sqlCommand in UpgradeCommands)
                {
                    try
                    {
                        // Commands without a placeholder pass through string.Format unchanged.
                        command.CommandText = string.Format(sqlCommand, Guid.NewGuid());
                        command.ExecuteNonQuery();
                    }
                    catch (SqlException ex)
                    {
                        // Errors mentioning PreparedByUID are ignored so the run can continue past
                        // the PreparedByUser update; any other SqlException is wrapped in an
                        // ApplicationException with an empty message.
                        if (ex.Message.IndexOf("PreparedByUID") < 0)
                        {
                            throw new ApplicationException(string.Empty, ex);
                        }
                    }
                }

                // Create SaveID indices
                foreach (BusinessObjectFactory factory in BusinessObjectManager.Instance.GetAllFactories())
                {
                    // Only factories active for this job get an IX_SaveID index on their table.
                    if (factory.IsActive(job))
                    {
                        command.CommandText = string.Format("CREATE NONCLUSTERED INDEX IX_SaveID ON {0} (SaveID) ON [PRIMARY]", factory.TableName);
                        command.ExecuteNonQuery();
                    }
                }

                // make the primary keys on employee time and timesheet detail non-clustered before they really get big
                MakePrimaryKeyNonClustered(command, "EmployeeTime");
                MakePrimaryKeyNonClustered(command, "TimesheetDetail");

                // create indices on the different tables
                foreach (string indexToCreate in IndexesToCreate)
                {
                    string[] parts = indexToCreate.Split('.');
                    string tableName = parts[0];
                    string colName = parts[1];
                    // Each index is created unconditionally, so an index that already exists makes
                    // the statement fail.
                    command.CommandText = string.Format(IndexTemplate, tableName, colName);
                    command.ExecuteNonQuery();
                }

                // Workers comp was stored as one horizontally. It needs to be stored as one hundred
                // vertically.
                UpgradeWorkersComp(job, command, jobContext);

            }

            private static void MakePrimaryKeyNonClustered(SqlCommand command, string tableName)
            {
                // ExecuteScalar returns only the first constraint name listed for the table, so at
                // most one constraint is dropped before PK_<table> is added as a non-clustered key
                // on UID.
                command.CommandText = string.Format("SELECT CONSTRAINT_NAME FROM INFORMATION_SCHEMA.CONSTRAINT_COLUMN_USAGE WHERE TABLE_NAME={0}", DataAccessManager.PrepForSql(tableName));
                string constraintName = command.ExecuteScalar() as string;
                if (constraintName != null)
                {
                    command.CommandText = string.Format("ALTER TABLE {0} DROP CONSTRAINT {1}", tableName, constraintName);
                    command.ExecuteNonQuery();
                }
                command.CommandText = string.Format("ALTER TABLE {0} ADD CONSTRAINT PK_{0} PRIMARY KEY NONCLUSTERED (UID) ON [PRIMARY]", tableName);
                command.ExecuteNonQuery();
            }

            private static void UpgradeWorkersComp(Job job, SqlCommand command, ConnectionContext context)
            {
                // Each override row holds up to 100 area/rate pairs in columns suffixed @0 through
                // @99, which are turned into one WorkersCompValues row per filled slot.
                DataTable dataTable = DataAccessManager.LoadTable(job.Code, "WorkersCompOverrides", null, context.Connection, context.Transaction);
                string commandText = "INSERT INTO WorkersCompValues(UID, WorkersCompOverrideUID, GeographicAreaUID, Rate) VALUES (@UID, @OverrideUID, @GeographicAreaUID, @Rate)";
                foreach (DataRow row in dataTable.Rows)
                {
                    string uid = Convert.ToString(row["UID"]);
                    for (int i = 0; i < 100; i++)
                    {
                        string geoUID = Convert.ToString(row["_GeographicAreaUID@" + i.ToString()]);
                        // Convert.ToString turns DBNull into an empty string, so empty or blank
                        // slots are skipped; a row with only slots 0 and 3 filled produces two
                        // inserts.
                        if (geoUID != null && geoUID.Trim().Length > 0)
                        {
                            command.CommandText = commandText;
                            // The command is shared, so the parameters from the previous insert
                            // must be cleared before adding new ones.
                            command.Parameters.Clear();
                            command.Parameters.AddWithValue("@UID", Guid.NewGuid().ToString());
                            command.Parameters.AddWithValue("@OverrideUID", uid);
                            command.Parameters.AddWithValue("@GeographicAreaUID", geoUID);
                            command.Parameters.AddWithValue("@Rate", row["_Rate@" + i.ToString()]);
                            // The same SQL text is written to the console for every insert; the
                            // parameter values are not printed.
                            Console.WriteLine(command.CommandText);
                            command.ExecuteNonQuery();
                        }
                    }
                }
                // Clearing again after the loop keeps this method's parameters off the shared
                // command used by later steps.
                command.Parameters.Clear();
            }

        }
    }

}
