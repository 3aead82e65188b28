/*
 * Moves a user's saved preference rows in the master database from one user name to another.
 * UpdateUserName compares the Windows login name with the name preferences are stored under, and
 * only on a case-insensitive mismatch asks DataAccessManager to run UpdateUserNameWork, passing
 * the login name as oldUserName and the preference name as newUserName. The work method first
 * checks each preference table for rows under either name. It renames rows in one transaction only
 * when the old name has data and the new name has none.
 */
using System;
using System.Data.SqlClient;
using TalvoNix.ActiveDirectoryServices;
using TalvoNix.DataAccess;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices
{
	internal class UserPreferencesUpgradeHelper
	{
		public static void UpdateUserName()
		{
			string currentUserName = Environment.UserName;
			string prefUserName = DirectoryEntryInfo.CurrentUserNameForPreferences;

			//If unable to determine the user name, do nothing
			if( string.IsNullOrEmpty( currentUserName ) || string.IsNullOrEmpty( prefUserName ) )
				return;

			//If there is nothing to update, don't bother requesting work from the administrator
			if( string.Compare( currentUserName, prefUserName, true ) == 0 )
				return;

			// UpdateUserNameWork is referenced here only by its string name, so renaming it or
			// changing its parameters must be matched in this call.
			DataAccessManager.RequestDatabaseWork( typeof( UserPreferencesUpgradeHelper ), "UpdateUserNameWork", currentUserName, prefUserName );
		}

		private static void UpdateUserNameWork( string oldUserName, string newUserName )
		{
			using( SqlConnection bmConnection = DataAccessManager.GetBidMasterConnection() )
			{
				string[] checkSqls ={ "SELECT UserName FROM GridLayouts WHERE IsPredefined = 0 AND UserName=@UserName", "SELECT UserName FROM CustomColors WHERE UserName=@UserName", "SELECT UserName FROM RecentJobs WHERE UserName=@UserName", "SELECT UserName FROM ReportSettings WHERE UserName=@UserName", "SELECT UserName FROM TreeLayouts WHERE UserName=@UserName", "SELECT UserName FROM UserPreferences WHERE UserName=@UserName", "SELECT UserName FROM UserPreferencesBinary WHERE UserName=@UserName", "SELECT UserName FROM UserResponses WHERE UserName=@UserName" };

				bool oldRecordExists = false;
				bool newRecordExists = false;

				foreach( string sql in checkSqls )
				{
					using( SqlCommand cmd = DataAccessManager.CreateSqlCommand( sql, bmConnection ) )
					{
						// One parameter serves both checks: it holds the old name for the first
						// query, then its value is switched to the new name on the same command.
						SqlParameter nameParam = cmd.Parameters.AddWithValue( "@UserName", oldUserName );

						try
						{
							// ExecuteScalar yields null when no row matches, and the cast turns a
							// DBNull column into null, so either case counts as no record; once a
							// name is found, later tables skip that name's query.
							if( !oldRecordExists && !string.IsNullOrEmpty( cmd.ExecuteScalar() as string ) )
								oldRecordExists = true;

							if( !newRecordExists )
							{
								nameParam.Value = newUserName;

								if( !string.IsNullOrEmpty( cmd.ExecuteScalar() as string ) )
									newRecordExists = true;
							}
						}
						catch( Exception e )
						{
							//A missing table means there is no data in it.  Continue with the next table.
							if( e.Message.IndexOf( "Invalid object name" ) < 0 )
								throw;
						}

						//If both are found, then we are done
						if( oldRecordExists && newRecordExists )
							break;
					}
				}

				//If either the old never existed or the new user does exist, we are done
				if( !oldRecordExists || newRecordExists )
					return;

				string[] upgradeSqls ={ "UPDATE GridLayouts SET UserName=@NewUserName WHERE IsPredefined=0 AND UserName=@OldUserName", "UPDATE CustomColors SET UserName=@NewUserName WHERE UserName=@OldUserName", "UPDATE RecentJobs SET UserName=@NewUserName WHERE UserName=@OldUserName", "UPDATE ReportSettings SET UserName=@NewUserName WHERE UserName=@OldUserName", "UPDATE TreeLayouts SET UserName=@NewUserName WHERE UserName=@OldUserName", "UPDATE UserPreferences SET UserName=@NewUserName WHERE UserName=@OldUserName", "UPDATE UserPreferencesBinary SET UserName=@NewUserName WHERE UserName=@OldUserName", "UPDATE UserResponses SET UserName=@NewUserName WHERE UserName=@OldUserName" };

				using( TransactionWrapper t = DataAccessManager.BeginTransaction( bmConnection ) )
				{
					try
					{
						// The command is created with empty text and both parameters are bound
						// once; each loop pass only swaps CommandText.
						using( SqlCommand cmd = DataAccessManager.CreateSqlCommand( string.Empty, bmConnection, t ) )
						{
							cmd.Parameters.AddWithValue( "@OldUserName", oldUserName );
							cmd.Parameters.AddWithValue( "@NewUserName", newUserName );

							foreach( string sql in upgradeSqls )
							{
								try
								{
									cmd.CommandText = sql;
									cmd.ExecuteNonQuery();
								}
								catch( Exception e )
								{
									if( e.Message.IndexOf( "Invalid object name" ) >= 0 )
										//This table probably hasn't been created yet, which means the data doesn't exist.  Continue.
										continue;

									throw;
								}
							}
						}

						// The commit happens only after every table is updated; any other error
						// rolls back all updates and is rethrown to the caller.
						DataAccessManager.CommitTransaction( t );
					}
					catch( Exception e )
					{
						LogManager.Log( e );
						DataAccessManager.RollbackTransaction( t );
						throw;
					}
				}
			}
		}
	}
}
