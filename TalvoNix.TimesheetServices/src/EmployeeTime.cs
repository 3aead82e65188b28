/*
 * Represents one row of employee or equipment time that links a timesheet, one of its detail lines
 * and a cost item progress record, all held as GUID columns. Most display columns are computed on
 * the fly from those three records or from the matching published job and cost item, each loaded
 * on first use and cached until its UID changes or Clear runs. The hours and add-on setters mark
 * the owning timesheet dirty through TimesheetFactory. CalculateCosts and SetAddOnCosts fill the
 * stored cost totals and, when asked, per-category cost arrays, which GetCategoryCosts then sums,
 * summarizes and releases.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Collections;

using TalvoNix.DataAccess;
using TalvoNix.ResourceServices;
using TalvoNix.JobServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.TimesheetServices
{
	/// <summary>
	/// Only three columns (Hours, Hours2, Hours3) plus the cost and rate columns hold entered
	/// values; the owner UIDs tie the row to its timesheet, detail and progress records, and nearly
	/// every other column is read-only and not stored in the database.
	/// </summary>
	public class EmployeeTime : TSObject
	{
		#region Constructors and finalizers

		protected internal EmployeeTime()
			: base()
		{
		}

		protected internal EmployeeTime(Job job, EmployeeTimeFactory factory)
			: base(job, factory)
		{
		}

		/// <summary>
		/// The three UIDs must be set before IsBillable is computed, because the CostItemProgress
		/// getter loads its record through CostItemProgressUID. The row is billable only when that
		/// progress record exists and is a time-expenses item.
		/// </summary>
		protected internal EmployeeTime(Job job, Timesheet timesheet, CostItemProgress progress, TimesheetDetail detail,
			EmployeeTimeFactory factory)
			: base(job, factory)
		{
			TimesheetUID = timesheet.UID;
			CostItemProgressUID = progress.UID;
			TimesheetDetailUID = detail.UID;
            IsBillable = CostItemProgress != null && CostItemProgress.IsTimeExpensesItem;
		}

		protected internal EmployeeTime(Job job, object[] columnValues, EmployeeTimeFactory factory)
			: base(job, columnValues, factory)
		{
		}

		/// <summary>
		/// Drops every cached related object before the base disposal runs.
		/// </summary>
		protected override void Dispose()
		{
			Clear();
			base.Dispose();
		}

		#endregion

		#region Types, static variables, constants

		/// <summary>
		/// Cost category indices found by name on first use and shared by every instance; -1 means
		/// the lookup has not run yet. Each is used as the reduced-rate category when costing the
		/// matching equipment type.
		/// </summary>
		private static int mOEOperation = -1;
		private static int mREOperation = -1;

		#endregion

		#region Member variables

		/// <summary>
		/// Lazily loaded related records. Each stays null until its getter first runs, and the UID
		/// setters and Clear reset them so the next read loads again.
		/// </summary>
		private Timesheet mTimesheet;
		private TimesheetDetail mTimesheetDetail;
		private CostItemProgress mCostItemProgress;
		private PublishedCostItem mPublishedCostItem;
		private PublishedJob mPublishedJob;
		/// <summary>
		/// Cached copy of the timesheet's number; zero or less means it has not been read yet.
		/// </summary>
		private double mTimesheetNumber;
		/// <summary>
		/// Per-category cost arrays filled by CalculateCosts and SetAddOnCosts only when categories
		/// are requested, and set back to null by GetCategoryCosts once it has read them.
		/// </summary>
		private double[] mResourceCategoryCosts;
		private double[] mAddOnCategoryCosts;
		/// <summary>
		/// Set by UpdateTotals when an edit turns a row that could be saved into one that cannot.
		/// </summary>
		internal bool mRecreateOnDelete;

		#endregion

		#region Properties

		/// <summary>
		/// Clears only the cached objects and arrays, not mTimesheetNumber or any column value, so
		/// the next property read reloads each object from its factory.
		/// </summary>
		protected override void Clear()
		{
			mTimesheet = null;
			mTimesheetDetail = null;
			mCostItemProgress = null;
			mPublishedCostItem = null;
			mPublishedJob = null;
			mResourceCategoryCosts = null;
			mAddOnCategoryCosts = null;
		}

		public override BusinessObject GetRecordDialogBusinessObject()
		{
			// The record dialog for this row opens on its owning timesheet.
			return Timesheet;
		}

		public override Type GetRecordDialogType()
		{
			return null;
		}

		protected override void SetDefaultValues()
		{
		}

		/// <summary>
		/// A column with a positive or zero mIndex is read through its index; all other columns are
		/// matched by name here, and names not listed fall through to the base class.
		/// </summary>
		public override object GetPropertyValue(ColumnInfo info)
		{
			if (info.mIndex > -1)
			{
				return info.GetPropertyFromBusinessObject(this, info.mIndex);
			}

			object value = null;
			switch (info.mColumnName)
			{
				case "TimesheetNumber":
					value = TimesheetNumber;
					break;

				case "JobCode":
					value = JobCode;
					break;

				case "PhaseCode":
					value = PhaseCode;
					break;

				case "StartDate":
					value = StartDate;
					break;

				case "EarlyStartDate":
					value = EarlyStartDate;
					break;

				case "LateStartDate":
					value = LateStartDate;
					break;

				case "ActualStartDate":
					value = ActualStartDate;
					break;

				case "AccountCode":
					value = AccountCode;
					break;

				case "RowNumber":
					value = RowNumber;
					break;

				case "ActualResourceUID":
					value = ActualResourceUID;
					break;

				case "ActualResource1UID":
					{
						// When a filter value is sought, the lookup shows the resource's
						// identification number rather than its GUID, matching the
						// LookupDisplayMember on the ActualResource1UID column; if the detail or
						// its resource is missing the value stays null.
						if (IsSeekingFilterValue)
						{
							//  Return identification number for display in lookup text
							TimesheetDetail detail = TimesheetDetail;
							if (detail != null)
							{
								ActualResource resource = detail.ActualResource;
								if (resource != null)
								{
									value = resource.IdentificationNumber;
								}
							}
						}
						else
						{
							//  Return the resource UID
							value = ActualResource1UID;
						}
					}
					break;

				case "GroupCode":
					value = GroupCode;
					break;

				case "JobDescription":
					value = JobDescription;
					break;

				case "ItemDescription":
					value = ItemDescription;
					break;

				case "AddOnTotal":
					value = AddOnTotal;
					break;

				case "LastExportDate":
					value = LastExportDate;
					break;

				case "DetailType":
					value = DetailType;
					break;

				case "ResourceUID":
					value = ResourceUID;
					break;

				case "ResourceDescription":
					value = ResourceDescription;
					break;

				case "PayrollCodeUID":
					value = PayrollCodeUID;
					break;

				case "StartTime":
					value = StartTime;
					break;

				case "StopTime":
					value = StopTime;
					break;

				case "Rest1":
					value = Rest1;
					break;

				case "Lunch":
					value = Lunch;
					break;

				case "Rest2":
					value = Rest2;
					break;

				case "DetailTotalCost":
					value = DetailTotalCost;
					break;

				case "STHours":
					value = STHours;
					break;

				case "OTHours":
					value = OTHours;
					break;

				case "DTHours":
					value = DTHours;
					break;

				case "TotalHours":
					value = TotalHours;
					break;

				case "UserTag1UID":
					value = UserTag1UID;
					break;

				case "UserTag2UID":
					value = UserTag2UID;
					break;

				case "UserTag3UID":
					value = UserTag3UID;
					break;

				case "Week":
					value = Week;
					break;

				case "YearWeek":
					value = YearWeek;
					break;

				case "PeriodStart":
					value = PeriodStart;
					break;

				case "PeriodEnd":
					value = PeriodEnd;
					break;

				case "PublishedTime":
					value = PublishedTime;
					break;

				case "ForemanUID":
					value = ForemanUID;
					break;

				case "Approved":
					value = Approved;
					break;

				case "TimesheetStatusUID":
					value = TimesheetStatusUID;
					break;

				case "TimesheetAddOn1UID":
					value = TimesheetAddOn1UID;
					break;

				case "TimesheetAddOn2UID":
					value = TimesheetAddOn2UID;
					break;

				case "TimesheetAddOn3UID":
					value = TimesheetAddOn3UID;
					break;

				case "Revised":
					value = Revised;
					break;

				default:
					value = base.GetPropertyValue(info);
					break;
			}
			return value;
		}

		public override string GetFilterableColumnString(string columnName)
		{
			// These three date columns are formatted with the configured timesheet date format
			// instead of the base formatting; the cast expects GetFilterableColumnValue to hand
			// back a DateTime for each of them.
			if (columnName == "PeriodStart" || columnName == "PeriodEnd" || columnName == "LastExportDate")
			{
				return ((DateTime)GetFilterableColumnValue(columnName)).ToString(AppConfiguration.Instance.TimesheetsDateFormat);
			}
			else
			{
				return base.GetFilterableColumnString(columnName);
			}
		}

		public Timesheet Timesheet
		{
			get
			{
				if (mTimesheet == null)
				{
					// Loaded by TimesheetUID within the current job. If the factory finds nothing
					// the field stays null and the lookup runs again on the next read.
					mTimesheet = TimesheetFactory.GetFactory().GetTimesheet(mJob, TimesheetUID);
				}
				return mTimesheet;
			}
		}

		public TimesheetDetail TimesheetDetail
		{
			get
			{
				if (mTimesheetDetail == null)
				{
					mTimesheetDetail = TimesheetDetailFactory.GetFactory().GetTimesheetDetail(mJob, TimesheetDetailUID);
				}
				return mTimesheetDetail;
			}
		}

		public CostItemProgress CostItemProgress
		{
			get
			{
				if (mCostItemProgress == null)
				{
					// Loaded by CostItemProgressUID. The constructor that takes a progress record
					// depends on this getter to compute IsBillable.
					mCostItemProgress = (CostItemProgress)CostItemProgressFactory.GetFactory().GetBusinessObject(mJob, CostItemProgressUID);
				}
				return mCostItemProgress;
			}
		}

		public PublishedJob PublishedJob
		{
			get
			{
				if (mPublishedJob == null)
				{
					// The published job is found by its code, which comes from the cost item
					// progress record; without a job code no lookup is made and null is returned.
					string jobCode = JobCode;
					if (!String.IsNullOrEmpty(jobCode))
					{
						mPublishedJob = (PublishedJob)PublishedJobFactory.GetFactory().GetBusinessObject(mJob, "Code", jobCode);
					}
				}
				return mPublishedJob;
			}
		}

		public PublishedCostItem PublishedCostItem
		{
			get
			{
				if (mPublishedCostItem == null)
				{
					CostItemProgress progress = CostItemProgress;
					if (progress != null)
					{
						// Searches the published cost items of the progress record's attached job
						// that share its phase code, and keeps the first one whose published job
						// code equals the progress record's job code. If none matches, the field
						// stays null and the search repeats on the next read.
						foreach (PublishedCostItem item in PublishedCostItemFactory.GetFactory().GetBusinessObjects(
							progress.JobAttachedTo, "PhaseCode", progress.PhaseCode))
						{
							if (Object.Equals(progress.JobCode, item.PublishedJobCode))
							{
								mPublishedCostItem = item;
								break;
							}
						}
					}
				}
				return mPublishedCostItem;
			}
		}
		#endregion


		internal void OnBusinessObjectUpdated(string columnName)
		{
			// Raises the update notification with the current value passed as both the old and the
			// new value, so listeners refresh without any value changing.
			object columnValue = GetColumnValue(columnName);
			OnBusinessObjectUpdated(columnName, columnValue, columnValue, true);
		}

		public override bool CanBeSaved
		{
			get
			{
				// A row with no hours, no add-ons or an empty progress record is never saved even
				// when the base rules allow it.
				return base.CanBeSaved && !IsEmpty;
			}
		}

		public bool IsEmpty
		{
			get
			{
				//  Return true if we have no hours
				if (IsZero(Hours) && IsZero(Hours2) && IsZero(Hours3) && IsZero(AddOnTotal))
				{
					// An early true: all three hour columns and the add-on total are zero.
					return true;
				}

				//  See whether cost item progress has any hours
				CostItemProgress progress = CostItemProgress;
				// Even a row with hours counts as empty when it has no cost item progress record
				// or when that record reports itself empty.
				return progress == null || progress.IsEmpty;
			}
		}

		[DatabaseColumn("TimesheetNumber", SqlDbType.Float, 8, IsDatabaseColumn = false,
			HumanReadableIndex = 0, IsReadOnly = true, Fixed = FixedColumn.Left, IsDefaultSearchColumn = true,
			OverrideFixed = false)]
		public double TimesheetNumber
		{
			get
			{
				// A number of zero or less counts as not yet read. When the timesheet cannot be
				// found the cached value stays 0, so every later read repeats the lookup.
				if (mTimesheetNumber <= 0)
				{
					Timesheet timesheet = Timesheet;
					mTimesheetNumber = (timesheet != null) ? timesheet.TimesheetNumber : 0;
				}
				return mTimesheetNumber;
			}
		}

		[DatabaseColumn("TimesheetUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.TimesheetServices.TimesheetFactory",
			IsNullAllowed = false, IsOwner = true, IsReadOnly = true)]
		public Guid TimesheetUID
		{
			get
			{
				return GetColumnGuid("TimesheetUID");
			}
			set
			{
				// Changing the owner timesheet drops the cached timesheet and its number so both
				// are read again from the new timesheet.
				mTimesheet = null;
				mTimesheetNumber = 0;
				SetSafeDbGuidDirect("TimesheetUID", value);
			}
		}

		[DatabaseColumn("JobCode", SqlDbType.NVarChar, 200, HumanReadableIndex = 0.1f, IsDatabaseColumn = false, IsReadOnly = true,
			Fixed = FixedColumn.Left, OverrideFixed = false)]
		public string JobCode
		{
			get
			{
				// Job, phase, account and item description columns all come from the cost item
				// progress record and are null when it is missing.
				CostItemProgress progress = CostItemProgress;
				return (progress != null) ? progress.JobCode : null;
			}
		}

		[DatabaseColumn("PhaseCode", SqlDbType.NVarChar, 200, HumanReadableIndex = 0.2f, IsDatabaseColumn = false, IsReadOnly = true,
			Fixed = FixedColumn.Left, OverrideFixed = false)]
		public string PhaseCode
		{
			get
			{
				CostItemProgress progress = CostItemProgress;
				return (progress != null) ? progress.PhaseCode : null;
			}
		}

		[DatabaseColumn("StartDate", SqlDbType.DateTime, 8, HumanReadableIndex = 0.201f, IsReadOnly = true,
			UseDateTimeEditor = true, IsDateOnly = true, IsDatabaseColumn = false)]
		public DateTime StartDate
		{
			get
			{
				// The four date columns come from the matching published cost item and fall back
				// to DataAccessManager.EmptyDateTime when no match is found.
				return (PublishedCostItem != null) ? PublishedCostItem.StartDate : DataAccessManager.EmptyDateTime;
			}
		}

		[DatabaseColumn("EarlyStartDate", SqlDbType.DateTime, 8, HumanReadableIndex = 0.202f, IsReadOnly = true,
			UseDateTimeEditor = true, IsDateOnly = true, IsDatabaseColumn = false)]
		public DateTime EarlyStartDate
		{
			get
			{
				return (PublishedCostItem != null) ? PublishedCostItem.EarlyStartDate : DataAccessManager.EmptyDateTime;
			}
		}

		[DatabaseColumn("LateStartDate", SqlDbType.DateTime, 8, HumanReadableIndex = 0.203f, IsReadOnly = true,
			UseDateTimeEditor = true, IsDateOnly = true, IsDatabaseColumn = false)]
		public DateTime LateStartDate
		{
			get
			{
				return (PublishedCostItem != null) ? PublishedCostItem.LateStartDate : DataAccessManager.EmptyDateTime;
			}
		}

		[DatabaseColumn("ActualStartDate", SqlDbType.DateTime, 8, HumanReadableIndex = 0.204f, IsReadOnly = true,
			IsDatabaseColumn = false, UseDateTimeEditor = true, IsDateOnly = true)]
		public DateTime ActualStartDate
		{
			get
			{
				return (PublishedCostItem != null) ? PublishedCostItem.ActualStartDate : DataAccessManager.EmptyDateTime;
			}
		}

		[DatabaseColumn("AccountCode", SqlDbType.NVarChar, 50, HumanReadableIndex = 0.21f, IsDatabaseColumn = false,
			IsReadOnly = true, Fixed = FixedColumn.Left, OverrideFixed = false)]
		public string AccountCode
		{
			get
			{
				CostItemProgress progress = CostItemProgress;
				return (progress != null) ? progress.AccountCode : null;
			}
		}

		[DatabaseColumn("RowNumber", SqlDbType.Int, 4, HumanReadableIndex = 0.9f, IsDatabaseColumn = false,
			IsReadOnly = true, Fixed = FixedColumn.Left, OverrideFixed = false)]
		public int RowNumber
		{
			get
			{
				// Detail-based columns return 0, null or DataAccessManager.EmptyGuid when the
				// timesheet detail cannot be loaded.
				TimesheetDetail detail = TimesheetDetail;
				return (detail != null) ? detail.RowNumber : 0;
			}
		}

		[DatabaseColumn("ActualResourceUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 1, IsDatabaseColumn = false, IsReadOnly = true,
			FactoryName = "TalvoNix.ResourceServices.ActualResourceFactory", PickRegisterImageName = "Resources.svg",
			IsNullAllowed = true, Fixed = FixedColumn.Left, OverrideFixed = false)]
		public Guid ActualResourceUID
		{
			get
			{
				TimesheetDetail detail = TimesheetDetail;
				return (detail != null) ? detail.ActualResourceUID : DataAccessManager.EmptyGuid;
			}
		}

		[DatabaseColumn("ActualResource1UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 1.25f,
			IsDatabaseColumn = false, IsReadOnly = true, FactoryName = "TalvoNix.ResourceServices.ActualResourceFactory",
			LookupDisplayMember = "IdentificationNumber", PickRegisterImageName = "Resources.svg", IsNullAllowed = true, Fixed = FixedColumn.Left, OverrideFixed = false)]
		public Guid ActualResource1UID
		{
			get
			{
				TimesheetDetail detail = TimesheetDetail;
				return (detail != null) ? detail.ActualResource1UID : DataAccessManager.EmptyGuid;
			}
		}

		[DatabaseColumn("GroupCode", SqlDbType.NVarChar, 50, HumanReadableIndex = 1.255f, IsDatabaseColumn = false, IsReadOnly = true)]
		public string GroupCode
		{
			get
			{
				TimesheetDetail detail = TimesheetDetail;
				return (detail != null) ? detail.GroupCode : null;
			}
		}

		[DatabaseColumn("JobDescription", SqlDbType.NVarChar, 200, HumanReadableIndex = 1.26f, IsDatabaseColumn = false,
			IsReadOnly = true, OverrideFixed = false)]
		public string JobDescription
		{
			get
			{
                PublishedJob job = PublishedJob;
				return (job != null) ? job.Description : null;
			}
		}

		[DatabaseColumn("ItemDescription", SqlDbType.NVarChar, 50, HumanReadableIndex = 1.27f, IsDatabaseColumn = false,
			IsReadOnly = true, OverrideFixed = false)]
		public string ItemDescription
		{
			get
			{
				CostItemProgress progress = CostItemProgress;
				return (progress != null) ? progress.Description : null;
			}
		}


		[DatabaseColumn("CostItemProgressUID", SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.TimesheetServices.CostItemProgressFactory",
			IsNullAllowed = true, IsOwner = true)]
		public Guid CostItemProgressUID
		{
			get
			{
				return GetColumnGuid("CostItemProgressUID");
			}
			set
			{
				// A different progress record can mean a different job or phase, so the cached
				// progress, published cost item and published job are all dropped together.
				mCostItemProgress = null;
				mPublishedCostItem = null;
				mPublishedJob = null;
				SetSafeDbGuidDirect("CostItemProgressUID", value);
			}
		}

		[DatabaseColumn("TimesheetDetailUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.TimesheetServices.TimesheetDetailFactory",
			IsNullAllowed = true, IsOwner = true)]
		public Guid TimesheetDetailUID
		{
			get
			{
				return GetColumnGuid("TimesheetDetailUID");
			}
			set
			{
				// Only the cached detail depends on this UID, so it is the only cache reset here.
				mTimesheetDetail = null;
				SetSafeDbGuidDirect("TimesheetDetailUID", value);
			}
		}


		[DatabaseColumn("Hours", SqlDbType.Float, 8)]
		public double Hours
		{
			get
			{
				return GetColumnDouble("Hours");
			}
			set
			{
				// CanBeSaved is read before the change so UpdateTotals can tell whether this edit
				// took the row from savable to empty. Changes smaller than 1e-08 are ignored, and
				// UpdateTotals runs only when SetColumnValueDirect reports that the value was
				// stored. For example, setting 8 when Hours is already 8 does nothing.
				bool couldBeSaved = CanBeSaved;
				if (Math.Abs(Hours - value) >= 1e-08
					&& SetColumnValueDirect("Hours", value))
				{
					UpdateTotals(couldBeSaved);
				}
			}
		}

		[DatabaseColumn("Hours2", SqlDbType.Float, 8)]
		public double Hours2
		{
			get
			{
				return GetColumnDouble("Hours2");
			}
			set
			{
				bool couldBeSaved = CanBeSaved;
				if (Math.Abs(Hours2 - value) >= 1e-08
					&& SetColumnValueDirect("Hours2", value))
				{
					UpdateTotals(couldBeSaved);
				}
			}
		}

		[DatabaseColumn("Hours3", SqlDbType.Float, 8)]
		public double Hours3
		{
			get
			{
				return GetColumnDouble("Hours3");
			}
			set
			{
				bool couldBeSaved = CanBeSaved;
				if (Math.Abs(Hours3 - value) >= 1e-08 && SetColumnValueDirect("Hours3", value))
				{
					UpdateTotals(couldBeSaved);
				}
			}
		}

		[DatabaseColumn("IsBillable", SqlDbType.Bit, 1, HumanReadableIndex = 7.15f)]
		public bool IsBillable
		{
			get
			{
				return GetColumnBool("IsBillable");
			}
			set
			{
				SetColumnValueDirect("IsBillable", value);
			}
		}

		[DatabaseColumn("ChargeRate1", SqlDbType.Float, 8, DecimalPrecision= DecimalPrecision.UnitCost,
			FieldFormat = FieldFormat.Currency),
		ViewDependentColumn("ChargeRate1", ViewDependency.Currency)]
		public double ChargeRate1
		{
			get
			{
				return GetColumnDouble("ChargeRate1");
			}
			set
			{
				// The charge rates and ResourceTotal use the same 1e-08 threshold but, unlike the
				// hours setters, never call UpdateTotals, so changing them does not mark the
				// timesheet dirty.
				if (Math.Abs(ChargeRate1 - value) >= 1e-08)
				{
					SetColumnValueDirect("ChargeRate1", value);
				}
			}
		}

		[DatabaseColumn("ChargeRate2", SqlDbType.Float, 8, DecimalPrecision= DecimalPrecision.UnitCost,
			FieldFormat = FieldFormat.Currency),
		ViewDependentColumn("ChargeRate2", ViewDependency.Currency)]
		public double ChargeRate2
		{
			get
			{
				return GetColumnDouble("ChargeRate2");
			}
			set
			{
				if (Math.Abs(ChargeRate2 - value) >= 1e-08)
				{
					SetColumnValueDirect("ChargeRate2", value);
				}
			}
		}

		[DatabaseColumn("ChargeRate3", SqlDbType.Float, 8, DecimalPrecision= DecimalPrecision.UnitCost,
			FieldFormat = FieldFormat.Currency),
		ViewDependentColumn("ChargeRate3", ViewDependency.Currency)]
		public double ChargeRate3
		{
			get
			{
				return GetColumnDouble("ChargeRate3");
			}
			set
			{
				if (Math.Abs(ChargeRate3 - value) >= 1e-08)
				{
					SetColumnValueDirect("ChargeRate3", value);
				}
			}
		}

		[DatabaseColumn("ResourceTotal", SqlDbType.Float, 8, IsReadOnly = true, DecimalPrecision = DecimalPrecision.CostSummary,
			FieldFormat = FieldFormat.Currency),
		ViewDependentColumn("ResourceTotal", ViewDependency.Currency)]
		public double ResourceTotal
		{
			get
			{
				return GetColumnDouble("ResourceTotal");
			}
			set
			{
				if (Math.Abs(ResourceTotal - value) >= 1e-08)
				{
					SetColumnValueDirect("ResourceTotal", value);
				}
			}
		}

		[DatabaseColumn("AddOnTotal", SqlDbType.Float, 8, HumanReadableIndex = 17, IsReadOnly = true,
			DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}"),
		ViewDependentColumn("AddOnTotal", ViewDependency.Currency)]
		public double AddOnTotal
		{
			get
			{
				return GetColumnDouble("AddOnTotal");
			}
			set
			{
				bool couldBeSaved = CanBeSaved;
				// Same pattern as the hours setters: an add-on total that changes can make the row
				// empty or non-empty, and the timesheet is marked dirty.
				if (Math.Abs(AddOnTotal - value) >= 1e-08 && SetColumnValueDirect("AddOnTotal", value))
				{
					UpdateTotals(couldBeSaved);
				}
			}
		}

		public double TotalCost
		{
			get
			{
                // ResourceTotal comes from CalculateCosts and AddOnTotal from SetAddOnCosts; for
                // example 300 + 30 gives 330.
                return ResourceTotal + AddOnTotal;
			}
		}

		[DatabaseColumn("LastExportDate", SqlDbType.DateTime, 8, HumanReadableIndex = 30, IsReadOnly = true, UseDateTimeEditor = true,
			IsDateOnly = true)]
		public DateTime LastExportDate
		{
			get
			{
				return GetColumnDateTime("LastExportDate");
			}
			set
			{
				// Written through the four-argument SetColumnValueDirect overload with both flags
				// false, unlike the other setters, which use the shorter overload.
				SetColumnValueDirect("LastExportDate", value, false, false);
			}
		}

		[DatabaseColumn("DetailType", SqlDbType.NVarChar, 50, HumanReadableIndex = 1.3f, IsDatabaseColumn = false, IsReadOnly = true)]
		public string DetailType
		{
			get
			{
				TimesheetDetail detail = TimesheetDetail;
				return (detail != null) ? detail.DetailType : null;
			}
		}

		[DatabaseColumn("ResourceUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 1.5f, IsDatabaseColumn = false, IsReadOnly = true,
			FactoryName = "TalvoNix.ResourceServices.ResourceFactory", PickRegisterImageName = "Resources.svg",
			IsPickSettingColumnValue = true, IsNullAllowed = false)]
		public Guid ResourceUID
		{
			get
			{
				TimesheetDetail detail = TimesheetDetail;
				return (detail != null) ? detail.ResourceUID : DataAccessManager.EmptyGuid;
			}
		}

		[DatabaseColumn("ResourceDescription", SqlDbType.NVarChar, 1000, HumanReadableIndex = 1.51f, IsDatabaseColumn = false,
			IsReadOnly = true, UseMemoEditor = false)]
		public string ResourceDescription
		{
			get
			{
				string description = null;
				TimesheetDetail detail = TimesheetDetail;
				if (detail != null)
				{
					Resource resource = detail.Resource;
					if (resource != null)
					{
						description = resource.Description;
					}
				}
				return description;
			}
		}

		[DatabaseColumn("PayrollCodeUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 1.55f,
			IsDatabaseColumn = false, IsReadOnly = true, FactoryName = "TalvoNix.JobServices.PayrollCodeFactory")]
		public Guid PayrollCodeUID
		{
			get
			{
				TimesheetDetail detail = TimesheetDetail;
				return (detail != null) ? detail.PayrollCodeUID : DataAccessManager.EmptyGuid;
			}
		}

		[DatabaseColumn("StartTime", SqlDbType.NVarChar, 50, HumanReadableIndex = 2, IsDatabaseColumn = false, IsReadOnly = true)]
		public string StartTime
		{
			get
			{
				TimesheetDetail detail = TimesheetDetail;
				return (detail != null) ? detail.StartTime : null;
			}
		}

		[DatabaseColumn("StopTime", SqlDbType.NVarChar, 50, HumanReadableIndex = 3, IsDatabaseColumn = false, IsReadOnly = true)]
		public string StopTime
		{
			get
			{
				TimesheetDetail detail = TimesheetDetail;
				return (detail != null) ? detail.StopTime : null;
			}
		}

		[DatabaseColumn("Rest1", SqlDbType.NVarChar, 50, HumanReadableIndex = 4, IsDatabaseColumn = false, IsReadOnly = true)]
		public string Rest1
		{
			get
			{
				TimesheetDetail detail = TimesheetDetail;
				return (detail != null) ? detail.Rest1 : null;
			}
		}

		[DatabaseColumn("Lunch", SqlDbType.NVarChar, 50, HumanReadableIndex = 5, IsDatabaseColumn = false, IsReadOnly = true)]
		public string Lunch
		{
			get
			{
				TimesheetDetail detail = TimesheetDetail;
				return (detail != null) ? detail.Lunch : null;
			}
		}

		[DatabaseColumn("Rest2", SqlDbType.NVarChar, 50, HumanReadableIndex = 6, IsDatabaseColumn = false, IsReadOnly = true)]
		public string Rest2
		{
			get
			{
				TimesheetDetail detail = TimesheetDetail;
				return (detail != null) ? detail.Rest2 : null;
			}
		}

        [DatabaseColumn("DetailTotalCost", SqlDbType.Float, 8, IsDatabaseColumn = false,
            IsReadOnly = true, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}"),
            ViewDependentColumn("DetailTotalCost", ViewDependency.Currency)]
        public double DetailTotalCost
        {
            get
            {
                TimesheetDetail detail = TimesheetDetail;
                return (detail != null) ? detail.TotalCost : 0;
            }
        }

		[DatabaseColumn("STHours", SqlDbType.Float, 8, HumanReadableIndex = 7, IsDatabaseColumn = false, IsReadOnly = true,
			SummaryFormat = "{0:n}")]
		public double STHours
		{
			get
			{
				// STHours, OTHours and DTHours are read-only views of Hours, Hours2 and Hours3
				// under separate summary-formatted columns.
				return Hours;
			}
		}

		[DatabaseColumn("OTHours", SqlDbType.Float, 8, HumanReadableIndex = 7.1f, IsDatabaseColumn = false, IsReadOnly = true,
			SummaryFormat = "{0:n}")]
		public double OTHours
		{
			get
			{
				return Hours2;
			}
		}

		[DatabaseColumn("DTHours", SqlDbType.Float, 8, HumanReadableIndex = 7.11f, IsDatabaseColumn = false, IsReadOnly = true,
			SummaryFormat = "{0:n}")]
		public double DTHours
		{
			get
			{
				return Hours3;
			}
		}

		[DatabaseColumn("TotalHours", SqlDbType.Float, 8, HumanReadableIndex = 7.2f, IsDatabaseColumn = false, IsReadOnly = true,
			SummaryFormat = "{0:n}")]
		public double TotalHours
		{
			get
			{
				// For example 8 + 2 + 1 gives 11; CalculateCosts returns the same sum.
				return Hours + Hours2 + Hours3;
			}
		}

		[DatabaseColumn("UserTag1UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 8, IsDatabaseColumn = false, IsReadOnly = true,
			FactoryName = "TalvoNix.JobServices.UserTagFactory")]
		public Guid UserTag1UID
		{
			get
			{
				TimesheetDetail detail = TimesheetDetail;
				return (detail != null) ? detail.UserTag1UID : DataAccessManager.EmptyGuid;
			}
		}

		[DatabaseColumn("UserTag2UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 9, IsDatabaseColumn = false, IsReadOnly = true,
			FactoryName = "TalvoNix.JobServices.UserTagFactory")]
		public Guid UserTag2UID
		{
			get
			{
				TimesheetDetail detail = TimesheetDetail;
				return (detail != null) ? detail.UserTag2UID : DataAccessManager.EmptyGuid;
			}
		}

		[DatabaseColumn("UserTag3UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 10, IsDatabaseColumn = false, IsReadOnly = true,
			FactoryName = "TalvoNix.JobServices.UserTagFactory")]
		public Guid UserTag3UID
		{
			get
			{
				TimesheetDetail detail = TimesheetDetail;
				return (detail != null) ? detail.UserTag3UID : DataAccessManager.EmptyGuid;
			}
		}

		#region Timesheet

		[DatabaseColumn("Week", SqlDbType.Int, 4, HumanReadableIndex = 12, IsDatabaseColumn = false, IsReadOnly = true,
			DisplayColumnName = "YearWeek")]
		public int Week
		{
			get
			{
				// Timesheet-based columns return 0, null, false or an empty date or GUID when the
				// owning timesheet cannot be loaded.
				Timesheet timesheet = Timesheet;
				return (timesheet != null) ? timesheet.Week : 0;
			}
		}

		[DatabaseColumn("YearWeek", SqlDbType.NVarChar, 10, IsDatabaseColumn = false)]
		public string YearWeek
		{
			get
			{
				Timesheet timesheet = Timesheet;
				return (timesheet != null) ? timesheet.YearWeek : null;
			}
		}

		[DatabaseColumn("PeriodStart", SqlDbType.DateTime, 8, HumanReadableIndex = 13, IsDatabaseColumn = false,
			IsReadOnly = true, UseDateTimeEditor = true, IsDateOnly = true)]
		public DateTime PeriodStart
		{
			get
			{
				Timesheet timesheet = Timesheet;
				return (timesheet != null) ? timesheet.PeriodStart : DataAccessManager.EmptyDateTime;
			}
		}

		[DatabaseColumn("PeriodEnd", SqlDbType.DateTime, 8, HumanReadableIndex = 14, IsDatabaseColumn = false,
			IsReadOnly = true, UseDateTimeEditor = true, IsDateOnly = true)]
		public DateTime PeriodEnd
		{
			get
			{
				Timesheet timesheet = Timesheet;
				return (timesheet != null) ? timesheet.PeriodEnd : DataAccessManager.EmptyDateTime;
			}
		}

		[DatabaseColumn("PublishedTime", SqlDbType.DateTime, 8, HumanReadableIndex = 20, IsDatabaseColumn = false,
			IsReadOnly = true, UseDateTimeEditor = true)]
		public DateTime PublishedTime
		{
			get
			{
				Timesheet timesheet = Timesheet;
				return (timesheet != null) ? timesheet.PublishedTime : DataAccessManager.EmptyDateTime;
			}
		}

		[DatabaseColumn("ForemanUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 21, IsDatabaseColumn = false, IsReadOnly = true,
			FactoryName = "TalvoNix.ResourceServices.ActualResourceFactory")]
		public Guid ForemanUID
		{
			get
			{
				Timesheet timesheet = Timesheet;
				return (timesheet != null) ? timesheet.ForemanUID : DataAccessManager.EmptyGuid;
			}
		}

		[DatabaseColumn("Approved", SqlDbType.Bit, 1, IsDatabaseColumn = false, IsReadOnly = true)]
		public bool Approved
		{
			get
			{
				Timesheet timesheet = Timesheet;
				return (timesheet != null) ? timesheet.Approved : false;
			}
		}

		[DatabaseColumn("TimesheetStatusUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 23, IsDatabaseColumn = false, IsReadOnly = true,
			FactoryName = "TalvoNix.TimesheetServices.TimesheetStatusFactory")]
		public Guid TimesheetStatusUID
		{
			get
			{
				Timesheet timesheet = Timesheet;
				return (timesheet != null) ? timesheet.TimesheetStatusUID : Guid.Empty;
			}
		}

		[DatabaseColumn("TimesheetAddOn1UID", SqlDbType.UniqueIdentifier, 16,
			HumanReadableIndex = 24, IsDatabaseColumn = false, IsReadOnly = true, FactoryName = "TalvoNix.ResourceServices.TimesheetAddOnFactory")]
		public Guid TimesheetAddOn1UID
		{
			get
			{
				TimesheetDetail detail = TimesheetDetail;
				return (detail != null) ? detail.TimesheetAddOn1UID : DataAccessManager.EmptyGuid;
			}
		}

		[DatabaseColumn("TimesheetAddOn2UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 25, IsDatabaseColumn = false,
			IsReadOnly = true, FactoryName = "TalvoNix.ResourceServices.TimesheetAddOnFactory")]
		public Guid TimesheetAddOn2UID
		{
			get
			{
				TimesheetDetail detail = TimesheetDetail;
				return (detail != null) ? detail.TimesheetAddOn2UID : DataAccessManager.EmptyGuid;
			}
		}

		[DatabaseColumn("TimesheetAddOn3UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 26, IsDatabaseColumn = false,
			IsReadOnly = true, FactoryName = "TalvoNix.ResourceServices.TimesheetAddOnFactory")]
		public Guid TimesheetAddOn3UID
		{
			get
			{
				TimesheetDetail detail = TimesheetDetail;
				return (detail != null) ? detail.TimesheetAddOn3UID : DataAccessManager.EmptyGuid;
			}
		}

		[DatabaseColumn("Revised", SqlDbType.Bit, 1, HumanReadableIndex = 31f, IsDatabaseColumn = false, IsReadOnly = true)]
		public bool Revised
		{
			get
			{
				// A timesheet counts as revised when its number is lower than its latest revision;
				// for example number 3 with latest revision 4 gives true, while 4 and 4 gives
				// false.
				return (Timesheet == null)
					? false
					: Timesheet.TimesheetNumber < Timesheet.LatestRevision;
			}
		}

		#endregion

		#region Currency

		public override BusinessObject DefaultCurrencyProvider
		{
			get
			{
				// Currency handling follows the detail line, so CurrencyUID below returns the
				// detail's currency, or Guid.Empty without a detail.
				return TimesheetDetail;
			}
		}

		[DatabaseColumn("CurrencyUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.UnitConversionServices.CurrencyFactory",
			IsDatabaseColumn = false, HumanReadableIndex = 100f, IsCurrencyColumn = true)]
		public override Guid CurrencyUID
		{
			get
			{
				TimesheetDetail detail = TimesheetDetail;
				return (detail != null) ? detail.CurrencyUID : Guid.Empty;
			}
		}

		#endregion

		#region Costs

		/// <summary>
		/// Each add-on amount, taken at index 0, is scaled by fraction and added up. For example,
		/// fraction 0.25 with add-ons of 80 and 40 gives 20 + 10 = 30. Setting AddOnTotal goes
		/// through its setter, so a change marks the timesheet dirty.
		/// </summary>
		internal void SetAddOnCosts(double fraction, ICollection addOns, bool getCategories)
		{
			double addOnTotal = 0;

			if (getCategories)
			{
				// A fresh array is created on each call when categories are wanted, so category
				// costs do not build up across calls; the totals are added only into child
				// category slots.
				mAddOnCategoryCosts = CostCategoryManager.CreateCostsArray();
			}

			foreach (TimesheetAddOn addOn in addOns)
			{
				addOnTotal += addOn.GetAmount(0) * fraction;
				if (getCategories)
				{
					// Each child category receives the same fraction of that add-on's amount for
					// the category index.
					foreach (int categoryIndex in CostCategoryManager.ChildCostCategoryIndices)
						mAddOnCategoryCosts[categoryIndex] += fraction * addOn.GetAmount(categoryIndex);
				}
			}
			AddOnTotal = addOnTotal;
		}

		internal void SetAddOnCostsZero()
		{
			// Through the AddOnTotal setter this can make the row empty and mark the timesheet
			// dirty; the category array is discarded so GetCategoryCosts adds nothing for add-ons.
			AddOnTotal = 0;
			mAddOnCategoryCosts = null;
		}

		/// <summary>
		/// Prices the hours from the detail's resource, stores ResourceTotal and the three charge
		/// rates, and returns the total hours. If the actual resource or resource cannot be found,
		/// the total and all three rates are stored as zero and the flags stay false.
		/// </summary>
		internal double CalculateCosts(out bool isEmployee, out bool isMachine, bool getCategories)
		{
			double oldTotal, newTotal;
            double chargeRate1, chargeRate2, chargeRate3;
            isEmployee = false;
			isMachine = false;

            oldTotal = 0;

            chargeRate1 = 0;
            chargeRate2 = 0;
            chargeRate3 = 0;

			if (ActualResourceFactory.GetFactory().GetActualResource(mJob, TimesheetDetail.ActualResourceUID) != null)
			{
				Resource resource = ResourceFactory.GetFactory().GetResource(mJob, TimesheetDetail.ResourceUID);
				if (resource != null)
				{
					double hours1 = Hours;
					double hours2 = Hours2;
					double hours3 = Hours3;

					if (resource is LaborResource)
					{
						// Labor is priced by rate period, multiplying each hours column by the
						// index-0 unit cost of its own period. For example 8 hours at 50, 2 at 75
						// and 1 at 100 gives 400 + 150 + 100 = 650.
						oldTotal = hours1 * resource.GetUnitCost((int)TimesheetPeriodOrIndex.DetailSTRatePeriod, 0).StoredValue
							+ hours2 * resource.GetUnitCost((int)TimesheetPeriodOrIndex.DetailOTRatePeriod, 0).StoredValue
							+ hours3 * resource.GetUnitCost((int)TimesheetPeriodOrIndex.DetailDTRatePeriod, 0).StoredValue;
						isEmployee = true;
					}
					else if (resource is EquipmentResource)
					{
						if (mOEOperation < 0)
						{
							// The category index is looked up by name only on the first equipment
							// row costed, then reused from the static field.
							mOEOperation = CostCategoryManager.GetCostCategory("OE Operation").Index;
						}
						double cost = resource.GetUnitCost((int)TimesheetPeriodOrIndex.DetailSTRatePeriod, 0).StoredValue;
						double reduced = resource.GetUnitCost((int)TimesheetPeriodOrIndex.DetailSTRatePeriod, mOEOperation).StoredValue;
						// Equipment uses the single-period cost and its reduced-category part:
						// Hours is charged at the full cost, Hours2 at cost less the reduced part,
						// and Hours3 at the reduced part alone. For example, cost 100, reduced 30
						// and hours 2, 1, 1 gives 200 + 70 + 30 = 300.
						oldTotal = hours1 * cost + hours2 * (cost - reduced) + hours3 * reduced;
						isMachine = true;
					}
					else if (resource is RentedEquipmentResource)
					{
						if (mREOperation < 0)
						{
							mREOperation = CostCategoryManager.GetCostCategory("RE Operation").Index;
						}
						double cost = resource.GetUnitCost((int)TimesheetPeriodOrIndex.DetailSTRatePeriod, 0).StoredValue;
						double reduced = resource.GetUnitCost((int)TimesheetPeriodOrIndex.DetailSTRatePeriod, mREOperation).StoredValue;
						// Rented equipment follows the same formula as equipment, with its own
						// reduced category looked up once.
						oldTotal = hours1 * cost + hours2 * (cost - reduced) + hours3 * reduced;
						isMachine = true;
					}

					//  Get charge rates for resource
					chargeRate1 = resource.ChargeRate1.StoredValue;
					chargeRate2 = resource.ChargeRate2.StoredValue;
					chargeRate3 = resource.ChargeRate3.StoredValue;

					if (getCategories)
					{
						mResourceCategoryCosts = CostCategoryManager.CreateCostsArray();
						if (isEmployee)
						{
							UnitQuantity[]
								stCosts = resource.GetUnitCosts((int)TimesheetPeriodOrIndex.DetailSTRatePeriod, false),
								otCosts = resource.GetUnitCosts((int)TimesheetPeriodOrIndex.DetailOTRatePeriod, false),
								dtCosts = resource.GetUnitCosts((int)TimesheetPeriodOrIndex.DetailDTRatePeriod, false);
							// Only leaf categories, those without children, receive values, and
							// each labor category adds up its three period costs weighted by the
							// matching hours.
							foreach (CostCategory category in resource.GetCostCategoriesContributedTo())
							{
								if (!category.HasChildren)
								{
									double value = hours1 * stCosts[category.Index].StoredValue + hours2 * otCosts[category.Index].StoredValue
										+ hours3 * dtCosts[category.Index].StoredValue;
									mResourceCategoryCosts[category.Index] += value;
								}
							}
						}
						else if (isMachine)
						{
							UnitQuantity[] costs = resource.GetUnitCosts((int)TimesheetPeriodOrIndex.DetailSTRatePeriod, false);
							foreach (CostCategory category in resource.GetCostCategoriesContributedTo())
							{
								if (!category.HasChildren)
								{
									double value = hours1 * costs[category.Index].StoredValue;
									// For machines each leaf category takes Hours at its cost,
									// plus Hours2 for idle equipment categories or Hours3 for the
									// rest, mirroring the split used in the total above.
									if (category.IsIdleEquipmentCategory)
									{
										value += hours2 * costs[category.Index].StoredValue;
									}
									else
									{
										value += hours3 * costs[category.Index].StoredValue;
									}
									mResourceCategoryCosts[category.Index] += value;
								}
							}
						}
					}
				}
			}

			// Events are suppressed while the computed values are written and the caller's
			// previous setting is restored afterwards, so a caller that already suppresses events
			// keeps that state.
			bool suppressEvents = mSuppressEvents;
            mSuppressEvents = true;
            ResourceTotal = oldTotal;
            ChargeRate1 = chargeRate1;
            ChargeRate2 = chargeRate2;
            ChargeRate3 = chargeRate3;
            mSuppressEvents = suppressEvents;

			// The hour total is returned even when no resource was found and the costs were
			// zeroed.
			return Hours + Hours2 + Hours3;
		}

		#endregion

		protected override object[] DeleteEx(object caller)
		{
			// Registers this row as a dirty child of its timesheet and hands the timesheet on to
			// PostDelete through the returned array.
			TimesheetFactory.GetFactory().AddDirtyChild(Timesheet, this);
			return new object[] { Timesheet };
		}

		protected override void PostDelete(object caller, object[] args)
		{
			// Reads back the timesheet passed on by DeleteEx and skips the dirty marking when that
			// timesheet was itself deleted.
			if (args != null && args.Length > 0)
			{
				Timesheet timesheet = args[0] as Timesheet;
				if (timesheet != null && !timesheet.IsDeleted)
				{
					TimesheetFactory.GetFactory().SetTimesheetDirty(timesheet);
				}
			}
		}

		internal void UpdateTotals(bool couldBeSaved)
		{
			//  Mark the timesheet dirty through the factory
			if (Timesheet != null)
			{
				// When the row could be saved before the edit but no longer can, it is flagged for
				// recreation.
				if (couldBeSaved && !CanBeSaved)
				{
					mRecreateOnDelete = true;
				}
				// The timesheet is marked dirty on every call, whether or not the save state
				// changed; with no timesheet nothing happens and the flag is left unchanged.
				TimesheetFactory.GetFactory().SetTimesheetDirty(Timesheet);
			}
		}

		public double[] GetCategoryCosts()
		{
			// Resource and add-on category costs are summed slot by slot, and a null array adds
			// nothing. Summarize then produces the detail and summary category values from those
			// sums.
			double[] totals = CostCategoryManager.CreateCostsArray();
			double[] detailedCosts = CostCategoryManager.CreateCostsArray();
			for (int i = 0; i < totals.Length; i++)
			{
				if (mResourceCategoryCosts != null)
				{
					totals[i] += mResourceCategoryCosts[i];
				}
				if (mAddOnCategoryCosts != null)
				{
					totals[i] += mAddOnCategoryCosts[i];
				}
			}

			//  Generate costs for all categories - both detailed and summary - from the detailed cost array
			CostCategoryManager.Summarize(totals, detailedCosts);

			//  Don't need these any more since we have totals
			mResourceCategoryCosts = null;
			mAddOnCategoryCosts = null;

			return detailedCosts;
		}

		public override void UpdateSecurityFields(string userName, DateTime time)
		{
            // Security fields are written on the owning timesheet rather than on this row, and
            // nothing is written when the timesheet cannot be loaded.
            if(Timesheet != null)
            {
                Timesheet.UpdateSecurityFields(userName, time);
            }
		}
	}
}
