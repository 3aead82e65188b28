using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

using TalvoNix.JobServices;
using TalvoNix.DataAccess;
using TalvoNix.UtilityServices.Configuration;
using TalvoNix.ResourceServices;

namespace TalvoNix.CostItemServices
{
    /// <summary>
    /// Factory for dependent assignments. It also copies assignments between jobs and upgrades
    /// older stored rows.
    /// </summary>
    public class DependentAssignmentFactory : BusinessObjectFactory
    {
        #region Fields

        private static readonly DependentAssignmentFactory mInstance = new DependentAssignmentFactory();

        #endregion 

        #region Intitalization

        public static void Initialize()
        {
            // Init must run before the singleton is used.
            mInstance.Init(new DependentAssignment(), "DependentAssignments");
        }

        #endregion 

        #region Dialogs 

        public override Type GetRegisterDialogType()
        {
            return null;
        }

        #endregion 

        #region Command classes 

        protected class GetCommand : BusinessObjectFactory.GetBusinessObjectCommand
        {
            public GetCommand() 
            {}
        }

        protected class CreateCommand : BusinessObjectFactory.CreateBusinessObjectCommand
        {
            private Job mJob = null;
            private DependentCostItemBase mDepCi = null;
            private BusinessObject mSource = null;
            private bool mIsStatic = false;
            
            public CreateCommand(Job job, DependentCostItemBase depCi, BusinessObject bo, bool isStatic)
            {
                mJob = job;
                mDepCi = depCi;
                mSource = bo;
                mIsStatic = isStatic;
            }
            
            public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
            {
                return new DependentAssignment(mJob, mDepCi, mSource, mIsStatic, (DependentAssignmentFactory)factory);
            }

            /// <summary>
            /// Every create makes a new row without looking for an existing one. Callers that must
            /// avoid duplicates check GetDependentAssignment first, as
            /// ReproduceDependentAssignments does.
            /// </summary>
            public override bool IsAlwaysCreateNew
            {
                get { return true; }
            }
        }

        #endregion 

        #region Singleton 

        private DependentAssignmentFactory() { }

