using System;
using System.Data;

using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;


namespace TalvoNix.TimesheetServices
{
    /// <summary>
    /// Factory for creating and accessing
    /// <see cref="TimesheetStatus"/> objects.
    /// </summary>
    /// <remarks>This factory is locked.</remarks>
    public class TimesheetStatusFactory : BareDescriptionFactory, IMergeableFactory, IStaticFactory, IBareBonesFactory, ILockedFactory, ICloudObsoleteFactory
    {
        #region Setup
        // Singleton.
        private static readonly TimesheetStatusFactory mInstance = new TimesheetStatusFactory();


        /// <summary>
        /// Initialize the factory at core initialization.
        /// </summary>
        public static void Initialize()
        {
            // Init must run before any lookup or create call on the factory, because it binds the
            // factory to the "TimesheetStatuses" table.
            mInstance.Init(new TimesheetStatus(), "TimesheetStatuses");
            // The stored Description values stay as the fixed English keys. The array alternates
            // key and localized text, so it must keep an even length and these pairs must stay in
            // order.
            mInstance.AddLocalizedColumnValues("Description", new string[] {
                "Approved", UIContent.TimesheetStatusApproved,
                "Pending", UIContent.TimesheetStatusPending,
                "Rejected", UIContent.TimesheetStatusRejected,
                "Submitted", UIContent.TimesheetStatusSubmitted
            });
        }


        /// <summary>
        /// The constructor is private so the static mInstance remains the only instance.
        /// </summary>
        private TimesheetStatusFactory() { }
        #endregion


        #region Factory Methods
        /// <summary>
        /// Gets the one and only instance of
        /// <see cref="TimesheetStatusFactory"/>.
        /// </summary>
        /// <returns>The factory for creating timesheet statuses.</returns>
        public static TimesheetStatusFactory GetFactory()
        {
            return mInstance;
        }


        #region Create
        /// <summary>
        /// Create a new <see cref="TimesheetStatus"/>
        /// that may or may not already exist.
        /// </summary>
        /// <remarks>
        /// No new record is actually written to the database until
        /// <see cref="BusinessObject.EndEdit()"/> is invoked on the returned business object.
        /// </remarks>
        /// <param name="job">The job.</param>
        /// <param name="description">The timesheet status's description.</param>
        /// <returns>A new <see cref="TimesheetStatus"/>.</returns>
        /// <exception cref="ExistingBusinessObjectException">
        /// If a <see cref="TimesheetStatus"/> already exists with the given <paramref name="description"/>.
        /// </exception>
        public TimesheetStatus CreateTimesheetStatus(Job job, string description)
        {
            // The GetCommand on the same description lets the base class detect an existing
            // status. In that case it throws ExistingBusinessObjectException rather than creating
            // a duplicate.
            return (TimesheetStatus)CreateBusinessObject(
                job,
                new CreateCommand(job, description),
                new GetCommand(description)
            );
        }


        /// <summary>
        /// Creates the specified default business object.
        /// </summary>
        /// <param name="job">The job.</param>
        /// <returns>The default business object.</returns>
        protected override BusinessObject CreateDefaultBusinessObject(Job job)
        {
            // The default object is a status with an empty description. It goes through the same
            // create path, including the duplicate check on description.
            return CreateTimesheetStatus(job, "");
        }


        class CreateCommand : BareDescriptionFactory.CreateCommand
        {
            public CreateCommand(Job job, string description)
                : base(job, description) { }


            public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
            {
                // The factory is cast to TimesheetStatusFactory, so this command assumes it is
                // only run by that factory.
                return new TimesheetStatus(GetJob(), GetDescription(), (TimesheetStatusFactory)factory);
            }
        }
        #endregion

        #region Get
        /// <summary>
        /// Gets the <see cref="TimesheetStatus"/> with the given
        /// description.
        /// </summary>
        /// <param name="job">The job to load the timesheet status from.</param>
        /// <param name="description">The timesheet status's description.</param>
        /// <returns>The timesheet status or <see langword="null"/> if it doesn't exist.</returns>
        public TimesheetStatus GetTimesheetStatus(Job job, string description)
        {
            return (TimesheetStatus)GetBusinessObject(job, "Description", description);
        }


