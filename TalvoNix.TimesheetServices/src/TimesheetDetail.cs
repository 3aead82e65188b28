/*
 * Represents one row of a timesheet, linking an actual resource (an employee or a machine) to a
 * parent Timesheet, with one EmployeeTime child for each cost item progress of that timesheet.
 * Assigning the actual resource copies its defaults onto the row, and IsDelta then records whether
 * the resource, payroll code or add-ons differ from those defaults. Many read-only columns are
 * looked up from the parent Timesheet, which is found through TimesheetFactory by TimesheetUID,
 * and they fall back to zero or empty values when there is none. Row order lives in the parent's
 * Details list and is maintained by SetRowNumber and UpdateRowNumbers. Validation, deletion and
 * cloning register changed rows and times with TimesheetFactory as dirty children of the
 * timesheet.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.ResourceServices;
using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;
using DevExpress.XtraEditors;

namespace TalvoNix.TimesheetServices
{
	public class TimesheetDetail : TSObject
	{
        /// <summary>
        /// When true, SetDefaultValues keeps the current TimesheetUID instead of taking the
        /// factory's first default parent. Because the field is static, a value that stays set
        /// affects every detail created in the meantime.
        /// </summary>
        internal static bool mSkipDefaultTimesheetAssignment = false;

        /// <summary>
        /// Maps a detail column name to the column name passed to each EmployeeTime's
        /// OnBusinessObjectUpdated. Columns that are not keys here never notify employee times.
        /// This class only reads the map, and the map is shared by all jobs.
        /// </summary>
        internal static Dictionary<string, string> mEmployeeTimeColumnMap = new Dictionary<string, string>();

        #region Construction

        protected internal TimesheetDetail()
            :
            base()
        {
        }

        protected internal TimesheetDetail(Job job, TimesheetDetailFactory factory)
            : 
            base(job, factory)
        {
        }

        /// <summary>
        /// The timesheet's children are loaded first so that its Details list is populated before
        /// SetRowNumber inserts this row. The forced SetRowNumber call clamps the current RowNumber
        /// to the list bounds, reinserts the row and renumbers every detail even if the number is
        /// unchanged. SetActualResourceUID then copies the resource defaults, so actualResource
        /// must not be null.
        /// </summary>
        protected internal TimesheetDetail(Job job, Timesheet timesheet, ActualResource actualResource, bool validateIsActive, TimesheetDetailFactory factory)
            : 
            base(job, factory)
        {
            if (timesheet != null)
            {
                timesheet.LoadChildren();
            }
            // TimesheetUID has to be set before SetRowNumber runs, because SetRowNumber resolves
            // Timesheet from this column. A null timesheet leaves Guid.Empty, and SetRowNumber
            // then stores the number without any list handling.
            TimesheetUID = timesheet == null ? Guid.Empty : timesheet.UID;
            SetRowNumber(RowNumber, true);
            SetActualResourceUID(actualResource.UID, validateIsActive);
        }

        protected internal TimesheetDetail(Job job, object[] columnValues, TimesheetDetailFactory factory)
            : 
            base(job, columnValues, factory)
        {
        }

        #endregion
        #region Dispose

        /// <summary>
        /// Clear runs before the base disposal. It is empty in this class, so only the base
        /// clean-up has any effect.
        /// </summary>
        protected override void Dispose()
        {
            Clear();
            base.Dispose();
        }

        protected override void Clear()
        {
        }

        #endregion

        /// <summary>
        /// Starts from the base decision and only adds restrictions. A column the base marks
        /// read-only stays read-only, and once the parent timesheet is not pending every column
        /// becomes read-only. With no timesheet, only the base rule applies.
        /// </summary>
        public override bool IsColumnReadOnly(string columnName, InputSource inputSource)
        {
            var isReadOnly = base.IsColumnReadOnly(columnName, inputSource);

            //Cannot edit detail if associated timesheet is no longer pending.
            if (!isReadOnly && Timesheet != null && !Timesheet.IsPending)
            {
                isReadOnly = true;
            }

            return isReadOnly;
        }

        internal const string DetailTypeEmployee = "Employee";
        internal const string DetailTypeMachine = "Machine";
        /// <summary>
        /// Derives DetailType from the kind of actual resource: an Employee gives "Employee", any
        /// other actual resource gives "Machine", and none gives an empty string. IsDelta is
        /// recomputed, but the timesheet is marked dirty only once the job reports IsJobReady.
        /// </summary>
        protected override void Init()
        {
            var actualResource = ActualResource;
            if (actualResource != null)
            {
                DetailType = actualResource is Employee ? DetailTypeEmployee : DetailTypeMachine;
            }
            else
            {
                DetailType = string.Empty;
            }

            CalcIsDelta();

            if (mJob.IsJobReady)
            {
                SetTimesheetDirty();
            }
        }

        /// <summary>
        /// The record dialog is opened on the linked actual resource rather than on the row itself.
        /// A null dialog type is returned next.
        /// </summary>
        public override BusinessObject GetRecordDialogBusinessObject()
        {
            return ActualResource;
        }

        public override Type GetRecordDialogType()
        {
            return null;
        }

        /// <summary>
        /// After the base defaults, the first entry of the factory's DefaultParentBusinessObjects
        /// becomes the parent; the cast throws if that entry is not a Timesheet. The default row
        /// number is assigned last because it depends on the parent that was just chosen.
        /// </summary>
        protected override void SetDefaultValues()
        {
            base.SetDefaultValues();
            if (!mSkipDefaultTimesheetAssignment && mFactory.DefaultParentBusinessObjects != null)
            {
                var timesheet = (Timesheet)mFactory.DefaultParentBusinessObjects[0];
                TimesheetUID = timesheet.UID;
            }
            AssignDefaultRowNumber();
        }

        /// <summary>
        /// Requests Details.Count through the RowNumber setter, and SetRowNumber clamps it to the
        /// list size, so the row lands at the end. With four details, 4 is requested and, if it
        /// differs from the current number, the row is reinserted at index 3. Without a timesheet,
        /// int.MaxValue is stored as it is.
        /// </summary>
        private void AssignDefaultRowNumber()
        {
            RowNumber = Timesheet == null ? int.MaxValue : Timesheet.Details.Count;
        }

        /// <summary>
        /// Returns the inherited mIsValidated flag directly.
        /// </summary>
        public override bool IsValidated
        {
            get
            {
                return mIsValidated;
            }
        }

        /// <summary>
        /// Only a dirty row that passed validation without errors is registered with
        /// TimesheetFactory as a dirty child of its timesheet, keyed by TimesheetUID. A row with
        /// errors is left unregistered.
        /// </summary>
        public override void Validate(ValidationResult result)
        {
            base.Validate(result);

            if (!result.ContainsErrors && IsDirty)
            {
                TimesheetFactory.GetFactory().AddDirtyChild(TimesheetUID, this);
            }
        }

        /// <summary>
        /// The parent timesheet is told of the edit as well, so changes to a row also count as
        /// edits of its timesheet.
        /// </summary>
        public override void UserHasEdited()
        {
            base.UserHasEdited();

            var timesheet = Timesheet;
            if (timesheet != null)
            {
                timesheet.UserHasEdited();
            }
        }

        /// <summary>
        /// Registers this row as a dirty child of its timesheet before anything is removed. Every
        /// EmployeeTime of the row is then deleted with this row passed as the caller. The loop
        /// runs over a clone, so it is not affected if deleting changes the factory's list.
        /// </summary>
        protected override object[] DeleteEx(object caller)
        {
            TimesheetFactory.GetFactory().AddDirtyChild(Timesheet, this);

            var employeeTimes = EmployeeTimeFactory.GetFactory().GetEmployeeTimes(this).Clone();
            foreach (EmployeeTime et in (ArrayList)employeeTimes)
            {
                et.Delete(this);
            }

            // A non-null caller means the row is being deleted as part of another object's
            // deletion, so no renumber information is passed on. A direct delete returns the
            // timesheet so that PostDelete can renumber the remaining rows.
            if (caller != null)
            {
                return null;
            }
            
            return new object[] { Timesheet };
        }

        /// <summary>
        /// Runs only for a direct delete, using the timesheet captured in DeleteEx. The remaining
        /// rows are renumbered unless the timesheet itself has been deleted.
        /// </summary>
        protected override void PostDelete(object caller, object[] args)
        {
            if (caller == null)
            {
                var timesheet = args[0] as Timesheet;
                if (timesheet != null && !timesheet.IsDeleted)
                {
                    timesheet.UpdateRowNumbers(timesheet.Details);
                }
            }
        }

        /// <summary>
        /// The row's employee times are recorded as dependents so that they are restored together
        /// with the row.
        /// </summary>
        public override UndeleteInfo GetUndeleteInfo()
        {
            var dependents = EmployeeTimeFactory.GetFactory().GetEmployeeTimes(this).ToArray(typeof(BusinessObject)) as BusinessObject[];
            return new UndeleteInfo(this, dependents);
        }

        /// <summary>
        /// The standard clone path always checks that the actual resource is still active.
        /// </summary>
        public override BusinessObject CloneTo(Job job, bool isMove, out bool cloned, string parentColumnName, BusinessObject newParent)
        {
            return CloneTo(job, isMove, true, out cloned, parentColumnName, newParent);
        }

        /// <summary>
        /// An inactive actual resource blocks the copy: ValidateActualResourceIsActive returns
        /// Guid.Empty, cloned is set to false and null is returned. The error message is shown only
        /// when user interaction is allowed. A Timesheet parent has its children loaded so that its
        /// Details list is ready for the row numbering done at the end.
        /// </summary>
        public BusinessObject CloneTo(Job job, bool isMove, bool validateActualResourceActive, out bool cloned,
                                      string parentColumnName, BusinessObject newParent)
        {
            if (validateActualResourceActive && ActualResourceFactory.GetFactory().ValidateActualResourceIsActive(mJob, ActualResourceUID) == Guid.Empty)
            {
                cloned = false;
                if (UIHelper.IsUserInteractionAllowed)
                {
                    ErrorHandler.Instance.ShowError(UIContent.Attention, UIContent.TimesheetDetailErrorInactiveActualResourceNotCopied);
                }
                return null;
            }

            if (newParent is Timesheet)
            {
                ((Timesheet)newParent).LoadChildren();
            }
            // The base clone is always called with isMove false. A move is carried out below by
            // deleting this row after its children have been copied.
            var copy = (TimesheetDetail)base.CloneTo(job, false, out cloned, parentColumnName, newParent);

            if (cloned)
            {
                // Setting the actual resource resets the copy's resource, payroll code, add-ons,
                // tags and note to the resource defaults; the active check was already done or
                // deliberately skipped. The comparisons below then copy over only the fields where
                // the source differs from those defaults. For example, a source payroll code X
                // with resource default Y gives the copy X, while a field equal to its default
                // keeps the value just assigned.
                copy.SetActualResourceUID(ActualResourceUID, false);

                var actualResource = ActualResource;
                if (actualResource != null)
                {
                    // The resource is carried over only when the actual resource has a Resource.
                    if (actualResource.Resource != null && ResourceUID != actualResource.Resource.UID)
                    {
                        copy.ResourceUID = ResourceUID;
                    }

                    if (TimesheetAddOn1UID != actualResource.TimesheetAddOn1UID)
                    {
                        copy.TimesheetAddOn1UID = TimesheetAddOn1UID;
                    }
                    if (TimesheetAddOn2UID != actualResource.TimesheetAddOn2UID)
                    {
                        copy.TimesheetAddOn2UID = TimesheetAddOn2UID;
                    }
                    if (TimesheetAddOn3UID != actualResource.TimesheetAddOn3UID)
                    {
                        copy.TimesheetAddOn3UID = TimesheetAddOn3UID;
                    }
                    if (UserTag1UID != actualResource.UserTag1UID)
                    {
                        copy.UserTag1UID = UserTag1UID;
                    }
                    if (UserTag2UID != actualResource.UserTag2UID)
                    {
                        copy.UserTag2UID = UserTag2UID;
                    }
                    if (UserTag3UID != actualResource.UserTag3UID)
                    {
                        copy.UserTag3UID = UserTag3UID;
                    }
                    if (PayrollCodeUID != actualResource.PayrollCodeUID)
                    {
                        copy.PayrollCodeUID = PayrollCodeUID;
                    }

                    if (Note != actualResource.Note)
                    {
                        copy.Note = Note;
                    }
                }

                // Employee times are copied only when both the source and the copy have a
                // timesheet.
                var copyTimesheet = copy.Timesheet;
                if (Timesheet != null && copyTimesheet != null)
                {
                    TimesheetFactory.GetFactory().AddDirtyChild(copyTimesheet, copy);

                    var employeeTimes = EmployeeTimeFactory.GetFactory().GetEmployeeTimes(this).Clone();
                    ArrayList originalProgressUIDs = null;
                    var copyCips = CostItemProgressFactory.GetFactory().GetCostItemProgresses(job, copyTimesheet);
                    Hashtable progMap = null;
                    
                    foreach (EmployeeTime et in (ArrayList)employeeTimes)
                    {
                        // Each source time's progress is first looked up in the copy's timesheet
                        // by source. If that fails, a map from all source progresses to the copy's
                        // progresses is built once through GetProgressItemMap and used for that
                        // lookup and every later one. A time whose progress is null or cannot be
                        // mapped is not copied.
                        var progress = copyTimesheet.GetCostItemProgressBySource(et.CostItemProgress);
                        if (progress == null)
                        {
                            if (progMap == null)
                            {
                                // Collects the progress of every source employee time, nulls
                                // included, as input for the mapping.
                                originalProgressUIDs = new ArrayList();
                                foreach (EmployeeTime srcEt in (ArrayList) employeeTimes)
                                {
                                    originalProgressUIDs.Add(srcEt.CostItemProgress);
                                }
                                progMap = CostItemProgressFactory.GetFactory().GetProgressItemMap(originalProgressUIDs, copyCips);
                            }

                            if (et.CostItemProgress != null)
                            {
                                progress = (CostItemProgress) progMap[et.CostItemProgress];
                            }
                        }

                        if (progress != null)
                        {
                            // The new time gets the same three hour values and billable flag as
                            // the source, and is registered as a dirty child of the copy's
                            // timesheet.
                            var eTime = EmployeeTimeFactory.GetFactory().CreateEmployeeTime(job, copyTimesheet, progress, copy);
                            eTime.Hours = et.Hours;
                            eTime.Hours2 = et.Hours2;
                            eTime.Hours3 = et.Hours3;
                            eTime.IsBillable = et.IsBillable;

                            TimesheetFactory.GetFactory().AddDirtyChild(copyTimesheet, eTime);
                        }
                    }

                    // Fills in an employee time for any progress of the copy's timesheet that
                    // still lacks one. Times created in the loop above are found as existing and
                    // are not duplicated.
                    copy.CreateMissingEmployeeTimes(copyTimesheet, copyCips);
                }

                // For a move, the original row is deleted only after the copy is complete. A
                // BusinessObjectDeleteException is swallowed, in which case both the original and
                // the copy remain.
                if (isMove)
                {
                    try
                    {
                        Delete();
                    }
                    catch (BusinessObjectDeleteException)
                    {
                        //Silently ignore.
                    }
                }

                // The copy is placed at the end of its timesheet's rows, and that timesheet is
                // marked dirty.
                copy.AssignDefaultRowNumber();
                copy.SetTimesheetDirty();
            }

            return copy;
        }

        /// <summary>
        /// Rejects a new non-empty ResourceUID that the actual resource's IsValidResource refuses,
        /// returning false before the base processing runs. An empty Guid, a non-Guid value or a
        /// missing actual resource skips the check.
        /// </summary>
        public override bool PreProcessDataColumnEvent(string columnName, InputSource inputSource, ref object proposedValue, ref ValidationResult validationResult)
        {
            if (columnName == "ResourceUID" && proposedValue is Guid && ActualResource != null)
            {
                var resourceUID = (Guid)proposedValue;
                if (resourceUID != Guid.Empty)
                {
                    var resource = ResourceFactory.GetFactory().GetResource(mJob, resourceUID);
                    if (!ActualResource.IsValidResource(resource)) return false;
                }
            }
            return base.PreProcessDataColumnEvent(columnName, inputSource, ref proposedValue, ref validationResult);
        }

        public override bool IsDefaultDragMove
        {
            get
            {
                return true;
            }
        }

        #region Commands and Events

        /// <summary>
        /// When a filter value is being sought for ActualResource1UID, the identification number is
        /// returned instead of the Guid, or null if the actual resource no longer exists. All other
        /// cases use the base display value.
        /// </summary>
        protected override object GetDisplayColumnValueEx(ColumnInfo info, string columnName)
        {
            if (columnName == "ActualResource1UID" && IsSeekingFilterValue)
            {
                if (ActualResource == null)
                {
                    return null;
                }
                return ActualResource.IdentificationNumber;
            }

            return base.GetDisplayColumnValueEx(info, columnName);
        }

        /// <summary>
        /// The factory's SkipEmployeeTimeCreation flag suppresses the automatic creation of
        /// employee times for new rows.
        /// </summary>
        protected override void CreateChildren()
        {
            if (!((TimesheetDetailFactory)mFactory).SkipEmployeeTimeCreation)
            {
                CreateMissingEmployeeTimes();
            }
        }

        /// <summary>
        /// Loads the cost item progresses whose TimesheetUID matches this row and creates any
        /// employee times that are missing.
        /// </summary>
        internal void CreateMissingEmployeeTimes()
        {
            var costItemProgresses = CostItemProgressFactory.GetFactory().GetBusinessObjects(mJob, "TimesheetUID", TimesheetUID);
            CreateMissingEmployeeTimes(Timesheet, costItemProgresses);
        }

        /// <summary>
        /// Creates an employee time for a progress only if none exists yet for that progress and
        /// this row. Repeated calls therefore add nothing new, and an empty collection does
        /// nothing.
        /// </summary>
        internal void CreateMissingEmployeeTimes(Timesheet timesheet, ICollection progresses)
        {
            foreach (CostItemProgress progress in progresses)
            {
                if (EmployeeTimeFactory.GetFactory().GetEmployeeTime(mJob, progress.UID, UID) == null)
                {
                    EmployeeTimeFactory.GetFactory().CreateEmployeeTime(mJob, timesheet, progress, this);
                }
            }
        }

        /// <summary>
        /// Only when the job is ready and the column is a key of mEmployeeTimeColumnMap does each
        /// EmployeeTime of this row receive the mapped column name.
        /// </summary>
        protected override void OnBusinessObjectUpdatedEx(string columnName, object oldValue, object newValue, bool alwaysFireEvent)
        {
            if (mJob.IsJobReady && mEmployeeTimeColumnMap.ContainsKey(columnName))
            {
                foreach (EmployeeTime et in EmployeeTimeFactory.GetFactory().GetBusinessObjects(mJob, "TimesheetDetailUID", UID))
                {
                    et.OnBusinessObjectUpdated(mEmployeeTimeColumnMap[columnName]);
                }
            }
        }


        #endregion
        #region Columns

        /// <summary>
        /// Not stored in the database; like Week, YearWeek, the period dates, PublishedTime,
        /// ForemanUID and Approved, it is read from the parent timesheet on each access and returns
        /// a zero or empty value when there is none.
        /// </summary>
        [DatabaseColumn("TimesheetNumber", SqlDbType.Float, 8, IsDatabaseColumn = false, HumanReadableIndex = 11f, IsReadOnly = true)]
        public double TimesheetNumber
        {
            get
            {
                var timesheet = Timesheet;
                if (timesheet == null) return 0d;
                return timesheet.TimesheetNumber;
            }
        }


        /// <summary>
        /// The setter only stores the value. It does not move the row into the new timesheet's
        /// Details list or renumber anything; the constructor does that separately through
        /// SetRowNumber.
        /// </summary>
        [DatabaseColumn("TimesheetUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.TimesheetServices.TimesheetFactory", IsNullAllowed = false, IsMainRelation = true, IsOwner = true, IsReadOnly = true)]
        public Guid TimesheetUID
        {
            get
            {
                return GetColumnGuid("TimesheetUID");
            }
            set
            {
                SetSafeDbGuidDirect("TimesheetUID", value);
            }
        }

        /// <summary>
        /// Displayed through the YearWeek column named in DisplayColumnName.
        /// </summary>
        [DatabaseColumn("Week", SqlDbType.Int, 4, HumanReadableIndex = 12f, IsDatabaseColumn = false, IsReadOnly = true, DisplayColumnName = "YearWeek")]
        public int Week
        {
            get
            {
                var timesheet = Timesheet;
                if (timesheet == null) return 0;
                return timesheet.Week;
            }
        }

        [DatabaseColumn("YearWeek", SqlDbType.NVarChar, 10, IsDatabaseColumn = false)]
        public string YearWeek
        {
            get
            {
                var timesheet = Timesheet;
                if (timesheet == null) return null;
                return timesheet.YearWeek;
            }
        }

        [DatabaseColumn("PeriodStart", SqlDbType.DateTime, 8, HumanReadableIndex = 13f, IsDatabaseColumn = false, IsReadOnly = true, UseDateTimeEditor = true, IsDateOnly = true)]
        public DateTime PeriodStart
        {
            get
            {
                var timesheet = Timesheet;
                if (timesheet == null) return DataAccessManager.EmptyDateTime;
                return timesheet.PeriodStart;
            }
        }

        [DatabaseColumn("PeriodEnd", SqlDbType.DateTime, 8, HumanReadableIndex = 14f, IsDatabaseColumn = false, IsReadOnly = true, UseDateTimeEditor = true, IsDateOnly = true)]
        public DateTime PeriodEnd
        {
            get
            {
                var timesheet = Timesheet;
                if (timesheet == null) return DataAccessManager.EmptyDateTime;
                return timesheet.PeriodEnd;
            }
        }

        /// <summary>
        /// Assignments through this property always check that the actual resource is active.
        /// </summary>
        [DatabaseColumn("ActualResourceUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 1f, FactoryName = "TalvoNix.ResourceServices.ActualResourceFactory", PickRegisterImageName = "Resources.svg", IsPickSettingColumnValue = true, IsNullAllowed = false, Fixed = FixedColumn.Left)]
        public Guid ActualResourceUID
        {
            get
            {
                return GetColumnGuid("ActualResourceUID");
            }
            set
            {
                SetActualResourceUID(value, true);
            }
        }

        /// <summary>
        /// With validateIsActive set, the requested uid is replaced by the result of
        /// ValidateActualResourceIsActive, which CloneTo treats as Guid.Empty for an inactive
        /// resource. For a resolved resource, its defaults overwrite any earlier edits of the
        /// resource, payroll code, note, add-ons and tags; GroupCode is left alone. Otherwise only
        /// DetailType is cleared and the other fields keep their values.
        /// </summary>
        internal void SetActualResourceUID(Guid uid, bool validateIsActive)
        {
            if (validateIsActive)
            {
                uid = ActualResourceFactory.GetFactory().ValidateActualResourceIsActive(mJob, uid);
            }
            SetColumnValueDirect("ActualResourceUID", uid, true);

            var actualResource = ActualResource;
            if (uid != Guid.Empty && actualResource != null)
            {
                ActualResourceType = (int)actualResource.ActualResourceType;
                // Each of these setters recalculates IsDelta, so the flag can be true in between;
                // for example, right after ResourceUID is set, an old payroll code still differs.
                // Once the third add-on is copied, all compared fields match and IsDelta ends up
                // false.
                ResourceUID = actualResource.ResourceUID;
                PayrollCodeUID = actualResource.PayrollCodeUID;
                DetailType = actualResource is Employee ? DetailTypeEmployee : DetailTypeMachine;
                Note = actualResource.Note;
                TimesheetAddOn1UID = actualResource.TimesheetAddOn1UID;
                TimesheetAddOn2UID = actualResource.TimesheetAddOn2UID;
                TimesheetAddOn3UID = actualResource.TimesheetAddOn3UID;
                UserTag1UID = actualResource.UserTag1UID;
                UserTag2UID = actualResource.UserTag2UID;
                UserTag3UID = actualResource.UserTag3UID;
            }
            else
            {
                DetailType = string.Empty;
            }
        }

        /// <summary>
        /// An alias of ActualResourceUID that shows the resource's IdentificationNumber. Writing it
        /// goes through the ActualResourceUID setter, so the active check applies here too.
        /// </summary>
        [DatabaseColumn("ActualResource1UID", SqlDbType.UniqueIdentifier, 16, IsDatabaseColumn = false, HumanReadableIndex = 1.25f, FactoryName = "TalvoNix.ResourceServices.ActualResourceFactory", LookupDisplayMember = "IdentificationNumber", PickRegisterImageName = "Resources.svg", IsPickSettingColumnValue = true, IsNullAllowed = false, Fixed = FixedColumn.Left)]
        public Guid ActualResource1UID
        {
            get
            {
                return ActualResourceUID;
            }
            set
            {
                ActualResourceUID = value;
            }
        }

        /// <summary>
        /// Not stored in the database; it is set by Init and SetActualResourceUID.
        /// </summary>
        [DatabaseColumn("DetailType", SqlDbType.NVarChar, 50, IsDatabaseColumn = false, HumanReadableIndex = 1.3f, IsReadOnly = true, IsLocalized = true)]
        public string DetailType
        {
            get
            {
                return GetColumnString("DetailType");
            }
            set
            {
                SetColumnValueDirect("DetailType", value);
            }
        }

        [DatabaseColumn("GroupCode", SqlDbType.NVarChar, 50, HumanReadableIndex = 1.4f, IsReadOnly = true)]
        public string GroupCode
        {
            get
            {
                return GetColumnString("GroupCode");
            }
            set
            {
                SetColumnValueDirect("GroupCode", value);
            }
        }

        /// <summary>
        /// Changing the resource marks the timesheet dirty and recalculates IsDelta.
        /// </summary>
        [DatabaseColumn("ResourceUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 1.5f, FactoryName = "TalvoNix.ResourceServices.ResourceFactory", PickRegisterImageName = "Resources.svg", IsPickSettingColumnValue = true, IsNullAllowed = false)]
        public Guid ResourceUID
        {
            get
            {
                return GetColumnGuid("ResourceUID");
            }
            set
            {
                SetSafeDbGuidDirect("ResourceUID", value);
                SetTimesheetDirty();
                CalcIsDelta();
            }
        }

        /// <summary>
        /// The setter recalculates IsDelta but, unlike ResourceUID, does not call
        /// SetTimesheetDirty.
        /// </summary>
        [DatabaseColumn("PayrollCodeUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 1.55f, FactoryName = "TalvoNix.JobServices.PayrollCodeFactory")]
        public Guid PayrollCodeUID
        {
            get
            {
                return GetColumnGuid("PayrollCodeUID");
            }
            set
            {
                SetSafeDbGuidDirect("PayrollCodeUID", value);
                CalcIsDelta();
            }
        }

        /// <summary>
        /// Returns the payroll code's Description, or an empty string when the code is not found.
        /// </summary>
        public string PayrollCode
        {
            get
            {
                var rep = "";
                var tsPayrollCode =
                        (TalvoNix.JobServices.PayrollCode)PayrollCodeFactory.GetFactory().GetBusinessObject(mJob, PayrollCodeUID);
                if (tsPayrollCode != null)
                {
                    rep = tsPayrollCode.Description;
                }
                return rep;
            }
        }

        [DatabaseColumn("ActualResourceType", SqlDbType.Int, 4)]
        public int ActualResourceType
        {
            get
            {
                return GetColumnInt("ActualResourceType");
            }
            set
            {
                SetColumnValueDirect("ActualResourceType", value);
            }
        }

        [DatabaseColumn("Note", SqlDbType.NVarChar, 1000, HumanReadableIndex = 1.6f)]
        public string Note
        {
            get
            {
                return GetColumnString("Note");
            }
            set
            {
                SetColumnValueDirect("Note", value);
            }
        }

        [DatabaseColumn("StartTime", SqlDbType.NVarChar, 50, HumanReadableIndex = 2f)]
        public string StartTime
        {
            get
            {
                return GetColumnString("StartTime");
            }
            set
            {
                SetColumnValueDirect("StartTime", value);
            }
        }

        [DatabaseColumn("StopTime", SqlDbType.NVarChar, 50, HumanReadableIndex = 3f)]
        public string StopTime
        {
            get
            {
                return GetColumnString("StopTime");
            }
            set
            {
                SetColumnValueDirect("StopTime", value);
            }
        }

        [DatabaseColumn("Rest1", SqlDbType.NVarChar, 50, HumanReadableIndex = 4f)]
        public string Rest1
        {
            get
            {
                return GetColumnString("Rest1");
            }
            set
            {
                SetColumnValueDirect("Rest1", value);
            }
        }

        [DatabaseColumn("Lunch", SqlDbType.NVarChar, 50, HumanReadableIndex = 5f)]
        public string Lunch
        {
            get
            {
                return GetColumnString("Lunch");
            }
            set
            {
                SetColumnValueDirect("Lunch", value);
            }
        }

        [DatabaseColumn("Rest2", SqlDbType.NVarChar, 50, HumanReadableIndex = 6f)]
        public string Rest2
        {
            get
            {
                return GetColumnString("Rest2");
            }
            set
            {
                SetColumnValueDirect("Rest2", value);
            }
        }

        /// <summary>
        /// Writes only when the change is at least 1e-8, so for example 10.0 followed by
        /// 10.000000001 stores nothing. The hour and add-on total setters use the same rule.
        /// </summary>
        [ViewDependentColumn("TotalCost", ViewDependency.StandardAndAlternate)]
        [DatabaseColumn("TotalCost", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}")]
        public double TotalCost
        {
            get
            {
                return GetColumnDouble("TotalCost");
            }
            set
            {
                if (Math.Abs(TotalCost - value) >= 0.00000001)
                {
                    SetColumnValueDirect("TotalCost", value);
                }
            }
        }

        [DatabaseColumn("TotalHours", SqlDbType.Float, 8, HumanReadableIndex = 7.2f, IsReadOnly = true, SummaryFormat = "{0:n}")]
        public double TotalHours
        {
            get
            {
                return GetColumnDouble("TotalHours");
            }
            set
            {
                if (Math.Abs(TotalHours - value) >= 0.00000001)
                {
                    SetColumnValueDirect("TotalHours", value);
                }
            }
        }

        [DatabaseColumn("STHours", SqlDbType.Float, 8, HumanReadableIndex = 7f, IsReadOnly = true, SummaryFormat = "{0:n}")]
        public double STHours
        {
            get
            {
                return GetColumnDouble("STHours");
            }
            set
            {
                if (Math.Abs(STHours - value) >= 0.00000001)
                {
                    SetColumnValueDirect("STHours", value);
                }
            }
        }

        [DatabaseColumn("OTHours", SqlDbType.Float, 8, HumanReadableIndex = 7.1f, IsReadOnly = true, SummaryFormat = "{0:n}")]
        public double OTHours
        {
            get
            {
                return GetColumnDouble("OTHours");
            }
            set
            {
                if (Math.Abs(OTHours - value) >= 0.00000001)
                {
                    SetColumnValueDirect("OTHours", value);
                }
            }
        }

        [DatabaseColumn("DTHours", SqlDbType.Float, 8, HumanReadableIndex = 7.11f, IsReadOnly = true, SummaryFormat = "{0:n}")]
        public double DTHours
        {
            get
            {
                return GetColumnDouble("DTHours");
            }
            set
            {
                if (Math.Abs(DTHours - value) >= 0.00000001)
                {
                    SetColumnValueDirect("DTHours", value);
                }
            }
        }

        /// <summary>
        /// The user tags do not take part in IsDelta, although SetActualResourceUID and CloneTo
        /// copy them.
        /// </summary>
        [DatabaseColumn("UserTag1UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 8f, FactoryName = "TalvoNix.JobServices.UserTagFactory")]
        public Guid UserTag1UID
        {
            get
            {
                return GetColumnGuid("UserTag1UID");
            }
            set
            {
                SetSafeDbGuidDirect("UserTag1UID", value);
            }
        }

        [DatabaseColumn("UserTag2UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 9f, FactoryName = "TalvoNix.JobServices.UserTagFactory")]
        public Guid UserTag2UID
        {
            get
            {
                return GetColumnGuid("UserTag2UID");
            }
            set
            {
                SetSafeDbGuidDirect("UserTag2UID", value);
            }
        }

        [DatabaseColumn("UserTag3UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 10f, FactoryName = "TalvoNix.JobServices.UserTagFactory")]
        public Guid UserTag3UID
        {
            get
            {
                return GetColumnGuid("UserTag3UID");
            }
            set
            {
                SetSafeDbGuidDirect("UserTag3UID", value);
            }
        }

        [DatabaseColumn("PublishedTime", SqlDbType.DateTime, 8, HumanReadableIndex = 20f, IsDatabaseColumn = false, IsReadOnly = true, UseDateTimeEditor = true)]
        public DateTime PublishedTime
        {
            get
            {
                var timesheet = Timesheet;
                if (timesheet == null) return DataAccessManager.EmptyDateTime;
                return timesheet.PublishedTime;
            }
        }

        [DatabaseColumn("ForemanUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 21f, FactoryName = "TalvoNix.ResourceServices.ActualResourceFactory", IsDatabaseColumn = false, IsReadOnly = true)]
        public Guid ForemanUID
        {
            get
            {
                var timesheet = Timesheet;
                if (timesheet == null) return Guid.Empty;
                return timesheet.ForemanUID;
            }
        }

        [DatabaseColumn("Approved", SqlDbType.Bit, 1, HumanReadableIndex = 23f, IsDatabaseColumn = false, IsReadOnly = true)]
        public bool Approved
        {
            get
            {
                var timesheet = Timesheet;
                if (timesheet == null) return false;
                return timesheet.Approved;
            }
        }

        /// <summary>
        /// A change to an add-on only marks the parent timesheet dirty.
        /// </summary>
        internal void HandleTimesheetAddOnUpdated()
        {
            SetTimesheetDirty();
        }

        /// <summary>
        /// Each add-on change marks the timesheet dirty and recalculates IsDelta.
        /// </summary>
        [DatabaseColumn("TimesheetAddOn1UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 24f, FactoryName = "TalvoNix.ResourceServices.TimesheetAddOnFactory")]
        public Guid TimesheetAddOn1UID
        {
            get
            {
                return GetColumnGuid("TimesheetAddOn1UID");
            }
            set
            {
                SetSafeDbGuidDirect("TimesheetAddOn1UID", value);
                SetTimesheetDirty();
                CalcIsDelta();
            }
        }

        [DatabaseColumn("TimesheetAddOn2UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 25f, FactoryName = "TalvoNix.ResourceServices.TimesheetAddOnFactory")]
        public Guid TimesheetAddOn2UID
        {
            get
            {
                return GetColumnGuid("TimesheetAddOn2UID");
            }
            set
            {
                SetSafeDbGuidDirect("TimesheetAddOn2UID", value);
                SetTimesheetDirty();
                CalcIsDelta();
            }
        }

        [DatabaseColumn("TimesheetAddOn3UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 26f, FactoryName = "TalvoNix.ResourceServices.TimesheetAddOnFactory")]
        public Guid TimesheetAddOn3UID
        {
            get
            {
                return GetColumnGuid("TimesheetAddOn3UID");
            }
            set
            {
                SetSafeDbGuidDirect("TimesheetAddOn3UID", value);
                SetTimesheetDirty();
                CalcIsDelta();
            }
        }

        /// <summary>
        /// An empty UID returns null without a factory lookup; the same applies to the other two
        /// add-ons.
        /// </summary>
        public TimesheetAddOn TimesheetAddOn1
        {
            get
            {
                if (TimesheetAddOn1UID == Guid.Empty)
                {
                    return null;
                }

                return TimesheetAddOnFactory.GetFactory().GetTimesheetAddOn(mJob, TimesheetAddOn1UID);
            }
        }

        public TimesheetAddOn TimesheetAddOn2
        {
            get
            {
                if (TimesheetAddOn2UID == Guid.Empty)
                {
                    return null;
                }

                return TimesheetAddOnFactory.GetFactory().GetTimesheetAddOn(mJob, TimesheetAddOn2UID);
            }
        }

        public TimesheetAddOn TimesheetAddOn3
        {
            get
            {
                if (TimesheetAddOn3UID == Guid.Empty)
                {
                    return null;
                }

                return TimesheetAddOnFactory.GetFactory().GetTimesheetAddOn(mJob, TimesheetAddOn3UID);
            }
        }

        [DatabaseColumn("AddOnTotal", SqlDbType.Float, 8, HumanReadableIndex = 17f, IsReadOnly = true, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}")]
        [ViewDependentColumn("AddOnTotal", ViewDependency.StandardAndAlternate)]
        public double AddOnTotal
        {
            get
            {
                return GetColumnDouble("AddOnTotal");
            }
            set
            {
                if (Math.Abs(AddOnTotal - value) >= 0.00000001)
                {
                    SetColumnValueDirect("AddOnTotal", value);
                }
            }
        }

        /// <summary>
        /// The currency comes from the parent timesheet, and the linked objects are this row's
        /// employee times, copied into a new ArrayList.
        /// </summary>
        public override BusinessObject DefaultCurrencyProvider
        {
            get
            {
                return Timesheet;
            }
        }

        protected override ArrayList GetCurrencyLinkedObjects()
        {
            return new ArrayList(EmployeeTimeFactory.GetFactory().GetEmployeeTimes(this));
        }

        [DatabaseColumn("CurrencyUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.UnitConversionServices.CurrencyFactory", IsDatabaseColumn = false, IsReadOnly = true, HumanReadableIndex = 100f, IsCurrencyColumn = true)]
        public override Guid CurrencyUID
        {
            get
            {
                var timesheet = Timesheet;
                return timesheet == null ? Guid.Empty : timesheet.CurrencyUID;
            }
        }

        [DatabaseColumn("IsDelta", SqlDbType.Bit, 1, IsDelta = true)]
        public override bool IsDelta
        {
            get
            {
                return GetColumnBool("IsDelta");
            }
            set
            {
                SetColumnValueDirect("IsDelta", value);
            }
        }

        /// <summary>
        /// True when any of the resource, payroll code or three add-ons differ from the actual
        /// resource's values, and false when there is no actual resource. For example, a row whose
        /// payroll code was changed from the resource default to another code gets true.
        /// </summary>
        private void CalcIsDelta()
        {
            var isDelta = false;
            var actualResource = ActualResource;
            if (actualResource != null)
            {
                isDelta = ResourceUID != actualResource.ResourceUID || PayrollCodeUID != actualResource.PayrollCodeUID ||
                          TimesheetAddOn1UID != actualResource.TimesheetAddOn1UID ||
                          TimesheetAddOn2UID != actualResource.TimesheetAddOn2UID ||
                          TimesheetAddOn3UID != actualResource.TimesheetAddOn3UID;
            }
            IsDelta = isDelta;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Looked up through the factory on every access and not cached, so it can return null once
        /// the UID no longer resolves. Timesheet and Resource work the same way.
        /// </summary>
        public ActualResource ActualResource
        {
            get
            {
                return ActualResourceFactory.GetFactory().GetActualResource(mJob, ActualResourceUID);
            }
        }

        public Timesheet Timesheet
        {
            get
            {
                return TimesheetFactory.GetFactory().GetTimesheet(mJob, TimesheetUID);
            }
        }

        public Resource Resource
        {
            get
            {
                return ResourceFactory.GetFactory().GetResource(mJob, ResourceUID);
            }
        }

        /// <summary>
        /// Row numbers are 1-based positions in the parent's Details list. A forced or changed
        /// number removes the row, reinserts it at index rowNumber - 1 and lets the timesheet
        /// renumber every row. An unchanged number only stores the clamped value.
        /// </summary>
        private void SetRowNumber(int rowNumber, bool force)
        {
            if (Timesheet == null)
            {
                SetColumnValueDirect("RowNumber", rowNumber);
            }
            else
            {
                var details = Timesheet.Details;

                // With three details, a request of 7 becomes 3 and a request of 0 becomes 1.
                if (rowNumber > details.Count)
                {
                    rowNumber = details.Count;
                }
                else if (rowNumber < 1)
                {
                    rowNumber = 1;
                }

                if (force || (rowNumber != RowNumber))
                {
                    details.Remove(this);
                    details.Insert(rowNumber - 1, this);

                    Timesheet.UpdateRowNumbers(details);
                }
                else
                {
                    SetColumnValueDirect("RowNumber", rowNumber, true);
                }
            }
        }

        /// <summary>
        /// The setter goes through SetRowNumber without forcing, so an unchanged, in-range number
        /// does not reorder the list.
        /// </summary>
        [DatabaseColumn("RowNumber", SqlDbType.Int, 4, HumanReadableIndex = 0f, Fixed = FixedColumn.Left)]
        public int RowNumber
        {
            get
            {
                return GetColumnInt("RowNumber");
            }
            set
            {
                SetRowNumber(value, false);
            }
        }

        /// <summary>
        /// If the actual resource has gone, clearing ResourceUID also marks the timesheet dirty
        /// and, with no resource to compare, sets IsDelta to false.
        /// </summary>
        internal void HandleActualResourceUpdated()
        {
            if (ActualResource != null)
            {
                CalcIsDelta();
            }
            else
            {
                ResourceUID = Guid.Empty;
            }
        }

        /// <summary>
        /// Does nothing when the row has no timesheet.
        /// </summary>
        internal void SetTimesheetDirty()
        {
            if (Timesheet != null)
            {
                TimesheetFactory.GetFactory().SetTimesheetDirty(Timesheet);
            }
        }

        /// <summary>
        /// Shows the readable name followed by the row number in single quotes.
        /// </summary>
        public override string ToString()
        {
            return $"{ReadableName} '{RowNumber}'";
        }

        /// <summary>
        /// The user and time are passed on to the parent timesheet only; nothing is recorded on the
        /// row, and nothing happens without a timesheet.
        /// </summary>
        public override void UpdateSecurityFields(string userName, DateTime time)
        {
            var timesheet = Timesheet;
            timesheet?.UpdateSecurityFields(userName, time);
        }

        #endregion
    }
}
