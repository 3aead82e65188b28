using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using TalvoNix.DataAccess;
using TalvoNix.DataFoundationServices;
using TalvoNix.JobServices;
using TalvoNix.ResourceServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.CostItemServices
{
    /// <summary>
    /// Factory class for RevenueTiming.
    /// </summary>
    public class RevenueTimingFactory : BareDescriptionFactory, IMergeableFactory, IStaticFactory, IBareBonesFactory, ILockedFactory
    {
        #region Shared Functions

        /// <summary>
        /// This function will only call once in the life of an application.
        /// </summary>
        public new static void Initialize()
        {
            mInstance.Init(new RevenueTiming(), "RevenueTimings");


            // The stored descriptions stay as the fixed English constants; only the displayed text
            // is replaced with the localized UI strings.
            mInstance.AddLocalizedColumnValues("Description", PercentCompleteDescription, UIContent.RevenueTimingDescriptionPercentComplete, StartDescription, UIContent.RevenueTimingDescriptionStart, FinishDescription, UIContent.RevenueTimingDescriptionFinish);
        }

        #endregion

        #region Construction

        /// <summary>
        /// Constructor. This is private to implement the Singleton pattern.
        /// </summary>
        private RevenueTimingFactory() { }

        /// <summary>
        /// Factory accessor method. Use this method instead of a constructor.
        /// </summary>
        public static RevenueTimingFactory GetFactory()
        {
            return mInstance;
        }
        #endregion

        #region Merging

        /// <summary>
        /// Indicates that business objects of this type are copied into new jobs.
        /// </summary>
        public override bool IsDataCopiedToNewJobs
        {
            get { return true; }
        }

        /// <summary>
        /// Indicates that business objects of this type are access controlled.
        /// </summary>
        public override bool IsAccessControlAllowed
        {
            get { return false; }
        }
        #endregion

        #region Creating, Getting and Deleting

        /// <summary>
        /// The create default method is responsible for creating a default new business object in the factory.
        /// All of the default values should get set by this function.
        /// </summary>
        protected override BusinessObject CreateDefaultBusinessObject(Job job)
        {
            // The default instance has an empty description, which matches none of the three
            // predefined timings.
            return CreateRevenueTiming(job, "");
        }

        /// <summary>
        /// Create a new revenue timing.
        /// </summary>
        public RevenueTiming CreateRevenueTiming(Job job, string description)
        {
            return (RevenueTiming)CreateBusinessObject(job, new CreateCommand(job, description), new BareDescriptionFactory.GetCommand(description));
        }

        /// <summary>
        /// Creates an existing BusinessObject with the specified parameters.
        /// </summary>
        protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
        {
            return new RevenueTiming(job, columnValues, this);
        }

        private class CreateCommand : BareDescriptionFactory.CreateCommand
        {
            public CreateCommand(Job job, string description) : base(job, description) { }

            public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
            {
                return new RevenueTiming(GetJob(), GetDescription(), (RevenueTimingFactory)factory);
            }
        }

        /// <summary>
        /// Gets the revenue timing for the specified job with the specified description.
        /// </summary>
        public RevenueTiming GetRevenueTiming(Job job, string description)
        {
            return (RevenueTiming)GetBusinessObject(job, "Description", description);
        }

        /// <summary>
        /// Gets the RevenueTiming from the given job with the given UID.
        /// </summary>
        public RevenueTiming GetRevenueTiming(Job job, Guid UID)
        {
            return (RevenueTiming)GetBusinessObject(job, UID);
        }
        #endregion

        #region Instance Variables

        internal const string PercentCompleteDescription = "Percent Complete";
        internal const string StartDescription = "Start";
        internal const string FinishDescription = "Finish";
        private static readonly RevenueTimingFactory mInstance = new RevenueTimingFactory();
        #endregion

        public RevenueTiming GetPercentCompleteRevenueTiming(Job job)
        {
            return GetRevenueTiming(job, PercentCompleteDescription);
        }

        public RevenueTiming GetStartRevenueTiming(Job job)
        {
            return GetRevenueTiming(job, StartDescription);
        }

        public RevenueTiming GetFinishRevenueTiming(Job job)
        {
            return GetRevenueTiming(job, FinishDescription);
        }

        #region BOF
        protected override void UpgradeData(Job job, string originalVersionNumber, bool isInternalRelease, DataTable table)
        {
            // An empty table gets the three predefined rows. They are added to the current table
            // in the data set, not to the table being upgraded. Their literal descriptions must
            // stay equal to the description constants for the lookups and Is flags to work.
            if (table.Rows.Count == 0)
            {
                DataTable currentTable = table.DataSet.Tables[TableName];

                var periodData = currentTable.NewRow();
                periodData["UID"] = Guid.NewGuid();
                periodData["Description"] = "Percent Complete";
                currentTable.Rows.Add(periodData);

                periodData = currentTable.NewRow();
                periodData["UID"] = Guid.NewGuid();
                periodData["Description"] = "Start";
                currentTable.Rows.Add(periodData);

                periodData = currentTable.NewRow();
                periodData["UID"] = Guid.NewGuid();
                periodData["Description"] = "Finish";
                currentTable.Rows.Add(periodData);
            }

            // Only data older than 2004.3 is deduplicated. The first row for each description is
            // kept, and later rows are deleted.
            if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "2004.3"))
            {
                //Remove rows whose description duplicates an earlier one
                StringDictionary seenDescriptions = new StringDictionary();
                ArrayList rowsToDelete = new ArrayList();
                foreach (DataRow row in table.Rows)
                {
                    // Rows that are already deleted or detached are skipped, so they neither claim
                    // a description nor get deleted twice.
                    if (row.RowState == DataRowState.Deleted || row.RowState == DataRowState.Detached)
                        continue;

                    string description = DataAccessManager.GetSafeDbString(row["Description"]);
                    if (seenDescriptions.ContainsKey(description))
                        rowsToDelete.Add(row);
                    else
                        seenDescriptions[description] = description;
                }
                // Deletion is deferred until after the scan so the row collection is not changed
                // while it is being enumerated.
                foreach (DataRow rowToDelete in rowsToDelete)
                {
                    rowToDelete.Delete();
                }
            }
        }
        #endregion
    }
}
