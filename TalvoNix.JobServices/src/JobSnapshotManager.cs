/*
 * Creates, opens, edits, copies and deletes stored archives of jobs called snapshots. Each
 * snapshot is an archive file in a per-job folder, a JobSnapshots row and optional
 * JobSnapshotUsers rows. The public methods run on the UI side: they check access, show dialogs,
 * then pass the disk and database steps to private static work methods through
 * DataAccessManager.RequestDatabaseWork, naming each with nameof. A snapshot's file location is
 * rebuilt wherever it is needed from its ID and job code through GetJobSnapshotPath. Opened
 * snapshots are recorded in the singleton's mActiveJobSnapshots list, so deleting a snapshot can
 * close the job that shows it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TalvoNix.ActiveDirectoryServices;
using static TalvoNix.CommonStrings.Tokens;
using TalvoNix.DataAccess;
using TalvoNix.Hosting;
using TalvoNix.JobServices.GUI;
using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;
using Action = TalvoNix.SecurityServices.Action;
using AppConfiguration = TalvoNix.UtilityServices.Configuration.AppConfiguration;

namespace TalvoNix.JobServices
{
    /// <summary>
    /// Singleton reached only through Instance. The private constructor stops other instances, so
    /// mActiveJobSnapshots is one list shared by every caller.
    /// </summary>
    public sealed class JobSnapshotManager
    {
        /// <summary>
        /// Identifies an opened snapshot. ID is the snapshot ID, JobCode is the code of the
        /// restored copy, and SnapshotUID is the JobSnapshots row key. Because this is a struct,
        /// List.Remove matches entries by comparing all three fields.
        /// </summary>
        private struct SnapshotSignature
        {
            public string ID;
            public string JobCode;
            public Guid SnapshotUID;
        }

        /// <summary>
        /// Item shown in the delete checklist. It carries the ID and job code that
        /// DeleteJobSnapshotWork needs for each checked row.
        /// </summary>
        internal class SnapshotInfo
        {
            internal string ID { get; private set; }
            internal string Comment { get; private set; }
            internal string JobCode { get; private set; }

            public SnapshotInfo(string id, string jobCode, string comment)
            {
                ID = id;
                Comment = comment;
                JobCode = jobCode;
            }

            /// <summary>
            /// Gives the list text as the comment followed by the bracketed ID, for example "Draft
            /// [T1234_...]".
            /// </summary>
            public override string ToString()
            {
                return Comment + " [" + ID + "]";
            }
        }
        
        /// <summary>
        /// Created once when the type is first used. Every public entry point is reached through
        /// this field.
        /// </summary>
        public static readonly JobSnapshotManager Instance = new JobSnapshotManager();
        /// <summary>
        /// Holds one entry per snapshot opened by LoadAndOpenSnapshot. It is added to only by
        /// TrackJobSnapshotDialog and pruned only by CloseDeletedJobSnapshotDialogs.
        /// </summary>
        private readonly List<SnapshotSignature> mActiveJobSnapshots = new List<SnapshotSignature>();

        #region constructors

        private JobSnapshotManager()
        {
        }

        #endregion

        /// <summary>
        /// True only when the SnapshotAdministrator action exists for JobSnapshotManagerDialog and
        /// is granted to the current user. If the action is missing, the result is false.
        /// </summary>
        private bool IsSnapshotAdministrator
        {
            get
            {
                Action action = ActionRepository.Instance.GetAction(typeof(JobSnapshotManagerDialog), "SnapshotAdministrator");

                return action != null && ActionAuthorizationManager.Instance.IsGranted(action, null);
            }
        }

        #region authorization

        /// <summary>
        /// Looks up the job by code and applies the job-level rule below. If the code matches no
        /// job, the lookup gives null and access is allowed.
        /// </summary>
        private bool CheckAuthorization(string jobCode)
        {
            Job job = JobFactory.GetFactory().GetJob(jobCode);
            return CheckAuthorization(job);
        }

        /// <summary>
        /// A null job passes. Otherwise a snapshot administrator passes, and so does a user
        /// authorized on the job itself. A refusal shows the access-denied message before false is
        /// returned, so callers only need to stop.
        /// </summary>
        private bool CheckAuthorization(Job job)
        {
            bool authorized = job == null || IsSnapshotAdministrator || job.IsUserAuthorized;
            if (!authorized)
            {
                ErrorHandler.Instance.ShowError(UIContent.AccessDeniedTitle, UIContent.AccessDenied, UIContent.AccessDeniedDetails);
            }

            return authorized;
        }

        /// <summary>
        /// Decides access from the snapshot's stored flag. A null flag allows access. False falls
        /// back to the source job's own authorization, with no administrator override. True
        /// requires the current user to be a member of one of the snapshot's stored users or
        /// groups.
        /// </summary>
        private bool CheckLoadSnapshotAuthorization(string jobCode, Guid snapshotUid, bool? isUsingSnapshotAccessRestrictions)
        {
            // If snapshot was created pre-v2022.1
            // Then we don't need to perform access matching since no data was tracked since the field is missing
            if (!isUsingSnapshotAccessRestrictions.HasValue)
            {
                return true;
            }

            bool authorized;
            ////If snapshot was created using just the Job's access restrictions
            if (!isUsingSnapshotAccessRestrictions.Value)                
            {
                // A source job that no longer exists gives null here, and that counts as
                // authorized.
                Job job = JobFactory.GetFactory().GetJob(jobCode);
                authorized = job == null || job.IsUserAuthorized;
            }
            else
            {
                DirectoryEntryInfo localUser = DirectoryEntryInfo.GetCurrentUser();
                // GetSnapshotUsers swallows load errors and returns an empty list, so a failed
                // read lands in the Count == 0 case below.
                List<DirectoryEntryInfo> snapshotUsers = GetSnapshotUsers(snapshotUid);

                // If the snapshot is restricted, but the snapshot users are unable to be retrieved, then return true.
                authorized = snapshotUsers.Count == 0 || snapshotUsers.Any(x => DirectoryEntryInfo.IsUserMemberOf(localUser, x.ObjectSID));
            }

            // The message is shown here, once, for either branch; callers only return null.
            if (!authorized)
            {
                ErrorHandler.Instance.ShowError(UIContent.AccessDeniedTitle, UIContent.AccessDenied, UIContent.AccessDeniedDetails);
            }

            return authorized;
        }

        #endregion authorization

        #region users

        /// <summary>
        /// Reads the job's user report table and converts it with GetUsers. Any exception is logged
        /// and gives an empty list, so callers can always use Count.
        /// </summary>
        public List<DirectoryEntryInfo> GetJobUsers(string jobCode)
        {
            try
            {
                DataTable table = UserFactory.GetFactory().GetReportDataTable(jobCode, null, null);
                return GetUsers(table);
            }
            catch (Exception e)
            {
                LogManager.Log(e);
                return new DirectoryEntryInfo[0].ToList();
            }
            finally
            {
                // Runs on success and failure alike, so report tables loaded for this job code
                // never stay cached after the call.
                BusinessObjectFactory.ClearReportDataTables(jobCode);
            }
        }

        /// <summary>
        /// Loads the JobSnapshotUsers rows whose SnapshotUID matches. Errors are logged and give an
        /// empty list rather than an exception.
        /// </summary>
        public List<DirectoryEntryInfo> GetSnapshotUsers(Guid snapshotUid)
        {
            try
            {
                string filter = "SnapshotUID=" + DataAccessManager.PrepForSql(snapshotUid);
                DataTable table = DataAccessManager.LoadTable(DatabaseServer.BidMasterDatabaseName, "JobSnapshotUsers", filter);
                return GetUsers(table);
            }
            catch (Exception e)
            {
                LogManager.Log(e);
                return new DirectoryEntryInfo[0].ToList();
            }
        }

        /// <summary>
        /// Builds one DirectoryEntryInfo per row from the Name, ObjectType, ObjectGuid and
        /// ObjectSID columns. Both the job user report and JobSnapshotUsers must expose these
        /// column names.
        /// </summary>
        private List<DirectoryEntryInfo> GetUsers(DataTable usersTable)
        {
            List<DirectoryEntryInfo> entriesList = new List<DirectoryEntryInfo>();
            foreach (DataRow row in usersTable.Rows)
            {
                entriesList.Add(new DirectoryEntryInfo(1, DataAccessManager.GetSafeDbString(row["Name"]), null, null, null, DataAccessManager.GetSafeDbString(row["ObjectType"]), DataAccessManager.GetSafeDbGuid(row["ObjectGuid"]), DataAccessManager.GetSafeDbString(row["ObjectSID"])));
            }

            // Sorting with ComparerToString gives callers a stable order based on each entry's
            // text.
            entriesList.Sort(DirectoryEntryInfo.ComparerToString.Instance);

            return entriesList;
        }

        /// <summary>
        /// Copies the access setup stored with a snapshot onto a newly created or restored job. It
        /// reads the snapshot row by UID, then takes the restriction and user list either from the
        /// source job or from the snapshot's own user rows. It restricts the new job when that
        /// source restricts access. A missing row or a null flag leaves the new job's access
        /// untouched.
        /// </summary>
        private void ConfigureNewJobUserAccess(Job job, Guid snapshotUid)
        {
            // We can rely on the UserFactory creating the User row with the job creator so we don't have to worry about the local user not being able to unknowingly lock themselves out.
            string filter = string.Format("UID={0}", DataAccessManager.PrepForSql(snapshotUid));
            // Only JobCode and the flag are loaded; the rest of the row is not needed here.
            var snapshotTable = DataAccessManager.LoadTable(DatabaseServer.BidMasterDatabaseName, "JobSnapshots", filter, "JobCode", "IsUsingSnapshotAccessRestrictions");
            if (snapshotTable == null || snapshotTable.Rows.Count == 0)
            {
                return;
            }

            DataRow row = snapshotTable.Rows[0];

            object isUsingSnapshotAccessRestrictions = row["IsUsingSnapshotAccessRestrictions"];

            // If snapshot was created pre-v2022.1
            // Then we don't need to perform access matching since no data was tracked since the field is missing and the access was left as is during the snapshot
            if (DataAccessManager.IsNullValue(isUsingSnapshotAccessRestrictions))
            {
                return;
            }

            bool isUsingJob = false;
            List<DirectoryEntryInfo> userEntries = null;

            // False means the snapshot follows the source job. The live job is read now, so its
            // current users are copied, not the users it had when the snapshot was taken.
            if (!(bool)isUsingSnapshotAccessRestrictions)
            {
                string code = (string)row["JobCode"];
                Job snapshottedJob = JobFactory.GetFactory().GetJob(code);
                // If the source job is gone, userEntries stays null and isUsingJob stays false, so
                // the block below never touches the null list.
                if (snapshottedJob != null)
                {
                    isUsingJob = snapshottedJob.RestrictAccess;
                    userEntries = GetJobUsers(code);
                }
            }
            else
            {
                // With snapshot restrictions, restriction is switched on only when stored users
                // exist. For example, zero rows leaves the new job unrestricted.
                userEntries = GetSnapshotUsers(snapshotUid);
                isUsingJob = userEntries.Count > 0;
            }

            // Snapshots might save a Restrict Access without providing any users. We won't know if this happens until the snapshot is opened and the users are added, so we can only restrict access now.
            if (isUsingJob)
            {
                // The flag is set through the factory's column event path, with Normal input, so
                // it is handled like an ordinary edit of the RestrictAccess field.
                JobFactory.GetFactory().ProcessDataColumnEvent(job, "RestrictAccess", true, InputSource.Normal, out _);

                // Restriction can be on with no users. In that case only the flag is set, and the
                // new job's existing user rows stay as they are.
                if (userEntries.Count > 0)
                {
                    // The user replacement is queued as business-object work for this job rather
                    // than run inline. It passes the current user so AddUsers receives the local
                    // entry along with the copied list.
                    BusinessObjectRequestManager.RequestWork(new[] { job }, typeof(JobSnapshotManager), nameof(ConfigureNewJobUserAccessWork), null, job, DirectoryEntryInfo.GetCurrentUser(), userEntries.ToArray());
                }
            }
        }

        /// <summary>
        /// Replaces the job's user list: it deletes every existing user, then adds the given
        /// entries together with the local user entry. All of this happens inside one batch
        /// operation on the job.
        /// </summary>
        private static void ConfigureNewJobUserAccessWork(Job job, DirectoryEntryInfo localEntry, DirectoryEntryInfo[] entries)
        {
            // Begin and End bracket the deletes and adds, so the factory treats them as a single
            // batch for this job.
            UserFactory.GetFactory().BeginBatchOperation(job);
            foreach (User user in UserFactory.GetFactory().GetBusinessObjects(job))
            {
                try
                {
                    // A user that refuses deletion is logged at ExtraInfo and kept. The loop goes
                    // on, so one failure does not stop the rest.
                    user.Delete();
                }
                catch (BusinessObjectDeleteException e)
                {
                    LogManager.Log(Level.ExtraInfo, e);
                }
            }

            // The adds run after all the deletes. The stored entries therefore replace the list
            // instead of merging with users that were removed.
            UserFactory.GetFactory().AddUsers(job, entries, localEntry);
            UserFactory.GetFactory().EndBatchOperation(job);
        }

        #endregion users

        /// <summary>
        /// Refuses null jobs, library and BidMaster jobs, snapshots and templates, in that order,
        /// each with its own message. It then checks authorization, takes a per-job task lock, asks
        /// the user to save, shows the snapshot dialog, and runs CreateJobSnapshotWork. It reports
        /// success or failure at the end.
        /// </summary>
        public void CreateJobSnapshot(Job job)
        {
            if (job == null)
            {
                return;
            }

            // Library and BidMaster jobs get an informational message rather than an error dialog.
            // Snapshots and templates below get error dialogs.
            if (job.IsLibraryJob || job.IsBidMaster)
            {
                ErrorHandler.Instance.ShowMessage(string.Format(UIContent.JobSnapshotManagerCreateNewSnapshotErrorUnauthorizedJobText, job.ReadableCode));
                LogManager.Log(Level.ErrorExtraInfo, UIContent.JobSnapshotManagerDialogCreateNewSnapshotErrorUnauthorizedJobDetails, job.ReadableCode);
                return;
            }
            if (job.IsSnapshot)
            {
                ErrorHandler.Instance.ShowError(UIContent.JobSnapshotManagerDialogCreateNewSnapshotErrorText, string.Format(UIContent.JobSnapshotManagerCreateNewSnapshotFromSnapshotErrorDetails, job.ReadableCode));
                LogManager.Log(Level.Error, "Can not create Job Snapshot from Snapshot: '{0}'. View the log for details.", job.ReadableCode);
                return;
            }
            if (job.IsTemplate)
            {
                ErrorHandler.Instance.ShowError(UIContent.JobSnapshotManagerDialogCreateNewSnapshotErrorText, string.Format(UIContent.JobSnapshotManagerDialogCreateNewSnapshotFromTemplateError, job.ReadableCode));
                LogManager.Log(Level.Error, "Can not create Job Snapshot from Template: '{0}'. View the log for details.", job.ReadableCode);
                return;
            }
            // Authorization comes after the type checks, so a refused library job never reaches
            // the access-denied dialog.
            if (!CheckAuthorization(job))
            {
                return;
            }

            // The key is per job code, for example "CreateJobSnapshot-T1234", so two users cannot
            // snapshot the same job at once, while different jobs can proceed in parallel.
            string taskKey = "CreateJobSnapshot-" + job.Code;
            string takenBy;
            // RequestTaskLock returns null when the lock is taken, and otherwise returns who holds
            // it. Returning here, before the try, means another holder's lock is never released by
            // this call.
            if (((takenBy = BusinessObjectFactory.RequestTaskLock(taskKey)) != null))
            {
                ErrorHandler.Instance.ShowError(UIContent.Attention, string.Format(UIContent.ErrorJobSnapshotCreationLocked, takenBy, job.Code));
                return;
            }

            try
            {
                bool snapshotCreated;
                using (JobSnapshotDialog dialog = new JobSnapshotDialog(job))
                {
                    // The save prompt runs before the dialog. The archive is written from the
                    // stored job, so unsaved edits would otherwise be left out.
                    CheckListBoxController.Instance.SaveJob(new[] { job }, UIContent.JobSnapshotManagerPromptSaveBeforeSnapshot);

                    // Cancelling returns from inside the try, so the finally below still releases
                    // the task lock.
                    if (dialog.ShowDialog() != DialogResult.OK)
                    {
                        return;
                    }

                    using (new WaitCursor())
                    {
                        // The dialog's choices are passed positionally. Their order must match the
                        // parameters of CreateJobSnapshotWork, which returns a bool that is
                        // unboxed here.
                        snapshotCreated = (bool)DataAccessManager.RequestDatabaseWork(typeof(JobSnapshotManager), nameof(CreateJobSnapshotWork), job.Code, dialog.SnapshotComment, dialog.IncludeAttachments, dialog.IsUsingSnapshotAccessRestrictions, dialog.SnapshotUsers);
                    }
                }

                if (snapshotCreated)
                {
                    string message = string.Format(UIContent.JobSnapshotManagerConfirmJobSnapshotCreatedFormat, job.ReadableCode);
                    LogManager.Log(Level.CoreInfo, message);
                    
                    string preferenceName = "ConfirmJobSnapshotCreation";
                    // A stored, non-empty response means the user asked not to be asked again, so
                    // the success dialog is skipped and only the log entry remains.
                    bool[] response = UserPreferences.GetUserResponse(preferenceName);
                    if (response == null || response.Length == 0)
                    {
                        using (HDYesNoForm confirm = new HDYesNoForm(ConfirmationOptions.YesRemember, ConfirmationCode.Yes, message, UIContent.SuccessExclamation))
                        {
                            confirm.ShowDialog();
                            // Only the Remember choice is stored. Saving true suppresses this
                            // confirmation on later snapshots.
                            if (confirm.ConfirmationResult.mRemember)
                                UserPreferences.SaveUserResponse(preferenceName, true);
                        }
                    }
                }
                else
                {
                    // The work method logs the actual cause on the server side; the client only
                    // records that creation failed.
                    LogManager.Log(Level.Error, "Unable to create Job Snapshot for Job: '{0}'. View the server log for details.", job.ReadableCode);
                    ErrorHandler.Instance.ShowError(UIContent.JobSnapshotManagerDialogCreateNewSnapshotErrorText, string.Format(UIContent.JobSnapshotManagerDialogCreateNewSnapshotErrorDetails, job.ReadableCode));
                }
            }
            finally
            {
                // Runs after success, failure, cancel or an exception, so the per-job lock is
                // never left held by this call.
                BusinessObjectFactory.UnlockTask(taskKey);
            }
        }

        /// <summary>
        /// Shows the snapshot dialog preloaded with the current values and, on OK, rewrites the row
        /// and user list through EditJobSnapshotWork. It returns true only when that work finished
        /// without throwing. Errors, including ones rethrown by the work method, are logged and
        /// handled here, and then false is returned.
        /// </summary>
        public bool EditJobSnapshot(Job job, Guid snapshotUid, string snapshotComment, bool isUsingSnapshotSecurity, DirectoryEntryInfo[] users)
        {
            bool updated = false;

            using (new WaitCursor())
            {
                try
                {
                    using (JobSnapshotDialog dialog = new JobSnapshotDialog(job, snapshotComment, isUsingSnapshotSecurity, users))
                    {
                        if (dialog.ShowDialog() == DialogResult.OK)
                        {
                            // The snapshot is addressed by UID, not by ID. The job argument only
                            // feeds the dialog.
                            DataAccessManager.RequestDatabaseWork(typeof(JobSnapshotManager), nameof(EditJobSnapshotWork), snapshotUid, dialog.SnapshotComment, dialog.IsUsingSnapshotAccessRestrictions, dialog.SnapshotUsers);
                            // Reached only when RequestDatabaseWork did not throw, so true means
                            // the database transaction committed.
                            updated = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Log(ex);
                    ErrorHandler.HandleExceptionStatic(ex);
                }
            }

            return updated;
        }

        /// <summary>
        /// Records which snapshot an opened job shows. The job's current SnapshotUID is captured,
        /// so it must be set before this is called, as LoadAndOpenSnapshot does.
        /// </summary>
        private void TrackJobSnapshotDialog(string snapshotID, Job job)
        {
            mActiveJobSnapshots.Add(new SnapshotSignature
            {
                ID = snapshotID,
                JobCode = job.Code,
                SnapshotUID = job.SnapshotUID
            });
        }

        /// <summary>
        /// Walks the tracked snapshots. Entries whose job is gone or not loaded are dropped.
        /// Entries whose job now shows a different snapshot are skipped. Jobs showing a deleted ID
        /// are closed. An entry is removed only when its job was missing or closed successfully, so
        /// a failed Close keeps it tracked.
        /// </summary>
        private void CloseDeletedJobSnapshotDialogs(IEnumerable<string> deletedJobSnapshotIds)
        {
            var snapshotsToRemove = new List<SnapshotSignature>();
            try
            {
                foreach (var activeSnapshot in mActiveJobSnapshots)
                {
                    Job snapshotJob = JobFactory.GetFactory().GetJob(activeSnapshot.JobCode);
                    // A job closed by the user leaves a stale entry. It is dropped here whether or
                    // not its snapshot was deleted.
                    if (snapshotJob == null || !snapshotJob.IsLoaded)
                    {
                        snapshotsToRemove.Add(activeSnapshot);
                        continue;
                    }

                    // There have been cases of zombie dialogs where we can't close the dialog (SnapshotJob.Close() fails) and deleted the Snapshot that our Dialog code is tracking,
                    // so we must check if the job has the expected snapshot loaded. These dialogs are inaccessible anyway.
                    if (snapshotJob.SnapshotUID != activeSnapshot.SnapshotUID)
                    {
                        continue;
                    }

                    // Several deleted IDs can be passed. Each entry is compared against all of
                    // them, and only an exact ID match closes the job.
                    foreach (var deletedSnapshotId in deletedJobSnapshotIds)
                    {
                        // Since we only save snapshots that were successfully deleted from disk, we can be sure that CDTables won't be deleted
                        // So we don't need to Save on close.
                        if (deletedSnapshotId != activeSnapshot.ID)
                        {
                            continue;
                        }

                        // Close returning false keeps the entry in the list. A later call will
                        // find it again.
                        if (snapshotJob.Close())
                        {
                            snapshotsToRemove.Add(activeSnapshot);
                        }
                    }
                }
            }
            finally
            {
                // Remove Snapshots that we closed, or weren't tracking them (closed by user)
                // Remove after iterating over to avoid breaking the enumerator
                foreach (var snapshot in snapshotsToRemove)
                {
                    mActiveJobSnapshots.Remove(snapshot);
                }
            }
        }

        /// <summary>
        /// The dictionary maps snapshot ID to {jobCode, comment}, as GetJobSnapshots builds it. It
        /// returns null when any job fails authorization or the dialog is cancelled. Otherwise it
        /// returns the IDs actually deleted, which may be empty.
        /// </summary>
        public IEnumerable<string> DeleteJobSnapshots(IDictionary<string, string[]> jobSnapshots)
        {
            IEnumerable<string> deletedJobSnapshotIds = null;
            using (new WaitCursor())
            {
                // check auth by job
                foreach (string code in jobSnapshots.Values.Select(x => x[0]).Distinct())
                {
                    // One failed job code stops the whole request before any dialog is shown, even
                    // when other codes would pass.
                    if (!CheckAuthorization(code))
                    {
                        return null;
                    }
                }

                // Every snapshot starts checked. Only the items still checked on OK are deleted.
                using (CheckListBoxDialog dialog = CreateCheckListBoxDialogOfJobSnapshots(jobSnapshots))
                {
                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        deletedJobSnapshotIds = DeleteJobSnapshotsInChecklistBoxDialog(dialog);
                    }

                    // Closing open snapshot jobs happens only for IDs whose row and file were both
                    // removed.
                    if (deletedJobSnapshotIds != null && deletedJobSnapshotIds.Count() > 0)
                    {
                        CloseDeletedJobSnapshotDialogs(deletedJobSnapshotIds);
                    }
                }
            }

            return deletedJobSnapshotIds;
        }

        /// <summary>
        /// Restores a snapshot archive as a temporary job under a GUID code, loads it, and stamps
        /// it with the snapshot's comment, date and UID. It copies the snapshot's access setup and,
        /// when the archive needs upgrading, writes the upgraded archive back. It then saves and
        /// tracks the job. It returns null on missing input, refused access, a failed restore or
        /// load, or a missing file.
        /// </summary>
        public Job LoadAndOpenSnapshot(string snapshotID, string snapshotJobCode, string snapshotComment, DateTime snapshotCreateDate, Guid snapshotUid, bool? snapshotSecurity)
        {
            using (new WaitCursor())
            {
                if (string.IsNullOrEmpty(snapshotID) || string.IsNullOrEmpty(snapshotJobCode))
                {
                    return null;
                }

                try
                {
                    // The flag is the nullable IsUsingSnapshotAccessRestrictions value. Null means
                    // no access check is made.
                    if (!CheckLoadSnapshotAuthorization(snapshotJobCode, snapshotUid, snapshotSecurity))
                    {
                        return null;
                    }

                    // CreateJobFromSnapshotWork throws FileNotFoundException when the archive is
                    // missing. That is caught at the bottom of this method and reported with the
                    // snapshot ID.
                    string resultJobCode = (string)DataAccessManager.RequestDatabaseWork(typeof(JobSnapshotManager), nameof(CreateJobFromSnapshotWork), snapshotID, snapshotJobCode);

                    // Lets queued business-object requests finish before the restored job is
                    // looked up and loaded.
                    BusinessObjectRequestManager.CompletePendingRequests();

                    if (string.IsNullOrEmpty(resultJobCode))
                    {
                        return null;
                    }

                    Job job = JobFactory.GetFactory().GetJob(resultJobCode);
                    if (job != null)
                    {
                        // These values come from the caller's row. They are set before Load, Save
                        // and TrackJobSnapshotDialog, which reads SnapshotUID.
                        job.SnapshotComment = snapshotComment;
                        job.SnapshotCreateDate = snapshotCreateDate;
                        job.SnapshotUID = snapshotUid;

                        // Captured before Load and used after it, to decide whether the archive is
                        // rewritten.
                        bool isUpgradeNeeded = job.IsUpgradeNeeded;
                        //Load job data into all controls and formulas
                        if (job.Load() == null)
                        {
                            // A null from Load means the restored job could not be loaded. The job
                            // is removed from the GUI and null is returned.
                            job.DeleteFromGuiDirect();
                            job = null;
                        }
                        else
                        {
                            // Access is copied before saving, so the saved job already carries the
                            // restriction settings.
                            ConfigureNewJobUserAccess(job, snapshotUid);
                            Utility.ClearLastTimesheetDownloadTime(job.Code, UIHelper.IsUserInteractionAllowed);
                            // The stored AppVersion is updated only when the upgraded archive was
                            // written successfully.
                            if (isUpgradeNeeded)
                            {
                                if (UpgradeJobSnapshot(snapshotID, snapshotJobCode, job))
                                    UpdateJobSnapshotAppVersion(snapshotUid, job.AppVersion);
                            }
                            // Saved before tracking. The comment in CloseDeletedJobSnapshotDialogs
                            // relies on this when it closes these jobs without a save.
                            job.Save(false);
                            TrackJobSnapshotDialog(snapshotID, job);
                        }
                    }

                    return job;
                }
                catch (FileNotFoundException ex)
                {
                    // Only a missing file is handled here. Other exceptions reach the caller, but
                    // the WaitCursor is still disposed.
                    ErrorHandler.Instance.ShowError(UIContent.Error, UIContent.JobSnapshotManagerLoadAndOpenSnapshotFileNotFoundErrorText, string.Format(UIContent.JobSnapshotManagerLoadAndOpenSnapshotFileNotFoundErrorDetailsFormat, snapshotJobCode, snapshotID));
                    LogManager.Log(Level.Error, $"File not found on the server. Exception: {ex}");

                    return null;
                }
            }
        }

        /// <summary>
        /// Runs UpgradeJobSnapshotWork and turns any exception into a logged, handled false.
        /// LoadAndOpenSnapshot then skips the AppVersion update instead of failing the open.
        /// </summary>
        private static bool UpgradeJobSnapshot(string snapshotID, string snapshotJobCode, Job job)
        {
            bool archived = false;
            try
            {
                // Parameter order is job, parent job code, snapshot ID. The parent code locates
                // the archive, since the job itself runs under a GUID code.
                archived = (bool)DataAccessManager.RequestDatabaseWork(typeof(JobSnapshotManager), nameof(UpgradeJobSnapshotWork), job, snapshotJobCode, snapshotID);
            }
            catch (Exception e)
            {
                LogManager.Log(e);
                ErrorHandler.HandleExceptionStatic(e);
            }

            if (!archived)
            {
                LogManager.Log(Level.Error, $"Failed to save the upgraded Job Snapshot:{snapshotID} of Job: {job.ReadableCode}");
            }
            
            return archived;
        }

        /// <summary>
        /// Reads UID, ID, JobCode and IsUsingSnapshotAccessRestrictions from a JobSnapshots row. A
        /// DBNull flag maps to null, which the overload treats as needing no access check. A null
        /// row returns null.
        /// </summary>
        public Job CreateNewJobFromSnapshot(DataRow snapshotRow)
        {
            if (snapshotRow == null)
            {
                return null;
            }
            
            Guid uid = (Guid)snapshotRow["UID"];
            string snapshotID = (string)snapshotRow["ID"];
            string snapshotJobCode = (string)snapshotRow["JobCode"];
            object isUsingSnapshotAccessRestrictions = snapshotRow["IsUsingSnapshotAccessRestrictions"];

            bool? snapshotSecurity = null;

            if (!DataAccessManager.IsNullValue(isUsingSnapshotAccessRestrictions))
            {
                snapshotSecurity = (bool)isUsingSnapshotAccessRestrictions;
            }

            return CreateNewJobFromSnapshot(snapshotID, snapshotJobCode, uid, snapshotSecurity);
        }

        /// <summary>
        /// Copies a snapshot into a new permanent job under a code chosen in the restore dialog,
        /// with the copy options that dialog offers. The new job must still be authorized for the
        /// current user after the snapshot's access rules are applied. If not, it is closed and
        /// null is returned.
        /// </summary>
        public Job CreateNewJobFromSnapshot(string snapshotID, string snapshotJobCode, Guid snapshotUid, bool? snapshotSecurity)
        {
            using (new WaitCursor())
            {
                if (string.IsNullOrEmpty(snapshotID) || string.IsNullOrEmpty(snapshotJobCode))
                {
                    return null;
                }

                if (!CheckLoadSnapshotAuthorization(snapshotJobCode, snapshotUid, snapshotSecurity))
                {
                    return null;
                }

                using (JobRestoreAsDialog dialog = new JobRestoreAsDialog(string.Format(UIContent.JobSnapshotManagerCreateJobFromSnapshotDialogText, snapshotJobCode)))
                {
                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        string resultJobCode = dialog.JobCode;

                        try
                        {
                            // The path is fetched through RequestDatabaseWork, so it is resolved
                            // on the work side like the other snapshot paths.
                            string jobSnapshotPath = (string)DataAccessManager.RequestDatabaseWork(typeof(JobSnapshotManager), nameof(GetJobSnapshotPath), snapshotJobCode);
                            JobArchiveReference archiveReference = JobArchiveReference.FromPsuedoPath(Path.Combine(jobSnapshotPath, snapshotID));

                            // The lock uses a fresh GUID, and a refused lock falls through to
                            // return null. The finally below still releases the lock for this code
                            // on every path after OK, including the successful return.
                            if (BusinessObjectFactory.RequestJobLock(resultJobCode, Guid.NewGuid(), UIContent.JobFactoryLockReasonCreating, false))
                            {
                                Job job = JobFactory.GetFactory().CreateJob(resultJobCode, archiveReference, false, false, false, true, dialog.CopyCostDetails, dialog.CopyPriceChanges, dialog.CopyQuoteRelated, false, false, true, dialog.AutoIncludeJobToConnectedAnalytics);
                                if (job != null && job.IsLoaded)
                                {
                                    // Runs before the authorization check below, because the
                                    // copied restrictions decide whether the current user can see
                                    // the new job.
                                    ConfigureNewJobUserAccess(job, snapshotUid);
                                    // A user can restore a snapshot they could load and still lose
                                    // access if the copied user list excludes them. The new job is
                                    // then closed and null is returned.
                                    if (!job.IsUserAuthorized)
                                    {
                                        ErrorHandler.Instance.ShowError(UIContent.AccessDeniedTitle, UIContent.AccessDenied, UIContent.AccessDeniedDetails);
                                        job.Close();
                                    }
                                    else
                                    {
                                        return job;
                                    }
                                }
                            }
                        }
                        catch (FileNotFoundException ex)
                        {
                            ErrorHandler.Instance.ShowError(UIContent.Error, UIContent.JobSnapshotManagerLoadAndOpenSnapshotFileNotFoundErrorText, string.Format(UIContent.JobSnapshotManagerLoadAndOpenSnapshotFileNotFoundErrorDetailsFormat, snapshotJobCode, snapshotID));
                            LogManager.Log(Level.Error, $"File not found on the server. Exception: {ex}");
                        }
                        finally
                        {
                            BusinessObjectFactory.UnlockJob(resultJobCode);
                        }
                    }
                }
                // Reached when the dialog is cancelled, the lock is refused, the job fails to
                // create or load, access is denied, or the file is missing.
                return null;
            }
        }

        /// <summary>
        /// True when at least one JobSnapshots row has this job code. The cast relies on COUNT(*)
        /// coming back as an int.
        /// </summary>
        public bool HasJobSnapshots(string jobCode)
        {
            return (int)DataAccessManager.ExecuteScalar(DatabaseServer.BidMasterDatabaseName, "SELECT COUNT(*) FROM " + $"JobSnapshots WHERE JobCode={DataAccessManager.PrepForSql(jobCode)}") > 0;
        }

        /// <summary>
        /// Failures are logged and handled here, so a failed version update never stops opening the
        /// snapshot.
        /// </summary>
        private void UpdateJobSnapshotAppVersion(Guid snapshotUid, string appVersion)
        {
            try
            {
                DataAccessManager.RequestDatabaseWork(typeof(JobSnapshotManager), nameof(UpdateJobSnapshotAppVersionWork), snapshotUid, appVersion);
            }
            catch (Exception ex)
            {
                LogManager.Log(ex);
                ErrorHandler.HandleExceptionStatic(ex);
            }
        }

        #region static helper methods

        /// <summary>
        /// Builds the ID → {jobCode, comment} map that DeleteJobSnapshots and
        /// CreateCheckListBoxDialogOfJobSnapshots read by index, 0 for the code and 1 for the
        /// comment. A repeated ID makes Dictionary.Add throw.
        /// </summary>
        public static IDictionary<string, string[]> GetJobSnapshots(string jobCode)
        {
            string filter = string.Format("JobCode = {0}", DataAccessManager.PrepForSql(jobCode));
            DataTable dt = DataAccessManager.LoadTable(BidMaster.Instance.Code, "JobSnapshots", filter, "ID", "Comment");
            var dict = new Dictionary<string, string[]>();
            foreach (DataRow dr in dt.Rows)
            {
                //safe to cast since database schema is defined specifically for this and is not created by user
                string snapshotID = (string)dr["ID"]; 
                string snapshotComment = (string)dr["Comment"];
                
                // Index order matters: the readers take Value[0] as the job code and Value[1] as
                // the comment.
                dict.Add(snapshotID, new[]{jobCode, snapshotComment});
            }
            return dict;
        }

        /// <summary>
        /// Returns the CreateDate of the snapshot with this ID. No match, several matches, or any
        /// load error is logged and gives DataAccessManager.EmptyDateTime instead of an exception.
        /// </summary>
        public static DateTime GetSnapshotCreateDate(string snapshotID)
        {
            try
            {
                string filter = string.Format("ID={0}", DataAccessManager.PrepForSql(snapshotID));
                DataTable dt = DataAccessManager.LoadTable(DatabaseServer.BidMasterDatabaseName, "JobSnapshots", filter, "CreateDate");
                // Zero rows is not caught here. Rows[0] then throws, and the catch below turns
                // that into EmptyDateTime as well.
                if (dt.Rows.Count > 1) //should be only 1 record matching the ID
                {
                    throw new ArgumentException(string.Format("More than one snapshot for SnapshotID={0}", snapshotID));
                }
                return (DateTime)dt.Rows[0]["CreateDate"]; //safe to cast since SQL database is defined at design time and is not modified by user
            }
            catch (Exception e)
            {
                LogManager.Log(e);
                return DataAccessManager.EmptyDateTime;
            }
        }

        #endregion static helper methods

        #region utilities

        /// <summary>
        /// Creates the delete dialog and adds one checked SnapshotInfo per entry. Entries with an
        /// empty key are skipped. The caller owns and disposes the dialog.
        /// </summary>
        private CheckListBoxDialog CreateCheckListBoxDialogOfJobSnapshots(IDictionary<string, string[]> jobSnapshots)
        {
            CheckListBoxDialog dialog = new CheckListBoxDialog(false, UIContent.JobSnapshotManagerPromptDeleteSnapshotTitle);
            dialog.lblMessage.Text = UIContent.JobSnapshotManagerPromptDeleteSnapshotText;

            foreach (KeyValuePair<string, string[]> kv in jobSnapshots)
            {
                if (!string.IsNullOrEmpty(kv.Key))
                {
                    // The comment passes through Utility.AddEllipses with 23 before it becomes the
                    // list text.
                    string description = Utility.AddEllipses(kv.Value[1], 23);
                    string jobCode = kv.Value[0];

                    SnapshotInfo item = new SnapshotInfo(kv.Key, jobCode, description);
                    dialog.chkListJob.Items.Add(item, CheckState.Checked);
                }
            }
            return dialog;
        }

        /// <summary>
        /// Deletes each checked snapshot in turn through DeleteJobSnapshotWork. Each failure gets
        /// its own error dialog and the loop continues, so the returned IDs are only the ones whose
        /// row and file were both removed.
        /// </summary>
        private IEnumerable<string> DeleteJobSnapshotsInChecklistBoxDialog(CheckListBoxDialog checklistboxDialog)
        {
            List<string> deletedJobSnapshotIds = new List<string>();
            using (new WaitCursor())
            {
                foreach (SnapshotInfo snapshot in checklistboxDialog.chkListJob.CheckedItems)
                {
                    if ((bool)DataAccessManager.RequestDatabaseWork(typeof(JobSnapshotManager), nameof(DeleteJobSnapshotWork), snapshot.ID, snapshot.JobCode))
                    {
                        deletedJobSnapshotIds.Add(snapshot.ID);
                        LogManager.Log(Level.ErrorExtraInfo, "Snapshot '{0}' of Job: '{1}' deleted", snapshot.ID, snapshot.JobCode);
                    }
                    else
                    {
                        ErrorHandler.Instance.ShowError(UIContent.JobSnapshotManagerDeleteSnapshotErrorText, string.Format(UIContent.JobSnapshotManagerDeleteSnapshotErrorDetails, snapshot.ID));
                        LogManager.Log(Level.Error, "Unable to delete Job Snapshot: '{0}'. Check Permissions on BidBuild Server.", snapshot.ID);
                    }
                }
            }

            return deletedJobSnapshotIds;
        }

        #endregion

        #region async tasks

        /// <summary>
        /// Restores the archive at snapshot path/ID into a brand-new job and returns that job's
        /// code, or null if CreateJob returned null. It throws FileNotFoundException when the
        /// archive does not exist.
        /// </summary>
        private static string CreateJobFromSnapshotWork(string snapshotID, string jobCode)
        {
            JobArchiveReference archiveReference = JobArchiveReference.FromPsuedoPath(Path.Combine(GetJobSnapshotPath(jobCode), snapshotID));
            if (!archiveReference.Exists())
            {
                throw new FileNotFoundException(UIContent.JobSnapshotManagerLoadAndOpenSnapshotFileNotFoundErrorText, archiveReference.PseudoPath);
            }

            Stopwatch readLock = new Stopwatch();
            readLock.Start();

            // A fresh GUID as the job code cannot clash with an existing job, so opening a
            // snapshot never touches the real job it came from.
            Guid guid = Guid.NewGuid();
            string resultJobCode = guid.ToString();
            // Create the new job under a non-existing job code.
            Job job = JobFactory.GetFactory().CreateJob(resultJobCode, archiveReference, false, false, true, true, true, true, true, true, false);

            readLock.Stop();

            LogManager.LogImportant(Level.CoreInfo, $"Snapshot: '{snapshotID}' restoring from archive '{archiveReference}' as job '{resultJobCode}' took {readLock.ElapsedMilliseconds}ms.");

            // Null-conditional, so a failed CreateJob yields null. LoadAndOpenSnapshot checks for
            // that.
            return job?.Code;
        }

        /// <summary>
        /// Copies the current snapshot archive into the version-specific backup folder, then
        /// overwrites the original with a fresh archive of the upgraded job. It returns false when
        /// the backup folder cannot be prepared, and throws when the archive is missing.
        /// </summary>
        private static bool UpgradeJobSnapshotWork(Job job, string parentJobCode, string snapshotID)
        {
            JobArchiveReference archiveReference = JobArchiveReference.FromPsuedoPath(Path.Combine(GetJobSnapshotPath(parentJobCode), snapshotID));
            if (!archiveReference.Exists())
            {
                throw new FileNotFoundException(UIContent.JobSnapshotManagerLoadAndOpenSnapshotFileNotFoundErrorText, archiveReference.PseudoPath);
            }

            // The backup path includes AppConfiguration.DisplayVersion, so backups from different
            // versions go to separate folders.
            JobArchiveReference backupArchiveReference = JobArchiveReference.FromPsuedoPath(Path.Combine(GetJobSnapshotBackupPath(parentJobCode), snapshotID));
            // Nothing has been written yet when this fails, so the original archive is left as it
            // was.
            if (!PrepareDiskForSnapshot(backupArchiveReference))
            {
                return false;
            }

            Stopwatch writeLock = new Stopwatch();
            writeLock.Start();

            //Copy before we remove the CDTables since we don't need to do an upgrade a CDTable beside projectinfo
            using (Stream archiveStream = archiveReference.OpenRead(true))
            using (Stream backupStream = backupArchiveReference.OpenWrite())
            {
                archiveStream.CopyTo(backupStream);
            }

            // Cloud deployments store Gzip archives and others store MDF. CreateJobSnapshotWork
            // makes the same choice.
            JobArchiveType type = AppConfiguration.Instance.IsCloudDeployment ? JobArchiveType.Gzip : JobArchiveType.MDF;
            // Writes over the same reference that was just backed up, so the upgraded archive
            // keeps the snapshot's ID and path.
            bool archived = job.Archive(archiveReference, type, true, true, true, true);

            writeLock.Stop();

            LogManager.LogImportant(Level.CoreInfo, $"Snapshot: '{snapshotID}' storing upgraded snapshot to archive '{archiveReference}' for job '{job.Code}' took {writeLock.ElapsedMilliseconds}ms.");

            return archived;
        }

        /// <summary>
        /// Deletes every snapshot row and file for a job code and returns the IDs where both were
        /// removed. The internal access lets other code in the assembly clear snapshots for a job.
        /// </summary>
        internal static IEnumerable<string> DeleteAllJobSnapshotsWork(string jobCode)
        {
            // Filters in memory with DataTable.Select, doubling single quotes so a code like
            // O'Neil becomes 'O''Neil'. A null code gives JobCode = '' in the filter.
            DataRow[] snapshots = DataAccessManager.LoadTable(BidMaster.Instance.Code, "JobSnapshots").Select(string.Format("JobCode = '{0}'", jobCode?.Replace("'", "''")));

            List<string> deletedJobSnapshotIds = new List<string>();
            foreach (DataRow row in snapshots)
            {
                string id = (string)row["ID"];
                if (DeleteJobSnapshotWork(id, jobCode))
                {
                    deletedJobSnapshotIds.Add(id);
                }
            }

            return deletedJobSnapshotIds;
        }

        /// <summary>
        /// The row is deleted first. The &amp;&amp; means a failed row delete leaves the file
        /// alone, while a failed file delete returns false after the row is already gone.
        /// </summary>
        private static bool DeleteJobSnapshotWork(string snapshotID, string jobCode)
        {
            return DeleteRowFromBidMasterJobSnapshotTable(snapshotID) && DeleteJobSnapshotFile(snapshotID, jobCode);
        }

        /// <summary>
        /// Deletes the archive file and, when that leaves the job's snapshot folder without files,
        /// removes the folder. It returns false when the file is missing or deleting it throws,
        /// logging each case with its own message.
        /// </summary>
        private static bool DeleteJobSnapshotFile(string snapshotID, string jobCode)
        {
            string jobSnapshotPath = GetJobSnapshotPath(jobCode);
            JobArchiveReference snapshotReference = JobArchiveReference.FromPsuedoPath(Path.Combine(jobSnapshotPath, snapshotID));

            bool retVal;
            if (snapshotReference.Exists())
            {
                try
                {
                    snapshotReference.Delete();
                    // Only files are counted. A folder that still holds files, such as the next
                    // snapshot of the same job, is kept.
                    if (!Directory.EnumerateFiles(jobSnapshotPath).Any())
                    {
                        DatabaseServer.RemoveDirectory(jobSnapshotPath);
                    }
                    retVal = true;
                }

                catch (IOException ex)
                {
                    LogManager.Log(Level.Error, "JobSnapshotManager::DeleteJobSnapshot - Unable to delete snapshot file: '{0}' from disk. File is in use. Exception: {1}", snapshotID, ex);
                    retVal = false;
                }
                catch (UnauthorizedAccessException ex)
                {
                    LogManager.Log(Level.Error, "JobSnapshotManager::DeleteJobSnapshot - Unable to delete snapshot file: '{0}' from disk. BidBuild Server does not have the required permissions. Exception: {1}", snapshotID, ex);
                    retVal = false;
                }
                catch (Exception ex)
                {
                    LogManager.Log(Level.Error, "JobSnapshotManager::DeleteJobSnapshot - Unable to delete snapshot file: '{0}' from disk. Exception: {1}", snapshotID, ex);
                    retVal = false;
                }
            }
            else
            {
                LogManager.Log(Level.ExtraInfo, "JobSnapshotManager::DeleteJobSnapshot - File {0} does not exist on disk.", snapshotID);
                // A missing file counts as failure, so DeleteJobSnapshotWork reports false and the
                // ID is not treated as deleted.
                return false;
            }
            
            return retVal;
        }

        /// <summary>
        /// Finds the snapshot's UID by ID, then deletes its JobSnapshots row and its
        /// JobSnapshotUsers rows in one transaction. It returns false when no row matches or any
        /// step fails; errors are logged rather than thrown.
        /// </summary>
        private static bool DeleteRowFromBidMasterJobSnapshotTable(string snapshotID)
        {
            bool deleted = false;
            try
            {
                DataTable dt = DataAccessManager.LoadTable(BidMaster.Instance.Code, "JobSnapshots");
                if (dt != null)
                {
                    // Same quote doubling as in DeleteAllJobSnapshotsWork, so an ID containing a
                    // quote still matches.
                    DataRow[] dr = dt.Select($"ID = '{snapshotID?.Replace("'", "''")}'");
                    if (dr.Length != 0)
                    {
                        // Only the first match is used. The delete statements go by UID, not by
                        // ID.
                        var snapshotUid = (Guid)dr[0]["UID"];
                        using (SqlConnection connection = DataAccessManager.GetBidMasterConnection())
                        using (TransactionWrapper transaction = DataAccessManager.BeginTransaction(connection))
                        using (SqlCommand command = DataAccessManager.CreateSqlCommand())
                        {
                            try
                            {
                                command.Connection = connection;
                                transaction?.Assign(command);

                                command.CommandText = "DELETE FROM JobSnapshots WHERE UID = @snapshotUid";
                                command.Parameters.AddWithValue("@snapshotUid", snapshotUid);
                                command.ExecuteNonQuery();

                                // The @snapshotUid parameter added for the first statement is
                                // reused, which is why the parameters are not cleared between the
                                // two deletes.
                                command.CommandText = "DELETE FROM JobSnapshotUsers WHERE SnapshotUID = @snapshotUid";
                                command.ExecuteNonQuery();

                                DataAccessManager.CommitTransaction(transaction);
                                deleted = true;
                            }
                            catch
                            {
                                // Undoes both deletes together, so a snapshot's row and its user
                                // rows are never removed separately. The rethrow reaches the outer
                                // catch, which returns false.
                                DataAccessManager.RollbackTransaction(transaction);
                                throw;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.Log(Level.Error, e);
                deleted = false;
            }

            return deleted;
        }

        // Request Method
        // return true when success
        private static bool CreateJobSnapshotWork(string jobCode, string snapshotComment, bool includeAttachments, bool isUsingSnapshotAccessRestrictions, DirectoryEntryInfo[] snapshotUsers)
        {
            // Builds the ID and path, prepares the folder, checks the job again on the work side,
            // archives it, then records the row and user rows. If the row is not recorded, for
            // either reason, the archive file is deleted and false is returned.
            string jobSnapshotPath = GetJobSnapshotPath(jobCode);
            // The ID and the stored CreateDate come from the same clock reading, so the timestamp
            // in the ID matches the row's date.
            string snapshotID = GetSnapshotID(jobCode, out DateTime createDate);

            JobArchiveReference archiveReference = JobArchiveReference.FromPsuedoPath(Path.Combine(jobSnapshotPath, snapshotID));
            // Failing here returns before any file or row is created, so there is nothing to undo.
            if (!PrepareDiskForSnapshot(archiveReference))
            {
                return false;
            }

            //Get actual Job and archive...
            Job job = JobFactory.GetFactory().GetJob(jobCode);
            if (job == null)
            {
                LogManager.Log(Level.ErrorExtraInfo, "JobSnapshotManager::CreateJobSnapshotWork - Unable to retrive Job from Job Code:{0}", jobCode);
                return false;
            }

            // Repeats the UI-side type checks on this side, so the work method refuses BidMaster,
            // library and snapshot jobs even when called directly. Templates are not checked here.
            if (job.IsBidMaster || job.IsLibraryJob || job.IsSnapshot)
            {
                LogManager.Log(Level.ErrorExtraInfo, "JobSnapshotManager::CreateJobSnapshotWork - Unable to create Job Snapshot from {0}", job.ReadableCode);
                return false;
            }

            Stopwatch writeLock = new Stopwatch();
            writeLock.Start();

            bool rowAdded = false;
            JobArchiveType type = AppConfiguration.Instance.IsCloudDeployment ? JobArchiveType.Gzip : JobArchiveType.MDF;
            bool archived = job.Archive(archiveReference, type, true, includeAttachments, true, true);
            // The row is inserted only after the archive succeeded. A row therefore never points
            // at an archive that was never written.
            if (archived)
            {
                //Create BidMaster.JobSnapshots entry
                rowAdded = AddRowToBidMasterJobSnapshotsTable(jobCode, snapshotID, snapshotComment, createDate, isUsingSnapshotAccessRestrictions, snapshotUsers, job.AppVersion);
            }

            writeLock.Stop();

            if (rowAdded)
            {
                LogManager.LogImportant(Level.CoreInfo, $"Snapshot: '{snapshotID}' creating archive '{archiveReference}' for job '{jobCode}' took {writeLock.ElapsedMilliseconds}ms.");
            }
            else
            {
                // Removes a half-written or orphaned archive. If the archive step failed and the
                // file does not exist, this just logs and returns false.
                DeleteJobSnapshotFile(snapshotID, jobCode);
                LogManager.Log(Level.ErrorExtraInfo, "JobSnapshotManager::CreateJobSnapshotWork - Unable to create Job Snapshot from {0}. There was an error in {1}", job.ReadableCode, archived ? "the archive process" : "writting snapshot row to BidMaster.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sets AppVersion on the row with this UID without a transaction. Exceptions propagate to
        /// UpdateJobSnapshotAppVersion, which logs them.
        /// </summary>
        private static void UpdateJobSnapshotAppVersionWork(Guid snapshotUid, string appVersion)
        {
            using (SqlConnection connection = DataAccessManager.GetBidMasterConnection())
            using (SqlCommand command = DataAccessManager.CreateSqlCommand())
            {
                command.Connection = connection;
                command.CommandText = "UPDATE JobSnapshots SET AppVersion=@appVersion WHERE UID=@snapshotUid";
                command.Parameters.AddWithValue("@snapshotUid", snapshotUid);
                command.Parameters.AddWithValue("@appVersion", appVersion);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Updates the comment and restriction flag, deletes all of the snapshot's user rows, then
        /// inserts the given users, all in one transaction. Any failure rolls back, is logged and
        /// is rethrown to EditJobSnapshot.
        /// </summary>
        private static void EditJobSnapshotWork(Guid snapshotUid, string snapshotComment, bool isUsingSnapshotAccessRestrictions, DirectoryEntryInfo[] snapshotUsers)
        {
            try
            {
                using (SqlConnection connection = DataAccessManager.GetBidMasterConnection())
                using (TransactionWrapper transaction = DataAccessManager.BeginTransaction(connection))
                using (SqlCommand command = DataAccessManager.CreateSqlCommand())
                {
                    try
                    {
                        command.Connection = connection;
                        transaction?.Assign(command);

                        command.CommandText = "UPDATE JobSnapshots SET Comment=@snapshotComment,IsUsingSnapshotAccessRestrictions=@isUsingSnapshotAccessRestrictions WHERE UID=@snapshotUid";
                        command.Parameters.AddWithValue("@snapshotUid", snapshotUid);
                        command.Parameters.AddWithValue("@snapshotComment", snapshotComment);
                        command.Parameters.AddWithValue("@isUsingSnapshotAccessRestrictions", isUsingSnapshotAccessRestrictions);
                        command.ExecuteNonQuery();

                        // The stored list is replaced, not merged. An empty snapshotUsers array
                        // leaves the snapshot with no user rows.
                        command.CommandText = "DELETE FROM JobSnapshotUsers WHERE SnapshotUID=@snapshotUid";
                        command.Parameters.Clear();
                        command.Parameters.AddWithValue("@snapshotUid", snapshotUid);
                        command.ExecuteNonQuery();

                        // Parameters are cleared before each insert, because the same command
                        // object is reused for every row.
                        foreach (DirectoryEntryInfo entry in snapshotUsers)
                        {
                            command.CommandText = "INSERT INTO JobSnapshotUsers (UID,SnapshotUID,Name,ObjectGuid,ObjectSid,ObjectType) VALUES (NEWID(), @snapshotUid, @name, @objectGuid, @objectSid, @objectType)";
                            command.Parameters.Clear();

                            command.Parameters.AddWithValue("@snapshotUid", snapshotUid);
                            command.Parameters.AddWithValue("@name", entry.Name);
                            command.Parameters.AddWithValue("@objectGuid", entry.ObjectGuid);
                            command.Parameters.AddWithValue("@objectSid", entry.ObjectSID);
                            command.Parameters.AddWithValue("@objectType", entry.ObjectType);
                            command.ExecuteNonQuery();
                        }
                        
                        // Commits only after all inserts succeed. A failure part-way through the
                        // users keeps the earlier rows as well.
                        DataAccessManager.CommitTransaction(transaction);
                    }
                    catch
                    {
                        DataAccessManager.RollbackTransaction(transaction);
                        throw;
                    }
                    
                }
            }
            catch (Exception ex)
            {
                LogManager.Log(Level.Error, ex);
                // Rethrown so EditJobSnapshot returns false instead of reporting the edit as done.
                throw;
            }
        }

        /// <summary>
        /// Inserts the JobSnapshots row under a new UID and one JobSnapshotUsers row per entry, in
        /// one transaction. Any exception is logged, rolls back, and gives false, which makes
        /// CreateJobSnapshotWork delete the archive.
        /// </summary>
        private static bool AddRowToBidMasterJobSnapshotsTable(string jobCode, string snapshotID, string snapshotComment, DateTime createDate, bool isUsingSnapshotAccessRestrictions, DirectoryEntryInfo[] snapshotUsers, string appVersion)
        {
            bool result = false;

            using (SqlConnection connection = DataAccessManager.GetBidMasterConnection())
            using (TransactionWrapper transaction = DataAccessManager.BeginTransaction(connection))
            using (SqlCommand command = DataAccessManager.CreateSqlCommand())
            {
                try
                {
                    // This UID becomes both the row key and the SnapshotUID of every user row
                    // inserted below, so the users stay tied to this snapshot.
                    Guid uid = Guid.NewGuid();
                    command.Connection = connection;
                    transaction?.Assign(command);

                    command.CommandText = "INSERT INTO JobSnapshots (UID,ID,Comment,JobCode,CreateDate,IsUsingSnapshotAccessRestrictions,AppVersion) VALUES (@snapshotUid, @snapshotID, @snapshotComment, @jobCode, @createDate, @isUsingSnapshotAccessRestrictions, @appVersion)";
                    command.Parameters.AddWithValue("@snapshotUid", uid);
                    command.Parameters.AddWithValue("@snapshotID", snapshotID);
                    command.Parameters.AddWithValue("@snapshotComment", snapshotComment);
                    command.Parameters.AddWithValue("@jobCode", jobCode);
                    command.Parameters.AddWithValue("@createDate", createDate);
                    command.Parameters.AddWithValue("@snapshot", createDate);
                    command.Parameters.AddWithValue("@isUsingSnapshotAccessRestrictions", isUsingSnapshotAccessRestrictions);
                    command.Parameters.AddWithValue("@appVersion", appVersion);
                    command.ExecuteNonQuery();

                    // An empty array adds the snapshot row with no user rows.
                    // CheckLoadSnapshotAuthorization then treats a restricted snapshot as open to
                    // all users.
                    foreach (DirectoryEntryInfo entry in snapshotUsers)
                    {
                        command.CommandText = "INSERT INTO JobSnapshotUsers (UID,SnapshotUID,Name,ObjectGuid,ObjectSid,ObjectType) VALUES (NEWID(), @snapshotUid, @name, @objectGuid, @objectSid, @objectType)";
                        command.Parameters.Clear();

                        command.Parameters.AddWithValue("@snapshotUid", uid);
                        command.Parameters.AddWithValue("@name", entry.Name);
                        command.Parameters.AddWithValue("@objectGuid", entry.ObjectGuid);
                        command.Parameters.AddWithValue("@objectSid", entry.ObjectSID);
                        command.Parameters.AddWithValue("@objectType", entry.ObjectType);
                        command.ExecuteNonQuery();
                    }

                    DataAccessManager.CommitTransaction(transaction);
                    result = true;
                }

                catch (Exception e)
                {
                    LogManager.Log(Level.Error, e);
                    DataAccessManager.RollbackTransaction(transaction);
                    result = false;
                }
                // Runs after the commit or the rollback, and the using blocks dispose the command,
                // transaction and connection afterwards.
                return result;
            }
        }
        #endregion

        /// <summary>
        /// Gives root/snapshots folder/jobCode. Every archive of a job sits in one folder as files
        /// named by snapshot ID.
        /// </summary>
        public static string GetJobSnapshotPath(string jobCode)
        {
            //AppConfiguration.InstallPath is used over AppConfiguration.JobArchivePath because the jobsnapshot path works differently than job update folders (_Jobs_):
            //The server should always have access to InstallPath, whereas JobArchivePath can be remote and would rely on users having OS permissions to that folder.
            //Jobs/T1234 contains T1234 and snapshots T1234_YYYYMMDDHHmmssms (timestamp created at the time the snapshot was created.)
            //Let's store Azure Snapshots in their own guid specific folders.
            string root = HostingUtils.IsAzureSqlServer ? JobArchiveReference.AzureArchiveRoot : AppConfiguration.Instance.InstallPath;
            return Path.Combine(root, FoldersAndFiles.FolderNameJobSnapshots, jobCode);
        }

        /// <summary>
        /// Gives root/upgrade backup folder/DisplayVersion/snapshots folder/jobCode. It uses the
        /// same root as GetJobSnapshotPath, so backups stay on the same storage as the archives
        /// they copy.
        /// </summary>
        public static string GetJobSnapshotBackupPath(string jobCode)
        {
            string root = HostingUtils.IsAzureSqlServer ? JobArchiveReference.AzureArchiveRoot : AppConfiguration.Instance.InstallPath;
            return Path.Combine(root, FoldersAndFiles.FolderNameUpgradeBackup, AppConfiguration.DisplayVersion, FoldersAndFiles.FolderNameJobSnapshots, jobCode);
        }

        /// <summary>
        /// Creates the folder that will hold the archive. It returns false, with a logged reason,
        /// when that fails.
        /// </summary>
        private static bool PrepareDiskForSnapshot(JobArchiveReference archiveReference)
        {
            // Only the exact JobArchiveReference type gets a folder created here. Derived
            // reference types return true without touching the disk.
            if (archiveReference.GetType() != typeof(JobArchiveReference))
            {
                return true;
            }

            string directoryPath = Path.GetDirectoryName(archiveReference.PseudoPath);
            try
            {
                // CreateDirectory does nothing when the folder already exists, so later snapshots
                // of the same job pass straight through.
                Directory.CreateDirectory(directoryPath);
            }
            catch (PathTooLongException ex)
            {
                LogManager.Log(Level.Error, "JobSnapshotManager::CreateJobSnapshot - Directory Path: '{0}' is too long. Exception: {1}", directoryPath, ex);
                return false;
            }
            catch (DirectoryNotFoundException ex)
            {
                LogManager.Log(Level.Error, "JobSnapshotManager::CreateJobSnapshot - Directory Path: '{0}' does not exist. Exception: {1}", directoryPath, ex);
                return false;
            }
            catch (IOException ex)
            {
                LogManager.Log(Level.Error, "JobSnapshotManager::CreateJobSnapshot - Directory Path: '{0}' is a file. Exception: {1}", directoryPath, ex);
                return false;
            }
            catch (UnauthorizedAccessException ex)
            {
                LogManager.Log(Level.Error, "JobSnapshotManager::CreateJobSnapshot - Directory Path: '{0}' is not accessible by the Application due to insufficient permissions. Exception: {1}", directoryPath, ex);
                return false;
            }
            catch (ArgumentNullException ex)
            {
                LogManager.Log(Level.Error, "JobSnapshotManager::CreateJobSnapshot - Directory Path is null. Exception: {0}", ex);
                return false;
            }
            catch (Exception ex)
            {
                LogManager.Log(Level.Error, "JobSnapshotManager::CreateJobSnapshot - Directory Path: {0}, threw an unknown exception. Exception: {1}", directoryPath, ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Derives the snapshot ID and the creation time together. A null job code gives a null ID
        /// and EmptyDateTime.
        /// </summary>
        private static string GetSnapshotID(string jobCode, out DateTime createDate)
        {
            if (jobCode == null)
            {
                createDate = DataAccessManager.EmptyDateTime;
                return null;
            }
            // The time is taken in UTC, then formatted into 17 digits: four for the year, two each
            // for month, day, hour, minute and second, and three for the fraction. For example,
            // T1234 gives "T1234_" followed by those 17 digits.
            createDate = DateTime.UtcNow;

            // Create a unique snapshot id based on the job code and a timestamp
            // Added milliseconds to ensure uniqueness when numerous snapshots are created programatically
            return jobCode + "_" + createDate.ToString("yyyyMMddhhmmssfff");
        }
    }
}
