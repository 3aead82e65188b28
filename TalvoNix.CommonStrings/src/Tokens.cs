/*
 * Collects fixed strings in nested static classes grouped by use: branding and product names,
 * database defaults and names, folder names and file extensions, registry paths, service ports,
 * setting keys, a storage container, a wait handle name, a base address and job table column
 * names. Every member is a const string, so its value is copied into each assembly that reads it
 * at build time, and a changed value reaches those assemblies only when they are rebuilt. A value
 * that names something stored outside the code, such as a column, file or registry key, stops
 * matching earlier data once changed.
 */
namespace TalvoNix.CommonStrings
{
    /// <summary>
    /// Fixed names shared by the whole product: product and company names, database, folder and file
    /// names, registry keys, ports and setting keys.
    /// </summary>
    public static class Tokens
    {
        /// <summary>
        /// One constant, the company name, kept apart from the product names below.
        /// </summary>
        public static class Branding
        {
            public const string CompanyName = "TalvoNix";
        }

        /// <summary>
        /// Names come in pairs of a full and a short form; in the last pair both forms are the same
        /// text.
        /// </summary>
        public static class Components
        {
            public const string ProductNameEstimate = "TalvoNix Estimate";
            public const string ProductNameShortEstimate = "Estimate";
            public const string ProductNameAPI = "TalvoNix Estimate API";
            public const string ProductNameAPIShort = "Estimate API";
            public const string ProductNameCloudIntegration = "LormeZa";
            public const string ProductNameCloudIntegrationShort = "LormeZa";
        }

        public static class Database
        {
            /// <summary>
            /// '(local)' is the SQL Server name for the server on this machine; written as
            /// host\instance with DefaultInstanceNameEstimate, it reaches that named instance.
            /// </summary>
            public const string DefaultHostNameEstimate = "(local)";
            public const string DefaultInstanceNameEstimate = "ESTIMATE";
            /// <summary>
            /// Follows the Windows service naming of a SQL Server named instance, MSSQL$ plus the
            /// instance name, so it must change together with DefaultInstanceNameEstimate.
            /// </summary>
            public const string DefaultServiceNameEstimate = "MSSQL$ESTIMATE";
            public const string DefaultUserNameEstimate = "EstimateUser";
            public const string DefaultPasswordEstimate = "EstimateUser";
            /// <summary>
            /// The SQL Server system database, present on every server, unlike the named databases
            /// that follow.
            /// </summary>
            public const string DatabaseNameMaster = "master";
            public const string DatabaseNameBidMaster = "BidMaster";
            public const string DatabaseNameWarehouse = "HDWarehouse";
            /// <summary>
            /// Member and value differ in wording: code refers to the member, and the server to the
            /// value.
            /// </summary>
            public const string DatabaseNameJobConsolidation = "HDExecute";
        }

        public static class FoldersAndFiles
        {
            /// <summary>
            /// An assembly name without a file extension.
            /// </summary>
            public const string EstimateAssemblyName = "Estimate";
            public const string FileNameConfiguration = "Configuration.xml";
            /// <summary>
            /// Folder names are plain names with no separators, so each must be joined to a base
            /// folder before use.
            /// </summary>
            public const string FolderNameJobs = "Jobs";
            public const string FolderNameTemplates = "Templates";
            public const string FolderNameAttachments = "Attachments";
            public const string FolderNameCachedJobs = "CachedJobs";
            public const string FolderNameTemp = "Temp";
            public const string FolderNameUpgradeBackup = "UpgradeBackup";
            public const string FolderNameJobSnapshots = "JobSnapshots";
            /// <summary>
            /// Extensions keep their leading dot, the same form Path.GetExtension returns, so they
            /// compare directly with its result.
            /// </summary>
            public const string FileExtensionTemp = ".tmp";
            /// <summary>
            /// The extensions SQL Server uses for a database's primary data file and its log file.
            /// </summary>
            public const string FileExtensionDatabaseDataFile = ".mdf";
            public const string FileExtensionDatabaseLogFile = ".ldf";
            /// <summary>
            /// The extension of a SQL Server exported database package.
            /// </summary>
            public const string FileExtensionDatabaseBacpac = ".bacpac";
            /// <summary>
            /// Archive extensions. Each cloud form adds a trailing c, as .hdz becomes .hdzc and
            /// .hdt becomes .hdtc, while the library archive has a cloud form only.
            /// </summary>
            public const string FileExtensionJobArchive = ".hdz";
            public const string FileExtensionTemplateJobArchive = ".hdt";
            public const string FileExtensionCloudJobArchive = ".hdzc";
            public const string FileExtensionCloudTemplateJobArchive = ".hdtc";
            public const string FileExtensionCloudLibraryArchive = ".hdlc";
        }