        public static DependentAssignmentFactory GetFactory()
        {
            return mInstance;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// The generic new-job copy skips assignments. They are rebuilt explicitly by
        /// ReproduceDependentAssignments once both ends exist in the target job.
        /// </summary>
        public override bool IsDataCopiedToNewJobs
        {
            get { return false; }
        }

        protected override BusinessObject CreateDefaultBusinessObject(Job job)
        {
            // Assignments always need a dependent and a subject, so a default cannot be built.
            throw new NotSupportedException("DependentAssignments should never be created as 'default' bo's");
        }
        
        #endregion

        #region Create 

        public DependentAssignment CreateDependentAssignment(Job job, DependentCostItemBase dependentCostItem, BusinessObject bo, bool isStatic)
        {
            return (DependentAssignment)CreateBusinessObject(job,
                new CreateCommand(job, dependentCostItem, bo, isStatic),
                new GetCommand());
        }

        #endregion 

        #region Accessors 

        #region Factory Methods 

        public DependentAssignment GetDependentAssignment(Job job, Guid UID)
        {
            return (DependentAssignment)GetBusinessObject(job, UID);
        }

        #endregion 

        #region Static one-off get methods (don't cache results) 
        
        /// <summary>
        /// Matches on subject factory, subject UID and the static flag, and returns the first match
        /// or null. A static and a non-static link to the same subject are separate rows.
        /// </summary>
        public DependentAssignment GetDependentAssignment(Job job, 
            DependentCostItemBase dependentCostItem, BusinessObject bo, bool isStatic)
        {
            return GetBusinessObjects(job, "DependentCostItemUID", dependentCostItem.UID).OfType<DependentAssignment>()
                .FirstOrDefault(delegate(DependentAssignment ass)
                {
                    return (ass.SubjectFactory == bo.Factory) &&
                           (ass.SubjectItemUID == bo.UID) && (ass.IsStatic == isStatic);
                });
        }

        /// <summary>
        /// This ignores the static flag, so it can return both the static and the non-static link
        /// to the same subject.
        /// </summary>
        public IEnumerable<DependentAssignment> GetDependentAssignments(Job job,
            DependentCostItemBase dependentCostItem, BusinessObject bo)
        {
            return GetBusinessObjects(job, "DependentCostItemUID", dependentCostItem.UID).OfType<DependentAssignment>()
                .Where(delegate(DependentAssignment ass)
                {
                    return (ass.SubjectFactory == bo.Factory) && (ass.SubjectItemUID == bo.UID);
                });
        }

        /// <summary>
        /// Returns all the DependentAssignments for the given DependentCostItem.
        /// </summary>
        /// <param name="job">Job where you want to search</param>
        /// <param name="dependentCostItem">The Dependent</param>
        /// <returns>DependentAssignments or empty enumerable</returns>
        public IEnumerable<DependentAssignment> GetDependentAssignments(Job job,
            DependentCostItemBase dependentCostItem)
        {
            return GetBusinessObjects(job, "DependentCostItemUID", dependentCostItem.UID).OfType<DependentAssignment>();
        }

        #endregion 
        
        #endregion 

        #region Upgrade

        /// <summary>
        /// Filters DependentAssignments so those attached to non-auto-include CostItems are also non-auto-include.
        /// </summary>
        /// <param name="sourceJob">The job being cloned.</param>
        /// <param name="bareBones">If using low impact clone.</param>
        /// <param name="overwrite">If overwriting DAs in the source job.</param>
        protected override IEnumerable<BusinessObject> GetBusinessObjectsToClone(Job sourceJob, bool bareBones, bool overwrite)
        {
            var bos = base.GetBusinessObjectsToClone(sourceJob, bareBones, overwrite);

            // Only clones from a library job that are not bare-bones are filtered. Every other
            // clone keeps all assignments.
            if (sourceJob.IsLibraryJob && !bareBones)
            {
                return bos.OfType<DependentAssignment>()
                    .Where(delegate(DependentAssignment ass)
                    {
                        // An assignment is kept only when its dependent exists and is
                        // auto-include, and its subject exists.
                        DependentCostItemBase dependent = ass.Dependent;
                        if (dependent != null && dependent.IsAutoInclude)
                        {
                            BusinessObject subject = ass.SubjectItem;
                            // this little bit allows other possible subject factories to be eligible (like ResourcePrice)
                            if (subject != null)
                            {
                                // A subject that is not a CostItem has no auto-include flag and
                                // always passes. A CostItem subject must itself be auto-include.
                                if (!(subject is CostItem) || ((CostItem)subject).IsAutoInclude)
                                {
                                    return true;
                                }
                            }
                        }

                        return false;
                    });
            }

            return bos;
        }

        /// <summary>
        /// Reproduce the dependent assignments from the source job on the destination job for a set of cost items mapped in the dictionary.
        /// </summary>
        /// <param name="srcJob">Source job.</param>
        /// <param name="dstJob">Destination job.</param>
        /// <param name="businessObjectMap">Mapping between source jobs cost items and destination jobs cost items.</param>
        /// <returns>True if any static dependent assignments fail to copy, otherwise false.</returns>
        public bool ReproduceDependentAssignments(Job srcJob, Job dstJob, Dictionary<BusinessObject, 
            BusinessObject> businessObjectMap)
        {
            bool hasStaticFailures = false;

            if (businessObjectMap != null)
            {
                // Keys are walked in UID order so assignments are created in a repeatable order
                // for the same input.
                foreach (BusinessObject bo in businessObjectMap.Keys.OrderBy(ci => ci.UID))
                {
                    DependentCostItemBase dependentCi = bo as DependentCostItemBase;
                    if (dependentCi != null)
                    {
                        // The like cost item in the destination job is preferred. The map entry is
                        // only a fallback.
                        DependentCostItemBase dstDependentCostItem = dependentCi.GetLikeCostItem(dstJob) as DependentCostItemBase;
                        //if it can't be cloned get from the business object map
                        if (dstDependentCostItem == null) 
                        {
                            // The map value is used only when it is a dependent cost item. Other
                            // types give null and the key is skipped.
                            dstDependentCostItem = businessObjectMap[bo] as DependentCostItemBase;
                        }
                       
                        if (dstDependentCostItem != null &&
                            GetFactory().ReproduceDependentAssignments(srcJob, dstJob, dependentCi, dstDependentCostItem, businessObjectMap))
                        {
                            hasStaticFailures = true;
                        }
                    }
                }
            }

            return hasStaticFailures;
        }

        /// <summary>
        /// Takes the source dependent cost item and reproduces its assignments onto the desintation dependent cost item.
        /// </summary>
        /// <param name="srcDependentCostItem">The source Dependent Cost Item</param>
        /// <param name="dstDependentCostItem">The destination Dependent Cost Item</param>
        /// <returns>True if any static dependent assignments fail to copy, otherwise false.</returns>
        public bool ReproduceDependentAssignments(DependentCostItemBase srcDependentCostItem, DependentCostItemBase dstDependentCostItem)
        {
            bool hasStaticFailures = false;

            // Nothing happens when either item is null or both are the same object. The jobs are
            // taken from the items themselves, so they may be equal.
            if (srcDependentCostItem != null && dstDependentCostItem != null && srcDependentCostItem != dstDependentCostItem)
            {
                Job srcJob = srcDependentCostItem.JobAttachedTo;
                Job dstJob = dstDependentCostItem.JobAttachedTo;

                // Creations in the destination job are grouped in one batch.
                using (new BatchHelper(dstJob, this))
                {
                    hasStaticFailures = ReproduceDependentAssignments(srcJob, dstJob, srcDependentCostItem, dstDependentCostItem);
                }
            }

            return hasStaticFailures;
        }

        /// <summary>
        /// Reproduce the dependent assignments from the source job to the destination job.
        /// </summary>
        /// <param name="srcJob">The job where the source dependent cost items exist.</param>
        /// <param name="dstJob">The job where the destination depedent cost items to be switched</param>
        /// <returns>True if any static dependent assignments fail to copy, otherwise false.</returns>
        public bool ReproduceDependentAssignments(Job srcJob, Job dstJob)
        {
            bool hasStaticFailures = false;

            // Copying a job onto itself does nothing and returns false.
            if (srcJob != dstJob)
            {
                using (new BatchHelper(dstJob, this))
                {
                    foreach (DependentCostItemBase srcDependent in CostItemFactory.GetFactory().GetDependentCostItems(srcJob))
                    {
                        // Source dependents with no like instance in the destination job are
                        // skipped without being counted as failures.
                        DependentCostItemBase dstDependent = srcDependent.GetLikeInstance(dstJob, null) as DependentCostItemBase;
                        if (dstDependent != null)
                        {
                            if (ReproduceDependentAssignments(srcJob, dstJob, srcDependent, dstDependent))
                            {
                                hasStaticFailures = true;
                            }
                        }
                    }
                }
            }

            return hasStaticFailures;
        }

        /// <summary>
        /// Reproduce the dependent assignments from the source dependent cost item to the destination dependent cost item.
        /// </summary>
        /// <param name="srcDependentCostItem">The source dependent cost item.</param>
        /// <param name="dstDependentCostItem">The destination dependent cost item.</param>
        /// <returns>True if any static dependent assignments fail to copy, otherwise false.</returns>
        bool ReproduceDependentAssignments(Job srcJob, Job dstJob, DependentCostItemBase srcDependentCostItem, 
            DependentCostItemBase dstDependentCostItem)
        {
            return ReproduceDependentAssignments(srcJob, dstJob, srcDependentCostItem, dstDependentCostItem, null);
        }

        bool ReproduceDependentAssignments(
            Job srcJob,
            Job dstJob,
            DependentCostItemBase srcDependentCostItem,
            DependentCostItemBase dstDependentCostItem,
            Dictionary<BusinessObject, BusinessObject> subjectItemMap)
        {
            bool hasStaticFailures = false;

            // Within one job the subject is reused as is. Across jobs it must be resolved to the
            // destination job's counterpart.
            bool isSameJob = srcJob == dstJob;
            foreach (DependentAssignment ass in 
                GetBusinessObjects(srcJob, 
                    "DependentCostItemUID", srcDependentCostItem.UID).OfType<DependentAssignment>())
            {
                BusinessObject subject = ass.SubjectItem;
                if (subject != null)
                {
                    // If the source job is the library, don't clone relationships where the SubjectItem is not auto-include
                    if (subject is CostItem && srcJob.IsLibraryJob && !((CostItem)subject).IsAutoInclude) continue;

                    // If we are reproducing the relationship to another job, get the subject business object from that job
                    BusinessObject subjectJobSubject = isSameJob ? subject : subject.GetLikeInstance(dstJob, null);

                    // If it could not be cloned, use the map
                    if (subjectJobSubject == null && subjectItemMap != null && subjectItemMap.ContainsKey(subject)) 
                    {
                        subjectJobSubject = subjectItemMap[subject];
                    }

                    if (subjectJobSubject != null)
                    {
                        // This existence check prevents duplicates, since CreateCommand always
                        // creates a new row. A run repeated over the same items adds nothing.
                        if (GetDependentAssignment(dstJob,
                            dstDependentCostItem, subjectJobSubject, ass.IsStatic) == null)
                        {
                            CreateDependentAssignment(dstJob,
                                dstDependentCostItem, subjectJobSubject, ass.IsStatic);
                        }
                    }
                    else if (!isSameJob && ass.IsStatic) // we have a ASS on another job that cannot be cloned
                    {
                        hasStaticFailures = true;
                    }
                }
            }

            return hasStaticFailures;
        }

        #endregion 

        protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
        {
            return new DependentAssignment(job, columnValues, this);
        }

        protected override void UpgradeData(Job job, string originalVersionNumber, bool isInternalRelease, DataTable table)
        {
            // When the job needs unit of measure work, every live row becomes static. Deleted and
            // detached rows are skipped because writing to them would throw.
            if (job.NeedsUnitOfMeasureWork)
            {
                foreach (DataRow dr in table.Rows)
                {
                    if ((dr.RowState != DataRowState.Detached) && (dr.RowState != DataRowState.Deleted))
                    {
                        dr["IsStatic"] = true;
                    }
                }
            }

            // Older data could hold both a static and a non-static row for the same cost item
            // pair. The static row is removed and a single non-static row is kept.
            if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "2005.1"))
            {
                foreach (DataRow staticRow in table.Select("IsStatic=1"))
                {
                    // This query still uses the old CostItemUID column, which the 11.0.2 step
                    // below moves into SubjectItemUID.
                    DataRow[] nonStaticRow = table.Select(
                        string.Format("CostItemUID='{0}' AND DependentCostItemUID='{1}' AND IsStatic=0",
                        DataAccessManager.GetSafeDbGuid(staticRow["CostItemUID"]),
                        DataAccessManager.GetSafeDbGuid(staticRow["DependentCostItemUID"])));

                    if (nonStaticRow.Length > 0)
                    {
                        staticRow.Delete();

                        // If there is more than one, the query above gave bad results
                        for (int i = 1; i < nonStaticRow.Length; i++)
                        {
                            nonStaticRow[i].Delete();
                        }
                    }
                }
            }

