/*
 * Keeps one Factory record per registered business object factory in the "Factories" table, keyed
 * by its unique TableName. Initialize must run before the singleton is used. When old data is
 * upgraded, rows with no TableName are filled from their Description. After an upgrading,
 * non-bid-master job loads, every registered factory is given a record, and each record's HasTags
 * and Description are refreshed. Records are created and looked up through the nested commands
 * keyed on TableName, and inserts copy or move Factory objects inside one batch operation.
 */
using System;
using System.Collections;
using System.Data;
using TalvoNix.DataAccess;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// Summary description for FactoryFactory.
	/// </summary>
	public class FactoryFactory : BusinessObjectFactory, IStaticFactory, IBareBonesFactory, ILockedFactory
	{
		#region instance variables/constructor
		/// <summary>
		/// Created once when the class is first used; the private constructor makes it the only
		/// instance, and GetFactory() returns it.
		/// </summary>
		private static readonly FactoryFactory mInstance = new FactoryFactory();
		#endregion
		//IStaticFactory
		public static void Initialize()
		{
			// Sets up the singleton with an empty Factory prototype and the table name
			// "Factories".
			mInstance.Init( new Factory(), "Factories" );
		}
		public override Type GetRegisterDialogType()
		{
			return null;
		}
		public override bool IsDataCopiedToNewJobs
		{
			get { return true; }
		}

		// singleton constructor, getFactory
		private FactoryFactory() {} // singleton

		public static FactoryFactory GetFactory()
		{
			return mInstance;
		}

		protected override void UpgradeData( Job job, string originalVersionNumber, bool isInternalRelease,
			System.Data.DataTable table )
		{
			// implement conversion routing so 2.0 databases can upgrade
			if( BidBuildVersion.IsVersionOlder( originalVersionNumber, "2004.3" ) )
			{
				// Runs only for data older than "2004.3". Rows that already have a TableName are
				// left alone, and a null TableName is filled from Description.
				foreach ( DataRow row in table.Rows )
				{
					if ( Convert.IsDBNull( row[ "TableName" ] ) )
					{
						string description = DataAccessManager.GetSafeDbString(
							row[ "Description" ] );

						// This description is mapped by hand; any other description is matched
						// against the registered factories' HumanReadableName, taking the first
						// match. With no match, TableName stays null.
						if (description == "Add Cut Logs")
						{
							row[ "TableName" ] = "AddCutLogs";
						}
						else
						{
							foreach ( BusinessObjectFactory bof in
								BusinessObjectManager.Instance.GetAllFactories() )
							{
								if ( bof.HumanReadableName == description )
								{
									row[ "TableName" ] = bof.TableName;
									break;
								}
							}
						}
					}
				}
			}
		}
		public override void PostJobLoaded(Job job)
		{
			base.PostJobLoaded(job);
			// Only for non-bid-master jobs being upgraded: each registered factory gets a Factory
			// record, created when missing, whose HasTags and Description are then overwritten.
			if (!job.IsBidMaster && BusinessObjectManager.Instance.IsJobUpgrading(job.Code))
			{
				foreach (BusinessObjectFactory factory in BusinessObjectManager.Instance.GetAllFactories())
				{
					Factory theFactory = this.GetFactory(job, factory.TableName);
					if (theFactory == null)
					{
						theFactory = this.CreateFactory(job, factory.TableName);
					}
					bool hasTags = false;
					if (factory.FactoryForUserTags == factory) // This is necessary to avoid stepping on user tags within a user tag list because the factory lazy loader is keyed on the list, not the tags within the list
					{
						foreach (ColumnInfo info in factory.ColumnInfos)
						{
							// HasTags is true when any column is backed by a UserTagFactory and is
							// not read-only; factories that do not serve their own user tags
							// always get false.
							if (info.Factory is UserTagFactory && !info.mIsReadOnly)
							{
								hasTags = true;
								break;
							}
						}
					}
					theFactory.HasTags = hasTags;
					theFactory.Description = factory.HumanReadableName;
				}
				// Set once, after all records have been refreshed.
				FieldFactory.NeedsUpgrade = true;
			}
		}

		protected override BusinessObject CreateDefaultBusinessObject( Job job )
		{
			// we don't want the job UID column to default immediately or objects may
			// be created but effectively they are still the same.  we do want to create
			// for user tags.  the other columns... not so much.
			return null;
		}

		#region Create the specific Factories you need here
		public Factory CreateFactory( Job job, string tableName )
		{
			// The create command builds the new Factory, and the get command carries the same
			// table name, the column marked unique on Factory.
			return (Factory)this.CreateBusinessObject(job, new CreateCommand(job,tableName), new GetCommand(tableName));
		}
		#endregion
		#region Get the specific Factories you need here
		
		public Factory GetFactory(Job job, String tableName)
		{
			return (Factory)this.GetBusinessObject( job, "TableName", tableName );
		}

		public Factory GetFactory( Job job, System.Guid UID )
		{
			return (Factory) GetBusinessObject( job, UID );
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new Factory(job, columnValues, this);
		}
		#endregion

		/// <summary>
		/// A Factory from the same job is copied and one from another job is moved; anything else
		/// gets no action, and dest is not consulted.
		/// </summary>
		public override InsertActionFlags GetAllowedInsertAction(
			Job job, object source, object dest )
		{
			InsertActionFlags actions = InsertActionFlags.None;
			if ( source is Factory )
			{
				if ( ( (Factory)source).JobAttachedTo == job )
					actions = InsertActionFlags.Copy;
				else
					actions = InsertActionFlags.Move;
			}
			return actions;
		}

		/// <summary>
		/// Runs inside a batch operation. Each Factory is cloned into job, as a copy when the Copy
		/// flag is set, and null clones are left out of the result.
		/// </summary>
		protected override ArrayList InsertBusinessObjects( Job job,
			ArrayList parentObjects, ArrayList objects, InsertActionFlags action,
			Hashtable userResponses )
		{
			object newUD = null;
			ArrayList output = new ArrayList();
			this.BeginBatchOperation( job );
			foreach ( object o in objects )
			{
				if ( o is Factory )
				{
					newUD = ( (Factory)o ).CloneTo( job,
						( ( action & InsertActionFlags.Copy ) > 0 ) );
					if ( newUD != null )
						output.Add( newUD );
				}
			}
			this.EndBatchOperation( job );
			return output;
		}

		#region The lock down mechanism.  This is used by ReportServices to ensure this class is designed correctly to be an inheritance chain root
		protected class GetCommand : GetBusinessObjectCommand
		{
			public GetCommand( string tableName )
			{
				// Presets the TableName column that the lookup matches on.
				this.mColumnValues[ "TableName" ] = tableName;
			}
		}

		protected class CreateCommand : CreateBusinessObjectCommand
		{
			private Job mJob;
			private string mTableName;
			public CreateCommand( Job job, string tableName )
			{
				this.mJob = job;
				this.mTableName = tableName;
			}
			protected Job GetJob()
			{
				return this.mJob;
			}
			protected string GetTableName()
			{
				return this.mTableName;
			}

			public override BusinessObject NewBusinessObject( BusinessObjectFactory factory )
			{
				// Uses the constructor that writes TableName directly, which bypasses the column
				// change trigger.
				return new Factory( this.mJob, this.mTableName, (FactoryFactory)factory );
			}

			public override string AlreadyExistsExceptionMessage( BusinessObject businessObject )
			{
				return "Factory " + this.mTableName + " already exists";
			}
		}
		#endregion
	}
}
