/*
 * Serializable wrappers that let lists of business objects and undelete data cross serialization
 * by identity instead of by content. MarshalledBusinessObjectArrayList saves the job code, the
 * table name and the object UIDs. It rebuilds the live objects lazily through JobFactory and
 * BusinessObjectManager. MarshalledUndeleteInfoArrayList holds an UndeleteInfo tree. Both can
 * rewrite stored UIDs when an object's UID changes. BusinessObjectRelation is a plain holder of
 * the names for a parent and child relation.
 */
using System;
using System.Collections;
using TalvoNix.UserInterface;

// WARNING:
// If you move these classes, you will break previously saved layouts due to the
// way serialization works
namespace TalvoNix.JobServices
{
    #region MarshalledBusinessObjectArrayList

    [Serializable]
    public class MarshalledBusinessObjectArrayList
    {
	    #region Private members

	    private string mJobCode;
	    private string mTableName;
	    private ArrayList mUids;
	    /// <summary>
	    /// Not serialized; after deserialization this is null until the Factory getter or
	    /// GetBusinessObjects resolves it from mTableName.
	    /// </summary>
	    [NonSerialized]
	    private BusinessObjectFactory mFactory;
	    [NonSerialized]
	    private ArrayList mBusinessObjects;

        /// <summary>
        /// This is set only by GetBusinessObjects when the list cannot be rebuilt in full.
        /// </summary>
        private bool mIsInvalid;

	    #endregion

	    #region Constructor for marshalling

	    /// <summary>
	    /// A null list leaves mUids null, so GetBusinessObjects returns null later. An empty list
	    /// gives empty UIDs and no job code or table.
	    /// </summary>
	    public MarshalledBusinessObjectArrayList(ArrayList businessObjects)
	    {       
		    if (businessObjects != null)
		    {
			    mBusinessObjects = businessObjects;

			    if (mBusinessObjects.Count == 0)
			    {
				    mUids = new ArrayList();
			    }
			    else
			    {
				    // The job code and the factory are taken from the first element only. All
				    // elements are assumed to share that job and that table, since one factory is
				    // used to resolve every UID.
				    mJobCode = ((BusinessObject) mBusinessObjects[0]).JobAttachedTo.Code;
				    mFactory = ((BusinessObject) mBusinessObjects[0]).Factory;
				    mTableName = mFactory.TableName;

				    mUids = new ArrayList(mBusinessObjects.Count);

				    foreach (BusinessObject bo in mBusinessObjects)
				    {
					    mUids.Add(bo.UID);
				    }
			    }
		    }

            mIsInvalid = false;
	    }

	    #endregion

	    #region Internal implementations
	    /// <summary>
	    /// The list is rebuilt only when no cached list exists, for example after deserialization
	    /// or UpdateBusinessObjectUID. Any list it builds is cached, even an empty or failed one,
	    /// so later calls return it without retrying.
	    /// </summary>
	    internal ArrayList GetBusinessObjects()
	    {           
            if (mBusinessObjects == null && mUids != null)
		    {
			    mBusinessObjects = new ArrayList(mUids.Count);
			    if (mUids.Count > 0)
			    {
				    Job job = JobFactory.GetFactory().GetJob(mJobCode);
				    // When the job is not loaded, the cached result stays an empty list and the
				    // wrapper is marked invalid.
				    if (!job.IsLoaded)
				    {
				       mIsInvalid = true;
				    }
				    else
				    {

					    BusinessObjectFactory factory = BusinessObjectManager.Instance.GetFactory(mTableName);

					    foreach (Guid uid in mUids)
					    {

						    BusinessObject bo = factory.GetBusinessObject(job, uid);
						    if (bo != null)
						    {
							    mBusinessObjects.Add(bo);
						    }
						    else
						    {
							    // This is all or nothing: one missing UID empties the whole list.
							    // For example, with three UIDs where the second is not found, the
							    // result is empty, not a list with one object.
							    mIsInvalid = true;
							    mBusinessObjects.Clear();
							    break;
						    }
					    }
				    }
			    }
		    }

		    return mBusinessObjects;
	    }

	

