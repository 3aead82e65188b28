/*
 * Keeps the single factory for job records: it creates jobs, finds them by code or UID, tracks
 * which are loaded, raises lifecycle events, upgrades old job data and stores each user's
 * recent-jobs list. Initialize must run first: it sets up the base factory, the Manual scheduler
 * and the localized captions; benchmark axis captions wait until BusinessObjectManager signals
 * Initialized. The creation paths follow one pattern. PrepareToCreateJob checks preconditions,
 * RequestJobLock locks the code, CreateJobCore runs on the business thread through RequestWork by
 * method name, and the job is then loaded, adjusted through the Remove* and ready events, and
 * saved. A failed creation deletes the half-built job, and a finally block always unlocks the
 * code. SQL work runs in the private or internal *Work methods, which
 * DataAccessManager.RequestDatabaseWork calls by name, so renaming any of them breaks the matching
 * request string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Data;
using System.Windows.Forms;

using TalvoNix.ActiveDirectoryServices;
using TalvoNix.CommonStrings;
using static TalvoNix.CommonStrings.Tokens;
using TalvoNix.DataAccess;
using TalvoNix.JobServices.BenchmarkServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;
using TalvoNix.NetworkServices.BidBuild.Common;

#pragma warning disable 0618

namespace TalvoNix.JobServices
{
	#region JobFactory

	/// <summary>
	/// Concrete factory for jobs.
	/// </summary>
	/// <remarks>
	/// <para>The JobFactory creates and manages Job objects.</para>
	/// </remarks>
	[Serializable]
	public class JobFactory : BusinessObjectFactory
	{
		/// <summary>
		/// Column-name constants for flags in the Jobs table; each value equals its column name,
		/// and several of these names also appear in the price-contributing list built in PostInit.
		/// </summary>
		public const string FIELD_Jobs_IsOriginalBudgetEstablished = "IsOriginalBudgetEstablished";
		public const string FIELD_Jobs_IsBusinessOverheadMarkup = "IsBusinessOverheadMarkup";
		public const string FIELD_Jobs_IsForecastProfitBasedOnForecastPrice = "IsForecastProfitBasedOnForecastPrice";
		public const string FIELD_Jobs_IsForecastProfitBasedOnCurrentUnitProfits = "IsForecastProfitBasedOnCurrentUnitProfits";

		/// <summary>Column names of the Jobs table.</summary>
		public static class Fields
		{
			/// <summary>
			/// Name of the pay-item lock column; OnPayItemLockedChanging looks up this column's
			/// caption when it records a refusal.
			/// </summary>
			public const string PayItemLocked = "PayItemLocked";
		}

		public const string BenchmarkDataSourceTypeNone = "None";
		public const string BenchmarkDataSourceTypeHdDataWarehouse = "HD Data Warehouse";
		public const string BenchmarkDataSourceTypeDataWarehouse = "Data Warehouse";

		public static readonly int MaxJobsToUpgrade = 50;

		/// <summary>
		/// Order of choices offered for the TimeMeasure column. It can reference constants declared
		/// below because const values are compiled in, so static field order has no effect here.
		/// </summary>
		public static readonly string[] PredefinedTimeMeasureChoices = new string[] { TimeMeasureCalendarDays, TimeMeasureWorkDays, TimeMeasureContractDays };

		private const string TimeMeasureCalendarDays = "Calendar Days";
		private const string TimeMeasureWorkDays = "Work Days";
		private const string TimeMeasureContractDays = "Contract Days";

		/// <summary>
		/// GetCaption sends any of these optional-tab columns to
		/// CustomTitlesManager.GetJobTagCaption instead of the base caption; the lookup is a
		/// linear, case-sensitive Contains.
		/// </summary>
		public static readonly string[] OptionalTabColumnNames = new string[]
		{
			"OptCustomerTagUID", "OptPlant", "OptCity", "OptState", "OptOldContract", "OptNewContract", "OptSWO",
			"OptEstimatorTagUID", "OptDistrictOfficeTagUID", "OptSalesOfficeTagUID", "OptJobStatusTagUID", "OptNew2TagUID", "OptBidTypeTagUID",
			"OptBidDueDate", "OptProposalExpirationDate", "OptMobilizationStartDate", "OptOutageStartDate", "OptOutageFinishDate", "OptDemobilizationEndDate", "OptPrepareDate",
			"OptWorkDays", "OptNew3Date", "OptNew4Date", "OptNew5"
		};

		/// <summary>
		/// Cash-flow settings; PostInit adds them to the price-contributing names, which also makes
		/// them read-only while a job is unloaded.
		/// </summary>
		public static readonly string[] CashFlowColumnNames = new string[]
		{
			"BorrowRate", "CashFlowDates", "CashFlowPeriod", "CashUsesPayQuantity", "CostDistributionForRevenue",
			"CostTimingForResources", "DaysBeforeCashPaid", "DaysBeforeCashReceived", "EarnRate", "OwnerReleaseAtEnd", "OwnerReleaseDate",
			"OwnerRetainRate", "SubmitToOwnerAtDay", "SubmitToOwnerAtDays", "SubmitToOwnerAtEnd", "SubmitToOwnerAtWeeks",
			"SubmitToOwnerDay", "SubmitToOwnerDays", "SubmitToOwnerWeeks", "SubmitToYouAtDay", "SubmitToYouAtDays", "SubmitToYouAtEnd", "SubmitToYouAtWeeks",
			"SubmitToYouDay", "SubmitToYouDays", "SubmitToYouWeeks", "YouReleaseAtEnd", "YourReleaseDate", "YourRetainRate"
		};

		/// <summary>
		/// Predefined values for the CashFlowPeriod and CashFlowDates columns are the enum member
		/// names, the same strings that ToString("G") produces in SetupLocalizedColumnValues, so
		/// stored values and caption keys match.
		/// </summary>
		public static readonly string[] CashFlowPeriodTypes = Enum.GetNames(typeof(CashFlowPeriodType));
		public static readonly string[] CashFlowDateTypes = Enum.GetNames(typeof(CashFlowDateType));

		/// <summary>
		/// Names of exactly two enum members, in the order CurrentEstimate then CurrentBudget,
		/// offered for both ContributionWeightedBy columns; ReloadCurrentBudgetCaptions maps the
		/// same names to the custom titles.
		/// </summary>
		public static readonly string[] PredefinedContributionWeighedBy = new Job.ContributionWeightedBy[] { Job.ContributionWeightedBy.CurrentEstimate, Job.ContributionWeightedBy.CurrentBudget }
			.Select(c => Enum.GetName(c.GetType(), c))
			.ToArray();

		/// <summary>
		/// Columns whose captions come from CustomTitlesManager.GetMinoritySetupCaption; membership
		/// uses the default, case-sensitive string comparer.
		/// </summary>
		private static readonly HashSet<string> mMinorityCertificationColumnNames = new HashSet<string>()
		{
			"DBE", "MBE", "WBE", "OBE1", "OBE2", "OBE3", "OBE4", "OBE5", "OBE6", "OBE7"
		};

		#region SafeJobCreator class

		/// <summary>
		/// Guards an archive restore with a folder backup. The caller calls Backup before unzipping
		/// and Restore in its finally block, and Dispose at the end of the using block removes the
		/// backup. Restore puts the old folder back only if a backup was taken and the flag passed
		/// in is false. The archive CreateJob passes deleteFailedJob, which becomes false after a
		/// currency-dialog cancel or an exception.
		/// </summary>
		private class SafeJobCreator : IDisposable
		{
			private string mCode;
			private bool mBackupExists = false;

			public SafeJobCreator(string code)
			{
				mCode = code;
			}

			public void Backup()
			{
				// The flag is set only after the backup call returns, so if BackupJobFolder
				// throws, neither Restore nor Dispose touches the folder.
				DataAccessManager.BackupJobFolder(mCode);

				mBackupExists = true;
			}

			public void Restore(bool jobCreated)
			{
				// A restore is attempted only when a backup exists and the caller reports the job
				// was not created.
				if (!jobCreated && mBackupExists)
				{
					try
					{
						// Errors are logged rather than rethrown, so the caller's finally can
						// still unlock the job code.
						DataAccessManager.RestoreJobFolder(mCode);
					}
					catch (Exception backupEx)
					{
						LogManager.Log(backupEx);
					}
				}
			}

			/// <summary>
			/// Dispose always discards the backup, whether or not it was restored. Because the flag
			/// is cleared only after a successful removal, a failed removal leaves it set, and
			/// another Dispose call would try again.
			/// </summary>
			public void Dispose()
			{
				if (mBackupExists)
				{
					try
					{
						DataAccessManager.RemoveJobFolderBackup(mCode);
						mBackupExists = false;
					}
					catch (Exception disposeEx)
					{
						LogManager.Log(disposeEx);
					}
				}
			}
		}

		#endregion

		/// <summary>
		/// Set to true by GetRecentJobsViaBusinessThread when an empty recent-jobs list is seeded
		/// with "Training Job".
		/// </summary>
		public bool IsNewInstall;
		public bool IsImporting = false;
		/// <summary>
		/// True only while JobClosingGUI handlers run inside OnJobClosingGUI; the finally there
		/// resets it even if a handler throws.
		/// </summary>
		public bool IsJobClosingGUI = false;
		#region CreateCommands

		/// <summary>
		///   A command for getting a job.
		/// </summary>
		protected class GetCommand : GetBusinessObjectCommand
		{
			/// <summary>
			/// The lookup command the base factory uses to find the job just created, keyed on the
			/// "Code" column.
			/// </summary>
			public GetCommand( string code )
			{
				mColumnValues[ "Code" ] = code;
			}
		}

		/// <summary>
		///   A command for creating a job.
		/// </summary>
		protected class CreateCommand : CreateBusinessObjectCommand
		{
			/// <summary>
			/// Holds the creation flags until the base factory calls NewBusinessObject. The Job
			/// constructor takes them in a different order (temp, snapshot, template, bare-bones),
			/// so keep the mapping in NewBusinessObject aligned when adding a flag.
			/// </summary>
			public CreateCommand( string code, bool isTempJob, bool isBareBonesDataPresent, bool isSnapshot, bool isTemplate )
			{
				mCode = code;
				mIsTempJob = isTempJob;
				mIsBareBones = isBareBonesDataPresent;
				mIsSnapshot = isSnapshot;
				mIsTemplate = isTemplate;
			}

			protected string GetCode()
			{
				return mCode;
			}

			/// <summary>
			///   Calls a private Job constructor to create a job data object.
			/// </summary>
			public override BusinessObject NewBusinessObject( BusinessObjectFactory factory )
			{
				return new Job( mCode, mIsTempJob, mIsSnapshot, mIsTemplate, mIsBareBones, ( JobFactory ) factory );
			}

			private string mCode;
			private bool mIsTempJob;
			private bool mIsBareBones;
			private bool mIsSnapshot;
			private bool mIsTemplate;
		}

		#endregion

		#region Events

		/// <summary>
		/// Raised after a job has been retrieved from the database but before its associated
		/// data source has been loaded into memory.
		/// </summary>
		public event JobLoadedEventHandler JobLoaded;
		/// <summary>
		/// Raised after a job has been loaded into memory and has been locked by this connection.
		/// </summary>
		public event JobEventHandler JobReady;
		/// <summary>
		/// Raised after a job has been loaded into memory and has been locked by this connection,
		/// on the GUI thread.
		/// </summary>
		public event JobEventHandler JobReadyGUI;
		/// <summary>
		/// Raised after a job has been successfully saved to the database.
		/// </summary>
		public event JobEventHandler JobSaved;
		/// <summary>
		/// Raised after a job has been successfully saved to the database, on the GUI thread.
		/// </summary>
		public event JobEventHandler JobSavedGUI;

		/// <summary>
		/// Raised before a job is closed in the database and released from memory.
		/// </summary>
		public event JobEventHandler JobClosing;
		/// <summary>
		/// Raised before a job is closed in the database and released from memory, on the GUI thread.
		/// </summary>
		public event JobEventHandler JobClosingGUI;

		/// <summary>
		/// Raised after a library job has been combined with another, loaded job.
		/// </summary>
		public event JobEventHandler MergeFinished;

		/// <summary>
		/// Raised when 1 or more users attempt to save multiple jobs simultaneously. The well-behaved
		/// handlers should save their data now.
		/// </summary>
		public event JobEventHandler PreJobUpdated;

		/// <summary>
		/// Handlers of these Remove* events strip one kind of data from a job. CreateJobAsCopy and
		/// the archive CreateJob raise them for categories the caller chose to exclude, and
		/// RemoveUnsupportedData raises four of them in cloud deployments; null-conditional calls
		/// mean no handler is simply a no-op.
		/// </summary>
		public event JobEventHandler RemoveCostDetails;
		public event JobEventHandler RemovePBSChanges;

		public event JobEventHandler RemoveQuotes;
		public event JobEventHandler RemoveRFQs;
		public event JobEventHandler RemoveCommitments;
		public event JobEventHandler RemovePaymentStatuses;

		public event JobEventHandler RemoveUsers;

		public event JobEventHandler RemoveInputControls;

		/// <summary>
		/// Raised when IsJobDirty is fired
		/// </summary>
		public event JobIsDirtyEventHandler JobIsDirty;

		/// <summary>
		/// Raised after the recent jobs row has changed.
		/// </summary>
		public event EventHandler RecentJobsChanged;
		/// <summary>
		/// Raised before all jobs are closed.
		/// </summary>
		public event EventHandler AllJobsClosing;
		/// <summary>
		/// Raised when all jobs are not closed because one or more are dirty.
		/// </summary>
		public event EventHandler AllJobsClosingFailed;

		/// <summary>
		/// Raised after a job has undergone the copy process, when the target job is fully loaded and when
		/// the copy process thinks that all the data is there.
		/// </summary>
		public event JobEventHandler PostJobCopy;

		/// <summary>
		/// Each handler returns null to allow a pay-item lock change or a message explaining why it
		/// cannot change; see OnPayItemLockedChanging.
		/// </summary>
		public event PayItemLockedChangingHandler PayItemLockedChanging;

		/// <summary>
		/// Asked by ValidateJobTrackingMode whether a job can switch tracking mode; with no handler
		/// the answer is false.
		/// </summary>
		public event IsJobTrackingModePossibleHandler IsJobTrackingModePossible;

		#endregion

		/// <summary>
		/// Private so the only instance is mInstance, reached through GetFactory or the static
		/// members.
		/// </summary>
		private JobFactory()
		{
		}

		/// <summary>
		/// Prepares the JobFactory for future use.
		/// </summary>
		public static void Initialize()
		{
			// Init gets a prototype Job and the "Jobs" table name; the rest of setup relies on it
			// having run, so keep this call first.
			mInstance.Init( new Job(), "Jobs" );
			// The Manual scheduler reports IsDefault false, so DefaultSchedule stays null unless
			// another registered scheduler is the default.
			mInstance.AddScheduler( new ManualScheduler() );
			mInstance.SetupLocalizedColumnValues();
			// Captions for benchmark axis fields need the CostItemDataPoints factory, so they are
			// added in the handler for BusinessObjectManager's Initialized event rather than here.
			BusinessObjectManager.Instance.Initialized += mInstance.HandleBusinessObjectManagerInitialized;
		}

		/// <summary>
		/// Each array passed to AddLocalizedColumnValues alternates a stored value and its display
		/// caption. For example, {"Calendar Days", captionA, "Work Days", captionB} maps two stored
		/// values, so every array here has an even length.
		/// </summary>
		protected void SetupLocalizedColumnValues()
		{
			string[] source;
			string[] nonRoleDestination;

			// Setup localized translations for column values.
			mInstance.AddLocalizedColumnValues( "TimeMeasure", new string[] 
			{ 
				TimeMeasureCalendarDays, UIContent.JobFactoryTimeMeasureCalendarDays,
				TimeMeasureContractDays, UIContent.JobFactoryTimeMeasureContractDays,
				TimeMeasureWorkDays, UIContent.JobFactoryTimeMeasureWorkDays
			} );

			// Labor and equipment columns may map to Resource or Role, while material, installed
			// equipment, supplies and unique columns get the list without Role;
			// GetPredefinedValuesInternal hands out the matching resource-type descriptions.
			source = new string[] 
			{ 
				"-Not Mapped-", UIContent.ScheduleResourceTypeNone,
				"Resource", UIContent.ScheduleResourceTypeResource,
				"Role", UIContent.ScheduleResourceTypeRole
			};
			nonRoleDestination = new string[] 
			{ 
				"-Not Mapped-", UIContent.ScheduleResourceTypeNone,
				"Resource", UIContent.ScheduleResourceTypeResource
			};

			// All three labor and equipment type columns share the same array, which includes
			// Role.
			mInstance.AddLocalizedColumnValues( "ScheduleLaborTypeText", source );
			mInstance.AddLocalizedColumnValues( "ScheduleConstructionEquipmentTypeText", source );
			mInstance.AddLocalizedColumnValues( "ScheduleRentedConstructionEquipmentTypeText", source );

			// These four columns share the shorter array without the Role entry.
			mInstance.AddLocalizedColumnValues( "ScheduleInstalledMaterialTypeText", nonRoleDestination );
			mInstance.AddLocalizedColumnValues( "ScheduleInstalledEquipmentTypeText", nonRoleDestination );
			mInstance.AddLocalizedColumnValues( "ScheduleSuppliesTypeText", nonRoleDestination );
			mInstance.AddLocalizedColumnValues( "ScheduleUniqueTypeText", nonRoleDestination );

			// Drarotro instance selections list
			mInstance.AddLocalizedColumnValues(
				"ScheduleServerInstanceName", new string[]
				{
					string.Empty, UIContent.DrarotroInstanceDefaultName
				} );
			// Stored values are the ScheduleDurationType enum names from ToString();
			// GetPredefinedValuesInternal offers ScheduleDurationTypeNames for any column starting
			// with "ScheduleDurationType".
			mInstance.AddLocalizedColumnValues(
				"ScheduleDurationTypeText",
				new string[]
				{
					DrarotroScheduleHelper.ScheduleDurationType.FixedDurationAndUnits.ToString(),
					UIContent.ScheduleDurationTypeFixedDurationAndUnits,
					DrarotroScheduleHelper.ScheduleDurationType.FixedDurationAndUnitsPerTime.ToString(),
					UIContent.ScheduleDurationTypeFixedDurationAndUnitsPerTime,
					DrarotroScheduleHelper.ScheduleDurationType.FixedUnits.ToString(),
					UIContent.ScheduleDurationTypeFixedUnits,
					DrarotroScheduleHelper.ScheduleDurationType.FixedUnitsPerTime.ToString(),
					UIContent.ScheduleDurationTypeFixedUnitsPerTime
				} );

			// Every Drarotro expense category column shares one "none" caption. Columns are
			// matched by prefix, so new columns of that family are covered automatically.
			foreach (string columnName in mColumnNames)
			{
				// Matched by prefix, so every Jobs column named DrarotroExpenseCategory-something
				// gets the same "-None Selected-" caption pair.
				if (columnName.StartsWith( "DrarotroExpenseCategory" ))
				{
					mInstance.AddLocalizedColumnValues(
						columnName, new string[] { "-None Selected-", UIContent.DrarotroExpenseCategoryNotChosen } );
				}
			}

			// ToString("G") yields the member name, for example "Month", which is exactly what
			// CashFlowPeriodTypes offers as a stored value.
			mInstance.AddLocalizedColumnValues( "CashFlowPeriod", new string[] {
				CashFlowPeriodType.Day.ToString("G"), UIContent.CashFlowPeriodTypeDay,
				CashFlowPeriodType.Week.ToString("G"), UIContent.CashFlowPeriodTypeWeek,
				CashFlowPeriodType.Month.ToString("G"), UIContent.CashFlowPeriodTypeMonth,
				CashFlowPeriodType.Quarter.ToString("G"), UIContent.CashFlowPeriodTypeQuarter,
				CashFlowPeriodType.Year.ToString("G"), UIContent.CashFlowPeriodTypeYear
			} );

			mInstance.AddLocalizedColumnValues( "CashFlowDates", new string[] {
				CashFlowDateType.Early.ToString("G"), UIContent.CashFlowDateTypeEarly, 
				CashFlowDateType.Regular.ToString("G"), UIContent.CashFlowDateTypeRegular,
				CashFlowDateType.Late.ToString("G"), UIContent.CashFlowDateTypeLate
			} );

			// "None" always gets a caption for both benchmark source columns; the block below
			// registers the Data Warehouse value with the ConnetecdAnalytics caption only in cloud
			// deployments.
			mInstance.AddLocalizedColumnValues( "BenchmarkDataSourceAsEstimated", new string[]
			{
				BenchmarkDataSourceTypeNone, UIContent.BenchmarkDataSourceTypeNone
			} );
			mInstance.AddLocalizedColumnValues( "BenchmarkDataSourceAsBuilt", new string[]
			{
				BenchmarkDataSourceTypeNone, UIContent.BenchmarkDataSourceTypeNone
			} );

			if ( AppConfiguration.Instance.IsCloudDeployment )
			{
				mInstance.AddLocalizedColumnValues( "BenchmarkDataSourceAsEstimated", new string[]
				{
					BenchmarkDataSourceTypeDataWarehouse, UIContent.BenchmarkDataSourceTypeConnetecdAnalytics
				} );
				mInstance.AddLocalizedColumnValues( "BenchmarkDataSourceAsBuilt", new string[]
				{
					BenchmarkDataSourceTypeDataWarehouse, UIContent.BenchmarkDataSourceTypeConnetecdAnalytics
				} );
			}
		}

		/// <summary>
		/// Runs once BusinessObjectManager reports initialization, since it needs the
		/// CostItemDataPoints factory. For each axis field name it pushes the name and that
		/// factory's clean caption. Two X fields "A" and "B" give {"A", capA, "B", capB}. The list
		/// is then reused for the Y axis.
		/// </summary>
		private void HandleBusinessObjectManagerInitialized( object sender, EventArgs e )
		{
			BusinessObjectFactory costItemDataPointsFactory = BusinessObjectManager.Instance.GetFactory( "CostItemDataPoints" );

			List<string> captionsForList = new List<string>();
			foreach (string fieldName in BenchmarkSettingsHelper.GetXAxisFields())
			{
				captionsForList.Add( fieldName );
				captionsForList.Add( costItemDataPointsFactory.GetColumnInfo( fieldName ).CleanCaption );
			}

			AddLocalizedColumnValues( "BenchmarkXAxisField", captionsForList.ToArray() );

			// The same list is cleared and refilled so the Y-axis pairs do not include the X-axis
			// ones.
			captionsForList.Clear();
			foreach (string fieldName in BenchmarkSettingsHelper.GetYAxisFields())
			{
				captionsForList.Add( fieldName );
				captionsForList.Add( costItemDataPointsFactory.GetColumnInfo( fieldName ).CleanCaption );
			}

			AddLocalizedColumnValues( "BenchmarkYAxisField", captionsForList.ToArray() );

			// Custom titles are available by now, so the contribution-weighting captions can be
			// filled in.
			ReloadCurrentBudgetCaptions();

			// Lets the BidBuild proxy ask whether a code names a temp job; the handler answers
			// through this factory's GetJob.
			BidBuildServerProxyUtility.IsTempJob += HandleBidBuildServerProxyUtilityOnIsTempJob;
		}

		private bool HandleBidBuildServerProxyUtilityOnIsTempJob( string jobCode )
		{
			Job job = GetJob( jobCode );

			// An unknown code gives false rather than an error.
			return job != null && job.IsTempJob;
		}

		/// <summary>
		/// Maps the two ContributionWeightedBy names to the current custom titles for both
		/// weighting columns; ReloadCaptions calls this again so renamed titles show up.
		/// </summary>
		private void ReloadCurrentBudgetCaptions()
		{
			AddLocalizedColumnValues( "CostContributionWeightedBy", new string[]
			{
				Enum.GetName(typeof(Job.ContributionWeightedBy), Job.ContributionWeightedBy.CurrentEstimate), CustomTitlesManager.CurrentEstimateTitle,
				Enum.GetName(typeof(Job.ContributionWeightedBy), Job.ContributionWeightedBy.CurrentBudget), CustomTitlesManager.CurrentBudgetTitle
			} );
			AddLocalizedColumnValues( "ManHourContributionWeightedBy", new string[]
			{
				Enum.GetName(typeof(Job.ContributionWeightedBy), Job.ContributionWeightedBy.CurrentEstimate), CustomTitlesManager.CurrentEstimateTitle,
				Enum.GetName(typeof(Job.ContributionWeightedBy), Job.ContributionWeightedBy.CurrentBudget), CustomTitlesManager.CurrentBudgetTitle
			} );
		}

		/// <summary>
		/// Builds two name lists after base Init. Both are sorted because IsPriceContributingColumn
		/// and IsColumnReadOnlyInUnloadedJob use BinarySearch, which only works on a sorted list
		/// with the same default comparer.
		/// </summary>
		protected override void PostInit()
		{
			mPriceContributingColumnNames.AddRange( new string[]
			{
				"WorkHoursPerShift", "PayHoursPerShift", "ShiftsPerDay", "DaysPerWeek", "WageScale1", "WageScale2", "WageScale3", "StandardTax", "AutoCalcMaintenanceLaborManHours", "DefaultMaintenanceLaborAssemblyUID", "DefaultMaintenanceLaborAssemblyCode",
				"MaintenanceWorkHoursPerShift", "MaintenancePayHoursPerShift", "MaintenanceWageScale1", "MaintenanceWageScale2", "MaintenanceWageScale3",
				"IsMaintenanceShiftArrangementsStandard", "IsMaintenanceShiftArrangementsCostItem", "IsMaintenanceShiftArrangementsCustom", "IsSpreadingIndirectCostsByIndividualCostCategory",
				"IsSpreadingIndirectCostsByTopLevelCostCategory", "IsSpreadingIndirectCostsByDirectCostContribution", "IsForecastProfitBasedOnCurrentUnitProfits",
				"IsForecastProfitBasedOnForecastPrice", "IsBusinessOverheadMarkup", "IsBusinessOverheadIndirectCost", "IsDependentMarkupKeptWithSource", "IsDependentMarkupDistributed",
				"IsPriceCalcUsingBillingRates", "IsPriceCalcUsingChargeRates"
			} );
			// Cash-flow settings are appended so they also count as price-contributing.
			mPriceContributingColumnNames.AddRange( CashFlowColumnNames );
			mPriceContributingColumnNames.Sort();

			// The read-only list starts with every price-contributing name, adds the extra locked
			// settings below, and is sorted again afterwards.
			mReadOnlyColumnNamesInUnloadedJobs.AddRange( mPriceContributingColumnNames );
			mReadOnlyColumnNamesInUnloadedJobs.AddRange( new string[]
			{
				"PayItemLocked", "StatusUID", "DefaultCurrencyUID", "ScheduleCurrencyUID", "RestrictAccess", "TrackingChanges", "IsQuantityFlagActive",
				"PricePrecision", "IsTrackingByAccount", "IsUsingCbsCodes", "IsUsingPhaseCodes",
				"IsPhaseCodeReadOnlyWhenAsBuilt", "IsPhaseCodeAutoGenerated", "IsMaintainingCBSStructure", "MaintainCBSLevel", "IsChangeDaysWhenManCountChanges",
				"IsOriginalBudgetEstablished", "IsTrackingAllowedForAnyItem", "IsTrackingAllowedBasedOnItemSettings",
				"BenchmarkDataSourceAsEstimated", "BenchmarkDataSourceAsBuilt"
			} );
			mReadOnlyColumnNamesInUnloadedJobs.Sort();
		}

		/// <summary>
		/// Gets the singleton instance of JobFactory.
		/// </summary>
		public static JobFactory GetFactory()
		{
			// Returns the eagerly created singleton; Initialize must still have run before it is
			// used.
			return mInstance;
		}

		/// <summary>
		/// Builds the GUI action consumer the base factory uses for job actions.
		/// </summary>
		protected override TalvoNix.JobServices.GUI.BusinessObjectFactoryActionConsumer CreateActionConsumer()
		{
			return new JobFactoryActionConsumer( this );
		}

		/// <summary>
		/// Tells the base factory which dialog type shows the job register.
		/// </summary>
		public override Type GetRegisterDialogType()
		{
			return typeof( JobRegisterDialog );
		}

		public override string ToString()
		{
			return "Job";
		}

		/// <summary>
		/// Excel linking is always turned off for job records.
		/// </summary>
		public override bool IsExcelLinkingAllowed
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Only the bid master record counts as active for this factory.
		/// </summary>
		public override bool IsActive( Job job )
		{ return job.IsBidMaster; }

		public override bool CanSave( Job job )
		{
			return true;
		}

		public override bool CanUpgrade( Job job )
		{
			return true;
		}

		/// <summary>
		/// Job rows live in the bid master tables, so the table prefix comes from
		/// DataAccessManager.
		/// </summary>
		public override string TablePrefix
		{
			get
			{ return DataAccessManager.BidMasterTablePrefix; }
		}

		/// <summary>
		/// Loaded jobs keyed by code. OnJobLoaded adds with Hashtable.Add, which throws on a
		/// duplicate key, so a job must pass through OnJobClosing, which removes it, before the
		/// same code can be loaded again.
		/// </summary>
		private Hashtable mLoadedJobs = new Hashtable();

		// These column names are tracked in a separate list so that they may be accessed
		// by non-data-source threads before the owner job has been loaded from the file.
		internal ArrayList mPriceContributingColumnNames = new ArrayList();
		/// <summary>
		/// Sorted by PostInit; IsColumnReadOnlyInUnloadedJob searches it with BinarySearch.
		/// </summary>
		internal ArrayList mReadOnlyColumnNamesInUnloadedJobs = new ArrayList();

		#region Captions

		/// <summary>
		/// Caption lookup order: minority-certification columns first, then optional-tab columns,
		/// then the base caption.
		/// </summary>
		public override string GetCaption( Job job, string columnName )
		{
			if ( mMinorityCertificationColumnNames.Contains( columnName ) )
			{
				return CustomTitlesManager.GetMinoritySetupCaption( columnName );
			}
			else if ( OptionalTabColumnNames.Contains( columnName ) )
			{
				return CustomTitlesManager.GetJobTagCaption( columnName );
			}
			else
			{
				string caption = base.GetCaption( job, columnName );

				// If "Status" has no caption of its own, the StatusUID caption is used, through a
				// recursive call that takes the base path.
				if ( caption == null && "Status" == columnName )
				{
					caption = GetCaption( job, "StatusUID" );
				}

				return caption;
			}
		}

		/// <summary>
		/// After the base reload, the contribution-weighting captions are rebuilt so they follow
		/// any change in custom titles.
		/// </summary>
		public override void ReloadCaptions( BusinessObjectFactory providerFactory, string specificColumnName )
		{
			base.ReloadCaptions( providerFactory, specificColumnName );

			ReloadCurrentBudgetCaptions();
		}

		#endregion

		#region Enumeration

		/// <summary>
		/// The weighting ID columns and the two cash-flow ID columns map to their enum types; every
		/// other column gets the base answer.
		/// </summary>
		public override Type GetEnumeration( string columnName )
		{
			if ( "CostContributionWeightedById" == columnName || "ManHourContributionWeightedById" == columnName )
			{
				return typeof( Job.ContributionWeightedBy );
			}

			if ( columnName == "CashFlowPeriodID" )
			{
				return typeof( CashFlowPeriodType );
			}

			if ( columnName == "CashFlowDateTypeID" )
			{
				return typeof( CashFlowDateType );
			}

			return base.GetEnumeration( columnName );
		}

		#endregion

		#region PredefinedValues

		protected internal override bool ValidatePredefinedValue( string columnName, InputSource inputSource, ref object proposedValue, ref ValidationResult validationResult )
		{
			// If the user picked the default-instance caption, the value is cleared to null before
			// base validation.
			if ( columnName == "ScheduleServerInstanceName" && UIContent.DrarotroInstanceDefaultName.Equals( proposedValue ) )
			{
				proposedValue = null;
			}

			return base.ValidatePredefinedValue( columnName, inputSource, ref proposedValue, ref validationResult );
		}

		/// <summary>
		/// For State and ScheduleDatabase the choices depend on a second column across all selected
		/// jobs. Every other column falls through to the base overload.
		/// </summary>
		protected override object[] GetPredefinedValuesInternal( string columnName, ArrayList businessObjects )
		{
			if ( columnName == "State" && businessObjects.Count > 0 )
			{
				Job[] jobs = businessObjects.OfType<Job>().ToArray();
				// The country is read from the first job, taking a pending proposed value into
				// account, and compared with the others; the loop stops as soon as there is a
				// mismatch.
				string country = jobs[ 0 ].GetColumnValueOrProposedValue( "Country" ) as string;
				for ( int i = 1; i < businessObjects.Count && country != null; i++ )
				{
					if ( !country.Equals( jobs[ i ].GetColumnValueOrProposedValue( "Country" ) ) )
					{
						country = null;
					}
				}

				// If every job shares one country, for example "Canada" and "Canada", only that
				// country's states are offered; a mismatch such as "Canada" and "Mexico" leaves
				// the country null.
				return GeographicName.GetStates( country );
			}
			else if ( columnName == "ScheduleDatabase" && businessObjects.Count > 0 )
			{
				// Same agreement rule as State, applied to the schedule server instance; if the
				// instances differ, null is passed to GetScheduleDatabaseChoices.
				Job[] jobs = businessObjects.OfType<Job>().ToArray();
				string schedule = jobs[ 0 ].GetColumnValueOrProposedValue( "ScheduleServerInstanceName" ) as string;
				for ( int i = 1; i < businessObjects.Count && schedule != null; i++ )
				{
					if ( !schedule.Equals( jobs[ i ].GetColumnValueOrProposedValue( "ScheduleServerInstanceName" ) ) )
					{
						schedule = null;
					}
				}

				return DrarotroScheduleHelper.GetScheduleDatabaseChoices( schedule );
			}
			else
			{
				return base.GetPredefinedValuesInternal( columnName, businessObjects );
			}
		}

		/// <summary>
		/// Choice lists that do not depend on the selected jobs. The prefix tests come first, so
		/// any column whose name starts with those prefixes is caught before the exact names below.
		/// </summary>
		protected override object[] GetPredefinedValuesInternal( string columnName )
		{
			if ( columnName.StartsWith( "DrarotroExpenseCategory" ) )
			{
				return DrarotroScheduleHelper.PredefinedDrarotroExpenseCategories;
			}
			else if ( columnName.StartsWith( "ScheduleDurationType" ) )
			{
				return DrarotroScheduleHelper.ScheduleDurationTypeNames;
			}
			else if ( columnName == "ScheduleLaborTypeText" || columnName == "ScheduleConstructionEquipmentTypeText" || columnName == "ScheduleRentedConstructionEquipmentTypeText" )
			{
				return DrarotroScheduleHelper.ScheduleResourceTypeDescriptions;
			}
			else if ( columnName == "ScheduleInstalledMaterialTypeText" || columnName == "ScheduleInstalledEquipmentTypeText" || columnName == "ScheduleSuppliesTypeText" || columnName == "ScheduleUniqueTypeText" )
			{
				return DrarotroScheduleHelper.ScheduleNonRoleResourceTypeDescriptions;
			}
			else if ( columnName == "ScheduleServerInstanceName" )
			{
				return DrarotroScheduleHelper.GetScheduleServerInstanceNames();
			}
			else if ( columnName == "BenchmarkDataSourceAsEstimated" )
			{
				// Names of registered benchmark sources that support as-estimated data, sorted,
				// with "None" put first. Sources "B" (as-estimated) and "A" (both) give ["None",
				// "A", "B"].
				List<object> values = new List<object>(
					from d in mBenchmarkDataSources
					where d.Value.HasAsEstimated
					select d.Key );
				values.Sort();
				values.Insert( 0, BenchmarkDataSourceTypeNone ); // Insert at the beginning.

				return values.ToArray();
			}
			else if ( columnName == "BenchmarkDataSourceAsBuilt" )
			{
				// Same rule for as-built support; a source appears in each list only if it
				// supports that mode.
				List<object> values = new List<object>(
					from d in mBenchmarkDataSources
					where d.Value.HasAsBuilt
					select d.Key );
				values.Sort();
				values.Insert( 0, BenchmarkDataSourceTypeNone ); // Insert at the beginning.

				return values.ToArray();
			}
			else if ( columnName == "BenchmarkXAxisField" )
			{
				return BenchmarkSettingsHelper.GetXAxisFields();
			}
			else if ( columnName == "BenchmarkYAxisField" )
			{
				return BenchmarkSettingsHelper.GetYAxisFields();
			}

			// Exact-name lookups; a column that matches nothing here returns null, meaning it has
			// no predefined list.
			switch ( columnName )
			{
				case "TimeMeasure":
					return PredefinedTimeMeasureChoices;
				case "State":
					// Don't restrict to one country -- User could switch country and might want to save states from a previous country.
					return GeographicName.GetStates( null );
				// OptState calls GetStates with no argument, unlike State, which passes null
				// explicitly.
				case "OptState":
					return GeographicName.GetStates();
				case "Country":
					return GeographicName.GetCountries();
				case "Schedule":
					return mScheduleChoices;
				case "CashFlowPeriod":
					return CashFlowPeriodTypes;
				case "CashFlowDates":
					return CashFlowDateTypes;
				case "CostContributionWeightedBy":
				case "ManHourContributionWeightedBy":
					return PredefinedContributionWeighedBy;
			}

			return null;
		}

		#endregion

		#region Create/Get

		/// <summary>
		/// Builds the in-memory bid master record from column defaults. It overrides only the key,
		/// the code and AppVersion, and walks the columns in mColumnValueNames order so each value
		/// lands at its index.
		/// </summary>
		internal BidMaster CreateBidMaster()
		{
			object[] columnValues = new object[ mColumnValueIndices.Count ];

			for ( int i = 0; i < columnValues.Length; i++ )
			{
				string columnName = mColumnValueNames[ i ];
				object value = GetColumnInfo( columnName ).DefaultValue;

				if ( columnName == KeyColumnName )
				{
					value = BidMaster.StaticUID;
				}
				else if ( columnName == "Code" )
				{
					value = BidMaster.StaticCode;
				}
				else if ( columnName == "AppVersion" )
				{
					// A networked client that is not the server stamps its own running version.
					// Otherwise the version stored on the HDLibrary row is used, and
					// GetLibraryAppVersion throws if that is missing.
					if ( AppConfiguration.Instance.IsNetworkDeployment && !IsServer )
					{
						value = AppConfiguration.CurrentVersion;
					}
					else
					{
						value = GetLibraryAppVersion();
					}
				}

				columnValues[ i ] = value;
			}

			// A null owner is passed because the bid master is the top-level record.
			return new BidMaster( null, columnValues, this );
		}

		/// <exception cref="ApplicationException">AppVersion cannot be null for HDLibrary.</exception>
		internal string GetLibraryAppVersion()
		{
			// The query runs through DataAccessManager by method name. A missing row or an empty
			// version becomes an ApplicationException rather than a null version.
			string appVersion = (string)DataAccessManager.RequestDatabaseWork( this, "GetLibraryAppVersionWork" );
			if ( string.IsNullOrEmpty( appVersion ) )
			{
				throw new ApplicationException( "AppVersion cannot be null for HDLibrary." );
			}
			return appVersion;
		}

		private string GetLibraryAppVersionWork()
		{
			object result = null;

			using ( SqlConnection connection = DataAccessManager.GetBidMasterConnection() )
			{
				using ( SqlCommand command = DataAccessManager.CreateSqlCommand() )
				{
					// PrepForSql formats the fixed HDLibrary code as a SQL literal for the WHERE
					// clause.
					command.CommandText = "SELECT AppVersion FROM Jobs WHERE Code=" + DataAccessManager.PrepForSql( "HDLibrary" );
					command.Connection = connection;

					result = command.ExecuteScalar();
				}
			}

			// ExecuteScalar returns null when no row matches and DBNull when the column is null;
			// the as-cast turns both into null.
			return result as string;
		}

		/// <summary>
		/// Copies user counts onto jobs by UID. The table must map Guid keys to int values, or the
		/// casts throw. Unknown UIDs are skipped, and a null table does nothing.
		/// </summary>
		internal void PopulateNumberOfUsersInJobs( Hashtable numberOfUsersInJobs )
		{
			if ( numberOfUsersInJobs != null )
			{
				foreach ( DictionaryEntry entry in numberOfUsersInJobs )
				{
					Guid jobUid = ( Guid ) entry.Key;
					int numberOfUsers = ( int ) entry.Value;

					Job job = GetJob( jobUid );
					if ( job != null )
					{
						job.mNumberOfUsersInJob = numberOfUsers;
					}
				}
			}
		}

		/// <summary>
		/// Populates the last saved states for jobs.
		/// </summary>
		/// <param name="lastSavedStates">The last saved states for each job</param>
		internal void PopulateLastSavedStates( Hashtable lastSavedStates )
		{
			// Same pattern as the user counts: the last saved state is stored on each known job,
			// and unknown UIDs and a null table are ignored.
			if ( lastSavedStates != null )
			{
				foreach ( DictionaryEntry entry in lastSavedStates )
				{
					Guid jobUid = ( Guid ) entry.Key;
					ModifiedJobState lastSavedState = ( ModifiedJobState ) entry.Value;

					Job job = GetJob( jobUid );
					if ( job != null )
					{
						job.mLastSavedState = lastSavedState;
					}
				}
			}
		}

		/// <summary>
		/// For the bid master record the base behavior applies. For an ordinary job only its own
		/// Jobs row is saved, under the prefixed table name, and a deleted job gives an empty
		/// table.
		/// </summary>
		protected internal override Hashtable GetBusinessObjectsToSave( Job job )
		{
			if ( job.IsBidMaster )
			{
				return base.GetBusinessObjectsToSave( job );
			}

			Hashtable objectsToSave = new Hashtable();

			if ( !job.IsDeleted )
			{
				objectsToSave.Add( TablePrefix + TableName, new ArrayList( new Job[] { job } ) );
			}

			return objectsToSave;
		}

		protected internal override void AddBusinessObjectToDeletedList( Job job, BusinessObject bo )
		{
			// The object itself is passed as the owning job, so bo must be a Job or the cast
			// throws InvalidCastException.
			base.AddBusinessObjectToDeletedList( ( Job ) bo, bo );
		}

		/// <summary>
		/// Left empty on purpose: changes are not accepted when a job reaches the ready state.
		/// </summary>
		public override void AcceptChangesOnJobReady( Job job )
		{
			// Do nothing.
		}

		/// <summary>
		/// Looks up the HDLibrary job and loads it on every access; a job with that code must
		/// exist.
		/// </summary>
		public static Job LibraryJob
		{
			get
			{ return mInstance.GetJob( "HDLibrary" ).Load(); }
		}

		/// <summary>
		/// Gets the job with the specified code, if it exists.
		/// </summary>
		public Job GetJob( string code )
		{
			// The bid master's static code returns the singleton directly. Any other code is
			// searched under the bid master, and a null code or a missing bid master gives null.
			if ( code == BidMaster.StaticCode )
			{
				return BidMaster.Instance;
			}

			if ( code != null && BidMaster.Instance != null )
			{
				return ( Job ) GetBusinessObject( BidMaster.Instance, "Code", code );
			}

			return null;
		}

		/// <summary>
		/// Gets the job with the specified UID, if it exists.
		/// </summary>
		public Job GetJob( Guid uid )
		{
			// The static UID returns the bid master itself; any other UID is looked up under it.
			if ( uid == BidMaster.StaticUID )
			{
				return BidMaster.Instance;
			}

			return ( Job ) GetBusinessObject( BidMaster.Instance, uid );
		}

		/// <summary>
		/// Wraps an existing row's values in a Job owned by the given job.
		/// </summary>
		protected override BusinessObject CreateExistingBusinessObject( Job job, object[] columnValues )
		{
			return new Job( job, columnValues, this );
		}

		/// <summary>
		/// No default job exists, so the base factory gets null here.
		/// </summary>
		protected override BusinessObject CreateDefaultBusinessObject( Job job )
		{
			return null;
		}

		#region BA: CreateJob

		/// <summary>
		///   Creates the actual job.
		/// </summary>
		private Job CreateJobCore( string code, bool isTempJob, bool isBareBonesDataPresent, bool isSnapshot, bool isTemplate )
		{
			// Runs on the business thread, through RequestWork naming this method. A duplicate
			// code is caught, reported to an interactive user and turned into a null result, so
			// callers only need to check for null.
			Job job = null;

			try
			{
				job = ( Job ) CreateBusinessObject( BidMaster.Instance, new CreateCommand( code, isTempJob, isBareBonesDataPresent, isSnapshot, isTemplate ), new GetCommand( code ) );
			}
			catch ( BusinessObjectAlreadyExistsException )
			{
				if ( UIHelper.IsUserInteractionAllowed )
				{
					ErrorHandler.Instance.ShowError( string.Format( UIContent.JobFactoryErrorJobAlreadyExists, code ) );
				}
			}

			return job;
		}

		/// <summary>
		/// Shorthand overloads: the library job is the source, bare-bones is off and the source's
		/// currency is kept.
		/// </summary>
		public Job CreateJob( string code, bool sendSavedNotification )
		{
			return CreateJob( code, LibraryJob, false, sendSavedNotification, true, false );
		}

		public Job CreateJob( string code, bool sendSavedNotification, bool isTemplate, bool autoIncludeJobToConnectedAnalytics = false )
		{
			return CreateJob( code, LibraryJob, false, sendSavedNotification, true, isTemplate, autoIncludeJobToConnectedAnalytics );
		}

		/// <summary>
		/// Passes isTemplate as false to the full overload.
		/// </summary>
		public Job CreateJob( string code, Job sourceJob, bool bareBones, bool sendSavedNotification, bool useSourceJobCurrency, bool autoIncludeJobToConnectedAnalytics = false )
		{
			return CreateJob( code, sourceJob, bareBones, sendSavedNotification, useSourceJobCurrency, false, autoIncludeJobToConnectedAnalytics );
		}

		/// <summary>
		/// Creates a job from a source job: prepare, lock a new UID, optionally ask for a currency,
		/// create the template database, create the row, load, add the current user, copy
		/// properties and factory data, raise ready events and save. Any failure before a
		/// successful Save deletes the job, and the lock is always released.
		/// </summary>
		public Job CreateJob( string code, Job sourceJob, bool bareBones, bool sendSavedNotification, bool useSourceJobCurrency, bool isTemplate, bool autoIncludeJobToConnectedAnalytics = false )
		{
			Job job = null;

			// The source job is required here; PrepareToCreateJob also loads it if it is the
			// library or bare-bones is requested.
			if ( PrepareToCreateJob( code, sourceJob, true, bareBones, false, false ) )
			{
				if ( RequestJobLock( code, Guid.NewGuid(), UIContent.JobFactoryLockReasonCreating ) )
				{
					bool deleteFailedJob = true;

					try
					{
						bool cancelled = false;
						// The currency dialog is shown only when the source currency is not
						// wanted; cancelling it skips creation but still passes through the
						// finally that unlocks.
						CurrencyInfo defaultCurrencyInfo = useSourceJobCurrency ? null : PromptForDefaultCurrency( code, true, out cancelled );

						if ( !cancelled && DataAccessManager.CreateTemplateDatabase( code ) )
						{
							// The trailing arguments become CreateJobCore's parameters, so this
							// call creates a job that is not temp, not snapshot and has no
							// bare-bones data, with the given template flag.
							job = ( Job ) RequestWork( BidMaster.JobArray, this, "CreateJobCore", true, false, code, false, false, false, isTemplate );
							if ( job != null )
							{
								try
								{
									if ( !useSourceJobCurrency )
									{
										if ( defaultCurrencyInfo == null )
										{
											// If the dialog returned nothing without being
											// cancelled, the system base currency is used.
											defaultCurrencyInfo = Utility.BaseCurrencyInfo;
										}
										job.DefaultCurrencyInfo = defaultCurrencyInfo;
									}

									// Load returns null on failure, which leaves deleteFailedJob
									// true, so the job is deleted in the finally block.
									if ( job.Load( false, false ) != null )
									{
										// The creating user is added to the new job as its first
										// user.
										DirectoryEntryInfo info = DirectoryEntryInfo.GetCurrentUser();
										UserFactory.GetFactory().AddUsers( job, new DirectoryEntryInfo[] { info }, info );

										if ( !bareBones )
										{
											job.CopyJobProperties( sourceJob, true );

											// Copying the source's properties may overwrite the
											// currency name, so the chosen currency is set again
											// through property work when they differ.
											if ( !useSourceJobCurrency && defaultCurrencyInfo != null && defaultCurrencyInfo.Name != job.DefaultCurrencyName )
											{
												RequestWorkOnProperty( BidMaster.JobArray, job, "DefaultCurrencyName", true, defaultCurrencyInfo.Name );
											}
										}

										// Factory data is copied in both modes; bareBones is
										// passed on to decide how much.
										job.CopyFactoryData( sourceJob, bareBones );

										// Get the Custom Title named pieces of data.
										RequestOnJobReady( job );

										// GUI listeners get the job before the first save.
										OnJobReadyGUI( job );

										// Only a successful save clears deleteFailedJob; a failed
										// save leaves the job to be deleted below.
										if ( job.Save( sendSavedNotification ) )
										{
											if (autoIncludeJobToConnectedAnalytics)
											{
												IncludeJobToConnectedAnalytics(job);
											}

											deleteFailedJob = false;
										}
									}
								}
								finally
								{
									// The default currency is only needed during creation, so it
									// is cleared again even when an exception passes through.
									if ( !useSourceJobCurrency )
									{
										job.DefaultCurrencyInfo = null;
									}
								}
							}
						}
					}
					catch ( Exception ex )
					{
						LogManager.Log( ex );

						if ( UIHelper.IsUserInteractionAllowed )
						{
							ErrorHandler.Instance.ShowError( UIContent.JobFactoryErrorCreateJobUnexpected, ex.Message );
						}
					}
					finally
					{
						try
						{
							// Runs on every failure path, including a caught exception, because
							// deleteFailedJob stays true until the save succeeds.
							if ( deleteFailedJob && job != null )
							{
								job.DeleteFromGuiDirect();
								job = null;
							}
						}
						finally
						{
							// The inner finally releases the lock even if deleting the failed job
							// throws.
							UnlockJob( code );
						}
					}
				}
			}

			return job;
		}

		/// <summary>
		/// Sends an auto-update consolidation request only when the check returns exactly 1. Any
		/// other result, such as 0 or 2, is logged as a failure and shown to an interactive user.
		/// </summary>
		private void IncludeJobToConnectedAnalytics( Job job )
		{
			if (ServerProxy.CheckForConnectedConsumers("JobConsolidationServerRequest") == 1)
			{
				BusinessObjectRequestManager.BeginSendJobConsolidationServerRequest(job.UID, "AutoUpdate", null, null);

				return;
			}

			// The wording names the cloud or on-premise target to match the deployment.
			var message = AppConfiguration.Instance.IsCloudDeployment ? UIContent.AccessibleObjectConnectedAnalytics : UIContent.DataWarehouse;

			LogManager.Log(Level.UnexpectedFail, string.Format("Failed to Auto-Update Job {0} in {1}.", job.Code, message));

			if (UIHelper.IsUserInteractionAllowed)
			{
				ErrorHandler.Instance.ShowError( string.Format( UIContent.AutoUpdateJobToConnectedAnalyticsFailed, message ) );
			}
		}

		/// <summary>
		/// Create a new job using the specified source job as a template for all global data
		/// (cost items, resources, subcontracts, etc.).
		/// </summary>
		/// <returns>Returns the new job, or null if it could not be created.</returns>
		public Job CreateJobAsCopy( string code, Job sourceJob, bool includeCostDetails, bool includePriceChanges, bool includeQuoteRelated, bool isTemplate = false, bool autoIncludeJobToConnectedAnalytics = false )
		{
			// Copies an existing job's folder to a new code. Nothing is passed as the source to
			// PrepareToCreateJob, so the source is neither required nor loaded there. A locked
			// source stops the copy with an error and nothing is created.
			Job job = null;

			if ( PrepareToCreateJob( code, null, false, false, false, false ) )
			{
				if ( RequestJobLock( code, Guid.NewGuid(), UIContent.JobFactoryLockReasonCreating ) )
				{
					bool deleteFailedJob = true;

					try
					{
						// IsJobLocked returns the lock reason, or null when the job is free.
						string lockedReason = IsJobLocked( sourceJob.Code );
						if ( lockedReason != null )
						{
							if ( UIHelper.IsUserInteractionAllowed )
							{
								ErrorHandler.Instance.ShowError( UIContent.JobErrorCannotOpenLockedJobTitle, UIContent.JobErrorCannotOpenLockedJobText, lockedReason );
							}
							else
							{
								LogManager.Log( Level.Error, "Cannot open job '{0}' because it is currently locked: {1}", sourceJob.Code, lockedReason );
							}
						}
						else
						{
							// The source's properties are read before its folder is copied, then
							// applied to the new row after CreateJobCore.
							Hashtable jobProperties = sourceJob.GetLastSavedJobPropertiesData();

							bool folderCopied = false;
							using ( new WaitCursor() )
							{
								// The folder copy runs under a wait cursor; a false result skips
								// creation, and the finally still unlocks.
								folderCopied = DataAccessManager.CopyJobFolder( sourceJob.Code, code );
							}
							if ( folderCopied )
							{
								// Created with bare-bones data marked present, because the copied
								// folder already holds the job's data.
								job = ( Job ) RequestWork( BidMaster.JobArray, this, "CreateJobCore", true, false, code, false, true, false, isTemplate );
								if ( job != null )
								{
									// includeCostDetails is passed on, so the applied properties
									// can leave out cost-detail data when it is false.
									job.SetJobProperties( jobProperties, includeCostDetails );

									if ( job.Load( false, false ) != null )
									{
										// Excluded categories are stripped only after the load,
										// because the handlers work on loaded data; with no
										// subscribers these calls do nothing.
										if ( !includeCostDetails ) RemoveCostDetails?.Invoke( job );
										if ( !includePriceChanges ) RemovePBSChanges?.Invoke( job );
										if ( !includeQuoteRelated )
										{
											RemoveCommitments?.Invoke( job );
											RemoveRFQs?.Invoke( job );
											RemoveQuotes?.Invoke( job );
										}

										// PostJobCopy handlers run before JobReadyGUI, so GUI
										// listeners see the data already adjusted.
										OnPostJobCopy( job );

										OnJobReadyGUI( job );

										// As in CreateJob, only a successful save keeps the job;
										// otherwise the finally deletes it.
										if ( job.Save() )
										{
											if (autoIncludeJobToConnectedAnalytics)
											{
												IncludeJobToConnectedAnalytics(job);
											}

											deleteFailedJob = false;
										}
									}
								}
							}
						}
					}
					catch ( Exception ex )
					{
						LogManager.Log( ex );

						if ( UIHelper.IsUserInteractionAllowed )
						{
							ErrorHandler.Instance.ShowError( UIContent.JobFactoryErrorCreateJobUnexpected, ex.Message );
						}
					}
					finally
					{
						try
						{
							if ( deleteFailedJob && job != null )
							{
								job.DeleteFromGuiDirect();
								job = null;
							}
						}
						finally
						{
							UnlockJob( code );
						}
					}
				}
			}

			return job;
		}

		/// <summary>
		/// Creates a new job based on an HDZip archive.
		/// </summary>
		/// <param name="code">The readable job code for the new job</param>
		/// <param name="archiveReference">Contains information about the archive from which to create the new job</param>
		/// <param name="overwriteExistingJob">True to overwrite any existing job with same job code</param>
		/// <param name="isLibraryJob">True if the new job is the master HDLibrary</param>
		/// <param name="isTempJob">True if the job is a temporary (cross-machine copy) job</param>
		/// <param name="sendSavedNotification">True to send job saved notification after job created</param>
		/// <param name="includeCostDetails">True to include cost details</param>
		/// <param name="includePriceChanges">True to include price changes</param>
		/// <param name="includeQuoteRelated">True to include quotes and commitment related data</param>
		/// <returns>The new job if created or null if the job could not be created</returns>
		public Job CreateJob(
			string code,
			JobArchiveReference archiveReference,
			bool overwriteExistingJob,
			bool isLibraryJob,
			bool isTempJob,
			bool sendSavedNotification,
			bool includeCostDetails,
			bool includePriceChanges,
			bool includeQuoteRelated )
		{
			// Archive overload with snapshot and template both false.
			return CreateJob( code, archiveReference, overwriteExistingJob, isLibraryJob, isTempJob, sendSavedNotification, includeCostDetails, includePriceChanges, includeQuoteRelated, false, false);
		}

		/// <summary>
		/// Creates a new job based on an HDZip archive.
		/// </summary>
		/// <param name="code">The readable job code for the new job</param>
		/// <param name="archiveReference">Contains information about the archive from which to create the new job</param>
		/// <param name="overwriteExistingJob">True to overwrite any existing job with same job code</param>
		/// <param name="isLibraryJob">True if the new job is the master HDLibrary</param>
		/// <param name="isTempJob">True if the job is a temporary (cross-machine copy) job</param>
		/// <param name="sendSavedNotification">True to send job saved notification after job created</param>
		/// <param name="includeCostDetails">True to include cost details</param>
		/// <param name="includePriceChanges">True to include price changes</param>
		/// <param name="includeQuoteRelated">True to include quotes and commitment related data</param>
		/// <param name="isSnapshot">True if the job to create is a snapshot job</param>
		/// <returns>The new job if created or null if the job could not be created</returns>
		public Job CreateJob(
			string code,
			JobArchiveReference archiveReference,
			bool overwriteExistingJob,
			bool isLibraryJob,
			bool isTempJob,
			bool sendSavedNotification,
			bool includeCostDetails,
			bool includePriceChanges,
			bool includeQuoteRelated,
			bool isSnapshot,
			bool isTemplate)
		{
			// Adds isArchiveFileOnServer = false and turns auto-inclusion off.
			return CreateJob(code, archiveReference, overwriteExistingJob, isLibraryJob, isTempJob, sendSavedNotification, includeCostDetails, includePriceChanges, includeQuoteRelated, isSnapshot, isTemplate, false, false);
		}

		/// <summary>
		/// Creates a new job based on an HDZip archive.
		/// </summary>
		/// <param name="code">The readable job code for the new job</param>
		/// <param name="archiveReference">Contains information about the archive from which to create the new job</param>
		/// <param name="overwriteExistingJob">True to overwrite any existing job with same job code</param>
		/// <param name="isLibraryJob">True if the new job is the master HDLibrary</param>
		/// <param name="isTempJob">True if the job is a temporary (cross-machine copy) job</param>
		/// <param name="sendSavedNotification">True to send job saved notification after job created</param>
		/// <param name="includeCostDetails">True to include cost details</param>
		/// <param name="includePriceChanges">True to include price changes</param>
		/// <param name="includeQuoteRelated">True to include quotes and commitment related data</param>
		/// <param name="isArchiveFileOnServer">True if the archive file path is on the server</param>
		/// <param name="isSnapshot">True if the job to create is a snapshot job</param>
		/// <returns>The new job if created or null if the job could not be created</returns>
		public Job CreateJob(
			string code,
			JobArchiveReference archiveReference,
			bool overwriteExistingJob,
			bool isLibraryJob,
			bool isTempJob,
			bool sendSavedNotification,
			bool includeCostDetails,
			bool includePriceChanges,
			bool includeQuoteRelated,
			bool isSnapshot,
			bool isTemplate,
			bool isArchiveFileOnServer,
			bool autoIncludeJobToConnectedAnalytics = false
		)
		{
			// Restores a job from an archive, either as a new job or over an existing one. The
			// steps are: validate the archive, close and detach the old job, back up its folder,
			// unzip, check the version, settle currencies, create or reuse the row, load, strip
			// excluded data and save.
			Job job = null;

			// Overwriting and library flags go to PrepareToCreateJob, which may close forms of a
			// loaded job that is being overwritten.
			if ( PrepareToCreateJob( code, null, false, false, overwriteExistingJob, isLibraryJob ) )
			{
				// If the lib update is to an existing job, use the jobUId, else use a new uid
				Job oldJob = overwriteExistingJob ? GetJob( code ) : null;
				// An overwrite keeps the old job's UID for the lock; a new job locks a fresh GUID.
				if ( RequestJobLock( code, oldJob == null ? Guid.NewGuid() : oldJob.UID, UIContent.JobFactoryLockReasonCreating ) )
				{
					bool deleteFailedJob = true;
					// This flag does two jobs. While true it means "no error so far". In the
					// finally it means "remove what was created". Every error or success branch
					// that should leave files alone sets it to false.
					bool deleteNewFilesOnFailure = true;

					// The using block makes sure the folder backup is discarded after the finally
					// below has run, whether or not the job was created.
					using ( SafeJobCreator safeCreator = new SafeJobCreator( code ) )
					{
						try
						{
							// Check validity of target .hdz file
							string validationMessage;

							// The archive is validated either on the server, through database work
							// by method name, or locally; the call returns an error message, or
							// null when the archive is usable.
							if (isArchiveFileOnServer)
								validationMessage = (string) DataAccessManager.RequestDatabaseWork( typeof( DataAccessManager ), "ValidateArchive", archiveReference.PseudoPath, isLibraryJob, isTemplate, true );
							else
								validationMessage = DataAccessManager.ValidateArchive( archiveReference.PseudoPath, isLibraryJob, isTemplate, true );
							
							// An invalid archive has produced no files yet, so cleanup is turned
							// off before the error is shown.
							if ( validationMessage != null )
							{
								deleteNewFilesOnFailure = false;

								if ( UIHelper.IsUserInteractionAllowed )
								{
									ErrorHandler.Instance.ShowError( validationMessage );
								}
							}
							else
							{
								LogManager.Log( Level.Low, "Creating job '{0}' from archive '{1}' (isArchiveFileOnServer={2})", code, archiveReference, isArchiveFileOnServer );

								// A new code goes straight ahead. An overwrite must close the old
								// job and then detach it, and the detach result is stored in the
								// cleanup flag. If closing fails or detach returns false, the
								// branch is skipped and the finally deletes nothing.
								if ( ( oldJob == null ) || ( overwriteExistingJob && oldJob.Close() && ( deleteNewFilesOnFailure = oldJob.TryDetach() ) ) )
								{
									// The folder is backed up only once the old job is out of the
									// way and just before unzipping, so SafeJobCreator can put it
									// back.
									safeCreator.Backup();

									Hashtable files = null;
									using ( new WaitCursor() )
									{
										// Unzip the new job file
										bool isArchiveLocal = !isTempJob | isSnapshot;

										// Unzipping returns the archive's job properties as a
										// table, or null if the archive cannot be read.
										// isArchiveLocal uses a non-short-circuit OR: it is false
										// only for a temp job that is not a snapshot.
										if ( isArchiveFileOnServer )
											files = (Hashtable) DataAccessManager.RequestDatabaseWork( typeof( DataAccessManager ), "UnzipArchive", archiveReference.PseudoPath, code, isTempJob, isArchiveLocal );
										else
										{
											files = DataAccessManager.UnzipArchive( archiveReference.PseudoPath, code, isTempJob, isArchiveLocal );

											GC.Collect();
										}
									}
									// A null result means an unreadable archive; the error names
									// the export kind (library, template or job).
									if ( files == null )
									{
										deleteNewFilesOnFailure = false;
										if ( UIHelper.IsUserInteractionAllowed )
										{
											string readableExportType = isLibraryJob ? CoreContent.ZipFormatLibrary : isTemplate ? CoreContent.ZipFormatTemplate : CoreContent.ZipFormatJob;
											ErrorHandler.Instance.ShowError( string.Format( UIContent.InvalidaArchiveErrorText, Components.ProductNameEstimate, readableExportType ) );
										}
									}
									else if ( files.Contains( DataAccessManager.JobVersionTooNewPropertyName ) )
									{
										// The too-new marker is only a signal, so it is removed
										// before the properties reach the database.
										deleteNewFilesOnFailure = false;
										files.Remove( DataAccessManager.JobVersionTooNewPropertyName ); // Don't need to store this in database.
										if ( UIHelper.IsUserInteractionAllowed )
										{
											ErrorHandler.Instance.ShowError( new VersionTooNewException( code, ( string ) files[ "AppVersion" ] ).Message );
										}
									}
									else // If the job version is too old
									{
										// Archives below version 11.0 are refused: for example,
										// "10.2" is older than "11.0", so cleanup is turned off
										// and an unsupported-archive error is shown.
										string jobVersion = files[ "AppVersion" ] as string;

										if ( jobVersion != null )
										{
											string minVersion = "11.0";
											if ( BidBuildVersion.IsVersionOlder( jobVersion, minVersion ) )
											{
												deleteNewFilesOnFailure = false;

												if ( UIHelper.IsUserInteractionAllowed )
												{
													ErrorHandler.Instance.ShowError( string.Format( UIContent.ErrorRestoreUnsupportedArchive, code, jobVersion, minVersion ) );
												}
											}
										}
									}
									// Currency steps run only when no error has been flagged so
									// far.
									if ( deleteNewFilesOnFailure ) // True if no errors yet
									{
										// BaseCurrency
										CurrencyInfo baseCurrencyInfo = null;
										// If the archive's base currency differs from the system
										// base currency, the user gives a conversion factor. OK
										// uses the system currency info with that rate; cancel
										// clears both flags, so the backup is restored and no
										// files are removed.
										string baseCurrencyName = ( string ) files[ "BaseCurrencyName" ];
										if ( !string.IsNullOrEmpty( baseCurrencyName ) )
										{
											CurrencyInfo systemBaseCurrency = Utility.BaseCurrencyInfo;

											if ( systemBaseCurrency != null && systemBaseCurrency.Name != baseCurrencyName )
											{
												// Adjust exchange rate.

												using ( BaseCurrencyConversionFactorForm form = new BaseCurrencyConversionFactorForm(
													code, baseCurrencyName, systemBaseCurrency.Name, true ) )
												{
													if ( form.ShowDialog() == DialogResult.OK )
													{
														baseCurrencyInfo = Utility.BaseCurrencyInfo;
														baseCurrencyInfo.ConversionRate = form.Factor;
													}
													else
													{
														deleteNewFilesOnFailure = deleteFailedJob = false;
													}
												}
											}
										}

										if ( deleteNewFilesOnFailure ) // True if no errors yet
										{
											// DefaultCurrency
											CurrencyInfo defaultCurrencyInfo = null;
											// Archives without a default currency name trigger the
											// same currency prompt as new jobs; cancelling clears
											// both flags.
											if ( string.IsNullOrEmpty( ( string ) files[ "DefaultCurrencyName" ] ) ) // For backwards compatibility.  
											{
												bool cancelled;
												defaultCurrencyInfo = PromptForDefaultCurrency( code, true, out cancelled );
												if ( cancelled )
												{
													deleteNewFilesOnFailure = deleteFailedJob = false;
												}
											}

											if ( deleteNewFilesOnFailure ) // True if no errors yet
											{
												bool isBareBonesDataPresent = false;
												// An overwrite reuses the old job object. A new code
												// creates one with bare-bones data marked present,
												// and isBareBonesDataPresent becomes true only when
												// that creation succeeds.
												job = oldJob;
												if ( job == null )
												{
													job = ( Job ) RequestWork( BidMaster.JobArray, this, "CreateJobCore", true, code, isTempJob, true, isSnapshot, isTemplate );
													isBareBonesDataPresent = job != null;
												}
												if ( job != null )
												{
													// The unzipped properties are applied to the row;
													// includeCostDetails is passed along.
													job.SetJobProperties( files, includeCostDetails );

													// Reached only for an overwritten existing job; its
													// properties are saved immediately.
													if ( !isBareBonesDataPresent ) // Finishes saving job properties in new job.
													{
														// Only saves job data from tables directly involved in setting the job properties.  Try to avoid 
														// database timestamps/concurrency errors.
														BusinessObjectRequestManager.RequestSaveJob( job, false );

														if ( job.IsUpgradeNeeded )
														{
															// UpgradeData will fire the JobSaved event, but
															// upgrading also loads data source, which can't
															// be done on the business thread.
															sendSavedNotification = false;
														}
													}

													// The currencies are on the job only for the load,
													// and the finally clears them along with
													// IsRestoring.
													job.BaseCurrencyInfo = baseCurrencyInfo;
													job.DefaultCurrencyInfo = defaultCurrencyInfo;
													try
													{
														// A snapshot is never loaded; its unzipped files are
														// kept and the unloaded job is returned.
														if ( isSnapshot )
														{
															deleteNewFilesOnFailure = false;
														}
														else
														{
															// IsRestoring stays set for the whole load and the
															// steps after it.
															job.IsRestoring = true;
															if ( job.Load( false, false, false, false, false ) != null )
															{
																if ( !includeCostDetails ) RemoveCostDetails?.Invoke( job );
																if ( !includePriceChanges ) RemovePBSChanges?.Invoke( job );
																if ( !includeQuoteRelated )
																{
																	RemoveCommitments?.Invoke( job );
																	RemoveRFQs?.Invoke( job );
																	RemoveQuotes?.Invoke( job );
																}

																// In cloud deployments this also strips commitments,
																// payment statuses, users and input controls.
																RemoveUnsupportedData( job );

																// Temp jobs do not raise JobReadyGUI.
																if ( !isTempJob )
																	OnJobReadyGUI( job );

																// The last timesheet download time for this code is
																// cleared, passing whether user interaction is
																// allowed.
																Utility.ClearLastTimesheetDownloadTime( job.Code, UIHelper.IsUserInteractionAllowed );

																// A job that cannot be saved keeps its files and is
																// returned unsaved; a successful save also turns
																// cleanup off.
																if ( !job.CanSave )
																{
																	deleteNewFilesOnFailure = false;
																}
																else
																	// Don't do this before SetJobProperties(); doesn't have UID until the GetCommand is executed.
																	if ( job.Save( sendSavedNotification ) )
																{
																	if (autoIncludeJobToConnectedAnalytics)
																	{
																		IncludeJobToConnectedAnalytics(job);
																	}

																	deleteNewFilesOnFailure = false;
																}
															}
														}
													}
													finally
													{
														job.BaseCurrencyInfo = null;
														job.DefaultCurrencyInfo = null;
														job.IsRestoring = false;
													}
												}
											}
										}
									}
								}
							}
						}
						catch ( Exception ex )
						{
							// After an exception, deleteFailedJob is cleared so the backup is
							// restored. The cleanup flag keeps its value, so new files may still
							// be removed.
							deleteFailedJob = false;
							LogManager.Log( ex );

							if ( UIHelper.IsUserInteractionAllowed )
							{
								ErrorHandler.Instance.ShowError( UIContent.JobFactoryErrorCreateJobUnexpected, ex.Message );
							}
						}
						finally
						{
							try
							{
								// Cleanup job directory as necessary.
								if ( deleteNewFilesOnFailure && ( 0 != string.Compare(code, "HDLibrary") ) )
								{
									// Cleanup never runs for the HDLibrary code. Without a job
									// object only the directory is removed; otherwise the job is
									// deleted through the GUI path and null is returned.
									if ( job == null )
									{
										DataAccessManager.RemoveJobDirectory( code, isTempJob );
									}
									else
									{
										job.DeleteFromGuiDirect();
										job = null;
									}
								}

								// The folder comes back from the backup only when deleteFailedJob
								// was cleared, that is after a currency cancel or an exception.
								safeCreator.Restore( deleteFailedJob );
							}
							finally
							{
								LogManager.Log( Level.Low, "Done creating job '{0}' from archive '{1}' (isArchiveFileOnServer={2})", code, archiveReference, isArchiveFileOnServer );
								// The done message is logged and the lock released even if cleanup
								// or restore throws.
								UnlockJob( code );
							}
						}
					}
				}
			}

			return job;
		}

		/// <summary>
		/// Cloud deployments drop data categories through the handlers of these events; elsewhere
		/// nothing changes.
		/// </summary>
		public void RemoveUnsupportedData( Job job )
		{
			if ( AppConfiguration.Instance.IsCloudDeployment )
			{
				RemoveCommitments?.Invoke( job );
				RemovePaymentStatuses?.Invoke( job );
				RemoveUsers?.Invoke( job );
				RemoveInputControls?.Invoke( job );
			}
		}

		/// <remarks>
		/// If this method returns true in an overwriting import against an existing, loaded job,
		/// then the method must lock that existing job to allow the import to proceed.
		/// </remarks>
		private bool PrepareToCreateJob( string code, Job sourceJob, bool requireSourceJob, bool bareBones, bool overwriteExistingJob, bool isLibraryJob )
		{
			// When a source is required but missing, createJob starts false and every later check
			// is skipped.
			bool createJob = !requireSourceJob || sourceJob != null;
			// Looked up before the thread check so it can be used to close forms of the existing
			// job.
			Job existingJob = GetJob( code );

			// Creation waits for business-thread work and may show dialogs, so calling it from the
			// business thread throws.
			if ( BusinessObjectFactory.IsBusinessObjectThread )
				throw new ApplicationException( "CreateJob() should never be called directly from the BusinessObjectThread." );

			// Overwriting a loaded job has to close its forms, which only the GUI thread can do; a
			// refusal to close them aborts with an error.
			if ( createJob && existingJob != null && overwriteExistingJob )
			{
				if ( TalvoNix.UserInterface.GuiThreadInvoker.InvokeRequired )
					throw new ApplicationException( "CreateJob() should be called from the GUI thread when overwriting an existing job that is loaded." );

				if ( existingJob.IsLoaded )
				{
					// This could lead to the job not being saved by users who refuse to agree
					// to close their forms when asked.
					if ( !DialogManager.Instance.CloseAllForms( existingJob ) )
					{
						createJob = false;
						ErrorHandler.Instance.ShowError( UIContent.JobFactoryErrorRestoreAbortedFormsNotClosed );
					}
				}
			}

			if ( createJob && sourceJob != null )
			{
				// A library or bare-bones source must load; if Load returns null, creation is
				// refused.
				if ( ( bareBones || sourceJob.IsLibraryJob ) && sourceJob.Load() == null )
				{
					createJob = false;
					ErrorHandler.Instance.ShowError( UIContent.JobFactoryErrorCreateJobSourceNotLoaded, string.Format( UIContent.JobFactoryErrorCreateJobSourceNotLoaded, sourceJob.ReadableCode ) );
				}
			}

			// The code is validated; the last argument asks for a uniqueness check only when not
			// overwriting.
			if ( createJob && !JobValidationUtilities.ValidateJobCode( code, isLibraryJob, !overwriteExistingJob ) )
			{
				createJob = false;
			}

			// The main window is refreshed only when creation will go ahead.
			if ( createJob )
			{
				DialogManager.Instance.RefreshMainMdiWindow();
			}

			return createJob;
		}
		#endregion

		#region BA: MergeJob?

		/// <summary>
		/// Jobs cannot be inserted into other objects, so no insert action is allowed.
		/// </summary>
		public override BusinessObjectFactory.InsertActionFlags GetAllowedInsertAction( Job job, object source, object dest )
		{
			return BusinessObjectFactory.InsertActionFlags.None;
		}

		/// <summary>
		/// Returns an empty list, consistent with no insert action being allowed.
		/// </summary>
		protected override ArrayList InsertBusinessObjects( Job job, ArrayList parentObjects, ArrayList objects, BusinessObjectFactory.InsertActionFlags action, Hashtable userResponses )
		{
			return new ArrayList();
		}
		#endregion

		/// <summary>
		/// BinarySearch returns an index of 0 or more when found and a negative number otherwise,
		/// which is why the list must stay sorted.
		/// </summary>
		public bool IsPriceContributingColumn( string columnName )
		{
			return mPriceContributingColumnNames.BinarySearch( columnName ) > -1;
		}

		/// <summary>
		/// Same lookup against the read-only list sorted in PostInit.
		/// </summary>
		internal bool IsColumnReadOnlyInUnloadedJob( string columnName )
		{
			return mReadOnlyColumnNamesInUnloadedJobs.BinarySearch( columnName ) > -1;
		}

		/// <summary>
		/// Save multiple jobs from BidBuild GUI
		/// </summary>
		/// <remarks>This method should only be called from the GUI thread</remarks>
		public void SaveJobsFromGUI( ArrayList jobsToSave )
		{
			// We need to check for locked jobs.  SaveFromGUI calls Save which will
			// flip out if the job is checked out and its IsJobCheckedOut property
			// hasn't been set correctly.			
			StringBuilder lockedJobs = new StringBuilder();
			// Jobs that fail CanSave are removed from the caller's own list, and their codes are
			// gathered one per line. The i-- keeps the index on the element that moved into the
			// freed slot.
			for ( int i = 0; i < jobsToSave.Count; i++ )
			{
				if ( !( ( Job ) jobsToSave[ i ] ).CanSave )
				{
					lockedJobs.Append( ( ( Job ) jobsToSave[ i ] ).Code ).Append( "\n" );
					jobsToSave.RemoveAt( i-- );
				}
			}

			if ( jobsToSave.Count > 0 )
			{
				// The progress bar is shown only for more than one job.
				bool multiple = jobsToSave.Count > 1;

				try
				{
					//show progress bar
					if ( multiple )
						ProgressBarDialog.InitOnBusinessObjectThread( jobsToSave.Count, UIContent.JobFactoryProgressSavingMultipleJobsTitle );

					// We need to save each job one by one.  If we don't, we are prone to
					// deadlocks.
					// 
					// Each job should still save any impacted global data but the critical
					// pieces such as the job resource itself are all saved to separate 
					// tables, thus avoiding the deadlock potential above.  transactional 
					// as well.
					foreach ( Job job in jobsToSave )
					{
						if ( multiple )
							ProgressBarDialog.StepOnBusinessObjectThread( UIContent.JobFactoryProgressSavingMultipleJobsStep, job.Code );

						// Saved one job at a time, in list order.
						job.Save();
					}
				}
				finally
				{
					//hide progress bar
					if ( multiple )
						ProgressBarDialog.WorkCompletedOnBusinessObjectThread();
				}
			}

			// If any jobs have fail the CanSave test, then alert user.
			if ( lockedJobs.Length > 0 )
			{
				// The skipped codes are reported after the saves, so the saveable jobs are saved
				// first.
				ErrorHandler.Instance.ShowError( UIContent.JobFactoryErrorSavingJobsInUse,
					string.Format( UIContent.JobFactoryErrorSavingJobsInUseDetail, lockedJobs ) );
			}
		}

		/// <summary>
		/// Bid master is not tracked as a loaded job. JobLoaded handlers run before the state
		/// becomes Loaded.
		/// </summary>
		internal void OnJobLoaded( Job job, CompleteJobState jobStateData )
		{
			if ( !job.IsBidMaster )
			{
				// Throws if this code is already tracked; see mLoadedJobs.
				mLoadedJobs.Add( job.Code, job );
			}

			if ( JobLoaded != null )
			{
				JobLoaded( job, jobStateData );
			}

			job.SetJobState( Job.JobState.Loaded );
		}

		/// <summary>
		/// Queues OnJobReady as local work on the business thread, with a null currency replaced by
		/// typeof(CurrencyInfo) in the argument list.
		/// </summary>
		private void RequestOnJobReady( Job job )
		{
			object baseCurrency = job.BaseCurrencyInfo;
			object defaultCurrency = job.DefaultCurrencyInfo;

			BusinessObjectRequestManager.RequestLocalWork( null, this, true, "OnJobReady", null,
				job, baseCurrency != null ? baseCurrency : typeof( CurrencyInfo ), defaultCurrency != null ? defaultCurrency : typeof( CurrencyInfo ) );
		}

		/// <summary>
		/// Currencies are placed on the job before JobReady handlers run, and the state becomes
		/// Ready only after they finish.
		/// </summary>
		internal void OnJobReady( Job job, CurrencyInfo baseCurrencyInfo, CurrencyInfo defaultCurrencyInfo )
		{
			job.BaseCurrencyInfo = baseCurrencyInfo;
			job.DefaultCurrencyInfo = defaultCurrencyInfo;

			if ( JobReady != null )
			{
				JobReady( job );
			}

			job.SetJobState( Job.JobState.Ready );
		}

		internal void OnPostJobCopy( Job job )
		{
			if ( PostJobCopy != null )
			{
				PostJobCopy( job );
			}
		}

		/// <summary>
		/// Does nothing without handlers or a GUI invoker. Off the GUI thread it reposts itself
		/// with BeginInvoke, so handlers run later and the caller does not wait.
		/// </summary>
		internal void OnJobReadyGUI( Job job )
		{
			if ( JobReadyGUI != null && GuiThreadInvoker.IsAvailable )
			{
				if ( GuiThreadInvoker.InvokeRequired )
				{
					GuiThreadInvoker.BeginInvoke( new JobEventHandler( OnJobReadyGUI ), job );
				}
				else
				{
					JobReadyGUI( job );
				}
			}
		}

		/// <summary>
		/// Handlers set IsDirty on shared event args; with none subscribed the args' default value
		/// is returned.
		/// </summary>
		internal bool OnJobIsDirty( Job job )
		{
			JobIsDirtyEventArgs isDirtyArgs = new JobIsDirtyEventArgs( job );
			if ( JobIsDirty != null )
			{
				JobIsDirty( isDirtyArgs );
			}

			return isDirtyArgs.IsDirty;
		}

		internal void OnJobSavedGUI( Job job )
		{
			if ( JobSavedGUI != null )
			{
				JobSavedGUI( job );
			}
		}

		internal void OnJobSaved( Job job )
		{
			if ( JobSaved != null )
			{
				JobSaved( job );
			}
		}

		/// <summary>
		/// Fires the JobClosingGUI event using this job factory.
		/// </summary>
		/// <param name="job"></param>
		internal void OnJobClosingGUI( Job job )
		{
			// The flag stays set while handlers run and is reset in the finally.
			IsJobClosingGUI = true;
			try
			{
				if ( JobClosingGUI != null )
				{
					JobClosingGUI( job );
				}
			}
			finally
			{
				IsJobClosingGUI = false;
			}
		}

		/// <summary>
		/// Handlers run before the job leaves the loaded table and drops to the Thin state;
		/// removing a missing code does nothing.
		/// </summary>
		internal void OnJobClosing( Job job )
		{
			if ( JobClosing != null )
			{
				JobClosing( job );
			}

			mLoadedJobs.Remove( job.Code );
			job.SetJobState( Job.JobState.Thin );
		}

		/// <summary>
		/// False for unknown codes as well as unloaded jobs.
		/// </summary>
		public bool IsLoaded( string code )
		{
			Job job = GetJob( code );
			return job != null && job.IsLoaded;
		}

		/// <summary>
		/// Looks the code up twice; false when the job does not exist.
		/// </summary>
		public bool GetIsUserAuthorized( string code )
		{
			return GetJob( code ) != null && GetJob( code ).IsUserAuthorized;
		}

		/// <summary>
		/// Gets all of the jobs in the system.
		/// </summary>
		public Job[] GetAllJobs()
		{
			// All jobs under the bid master, sorted by code.
			ArrayList jobs = GetBusinessObjects( BidMaster.Instance );
			jobs.Sort( BusinessObjectFieldComparer.CodeComparer );

			return ( Job[] ) jobs.ToArray( typeof( Job ) );
		}


		/// <summary>
		/// Gets all of the job codes in the system.
		/// </summary>
		public string[] GetAllJobCodes()
		{
			// Includes every job regardless of upgrade state.
			return GetAllJobCodes( false );
		}

		/// <summary>
		/// Gets all of the job codes in the system.
		/// </summary>
		public string[] GetAllJobCodes( bool currentVersionOnly )
		{
			// The library is always listed. With currentVersionOnly set, jobs needing an upgrade
			// are left out: for jobs A (current), B (needs upgrade) and HDLibrary, the result is
			// ["A", "HDLibrary"] in sorted order.
			ArrayList jobs = GetBusinessObjects( BidMaster.Instance );
			List<string> jobCodes = new List<string>();

			foreach ( Job job in jobs )
			{
				if ( job.IsLibraryJob || !currentVersionOnly || !job.IsUpgradeNeeded /* if defaul/"current" then do not include jobs that need upgrading */ )
				{
					jobCodes.Add( job.Code );
				}
			}
			jobCodes.Sort();

			return jobCodes.ToArray();
		}

		/// <summary>
		/// Gets all loaded jobs. If we are 'Save As'-ing a job, the job we create will be
		/// included in this list, but it will not be loaded.
		/// </summary>
		public Job[] GetLoadedJobs()
		{
			// A sorted copy, so callers may close jobs while walking the result.
			ArrayList jobs = new ArrayList( mLoadedJobs.Values );
			jobs.Sort( BusinessObjectFieldComparer.CodeComparer );

			return ( Job[] ) jobs.ToArray( typeof( Job ) );
		}

		/// <summary>
		/// Gets all loaded jobs that are dirty.
		/// </summary>
		public Job[] GetDirtyJobs()
		{
			ArrayList dirtyJobs = new ArrayList();

			foreach ( Job job in GetLoadedJobs() )
			{
				// Jobs loaded only to support another job are not reported as dirty.
				if ( !job.IsLoadedForAnotherJob && job.IsJobDirty )
				{
					dirtyJobs.Add( job );
				}
			}

			return ( Job[] ) dirtyJobs.ToArray( typeof( Job ) );
		}

		/// <summary>
		/// Closes all jobs that are currently loaded.
		/// </summary>
		public bool CloseAllJobs( bool closeLibrary )
		{
			// The variable actually holds the last Close result, so the method returns true when
			// every job closed or none were loaded.
			bool cancelled = true;
			
			if ( AllJobsClosing != null )
			{
				AllJobsClosing( this, EventArgs.Empty );
			}

			// The library is held back and added last, and only when asked and loaded.
			List<Job> jobsToBeClosed = GetLoadedJobs().Where( j => !j.IsLibraryJob ).ToList();

			if ( closeLibrary && mLoadedJobs.ContainsKey( "HDLibrary" ) )
			{
				jobsToBeClosed.Add( LibraryJob );
			}

			foreach ( Job job in jobsToBeClosed )
			{
				// Stops at the first job whose Close returns false, leaving the rest open.
				cancelled = job.Close();
				if ( !cancelled )
				{
					break;
				}
			}

			// The failure event is raised only when a close was refused.
			if ( !cancelled && AllJobsClosingFailed != null )
			{
				AllJobsClosingFailed( this, EventArgs.Empty );
			}

			return cancelled;
		}

		#endregion

		/// <summary>
		/// Runs after base validation. It asks for password confirmation, maps Drarotro expense
		/// values to captions and confirms benchmark source changes. A false result blocks the
		/// change.
		/// </summary>
		protected override bool PreProcessDataColumnEvents( Job job, string columnName, ArrayList columnChangeInfos )
		{
			// Columns requiring special validation

			bool isValid = base.PreProcessDataColumnEvents( job, columnName, columnChangeInfos );

			if ( isValid )
			{
				// The password dialog needs the GUI, so it is skipped on the business thread.
				if ( columnName == "ProtectionPassword" && !IsBusinessObjectThread )
				{
					// Only the first change's proposed value is checked; an empty or null password
					// skips confirmation.
					string proposedValue = (string) ( ( ColumnChangeInfo ) columnChangeInfos[ 0 ] ).mProposedValue;

					if ( proposedValue != null && proposedValue.ToString().Length > 0 )
					{
						InputBoxResult ibResult = ConfirmPasswordForm.Show( DialogManager.Instance.ActiveMdiParent );

						// A cancelled dialog or a mismatch blocks the change; a mismatch adds the
						// incorrect-password text in front of the message.
						if ( !ibResult.OK || ibResult.Text != proposedValue )
						{
							isValid = false;
							string errorString = UIContent.JobFactoryValidatePasswordNotChanged;
							if ( ibResult.OK )
							{
								errorString = UIContent.JobFactoryValidatePasswordNotChangeIncorrectPassword + "  " + errorString;
							}
							ErrorHandler.Instance.ShowError( errorString );
						}
					}
				}
			}

			// Runs only if earlier checks passed.
			if ( isValid && columnName.StartsWith( "DrarotroExpenseCategory" ) )
			{
				object[] predefinedValues = GetPredefinedValues( columnName );
				foreach ( ColumnChangeInfo cci in columnChangeInfos )
				{
					// Values outside the predefined list are treated as cost category names and
					// replaced by the matching expense caption.
					string proposedValue = (string) cci.mCurrentValue;
					if ( Array.IndexOf( predefinedValues, proposedValue ) < 0 )
					{
						// Proposed value is not one of the old or new 'CostCategoryNamesForDrarotro'.  Expecting it to be cost category name; get expense category caption.
						cci.mCurrentValue = DrarotroScheduleHelper.GetExpenseCaptionFromCostCategoryName( proposedValue );
					}
				}
			}

			// Confirmation is asked only when some change sets a source other than null or "None".
			if ( isValid )
			{
				if ( ( columnName == "BenchmarkDataSourceAsEstimated" || columnName == "BenchmarkDataSourceAsBuilt" )
					&& columnChangeInfos.OfType<ColumnChangeInfo>().Any( info => info.mCurrentValue != null && !BenchmarkDataSourceTypeNone.Equals( info.mCurrentValue ) ) )
				{
					string userPrompt = string.Format( UIContent.JobPromptChangeBenchmarkDataSource, UIContent.HumanReadableNameCostItemFactory, UIContent.HumanReadableNameAccountFactory );
					isValid = BusinessObjectManager.Instance.GetConfirmationFromUser( userPrompt, null );
				}
			}

			return isValid;
		}

		/// <summary>
		/// Gathers user answers before a column change is applied: the phase-code prompt, or
		/// currency names for currency UID changes.
		/// </summary>
		protected override void GetUserResponsesEx( ColumnChangeRequest request )
		{
			if ( request.mColumnName == "IsPhaseCodeAutoGenerated" )
			{
				foreach ( object item in request.mColumnChangeInfos )
				{
					// The prompt runs once, on the first job turning the option on, and then
					// returns, however many jobs are selected.
					if ( ( bool ) ( ( ColumnChangeInfo ) item ).mProposedValue )
					{
						// only ask user once regardless of how many job(s) are currently selected
						// if one job is selected, show current starting number as default value

						PromptAutoGeneratePhaseCodes( request );

						//only prompt user for starting number once
						return;
					}
				}
			}
			else if( request.mColumnName == "DefaultCurrencyUID" || request.mColumnName == "ScheduleCurrencyUID" )
			{
				foreach ( ColumnChangeInfo ci in request.mColumnChangeInfos )
				{
					// Only Guid proposals on loaded jobs get a currency name; the response key
					// depends on which currency column changed.
					if ( ci.mProposedValue is Guid )
					{
						Job job = GetJob( ci.mBusinessObjectUID );

						if ( job != null && job.IsLoaded )
						{
							string currencyName = job.GetCurrencyName( (Guid) ci.mProposedValue );
							request.SetUserResponse( request.mColumnName == "DefaultCurrencyUID" ? "DefaultCurrencyName" : "ScheduleCurrencyName", currencyName );
						}
					}
				}
			}
		}

		/// <summary>
		/// The default starting number comes from the root cost item, WbsCode "0", of the first
		/// loaded job whose phase code parses as a positive number, minus one. "1000" gives 999.
		/// Otherwise the job's PhaseCodeStartingNumber is used.
		/// </summary>
		private void PromptAutoGeneratePhaseCodes( ColumnChangeRequest request )
		{
			bool jobFound = false;
			int startingNumber = 0;
			int defaultStartingNumber = 0;
			foreach ( ColumnChangeInfo item in request.mColumnChangeInfos )
			{
				Job j = ( Job ) request.GetBusinessObject( item );
				if ( j != null && j.IsLoaded )
				{
					jobFound = true;
					defaultStartingNumber = j.PhaseCodeStartingNumber;
					// TryParse failure or a value of 0 or less moves on to the next job;
					// defaultStartingNumber keeps the last loaded job's setting.
					if ( int.TryParse( BusinessObjectManager.Instance.GetFactory( "CostItems" ).GetBusinessObject( j, "WbsCode", "0" ).GetColumnString( DatabaseTableColumnNames.CostItems.PhaseCode ), out startingNumber ) && startingNumber > 0 )
					{
						startingNumber--;
						break;
					}
				}
			}

			if ( jobFound )
			{
				// The dialog shows the derived number when it is positive, else the job default.
				using ( PhaseCodePromptDialog dialog = new PhaseCodePromptDialog( startingNumber <= 0 ? defaultStartingNumber : startingNumber, defaultStartingNumber ) )
				{
					DialogResult dlgResult = dialog.ShowDialog();

					if ( dlgResult == DialogResult.OK )
					{
						// Choosing to regenerate asks for confirmation; "No" turns the result into
						// Cancel. Otherwise Yes means preserve and No means regenerate.
						if ( !dialog.IsPreservePhaseCodes && DialogResult.No == Utility.MessageBoxShow( string.Format( UIContent.JobPromptConfirmRegeneratePhaseCodes, dialog.StartingNumber ), UIContent.Attention, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2 ) )
						{
							dlgResult = DialogResult.Cancel;
						}
						else
						{
							dlgResult = dialog.IsPreservePhaseCodes ? DialogResult.Yes : DialogResult.No; // Arbitrary/unused Yes/No				
						}
					}

					// Both responses are always stored, including after a cancel.
					request.SetUserResponse( "PreservePhaseCodes", dlgResult );
					request.SetUserResponse( "PhaseCodeStartingNumber", dialog.StartingNumber );
				}
			}
		}

		#region ResetJobUniqueIdentifiers

		/// <summary>
		/// Gives each job object a new identifier from the bid master sequence, in memory only.
		/// </summary>
		private void ResetJobObjectUniqueIdentifiersWork( ArrayList jobs )
		{
			foreach ( object obj in jobs )
			{
				( ( Job ) obj ).UniqueIdentifier =
							GetNextBusinessObjectUID( BidMaster.Instance, this );
			}
		}

		/// <summary>
		/// Runs the static SQL method through DataAccessManager on the factory type.
		/// </summary>
		public void ResetJobUniqueIdentifiers()
		{
			DataAccessManager.RequestDatabaseWork( typeof( JobFactory ), "ResetJobUniqueIdentifiersWork" );
		}

		private static void ResetJobUniqueIdentifiersWork()
		{
			using ( SqlConnection connection = DataAccessManager.GetBidMasterConnection() )
			{
				SqlCommand command = DataAccessManager.CreateSqlCommand();
				// No WHERE clause: every Jobs row gets a fresh newid() value.
				command.CommandText = string.Format( "UPDATE Jobs Set [{0}]=newid()", "UniqueIdentifier" );
				command.Connection = connection;

				command.ExecuteNonQuery();
			}
		}

		#endregion

		/// <summary>
		/// Raises MergeFinished for the merged job; nothing happens without subscribers.
		/// </summary>
		internal void OnMergeFinished( Job job )
		{
			if ( MergeFinished != null )
			{
				MergeFinished( job );
			}
		}

		/// <summary>
		/// Gives PreJobUpdated subscribers a chance to save their data before a job update.
		/// </summary>
		internal void OnPreJobUpdated( Job job )
		{
			if ( PreJobUpdated != null )
			{
				PreJobUpdated( job );
			}
		}

		public delegate string PayItemLockedChangingHandler( Job job );

		/// <summary>
		/// Without a handler or with an unloaded job the answer is false. A handler's message is
		/// added to the result, which is created if null.
		/// </summary>
		public bool OnPayItemLockedChanging( Job job, ref ValidationResult result )
		{
			bool canChangeLock = false;

			if ( PayItemLockedChanging != null && job.IsLoaded )
			{
				string messageIfCannot = PayItemLockedChanging( job );

				if ( messageIfCannot == null )
				{
					canChangeLock = true;
				}
				else
				{
					if ( result == null )
					{
						result = new ValidationResult();
					}

					result.AddError( "PayItemLocked",
						GetColumnInfo( "PayItemLocked" ).mCaption,
						messageIfCannot );
				}
			}

			return canChangeLock;
		}

		public delegate bool IsJobTrackingModePossibleHandler( Job job, bool trackByAccount );

		/// <summary>
		/// Off the business thread, the user is told about the outcome whenever a handler was
		/// asked.
		/// </summary>
		internal bool OnIsJobTrackingModePossible( Job job, bool trackByAccount )
		{
			bool wasEventFired;
			bool answer = ValidateJobTrackingMode( job, trackByAccount, out wasEventFired );

			// Tell the user any time we fire the event and they are not blocked.
			if ( !IsBusinessObjectThread && wasEventFired )
			{
				if ( answer )
				{
					Utility.MessageBoxShow( UIContent.JobTrackingMethodChangeInfo, UIContent.InformationMessage );
				}
				else
				{
					Utility.MessageBoxShow( UIContent.JobTrackingMethodChangeFailed, UIContent.Attention );
				}
			}

			return answer;
		}

		/// <summary>
		/// False without asking when the tracking method cannot be edited or no handler exists;
		/// wasEventFired tells the caller which case applied.
		/// </summary>
		public bool ValidateJobTrackingMode( Job job, bool trackByAccount, out bool wasEventFired )
		{
			wasEventFired = false;

			if ( job.IsTrackingMethodEditable && IsJobTrackingModePossible != null )
			{
				wasEventFired = true;
				return IsJobTrackingModePossible( job, trackByAccount );
			}

			return false;
		}

		public event EventHandler<SwitchJobTrackingToAutoStatusEventArgs> SwitchJobTrackingToAutoStatus;

		/// <summary>
		/// True when there is no handler or the job is unloaded. Errors are shown only if requested
		/// and allowed, and their texts are joined with newlines.
		/// </summary>
		internal bool OnSwitchJobTrackingToAutoStatus( Job job, bool validateOnly, bool showError )
		{
			bool valid = true;
			if ( SwitchJobTrackingToAutoStatus != null && job.IsLoaded )
			{
				var validatedArgs = new SwitchJobTrackingToAutoStatusEventArgs( job, validateOnly );
				SwitchJobTrackingToAutoStatus( this, validatedArgs );
				valid = validatedArgs.IsValid;
				if ( !valid && showError && UIHelper.IsUserInteractionAllowed )
				{
					if ( validatedArgs.Errors != null && validatedArgs.Errors.Any() )
					{
						ErrorHandler.Instance.ShowError( UIContent.InvalidDataEntered, string.Join( "\n", validatedArgs.Errors ) );
					}
					else
					{
						ErrorHandler.Instance.ShowError( UIContent.InvalidDataEntered );
					}
				}
			}
			return valid;
		}

		/// <summary>
		/// Changes the system base currency and opens every current-version job once so it picks up
		/// the new base. It needs an exclusive lock on the bid master; without it an error is shown
		/// and nothing changes.
		/// </summary>
		public void UpdateSystemBaseCurrency( CurrencyInfo currencyInfo )
		{
			if ( currencyInfo == null ) return;

			if ( !RequestJobLock( BidMaster.StaticCode, BidMaster.StaticUID, UIContent.JobFactoryLockReasonUpdateSystemBaseCurrency ) )
			{
				string message = string.Format( UIContent.JobFactoryErrorUpdateSystemBaseCurrencyUsersInSystem, Components.ProductNameEstimate );
				ErrorHandler.Instance.ShowError( message );
				return;
			}

			// A clone with rate 1 becomes the system base, leaving the caller's object untouched.
			CurrencyInfo newSystemBaseCurrency = ( CurrencyInfo ) currencyInfo.Clone();
			newSystemBaseCurrency.ConversionRate = 1;
			Utility.BaseCurrencyInfo = newSystemBaseCurrency;

			// Get list of all unlocked jobs in database.
			// IICheckIn(89172,2018.1) - Update System Base Currency 
			// forces a restore on all jobs that fail an equal base
			// currency code check.  Instead of that approach 
			// the upgrade is the only thing that was previously
			// causing a base currency mismatch.  Instead our list
			// shouldn't force jobs that mismatch via upgrade to
			// use a forced-restore, we should use them as a filter
			// for those that do not have to.
			string[] outOfDateJobCodes = GetAllJobCodes( true );

			// Counts feed the final message: with 10 codes, 8 loaded and one error, the message
			// reports 8 of 10.
			int jobsUpdated = 0;
			bool hasErrors = false;


			try
			{
				// Upgrade prompts and locked-job messages are suppressed for the whole loop and
				// restored in the finally.
				SuppressJobUpgradeConfirmation = true;
				mSuppressJobLockedMessage = true;

				int count = 1;

				ProgressBarDialog.InitOnBusinessObjectThread( outOfDateJobCodes.Length, string.Format( UIContent.JobFactoryProgressUpdateSystemBaseCurrencyTitle, outOfDateJobCodes.Length ) );

				// Loop through the jobs and put them in memory
				foreach ( string jobCode in outOfDateJobCodes )
				{
					// Each job gets its own clone of the new currency as its base for the load,
					// cleared in the finally.
					Job job = GetJob( jobCode );

					try
					{
						// In memory only
						job.BaseCurrencyInfo = ( CurrencyInfo ) currencyInfo.Clone();

						ProgressBarDialog.StepOnBusinessObjectThread( string.Format( UIContent.JobFactoryProgressUpdateSystemBaseCurrencyStep, count++, outOfDateJobCodes.Length, jobCode ) );

						// The first Load argument is true only for HDLibrary.
						job.Load( jobCode == "HDLibrary", false );

						if ( job.IsLoaded ) jobsUpdated++;
					}
					catch ( Exception loadEx )
					{
						LogManager.Log( loadEx );
						hasErrors = true;
					}
					finally
					{
						job.BaseCurrencyInfo = null;
					}

					// Every job except the library is closed again so jobs do not pile up in
					// memory; close errors count as errors.
					if ( job != null && !job.IsLibraryJob )
					{
						try
						{
							// Always close jobs!  Removes job from memory.
							// Close will not save library job, and that is 
							// what we actually need in this case.
							job.Close();
						}
						// This file is either not there (missing base currency info)
						// or something else went wrong.
						catch ( Exception useEx )
						{
							LogManager.Log( useEx );
							hasErrors = true;
						}
					}
				}
			}
			finally
			{
				SuppressJobUpgradeConfirmation = false;
				mSuppressJobLockedMessage = false;

				//hide progress bar
				ProgressBarDialog.WorkCompletedOnBusinessObjectThread();

				// The bid master lock is released before the summary is shown.
				UnlockJob( BidMaster.StaticCode );

				if ( hasErrors )
				{
					ErrorHandler.Instance.ShowError( string.Format( UIContent.JobFactoryErrorUpdateSystemBaseCurrencyCompletedWithErrors, jobsUpdated, outOfDateJobCodes.Length ) );
				}
				else
				{
					ErrorHandler.Instance.ShowError( UIContent.Attention, UIContent.JobFactoryUpdateSystemBaseCurrencyComplete );
				}
			}
		}

		/// <summary>
		/// Return an ArrayList containing the job codes of all jobs that should be upgraded
		/// </summary>
		/// <returns>Job codes</returns>
		public ArrayList GetJobCodesToUpgrade()
		{
			// Codes of jobs whose version is behind, in code order.
			ArrayList allJobs = new ArrayList( GetAllJobs() );
			ArrayList jobsToUpgrade = new ArrayList();

			foreach ( Job job in allJobs )
			{
				if ( job.IsUpgradeNeeded )
				{
					jobsToUpgrade.Add( job.Code );
				}
			}

			return jobsToUpgrade;
		}

		internal bool HasJobsToUpgrade()
		{
#pragma warning disable 0618 // 'BusinessObjectFactory.GetCachedKeys(BusinessObject, string, bool)' is obsolete: 'Obsolete method...use sproc'
			// More than one distinct cached AppVersion key counts as a mix of versions; if every
			// job shares one version, the count is 1 and the answer is false.
			return GetCachedKeys( BidMaster.Instance, "AppVersion", false ).Count > 1;
#pragma warning restore 0618
		}

		/// <summary>
		/// With a prompt, the user may cancel before anything runs, and false is returned. With
		/// nothing to upgrade, the prompt path shows a completion message and true is returned.
		/// </summary>
		public bool UpgradeAllJobs( bool prompt )
		{
			ArrayList jobsToUpgrade = GetJobCodesToUpgrade();
			bool allSucceeded = true;

			if ( jobsToUpgrade.Count > 0 )
			{
				if ( prompt )
				{
					if ( DialogResult.Cancel == Utility.MessageBoxShow( string.Format( UIContent.JobFactoryPromptUpgradeJobs, jobsToUpgrade.Count, Components.ProductNameEstimate ), UIContent.Attention, MessageBoxButtons.OKCancel ) )
					{
						return false;
					}
					DialogManager.Instance.RefreshMainMdiWindow();
				}

				allSucceeded = UpgradeJobsInternal( jobsToUpgrade, true );
			}
			else if ( prompt )
			{
				Utility.MessageBoxShow( UIContent.JobFactoryUpgradeJobsCompleteText,
					UIContent.JobFactoryUpgradeJobsCompleteTitle, MessageBoxButtons.OK );
			}

			return allSucceeded;
		}

		public bool UpgradeSpecificJobs( ArrayList jobCodes )
		{
			return UpgradeJobsInternal( jobCodes, false );
		}

		/// <summary>
		/// Upgrades each listed job by loading it with IsInternalUpgrade set, then closes every job
		/// except the library. The result is true only when the number of loaded upgrades equals
		/// the list length, so a listed job that no longer needs upgrading makes it false.
		/// </summary>
		private bool UpgradeJobsInternal( ArrayList jobCodes, bool isUpgradingAll )
		{
			int upgradedCount = 0;
			bool hadErrors = false;

			try
			{
				SuppressJobUpgradeConfirmation = true;
				mSuppressJobLockedMessage = true;
				int count = 1;

				// The caption reads "all jobs" or the count with singular or plural wording.
				string jobCodesCaption = isUpgradingAll ? 
					UIContent.JobFactoryProgressUpgradeAllJobs :
					string.Format( "{0} {1}", jobCodes.Count, ( jobCodes.Count == 1 ? UIContent.JobSingular : UIContent.JobPlural ) );

				ProgressBarDialog.InitOnBusinessObjectThread( jobCodes.Count, UIContent.JobFactoryProgressUpgradeJobsTitle, jobCodesCaption );

				// Order doesn't matter here since loading a job does recex and auto-save if it needs it.
				// Though the order that the job codes are in affect the initial load.
				foreach ( string jobCode in jobCodes )
				{
					Job job = GetJob( jobCode );

					try
					{
						ProgressBarDialog.StepOnBusinessObjectThread( string.Format( UIContent.JobFactoryProgressUpgradeJobsStep, count++, jobCodes.Count, jobCode ) );

						if ( job.IsUpgradeNeeded )
						{
							bool wasCancelled;
							// A cancelled currency prompt stops the whole batch, not just this
							// job.
							PreCurrencyUpgrade( job, true, out wasCancelled );
							if ( wasCancelled ) break;

							// IsInternalUpgrade is set only around the load and cleared in the
							// finally.
							job.IsInternalUpgrade = true;
							job.Load( jobCode == "HDLibrary", false );

							if ( job.IsLoaded )
								upgradedCount++;
						}
					}
					catch ( Exception upgradeEx )
					{
						LogManager.Log( upgradeEx );
						hadErrors = true;
					}
					finally
					{
						job.IsInternalUpgrade = false;
					}

					if ( job != null && !job.IsLibraryJob )
					{
						try
						{
							job.Close();
						}
						catch ( Exception closeEx )
						{
							LogManager.Log( closeEx );
							hadErrors = true;
						}
					}
				}
			}
			finally
			{
				SuppressJobUpgradeConfirmation = false;
				mSuppressJobLockedMessage = false;

				//hide progress bar
				ProgressBarDialog.WorkCompletedOnBusinessObjectThread();

				// The summary checks the database again: if no mixed versions remain, completion
				// is shown. A clean run shows completion too, unless other errors were already
				// shown. Otherwise an error count is shown.
				if ( !HasJobsToUpgrade() )
				{
					ErrorHandler.Instance.ShowError( UIContent.JobFactoryUpgradeJobsCompleteTitle, UIContent.JobFactoryUpgradeJobsCompleteText );
				}
				else if ( !hadErrors && upgradedCount == jobCodes.Count )
				{
					//if any errors were invoked earlier there is no need to inform about all jobs upgraded
					if ( !ErrorHandler.Instance.HasInvokedErrors )
					{
						if (AppConfiguration.Instance.IsCloudDeployment )
						{
							ErrorHandler.Instance.ShowError( UIContent.JobFactoryUpgradeJobsCompleteTitle,
								string.Format( UIContent.JobFactoryUpgradeSelectedJobs, jobCodes.Count ) );
						}
						else
						{
							ErrorHandler.Instance.ShowError( UIContent.JobFactoryUpgradeJobsCompleteTitle, UIContent.JobFactoryUpgradeJobsCompleteText );
						}
					}
				}
				else if ( hadErrors )
				{
					ErrorHandler.Instance.ShowError( string.Format( UIContent.JobFactoryErrorUpgradeViewLog, upgradedCount, jobCodes.Count ) );
				}
				else
				{
					ErrorHandler.Instance.ShowError( string.Format( UIContent.JobFactoryErrorUpgrade, upgradedCount, jobCodes.Count ) );
				}

				// Messages queued through AddUpgradeMessage during the loads are shown or logged
				// last.
				ShowUpgradeMessages();
			}

			return upgradedCount == jobCodes.Count;
		}

		/// <summary>
		/// Upgrade messages gathered during a batch, keyed by message text.
		/// </summary>
		private Dictionary<string, string> mUpgradeMessages = new Dictionary<string, string>();

		public void AddUpgradeMessage ( string message, string detail )
		{
			string existingDetail;
			if ( mUpgradeMessages.TryGetValue( message, out existingDetail ) )
			{
				// A repeated message keeps one entry whose details are separated by a blank line:
				// "d1" then "d2" becomes "d1", newline, newline, "d2".
				detail = string.Format( "{0}{1}{1}{2}", existingDetail, Environment.NewLine, detail );
			}

			mUpgradeMessages[message] = detail;
		}

		/// <summary>
		/// Shown as dialogs when interaction is allowed, otherwise logged; the queue is emptied
		/// either way.
		/// </summary>
		private void ShowUpgradeMessages()
		{
			if ( mUpgradeMessages.Any() )
			{
				foreach ( KeyValuePair<string, string> entry in mUpgradeMessages )
				{
					if ( UIHelper.IsUserInteractionAllowed )
					{
						ErrorHandler.Instance.ShowError( UIContent.Attention, entry.Key, entry.Value );
					}
					else
					{
						LogManager.Log( Level.Error, entry.Key );
						LogManager.Log( Level.Error, entry.Value );
					}
				}

				mUpgradeMessages.Clear();
			}
		}

		/// <summary>
		/// Set by the batch operations above so ShowJobUpgradeConfirmation returns false without
		/// asking.
		/// </summary>
		public bool SuppressJobUpgradeConfirmation;

		public void PreCurrencyUpgrade( Job job, bool canCancel, out bool wasCancelled )
		{
			wasCancelled = false;

			// Asks for a currency only for a job needing a currency upgrade that has no default
			// currency yet; a cancel leaves the job unchanged.
			if ( job.IsCurrencyUpgradeNeeded && job.DefaultCurrencyInfo == null )
			{
				CurrencyInfo defaultCurrencyInfo = PromptForDefaultCurrency( job.Code, canCancel, out wasCancelled );

				if ( !wasCancelled )
				{
					job.DefaultCurrencyInfo = defaultCurrencyInfo;
				}
			}
		}

		public CurrencyInfo PromptForDefaultCurrency( string jobCode, bool canCancel, out bool wasCancelled )
		{
			wasCancelled = false;

			// A saved preference wins, and no dialog is shown.
			CurrencyInfo result = UserPreferences.DefaultJobCurrencyInfo;
			if ( result == null )
			{
				using ( JobDefaultCurrencySelectionDialog dialog = new JobDefaultCurrencySelectionDialog( jobCode, canCancel ) )
				{
					if ( dialog.ShowDialog() == DialogResult.OK )
					{
						result = dialog.SelectedCurrency;

						if ( dialog.Remember )
						{
							// With Remember checked, the choice is saved, falling back to the base
							// currency if none was selected; the returned value may still be null.
							UserPreferences.DefaultJobCurrencyInfo = result ?? Utility.BaseCurrencyInfo;
						}
					}
					else
					{
						wasCancelled = true;
					}
				}
			}

			return result;
		}

		public override bool CanConvertCurrencyDependentColumnValuesWhenRateChanges
		{ get { return false; } }

		#region ResourceReviewInfo

		/// <summary>
		/// Queues one list under the shared lock, then tries to show the review form.
		/// </summary>
		public void AddResourceReviewInfo( ArrayList list )
		{
			lock ( mResourceReviewInfos.SyncRoot )
			{
				mResourceReviewInfos.Add( list );
			}

			ShowResourceReviewInfo();
		}

		private void ShowResourceReviewInfo()
		{
			// Returns early when nothing is queued, the user cannot interact or the main window is
			// gone.
			lock ( mResourceReviewInfos.SyncRoot )
			{
				if ( mResourceReviewInfos.Count == 0 ) return;
			}

			if ( !UIHelper.IsUserInteractionAllowed ) return;

			if ( DialogManager.Instance.ActiveMdiParent.IsDisposed )
				return;

			// Off the GUI thread it reposts itself, so several adds made before it runs end up in
			// one dialog.
			if ( GuiThreadInvoker.InvokeRequired )
			{
				GuiThreadInvoker.BeginInvoke( new MethodInvoker( ShowResourceReviewInfo ) );
				return;
			}

			BusinessObjectFactory resourceFactory = BusinessObjectManager.Instance.GetFactory( "Resources" );

			ResourceReviewForm resourceReviewForm = new ResourceReviewForm();
			resourceReviewForm.AddColumn( "Job", 150 );
			resourceReviewForm.AddColumn( resourceFactory.GetColumnInfo( "Code" ).CleanCaption, 150 );
			resourceReviewForm.AddColumn( resourceFactory.GetColumnInfo( "ResourceFileUID" ).CleanCaption, 150 );
			resourceReviewForm.AddColumn( resourceFactory.GetColumnInfo( "GeographicAreaUID" ).CleanCaption, 150 );
			resourceReviewForm.AddColumn( resourceFactory.GetColumnInfo( "WageZoneUID" ).CleanCaption, 150 );
			resourceReviewForm.AddColumn( resourceFactory.GetColumnInfo( "OrganizationalCategoryUID" ).CleanCaption, 150 );

			// Queued rows are copied into the form and the queue cleared under the lock, so rows
			// added later wait for the next call.
			lock ( mResourceReviewInfos.SyncRoot )
			{
				foreach ( ArrayList info in mResourceReviewInfos )
				{
					resourceReviewForm.AddData( info );
				}
				mResourceReviewInfos.Clear();
			}

			resourceReviewForm.ShowDialog();
		}

		private ArrayList mResourceReviewInfos = new ArrayList();

		#endregion

		#region JobUpgradeConfirmation

		/// <summary>
		/// Returns false without asking when confirmations are suppressed or interaction is not
		/// allowed. Otherwise it returns true, even when a remembered "yes" skips the dialog.
		/// </summary>
		internal bool ShowJobUpgradeConfirmation( string readableJobCode, bool allowCancelUpgrade, out bool cancelUpgrade )
		{
			cancelUpgrade = false;
			bool confirmationFlag = true;

			if ( !SuppressJobUpgradeConfirmation && UIHelper.IsUserInteractionAllowed )
			{
				confirmationFlag = false;

				// Calculate confirmation text
				bool[] upgradeInfo = UserPreferences.GetUserResponse( PreferenceKeys.Upgrade );

				// A stored upgrade preference whose first entry is true skips the dialog.
				if ( upgradeInfo == null || upgradeInfo.Length == 0 || !upgradeInfo[ 0 ] )
				{
					string confirmationText = string.Format( UIContent.JobUpgradeConfirmationFormat, readableJobCode, Components.ProductNameEstimate );
					ConfirmationOptions options = ConfirmationOptions.YesRemember;

					// Without cancel the dialog offers No; with cancel it adds a note that points
					// to the register dialog's upgrade command.
					if ( !allowCancelUpgrade )
					{
						options |= ConfirmationOptions.No;
					}
					else
					{
						options |= ConfirmationOptions.CanCancel;
						confirmationText = confirmationText + "\r\n\r\n";
						if ( AppConfiguration.Instance.IsCloudDeployment )
						{
							confirmationText += string.Format( UIContent.JobUpgradeConfirmationNoteUpgrade, UIContent.UpgradeJobs, DefaultFormCaptions.JobRegisterDialog ); 
						}
						else
						{
							confirmationText += string.Format( UIContent.JobUpgradeConfirmationNoteUpgradeAll, UIContent.UpgradeAllJobs, DefaultFormCaptions.JobRegisterDialog );
						}
						confirmationText += "\r\n\r\n";
						confirmationText += UIContent.JobUpgradeConfirmationQuestion;
					}

					using ( HDYesNoForm conformationForm = new HDYesNoForm( options, ConfirmationCode.UpgradeJob, confirmationText, UIContent.Attention ) )
					{
						conformationForm.ShowDialog();

						// A yes with Remember saves the preference. Cancel sets cancelUpgrade. Any
						// other code, including No, leaves both outputs as they are.
						switch ( conformationForm.ConfirmationResult.mCode )
						{
							case ConfirmationCode.Yes:
							case ConfirmationCode.UpgradeJob:
								if ( conformationForm.ConfirmationResult.mRemember )
								{
									UserPreferences.SaveUserResponse( PreferenceKeys.Upgrade, true );
								}
								break;

							case ConfirmationCode.Cancel:
							case ConfirmationCode.UpgradeCancelled:
								cancelUpgrade = true;
								break;
						}
					}
				}
			}

			return !confirmationFlag;
		}
		#endregion

		/// <summary>
		/// Upgrades the bid master's Jobs table row by row, one version step after another,
		/// comparing each threshold with the table's original version. Ordinary jobs are handled by
		/// PreJobLoaded instead.
		/// </summary>
		protected override void UpgradeData( Job job, string originalVersionNumber, bool isInternalRelease, DataTable table )
		{
			// Upgrades that are relevent to all business objects.
			if ( job.IsBidMaster )
			{
				// Added Tag1-3 Email fields.
				// This needs to be performed here so that it will execute for libary as well as loaded jobs.
				if ( BidBuildVersion.IsVersionOlder( originalVersionNumber, "2004.3" ) && table.Columns.Contains( "Tag1" ) )
				{
					// Perform the upgrade on all jobs.
					foreach ( DataRow row in table.Rows )
					{
						// The 2004.3 step runs only if the old Tag1 column is still in the table.
						UpgradeJobRow( row, "2004.3" );
					}
				}

				// Rows already at 2005.2 are still forced through that step when no tracking
				// method is set, or when both forecast options are off.
				bool upgrade_2005_2 =
					BidBuildVersion.IsVersionOlder( originalVersionNumber, "2005.2" );

				foreach ( DataRow row in table.Rows )
				{
					// Not all jobs created prior to version 2005.2 will be upgraded.  Check for slight differences
					// in how they were set up prior to 2005.2.
					bool forceUpgrade = false;
					if ( !upgrade_2005_2 )
					{
						forceUpgrade =
							// Force the upgrade by
							// enabling Phase Code.
							// This is the "cost spread" setting if Phase Code
							// is not enabled.
							( ( !DataAccessManager.GetSafeDbBool( row[ DatabaseTableColumnNames.Jobs.IsTrackingByAccount ] )
							&& !DataAccessManager.GetSafeDbBool( row[ DatabaseTableColumnNames.Jobs.IsUsingCbsCodes ] )
							&& !DataAccessManager.GetSafeDbBool( row[ DatabaseTableColumnNames.Jobs.IsUsingPhaseCodes ] ) )
							// Bogus user configuration where both
							// forecasting options are disabled.
							|| ( !DataAccessManager.GetSafeDbBool( row[ DatabaseTableColumnNames.Jobs.IsForecastProfitBasedOnCurrentUnitProfits ] )
							&& !DataAccessManager.GetSafeDbBool( row[ DatabaseTableColumnNames.Jobs.IsForecastProfitBasedOnForecastPrice ] ) ) );
					}

					if ( upgrade_2005_2 || forceUpgrade )
					{
						UpgradeJobRow( row, "2005.2" );
					}
				}

				// Same idea for 2005.3: later rows are forced through when no submit-to-owner
				// option is set.
				bool upgrade_2005_3 =
					BidBuildVersion.IsVersionOlder( originalVersionNumber, "2005.3" );

				if ( upgrade_2005_3 )
				{
					// Older tables first have their empty strings turned into nulls.
					ConvertEmptyStringsToNull( table );
				}

				foreach ( DataRow row in table.Rows )
				{
					// Not all jobs created prior to version 2005.3 will be upgraded.  Check for slight differences
					// in how they were set up prior to 2005.3.
					bool forceUpgrade = false;
					if ( !upgrade_2005_3 )
					{
						forceUpgrade =
							( !DataAccessManager.GetSafeDbBool( row[ DatabaseTableColumnNames.Jobs.SubmitToOwnerAtEnd ] ) &&
							!DataAccessManager.GetSafeDbBool( row[ DatabaseTableColumnNames.Jobs.SubmitToOwnerAtDay ] ) &&
							!DataAccessManager.GetSafeDbBool( row[ DatabaseTableColumnNames.Jobs.SubmitToOwnerAtDays ] ) &&
							!DataAccessManager.GetSafeDbBool( row[ DatabaseTableColumnNames.Jobs.SubmitToOwnerAtWeeks ] ) );
					}

					if ( upgrade_2005_3 || forceUpgrade )
					{
						UpgradeJobRow( row, "2005.3" );
					}
				}

				// Applied in this order; each listed version runs UpgradeJobRow on every row when
				// the original version is older.
				foreach ( string version in new string[] { "2006.1.1", "2006.2", "2007.1", "2008.1", "10.2", "10.3", "11.0.4", "12.0", "12.0.0.22", "12.0.0.31", "12.0.0.32", "12.0.0.39", "12.0.0.42", "12.0.0.43", "12.1.0.2", "13.1.0.10" } )
				{
					if ( BidBuildVersion.IsVersionOlder( originalVersionNumber, version ) )
					{
						foreach ( DataRow row in table.Rows )
						{
							UpgradeJobRow( row, version );
						}
					}
				}

				// BaseCurrency column added in upgrade for mutli-currency support. 
				if ( BidBuildVersion.IsVersionOlder( originalVersionNumber, "10.0" ) )
				{
					// The base currency is read on the upgrade's current connection and
					// transaction, and every row gets its name.
					CurrencyInfo baseCurrencyInfo = Utility.GetBaseCurrencyInfo( NonFactoryUpgrade.CurrentConnection, NonFactoryUpgrade.CurrentTransaction );
					if ( baseCurrencyInfo != null )
					{
						foreach ( DataRow row in table.Rows )
						{
							row[ DatabaseTableColumnNames.Jobs.BaseCurrencyName ] = baseCurrencyInfo.Name;
						}
					}
				}

				// IICheckIn(20025, 13.1) - added IsTempJob/IsSnapshot later so it wouldn't get included
				// in these upgrades.  Doing it now, with workaround for the split upgrade transaction.
				// This only works because we already know this column is there (we just checked it) which
				// is what Factory.UpgradeData() is being called using as well.
				if ( BidBuildVersion.IsVersionOlder( originalVersionNumber, "13.1.0.7" ) )
				{
					// Both flags are set directly on each row, as the note below explains.
					foreach ( DataRow row in table.Rows )
					{
						// Don't use Update( row ) because it won't work across multiple transactions.
						row[ DatabaseTableColumnNames.Jobs.IsTempJob ] = false;
						row[ DatabaseTableColumnNames.Jobs.IsSnapshot ] = false;
					}
				}

				if ( BidBuildVersion.IsVersionOlder( originalVersionNumber, "18.3.0.0" ) )
				{
					// If either is null assume they should be in sync.
					bool hasAsEstimated = table.Columns.Contains( DatabaseTableColumnNames.Jobs.IsBenchmarkAsEstimated );
					bool hasAsBuilt = table.Columns.Contains( DatabaseTableColumnNames.Jobs.IsBenchmarkAsBuilt );

					foreach ( DataRow row in table.Rows )
					{
						// A null as-estimated source becomes "Data Warehouse" with the old filters
						// copied when the old flag was set, otherwise "None". A missing old column
						// counts as unset.
						if ( row.IsNull( DatabaseTableColumnNames.Jobs.BenchmarkDataSourceAsEstimated ) )
						{
							if ( hasAsEstimated && (bool) row[ DatabaseTableColumnNames.Jobs.IsBenchmarkAsEstimated ] )
							{
								row[ DatabaseTableColumnNames.Jobs.BenchmarkDataSourceAsEstimated ] = BenchmarkDataSourceTypeDataWarehouse; // Previous default value.

								if ( table.Columns.Contains( DatabaseTableColumnNames.Jobs.BenchmarkAccountFilter ) )
								{
									row[ DatabaseTableColumnNames.Jobs.BenchmarkAsEstimatedAccountFilter ] = row[ DatabaseTableColumnNames.Jobs.BenchmarkAccountFilter ];
								}
								row[ DatabaseTableColumnNames.Jobs.BenchmarkAsEstimatedCostItemFilter ] = row[ DatabaseTableColumnNames.Jobs.BenchmarkItemFilter ];
								row[ DatabaseTableColumnNames.Jobs.BenchmarkAsEstimatedJobFilter ] = row[ DatabaseTableColumnNames.Jobs.BenchmarkJobFilter ];
							}
							else
							{
								row[ DatabaseTableColumnNames.Jobs.BenchmarkDataSourceAsEstimated ] = BenchmarkDataSourceTypeNone;
							}
						}

						// The as-built side follows the same rule with its own flag and filter
						// columns.
						if ( row.IsNull( DatabaseTableColumnNames.Jobs.BenchmarkDataSourceAsBuilt ) )
						{
							if ( hasAsBuilt && (bool) row[ DatabaseTableColumnNames.Jobs.IsBenchmarkAsBuilt ] )
							{
								row[ DatabaseTableColumnNames.Jobs.BenchmarkDataSourceAsBuilt ] = BenchmarkDataSourceTypeDataWarehouse; // Previous default value.

								if ( table.Columns.Contains( DatabaseTableColumnNames.Jobs.BenchmarkAccountFilter ) )
								{
									row[ DatabaseTableColumnNames.Jobs.BenchmarkAsBuiltAccountFilter ] = row[ DatabaseTableColumnNames.Jobs.BenchmarkAccountFilter ];
								}
								row[ DatabaseTableColumnNames.Jobs.BenchmarkAsBuiltCostItemFilter ] = row[ DatabaseTableColumnNames.Jobs.BenchmarkItemFilter ];
								row[ DatabaseTableColumnNames.Jobs.BenchmarkAsBuiltJobFilter ] = row[ DatabaseTableColumnNames.Jobs.BenchmarkJobFilter ];
							}
							else
							{
								row[ DatabaseTableColumnNames.Jobs.BenchmarkDataSourceAsBuilt ] = BenchmarkDataSourceTypeNone;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Applies the change for one exact target version to a row; an unmatched string changes
		/// nothing except that a missing UniqueIdentifier is always filled in.
		/// </summary>
		private void UpgradeJobRow( DataRow row, string toVersion )
		{
			// Instead of the Tag1-3 no longer used fields.
			if ( toVersion == "2004.3" )
			{
				// Tag pointers must match tag UIDs
				row[ DatabaseTableColumnNames.Jobs.OptEstimatorTagUID ] = row[ DatabaseTableColumnNames.Jobs.Tag1 ];
				row[ DatabaseTableColumnNames.Jobs.OptDistrictOfficeTagUID ] = row[ DatabaseTableColumnNames.Jobs.Tag2 ];
				row[ DatabaseTableColumnNames.Jobs.OptSalesOfficeTagUID ] = row[ DatabaseTableColumnNames.Jobs.Tag3 ];
			}

			// Basically treat 2005.2 as if it were a new install.
			if ( toVersion == "2005.2" )
			{
				// These were added in 2005.1 Async release.
				row[ DatabaseTableColumnNames.Jobs.IsSpreadingIndirectCostsByIndividualCostCategory ] = true;
				row[ DatabaseTableColumnNames.Jobs.IsSpreadingIndirectCostsByTopLevelCostCategory ] = false;
				row[ DatabaseTableColumnNames.Jobs.IsSpreadingIndirectCostsByDirectCostContribution ] = false;

				row[ DatabaseTableColumnNames.Jobs.IsForecastProfitBasedOnCurrentUnitProfits ] = true;
				row[ DatabaseTableColumnNames.Jobs.IsForecastProfitBasedOnForecastPrice ] = false;

				// These are entirely new for upgrades.
				row[ DatabaseTableColumnNames.Jobs.IsUsingCbsCodes ] =
					( !DataAccessManager.GetSafeDbBool( row[ DatabaseTableColumnNames.Jobs.IsTrackingByAccount ] )
						&& !DataAccessManager.GetSafeDbBool( row[ DatabaseTableColumnNames.Jobs.IsUsingPhaseCodes ] ) );
			}

			// No longer worried about sync-ing these fields.
			if ( toVersion == "2005.3" )
			{
				// From ShowOwnerPaymentRelease()
				row[ DatabaseTableColumnNames.Jobs.SubmitToOwnerAtEnd ] = false;
				row[ DatabaseTableColumnNames.Jobs.SubmitToOwnerAtDay ] = true;
				row[ DatabaseTableColumnNames.Jobs.SubmitToOwnerAtDays ] = false;
				row[ DatabaseTableColumnNames.Jobs.SubmitToOwnerAtWeeks ] = false;

				row[ DatabaseTableColumnNames.Jobs.SubmitToOwnerDay ] = 4;
				row[ DatabaseTableColumnNames.Jobs.SubmitToOwnerDays ] = 1;
				row[ DatabaseTableColumnNames.Jobs.SubmitToOwnerWeeks ] = 1;
				row[ DatabaseTableColumnNames.Jobs.DaysBeforeCashReceived ] = 30;

				row[ DatabaseTableColumnNames.Jobs.OwnerReleaseAtEnd ] = true;
				row[ DatabaseTableColumnNames.Jobs.OwnerReleaseDate ] = System.Convert.DBNull;

				// From ShowYourPaymentRelease()
				row[ DatabaseTableColumnNames.Jobs.SubmitToYouAtEnd ] = false;
				row[ DatabaseTableColumnNames.Jobs.SubmitToYouAtDay ] = true;
				row[ DatabaseTableColumnNames.Jobs.SubmitToYouAtDays ] = false;
				row[ DatabaseTableColumnNames.Jobs.SubmitToYouAtWeeks ] = false;

				row[ DatabaseTableColumnNames.Jobs.SubmitToYouDay ] = 4;
				row[ DatabaseTableColumnNames.Jobs.SubmitToYouDays ] = 1;
				row[ DatabaseTableColumnNames.Jobs.SubmitToYouWeeks ] = 1;
				row[ DatabaseTableColumnNames.Jobs.DaysBeforeCashPaid ] = 30;

				row[ DatabaseTableColumnNames.Jobs.YouReleaseAtEnd ] = true;
				row[ DatabaseTableColumnNames.Jobs.YourReleaseDate ] = System.Convert.DBNull;

				// From ShowCostSpreaders()
				row[ DatabaseTableColumnNames.Jobs.CostTimingForResources ] = true;
				row[ DatabaseTableColumnNames.Jobs.CashUsesPayQuantity ] = false;

				// Passwords that do not start with "[~>" go through DeprecatedDecrypt and are then
				// encrypted again with ConfigUtils.Encrypt.
				string pass = row[ DatabaseTableColumnNames.Jobs.ProtectionPassword ] as string;
				if ( pass != null && !pass.StartsWith( "[~>" ) )
				{
					pass = DeprecatedDecrypt( pass );

					row[ DatabaseTableColumnNames.Jobs.ProtectionPassword ] = ConfigUtils.Encrypt( pass, "<ENCRYPTION_KEY>" );
				}
			}

			// Only a non-string Schedule is replaced with DefaultSchedule, which is null when no
			// default scheduler is registered.
			if ( toVersion == "2006.1" && !( row[ DatabaseTableColumnNames.Jobs.Schedule ] is string ) )
			{
				row[ DatabaseTableColumnNames.Jobs.Schedule ] = DefaultSchedule;
			}

			if ( toVersion == "2006.2" )
			{
				row[ DatabaseTableColumnNames.Jobs.IsScheduleResourcesNone ] = true;
			}

			if ( toVersion == "2007.1" )
			{
				row[ DatabaseTableColumnNames.Jobs.IsScheduleRollUpPlugDaysLongest ] = true;

				// N.B. The 2007.1 and 9.3.0.0 changes only apply to jobs with Schedule=Drarotro (i.e. when Default is Drarotro) but that 
				// is all this method (UpgradeJobRow) is called for. 

				// For 2007.1 upgrade use 10 original 'CostCategoryNamesForDrarotro'; modified 'CostCategoryNamesForDrarotro' for 9.3 are only used for new jobs.
				string[] original = DrarotroScheduleHelper.CostCategoryNamesForDrarotro;

				row[ DatabaseTableColumnNames.Jobs.IsScheduleBudgetedCosts ] = false;
				row[ DatabaseTableColumnNames.Jobs.DrarotroExpenseCategoryLabor ] = original[ 0 ];
				row[ DatabaseTableColumnNames.Jobs.DrarotroExpenseCategoryOwnedEquipment ] = original[ 1 ];
				row[ DatabaseTableColumnNames.Jobs.DrarotroExpenseCategoryRentedEquipment ] = original[ 2 ];
				row[ DatabaseTableColumnNames.Jobs.DrarotroExpenseCategorySupplies ] = original[ 3 ];
				row[ DatabaseTableColumnNames.Jobs.DrarotroExpenseCategoryMaterials ] = original[ 4 ];
				row[ DatabaseTableColumnNames.Jobs.DrarotroExpenseCategorySubcontract ] = original[ 5 ];
				row[ DatabaseTableColumnNames.Jobs.DrarotroExpenseCategoryFees ] = original[ 6 ];
				row[ DatabaseTableColumnNames.Jobs.DrarotroExpenseCategoryAllowance ] = original[ 7 ];
				row[ DatabaseTableColumnNames.Jobs.DrarotroExpenseCategoryCustomCategory1 ] = original[ 8 ];
				row[ DatabaseTableColumnNames.Jobs.DrarotroExpenseCategoryUndefined ] = original[ 9 ];
			}

			if ( toVersion == "2008.1" )
			{
				row[ DatabaseTableColumnNames.Jobs.IsScheduleSuperiors ] = true;
				row[ DatabaseTableColumnNames.Jobs.IsScheduleResourcesUsingPlugDays ] = true;
				row[ DatabaseTableColumnNames.Jobs.IsScheduleResourcesAccountCodes ] = false;
			}

			if ( toVersion == "10.2" )
			{
				if ( row.Table.Columns.Contains( DatabaseTableColumnNames.Jobs.IsScheduleLabor ) )
				{
					// The old boolean schedule flags become 1 or 0 type values, but only if the
					// old columns still exist.
					int isTrue = 1;
					int isFalse = 0;
					row[ DatabaseTableColumnNames.Jobs.ScheduleLaborType ] = DataAccessManager.GetSafeDbBool( row[ DatabaseTableColumnNames.Jobs.IsScheduleLabor ] ) ? isTrue : isFalse;
					row[ DatabaseTableColumnNames.Jobs.ScheduleConstructionEquipmentType ] = DataAccessManager.GetSafeDbBool( row[ DatabaseTableColumnNames.Jobs.IsScheduleConstructionEquipment ] ) ? isTrue : isFalse;
					row[ DatabaseTableColumnNames.Jobs.ScheduleRentedConstructionEquipmentType ] = DataAccessManager.GetSafeDbBool( row[ DatabaseTableColumnNames.Jobs.IsScheduleRentedConstructionEquipment ] ) ? isTrue : isFalse;
					row[ DatabaseTableColumnNames.Jobs.ScheduleInstalledMaterialType ] = DataAccessManager.GetSafeDbBool( row[ DatabaseTableColumnNames.Jobs.IsScheduleInstalledMaterial ] ) ? isTrue : isFalse;
					row[ DatabaseTableColumnNames.Jobs.ScheduleInstalledEquipmentType ] = DataAccessManager.GetSafeDbBool( row[ DatabaseTableColumnNames.Jobs.IsScheduleInstalledEquipment ] ) ? isTrue : isFalse;
					row[ DatabaseTableColumnNames.Jobs.ScheduleSuppliesType ] = DataAccessManager.GetSafeDbBool( row[ DatabaseTableColumnNames.Jobs.IsScheduleSupplies ] ) ? isTrue : isFalse;
					row[ DatabaseTableColumnNames.Jobs.ScheduleUniqueType ] = DataAccessManager.GetSafeDbBool( row[ DatabaseTableColumnNames.Jobs.IsScheduleUnique ] ) ? isTrue : isFalse;
				}
				row[ DatabaseTableColumnNames.Jobs.IsSchedulePhysicalPercentComplete ] = true;
			}

			if ( toVersion == "10.3" )
			{
				// If neither percent-complete basis is set, cost contribution becomes the basis.
				bool manHour = DataAccessManager.GetSafeDbBool( row[ DatabaseTableColumnNames.Jobs.IsPercentCompleteByManHourContribution ] );
				bool cost = DataAccessManager.GetSafeDbBool( row[ DatabaseTableColumnNames.Jobs.IsPercentCompleteByCostContribution ] );
				if ( !cost && !manHour )
				{
					row[ DatabaseTableColumnNames.Jobs.IsPercentCompleteByCostContribution ] = true;
				}

				bool tag1Exists = row.Table.Columns.Contains( DatabaseTableColumnNames.Jobs.IsScheduleTag1 );
				// Walks ScheduleTag1Field to ScheduleTag20Field (i = 0 gives "ScheduleTag1Field");
				// a null field becomes Filter when the matching IsScheduleTag flag was set, else
				// Undefined, stored as the enum's number in text.
				for ( int i = 0; i < 20; i++ )
				{
					string column = string.Format( "ScheduleTag{0}Field", i + 1 );
					if ( DataAccessManager.IsNullValue( row[ column ] ) )
					{
						bool isFiltered = false;
						if ( tag1Exists )
						{
							string tagColumn = string.Format( "IsScheduleTag{0}", i + 1 );
							isFiltered = DataAccessManager.GetSafeDbBool( row[ tagColumn ] );
						}
						DrarotroScheduleHelper.ScheduleTagFieldType type = isFiltered ? DrarotroScheduleHelper.ScheduleTagFieldType.Filter : DrarotroScheduleHelper.ScheduleTagFieldType.Undefined;
						row[ column ] = ((int)type).ToString();
					}
				}

				// New user-defined field columns were not originally part of the upgrade -- answers in NULLs.  Should never be NULL anywhere.
				for ( int i = 0; i < 10; i++ )
				{
					// ScheduleUserDefined1Field to 10Field are filled with Undefined only where
					// null.
					string column = string.Format( "ScheduleUserDefined{0}Field", i + 1 );
					if ( DataAccessManager.IsNullValue( row[ column ] ) )
					{
						row[ column ] = ((int)DrarotroScheduleHelper.ScheduleUserDefinedFieldType.Undefined).ToString();
					}
				}
			}

			if ( toVersion == "11.0.4" )
			{
				row[ DatabaseTableColumnNames.Jobs.IsMaintenanceShiftArrangementsStandard ] = true;
				row[ DatabaseTableColumnNames.Jobs.IsMaintenanceShiftArrangementsCostItem ] = false;
				row[ DatabaseTableColumnNames.Jobs.IsMaintenanceShiftArrangementsCustom ] = false;

				row[ DatabaseTableColumnNames.Jobs.MaintenanceWorkHoursPerShift ] = DataAccessManager.GetSafeDbDouble( row[ DatabaseTableColumnNames.Jobs.WorkHoursPerShift ] );
				row[ DatabaseTableColumnNames.Jobs.MaintenancePayHoursPerShift ] = DataAccessManager.GetSafeDbDouble( row[ DatabaseTableColumnNames.Jobs.PayHoursPerShift ] );
				row[ DatabaseTableColumnNames.Jobs.MaintenanceWageScale1 ] = DataAccessManager.GetSafeDbDouble( row[ DatabaseTableColumnNames.Jobs.WageScale1 ] );
				row[ DatabaseTableColumnNames.Jobs.MaintenanceWageScale2 ] = DataAccessManager.GetSafeDbDouble( row[ DatabaseTableColumnNames.Jobs.WageScale2 ] );
				row[ DatabaseTableColumnNames.Jobs.MaintenanceWageScale3 ] = DataAccessManager.GetSafeDbDouble( row[ DatabaseTableColumnNames.Jobs.WageScale3 ] );
			}

			if ( toVersion == "12.0" )
			{
				// UoM was a required field and column Name was changed, but technically the job was created at 2005.2.
				row[ DatabaseTableColumnNames.Jobs.IsOriginalBudgetEstablished ] = false;
				row[ DatabaseTableColumnNames.Jobs.IsScheduleCalendars ] = true;
				row[ DatabaseTableColumnNames.Jobs.IsScheduleJobStartDate ] = true;
				row[ DatabaseTableColumnNames.Jobs.PhaseCodeStartingNumber ] = 1000;
			}

			if ( toVersion == "12.0.0.22" )
			{
				row[ DatabaseTableColumnNames.Jobs.IsTrackingAllowedForAnyItem ] = true;
				row[ DatabaseTableColumnNames.Jobs.IsPercentCompleteByCurrentEstimate ] = true;
			}

			if ( toVersion == "12.0.0.27" )
			{
				row[ DatabaseTableColumnNames.Jobs.IsJobTrackingActive ] = false;
			}

			if ( toVersion == "12.0.0.31" && row.IsNull( DatabaseTableColumnNames.Jobs.BenchmarkDataSourceAsEstimated ) )
			{
				// Now false by default for new jobs.  Don't want to set true before BenchmarkAsEstimatedJobFilter parameter is updated.  Will be set by name containing this after opening 
				// job restore page (will error if is not set) or when running the benchmark.
				row[ DatabaseTableColumnNames.Jobs.IsBenchmarkAverageWeighted ] = false;

				row[ DatabaseTableColumnNames.Jobs.IsBenchmarkCostPerUnit ] = false;
				row[ DatabaseTableColumnNames.Jobs.IsBenchmarkManHoursPerUnit ] = false;
				row[ DatabaseTableColumnNames.Jobs.IsBenchmarkUnitsPerManHour ] = false;
				row[ DatabaseTableColumnNames.Jobs.IsBenchmarkFlagStandardDeviation ] = false;
				row[ DatabaseTableColumnNames.Jobs.BenchmarkDataPointsMinimum ] = 0;
				row[ DatabaseTableColumnNames.Jobs.BenchmarkFlagColorLow ] = Color.Green.ToArgb();
				row[ DatabaseTableColumnNames.Jobs.BenchmarkFlagColorMed ] = Color.Yellow.ToArgb();
				row[ DatabaseTableColumnNames.Jobs.BenchmarkFlagColorHigh ] = Color.Red.ToArgb();
				row[ DatabaseTableColumnNames.Jobs.BenchmarkDataSourceAsEstimated ] = BenchmarkDataSourceTypeHdDataWarehouse;
				row[ DatabaseTableColumnNames.Jobs.BenchmarkXAxisField ] = "PrimaryQuantity";
				row[ DatabaseTableColumnNames.Jobs.BenchmarkYAxisField ] = "UnitCost";
				row[ DatabaseTableColumnNames.Jobs.BenchmarkFlagPercentLow ] = 0;
				row[ DatabaseTableColumnNames.Jobs.BenchmarkFlagPercentMed ] = 5;
				row[ DatabaseTableColumnNames.Jobs.BenchmarkFlagPercentHigh ] = 10;
				row[ DatabaseTableColumnNames.Jobs.BenchmarkFlagStdDevLow ] = 0;
				row[ DatabaseTableColumnNames.Jobs.BenchmarkFlagStdDevMed ] = 0.5;
				row[ DatabaseTableColumnNames.Jobs.BenchmarkFlagStdDevHigh ] = 1;
			}

			if ( toVersion == "12.0.0.32" )
			{
				row[ DatabaseTableColumnNames.Jobs.IsEarnedToDateValueCappedByBudget ] = false;
			}

			if ( toVersion == "12.0.0.39" )
			{
				row[ DatabaseTableColumnNames.Jobs.IsForecastMethodRestrictionAllowed ] = false; // Don't want to restrict old jobs.
			}
			if ( toVersion == "12.0.0.42" )
			{
				// A non-empty LastSaved that is not already UTC is converted to UTC.
				DateTime saved = DataAccessManager.GetSafeDbDateTime( row[ DatabaseTableColumnNames.Jobs.LastSaved ], false );
				DateTime clear = DataAccessManager.EmptyDateTime;
				if ( !clear.Equals( saved ) && saved.Kind != DateTimeKind.Utc )
					row[ DatabaseTableColumnNames.Jobs.LastSaved ] = saved.ToUniversalTime();
			}
			if ( toVersion == "12.0.0.43" )
			{
				// Both weighting IDs become 1 when percent complete did not use the current
				// estimate, else 0.
				row[ DatabaseTableColumnNames.Jobs.CostContributionWeightedById ] = !DataAccessManager.GetSafeDbBool( row[ DatabaseTableColumnNames.Jobs.IsPercentCompleteByCurrentEstimate ] ) ? 1 : 0;
				row[ DatabaseTableColumnNames.Jobs.ManHourContributionWeightedById ] = !DataAccessManager.GetSafeDbBool( row[ DatabaseTableColumnNames.Jobs.IsPercentCompleteByCurrentEstimate ] ) ? 1 : 0;
			}
			if ( toVersion == "12.0.0.48" )
			{
				row[ DatabaseTableColumnNames.Jobs.BenchmarkDataSourceAsEstimated ] = BenchmarkDataSourceTypeHdDataWarehouse;
			}
			if ( toVersion == "12.1.0.2" )
			{
				// Covers tags 21 to 25 and user-defined fields 11 to 15; only nulls are filled.
				for ( int i = 21; i < 26; i++ )
				{
					string column = string.Format( "ScheduleTag{0}Field", i );
					if ( DataAccessManager.IsNullValue( row[ column ] ) )
					{
						row[ column ] = ((int)DrarotroScheduleHelper.ScheduleTagFieldType.Undefined).ToString();
					}
				}

				for ( int i = 11; i < 16; i++ )
				{
					string column = string.Format( "ScheduleUserDefined{0}Field", i );
					if ( DataAccessManager.IsNullValue( row[ column ] ) )
					{
						row[ column ] = ((int)DrarotroScheduleHelper.ScheduleUserDefinedFieldType.Undefined).ToString();
					}
				}
			}

			if ( toVersion == "13.1.0.10" )
			{
				row[ DatabaseTableColumnNames.Jobs.ShowMaintenanceLaborManHoursOnCbs ] = true;
			}

			// These upgrades were screwed up when a fix was merged, at least in part due to the fix not being in
			// the right order in DpUpgradeJobs.Run() in trunk to execute w.r.t. the legacy SQL-script upgrades.
			// Its later versions initially added SQL upgrades rather than in DpUpgradeJobs.cs C# method, and the new BBFactory
			// based upgrade for the 18.1 release line was merged to trunk; hitting this section discovered a separate
			// and unrelated failure reading SavedSet data.
			if ( toVersion == "16.0.0.39" )
			{
				// Removed "The 5-to-3 Rule" so this upgrade should happen in all older jobs.
				// This value used to have a default value of true and in all cases both values are
				// transposed to match the underlying default flag color scheme.
				if ( (int) row[ DatabaseTableColumnNames.Jobs.BenchmarkFlagColorLow ] == Color.Green.ToArgb()
					&& (int) row[ DatabaseTableColumnNames.Jobs.BenchmarkFlagColorMed ] == Color.Yellow.ToArgb()
					&& (int) row[ DatabaseTableColumnNames.Jobs.BenchmarkFlagColorHigh ] == Color.Red.ToArgb() )
				{
					// Changed only when all three flags still hold the exact green, yellow and red
					// values, so customized colors stay.
					row[ DatabaseTableColumnNames.Jobs.BenchmarkFlagColorLow ] = Job.DefaultBenchmarkFlagColorLowArgb;
					row[ DatabaseTableColumnNames.Jobs.BenchmarkFlagColorMed ] = Job.DefaultBenchmarkFlagColorMedArgb;
					row[ DatabaseTableColumnNames.Jobs.BenchmarkFlagColorHigh ] = Job.DefaultBenchmarkFlagColorHighArgb;
				}
			}

			// Make sure that every row has a UniqueIdentifier
			// Added suring 2007.1 development, could have gone into any point above.
			if ( Convert.IsDBNull( row[ DatabaseTableColumnNames.Jobs.UniqueIdentifier ] ) )
			{
				// Runs for every version string and fills in a missing UniqueIdentifier.
				row[ DatabaseTableColumnNames.Jobs.UniqueIdentifier ] = Guid.NewGuid();
			}
		}

		// Upgrades that only apply to jobs that are about to be upgraded
		// Called from inside Job.LoadFromDatabase
		internal void PreJobLoaded( Job job )
		{
			// Applies matching in-memory upgrades to a single job while BusinessObjectManager
			// reports it as upgrading; the bid master is never handled here.
			if ( !job.IsBidMaster && BusinessObjectManager.Instance.IsJobUpgrading( job.Code ) )
			{
				// 2004.3
				if ( BidBuildVersion.IsVersionOlder( job.OriginalVersionNumber, "2004.3" ) )
				{
					job.OptEstimatorTagUID = job.Tag1;
					job.OptDistrictOfficeTagUID = job.Tag2;
					job.OptSalesOfficeTagUID = job.Tag3;
				}

				// These will almost always get overridden by the DataTable upgrade, but in case they
				// were mysteriously all left negative, use this as a fall back.
				if ( !job.IsSpreadingIndirectCostsByDirectCostContribution
					 && !job.IsSpreadingIndirectCostsByIndividualCostCategory
					 && !job.IsSpreadingIndirectCostsByTopLevelCostCategory )
				{
					// Fallback when all three spreading options are off: the same defaults as the
					// 2005.2 row upgrade.
					job.IsSpreadingIndirectCostsByIndividualCostCategory = true;
					job.IsSpreadingIndirectCostsByTopLevelCostCategory = false;
					job.IsSpreadingIndirectCostsByDirectCostContribution = false;

					job.IsForecastProfitBasedOnCurrentUnitProfits = true;
					job.IsForecastProfitBasedOnForecastPrice = false;

					job.IsUsingCbsCodes = !job.IsTrackingByAccount && !job.IsUsingPhaseCodes;
				}

				if ( !job.IsPercentCompleteByCostContribution && !job.IsPercentCompleteByManHourContribution )
				{
					job.IsPercentCompleteByCostContribution = true;
				}

				// A null Schedule gets DefaultSchedule, which may itself be null.
				if ( job.Schedule == null )
				{
					job.Schedule = DefaultSchedule;
				}

				if ( !job.IsScheduleRollUpPlugDaysLongest && !job.IsScheduleRollUpPlugDaysTotal )
				{
					job.IsScheduleRollUpPlugDaysLongest = true;
				}

				if ( !job.IsScheduleResourcesScheduled && !job.IsScheduleResourcesAll && !job.IsScheduleResourcesNone )
				{
					job.IsScheduleResourcesNone = true;
				}

				// N.B. Upgrades that should also apply to general 'DpUpgradeJobs.ShouldVersionBeApplied()' should
				// get added there as well!!!

				if ( BidBuildVersion.IsVersionOlder( job.OriginalVersionNumber, "2007.1" ) )
				{
					// With 9.3.0.0 the cost categories will able to be renamed without the labels not matching.  If Drarotro categories are not set, then we need to upgrade
					// from 2007.1 line to preserve old behavior; 'DrarotroExpenseCategoryCustomCategory1' will be set to initial value. 
					string[] original = DrarotroScheduleHelper.CostCategoryNamesForDrarotro;
					job.SetColumnValueDirect( DatabaseTableColumnNames.Jobs.DrarotroExpenseCategoryLabor, original[ 0 ] );
					job.SetColumnValueDirect( DatabaseTableColumnNames.Jobs.DrarotroExpenseCategoryOwnedEquipment, original[ 1 ] );
					job.SetColumnValueDirect( DatabaseTableColumnNames.Jobs.DrarotroExpenseCategoryRentedEquipment, original[ 2 ] );
					job.SetColumnValueDirect( DatabaseTableColumnNames.Jobs.DrarotroExpenseCategorySupplies, original[ 3 ] );
					job.SetColumnValueDirect( DatabaseTableColumnNames.Jobs.DrarotroExpenseCategoryMaterials, original[ 4 ] );
					job.SetColumnValueDirect( DatabaseTableColumnNames.Jobs.DrarotroExpenseCategorySubcontract, original[ 5 ] );
					job.SetColumnValueDirect( DatabaseTableColumnNames.Jobs.DrarotroExpenseCategoryFees, original[ 6 ] );
					job.SetColumnValueDirect( DatabaseTableColumnNames.Jobs.DrarotroExpenseCategoryAllowance, original[ 7 ] );
					job.SetColumnValueDirect( DatabaseTableColumnNames.Jobs.DrarotroExpenseCategoryCustomCategory1, original[ 8 ] );
					job.SetColumnValueDirect( DatabaseTableColumnNames.Jobs.DrarotroExpenseCategoryUndefined, original[ 9 ] );
				}

				if ( BidBuildVersion.IsVersionOlder( job.OriginalVersionNumber, "2008.1" ) )
				{
					job.SetColumnValueDirect( DatabaseTableColumnNames.Jobs.IsScheduleSuperiors, true );
					job.SetColumnValueDirect( DatabaseTableColumnNames.Jobs.IsScheduleResourcesUsingPlugDays, true );
					job.SetColumnValueDirect( DatabaseTableColumnNames.Jobs.IsScheduleResourcesAccountCodes, false );
				}

				if ( BidBuildVersion.IsVersionOlder( job.OriginalVersionNumber, "10.0" ) )
				{
					// Base currency falls back to the system currency; the default falls back to
					// that base, and the schedule currency follows the default.
					CurrencyInfo baseCurrencyInfo = job.BaseCurrencyInfo != null ? job.BaseCurrencyInfo : Utility.BaseCurrencyInfo;
					CurrencyInfo defaultCurrencyInfo = job.DefaultCurrencyInfo != null ? job.DefaultCurrencyInfo : baseCurrencyInfo;
					job.BaseCurrencyName = baseCurrencyInfo.Name;
					job.DefaultCurrencyName = defaultCurrencyInfo.Name;
					job.ScheduleCurrencyName = defaultCurrencyInfo.Name;
				}

				if ( BidBuildVersion.IsVersionOlder( job.OriginalVersionNumber, "10.2" ) )
				{
					job.IsSchedulePhysicalPercentComplete = true;
				}

				if ( BidBuildVersion.IsVersionOlder( job.OriginalVersionNumber, "11.0.4" ) )
				{
					job.MaintenanceWorkHoursPerShift = job.WorkHoursPerShift;
					job.MaintenancePayHoursPerShift = job.PayHoursPerShift;
					job.MaintenanceWageScale1 = job.WageScale1;
					job.MaintenanceWageScale2 = job.WageScale2;
					job.MaintenanceWageScale3 = job.WageScale3;
					job.SetColumnValueDirect( DatabaseTableColumnNames.Jobs.IsMaintenanceShiftArrangementsStandard, true );
					job.SetColumnValueDirect( DatabaseTableColumnNames.Jobs.IsMaintenanceShiftArrangementsCostItem, false );
					job.SetColumnValueDirect( DatabaseTableColumnNames.Jobs.IsMaintenanceShiftArrangementsCustom, false );
				}

				if ( BidBuildVersion.IsVersionOlder( job.OriginalVersionNumber, "12.0" ) )
				{
					job.IsOriginalBudgetEstablished = false;
					job.SetColumnValueDirect( DatabaseTableColumnNames.Jobs.IsScheduleCalendars, true );
					job.SetColumnValueDirect( DatabaseTableColumnNames.Jobs.IsScheduleJobStartDate, true );
					job.SetColumnValueDirect( DatabaseTableColumnNames.Jobs.PhaseCodeStartingNumber, 1000 );
				}

				if ( BidBuildVersion.IsVersionOlder( job.OriginalVersionNumber, "12.0.0.22" ) )
				{
					job.IsTrackingAllowedForAnyItem = true;
					job.IsPercentCompleteByCurrentEstimate = true;
				}

				if ( BidBuildVersion.IsVersionOlder( job.OriginalVersionNumber, "12.0.0.27" ) )
				{
					// This will be set on instance but not written to database by above version upgrade.
					job.IsJobTrackingActive = false;
				}

				if ( BidBuildVersion.IsVersionOlder( job.OriginalVersionNumber, "12.0.0.31" ) && string.IsNullOrEmpty( job.BenchmarkDataSourceAsEstimated ) )
				{
					// Now false by default for new jobs.  Don't want to set true before BenchmarkAsEstimatedJobFilter parameter is updated.  Will be set by name containing this after opening 
					// job restore page (will error if is not set) or when running the benchmark.
					job.SetColumnValueDirect(
						DatabaseTableColumnNames.Jobs.IsBenchmarkAverageWeighted, false );

					job.SetColumnValueDirect(
						DatabaseTableColumnNames.Jobs.IsBenchmarkCostPerUnit,
						false );

					job.SetColumnValueDirect(
						DatabaseTableColumnNames.Jobs.IsBenchmarkManHoursPerUnit,
						false );

					job.SetColumnValueDirect(
						DatabaseTableColumnNames.Jobs.IsBenchmarkUnitsPerManHour,
						false );

					job.SetColumnValueDirect(
						DatabaseTableColumnNames.Jobs.IsBenchmarkFlagStandardDeviation,
						false );

					job.SetColumnValueDirect(
						DatabaseTableColumnNames.Jobs.BenchmarkDataPointsMinimum,
						0 );

					job.SetColumnValueDirect(
						DatabaseTableColumnNames.Jobs.BenchmarkFlagColorLow,
						Color.Green.ToArgb() );

					job.SetColumnValueDirect(
						DatabaseTableColumnNames.Jobs.BenchmarkFlagColorMed,
						Color.Yellow.ToArgb() );

					job.SetColumnValueDirect(
						DatabaseTableColumnNames.Jobs.BenchmarkFlagColorHigh,
						Color.Red.ToArgb() );

					job.SetColumnValueDirect(
						DatabaseTableColumnNames.Jobs.BenchmarkDataSourceAsEstimated,
						BenchmarkDataSourceTypeHdDataWarehouse );

					job.SetColumnValueDirect(
						DatabaseTableColumnNames.Jobs.BenchmarkXAxisField,
						"PrimaryQuantity" );

					job.SetColumnValueDirect(
						DatabaseTableColumnNames.Jobs.BenchmarkYAxisField,
						"UnitCost" );

					job.SetColumnValueDirect(
						DatabaseTableColumnNames.Jobs.BenchmarkFlagPercentLow,
						0 );

					job.SetColumnValueDirect(
						DatabaseTableColumnNames.Jobs.BenchmarkFlagPercentMed,
						5 );

					job.SetColumnValueDirect(
						DatabaseTableColumnNames.Jobs.BenchmarkFlagPercentHigh,
						10 );

					job.SetColumnValueDirect(
						DatabaseTableColumnNames.Jobs.BenchmarkFlagStdDevLow,
						0 );

					job.SetColumnValueDirect(
						DatabaseTableColumnNames.Jobs.BenchmarkFlagStdDevMed,
						0.5 );

					job.SetColumnValueDirect(
						DatabaseTableColumnNames.Jobs.BenchmarkFlagStdDevHigh,
						1 );
				}

				if ( BidBuildVersion.IsVersionOlder( job.OriginalVersionNumber, "12.0.0.32" ) )
				{
					job.IsEarnedToDateValueCappedByBudget = false;
				}

				if ( BidBuildVersion.IsVersionOlder( job.OriginalVersionNumber, "12.0.0.39" ) )
				{
					job.IsForecastMethodRestrictionAllowed = false; // Don't want to restrict old jobs.
				}

				if ( BidBuildVersion.IsVersionOlder( job.OriginalVersionNumber, "12.0.0.42" ) )
				{
					// Reads LastSaved into a local and converts the local copy.
					DateTime saved = job.LastSaved;
					DateTime clear = DataAccessManager.EmptyDateTime;
					if ( !clear.Equals( saved ) && saved.Kind != DateTimeKind.Utc )
						saved = saved.ToUniversalTime();
				}

				if ( BidBuildVersion.IsVersionOlder( job.OriginalVersionNumber, "12.0.0.43" ) )
				{
					job.CostContributionWeightedById = !job.IsPercentCompleteByCurrentEstimate ? 1 : 0;
					job.ManHourContributionWeightedById = !job.IsPercentCompleteByCurrentEstimate ? 1 : 0;

				}

				if ( BidBuildVersion.IsVersionOlder( job.OriginalVersionNumber, "12.0.0.48" ) )
				{
					job.SetColumnValueDirect(
						DatabaseTableColumnNames.Jobs.BenchmarkDataSourceAsEstimated,
						BenchmarkDataSourceTypeHdDataWarehouse );
				}

				if ( BidBuildVersion.IsVersionOlder( job.OriginalVersionNumber, "12.1.0.2" ) )
				{
					for ( int i = 21; i < 26; i++ )
					{
						job.SetColumnValueDirect(
							string.Format( "ScheduleTag{0}Field", i ),
							 ((int)DrarotroScheduleHelper.ScheduleTagFieldType.Undefined).ToString() );
					}

					for ( int i = 11; i < 16; i++ )
					{
						job.SetColumnValueDirect(
							string.Format( "ScheduleUserDefined{0}Field", i ),
							((int)DrarotroScheduleHelper.ScheduleUserDefinedFieldType.Undefined).ToString() );
					}
				}

				if ( BidBuildVersion.IsVersionOlder( job.OriginalVersionNumber, "12.1.0.8" ) )
				{
					job.SetColumnValueDirect( DatabaseTableColumnNames.Jobs.ExcludeMaintenanceFromPlannedManHours, true );
				}

				// Use defaults for any jobs that are missing the payment release data.
				// Existing jobs that do have this data will be unaffected.
				if ( !job.SubmitToOwnerAtDay && !job.SubmitToOwnerAtDays && !job.SubmitToOwnerAtEnd && !job.SubmitToOwnerAtWeeks )
				{
					// From ShowOwnerPaymentRelease()
					job.SubmitToOwnerAtEnd = false;
					// Payment-release defaults are applied only when no submit-to-owner option is
					// set, matching the 2005.3 row values.
					job.SubmitToOwnerAtDay = true;
					job.SubmitToOwnerAtDays = false;
					job.SubmitToOwnerAtWeeks = false;

					job.SubmitToOwnerDay = 4;
					job.SubmitToOwnerDays = 1;
					job.SubmitToOwnerWeeks = 1;
					job.DaysBeforeCashReceived = 30;

					job.OwnerReleaseAtEnd = true;
					job.OwnerReleaseDate = DataAccessManager.EmptyDateTime;

					// From ShowYourPaymentRelease()
					job.SubmitToYouAtEnd = false;
					job.SubmitToYouAtDay = true;
					job.SubmitToYouAtDays = false;
					job.SubmitToYouAtWeeks = false;

					job.SubmitToYouDay = 4;
					job.SubmitToYouDays = 1;
					job.SubmitToYouWeeks = 1;
					job.DaysBeforeCashPaid = 30;

					job.YouReleaseAtEnd = true;
					job.YourReleaseDate = DataAccessManager.EmptyDateTime;

					// From ShowCostSpreaders()
					job.CostTimingForResources = true;
					job.CashUsesPayQuantity = false;
				}

				// Make Maintenance Labor should show up on CBS always for past jobs. 
				if ( BidBuildVersion.IsVersionOlder( job.OriginalVersionNumber, "13.1.0.10" ) )
				{
					job.ShowMaintenanceLaborManHoursOnCbs = true;
				}

				if ( BidBuildVersion.IsVersionOlder( job.OriginalVersionNumber, "16.0.0.39" ) )
				{
					// Removed "The 5-to-3 Rule" so this upgrade should happen in all older jobs.
					// This value used to have a default value of true and in all cases both values are
					// transposed to match the underlying default flag color scheme.
					if ( job.BenchmarkFlagColorLow == Color.Green.ToArgb()
						&& job.BenchmarkFlagColorMed == Color.Yellow.ToArgb()
						&& job.BenchmarkFlagColorHigh == Color.Red.ToArgb() )
					{
						job.BenchmarkFlagColorLow = Job.DefaultBenchmarkFlagColorLowArgb;
						job.BenchmarkFlagColorMed = Job.DefaultBenchmarkFlagColorMedArgb;
						job.BenchmarkFlagColorHigh = Job.DefaultBenchmarkFlagColorHighArgb;
					}
				}

				// Passwords without the "[~>" prefix are run through DeprecatedDecrypt and
				// assigned to ProtectionPassword.
				string pass = job.GetColumnString( DatabaseTableColumnNames.Jobs.ProtectionPassword );
				if ( pass != null && !pass.StartsWith( "[~>" ) )
				{
					pass = DeprecatedDecrypt( pass );
					job.ProtectionPassword = pass;
				}
			}
		}

		/// <summary>
		/// Reverses the string and lowers each character code by one. Each shifted character is
		/// inserted at the front, so "bc" gives 'a' then 'b' in front of it, which is "ba". Null
		/// input gives null.
		/// </summary>
		private string DeprecatedDecrypt( string encrypted )
		{
			string result = null;
			if ( encrypted != null )
			{
				StringBuilder decrypted = new StringBuilder();
				foreach ( char c in encrypted )
				{
					decrypted.Insert( 0, (char) ( c - 1 ) );
				}
				result = decrypted.ToString();
			}
			return result;
		}

		/// <summary>
		/// Reads the recent list on the business thread, which in turn asks the database thread for
		/// the rows.
		/// </summary>
		public string[] GetRecentJobs()
		{
			return RequestWork( (Job[])null, this, "GetRecentJobsViaBusinessThread", true, true ) as string[];
		}

		private string[] GetRecentJobsViaBusinessThread()
		{
			string[] results = (string[]) DataAccessManager.RequestDatabaseWork(this, "GetRecentJobsWork", DirectoryEntryInfo.CurrentUserNameForPreferences);
			// An empty list for a system where "Training Job" exists is seeded with that job and
			// marks a new install.
			if ( results.Length == 0 && GetJob( "Training Job" ) != null )
			{
				IsNewInstall = true;
				AddToRecentJobsViaBusinessThread( "Training Job", false );
				results = new string[] { "Training Job" };
			}

			return results;
		}

		/// <summary>
		/// Rows for the user in ID order; a null user name is sent as DBNull.
		/// </summary>
		private string[] GetRecentJobsWork( string userName )
		{
			ArrayList jobs = new ArrayList();

			using ( SqlConnection connection = DataAccessManager.GetBidMasterConnection() )
			{
				int count = 0;
				using ( SqlCommand getCommand = DataAccessManager.CreateSqlCommand(
					"SELECT JobCode FROM RecentJobs WHERE UserName=@UserName ORDER BY ID", connection ) )
				{
					getCommand.Parameters.AddWithValue( "@UserName", userName != null ? userName : System.Convert.DBNull );

					using ( SqlDataReader reader = getCommand.ExecuteReader() )
					{
						// Reading stops when the rows run out or the count passes MaxRecentJobs.
						for ( ; reader.Read() && count <= MaxRecentJobs; count++ )
						{
							jobs.Add( reader.GetString( 0 ) );
						}
					}
				}
			}

			return (string[]) jobs.ToArray( typeof( string ) );
		}

		public void AddToRecentJobs( string jobCode )
		{
			// The trailing jobCode and true become AddToRecentJobsViaBusinessThread's arguments,
			// so the old position is checked first.
			RequestWork( (Job[])null, this, "AddToRecentJobsViaBusinessThread", true, true, null, null, jobCode, true);
		}

		private void AddToRecentJobsViaBusinessThread( string jobCode, bool checkFirst )
		{
			int oldID = -1;
			// -1 means not in the list; with checkFirst the current 1-based position is looked up.
			if ( checkFirst )
			{
				// See if the job was in the list previously before adding.
				oldID = GetRecentJobID( jobCode );
			}

			// Writes the change on the database thread, then tells listeners.
			DataAccessManager.RequestDatabaseWork( this, "AddToRecentJobsWork", DirectoryEntryInfo.CurrentUserNameForPreferences, jobCode, oldID );
			OnRecentJobsChanged();
		}

		// The 3 cases are:
		// 1. oldID -1 (job is not in recent jobs list): delete entries in last position. Move
		// down remaining entries. Insert job at first position.
		// 2. oldID in [1..4]: delete entries between first. Move down from first to old
		// position. Update job at first position.
		// 3. oldID 5: Move down from first to old position. Update job at first position.
		private void AddToRecentJobsWork( string userName, string jobCode, int oldID )
		{
			// Example with IDs 1 to 5 and the job at ID 3: the delete removes ID 3, the update
			// shifts IDs 1 and 2 to 2 and 3, and the insert puts the job at 1, leaving 4 and 5
			// alone. A new job instead deletes ID 5, shifts all the others, then inserts at 1.
			using ( SqlConnection connection = DataAccessManager.GetBidMasterConnection() )
			{
				// Remove offending records (job in last position, and current job at other positions).
				using ( SqlCommand portionDeleteCommand = DataAccessManager.CreateSqlCommand(
					"DELETE FROM RecentJobs WHERE UserName=@UserName AND (ID > @ID OR JobCode=@JobCode)", connection ) )
				{
					portionDeleteCommand.Parameters.AddWithValue( "@UserName", userName != null ? userName : System.Convert.DBNull );
					// The ID bound is 4 for a new job and 5 otherwise, so only a new job pushes
					// the last entry out.
					portionDeleteCommand.Parameters.AddWithValue( "@ID", 5 - ( oldID == -1 ? 1 : 0 ) ); // Delete the last job if we're just inserting a new one.
					portionDeleteCommand.Parameters.AddWithValue( "@JobCode", jobCode != null ? jobCode : System.Convert.DBNull );
					portionDeleteCommand.ExecuteNonQuery();

					// Bump down the remaining records.
					if ( oldID == -1 )
					{
						// Job was not in list.
						portionDeleteCommand.CommandText = "UPDATE RecentJobs SET ID = ID + 1 WHERE UserName=@UserName";
					}
					else
					{
						// Job was in list, bump down to old position.
						portionDeleteCommand.CommandText = "UPDATE RecentJobs SET ID = ID + 1 WHERE UserName=@UserName AND ID < @ID";
						// For a job already in the list, only entries above its old position move
						// down.
						portionDeleteCommand.Parameters[ "@ID" ].Value = oldID;
					}
					portionDeleteCommand.ExecuteNonQuery();

					// Now simply insert the job because we've bumped down all records.
					portionDeleteCommand.CommandText = "INSERT INTO RecentJobs (ID,UserName,JobCode) VALUES (@ID,@UserName,@JobCode)";
					// The same command object is reused; @ID is set to 1 for the insert.
					portionDeleteCommand.Parameters[ "@ID" ].Value = 1;
					portionDeleteCommand.ExecuteNonQuery();
				}
			}
		}

		public void RemoveFromRecentJobs( string jobCode )
		{
			this.RemoveFromRecentJobs( jobCode, false );
		}

		/// <summary>
		/// With isJobDeleted the job is removed from every user's list, otherwise only from the
		/// current user's.
		/// </summary>
		public void RemoveFromRecentJobs( string jobCode, bool isJobDeleted )
		{
			RequestWork( (Job[])null, this, "RemoveFromRecentJobsViaBusinessThread", true, true, null, null, jobCode, isJobDeleted);
		}

		private void RemoveFromRecentJobsViaBusinessThread( string jobCode, bool isJobDeleted )
		{
			DataAccessManager.RequestDatabaseWork( this, "RemoveFromRecentJobsWork", jobCode, isJobDeleted, DirectoryEntryInfo.CurrentUserNameForPreferences);
			OnRecentJobsChanged();
		}

		/// <summary>
		/// A null code or user name is sent as DBNull.
		/// </summary>
		internal void RemoveFromRecentJobsWork( string jobCode, bool isJobDeleted, string userName )
		{
			using ( SqlConnection connection = DataAccessManager.GetBidMasterConnection() )
			{
				using ( SqlCommand deleteCommand = DataAccessManager.CreateSqlCommand() )
				{
					if ( isJobDeleted )
					{
						deleteCommand.CommandText = "DELETE FROM RecentJobs WHERE JobCode=@JobCode";
						deleteCommand.Parameters.AddWithValue( "@JobCode", jobCode != null ? jobCode : System.Convert.DBNull );
					}
					else
					{
						deleteCommand.CommandText = "DELETE FROM RecentJobs WHERE UserName=@UserName AND JobCode=@JobCode";
						deleteCommand.Parameters.AddWithValue( "@UserName", userName != null ? userName : System.Convert.DBNull );
						deleteCommand.Parameters.AddWithValue( "@JobCode", jobCode != null ? jobCode : System.Convert.DBNull );
					}
					deleteCommand.Connection = connection;
					
					deleteCommand.ExecuteNonQuery();
				}
			}
		}

		// Return -1 if not found, else 1-5.
		private int GetRecentJobID( string jobCode )
		{
			// Returns the 1-based position of the code in the current list, or -1.
			int result = -1;
			string[] recentJobCodes = GetRecentJobs();
			for ( int index = 0; index < recentJobCodes.Length && result == -1; index++ )
			{
				if ( recentJobCodes[ index ] == jobCode )
				{
					result = index + 1;
				}
			}
			return result;
		}

		/// <summary>
		/// Skips when there are no handlers or the main window is disposed; off the GUI thread it
		/// reposts itself. A new object is passed as the sender.
		/// </summary>
		internal void OnRecentJobsChanged()
		{
			if ( RecentJobsChanged != null && !DialogManager.Instance.ActiveMdiParent.IsDisposed )
			{
				if ( GuiThreadInvoker.InvokeRequired )
				{
					GuiThreadInvoker.BeginInvoke( new MethodInvoker( OnRecentJobsChanged ) );
					return;
				}
				RecentJobsChanged( new object(), EventArgs.Empty );
			}
		}

		#region Saved Job History

		/// <summary>
		/// Records a save through the business and database threads.
		/// </summary>
		public void UpdateSavedJobHistory( string jobCode )
		{
			RequestWork( (Job[])null, this, "UpdateSavedJobHistoryViaBusinessThread", true, true, null, null, jobCode );
		}

		private void UpdateSavedJobHistoryViaBusinessThread( string jobCode )
		{
			DataAccessManager.RequestDatabaseWork( this, "UpdateSavedJobHistoryWork", jobCode );
		}

		internal void UpdateSavedJobHistoryWork( string jobCode )
		{
			using ( SqlConnection connection = DataAccessManager.GetBidMasterConnection() )
			{
				using ( SqlCommand command = DataAccessManager.CreateSqlCommand() )
				{
					// Copies the job's current UID, code, SaveID and LastSaved from Jobs; an
					// unknown code inserts nothing.
					command.CommandText = "INSERT INTO SavedJobHistory (JobUID, JobCode, SaveID, SavedTime) SELECT UID, Code, SaveID, LastSaved FROM Jobs WHERE Code=@JobCode";
					command.Connection = connection;
					command.Parameters.AddWithValue( "@JobCode", jobCode );

					command.ExecuteNonQuery();
				}
			}
		}

		public void RemoveFromSavedJobHistory( string jobCode )
		{
			RequestWork( (Job[])null, this, "RemoveFromSavedJobHistoryViaBusinessThread", true, true, null, null, jobCode );
		}

		private void RemoveFromSavedJobHistoryViaBusinessThread( string jobCode )
		{
			DataAccessManager.RequestDatabaseWork( this, "RemoveFromSavedJobHistoryWork", jobCode );
		}

		internal void RemoveFromSavedJobHistoryWork( string jobCode )
		{
			using ( SqlConnection connection = DataAccessManager.GetBidMasterConnection() )
			{
				using ( SqlCommand command = DataAccessManager.CreateSqlCommand() )
				{
					// Deletes every history row for the code.
					command.CommandText = "DELETE FROM SavedJobHistory WHERE JobCode=@JobCode";
					command.Parameters.AddWithValue( "@JobCode", jobCode );
					command.Connection = connection;

					command.ExecuteNonQuery();
				}
			}
		}

		// Returns a nullable(int) since the job might not ever have been saved, and THIS a value needs to count as missing.
		public int? GetFirstSaveIDSinceDate( string jobCode, DateTime modifiedSince )
		{
			return (int?) DataAccessManager.RequestDatabaseWork( this, "GetFirstSaveIDSinceDateWork", jobCode, modifiedSince );
		}

		/// <summary>
		/// MIN over no rows returns DBNull, which the as-cast turns into null, meaning no save
		/// after the date.
		/// </summary>
		private int? GetFirstSaveIDSinceDateWork( string jobCode, DateTime modifiedSince )
		{
			using ( SqlConnection connection = DataAccessManager.GetBidMasterConnection() )
			{
				using ( SqlCommand command = DataAccessManager.CreateSqlCommand() )
				{
					command.CommandText = "SELECT Min(SaveID) FROM SavedJobHistory WHERE JobCode=@JobCode AND SavedTime > @ModifiedSince";
					command.Parameters.AddWithValue( "@JobCode", jobCode );
					command.Parameters.AddWithValue( "@ModifiedSince", modifiedSince );
					command.Connection = connection;

					return command.ExecuteScalar() as int?;
				}
			}
		}

		#endregion

		#region ICashFlowController
		/// <summary>
		/// Stores the controller for later GetCashFlowController calls; null simply clears it.
		/// </summary>
		public void SetCashFlowController( ICashFlowController controller )
		{
			mCashFlowController = controller;
		}

		public ICashFlowController GetCashFlowController()
		{
			return mCashFlowController;
		}
		#endregion ICashFlowController

		#region HDUS: BenchmarkDataSource
		public void AddBenchmarkDataSource( IBenchmarkDataSource benchmarkDataSource )
		{
			// Keyed by DataSourceName; registering a second source under the same name replaces
			// the first.
			mBenchmarkDataSources[ benchmarkDataSource.DataSourceName ] = benchmarkDataSource;
		}

		public IBenchmarkDataSource GetBenchmarkDataSource( string benchmarkDataSourceName )
		{
			IBenchmarkDataSource benchmarkDataSource = null;
			// Null or "None" gives null without a lookup; an unregistered name also gives null.
			if ( benchmarkDataSourceName != null && benchmarkDataSourceName != BenchmarkDataSourceTypeNone )
			{
				mBenchmarkDataSources.TryGetValue( benchmarkDataSourceName, out benchmarkDataSource );
			}

			return benchmarkDataSource;
		}

		/// <summary>
		/// Registered sources, with null entries left out.
		/// </summary>
		public IBenchmarkDataSource[] GetBenchmarkDataSources()
		{
			return mBenchmarkDataSources.Values.Where( x => x != null ).ToArray();
		}

		private Dictionary<string, IBenchmarkDataSource> mBenchmarkDataSources = new Dictionary<string, IBenchmarkDataSource>();
		#endregion HDUS: BenchmarkDataSource


		#region Excel Methods

		/// <summary>
		/// A settable holder; this class never calls it itself.
		/// </summary>
		public ISpreadsheetIntegrator SpreadsheetProvider
		{
			get
			{ return mSpreadsheetProvider; }
			set
			{ mSpreadsheetProvider = value; }
		}

		public ISpreadsheetLinkIntegrator SpreadsheetLinkProvider
		{
			get
			{
				// ExcelManager serves the MSExcel setting; every other spreadsheet setting uses
				// SpreadsheetManager.
				if (AppConfiguration.Instance.SpreadsheetApplication != SpreadsheetApplication.MSExcel)
				{
					return SpreadsheetManager.Instance;
				}
				else
				{
					return ExcelManager.Instance;
				}
			}
		}
		#endregion

		#region Schedule Methods
		public IScheduleIntegrator GetScheduler( string schedule )
		{
			IScheduleIntegrator scheduler = null;
			// A null or unknown product ID gives null.
			if ( schedule == null || !mSchedulersBySchedule.TryGetValue( schedule, out scheduler ) )
			{
				return null;
			}

			return scheduler;
		}

		public void AddScheduler( IScheduleIntegrator scheduler )
		{
			if ( scheduler != null )
			{
				// Dictionary.Add throws on a repeated ProductID before the default or the choices
				// change. If several schedulers are default, the last one registered wins.
				mSchedulersBySchedule.Add( scheduler.ProductID, scheduler );
				if ( scheduler.IsDefault )
				{
					mDefaultScheduler = scheduler;
				}

				// The Schedule choice list grows by one in registration order; after Initialize it
				// holds just "Manual".
				string[] newChoices = new string[ mScheduleChoices.Length + 1 ];
				mScheduleChoices.CopyTo( newChoices, 0 );
				newChoices[ newChoices.Length - 1 ] = scheduler.ProductID;
				mScheduleChoices = newChoices;
			}
		}

		/// <summary>
		/// The built-in "Manual" scheduler: IsManual is true, every Can* check is false and each
		/// action does nothing.
		/// </summary>
		private class ManualScheduler : IScheduleIntegrator
		{

			#region IScheduleIntegrator Members

			string IScheduleIntegrator.ProductID
			{
				get
				{
					return "Manual";
				}
			}

			bool IScheduleIntegrator.IsDefault
			{
				get
				{
					return false;
				}
			}
			bool IScheduleIntegrator.IsManual
			{
				get
				{
					return true;
				}
			}
			bool IScheduleIntegrator.HasExtendedOptions
			{
				get
				{
					return false;
				}
			}

			void IScheduleIntegrator.ActivateScheduleApplication( System.Windows.Forms.Form mainForm )
			{
			}
			void IScheduleIntegrator.ExportScheduleFile( System.Windows.Forms.Form mainForm )
			{
			}
			void IScheduleIntegrator.UpdateEstimateDatesFromSchedule( System.Windows.Forms.Form mainForm )
			{
			}
			void IScheduleIntegrator.UpdateScheduleCostsFromEstimate( System.Windows.Forms.Form mainForm )
			{
			}
			void IScheduleIntegrator.UpdateEstimateFromSchedule( System.Windows.Forms.Form mainForm )
			{
			}
			void IScheduleIntegrator.UpdateScheduleFromEstimate( System.Windows.Forms.Form mainForm )
			{
			}

			bool IScheduleIntegrator.CanActivateScheduleApplication
			{
				get
				{
					return false;
				}
			}
			bool IScheduleIntegrator.CanExportScheduleFile
			{
				get
				{
					return false;
				}
			}
			bool IScheduleIntegrator.CanUpdateEstimateDatesFromSchedule
			{
				get
				{
					return false;
				}
			}
			bool IScheduleIntegrator.CanUpdateEstimateFromSchedule
			{
				get
				{
					return false;
				}
			}
			bool IScheduleIntegrator.CanUpdateScheduleCostsFromEstimate
			{
				get
				{
					return false;
				}
			}
			bool IScheduleIntegrator.CanUpdateScheduleFromEstimate
			{
				get
				{
					return false;
				}
			}
			#endregion
		}

		private IScheduleIntegrator mDefaultScheduler;

		public string DefaultSchedule
		{
			get
			{
				// Null until a scheduler with IsDefault true is registered; upgrades write this
				// value into Schedule.
				if ( mDefaultScheduler == null )
					return null;
				return mDefaultScheduler.ProductID;
			}
		}
		#endregion Schedule Methods

		#region Private Data

		/// <summary>
		/// Created when the class is first used; Initialize then sets it up.
		/// </summary>
		private static readonly JobFactory mInstance = new JobFactory();

		/// <summary>
		/// Upper bound for reading recent jobs in GetRecentJobsWork.
		/// </summary>
		private const int MaxRecentJobs = 5;

		private ICashFlowController mCashFlowController;
		private ISpreadsheetIntegrator mSpreadsheetProvider;
		/// <summary>
		/// Rebuilt by AddScheduler each time; returned for the Schedule column.
		/// </summary>
		private string[] mScheduleChoices = new string[ 0 ];
		private Dictionary<string, IScheduleIntegrator> mSchedulersBySchedule = new Dictionary<string, IScheduleIntegrator>();
		/// <summary>
		/// Set during the batch base-currency and upgrade runs and cleared in their finally blocks.
		/// </summary>
		internal bool mSuppressJobLockedMessage = false;

		#endregion Private Data
	}

	#endregion
}
#pragma warning restore 0618
