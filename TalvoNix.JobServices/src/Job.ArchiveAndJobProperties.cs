/*
 * Archives a job's database into a zip file, reads the job's own settings into a name/value
 * Hashtable, and writes such a Hashtable back onto the job. Archive detaches the database and
 * builds the properties from the last saved state. DataAccessManager then either zips straight to
 * the target path or returns the bytes, which are written to a client-side file; some job kinds
 * are reattached afterwards. SetJobProperties moves itself onto the business-object thread and
 * converts older key layouts for status, schedule checkboxes and benchmark flags into current
 * columns. It then writes every column inside one BeginEdit/EndEdit pair. Merge takes each
 * mergeable factory through begin-batch, merge and end-batch passes under a progress bar, and the
 * file also holds detach retries, a bubble-help trigger and the maintenance-labor column
 * properties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using TalvoNix.CommonLogging;
using TalvoNix.DataAccess;
using TalvoNix.JobServices.BenchmarkServices;
using TalvoNix.UtilityServices.Configuration;
using TalvoNixDataAccess = TalvoNix.DataAccess.DataAccessManager;
using TalvoNix.UserInterface;

namespace TalvoNix.JobServices
{
	public partial class Job : BusinessObject, IBenchmarkJobSettings
	{


        /// <summary>
        /// Archives (zips) everything to the path. May need to be off the server if desired on the client
        /// Do checking before this is called to see if they can or can not archive the job
        /// </summary>
        public bool Archive(JobArchiveReference filePath, JobArchiveType jobArchiveType, bool onServer, bool includeAttachments, bool includeTimesheets, bool removeAccessRestriction)
        {
            // The logger is disposed at the end of the using block; each argument is stored as a
            // custom property, and the outer finally records the outcome as Success.
            using (HDMethodDependencyLogger logger = new HDMethodDependencyLogger("Job.Archive", "Code", filePath.PseudoPath))
            {
                logger.CustomProperties["filePath"] = filePath.PseudoPath;
                logger.CustomProperties["jobArchiveType"] = string.Format("{0}", jobArchiveType);
                logger.CustomProperties["onServer"] = onServer;
                logger.CustomProperties["includeAttachments"] = includeAttachments;
                logger.CustomProperties["includeTimesheets"] = includeTimesheets;
                logger.CustomProperties["removeAccessRestriction"] = removeAccessRestriction;

                // ret stays false unless a zip result comes back; if the detach fails, no other
                // work is done and Archive returns false.
                bool ret = false;

                try
                {
                    // The database is detached before its folder is zipped. TryDetach does its own
                    // retrying and error reporting, so a false return simply ends the archive.
                    if (TryDetach())
                    {
                        // Uses the last saved state rather than pending edits, so the stored
                        // properties describe the same data as the detached database files.
                        Hashtable propertiesData = GetLastSavedJobPropertiesData();
                        // GetJobPropertiesData builds a new Hashtable, so clearing the protection
                        // flags changes only what goes into the archive, not the live job.
                        if (removeAccessRestriction)
                        {
                            propertiesData["IsProtectionEnabled"] = false;
                            propertiesData["RestrictAccess"] = false;
                        }

                        // This inner finally makes the reattach step run even when zipping throws.
                        try
                        {
                            // On the server the zip is written straight to filePath; any non-null
                            // return counts as success and the returned bytes are not used.
                            if (onServer == true)
                            {
                                // does the zipping on the server
                                if (DataAccessManager.ZipJobFolder(Code, filePath, propertiesData, jobArchiveType, includeAttachments, includeTimesheets, IsTempJob) != null)
                                {
                                    ret = true;
                                }
                            }
                            else
                            {
                                // creates the byte stream to send back to the client from the server
                                byte[] archivedFile = DataAccessManager.ZipJobFolder(Code, null, propertiesData, jobArchiveType, includeAttachments, includeTimesheets, IsTempJob);

                                // A null result means nothing was produced; in that case the
                                // existing file at filePath is neither deleted nor overwritten.
                                if (archivedFile != null)
                                {
                                    filePath.Delete();
                                    // The stream is disposed immediately after the single write of
                                    // the whole array.
                                    using (System.IO.Stream outputStream = filePath.OpenWrite())
                                        outputStream.Write(archivedFile, 0, archivedFile.Length);
                                    ret = true;

                                    // Make sure we're not holding onto a large array for any longer than necessary
                                    archivedFile = null;
                                    GC.Collect();
                                }
                            }
                        }
                        finally
                        {
                            // reattaches the database to the SQL (Server or local) server that it originally was
                            if (IsBidMaster || IsLibraryJob || DataAccessManager.IsStorehouseJob(Code))
                            {
                                // Only BidMaster, library and storehouse jobs are reattached here;
                                // any other job is still detached when Archive returns.
                                DataAccessManager.AttachDatabase(Code);
                            }
                        }
                    }

                }
                finally
                {
                    // Success takes whatever ret held when control left the try block. If an
                    // exception is thrown after ret was set, for example during reattach, true is
                    // still logged.
                    logger.Success = ret;
                }

                return ret;
            }
        }

        /// <summary>
        /// Reads from the mNotLiveLastSavedState snapshot, using the same extraction as the last
        /// saved state.
        /// </summary>
        public System.Collections.Hashtable GetNotLiveJobPropertiesData()
        {
            return GetJobPropertiesData(mNotLiveLastSavedState);
        }

        /// <summary>
        /// With no unsaved changes, the current values match the saved ones and are read directly.
        /// Otherwise they come from the mLastSavedState snapshot. The method is virtual, so
        /// subclasses can choose a different source.
        /// </summary>
        protected internal virtual System.Collections.Hashtable GetLastSavedJobPropertiesData()
        {
            System.Collections.Hashtable ret = null;
            if (!IsJobDirty)
            {
                ret = GetCurrentJobPropertiesData();
            }
            else
            {
                ret = GetJobPropertiesData(mLastSavedState);
            }
            return ret;
        }

        /// <summary>
        /// Gets the savable job properties for 'jobState'
        /// </summary>
        /// <param name="jobState"></param>
        /// <returns></returns>
        private System.Collections.Hashtable GetJobPropertiesData(ModifiedJobState jobState)
        {
            // Each list holds the saved row states for one table, looked up by that factory's
            // TableName.
            System.Collections.ArrayList jobList = jobState.GetBusinessObjectDataList(JobFactory.GetFactory().TableName);
            System.Collections.ArrayList jobNotesList = jobState.GetBusinessObjectDataList(JobNotesFactory.GetFactory().TableName);
            System.Collections.ArrayList jobStatusList = jobState.GetBusinessObjectDataList(JobStatusFactory.GetFactory().TableName);
            System.Collections.ArrayList inputControlList = jobState.GetBusinessObjectDataList(InputControlFactory.GetFactory().TableName);

            // The job table state must hold at least one row; the first row is taken as this job's
            // column values.
            object[] colValues = ((BusinessObjectDataState)jobList[0]).ColumnValues;
            string notes = null;
            // Notes come from the saved state only while the job currently has a notes object;
            // otherwise notes stays null and the Notes key will hold null.
            if (GetNotes() != null)
            {
                if (jobNotesList.Count > 0)
                {
                    notes = ((BusinessObjectDataState)jobNotesList[0]).ColumnValues[(int)JobNotesFactory.GetFactory().mColumnValueIndices["Notes"]] as string;
                }
            }
            string status = null;
            string statusType = null;
            // Status description and type are read only when a current status exists, using the
            // status factory's column index map to find the Description and Type columns.
            if (GetJobStatus() != null)
            {
                if (jobStatusList.Count > 0)
                {
                    status = ((BusinessObjectDataState)jobStatusList[0]).ColumnValues[(int)JobStatusFactory.GetFactory().mColumnValueIndices["Description"]] as string;
                    statusType = ((BusinessObjectDataState)jobStatusList[0]).ColumnValues[(int)JobStatusFactory.GetFactory().mColumnValueIndices["Type"]] as string;
                }
            }
            // Only input-control rows whose BusinessObjectUID equals this job's UID are kept; each
            // one contributes its ColumnName as a protected column.
            System.Guid jobUid = UID;
            int bouidIndex = (int)InputControlFactory.GetFactory().mColumnValueIndices["BusinessObjectUID"];
            int columnNameIndex = (int)InputControlFactory.GetFactory().mColumnValueIndices["ColumnName"];
            System.Collections.ArrayList protectedColumnNameList = new System.Collections.ArrayList();
            foreach (BusinessObjectDataState dataState in inputControlList)
            {
                if (jobUid.Equals(dataState.ColumnValues[bouidIndex]))
                {
                    protectedColumnNameList.Add(dataState.ColumnValues[columnNameIndex]);
                }
            }

            // The array is always non-null here, though possibly empty. Saved-state properties
            // therefore always carry a ProtectedColumnNames key, and applying them always rebuilds
            // the input controls.
            return GetJobPropertiesData(colValues, notes, status, statusType, (string[])protectedColumnNameList.ToArray(typeof(string)));
        }

        private System.Collections.Hashtable GetCurrentJobPropertiesData()
        {
            // Stays null when GetInputControls returns null. The ProtectedColumnNames key is then
            // left out, and SetJobProperties leaves the existing input controls alone.
            string[] protectedColumnNames = null;

            System.Collections.ArrayList inputControlList = InputControlFactory.GetFactory().GetInputControls(this);
            if (inputControlList != null)
            {
                // Works on a shallow copy of the returned list, so the loop reads its own
                // ArrayList instance.
                inputControlList = new System.Collections.ArrayList(inputControlList);
                protectedColumnNames = new string[inputControlList.Count];
                for (int i = 0; i < inputControlList.Count; i++)
                {
                    protectedColumnNames[i] = ((InputControl)inputControlList[i]).ColumnName;
                }
            }

            // Uses the live column values and property getters, so unsaved edits are included.
            return GetJobPropertiesData(mCurrentColumnValues, this.Notes, this.Status, this.StatusType, protectedColumnNames);
        }

        /// <summary>
        /// Gets the savable job properties into a Hashtable from job data states (key = job field, value = value).
        /// </summary>
        /// <returns></returns>
        private System.Collections.Hashtable GetJobPropertiesData(object[] columnValues, string notes, string status, string statusType, string[] protectedColumnNames)
        {
            // Hashtable.Add throws on a duplicate key, so none of the extra keys added below
            // (Status, StatusType, ProtectedColumnNames) may also be a database column name or
            // Notes.
            System.Collections.Hashtable props = new System.Collections.Hashtable();
            // Get all of the properties by name/value.
            foreach (ColumnInfo info in mFactory.ColumnInfos)
            {
                // Only database columns and the non-database Notes column are captured; each value
                // is found at the column's position in mColumnValueIndices.
                if (info.IsDatabaseColumn)
                {
                    object value = columnValues[(int)mFactory.mColumnValueIndices[info.mColumnName]];
                    props.Add(info.mColumnName, value);
                }
                else if (info.mColumnName == "Notes")
                {
                    object value = notes;
                    props.Add(info.mColumnName, value);
                }
            }
            // Status and StatusType are always present, possibly null. SetJobProperties falls back
            // on them when StatusUID is missing or names no known status.
            props.Add("Status", status);
            props.Add("StatusType", statusType);
            if (protectedColumnNames != null)
            {
                props.Add("ProtectedColumnNames", protectedColumnNames); // key present only if list isn't null
            }
            if (IsSnapshot)
            {
                // Reset the code back to the original value so that we can copy the code value of a snap shot
                props["Code"] = ReadableCodeRaw;
            }
            return props;
        }

        /// <summary>
        /// Refreshes the current job properties. This method intended for a networked job editor dialog to show changes posted by other clients.
        /// </summary>
        public void RefreshJobPropertiesForNetwork()
        {
            // networkOnly is true, so a request coming from this same client is ignored and
            // changes are accepted afterwards. includeCostDetails is true, so the cost flags are
            // kept. Unlike the public overload, UniqueIdentifier is not regenerated.
            SetJobProperties(GetCurrentJobPropertiesData(), true, true);
        }

        /// <summary>
        /// Sets the job properties retrieved by a call to GetSaveableJobProperties(). includeCostDetails should be true only if setting
        /// a newly created job, after GetJobProperties() has returned defaults, or for the job assistant which has access to the cost details.
        /// </summary>
        /// <param name="props"></param>
        public void SetJobProperties(System.Collections.Hashtable props, bool includeCostDetails)
        {
            // Writes a fresh UniqueIdentifier into the caller's Hashtable before applying it.
            // networkOnly is false, so the changes are not accepted and remain for a normal save.
            props["UniqueIdentifier"] = Guid.NewGuid();
            SetJobProperties(props, false, includeCostDetails);
        }

        /// <summary>
        /// Sets the job properties retrieved by a call to GetSaveableJobProperties(). includeCostDetails should be true only if setting
        /// a newly created job, after GetJobProperties() has returned defaults, or for the job assistant which has access to the cost details.
        /// If networkOnly is true, call BusinessObject.AcceptChanges() on saved project contents; otherwise, a network editor that calls this
        /// an additional time after saving its dialog will not broadcast the job properties.
        /// </summary>
        /// <param name="props"></param>
        private void SetJobProperties(System.Collections.Hashtable props, bool networkOnly, bool includeCostDetails)
        {
            // When called off the business-object thread, the call is queued as a work request
            // that names this method and its three arguments, and this call returns at once.
            if (!BusinessObjectFactory.IsBusinessObjectThread)
            {
                BusinessObjectFactory.RequestWork(BidMaster.JobArray,
                    this, "SetJobProperties", true, new Object[] { props, networkOnly, includeCostDetails });
                return;
            }
            // A network refresh requested by this same client is ignored.
            if (networkOnly && BusinessObjectFactory.IsCurrentWorkRequestFromLocalClient)
            {
                return;
            }
            // Status is resolved in order: StatusUID, then an exact Status text match, then
            // GetOldStatusUid, and finally creation of a new status. For example, with StatusUID
            // Guid.Empty and Status "Bidding", the text lookup is tried; if it finds a status,
            // that status's UID is written to StatusUID.
            JobStatus status = null;
            Guid statusUid = Guid.Empty;
            if (props.ContainsKey("StatusUID"))
            {
                string dummy;
                // ConvertColumnValue turns whatever form StatusUID arrived in into the column's
                // type, and the result is cast to Guid; the conversion message is discarded.
                statusUid = (Guid)mFactory.GetColumnInfo("StatusUID").ConvertColumnValue(null, props["StatusUID"], out dummy);
                if (!Guid.Empty.Equals(statusUid))
                {
                    status = JobStatusFactory.GetFactory().GetJobStatus(statusUid);
                }
            }
            // Runs when StatusUID was missing, empty or unknown; in each of these cases StatusUID
            // is overwritten below.
            if (status == null && props.ContainsKey("Status"))
            {
                statusUid = Guid.Empty;
                string statusText = props["Status"] as string;
                status = JobStatusFactory.GetFactory().GetJobStatus(statusText, true);
                if (status != null)
                {
                    statusUid = status.UID;
                }
                else
                {
                    // If no status has this text, an old-status mapping is tried. A new status is
                    // created only when that also gives Guid.Empty and the text is non-empty. Null
                    // or empty text leaves StatusUID as Guid.Empty.
                    statusUid = JobStatusFactory.GetFactory().GetOldStatusUid(statusText);
                    if (Guid.Empty.Equals(statusUid) && !string.IsNullOrEmpty(statusText))
                    {
                        string statusType = props["StatusType"] as string;
                        // The new status gets "Non Applicable" as its type when StatusType is
                        // missing or is not one of PredefinedStatusTypeChoices.
                        if (string.IsNullOrEmpty(statusType) || Array.IndexOf(JobStatusFactory.PredefinedStatusTypeChoices, statusType) < 0)
                        {
                            statusType = "Non Applicable";
                        }
                        statusUid = JobStatusFactory.GetFactory().CreateJobStatus(statusText, statusType).UID;
                    }
                }
                props["StatusUID"] = statusUid;
            }
            // Both helper keys are removed from the caller's table; StatusUID now carries the
            // result.
            props.Remove("Status");
            props.Remove("StatusType");

            // Translate prior references to "Is Schedule X" checkboxes that predate their enum
            // type equivalents
            if (props.ContainsKey("IsScheduleLabor")) // Only check one, they'll all be there or none of them will be there
            {
                // Maps each new enum column to its old boolean key. Each old value is read as
                // text, so "True" becomes 1, while a missing or unparsable value becomes false and
                // so 0. The old key is then removed.
                System.Collections.Hashtable typeSubstitutionsHash = new System.Collections.Hashtable();
                typeSubstitutionsHash["ScheduleLaborType"] = "IsScheduleLabor";
                typeSubstitutionsHash["ScheduleConstructionEquipmentType"] = "IsScheduleConstructionEquipment";
                typeSubstitutionsHash["ScheduleRentedConstructionEquipmentType"] = "IsScheduleRentedConstructionEquipment";
                typeSubstitutionsHash["ScheduleInstalledMaterialType"] = "IsScheduleInstalledMaterial";
                typeSubstitutionsHash["ScheduleInstalledEquipmentType"] = "IsScheduleInstalledEquipment";
                typeSubstitutionsHash["ScheduleSuppliesType"] = "IsScheduleSupplies";
                typeSubstitutionsHash["ScheduleUniqueType"] = "IsScheduleUnique";
                foreach (DictionaryEntry kvp in typeSubstitutionsHash)
                {
                    object currentQuantityMethodIsUsed = props[kvp.Value];
                    bool methodIsUsed;
                    bool.TryParse(Convert.ToString(currentQuantityMethodIsUsed), out methodIsUsed);

                    props.Remove(kvp.Value);

                    props[kvp.Key] = Convert.ToInt32(methodIsUsed);
                }
            }

            // Translate prior references to "IsScheduleTagN" checkboxes that predate their ScheduleTagNField equivalents
            if (!props.ContainsKey("ScheduleTag25Field")) // Only need to check one of them
            {
                // For tags 1 to 25 that lack a Field key, IsScheduleTagN decides the value. For
                // example, IsScheduleTag3 "True" with no ScheduleTag3Field stores the integer text
                // of TimesheetTagN, and anything else stores Blank. The old flag is then removed.
                for (int tag = 0; tag < 25; tag++)
                {
                    string tagPropertyName = string.Format("ScheduleTag{0}Field", tag + 1);
                    string tagEnableName = string.Format("IsScheduleTag{0}", tag + 1);
                    if (!props.ContainsKey(tagPropertyName))
                    {
                        bool tagEnable;
                        bool.TryParse(Convert.ToString(props[tagEnableName]), out tagEnable);
                        DrarotroScheduleHelper.ScheduleTagFieldType tagFieldType = tagEnable ? DrarotroScheduleHelper.ScheduleTagFieldType.TimesheetTagN : DrarotroScheduleHelper.ScheduleTagFieldType.Blank;
                        props.Remove(tagEnableName);
                        props[tagPropertyName] = ((int)tagFieldType).ToString();
                    }
                }
                // The fifteen user-defined fields get Blank only when absent, and only inside this
                // same conversion branch.
                for (int tag = 0; tag < 15; tag++)
                {
                    string tagPropertyName = string.Format("ScheduleUserDefined{0}Field", tag + 1);
                    if (!props.ContainsKey(tagPropertyName))
                    {
                        props[tagPropertyName] = ((int)DrarotroScheduleHelper.ScheduleTagFieldType.Blank).ToString();
                    }
                }
            }
            if (!includeCostDetails)
            {
                // Backup didn't have access to the cost details but needs to publish sales information.
                // Prevent the setting of the cost detail flags.
                if (props.ContainsKey("IsOriginalBudgetEstablished"))
                {
                    // Only keys already present are forced to false. An absent key stays absent,
                    // and the column loop below then gives that column its default value.
                    props["IsOriginalBudgetEstablished"] = false;
                }
                if (props.ContainsKey("IsJobTrackingActive"))
                {
                    props["IsJobTrackingActive"] = false;
                }
            }

            if (AppConfiguration.Instance.IsCloudDeployment)
            {
                // Make sure these cannot ever be set for cloud
                props["IsProtectionEnabled"] = false;
                // These keys are assigned whether or not they came in, so on cloud the column loop
                // always writes these values.
                props["ProtectionPassword"] = null;
                props["RestrictAccess"] = false;
                props["IsSchedulePhysicalPercentComplete"] = false;
                props["IsSchedulePhysicalPercentCompleteFromDrarotro"] = false;
            }

            // This translates jobs before the Job Benchmark became two separate DataSource entries per job. Jobs before
            // DataSource conversion can remain with their current settings up to the first time benchmark params are saved for that job.
            // The "Is Backed Data Warehouse" settings will already have been handled just prior to this method being called,
            // transforming into BenchmarkDataSourceAsEstimated and BenchmarkDataSourceAsBuilt.
            if (props.ContainsKey("IsBenchmarkAsEstimated") && props.ContainsKey("IsBenchmarkAsBuilt"))
            {
                bool isBenchmarkAsEstimated;
                bool.TryParse(Convert.ToString(props["IsBenchmarkAsEstimated"]), out isBenchmarkAsEstimated);
                bool isBenchmarkAsBuilt;
                bool.TryParse(Convert.ToString(props["IsBenchmarkAsBuilt"]), out isBenchmarkAsBuilt);

                bool hasAnyNewBenchmarkFields =
                    props.ContainsKey("BenchmarkDataSourceAsEstimated") ||
                    props.ContainsKey("BenchmarkAsEstimatedAccountFilter") ||
                    props.ContainsKey("BenchmarkAsEstimatedCostItemFilter") ||
                    props.ContainsKey("BenchmarkAsEstimatedJobFilter") ||
                    props.ContainsKey("BenchmarkDataSourceAsBuilt") ||
                    props.ContainsKey("BenchmarkAsBuiltAccountFilter") ||
                    props.ContainsKey("BenchmarkAsBuiltCostItemFilter") ||
                    props.ContainsKey("BenchmarkAsBuiltJobFilter");

                if (!hasAnyNewBenchmarkFields)
                {
                    props["BenchmarkDataSourceAsEstimated"] = isBenchmarkAsEstimated ? "Data Warehouse" : "None";
                    props["BenchmarkDataSourceAsBuilt"] = isBenchmarkAsBuilt ? "Data Warehouse" : "None";
                    // A null old filter is neither copied nor removed. A non-null one is copied to
                    // each enabled side and then removed.
                    if (props.ContainsKey("BenchmarkAccountFilter") && (props["BenchmarkAccountFilter"] != null))
                    {
                        if (isBenchmarkAsEstimated)
                        {
                            props["BenchmarkAsEstimatedAccountFilter"] = props["BenchmarkAccountFilter"];
                        }
                        if (isBenchmarkAsBuilt)
                        {
                            props["BenchmarkAsBuiltAccountFilter"] = props["BenchmarkAccountFilter"];
                        }
                        props.Remove("BenchmarkAccountFilter");
                    }
                    if (props.ContainsKey("BenchmarkItemFilter") && (props["BenchmarkItemFilter"] != null))
                    {
                        if (isBenchmarkAsEstimated)
                        {
                            props["BenchmarkAsEstimatedCostItemFilter"] = props["BenchmarkItemFilter"];
                        }
                        if (isBenchmarkAsBuilt)
                        {
                            props["BenchmarkAsBuiltCostItemFilter"] = props["BenchmarkItemFilter"];
                        }
                        props.Remove("BenchmarkItemFilter");
                    }
                    if (props.ContainsKey("BenchmarkJobFilter") && (props["BenchmarkJobFilter"] != null))
                    {
                        if (isBenchmarkAsEstimated)
                        {
                            props["BenchmarkAsEstimatedJobFilter"] = props["BenchmarkJobFilter"];
                        }
                        if (isBenchmarkAsBuilt)
                        {
                            props["BenchmarkAsBuiltJobFilter"] = props["BenchmarkJobFilter"];
                        }
                        props.Remove("BenchmarkJobFilter");
                    }

                    // The old flags are removed only on this path; if any new benchmark key
                    // already exists, they stay in props.
                    props.Remove("IsBenchmarkAsEstimated");
                    props.Remove("IsBenchmarkAsBuilt");
                }
            }

            // Requires a non-null Code entry. When it differs from this job's code, ignoring case,
            // the incoming code is kept as SourceJobCode.
            if (string.Compare(Code, props["Code"].ToString(), StringComparison.OrdinalIgnoreCase) != 0)
            {
                props["SourceJobCode"] = props["Code"];
            }

            if (!IsSnapshot)
            {
                // Non-snapshot jobs record the user of the current business request as creator.
                props["CreatorUserName"] = BusinessObjectFactory.CurrentBusinessRequest.UserInfo.Name;
            }

            // Key fields and unique descriptors are never overwritten. Any other database column
            // whose key is missing from props reads null, so
            // ConvertJobPropertiesValueToColumnValue resets it to its default.
            BeginEdit();
            foreach (ColumnInfo info in mFactory.ColumnInfos)
            {
                if (info.IsKeyField || info.IsUniqueDescriptor)
                {
                    continue;
                }
                if (info.IsDatabaseColumn || info.mColumnName == "Notes")
                {
                    if (info.mColumnName != "AutoArchiveFilename" && //updated when autobackup occurs
						info.mColumnName != "IsTempJob" && //temporary job flag should not be overwritten
                        info.mColumnName != "IsSnapshot" &&
                        info.mColumnName != "IsTemplate") //not valid to adjust from backup
                    {
                        SetProperty(info, props[info.mColumnName]);
                    }
                }
            }
            EndEdit();

            // A present string array replaces this job's input controls. On cloud the old ones are
            // deleted and none are created. A missing key, or one that is not a string array,
            // leaves them untouched.
            string[] protectedColumnNames = props["ProtectedColumnNames"] as string[];
            if (protectedColumnNames != null)
            {
                InputControlFactory.GetFactory().DeleteInputControls(mJob, UID);
                if(!AppConfiguration.Instance.IsCloudDeployment) // Local info only
                    CreateInputControls(protectedColumnNames);
            }

            if (this.IsTempJob)
            {
                string readableCode = props["Code"] as string;
                // Temp jobs take their readable code from props, with the library job code mapped
                // to its readable form.
                mReadableCode = (readableCode == LibraryJobCode) ? ReadableLibraryJobCode : readableCode;
            }

            if (networkOnly)
            {
                // Clears dirty state on every factory's saved objects so the applied properties
                // are not treated as unsaved edits.
                AcceptChangesToJobProperties(); // don't call an additional time on modeless/network 'job editor' dialogs
            }
        }

        private void SetProperty(ColumnInfo info, object value)
        {
            // Database columns are written directly, except the two currency response codes and
            // DefaultMaintenanceLaborAssemblyCode. Those, and Notes, go through the property
            // setter, which for the assembly code runs SetDefaultMaintenanceLaborAssemblyCode.
            value = ConvertJobPropertiesValueToColumnValue(info, value); // change local and file system representations to those needed by properties and business objects
            if (info.IsDatabaseColumn && info.mColumnName != DefaultCurrencyNameResponseCode && info.mColumnName != ScheduleCurrencyNameResponseCode && info.mColumnName != "DefaultMaintenanceLaborAssemblyCode")
            {
                SetColumnValueDirect(info.mColumnName, value);
            }
            else
            {
                info.SetPropertyOnBusinessObject(this, value);
            }
        }

        /// <summary>
        /// Transforms "network" and "disk" transferable values for a given column info into the "local" format.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public object ConvertJobPropertiesValueToColumnValue(ColumnInfo info, object value)
        {
            // The conversion message is discarded; callers only get the converted value.
            string message;
            if (value != null)
            {
                if (info.Type == SqlDbType.DateTime && value is string)
                {
                    try
                    {
                        // Date strings hold a tick count in invariant culture. Unless the column
                        // is date-only or the value equals EmptyDateTime, the result is passed to
                        // ToLocalTime, which treats this unspecified-kind value as UTC.
                        value = new DateTime(long.Parse((string)value, System.Globalization.CultureInfo.InvariantCulture));
                        if (!info.IsDateOnly)
                        {
                            if (!DataAccessManager.EmptyDateTime.Equals(value))
                            {
                                value = ((DateTime)value).ToLocalTime();
                            }
                        }
                    }
                    catch (FormatException) { }
                }
                else if (info.Type == SqlDbType.Image && string.Empty.Equals(value))
                {
                    // An empty string for an image column becomes null before conversion.
                    value = null;
                }
                value = info.ConvertColumnValue(System.Globalization.CultureInfo.InvariantCulture, value, out message);
            }
            else
            {
                // A null or missing value becomes the column default, which is how absent keys
                // reset columns in SetJobProperties.
                value = info.DefaultValue;
            }
            return value;
        }

        private void AcceptChangesToJobProperties()
        {
            // Only factories that can save this job take part; dirty objects in each save set
            // accept their changes, and deleted-UID tracking is cleared.
            foreach (BusinessObjectFactory factory in BusinessObjectManager.Instance.GetAllFactories())
            {
                if (factory.CanSave(this))
                {
                    IDictionary saveHash = factory.GetBusinessObjectsToSave(this);
                    foreach (ArrayList beList in saveHash.Values)
                    {
                        foreach (BusinessObject be in beList)
                        {
                            if (be.IsDirty)
                            {
                                be.AcceptChanges();
                            }
                        }
                    }
                    factory.ClearDeletedBusinessObjectUids(this);
                }
            }
        }

        /// <param name="sourceJob">Job to Merge</param>
        /// <param name="includePublishedJobs">Merge published jobs when Merge Dialog, IE minus the Published filter, In Library Manager, its 'Always on'</param>
        /// <param name="includeFuelCosts">Merge FuelCosts when checkbox is checked, IE minus the Fuel Costs filter, In Library Manager, its 'Always on'</param>
        public void Merge(Job sourceJob, bool includePublishedJobs, bool includeFuelCosts)
        {
            if (!BusinessObjectFactory.IsBusinessObjectThread)
            {
                // When called off the business-object thread, the merge is queued as local work
                // with the same arguments and this call returns.
                BusinessObjectRequestManager.RequestLocalWork(null, this, true, "Merge", null, sourceJob, includePublishedJobs, includeFuelCosts);
                return;
            }

            ICollection factories = BusinessObjectManager.Instance.GetAllFactories();
            // Initialize the merge progress bar. This enables .Step() for use within the merging loops.
            ProgressBarDialog.Instance.Init(factories.Count * 3, UIContent.JobProgressMergingTitle);
            try
            {
                foreach (BusinessObjectFactory factory in factories)
                {
                    ProgressBarDialog.Instance.Step(UIContent.JobProgressMergingStep, factory.HumanReadableName);
                    if (factory.IsMergeableFactory(includePublishedJobs, includeFuelCosts))
                    {
                        // Every mergeable factory starts its batch before any factory merges.
                        factory.ForceLikeInstance = true;
                        factory.BeginBatchOperation(this, true);
                    }
                }
                foreach (BusinessObjectFactory factory in factories)
                {
                    ProgressBarDialog.Instance.Step(UIContent.JobProgressMergingStep, factory.HumanReadableName);
                    if (factory.IsMergeableFactory(includePublishedJobs, includeFuelCosts))
                    {
                        factory.Merge(sourceJob, this);
                    }
                }
                System.Collections.ArrayList reversedFactories = new System.Collections.ArrayList(factories);
                // Batches end in reverse of the order they began.
                reversedFactories.Reverse();
                foreach (BusinessObjectFactory factory in reversedFactories)
                {
                    ProgressBarDialog.Instance.Step(UIContent.JobProgressMergingStep, factory.HumanReadableName);
                    if (factory.IsMergeableFactory(includePublishedJobs, includeFuelCosts))
                    {
                        factory.EndBatchOperation(this);
                        factory.ForceLikeInstance = false;
                    }
                }
            }
            finally
            {
                // OnMergeFinished runs even if a pass throws. The inner finally always closes the
                // progress bar and clears ForceLikeInstance on every factory, though
                // EndBatchOperation is skipped for batches left open by an exception.
                try
                {
                    JobFactory.GetFactory().OnMergeFinished(this);
                }
                finally
                {
                    ProgressBarDialog.Instance.WorkCompleted(); // has no effect if Init wasn't called
                    foreach (BusinessObjectFactory factory in factories)
                    {
                        factory.ForceLikeInstance = false;
                    }
                }
            }
        }

		/// <summary>
		/// Overridable for subclasses to do work BEFORE the column value is changed
		/// </summary>
		/// <param name="columnName"></param>
		/// <param name="newValue"></param>
		protected override void PreSetColumnValueDirect(string columnName, object newValue)
		{
			if (!IsLoaded)
			{
				// If not loaded, this is probably the very first reference to the job state, so store a copy to
				// retrieve prior values later.
				StoreLastSavedState();
			}
			// BinarySearch assumes mPriceContributingColumnNames is sorted. A match raises
			// OnPreJobUpdated before the price-contributing value changes.
			if (JobFactory.GetFactory().mPriceContributingColumnNames.BinarySearch(columnName) > -1)
			{
				JobFactory.GetFactory().OnPreJobUpdated(this);
			}
		}

        /// <summary>
        /// For the upcoming database connection limit, provide an approximate count of how many users are using this job.
        /// </summary>
	    public int NumberOfUsersInJob
	    {
	        // Read-only here; mNumberOfUsersInJob is set elsewhere in the class.
	        get { return mNumberOfUsersInJob; }
	    }

		/// <summary>
		/// Gets a SqlConnection to the database for this job
		/// </summary>
		/// <returns></returns>
		public System.Data.SqlClient.SqlConnection GetDatabaseConnection()
		{
			// Passes this job's code, true and IsTempJob to DataAccessManager.
			return DataAccess.DataAccessManager.GetDatabaseConnection(Code, true, IsTempJob);
		}

		/// <summary>
		/// Makes up to three detach attempts. An exception whose message contains "currently in
		/// use" waits 500 ms and tries again; any other exception, or a failure on the last
		/// attempt, is logged and ends the loop. A plain false return retries at once with no error
		/// message. For example, two in-use failures followed by success take about one second and
		/// return true.
		/// </summary>
		internal bool TryDetach()
		{
			bool ret = false;

			string errorMessage = null;

			const int MAX_TRIES = 3;
			for (int iAttempt = 0; !ret && iAttempt < MAX_TRIES; iAttempt++)
			{
				try
				{
					errorMessage = null;

					ret = DataAccess.DataAccessManager.DetachDatabase(this.Code);

				}
				catch (System.Exception ex)
				{
					errorMessage = ex.Message;

					if (errorMessage.IndexOf("currently in use") < 0 ||
						iAttempt == MAX_TRIES - 1)
					{
						LogManager.Log(ex);
						break;
					}

					System.Threading.Thread.Sleep(500);
				}
			}

			// Failures are reported only when an exception message was kept: as an error dialog
			// when user interaction is allowed, otherwise as a warning log. A final plain false
			// return reports nothing.
			if (!ret && errorMessage != null)
			{
				if (UIHelper.IsUserInteractionAllowed)
				{
					if (errorMessage.IndexOf("currently in use") >= 0)
					{
						TalvoNix.UserInterface.ErrorHandler.Instance.ShowError(string.Format(UIContent.JobErrorDetachFailedInUse, Code), errorMessage);
					}
					else
					{
						TalvoNix.UserInterface.ErrorHandler.Instance.ShowError(string.Format(UIContent.JobErrorDetachFailed, Code), errorMessage);
					}
				}
				else if (errorMessage.IndexOf("currently in use") >= 0)
				{
					LogManager.Log(Level.Warning, "Operation aborted.  Failed to detach database {0} because it is currently in use by other users or other programs.\n\n{1}", Code, errorMessage);
				}
				else
				{
					LogManager.Log(Level.Warning, "Operation aborted.  Failed to detach database {0}.\n\n{1}", Code, errorMessage);
				}
			}

			return ret;
		}

		/// <summary>
		/// Checks whether the given schedule is the active scheduler for the job
		/// </summary>
		/// <param name="schedule"></param>
		/// <returns></returns>
		public bool IsActiveScheduler(string schedule)
		{
			// Case-insensitive; string.Compare treats two nulls as equal.
			return string.Compare(Schedule, schedule, true) == 0;
		}

		/// <summary>
		/// Bubble help is shown only on the business-object thread, with interaction allowed,
		/// outside imports and during a non-undo column change.
		/// </summary>
		public void ShowWorkPayHoursBubbleHelp(bool isWorkHours, double value)
		{
			if (!BusinessObjectFactory.IsBusinessObjectThread)
			{
				return;
			}
			if (!UIHelper.IsUserInteractionAllowed)
			{
				return;
			}
			if (JobFactory.GetFactory().IsImporting)
			{
				return;
			}
			if (BusinessObjectRequestProcessor.CurrentColumnChangeRequest == null || BusinessObjectRequestProcessor.CurrentColumnChangeRequest.IsUndoRequest)
			{
				return;
			}
			// mLastWorkPayHoursBubbleHelpDescriptor holds the last boxed pair of isWorkHours and
			// value. Repeating 8.0 does nothing, while changing to 7.5 queues the bubble again.
			if (!object.Equals(mLastWorkPayHoursBubbleHelpDescriptor[0], isWorkHours) || !object.Equals(mLastWorkPayHoursBubbleHelpDescriptor[1], value))
			{
				mLastWorkPayHoursBubbleHelpDescriptor[0] = isWorkHours;
				mLastWorkPayHoursBubbleHelpDescriptor[1] = value;
				// BeginInvoke queues the display on the GUI thread without waiting for it.
				GuiThreadInvoker.BeginInvoke(new MethodInvoker(ShowWorkPayHoursBubbleHelpGUI));
			}
		}

		private static void ShowWorkPayHoursBubbleHelpGUI()
		{
			// Static, and returns quietly when no GUI invoker is available.
			if (!GuiThreadInvoker.IsAvailable)
			{
				return;
			}
			BubbleHelp.Show("NeverDisplayBubbleHelpForWorkPayRulesInfo", UIContent.WorkPayRulesInfo, null);
		}


		#region Properties

		/// <summary>
		/// Read-only as a column attribute, with the current date as its default; the setter still
		/// writes the column directly.
		/// </summary>
		[DatabaseColumn("LastSaved", SqlDbType.DateTime, 8, IsDateDefaultNow = true, IsReadOnly = true, HumanReadableIndex = 99.0f)]
		public DateTime LastSaved
		{
			get
			{
				return GetColumnDateTime("LastSaved");
			}
			set
			{
				SetColumnValueDirect("LastSaved", value);
			}
		}

        [DatabaseColumn("AutoCalcMaintenanceLaborManHours", SqlDbType.Bit, 1)]
		public bool AutoCalcMaintenanceLaborManHours
		{
			get
			{
				return GetColumnBool("AutoCalcMaintenanceLaborManHours");
			}
			set
			{
			    // The dependent update events fire only when SetColumnValueDirect reports the
			    // write, passing the same value as old and new.
			    if (SetColumnValueDirect("AutoCalcMaintenanceLaborManHours", value))
			    {
                    //signals to the SecondaryFactoryEditor to refresh its Enabled states for certain properties that depend on this flag.
                    var oldValue = DefaultMaintenanceLaborAssemblyUID;
                    OnBusinessObjectUpdated("DefaultMaintenanceLaborAssemblyUID", oldValue, oldValue, true);
                    //Show Maintenance Labor Manhours on CBD can also be toggled directly when the CBD is in edit mode, so we signal it here as well.
                    OnBusinessObjectUpdated("ShowMaintenanceLaborManHoursOnCbs", ShowMaintenanceLaborManHoursOnCbs, ShowMaintenanceLaborManHoursOnCbs, true);
			    }
			}
		}

		[DatabaseColumn("IsMaintenanceSummarizedToEmploymentAccount", SqlDbType.Bit, 1)]
		public bool IsMaintenanceSummarizedToEmploymentAccount
		{
			get
			{
				return GetColumnBool("IsMaintenanceSummarizedToEmploymentAccount");
			}
			set
			{
				SetColumnValueDirect("IsMaintenanceSummarizedToEmploymentAccount", value);
			}
		}

		[DatabaseColumn("DefaultMaintenanceLaborAssemblyCode", SqlDbType.NVarChar, 50)]
		public string DefaultMaintenanceLaborAssemblyCode
		{
			get
			{
				return GetColumnString("DefaultMaintenanceLaborAssemblyCode");
			}
			set
			{
			    // Both this setter and SetProperty's non-direct path go through
			    // SetDefaultMaintenanceLaborAssemblyCode.
			    SetDefaultMaintenanceLaborAssemblyCode(value);
			}
		}

        /// <summary>
        /// Not stored: the UID is looked up from the assembly code, and setting it converts the UID
        /// back to a code.
        /// </summary>
        [DatabaseColumn("DefaultMaintenanceLaborAssemblyUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.ResourceServices.ResourceAssemblyFactory", IsDatabaseColumn = false, PickRegisterImageName = "ResourceAssemblies.svg", IsPickSettingColumnValue = true)]
	    public Guid DefaultMaintenanceLaborAssemblyUID
	    {
	        get
	        {
	            return GetResourceAssemblyUid(DefaultMaintenanceLaborAssemblyCode);
	        }
	        set
	        {
	            SetDefaultMaintenanceLaborAssemblyCode(GetResourceAssemblyCode(value));
	        }
	    }

        [DatabaseColumn("ShowMaintenanceLaborManHoursOnCbs", SqlDbType.Bit, 1)]
        public bool ShowMaintenanceLaborManHoursOnCbs
        {
            get
            {
                return GetColumnBool("ShowMaintenanceLaborManHoursOnCbs");
            }
            set
            {
                SetColumnValueDirect("ShowMaintenanceLaborManHoursOnCbs", value);
            }
        }

		/// <summary>
		/// The three shift-arrangement flags behave like a radio group. Setting one true clears the
		/// other two in one batch. Clearing the only true flag is refused by writing true again, so
		/// Standard stays true when set false while CostItem and Custom are false.
		/// </summary>
		[DatabaseColumn("IsMaintenanceShiftArrangementsStandard", SqlDbType.Bit, 1, EnablingProperty = "AutoCalcMaintenanceLaborManHours")]
		public bool IsMaintenanceShiftArrangementsStandard
		{
			get
			{
				return GetColumnBool("IsMaintenanceShiftArrangementsStandard");
			}
			set
			{
				if (this.IsMaintenanceShiftArrangementsStandard && !value && !this.IsMaintenanceShiftArrangementsCostItem && !this.IsMaintenanceShiftArrangementsCustom)
				{
					SetColumnValueDirect("IsMaintenanceShiftArrangementsStandard", true, true);
				}
				else
				{
					// BatchHelper groups the related writes for mJob and mFactory.
					using (new BatchHelper(mJob, mFactory))
					{
						SetColumnValueDirect("IsMaintenanceShiftArrangementsStandard", value, true);
						if (value)
						{
							SetColumnValueDirect("IsMaintenanceShiftArrangementsCostItem", false, true);
							SetColumnValueDirect("IsMaintenanceShiftArrangementsCustom", false, true);
						}
					}
				}
			}
		}

		/// <summary>
		/// Same radio-group rule as the Standard flag, with CostItem as the flag being set.
		/// </summary>
		[DatabaseColumn("IsMaintenanceShiftArrangementsCostItem", SqlDbType.Bit, 1, EnablingProperty = "AutoCalcMaintenanceLaborManHours")]
		public bool IsMaintenanceShiftArrangementsCostItem
		{
			get
			{
				return GetColumnBool("IsMaintenanceShiftArrangementsCostItem");
			}
			set
			{
				if (IsMaintenanceShiftArrangementsCostItem && !value && !this.IsMaintenanceShiftArrangementsStandard && !this.IsMaintenanceShiftArrangementsCustom)
				{
					SetColumnValueDirect("IsMaintenanceShiftArrangementsCostItem", true, true);
				}
				else
				{
					using (new BatchHelper(mJob, mFactory))
					{
						SetColumnValueDirect("IsMaintenanceShiftArrangementsCostItem", value, true);
						if (value)
						{
							SetColumnValueDirect("IsMaintenanceShiftArrangementsStandard", false, true);
							SetColumnValueDirect("IsMaintenanceShiftArrangementsCustom", false, true);
						}
					}
				}
			}
		}

		/// <summary>
		/// Same radio-group rule, with Custom as the flag being set; at least one of the three
		/// flags stays true.
		/// </summary>
		[DatabaseColumn("IsMaintenanceShiftArrangementsCustom", SqlDbType.Bit, 1, EnablingProperty = "AutoCalcMaintenanceLaborManHours")]
		public bool IsMaintenanceShiftArrangementsCustom
		{
			get
			{
				return GetColumnBool("IsMaintenanceShiftArrangementsCustom");
			}
			set
			{
				if (this.IsMaintenanceShiftArrangementsCustom && !value && !this.IsMaintenanceShiftArrangementsStandard && !this.IsMaintenanceShiftArrangementsCostItem)
				{
					SetColumnValueDirect("IsMaintenanceShiftArrangementsCustom", true, true);
				}
				else
				{
					using (new BatchHelper(mJob, mFactory))
					{
						SetColumnValueDirect("IsMaintenanceShiftArrangementsCustom", value, true);
						if (value)
						{
							SetColumnValueDirect("IsMaintenanceShiftArrangementsCostItem", false, true);
							SetColumnValueDirect("IsMaintenanceShiftArrangementsStandard", false, true);
						}
					}
				}
			}
		}

		[DatabaseColumn("MaintenanceWageScale1", SqlDbType.Float, 8, EnablingProperty = "IsMaintenanceShiftArrangementsCustom", DecimalPrecision = DecimalPrecision.Three)]
		public double MaintenanceWageScale1
		{
			get
			{
				return GetColumnDouble("MaintenanceWageScale1");
			}
			set
			{
				// Passes the column prefix and a zero-based index, so scale 1 uses index 0.
				UpdateWageScales("MaintenanceWageScale", 0, value);
			}
		}
		[DatabaseColumn("MaintenanceWageScale2", SqlDbType.Float, 8, EnablingProperty = "IsMaintenanceShiftArrangementsCustom", DecimalPrecision = DecimalPrecision.Three)]
		public double MaintenanceWageScale2
		{
			get
			{
				return GetColumnDouble("MaintenanceWageScale2");
			}
			set
			{
				// Scale 2 uses index 1 of the same MaintenanceWageScale prefix.
				UpdateWageScales("MaintenanceWageScale", 1, value);
			}
		}

		#endregion
	}
}
