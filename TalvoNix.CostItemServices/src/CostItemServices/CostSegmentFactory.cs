/*
 * Manages cost segments, which are description-keyed records held in the "CostSegments" table,
 * through one shared factory instance. Initialize binds that instance to a prototype and the table
 * name. New segments are built by the nested CreateCommand and passed to the base
 * CreateBusinessObject together with a description-keyed GetCommand. Lookups go by description or
 * UID, and three shortcut getters fetch the fixed segments by their constant descriptions. When a
 * job's table is empty during data upgrade, it is seeded with those three segments under fixed
 * UIDs.
 */
using System;
using System.Data;
using TalvoNix.JobServices;

using System.Diagnostics.CodeAnalysis;

namespace TalvoNix.CostItemServices 
{
    public class CostSegmentFactory : BareDescriptionFactory 
    {
        #region Members 

        /// <summary>
        /// The constructor is private, so this is the only instance, and GetFactory hands it out.
        /// </summary>
        private static readonly CostSegmentFactory mInstance = new CostSegmentFactory();
        /// <summary>
        /// These fixed UIDs are written by UpgradeData, so a seeded segment gets the same UID in
        /// every job whose table it seeds.
        /// </summary>
        internal static readonly Guid DirectCostUid = new Guid("FCC64399-776E-4e5b-862E-24E401D68CED");
        internal static readonly Guid JobOverheadUid = new Guid("1A8D1B2E-1DC5-4856-8F5E-7D71F2F48F2A");
        internal static readonly Guid BusinessOverheadUid = new Guid("BF42CA60-A7E8-4808-B2AF-8D27B304D36D");
        /// <summary>
        /// These strings are both the seeded Description values and the keys used by the three
        /// shortcut getters, so renaming one stops those getters from matching rows that were
        /// already stored.
        /// </summary>
        public const string DirectCostDescription = "Direct Cost";
        public const string JobOverheadDescription = "Job Overhead";
        public const string BusinessOverheadDescription = "Business Overhead";

        #endregion

        #region Initialization 

        public static void Initialize()
        {
            mInstance.Init(new CostSegment(), "CostSegments");
        }

        /// <summary>
        /// Rebuilds a CostSegment from the job and description held by the base command, casting
        /// the factory it is given back to this type.
        /// </summary>
        private class CreateCommand : BareDescriptionFactory.CreateCommand 
        {
            public CreateCommand(Job job, string description) : base(job, description) {}

            #region IBusinessObjectFactoryCommands Members

            public override BusinessObject NewBusinessObject(BusinessObjectFactory factory) 
            {
                return new CostSegment(GetJob(), GetDescription(), (CostSegmentFactory) factory);
            }

            #endregion
        }

        private CostSegmentFactory() {}

        public static CostSegmentFactory GetFactory()
        {
            return mInstance;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// True here, so cost segments are carried into new jobs; DependentAssignmentFactory
        /// returns false for the same property.
        /// </summary>
        public override bool IsDataCopiedToNewJobs
        {
            get { return true; }
        }

        public override bool IsAccessControlAllowed
        {
            get { return false; }
        }

        /// <summary>
        /// The default segment is created with an empty description, not one of the three fixed
        /// descriptions.
        /// </summary>
        protected override BusinessObject CreateDefaultBusinessObject(Job job)
        {
            return CreateCostSegment(job, String.Empty);
        }

        #endregion

        #region Create

        public CostSegment CreateCostSegment(Job job, string description)
        {
            return (CostSegment)
                CreateBusinessObject(job, new CreateCommand(job, description), new GetCommand(description));
        }

        #endregion

        #region Accessors

        protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
        {
            return new CostSegment(job, columnValues, this);
        }
        
        /// <summary>
        /// Matches on the Description column, and the cast turns a null result into a null
        /// CostSegment.
        /// </summary>
        public CostSegment GetCostSegment(Job job, string description)
        {
            return (CostSegment) GetBusinessObject(job, "Description", description);
        }

        public CostSegment GetCostSegment(Job job, Guid UID)
        {
            return (CostSegment) GetBusinessObject(job, UID);
        }

        /// <summary>
        /// These three getters rely on the exact seeded descriptions, so a segment whose
        /// description was edited is no longer found by them.
        /// </summary>
        public CostSegment GetDirectCostSegment(Job job)
        {
            return GetCostSegment(job, DirectCostDescription);
        }

        public CostSegment GetBusinessOverheadSegment(Job job)
        {
            return GetCostSegment(job, BusinessOverheadDescription);
        }

        public CostSegment GetJobOverheadSegment(Job job)
        {
            return GetCostSegment(job, JobOverheadDescription);
        }

        #endregion

        #region Data Upgrade

        /// <summary>
        /// Adds the default cost segments when the table is empty.
        /// </summary>
        protected override void UpgradeData(Job job, string originalVersionNumber, bool isInternalRelease, DataTable table)
        {
            // Only an empty table is seeded, so a table that already has any rows, including rows
            // from a previous upgrade, is left as it is.
            if (table.Rows.Count == 0)
            {
                // The new rows go into the table named by this factory's TableName, looked up in
                // the same DataSet as the table passed in.
                DataTable csTable = table.DataSet.Tables[TableName];

                // Add Direct Cost
                DataRow segmentRow = csTable.NewRow();
                segmentRow["UID"] = DirectCostUid;
                segmentRow["Description"] = DirectCostDescription;
                csTable.Rows.Add(segmentRow);

                // Add Job Overhead
                segmentRow = csTable.NewRow();
                segmentRow["UID"] = JobOverheadUid;
                segmentRow["Description"] = JobOverheadDescription;
                csTable.Rows.Add(segmentRow);

                // Add Business Overhead
                segmentRow = csTable.NewRow();
                segmentRow["UID"] = BusinessOverheadUid;
                segmentRow["Description"] = BusinessOverheadDescription;
                csTable.Rows.Add(segmentRow);
            }
        }

        #endregion
    }
}
