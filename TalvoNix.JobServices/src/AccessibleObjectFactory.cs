/*
 * Maintains, for each job, the table of securable UI items that roles can be given access to:
 * forms, tabs, tree nodes, menu commands and register commands. Items are fetched or created by
 * their action identifier string. Dropping a Role onto an item makes InsertBusinessObjects write
 * link rows through the role-assignment factory. When an older job loads, UpgradeData edits the
 * raw identifier strings in the DataTable, one guarded block per build and in ascending order, so
 * later blocks see what earlier ones wrote. After an upgraded library job loads,
 * UpdateAccessibleObjects recreates every registered item, then deletes leftover leaves and then
 * parents with no remaining children. Initialize must be called on the single instance first.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using TalvoNix.DataAccess;
using TalvoNix.JobServices.GUI;
using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;
using Action = TalvoNix.SecurityServices.Action;
using AppConfiguration = TalvoNix.UtilityServices.Configuration.AppConfiguration;

namespace TalvoNix.JobServices
{
    #region AccessibleObjectFactory Class

    /// <summary>
    /// Singleton factory for the securable items of a job, one row per ActionIdentifier. Roles are
    /// linked to these rows through RoleAccessibleObjectAssignmentFactory. It also rewrites stored
    /// identifiers when a job saved by an older build is loaded.
    /// </summary>
    public class AccessibleObjectFactory : BusinessObjectFactory, ILockedFactory
    {
        #region Protected Class

        /// <summary>
        /// Looks an existing object up by its ActionIdentifier column. CreateBusinessObject uses it
        /// together with CreateCommand.
        /// </summary>
        protected class GetCommand : GetBusinessObjectCommand
        {
            /// <summary>
            /// Puts the identifier into the base command's column-value map under the
            /// ActionIdentifier column. No other column is set, so the lookup this command
            /// describes matches on that one string. A null identifier is stored as given, because
            /// nothing checks it here.
            /// </summary>
            public GetCommand(string actionIdentifier)
            {
                mColumnValues[ColumnName.ActionIdentifier] = actionIdentifier;
            }
        }

        /// <summary>
        /// Builds a new AccessibleObject from the job, identifier, type and subcategory passed to
        /// the constructor.
        /// </summary>
        protected class CreateCommand : CreateBusinessObjectCommand
        {
            #region Private Members

            /// <summary>
            /// The job the new object is created in. It is handed unchanged to the AccessibleObject
            /// constructor in NewBusinessObject and can also be read back by subclasses through
            /// GetJob.
            /// </summary>
            private readonly Job mJob;
            /// <summary>
            /// The identifier the new row will carry. CreateAccessibleObject passes the same string
            /// to the GetCommand that goes with this command, so the create and the lookup refer to
            /// one identifier.
            /// </summary>
            private readonly string mActionIdentifier;
            /// <summary>
            /// Stored type string, for example "Command", "Destination" or "Register Command" as
            /// written by UpdateAccessibleObjects. It may be null or empty.
            /// CreateDefaultBusinessObject passes an empty string.
            /// </summary>
            private readonly string mAccessibleType;
            /// <summary>
            /// Stored subcategory, such as "Form", "Tab" or "Tree Node". It is null for command
            /// rows, because UpdateAccessibleObjects passes null for them.
            /// </summary>
            private readonly string mSubcategory;

            #endregion

            #region Constructors

            /// <summary>
            /// Only copies the four values into readonly fields. Nothing is checked or normalized,
            /// so a null or empty type or subcategory reaches the new object exactly as passed.
            /// </summary>
            public CreateCommand(Job job, string actionIdentifier, string accessibleType, string subcategory)
            {
                mJob = job;
                mActionIdentifier = actionIdentifier;
                mAccessibleType = accessibleType;
                mSubcategory = subcategory;
            }

            #endregion

            #region Overriding Methods

            /// <summary>
            /// Always builds a fresh object rather than reusing a match. CreateAccessibleObject
            /// checks for an existing identifier before it gets here.
            /// </summary>
            public override bool IsAlwaysCreateNew => true;

            /// <summary>
            /// The cast assumes the creating factory is an AccessibleObjectFactory, which holds
            /// when CreateAccessibleObject issues this command. Any other factory would make the
            /// cast throw InvalidCastException. The stored values are passed in the order job,
            /// identifier, type, subcategory, followed by the factory.
            /// </summary>
            public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
            {
                return new AccessibleObject(
                    mJob,
                    mActionIdentifier,
                    mAccessibleType,
                    mSubcategory,
                    (AccessibleObjectFactory)factory);
            }

            #endregion

            #region Protected Methods

            /// <summary>
            /// Exposes the stored job to subclasses of this command. The field itself is private
            /// and readonly, so it cannot change after construction.
            /// </summary>
            protected Job GetJob()
            {
                return mJob;
            }

            /// <summary>
            /// Exposes the identifier this command will create to subclasses. It is the same value
            /// the CreateAccessibleObject caller passed.
            /// </summary>
            protected string GetActionIdentifier()
            {
                return mActionIdentifier;
            }

            #endregion
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Must run before the factory is used, because it binds the instance to the
        /// "AccessibleObjects" table. The stored keys "Command", "Destination", "Register Command",
        /// "Form", "Tab" and "Tree Node" are the literal strings written by UpdateAccessibleObjects
        /// and UpgradeData. Renaming one here without renaming it there leaves those rows without a
        /// localized caption.
        /// </summary>
        public static void Initialize()
        {
            // Init receives a blank prototype object and the table name. The two localized-value
            // registrations below are then made on the same singleton instance.
            mInstance.Init(new AccessibleObject(), "AccessibleObjects");
            // The arguments alternate between stored value and localized caption after the column
            // name, so three pairs follow. "Destination" rows come from the destinations loop of
            // UpdateAccessibleObjects, "Register Command" rows from its factory loop, and
            // "Command" rows from its plain-action and controller loops.
            mInstance.AddLocalizedColumnValues(
                "AccessibleType",
                "Command", UIContent.AccessibleObjectTypeCommand,
                "Destination", UIContent.AccessibleObjectTypeDestination,
                "Register Command", UIContent.AccessibleObjectTypeRegisterCommand);
            // Same alternating layout for the Subcategory column. "Form" is written for a
            // top-level destination, and "Tab" or "Tree Node" for each of its children. Command
            // rows get a null subcategory, so none of these captions applies to them.
            mInstance.AddLocalizedColumnValues(
                ColumnName.Subcategory,
                "Form", UIContent.AccessibleObjectSubTypeForm,
                "Tab", UIContent.AccessibleObjectSubTypeTabPage,
                "Tree Node", UIContent.AccessibleObjectSubTypeTreeNode);
        }
        
        /// <summary>
        /// Returns the static instance created when the type loads. It is the same object before
        /// and after Initialize, so the returned reference never changes. Only the bindings Init
        /// sets up on it differ.
        /// </summary>
        public static AccessibleObjectFactory GetFactory()
        {
            return mInstance;
        }

        /// <summary>
        /// Because IsAccessControlAllowed is false, UpdateAccessibleObjects puts this dialog type
        /// into its hidden set. That keeps the dialog's own commands from appearing as register
        /// commands or as plain "Command" entries.
        /// </summary>
        public override Type GetRegisterDialogType()
        {
            return typeof(AccessibleObjectRegisterDialog);
        }

        /// <summary>
        /// The factory's own rows cannot be access-controlled. UpdateAccessibleObjects therefore
        /// puts its register dialog into the hidden set instead of creating "Register Command"
        /// entries for it.
        /// </summary>
        public override bool IsAccessControlAllowed => false;

        /// <summary>
        /// Only dropping a Role onto an AccessibleObject is accepted, and it is treated as a link.
        /// Every other pairing returns None.
        /// </summary>
        public override InsertActionFlags GetAllowedInsertAction(Job job, object source, object dest)
        {
            // Starts at None, so every pairing not matched below is refused. The test depends on
            // direction: dragging an AccessibleObject onto a Role also returns None.
            InsertActionFlags action = InsertActionFlags.None;
            if (source is Role && dest is AccessibleObject)
            {
                // Link means InsertBusinessObjects only adds assignment rows. Neither the role nor
                // the accessible object is copied or changed.
                action = InsertActionFlags.Link;
            }
            return action;
        }

        /// <summary>
        /// Get-or-create keyed on actionIdentifier, so calling it repeatedly for the same
        /// identifier gives one row. On an existing row the type and subcategory are overwritten
        /// with the passed values, which may be null. UpdateAccessibleObjects relies on this to
        /// both refresh survivors and keep them off the delete list.
        /// </summary>
        public AccessibleObject CreateAccessibleObject(Job job, string actionIdentifier, string accessibleType, string subcategory)
        {
            // The identifier lookup runs on every call, including the many calls
            // UpdateAccessibleObjects makes during a rebuild. That makes a rebuild cost one lookup
            // per registered destination, child and action.
            AccessibleObject accessibleObject = GetAccessibleObject(job, actionIdentifier);
            if (accessibleObject == null)
            {
                // New row: CreateCommand carries the values for the fresh object, and GetCommand
                // carries the identifier lookup that CreateBusinessObject is given with it. The
                // cast assumes the base returns an AccessibleObject, which
                // CreateCommand.NewBusinessObject produces.
                accessibleObject = (AccessibleObject)CreateBusinessObject(
                    job,
                    new CreateCommand(job, actionIdentifier, accessibleType, subcategory),
                    new GetCommand(actionIdentifier));
            }
            else
            {
                // Existing row: only type and subcategory are overwritten. The identifier, the key
                // and any role assignments stay as they were, so access already granted survives a
                // rebuild.
                accessibleObject.AccessibleType = accessibleType;
                accessibleObject.Subcategory = subcategory;
            }
            // The same instance is returned whether it was found or created. RemoveFromSortedList
            // then searches for this instance in the sorted deletion list.
            return accessibleObject;
        }

        /// <summary>
        /// Returns null when no row carries the identifier. CreateAccessibleObject takes that null
        /// to mean create, and DeleteObsoleteParentActions takes it to mean the child entry no
        /// longer exists.
        /// </summary>
        public AccessibleObject GetAccessibleObject(Job job, string actionIdentifier)
        {
            return (AccessibleObject)GetBusinessObject(job, ColumnName.ActionIdentifier, actionIdentifier);
        }

        /// <summary>
        /// Looks an object up by its key instead of its identifier string. The cast to
        /// AccessibleObject follows the same pattern as the identifier overload.
        /// </summary>
        public AccessibleObject GetAccessibleObject(Job job, Guid uid)
        {
            return (AccessibleObject)GetBusinessObject(job, uid);
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// The hook does no work on this factory's own data. It only asks TreeItemUtil to refresh
        /// its report list.
        /// </summary>
        protected override void PostInit()
        {
            TreeItemUtil.RefreshReportList();
        }

        /// <summary>
        /// The consumer returned here is this factory's ActionConsumer. UpdateAccessibleObjects
        /// never lists its actions, because that loop only runs for factories whose
        /// IsAccessControlAllowed is true.
        /// </summary>
        protected override BusinessObjectFactoryActionConsumer CreateActionConsumer()
        {
            return new AccessibleObjectFactoryActionConsumer(this);
        }

        /// <summary>
        /// The empty-identifier row gets an empty type, not a null one. So UpdateAccessibleObjects
        /// does not delete it at once; it becomes an ordinary deletion candidate unless some
        /// registered item recreates that identifier.
        /// </summary>
        protected override BusinessObject CreateDefaultBusinessObject(Job job)
        {
            // The default object is a get-or-create on the empty identifier. Every caller of this
            // method shares that single row instead of adding a new one each time.
            return CreateAccessibleObject(job, string.Empty, string.Empty, string.Empty);
        }

        /// <summary>
        /// Builds an object from the column values of a row that already exists in storage. The
        /// values go to the AccessibleObject constructor as they are, without the identifier lookup
        /// CreateAccessibleObject makes.
        /// </summary>
        protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
        {
            return new AccessibleObject(job, columnValues, this);
        }

        /// <summary>
        /// Outside cloud deployments, a role with no user accounts cannot be linked. The first such
        /// role shows an error and cancels the whole insert, so no roles in that batch are linked.
        /// Cloud deployments skip the check entirely and keep the base result.
        /// </summary>
        protected override bool PreInsertBusinessObjects(Job job, ArrayList parentObjects, ArrayList objects, InsertActionFlags action, Hashtable userResponses)
        {
            // The base checks run first. The code below can only turn a true result into false,
            // never a false one into true.
            var result = base.PreInsertBusinessObjects(job, parentObjects, objects, action, userResponses);

            if (!AppConfiguration.Instance.IsCloudDeployment)
            {
                // A false base result or a null list passes straight through without showing any
                // message.
                if (result && objects != null)
                {
                    // Roles are checked in list order and the loop stops at the first failure. For
                    // example, with role A (no users) listed before role B, only A's error is
                    // shown and B is never checked.
                    foreach (object o in objects)
                    {
                        // Entries that are not a Role are skipped. The pattern match tests the
                        // type and casts the entry in one step.
                        if (o is Role role && !IsAssignmentAllowed(role))
                        {
                            // The role itself fills the placeholder in the format string, so its
                            // ToString text appears in the message. The second argument is passed
                            // as null.
                            ErrorHandler.Instance.ShowError(
                                string.Format(UIContent.AccessibleObjectFactoryErrorNoUsersInRole, role),
                                null);
                            return false;
                        }
                    }
                }
            }

            // Reached in cloud deployments, and when every role in the list passed the check. In
            // both cases the base decision is returned unchanged.
            return result;
        }

        /// <summary>
        /// Here objects holds the dragged roles and parentObjects holds the target accessible
        /// objects. Each role is linked to every target, giving roles × targets assignments; for
        /// example, 2 roles onto 3 items gives up to 6.
        /// </summary>
        protected override ArrayList InsertBusinessObjects(Job job, ArrayList parentObjects, ArrayList objects, InsertActionFlags action, Hashtable userResponses)
        {
            // Holds only the assignments that were actually created. The caller gets an empty
            // list, not null, when nothing could be linked.
            ArrayList insertedObjects = new ArrayList();
            // Batches both this factory and the assignment factory, because the assignments are
            // written through the latter.
            using (new BatchHelper(job, new BusinessObjectFactory[] { this, RoleAccessibleObjectAssignmentFactory.GetFactory() } )) 
            {
                // Each dragged item is visited once. Items that are not roles produce no
                // assignments, because the as-cast below yields null for them.
                foreach (object o in objects)
                {
                    // A non-Role gives null, and the whole inner loop over targets is skipped for
                    // it.
                    Role role = o as Role;
                    if (role != null)
                    {
                        // For each role every target is tried, so the returned list is grouped by
                        // role and ordered by target within each role.
                        foreach (object p in parentObjects)
                        {
                            // Reset for every pair, so a failed or skipped target cannot add the
                            // previous pair's assignment a second time.
                            RoleAccessibleObjectAssignment assignment = null;
                            // A target that is not an AccessibleObject leaves assignment null, so
                            // nothing is added for that pair.
                            AccessibleObject dest = p as AccessibleObject;
                            if (dest != null)
                            {
                                // A failure on one pair is logged and skipped, so the remaining
                                // pairs are still linked. The failed pair is left out of the
                                // returned list.
                                try
                                {
                                    // Checked again here so a role with no users is never linked,
                                    // even when PreInsert was bypassed or the data changed in
                                    // between.
                                    if (IsAssignmentAllowed(role))
                                    {
                                        // The link is made from the two keys, the role's UID and
                                        // the target's UID. It is created through the assignment
                                        // factory inside the batch opened above.
                                        assignment = RoleAccessibleObjectAssignmentFactory.GetFactory().CreateRoleAccessibleObjectAssignment(job, role.UID, dest.UID);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // The exception is only logged. No message is shown, and the
                                    // loop goes on to the next pair.
                                    LogManager.Log(ex);
                                }
                            }
                            if (assignment != null)
                            {
                                insertedObjects.Add(assignment);
                            }
                        }
                    }
                }
            }
            // Returned after the using block has disposed the batch helper for both factories.
            return insertedObjects;
        }

        /// <summary>
        /// Cloud deployments always allow the link. Otherwise the role must have at least one
        /// user-account assignment in the job the role belongs to.
        /// </summary>
        internal bool IsAssignmentAllowed(Role role)
        {
            // Returns before any assignment query is made, so cloud deployments never consult
            // user-account assignments here.
            if (AppConfiguration.Instance.IsCloudDeployment)
            {
                return true;
            }

            // Counts the user-account assignments whose RoleUID equals this role's UID in
            // role.JobAttachedTo, which is not necessarily the job the insert runs in. Zero gives
            // false; one or more gives true.
            return UserAccountRoleAssignmentFactory.GetFactory().GetBusinessObjects(role.JobAttachedTo, ColumnName.RoleUID, role.UID).Count > 0;
        }

        /// <summary>
        /// The list must be sorted by the same comparison that BinarySearch uses, which is why
        /// UpdateAccessibleObjects calls Sort first. An object that is not in the list gives a
        /// negative index and is ignored. Only one matching entry is removed.
        /// </summary>
        private void RemoveFromSortedList(ArrayList list, AccessibleObject accessibleObject)
        {
            // ArrayList.BinarySearch compares with the elements' IComparable ordering, the same
            // one ArrayList.Sort used. A miss returns a negative number, the bitwise complement of
            // the insertion point.
            int index = list.BinarySearch(accessibleObject);
            if (index > -1)
            {
                // Removing by index keeps the remaining entries in sorted order, so later searches
                // in the same list stay valid.
                list.RemoveAt(index);
            }
        }

        /// <summary>
        /// Receives the build string the job was saved under. Each block is guarded by
        /// IsVersionOlder against a fixed build and the blocks run top to bottom, so an old job
        /// passes through every applicable block in turn. All edits go straight to DataTable rows;
        /// no business objects are created here.
        /// </summary>
        protected override void UpgradeData(Job job, string originalVersionNumber, bool isInternalRelease, DataTable table)
        {
            // Only jobs saved before this build enter. Every mapping matches a whole identifier,
            // never a prefix.
            if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "2006.1.1"))
            {
                // The long form also sets the type and category and writes the given subcategory.
                // A null subcategory still clears the column.
                UpgradeRow(table, "TimesheetRegisterDialog|Tools|RemoveJobCodes", "frmMainDialog|ToolsMenu|ToolsTimesheet|ToolsUnpublishToWarehouse", "Command", "Main Form", null, "Tools/Project Execution/Unpublish Jobs for Project Execution...");
                // These five commands move under a new PublishFromCurrentlyLoadedTimesheets group
                // and keep their final segment. The long form also sets the type to "Register
                // Command" and the subcategory to "Timesheets".
                UpgradeRow(table, "TimesheetRegisterDialog|Data|DataPublishAllApproved", "TimesheetRegisterDialog|Data|PublishFromCurrentlyLoadedTimesheets|DataPublishAllApproved", "Register Command", "Timesheet Warehouse", "Timesheets", "Data/Publish From Currently Loaded Timesheets.../Publish All Approved Timesheets");
                UpgradeRow(table, "TimesheetRegisterDialog|Data|DataPublishAllFlagged", "TimesheetRegisterDialog|Data|PublishFromCurrentlyLoadedTimesheets|DataPublishAllFlagged", "Register Command", "Timesheet Warehouse", "Timesheets", "Data/Publish From Currently Loaded Timesheets.../Publish All Flagged Timesheets");
                UpgradeRow(table, "TimesheetRegisterDialog|Data|DataPublishAllSelected", "TimesheetRegisterDialog|Data|PublishFromCurrentlyLoadedTimesheets|DataPublishAllSelected", "Register Command", "Timesheet Warehouse", "Timesheets", "Data/Publish From Currently Loaded Timesheets.../Publish All Selected Timesheets");
                UpgradeRow(table, "TimesheetRegisterDialog|Data|DataPublishApproved", "TimesheetRegisterDialog|Data|PublishFromCurrentlyLoadedTimesheets|DataPublishApproved", "Register Command", "Timesheet Warehouse", "Timesheets", "Data/Publish From Currently Loaded Timesheets.../Publish Unpublished Approved Timesheets");
                UpgradeRow(table, "TimesheetRegisterDialog|Data|DataPublishSelected", "TimesheetRegisterDialog|Data|PublishFromCurrentlyLoadedTimesheets|DataPublishSelected", "Register Command", "Timesheet Warehouse", "Timesheets", "Data/Publish From Currently Loaded Timesheets.../Publish Unpublished Selected Timesheets");
            }

            // Settings menu commands in this block become tree-node destinations in the options
            // and customize dialogs. The 11.0 block below then rewrites those same caption-based
            // identifiers to control names, so both steps apply to jobs older than 10.0.
            if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "10.0"))
            {
                // Trace: the Licenses menu row becomes
                // "OptionsDialogEx|System.Windows.Forms.TreeNode|Licenses" with type Destination
                // and subcategory Tree Node. In the next block it is renamed again to
                // "OptionsDialogEx|tnLicenses"; the type stays Destination and the subcategory is
                // cleared.
                UpgradeRow(table, "frmMainDialog|ToolsMenu|AttachmentConfiguration", "OptionsDialogEx|System.Windows.Forms.TreeNode|Attachment Settings", "Destination", "Settings", "Tree Node", "Attachment Settings");
                UpgradeRow(table, "frmMainDialog|ToolsMenu|ToolsLicenses", "OptionsDialogEx|System.Windows.Forms.TreeNode|Licenses", "Destination", "Settings", "Tree Node", "Licenses");
                UpgradeRow(table, "frmMainDialog|ToolsMenu|NetworkConfiguration", "OptionsDialogEx|System.Windows.Forms.TreeNode|Network", "Destination", "Settings", "Tree Node", "Network");
                UpgradeRow(table, "frmMainDialog|ToolsMenu|Options", "OptionsDialogEx|System.Windows.Forms.TreeNode|Options", "Destination", "Settings", "Tree Node", "Options");
                UpgradeRow(table, "frmMainDialog|ToolsMenu|ToolsTimesheet|ToolsConfigureTimesheets", "OptionsDialogEx|System.Windows.Forms.TreeNode|Timesheet Warehouse Settings", "Destination", "Settings", "Tree Node", "Timesheet Warehouse Settings");
                // Same conversion for the customize dialog. After the next block these two rows
                // end up as CustomizeDialog|tnColors and CustomizeDialog|tnTitles.
                UpgradeRow(table, "frmMainDialog|View|Colors|ColorsCustomize", "CustomizeDialog|System.Windows.Forms.TreeNode|Colors", "Destination", "Customize", "Tree Node", "Colors");
                UpgradeRow(table, "frmMainDialog|View|Titles|TitlesCustomize", "CustomizeDialog|System.Windows.Forms.TreeNode|Titles", "Destination", "Customize", "Tree Node", "Titles");
                // A rename that differs only in case. The identifier lookup has to treat these as
                // different strings, otherwise this line would match its own result.
                UpgradeRow(table, "frmMainDialog|Report|ReportJobFolderContentsFoundationSetupData|reportUnitsOfMeasure", "frmMainDialog|Report|ReportJobFolderContentsFoundationSetupData|ReportUnitsOfMeasure");

                // Report commands are moved one level down under a new group node, so the old flat
                // path becomes group|report.
                UpgradeRow(table, "frmMainDialog|Report|ReportJobFolderContentsPayItemAndProposalRegister|ReportPayItemSummary", "frmMainDialog|Report|ReportJobFolderContentsPayItemAndProposalRegister|PayItemReport|ReportPayItemSummary");
                UpgradeRow(table, "frmMainDialog|Report|ReportJobFolderContentsPayItemAndProposalRegister|ReportPayItemWithCIs", "frmMainDialog|Report|ReportJobFolderContentsPayItemAndProposalRegister|PayItemReport|ReportPayItemWithCIs");
                UpgradeRow(table, "frmMainDialog|Report|ReportJobFolderContentsPayItemAndProposalRegister|ReportPayItemWithProduction", "frmMainDialog|Report|ReportJobFolderContentsPayItemAndProposalRegister|PayItemReport|ReportPayItemWithProduction");

                // The quote summaries gain a ReportQuoteSummary level between the folder node and
                // the report itself.
                UpgradeRow(table, "frmMainDialog|Report|ReportJobFolderContentsQuotes|ReportQuoteSummaryAll", "frmMainDialog|Report|ReportJobFolderContentsQuotes|ReportQuoteSummary|ReportQuoteSummaryAll");
                UpgradeRow(table, "frmMainDialog|Report|ReportJobFolderContentsQuotes|ReportQuoteSummaryAwarded", "frmMainDialog|Report|ReportJobFolderContentsQuotes|ReportQuoteSummary|ReportQuoteSummaryAwarded");

                // The resource summary node gets a ReportResourceRegister level above it, and
                // every child is listed separately. Matching is by whole identifier, so renaming a
                // parent row never carries its children along.
                UpgradeRow(table, "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportResourceSummary", "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportResourceRegister|ReportResourceSummary");
                // Some final segments change during the move: ConstructionEquip becomes Equip
                // here, and InstalledMaterial becomes Material a little further on.
                UpgradeRow(table, "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportResourceSummary|ReportResourceSummaryConstructionEquip", "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportResourceRegister|ReportResourceSummary|ReportResourceSummaryEquip");
                UpgradeRow(table, "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportResourceSummary|ReportResourceSummaryInstalledEquip", "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportResourceRegister|ReportResourceSummary|ReportResourceSummaryInstalledEquip");
                UpgradeRow(table, "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportResourceSummary|ReportResourceSummaryInstalledMaterial", "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportResourceRegister|ReportResourceSummary|ReportResourceSummaryMaterial");
                UpgradeRow(table, "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportResourceSummary|ReportResourceSummaryLabor", "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportResourceRegister|ReportResourceSummary|ReportResourceSummaryLabor");
                UpgradeRow(table, "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportResourceSummary|ReportResourceSummaryRentedEquip", "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportResourceRegister|ReportResourceSummary|ReportResourceSummaryRentedEquip");
                UpgradeRow(table, "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportResourceSummary|ReportResourceSummarySupply", "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportResourceRegister|ReportResourceSummary|ReportResourceSummarySupply");
                UpgradeRow(table, "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportResourceSummary|ReportResourceSummaryUnique", "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportResourceRegister|ReportResourceSummary|ReportResourceSummaryUnique");

                // The parent node is renamed together with each child. Every child keeps its final
                // segment, except where the new name differs, for example Materials becomes
                // Material and Rental becomes RentedEquip.
                UpgradeRow(table, "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportJobFolderContentsResourceRateRegisterResourceRegisterBreakdown", "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportResourceRegister|ReportResourceBreakdown");
                UpgradeRow(table, "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportJobFolderContentsResourceRateRegisterResourceRegisterBreakdown|ReportResourceBreakdownEquip", "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportResourceRegister|ReportResourceBreakdown|ReportResourceBreakdownEquip");
                UpgradeRow(table, "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportJobFolderContentsResourceRateRegisterResourceRegisterBreakdown|ReportResourceBreakdownInstalledEquip", "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportResourceRegister|ReportResourceBreakdown|ReportResourceBreakdownInstalledEquip");
                UpgradeRow(table, "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportJobFolderContentsResourceRateRegisterResourceRegisterBreakdown|ReportResourceBreakdownLabor", "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportResourceRegister|ReportResourceBreakdown|ReportResourceBreakdownLabor");
                UpgradeRow(table, "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportJobFolderContentsResourceRateRegisterResourceRegisterBreakdown|ReportResourceBreakdownMaterials", "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportResourceRegister|ReportResourceBreakdown|ReportResourceBreakdownMaterial");
                UpgradeRow(table, "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportJobFolderContentsResourceRateRegisterResourceRegisterBreakdown|ReportResourceBreakdownRental", "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportResourceRegister|ReportResourceBreakdown|ReportResourceBreakdownRentedEquip");
                UpgradeRow(table, "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportJobFolderContentsResourceRateRegisterResourceRegisterBreakdown|ReportResourceBreakdownSupply", "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportResourceRegister|ReportResourceBreakdown|ReportResourceBreakdownSupply");
                UpgradeRow(table, "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportJobFolderContentsResourceRateRegisterResourceRegisterBreakdown|ReportResourceBreakdownUnique", "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportResourceRegister|ReportResourceBreakdown|ReportResourceBreakdownUnique");

                // Library counterpart of the resource summary moves. The summary node gains a
                // ReportLibraryResourceRegister parent, and the child names take the ReportLibrary
                // prefix.
                UpgradeRow(table, "frmMainDialog|Report|ReportLibModule|ReportLibModuleMasterResourceRateRegister|ReportLibModuleMasterResourceRateRegisterResourceRegisterSummary", "frmMainDialog|Report|ReportLibModule|ReportLibModuleMasterResourceRateRegister|ReportLibraryResourceRegister|ReportLibraryResourceSummary");
                UpgradeRow(table, "frmMainDialog|Report|ReportLibModule|ReportLibModuleMasterResourceRateRegister|ReportLibModuleMasterResourceRateRegisterResourceRegisterSummary|ReportLibraryResourceSummaryConstructionEquip", "frmMainDialog|Report|ReportLibModule|ReportLibModuleMasterResourceRateRegister|ReportLibraryResourceRegister|ReportLibraryResourceSummary|ReportLibraryResourceSummaryEquip");
                UpgradeRow(table, "frmMainDialog|Report|ReportLibModule|ReportLibModuleMasterResourceRateRegister|ReportLibModuleMasterResourceRateRegisterResourceRegisterSummary|ReportLibraryResourceSummaryInstalledEquip", "frmMainDialog|Report|ReportLibModule|ReportLibModuleMasterResourceRateRegister|ReportLibraryResourceRegister|ReportLibraryResourceSummary|ReportLibraryResourceSummaryInstalledEquip");
                UpgradeRow(table, "frmMainDialog|Report|ReportLibModule|ReportLibModuleMasterResourceRateRegister|ReportLibModuleMasterResourceRateRegisterResourceRegisterSummary|ReportLibraryResourceSummaryInstalledMaterial", "frmMainDialog|Report|ReportLibModule|ReportLibModuleMasterResourceRateRegister|ReportLibraryResourceRegister|ReportLibraryResourceSummary|ReportLibraryResourceSummaryMaterial");
                UpgradeRow(table, "frmMainDialog|Report|ReportLibModule|ReportLibModuleMasterResourceRateRegister|ReportLibModuleMasterResourceRateRegisterResourceRegisterSummary|ReportLibraryResourceSummaryLabor", "frmMainDialog|Report|ReportLibModule|ReportLibModuleMasterResourceRateRegister|ReportLibraryResourceRegister|ReportLibraryResourceSummary|ReportLibraryResourceSummaryLabor");
                UpgradeRow(table, "frmMainDialog|Report|ReportLibModule|ReportLibModuleMasterResourceRateRegister|ReportLibModuleMasterResourceRateRegisterResourceRegisterSummary|ReportLibraryResourceSummaryRentedEquip", "frmMainDialog|Report|ReportLibModule|ReportLibModuleMasterResourceRateRegister|ReportLibraryResourceRegister|ReportLibraryResourceSummary|ReportLibraryResourceSummaryRentedEquip");
                UpgradeRow(table, "frmMainDialog|Report|ReportLibModule|ReportLibModuleMasterResourceRateRegister|ReportLibModuleMasterResourceRateRegisterResourceRegisterSummary|ReportLibraryResourceSummarySupply", "frmMainDialog|Report|ReportLibModule|ReportLibModuleMasterResourceRateRegister|ReportLibraryResourceRegister|ReportLibraryResourceSummary|ReportLibraryResourceSummarySupply");
                UpgradeRow(table, "frmMainDialog|Report|ReportLibModule|ReportLibModuleMasterResourceRateRegister|ReportLibModuleMasterResourceRateRegisterResourceRegisterSummary|ReportLibraryResourceSummaryUnique", "frmMainDialog|Report|ReportLibModule|ReportLibModuleMasterResourceRateRegister|ReportLibraryResourceRegister|ReportLibraryResourceSummary|ReportLibraryResourceSummaryUnique");

                // The library breakdown nodes follow the same pattern, including Materials
                // becoming Material and Rental becoming RentedEquip.
                UpgradeRow(table, "frmMainDialog|Report|ReportLibModule|ReportLibModuleMasterResourceRateRegister|ReportLibModuleMasterResourceRateRegisterResourceRegisterBreakdown", "frmMainDialog|Report|ReportLibModule|ReportLibModuleMasterResourceRateRegister|ReportLibraryResourceRegister|ReportLibraryResourceBreakdown");
                UpgradeRow(table, "frmMainDialog|Report|ReportLibModule|ReportLibModuleMasterResourceRateRegister|ReportLibModuleMasterResourceRateRegisterResourceRegisterBreakdown|ReportLibraryResourceBreakdownEquip", "frmMainDialog|Report|ReportLibModule|ReportLibModuleMasterResourceRateRegister|ReportLibraryResourceRegister|ReportLibraryResourceBreakdown|ReportLibraryResourceBreakdownEquip");
                UpgradeRow(table, "frmMainDialog|Report|ReportLibModule|ReportLibModuleMasterResourceRateRegister|ReportLibModuleMasterResourceRateRegisterResourceRegisterBreakdown|ReportLibraryResourceBreakdownInstalledEquip", "frmMainDialog|Report|ReportLibModule|ReportLibModuleMasterResourceRateRegister|ReportLibraryResourceRegister|ReportLibraryResourceBreakdown|ReportLibraryResourceBreakdownInstalledEquip");
                UpgradeRow(table, "frmMainDialog|Report|ReportLibModule|ReportLibModuleMasterResourceRateRegister|ReportLibModuleMasterResourceRateRegisterResourceRegisterBreakdown|ReportLibraryResourceBreakdownLabor", "frmMainDialog|Report|ReportLibModule|ReportLibModuleMasterResourceRateRegister|ReportLibraryResourceRegister|ReportLibraryResourceBreakdown|ReportLibraryResourceBreakdownLabor");
                UpgradeRow(table, "frmMainDialog|Report|ReportLibModule|ReportLibModuleMasterResourceRateRegister|ReportLibModuleMasterResourceRateRegisterResourceRegisterBreakdown|ReportLibraryResourceBreakdownMaterials", "frmMainDialog|Report|ReportLibModule|ReportLibModuleMasterResourceRateRegister|ReportLibraryResourceRegister|ReportLibraryResourceBreakdown|ReportLibraryResourceBreakdownMaterial");
                UpgradeRow(table, "frmMainDialog|Report|ReportLibModule|ReportLibModuleMasterResourceRateRegister|ReportLibModuleMasterResourceRateRegisterResourceRegisterBreakdown|ReportLibraryResourceBreakdownRental", "frmMainDialog|Report|ReportLibModule|ReportLibModuleMasterResourceRateRegister|ReportLibraryResourceRegister|ReportLibraryResourceBreakdown|ReportLibraryResourceBreakdownRentedEquip");
                UpgradeRow(table, "frmMainDialog|Report|ReportLibModule|ReportLibModuleMasterResourceRateRegister|ReportLibModuleMasterResourceRateRegisterResourceRegisterBreakdown|ReportLibraryResourceBreakdownSupply", "frmMainDialog|Report|ReportLibModule|ReportLibModuleMasterResourceRateRegister|ReportLibraryResourceRegister|ReportLibraryResourceBreakdown|ReportLibraryResourceBreakdownSupply");
                UpgradeRow(table, "frmMainDialog|Report|ReportLibModule|ReportLibModuleMasterResourceRateRegister|ReportLibModuleMasterResourceRateRegisterResourceRegisterBreakdown|ReportLibraryResourceBreakdownUnique", "frmMainDialog|Report|ReportLibModule|ReportLibModuleMasterResourceRateRegister|ReportLibraryResourceRegister|ReportLibraryResourceBreakdown|ReportLibraryResourceBreakdownUnique");

                // The resource details reports only get a shorter parent name. Unlike the
                // breakdowns, their children keep the spellings Materials and Rental.
                UpgradeRow(table, "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportJobFolderContentsResourceRateRegisterResourceRateDetails", "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportResourceDetails");
                UpgradeRow(table, "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportJobFolderContentsResourceRateRegisterResourceRateDetails|ReportResourceDetailsEquip", "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportResourceDetails|ReportResourceDetailsEquip");
                UpgradeRow(table, "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportJobFolderContentsResourceRateRegisterResourceRateDetails|ReportResourceDetailsInstalledEquip", "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportResourceDetails|ReportResourceDetailsInstalledEquip");
                UpgradeRow(table, "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportJobFolderContentsResourceRateRegisterResourceRateDetails|ReportResourceDetailsLabor", "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportResourceDetails|ReportResourceDetailsLabor");
                UpgradeRow(table, "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportJobFolderContentsResourceRateRegisterResourceRateDetails|ReportResourceDetailsMaterials", "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportResourceDetails|ReportResourceDetailsMaterials");
                UpgradeRow(table, "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportJobFolderContentsResourceRateRegisterResourceRateDetails|ReportResourceDetailsRental", "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportResourceDetails|ReportResourceDetailsRental");
                UpgradeRow(table, "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportJobFolderContentsResourceRateRegisterResourceRateDetails|ReportResourceDetailsSupply", "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportResourceDetails|ReportResourceDetailsSupply");
                UpgradeRow(table, "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportJobFolderContentsResourceRateRegisterResourceRateDetails|ReportResourceDetailsUnique", "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportResourceDetails|ReportResourceDetailsUnique");

                // Library details mirror the job-folder details: shorter parent, and the final
                // segments carried over unchanged.
                UpgradeRow(table, "frmMainDialog|Report|ReportLibModule|ReportLibModuleMasterResourceRateRegister|ReportLibModuleMasterResourceRateRegisterResourceRateDetails", "frmMainDialog|Report|ReportLibModule|ReportLibModuleMasterResourceRateRegister|ReportLibraryResourceDetails");
                UpgradeRow(table, "frmMainDialog|Report|ReportLibModule|ReportLibModuleMasterResourceRateRegister|ReportLibModuleMasterResourceRateRegisterResourceRateDetails|ReportLibraryResourceDetailsEquip", "frmMainDialog|Report|ReportLibModule|ReportLibModuleMasterResourceRateRegister|ReportLibraryResourceDetails|ReportLibraryResourceDetailsEquip");
                UpgradeRow(table, "frmMainDialog|Report|ReportLibModule|ReportLibModuleMasterResourceRateRegister|ReportLibModuleMasterResourceRateRegisterResourceRateDetails|ReportLibraryResourceDetailsInstalledEquip", "frmMainDialog|Report|ReportLibModule|ReportLibModuleMasterResourceRateRegister|ReportLibraryResourceDetails|ReportLibraryResourceDetailsInstalledEquip");
                UpgradeRow(table, "frmMainDialog|Report|ReportLibModule|ReportLibModuleMasterResourceRateRegister|ReportLibModuleMasterResourceRateRegisterResourceRateDetails|ReportLibraryResourceDetailsLabor", "frmMainDialog|Report|ReportLibModule|ReportLibModuleMasterResourceRateRegister|ReportLibraryResourceDetails|ReportLibraryResourceDetailsLabor");
                UpgradeRow(table, "frmMainDialog|Report|ReportLibModule|ReportLibModuleMasterResourceRateRegister|ReportLibModuleMasterResourceRateRegisterResourceRateDetails|ReportLibraryResourceDetailsMaterials", "frmMainDialog|Report|ReportLibModule|ReportLibModuleMasterResourceRateRegister|ReportLibraryResourceDetails|ReportLibraryResourceDetailsMaterials");
                UpgradeRow(table, "frmMainDialog|Report|ReportLibModule|ReportLibModuleMasterResourceRateRegister|ReportLibModuleMasterResourceRateRegisterResourceRateDetails|ReportLibraryResourceDetailsRental", "frmMainDialog|Report|ReportLibModule|ReportLibModuleMasterResourceRateRegister|ReportLibraryResourceDetails|ReportLibraryResourceDetailsRental");
                UpgradeRow(table, "frmMainDialog|Report|ReportLibModule|ReportLibModuleMasterResourceRateRegister|ReportLibModuleMasterResourceRateRegisterResourceRateDetails|ReportLibraryResourceDetailsSupply", "frmMainDialog|Report|ReportLibModule|ReportLibModuleMasterResourceRateRegister|ReportLibraryResourceDetails|ReportLibraryResourceDetailsSupply");
                UpgradeRow(table, "frmMainDialog|Report|ReportLibModule|ReportLibModuleMasterResourceRateRegister|ReportLibModuleMasterResourceRateRegisterResourceRateDetails|ReportLibraryResourceDetailsUnique", "frmMainDialog|Report|ReportLibModule|ReportLibModuleMasterResourceRateRegister|ReportLibraryResourceDetails|ReportLibraryResourceDetailsUnique");

                // The assembly reports are regrouped under new register nodes. The old leaf
                // becomes a Summary or Breakdown child of its node.
                UpgradeRow(table, "frmMainDialog|Report|ReportResourceAssemblies|ReportResourceAssembly", "frmMainDialog|Report|ReportResourceAssemblies|ReportResourceAssemblyRegister|ReportResourceAssemblySummary");
                UpgradeRow(table, "frmMainDialog|Report|ReportResourceAssemblies|ReportResourceBreakdownAssembly", "frmMainDialog|Report|ReportResourceAssemblies|ReportResourceAssemblyRegister|ReportResourceAssemblyBreakdown");
                // Here the library assembly group node itself is renamed, and the next two
                // mappings rename its children to match.
                UpgradeRow(table, "frmMainDialog|Report|ReportLibModule|ReportLibraryResourceAssemblies", "frmMainDialog|Report|ReportLibModule|ReportLibraryResourceAssemblyRegister");
                UpgradeRow(table, "frmMainDialog|Report|ReportLibModule|ReportLibraryResourceAssemblies|ReportResourceAssemblyLibrary", "frmMainDialog|Report|ReportLibModule|ReportLibraryResourceAssemblyRegister|ReportLibraryResourceAssemblySummary");
                UpgradeRow(table, "frmMainDialog|Report|ReportLibModule|ReportLibraryResourceAssemblies|ReportLibraryResourceBreakdownAssembly", "frmMainDialog|Report|ReportLibModule|ReportLibraryResourceAssemblyRegister|ReportLibraryResourceAssemblyBreakdown");

                // The utilization summary reports move under a new ReportResourceUtilization
                // group. The same Materials and Rental renames apply to the children.
                UpgradeRow(table, "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportJobFolderContentsResourceRateRegisterResourceUtilizationSummary", "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportResourceUtilization|ReportResourceUtilizationSummary");
                UpgradeRow(table, "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportJobFolderContentsResourceRateRegisterResourceUtilizationSummary|ReportResourceUtilizationSummaryEquip", "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportResourceUtilization|ReportResourceUtilizationSummary|ReportResourceUtilizationSummaryEquip");
                UpgradeRow(table, "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportJobFolderContentsResourceRateRegisterResourceUtilizationSummary|ReportResourceUtilizationSummaryInstalledEquip", "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportResourceUtilization|ReportResourceUtilizationSummary|ReportResourceUtilizationSummaryInstalledEquip");
                UpgradeRow(table, "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportJobFolderContentsResourceRateRegisterResourceUtilizationSummary|ReportResourceUtilizationSummaryLabor", "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportResourceUtilization|ReportResourceUtilizationSummary|ReportResourceUtilizationSummaryLabor");
                UpgradeRow(table, "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportJobFolderContentsResourceRateRegisterResourceUtilizationSummary|ReportResourceUtilizationSummaryMaterials", "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportResourceUtilization|ReportResourceUtilizationSummary|ReportResourceUtilizationSummaryMaterial");
                UpgradeRow(table, "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportJobFolderContentsResourceRateRegisterResourceUtilizationSummary|ReportResourceUtilizationSummaryRental", "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportResourceUtilization|ReportResourceUtilizationSummary|ReportResourceUtilizationSummaryRentedEquip");
                UpgradeRow(table, "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportJobFolderContentsResourceRateRegisterResourceUtilizationSummary|ReportResourceUtilizationSummarySupply", "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportResourceUtilization|ReportResourceUtilizationSummary|ReportResourceUtilizationSummarySupply");
                UpgradeRow(table, "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportJobFolderContentsResourceRateRegisterResourceUtilizationSummary|ReportResourceUtilizationSummaryUnique", "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportResourceUtilization|ReportResourceUtilizationSummary|ReportResourceUtilizationSummaryUnique");

                // The with-cost-items variant moves under the same utilization group with the
                // shorter WithCIs name. Its children are renamed one by one.
                UpgradeRow(table, "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportJobFolderContentsResourceRateRegisterResourceUtilizationwithEmployedCostItems", "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportResourceUtilization|ReportResourceUtilizationWithCIs");
                UpgradeRow(table, "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportJobFolderContentsResourceRateRegisterResourceUtilizationwithEmployedCostItems|ReportResourceUtilizationWithCIsEquip", "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportResourceUtilization|ReportResourceUtilizationWithCIs|ReportResourceUtilizationWithCIsEquip");
                UpgradeRow(table, "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportJobFolderContentsResourceRateRegisterResourceUtilizationwithEmployedCostItems|ReportResourceUtilizationWithCIsInstalledEquip", "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportResourceUtilization|ReportResourceUtilizationWithCIs|ReportResourceUtilizationWithCIsInstalledEquip");
                UpgradeRow(table, "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportJobFolderContentsResourceRateRegisterResourceUtilizationwithEmployedCostItems|ReportResourceUtilizationWithCIsLabor", "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportResourceUtilization|ReportResourceUtilizationWithCIs|ReportResourceUtilizationWithCIsLabor");
                UpgradeRow(table, "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportJobFolderContentsResourceRateRegisterResourceUtilizationwithEmployedCostItems|ReportResourceUtilizationWithCIsMaterials", "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportResourceUtilization|ReportResourceUtilizationWithCIs|ReportResourceUtilizationWithCIsMaterial");
                UpgradeRow(table, "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportJobFolderContentsResourceRateRegisterResourceUtilizationwithEmployedCostItems|ReportResourceUtilizationWithCIsRental", "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportResourceUtilization|ReportResourceUtilizationWithCIs|ReportResourceUtilizationWithCIsRentedEquip");
                UpgradeRow(table, "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportJobFolderContentsResourceRateRegisterResourceUtilizationwithEmployedCostItems|ReportResourceUtilizationWithCIsSupply", "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportResourceUtilization|ReportResourceUtilizationWithCIs|ReportResourceUtilizationWithCIsSupply");
                UpgradeRow(table, "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportJobFolderContentsResourceRateRegisterResourceUtilizationwithEmployedCostItems|ReportResourceUtilizationWithCIsUnique", "frmMainDialog|Report|ReportJobFolderContentsResourceRateRegister|ReportResourceUtilization|ReportResourceUtilizationWithCIs|ReportResourceUtilizationWithCIsUnique");
                // The assembly utilization reports move under ReportResourceUtilizationAssembly
                // and take the ReportAssembly prefix.
                UpgradeRow(table, "frmMainDialog|Report|ReportResourceAssemblies|ReportResourceUtilizationSummaryAssembly", "frmMainDialog|Report|ReportResourceAssemblies|ReportResourceUtilizationAssembly|ReportAssemblyUtilizationSummary");
                UpgradeRow(table, "frmMainDialog|Report|ReportResourceAssemblies|ReportResourceUtilizationWithCIsAssembly", "frmMainDialog|Report|ReportResourceAssemblies|ReportResourceUtilizationAssembly|ReportAssemblyUtilizationWithCIs");

                // Export commands move out from under ReportExport to top-level Export groups. The
                // trailing "1" is dropped from most names.
                UpgradeRow(table, "frmMainDialog|Report|ReportExport|GenerateBudget1", "frmMainDialog|Report|ExportBudget1|BudgetWorksheet|GenerateBudget1");
                // Both budget worksheet commands go under ExportBudget1|BudgetWorksheet. The next
                // mapping then lifts ExportBudget1 itself directly under Report.
                UpgradeRow(table, "frmMainDialog|Report|ReportExport|GenerateBudgetEOS1", "frmMainDialog|Report|ExportBudget1|BudgetWorksheet|GenerateBudgetEOS1");
                UpgradeRow(table, "frmMainDialog|Report|ReportExport|ExportBudget1", "frmMainDialog|Report|ExportBudget1");
                UpgradeRow(table, "frmMainDialog|Report|ReportExport|ExportBudget1|CSVBudgetExport1", "frmMainDialog|Report|ExportBudget1|CSVBudgetExport");
                UpgradeRow(table, "frmMainDialog|Report|ReportExport|ExportBudget1|ExportAmericanContractor1", "frmMainDialog|Report|ExportBudget1|ExportAmericanContractor");
                UpgradeRow(table, "frmMainDialog|Report|ReportExport|ExportBudget1|ExportASystems1", "frmMainDialog|Report|ExportBudget1|ExportASystems");
                UpgradeRow(table, "frmMainDialog|Report|ReportExport|ExportBudget1|ExportBidTek1", "frmMainDialog|Report|ExportBudget1|ExportBidTekViewpoint");
                UpgradeRow(table, "frmMainDialog|Report|ReportExport|ExportBudget1|ExportBidTekViewpoint1", "frmMainDialog|Report|ExportBudget1|ExportBidtekVision");
                UpgradeRow(table, "frmMainDialog|Report|ReportExport|ExportBudget1|ExportCGC1", "frmMainDialog|Report|ExportBudget1|ExportCGC");
                UpgradeRow(table, "frmMainDialog|Report|ReportExport|ExportBudget1|ExportCGC35A1", "frmMainDialog|Report|ExportBudget1|ExportCGC35");
                UpgradeRow(table, "frmMainDialog|Report|ReportExport|ExportBudget1|ExportCheetah1", "frmMainDialog|Report|ExportBudget1|ExportCheetah");
                UpgradeRow(table, "frmMainDialog|Report|ReportExport|ExportBudget1|ExportCheetahAwarded1", "frmMainDialog|Report|ExportBudget1|ExportCheetahAwarded");
                UpgradeRow(table, "frmMainDialog|Report|ReportExport|ExportBudget1|ExportCMIC1", "frmMainDialog|Report|ExportBudget1|ExportCMIC");
                UpgradeRow(table, "frmMainDialog|Report|ReportExport|ExportBudget1|ExportCoins1", "frmMainDialog|Report|ExportBudget1|ExportCoins");
                UpgradeRow(table, "frmMainDialog|Report|ReportExport|ExportBudget1|ExportComputerEase1", "frmMainDialog|Report|ExportBudget1|ExportComputerEase");
                UpgradeRow(table, "frmMainDialog|Report|ReportExport|ExportBudget1|ExportComputerEaseOrig1", "frmMainDialog|Report|ExportBudget1|ExportComputerEaseOrig");
                UpgradeRow(table, "frmMainDialog|Report|ReportExport|ExportBudget1|ExportContrAcct1", "frmMainDialog|Report|ExportBudget1|ExportContrAcct");
                UpgradeRow(table, "frmMainDialog|Report|ReportExport|ExportBudget1|ExportCP1", "frmMainDialog|Report|ExportBudget1|ExportCP");
                UpgradeRow(table, "frmMainDialog|Report|ReportExport|ExportBudget1|ExportDexter1", "frmMainDialog|Report|ExportBudget1|ExportDexter");
                UpgradeRow(table, "frmMainDialog|Report|ReportExport|ExportBudget1|ExportExplorer1", "frmMainDialog|Report|ExportBudget1|ExportExplorer");
                UpgradeRow(table, "frmMainDialog|Report|ReportExport|ExportBudget1|ExportFerrell1", "frmMainDialog|Report|ExportBudget1|ExportFerrell");
                UpgradeRow(table, "frmMainDialog|Report|ReportExport|ExportBudget1|ExportFoundation1", "frmMainDialog|Report|ExportBudget1|ExportFoundation");
                UpgradeRow(table, "frmMainDialog|Report|ReportExport|ExportBudget1|ExportHardHat1", "frmMainDialog|Report|ExportBudget1|ExportHardHat");
                UpgradeRow(table, "frmMainDialog|Report|ReportExport|ExportBudget1|ExportJDEdwards1", "frmMainDialog|Report|ExportBudget1|ExportJDEdwards");
                UpgradeRow(table, "frmMainDialog|Report|ReportExport|ExportBudget1|ExportJonas1", "frmMainDialog|Report|ExportBudget1|ExportJonas");
                UpgradeRow(table, "frmMainDialog|Report|ReportExport|ExportBudget1|ExportMasterBuilder1", "frmMainDialog|Report|ExportBudget1|ExportMasterBuilder");
                UpgradeRow(table, "frmMainDialog|Report|ReportExport|ExportBudget1|ExportMaxwell1", "frmMainDialog|Report|ExportBudget1|ExportMaxwell");
                UpgradeRow(table, "frmMainDialog|Report|ReportExport|ExportBudget1|ExportMaxwellEstilink1", "frmMainDialog|Report|ExportBudget1|ExportMaxwellEstilink");
                UpgradeRow(table, "frmMainDialog|Report|ReportExport|ExportBudget1|ExportPromation1", "frmMainDialog|Report|ExportBudget1|ExportPromation");
                UpgradeRow(table, "frmMainDialog|Report|ReportExport|ExportBudget1|ExportQuickBooks1", "frmMainDialog|Report|ExportBudget1|ExportQuickBooks");
                UpgradeRow(table, "frmMainDialog|Report|ReportExport|ExportBudget1|ExportTimberline1", "frmMainDialog|Report|ExportBudget1|ExportTimberline");
                // Only the last character is removed here, so a name ending in 5411 ends in 541.
                UpgradeRow(table, "frmMainDialog|Report|ReportExport|ExportBudget1|ExportTimberline5411", "frmMainDialog|Report|ExportBudget1|ExportTimberline541");
                UpgradeRow(table, "frmMainDialog|Report|ReportExport|ExportBudget1|XMLBudgetExport1", "frmMainDialog|Report|ExportBudget1|XmlBudgetExport");
                // The timesheet exports leave ReportExport for a top-level ExportTimesheet1 group.
                // Most of them drop a trailing 1.
                UpgradeRow(table, "frmMainDialog|Report|ReportExport|ExportTimesheet1", "frmMainDialog|Report|ExportTimesheet1");
                UpgradeRow(table, "frmMainDialog|Report|ReportExport|ExportTimesheet1|ACTimesheetExport1", "frmMainDialog|Report|ExportTimesheet1|ACTimesheetExport");
                UpgradeRow(table, "frmMainDialog|Report|ReportExport|ExportTimesheet1|ACTimesheetWizard1", "frmMainDialog|Report|ExportTimesheet1|ACTimesheetWizard");
                UpgradeRow(table, "frmMainDialog|Report|ReportExport|ExportTimesheet1|BidTekTimesheetExport1", "frmMainDialog|Report|ExportTimesheet1|BidTekTimesheetExport");
                UpgradeRow(table, "frmMainDialog|Report|ReportExport|ExportTimesheet1|CGC35TimesheetExport1", "frmMainDialog|Report|ExportTimesheet1|CGC35TimesheetExport");
                UpgradeRow(table, "frmMainDialog|Report|ReportExport|ExportTimesheet1|CGCTimesheetExport1", "frmMainDialog|Report|ExportTimesheet1|CGCTimesheetExport");
                UpgradeRow(table, "frmMainDialog|Report|ReportExport|ExportTimesheet1|CheetahTimesheetExport1", "frmMainDialog|Report|ExportTimesheet1|CheetahTimesheetExport");
                UpgradeRow(table, "frmMainDialog|Report|ReportExport|ExportTimesheet1|ComputerEaseTimesheetExport1", "frmMainDialog|Report|ExportTimesheet1|ComputerEaseTimesheetExport");
                UpgradeRow(table, "frmMainDialog|Report|ReportExport|ExportTimesheet1|ContrAcctTimesheetExport1", "frmMainDialog|Report|ExportTimesheet1|ContrAcctTimesheetExport");
                UpgradeRow(table, "frmMainDialog|Report|ReportExport|ExportTimesheet1|CPTimesheetExport1", "frmMainDialog|Report|ExportTimesheet1|CPTimesheetExport");
                UpgradeRow(table, "frmMainDialog|Report|ReportExport|ExportTimesheet1|CSVTimesheetExport1", "frmMainDialog|Report|ExportTimesheet1|CSVTimesheetExport");
                UpgradeRow(table, "frmMainDialog|Report|ReportExport|ExportTimesheet1|DexterChaneyTimesheetExport1", "frmMainDialog|Report|ExportTimesheet1|DexterChaneyTimesheetExport");
                UpgradeRow(table, "frmMainDialog|Report|ReportExport|ExportTimesheet1|ExplorerTimesheetExport1", "frmMainDialog|Report|ExportTimesheet1|ExplorerTimesheetExport");
                UpgradeRow(table, "frmMainDialog|Report|ReportExport|ExportTimesheet1|TimberlineTimesheetExport1", "frmMainDialog|Report|ExportTimesheet1|TimberlineTimesheetExport");
                UpgradeRow(table, "frmMainDialog|Report|ReportExport|ExportTimesheet1|TimesheetExportPromation1", "frmMainDialog|Report|ExportTimesheet1|TimesheetExportPromation");
                UpgradeRow(table, "frmMainDialog|Report|ReportExport|ExportTimesheet1|TimesheetXMLExport1", "frmMainDialog|Report|ExportTimesheet1|TimesheetExportXML");
                // The XML import is placed in a separate ImportTimesheet1 group, not in the export
                // group it came from.
                UpgradeRow(table, "frmMainDialog|Report|ReportExport|ExportTimesheet1|TimesheetXMLImport1", "frmMainDialog|Report|ImportTimesheet1|TimesheetImportXML");

                // The three schedule exports are moved under a new ExportSchedule1|ReportExportMPX
                // group.
                UpgradeRow(table, "frmMainDialog|Report|ReportExport|ReportExportMPX", "frmMainDialog|Report|ExportSchedule1|ReportExportMPX|ReportExportMPXProject");
                UpgradeRow(table, "frmMainDialog|Report|ReportExport|ReportExportMPXDrarotro", "frmMainDialog|Report|ExportSchedule1|ReportExportMPX|ReportExportMPXDrarotro");
                UpgradeRow(table, "frmMainDialog|Report|ReportExport|ReportExportMPXSureTrak", "frmMainDialog|Report|ExportSchedule1|ReportExportMPX|ReportExportMPXSureTrak");

                // These custom entries are renamed in place under ReportCustom. The group path
                // stays the same and only the final segment changes.
                UpgradeRow(table, "frmMainDialog|Report|ReportCustom|CustomReportCGC1", "frmMainDialog|Report|ReportCustom|CustomExportCGC34Valmeto");
                UpgradeRow(table, "frmMainDialog|Report|ReportCustom|CustomReportCGC35A", "frmMainDialog|Report|ReportCustom|CustomExportCGC35Valmeto");
                UpgradeRow(table, "frmMainDialog|Report|ReportCustom|CustomExportCGC1", "frmMainDialog|Report|ReportCustom|CustomExportCGC34Bay");
                UpgradeRow(table, "frmMainDialog|Report|ReportCustom|CustomExportCGC35A", "frmMainDialog|Report|ReportCustom|CustomExportCGC35Bay");
                UpgradeRow(table, "frmMainDialog|Report|ReportCustom|TimesheetExportGEAC", "frmMainDialog|Report|ReportCustom|TimesheetExportTeltenixCustom");
            }

            // Identifiers built from a form name plus its window caption, or a tab or tree-node
            // caption, are rewritten to the form name alone or to form|control name. This keeps
            // them from depending on visible, translatable text.
            if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "11.0"))
            {
                // Renaming a row also clears its subcategory, because the short overload passes a
                // null subcategory.
                UpgradeRow(table, "AccessibleObjectRegisterDialog|Access Control Register", "AccessibleObjectRegisterDialog");
                // Form rows drop their caption: "Dialog|Caption" becomes just the dialog name.
                // Type and category stay, because the short overload passes null for them.
                UpgradeRow(table, "AccountRecordDialog|Account Record", "AccountRecordDialog");
                UpgradeRow(table, "ActualResourceRecordDialog|Employee Record", "ActualResourceRecordDialog");
                UpgradeRow(table, "ActualResourceRegisterDialog|Employees & Machines Register", "ActualResourceRegisterDialog");
                // Tab pages stored as dialog, control type and caption become dialog|control name.
                // The control name comes from this mapping, not from the caption.
                UpgradeRow(table, "ActualResourceRegisterDialog|System.Windows.Forms.TabPage|Employees Register", "ActualResourceRegisterDialog|tabPageEmployees");
                UpgradeRow(table, "ActualResourceRegisterDialog|System.Windows.Forms.TabPage|Groups Register", "ActualResourceRegisterDialog|tabPageGroups");
                UpgradeRow(table, "ActualResourceRegisterDialog|System.Windows.Forms.TabPage|Machines Register", "ActualResourceRegisterDialog|tabPageMachines");
                UpgradeRow(table, "AddCutLogRecordDialog|PBS Change Record", "AddCutLogRecordDialog");
                UpgradeRow(table, "AddCutLogRegisterDialog|PBS Changes Register", "AddCutLogRegisterDialog");
                UpgradeRow(table, "AttachmentRegisterDialog|Attachments Register", "AttachmentRegisterDialog");
                UpgradeRow(table, "AutoPriceCustomDialog|Auto Price Custom Preferences Record", "AutoPriceCustomDialog");
                UpgradeRow(table, "BareDescriptionRecordDialog|Tag Record", "BareDescriptionRecordDialog");
                UpgradeRow(table, "BondCostItemDialog|Bond Cost Item Record", "BondCostItemDialog");
                UpgradeRow(table, "BrowserDialog|HD Job Explorer", "BrowserDialog");
                UpgradeRow(table, "BusinessTaxDialog|PRICE % ADD-ON Record", "BusinessTaxDialog");
                UpgradeRow(table, "CashFlowDialog|Cash Flow", "CashFlowDialog");
                UpgradeRow(table, "CompareAwardDialog|Quote Comparison & Award", "CompareAwardDialog");
                UpgradeRow(table, "CompetitorRecordDialog|Competitor Record", "CompetitorRecordDialog");
                UpgradeRow(table, "ContactRecordDialog|Address Book Record", "ContactRecordDialog");
                // The new name does not have to resemble the caption; this tab maps to tabPage3.
                UpgradeRow(table, "ContactRecordDialog|System.Windows.Forms.TabPage|Default Quotes", "ContactRecordDialog|tabPage3");
                UpgradeRow(table, "ContactRegisterDialog|Address Book Register", "ContactRegisterDialog");
                UpgradeRow(table, "CostItemDialog|Cost Item Record", "CostItemDialog");
                UpgradeRow(table, "CostItemRegisterDialog|Cost Breakdown Structure (CBS) Register", "CostItemRegisterDialog");
                UpgradeRow(table, "CostItemTrackingRecordDialog|Job Tracking Record", "CostItemTrackingRecordDialog");
                UpgradeRow(table, "CustomizeDialog|Customize", "CustomizeDialog");
                // Tree nodes map to control names with a tn prefix. These mappings also catch the
                // rows the previous block created from menu commands.
                UpgradeRow(table, "CustomizeDialog|System.Windows.Forms.TreeNode|Colors", "CustomizeDialog|tnColors");
                UpgradeRow(table, "CustomizeDialog|System.Windows.Forms.TreeNode|Cost Categories", "CustomizeDialog|tnCostCategories");
                UpgradeRow(table, "CustomizeDialog|System.Windows.Forms.TreeNode|Job Folder Tags", "CustomizeDialog|tnJobFolderTags");
                UpgradeRow(table, "CustomizeDialog|System.Windows.Forms.TreeNode|Man Hour Factors", "CustomizeDialog|tnManHourFactors");
                UpgradeRow(table, "CustomizeDialog|System.Windows.Forms.TreeNode|PBS", "CustomizeDialog|tnPbs");
                UpgradeRow(table, "CustomizeDialog|System.Windows.Forms.TreeNode|Titles", "CustomizeDialog|tnTitles");
                UpgradeRow(table, "DefaultSellerSettingRecordDialog|Default Quote Record", "DefaultSellerSettingRecordDialog");
                UpgradeRow(table, "DependentCostItemDialog|Dependent Cost Item Record", "DependentCostItemDialog");
                UpgradeRow(table, "EmployeeTimeRegisterDialog|Timesheet Details Register", "EmployeeTimeRegisterDialog");
                UpgradeRow(table, "ExcelDialog|Microsoft Excel", "ExcelDialog");
                UpgradeRow(table, "FoundationDataDialog|Foundation Setup Data", "FoundationDataDialog");
                UpgradeRow(table, "FoundationDataDialog|System.Windows.Forms.TabPage|Account Codes Register", "FoundationDataDialog|tabpgAccounts1");
                UpgradeRow(table, "FoundationDataDialog|System.Windows.Forms.TabPage|Currencies Register", "FoundationDataDialog|tabpgCurrencies");
                UpgradeRow(table, "FoundationDataDialog|System.Windows.Forms.TabPage|Geographic Areas Register", "FoundationDataDialog|tabpgGeographicAreas");
                UpgradeRow(table, "FoundationDataDialog|System.Windows.Forms.TabPage|Organizational Categories Register", "FoundationDataDialog|tabpgOrgCategories");
                UpgradeRow(table, "FoundationDataDialog|System.Windows.Forms.TabPage|Payroll Types Register", "FoundationDataDialog|tabpgPayrollCodes");
                UpgradeRow(table, "FoundationDataDialog|System.Windows.Forms.TabPage|Quote Group Tags Register", "FoundationDataDialog|tabpgQuoteTags");
                UpgradeRow(table, "FoundationDataDialog|System.Windows.Forms.TabPage|Resource Files Register", "FoundationDataDialog|tabpgResourceFiles");
                UpgradeRow(table, "FoundationDataDialog|System.Windows.Forms.TabPage|Tags Register", "FoundationDataDialog|tabTags");
                UpgradeRow(table, "FoundationDataDialog|System.Windows.Forms.TabPage|Timesheet Add-ons Register", "FoundationDataDialog|tabpgTimesheetAddOns");
                UpgradeRow(table, "FoundationDataDialog|System.Windows.Forms.TabPage|Units of Measure Register", "FoundationDataDialog|tabpgUnitMeasure");
                UpgradeRow(table, "FoundationDataDialog|System.Windows.Forms.TabPage|Wage Zones Register", "FoundationDataDialog|tabpgWageZones");
                UpgradeRow(table, "FoundationDataDialog|System.Windows.Forms.TabPage|Weather Tags Register", "FoundationDataDialog|tabpgWeatherTags");
                UpgradeRow(table, "FoundationDataDialog|System.Windows.Forms.TabPage|Worker's Comp Register", "FoundationDataDialog|tabpgWorkersComp");
                // Only the main form's own row matches here. Its menu commands already use the
                // frmMainDialog prefix without a caption, so they are not touched.
                UpgradeRow(table, "frmMainDialog|Main Form", "frmMainDialog");
                UpgradeRow(table, "FuelCostRecordDialog|Fuel Cost Record", "FuelCostRecordDialog");
                UpgradeRow(table, "HaulCalculatorDialog|Haul Calculator", "HaulCalculatorDialog");
                UpgradeRow(table, "JobProgressDetailRecordDialog|Job Tracking Detail Record", "JobProgressDetailRecordDialog");
                UpgradeRow(table, "JobProgressRegisterDialog|Job Tracking Register", "JobProgressRegisterDialog");
                UpgradeRow(table, "JobProgressRegisterDialog|System.Windows.Forms.TabPage|Accounts Tracking Register", "JobProgressRegisterDialog|tabAccounts");
                UpgradeRow(table, "JobProgressRegisterDialog|System.Windows.Forms.TabPage|Cost Items Tracking Register", "JobProgressRegisterDialog|tabCostItems");
                UpgradeRow(table, "JobPropertiesDialog|Job Properties", "JobPropertiesDialog");
                UpgradeRow(table, "JobPropertiesDialog|System.Windows.Forms.TabPage|Cash Flow", "JobPropertiesDialog|tabpgCashFlow");
                UpgradeRow(table, "JobPropertiesDialog|System.Windows.Forms.TabPage|Competitors Register", "JobPropertiesDialog|tabpgCompetitors");
                UpgradeRow(table, "JobPropertiesDialog|System.Windows.Forms.TabPage|Cost Basis", "JobPropertiesDialog|tabpgCostBasis");
                UpgradeRow(table, "JobPropertiesDialog|System.Windows.Forms.TabPage|Cover Sheet", "JobPropertiesDialog|tabpgCoverSheet");
                UpgradeRow(table, "JobPropertiesDialog|System.Windows.Forms.TabPage|Fuel Cost Register", "JobPropertiesDialog|tabpgFuelCost");
                // The mapping is by stored caption, not by similar names: the Job Folder Tags tab
                // maps to tabpgOptional, and the Job Tracking tab maps to tabpgPaymentTerms.
                UpgradeRow(table, "JobPropertiesDialog|System.Windows.Forms.TabPage|Job Folder Tags", "JobPropertiesDialog|tabpgOptional");
                UpgradeRow(table, "JobPropertiesDialog|System.Windows.Forms.TabPage|Job Tracking", "JobPropertiesDialog|tabpgPaymentTerms");
                UpgradeRow(table, "JobPropertiesDialog|System.Windows.Forms.TabPage|Minority Setup", "JobPropertiesDialog|tabpgMinoritySetup");
                UpgradeRow(table, "JobPropertiesDialog|System.Windows.Forms.TabPage|Overview", "JobPropertiesDialog|tabpgOverVw");
                UpgradeRow(table, "JobPropertiesDialog|System.Windows.Forms.TabPage|Pricing", "JobPropertiesDialog|tabpgPricing");
                UpgradeRow(table, "JobPropertiesDialog|System.Windows.Forms.TabPage|Schedule", "JobPropertiesDialog|tabpgSchedule");
                UpgradeRow(table, "JobPropertiesDialog|System.Windows.Forms.TabPage|Security", "JobPropertiesDialog|tabpgSecurity");
                UpgradeRow(table, "JobRegisterDialog|Job Register", "JobRegisterDialog");
                UpgradeRow(table, "JobStatusRegisterDialog|Job Status Register", "JobStatusRegisterDialog");
                // The settings dialog's own row. Its tree nodes follow, including those written by
                // the previous block.
                UpgradeRow(table, "OptionsDialogEx|Settings", "OptionsDialogEx");
                UpgradeRow(table, "OptionsDialogEx|System.Windows.Forms.TreeNode|Attachment Settings", "OptionsDialogEx|tnAttachments");
                UpgradeRow(table, "OptionsDialogEx|System.Windows.Forms.TreeNode|Decimal Precision", "OptionsDialogEx|tnDecimalPrecision");
                UpgradeRow(table, "OptionsDialogEx|System.Windows.Forms.TreeNode|Deployment Mode", "OptionsDialogEx|tnDeploymentMode");
                UpgradeRow(table, "OptionsDialogEx|System.Windows.Forms.TreeNode|Fax Mail", "OptionsDialogEx|tnFaxMail");
                UpgradeRow(table, "OptionsDialogEx|System.Windows.Forms.TreeNode|General", "OptionsDialogEx|tnGeneral");
                UpgradeRow(table, "OptionsDialogEx|System.Windows.Forms.TreeNode|Licenses", "OptionsDialogEx|tnLicenses");
                UpgradeRow(table, "OptionsDialogEx|System.Windows.Forms.TreeNode|Network", "OptionsDialogEx|tnNetwork");
                UpgradeRow(table, "OptionsDialogEx|System.Windows.Forms.TreeNode|Options", "OptionsDialogEx|tnOptions");
                UpgradeRow(table, "OptionsDialogEx|System.Windows.Forms.TreeNode|Security Roles", "OptionsDialogEx|tnSqlSecurity");
                UpgradeRow(table, "OptionsDialogEx|System.Windows.Forms.TreeNode|SQL Security", "OptionsDialogEx|tnSqlRoles");
                UpgradeRow(table, "OptionsDialogEx|System.Windows.Forms.TreeNode|Timesheet Warehouse Settings", "OptionsDialogEx|tnTimesheets");
                UpgradeRow(table, "PayItemDialog|Pay Item & Proposal Register", "PayItemDialog");
                UpgradeRow(table, "PayItemRecordDialog|Pay Item Record", "PayItemRecordDialog");
                UpgradeRow(table, "PaymentStatusDialog|Pay Requests & Approvals Register", "PaymentStatusDialog");
                UpgradeRow(table, "PaymentStatusDialog|System.Windows.Forms.TabPage|Approvals", "PaymentStatusDialog|tabApprovals");
                UpgradeRow(table, "PaymentStatusDialog|System.Windows.Forms.TabPage|Requests", "PaymentStatusDialog|tabRequests");
                UpgradeRow(table, "PayrollCodeRecordDialog|Payroll Type Record", "PayrollCodeRecordDialog");
                UpgradeRow(table, "PBSDialog|Price Breakdown Structure", "PBSDialog");
                UpgradeRow(table, "PublishedCostItemRegisterDialog|Published Cost Items", "PublishedCostItemRegisterDialog");
                UpgradeRow(table, "QuoteCostItemDialog|Quote Cost Item Record", "QuoteCostItemDialog");
                UpgradeRow(table, "QuoteDialog|Quote Register", "QuoteDialog");
                UpgradeRow(table, "QuoteGroupTagRecordDialog|Quote Group Tag Record", "QuoteGroupTagRecordDialog");
                UpgradeRow(table, "QuoteGroupTagRegisterDialog|Quote Group Register", "QuoteGroupTagRegisterDialog");
                UpgradeRow(table, "QuoteRecordDialog|Quote Record", "QuoteRecordDialog");
                UpgradeRow(table, "QuoteResourceDialog|Quote Resource Item Record", "QuoteResourceDialog");
                UpgradeRow(table, "ReportLaunchDialog|Reports", "ReportLaunchDialog");
                UpgradeRow(table, "ReportWarehouseDialog|Manage Reporting Warehouse", "ReportWarehouseDialog");
                UpgradeRow(table, "ResourceAssemblyDialog|Resource Assembly Record", "ResourceAssemblyDialog");
                UpgradeRow(table, "ResourceAssemblyRegisterDialog|Resource Assembly Register", "ResourceAssemblyRegisterDialog");
                UpgradeRow(table, "ResourceCostRegisterDialog|Resource Cost Details Register", "ResourceCostRegisterDialog");
                UpgradeRow(table, "ResourceRecordDialog|Labor Rate Record", "ResourceRecordDialog");
                UpgradeRow(table, "ResourceRegisterDialog|Resource Rate Register", "ResourceRegisterDialog");
                UpgradeRow(table, "ResourceRegisterDialog|System.Windows.Forms.TabPage|All Resource Register", "ResourceRegisterDialog|mTabPageAll");
                UpgradeRow(table, "ResourceRegisterDialog|System.Windows.Forms.TabPage|Construction Equipment Register", "ResourceRegisterDialog|mTabPageEquipment");
                UpgradeRow(table, "ResourceRegisterDialog|System.Windows.Forms.TabPage|Installed Equipment Register", "ResourceRegisterDialog|mTabPageInstalledEquipment");
                UpgradeRow(table, "ResourceRegisterDialog|System.Windows.Forms.TabPage|Installed Material Register", "ResourceRegisterDialog|mTabPageInstalledMaterial");
                UpgradeRow(table, "ResourceRegisterDialog|System.Windows.Forms.TabPage|Labor Register", "ResourceRegisterDialog|mTabPageLabor");
                UpgradeRow(table, "ResourceRegisterDialog|System.Windows.Forms.TabPage|Rented Construction Equipment Register", "ResourceRegisterDialog|mTabPageRentedEquipment");
                UpgradeRow(table, "ResourceRegisterDialog|System.Windows.Forms.TabPage|Supplies Register", "ResourceRegisterDialog|mTabPageSupply");
                UpgradeRow(table, "ResourceRegisterDialog|System.Windows.Forms.TabPage|Unique Register", "ResourceRegisterDialog|mTabPageUnique");
                UpgradeRow(table, "ResourceUtilizationRegisterDialog|Resource Utilization Register", "ResourceUtilizationRegisterDialog");
                UpgradeRow(table, "RFQCreationDialog|Attention", "RFQCreationDialog");
                UpgradeRow(table, "RFQDialog|Request for Quote (RFQ) Register", "RFQDialog");
                UpgradeRow(table, "RFQRecordDialog|Request for Quote (RFQ) Record", "RFQRecordDialog");
                UpgradeRow(table, "RFQSellerDialog|RFQ Seller Register", "RFQSellerDialog");
                UpgradeRow(table, "RoleRegisterDialog|User Roles Register", "RoleRegisterDialog");
                UpgradeRow(table, "SessionRecapDialog|Session Recap", "SessionRecapDialog");
                UpgradeRow(table, "ShiftRateCalculatorDialog|Shift / Rate Calculator", "ShiftRateCalculatorDialog");
                UpgradeRow(table, "ShiftRateCalculatorRegisterDialog|Shift / Rate Calculator Register", "ShiftRateCalculatorRegisterDialog");
                UpgradeRow(table, "TimesheetAddOnRecordDialog|Timesheet Add On Record", "TimesheetAddOnRecordDialog");
                UpgradeRow(table, "TimesheetExpenseRecordDialog|Timesheet Expense Record", "TimesheetExpenseRecordDialog");
                UpgradeRow(table, "TimesheetExpenseRegisterDialog|Timesheet Expenses Register", "TimesheetExpenseRegisterDialog");
                UpgradeRow(table, "TimesheetRecordDialog|Timesheet Record", "TimesheetRecordDialog");
                UpgradeRow(table, "TimesheetRegisterDialog|Timesheet Warehouse", "TimesheetRegisterDialog");
                UpgradeRow(table, "TrenchCalculatorDialog|Trench Calculator", "TrenchCalculatorDialog");
                UpgradeRow(table, "TrenchCalculatorRegisterDialog|Trench Calculator Configurations", "TrenchCalculatorRegisterDialog");
                UpgradeRow(table, "UnitOfMeasureRecordDialog|Unit Of Measure Record", "UnitOfMeasureRecordDialog");
                UpgradeRow(table, "UserAccountRegisterDialog|User Accounts Register", "UserAccountRegisterDialog");
                UpgradeRow(table, "UserTagRecordDialog|User Tag Record", "UserTagRecordDialog");
                // Menu commands of factory-backed dialogs gain the factory's table name as a
                // prefix. DeleteObsoleteParentActions later reads that prefix back as the first
                // '|' segment.
                UpgradeRow(table, "AddCutLogRegisterDialog|Tools", "AddCutLogs|AddCutLogRegisterDialog|Tools");
                // Parent menus and each of their items are renamed separately, for the same
                // whole-identifier reason as above.
                UpgradeRow(table, "AddCutLogRegisterDialog|Tools|ActivateChangeRecordPrompt", "AddCutLogs|AddCutLogRegisterDialog|Tools|ActivateChangeRecordPrompt");
                UpgradeRow(table, "AddCutLogRegisterDialog|Tools|ActivateChangesLog", "AddCutLogs|AddCutLogRegisterDialog|Tools|ActivateChangesLog");
                UpgradeRow(table, "AddCutLogRegisterDialog|Tools|DeactivateChangesLog", "AddCutLogs|AddCutLogRegisterDialog|Tools|DeactivateChangesLog");
                // Each dialog gets its own table-name prefix, here Contacts.
                // DeleteObsoleteParentActions uses a prefix only if a factory with that table name
                // is registered.
                UpgradeRow(table, "ContactRegisterDialog|Tools", "Contacts|ContactRegisterDialog|Tools");
                UpgradeRow(table, "ContactRegisterDialog|Tools|ToolsImportfromOutlook", "Contacts|ContactRegisterDialog|Tools|ToolsImportfromOutlook");
                UpgradeRow(table, "ContactRegisterDialog|View", "Contacts|ContactRegisterDialog|View");
                UpgradeRow(table, "ContactRegisterDialog|View|FilterClear", "Contacts|ContactRegisterDialog|View|FilterClear");
                UpgradeRow(table, "ContactRegisterDialog|View|FilterContactQuoteGroup", "Contacts|ContactRegisterDialog|View|FilterContactQuoteGroup");
                UpgradeRow(table, "ContactRegisterDialog|View|FilterContactResource", "Contacts|ContactRegisterDialog|View|FilterContactResource");
                UpgradeRow(table, "CostItemRegisterDialog|DataSource", "CostItems|CostItemRegisterDialog|DataSource");
                UpgradeRow(table, "CostItemRegisterDialog|DataSource|AddLevelOneCostItems", "CostItems|CostItemRegisterDialog|DataSource|AddLevelOneCostItems");
                UpgradeRow(table, "CostItemRegisterDialog|DataSource|AddLevelOneCostItems|AddLevelOneCostItems_Richardson", "CostItems|CostItemRegisterDialog|DataSource|AddLevelOneCostItems|AddLevelOneCostItems_Richardson");
                UpgradeRow(table, "CostItemRegisterDialog|DataSource|AddLevelOneCostItems|AddLevelOneCostItems_RSMeans", "CostItems|CostItemRegisterDialog|DataSource|AddLevelOneCostItems|AddLevelOneCostItems_RSMeans");
                UpgradeRow(table, "CostItemRegisterDialog|DataSource|AddSubordinateCostItems", "CostItems|CostItemRegisterDialog|DataSource|AddSubordinateCostItems");
                UpgradeRow(table, "CostItemRegisterDialog|DataSource|AddSubordinateCostItems|AddSubordinateCostItems_Richardson", "CostItems|CostItemRegisterDialog|DataSource|AddSubordinateCostItems|AddSubordinateCostItems_Richardson");
                UpgradeRow(table, "CostItemRegisterDialog|DataSource|AddSubordinateCostItems|AddSubordinateCostItems_RSMeans", "CostItems|CostItemRegisterDialog|DataSource|AddSubordinateCostItems|AddSubordinateCostItems_RSMeans");
                UpgradeRow(table, "CostItemRegisterDialog|DataSource|ImportUpdateCBS", "CostItems|CostItemRegisterDialog|DataSource|ImportUpdateCBS");
                UpgradeRow(table, "CostItemRegisterDialog|DataSource|ImportUpdateCBS|Excel", "CostItems|CostItemRegisterDialog|DataSource|ImportUpdateCBS|Excel");
                UpgradeRow(table, "CostItemRegisterDialog|DataSource|ImportUpdateCBS|USCost", "CostItems|CostItemRegisterDialog|DataSource|ImportUpdateCBS|USCost");
                UpgradeRow(table, "CostItemRegisterDialog|Tools", "CostItems|CostItemRegisterDialog|Tools");
                UpgradeRow(table, "CostItemRegisterDialog|Tools|BidWizard", "CostItems|CostItemRegisterDialog|Tools|BidWizard");
                UpgradeRow(table, "CostItemRegisterDialog|Tools|EnableCostQuestion", "CostItems|CostItemRegisterDialog|Tools|EnableCostQuestion");
                UpgradeRow(table, "CostItemRegisterDialog|Tools|SwapAssembly", "CostItems|CostItemRegisterDialog|Tools|SwapAssembly");
                UpgradeRow(table, "CostItemRegisterDialog|Tools|SwapResource", "CostItems|CostItemRegisterDialog|Tools|SwapResource");
                UpgradeRow(table, "CostItemRegisterDialog|Tools|UpdateAssemblies", "CostItems|CostItemRegisterDialog|Tools|UpdateAssemblies");
                UpgradeRow(table, "CostItemRegisterDialog|Tools|UpdateUniqueAssemblies", "CostItems|CostItemRegisterDialog|Tools|UpdateUniqueAssemblies");
                UpgradeRow(table, "CostItemRegisterDialog|View", "CostItems|CostItemRegisterDialog|View");
                UpgradeRow(table, "CostItemRegisterDialog|View|DefaultTreeLayout", "CostItems|CostItemRegisterDialog|View|DefaultTreeLayout");
                UpgradeRow(table, "CostItemRegisterDialog|View|ExpandTreeToLeaves", "CostItems|CostItemRegisterDialog|View|ExpandTreeToLeaves");
                UpgradeRow(table, "CostItemRegisterDialog|View|FilterAssembly", "CostItems|CostItemRegisterDialog|View|FilterAssembly");
                UpgradeRow(table, "CostItemRegisterDialog|View|FilterCBSLevel", "CostItems|CostItemRegisterDialog|View|FilterCBSLevel");
                UpgradeRow(table, "CostItemRegisterDialog|View|FilterClear", "CostItems|CostItemRegisterDialog|View|FilterClear");
                UpgradeRow(table, "CostItemRegisterDialog|View|FilterDetails", "CostItems|CostItemRegisterDialog|View|FilterDetails");
                UpgradeRow(table, "CostItemRegisterDialog|View|FilterDirect", "CostItems|CostItemRegisterDialog|View|FilterDirect");
                UpgradeRow(table, "CostItemRegisterDialog|View|FilterIndirect", "CostItems|CostItemRegisterDialog|View|FilterIndirect");
                UpgradeRow(table, "CostItemRegisterDialog|View|FilterLeaves", "CostItems|CostItemRegisterDialog|View|FilterLeaves");
                UpgradeRow(table, "CostItemRegisterDialog|View|FilterPlugs", "CostItems|CostItemRegisterDialog|View|FilterPlugs");
                UpgradeRow(table, "CostItemRegisterDialog|View|FilterQuotes", "CostItems|CostItemRegisterDialog|View|FilterQuotes");
                UpgradeRow(table, "CostItemRegisterDialog|View|FilterResource", "CostItems|CostItemRegisterDialog|View|FilterResource");
                // The prefix need not match the dialog name: the utilization dialog's commands
                // take the EmploymentCosts prefix.
                UpgradeRow(table, "ResourceUtilizationRegisterDialog|File", "EmploymentCosts|ResourceUtilizationRegisterDialog|File");
                UpgradeRow(table, "ResourceUtilizationRegisterDialog|File|PreviewReport", "EmploymentCosts|ResourceUtilizationRegisterDialog|File|PreviewReport");
                UpgradeRow(table, "ResourceUtilizationRegisterDialog|File|PrintReport", "EmploymentCosts|ResourceUtilizationRegisterDialog|File|PrintReport");
                UpgradeRow(table, "ResourceUtilizationRegisterDialog|Tools", "EmploymentCosts|ResourceUtilizationRegisterDialog|Tools");
                UpgradeRow(table, "ResourceUtilizationRegisterDialog|Tools|Refresh", "EmploymentCosts|ResourceUtilizationRegisterDialog|Tools|Refresh");
                UpgradeRow(table, "PayItemDialog|Data", "PayItems|PayItemDialog|Data");
                UpgradeRow(table, "PayItemDialog|Data|DataImportDotPayItem", "PayItems|PayItemDialog|Data|DataImportDotPayItem");
                UpgradeRow(table, "PayItemDialog|Data|DataRefreshProposal", "PayItems|PayItemDialog|Data|DataRefreshProposal");
                UpgradeRow(table, "PayItemDialog|Tools", "PayItems|PayItemDialog|Tools");
                UpgradeRow(table, "PayItemDialog|Tools|AutoPrice", "PayItems|PayItemDialog|Tools|AutoPrice");
                UpgradeRow(table, "PayItemDialog|Tools|AutoPrice|BalancedHitTarget", "PayItems|PayItemDialog|Tools|AutoPrice|BalancedHitTarget");
                UpgradeRow(table, "PayItemDialog|Tools|AutoPrice|BalancedUnitPrice", "PayItems|PayItemDialog|Tools|AutoPrice|BalancedUnitPrice");
                UpgradeRow(table, "PayItemDialog|Tools|AutoPrice|Custom", "PayItems|PayItemDialog|Tools|AutoPrice|Custom");
                UpgradeRow(table, "PayItemDialog|Tools|AutoPrice|DirectCost", "PayItems|PayItemDialog|Tools|AutoPrice|DirectCost");
                UpgradeRow(table, "PayItemDialog|Tools|AutoPrice|UnBalancedHitTarget", "PayItems|PayItemDialog|Tools|AutoPrice|UnBalancedHitTarget");
                UpgradeRow(table, "PayItemDialog|Tools|BidWizard", "PayItems|PayItemDialog|Tools|BidWizard");
                UpgradeRow(table, "PayItemDialog|Tools|FloatingRefreshPrompt", "PayItems|PayItemDialog|Tools|FloatingRefreshPrompt");
                UpgradeRow(table, "PayItemDialog|Tools|ResetRoundingPrecision", "PayItems|PayItemDialog|Tools|ResetRoundingPrecision");
                UpgradeRow(table, "PayItemDialog|Tools|TogglePriceLocks", "PayItems|PayItemDialog|Tools|TogglePriceLocks");
                UpgradeRow(table, "PayItemDialog|Tools|ToggleQuantityLocks", "PayItems|PayItemDialog|Tools|ToggleQuantityLocks");
                UpgradeRow(table, "PayItemDialog|View", "PayItems|PayItemDialog|View");
                UpgradeRow(table, "PayItemDialog|View|HDSupportLayout", "PayItems|PayItemDialog|View|HDSupportLayout");
                UpgradeRow(table, "PaymentStatusDialog|Tools", "PaymentStatuses|PaymentStatusDialog|Tools");
                UpgradeRow(table, "PaymentStatusDialog|Tools|AcceptQuantityCompleteAll", "PaymentStatuses|PaymentStatusDialog|Tools|AcceptQuantityCompleteAll");
                UpgradeRow(table, "PaymentStatusDialog|Tools|AcceptQuantityCompleteSelected", "PaymentStatuses|PaymentStatusDialog|Tools|AcceptQuantityCompleteSelected");
                UpgradeRow(table, "PaymentStatusDialog|Tools|ApproveCurrentAll", "PaymentStatuses|PaymentStatusDialog|Tools|ApproveCurrentAll");
                UpgradeRow(table, "PaymentStatusDialog|Tools|ApproveCurrentAll|ApprovePriorAll", "PaymentStatuses|PaymentStatusDialog|Tools|ApproveCurrentAll|ApprovePriorAll");
                UpgradeRow(table, "PaymentStatusDialog|Tools|ApproveCurrentAll|ApproveThisAll", "PaymentStatuses|PaymentStatusDialog|Tools|ApproveCurrentAll|ApproveThisAll");
                UpgradeRow(table, "PaymentStatusDialog|Tools|ApproveCurrentAll|ApproveTotalAll", "PaymentStatuses|PaymentStatusDialog|Tools|ApproveCurrentAll|ApproveTotalAll");
                UpgradeRow(table, "PaymentStatusDialog|Tools|ApproveSelected", "PaymentStatuses|PaymentStatusDialog|Tools|ApproveSelected");
                UpgradeRow(table, "PaymentStatusDialog|Tools|ApproveSelected|ApproveCurrentSelected", "PaymentStatuses|PaymentStatusDialog|Tools|ApproveSelected|ApproveCurrentSelected");
                UpgradeRow(table, "PaymentStatusDialog|Tools|ApproveSelected|ApprovePriorSelected", "PaymentStatuses|PaymentStatusDialog|Tools|ApproveSelected|ApprovePriorSelected");
                UpgradeRow(table, "PaymentStatusDialog|Tools|ApproveSelected|ApproveTotalSelected", "PaymentStatuses|PaymentStatusDialog|Tools|ApproveSelected|ApproveTotalSelected");
                UpgradeRow(table, "PaymentStatusDialog|Tools|UpdateApprovedAll", "PaymentStatuses|PaymentStatusDialog|Tools|UpdateApprovedAll");
                UpgradeRow(table, "PaymentStatusDialog|Tools|UpdateApprovedSelected", "PaymentStatuses|PaymentStatusDialog|Tools|UpdateApprovedSelected");
                UpgradeRow(table, "PaymentStatusDialog|Tools|UpdateBilledAll", "PaymentStatuses|PaymentStatusDialog|Tools|UpdateBilledAll");
                UpgradeRow(table, "PaymentStatusDialog|Tools|UpdateBilledSelected", "PaymentStatuses|PaymentStatusDialog|Tools|UpdateBilledSelected");
                UpgradeRow(table, "JobProgressRegisterDialog|DataSource", "ProgressItems|JobProgressRegisterDialog|DataSource");
                UpgradeRow(table, "JobProgressRegisterDialog|DataSource|DownloadTimesheets", "ProgressItems|JobProgressRegisterDialog|DataSource|DownloadTimesheets");
                UpgradeRow(table, "JobProgressRegisterDialog|DataSource|ImportCostAccountDetails", "ProgressItems|JobProgressRegisterDialog|DataSource|ImportCostAccountDetails");
                UpgradeRow(table, "JobProgressRegisterDialog|DataSource|ImportCostAccountDetails|ImportCostAccountDetails_XML", "ProgressItems|JobProgressRegisterDialog|DataSource|ImportCostAccountDetails|ImportCostAccountDetails_XML");
                UpgradeRow(table, "JobProgressRegisterDialog|Tools", "ProgressItems|JobProgressRegisterDialog|Tools");
                UpgradeRow(table, "JobProgressRegisterDialog|Tools|SetForecastMethod", "ProgressItems|JobProgressRegisterDialog|Tools|SetForecastMethod");
                UpgradeRow(table, "JobProgressRegisterDialog|View", "ProgressItems|JobProgressRegisterDialog|View");
                UpgradeRow(table, "JobProgressRegisterDialog|View|FilterClear", "ProgressItems|JobProgressRegisterDialog|View|FilterClear");
                UpgradeRow(table, "JobProgressRegisterDialog|View|FilterJobTrackingAssembly", "ProgressItems|JobProgressRegisterDialog|View|FilterJobTrackingAssembly");
                UpgradeRow(table, "JobProgressRegisterDialog|View|FilterJobTrackingResource", "ProgressItems|JobProgressRegisterDialog|View|FilterJobTrackingResource");
                UpgradeRow(table, "QuoteDialog|Tools", "Quotes|QuoteDialog|Tools");
                UpgradeRow(table, "QuoteDialog|Tools|CopyQuotes", "Quotes|QuoteDialog|Tools|CopyQuotes");
                UpgradeRow(table, "ResourceAssemblyRegisterDialog|Tools", "ResourceAssemblies|ResourceAssemblyRegisterDialog|Tools");
                UpgradeRow(table, "ResourceAssemblyRegisterDialog|Tools|CopyToLibrary", "ResourceAssemblies|ResourceAssemblyRegisterDialog|Tools|CopyToLibrary");
                UpgradeRow(table, "ResourceRegisterDialog|Tools", "Resources|ResourceRegisterDialog|Tools");
                UpgradeRow(table, "ResourceRegisterDialog|Tools|CopyToLibrary", "Resources|ResourceRegisterDialog|Tools|CopyToLibrary");
                UpgradeRow(table, "ResourceRegisterDialog|View", "Resources|ResourceRegisterDialog|View");
                UpgradeRow(table, "ResourceRegisterDialog|View|CostDetails", "Resources|ResourceRegisterDialog|View|CostDetails");
                UpgradeRow(table, "ResourceRegisterDialog|View|FilterClear", "Resources|ResourceRegisterDialog|View|FilterClear");
                UpgradeRow(table, "ResourceRegisterDialog|View|FilterNotUtilized", "Resources|ResourceRegisterDialog|View|FilterNotUtilized");
                UpgradeRow(table, "ResourceRegisterDialog|View|FilterUtilized", "Resources|ResourceRegisterDialog|View|FilterUtilized");
                UpgradeRow(table, "ResourceRegisterDialog|View|Utilization", "Resources|ResourceRegisterDialog|View|Utilization");
                // The timesheet dialog's View commands take the singular Timesheet prefix.
                UpgradeRow(table, "TimesheetRegisterDialog|View", "Timesheet|TimesheetRegisterDialog|View");
                UpgradeRow(table, "TimesheetRegisterDialog|View|EmployeeTime", "Timesheet|TimesheetRegisterDialog|View|EmployeeTime");
                UpgradeRow(table, "TimesheetRegisterDialog|View|FilterTimesheets", "Timesheet|TimesheetRegisterDialog|View|FilterTimesheets");
                UpgradeRow(table, "TimesheetRegisterDialog|View|Refresh", "Timesheet|TimesheetRegisterDialog|View|Refresh");
                UpgradeRow(table, "TimesheetRegisterDialog|View|TimesheetExpenses", "Timesheet|TimesheetRegisterDialog|View|TimesheetExpenses");
            }

            // Six cost item tools move from the register-dialog segment to the factory action
            // consumer segment. The CostItems prefix is kept.
            if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "16.0.0.38"))
            {
                UpgradeRow(table, "CostItems|CostItemRegisterDialog|Tools|UpdateAssemblies", "CostItems|CostItemFactoryActionConsumer|Tools|UpdateAssemblies");
                UpgradeRow(table, "CostItems|CostItemRegisterDialog|Tools|UpdateUniqueAssemblies", "CostItems|CostItemFactoryActionConsumer|Tools|UpdateUniqueAssemblies");
                UpgradeRow(table, "CostItems|CostItemRegisterDialog|Tools|SwapResource", "CostItems|CostItemFactoryActionConsumer|Tools|SwapResource");
                UpgradeRow(table, "CostItems|CostItemRegisterDialog|Tools|SwapAssembly", "CostItems|CostItemFactoryActionConsumer|Tools|SwapAssembly");
                UpgradeRow(table, "CostItems|CostItemRegisterDialog|Tools|RemoveResource", "CostItems|CostItemFactoryActionConsumer|Tools|RemoveResource");
                UpgradeRow(table, "CostItems|CostItemRegisterDialog|Tools|RemoveAssembly", "CostItems|CostItemFactoryActionConsumer|Tools|RemoveAssembly");
            }

            // Reverses the previous block. A job older than both builds is renamed there and back
            // and ends with the CostItemRegisterDialog names. A job saved between the two builds
            // takes only this step.
            if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "18.4.0.2"))
            {
                UpgradeRow(table, "CostItems|CostItemFactoryActionConsumer|Tools|UpdateAssemblies", "CostItems|CostItemRegisterDialog|Tools|UpdateAssemblies");
                UpgradeRow(table, "CostItems|CostItemFactoryActionConsumer|Tools|UpdateUniqueAssemblies", "CostItems|CostItemRegisterDialog|Tools|UpdateUniqueAssemblies");
                UpgradeRow(table, "CostItems|CostItemFactoryActionConsumer|Tools|SwapResource", "CostItems|CostItemRegisterDialog|Tools|SwapResource");
                UpgradeRow(table, "CostItems|CostItemFactoryActionConsumer|Tools|SwapAssembly", "CostItems|CostItemRegisterDialog|Tools|SwapAssembly");
                UpgradeRow(table, "CostItems|CostItemFactoryActionConsumer|Tools|RemoveResource", "CostItems|CostItemRegisterDialog|Tools|RemoveResource");
                UpgradeRow(table, "CostItems|CostItemFactoryActionConsumer|Tools|RemoveAssembly", "CostItems|CostItemRegisterDialog|Tools|RemoveAssembly");
            }

            // Comparison-and-award entries are split into a resource dialog entry and a cost-item
            // dialog entry. UpgradeRows renames the existing row to the first name, then adds rows
            // for the others, carrying over the same role links.
            if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "19.2.0"))
            {
                // Identifier rename only. Role assignments stay attached because the row itself is
                // kept.
                UpgradeRow(table, "QuoteRecordDialog|Edit|Accept", "QuoteRecordDialog|Edit|Receive");
                // Same rename for the action-consumer form of the entry, which carries the Quotes
                // prefix.
                UpgradeRow(table, "Quotes|QuoteFactoryActionConsumer|Edit|Accept", "Quotes|QuoteFactoryActionConsumer|Edit|Receive");

                // The dialog row splits into two rows. The resource dialog reuses the original
                // row, and the cost-item dialog gets a new row linked to the same roles.
                UpgradeRows(table, "CompareAwardDialog",
                    new [] {"CompareAwardResourceDialog", "CompareAwardCostItemDialog"});
                // The process-menu command is split the same way into a resource command and a
                // cost-item command.
                UpgradeRows(table, "frmMainDialog|ProcessMenu|ProcessQuote|CompareAndAward",
                    new [] {"frmMainDialog|ProcessMenu|ProcessQuote|CompareAwardResources", "frmMainDialog|ProcessMenu|ProcessQuote|CompareAwardCostItems"});
                UpgradeRows(table, "frmMainDialog|Forms|FormQuoteComparison",
                    new [] {"frmMainDialog|Forms|FormCompareAwardResources", "frmMainDialog|Forms|FormCompareAwardCostItems"});
                // The menu parents and each child command are split one by one, because every
                // mapping matches a single whole identifier.
                UpgradeRows(table, "CompareAwardDialog|Edit", new [] {"CompareAwardResourceDialog|Edit", "CompareAwardCostItemDialog|Edit"});
                // This command exists only on the cost-item dialog, so it is renamed rather than
                // split.
                UpgradeRow(table, "CompareAwardDialog|Edit|EditCostItem", "CompareAwardCostItemDialog|Edit|EditCostItem");
                UpgradeRows(table, "CompareAwardDialog|Edit|EditQuote",
                    new [] {"CompareAwardResourceDialog|Edit|EditQuote", "CompareAwardCostItemDialog|Edit|EditQuote"});
                // Likewise, this command exists only on the resource dialog.
                UpgradeRow(table, "CompareAwardDialog|Edit|EditResource", "CompareAwardResourceDialog|Edit|EditResource");
                UpgradeRows(table, "CompareAwardDialog|Process", new [] {"CompareAwardResourceDialog|Process", "CompareAwardCostItemDialog|Process"});
                UpgradeRows(table, "CompareAwardDialog|Process|Award", new [] {"CompareAwardResourceDialog|Process|Award", "CompareAwardCostItemDialog|Process|Award"});
                UpgradeRows(table, "CompareAwardDialog|Process|AwardLock", new [] {"CompareAwardResourceDialog|Process|AwardLock", "CompareAwardCostItemDialog|Process|AwardLock"});
                UpgradeRows(table, "CompareAwardDialog|Process|Lock", new [] {"CompareAwardResourceDialog|Process|Lock", "CompareAwardCostItemDialog|Process|Lock"});
                UpgradeRows(table, "CompareAwardDialog|Process|SetQuoteGroupsToNotReviewed",
                    new [] {"CompareAwardResourceDialog|Process|SetQuoteGroupsToNotReviewed", "CompareAwardCostItemDialog|Process|SetQuoteGroupsToNotReviewed"});
                UpgradeRows(table, "CompareAwardDialog|Process|SetQuoteGroupsToReviewed",
                    new [] {"CompareAwardResourceDialog|Process|SetQuoteGroupsToReviewed", "CompareAwardCostItemDialog|Process|SetQuoteGroupsToReviewed"});
                UpgradeRows(table, "CompareAwardDialog|Process|Unlock", new [] {"CompareAwardResourceDialog|Process|Unlock", "CompareAwardCostItemDialog|Process|Unlock"});
                UpgradeRows(table, "CompareAwardDialog|Tools", new [] {"CompareAwardResourceDialog|Tools", "CompareAwardCostItemDialog|Tools"});
                UpgradeRows(table, "CompareAwardDialog|Tools|AutoAward", new [] {"CompareAwardResourceDialog|Tools|AutoAward", "CompareAwardCostItemDialog|Tools|AutoAward"});
                UpgradeRows(table, "CompareAwardDialog|Tools|AutoAward|AutoAwardLowestCompanyTotal",
                    new [] {"CompareAwardResourceDialog|Tools|AutoAward|AutoAwardLowestCompanyTotal", "CompareAwardCostItemDialog|Tools|AutoAward|AutoAwardLowestCompanyTotal"});
                UpgradeRows(table, "CompareAwardDialog|Tools|AutoAward|AutoAwardLowestMinorityCompany",
                    new [] {"CompareAwardResourceDialog|Tools|AutoAward|AutoAwardLowestMinorityCompany", "CompareAwardCostItemDialog|Tools|AutoAward|AutoAwardLowestMinorityCompany"});
                UpgradeRows(table, "CompareAwardDialog|Tools|AutoAward|AutoAwardLowestUnitPrice",
                    new [] {"CompareAwardResourceDialog|Tools|AutoAward|AutoAwardLowestUnitPrice", "CompareAwardCostItemDialog|Tools|AutoAward|AutoAwardLowestUnitPrice"});
                UpgradeRows(table, "CompareAwardDialog|Tools|SessionRecap", new [] {"CompareAwardResourceDialog|Tools|SessionRecap", "CompareAwardCostItemDialog|Tools|SessionRecap"});
                UpgradeRows(table, "CompareAwardDialog|View", new [] {"CompareAwardResourceDialog|View", "CompareAwardCostItemDialog|View"});
                UpgradeRows(table, "CompareAwardDialog|View|SetSubstituteRanking",
                    new [] {"CompareAwardResourceDialog|View|SetSubstituteRanking", "CompareAwardCostItemDialog|View|SetSubstituteRanking"});
                UpgradeRows(table, "CompareAwardDialog|View|TogglePrice",
                    new [] {"CompareAwardResourceDialog|View|TogglePrice", "CompareAwardCostItemDialog|View|TogglePrice"});
                UpgradeRows(table, "CompareAwardDialog|View|ToggleQuotedItems",
                    new [] {"CompareAwardResourceDialog|View|ToggleQuotedItems", "CompareAwardCostItemDialog|View|ToggleQuotedItems"});
                UpgradeRows(table, "CompareAwardDialog|View|ToggleScopeItems",
                    new [] {"CompareAwardResourceDialog|View|ToggleScopeItems", "CompareAwardCostItemDialog|View|ToggleScopeItems"});
                UpgradeRows(table, "CompareAwardDialog|View|ToggleSubstitutes",
                    new [] {"CompareAwardResourceDialog|View|ToggleSubstitutes", "CompareAwardCostItemDialog|View|ToggleSubstitutes"});
            }

            // Passing a single new identifier to UpgradeRows behaves like UpgradeRow, because no
            // extra rows are created.
            if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "20.2.0"))
            {
                // The CostItemRecTools menu becomes Tools: the parent first, then each child. Each
                // single-name array acts as a plain rename.
                UpgradeRows(table, "CostItemDialog|CostItemRecTools", new[] {"CostItemDialog|Tools"});
                UpgradeRows(table, "CostItemDialog|CostItemRecTools|CostItemRecToolsShiftRateCalculator",
                    new[] {"CostItemDialog|Tools|CostItemRecToolsShiftRateCalculator"});
                UpgradeRows(table, "CostItemDialog|CostItemRecTools|CostItemRecToolsTrenchCalculator",
                    new[] {"CostItemDialog|Tools|CostItemRecToolsTrenchCalculator"});
                UpgradeRows(table, "CostItemDialog|CostItemRecTools|EditResourcePeriods",
                    new[] {"CostItemDialog|Tools|EditResourcePeriods"});
                UpgradeRows(table, "CostItemDialog|CostItemRecTools|ToolsBreakCostAllocationLink",
                    new[] {"CostItemDialog|Tools|ToolsBreakCostAllocationLink"});

                // The competitors tab becomes its own dialog, and the process-menu command becomes
                // a Forms command.
                UpgradeRow(table, "JobPropertiesDialog|tabpgCompetitors", "CompetitorRegisterDialog");
                // The process-menu command moves to the Forms menu as FormCompetitors.
                UpgradeRow(table, "frmMainDialog|ProcessMenu|ProcessSetup|ProcessJob|ProcessJobCompetitors", "frmMainDialog|Forms|FormCompetitors");
            }
        }

        /// <summary>
        /// Renames without touching the type or category. The subcategory is cleared because the
        /// null is written as DBNull.
        /// </summary>
        private void UpgradeRow(DataTable table, string identifier, string newIdentifier)
        {
            // Passes null for all four optional values, so type and category are kept and the
            // subcategory is cleared. The returned row is discarded.
            UpgradeRow(table, identifier, newIdentifier, null, null, null, null);
        }

        /// <summary>
        /// Splits one stored entry into several. The first new identifier reuses the existing row,
        /// so its key and role links are unchanged. Each further identifier gets a new row with a
        /// fresh key, a copy of the first row's AccessibleType and Subcategory, and one new
        /// assignment per role linked to the original. Example: one row linked to roles A and B,
        /// split into 3 names, ends as 3 rows and 6 assignments. Category is not copied to the
        /// added rows. If the old identifier is not found, nothing is created. An empty array does
        /// nothing.
        /// </summary>
        private void UpgradeRows(DataTable table, string identifier, params string[] newIdentifiers)
        {
            // An empty array falls straight through, so the old row keeps its identifier and
            // nothing is renamed.
            if (newIdentifiers.Length > 0)
            {
                // Renames in place and clears the subcategory. A null result means no live row had
                // the old identifier, and then nothing is copied.
                DataRow firstRow = UpgradeRow(table, identifier, newIdentifiers[0], null, null, null, null);
                // Copying needs both a renamed row and at least a second name.
                if (firstRow != null && newIdentifiers.Length > 1)
                {
                    // The assignment table must be in the same DataSet as this table, or the role
                    // links cannot be copied.
                    DataTable assignmentTable = table.DataSet.Tables[RoleAccessibleObjectAssignmentFactory.GetFactory().TableName];
                    // Starts at 1, because index 0 reused the original row.
                    for (int i = 1; i < newIdentifiers.Length; i++)
                    {
                        // NewRow returns a detached row with this table's schema and column
                        // defaults. Columns not set below, such as Category, keep those defaults.
                        DataRow row = table.NewRow();
                        // A fresh key makes the copy a separate object rather than a second row
                        // for the original.
                        row[KeyColumnName] = Guid.NewGuid();
                        row[ColumnName.ActionIdentifier] = newIdentifiers[i];
                        foreach (string key in new [] {ColumnName.AccessibleType, ColumnName.Subcategory})
                        {
                            // Reads firstRow after it has been renamed, so the copied subcategory
                            // is the one UpgradeRow just wrote, which is DBNull here.
                            row[key] = firstRow[key];
                        }
                        // Attaches the row to the table; its RowState becomes Added.
                        table.Rows.Add(row);
                        // Matches the original row's key as a quoted string in a DataTable filter.
                        // Assignments added inside this loop point at the new row, so they are not
                        // picked up again.
                        foreach (DataRow assignmentRow in assignmentTable.Select(
                            $"{ColumnName.AccessibleObjectUID} = '{firstRow[KeyColumnName]}'"))
                        {
                            // One new assignment for each existing role link of the original. Only
                            // the key, object and role columns are set on it.
                            DataRow newAssignmentRow = assignmentTable.NewRow();
                            newAssignmentRow[KeyColumnName] = Guid.NewGuid();
                            // Points the copied link at the new row's key, not at the original.
                            newAssignmentRow[ColumnName.AccessibleObjectUID] = row[KeyColumnName];
                            // Keeps the same role as the original link, so each role keeps access
                            // to every entry the split produces.
                            newAssignmentRow[ColumnName.RoleUID] = assignmentRow[ColumnName.RoleUID];
                            assignmentTable.Rows.Add(newAssignmentRow);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the renamed row, or null when no live row matched. UpgradeRows depends on that
        /// null to skip copying.
        /// </summary>
        private DataRow UpgradeRow(DataTable table, string identifier, string newIdentifier, string newAccessibleType, string newCategory, string newSubcategory, string newName)
        {
            // PrepForSql quotes the identifier so that characters in it do not break the DataTable
            // filter expression.
            DataRow[] rows = table.Select("ActionIdentifier=" + DataAccessManager.PrepForSql(identifier));
            // With no match the method returns null below, and this mapping leaves the job
            // unchanged.
            if (rows.Length > 0)
            {
                // Only the first match is renamed. Any duplicates keep the old identifier.
                DataRow row = rows[0];
                // Deleted or detached rows are left alone and count as not found.
                if (row.RowState != DataRowState.Deleted &&
                    row.RowState != DataRowState.Detached)
                {
                    // The row keeps its key, so role assignments that point at it stay valid after
                    // the rename.
                    row[ColumnName.ActionIdentifier] = newIdentifier;
                    // Written unconditionally, unlike the type and category, which change only
                    // when a value is given.
                    row[ColumnName.Subcategory] = newSubcategory ?? Convert.DBNull;
                    // A null means keep the current value. An empty string would be written as an
                    // empty value.
                    if (newAccessibleType != null)
                    {
                        row[ColumnName.AccessibleType] = newAccessibleType;
                    }
                    if (newCategory != null)
                    {
                        row[ColumnName.Category] = newCategory;
                    }
                    // Returns the live, renamed row. UpgradeRows reads its key and its type and
                    // subcategory from it.
                    return row;
                }
            }
            return null;
        }

        /// <summary>
        /// The full rebuild runs only for a library job that is being upgraded, and only when the
        /// user can be prompted. Other loads skip straight to the base handling.
        /// </summary>
        public override void PostJobLoaded(Job job)
        {
            // All three must hold: the job is a library job, its code is marked as upgrading, and
            // user interaction is allowed. An ordinary job, or a library job loaded without an
            // upgrade, keeps its stored rows.
            if (job.IsLibraryJob &&
                BusinessObjectManager.Instance.IsJobUpgrading(job.Code) && 
                UIHelper.IsUserInteractionAllowed)
            {
                // Runs before the base handling, so the base sees the rebuilt set of rows.
                UpdateAccessibleObjects(job);
            }

            // Runs in every case, whether or not the rebuild ran.
            base.PostJobLoaded(job);
        }

        /// <summary>
        /// Rebuilds the list of securable items from the actions and destinations currently
        /// registered. Every existing row starts out as a deletion candidate, and each item that is
        /// found or created here is struck off. Whatever is left at the end is deleted together
        /// with its role links. Rows whose type is null are deleted straight away.
        /// </summary>
        public void UpdateAccessibleObjects(Job job)
        {
            // Holds rows that will be deleted unless something registered recreates them. Each
            // create below removes its result from this list.
            ArrayList accessibleObjectsToDelete = new ArrayList();
            foreach (AccessibleObject ao in GetBusinessObjects(job))
            {
                if (ao.AccessibleType == null)
                {
                    // Every create in this method passes a non-null type, so a row with a null
                    // type could never be matched and is deleted at once, outside the sorted list.
                    ao.Delete(this, true);
                }
                else
                {
                    accessibleObjectsToDelete.Add(ao);
                }
            }
            // Sorting is required before RemoveFromSortedList, which uses BinarySearch.
            accessibleObjectsToDelete.Sort();

            // Each available form gets a "Destination"/"Form" entry, and each of its available
            // children gets a "Tab" or "Tree Node" entry. Every child type other than Tab counts
            // as a tree node.
            foreach (ActionDestination destination in ActionDestinationRepository.Instance.GetActionDestinations())
            {
                // The form's identifier comes from GetUniqueIdentifier on the destination. Type
                // and subcategory are set to Destination and Form, even on a row that already
                // existed.
                RemoveFromSortedList(
                    accessibleObjectsToDelete,
                    CreateAccessibleObject(job, ActionAuthorizationManager.GetUniqueIdentifier(destination), "Destination", "Form"));
                // Destinations are added here without an availability check; only their children
                // are filtered. An unavailable child stays on the deletion list and is removed at
                // the end.
                foreach (ChildActionDestination child in destination.Children.Where(child => child.IsAvailable))
                {
                    // Example: a Tab child gets subcategory "Tab", and any other child type gets
                    // "Tree Node".
                    RemoveFromSortedList(
                        accessibleObjectsToDelete,
                        CreateAccessibleObject(job, ActionAuthorizationManager.GetUniqueIdentifier(child), "Destination", child.ChildType == ChildDestinationTypes.Tab ? "Tab" : "Tree Node"));
                }
            }

            // factoryDialogTypes makes sure a register dialog's commands are added only once, even
            // when several factories share it. The loop over all actions then uses both sets to
            // skip dialogs that are already covered or that are hidden.
            HashSet<Type> factoryDialogTypes = new HashSet<Type>();
            HashSet<Type> hiddenFactoryDialogTypes = new HashSet<Type>();
            // Every registered factory is visited. This factory, whose IsAccessControlAllowed is
            // false, takes the else branch.
            foreach (BusinessObjectFactory factory in BusinessObjectManager.Instance.GetAllFactories())
            {
                // May be null for a factory without a register dialog.
                Type actionConsumerType = factory.GetRegisterDialogType();
                if (factory.IsAccessControlAllowed)
                {
                    // Every entry written in this branch gets the type "Register Command" and no
                    // subcategory.
                    string accessibleType = "Register Command";
                    BusinessObjectFactory referenceFactory = factory;
                    // A factory with no register dialog of its own borrows the dialog of its main
                    // relation's factory. The identifiers then use that factory's table name.
                    if (actionConsumerType == null && factory.MainRelationColumn != null)
                    {
                        // Only one level of main relation is followed. If that factory also
                        // returns no dialog type, actionConsumerType stays null and only the
                        // consumer loop below adds entries.
                        referenceFactory = factory.MainRelationColumn.Factory;
                        actionConsumerType = referenceFactory.GetRegisterDialogType();
                    }
                    if (actionConsumerType != null)
                    {
                        // Returns null when the dialog has no registered destination, and then
                        // none of its actions is added.
                        ActionDestination destination = ActionDestinationRepository.Instance.GetActionDestination(actionConsumerType);
                        // HashSet.Add returns false for a dialog seen before, so the dialog's
                        // actions are not processed a second time.
                        if (destination != null && destination.IsAvailable && factoryDialogTypes.Add(actionConsumerType))
                        {
                            // The identifiers carry referenceFactory's table name. That is the
                            // borrowed factory's name when the dialog came from the main relation.
                            foreach (Action action in ActionRepository.Instance.GetActions(actionConsumerType))
                            {
                                if (!action.IsSeparator)
                                {
                                    RemoveFromSortedList(
                                        accessibleObjectsToDelete,
                                        CreateAccessibleObject(
                                            job, ActionAuthorizationManager.GetUniqueIdentifier(action, referenceFactory.TableName), accessibleType, null));
                                }
                            }
                        }
                    }
                    // Actions of the factory's own action consumer are added only if they are
                    // visible in at least one mode. They are prefixed with the factory's table
                    // name.
                    foreach (Action action in ActionRepository.Instance.GetActions(factory.ActionConsumer))
                    {
                        // Separators are never stored. IsActionEverVisible asks the factory about
                        // each mode; an action hidden in all of them stays on the deletion list.
                        if (!action.IsSeparator && IsActionEverVisible(factory, action))
                        {
                            RemoveFromSortedList(
                                accessibleObjectsToDelete,
                                CreateAccessibleObject(
                                    job, ActionAuthorizationManager.GetUniqueIdentifier(action, factory.TableName), accessibleType, null));
                        }
                    }
                }
                else if (actionConsumerType != null)
                {
                    // Dialogs of factories that disallow access control are recorded here so the
                    // loop below does not list them as plain commands.
                    hiddenFactoryDialogTypes.Add(actionConsumerType);
                }
            }

            // Plain "Command" entries for every other action type with an available destination.
            // Action consumers of factories are skipped here because the loop above already
            // handled them, prefixed with their table names.
            foreach (DictionaryEntry entry in ActionRepository.Instance.mActionsByType)
            {
                // The repository's action table is keyed by consumer type, and each value is an
                // ArrayList of that type's actions.
                Type type = (Type)entry.Key;
                // Three kinds of type are skipped: factory action consumers, dialogs already added
                // as register commands, and dialogs of factories that disallow access control.
                if (!type.IsSubclassOf(typeof(BusinessObjectFactoryActionConsumer)) &&
                    !factoryDialogTypes.Contains(type) &&
                    !hiddenFactoryDialogTypes.Contains(type))
                {
                    ActionDestination destination = ActionDestinationRepository.Instance.GetActionDestination(type);
                    // A type without an available destination has none of its actions added, so
                    // any rows it had are deleted.
                    if (destination != null && destination.IsAvailable)
                    {
                        foreach (Action action in (ArrayList)entry.Value)
                        {
                            // Here each action must also be available itself. The register-dialog
                            // loop above checks only for separators.
                            if (!action.IsSeparator && action.IsAvailable)
                            {
                                // The null table name gives identifiers without a factory prefix,
                                // unlike the register-command entries.
                                RemoveFromSortedList(
                                    accessibleObjectsToDelete,
                                    CreateAccessibleObject(
                                        job, ActionAuthorizationManager.GetUniqueIdentifier(action, null), "Command", null));
                            }
                        }
                    }
                }
            }

            // This controller has no destination, so its actions are added explicitly and kept
            // regardless of availability.
            ArrayList actionConsumerTypes = new ArrayList();
            // The list holds only this type. Further types without destinations would be added the
            // same way.
            actionConsumerTypes.Add(typeof(GridColumnCaptionController));
            foreach (Type actionConsumerType in actionConsumerTypes)
            {
                // There is no destination or availability check here; only separators are skipped.
                foreach (Action action in ActionRepository.Instance.GetActions(actionConsumerType))
                {
                    if (!action.IsSeparator)
                    {
                        RemoveFromSortedList(
                            accessibleObjectsToDelete,
                            CreateAccessibleObject(
                                job, ActionAuthorizationManager.GetUniqueIdentifier(action, null), "Command", null));
                    }
                }
            }
            // Leaf cleanup has to finish first. DeleteObsoleteParentActions then decides whether a
            // parent is obsolete by checking that none of its children still exist.
            DeleteObsoleteAccessibleObjects(job, accessibleObjectsToDelete);
            DeleteObsoleteParentActions(job);
        }

        /// <summary>
        /// Deletes menu parent entries whose children have all been removed. "Destination" rows are
        /// never touched.
        /// </summary>
        private void DeleteObsoleteParentActions(Job job)
        {
            // A candidate list of its own, separate from the leaf list of UpdateAccessibleObjects.
            ArrayList accessibleObjectsToDelete = new ArrayList();
            // Reads the rows after the leaf deletions, so removed children can no longer be found.
            foreach (AccessibleObject ao in GetBusinessObjects(job))
            {
                if (ao.AccessibleType != "Destination")
                {
                    // Resolves the registered action for the stored identifier. Only actions with
                    // children are treated as parents here.
                    Action action = ao.GetAction();
                    // Leaf actions are never deleted by this method.
                    if (action.HasChildren)
                    {
                        // Split with a limit of 2, so "CostItems|CostItemRegisterDialog|Tools"
                        // gives the prefix "CostItems". An identifier without '|' gives the whole
                        // string as its prefix. The prefix is used as a table name only if a
                        // factory with that name exists; otherwise the child identifiers are built
                        // with no prefix.
                        string[] parts = ao.ActionIdentifier.Split(new [] {'|'}, 2);
                        string prefixedTableName = parts[0];
                        // Example: "Contacts|ContactRegisterDialog|View" keeps Contacts as its
                        // prefix only if a factory named Contacts is registered.
                        if (BusinessObjectManager.Instance.GetFactory(prefixedTableName) == null)
                        {
                            prefixedTableName = null;
                        }
                        // Rebuilds each child's identifier with the same prefix and looks it up.
                        // One surviving child is enough to keep the parent.
                        if (action.Actions.All(childAction => GetAccessibleObject(job, ActionAuthorizationManager.GetUniqueIdentifier(childAction, prefixedTableName)) == null))
                        {
                            // For a parent outside the factory action consumers, all children
                            // missing is enough to delete it.
                            if (!action.TypeOfConsumer.IsSubclassOf(typeof(BusinessObjectFactoryActionConsumer)))
                            {
                                accessibleObjectsToDelete.Add(ao);
                            }
                            else
                            {
                                // Factory consumers can inherit children from the base
                                // BusinessObjectFactoryActionConsumer. The parent is deleted only
                                // if the base has no such action, or if none of the base action's
                                // children exist either.
                                action = ActionRepository.Instance.GetAction(typeof(BusinessObjectFactoryActionConsumer), action.Identifier);
                                // action now refers to the base consumer's action with the same
                                // identifier. Null means the base has no such action, and the
                                // parent is deleted.
                                if (action == null || 
                                    action.Actions.All(childAction => GetAccessibleObject(job, ActionAuthorizationManager.GetUniqueIdentifier(childAction, prefixedTableName)) == null))
                                {
                                    accessibleObjectsToDelete.Add(ao);
                                }
                            }
                        }
                    }
                }
            }

            // The deletions run after the whole scan, so every parent was judged against the rows
            // as they stood before this pass. They take the same path as leaves: assignments
            // first, then the row.
            DeleteObsoleteAccessibleObjects(job, accessibleObjectsToDelete);
        }

        /// <summary>
        /// Role assignments are deleted before the object itself, so no assignment is left pointing
        /// at a deleted row.
        /// </summary>
        private void DeleteObsoleteAccessibleObjects(Job job, ArrayList accessibleObjectsToDelete)
        {
            foreach (AccessibleObject ao in accessibleObjectsToDelete)
            {
                // Cloned because deleting assignments while enumerating the factory's own list
                // could change that list mid-loop.
                foreach (RoleAccessibleObjectAssignment assignment in
                    (ArrayList)RoleAccessibleObjectAssignmentFactory.GetFactory().GetBusinessObjects(job, ColumnName.AccessibleObjectUID, ao.UID).Clone())
                {
                    assignment.Delete(this, true);
                }
                // The object is deleted only after all of its assignments are gone.
                ao.Delete(this, true);
            }
        }

        /// <summary>
        /// Tries the 6 combinations of new or existing object with the three interface kinds,
        /// starting each attempt as visible. The factory can only clear that flag. The action is
        /// kept if any combination stays visible, and dropped only if all 6 hide it.
        /// </summary>
        private bool IsActionEverVisible(BusinessObjectFactory factory, Action action)
        {
            // Existing objects (false) are tried before new ones, each across all three interface
            // kinds.
            foreach (bool isNew in new []{false, true})
            {
                foreach (InterfaceFlags interfaceFlags in new [] {InterfaceFlags.ClassicWinForms, InterfaceFlags.DevExpress, InterfaceFlags.Web})
                {
                    bool isVisible = true;
                    // Passed by ref so the factory can lower the flag. It is reset to true before
                    // every attempt.
                    factory.VerifyIsActionVisible(action, isNew, interfaceFlags, ref isVisible);
                    if (isVisible)
                    {
                        // The first visible combination ends the search. An action visible only
                        // for new objects in the web interface still returns true.
                        return true;
                    }
                }
            }

            return false;
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Eagerly created, and the private constructor below prevents other instances. Initialize
        /// and GetFactory always act on this single object.
        /// </summary>
        private static readonly AccessibleObjectFactory mInstance =
            new AccessibleObjectFactory();

        /// <summary>
        /// The body is empty. All setup happens later, when Initialize is called on the instance.
        /// </summary>
        private AccessibleObjectFactory()
        {
        }

        #endregion
    }

    #endregion
}