        /// <summary>
        /// Gets the <see cref="TimesheetStatus"/>
        /// loaded from the repository job that matches the provided uid.
        /// </summary>
        /// <param name="job">The job to load the timesheet status from.</param>
        /// <param name="UID">The business object uid to load.</param>
        /// <returns>A related <see cref="TimesheetStatus"/>.</returns>
        public TimesheetStatus GetTimesheetStatus(Job job, Guid UID)
        {
            return (TimesheetStatus)GetBusinessObject(job, UID);
        }


        /// <summary>
        /// Creates the specified business object for the specified job with specified column values.
        /// </summary>
        /// <param name="job">The job.</param>
        /// <param name="columnValues">The column values.</param>
        /// <returns>A business object</returns>
        /// <remarks>
        /// This method is made available to derived classes that need to create their
        /// specialized business object for the specified job with specified column values.
        /// </remarks>
        protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
        {
            // columnValues comes from a loaded row and is handed straight to TimesheetStatus,
            // which is expected to read it in the table's column order.
            return new TimesheetStatus(job, columnValues, this);
        }


        /// <summary>
        /// Gets the <see cref="TimesheetStatus"/> with the
        /// description "Pending".
        /// </summary>
        /// <returns>"Pending" timesheet status or <see langword="null"/> if it doesn't exist.</returns>
        public TimesheetStatus GetPendingTimesheetStatus(Job job)
        {
            // This returns null when the job's data has no "Pending" row, so callers must check
            // the result. The same applies to the other named-status getters below.
            return GetTimesheetStatus(job, "Pending");
        }


        /// <summary>
        /// Gets the <see cref="TimesheetStatus"/> with the description "Submitted".
        /// </summary>
        /// <returns>"Submitted" timesheet status or <see langword="null"/> if it doesn't exist.</returns>
        public TimesheetStatus GetSubmittedTimesheetStatus(Job job)
        {
            return GetTimesheetStatus(job, "Submitted");
        }


        /// <summary>
        /// Gets the <see cref="TimesheetStatus"/> with the
        /// description "Rejected".
        /// </summary>
        /// <returns>"Rejected" timesheet status or <see langword="null"/> if it doesn't exist.</returns>
        public TimesheetStatus GetRejectedTimesheetStatus(Job job)
        {
            return GetTimesheetStatus(job, "Rejected");
        }


        /// <summary>
        /// Gets the <see cref="TimesheetStatus"/> with the
        /// description "Approved".
        /// </summary>
        /// <returns>"Approved" timesheet status or <see langword="null"/> if it doesn't exist.</returns>
        public TimesheetStatus GetApprovedTimesheetStatus(Job job)
        {
            return GetTimesheetStatus(job, "Approved");
        }
        #endregion

        /// <summary>
        /// Test the <paramref name="originalVersionNumber"/> against old data-structure
        /// versions and update the data accordingly.
        /// </summary>
        /// <param name="job">The job being opened.</param>
        /// <param name="originalVersionNumber">The original core version number.</param>
        /// <param name="isInternalRelease">If the original core is an internal version.</param>
        /// <param name="table">The data to operate against.</param>
        protected override void UpgradeData(Job job, string originalVersionNumber, bool isInternalRelease, DataTable table)
        {
            // Data prior to 2006.1 must have the new statuses inserted if they don't exist.
            if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "2006.1"))
            {
                // These four descriptions must match the keys used by the Get*TimesheetStatus
                // methods and the localized values in Initialize. If the names drift apart, the
                // lookups return null.
                CreateMissingDataRow(table, "Pending");
                CreateMissingDataRow(table, "Submitted");
                CreateMissingDataRow(table, "Rejected");
                CreateMissingDataRow(table, "Approved");
            }
        }


        /// <summary>
        /// Create a missing record (if not already there) for the specified
        /// <paramref name="description"/>.
        /// </summary>
        /// <param name="table">The source data.</param>
        /// <param name="description">The description to create if not defined.</param>
        private void CreateMissingDataRow(DataTable table, string description)
        {
            // The description is passed through PrepForSql before being put into the DataTable
            // filter expression, so the literal is formatted for the filter. A match on any
            // existing row means nothing is added, which lets the upgrade run more than once
            // without creating duplicates.
            if (table.Select("Description=" + DataAccessManager.PrepForSql(description)).Length == 0)
            {
                DataRow row = table.NewRow();

                // A fresh UID is assigned here because the new row has no other identity. Only UID
                // and Description are set, so the remaining columns keep the table's defaults.
                row["UID"] = Guid.NewGuid();
                row["Description"] = description;

                table.Rows.Add(row);
            }
        }
        #endregion
    }
}
