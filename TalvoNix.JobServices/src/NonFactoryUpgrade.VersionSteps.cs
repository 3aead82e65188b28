using System;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using TalvoNix.UtilityServices.Configuration;
using TalvoNix.DataAccess;
using TalvoNix.UserInterface;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// Class used to do any non-factory related upgrades necessary between versions
	/// </summary>
	public static partial class NonFactoryUpgrade
	{

		/// <summary>
		/// Performs the non-factory upgrades needed to bring a job from its original version up to the current one
		/// </summary>
		/// <param name="job">Job that is currently being downloaded</param>
		/// <param name="originalVersion">String containing what version the job that is currently being downloaded is </param>
		/// <param name="afterFactoryUpgrade">boolean flag specifiying if we are downloading a job after the factory upgrade has already ran </param>
		/// <param name="connection">SqlConnection to use when upgrading job </param>
		/// <param name="transaction">SqlTransactionWrapper used when downloading the job to the desired server (should be null if we are not using the wrapper, like in the JobChecker or ServerCheck)</param>
		public static void Upgrade(Job job, string originalVersion, bool afterFactoryUpgrade, SqlConnection connection, TransactionWrapper transaction)
		{


			// Three contexts are opened on the same connection and transaction arguments, one per
			// database, each with its own command that starts with empty text; every step supplies
			// its own SQL, and all six objects are disposed when the method returns or throws.
			using (ConnectionContext bmContext = DataAccessManager.GetConnectionContext (DatabaseServer.BidMasterDatabaseName, connection, transaction))
			using (ConnectionContext jobContext = DataAccessManager.GetConnectionContext (job.Code, connection, transaction))
			using (ConnectionContext libContext = DataAccessManager.GetConnectionContext (DatabaseServer.LibraryDatabaseName, connection, transaction))
			using (SqlCommand bmCommand = DataAccessManager.CreateSqlCommand ("", bmContext))
			using (SqlCommand jobCommand = DataAccessManager.CreateSqlCommand ("", jobContext))
			using (SqlCommand libCommand = DataAccessManager.CreateSqlCommand ("", libContext))
			{
				//Set the current info to this job or library
				mCurrentConnection = jobContext.Connection;
				// These shared fields are set before any step runs, so helpers of this class that
				// read them during the upgrade see the job context, not the BidMaster or library
				// one.
				mCurrentTransaction = jobContext.Transaction;

				// Everything inside this block belongs to the phase before the factory upgrade;
				// the caller passes afterFactoryUpgrade false for it, and the steps after the
				// block test the flag themselves.
				if (afterFactoryUpgrade == false) {
					#region Job States (BidMaster) and Document Output (Bid)

					// The two branches inside differ by role, but the final drop of local cost
					// categories and the OldResources table applies to every non-BidMaster job
					// older than 2004.1, whatever the cost category count.
					if ( BidBuildVersion.IsVersionOlder(originalVersion, "2004.1") ) {
						if( job.IsBidMaster ) {
							// CustomColors is one of the tables this branch creates, so finding it
							// marks the branch as already done and keeps the CREATE TABLE
							// statements from failing on a second run.
							if (!DataAccessManager.IsTablePresent (DatabaseServer.BidMasterDatabaseName, "CustomColors", bmContext.Connection, bmContext.Transaction)) {
								LogManager.Log (Level.Information, "Upgrading GridLayouts to use new Filter column");

								// Update GridLayout Filter column to hold row filter
								UpgradeColumn (job.Code, "GridLayouts", "Filter", SqlDbType.Image, true, 0, jobContext.Connection, jobContext.Transaction);

								// Create new tables
								ExecuteNonQuery (bmCommand, "CREATE TABLE " + bmContext.TablePrefix + "TagCaptions (TagField nvarchar(50) NOT NULL,TagNumber int NOT NULL,Caption nvarchar(50) NOT NULL)");
								ExecuteNonQuery (bmCommand, "CREATE TABLE " + bmContext.TablePrefix + "ProtectedFields (FieldIdentifier nvarchar(2000) NOT NULL)");

								// Redo UserPreferences with new setting
								ExecuteNonQuery (bmCommand, "DROP TABLE " + bmContext.TablePrefix + "UserPreferences");
								// Dropping and recreating UserPreferences discards any rows
								// already stored in it; the recreated table has a nullable
								// UserName, a required Name and a nullable Setting.
								ExecuteNonQuery (bmCommand, "CREATE TABLE " + bmContext.TablePrefix + "UserPreferences (UserName nvarchar(100) NULL,Name nvarchar(100) NOT NULL,Setting nvarchar(1000) NULL)");

								// Add new custom filters/colors tables
								ExecuteNonQuery (bmCommand, "CREATE TABLE " + bmContext.TablePrefix + "CustomFilters (Name nvarchar(50) NOT NULL,Filter Image NOT NULL)");
								ExecuteNonQuery (bmCommand, "CREATE TABLE " + bmContext.TablePrefix + "CustomColors (UserName nvarchar(100) NULL,Colors nvarchar(300) NOT NULL)");

								// Add table to hold last dates of timesheet imports
								ExecuteNonQuery (bmCommand, "CREATE TABLE " + bmContext.TablePrefix + "LastTimesheetDownloadTimes (JobCode nvarchar(200) NOT NULL,DownloadTime datetime NOT NULL)");
							}
						} else if( CostCategoryManager.CostCategories.Count == 0 ) {
							// This branch is taken only for a non-BidMaster job while
							// CostCategoryManager has no categories loaded; a missing
							// PBSDescriptions table in BidMaster means the PBS items have not been
							// copied there yet.
							if( !DataAccessManager.IsTablePresent( DatabaseServer.BidMasterDatabaseName, "PBSDescriptions", bmContext.Connection, bmContext.Transaction ) ) {
								LogManager.Log( Level.Information, "Upgrading PBSDescriptions, moving into BidMaster" );

								// Copy data into table in BidMaster
								jobCommand.CommandText = "SELECT UID,ParentUID,SortOrder,-1 AS PredefinedID,Description AS DefaultDescription,Description FROM " + jobContext.TablePrefix + "PBSItems";
								// The SELECT column order has to match PBSDescriptions, because
								// SqlBulkCopy without column mappings maps columns by ordinal.
								// Each copied row gets PredefinedID -1 and starts with
								// DefaultDescription equal to Description.
								using( SqlDataReader reader = jobCommand.ExecuteReader() ) {
									// The bulk copy writes into BidMaster inside the explicit
									// transaction unwrapped from the BidMaster context, so a
									// rollback of that transaction also undoes the copy.
									// bmContext.Transaction is dereferenced here, so this path
									// needs a transaction on the BidMaster context.
									using( SqlBulkCopy bcp = new SqlBulkCopy( bmContext.Connection, SqlBulkCopyOptions.Default, bmContext.Transaction.GetExplicitTransaction() ) ) {
										bcp.DestinationTableName = bmContext.TablePrefix + "PBSDescriptions";
										bcp.WriteToServer( reader );
									}
								}
								// The renames run on the copied BidMaster rows: a row whose
								// default was 'Profit' becomes 'Target Profit' in both columns,
								// 'Cost' becomes 'Total Cost', and every other row keeps the
								// copied text.
								ExecuteNonQuery( bmCommand, "UPDATE " + bmContext.TablePrefix + "PBSDescriptions SET DefaultDescription='Target Profit',Description='Target Profit' WHERE DefaultDescription='Profit'" );
								ExecuteNonQuery( bmCommand, "UPDATE " + bmContext.TablePrefix + "PBSDescriptions SET DefaultDescription='Total Cost',Description='Total Cost' WHERE DefaultDescription='Cost'" );
							}

							LogManager.Log( Level.Information, "Upgrading CostCategories, moving into BidMaster" );

							// This runs even when PBSDescriptions already existed, as long as no
							// cost categories are loaded.
							CostCategoryManager.MoveCostCategoriesIntoBidMaster( job );
						}
						// Once the categories live in BidMaster, the job-level copies and the
						// OldResources table are removed from the job database.
						if( !job.IsBidMaster ) {
							//Drop Job Level Cost Categories
							DropLocalCostCats( job, jobContext );
							//Drop Job Level PBS Table
							DropLocalTable( job, jobContext, "OldResources" );
						}
					}

					#endregion

					#region Nexence 2004.2

					// For BidMaster only, this adds the IsLocked bit column to GridLayouts and
					// then seeds the ManHourFactors tag captions.
					if( job.IsBidMaster && BidBuildVersion.IsVersionOlder( originalVersion, "2004.2" ) ) {
						// Add IsLocked column to GridLayouts
						UpgradeColumn(job.Code, "GridLayouts", "IsLocked", SqlDbType.Bit, true, 1, jobContext.Connection, jobContext.Transaction);

						// ExecuteScalar yields null when the query returns no row, so the captions
						// are seeded only if no ManHourFactors row exists at all; a partial set is
						// left as it is.
						object result = ExecuteScalar(bmCommand, "SELECT * FROM " + bmContext.TablePrefix + "TagCaptions WHERE TagField='ManHourFactors'");
						if (result == null)
						{
							// Create new tag captions for all the Man Hour Factors
							for( int i=1 ; i < 11 ; i++ ) {
								// The loop runs for i = 1 through 10, so ten rows are inserted,
								// from TagNumber 1 with caption 'Factor 1' up to TagNumber 10 with
								// 'Factor 10'.
								ExecuteNonQuery(bmCommand, string.Format("INSERT INTO {0}TagCaptions (TagField,TagNumber,Caption) VALUES ('ManHourFactors',{1},'Factor {2}')",bmContext.TablePrefix,i,i) );
							}
						}
					}

					#endregion

					#region Crossover 2004.3

					if( job.IsBidMaster )
					{
						// For BidMaster only, this widens two GridLayouts stream columns and seeds
						// ColumnCaptions from the optional tag columns and the man-hour factor
						// captions.
						if( BidBuildVersion.IsVersionOlder( originalVersion, "2004.3" ))
						{
							// Updates to GridLayout tables
							// making values qualty columns large enough to store large default layout data
							UpgradeColumn(job.Code, "GridLayouts", "DetailLayoutStream1", SqlDbType.Image, true, 16, jobContext.Connection, jobContext.Transaction);
							UpgradeColumn(job.Code, "GridLayouts", "PageSettingsStream", SqlDbType.Image, true, 16, jobContext.Connection, jobContext.Transaction);

							// Create new Column captions for all the Column Names
							object result = ExecuteScalar(bmCommand, "SELECT * FROM " + bmContext.TablePrefix + "ColumnCaptions");
							// Seeding happens only when ColumnCaptions has no rows at all; a
							// caption table that already has rows is left untouched, even if it
							// lacks some of the keys below.
							if (result == null)
							{
								// The inserts go through a second command on the same BidMaster
								// context, while bmCommand carries the lookup queries made inside
								// the loops.
								using( SqlCommand updateCommand = DataAccessManager.CreateSqlCommand( string.Empty, bmContext ) )
								{
									for (int i = 0; i < JobFactory.OptionalTabColumnNames.Length; i++)
									{
										string optionalColumnName = JobFactory.OptionalTabColumnNames[i];
										// Captions are numbered from 1 while the array is indexed
										// from 0, so the first optional column gets 'Tag 1' and
										// the third gets 'Tag 3'.
										string optionalColumnNumber = "Tag " + (i + 1);
										// The caption key is built by ColumnCaptionManager from
										// the job factory's table name and the optional column
										// name, so it matches the keys that manager reads back.
										string customColumnCaptionKey = ColumnCaptionManager.GetCustomColumnCaptionKey(JobFactory.GetFactory().TableName, optionalColumnName);

										// An insert is skipped when a caption already exists for
										// that key, which also prevents a duplicate if
										// OptionalTabColumnNames repeats a name.
										if (ExecuteScalar(bmCommand, "SELECT Caption FROM " + bmContext.TablePrefix + "ColumnCaptions WHERE ColumnKey = '" + customColumnCaptionKey + "'") == null)
											ExecuteNonQuery(updateCommand, "INSERT INTO " + bmContext.TablePrefix + "ColumnCaptions (ColumnKey, Caption, CanBeDeleted) VALUES ('" + customColumnCaptionKey + "', '" + optionalColumnNumber + "', 0)");
									}
									// Ten man-hour factor captions follow, with keys built from
									// the CostItems table and ManHourFactor1 through
									// ManHourFactor10.
									for (int i = 1; i < 11; i++)
									{
										string optionalColumnName = "ManHourFactor" + i;
										string customColumnCaptionKey = ColumnCaptionManager.GetCustomColumnCaptionKey("CostItems", optionalColumnName);

										// The caption is taken from the TagCaptions row seeded in
										// the 2004.2 step, or from an edited version of it, so a
										// renamed factor keeps its name. With no row, factor 4
										// falls back to 'Factor 4'. The caption passes through
										// PrepForSql before it is placed in the SQL text.
										string factorCaption = (string)ExecuteScalar(bmCommand, string.Format("SELECT Caption FROM {0}TagCaptions WHERE TagField='ManHourFactors' AND TagNumber={1}", bmContext.TablePrefix, i));
										if (factorCaption == null)
											factorCaption = "Factor " + i;

										ExecuteNonQuery(updateCommand, "INSERT INTO " + bmContext.TablePrefix + "ColumnCaptions (ColumnKey, Caption, CanBeDeleted) VALUES ('" + customColumnCaptionKey + "', " + DataAccessManager.PrepForSql(factorCaption) + ", 0)");
									}
									// Cached captions are cleared so that later reads in this
									// process see the inserted rows instead of a stale cache.
									ColumnCaptionManager.ClearCachedCaptions();
								}
							}
						}
					}

					#endregion

					#region FX 2005.1

					if( job.IsBidMaster )
					{
						// For BidMaster only, saved grid layouts keyed on the TimesheetDetail
						// table and its grid control are pointed at EmployeeTime and
						// gridEmployeeTime; both the table and control conditions must match.
						if( BidBuildVersion.IsVersionOlder( originalVersion, "2005.1" ) )
						{
							// For 2005.1, renaming "TimesheetDetail" view and layout to use the real table name
							ExecuteNonQuery( bmCommand, "UPDATE " + bmContext.TablePrefix + "GridLayouts SET TableName='EmployeeTime',ControlName='gridEmployeeTime' WHERE TableName='TimesheetDetail' AND ControlName='gridTimesheetDetails'" );
						}
					}
					// For a library job older than 2005.2, the grid control rename runs through
					// bmCommand, so it changes the BidMaster GridLayouts table rather than a table
					// in the library job.
					if( job.IsLibraryJob )
					{
						if( BidBuildVersion.IsVersionOlder( originalVersion, "2005.2" ) )
						{
							// For 2005.2, renaming form "gridControlExFuelCost" to "gridFuelCosts"
							ExecuteNonQuery( bmCommand, "UPDATE " + bmContext.TablePrefix + "GridLayouts SET ControlName='gridFuelCosts' WHERE ControlName='gridControlExFuelCost'" );
						}
					}

					#endregion

					#region Input Controls and Fields (BidMaster)

					if( job.IsBidMaster )
					{
						// For BidMaster only, field protection entries for the job properties form
						// move from ProtectedFields into InputControls rows, grouped by business
						// object UID.
						if( BidBuildVersion.IsVersionOlder( originalVersion, "2005.2" ) )
						{
							// For 2005.2, transferring Field Protection from ProtectedFields to InputControls
							ArrayList fieldIdentifiers = InputController.NonBusinessObjectFieldProtection.GetProtectedFields();
							// Only identifiers starting with this prefix are converted, and the
							// delete at the end removes the same prefixed set; other identifiers
							// stay in ProtectedFields.
							string compare = "JobPropertiesForm";
							Hashtable protectedFields = new Hashtable();
							foreach( string id in fieldIdentifiers )
							{
								if( id.StartsWith( compare ) )
								{
									// Identifiers have the form prefix + GUID + suffix. The GUID
									// is read as the 36 characters (the length of Guid.Empty in
									// its default text form) that follow the 17-character prefix.
									// For "JobPropertiesForm" + guid + "X" the GUID spans
									// positions 17 to 52 and the suffix starts at 53. Malformed
									// text there makes new Guid throw, which stops the upgrade.
									string providerID = id.Substring( compare.Length, Guid.Empty.ToString().Length );
									Guid uid = new Guid(providerID);
									ArrayList columns = (ArrayList)protectedFields[uid];
									// The Hashtable returns null for a UID not seen yet, so each
									// business object gets one column list, created the first time
									// it appears.
									if( columns == null )
									{
										columns = new ArrayList();
										protectedFields.Add( uid, columns );
									}
									// The permission key drops the GUID and keeps prefix plus
									// suffix, for example "JobPropertiesForm" + "X", and
									// FieldProtectionMap turns it into a column name. A key with
									// no mapping adds nothing, so that protection is not carried
									// into InputControls, although the delete below still removes
									// it from ProtectedFields.
									string permKey = compare + id.Substring( compare.Length + providerID.Length );
									string columnName = (string)FieldProtectionMap[permKey];
									if( columnName != null )
										columns.Add( columnName );
								}
							}

							// Save new protected fields to database
							foreach( DictionaryEntry dist in protectedFields )
							{
								Guid businessObjectUID = (Guid)dist.Key;
								ArrayList columnNames = (ArrayList)dist.Value;
								// Each mapped column becomes one InputControls row with a fresh
								// UID, the job factory's table name and the owning business object
								// UID; an object whose list stayed empty produces no rows.
								if( columnNames.Count > 0 )
								{
									foreach( string columnName in columnNames )
									{
										string commandText = "INSERT INTO "+bmContext.TablePrefix+"InputControls (UID, FactoryTableName, BusinessObjectUID, ColumnName) " +
											string.Format( "VALUES ('{0}', '{1}', '{2}', '{3}')", Guid.NewGuid(), JobFactory.GetFactory().TableName, businessObjectUID, columnName );
										ExecuteNonQuery(bmCommand, commandText);
									}
								}
							}

							// Remove old information
							ExecuteNonQuery( bmCommand, "DELETE FROM " + bmContext.TablePrefix + "ProtectedFields WHERE FieldIdentifier LIKE '" + compare + "%'" );
						}
					}

					#endregion

					#region Timesheet Numbers and Ref Numbers and Transactions Changes (Library)

					// The 2006.1 work is delegated to Upgrade2006 on the job command and context,
					// and it runs before the 2006.1.2 conversion below that rebuilds the
					// TimesheetNumber column.
					if( !job.IsBidMaster )
					{
						// Checking for FX version first since it comes before the others and does not require HD version.  Might not work for any other versions
						if( BidBuildVersion.IsVersionOlder( originalVersion, "2006.1" ) )
						{
							// For 2006.1, generated unique TimesheetNumbers and ReferenceNumbers and added transactions for EmployeeTimes

                            JobServices.NonFactoryUpgrade.Upgrade2006.Upgrade(job, jobCommand, jobContext);
						}
					}
					if( !job.IsBidMaster )
					{
						if( BidBuildVersion.IsVersionOlder( originalVersion, "2006.1.2" ) )
						{
							// The four statements are applied in order for each table, with {0} as
							// the table and {1} as TimesheetNumber: rename the column to
							// TempColumn, add TimesheetNumber back as float(53), copy the values
							// across, then drop TempColumn. Three tables times four statements
							// gives twelve statements. In the last format {1} lands only inside a
							// SQL comment, so every format takes the same two arguments.
							string[] commandFormats = new string[] { "sp_rename '{0}.{1}', 'TempColumn', 'COLUMN'",
																	 "ALTER TABLE {0} ADD {1} float(53) NULL",
																	 "UPDATE {0} SET {1} = TempColumn",
																	 "ALTER TABLE {0} DROP COLUMN TempColumn /*{1}*/"};
							string[] tableNames = new string[] {"Timesheet", "ProgressItemDetails", "ProgressItemDetailExpenses" };
							// Each table finishes all four statements before the next one starts,
							// so the fixed TempColumn name is free again when the next table's
							// column is renamed.
							for( int i=0; i < tableNames.Length; i++ )
							{
								string table = tableNames[i];
								foreach( string format in commandFormats )
								{
									ExecuteNonQuery( jobCommand, string.Format( format, table, "TimesheetNumber" ) );
								}
							}

							// The index is created only when the SysIndexes lookup for
							// IX_ReferenceNumber comes back empty according to IsNullValue, so a
							// rerun does not try to create it a second time.
							if( DataAccessManager.IsNullValue(ExecuteScalar( jobCommand, "SELECT ID FROM SysIndexes WHERE NAME='IX_ReferenceNumber'" ) ) )
							{
								ExecuteNonQuery( jobCommand, "CREATE NONCLUSTERED INDEX IX_ReferenceNumber ON Timesheet (ReferenceNumber) ON [PRIMARY]" );
							}
						}
					}

					#endregion

					#region Max TN For Library

					if( job.IsLibraryJob )
					{
						if( BidBuildVersion.IsVersionOlder( originalVersion, "2006.2" ) )
						{
							// For 2006.2, Added support for saving last download dates for imports from Timesheets
							// To make sure that all previously exported time are exported again.
							ExecuteNonQuery( jobCommand, @"update
								EmployeeTime
							set
								LastExportDate = ps.LastExportDate
							from
								EmployeeTime et
									inner join (
										select
											cast(FieldName as uniqueidentifier) as TimeUID,
											cast(FieldValue as datetime) as LastExportDate
										from
											ProposalSettings
										where
											OwnerCode = 'EmployeeTimeExport' and coalesce(FieldValue, '') <> '' and coalesce(FieldName, '') <> ''
										) ps on et.UID = ps.TimeUID");
						}
					}

					#endregion

					#region ReportSettings  FX 2007.1

					if( job.IsBidMaster )
					{
						if( BidBuildVersion.IsVersionOlder( originalVersion, "2007.1" ) )
						{
							// ReportSettings is created only if it is absent, so a table that
							// already exists keeps its rows.
							if( !( DataAccessManager.IsTablePresent( DatabaseServer.BidMasterDatabaseName, "ReportSettings", bmContext.Connection, bmContext.Transaction ) ))
							{
								ExecuteNonQuery( bmCommand, "CREATE TABLE " + bmContext.TablePrefix + "ReportSettings ([UserName] [nvarchar] (100) NULL, [Component] [nvarchar] (100) NOT NULL, [SettingsName] [nvarchar] (100) NOT NULL, [Settings] [image] NULL)");
							}
						}
					}

					#endregion

					#region 2007.1 Library Updates

					if( job.IsLibraryJob )
					{
						if( BidBuildVersion.IsVersionOlder( originalVersion, "2007.1" ) )
						{
							// For 2007.1, Added AccountCode to CostItemProgress
							// First set the CI progress AccountCode column to the CI's AccountCode
							ExecuteNonQuery(jobCommand, @"update
								CostItemProgress
							set
								AccountCode = (select top 1 AccountCode from PublishedCostItems pci where pci.PublishedJobCode = CostItemProgress.JobCode and pci.PhaseCode = CostItemProgress.PhaseCode)");

							// For 2007.1, Added TimesheetUID to TimesheetExpenseDetails
							ExecuteNonQuery(jobCommand, @"update
								TimesheetExpenseDetails
							set
								TimesheetUID = te.TimesheetUID
							from
								TimesheetExpenseDetails ted inner join TimesheetExpenses te on ted.TimesheetExpenseUID = te.UID");
						}
					}

					#endregion

					#region 2008.1 Library and ReportSettings CashFlow

					if (job.IsBidMaster)
					{
						if (BidBuildVersion.IsVersionOlder(originalVersion, "2008.1"))
						{
							// update the ReportSettings to reflect what the component is now being called
							if (DataAccessManager.IsTablePresent(DatabaseServer.BidMasterDatabaseName, "ReportSettings", bmContext.Connection, bmContext.Transaction))
								ExecuteNonQuery(bmCommand, "UPDATE " + bmContext.TablePrefix + "ReportSettings SET Component='Cash Flow' WHERE Component='CashFlowOptions'");

							// UserPreferencesBinary is created only when missing; it has the same
							// shape as UserPreferences except that Setting is an image column.
							if (!DataAccessManager.IsTablePresent(DatabaseServer.BidMasterDatabaseName, "UserPreferencesBinary", bmContext.Connection, bmContext.Transaction))
								ExecuteNonQuery(bmCommand, "CREATE TABLE " + bmContext.TablePrefix + "UserPreferencesBinary (UserName nvarchar(100) NULL,Name nvarchar(100) NOT NULL,Setting image NULL)");

							// This removes the stored response for that code from UserResponses
							// through jobCommand, for every user, since the DELETE has no user
							// filter.
							ExecuteNonQuery(jobCommand, "DELETE FROM UserResponses WHERE Code=" + DataAccessManager.PrepForSql("NeverDisplayBubbleHelpForExcelWorkbookOpened"));
						}
					}

					if( !job.IsBidMaster )
					{
						if( BidBuildVersion.IsVersionOlder( originalVersion, "2008.1" ) )
						{
							// remove any EMP records with a parent to another EMP that has been deleted
							// this can clean up millions of resource emps in some libraries.
							// this needs to be a surrogate fix until a permanent fix is identified
							ExecuteNonQuery( jobCommand, "DELETE FROM ResourceEmployments WHERE ParentUID IS NOT NULL AND ParentUID NOT IN (Select UID FROM ResourceEmployments)" );
							// This runs after the ResourceEmployments delete, so it removes the
							// costs of the EMP rows just deleted as well as any costs that already
							// pointed to a missing EMP.
							ExecuteNonQuery( jobCommand, "DELETE FROM EmploymentCosts WHERE ResourceEmploymentUID NOT IN (Select UID FROM ResourceEmployments)" );
						}
					}

					// For quick calculation of Max TN from SQL
					// This was resulting in long connection setup time so it was moved here
					if( job.IsLibraryJob && !( DataAccessManager.IsTablePresent( DatabaseServer.LibraryDatabaseName, "MaxTimesheetNumber", libContext.Connection, libContext.Transaction ) ))
					{
						// The maximum TimesheetNumber, read through GetSafeDbDouble, is floored
						// because the column is float after the 2006.1.2 conversion; for example,
						// 1204.7 becomes 1204.
						double maxNumber = Math.Floor( DataAccessManager.GetSafeDbDouble( ExecuteScalar( jobCommand, "SELECT MAX(TimesheetNumber) FROM Timesheet" ) ) );
						jobCommand.Parameters.AddWithValue( "@MaxNumber", maxNumber );
						// SELECT … INTO creates MaxTimesheetNumber as a one-row, one-column table
						// holding the parameter value; once it exists, the presence check above
						// keeps this block from running again.
						ExecuteNonQuery(jobCommand, "SELECT @MaxNumber AS MaxNumber INTO MaxTimesheetNumber");
						// The parameter is cleared so that later statements reusing jobCommand do
						// not send it along.
						jobCommand.Parameters.Clear();
					}

					#endregion

					#region 2008.1.1 Updates to correct evil Code data where it is Upper/Lower mixed (MSSQL2005 does NOT do a correct job)

					// For library jobs older than 2008.1.1, the job codes held in the library's
					// published tables are rewritten from the BidMaster Jobs table, and then
					// duplicate and orphan published rows are removed.
					if( job.IsLibraryJob && BidBuildVersion.IsVersionOlder( originalVersion, "2008.1.1" ) )
					{
						//We must get rows one at a time as the validation can fail when a few jobs are renumbered at a time
						bmCommand.CommandText = "SELECT UID, Code FROM "+bmContext.TablePrefix+"Jobs";
						// The reader is fully drained into a list and closed before the updates
						// start, so no update runs while it is open.
						List<object[]> jobRows = new List<object[]>();
						using( SqlDataReader reader = bmCommand.ExecuteReader() )
						{
							while( reader.Read() )
								jobRows.Add( new object[] { reader.GetSqlGuid(0), reader.GetString(1) } );
						}
						{
							jobCommand.CommandText = "UPDATE PublishedJobs SET Code=@code WHERE JobUID=@uid";
							// The two parameters are created once and reused for every job; only
							// their values and the command text change inside the loop.
							jobCommand.Parameters.Add("@uid", SqlDbType.UniqueIdentifier);
							jobCommand.Parameters.Add("@code", SqlDbType.NVarChar, 200);

							foreach( object[] row in jobRows )
							{

								// For each BidMaster job, the same @uid and @code values drive
								// three updates, so PublishedJobs, PublishedCostItems and
								// CostItemProgress all carry the code exactly as BidMaster stores
								// it, including its letter case.
								jobCommand.Parameters["@uid"].Value = row[0];
								jobCommand.Parameters["@code"].Value = row[1];

								jobCommand.CommandText = "UPDATE PublishedJobs SET Code=@code WHERE JobUID=@uid";
								jobCommand.ExecuteNonQuery();
								jobCommand.CommandText = "UPDATE PublishedCostItems SET PublishedJobCode=@code WHERE PublishedJobUID=@uid";
								jobCommand.ExecuteNonQuery();
								jobCommand.CommandText = "UPDATE CostItemProgress SET JobCode=@code WHERE JobUID=@uid";
								jobCommand.ExecuteNonQuery();
							}

							// Clearing the parameters keeps them from being sent with the later
							// statements that reuse jobCommand.
							jobCommand.Parameters.Clear();
						}

						// Duplciates of published jobs or costitmes are dups
						ExecuteNonQuery(jobCommand, "DELETE FROM PublishedJobs WHERE UID IN ( SELECT UID FROM PublishedJobs PJ INNER JOIN (SELECT JobUID, MAX(SaveID) MaxSaveID FROM PublishedJobs GROUP BY JobUID) PJX ON PJ.JobUID = PJX.JobUID WHERE PJ.SaveID < PJX.MaxSaveID)");
						// PublishedCostItems follows the same rule grouped by PublishedJobUID, so
						// only rows at the highest SaveID within each published job survive.
						ExecuteNonQuery(jobCommand, "DELETE FROM PublishedCostItems WHERE UID IN ( SELECT UID FROM PublishedCostItems PCI INNER JOIN (SELECT PublishedJobUID, MAX(SaveID) MaxSaveID FROM PublishedCostItems GROUP BY PublishedJobUID) PCIX ON PCI.PublishedJobUID = PCIX.PublishedJobUID WHERE PCI.SaveID < PCIX.MaxSaveID)");

						// Also do a deletion check against unseen items not doable with SQL from bidbuild
						ExecuteNonQuery(jobCommand, "DELETE FROM PublishedJobs WHERE UID NOT IN (SELECT CONVERT(uniqueidentifier,FirstUID) KeepUID FROM (SELECT JobUID,MIN(CONVERT(nvarchar(50),UID)) FirstUID FROM PublishedJobs GROUP BY JobUID) TempPJ)");
						// For cost items the grouping is per PublishedJobUID and ItemUID, so one
						// row per item remains within each published job.
						ExecuteNonQuery(jobCommand, "DELETE FROM PublishedCostItems WHERE UID NOT IN (SELECT CONVERT(uniqueidentifier,FirstUID) KeepUID FROM (SELECT PublishedJobUID,ItemUID,MIN(CONVERT(nvarchar(50),UID)) FirstUID FROM PublishedCostItems GROUP BY PublishedJobUID,ItemUID) TempPCI)");

						// Also remove anything not pointing to at least parent
						// cost items also need this
						ExecuteNonQuery(jobCommand, @"DELETE FROM PublishedCostItems WHERE PublishedJobUID NOT IN (SELECT JobUID FROM PublishedJobs)");
					}

					#endregion

					#region ResourceEmp updates convert any non-H time backs to NULL's ActualPayHours

					if( !job.IsBidMaster )
					{
						if( BidBuildVersion.IsVersionOlder( originalVersion, "2008.2" ) )
						{
							// Does the resourceEmployments ActualPayHours & ActualWorkHours does not equal the timesheet exported hours per worlds unit of measure

							// The details of the query are Check is that we set the ActPayHrs and ActWorkHrs to 0 on the EMPs for any resource in the bidmaster
							// with a CodAsStr NOT IN ('H','9','7','6','5','4','D','E','F') and a CodCountType equals 'T' and a Daily Rate Driver.
							ExecuteNonQuery( jobCommand, @"UPDATE ResourceEmployments SET ActualWorkHours = 0, ActualPayHours = 0 FROM ResourceEmployments emp INNER JOIN Resources as r ON emp.ResourceUID = r.UID INNER JOIN UnitsOfMeasure as um ON r.UnitOfMeasureUID = um.UID INNER JOIN CostDrivers as cd ON emp.CostDriverUID = cd.UID WHERE LOWER(um.[Name]) <> 'hour' AND cd.[Description] <> 'CI Duration' " );

						}
					}

					#endregion

					#region 2009.0 Generated Cost Items and Timesheet Not Exporting

					// In this step BidMaster jobs get their PBS hierarchy and sort order
					// rearranged, and every other job instead loses its database views whose names
					// start with VIEW.
					if( BidBuildVersion.IsVersionOlder( originalVersion, "2009.0" ) )
					{
						if( job.IsBidMaster )
						{
							// remove duplicate and unwanted views
							bmCommand.CommandText = "SELECT PredefinedID FROM " + bmContext.TablePrefix + "PBSDescriptions WHERE DefaultDescription = 'Unassigned Cost'";
							// ExecuteScalar returns null when no row has the 'Unassigned Cost'
							// default, and in that case the whole rearrangement is skipped.
							object instantiateUnassignedViews = bmCommand.ExecuteScalar();
							if( instantiateUnassignedViews != null )
							{
								string[] Colnames = new string[] { "Unassigned Direct Cost (Work Plan)", "Assigned Direct Cost (Work Plan)" };
								for( int i = 0; i < Colnames.Length; i++ )
								{
									string colname = Colnames[i];
									// Both work-plan rows are moved under the row whose default is
									// 'Direct Cost (Work Plan)'. This must run before the ordering
									// loop below renames that default to 'Direct Cost'; otherwise
									// the subquery would return no row and ParentUID would be set
									// to NULL.
									ExecuteNonQuery( bmCommand, "UPDATE " + bmContext.TablePrefix + "PBSDescriptions SET ParentUID = (SELECT UID FROM " + bmContext.TablePrefix + "PBSDescriptions WHERE DefaultDescription = 'Direct Cost (Work Plan)') WHERE DefaultDescription = '" + colname + "'" );
								}

								ExecuteNonQuery( bmCommand, "UPDATE " + bmContext.TablePrefix + "PBSDescriptions SET ParentUID = (SELECT UID FROM " + bmContext.TablePrefix + "PBSDescriptions where DefaultDescription = 'Business Overhead') WHERE DefaultDescription = 'Unassigned Business Overhead'" );

								// sort is pre-incremented for each entry, so the first entry gets
								// SortOrder 1 and the 23rd and last gets 23.
								int sort = 0;
								// set order of the PBS to more closely be what de really want.
								string[] customOrder = new string[] { "Target Price", "Target Profit", "Indirect Cost Markup", "Direct Cost Markup", "Total Cost", "Indirect Cost", "Business Overhead", "Escalation", "Indirect Cost Escalation", "Direct Cost Escalation", "Prime Bond", "Price % Add-On", "Job Financing", "Indirect Cost Add-On", "Unassigned Business Overhead", "Job Overhead", "General Expense", "Job Management & Equipment", "Direct Cost Add-On", "Unassigned Job Overhead|Unassigned Cost", "Direct Cost|Direct Cost (Work Plan)", "Unassigned Direct Cost (Work Plan)", "Assigned Direct Cost (Work Plan)" };
								for( int i = 0; i < customOrder.Length; i++ )
								{
									string pbsDesc = customOrder[i];

									// An entry 'A|B' means rows whose default is B take A as their
									// new default, for example 'Unassigned Job Overhead|Unassigned
									// Cost'; plain entries only receive a sort order. Every WHERE
									// clause matches on the default description, so an entry that
									// matches no row changes nothing.
									string[] nameParts = pbsDesc.Split( '|' );
									if( nameParts.Length > 1 )
									{ // special case where desc is different from default, and both need changing
										string description = nameParts[0];
										string defaultDescription = nameParts[1];
										// The description is changed first, and only where it
										// still equals the old default, so a description the user
										// customised survives. It must run before the next
										// statement, which changes the default text this WHERE
										// clause looks for.
										ExecuteNonQuery( bmCommand, "UPDATE " + bmContext.TablePrefix + "PBSDescriptions SET Description = '" + description + "' WHERE DefaultDescription = '" + defaultDescription + "' AND Description = DefaultDescription" );

										// The sort order and default text are then set together:
										// 'Unassigned Job Overhead|Unassigned Cost' is entry 20,
										// so rows with default 'Unassigned Cost' get SortOrder 20
										// and default 'Unassigned Job Overhead'.
										ExecuteNonQuery( bmCommand, string.Format( "UPDATE {0}PBSDescriptions SET SortOrder = {1}, DefaultDescription = '{2}' WHERE DefaultDescription = '{3}'", bmContext.TablePrefix, ++sort, description, defaultDescription ) );
									}
									else if( nameParts.Length > 0 )
									{
										string defaultDescription = nameParts[0];
										ExecuteNonQuery( bmCommand, string.Format( "UPDATE {0}PBSDescriptions SET SortOrder = {1} WHERE DefaultDescription = '{2}'", bmContext.TablePrefix, ++sort, defaultDescription ) );
									}
								}
							}
						}
						else
						{
							// Delete views from the Library DB
							// Get the list of views
							ArrayList viewNamesList = new ArrayList();
							// View names are collected first and dropped only after the reader is
							// closed, so no DROP runs while the reader is open.
							jobCommand.CommandText = "SELECT TABLE_NAME FROM INFORMATION_SCHEMA.VIEWS WHERE TABLE_NAME LIKE 'VIEW%'";
							using( SqlDataReader reader = jobCommand.ExecuteReader() )
							{
								while( reader.Read() )
								{
									viewNamesList.Add( reader.GetString( 0 ) );
								}
							}

							// Drop the views
							foreach (string name in viewNamesList)
							{
								// Each name is bracketed so that a name with spaces or other
								// special characters still forms a valid DROP VIEW.
								ExecuteNonQuery(jobCommand, string.Format("DROP VIEW [{0}]", name));
							}
						}
					}

					#endregion

					#region 2009.1 update default viewOrder to be sunday

					if( BidBuildVersion.IsVersionOlder( originalVersion, "2009.1" ) && job.IsBidMaster )
					{
						// When the presence check finds no ApplicationSettings table, it is
						// created with a clustered primary key on Name.
						if( !DataAccessManager.IsTablePresent( DatabaseServer.BidMasterDatabaseName, "ApplicationSettings", CurrentConnection, CurrentTransaction ) )
						{
							ExecuteNonQuery( bmCommand,
								"CREATE TABLE " + bmContext.TablePrefix + "ApplicationSettings (" +
								"[Name] [nvarchar] (50) NOT NULL, " +
								"[Category] [nvarchar] (50) NULL, " +
								"[Setting] [nvarchar] (2000) NULL, " +
								"[SettingBinary] [image] NULL, " +
								"[LastChangedBy] [nvarchar](100), " +
								"[LastChanged] [datetime], " +
								"CONSTRAINT [PK_ApplicationSettings] PRIMARY KEY CLUSTERED ([Name] ASC) ON [PRIMARY])" );
						}
						// The existing week-start row is deleted and then reinserted, so after
						// this step the setting is Sunday whatever it was before; without the
						// delete, the primary key on Name would reject a second row.
						ExecuteNonQuery( bmCommand, "DELETE FROM " + bmContext.TablePrefix + "ApplicationSettings WHERE Name='TimesheetsWeekStartDay'" );
						bmCommand.Parameters.Clear();
						// The parameters are cleared first so that values left on bmCommand by an
						// earlier step are not sent; the stored setting is the enum name text,
						// 'Sunday'.
						bmCommand.Parameters.AddWithValue( "@Setting", Enum.GetName( typeof( DayOfWeek ), DayOfWeek.Sunday ) );
						// LastChangedBy is the user name of the current business request when
						// there is one; otherwise it is the display name of the current directory
						// user.
						bmCommand.Parameters.AddWithValue( "@LastChangedBy", BusinessObjectFactory.CurrentBusinessRequest != null
							? BusinessObjectFactory.CurrentBusinessRequest.UserName
							: ActiveDirectoryServices.DirectoryEntryInfo.CurrentUserNameForDisplay );
						bmCommand.Parameters.AddWithValue( "@LastChanged", BusinessObjectFactory.GetUTCTime() );
						ExecuteNonQuery( bmCommand,
							"INSERT INTO " + bmContext.TablePrefix + "ApplicationSettings (Name, Category, Setting, LastChangedBy, LastChanged) " +
							"VALUES ('TimesheetsWeekStartDay', 'Timesheets', @Setting, @LastChangedBy, @LastChanged)" );
						// Cleared afterwards so that later steps on bmCommand start without these
						// parameters.
						bmCommand.Parameters.Clear();
					}

					#endregion

					#region 11 Upgrade - SQL Server 2016

					// For BidMaster only, this step ensures CurrencySymbols exists and is filled,
					// adds a Base Currency setting if it is missing, and widens several name and
					// caption columns.
					if (BidBuildVersion.IsVersionOlder(originalVersion, "10.0") && job.IsBidMaster)
					{
						if (DataAccessManager.IsTablePresent(DatabaseServer.BidMasterDatabaseName, "CurrencySymbols", bmContext.Connection, bmContext.Transaction) == false)
							ExecuteNonQuery(bmCommand, "CREATE TABLE " + bmContext.TablePrefix + "CurrencySymbols (Code nvarchar(3) NOT NULL,Symbol nvarchar(10) NOT NULL,Description nvarchar(200))");
						CurrencyUtils.PopulateDataTable(bmContext.Connection, bmContext.Transaction);

						//Update the bidmaster ApplicationSettings entry for Base Currency to proper reflect US dollar.
						string name = DataAccessManager.PrepForSql("Base Currency");
						string category = DataAccessManager.PrepForSql("Currency");

						// The Base Currency row is inserted only when no row with that name and
						// category exists, so an existing base currency choice is not overwritten.
						if (ExecuteScalar(bmCommand, "SELECT * FROM " + bmContext.TablePrefix + "ApplicationSettings WHERE Name=" + name + " AND Category = " + category) == null)
						{
							bmCommand.Parameters.Clear();
							bmCommand.Parameters.Add(new SqlParameter("@Name", SqlDbType.NVarChar, 50)).Value = "Base Currency";
							bmCommand.Parameters.Add(new SqlParameter("@Category", SqlDbType.NVarChar, 50)).Value = "Currency";
							bmCommand.Parameters.Add(new SqlParameter("@Setting", SqlDbType.NVarChar, 2000)).Value = CurrencyUtils.USDollar.Name;
							// The setting stores the US dollar both as its Name text and, in
							// SettingBinary, as the bytes returned by its Serialize method.
							bmCommand.Parameters.Add(new SqlParameter("@SettingBinary", SqlDbType.Image, 0)).Value = CurrencyUtils.USDollar.Serialize();
							bmCommand.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.NVarChar, 100)).Value = BusinessObjectFactory.CurrentBusinessRequest != null
								? BusinessObjectFactory.CurrentBusinessRequest.UserName
								: ActiveDirectoryServices.DirectoryEntryInfo.CurrentUserNameForDisplay;
							bmCommand.Parameters.Add(new SqlParameter("@LastChanged", SqlDbType.DateTime, 8)).Value = BusinessObjectFactory.GetUTCTime();

							ExecuteNonQuery(bmCommand,
							"INSERT INTO " + bmContext.TablePrefix + "ApplicationSettings (Name, Category, Setting, SettingBinary, LastChangedBy, LastChanged) " +
							"VALUES (@Name, @Category, @Setting, @SettingBinary, @LastChangedBy, @LastChanged)");
							bmCommand.Parameters.Clear();
						}

						// altering length problems once and for all
						ExecuteNonQuery( bmCommand, "ALTER TABLE " + bmContext.TablePrefix + ".CostCategoriesAndDeterminants ALTER COLUMN Name nvarchar(255)" );
						ExecuteNonQuery( bmCommand, "ALTER TABLE " + bmContext.TablePrefix + ".CostCategoriesAndDeterminants ALTER COLUMN Caption nvarchar(255)" );
						ExecuteNonQuery( bmCommand, "ALTER TABLE " + bmContext.TablePrefix + ".PBSDescriptions ALTER COLUMN DefaultDescription nvarchar(255)" );
						ExecuteNonQuery( bmCommand, "ALTER TABLE " + bmContext.TablePrefix + ".PBSDescriptions ALTER COLUMN Description nvarchar(255)" );
						ExecuteNonQuery( bmCommand, "ALTER TABLE " + bmContext.TablePrefix + ".TagCaptions ALTER COLUMN TagField nvarchar(255)" );
						ExecuteNonQuery( bmCommand, "ALTER TABLE " + bmContext.TablePrefix + ".TagCaptions ALTER COLUMN Caption nvarchar(255)" );
						ExecuteNonQuery( bmCommand, "ALTER TABLE " + bmContext.TablePrefix + ".Jobs ALTER COLUMN Description nvarchar(300)" );
					}

					#endregion

					#region 11.1 more currency updates

					// This step runs only if CurrencySymbols exists, and it corrects the
					// description of three currency codes with one parameterised UPDATE reused for
					// each code.
					if( BidBuildVersion.IsVersionOlder( originalVersion, "10.1" ) && job.IsBidMaster &&
						DataAccessManager.IsTablePresent( DatabaseServer.BidMasterDatabaseName, "CurrencySymbols", bmContext.Connection, bmContext.Transaction ) )
					{
						bmCommand.Parameters.Clear();
						bmCommand.Parameters.Add( new SqlParameter( "@Code", SqlDbType.NVarChar, 3 ) );
						bmCommand.Parameters.Add( new SqlParameter( "@Description", SqlDbType.NVarChar, 200 ) );
						bmCommand.CommandText = "UPDATE " + bmContext.TablePrefix + "CurrencySymbols SET Description=@Description WHERE Code=@Code";
						// Each inner array is {code, description}: index 0 feeds @Code (parameter
						// 0) and index 1 feeds @Description (parameter 1), so the order in which
						// the parameters were added above must match.
						string[][] currencyUpdates = {
							new string[] { "AFN", "Afghanistan, Afghanis" },
							new string[] { "XCD", "East Caribbean, Dollars" },
							new string[] { "IMP", "Isle of Man, Pounds" }
						};

						for( int i = 0; i < currencyUpdates.Length; i++ )
						{
							string[] currencyUpdate = currencyUpdates[i];
							bmCommand.Parameters[0].Value = currencyUpdate[0];
							bmCommand.Parameters[1].Value = currencyUpdate[1];
							// A code that is not present in CurrencySymbols updates no rows and
							// raises nothing.
							ExecuteNonQuery(bmCommand);
						}
						bmCommand.Parameters.Clear();
					}

					#endregion

					#region 11 Views Update


					if( BidBuildVersion.IsVersionOlder( originalVersion, "11.0" ) && job.IsBidMaster )
					{
						// Each pair maps an old view suffix to a new table number, so ('0.1', 8)
						// turns layouts whose ViewName and TableName are 'DependentSourceItems0.1'
						// into 'DependentSourceItems_8'. Only rows whose ControlName is
						// gridSourceItems and whose view and table names both match are changed.
						var viewToTableNumbers = new Tuple<string, int>[]{
							Tuple.Create("0",1),
							Tuple.Create("0.1",8),
							Tuple.Create("0.1.1",9),
							Tuple.Create("0.1.2",10),
							Tuple.Create("0.2",12),
							Tuple.Create("0.3",11),
							Tuple.Create("0.4",13),
							Tuple.Create("0.5",5),
							Tuple.Create("0.6",4),
							Tuple.Create("0.7",3),
							Tuple.Create("0.10",2) };

						// update saved layouts.
						for( int i = 0; i < viewToTableNumbers.Length; i++ )
						{
							var data = viewToTableNumbers[i];
							// The format takes the new number for {1} and {2} and the old suffix
							// for {3} and {4}, so the view name and table name move together.
							string command = string.Format( @"UPDATE {0}GridLayouts SET ViewName = 'DependentSourceItems_{1}', TableName='DependentSourceItems_{2}' WHERE ViewName = 'DependentSourceItems{3}' AND TableName='DependentSourceItems{4}' AND ControlName='gridSourceItems'", bmContext.TablePrefix, data.Item2, data.Item2, data.Item1, data.Item1 );
							ExecuteNonQuery( bmCommand, command );
						}
					}

					//Version 11 Major Version
					if( BidBuildVersion.IsVersionOlder( originalVersion, "11.0.2" ) && job.IsBidMaster )
					{
						if( !( DataAccessManager.IsTablePresent( DatabaseServer.BidMasterDatabaseName, "SavedJobHistory", bmContext.Connection, bmContext.Transaction ) ) )
						{
							ExecuteNonQuery( bmCommand, "CREATE TABLE " + bmContext.TablePrefix + "SavedJobHistory (JobUID uniqueidentifier NOT NULL, JobCode nvarchar(200) NOT NULL, SaveID int NULL, SavedTime datetime NULL)" );
						}
					}

					if( BidBuildVersion.IsVersionOlder( originalVersion, "11.0.8" ) && job.IsBidMaster )
					{
						if( !( DataAccessManager.IsTablePresent( DatabaseServer.BidMasterDatabaseName, "ClientConfigurations", bmContext.Connection, bmContext.Transaction ) ) )
						{
							ExecuteNonQuery( bmCommand, "CREATE TABLE " + bmContext.TablePrefix + "[ClientConfigurations]("
								+ "[UserName] [nvarchar](50) NOT NULL, "
								+ "[Value] [nvarchar](max) NULL, "
								+ "CONSTRAINT [PK_ClientConfigurations] PRIMARY KEY CLUSTERED ([UserName] ASC)"
								+ ") ON [PRIMARY]" );
						}
					}
					//keep these all separate so the SQL statements are valid.
					if( BidBuildVersion.IsVersionOlder( originalVersion, "12.0.0.37" ) && job.IsBidMaster )
					{
						// The order is fixed: the primary key has to be dropped before UserName
						// can be altered, because SQL Server refuses to alter a column that
						// belongs to a key, and the key is added back afterwards.
						ExecuteNonQuery( bmCommand, "ALTER TABLE " + bmContext.TablePrefix + "ClientConfigurations DROP CONSTRAINT PK_ClientConfigurations" );
					}
					if( BidBuildVersion.IsVersionOlder( originalVersion, "12.0.0.37" ) && job.IsBidMaster )
					{
						// UserName is widened from 50 to the 100 characters used by
						// UserPreferences.
						ExecuteNonQuery( bmCommand, "ALTER TABLE " + bmContext.TablePrefix + "ClientConfigurations ALTER COLUMN UserName nvarchar(100) NOT NULL" );
					}
					if( BidBuildVersion.IsVersionOlder( originalVersion, "12.0.0.37" ) && job.IsBidMaster )
					{
						// The same clustered key is added back; duplicate UserName values at this
						// point would make it fail.
						ExecuteNonQuery( bmCommand, "ALTER TABLE " + bmContext.TablePrefix + "ClientConfigurations ADD  CONSTRAINT [PK_ClientConfigurations] PRIMARY KEY CLUSTERED ([UserName] ASC) ON [PRIMARY]" );
					}


					// The default captions for the control budget custom title columns are written
					// with CanBeDeleted 0; a row is updated when it exists and inserted when the
					// update touches no row.
					if( BidBuildVersion.IsVersionOlder( originalVersion, "12.0.0.40" ) && job.IsBidMaster )
					{
						bmCommand.Parameters.Clear();
						bmCommand.CommandText = "UPDATE " + bmContext.TablePrefix + "ColumnCaptions SET Caption=@Caption, CanBeDeleted=0 WHERE ColumnKey=@ColumnKey";
						bmCommand.Parameters.Add( new SqlParameter( "@Caption", SqlDbType.NVarChar, 100 ) );
						bmCommand.Parameters.Add( new SqlParameter( "@ColumnKey", SqlDbType.NVarChar, 100 ) );

						string[] relatedCustomTitles = CustomTitlesManager.ControlBudgetCustomTitleColumnNames;
						for( int i = 0; i < relatedCustomTitles.Length; i++ )
						{
							string colName = relatedCustomTitles[i];
							string captionKey = CustomTitlesManager.GetControlBudgetCaptionKey( colName );
							string capDefault = CustomTitlesManager.GetDefaultControlBudgetCaption( colName );
							bmCommand.Parameters[0].Value = capDefault;
							bmCommand.Parameters[1].Value = captionKey;
							// ExecuteNonQuery returns the number of affected rows, so zero means
							// there is no caption row for the key; an INSERT with the same
							// parameters then runs, and the UPDATE text is put back for the next
							// column.
							if( bmCommand.ExecuteNonQuery() < 1 )
							{
								bmCommand.CommandText = "INSERT INTO " + bmContext.TablePrefix + "ColumnCaptions (ColumnKey, Caption, CanBeDeleted) VALUES (@ColumnKey, @Caption, 0)";
								bmCommand.ExecuteNonQuery();
								// Putting the text back is required, because otherwise the next
								// iteration would run the INSERT first and could duplicate an
								// existing key.
								bmCommand.CommandText = "UPDATE " + bmContext.TablePrefix + "ColumnCaptions SET Caption=@Caption, CanBeDeleted=0 WHERE ColumnKey=@ColumnKey";
							}
						}
						bmCommand.Parameters.Clear();
					}

					if( BidBuildVersion.IsVersionOlder( originalVersion, "12.0.0.40" ) && job.IsBidMaster )
					{
						// The caption cache is cleared after the caption writes above, and then
						// ApplicationSettings is widened using the same drop, alter and re-add
						// order for its Name key.
						ColumnCaptionManager.ClearCachedCaptions();
						ExecuteNonQuery( bmCommand, "ALTER TABLE " + bmContext.TablePrefix + "ApplicationSettings DROP CONSTRAINT PK_ApplicationSettings" );
						ExecuteNonQuery( bmCommand, "ALTER TABLE " + bmContext.TablePrefix + "ApplicationSettings ALTER COLUMN Name nvarchar(200) NOT NULL" );
						ExecuteNonQuery( bmCommand, "ALTER TABLE " + bmContext.TablePrefix + "ApplicationSettings ALTER COLUMN Category nvarchar(100) NULL" );
						ExecuteNonQuery( bmCommand, "ALTER TABLE " + bmContext.TablePrefix + "ApplicationSettings ALTER COLUMN Setting nvarchar(MAX) NULL" );
						ExecuteNonQuery( bmCommand, "ALTER TABLE " + bmContext.TablePrefix + "ApplicationSettings ADD  CONSTRAINT [PK_ApplicationSettings] PRIMARY KEY CLUSTERED ([Name] ASC) ON [PRIMARY]" );
					}



					if( BidBuildVersion.IsVersionOlder( originalVersion, "12.0.0.41" ) && job.IsBidMaster )
					{
						// UserPreferences.Setting becomes nvarchar(MAX); then the UserResponses
						// key is dropped, UserName is widened, and the key is rebuilt on UserName
						// and Code, in that order.
						ExecuteNonQuery( bmCommand, "ALTER TABLE " + bmContext.TablePrefix + "UserPreferences ALTER COLUMN Setting nvarchar(MAX) NULL" );
					}
					if( BidBuildVersion.IsVersionOlder( originalVersion, "12.0.0.41" ) && job.IsBidMaster )
					{
						ExecuteNonQuery( bmCommand, "ALTER TABLE " + bmContext.TablePrefix + "UserResponses DROP CONSTRAINT PK_UserResponses" );
					}
					if( BidBuildVersion.IsVersionOlder( originalVersion, "12.0.0.41" ) && job.IsBidMaster )
					{
						ExecuteNonQuery( bmCommand, "ALTER TABLE " + bmContext.TablePrefix + "UserResponses ALTER COLUMN UserName nvarchar(100) NOT NULL" );
					}
					if( BidBuildVersion.IsVersionOlder( originalVersion, "12.0.0.41" ) && job.IsBidMaster )
					{
						ExecuteNonQuery( bmCommand, "ALTER TABLE " + bmContext.TablePrefix + "UserResponses ADD  CONSTRAINT [PK_UserResponses] PRIMARY KEY CLUSTERED ([UserName] ASC, [Code] ASC) ON [PRIMARY]" );
					}

					// converting all snapshot timestamps to be in UTC instead of local time
					if( BidBuildVersion.IsVersionOlder( originalVersion, "12.0.0.42" ) && job.IsBidMaster )
					{
						// DateDiff(s, getdate(), getutcdate()) is the server's UTC offset in
						// seconds at the moment the upgrade runs, and that one value is added to
						// every row: on a server at UTC-5 it is +18000, so 09:00 local becomes
						// 14:00.
						ExecuteNonQuery( bmCommand, "UPDATE " + bmContext.TablePrefix + "SavedJobHistory SET SavedTime = DateAdd(s,DateDiff(s, getdate(),getutcdate()), SavedTime)" );
					}

					#endregion

					#region 12.1 Save Tree View Layouts


					// TreeLayouts is created for any BidMaster that lacks it, with no version
					// gate, so this check runs on every pass before the factory upgrade.
					if( job.IsBidMaster && !DataAccessManager.IsTablePresent( DatabaseServer.BidMasterDatabaseName, "TreeLayouts", bmContext.Connection, bmContext.Transaction ) )
					{
						ExecuteNonQuery( bmCommand, "CREATE TABLE " + bmContext.TablePrefix + "TreeLayouts (UserName nvarchar(50) NOT NULL,ControlName nvarchar(50) NOT NULL,LayoutStream image NOT NULL)" );
					}

					#endregion

					#region 12.1.1 Increase UserName lengths to 100 char

					// UserName in GridLayouts, TreeLayouts and RecentJobs is widened to 100
					// characters.
					if( BidBuildVersion.IsVersionOlder( originalVersion, "12.1.0.4" ) && job.IsBidMaster )
					{
						ExecuteNonQuery( bmCommand, "ALTER TABLE " + bmContext.TablePrefix + "GridLayouts ALTER COLUMN [UserName] nvarchar(100)" );
						ExecuteNonQuery( bmCommand, "ALTER TABLE " + bmContext.TablePrefix + "TreeLayouts ALTER COLUMN [UserName] nvarchar(100)" );
						ExecuteNonQuery( bmCommand, "ALTER TABLE " + bmContext.TablePrefix + "RecentJobs ALTER COLUMN [UserName] nvarchar(100)" );
					}

					#endregion

					#region 2011.0.0.5 Fix for QSE for Lib Jobs already created

					// For non-BidMaster jobs, QuantityLessWaste is filled from Quantity wherever
					// it is missing and Quantity is set; rows where both are NULL are left alone.
					if( BidBuildVersion.IsVersionOlder( originalVersion, "13.0" ) && !job.IsBidMaster )
					{
						ExecuteNonQuery( jobCommand, "UPDATE ResourceEmployments SET QuantityLessWaste=Quantity WHERE Quantity IS NOT NULL AND QuantityLessWaste IS NULL" );
					}

					#endregion

					#region 13.0.0.12 Backup GridLayout IsReport

					if( BidBuildVersion.IsVersionOlder( originalVersion, "13.0.0.12" ) && job.IsBidMaster )
					{
						// This adds the IsReport bit column to GridLayouts through UpgradeColumn
						// on the job context.
						UpgradeColumn( job.Code, "GridLayouts", "IsReport", SqlDbType.Bit, true, 1, jobContext.Connection, jobContext.Transaction );
					}

					#endregion

					#region 13.0.0.13 Delete EMP cost records where there is no Resource EMP record pointing to it

					// special SQL cleanup for those databases having the issue with this

					if( !job.IsBidMaster && BidBuildVersion.IsVersionOlder( originalVersion, "13.0.0.13" ) )
					{
						// The same EmploymentCosts orphan cleanup as in the 2008.1 step runs again
						// for jobs older than 13.0.0.13.
						ExecuteNonQuery( jobCommand, "DELETE FROM EmploymentCosts WHERE ResourceEmploymentUID NOT IN (Select UID FROM ResourceEmployments)" );
					}

					#endregion

					#region 13.1.0.3 Add Job Snapshots in bidmaster

					// JobSnapshots is created only when absent; later steps add
					// IsUsingSnapshotAccessRestrictions and AppVersion to it.
					if( job.IsBidMaster && BidBuildVersion.IsVersionOlder( originalVersion, "13.1.0.3" ) && !DataAccessManager.IsTablePresent( DatabaseServer.BidMasterDatabaseName, "JobSnapshots", bmContext.Connection, bmContext.Transaction ) )
					{
						LogManager.Log( Level.Information, "Upgrading BidMaster to allow funtionality for Job Snapshots" );
						ExecuteNonQuery(bmCommand, "CREATE TABLE " + bmContext.TablePrefix + "JobSnapshots (UID uniqueidentifier NOT NULL PRIMARY KEY,ID nvarchar(200) NOT NULL,Comment nvarchar(300) NULL,JobCode nvarchar(200) NOT NULL,CreateDate DATETIME NOT NULL)");
					}

					#endregion

					#region 13.1.0.5 Fix a null value that can occur for resource EMPs

					if( BidBuildVersion.IsVersionOlder( originalVersion, "13.1.0.5" ) && !job.IsBidMaster )
					{
						// A missing ProductivityFactor on a resource EMP becomes 1.
						ExecuteNonQuery( jobCommand, "UPDATE ResourceEmployments SET ProductivityFactor=1 WHERE ProductivityFactor IS NULL" );
					}
					#endregion

					#region 13.2.0.3 Cleanup

					if( BidBuildVersion.IsVersionOlder( originalVersion, "13.2.0.3" ) && !job.IsBidMaster )
					{

						// Benchmarks and data point assignments are removed when the cost item or
						// account they point to no longer exists.
						ExecuteNonQuery( jobCommand, @"DELETE FROM CostItemBenchmarks WHERE BenchmarkedObjectUID NOT IN (SELECT UID FROM CostItems)" );
						ExecuteNonQuery( jobCommand, @"DELETE FROM CostItemDataPointAssignments WHERE BenchmarkedObjectUID NOT IN (SELECT UID FROM CostItems)" );
						ExecuteNonQuery( jobCommand, @"DELETE FROM AccountBenchmarks WHERE BenchmarkedObjectUID NOT IN (SELECT UID FROM Accounts)" );
						ExecuteNonQuery( jobCommand, @"DELETE FROM AccountDataPointAssignments WHERE BenchmarkedObjectUID NOT IN (SELECT UID FROM Accounts)" );

					}

					#endregion

					#region 13.3.0.0 Cleanup

					if( BidBuildVersion.IsVersionOlder( originalVersion, "13.3.0.0" ) && !job.IsBidMaster )
					{

						// Budget items whose owner is missing are deleted. A pay item budget row
						// is kept only if at least one of PayItemUID and PayItemCandidateUID is
						// set and each one that is set points to an existing row.
						ExecuteNonQuery( jobCommand, @"DELETE FROM AccountBudgetItems WHERE AccountUID IS NULL OR AccountUID NOT IN (SELECT UID FROM Accounts)" );
						ExecuteNonQuery( jobCommand, @"DELETE FROM CostItemBudgetItems WHERE CostItemUID IS NULL OR CostItemUID NOT IN (SELECT UID FROM CostItems)" );
						ExecuteNonQuery( jobCommand, @"DELETE FROM PayItemBudgetItems WHERE (PayItemUID IS NULL And PayItemCandidateUID IS NULL) OR (PayItemUID IS NOT NULL AND PayItemUID NOT IN (SELECT UID FROM PayItems)) OR (PayItemCandidateUID IS NOT NULL AND PayItemCandidateUID NOT IN (SELECT UID FROM PayItemCandidates)) " );

					}

					#endregion

					#region 15.0.0.1 ApplicationSetting length increased for persisting variation colors

					if( job.IsBidMaster && BidBuildVersion.IsVersionOlder( originalVersion, "15.0.0.1" ) )
					{
						ExecuteNonQuery( bmCommand, "ALTER TABLE " + bmContext.TablePrefix + "CustomColors ALTER COLUMN Colors nvarchar(500) NOT NULL" );
					}

					#endregion

					#region 15.0.0.4 Fix problem with Quantity and QuantityLessWaste values being out of sync resulting from save sub bug on connection version incremented to 4

					if( !job.IsBidMaster && BidBuildVersion.IsVersionOlder( originalVersion, "15.0.0.4" ))
					{
							// EMP based on resource that does not have a SUB should have waste percent = 0 and QLW = Quantity
						string cmdText = @"UPDATE RE SET RE.QuantityLessWaste=RE.Quantity,RE.WastePercent=0 FROM ResourceEmployments RE INNER JOIN Resources R on RE.ResourceUID=R.UID INNER JOIN CostItems CI on RE.CostItemUID=CI.UID WHERE (R.ResourceType=1 OR R.ResourceType=2 OR R.ResourceType=7) AND CI.CostItemType=1 AND (RE.QuantityLessWaste<>RE.Quantity OR RE.WastePercent<>0) ";
						ExecuteNonQuery( jobCommand, cmdText );
					}

					#endregion

					#region 15.0.12 Job Snapshot Clean up

					if( job.IsBidMaster && BidBuildVersion.IsVersionOlder( originalVersion, "15.0.0.12" ) )
					{
						// This call targets the BidMaster database name and context directly to
						// add IsUsingSnapshotAccessRestrictions to JobSnapshots; JobSnapshotUsers
						// is then created if missing.
						UpgradeColumn( DatabaseServer.BidMasterDatabaseName, "JobSnapshots", "IsUsingSnapshotAccessRestrictions", SqlDbType.Bit, true, 1, bmContext.Connection, bmContext.Transaction );
						if( !( DataAccessManager.IsTablePresent( DatabaseServer.BidMasterDatabaseName, "JobSnapshotUsers", bmContext.Connection, bmContext.Transaction ) ) )
						{
							ExecuteNonQuery( bmCommand, "CREATE TABLE " + bmContext.TablePrefix + "JobSnapshotUsers (UID uniqueidentifier NOT NULL PRIMARY KEY,SnapshotUID uniqueidentifier NOT NULL,Name nvarchar(100) NULL,ObjectGuid uniqueidentifier NULL,ObjectSID nvarchar(100) NULL,ObjectType nvarchar(50) NULL)" );
						}
					}

					#endregion

					#region 16.0.0.1 Update the Feed Url to the new location for the new server
					if( job.IsBidMaster && BidBuildVersion.IsVersionOlder( originalVersion, "16.0.0.1" ) )
					{
						// The stored NewsFeedUrl is replaced only where it still holds the
						// previous address, so a setting that was changed to any other value is
						// kept.
						string prevFeedUrl = "http://old-feed.example/feed";
						string newFeedUrl = "http://www.news-feed.example/feed.xml";
						string updateFeedCommand = "UPDATE " + bmContext.TablePrefix + "ApplicationSettings SET Setting='" + newFeedUrl + "' WHERE Name='NewsFeedUrl' AND Setting='" + prevFeedUrl + "'";
						ExecuteNonQuery( bmCommand, updateFeedCommand );
					}

					#endregion

					#region 16.0.0.25 Remove any DefaultSellerSettings entries that point to inactive contacts

					if( !job.IsBidMaster && BidBuildVersion.IsVersionOlder( originalVersion, "16.0.0.25" ) )
					{
						// Default seller settings that point to contacts marked inactive are
						// deleted.
						ExecuteNonQuery( jobCommand, "DELETE FROM DefaultSellerSettings WHERE ContactUID IN (SELECT UID FROM Contacts WHERE IsActive=0)" );
					}

					#endregion

					#region 16.0.0.26 Fix upgrade error on CustomFilters missing TableName

					if( job.IsBidMaster && BidBuildVersion.IsVersionOlder( originalVersion, "16.0.0.26" ) )
					{
						// This adds a TableName column with size 50 to CustomFilters through
						// UpgradeColumn on the job context.
						UpgradeColumn( job.Code, "CustomFilters", "TableName", SqlDbType.NVarChar, true, 50, jobContext.Connection, jobContext.Transaction );
					}

					#endregion

					#region 16.0.0.34 Remove inheritance records for deleted Cost Item Assemblies

					if( !job.IsBidMaster && BidBuildVersion.IsVersionOlder( originalVersion, "16.0.0.34" ) )
					{
						// The deletes run parent first: assembly employments that no cost item
						// references are removed, then the inputs and calculations whose
						// employment is gone, including those removed by the first statement.
						ExecuteNonQuery( jobCommand, "DELETE FROM CostItemAssemblyEmployments WHERE NOT EXISTS (SELECT * FROM CostItems WHERE CostItemAssemblyEmploymentUID=CostItemAssemblyEmployments.UID)" );
						ExecuteNonQuery( jobCommand, "DELETE FROM CostItemAssemblyEmploymentInputs WHERE NOT EXISTS (SELECT * FROM CostItemAssemblyEmployments WHERE CostItemAssemblyEmploymentUID=CostItemAssemblyEmployments.UID)" );
						ExecuteNonQuery( jobCommand, "DELETE FROM CostItemAssemblyEmploymentCalculations WHERE NOT EXISTS (SELECT * FROM CostItemAssemblyEmployments WHERE CostItemAssemblyEmploymentUID=CostItemAssemblyEmployments.UID)" );
					}

					#endregion

					#region 16.0.0.40 Expand the CustomColors field to hold new variation colors

					if( job.IsBidMaster && BidBuildVersion.IsVersionOlder( originalVersion, "16.0.0.40" ) )
					{
						ExecuteNonQuery( bmCommand, "ALTER TABLE " + bmContext.TablePrefix + "CustomColors ALTER COLUMN Colors nvarchar(2048) NOT NULL" );
					}

					#endregion

					#region 16.0.0.41 UID should never be null in the AddCutLogCost table null causes infinite loop

					if( !job.IsBidMaster && BidBuildVersion.IsVersionOlder( originalVersion, "16.0.0.41" ) )
					{
						// Only costs whose AddCutLogUID is set and points to a missing log are
						// removed; rows with a NULL AddCutLogUID are kept.
						ExecuteNonQuery( jobCommand, "DELETE FROM AddCutLogCosts WHERE AddCutLogUID IS NOT NULL AND AddCutLogUID NOT IN (Select UID FROM AddCutLogs)" );
					}

					#endregion

					#region 17.0.0.0 Coupled Sort to Unique Key for CostItemAssemblyTableColumns

					if( !job.IsBidMaster && BidBuildVersion.IsVersionOlder( originalVersion, "17.0.0.0" ) )
					{
						// IsSort is made equal to IsUniqueKey on every assembly table column.
						ExecuteNonQuery( jobCommand, "UPDATE CostItemAssemblyTableColumns SET IsSort=IsUniqueKey" );
					}

					#endregion

					#region 17.0.0.3 Suspended Cost Items, remove attachments table

					if( !job.IsBidMaster && BidBuildVersion.IsVersionOlder( originalVersion, "17.0.0.3" ) )
					{
						// Cost items with PredefinedID 20 or 21 are unsuspended; the attachments
						// table is dropped only if it is present, so a rerun does not fail.
						ExecuteNonQuery( jobCommand, "UPDATE CostItems SET IsSuspendedByUser=0 WHERE PredefinedID=20 OR PredefinedID=21" );

						if( DataAccessManager.IsTablePresent( job.Code, "CostItemAssemblyAttachments", jobContext.Connection, jobContext.Transaction ) )
						{
							ExecuteNonQuery( jobCommand, "DROP TABLE CostItemAssemblyAttachments" );
						}
					}

					#endregion
					#region 18.0.0.0 ComplexApp Update Transaction and Currency Data
					if( BidBuildVersion.IsVersionOlder( originalVersion, "18.0.0.0" ) )
					{
						if( job.IsBidMaster )
						{
							if( DataAccessManager.IsTablePresent( DatabaseServer.BidMasterDatabaseName, "CurrencySymbols", bmContext.Connection, bmContext.Transaction ) )
							{
								// CurrencySymbols is emptied and rebuilt by PopulateDataTable, so
								// every row afterwards comes from that method rather than from
								// older data.
								ExecuteNonQuery( bmCommand, "DELETE FROM " + bmContext.TablePrefix + "CurrencySymbols" );
								CurrencyUtils.PopulateDataTable( bmContext.Connection, bmContext.Transaction );
							}
						}
						else
						{
							// Fix currency changes
							ExecuteNonQuery( jobCommand, "UPDATE Currencies SET Code='GHS' WHERE Code='GHC'" );
							// Each of the three currency tables gets the same two code
							// replacements, GHC to GHS and TRL to TRY.
							ExecuteNonQuery( jobCommand, "UPDATE Currencies SET Code='TRY' WHERE Code='TRL'" );
							ExecuteNonQuery( jobCommand, "UPDATE PublishedCurrencies SET Code='GHS' WHERE Code='GHC'" );
							ExecuteNonQuery( jobCommand, "UPDATE PublishedCurrencies SET Code='TRY' WHERE Code='TRL'" );
							ExecuteNonQuery( jobCommand, "UPDATE TimesheetItemCurrencies SET Code='GHS' WHERE Code='GHC'" );
							ExecuteNonQuery( jobCommand, "UPDATE TimesheetItemCurrencies SET Code='TRY' WHERE Code='TRL'" );
						}
					}
					if( !job.IsBidMaster && BidBuildVersion.IsVersionOlder( originalVersion, "18.0.0.0" ) )
					{
						RenameTable( job, jobCommand, jobContext, "EstimateFormatDetailAssignments", "WbsDetailAssignments" );
						RenameTable( job, jobCommand, jobContext, "EstimateFormatDetails", "WbsDetails" );
						RenameTable( job, jobCommand, jobContext, "EstimateFormats", "Wbses" );
					}
					if( job.IsLibraryJob && BidBuildVersion.IsVersionOlder( originalVersion, "18.0.0.0" ) )
					{
						// Clear cached data
						ExecuteNonQuery( libCommand, "DELETE FROM " + libContext.TablePrefix + "AddCutLogCosts" );
						ExecuteNonQuery( libCommand, "DELETE FROM " + libContext.TablePrefix + "AddCutLogs" );

						// Change Column Type
						object result = ExecuteScalar( jobCommand, "SELECT COUNT(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'AddCutLogs' AND COLUMN_NAME IN ('OldTargetPrice', 'NewTargetPrice') and DATA_TYPE <> 'float'" );
						if( DataAccessManager.GetSafeDbInt( result ) > 0 )
						{
							ExecuteNonQuery( jobCommand, "ALTER TABLE AddCutLogs ALTER COLUMN OldTargetPrice float" );
							ExecuteNonQuery( jobCommand, "ALTER TABLE AddCutLogs ALTER COLUMN NewTargetPrice float" );
						}
					}
					if( job.IsBidMaster && BidBuildVersion.IsVersionOlder( originalVersion, "18.0.0.0" ) )
					{
						ExecuteNonQuery( bmCommand, "DELETE FROM " + bmContext.TablePrefix + "ColumnCaptions WHERE ColumnKey LIKE 'COLUMNMINORITYTYPES%' AND CanBeDeleted = 1" );
					}
					if( job.IsBidMaster && BidBuildVersion.IsVersionOlder( originalVersion, "18.0.0.0" ) )
					{
						// COL_LENGTH returns NULL when the column does not exist, and the code
						// treats a DBNull result as that case, adding AppVersion only then; the
						// check runs through the job database name and context.
						var result = DataAccessManager.ExecuteScalar( job.Code, "SELECT COL_LENGTH('JobSnapshots', 'AppVersion')", jobContext.Connection, jobContext.Transaction );
						if( Convert.DBNull.Equals( result ) )
						{
							ExecuteNonQuery( bmCommand, "ALTER TABLE " + bmContext.TablePrefix + "JobSnapshots ADD AppVersion NVARCHAR(50)" );
						}
					}
					#endregion
					#region 18.1.0 - bug fix adding access to the Delete key in grids.

					if( job.IsLibraryJob && BidBuildVersion.IsVersionOlder( originalVersion, "18.1.0.1" ))
					{
						// Navigation group assignments and user role assignments that point to
						// deleted roles are removed.
						ExecuteNonQuery( jobCommand, "DELETE FROM NavGroupAssignments WHERE RoleUID NOT IN (SELECT UID FROM Roles)" );
						ExecuteNonQuery( jobCommand, "DELETE FROM UserAccountRoleAssignments WHERE RoleUID NOT IN (SELECT UID FROM Roles)" );
					}

					#endregion


					#region 18.1.0 - CBSACS Dynamic persist total cost name based on Accounting Codes Path

					if( job.IsBidMaster && BidBuildVersion.IsVersionOlder( originalVersion, "18.1.0.0" ) )
					{
						// A caption that only repeats the category name becomes NULL: Name 'Labor'
						// with Caption 'Labor' is cleared, and so is Name 'Undefined Total' with
						// Caption 'Undefined'; any other caption is kept.
						ExecuteNonQuery( bmCommand, "UPDATE " + bmContext.TablePrefix + "[CostCategoriesAndDeterminants] set [Caption] = null where [Caption] = (CASE WHEN [Name] = 'Undefined Total' THEN 'Undefined' ELSE [Name] END)" );
					}

					#endregion

					#region 18.2.0 - ribbonLayouts

					if( job.IsBidMaster && BidBuildVersion.IsVersionOlder( originalVersion, "18.4" ))
					{
						// RibbonLayouts is created only when missing, with a nullable UserName, a
						// required Name and an image Setting.
						if( !DataAccessManager.IsTablePresent( DatabaseServer.BidMasterDatabaseName, "RibbonLayouts", bmContext.Connection, bmContext.Transaction ) )
						{
							ExecuteNonQuery( bmCommand, "CREATE TABLE " + bmContext.TablePrefix + "RibbonLayouts (" +
								"UserName nvarchar(100) NULL, " +
								"Name nvarchar(100) NOT NULL, " +
								"Setting image NULL)" );
						}
					}

					#endregion
					#region add the newer color defaults to custom colors in bidmaster
					// Each user's stored variation colors are moved to the current defaults, but
					// only for a group whose colors all still equal the old defaults listed below.
					if( job.IsBidMaster && TalvoNix.UtilityServices.Configuration.BidBuildVersion.IsVersionOlder( originalVersion, "18.4.0.2" ) &&
					   DataAccessManager.IsTablePresent( DatabaseServer.BidMasterDatabaseName, "CustomColors", bmContext.Connection, bmContext.Transaction ) )
					{
						using( System.Data.DataTable dt = DataAccessManager.LoadTable( DatabaseServer.BidMasterDatabaseName, "CustomColors", null, bmContext.Connection, bmContext.Transaction ) )
						{
							// These previous default colors are used only for comparison with what
							// users have stored.
							System.Drawing.Color oldColorL1 = System.Drawing.Color.FromArgb( 232, 96, 86 );
							System.Drawing.Color oldColorL2 = System.Drawing.Color.FromArgb( 125, 201, 194 );
							System.Drawing.Color oldColorL3 = System.Drawing.Color.FromArgb( 83, 133, 207 );
							System.Drawing.Color oldColorL4 = System.Drawing.Color.FromArgb( 222, 223, 165 );
							System.Drawing.Color oldColorL5 = System.Drawing.Color.FromArgb( 203, 139, 221 );
							System.Drawing.Color oldColorR = System.Drawing.Color.FromArgb( 240, 240, 255 );
							System.Drawing.Color oldColorPR = System.Drawing.Color.FromArgb( 220, 220, 255 );
							System.Drawing.Color oldColorD = System.Drawing.Color.FromArgb( 211, 211, 211 );
							System.Drawing.Color oldColorA = System.Drawing.Color.FromArgb( 179, 102, 255 );
							System.Drawing.Color oldColorCIA = System.Drawing.Color.FromArgb( 199, 223, 244 );
							System.Drawing.Color oldColorN = System.Drawing.Color.FromArgb( 255, 0, 0 );
							System.Drawing.Color oldColorADJ = System.Drawing.Color.FromArgb( 255, 255, 128 );
							System.Drawing.Color oldColorQF = System.Drawing.Color.FromArgb( 255, 128, 64 );
							System.Drawing.Color oldColorAQW = System.Drawing.Color.FromArgb( 255, 0, 0 );
							System.Drawing.Color oldColorOR = System.Drawing.Color.FromArgb( 198, 239, 206 );
							System.Drawing.Color oldColorUR = System.Drawing.Color.FromArgb( 255, 199, 206 );

							//set to new defaults
							foreach( System.Data.DataRow dr in dt.Rows )
							{
								// Rows with no color string or no user name are skipped; for the
								// rest the string is split on '!' and each color is read back by
								// key with Variation.GetColor.
								string valueString = dr["Colors"] as string;
								string user = dr["UserName"]as string;
								if( !string.IsNullOrEmpty( valueString ) && !string.IsNullOrEmpty( user ) )
								{
									System.Text.StringBuilder valueSB = new System.Text.StringBuilder( valueString );
									bool isChanged = false;
									string[] pieces = valueString.Split( new[] { '!' } );

									// style L
									System.Drawing.Color oldColorL1B = Variation.GetColor( "L1", pieces );
									System.Drawing.Color oldColorL2B = Variation.GetColor( "L2", pieces );
									System.Drawing.Color oldColorL3B = Variation.GetColor( "L3", pieces );
									System.Drawing.Color oldColorL4B = Variation.GetColor( "L4", pieces );
									System.Drawing.Color oldColorL5B = Variation.GetColor( "L5", pieces );

									// The five L colors are replaced together only if all five
									// still match the old defaults; if any one differs, the whole
									// L group is left as stored.
									if( oldColorL1B == oldColorL1 && oldColorL2B == oldColorL2 && oldColorL3B == oldColorL3 && oldColorL4B == oldColorL4 && oldColorL5B == oldColorL5 )
									{
										ReplaceColorString( valueSB, "L1", oldColorL1, Variation.DefaultColors.ColorL1 );
										ReplaceColorString( valueSB, "L2", oldColorL2, Variation.DefaultColors.ColorL2 );
										ReplaceColorString( valueSB, "L3", oldColorL3, Variation.DefaultColors.ColorL3 );
										ReplaceColorString( valueSB, "L4", oldColorL4, Variation.DefaultColors.ColorL4 );
										ReplaceColorString( valueSB, "L5", oldColorL5, Variation.DefaultColors.ColorL5 );
										isChanged = true;
									}

									// style R
									System.Drawing.Color oldColorRB = Variation.GetColor( "R", pieces );
									System.Drawing.Color oldColorPRB = Variation.GetColor( "PR", pieces );
									System.Drawing.Color oldColorDB = Variation.GetColor( "D", pieces );
									System.Drawing.Color oldColorAB = Variation.GetColor( "A", pieces );
									System.Drawing.Color oldColorCIAB = Variation.GetColor( "CIA", pieces );
									System.Drawing.Color oldColorNB = Variation.GetColor( "N", pieces );
									System.Drawing.Color oldColorADJB = Variation.GetColor( "ADJ", pieces );
									System.Drawing.Color oldColorQFB = Variation.GetColor( "QF", pieces );
									System.Drawing.Color oldColorAQWB = Variation.GetColor( "AQW", pieces );
									System.Drawing.Color oldColorORB = Variation.GetColor( "OR", pieces );
									System.Drawing.Color oldColorURB = Variation.GetColor( "UR", pieces );

									// The eleven R-group colors follow the same all-or-nothing
									// rule, independently of the L group.
									if( oldColorRB == oldColorR && oldColorPRB == oldColorPR && oldColorDB == oldColorD && oldColorAB == oldColorA && oldColorCIAB == oldColorCIA && oldColorNB == oldColorN && oldColorADJB == oldColorADJ && oldColorQFB == oldColorQF && oldColorAQWB == oldColorAQW && oldColorORB == oldColorOR && oldColorURB == oldColorUR )
									{
										ReplaceColorString( valueSB, "R", oldColorRB, Variation.DefaultColors.ColorR );
										ReplaceColorString( valueSB, "PR", oldColorPRB, Variation.DefaultColors.ColorPR );
										ReplaceColorString( valueSB, "D", oldColorDB, Variation.DefaultColors.ColorD );
										ReplaceColorString( valueSB, "A", oldColorAB, Variation.DefaultColors.ColorA );
										ReplaceColorString( valueSB, "CIA", oldColorCIAB, Variation.DefaultColors.ColorCIA );
										ReplaceColorString( valueSB, "N", oldColorNB, Variation.DefaultColors.ColorN );
										ReplaceColorString( valueSB, "ADJ", oldColorADJB, Variation.DefaultColors.ColorADJ );
										ReplaceColorString( valueSB, "QF", oldColorQFB, Variation.DefaultColors.ColorQF );
										ReplaceColorString( valueSB, "AQW", oldColorAQWB, Variation.DefaultColors.ColorAQW );
										ReplaceColorString( valueSB, "OR", oldColorORB, Variation.DefaultColors.ColorOR );
										ReplaceColorString( valueSB, "UR", oldColorURB, Variation.DefaultColors.ColorUR );
										isChanged = true;
									}

									// A changed row is written back by deleting the user's
									// CustomColors row and inserting the rebuilt string through
									// jobCommand; a user with no change keeps the row as it is.
									if( isChanged )
									{
										ExecuteNonQuery( jobCommand, "DELETE FROM CustomColors WHERE UserName = " + DataAccessManager.PrepForSql( user ) );
										ExecuteNonQuery( jobCommand, string.Format( "INSERT INTO CustomColors (UserName,Colors) VALUES ({0},'{1}')", DataAccessManager.PrepForSql( user ), valueSB ) );
									}
								}
							}
						}
					}

					#endregion
					#region Remove Phantom Quotes
					if( !job.IsBidMaster && BidBuildVersion.IsVersionOlder( originalVersion, "19.1" ) )
					{
						string cmdText = "DELETE FROM QuoteScopeItems WHERE QuoteUID NOT IN (SELECT UID FROM Quotes)";
						ExecuteNonQuery( jobCommand, cmdText );
					}
					#endregion
					#region Show the actual default value in the PBS Customize Description Dialog
					if( job.IsBidMaster && BidBuildVersion.IsVersionOlder( originalVersion, "19.2.0.15" ) )
					{
						string cmdText = "UPDATE " + bmContext.TablePrefix + "[PBSDescriptions] " +
							"set [Description] = null where [Description] = [DefaultDescription] ";
						ExecuteNonQuery( bmCommand, cmdText );
					}

					#endregion
					#region fix poor colors in v19 and earlier from upgrades
					// The stored colors are reworked again, this time color by color, and entries
					// that only restate a default are removed; all statements are built into one
					// batch.
					if( job.IsBidMaster && BidBuildVersion.IsVersionOlder( originalVersion, "19.2.0.21" ) &&
						   DataAccessManager.IsTablePresent( DatabaseServer.BidMasterDatabaseName, "CustomColors", bmContext.Connection, bmContext.Transaction ) )
					{
						using( System.Data.DataTable dt = DataAccessManager.LoadTable( DatabaseServer.BidMasterDatabaseName, "CustomColors", null, bmContext.Connection, bmContext.Transaction ) )
						{
							System.Drawing.Color oldColorL1 = System.Drawing.Color.FromArgb( 232, 96, 86 );
							System.Drawing.Color oldColorL2 = System.Drawing.Color.FromArgb( 125, 201, 194 );
							System.Drawing.Color oldColorL3 = System.Drawing.Color.FromArgb( 83, 133, 207 );
							System.Drawing.Color oldColorL4 = System.Drawing.Color.FromArgb( 222, 223, 165 );
							System.Drawing.Color oldColorL5 = System.Drawing.Color.FromArgb( 203, 139, 221 );
							System.Drawing.Color oldColorR = System.Drawing.Color.FromArgb( 240, 240, 255 );
							System.Drawing.Color oldColorPR = System.Drawing.Color.FromArgb( 220, 220, 255 );
							System.Drawing.Color oldColorD = System.Drawing.Color.FromArgb( 211, 211, 211 );
							System.Drawing.Color oldColorA = System.Drawing.Color.FromArgb( 179, 102, 255 );
							System.Drawing.Color oldColorCIA = System.Drawing.Color.FromArgb( 199, 223, 244 );
							System.Drawing.Color oldColorN = System.Drawing.Color.FromArgb( 255, 0, 0 );
							System.Drawing.Color oldColorADJ = System.Drawing.Color.FromArgb( 255, 255, 128 );
							System.Drawing.Color oldColorQF = System.Drawing.Color.FromArgb( 255, 128, 64 );
							System.Drawing.Color oldColorAQW = System.Drawing.Color.FromArgb( 255, 0, 0 );
							System.Drawing.Color oldColorOR = System.Drawing.Color.FromArgb( 198, 239, 206 );
							System.Drawing.Color oldColorUR = System.Drawing.Color.FromArgb( 255, 199, 206 );

							// soften them a little bit, since lighter colors are better optics on grids.
							System.Drawing.Color newColorLsq = System.Windows.Forms.ControlPaint.LightLight( System.Drawing.Color.Orange );
							System.Drawing.Color newColorDetail = System.Windows.Forms.ControlPaint.LightLight( System.Drawing.Color.Green );
							System.Drawing.Color newColorPlug = System.Windows.Forms.ControlPaint.LightLight( System.Drawing.Color.Red );
							System.Drawing.Color newColorAlsq = System.Windows.Forms.ControlPaint.LightLight( System.Drawing.Color.Blue );
							System.Drawing.Color newColorMbe = System.Windows.Forms.ControlPaint.LightLight( System.Drawing.Color.MediumPurple );
							System.Drawing.Color newColorWbe = System.Windows.Forms.ControlPaint.LightLight( System.Drawing.Color.Pink );
							System.Drawing.Color newColorDbe = System.Windows.Forms.ControlPaint.LightLight( System.Drawing.Color.LightGoldenrodYellow );
							System.Drawing.Color newColorOuter1 = System.Windows.Forms.ControlPaint.LightLight( System.Drawing.Color.LightGray );
							System.Drawing.Color newColorOuter2 = System.Windows.Forms.ControlPaint.LightLight( System.Drawing.Color.DarkGray );
							System.Drawing.Color newColorOuter3 = System.Windows.Forms.ControlPaint.LightLight( System.Drawing.Color.Gray );
							System.Drawing.Color newColorOuter4 = System.Windows.Forms.ControlPaint.LightLight( System.Drawing.Color.DimGray );
							System.Drawing.Color newColorOuter5 = System.Windows.Forms.ControlPaint.LightLight( System.Drawing.Color.LightSlateGray );
							System.Drawing.Color newColorOuter6 = System.Windows.Forms.ControlPaint.LightLight( System.Drawing.Color.SlateGray );
							System.Drawing.Color newColorOuter7 = System.Windows.Forms.ControlPaint.LightLight( System.Drawing.Color.DarkSlateGray );
							//set to new defaults
							System.Text.StringBuilder FullCommandSB = new System.Text.StringBuilder();
							foreach( System.Data.DataRow dr in dt.Rows )
							{
								string valueString = dr["Colors"] as string;
								string user = dr["UserName"] as string;
								if( !string.IsNullOrEmpty( valueString ) && !string.IsNullOrEmpty( user ) )
								{
									System.Text.StringBuilder valueSB = new System.Text.StringBuilder( valueString );
									string[] pieces = valueString.Split( new[] { '!' } );

									// style L
									System.Drawing.Color oldColorL1B = Variation.GetColor( "L1", pieces );
									System.Drawing.Color oldColorL2B = Variation.GetColor( "L2", pieces );
									System.Drawing.Color oldColorL3B = Variation.GetColor( "L3", pieces );
									System.Drawing.Color oldColorL4B = Variation.GetColor( "L4", pieces );
									System.Drawing.Color oldColorL5B = Variation.GetColor( "L5", pieces );

									if( oldColorL1B == oldColorL1 ) { ReplaceColorString( valueSB, "L1", oldColorL1, Variation.DefaultColors.ColorL1 ); }
									if( oldColorL2B == oldColorL2 ) { ReplaceColorString( valueSB, "L2", oldColorL2, Variation.DefaultColors.ColorL2 ); }
									if( oldColorL3B == oldColorL3 ) { ReplaceColorString( valueSB, "L3", oldColorL3, Variation.DefaultColors.ColorL3 ); }
									if( oldColorL4B == oldColorL4 ) { ReplaceColorString( valueSB, "L4", oldColorL4, Variation.DefaultColors.ColorL4 ); }
									if( oldColorL5B == oldColorL5 ) { ReplaceColorString( valueSB, "L5", oldColorL5, Variation.DefaultColors.ColorL5 ); }

									// style R
									System.Drawing.Color oldColorRB = Variation.GetColor( "R", pieces );
									System.Drawing.Color oldColorPRB = Variation.GetColor( "PR", pieces );
									System.Drawing.Color oldColorDB = Variation.GetColor( "D", pieces );
									System.Drawing.Color oldColorAB = Variation.GetColor( "A", pieces );
									System.Drawing.Color oldColorCIAB = Variation.GetColor( "CIA", pieces );
									System.Drawing.Color oldColorNB = Variation.GetColor( "N", pieces );
									System.Drawing.Color oldColorADJB = Variation.GetColor( "ADJ", pieces );
									System.Drawing.Color oldColorQFB = Variation.GetColor( "QF", pieces );
									System.Drawing.Color oldColorAQWB = Variation.GetColor( "AQW", pieces );
									System.Drawing.Color oldColorORB = Variation.GetColor( "OR", pieces );
									System.Drawing.Color oldColorURB = Variation.GetColor( "UR", pieces );

									if( oldColorRB == oldColorR ) { ReplaceColorString( valueSB, "R", oldColorR, Variation.DefaultColors.ColorR ); }
									if( oldColorPRB == oldColorPR ) { ReplaceColorString( valueSB, "PR", oldColorPR, Variation.DefaultColors.ColorPR ); }
									if( oldColorDB == oldColorD ) { ReplaceColorString( valueSB, "D", oldColorD, Variation.DefaultColors.ColorD ); }
									if( oldColorAB == oldColorA ) { ReplaceColorString( valueSB, "A", oldColorA, Variation.DefaultColors.ColorA ); }
									if( oldColorCIAB == oldColorCIA ) { ReplaceColorString( valueSB, "CIA", oldColorCIA, Variation.DefaultColors.ColorCIA ); }
									if( oldColorNB == oldColorN ) { ReplaceColorString( valueSB, "N", oldColorN, Variation.DefaultColors.ColorN ); }
									if( oldColorADJB == oldColorADJ ) { ReplaceColorString( valueSB, "ADJ", oldColorADJ, Variation.DefaultColors.ColorADJ ); }
									if( oldColorQFB == oldColorQF ) { ReplaceColorString( valueSB, "QF", oldColorQF, Variation.DefaultColors.ColorQF ); }
									if( oldColorAQWB == oldColorAQW ) { ReplaceColorString( valueSB, "AQW", oldColorAQW, Variation.DefaultColors.ColorAQW ); }
									if( oldColorORB == oldColorOR ) { ReplaceColorString( valueSB, "OR", oldColorOR, Variation.DefaultColors.ColorOR ); }
									if( oldColorURB == oldColorUR ) { ReplaceColorString( valueSB, "UR", oldColorUR, Variation.DefaultColors.ColorUR ); }

									// A delete and an insert with the partly updated string are
									// queued here; the second pair, queued at the end of this
									// user's block, runs after them, so that later pair decides
									// the final row.
									FullCommandSB.AppendLine( "DELETE FROM CustomColors WHERE UserName = " + DataAccessManager.PrepForSql( user ) );
									FullCommandSB.AppendLine( string.Format( "INSERT INTO CustomColors (UserName,Colors) VALUES ({0},'{1}')",
										DataAccessManager.PrepForSql( user ), valueSB ) );

									// conditionals

									System.Drawing.Color oldColorL1C = Variation.GetColor( "LSQ", pieces );
									// These lookups use pieces, which was split from the original
									// string and not from valueSB, so they see the colors as
									// stored before the replacements above.
									System.Drawing.Color oldColorL2C = Variation.GetColor( "DETAIL", pieces );
									System.Drawing.Color oldColorL3C = Variation.GetColor( "PLUG", pieces );
									System.Drawing.Color oldColorL4C = Variation.GetColor( "ALSQ", pieces );

									// Each LSQ, DETAIL, PLUG or ALSQ entry whose stored color
									// equals the matching lightened color is passed to
									// RemoveColorString together with that color.
									if( oldColorL1C == newColorLsq ) { RemoveColorString( valueSB, "LSQ", newColorLsq ); }
									if( oldColorL2C == newColorDetail ) { RemoveColorString( valueSB, "DETAIL", newColorDetail ); }
									if( oldColorL3C == newColorPlug ) { RemoveColorString( valueSB, "PLUG", newColorPlug ); }
									if( oldColorL4C == newColorAlsq ) { RemoveColorString( valueSB, "ALSQ", newColorAlsq ); }

									// The MBE, WBE, DBE and OBE1 to OBE7 entries are compared the
									// same way against the lightened colors computed above.
									System.Drawing.Color oldColorS = Variation.GetColor( "MBE", pieces );
									System.Drawing.Color oldColorS2 = Variation.GetColor( "WBE", pieces );
									System.Drawing.Color oldColorS3 = Variation.GetColor( "DBE", pieces );
									System.Drawing.Color oldColorS4 = Variation.GetColor( "OBE1", pieces );
									System.Drawing.Color oldColorS5 = Variation.GetColor( "OBE2", pieces );
									System.Drawing.Color oldColorS6 = Variation.GetColor( "OBE3", pieces );
									System.Drawing.Color oldColorS7 = Variation.GetColor( "OBE4", pieces );
									System.Drawing.Color oldColorS8 = Variation.GetColor( "OBE5", pieces );
									System.Drawing.Color oldColorS9 = Variation.GetColor( "OBE6", pieces );
									System.Drawing.Color oldColorS10 = Variation.GetColor( "OBE7", pieces );

									if( oldColorS == newColorMbe ) { RemoveColorString( valueSB, "MBE", newColorMbe ); }
									if( oldColorS2 == newColorWbe ) { RemoveColorString( valueSB, "WBE", newColorWbe ); }
									if( oldColorS3 == newColorDbe ) { RemoveColorString( valueSB, "DBE", newColorDbe ); }
									if( oldColorS4 == newColorOuter1 ) { RemoveColorString( valueSB, "OBE1", newColorOuter1 ); }
									if( oldColorS5 == newColorOuter2 ) { RemoveColorString( valueSB, "OBE2", newColorOuter2 ); }
									if( oldColorS6 == newColorOuter3 ) { RemoveColorString( valueSB, "OBE3", newColorOuter3 ); }
									if( oldColorS7 == newColorOuter4 ) { RemoveColorString( valueSB, "OBE4", newColorOuter4 ); }
									if( oldColorS8 == newColorOuter5 ) { RemoveColorString( valueSB, "OBE5", newColorOuter5 ); }
									if( oldColorS9 == newColorOuter6 ) { RemoveColorString( valueSB, "OBE6", newColorOuter6 ); }
									if( oldColorS10 == newColorOuter7 ) { RemoveColorString( valueSB, "OBE7", newColorOuter7 ); }

									// Every listed key is then passed to RemoveColorString
									// together with its current default from
									// Variation.DefaultColors, including the keys just set to a
									// default above.
									RemoveColorString( valueSB, "PR", Variation.DefaultColors.ColorPR );
									RemoveColorString( valueSB, "R", Variation.DefaultColors.ColorR );
									RemoveColorString( valueSB, "P", Variation.DefaultColors.ColorP );
									RemoveColorString( valueSB, "D", Variation.DefaultColors.ColorD );
									RemoveColorString( valueSB, "A", Variation.DefaultColors.ColorA );
									RemoveColorString( valueSB, "CIA", Variation.DefaultColors.ColorCIA );
									RemoveColorString( valueSB, "N", Variation.DefaultColors.ColorN );
									RemoveColorString( valueSB, "ADJ", Variation.DefaultColors.ColorADJ );
									RemoveColorString( valueSB, "QF", Variation.DefaultColors.ColorQF );
									RemoveColorString( valueSB, "AQW", Variation.DefaultColors.ColorAQW );
									RemoveColorString( valueSB, "OR", Variation.DefaultColors.ColorOR );
									RemoveColorString( valueSB, "UR", Variation.DefaultColors.ColorUR );
									RemoveColorString( valueSB, "L1", Variation.DefaultColors.ColorL1 );
									RemoveColorString( valueSB, "L2", Variation.DefaultColors.ColorL2 );
									RemoveColorString( valueSB, "L3", Variation.DefaultColors.ColorL3 );
									RemoveColorString( valueSB, "L4", Variation.DefaultColors.ColorL4 );
									RemoveColorString( valueSB, "L5", Variation.DefaultColors.ColorL5 );
									RemoveColorString( valueSB, "AL1", Variation.DefaultColors.ColorAL1 );
									RemoveColorString( valueSB, "AL2", Variation.DefaultColors.ColorAL2 );
									RemoveColorString( valueSB, "AL3", Variation.DefaultColors.ColorAL3 );
									RemoveColorString( valueSB, "AL4", Variation.DefaultColors.ColorAL4 );
									RemoveColorString( valueSB, "AL5", Variation.DefaultColors.ColorAL5 );

									// The user's row is deleted again and reinserted only if
									// valueSB is not empty, so a user whose string ends up empty
									// has no CustomColors row afterwards.
									FullCommandSB.AppendLine( "DELETE FROM CustomColors WHERE UserName = " + DataAccessManager.PrepForSql( user ) + ";" );
									if( valueSB.Length > 0 )
									{
										FullCommandSB.AppendLine( string.Format( "INSERT INTO CustomColors (UserName,Colors) VALUES ({0},'{1}');", DataAccessManager.PrepForSql( user ), valueSB ) );
									}
								}
							}

							// Nothing runs when no user row qualified.
							if( FullCommandSB.Length > 0 )
							{
								ExecuteNonQuery( jobCommand, FullCommandSB.ToString() );
							}
						}
					}
					#endregion
					#region  remove Invalid characters from lsi grid layout tree names

					// TreeLayouts.ControlName is widened to 100 characters and kept NOT NULL.
					if( job.IsBidMaster && BidBuildVersion.IsVersionOlder( originalVersion, "19.2.0.25" ) )
					{
						ExecuteNonQuery( bmCommand, "ALTER TABLE " + bmContext.TablePrefix + "TreeLayouts ALTER COLUMN ControlName NVARCHAR(100) NOT NULL" );
					}
					#endregion
					#region Remove Phantom AddCutLogs
					if( !job.IsBidMaster && BidBuildVersion.IsVersionOlder( originalVersion, "19.2.0.26" ) )
					{
						// Add/cut logs whose TableName starts with BusinessObjectFactory are
						// deleted first, and then every cost whose log no longer exists.
						ExecuteNonQuery( jobCommand, "DELETE FROM AddCutLogs WHERE TableName LIKE 'BusinessObjectFactory%' " );
						ExecuteNonQuery( jobCommand, "DELETE FROM AddCutLogCosts WHERE AddCutLogUID NOT IN (SELECT UID FROM AddCutLogs) " );
					}
					#endregion
					#region Cost Item Assembly Fix
					if( !job.IsBidMaster && BidBuildVersion.IsVersionOlder( originalVersion, "19.2.0.27" ) )
					{
						// Assembly employment inputs with a NULL IsEmployed flag are set to
						// employed.
						ExecuteNonQuery( jobCommand, "UPDATE CostItemAssemblyEmploymentInputs SET IsEmployed=1 WHERE IsEmployed IS NULL" );
					}
					#endregion
					#region Remove Phantom Shift Rate Calcs
					if( !job.IsBidMaster && BidBuildVersion.IsVersionOlder( originalVersion, "20.2.0.3" ) )
					{
						// Shift rate calculators tied to a deleted cost item are removed;
						// calculators with no cost item at all are kept.
						ExecuteNonQuery( jobCommand, "DELETE FROM ShiftRateCalculators WHERE CostItemUID IS NOT NULL AND CostItemUID NOT IN (SELECT UID FROM CostItems) " );
					}
					#endregion
					#region Remove Ribbon Setting
					if( job.IsBidMaster && BidBuildVersion.IsVersionOlder( originalVersion, "21.1.0.3" ) )
					{
						// The ShowRibbon preference row of every user is deleted from BidMaster
						// UserPreferences.
						ExecuteNonQuery( bmCommand, "DELETE FROM " + bmContext.TablePrefix + "UserPreferences WHERE Name = 'ShowRibbon' " );
					}

					#endregion
					#region Remove Billing Column from PBSDescriptions

					// Both billing columns are dropped only when COL_LENGTH reports the first one
					// present; this check uses the caller's connection and transaction directly
					// rather than a context.
					if( job.IsBidMaster && BidBuildVersion.IsVersionOlder( originalVersion, "21.5.0.1" ) &&
						!Convert.DBNull.Equals( DataAccessManager.ExecuteScalar( job.Code, "SELECT COL_LENGTH('PBSDescriptions', 'DefaultDescriptionBilling')", connection, transaction ) ) )
					{
						ExecuteNonQuery( bmCommand, "ALTER TABLE " + bmContext.TablePrefix + "PBSDescriptions DROP COLUMN DefaultDescriptionBilling, DescriptionBilling" );
					}

					#endregion
					#region Remove RowFilter from Grid Layouts

					if( job.IsBidMaster && BidBuildVersion.IsVersionOlder( originalVersion, "21.5.0.4" ) &&
						!Convert.DBNull.Equals( DataAccessManager.ExecuteScalar( job.Code, "SELECT COL_LENGTH('GridLayouts', 'RowFilter')", connection, transaction ) ) )
					{
						// RowFilter is dropped under the same kind of presence check as above.
						ExecuteNonQuery( bmCommand, "ALTER TABLE " + bmContext.TablePrefix + "GridLayouts DROP COLUMN RowFilter " );
					}

					#endregion
					#region Remove Field Protections in Cloud since this is not supported.

					// On a cloud deployment every InputControls row is deleted, in BidMaster for a
					// BidMaster job and in the job database otherwise.
					if( AppConfiguration.Instance.IsCloudDeployment && BidBuildVersion.IsVersionOlder( originalVersion, "21.10.0.2" ) )
					{
						ExecuteNonQuery( job.IsBidMaster ? bmCommand : jobCommand, "DELETE FROM InputControls" );
					}

					#endregion
				}

				// From here on, each step tests afterFactoryUpgrade itself or runs in both phases.
				// This one needs an Alternates row with code BASE; without one the lookup gives no
				// UID and the cast to Guid throws.
				if( afterFactoryUpgrade && !job.IsBidMaster && BidBuildVersion.IsVersionOlder( originalVersion, "15.0.0.5" ) )
				{
					// For v15, setting all null AlternateUIDs in CostItems and PayItems to Base
					Guid base_uid = (Guid)DataAccessManager.ExecuteScalar( job.Code, "SELECT UID FROM Alternates WHERE Code='BASE'", jobContext.Connection, jobContext.Transaction );
					// CostItems and PayItems rows that have no alternate are then pointed at that
					// BASE UID.
					ExecuteNonQuery( jobCommand, string.Format( "UPDATE CostItems SET AlternateUID='{0}' WHERE AlternateUID IS NULL", base_uid ) );
					ExecuteNonQuery( jobCommand, string.Format( "UPDATE PayItems SET AlternateUID='{0}' WHERE AlternateUID IS NULL", base_uid ) );
				}

				// TWUpgrade runs in both phases, between the two groups of steps, and receives the
				// same flag and the job command.
				TWUpgrade.Upgrade(job, originalVersion, afterFactoryUpgrade, jobCommand);

				// After the factory upgrade, for jobs older than 19.2, the table of every factory
				// active for this job gets an IX_SaveID index and a clustered UID primary key when
				// these are missing.
				if( afterFactoryUpgrade && BidBuildVersion.IsVersionOlder( originalVersion, "19.2" ) )
				{
					foreach( BusinessObjectFactory factory in BusinessObjectManager.Instance.GetAllFactories() )
					{
						if( factory.IsActive( job ) )
						{
							jobCommand.CommandText = string.Format( "SELECT Name FROM sys.indexes WHERE object_id = OBJECT_ID('{0}') AND name='IX_SaveID'", factory.TableName );

							// ExecuteScalar returns null when no index row matches, and null is
							// not a string, so the index is created only when the lookup finds
							// none.
							if( !( jobCommand.ExecuteScalar() is string ) )
							{
								jobCommand.CommandText = string.Format( "CREATE NONCLUSTERED INDEX IX_SaveID ON {0} (SaveID) ON [PRIMARY]", factory.TableName );
								jobCommand.ExecuteNonQuery();
							}

							jobCommand.CommandText = string.Format( "SELECT Name FROM sys.indexes WHERE object_id = OBJECT_ID('{0}') AND is_primary_key=1", factory.TableName );

							if( !( jobCommand.ExecuteScalar() is string ) )
							{
								// The key is named PK_ followed by the table name, such as
								// PK_CostItems for a CostItems table, and is clustered on UID; an
								// existing primary key of any name is left alone, because the
								// lookup above matches any is_primary_key index.
								jobCommand.CommandText = string.Format( "ALTER TABLE {0} ADD CONSTRAINT PK_{0} PRIMARY KEY CLUSTERED (UID) ON [PRIMARY]", factory.TableName );
								jobCommand.ExecuteNonQuery();
							}
						}
					}
				}
				if( afterFactoryUpgrade && job.IsBidMaster && BidBuildVersion.IsVersionOlder( originalVersion, "20.2.0.5" ) )
				{

					// The navigation URL setting is replaced by delete-then-insert, so afterwards
					// it holds the default from CommonStrings, with LastChangedBy 'System' and the
					// server's local GETDATE time.
					ExecuteNonQuery( bmCommand, "DELETE FROM " + bmContext.TablePrefix
						+ "ApplicationSettings WHERE Name='CommonNavigationUrl'" );
					ExecuteNonQuery( bmCommand, string.Format( "INSERT INTO {0}ApplicationSettings (Name, Category, Setting, SettingBinary, LastChangedBy, LastChanged)"
						+ " VALUES ('{1}', '{2}', '{3}', null, '{4}', GETDATE() )", bmContext.TablePrefix, "CommonNavigationUrl", "Navigation Menu",
						TalvoNix.CommonStrings.Tokens.Uris.DefaultCommonNavigationUrl, "System" ) );
				}

				if( afterFactoryUpgrade && job.IsBidMaster && BidBuildVersion.IsVersionOlder( originalVersion, "21.1.0.0" ) )
				{
					// update Bidmaster PBSDescriptions using our CustomTitles manager static funcs
					System.Data.DataTable tab = (System.Data.DataTable)(DataAccessManager
						.RequestDatabaseWork(typeof(CustomTitlesManager)
						, "GetPBSDescriptionsTableWork"));
					// The PBS descriptions table is loaded through RequestDatabaseWork and
					// adjusted by UpdatePbsDescriptionRows; only its SortOrder, ParentUID and
					// DefaultDescription columns are then passed to UpdatePBSDescriptions.
					CustomTitlesManager.UpdatePbsDescriptionRows.Invoke(tab);
					CustomTitlesManager.UpdatePBSDescriptions(tab, new string[] { "SortOrder", "ParentUID", "DefaultDescription" });
				}
				// Both schedule percent-complete flags are cleared on every BidMaster Jobs row.
				if( afterFactoryUpgrade && job.IsBidMaster && BidBuildVersion.IsVersionOlder( originalVersion, "21.10.0.0" ) )
				{
					// default is now Hours overridden if not FX
					ExecuteNonQuery( bmCommand, "UPDATE " + bmContext.TablePrefix
						+ "Jobs SET IsSchedulePhysicalPercentComplete = 0, IsSchedulePhysicalPercentCompleteFromDrarotro = 0" );
				}

				if( afterFactoryUpgrade && !job.IsBidMaster && BidBuildVersion.IsVersionOlder( originalVersion, "21.10.0.4" ) )
				{
					// For resources not from the three listed source systems, SourceJobCode takes
					// the system name when it has none, and then the system name is cleared where
					// there is no SourceSystemId. The first statement must run first, because the
					// second erases the value it copies.
					ExecuteNonQuery( jobCommand, "UPDATE Resources SET SourceJobCode = SourceSystemName" +
						" WHERE SourceJobCode IS NULL AND SourceSystemName NOT IN ('RSMeans', 'InfoMine', 'EOS' )" );
					ExecuteNonQuery( jobCommand, "UPDATE Resources SET SourceSystemName  = null" +
						" WHERE SourceSystemId IS NULL AND SourceSystemName NOT IN ('RSMeans', 'InfoMine', 'EOS' )" );
				}
				// For a BidMaster job that is not a cloud deployment, before the factory upgrade,
				// the AccountHierarchySeparator setting is inserted when no row with that name and
				// category exists; an existing choice is left untouched.
				if(!afterFactoryUpgrade && job.IsBidMaster && BidBuildVersion.IsVersionOlder(originalVersion, "21.10.0.5")
					&& !AppConfiguration.Instance.IsCloudDeployment &&
					ExecuteScalar( bmCommand, "SELECT * FROM " + bmContext.TablePrefix
						+ "ApplicationSettings WHERE Name='AccountHierarchySeparator' AND Category = 'Account Codes'" )
					== null )
				{
					// this adds the ability to customize Account Code separator character
					ExecuteNonQuery( bmCommand, string.Format( "INSERT INTO {0}ApplicationSettings (Name, Category, Setting, SettingBinary, LastChangedBy, LastChanged)"
						+ " VALUES ('{1}', '{2}', '{3}', null, '{4}', GETDATE() )", bmContext.TablePrefix, "AccountHierarchySeparator", "Account Codes",
						"", "System" ) );
				}
				if( !afterFactoryUpgrade && !job.IsBidMaster && BidBuildVersion.IsVersionOlder(originalVersion, "21.10.0.8"))
				{
					//All PBS details must have a parent
					ExecuteNonQuery( jobCommand, @"DELETE FROM WbsDetails WHERE WbsUID NOT IN (SELECT UID FROM Wbses)");
                }
				// This check is not tied to either phase, so it runs in both; once
				// ActiveFilterCriteria exists, COL_LENGTH is no longer null and the second pass
				// skips it.
				if(job.IsBidMaster && BidBuildVersion.IsVersionOlder(originalVersion, "21.10.0.8") 
					&& Convert.DBNull.Equals(DataAccessManager.ExecuteScalar(job.Code, "SELECT COL_LENGTH('GridLayouts', 'ActiveFilterCriteria')", connection, transaction)))
				{
					ExecuteNonQuery(bmCommand, "ALTER TABLE " + bmContext.TablePrefix + "GridLayouts ADD ActiveFilterCriteria NVARCHAR(MAX) NULL ");
				}
				// After the factory upgrade, for non-BidMaster jobs, every cost item without a
				// note gets one, and notes whose cost item is gone are deleted.
				if(afterFactoryUpgrade && BidBuildVersion.IsVersionOlder(originalVersion, "21.10.0.9") && !job.IsBidMaster)
				{
					// clean up any orphaned notes and create notes for cost items that are missing them
					List<System.Guid> uids = new List<System.Guid>();

					// identify orphaned cost items
					jobCommand.CommandText = "SELECT UID FROM CostItems WHERE UID NOT IN (SELECT ParentUID FROM CostItemNotes)";
					// The UIDs are collected and the reader is closed before any insert runs.
					using(var reader = jobCommand.ExecuteReader())
					{
						while (reader.Read())
						{
							uids.Add(reader.GetGuid(0));
                        }
                    }
					//instantiate any new notes for orphaned cost items
					if(uids.Any())
					{
						foreach (var uid in uids)
						{
							// Each new note takes the next job SaveID and increments job.SaveID as
							// it goes: starting at 100 with three cost items, the notes get 101,
							// 102 and 103, and job.SaveID ends at 103.
							jobCommand.CommandText = string.Format("INSERT INTO CostItemNotes (UID, ParentUID, SaveID) VALUES (newid(), '{0}', {1})", uid, ++job.SaveID);
							jobCommand.ExecuteNonQuery();
                        }
                    }
					// The list is reused for the second pass, so it is emptied first.
					uids.Clear();

					//identify cost item notes that do NOT belong to cost items and delete them
					jobCommand.CommandText = "SELECT UID FROM CostItemNotes WHERE ParentUID NOT IN (SELECT UID FROM CostItems)";
					using (var reader = jobCommand.ExecuteReader())
					{
						while (reader.Read())
						{
							uids.Add(reader.GetGuid(0));
						}
					}
					// delete the notes
					if(uids.Any())
					{
						// The orphan note UIDs are quoted and joined into one IN list, such as
						// ('a','b'), and removed with a single DELETE.
						string valuesList = string.Join(",", uids.Select(x => string.Format("'{0}'",x)));
                        ExecuteNonQuery(jobCommand, @"DELETE FROM CostItemNotes WHERE UID IN ("+valuesList+")");
                    }

				}
				// The last steps before the factory upgrade empty the deleted-object table of a
				// non-BidMaster job and, for a library job, reload the predefined views from XML
				// on the caller's connection and transaction.
				if( !afterFactoryUpgrade )
				{
					// cleanup changes list
					if( !job.IsBidMaster )
						ExecuteNonQuery( jobCommand, "TRUNCATE TABLE " + DeletedObjectFactory.GetFactory().TableName );

					// cleanup user interface type stuff
					if( job.IsLibraryJob )
						Utility.LoadPredefinedViewsFromXml( connection, transaction );
				}

			}
		}
	}
}