        public static class Registry
        {
            /// <summary>
            /// Verbatim strings, so each backslash is a separator within the subkey path. The
            /// framework key sits beneath the company key, and neither names a hive, which the
            /// caller chooses.
            /// </summary>
            public const string SubKeyCompany = @"SOFTWARE\TalvoNix";
            public const string SubKeyFramework = @"SOFTWARE\TalvoNix\Framework";
            /// <summary>
            /// A value name, not a subkey path.
            /// </summary>
            public const string KeyValueNameLogLevel = "LogLevel";
        }

        public static class Services
        {
            /// <summary>
            /// Ports are kept as strings, so they can be appended to a host as they are and must be
            /// parsed wherever a number is needed.
            /// </summary>
            public const string DefaultBIDServerPort = "8004";
            public const string DefaultLicenseServerPort = "8010";
        }

        /// <summary>
        /// Key names for application settings. Each member adds Key to its value, so
        /// IsRequestLoggingEnabledKey looks up IsRequestLoggingEnabled.
        /// </summary>
        public static class EstimateAppSettingKeys
        {
            public const string IsRequestLoggingEnabledKey = "IsRequestLoggingEnabled";
            /// <summary>
            /// Only this key states its unit, seconds, in its name; the retry delays do not.
            /// </summary>
            public const string SqlLongRunningCommandTimeoutSecondsKey = "SqlLongRunningCommandTimeoutSeconds";
            public const string MiteTecLoadLockedJobRetryDelayKey = "MiteTecLoadLockedJobRetryDelay";
            public const string MiteTecLoadLockedJobMaxRetriesKey = "MiteTecLoadLockedJobMaxRetries";
            public const string MiteTecLoadFailedJobRetryDelayKey = "MiteTecLoadFailedJobRetryDelay";
        }

        public static class BlobStorageContainers
        {
            /// <summary>
            /// A storage container name. It is lower case, as blob storage container names must be,
            /// and archives stored under it are found only by this exact name.
            /// </summary>
            public const string ArchiveContainerName = "archives";
        }

        public static class InterprocessSynchronization
        {
            /// <summary>
            /// A named wait handle is shared by every process that opens the same name, so this
            /// string must match in each process that signals or waits on the event.
            /// </summary>
            public const string LauncherEventWaitHandleName = "TalvoNixEstimateLauncherEvent";
        }

        public static class Uris
        {
            /// <summary>
            /// The value ends in a slash, so when it is used as a base Uri a relative path is added
            /// beneath it instead of replacing its last segment.
            /// </summary>
            public const string DefaultCommonNavigationUrl = "http://localhost/";
        }

        /// <summary>Column names of the job database tables.</summary>
        public static class DatabaseTableColumnNames
        {
            /// <summary>
            /// Each value here is spelled exactly as its member, so nameof would give the same
            /// text. What counts is that the value matches the column in the database, not merely
            /// the member.
            /// </summary>
            public static class CostItems
            {
                public const string PhaseCode = "PhaseCode";
            }