            // Before 11.0.2 every subject was a cost item. The old CostItemUID is copied into
            // SubjectItemUID, and the table name is set to the cost item table.
            if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "11.0.2"))
            {
	            string costItemTableName = CostItemFactory.GetFactory().TableName;
	            foreach (DataRow dr in table.Rows)
	            {
	                if ((dr.RowState != DataRowState.Detached) && (dr.RowState != DataRowState.Deleted))
	                {
	                    // The old column may already be gone. In that case only the table name is
	                    // filled in.
	                    if (table.Columns.Contains("CostItemUID"))
	                    {
	                        dr["SubjectItemUID"] = DataAccessManager.GetSafeDbGuid(dr["CostItemUID"]);
	                    }
	                    dr["SubjectTableName"] = costItemTableName;
	                }
	            }
            }

            if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "11.0.5"))
            {
                // Assignments whose subject is a resource assembly are removed for data older than
                // 11.0.5.
                foreach (DataRow dr in table.Select(String.Format("SubjectTableName = {0}",
                            DataAccessManager.PrepForSql(ResourceAssemblyFactory.GetFactory().TableName))))
                {
                    dr.Delete();
                }
            }

            // Delete any DependentAssignments that have a missing subject table row
            foreach (DataRow dr in table.Rows.OfType<DataRow>().Where(r => r.RowState != DataRowState.Deleted && r.RowState != DataRowState.Detached))
            {
                string subjectTableName = DataAccessManager.GetSafeDbString(dr["SubjectTableName"]);
                Guid subjectItemUID = DataAccessManager.GetSafeDbGuid(dr["SubjectItemUID"]);

                // A row is dropped when its subject table name or UID is empty, or when the
                // subject table has no row with that UID. The check relies on a primary key on the
                // subject table for Rows.Find.
                if (string.IsNullOrEmpty(subjectTableName) || subjectItemUID == Guid.Empty || table.DataSet.Tables[subjectTableName].Rows.Find(subjectItemUID) == null)
                {
                    LogManager.Log(Level.Error, "DependentAssignmentFactory.UpgradeData(). Subject Row not found for: SubjectTableName='{0}' SubjectItemUID={1}. Dependent Assignment will be deleted.", subjectTableName, subjectItemUID);
                    dr.Delete();
                }
            }

        }
    }
}