	    /// <summary>
	    /// Every occurrence of oldUID is replaced. The cached objects are dropped so that the next
	    /// GetBusinessObjects resolves the new UIDs.
	    /// </summary>
	    public void UpdateBusinessObjectUID(Guid oldUID, Guid newUID)
	    {
		    if (mUids != null)
		    {
			    for (int index = 0; index < mUids.Count; index ++)
			    {
				    if (((Guid) mUids[index]) == oldUID)
				    {                      
					    mUids[index] = newUID;
					    mBusinessObjects = null;
				    }
			    }
		    }
	    }
	    #endregion

	    #region Public properties
	    public string JobCode
	    {
		    get
		    {
			    return mJobCode;
		    }
	    }

	    public BusinessObjectFactory Factory
	    {
		    get
		    {
			    if (mFactory == null && mTableName != null)
			    {
				    mFactory = BusinessObjectManager.Instance.GetFactory(mTableName);
			    }

			    return mFactory;
		    }
	    }

        public bool IsInvalid
        {
            get
            {
                return mIsInvalid;
            }
        }

	    #endregion
    }
    #endregion //MarshalledBusinessObjectArrayList

    #region MarshalledUndeleteInfoArrayList

    [Serializable]
    public class MarshalledUndeleteInfoArrayList
    {

	    #region Private members

	    private ArrayList mUndeleteInfos;

	    #endregion

	    #region Constructor for marshalling

	    public MarshalledUndeleteInfoArrayList(ArrayList undeleteInfos)
	    {
		    mUndeleteInfos = undeleteInfos;
	    }

	    #endregion

	    #region Internal implementation

	    internal ArrayList GetUndeleteInfos()
	    {
		    return mUndeleteInfos;
	    }

	    internal void UpdateBusinessObjectUID(Guid oldUID, Guid newUID)
	    {
		    foreach (UndeleteInfo info in mUndeleteInfos)
		    {
			    RecurseUpdateBusinessObjectUids(info, oldUID, newUID);
		    }
	    }

	    /// <summary>
	    /// This walks the whole UndeleteInfo tree depth-first and rewrites matching column values
	    /// in place. Guid.Equals(object) matches only boxed Guid values, so a column holding the
	    /// UID as a string is left unchanged.
	    /// </summary>
	    private	void RecurseUpdateBusinessObjectUids(UndeleteInfo info, Guid oldUID, Guid newUID)
	    {
		    if (info != null)
		    {
			    if (info.ColumnValues != null)
			    {
				    for (int index = 0; index < info.ColumnValues.Length; index ++)
				    {
					    if (oldUID.Equals(info.ColumnValues[index]))
						    info.ColumnValues[index] = newUID;
				    }
			    }

			    if (info.ChildUndeleteInfos != null)
			    {
				    foreach (UndeleteInfo childInfo in info.ChildUndeleteInfos)
				    {
					    RecurseUpdateBusinessObjectUids(childInfo, oldUID, newUID);
				    }
			    }
		    }
	    }

	    #endregion
    }
    #endregion //MarshalledUndeleteInfoArrayList

    /// <summary>
    /// These are immutable relation names set once by the constructor; nothing here checks that the
    /// tables or columns exist.
    /// </summary>
    public class BusinessObjectRelation : IRelation
    {
        #region Private members
        private string mRelationName;
        private string mParentTableName;
        private string mParentColumnName;
        private string mChildTableName;
        private string mChildColumnName;
        #endregion

        public BusinessObjectRelation(string relationName, string parentTableName, string parentColumnName,
                                        string childTableName, string childColumnName)
        {
            mRelationName = relationName;
            mParentTableName = parentTableName;
            mParentColumnName = parentColumnName;
            mChildTableName = childTableName;
            mChildColumnName = childColumnName;
        }

        #region IRelation members
        public string RelationName
        {
            get { return mRelationName; }
        }
        public string ParentTableName
        {
            get { return mParentTableName; }
        }
        public string ParentColumnName
        {
            get { return mParentColumnName; }
        }
        public string ChildTableName
        {
            get { return mChildTableName; }
        }
        public string ChildColumnName
        {
            get { return mChildColumnName; }
        }
        #endregion

    }

}
