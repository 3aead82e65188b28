using System;
using System.Data;
using System.Linq;
using TalvoNix.DataAccess;
using TalvoNix.JobServices.BenchmarkServices;
using TalvoNix.ReportServices;
using TalvoNix.SecurityServices;
using TalvoNix.UnitConversionServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices
{
    /// <summary>
    /// Job container class.
    /// </summary>
    public partial class Job : BusinessObject, IBenchmarkJobSettings
    {
        internal string GetCurrencyName(Guid currencyUid)
        {
            // Returns null when the UID is empty, when no currency row matches, or when the job is
            // neither loaded nor has an attached database, so callers must handle a null name.
            var currencyName = (string)null;
            if (!Guid.Empty.Equals(currencyUid))
            {
                // A loaded job resolves the currency through the business object factory, so
                // unsaved in-memory changes to currencies are seen; the table path below reads
                // only what is stored in the database.
                if (IsLoaded)
                {
                    var currency = BusinessObjectManager.Instance.GetFactory("Currencies").GetBusinessObject(this, currencyUid);
                    if (currency != null)
                        currencyName = currency.GetColumnString("Name");
                }
                else if (DataAccessManager.IsDatabaseAttached(Code))
                {
                    // When the job is not loaded but its database is attached, the name is read
                    // straight from the Currencies table without loading the whole job.
                    var table = DataAccessManager.LoadTable(Code, "Currencies");
                    if (table != null)
                    {
                        // The UID is passed through PrepForSql before it is placed in the
                        // DataTable filter expression; only the first matching row is used if
                        // several share the UID.
                        var rows = table.Select("UID=" + DataAccessManager.PrepForSql(currencyUid));
                        if (rows?.Length > 0)
                            currencyName = DataAccessManager.GetSafeDbString(rows[0]["Name"]);
                    }
                }
            }

            return currencyName;
        }

        private void SetDefaultCurrencyName(string currencyName)
        {
            // The UID is read before the write because DefaultCurrencyUID is derived from the
            // stored name, and the update event needs both the old and the new UID.
            var oldValueGuid = DefaultCurrencyUID;
            // The update event is raised only when SetColumnValueDirect reports a change, so
            // assigning the same name again raises no event.
            if (SetColumnValueDirect(DefaultCurrencyNameResponseCode, currencyName))
            {
                var newValueGuid = DefaultCurrencyUID;
                // Listeners are told about DefaultCurrencyUID, not about the name column, because
                // the UID is what currency-dependent values and bound controls follow.
                OnBusinessObjectUpdated("DefaultCurrencyUID", oldValueGuid, newValueGuid);
            }
        }

        /// <inheritdoc/>
        public override Guid CurrencyUID => DefaultCurrencyUID;

        /// <inheritdoc/>
        public override Job CurrencyJob => this;

        /// <inheritdoc/>
        public override TalvoNix.UtilityServices.Configuration.ICurrency DisplayedCurrency
        {
            get
            {
                // The base currency is used first; the fallback below applies only when it is
                // null.
                var displayedCurrency = base.DisplayedCurrency;
                // The library job is consulted only for an unloaded job and never on the business
                // object request thread, so the getter does not ask for another job from that
                // thread.
                if (displayedCurrency == null && !IsLoaded && !BusinessObjectRequestProcessor.IsBusinessObjectThread)
                {
                    // A currency with this job's default name is looked up in the library job; if
                    // none exists, the library job's own displayed currency is used. Null is still
                    // returned when the library job is missing or not loaded.
                    var libraryJob = JobFactory.GetFactory().GetJob(Job.LibraryJobCode);
                    if (libraryJob != null && libraryJob.IsLoaded)
                    {
                        displayedCurrency = CurrencyFactory.GetFactory().GetCurrency(libraryJob, DefaultCurrencyName);
                        if (displayedCurrency == null)
                            displayedCurrency = libraryJob.DisplayedCurrency;
                    }
                }
                return displayedCurrency;
            }
        }

        /// <summary>
        /// Gets or sets the name of the default currency.
        /// </summary>
        [DatabaseColumn("DefaultCurrencyName", SqlDbType.NVarChar, 50, HumanReadableIndex = 10f, IsReadOnly = true)]
        public string DefaultCurrencyName
        {
            // The setter goes through SetDefaultCurrencyName so that changing the name also raises
            // the DefaultCurrencyUID update event.
            get { return GetColumnString(Job.DefaultCurrencyNameResponseCode); }
            set { SetDefaultCurrencyName(value); }
        }

        /// <summary>
        /// Gets or sets the basic currency name.
        /// This is mutually exlusive to the basic currency job.
        /// </summary>
        [DatabaseColumn("BaseCurrencyName", SqlDbType.NVarChar, 50, IsReadOnly = true)]
        public string BaseCurrencyName
        {
            get { return GetColumnString("BaseCurrencyName"); }
            set { SetColumnValueDirect("BaseCurrencyName", value); }
        }

        /// <summary>
        /// Gets or sets the auto-archive filename.
        /// This is stored in non-snapshot jobs to indicate the last archive file.
        /// </summary>
        [DatabaseColumn("AutoArchiveFilename", SqlDbType.NVarChar, 256)]
        public string AutoArchiveFilename
        {
            // Snapshot jobs always report null here even if the column holds a value; the setter
            // still writes the column.
            get { return !IsSnapshot ? GetColumnString("AutoArchiveFilename") : null; }
            set { SetColumnValueDirect("AutoArchiveFilename", value); }
        }

        #region Schedule Settings

        /// <summary>
        /// Gets the schedule integrator for the current schedule.
        /// </summary>
        /// <returns>The current schedule integrator.</returns>
        public IScheduleIntegrator GetScheduleIntegrator()
        {
            // Returns whatever integrator the factory maps to the Schedule name; callers should be
            // ready for null, as the two properties below are.
            return ((JobFactory)mFactory).GetScheduler(Schedule);
        }

        /// <summary>
        /// Gets a value indicating whether the schedule is import/export.
        /// </summary>
        public bool IsManualSchedule
        {
            get
            {
                var scheduler = ((JobFactory)mFactory).GetScheduler(Schedule);
                // With no integrator, the schedule counts as manual, meaning import and export
                // only.
                return scheduler == null || scheduler.IsManual;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the schedule has a page with extended options.
        /// </summary>
        public bool HasScheduleExtendedOptions
        {
            get
            {
                var scheduler = ((JobFactory)mFactory).GetScheduler(Schedule);
                // With no integrator this also returns true, so a missing plug-in counts as having
                // extended options.
                return scheduler == null || scheduler.HasExtendedOptions;
            }
        }

        /// <summary>
        /// Gets or sets the name of the schedule integration plug-in.
        /// </summary>
        [DatabaseColumn("Schedule", SqlDbType.NVarChar, 30, HumanReadableIndex = 4f, UsePredefinedValues = true, IsNullAllowed = false)]
        public string Schedule
        {
            get { return GetColumnString("Schedule"); }
            set
            {
                // The event is raised only when the plug-in name actually changes, and it passes
                // the same ScheduleCurrencyUID as old and new value to make bound controls refresh
                // the currency shown for the new plug-in.
                if
                    (
                        SetColumnValueDirect("Schedule", value)
                    )
                {
                    OnBusinessObjectUpdated("ScheduleCurrencyUID", ScheduleCurrencyUID, ScheduleCurrencyUID);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to schedule ID.
        /// </summary>
        [DatabaseColumn("IsScheduleID", SqlDbType.Bit, 1)]
        public bool IsScheduleID
        {
            get { return GetColumnBool("IsScheduleID"); }
            set { SetColumnValueDirect("IsScheduleID", value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to use the schedule ID from Drarotro P6.
        /// </summary>
        [DatabaseColumn("IsScheduleIDFromDrarotro", SqlDbType.Bit, 1)]
        public bool IsScheduleIDFromDrarotro
        {
            get { return GetColumnBool("IsScheduleIDFromDrarotro"); }
            set { SetColumnValueDirect("IsScheduleIDFromDrarotro", value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to sync the job and project start date.
        /// </summary>
        [DatabaseColumn("IsScheduleJobStartDate", SqlDbType.Bit, 1)]
        public bool IsScheduleJobStartDate
        {
            get { return GetColumnBool("IsScheduleJobStartDate"); }
            set { SetColumnValueDirect("IsScheduleJobStartDate", value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to schedule superiors.
        /// </summary>
        [DatabaseColumn("IsScheduleSuperiors", SqlDbType.Bit, 1)]
        public bool IsScheduleSuperiors
        {
            get { return GetColumnBool("IsScheduleSuperiors"); }
            set { SetColumnValueDirect("IsScheduleSuperiors", value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to schedule suspended line items.
        /// </summary>
        [DatabaseColumn("IsScheduleSuspendedItems", SqlDbType.Bit, 1)]
        public bool IsScheduleSuspendedItems
        {
            get { return GetColumnBool("IsScheduleSuspendedItems"); }
            set { SetColumnValueDirect("IsScheduleSuspendedItems", value); }
        }

        /// <summary>
        /// Gets a value indicating whether to schedule suspended line items.
        /// This will always be false for jobs that don't have extended options,
        /// so code that wants to differentiate between an unchecked and non-existent checkbox
        /// can rest assured that the job will still be safe.
        /// </summary>
        /// <returns>True or false.</returns>
        public bool GetIsScheduleSuspendedItems()
        {
            // Returns false whenever the current plug-in lacks extended options, whatever is
            // stored in the column, so a hidden checkbox never takes effect.
            return HasScheduleExtendedOptions ? IsScheduleSuspendedItems : false;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to use plug days for all resource types.
        /// </summary>
        [DatabaseColumn("IsScheduleResourcesUsingPlugDays", SqlDbType.Bit, 1, EnablingProperty = "IsScheduleResourceTypesEnabled")]
        public bool IsScheduleResourcesUsingPlugDays
        {
            get { return GetColumnBool("IsScheduleResourcesUsingPlugDays"); }
            set { SetColumnValueDirect("IsScheduleResourcesUsingPlugDays", value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to only schedule line items with account codes.
        /// </summary>
        [DatabaseColumn("IsScheduleResourcesAccountCodes", SqlDbType.Bit, 1, EnablingProperty = "IsScheduleResourceTypesEnabled")]
        public bool IsScheduleResourcesAccountCodes
        {
            get { return GetColumnBool("IsScheduleResourcesAccountCodes"); }
            set { SetColumnValueDirect("IsScheduleResourcesAccountCodes", value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to use plug days always.
        /// </summary>
        [DatabaseColumn("IsSchedulePlugDaysAlways", SqlDbType.Bit, 1)]
        public bool IsSchedulePlugDaysAlways
        {
            get { return GetColumnBool("IsSchedulePlugDaysAlways"); }
            set { SetColumnValueDirect("IsSchedulePlugDaysAlways", value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to use the login predefined by TalvoNix for the connection to the DB.
        /// </summary>
        [DatabaseColumn("IsScheduleLoginPredefined", SqlDbType.Bit, 1)]
        public bool IsScheduleLoginPredefined
        {
            get { return GetColumnBool("IsScheduleLoginPredefined"); }
            set
            {
                // The custom login fields are re-announced whatever the outcome of the write,
                // because their enabled state follows IsScheduleLoginCustom and controls must
                // re-evaluate them.
                SetColumnValueDirect("IsScheduleLoginPredefined", value);
                OnBusinessObjectUpdated("ScheduleServerInstanceName", ScheduleServerInstanceName);
                OnBusinessObjectUpdated("ScheduleDatabase", ScheduleDatabase);
                OnBusinessObjectUpdated("ScheduleUserName", ScheduleUserName);
                // SchedulePassword is read through its getter, so the event carries the decrypted
                // value.
                OnBusinessObjectUpdated("SchedulePassword", SchedulePassword);
            }
        }

        /// <summary>
        /// Gets a value indicating whether inversely to PredefinedLogin.
        /// </summary>
        public bool IsScheduleLoginCustom => !IsScheduleLoginPredefined;

        /// <summary>
        /// Gets or sets the schedule login UID.
        /// </summary>
        [DatabaseColumn("ScheduleLoginUID", SqlDbType.UniqueIdentifier, 16, UseLibraryJobInPickRegister = true, FactoryName = "TalvoNix.JobServices.ScheduleLoginFactory", EnablingProperty = "IsScheduleLoginPredefined")]
        public Guid ScheduleLoginUID
        {
            get { return GetColumnGuid("ScheduleLoginUID"); }
            set { SetColumnValueDirect("ScheduleLoginUID", value); }
        }

        /// <summary>
        /// Gets a schedule login.
        /// </summary>
        /// <returns>A schedule login.</returns>
        public IScheduleLogin GetScheduleLogin()
        {
            // Starts with an all-null login, which is returned when a predefined login is chosen
            // but ScheduleLoginUID is empty or no matching row exists.
            var scheduleLogin = (IScheduleLogin)new CustomScheduleLogin(null, null, null, null);
            if (!IsScheduleLoginPredefined)
            {
                // The custom login uses this job's own columns; the password getter has already
                // decrypted it.
                scheduleLogin = new CustomScheduleLogin(ScheduleServerInstanceName, ScheduleDatabase, ScheduleUserName, SchedulePassword);
            }
            else if (!Guid.Empty.Equals(ScheduleLoginUID))
            {
                // Predefined logins are stored in the library job, not in this job, and are looked
                // up by UID; only the first row is used.
                var table = DataAccessManager.LoadTable(Job.LibraryJobCode, "ScheduleLogins", $"UID='{ScheduleLoginUID}'");
                if (table != null && table.Rows.Count > 0)
                {
                    var row = table.Rows[0];
                    var scheduleServerInstanceName = DataAccessManager.GetSafeDbString(row["ScheduleServerInstanceName"]);
                    var databaseName = DataAccessManager.GetSafeDbString(row["DatabaseName"]);
                    var userName = DataAccessManager.GetSafeDbString(row["UserName"]);
                    // The stored password is encrypted with the same key that SchedulePassword
                    // uses, so it is decrypted here before the login is built.
                    var password = ConfigUtils.Decrypt(DataAccessManager.GetSafeDbString(row["Password"]), UnnamedVariable);
                    scheduleLogin = new CustomScheduleLogin(scheduleServerInstanceName, databaseName, userName, password);
                }
            }

            return scheduleLogin;
        }

        /// <summary>
        /// Gets or sets the SQL server instance for Schedule.
        /// </summary>
        [DatabaseColumn("ScheduleServerInstanceName", SqlDbType.NVarChar, 100, UsePredefinedValues = true, IsLimitedToPredefinedValues = false, IsLocalized = true, EnablingProperty = "IsScheduleLoginCustom")]
        public string ScheduleServerInstanceName
        {
            get { return GetColumnString("ScheduleServerInstanceName"); }
            set { SetColumnValueDirect("ScheduleServerInstanceName", value); }
        }

        /// <summary>
        /// Gets or sets the name of the database with which TalvoNix should communicate for the exchange of schedule data.
        /// </summary>
        [DatabaseColumn("ScheduleDatabase", SqlDbType.NVarChar, 100, UsePredefinedValues = true, IsLimitedToPredefinedValues = false, IsRowSpecificPredefinedValues = true, EnablingProperty = "IsScheduleLoginCustom")]
        public string ScheduleDatabase
        {
            get { return GetColumnString("ScheduleDatabase"); }
            set { SetColumnValueDirect("ScheduleDatabase", value); }
        }

        /// <summary>
        /// Gets or sets the username for the connection to the DB.
        /// </summary>
        [DatabaseColumn("ScheduleUserName", SqlDbType.NVarChar, 20, EnablingProperty = "IsScheduleLoginCustom")]
        public string ScheduleUserName
        {
            get { return GetColumnString("ScheduleUserName"); }
            set { SetColumnValueDirect("ScheduleUserName", value); }
        }

        /// <summary>
        /// Gets or sets the password for the connection to the DB.
        /// </summary>
        [DatabaseColumn("SchedulePassword", SqlDbType.NVarChar, 75, EnablingProperty = "IsScheduleLoginCustom", IsPassword = true)]
        public string SchedulePassword
        {
            // The column holds only ciphertext, and this getter decrypts it, so anything that
            // reads the column directly gets the encrypted text.
            get { return ConfigUtils.Decrypt(GetColumnString("SchedulePassword"), Job.UnnamedVariable); }
            set
            {
                // Encryption happens on every assignment, so assigning the value returned by the
                // getter stores a fresh encryption of the same password.
                var encryptedString = ConfigUtils.Encrypt(value, Job.UnnamedVariable);
                SetColumnValueDirect("SchedulePassword", encryptedString);
            }
        }

        /// <summary>
        /// Gets or sets the schedule duration type.
        /// </summary>
        [DatabaseColumn("ScheduleDurationType", SqlDbType.Int, 4)]
        public int ScheduleDurationType
        {
            get { return GetColumnInt("ScheduleDurationType"); }
            set
            {
                // The text property is announced only on a real change, because
                // ScheduleDurationTypeText is computed from this integer and has no column of its
                // own.
                if (SetColumnValueDirect("ScheduleDurationType", value))
                    OnBusinessObjectUpdated("ScheduleDurationTypeText", ScheduleDurationTypeText);
            }
        }

        /// <summary>
        /// Gets or sets the schedule duration type text.
        /// </summary>
        [DatabaseColumn("ScheduleDurationTypeText", SqlDbType.NVarChar, 50, IsDatabaseColumn = false, UsePredefinedValues = true, IsLocalized = true, IsNullAllowed = false)]
        public string ScheduleDurationTypeText
        {
            // A stored integer outside the ScheduleDurationType enum makes Enum.GetName return
            // null.
            get { return Enum.GetName(typeof(DrarotroScheduleHelper.ScheduleDurationType), (DrarotroScheduleHelper.ScheduleDurationType)ScheduleDurationType); }
            set
            {
                // Parsing is case-sensitive, and text that does not match an enum name is ignored,
                // which leaves the stored type unchanged.
                if (Enum.TryParse<DrarotroScheduleHelper.ScheduleDurationType>(value, false, out var result))
                    ScheduleDurationType = (int)result;
            }
        }

        #endregion Schedule Settings

        #region Schedule CostSettings

        /// <summary>
        /// Gets or sets a value indicating whether Schedule can create NCI cost items in Bid projects.
        /// </summary>
        [DatabaseColumn("CanScheduleCreateCostItems", SqlDbType.Bit, 1)]
        public bool CanScheduleCreateCostItems
        {
            get { return GetColumnBool("CanScheduleCreateCostItems"); }
            set { SetColumnValueDirect("CanScheduleCreateCostItems", value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to automatically calculate plug days with (Drarotro Behavior).
        /// </summary>
        [DatabaseColumn("IsScheduleRollUpPlugDaysAutoCalculate", SqlDbType.Bit, 1)]
        public bool IsScheduleRollUpPlugDaysAutoCalculate
        {
            get { return GetColumnBool("IsScheduleRollUpPlugDaysAutoCalculate"); }
            set { SetColumnValueDirect("IsScheduleRollUpPlugDaysAutoCalculate", value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether ... longest plug day to count line items.
        /// </summary>
        [DatabaseColumn("IsScheduleRollUpPlugDaysLongest", SqlDbType.Bit, 1, EnablingProperty = "IsScheduleRollUpPlugDaysAutoCalculate")]
        public bool IsScheduleRollUpPlugDaysLongest
        {
            get { return GetColumnBool("IsScheduleRollUpPlugDaysLongest"); }
            set
            {
                // Assigning false does nothing. A flag is cleared only when its partner, Total, is
                // set to true, so Longest and Total act as a radio pair.
                if (value)
                {
                    // The partner is cleared only when this write changed something, so setting
                    // true again keeps the current state.
                    if (SetColumnValueDirect("IsScheduleRollUpPlugDaysLongest", value))
                        SetColumnValueDirect("IsScheduleRollUpPlugDaysTotal", false);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether ... total of all plug days to count line items.
        /// </summary>
        [DatabaseColumn("IsScheduleRollUpPlugDaysTotal", SqlDbType.Bit, 1, EnablingProperty = "IsScheduleRollUpPlugDaysAutoCalculate")]
        public bool IsScheduleRollUpPlugDaysTotal
        {
            get { return GetColumnBool("IsScheduleRollUpPlugDaysTotal"); }
            set
            {
                // Same radio-pair rule as Longest: false is ignored, and true clears Longest.
                if (value)
                {
                    if (SetColumnValueDirect("IsScheduleRollUpPlugDaysTotal", value))
                        SetColumnValueDirect("IsScheduleRollUpPlugDaysLongest", false);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether ... all LIs.
        /// </summary>
        [DatabaseColumn("IsScheduleResourcesAll", SqlDbType.Bit, 1)]
        public bool IsScheduleResourcesAll
        {
            get { return GetColumnBool("IsScheduleResourcesAll"); }
            set
            {
                // All, Scheduled and None form a three-way radio group. Only a true assignment
                // takes effect, and it clears the other two.
                if (value)
                {
                    if (SetColumnValueDirect("IsScheduleResourcesAll", value))
                    {
                        SetColumnValueDirect("IsScheduleResourcesScheduled", false);
                        SetColumnValueDirect("IsScheduleResourcesNone", false);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether ... scheduled LIs.
        /// </summary>
        [DatabaseColumn("IsScheduleResourcesScheduled", SqlDbType.Bit, 1)]
        public bool IsScheduleResourcesScheduled
        {
            get { return GetColumnBool("IsScheduleResourcesScheduled"); }
            set
            {
                // Same three-way rule: setting true clears All and None, and setting false is
                // ignored.
                if (value)
                {
                    if (SetColumnValueDirect("IsScheduleResourcesScheduled", value))
                    {
                        SetColumnValueDirect("IsScheduleResourcesAll", false);
                        SetColumnValueDirect("IsScheduleResourcesNone", false);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether ... no LIs.
        /// </summary>
        [DatabaseColumn("IsScheduleResourcesNone", SqlDbType.Bit, 1)]
        public bool IsScheduleResourcesNone
        {
            get { return GetColumnBool("IsScheduleResourcesNone"); }
            set
            {
                // Same three-way rule. Choosing None also turns IsScheduleResourceTypesEnabled
                // off, which disables the resource-type fields and plug-day options that depend on
                // it.
                if (value)
                {
                    if (SetColumnValueDirect("IsScheduleResourcesNone", value))
                    {
                        SetColumnValueDirect("IsScheduleResourcesAll", false);
                        SetColumnValueDirect("IsScheduleResourcesScheduled", false);
                    }
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether to show the "Resource Types" group.
        /// </summary>
        public bool IsScheduleResourceTypesEnabled => !IsScheduleResourcesNone;

        /// <summary>
        /// Gets or sets the labor resource type.
        /// </summary>
        [DatabaseColumn("ScheduleLaborType", SqlDbType.Int, 1, EnablingProperty = "IsScheduleResourceTypesEnabled")]
        public int ScheduleLaborType
        {
            get { return GetColumnInt("ScheduleLaborType"); }
            set { SetColumnValueDirect("ScheduleLaborType", value); }
        }

        /// <summary>
        /// Gets or sets the construction equipment resource type.
        /// </summary>
        [DatabaseColumn("ScheduleConstructionEquipmentType", SqlDbType.Int, 1, EnablingProperty = "IsScheduleResourceTypesEnabled")]
        public int ScheduleConstructionEquipmentType
        {
            get { return GetColumnInt("ScheduleConstructionEquipmentType"); }
            set { SetColumnValueDirect("ScheduleConstructionEquipmentType", value); }
        }

        /// <summary>
        /// Gets or sets the rented construction equipment resource type.
        /// </summary>
        [DatabaseColumn("ScheduleRentedConstructionEquipmentType", SqlDbType.Int, 1, EnablingProperty = "IsScheduleResourceTypesEnabled")]
        public int ScheduleRentedConstructionEquipmentType
        {
            get { return GetColumnInt("ScheduleRentedConstructionEquipmentType"); }
            set { SetColumnValueDirect("ScheduleRentedConstructionEquipmentType", value); }
        }

        /// <summary>
        /// Gets or sets the installed material resource type.
        /// </summary>
        [DatabaseColumn("ScheduleInstalledMaterialType", SqlDbType.Int, 1, EnablingProperty = "IsScheduleResourceTypesEnabled")]
        public int ScheduleInstalledMaterialType
        {
            get { return GetColumnInt("ScheduleInstalledMaterialType"); }
            set { SetColumnValueDirect("ScheduleInstalledMaterialType", value); }
        }

        /// <summary>
        /// Gets or sets the installed equipment resource type.
        /// </summary>
        [DatabaseColumn("ScheduleInstalledEquipmentType", SqlDbType.Int, 1, EnablingProperty = "IsScheduleResourceTypesEnabled")]
        public int ScheduleInstalledEquipmentType
        {
            get { return GetColumnInt("ScheduleInstalledEquipmentType"); }
            set { SetColumnValueDirect("ScheduleInstalledEquipmentType", value); }
        }

        /// <summary>
        /// Gets or sets the supplies resource type.
        /// </summary>
        [DatabaseColumn("ScheduleSuppliesType", SqlDbType.Int, 1, EnablingProperty = "IsScheduleResourceTypesEnabled")]
        public int ScheduleSuppliesType
        {
            get { return GetColumnInt("ScheduleSuppliesType"); }
            set { SetColumnValueDirect("ScheduleSuppliesType", value); }
        }

        /// <summary>
        /// Gets or sets the unique resource type.
        /// </summary>
        [DatabaseColumn("ScheduleUniqueType", SqlDbType.Int, 1, EnablingProperty = "IsScheduleResourceTypesEnabled")]
        public int ScheduleUniqueType
        {
            get { return GetColumnInt("ScheduleUniqueType"); }
            set { SetColumnValueDirect("ScheduleUniqueType", value); }
        }

        /// <summary>
        /// Gets or sets the labor resource type.
        /// </summary>
        [DatabaseColumn("ScheduleLaborTypeText", SqlDbType.NVarChar, 50, IsDatabaseColumn = false, UsePredefinedValues = true, IsLocalized = true, IsNullAllowed = false, EnablingProperty = "IsScheduleResourceTypesEnabled")]
        public string ScheduleLaborTypeText
        {
            // The text is derived from the integer column; assigning it goes through the integer
            // property, so the conversion helper decides which stored code a caption maps to.
            get { return DrarotroScheduleHelper.GetScheduleResourceTypeText(GetColumnInt("ScheduleLaborType")); }
            set { ScheduleLaborType = DrarotroScheduleHelper.GetScheduleResourceType(value); }
        }

        /// <summary>
        /// Gets or sets the construction equipment resource type.
        /// </summary>
        [DatabaseColumn("ScheduleConstructionEquipmentTypeText", SqlDbType.NVarChar, 50, IsDatabaseColumn = false, UsePredefinedValues = true, IsLocalized = true, IsNullAllowed = false, EnablingProperty = "IsScheduleResourceTypesEnabled")]
        public string ScheduleConstructionEquipmentTypeText
        {
            get { return DrarotroScheduleHelper.GetScheduleResourceTypeText(GetColumnInt("ScheduleConstructionEquipmentType")); }
            set { ScheduleConstructionEquipmentType = DrarotroScheduleHelper.GetScheduleResourceType(value); }
        }

        /// <summary>
        /// Gets or sets the rented construction equipment resource type.
        /// </summary>
        [DatabaseColumn("ScheduleRentedConstructionEquipmentTypeText", SqlDbType.NVarChar, 50, IsDatabaseColumn = false, UsePredefinedValues = true, IsLocalized = true, IsNullAllowed = false, EnablingProperty = "IsScheduleResourceTypesEnabled")]
        public string ScheduleRentedConstructionEquipmentTypeText
        {
            get { return DrarotroScheduleHelper.GetScheduleResourceTypeText(GetColumnInt("ScheduleRentedConstructionEquipmentType")); }
            set { ScheduleRentedConstructionEquipmentType = DrarotroScheduleHelper.GetScheduleResourceType(value); }
        }

        /// <summary>
        /// Gets or sets the installed material resource type.
        /// </summary>
        [DatabaseColumn("ScheduleInstalledMaterialTypeText", SqlDbType.NVarChar, 50, IsDatabaseColumn = false, UsePredefinedValues = true, IsLocalized = true, IsNullAllowed = false, EnablingProperty = "IsScheduleResourceTypesEnabled")]
        public string ScheduleInstalledMaterialTypeText
        {
            get { return DrarotroScheduleHelper.GetScheduleResourceTypeText(GetColumnInt("ScheduleInstalledMaterialType")); }
            set { ScheduleInstalledMaterialType = DrarotroScheduleHelper.GetScheduleResourceType(value); }
        }

        /// <summary>
        /// Gets or sets the installed equipment resource type.
        /// </summary>
        [DatabaseColumn("ScheduleInstalledEquipmentTypeText", SqlDbType.NVarChar, 50, IsDatabaseColumn = false, UsePredefinedValues = true, IsLocalized = true, IsNullAllowed = false, EnablingProperty = "IsScheduleResourceTypesEnabled")]
        public string ScheduleInstalledEquipmentTypeText
        {
            get { return DrarotroScheduleHelper.GetScheduleResourceTypeText(GetColumnInt("ScheduleInstalledEquipmentType")); }
            set { ScheduleInstalledEquipmentType = DrarotroScheduleHelper.GetScheduleResourceType(value); }
        }

        /// <summary>
        /// Gets or sets the supplies resource type.
        /// </summary>
        [DatabaseColumn("ScheduleSuppliesTypeText", SqlDbType.NVarChar, 50, IsDatabaseColumn = false, UsePredefinedValues = true, IsLocalized = true, IsNullAllowed = false, EnablingProperty = "IsScheduleResourceTypesEnabled")]
        public string ScheduleSuppliesTypeText
        {
            get { return DrarotroScheduleHelper.GetScheduleResourceTypeText(GetColumnInt("ScheduleSuppliesType")); }
            set { ScheduleSuppliesType = DrarotroScheduleHelper.GetScheduleResourceType(value); }
        }

        /// <summary>
        /// Gets or sets the unique resource type.
        /// </summary>
        [DatabaseColumn("ScheduleUniqueTypeText", SqlDbType.NVarChar, 50, IsDatabaseColumn = false, UsePredefinedValues = true, IsLocalized = true, IsNullAllowed = false, EnablingProperty = "IsScheduleResourceTypesEnabled")]
        public string ScheduleUniqueTypeText
        {
            get { return DrarotroScheduleHelper.GetScheduleResourceTypeText(GetColumnInt("ScheduleUniqueType")); }
            set { ScheduleUniqueType = DrarotroScheduleHelper.GetScheduleResourceType(value); }
        }

        /// <summary>
        /// Gets a value indicating whether assigned labor resources are scheduled.
        /// </summary>
        [DatabaseColumn("IsScheduleLabor", SqlDbType.Bit, 1, IsDatabaseColumn = false)]
        public bool IsScheduleLabor
        {
            // A resource kind counts as scheduled whenever its type is anything other than None;
            // the flag has no column of its own.
            get { return ScheduleLaborType != (int)DrarotroScheduleHelper.ScheduleResourceType.None; }
        }

        /// <summary>
        /// Gets a value indicating whether assigned construction equipment resources are scheduled.
        /// </summary>
        [DatabaseColumn("IsScheduleConstructionEquipment", SqlDbType.Bit, 1, IsDatabaseColumn = false)]
        public bool IsScheduleConstructionEquipment
        {
            get { return ScheduleConstructionEquipmentType != (int)DrarotroScheduleHelper.ScheduleResourceType.None; }
        }

        /// <summary>
        /// Gets a value indicating whether assigned rented construction equipment resources are scheduled.
        /// </summary>
        [DatabaseColumn("IsScheduleRentedConstructionEquipment", SqlDbType.Bit, 1, IsDatabaseColumn = false)]
        public bool IsScheduleRentedConstructionEquipment
        {
            get { return ScheduleRentedConstructionEquipmentType != (int)DrarotroScheduleHelper.ScheduleResourceType.None; }
        }

        /// <summary>
        /// Gets a value indicating whether assigned installed material resources are scheduled.
        /// </summary>
        [DatabaseColumn("IsScheduleInstalledMaterial", SqlDbType.Bit, 1, IsDatabaseColumn = false)]
        public bool IsScheduleInstalledMaterial
        {
            get { return ScheduleInstalledMaterialType != (int)DrarotroScheduleHelper.ScheduleResourceType.None; }
        }

        /// <summary>
        /// Gets a value indicating whether assigned installed equipment resources are scheduled.
        /// </summary>
        [DatabaseColumn("IsScheduleInstalledEquipment", SqlDbType.Bit, 1, IsDatabaseColumn = false)]
        public bool IsScheduleInstalledEquipment
        {
            get { return ScheduleInstalledEquipmentType != (int)DrarotroScheduleHelper.ScheduleResourceType.None; }
        }

        /// <summary>
        /// Gets a value indicating whether assigned supplies resources are scheduled.
        /// </summary>
        [DatabaseColumn("IsScheduleSupplies", SqlDbType.Bit, 1, IsDatabaseColumn = false)]
        public bool IsScheduleSupplies
        {
            get { return ScheduleSuppliesType != (int)DrarotroScheduleHelper.ScheduleResourceType.None; }
        }

        /// <summary>
        /// Gets a value indicating whether assigned unique resources are scheduled.
        /// </summary>
        [DatabaseColumn("IsScheduleUnique", SqlDbType.Bit, 1, IsDatabaseColumn = false)]
        public bool IsScheduleUnique
        {
            get { return ScheduleUniqueType != (int)DrarotroScheduleHelper.ScheduleResourceType.None; }
        }

        #region costs

        /// <summary>
        /// Gets or sets a value indicating whether to schedule costs for labor resources.
        /// </summary>
        [DatabaseColumn("IsScheduleLaborCosts", SqlDbType.Bit, 1, EnablingProperty = "ScheduleLaborType")]
        public bool IsScheduleLaborCosts
        {
            // The cost flags are enabled by the integer type properties, not by the boolean Is...
            // flags, so their enablement follows the type values.
            get { return GetColumnBool("IsScheduleLaborCosts"); }
            set { SetColumnValueDirect("IsScheduleLaborCosts", value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to schedule costs for construction equipment resources.
        /// </summary>
        [DatabaseColumn("IsScheduleConstructionEquipmentCosts", SqlDbType.Bit, 1, EnablingProperty = "ScheduleConstructionEquipmentType")]
        public bool IsScheduleConstructionEquipmentCosts
        {
            get { return GetColumnBool("IsScheduleConstructionEquipmentCosts"); }
            set { SetColumnValueDirect("IsScheduleConstructionEquipmentCosts", value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to schedule costs for rented construction equipment resources.
        /// </summary>
        [DatabaseColumn("IsScheduleRentedConstructionEquipmentCosts", SqlDbType.Bit, 1, EnablingProperty = "ScheduleRentedConstructionEquipmentType")]
        public bool IsScheduleRentedConstructionEquipmentCosts
        {
            get { return GetColumnBool("IsScheduleRentedConstructionEquipmentCosts"); }
            set { SetColumnValueDirect("IsScheduleRentedConstructionEquipmentCosts", value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to schedule costs for installed material resources.
        /// </summary>
        [DatabaseColumn("IsScheduleInstalledMaterialCosts", SqlDbType.Bit, 1, EnablingProperty = "ScheduleInstalledMaterialType")]
        public bool IsScheduleInstalledMaterialCosts
        {
            get { return GetColumnBool("IsScheduleInstalledMaterialCosts"); }
            set { SetColumnValueDirect("IsScheduleInstalledMaterialCosts", value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to schedule costs for installed equipment resources.
        /// </summary>
        [DatabaseColumn("IsScheduleInstalledEquipmentCosts", SqlDbType.Bit, 1, EnablingProperty = "ScheduleInstalledEquipmentType")]
        public bool IsScheduleInstalledEquipmentCosts
        {
            get { return GetColumnBool("IsScheduleInstalledEquipmentCosts"); }
            set { SetColumnValueDirect("IsScheduleInstalledEquipmentCosts", value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to schedule costs for supplies resources.
        /// </summary>
        [DatabaseColumn("IsScheduleSuppliesCosts", SqlDbType.Bit, 1, EnablingProperty = "ScheduleSuppliesType")]
        public bool IsScheduleSuppliesCosts
        {
            get { return GetColumnBool("IsScheduleSuppliesCosts"); }
            set { SetColumnValueDirect("IsScheduleSuppliesCosts", value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to schedule costs for unique resources.
        /// </summary>
        [DatabaseColumn("IsScheduleUniqueCosts", SqlDbType.Bit, 1, EnablingProperty = "ScheduleUniqueType")]
        public bool IsScheduleUniqueCosts
        {
            get { return GetColumnBool("IsScheduleUniqueCosts"); }
            set { SetColumnValueDirect("IsScheduleUniqueCosts", value); }
        }

        #endregion costs

        #region Drarotro Settings

        /// <summary>
        /// Gets or sets a value indicating whether to do expense budgeting from the schedule.
        /// </summary>
        [DatabaseColumn("IsScheduleBudgetedCosts", SqlDbType.Bit, 1)]
        public bool IsScheduleBudgetedCosts
        {
            // The expense category columns below are enabled only while expense budgeting from the
            // schedule is on.
            get { return GetColumnBool("IsScheduleBudgetedCosts"); }
            set { SetColumnValueDirect("IsScheduleBudgetedCosts", value); }
        }

        /// <summary>
        /// Gets or sets the labor cost category.
        /// </summary>
        [DatabaseColumn("DrarotroExpenseCategoryLabor", SqlDbType.NVarChar, 200, UsePredefinedValues = true, IsLocalized = true, EnablingProperty = "IsScheduleBudgetedCosts")]
        public string DrarotroExpenseCategoryLabor
        {
            // The column stores the cost category name, and the property exposes the expense
            // caption. The setter converts a caption back to a name, so the caption and the name
            // must convert both ways for a value to survive a save and reload.
            get { return DrarotroScheduleHelper.GetExpenseCaptionFromCostCategoryName(GetColumnString("DrarotroExpenseCategoryLabor")); }
            set { SetColumnValueDirect("DrarotroExpenseCategoryLabor", DrarotroScheduleHelper.GetCostCategoryNameFromExpenseCaption(value)); }
        }

        /// <summary>
        /// Gets or sets the owned equipment cost category.
        /// </summary>
        [DatabaseColumn("DrarotroExpenseCategoryOwnedEquipment", SqlDbType.NVarChar, 200, UsePredefinedValues = true, IsLocalized = true, EnablingProperty = "IsScheduleBudgetedCosts")]
        public string DrarotroExpenseCategoryOwnedEquipment
        {
            get { return DrarotroScheduleHelper.GetExpenseCaptionFromCostCategoryName(GetColumnString("DrarotroExpenseCategoryOwnedEquipment")); }
            set { SetColumnValueDirect("DrarotroExpenseCategoryOwnedEquipment", DrarotroScheduleHelper.GetCostCategoryNameFromExpenseCaption(value)); }
        }

        /// <summary>
        /// Gets or sets the rented equipment cost category.
        /// </summary>
        [DatabaseColumn("DrarotroExpenseCategoryRentedEquipment", SqlDbType.NVarChar, 200, UsePredefinedValues = true, IsLocalized = true, EnablingProperty = "IsScheduleBudgetedCosts")]
        public string DrarotroExpenseCategoryRentedEquipment
        {
            get { return DrarotroScheduleHelper.GetExpenseCaptionFromCostCategoryName(GetColumnString("DrarotroExpenseCategoryRentedEquipment")); }
            set { SetColumnValueDirect("DrarotroExpenseCategoryRentedEquipment", DrarotroScheduleHelper.GetCostCategoryNameFromExpenseCaption(value)); }
        }

        /// <summary>
        /// Gets or sets the supplies cost category.
        /// </summary>
        [DatabaseColumn("DrarotroExpenseCategorySupplies", SqlDbType.NVarChar, 200, UsePredefinedValues = true, IsLocalized = true, EnablingProperty = "IsScheduleBudgetedCosts")]
        public string DrarotroExpenseCategorySupplies
        {
            get { return DrarotroScheduleHelper.GetExpenseCaptionFromCostCategoryName(GetColumnString("DrarotroExpenseCategorySupplies")); }
            set { SetColumnValueDirect("DrarotroExpenseCategorySupplies", DrarotroScheduleHelper.GetCostCategoryNameFromExpenseCaption(value)); }
        }

        #endregion Drarotro Settings

        #endregion Schedule CostSettings
    }
}
