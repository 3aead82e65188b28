/*
 * Keeps one shared factory of input-control records, each pointing at a business object by table
 * and UID plus one of its columns. CreateInputControl(s) add controls only for loaded jobs and
 * skip object/column pairs that already have one. GetInputControl(s) find them again by
 * BusinessObjectUID. Initialize sets up the table and hooks the job factory's RemoveInputControls
 * event, whose handler queues deletion of all of a job's controls. For bid master jobs, saves and
 * deletions go under the bid-master-prefixed table name, and upgrades prune rows from older bid
 * master data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using TalvoNix.DataAccess;
using TalvoNix.JobServices.GUI;
using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;
using TalvoNix.UserInterface;

namespace TalvoNix.JobServices
{
	public class InputControlFactory : BusinessObjectFactory
	{
		#region Initialize
		/// <summary>
		/// this method initializes this factory
		/// </summary>
		public static void Initialize()
		{
			//init this factory
			mInstance.Init(new InputControl(), "InputControls");

			//register event handlers
            JobFactory jf = JobFactory.GetFactory();
			// After this subscription, a RemoveInputControls event for any job reaches
			// HandleRemoveInputControls with that job.
			jf.RemoveInputControls += new JobEventHandler(mInstance.HandleRemoveInputControls);
		}
		#endregion


		#region GetDialogTypes
		public override Type GetRegisterDialogType()
		{
			return typeof(StandardRegisterDialog);
		}
		#endregion


	
		#region Constructors
		private InputControlFactory() : base()
		{
		}
		#endregion

		#region GetFactory
		public static InputControlFactory GetFactory()
		{
			return(mInstance);
		}
		#endregion


		#region Protected Methods
        public override bool IsActive(Job job)
        {
            return true;
        }

        public override bool CanSave(Job job)
        {
            return true;
        }

        public override bool CanUpgrade(Job job)
        {
            return true;
        }

        public override bool IsDataCopiedToNewJobs { get { return true; } }
        public override bool IsAccessControlAllowed { get { return false; } }

        protected internal override Hashtable GetBusinessObjectsToSave(Job job)
        {
            // A bid master saves every control the factory holds for it under the prefixed table
            // name only, and skips the base save path entirely.
            if (job.IsBidMaster)
                return new Hashtable()
                    {
                        { DataAccessManager.BidMasterTablePrefix + this.TableName, GetBusinessObjects(job) }
                    };

            // The decision uses the base class's CanSave rather than this class's override, which
            // always returns true, to choose whether the normal tables are saved.
            Hashtable result = base.CanSave(job) ? base.GetBusinessObjectsToSave(job) : new Hashtable();

            // Other jobs also save, under the prefixed table, the controls whose BusinessObjectUID
            // equals the job's own UID, since GetInputControls searches by the UID of the object
            // passed.
            result.Add(DataAccessManager.BidMasterTablePrefix + this.TableName, new ArrayList(GetInputControls(job)));

            return result;
        }

        protected internal override void AddBusinessObjectToDeletedList(Job job, BusinessObject bo)
        {
            // Only a bid master redirects deletions; any other job records them the way the base
            // class does.
            if (!job.IsBidMaster)
            {
                base.AddBusinessObjectToDeletedList(job, bo);
                return;
            }

            //Retrieve job here using the Object UID
            job = JobFactory.GetFactory().GetJob(((InputControl)bo).BusinessObjectUID);

            // The deletion is filed against the job whose UID the control points at, under the
            // prefixed table name. There the bid master branch of GetDeletedBusinessObjectUIDs
            // will find it, because that branch scans every entry set in
            // mDeletedBusinessObjectUids.
            this.AddBusinessObjectToDeletedList(job, DataAccessManager.BidMasterTablePrefix + this.TableName, bo.UID);
        }

        public override Hashtable GetDeletedBusinessObjectUIDs(Job job)
        {
            if(!job.IsBidMaster)
                return base.GetDeletedBusinessObjectUIDs(job);

            // For a bid master, deletions under any table key starting with the prefix, across all
            // entry sets, are merged into one list keyed by the prefixed table name. If nothing
            // matches, the result stays null rather than empty.
            ArrayList deletes = new ArrayList();
            Hashtable result = null;
            string prefix = DataAccessManager.BidMasterTablePrefix;

            foreach (Hashtable ht in mDeletedBusinessObjectUids.Values)
            {
                foreach (DictionaryEntry de in ht)
                {
                    if (de.Key.ToString().StartsWith(prefix))
                    {
                        // The result is created on the first match only, and it holds the same
                        // deletes list that later AddRange calls extend, so every later match
                        // still ends up in it.
                        if (result == null)
                        {
                            result = new Hashtable();
                            result.Add(prefix + this.TableName, deletes);
                        }

                        deletes.AddRange((ArrayList)de.Value);
                    }
                }
            }

            return result;
        }

        public override void AcceptChangesOnJobReady(Job job)
        {
        }
        #endregion


		#region Create
		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			return(null);
		}


		public void CreateInputControls(Job job, ArrayList businessObjects, string columnName)
		{
			// Nothing is created while the job is not loaded, and an object that already has a
			// control for columnName is skipped, so repeated calls never duplicate controls.
			if(job.IsLoaded)
			{
				foreach(BusinessObject o in businessObjects)
				{
					if(this.GetInputControl(o, columnName) == null)
					{
						// CreateCommand builds the new control, while GetCommand carries the three
						// identifying column values.
						CreateCommand command = new CreateCommand(job, o, columnName);
						this.CreateBusinessObject(job, command, new GetCommand(o, columnName));
					}
				}
			}
		}

		public void CreateInputControl(Job job, BusinessObject businessObject, string columnName)
		{
			if(job.IsLoaded)
			{
				if(this.GetInputControl(businessObject, columnName) == null)
				{
					CreateCommand command = new CreateCommand(job, businessObject, columnName);
					this.CreateBusinessObject(job, command, new GetCommand(businessObject, columnName));
				}
			}
		}
		#endregion


		#region get input controls
		public ArrayList GetInputControls(BusinessObject businessObject)
		{
			ArrayList result = null;
			Job job = businessObject.JobAttachedTo;

			// The result is null, not an empty list, when the object has no job or its job is not
			// loaded, so callers must check for null.
			if(job != null && job.IsLoaded)
			{
				result = this.GetBusinessObjects(job, "BusinessObjectUID", businessObject.UID);
			}

			return(result);	
		}

		public InputControl GetInputControl(BusinessObject businessObject, string columnName)
		{
			InputControl control = null;
			ArrayList controls = GetInputControls(businessObject);

			if( controls != null && controls.Count > 0 )
			{
				foreach(InputControl c in controls)
				{
					// The first control whose ColumnName matches is returned; the result is null
					// when none matches or when no list was available.
					if(c.ColumnName == columnName)
					{
						control = c;
						break;
					}
				}
			}

			return(control);	
		}

		public InputControl GetInputControl(Job job, Guid UID)
		{
			return(InputControl)GetBusinessObject(job, UID);
		}
		#endregion


		#region Delete
		public void DeleteInputControls(Job job, Guid businessObjectUid)
		{
			if(job.IsLoaded)
			{
				ArrayList values = GetBusinessObjects(job, "BusinessObjectUID", businessObjectUid);
				// The list is read once, and the loop keeps deleting its first entry until the
				// list is empty, so it relies on each Delete removing that control from this same
				// list.
				while(values.Count > 0)
				{
					((InputControl)values[0]).Delete();
				}
			}
		}
		#endregion


		#region HandleRemoveInputControls
		private void HandleRemoveInputControls(Job job)
		{
			// The work is queued by method name, so this string must stay equal to
			// RemoveInputControlsWork's name, and the job is passed as that method's only
			// argument.
			BusinessObjectRequestManager.RequestWork(new Job[]{ job }, this, 
				"RemoveInputControlsWork", null, new Object[]{ job });
		}


		private void RemoveInputControlsWork(Job job)
		{
			// The queued work does nothing for a job that is not loaded at the time it runs.
			if(!job.IsLoaded)
			{
				return;
			}

			ArrayList businessObjects = this.GetBusinessObjects(job);
			if(businessObjects.Count > 0)
			{
				DeleteBusinessObjects(job, businessObjects, false, true);
			}
		}
		#endregion


		#region CreateExistingBusinessObject()
		/// <summary>
		/// load an existing input control
		/// </summary>
		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new InputControl(job, columnValues, this);
		}

		internal void RecreateExistingObject(Job job, object[] columnValues)
		{
			this.CreateExistingBusinessObject(job, columnValues).AcceptChanges();
		}

		#endregion

		#region Migration


        protected override IEnumerable<BusinessObject> GetBusinessObjectsToClone(Job sourceJob, bool bareBones, bool overwrite)
        {
            IEnumerable<BusinessObject> result = base.GetBusinessObjectsToClone(sourceJob, bareBones, overwrite);

            // For library jobs, the clone set keeps only input controls attached to factories
            // whose data is copied into new jobs. With bareBones set, such a factory must also be
            // an IBareBonesFactory.
            if (sourceJob.IsLibraryJob) //Do only for library jobs
            {
                //Get the table names of all factories that are copied into a new job
                List<string> allowedFactoryTableNames = BusinessObjectManager.Instance.GetAllFactories().OfType<BusinessObjectFactory>()
                    .Where(f => f.IsDataCopiedToNewJobs && (!bareBones || f is IBareBonesFactory))
                    .Select(f => f.TableName).ToList();

                // BinarySearch below needs the list sorted with the same default string comparer
                // it uses. A negative result means the table name is absent.
                allowedFactoryTableNames.Sort();

                result = result.Where(bo => bo is InputControl && allowedFactoryTableNames.BinarySearch(((InputControl)bo).FactoryTableName) >= 0);
            }

            return result;
        }

        protected override void UpgradeData(Job job, string originalVersionNumber, bool isInternalRelease, DataTable table)
        {
            // Pruning applies only to bid master data whose original version is older than the one
            // named here; other upgrades leave the table as it is.
            if (job.IsBidMaster &&
                BidBuildVersion.IsVersionOlder(originalVersionNumber, "2005.3"))
            {
                ArrayList removeRows = new ArrayList();
                ArrayList objectUids = null;
                string jobFactoryTable = JobFactory.GetFactory().TableName;

                foreach (DataRow row in table.Rows)
                {
                    if (row.RowState != DataRowState.Deleted
                        && row.RowState != DataRowState.Detached)
                    {
                        object o = row["ColumnName"];

                        // Rows with no column name are dropped, whether it is an empty string,
                        // DBNull or null.
                        if (String.Empty.Equals(o) || Convert.IsDBNull(o) || o == null)
                            removeRows.Add(row);
                        else if (jobFactoryTable.Equals(row["FactoryTableName"]))
                        {
                            // The sorted list of job-table keys is built once, on the first row
                            // that points at the job factory's table. If that table is missing
                            // from the DataSet, the list stays empty and every such row is
                            // dropped.
                            if (objectUids == null)
                            {
                                objectUids = new ArrayList();

                                DataTable masterTable = table.DataSet.Tables[jobFactoryTable];

                                if (masterTable != null)
                                {
                                    foreach (DataRow masterRow in masterTable.Rows)
                                        objectUids.Add(masterRow[this.KeyColumnName]);
                                }

                                objectUids.Sort();
                            }

                            //If binary search did not find the object, then input control belongs to BidMaster
                            if (objectUids.BinarySearch(row["BusinessObjectUID"]) < 0)
                                removeRows.Add(row);
                        }
                    }
                }

                // Rows are collected first and deleted after the loop, so table.Rows is not
                // altered while it is being enumerated. BeginLoadData and EndLoadData wrap the
                // batch of deletes.
                table.BeginLoadData();

                foreach (DataRow row in removeRows)
                    row.Delete();

                table.EndLoadData();
            }
        }

        #endregion

        #region Private Class Members

        /// <summary>
        /// This is the one instance that GetFactory and Initialize use, and the private constructor
        /// keeps other instances from being made.
        /// </summary>
        private static readonly InputControlFactory mInstance = new InputControlFactory();
		#endregion		
				
				
		#region Inner Classes
		protected class GetCommand : BusinessObjectFactory.GetBusinessObjectCommand
		{
			public GetCommand(BusinessObject businessObject, string columnName)
			{
				// These are the same three columns that CreateCommand's new control stores through
				// its constructor, so the two describe the same record.
				mColumnValues["FactoryTableName"] = businessObject.mFactory.TableName;
				mColumnValues["BusinessObjectUID"] = businessObject.UID;
				mColumnValues["ColumnName"] = columnName;
			}
		}


		protected class CreateCommand : BusinessObjectFactory.CreateBusinessObjectCommand
		{
			private Job mJob;
			private BusinessObject mBusinessObject;
			private string mColumnName;
			public CreateCommand(Job job, BusinessObject businessObject, string columnName)
			{
				mJob = job;
				mBusinessObject = businessObject;
				mColumnName = columnName;
			}
		


			
			protected Job GetJob()
			{
				return mJob;
			}


			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				// The factory is cast to InputControlFactory, so this command works only with that
				// factory.
				return new InputControl(mJob, mBusinessObject, mColumnName, (InputControlFactory)factory);
			}
		}
		#endregion
	}
}
