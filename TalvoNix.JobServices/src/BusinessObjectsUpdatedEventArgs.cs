/*
 * Event data passed after business objects of a job are created, updated, deleted, changed as a
 * batch, or cloned. Each class holds the job, the factory and ArrayLists of per-object event args
 * as the caller passed them; the lists are not copied. The update and batch-change classes add
 * LINQ helpers that pull the affected business objects out of those lists. The filters apply only
 * to update entries. The cloned args keep only the destination job's UID and look the job up again
 * on request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace TalvoNix.JobServices
{
    #region BusinessObjectUpdatedEventArgs

    [Serializable]
    public class BusinessObjectsUpdatedEventArgs : EventArgs
    {
        private BusinessObjectFactory mFactory;
        private ArrayList mUpdatedArgsList;
        private Job mJob;

        public BusinessObjectsUpdatedEventArgs(Job job, BusinessObjectFactory factory, ArrayList updatedArgsList)
	    {
		    mFactory = factory;
		    mUpdatedArgsList = updatedArgsList;
		    mJob = job;
	    }

        #region Public Properties

        public BusinessObjectFactory Factory
	    {
		    get
		    {
			    return mFactory;
		    }
	    }

        public ArrayList UpdatedArgsList
	    {
		    get
		    {
			    return mUpdatedArgsList;
		    }
	    }

        public Job Job
	    {
		    get
		    {
			    return mJob;
		    }
	    }        
        #endregion

        #region Public Methods

        /// <summary>
        /// Entries of any type other than BusinessObjectUpdatedEventArgs are skipped by OfType. A
        /// null filter array turns that filter off. When both are given, an entry must pass
        /// IsChanged(includeIfUpdated) and also IsChangedExcept(ignoreIfUpdated). The query is
        /// deferred, so it reads UpdatedArgsList when enumerated, not when this method is called.
        /// </summary>
        public IEnumerable<BusinessObject> GetAffectedBusinessObjects(string[] includeIfUpdated = null, string[] ignoreIfUpdated = null)
        {
            // Each object is returned once per matching entry, so two update entries for one
            // object yield it twice.
            return UpdatedArgsList.OfType<BusinessObjectUpdatedEventArgs>()
                .Where(arg => includeIfUpdated == null || arg.IsChanged(includeIfUpdated))
                .Where(arg => ignoreIfUpdated == null || arg.IsChangedExcept(ignoreIfUpdated))
                .Select(arg => arg.AffectedBusinessObject);
        }

        #endregion
    }

    #endregion

    #region BusinessObjectsCreatedEventArgs

    [Serializable]
    public class BusinessObjectsCreatedEventArgs : EventArgs
    {
        private BusinessObjectFactory mFactory;
        private ArrayList mCreatedArgsList;
        private Job mJob;

        public BusinessObjectsCreatedEventArgs(Job job, BusinessObjectFactory factory, ArrayList createdArgsList)
		{
			mFactory = factory;
			mCreatedArgsList = createdArgsList;
			mJob = job;
		}

        #region Public Properties

        public BusinessObjectFactory Factory
        {
            get
            {
                return mFactory;
            }
        }

        public ArrayList CreatedArgsList
        {
            get
            {
                return mCreatedArgsList;
            }
        }
        
        public Job Job
        {
            get
            {
                return mJob;
            }
        }

        #endregion
    }
        
    #endregion

    #region BusinessObjectsDeletedEventArgs

    [Serializable]
    public class BusinessObjectsDeletedEventArgs : EventArgs
    {
	    private BusinessObjectFactory mFactory;
	    private ArrayList mDeletedArgsList;
	    private Job mJob;

	    public BusinessObjectsDeletedEventArgs(Job job, BusinessObjectFactory factory, ArrayList deletedArgsList)
	    {
		    mFactory = factory;
		    mDeletedArgsList = deletedArgsList;		
		    mJob = job;
	    }
	
	    public BusinessObjectFactory Factory
	    {
		    get
		    {
			    return mFactory;
		    }
	    }

	    public ArrayList DeletedArgsList
	    {
		    get
		    {
			    return mDeletedArgsList;
		    }
	    }

        public Job Job
	    {
		    get
		    {
			    return mJob;
		    }
	    }
    }

    #endregion

    #region BusinessObjectsChangedEventArgs

    [Serializable]
    public class BusinessObjectsChangedEventArgs : EventArgs
    {
        private BusinessObjectFactory mFactory;
        private ArrayList mCreatedArgsList;
        private ArrayList mDeletedArgsList;
        private ArrayList mUpdatedArgsList;
        private Job mJob;

        public BusinessObjectsChangedEventArgs(Job job, BusinessObjectFactory factory, 
		    ArrayList createdArgsList, ArrayList deletedArgsList, ArrayList updatedArgsList)
	    {
		    mFactory = factory;
		    mDeletedArgsList = deletedArgsList;
		    mCreatedArgsList = createdArgsList;
		    mUpdatedArgsList = updatedArgsList;
		    mJob = job;
	    }
	
	    #region Public Properties

	    public BusinessObjectFactory Factory
	    {
		    get
		    {
			    return mFactory;
		    }
	    }

	    public ArrayList DeletedArgsList
	    {
		    get
		    {
			    return mDeletedArgsList;
		    }
	    }

        public ArrayList UpdatedArgsList
	    {
		    get
		    {
			    return mUpdatedArgsList;
		    }
	    }

	    public ArrayList CreatedArgsList
	    {
		    get
		    {
			    return mCreatedArgsList;
		    }
	    }
        
        public Job Job
	    {
		    get
		    {
			    return mJob;
		    }
	    }    
	    #endregion
	
	    #region Public Methods

        /// <summary>
        /// Created and deleted entries are always included. Only the updated entries go through the
        /// include and ignore filters, because the inner Where calls sit inside the third Concat.
        /// The results come in order: created, then deleted, then updated.
        /// </summary>
        public IEnumerable<BusinessObject> GetAffectedBusinessObjects(string[] includeIfUpdated = null, string[] ignoreIfUpdated = null)
        {
            return CreatedArgsList.OfType<BusinessObjectEventArgs>()
                .Concat(DeletedArgsList.OfType<BusinessObjectEventArgs>())
                .Concat(UpdatedArgsList.OfType<BusinessObjectEventArgs>()
                .Where(x => includeIfUpdated == null || ((BusinessObjectUpdatedEventArgs)x).IsChanged(includeIfUpdated))
                .Where(x => ignoreIfUpdated == null || ((BusinessObjectUpdatedEventArgs)x).IsChangedExcept(ignoreIfUpdated)))
                .Select(arg => arg.AffectedBusinessObject);
        }

        /// <summary>
        /// This applies the same filtering and casting rules as the updated part of
        /// GetAffectedBusinessObjects, but leaves out created and deleted entries.
        /// </summary>
        public IEnumerable<BusinessObject> GetUpdatedBusinessObjects(string[] includeIfUpdated = null, string[] ignoreIfUpdated = null)
        {
            return UpdatedArgsList.OfType<BusinessObjectEventArgs>()
                .Where(x => includeIfUpdated == null || ((BusinessObjectUpdatedEventArgs)x).IsChanged(includeIfUpdated))
                .Where(x => ignoreIfUpdated == null || ((BusinessObjectUpdatedEventArgs)x).IsChangedExcept(ignoreIfUpdated))
                .Select(arg => arg.AffectedBusinessObject);
        }

	    #endregion

    }

    #endregion 

    #region BusinessObjectsClonedEventArgs

    [Serializable]
    public class BusinessObjectsClonedEventArgs : EventArgs
    {
        /// <summary>
        /// Filled through AddBusinessObjectClonedEventArgs as each object is cloned; the list
        /// itself is never replaced.
        /// </summary>
        public List<BusinessObjectClonedEventArgs> ClonedArgs { get; } = new List<BusinessObjectClonedEventArgs>();

        /// <summary>
        /// Each call asks JobFactory for the job by UID again; the result is not cached here.
        /// </summary>
        public Job GetDestinationJob() => JobFactory.GetFactory().GetJob(DestinationJobUID);

        public Guid DestinationJobUID { get; private set; }

        public BusinessObjectFactory Factory { get; private set; }

        /// <summary>
        /// Only the UID of destinationJob is stored, so the constructor needs a non-null job.
        /// </summary>
        public BusinessObjectsClonedEventArgs(Job destinationJob, BusinessObjectFactory factory)
        {
            DestinationJobUID = destinationJob.UID;
            Factory = factory;
        }

        internal void AddBusinessObjectClonedEventArgs(BusinessObjectClonedEventArgs e) => ClonedArgs.Add(e);
    }

    #endregion
}
