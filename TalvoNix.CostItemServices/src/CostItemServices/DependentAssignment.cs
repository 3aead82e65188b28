/*
 * Links a dependent cost item to a subject business object from any table, and stores that link as
 * four columns: the dependent's UID, the subject's UID, the subject's table name, and a static
 * flag. The constructor writes these columns directly from the objects it is given. Each property
 * reads the objects back lazily: it resolves the subject's factory from the stored table name and
 * fetches the subject and the dependent by UID. It fetches them again when the stored UID no
 * longer matches the cached object. GetLikeInstance and CloneTo map both ends into another job and
 * give null when either end has no counterpart there. Dispose drops the cached references.
 */
using System;
using System.Data;

using TalvoNix.JobServices;
using TalvoNix.DataAccess;
using TalvoNix.CostItemServices;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.CostItemServices
{
    [Serializable]
    public class DependentAssignment : BusinessObject
    {
        #region Fields 

        /// <summary>
        /// These three caches are filled on demand by SubjectFactory, SubjectItem and Dependent,
        /// and they are cleared in Dispose.
        /// </summary>
        private BusinessObjectFactory mSubjectFactory = null;
        private BusinessObject mSubjectItem = null;
        private DependentCostItemBase mDependent = null;

        #region DatabaseColumns

        // Note: FactoryName needs to be set because BusinessObjectManager will grab the singleton for
        // the TypeOf(DependentAssignment) which is the wrong type of factory, and this needs to know the right one.

        [DatabaseColumn("DependentCostItemUID", SqlDbType.UniqueIdentifier, 16, 
            FactoryName="TalvoNix.CostItemServices.CostItemFactory", IsOwner = true)]
        public Guid DependentCostItemUID
        {
            get { return GetColumnGuid("DependentCostItemUID"); }
            set { SetColumnValueDirect("DependentCostItemUID", value); }
        }

        [DatabaseColumn("SubjectItemUID", SqlDbType.UniqueIdentifier, 16, IsNullAllowed = false, IsOwner=true)]
        public Guid SubjectItemUID
        {
            get { return GetColumnGuid("SubjectItemUID"); }
            set { SetColumnValueDirect("SubjectItemUID", value); }
        }

        /// <summary>
        /// SubjectFactory uses this name to look up the subject's factory, so a wrong name leaves
        /// SubjectFactory and SubjectItem null.
        /// </summary>
        [DatabaseColumn("SubjectTableName", SqlDbType.NVarChar, 50, IsNullAllowed=false)]
        public string SubjectTableName
        {
            get { return GetColumnString("SubjectTableName"); }
            set { SetColumnValueDirect("SubjectTableName", value); }
        }
        
        /// <summary>
        /// The factory's lookups compare this flag, so a static and a non-static assignment between
        /// the same two objects count as separate records.
        /// </summary>
        [DatabaseColumn("IsStatic", SqlDbType.Bit, 1)]
        public bool IsStatic
        {
            get { return GetColumnBool("IsStatic"); }
            set { SetColumnValueDirect("IsStatic", value);}
        }

        #endregion 

        #endregion 

        #region Construction 

        /// <summary>
        /// DependentAssignmentFactory.Initialize passes this parameterless form to Init as its
        /// prototype.
        /// </summary>
        protected internal DependentAssignment() {}

        /// <summary>
        /// The constructor stores only the UIDs and the subject factory's table name, not
        /// references, and the lazy properties later rebuild the objects from these values.
        /// </summary>
        protected internal DependentAssignment(Job job, DependentCostItemBase dependentCostItem, BusinessObject subjectBusinessObject, 
            bool isStatic, DependentAssignmentFactory factory)
            : base(job, factory)
        {
            SetColumnValueDirect("DependentCostItemUID", dependentCostItem.UID);
            SetColumnValueDirect("SubjectItemUID", subjectBusinessObject.UID);
            SetColumnValueDirect("SubjectTableName", subjectBusinessObject.Factory.TableName);
            SetColumnValueDirect("IsStatic", isStatic);
        }

        /// <summary>
        /// Rebuilds an assignment from column values that have already been loaded, without
        /// touching the cached references.
        /// </summary>
        protected internal DependentAssignment(Job job, object[] columnValues, DependentAssignmentFactory factory) 
            : base(job, columnValues, factory)
        {
        }

        /// <summary>
        /// We need to null these references.  Since Dependent Assignments refers to the IWhateverOnTheOtherSide
        /// and the IwhateverOnTheOtherSide refers back to the DependentAssignments, the ref counting GC doesn't release the DA.
        /// </summary>
        protected override void Dispose()
        {
            mSubjectItem = null;
            mSubjectFactory = null;
            mDependent = null;
            base.Dispose ();
        }

        #endregion 

        #region Dialogs 

        public override Type GetRecordDialogType()
        {
            return null;
        }

        #endregion

        #region Others 

        public BusinessObjectFactory SubjectFactory
        {
            get
            {
                // A null lookup result is not treated as cached, so the lookup is tried again on
                // the next access.
                if (null == mSubjectFactory)
                {
                    mSubjectFactory = BusinessObjectManager.Instance.GetFactory(SubjectTableName);
                }

                return mSubjectFactory;
            }
        }

        public BusinessObject SubjectItem
        {
            get
            {
#pragma warning disable 618
                // The cache is refetched when the stored UID has changed, for example after
                // CloneTo writes a new SubjectItemUID on a clone.
                if (mSubjectItem == null || !mSubjectItem.UID.Equals(SubjectItemUID))
#pragma warning restore 618
                {
                    // If the UID is empty or no factory is found, nothing is fetched, and the
                    // field is returned as it stands, which is null on first access.
                    if (!SubjectItemUID.Equals(Guid.Empty) && (null != SubjectFactory))
                    {
                        mSubjectItem = SubjectFactory.GetBusinessObject(mJob, SubjectItemUID);
                    }
                }

                return mSubjectItem;
            }
        }

        public DependentCostItemBase Dependent
        {
            get
            {
#pragma warning disable 618
                if (mDependent == null || !mDependent.UID.Equals(DependentCostItemUID))
#pragma warning restore 618
                {
                    // The as cast yields null when the item found is not a DependentCostItemBase.
                    if (!DependentCostItemUID.Equals(Guid.Empty))
                    {
                        // This will cause it to recursively instantiate, so don't do this until we have then otherside SECURED dude.
                        mDependent = CostItemFactory.GetFactory().GetCostItem(mJob, DependentCostItemUID) as DependentCostItemBase;
                    }
                }

                return mDependent;
            }
        }

        #endregion
    
        #region Overrides

        public override string ToString()
        {
            // For example, a static assignment whose dependent's description is Fuel gives "Static
            // Dependent Assignment on 'Fuel' of ", followed by the subject's ToString.
            return string.Format("{0}Dependent Assignment on '{1}' of {2}", IsStatic ? "Static " :"", Dependent.Description, SubjectItem);
        }

        /// <summary>
        /// This returns null within the same job. Otherwise it maps the dependent first and then
        /// the subject, and asks the factory for an existing assignment that matches both mapped
        /// ends and IsStatic. That lookup returns the first match or null, so this method never
        /// creates an assignment.
        /// </summary>
        public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
        {
            DependentAssignment likeInstance = null;

            //Make sure the source and destination jobs are different
            if (job != mJob)
            {
                DependentCostItemBase ci = Dependent.GetLikeInstance(job, null) as DependentCostItemBase;
                if (null != ci)
                {
                    BusinessObject owner = SubjectItem.GetLikeInstance(job, null);
                    if (owner != null)
                    {
                        likeInstance = ((DependentAssignmentFactory)mFactory).GetDependentAssignment(job, ci, owner, IsStatic);
                    }
                }
            }

            return likeInstance;
        }

        /// <summary>
        /// Unlike GetLikeInstance, this method has no same-job check. After the base clone, the two
        /// UID columns are overwritten with the counterparts' UIDs: a subject with UID A whose
        /// counterpart has UID B gives a clone with SubjectItemUID B. If either end has no
        /// counterpart, the result is null and cloned stays false.
        /// </summary>
        public override BusinessObject CloneTo(Job job, bool isMove, out bool cloned)
        {
            DependentAssignment clone = null;
            cloned = false;

            DependentCostItemBase ci = Dependent.GetLikeInstance(job, null) as DependentCostItemBase;
            if (null != ci)
            {
                BusinessObject subject = SubjectItem.GetLikeInstance(job, null);
                if (null != subject)
                {
                    clone = (DependentAssignment)base.CloneTo(job, isMove, out cloned);
                    clone.DependentCostItemUID = ci.UID;
                    clone.SubjectItemUID = subject.UID;
                }
            }

            return clone;
        }

        #endregion
    }
}
