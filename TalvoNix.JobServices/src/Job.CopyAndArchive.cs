/*
 * Keeps a job's benchmark flag settings as database columns, copies settings and factory-held data
 * from another job into this one, and archives the job. Writes to the percent and
 * standard-deviation thresholds go through SetBenchmarkFlags, which can record an undo work
 * request holding the prior Low/Med/High values, writes the column, validates the triple and
 * writes it back. CopyJobProperties and CopyFactoryData both run their work on the business object
 * thread, queueing themselves through RequestWork by method name when called from elsewhere.
 * CopyFactoryData runs three passes over the factories: begin batch, clone, then end batch in
 * reverse order. AutoArchive and the Archive overloads fill in default arguments and forward to
 * the overload that takes an archive format.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;

using TalvoNix.DataAccess;
using TalvoNix.JobServices.BenchmarkServices;
using TalvoNix.NetworkServices.Common;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices
{
	#region BenchmarkServices.IBenchmarkJobSettings Implementation

	/// <summary>
	/// A BusinessObject representing a Job Entity 
	/// </summary>
	public partial class Job : BusinessObject
		, IBenchmarkJobSettings
	{
		#region Private Methods

		/// <summary>
		/// Writes one threshold of a Low/Med/High triple, where baseColumnName plus "Low", "Med" or
		/// "High" names the three columns and columnName is one of them. For example, setting
		/// BenchmarkFlagPercentMed to 50 reads the three current values, writes 50 to the Med
		/// column, re-reads Low, 50 and High, validates them with interval 1.0, and writes all
		/// three back.
		/// </summary>
		private void SetBenchmarkFlags(string baseColumnName, string columnName, double value, double interval)
		{
			// Both stay null unless an undo record is wanted, so a null request later means
			// nothing is registered with the factory.
			double[] preValues = null;
			IRequest request = null;
			// An undo record is built only while a column change request is active and that
			// request is not itself the undo of another request, so undoing does not record a
			// further undo.
			if ((BusinessObjectFactory.CurrentColumnChangeRequest != null)
				&& (BusinessObjectFactory.CurrentColumnChangeRequest.UndoOfRequestUID == Guid.Empty))
			{
				// Notes, any changes to this code need to be evaluated in 
				// mFactory.CopyColumnValueCore
				preValues = new double[] {
					Convert.ToDouble(GetColumnValue(baseColumnName + "Low")),
					Convert.ToDouble(GetColumnValue(baseColumnName + "Med")),
					Convert.ToDouble(GetColumnValue(baseColumnName + "High"))
				};
				// The request names the two-argument SetBenchmarkFlags overload and passes it the
				// base column name and the three values read before the change, so replaying it
				// restores the whole triple at once.
				request = BusinessObjectRequestManager.CreateWorkRequest(
					new Job[] { mJob }, new Job[] { mJob },
					this, "SetBenchmarkFlags", false, false, false, false, null,
					new object[] { baseColumnName, preValues });
			}

			// Everything after this runs only when the direct column write returns true. When it
			// returns false, the prepared request is dropped and the triple is neither validated
			// nor rewritten.
			if (SetColumnValueDirect(columnName, value))
			{
				if (request != null)
				{
					// The undo request is tied to the UID of the current request, so it is
					// replayed when that request is undone.
					mFactory.OnUndoCustomWorkRequest(mJob, BusinessObjectFactory.CurrentRequest.UID, request);
				}


				// The three columns are read again after the write, so the array holds the new
				// value in its own slot and the stored values in the other two.
				double low = Convert.ToDouble(GetColumnValue(baseColumnName + "Low"));
				double med = Convert.ToDouble(GetColumnValue(baseColumnName + "Med"));
				double high = Convert.ToDouble(GetColumnValue(baseColumnName + "High"));
				double[] values = new double[] { low, med, high };

				// The validator receives the column that changed, the interval passed in by the
				// setter, and the array itself, so any change it makes to the elements reaches the
				// write-back below.
				JobValidationUtilities.ValidateBenchmarkClasses(columnName, interval, values);
				// Writing the array back keeps all three columns equal to what the validator left
				// in the array.
				SetBenchmarkFlags(baseColumnName, values);
			}
		}

		/// <summary>
		/// Writes a three-element array to the Low, Med and High columns in that order. The array
		/// must hold at least three elements, or indexing throws. This is also the method the undo
		/// request replays with the saved values.
		/// </summary>
		private void SetBenchmarkFlags(string baseColumnName, double[] values)
		{
			SetColumnValueDirect(baseColumnName + "Low", values[0]);
			SetColumnValueDirect(baseColumnName + "Med", values[1]);
			SetColumnValueDirect(baseColumnName + "High", values[2]);

		}

		#endregion Private Methods

		#region BenchmarkServices.IBenchmarkJobSettings Members

		/// <summary>
		/// The three percent thresholds are Int columns and pass interval 1.0. The int value is
		/// widened to double on its way into SetBenchmarkFlags.
		/// </summary>
		[DatabaseColumn("BenchmarkFlagPercentLow",
			SqlDbType.Int, 4,
			EnablingProperty = "IsBenchmarkFlagPercent")]
		public int BenchmarkFlagPercentLow
		{
			get { return GetColumnInt("BenchmarkFlagPercentLow"); }
			// Goes through SetBenchmarkFlags rather than a direct write, so each assignment is
			// undo-recorded and validated against the other two thresholds.
			set { SetBenchmarkFlags("BenchmarkFlagPercent", "BenchmarkFlagPercentLow", value, 1.0); }
		}

		[DatabaseColumn("BenchmarkFlagPercentMed",
			SqlDbType.Int, 4,
			EnablingProperty = "IsBenchmarkFlagPercent")]
		public int BenchmarkFlagPercentMed
		{
			get { return GetColumnInt("BenchmarkFlagPercentMed"); }
			set { SetBenchmarkFlags("BenchmarkFlagPercent", "BenchmarkFlagPercentMed", value, 1.0); }
		}

		[DatabaseColumn("BenchmarkFlagPercentHigh",
			SqlDbType.Int, 4,
			EnablingProperty = "IsBenchmarkFlagPercent")]
		public int BenchmarkFlagPercentHigh
		{
			get { return GetColumnInt("BenchmarkFlagPercentHigh"); }
			set { SetBenchmarkFlags("BenchmarkFlagPercent", "BenchmarkFlagPercentHigh", value, 1.0); }
		}

		/// <summary>
		/// The standard-deviation thresholds are Float columns and pass interval 0.1 to the
		/// validator, where the percent thresholds pass 1.0.
		/// </summary>
		[DatabaseColumn("BenchmarkFlagStdDevLow",
			SqlDbType.Float, 8,
			EnablingProperty = "IsBenchmarkFlagStandardDeviation")]
		public double BenchmarkFlagStdDevLow
		{
			get { return GetColumnDouble("BenchmarkFlagStdDevLow"); }
			set
			{ SetBenchmarkFlags("BenchmarkFlagStdDev", "BenchmarkFlagStdDevLow", value, 0.1); }
		}

		[DatabaseColumn("BenchmarkFlagStdDevMed",
			SqlDbType.Float, 8,
			EnablingProperty = "IsBenchmarkFlagStandardDeviation")]
		public double BenchmarkFlagStdDevMed
		{
			get { return GetColumnDouble("BenchmarkFlagStdDevMed"); }
			set
			{ SetBenchmarkFlags("BenchmarkFlagStdDev", "BenchmarkFlagStdDevMed", value, 0.1); }
		}

		[DatabaseColumn("BenchmarkFlagStdDevHigh",
			SqlDbType.Float, 8,
			EnablingProperty = "IsBenchmarkFlagStandardDeviation")]
		public double BenchmarkFlagStdDevHigh
		{
			get { return GetColumnDouble("BenchmarkFlagStdDevHigh"); }
			set
			{ SetBenchmarkFlags("BenchmarkFlagStdDev", "BenchmarkFlagStdDevHigh", value, 0.1); }
		}

		/// <summary>
		/// The color and minimum-data-point setters write their column directly, with no undo
		/// record and no validation against sibling columns.
		/// </summary>
		[DatabaseColumn("BenchmarkFlagColorLow",
			SqlDbType.Int, 4)]
		public int BenchmarkFlagColorLow
		{
			get { return GetColumnInt("BenchmarkFlagColorLow"); }
			set { SetColumnValueDirect("BenchmarkFlagColorLow", value); }
		}

		[DatabaseColumn("BenchmarkFlagColorMed",
			SqlDbType.Int, 4)]
		public int BenchmarkFlagColorMed
		{
			get { return GetColumnInt("BenchmarkFlagColorMed"); }
			set { SetColumnValueDirect("BenchmarkFlagColorMed", value); }
		}

		[DatabaseColumn("BenchmarkFlagColorHigh",
			SqlDbType.Int, 4)]
		public int BenchmarkFlagColorHigh
		{
			get { return GetColumnInt("BenchmarkFlagColorHigh"); }
			set { SetColumnValueDirect("BenchmarkFlagColorHigh", value); }
		}

		[DatabaseColumn("BenchmarkDataPointsMinimum",
			SqlDbType.Int, 4)]
		public int BenchmarkDataPointsMinimum
		{
			get { return GetColumnInt("BenchmarkDataPointsMinimum"); }
			set { SetColumnValueDirect("BenchmarkDataPointsMinimum", value); }
		}

		#endregion BenchmarkServices.IBenchmarkJobSettings Members
		
		#region Copy From Other Job Methods

		/// <summary>
		/// Copies job-level settings from sourceJob onto this job between BeginEdit and EndEdit. It
		/// does nothing when either job is null. The library job is used only for BaseCurrencyName.
		/// </summary>
		private void CopyJobPropertiesWork(Job sourceJob, Job libraryJob, bool copyBudget)
		{
			if ((sourceJob != null)
				&& (libraryJob != null))
			{
				//many an odd combination of get/set paths drives this functionality
				//BeginEdit and EndEdit are used to force property sets here to use the direct column
				//setting access. Calling the default setter (defined in attributes) results in
				//some weirdness, especially when non-library job company data (GC's) are in play.
				//This is also faster - particularly if there are GCs.
				this.BeginEdit();

				Description = sourceJob.Description;
				Tag1 = sourceJob.Tag1;
				Tag2 = sourceJob.Tag2;
				Tag3 = sourceJob.Tag3;

				StatusUID = sourceJob.StatusUID;
				EngineerUID = sourceJob.EngineerUID;
				ArchitectUID = sourceJob.ArchitectUID;
				OwnerUID = sourceJob.OwnerUID;
				EstimatorUID = sourceJob.EstimatorUID;
				CertificationAuthorityUID = sourceJob.CertificationAuthorityUID;
				Type = sourceJob.Type;
				Location = sourceJob.Location;
				City = sourceJob.City;
				County = sourceJob.County;
				State = sourceJob.State;
				Country = sourceJob.Country;
				Latitude = sourceJob.Latitude;
				Longitude = sourceJob.Longitude;

				TimeMeasure = sourceJob.TimeMeasure;
				ContractDuration = sourceJob.ContractDuration;

				// Forecast dates, duration and bid date and time are copied only from a
				// non-library source, so a job built from the library keeps its own values for
				// these.
				if (!sourceJob.IsLibraryJob)
				{
					ForecastStart = sourceJob.ForecastStart;
					ForecastFinish = sourceJob.ForecastFinish;
					Duration = sourceJob.Duration;
					BidDate = sourceJob.BidDate;
					BidTime = sourceJob.BidTime;
				}
				BidLocation = sourceJob.BidLocation;
				OpeningType = sourceJob.OpeningType;
				ProposalType = sourceJob.ProposalType;
				PlanHolders = sourceJob.PlanHolders;
				OwnersEstimate = sourceJob.OwnersEstimate;
				LiquidDamages = sourceJob.LiquidDamages;
				StandardTax = sourceJob.StandardTax;

				WorkHoursPerShift = sourceJob.WorkHoursPerShift;
				PayHoursPerShift = sourceJob.PayHoursPerShift;
				ShiftsPerDay = sourceJob.ShiftsPerDay;
				DaysPerWeek = sourceJob.DaysPerWeek;
				Ownership = sourceJob.Ownership;
				Operation = sourceJob.Operation;
				WageScale1 = sourceJob.WageScale1;
				WageScale2 = sourceJob.WageScale2;
				WageScale3 = sourceJob.WageScale3;

				Notes = sourceJob.Notes;

				MBE = sourceJob.MBE;
				WBE = sourceJob.WBE;
				DBE = sourceJob.DBE;
				OBE1 = sourceJob.OBE1;
				OBE2 = sourceJob.OBE2;
				OBE3 = sourceJob.OBE3;
				OBE4 = sourceJob.OBE4;
				OBE5 = sourceJob.OBE5;
				OBE6 = sourceJob.OBE6;
				OBE7 = sourceJob.OBE7;

				PayItemLocked = sourceJob.PayItemLocked;
				RFQContactUID = sourceJob.RFQContactUID;
				PricePrecision = sourceJob.PricePrecision;
				UMUID = sourceJob.UMUID;

				TrackingChanges = sourceJob.TrackingChanges;

				IsQuantityFlagActive = sourceJob.IsQuantityFlagActive;
				PreserveOriginalDataSource = sourceJob.PreserveOriginalDataSource;
				RestrictAccess = sourceJob.RestrictAccess;
				RestrictAccessBidWizard = sourceJob.RestrictAccessBidWizard;

				IsProtectionEnabled = sourceJob.IsProtectionEnabled;
				ProtectionPassword = sourceJob.ProtectionPassword;

				IsMaintainingCBSStructure = sourceJob.IsMaintainingCBSStructure;
				MaintainCBSLevel = sourceJob.MaintainCBSLevel;
				IsChangeDaysWhenManCountChanges = sourceJob.IsChangeDaysWhenManCountChanges;

				DefaultCurrencyName = sourceJob.DefaultCurrencyName;
				ScheduleCurrencyName = sourceJob.ScheduleCurrencyName;
				// The base currency comes from the library job, not the source job. When the
				// source is itself the library job, CopyJobProperties passes the same job for
				// both.
				BaseCurrencyName = libraryJob.BaseCurrencyName;

				IsAutoSaveEnabled = sourceJob.IsAutoSaveEnabled;
				if (!sourceJob.IsLibraryJob)
				{
					// SourceJobCode records the code of the job copied from, and is left unchanged
					// when copying from the library job.
					SourceJobCode = sourceJob.Code;
				}

				// The creator becomes the user of the current business request rather than the
				// source job's creator, and this line requires a current business request with
				// user info.
				this.CreatorUserName = BusinessObjectFactory.CurrentBusinessRequest.UserInfo.Name;

				OptCustomerTagUID			= sourceJob.OptCustomerTagUID;
				OptEstimatorTagUID			= sourceJob.OptEstimatorTagUID;
				OptDistrictOfficeTagUID		= sourceJob.OptDistrictOfficeTagUID;
				OptSalesOfficeTagUID		= sourceJob.OptSalesOfficeTagUID;
				OptJobStatusTagUID			= sourceJob.OptJobStatusTagUID;
				OptNew2TagUID				= sourceJob.OptNew2TagUID;
				OptBidTypeTagUID			= sourceJob.OptBidTypeTagUID;
				OptPlant					= sourceJob.OptPlant;
				OptCity						= sourceJob.OptCity;
				OptState					= sourceJob.OptState;
				OptOldContract				= sourceJob.OptOldContract;
				OptNewContract				= sourceJob.OptNewContract;
				OptSWO						= sourceJob.OptSWO;
				OptNew5						= sourceJob.OptNew5;
				OptWorkDays					= sourceJob.OptWorkDays;
				if (!sourceJob.IsLibraryJob)
				{
					OptBidDueDate				= sourceJob.OptBidDueDate;
					OptProposalExpirationDate	= sourceJob.OptProposalExpirationDate;
					OptMobilizationStartDate	= sourceJob.OptMobilizationStartDate;
					OptOutageStartDate			= sourceJob.OptOutageStartDate;
					OptOutageFinishDate			= sourceJob.OptOutageFinishDate;
					OptDemobilizationEndDate	= sourceJob.OptDemobilizationEndDate;
					OptPrepareDate				= sourceJob.OptPrepareDate;
					OptNew3Date					= sourceJob.OptNew3Date;
					OptNew4Date					= sourceJob.OptNew4Date;
				}

				// Job tracking state is copied only when copyBudget is true, and the same flag
				// gates IsOriginalBudgetEstablished further down.
				if (copyBudget)
				{
					IsJobTrackingActive			= sourceJob.IsJobTrackingActive;
				}
				// These tracking, phase code, percent-complete and plug-day flags are written
				// straight to their columns by name instead of through property setters.
				SetColumnValueDirect("IsTrackingByAccount", sourceJob.IsTrackingByAccount);
				SetColumnValueDirect("IsUsingCbsCodes", sourceJob.IsUsingCbsCodes);

				SetColumnValueDirect("IsUsingPhaseCodes", sourceJob.IsUsingPhaseCodes);
				SetColumnValueDirect("IsPhaseCodeReadOnlyWhenAsBuilt", sourceJob.IsPhaseCodeReadOnlyWhenAsBuilt);
				SetColumnValueDirect("IsPhaseCodeAutoGenerated", sourceJob.IsPhaseCodeAutoGenerated);
				// The column name for the phase code starting number comes from the
				// PhaseCodeStartingNumberResponseCode member rather than from a literal string.
				SetColumnValueDirect(PhaseCodeStartingNumberResponseCode, sourceJob.PhaseCodeStartingNumber);

				SetColumnValueDirect("IsPercentCompleteByCostContribution", sourceJob.IsPercentCompleteByCostContribution);
				SetColumnValueDirect("IsPercentCompleteByManHourContribution", sourceJob.IsPercentCompleteByManHourContribution);

				SetColumnValueDirect("IsUsingPlugDaysForPlannedProduction", sourceJob.IsUsingPlugDaysForPlannedProduction);

				IsTrackingAllowedForAnyItem = sourceJob.IsTrackingAllowedForAnyItem;
				IsPercentCompleteByCurrentEstimate = sourceJob.IsPercentCompleteByCurrentEstimate;
				IsEarnedToDateValueCappedByBudget = sourceJob.IsEarnedToDateValueCappedByBudget;
				IsForecastMethodRestrictionAllowed = sourceJob.IsForecastMethodRestrictionAllowed;
				ExcludeForecastItemFuelAccountCost = sourceJob.ExcludeForecastItemFuelAccountCost;

				CostContributionWeightedById = sourceJob.CostContributionWeightedById;
				ManHourContributionWeightedById = sourceJob.ManHourContributionWeightedById;
				ExcludeMaintenanceFromPlannedManHours = sourceJob.ExcludeMaintenanceFromPlannedManHours;
				IsManHourRollUpBySummation = sourceJob.IsManHourRollUpBySummation;

				BillingMarkupLabor = sourceJob.BillingMarkupLabor;
				BillingMarkupOwnedEquip = sourceJob.BillingMarkupOwnedEquip;
				BillingMarkupRentedEquip = sourceJob.BillingMarkupRentedEquip;
				BillingMarkupMaterial = sourceJob.BillingMarkupMaterial;
				BillingMarkupInstalledEquip = sourceJob.BillingMarkupInstalledEquip;
				BillingMarkupSupply = sourceJob.BillingMarkupSupply;
				BillingMarkupUnique = sourceJob.BillingMarkupUnique;
				BillingMarkupSubcontract = sourceJob.BillingMarkupSubcontract;
				BillingMarkupAdHoc = sourceJob.BillingMarkupAdHoc;
				IsSpreadingIndirectCostsByIndividualCostCategory = sourceJob.IsSpreadingIndirectCostsByIndividualCostCategory;
				IsSpreadingIndirectCostsByTopLevelCostCategory = sourceJob.IsSpreadingIndirectCostsByTopLevelCostCategory;
				IsSpreadingIndirectCostsByDirectCostContribution = sourceJob.IsSpreadingIndirectCostsByDirectCostContribution;
				IsForecastProfitBasedOnCurrentUnitProfits = sourceJob.IsForecastProfitBasedOnCurrentUnitProfits;
				IsForecastProfitBasedOnForecastPrice = sourceJob.IsForecastProfitBasedOnForecastPrice;
				IsBusinessOverheadMarkup = sourceJob.IsBusinessOverheadMarkup;
				IsDependentMarkupKeptWithSource = sourceJob.IsDependentMarkupKeptWithSource;
				IsPriceCalcUsingBillingRates = sourceJob.IsPriceCalcUsingBillingRates;

				Schedule = sourceJob.Schedule;
				IsSchedulePlugDaysAlways = sourceJob.IsSchedulePlugDaysAlways;
				IsScheduleRollUpPlugDaysAutoCalculate = sourceJob.IsScheduleRollUpPlugDaysAutoCalculate;
				IsScheduleRollUpPlugDaysLongest = sourceJob.IsScheduleRollUpPlugDaysLongest;
				IsScheduleRollUpPlugDaysTotal = sourceJob.IsScheduleRollUpPlugDaysTotal;
				IsScheduleLoginPredefined = sourceJob.IsScheduleLoginPredefined;
				ScheduleLoginUID = sourceJob.ScheduleLoginUID;
				ScheduleServerInstanceName = sourceJob.ScheduleServerInstanceName;
				ScheduleDatabase = sourceJob.ScheduleDatabase;
				ScheduleUserName = sourceJob.ScheduleUserName;
				SchedulePassword = sourceJob.SchedulePassword;
				IsScheduleID = sourceJob.IsScheduleID;
				IsScheduleIDFromDrarotro = sourceJob.IsScheduleIDFromDrarotro;
				IsScheduleJobStartDate = sourceJob.IsScheduleJobStartDate;
				IsScheduleSuperiors = sourceJob.IsScheduleSuperiors;
				IsScheduleSuspendedItems = sourceJob.IsScheduleSuspendedItems;
				IsScheduleRelations = sourceJob.IsScheduleRelations;
				IsScheduleRelationsFromDrarotro = sourceJob.IsScheduleRelationsFromDrarotro;
				CanScheduleCreateCostItems = sourceJob.CanScheduleCreateCostItems;
				ScheduleDurationType = sourceJob.ScheduleDurationType;
				IsScheduleResourcesAll = sourceJob.IsScheduleResourcesAll;
				IsScheduleResourcesScheduled = sourceJob.IsScheduleResourcesScheduled;
				IsScheduleResourcesNone = sourceJob.IsScheduleResourcesNone;
				ScheduleLaborType = sourceJob.ScheduleLaborType;
				ScheduleConstructionEquipmentType = sourceJob.ScheduleConstructionEquipmentType;
				ScheduleRentedConstructionEquipmentType = sourceJob.ScheduleRentedConstructionEquipmentType;
				ScheduleInstalledMaterialType = sourceJob.ScheduleInstalledMaterialType;
				ScheduleInstalledEquipmentType = sourceJob.ScheduleInstalledEquipmentType;
				ScheduleSuppliesType = sourceJob.ScheduleSuppliesType;
				ScheduleUniqueType = sourceJob.ScheduleUniqueType;
				IsScheduleLaborCosts = sourceJob.IsScheduleLaborCosts;
				IsScheduleConstructionEquipmentCosts = sourceJob.IsScheduleConstructionEquipmentCosts;
				IsScheduleRentedConstructionEquipmentCosts = sourceJob.IsScheduleRentedConstructionEquipmentCosts;
				IsScheduleInstalledMaterialCosts = sourceJob.IsScheduleInstalledMaterialCosts;
				IsScheduleInstalledEquipmentCosts = sourceJob.IsScheduleInstalledEquipmentCosts;
				IsScheduleSuppliesCosts = sourceJob.IsScheduleSuppliesCosts;
				IsScheduleUniqueCosts = sourceJob.IsScheduleUniqueCosts;
				IsScheduleResourcesUsingPlugDays = sourceJob.IsScheduleResourcesUsingPlugDays;
				IsScheduleBudgetedCosts = sourceJob.IsScheduleBudgetedCosts;
				IsScheduleResourcesAccountCodes = sourceJob.IsScheduleResourcesAccountCodes;

				DrarotroExpenseCategoryLabor = sourceJob.DrarotroExpenseCategoryLabor;
				DrarotroExpenseCategoryOwnedEquipment = sourceJob.DrarotroExpenseCategoryOwnedEquipment;
				DrarotroExpenseCategoryRentedEquipment = sourceJob.DrarotroExpenseCategoryRentedEquipment;
				DrarotroExpenseCategorySupplies = sourceJob.DrarotroExpenseCategorySupplies;
				DrarotroExpenseCategoryMaterials = sourceJob.DrarotroExpenseCategoryMaterials;
				DrarotroExpenseCategorySubcontract = sourceJob.DrarotroExpenseCategorySubcontract;
				DrarotroExpenseCategoryFees = sourceJob.DrarotroExpenseCategoryFees;
				DrarotroExpenseCategoryAllowance = sourceJob.DrarotroExpenseCategoryAllowance;
				DrarotroExpenseCategoryCustomCategory1 = sourceJob.DrarotroExpenseCategoryCustomCategory1;
				DrarotroExpenseCategoryUndefined = sourceJob.DrarotroExpenseCategoryUndefined;

				IsSchedulePhysicalPercentComplete = sourceJob.IsSchedulePhysicalPercentComplete;
				IsSchedulePhysicalPercentCompleteFromDrarotro = sourceJob.IsSchedulePhysicalPercentCompleteFromDrarotro;
				IsSchedulePhysicalPercentCompleteNone = sourceJob.IsSchedulePhysicalPercentCompleteNone;
				IsScheduleActualStartDate = sourceJob.IsScheduleActualStartDate;
				IsScheduleActualFinishDate = sourceJob.IsScheduleActualFinishDate;

				IsScheduleTags = sourceJob.IsScheduleTags;
				// Each schedule tag column listed by DrarotroScheduleHelper is copied as a string
				// by column name, so a name added to that list is copied without any change here.
				foreach (string columnName in DrarotroScheduleHelper.JobScheduleTagColumnNames)
				{
					SetColumnValueDirect(columnName, sourceJob.GetColumnString(columnName));
				}

				IsScheduleCalendars = sourceJob.IsScheduleCalendars;

				SubmitToOwnerAtEnd = sourceJob.SubmitToOwnerAtEnd;
				SubmitToOwnerAtDay = sourceJob.SubmitToOwnerAtDay;
				SubmitToOwnerAtDays = sourceJob.SubmitToOwnerAtDays;
				SubmitToOwnerAtWeeks = sourceJob.SubmitToOwnerAtWeeks;
				SubmitToOwnerDay = sourceJob.SubmitToOwnerDay;
				SubmitToOwnerDays = sourceJob.SubmitToOwnerDays;
				SubmitToOwnerWeeks = sourceJob.SubmitToOwnerWeeks;
				DaysBeforeCashReceived = sourceJob.DaysBeforeCashReceived;
				OwnerReleaseAtEnd = sourceJob.OwnerReleaseAtEnd;
				OwnerRetainRate = sourceJob.OwnerRetainRate;

				SubmitToYouAtEnd = sourceJob.SubmitToYouAtEnd;
				SubmitToYouAtDay = sourceJob.SubmitToYouAtDay;
				SubmitToYouAtDays = sourceJob.SubmitToYouAtDays;
				SubmitToYouAtWeeks = sourceJob.SubmitToYouAtWeeks;
				SubmitToYouDay = sourceJob.SubmitToYouDay;
				SubmitToYouDays = sourceJob.SubmitToYouDays;
				SubmitToYouWeeks = sourceJob.SubmitToYouWeeks;
				DaysBeforeCashPaid = sourceJob.DaysBeforeCashPaid;
				YouReleaseAtEnd = sourceJob.YouReleaseAtEnd;
				YourRetainRate = sourceJob.YourRetainRate;
				EarnRate = sourceJob.EarnRate;
				BorrowRate = sourceJob.BorrowRate;
				CostTimingForResources = sourceJob.CostTimingForResources;
				CashUsesPayQuantity = sourceJob.CashUsesPayQuantity;
				CashFlowPeriodID = sourceJob.CashFlowPeriodID;
				CashFlowDateTypeID = sourceJob.CashFlowDateTypeID;
				CostDistributionForRevenue = sourceJob.CostDistributionForRevenue;

				AutoCalcMaintenanceLaborManHours = sourceJob.AutoCalcMaintenanceLaborManHours;
				IsMaintenanceSummarizedToEmploymentAccount = sourceJob.IsMaintenanceSummarizedToEmploymentAccount;
				DefaultMaintenanceLaborAssemblyCode = sourceJob.DefaultMaintenanceLaborAssemblyCode;
				ShowMaintenanceLaborManHoursOnCbs = sourceJob.ShowMaintenanceLaborManHoursOnCbs;
				MaintenanceWorkHoursPerShift = sourceJob.MaintenanceWorkHoursPerShift;
				MaintenancePayHoursPerShift = sourceJob.MaintenancePayHoursPerShift;
				MaintenanceWageScale1 = sourceJob.MaintenanceWageScale1;
				MaintenanceWageScale2 = sourceJob.MaintenanceWageScale2;
				MaintenanceWageScale3 = sourceJob.MaintenanceWageScale3;
				SetColumnValueDirect("IsMaintenanceShiftArrangementsStandard", sourceJob.IsMaintenanceShiftArrangementsStandard);
				SetColumnValueDirect("IsMaintenanceShiftArrangementsCostItem", sourceJob.IsMaintenanceShiftArrangementsCostItem);
				SetColumnValueDirect("IsMaintenanceShiftArrangementsCustom", sourceJob.IsMaintenanceShiftArrangementsCustom);

				// The budget-established flag is copied only when the caller asked for budget
				// data.
				if (copyBudget)
				{
					IsOriginalBudgetEstablished = sourceJob.IsOriginalBudgetEstablished;
				}

				#region Benchmarks

				BenchmarkDataSourceAsEstimated = sourceJob.BenchmarkDataSourceAsEstimated;
				BenchmarkDataSourceAsBuilt = sourceJob.BenchmarkDataSourceAsBuilt;
				BenchmarkXAxisField = sourceJob.BenchmarkXAxisField;
				BenchmarkYAxisField = sourceJob.BenchmarkYAxisField;

				BenchmarkAsEstimatedCostItemFilter = sourceJob.BenchmarkAsEstimatedCostItemFilter;
				BenchmarkAsBuiltCostItemFilter = sourceJob.BenchmarkAsBuiltCostItemFilter;
				BenchmarkAsEstimatedAccountFilter = sourceJob.BenchmarkAsEstimatedAccountFilter;
				BenchmarkAsBuiltAccountFilter = sourceJob.BenchmarkAsBuiltAccountFilter;
				BenchmarkAsEstimatedJobFilter = sourceJob.BenchmarkAsEstimatedJobFilter;
				BenchmarkAsBuiltJobFilter = sourceJob.BenchmarkAsBuiltJobFilter;
				
				//Flags
				IsBenchmarkAverageWeighted = sourceJob.IsBenchmarkAverageWeighted;
				IsBenchmarkCostPerUnit = sourceJob.IsBenchmarkCostPerUnit;
				IsBenchmarkManHoursPerUnit = sourceJob.IsBenchmarkManHoursPerUnit;
				IsBenchmarkUnitsPerManHour = sourceJob.IsBenchmarkUnitsPerManHour;
				
				//Flag Defaults
				IsBenchmarkFlagStandardDeviation = sourceJob.IsBenchmarkFlagStandardDeviation;
				// Each of these six assignments runs SetBenchmarkFlags, so the triple is validated
				// after every single copy. Low is checked against this job's old Med and High
				// before those are overwritten.
				BenchmarkFlagPercentLow = sourceJob.BenchmarkFlagPercentLow;
				BenchmarkFlagPercentMed = sourceJob.BenchmarkFlagPercentMed;
				BenchmarkFlagPercentHigh = sourceJob.BenchmarkFlagPercentHigh;
				// The standard-deviation thresholds are likewise validated one at a time, in Low,
				// Med, High order.
				BenchmarkFlagStdDevLow = sourceJob.BenchmarkFlagStdDevLow;
				BenchmarkFlagStdDevMed = sourceJob.BenchmarkFlagStdDevMed;
				BenchmarkFlagStdDevHigh = sourceJob.BenchmarkFlagStdDevHigh;
				BenchmarkFlagColorLow = sourceJob.BenchmarkFlagColorLow;
				BenchmarkFlagColorMed = sourceJob.BenchmarkFlagColorMed;
				BenchmarkFlagColorHigh = sourceJob.BenchmarkFlagColorHigh;
				BenchmarkDataPointsMinimum = sourceJob.BenchmarkDataPointsMinimum;

				#endregion

				// EndEdit closes the edit opened at the start of the copy.
				EndEdit();
			}
		}

		/// <summary>
		/// Works out which library job to pass along and runs CopyJobPropertiesWork on the business
		/// object thread. sourceJob must not be null, because IsLibraryJob is read here before the
		/// work method's null check.
		/// </summary>
		public void CopyJobProperties(Job sourceJob, bool copyBudget)
		{
			// A library source serves as its own library. Otherwise the job stored under
			// LibraryJobCode is fetched from the job factory.
			Job lib = sourceJob.IsLibraryJob ? sourceJob : JobFactory.GetFactory().GetJob(LibraryJobCode);
			// On the business object thread the work runs inline; from any other thread it is
			// queued.
			if (!BusinessObjectFactory.IsBusinessObjectThread)
			{
				// The work is queued by method name with arguments in the order sourceJob, lib,
				// copyBudget, which must stay in step with the CopyJobPropertiesWork signature.
				BusinessObjectFactory.RequestWork(BidMaster.JobArray, this,
					"CopyJobPropertiesWork", true, new object[] { sourceJob, lib, copyBudget });
			}
			else
			{
				CopyJobPropertiesWork(sourceJob, lib, copyBudget);
			}
		}

		#endregion

		#region Data Copy Methods

		/// <summary>
		/// True only while CopyFactoryData is running in bare-bones mode; the finally block there
		/// resets it to false.
		/// </summary>
		public bool IsCopyingBareBonesData
		{
			get { return mIsCopyingBareBonesData; }
		}
		
		/// <summary>
		/// Copies the data held by every factory that copies data to new jobs from sourceJob into
		/// this job. When bareBones is true, only factories that implement IBareBonesFactory take
		/// part. All three passes and the cleanup use this same filter.
		/// </summary>
		internal void CopyFactoryData(Job sourceJob, bool bareBones)
		{
			//This must be called on the business object thread. 
			//The business object thread is being used to avoid 
			//deadlocks where business object mutexes are being grabbed. 
			if (!BusinessObjectFactory.IsBusinessObjectThread)
			{
				// Queues this same method with the same arguments when called off the business
				// object thread, and the queued call takes the else branch.
				BusinessObjectFactory.RequestWork(new Job[] { this }, this,
					"CopyFactoryData", true, new object[] { sourceJob, bareBones });
			}
			else
			{
				// The bare-bones flag is set on both the source and the new job so that code
				// consulting either job during the copy sees the same mode.
				mIsCopyingBareBonesData = sourceJob.mIsCopyingBareBonesData = bareBones;
				bool batchEnded = false;
				try
				{
					//Prepare the factories to recieve the insert and update statements.
					//This is done to improve speed of the copy process.  The factories
					//are going to write all sql statements to a local collection during
					//the `load` phase below and execute them as a batch during the 
					//`save` phase. 
					foreach (BusinessObjectFactory factory in BusinessObjectManager.Instance.GetAllFactories())
					{
						if (factory.IsDataCopiedToNewJobs)
						{
							// A factory skipped here is also skipped in the load and save passes,
							// so a batch is never ended on a factory that never began one.
							if (bareBones && !(factory is IBareBonesFactory))
							{
								continue;
							}

							// ForceLikeInstance stays true from here until the factory's batch
							// ends in the save pass.
							factory.ForceLikeInstance = true;
							factory.BeginBatchOperation(this, /* CopyingData */ true);
						}
					}

					//Load into memory all data (local collections contained on bus factories)
					//for the new job (using the source job as the template/guide.)
					foreach (BusinessObjectFactory currFactory in BusinessObjectManager.Instance.GetAllFactories())
					{
						if (currFactory.IsDataCopiedToNewJobs)
						{
							if (bareBones && !(currFactory is IBareBonesFactory))
							{
								continue;
							}

							// Detail budget data is never copied here, because copyingDetailBudget
							// is passed as false.
							currFactory.CloneTo(sourceJob, this, bareBones, /* copyingDetailBudget */ false);
						}
					}

					//Save, in one batch, all data for this job.
					ArrayList reversedFactories = new ArrayList(BusinessObjectManager.Instance.GetAllFactories());
					// Batches end in the reverse of the order in which they began, so the last
					// factory to begin is the first to save.
					reversedFactories.Reverse();
					foreach (BusinessObjectFactory factory in reversedFactories)
					{
						if (factory.IsDataCopiedToNewJobs)
						{
							if (bareBones && !(factory is IBareBonesFactory))
							{
								continue;
							}

							// Each factory ends its batch for this job, then has ForceLikeInstance
							// cleared.
							factory.EndBatchOperation(this);
							factory.ForceLikeInstance = false;
						}
					}
					// Set only after every factory has ended its batch, so an exception in any
					// pass leaves it false and sends the finally block into cleanup.
					batchEnded = true;
				}
				finally
				{
					// After a failure, every matching factory has ForceLikeInstance cleared and
					// its batch ended, again in reverse order. An exception thrown here replaces
					// the original one.
					if (!batchEnded)
					{
						ArrayList openFactories = new ArrayList(BusinessObjectManager.Instance.GetAllFactories());
						openFactories.Reverse();
						foreach (BusinessObjectFactory factory in openFactories)
						{
							// This is the same filter as in the three passes, written as one
							// condition.
							if (factory.IsDataCopiedToNewJobs && !(bareBones && !(factory is IBareBonesFactory)))
							{
								factory.ForceLikeInstance = false;
								factory.EndBatchOperation(this);
							}
						}
					}
					// Both jobs' bare-bones flags are cleared whether the copy succeeded or
					// failed.
					mIsCopyingBareBonesData = sourceJob.mIsCopyingBareBonesData = false;
				}
			}
		}

		#endregion
		
		#region Archive Methods

		/// <summary>
		/// Archives the job to its auto-archive file. It never throws: every exception is logged
		/// and dropped.
		/// </summary>
		private void AutoArchive()
		{
			try
			{
				//Auto archive is not allowed for network deployment.
				if (AppConfiguration.Instance.IsNetworkDeployment)
				{
					return;
				}

				//Auto archive is not applicable to snapshots or jobs without an archive file
				if (IsSnapshot || AutoArchiveFilename == null)
				{
					return;
				}

				// The stored auto-archive filename is turned into an archive reference before
				// archiving.
				TalvoNix.DataAccess.JobArchiveReference path
					= JobArchiveReference.FromPsuedoPath(AutoArchiveFilename);

				//Archive the file locally, including attachments and timesheets.
				if (Archive(path, JobArchiveType.MDF,
					/* on server */ false, /* include attachments */ true, /* include timesheets */ true,
					/* remove access restriction */ false))
				{
					//Force the database attachment so queries for database files will 
					//return 100% results.
					DataAccessManager.AttachDatabase(this.Code);
				}
			}
			catch (Exception e)
			{
				// Logging takes the place of rethrowing, so a failed auto-archive leaves the
				// caller unaware.
				TalvoNix.UtilityServices.Configuration.LogManager.Log(e);
			}
		}
		
		/// <summary>
		/// Archives locally: onServer is false, and the call passes through the overloads below.
		/// </summary>
		public bool Archive(JobArchiveReference filePath, bool includeAttachments, bool includeTimesheets)
		{
			return this.Archive(filePath, false, includeAttachments, includeTimesheets);
		}

		/// <summary>
		/// Keeps any access restriction by passing removeAccessRestriction as false.
		/// </summary>
		public bool Archive(JobArchiveReference filePath, bool onServer, bool includeAttachments, bool includeTimesheets)
		{
			return Archive(filePath, onServer, includeAttachments, includeTimesheets, false);
		}

		/// <summary>
		/// Uses the configured default archive format. For example, Archive(path, true, false)
		/// becomes Archive(path, false, true, false), then Archive(path, false, true, false,
		/// false), and finally reaches the format overload with DefaultArchiveFormat.
		/// </summary>
		public bool Archive(JobArchiveReference filePath, bool onServer, bool includeAttachments,
			bool includeTimesheets, bool removeAccessRestriction)
		{
			// AutoArchive calls that format overload directly with MDF, so it does not depend on
			// the configured default.
			return this.Archive(filePath, AppConfiguration.Instance.DefaultArchiveFormat,
				onServer, includeAttachments, includeTimesheets, removeAccessRestriction);
		}

		#endregion

	}

	#endregion
}