            /// <summary>
            /// Members are in ordinal alphabetical order, which is why YouReleaseAtEnd comes before
            /// YourReleaseDate; a new column belongs at its place in that order.
            /// </summary>
            public static class Jobs
            {
                public const string BaseCurrencyName = "BaseCurrencyName";
                /// <summary>
                /// Benchmark settings come in groups: account, cost item and job filters for
                /// as-built and as-estimated data, and High, Low and Med triples for flag colors,
                /// percentages and standard deviations.
                /// </summary>
                public const string BenchmarkAccountFilter = "BenchmarkAccountFilter";
                public const string BenchmarkAsBuiltAccountFilter = "BenchmarkAsBuiltAccountFilter";
                public const string BenchmarkAsBuiltCostItemFilter = "BenchmarkAsBuiltCostItemFilter";
                public const string BenchmarkAsBuiltJobFilter = "BenchmarkAsBuiltJobFilter";
                public const string BenchmarkAsEstimatedAccountFilter = "BenchmarkAsEstimatedAccountFilter";
                public const string BenchmarkAsEstimatedCostItemFilter = "BenchmarkAsEstimatedCostItemFilter";
                public const string BenchmarkAsEstimatedJobFilter = "BenchmarkAsEstimatedJobFilter";
                public const string BenchmarkDataPointsMinimum = "BenchmarkDataPointsMinimum";
                public const string BenchmarkDataSourceAsBuilt = "BenchmarkDataSourceAsBuilt";
                public const string BenchmarkDataSourceAsEstimated = "BenchmarkDataSourceAsEstimated";
                public const string BenchmarkFlagColorHigh = "BenchmarkFlagColorHigh";
                public const string BenchmarkFlagColorLow = "BenchmarkFlagColorLow";
                public const string BenchmarkFlagColorMed = "BenchmarkFlagColorMed";
                public const string BenchmarkFlagPercentHigh = "BenchmarkFlagPercentHigh";
                public const string BenchmarkFlagPercentLow = "BenchmarkFlagPercentLow";
                public const string BenchmarkFlagPercentMed = "BenchmarkFlagPercentMed";
                public const string BenchmarkFlagStdDevHigh = "BenchmarkFlagStdDevHigh";
                public const string BenchmarkFlagStdDevLow = "BenchmarkFlagStdDevLow";
                public const string BenchmarkFlagStdDevMed = "BenchmarkFlagStdDevMed";
                public const string BenchmarkItemFilter = "BenchmarkItemFilter";
                public const string BenchmarkJobFilter = "BenchmarkJobFilter";
                public const string BenchmarkXAxisField = "BenchmarkXAxisField";
                public const string BenchmarkYAxisField = "BenchmarkYAxisField";
                public const string CashUsesPayQuantity = "CashUsesPayQuantity";
                public const string CostContributionWeightedById = "CostContributionWeightedById";
                public const string CostTimingForResources = "CostTimingForResources";
                /// <summary>
                /// The cash flow calculator reads these as the job's DaysBeforeCashPaid and
                /// DaysBeforeCashReceived. A cost spent on day 10 with 30 days before paid counts
                /// as cash out on day 40, and its share of revenue arrives DaysBeforeCashReceived
                /// days after day 10.
                /// </summary>
                public const string DaysBeforeCashPaid = "DaysBeforeCashPaid";
                public const string DaysBeforeCashReceived = "DaysBeforeCashReceived";
                /// <summary>
                /// Ten columns, one for each expense category, including Undefined and one custom
                /// category.
                /// </summary>
                public const string DrarotroExpenseCategoryAllowance = "DrarotroExpenseCategoryAllowance";
                public const string DrarotroExpenseCategoryCustomCategory1 = "DrarotroExpenseCategoryCustomCategory1";
                public const string DrarotroExpenseCategoryFees = "DrarotroExpenseCategoryFees";
                public const string DrarotroExpenseCategoryLabor = "DrarotroExpenseCategoryLabor";
                public const string DrarotroExpenseCategoryMaterials = "DrarotroExpenseCategoryMaterials";
                public const string DrarotroExpenseCategoryOwnedEquipment = "DrarotroExpenseCategoryOwnedEquipment";
                public const string DrarotroExpenseCategoryRentedEquipment = "DrarotroExpenseCategoryRentedEquipment";
                public const string DrarotroExpenseCategorySubcontract = "DrarotroExpenseCategorySubcontract";
                public const string DrarotroExpenseCategorySupplies = "DrarotroExpenseCategorySupplies";
                public const string DrarotroExpenseCategoryUndefined = "DrarotroExpenseCategoryUndefined";
                public const string ExcludeMaintenanceFromPlannedManHours = "ExcludeMaintenanceFromPlannedManHours";
                public const string IsBenchmarkAsBuilt = "IsBenchmarkAsBuilt";
                public const string IsBenchmarkAsEstimated = "IsBenchmarkAsEstimated";
                public const string IsBenchmarkAverageWeighted = "IsBenchmarkAverageWeighted";
                public const string IsBenchmarkCostPerUnit = "IsBenchmarkCostPerUnit";
                public const string IsBenchmarkFlagStandardDeviation = "IsBenchmarkFlagStandardDeviation";
                public const string IsBenchmarkManHoursPerUnit = "IsBenchmarkManHoursPerUnit";
                public const string IsBenchmarkUnitsPerManHour = "IsBenchmarkUnitsPerManHour";
                public const string IsEarnedToDateValueCappedByBudget = "IsEarnedToDateValueCappedByBudget";
                public const string IsForecastMethodRestrictionAllowed = "IsForecastMethodRestrictionAllowed";
                public const string IsForecastProfitBasedOnCurrentUnitProfits = "IsForecastProfitBasedOnCurrentUnitProfits";
                public const string IsForecastProfitBasedOnForecastPrice = "IsForecastProfitBasedOnForecastPrice";
                public const string IsJobTrackingActive = "IsJobTrackingActive";
                public const string IsMaintenanceShiftArrangementsCostItem = "IsMaintenanceShiftArrangementsCostItem";
                public const string IsMaintenanceShiftArrangementsCustom = "IsMaintenanceShiftArrangementsCustom";
                public const string IsMaintenanceShiftArrangementsStandard = "IsMaintenanceShiftArrangementsStandard";
                public const string IsOriginalBudgetEstablished = "IsOriginalBudgetEstablished";
                public const string IsPercentCompleteByCostContribution = "IsPercentCompleteByCostContribution";
                public const string IsPercentCompleteByCurrentEstimate = "IsPercentCompleteByCurrentEstimate";
                public const string IsPercentCompleteByManHourContribution = "IsPercentCompleteByManHourContribution";
                /// <summary>
                /// Seven of these flags, from ConstructionEquipment to Unique, have a matching
                /// Schedule…Type column further down; a flag and its type column go together.
                /// </summary>
                public const string IsScheduleBudgetedCosts = "IsScheduleBudgetedCosts";
                public const string IsScheduleCalendars = "IsScheduleCalendars";
                public const string IsScheduleConstructionEquipment = "IsScheduleConstructionEquipment";
                public const string IsScheduleInstalledEquipment = "IsScheduleInstalledEquipment";
                public const string IsScheduleInstalledMaterial = "IsScheduleInstalledMaterial";
                public const string IsScheduleJobStartDate = "IsScheduleJobStartDate";
                public const string IsScheduleLabor = "IsScheduleLabor";
                public const string IsSchedulePhysicalPercentComplete = "IsSchedulePhysicalPercentComplete";
                public const string IsScheduleRentedConstructionEquipment = "IsScheduleRentedConstructionEquipment";
                public const string IsScheduleResourcesAccountCodes = "IsScheduleResourcesAccountCodes";
                public const string IsScheduleResourcesNone = "IsScheduleResourcesNone";
                public const string IsScheduleResourcesUsingPlugDays = "IsScheduleResourcesUsingPlugDays";
                public const string IsScheduleRollUpPlugDaysLongest = "IsScheduleRollUpPlugDaysLongest";
                public const string IsScheduleSuperiors = "IsScheduleSuperiors";
                public const string IsScheduleSupplies = "IsScheduleSupplies";
                public const string IsScheduleTag1 = "IsScheduleTag1";
                public const string IsScheduleUnique = "IsScheduleUnique";
                public const string IsSnapshot = "IsSnapshot";
                /// <summary>
                /// Three flags, one for each way indirect costs are spread: by direct cost
                /// contribution, by individual cost category or by top-level cost category.
                /// </summary>
                public const string IsSpreadingIndirectCostsByDirectCostContribution = "IsSpreadingIndirectCostsByDirectCostContribution";
                public const string IsSpreadingIndirectCostsByIndividualCostCategory = "IsSpreadingIndirectCostsByIndividualCostCategory";
                public const string IsSpreadingIndirectCostsByTopLevelCostCategory = "IsSpreadingIndirectCostsByTopLevelCostCategory";
                public const string IsTempJob = "IsTempJob";
                public const string IsTrackingAllowedForAnyItem = "IsTrackingAllowedForAnyItem";
                public const string IsTrackingByAccount = "IsTrackingByAccount";
                public const string IsUsingCbsCodes = "IsUsingCbsCodes";
                public const string IsUsingPhaseCodes = "IsUsingPhaseCodes";
                public const string LastSaved = "LastSaved";
                /// <summary>
                /// Maintenance pay hours, work hours and three wage scales mirror the plain
                /// PayHoursPerShift, WorkHoursPerShift and WageScale1 to 3 columns below.
                /// </summary>
                public const string MaintenancePayHoursPerShift = "MaintenancePayHoursPerShift";
                public const string MaintenanceWageScale1 = "MaintenanceWageScale1";
                public const string MaintenanceWageScale2 = "MaintenanceWageScale2";
                public const string MaintenanceWageScale3 = "MaintenanceWageScale3";
                public const string MaintenanceWorkHoursPerShift = "MaintenanceWorkHoursPerShift";
                public const string ManHourContributionWeightedById = "ManHourContributionWeightedById";
                public const string OptDistrictOfficeTagUID = "OptDistrictOfficeTagUID";
                public const string OptEstimatorTagUID = "OptEstimatorTagUID";
                public const string OptSalesOfficeTagUID = "OptSalesOfficeTagUID";
                /// <summary>
                /// Release settings come as an at-end flag and a date for each side. The second
                /// side's members are spelled You and Your, and the values must keep those
                /// spellings to match the columns.
                /// </summary>
                public const string OwnerReleaseAtEnd = "OwnerReleaseAtEnd";
                public const string OwnerReleaseDate = "OwnerReleaseDate";
                public const string PayHoursPerShift = "PayHoursPerShift";
                public const string PhaseCodeStartingNumber = "PhaseCodeStartingNumber";
                public const string ProtectionPassword = "ProtectionPassword";
                /// <summary>
                /// Schedule is a column of its own, besides the Schedule…Type columns that follow.
                /// </summary>
                public const string Schedule = "Schedule";
                public const string ScheduleConstructionEquipmentType = "ScheduleConstructionEquipmentType";
                public const string ScheduleInstalledEquipmentType = "ScheduleInstalledEquipmentType";
                public const string ScheduleInstalledMaterialType = "ScheduleInstalledMaterialType";
                public const string ScheduleLaborType = "ScheduleLaborType";
                public const string ScheduleRentedConstructionEquipmentType = "ScheduleRentedConstructionEquipmentType";
                public const string ScheduleSuppliesType = "ScheduleSuppliesType";
                public const string ScheduleUniqueType = "ScheduleUniqueType";
                public const string ShowMaintenanceLaborManHoursOnCbs = "ShowMaintenanceLaborManHoursOnCbs";
                /// <summary>
                /// Submission settings repeat the same seven suffixes for owner and for you: AtDay,
                /// AtDays, AtEnd, AtWeeks, Day, Days and Weeks.
                /// </summary>
                public const string SubmitToOwnerAtDay = "SubmitToOwnerAtDay";
                public const string SubmitToOwnerAtDays = "SubmitToOwnerAtDays";
                public const string SubmitToOwnerAtEnd = "SubmitToOwnerAtEnd";
                public const string SubmitToOwnerAtWeeks = "SubmitToOwnerAtWeeks";
                public const string SubmitToOwnerDay = "SubmitToOwnerDay";
                public const string SubmitToOwnerDays = "SubmitToOwnerDays";
                public const string SubmitToOwnerWeeks = "SubmitToOwnerWeeks";
                public const string SubmitToYouAtDay = "SubmitToYouAtDay";
                public const string SubmitToYouAtDays = "SubmitToYouAtDays";
                public const string SubmitToYouAtEnd = "SubmitToYouAtEnd";
                public const string SubmitToYouAtWeeks = "SubmitToYouAtWeeks";
                public const string SubmitToYouDay = "SubmitToYouDay";
                public const string SubmitToYouDays = "SubmitToYouDays";
                public const string SubmitToYouWeeks = "SubmitToYouWeeks";
                /// <summary>
                /// Three tag columns numbered 1 to 3; IsScheduleTag1 above names only the first of
                /// them.
                /// </summary>
                public const string Tag1 = "Tag1";
                public const string Tag2 = "Tag2";
                public const string Tag3 = "Tag3";
                public const string UniqueIdentifier = "UniqueIdentifier";
                public const string WageScale1 = "WageScale1";
                public const string WageScale2 = "WageScale2";
                public const string WageScale3 = "WageScale3";
                public const string WorkHoursPerShift = "WorkHoursPerShift";
                public const string YouReleaseAtEnd = "YouReleaseAtEnd";
                public const string YourReleaseDate = "YourReleaseDate";
            }
        }
    }
}
