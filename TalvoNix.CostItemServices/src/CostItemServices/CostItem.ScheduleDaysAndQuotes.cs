/*
 * Rolls schedule values up and down a tree of cost items and exposes the column-backed properties
 * behind them. Plug days are rebuilt from active children, either summed or taking the longest.
 * Schedule dates are pushed down to unscheduled or empty children, and in manual-schedule jobs
 * they are rolled up from children as the earliest start and latest finish. While the factory
 * reports a batch operation for the job, the recalculations are not run; they are recorded with
 * the factory through CacheStateChange. The Days, Shifts, DaysPerUM and EquipHours setters turn
 * their input into hours through SetHours and record which value now drives production.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using TalvoNix.CommonStrings;
using TalvoNix.CostItemServices.Parametric;
using TalvoNix.DataAccess;
using TalvoNix.DataFoundationServices;
using TalvoNix.JobServices;
using TalvoNix.JobServices.BenchmarkServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.NetworkServices;
using TalvoNix.PayItemServices;
using TalvoNix.PayItemServices.Alternates;
using TalvoNix.ResourceServices;
using TalvoNix.UserInterface;
using ClosedXML.Excel;

namespace TalvoNix.CostItemServices
{
	public partial class CostItem : BusinessObject, ICostItem, IQuoteable, ITrackable, IComparable,
		ICollapsibleItem, IBenchmarkedObject, IBenchmarkObjectSettings, IAlternateItem, IAccountUtilizationCostItem,
		ICostItemAssemblyComponent, ICostItemAssemblyEmploymentComponent, IQuantityRollUpItem
	{
		/// <summary>
		/// Recalculates only this item's plug days; children keep their current values.
		/// </summary>
		internal void ResetPlugDays()
		{
			ResetPlugDays(false);
		}

		/// <summary>
		/// For a leaf item, or when the job does not auto-calculate rolled-up plug days, PlugDays
		/// simply copies Days. Otherwise it changes only when IsPlugDaysAutoCalculated is true. In
		/// that case it becomes the sum, or in "longest" mode the maximum, of each non-suspended
		/// child's value. With child values 2, 5 and 3, the sum is 10 and the longest is 5. When
		/// recalculateChildren is set, auto-calculated children are refreshed first, so their new
		/// values are the ones used.
		/// </summary>
		internal void ResetPlugDays(bool recalculateChildren)
		{
			if (IsLeaf
				|| !mJob.IsScheduleRollUpPlugDaysAutoCalculate)
			{
				PlugDays = Days;
				return;
			}

			if (IsPlugDaysAutoCalculated)
			{
				// During a batch operation the recalculation is not done here; the state change is
				// cached with the factory, carrying the recalculateChildren choice, and the method
				// returns.
				if (mFactory.IsBatchOperationInProgress(mJob))
				{
					((CostItemFactory) mFactory).CacheStateChange(this,
						recalculateChildren
							? CostItemFactory.StateChange.PlugDaysRecalcChildren
							: CostItemFactory.StateChange.PlugDays);
					return;
				}

				// isFirst makes the first active child's value replace the starting 0 in "longest"
				// mode, even if that value is negative.
				bool isFirst = true;
				bool isLongest = mJob.IsScheduleRollUpPlugDaysLongest;
				double totalDays = 0;
				foreach (CostItem child in Children)
				{
					if (!child.IsSuspended)
					{
						if (recalculateChildren
							&& child.IsPlugDaysAutoCalculated)
						{
							// The parameterless overload is used, so only direct children are
							// refreshed, not grandchildren.
							child.ResetPlugDays();
						}

						// use plug days when set, otherwise duration times man-hour factor
						double childValue = (child.SchedulePlugDays)
							? child.PlugDays
							: child.Days*child.ManHourFactorComposite;

						// A child without scheduled plug days adds Days times
						// ManHourFactorComposite; for example, 4 days with a factor of 1.5
						// contributes 6.
						if (!isLongest)
						{
							totalDays += childValue;
						}
						else
						{
							if (isFirst
								|| childValue > totalDays)
							{
								totalDays = childValue;
							}
						}

						isFirst = false;
					}
				}

				// When every child is suspended or there are no children, this sets PlugDays to 0.
				PlugDays = totalDays;
			}
		}

		/// <summary>
		/// Clears every schedule date column the factory lists, inside one BeginEdit/EndEdit pair.
		/// Passing false means the parent is not flagged for a manual rollup. SetScheduleDate still
		/// pushes the empty date down to children.
		/// </summary>
		internal void ResetScheduleDates()
		{
			BeginEdit();

			foreach (string sdColumnName in ((CostItemFactory) mFactory).ScheduleDateColumnNames)
			{
				SetScheduleDate(sdColumnName, DataAccessManager.EmptyDateTime, false);
			}

			EndEdit();
		}

		/// <summary>
		/// Only has an effect in manual-schedule jobs. It marks this item's rolled-up dates as
		/// stale and then either recomputes them at once or, during a batch, caches a ScheduleDates
		/// state change. With updateParent set, the flag then travels up through scheduled
		/// ancestors.
		/// </summary>
		internal void SetManualScheduleDatesDirty(bool updateParent)
		{
			if (mJob.IsManualSchedule)
			{
				// An item that is already dirty while a batch is running has a cached change
				// already, so it is not recorded twice.
				if (!mIsManualScheduleCostsDirty
					|| !mFactory.IsBatchOperationInProgress(mJob))
				{
					mIsManualScheduleCostsDirty = true;

					if (mFactory.IsBatchOperationInProgress(mJob))
					{
						((CostItemFactory) mFactory).CacheStateChange(this,
							CostItemFactory.StateChange.ScheduleDates);
					}
					else
					{
						// Outside a batch, AdjustManualScheduleDates recomputes the dates and
						// clears the flag again right away.
						AdjustManualScheduleDates();
					}

					// Recursion stops at the first ancestor that is not scheduled.
					if (updateParent
						&& Parent != null
						&& ((CostItem) Parent).IsScheduled)
					{
						((CostItem) Parent).SetManualScheduleDatesDirty(true);
					}
				}
				else if (updateParent
					&& Parent != null
					&& ((CostItem) Parent).IsScheduled
					&& !((CostItem) Parent).mIsManualScheduleCostsDirty)
				{
					((CostItem) Parent).SetManualScheduleDatesDirty(true);
				}
			}
		}

		/// <summary>
		/// Clears the dirty flag first, so a later SetManualScheduleDatesDirty can flag the item
		/// again. For each of the four start/finish pairs it takes the earliest non-empty child
		/// start and the latest non-empty child finish. Children whose date is empty are ignored.
		/// </summary>
		protected virtual void AdjustManualScheduleDates()
		{
			mIsManualScheduleCostsDirty = false;

			if (mJob.IsManualSchedule
				&& IsScheduled)
			{
				// start-finish are calculated in the following manner:
				var sDates = new []
				{
					new {start = "Start", finish = "Finish"},
					new {start = "EarlyStart", finish = "EarlyFinish"},
					new {start = "LateStart", finish = "LateFinish"},
					new {start = "ActualStart", finish = "ActualFinish"}
				};

				foreach (var ctlDate in sDates)
				{
					// this cost item gets the min of their children's starts ...
					IEnumerable<DateTime> minStart = from costItem in Children.OfType<CostItem>()
						let dt = costItem.GetColumnDateTime(ctlDate.start)
						where  !dt.Equals(DataAccessManager.EmptyDateTime)
						select dt;

					// With no dated children an ordinary item keeps its current start; only the
					// job item is cleared.
					if (minStart.Any())
					{
						DateTime old = GetColumnDateTime(ctlDate.start);
						DateTime start = minStart.Min();
						// For an ordinary item the start can only move earlier, or be filled when
						// empty. Take children starting on days 10 and 12: an own start of day 11
						// becomes day 10, while an own start of day 8 stays. The job item always
						// takes the children's minimum.
						if (old.Equals(DataAccessManager.EmptyDateTime) || old > start || IsJobItem)
						{
							SetColumnValueDirect(ctlDate.start, start);
						}
					}
					else if (IsJobItem)
					{
						// The job item's date reflects only its children, so with no dated
						// children it is emptied.
						SetColumnValueDirect(ctlDate.start, DataAccessManager.EmptyDateTime);
					}

					// ... and the max of their children's finishes
					IEnumerable<DateTime> maxFinish = from costItem in Children.OfType<CostItem>()
						let dt = costItem.GetColumnDateTime(ctlDate.finish)
						where !dt.Equals(DataAccessManager.EmptyDateTime)
						select dt;

					if (maxFinish.Any())
					{
						DateTime old = GetColumnDateTime(ctlDate.finish);
						DateTime finish = maxFinish.Max();
						// Mirrors the start rule: an ordinary item's finish only moves later,
						// while the job item always takes the children's maximum.
						if (old.Equals(DataAccessManager.EmptyDateTime) || old < finish || IsJobItem)
						{
							SetColumnValueDirect(ctlDate.finish, finish);
						}
					}
					else if (IsJobItem)
					{
						SetColumnValueDirect(ctlDate.finish, DataAccessManager.EmptyDateTime);
					}
				}

				// Employment quantities depend on the period span between the new dates, so they
				// are refreshed after all four pairs are set.
				UpdateEmploymentPeriodDerivedValues();
			}
		}

		/// <summary>
		/// Returns true only when the stored column value actually changed. A suspended item always
		/// stores the empty date. An unscheduled item whose rolled-up ancestor is scheduled stores
		/// that ancestor's date for the column instead of the date it was given.
		/// </summary>
		private bool SetScheduleDate(string columnName, DateTime date, bool adjustParentOnManual)
		{
			if (IsSuspended)
			{
				date = DataAccessManager.EmptyDateTime;
			}
			else if (!IsScheduled)
			{
				CostItem ancestor = GetParentScheduleRolledUpTo();
				if (ancestor != null
					&& ancestor.IsScheduled)
				{
					date = ancestor.GetColumnDateTime(columnName);
				}
			}

			// All propagation is skipped when the value is unchanged, which also ends the
			// recursion down the tree.
			if (SetColumnValueDirect(columnName, date))
			{
				// Items without a parent do not push dates to their children here.
				if (Parent != null)
				{
					if (mJob.IsManualSchedule)
					{
						// In manual mode, only children whose own date in this column is empty
						// inherit the new date.
						foreach (CostItem child in Children)
						{
							if (child.GetColumnDateTime(columnName).Equals(DataAccessManager.EmptyDateTime))
							{
								// Child calls pass false so that each child does not flag this
								// item again as its parent.
								child.SetScheduleDate(columnName, date, false);
							}
						}

						// Property setters pass true, so a user edit marks the parent's rolled-up
						// manual dates as stale.
						if (adjustParentOnManual)
						{
							((CostItem) Parent).SetManualScheduleDatesDirty(true);
						}

						UpdateEmploymentPeriodDerivedValues();
					}
					else
					{
						// In automatic mode, every unscheduled child takes the new date; scheduled
						// children keep their own.
						foreach (CostItem child in Children)
						{
							if (!child.IsScheduled)
							{
								child.SetScheduleDate(columnName, date, false);
							}
						}
					}
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Recomputes each employment's quantities from the current scheduled period count, then
		/// refreshes the mismatch flags. Returns true only when a period-count mismatch has just
		/// appeared, that is, when the flag went from false to true on this call.
		/// </summary>
		public bool UpdateEmploymentPeriodDerivedValues()
		{
			bool oldHasPeriodCountMismatch = HasPeriodCountMismatch;
			int numPeriods = GetScheduledNumberOfPeriods();
			foreach (Employment employment in Employments)
			{
				employment.UpdateQuantitiesFromPeriods(numPeriods);
			}
			UpdateHasPeriodCountMismatch();
			return !oldHasPeriodCountMismatch && HasPeriodCountMismatch;
		}

		/// <summary>
		/// Counts periods inclusively between the cash-flow start and end dates. Both dates falling
		/// in the same period gives 1. If either date is empty the result is 0.
		/// </summary>
		public int GetScheduledNumberOfPeriods()
		{
			DateTime start;
			DateTime end;
			PeriodQuantityUtil.GetDatesForCashFlow(this, out start, out end);

			if (start != DataAccessManager.EmptyDateTime
				&& end != DataAccessManager.EmptyDateTime)
			{
				return PeriodQuantityUtil.GetPeriodNumber(mJob, start, end) + 1;
			}

			return 0;
		}

		/// <summary>
		/// Only employments using resource periods count; HasResourcePeriods is true when at least
		/// one exists, and the mismatch flag is true when any of them reports one.
		/// </summary>
		internal void UpdateHasPeriodCountMismatch()
		{
			List<Employment> employments = Employments.Cast<Employment>().Where(e => e.IsUsingResourcePeriods).ToList();
			HasResourcePeriods = employments.Count > 0;
			HasPeriodCountMismatch = employments.Any(e => e.HasPeriodCountMismatch);
		}

		#region Employment Derived Columns

		/// <summary>
		/// Stored as a column value but not a database column; UpdateHasPeriodCountMismatch keeps
		/// it current.
		/// </summary>
		[DatabaseColumn("HasPeriodCountMismatch", SqlDbType.Bit, 1, IsReadOnly = true, HumanReadableIndex = 999,
			IsDisplayedInLookUpEdit = false, IsDatabaseColumn = false)]
		public bool HasPeriodCountMismatch
		{
			get { return GetColumnBool("HasPeriodCountMismatch"); }
				
			set { SetColumnValueDirect("HasPeriodCountMismatch", value); }
		}

		[DatabaseColumn("HasResourcePeriods", SqlDbType.Bit, 1, HumanReadableIndex = 999.1f, IsDisplayedInLookUpEdit = false, IsDatabaseColumn = false)]
		public bool HasResourcePeriods
		{
			get { return GetColumnBool("HasResourcePeriods"); }

			set { SetColumnValueDirect("HasResourcePeriods", value); }
		}

		#endregion

		#region ScheduleDate Columns

		/// <summary>
		/// In manual-schedule jobs, a Start that actually changed is also copied to EarlyStart.
		/// That copy goes through SetScheduleDate too, so it also propagates and flags the parent.
		/// </summary>
		[DatabaseColumn("Start", SqlDbType.DateTime, 8, HumanReadableIndex = 45,
			IsDisplayedInLookUpEdit = false, UseDateTimeEditor = true, IsDateOnly = true, IsCloneable = false)]
		public DateTime Start
		{
			get
			{
				return GetColumnDateTime("Start");
			}
			set
			{
				if (SetScheduleDate("Start", value, true)
					&& mJob.IsManualSchedule)
				{
					EarlyStart = Start;
				}
			}
		}

		/// <summary>
		/// Like Start: in manual-schedule jobs a Finish that actually changed is also copied to
		/// EarlyFinish.
		/// </summary>
		[DatabaseColumn("Finish", SqlDbType.DateTime, 8, HumanReadableIndex = 46,
			IsDisplayedInLookUpEdit = false, UseDateTimeEditor = true, IsDateOnly = true, IsCloneable = false)]
		public DateTime Finish
		{
			get
			{
				return GetColumnDateTime("Finish");
			}
			set
			{
				if (SetScheduleDate("Finish", value, true)
					&& mJob.IsManualSchedule)
				{
					EarlyFinish = Finish;
				}
			}
		}

		/// <summary>
		/// Each remaining date setter passes true, so a change in a manual-schedule job marks the
		/// parent's rolled-up dates as stale.
		/// </summary>
		[DatabaseColumn("EarlyStart", SqlDbType.DateTime, 8, HumanReadableIndex = 47,
			IsDisplayedInLookUpEdit = false, UseDateTimeEditor = true, IsDateOnly = true, IsCloneable = false)]
		public DateTime EarlyStart
		{
			get
			{
				return GetColumnDateTime("EarlyStart");
			}
			set
			{
				SetScheduleDate("EarlyStart", value, true);
			}
		}

		[DatabaseColumn("EarlyFinish", SqlDbType.DateTime, 8, HumanReadableIndex = 48,
			IsDisplayedInLookUpEdit = false, UseDateTimeEditor = true, IsDateOnly = true, IsCloneable = false)]
		public DateTime EarlyFinish
		{
			get
			{
				return GetColumnDateTime("EarlyFinish");
			}
			set
			{
				SetScheduleDate("EarlyFinish", value, true);
			}
		}

		[DatabaseColumn("LateStart", SqlDbType.DateTime, 8, HumanReadableIndex = 49,
			IsDisplayedInLookUpEdit = false, UseDateTimeEditor = true, IsDateOnly = true, IsCloneable = false)]
		public DateTime LateStart
		{
			get
			{
				return GetColumnDateTime("LateStart");
			}
			set
			{
				SetScheduleDate("LateStart", value, true);
			}
		}

		[DatabaseColumn("LateFinish", SqlDbType.DateTime, 8, HumanReadableIndex = 50,
			IsDisplayedInLookUpEdit = false, UseDateTimeEditor = true, IsDateOnly = true, IsCloneable = false)]
		public DateTime LateFinish
		{
			get
			{
				return GetColumnDateTime("LateFinish");
			}
			set
			{
				SetScheduleDate("LateFinish", value, true);
			}
		}

		[DatabaseColumn("ActualStart", SqlDbType.DateTime, 8, HumanReadableIndex = 51,
			IsDisplayedInLookUpEdit = false, UseDateTimeEditor = true, IsDateOnly = true, IsCloneable = false)]
		public DateTime ActualStart
		{
			get
			{
				return GetColumnDateTime("ActualStart");
			}
			set
			{
				SetScheduleDate("ActualStart", value, true);
			}
		}

		[DatabaseColumn("ActualFinish", SqlDbType.DateTime, 8, HumanReadableIndex = 52,
			IsDisplayedInLookUpEdit = false, UseDateTimeEditor = true, IsDateOnly = true, IsCloneable = false)]
		public DateTime ActualFinish
		{
			get
			{
				return GetColumnDateTime("ActualFinish");
			}
			set
			{
				SetScheduleDate("ActualFinish", value, true);
			}
		}

		/// <summary>
		/// Turning this on recalculates PlugDays when they are still 0 or auto-calculated; manually
		/// entered plug days are kept. In either direction the parent's rollup and the
		/// negative-duration warning are checked, because the parent uses either PlugDays or Days
		/// times the factor depending on this flag.
		/// </summary>
		[DatabaseColumn("SchedulePlugDays", SqlDbType.Bit, 1, HumanReadableIndex = 44.2f,
			IsDisplayedInLookUpEdit = false)]
		public bool SchedulePlugDays
		{
			get
			{
				return GetColumnBool("SchedulePlugDays");
			}
			set
			{
				if (SetColumnValueDirect("SchedulePlugDays", value))
				{
					if (SchedulePlugDays)
					{
						if (PlugDays == 0
							|| IsPlugDaysAutoCalculated)
						{
							ResetPlugDays();
						}
					}

					ResetPlugDaysOnParentIfNeeded();

					ShowNegativeDurationScheduleWarningIfNeeded();
				}
			}
		}

		/// <summary>
		/// A change reaches the parent only while SchedulePlugDays is set, because otherwise the
		/// parent's rollup reads Days times the factor instead of this value.
		/// </summary>
		[DatabaseColumn("PlugDays", SqlDbType.Float, 8, HumanReadableIndex = 44.1f,
			IsDisplayedInLookUpEdit = false, DecimalPrecision = DecimalPrecision.Duration)]
		public double PlugDays
		{
			get
			{
				return GetColumnDouble("PlugDays");
			}
			set
			{
				if (SetColumnValueDirect("PlugDays", value))
				{
					// only rollup to parent if set by user
					if (SchedulePlugDays)
					{
						ResetPlugDaysOnParentIfNeeded();
					}

					ShowNegativeDurationScheduleWarningIfNeeded();
				}
			}
		}

		#endregion

		#region Cost Item Columns

		#region Init.

		#region Days

		/// <summary>
		/// SetHourlyColumnValueDirect returns the value to use, which is then converted to hours.
		/// Hours are days times shifts per day times hours per shift; for example, 5 days with 2
		/// shifts of 8 hours gives 80. Setting Days makes Days the production driver.
		/// </summary>
		[DatabaseColumn("Days", SqlDbType.Float, 8, HumanReadableIndex = 8, IsDisplayedInLookUpEdit = false,
			DecimalPrecision = DecimalPrecision.Duration, SummaryFormat = "{0:n}",
			IsCustomSummary = true, EnablingProperty = "CanHaveHours")]
		public double Days
		{
			get
			{
				return GetColumnDouble("Days");
			}
			set
			{
				bool isHoursDirty;
				double value2 = SetHourlyColumnValueDirect("Days", value, out isHoursDirty);

				SetHours(value2*ShiftsPerDay*HoursPerShift, isHoursDirty);

				ProductionDriver = (int)ProductionDrivers.Days;
			}
		}

		/// <summary>
		/// DaysQuantity and DaysSummary are read-only in the grid; their setters only store the
		/// value given, with no other effect.
		/// </summary>
		[DatabaseColumn("DaysQuantity", SqlDbType.Float, 8, HumanReadableIndex = 8.01f, IsDisplayedInLookUpEdit = false,
			DecimalPrecision = DecimalPrecision.Duration, SummaryFormat = "{0:n}",
			IsCustomSummary = true, IsReadOnly = true)]
		public double DaysQuantity
		{
			get
			{
				return GetColumnDouble("DaysQuantity");
			}
			set
			{
				SetColumnValueDirect("DaysQuantity", value);
			}
		}

		[DatabaseColumn("DaysSummary", SqlDbType.Float, 8, HumanReadableIndex = 8.02f, IsDisplayedInLookUpEdit = false,
			DecimalPrecision = DecimalPrecision.Duration, SummaryFormat = "{0:n}",
			IsCustomSummary = true, IsReadOnly = true)]
		public double DaysSummary
		{
			get
			{
				return GetColumnDouble("DaysSummary");
			}
			set
			{
				SetColumnValueDirect("DaysSummary", value);
			}
		}

		[DatabaseColumn("DaysFactored", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Duration,
			IsReadOnly = true, IsDisplayedInLookUpEdit = false)]
		public double DaysFactored
		{
			get
			{
				return GetColumnDouble("DaysFactored");
			}
			set
			{
				// GetGoodValue is applied before storing, and the same applies to the other
				// Factored columns.
				SetColumnValueDirect("DaysFactored", GetGoodValue(value));
			}
		}

		#endregion

		#region Shifts

		/// <summary>
		/// Hours are shifts times hours per shift; for example, 10 shifts of 8 hours gives 80.
		/// Setting Shifts makes Shifts the production driver.
		/// </summary>
		[DatabaseColumn("Shifts", SqlDbType.Float, 8, HumanReadableIndex = 9, IsDisplayedInLookUpEdit = false,
			DecimalPrecision = DecimalPrecision.Duration, SummaryFormat = "{0:n}",
			IsCustomSummary = true, EnablingProperty = "CanHaveHours")]
		public double Shifts
		{
			get
			{
				return GetColumnDouble("Shifts");
			}
			set
			{
				bool isHoursDirty;
				double value2 = SetHourlyColumnValueDirect("Shifts", value, out isHoursDirty);

				SetHours(value2*HoursPerShift, isHoursDirty);

				ProductionDriver = (int)ProductionDrivers.Shifts;
			}
		}

		[DatabaseColumn("ShiftsQuantity", SqlDbType.Float, 8, HumanReadableIndex = 9.01f, IsDisplayedInLookUpEdit = false,
			DecimalPrecision = DecimalPrecision.Duration, SummaryFormat = "{0:n}",
			IsCustomSummary = true, IsReadOnly = true)]
		public double ShiftsQuantity
		{
			get
			{
				return GetColumnDouble("ShiftsQuantity");
			}
			set
			{
				SetColumnValueDirect("ShiftsQuantity", value);
			}
		}

		[DatabaseColumn("ShiftsSummary", SqlDbType.Float, 8, HumanReadableIndex = 9.02f, IsDisplayedInLookUpEdit = false,
			DecimalPrecision = DecimalPrecision.Duration, SummaryFormat = "{0:n}",
			IsCustomSummary = true, IsReadOnly = true)]
		public double ShiftsSummary
		{
			get
			{
				return GetColumnDouble("ShiftsSummary");
			}
			set
			{
				SetColumnValueDirect("ShiftsSummary", value);
			}
		}

		[DatabaseColumn("ShiftsFactored", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Duration,
			IsReadOnly = true, IsDisplayedInLookUpEdit = false)]
		public double ShiftsFactored
		{
			get
			{
				return GetColumnDouble("ShiftsFactored");
			}
			set
			{
				SetColumnValueDirect("ShiftsFactored", GetGoodValue(value));
			}
		}

		#endregion

		#endregion

		#region Quote Columns

		[DatabaseColumn("OriginalCurrencyUID", SqlDbType.UniqueIdentifier, 16)]
		public Guid OriginalCurrencyUID
		{
			get
			{
				return GetColumnGuid("OriginalCurrencyUID");
			}
			set
			{
				SetColumnValueDirect("OriginalCurrencyUID", value);
			}
		}

		/// <summary>
		/// Computed rather than stored. Without an AwardeeUID, or when no quote with that UID is
		/// found, the result is null. When the quote has a contact that can be loaded, that
		/// contact's descriptor is used. Otherwise the seller and name fields on the quote itself
		/// are used.
		/// </summary>
		[DatabaseColumn("Awardee", SqlDbType.NVarChar, 250, IsDatabaseColumn = false, IsDisplayedInLookUpEdit = false,
			HumanReadableIndex = 23.001f, IsReadOnly = true)]
		public string Awardee
		{
			get
			{
				if (AwardeeUID == Guid.Empty)
				{
					return null;
				}

				BusinessObject quote = BusinessObjectManager.Instance.GetFactory("Quotes").GetBusinessObject(mJob, AwardeeUID);
				if (quote == null)
				{
					return null;
				}

				Guid contactUID = quote.GetColumnGuid("ContactUID");
				if (contactUID == Guid.Empty)
				{
					return GetQuoteContactDescriptor(quote);
				}

				Contact contact = ContactFactory.GetFactory().GetContact(mJob, contactUID);
				if (contact == null)
				{
					return GetQuoteContactDescriptor(quote);
				}

				return contact.ContactDescriptor;
			}
		}

		/// <summary>
		/// Returns the missing-awardee text only when seller, first name and last name are all
		/// null; otherwise the descriptor is built from whichever of them are present.
		/// </summary>
		private static string GetQuoteContactDescriptor(BusinessObject quote)
		{
			Type quoteType = BusinessObjectManager.Instance.GetFactory("Quotes").BusinessObjectType;
			string seller = quote.GetColumnString("Seller");
			string firstName = quote.GetColumnString("FirstName");
			string lastName = quote.GetColumnString("LastName");
			if (seller == null
				&& firstName == null
				&& lastName == null)
			{
				return UIContent.MissingCostItemAwardee;
			}

			return Contact.GetContactDescriptor(seller, firstName, lastName, true);
		}

		/// <summary>
		/// The quoted columns are marked as not cloneable, so a cloned item does not carry this
		/// item's quote figures.
		/// </summary>
		[DatabaseColumn("QuotedPrice", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.UnitCost,
			FieldFormat = FieldFormat.Currency, IsCloneable = false)]
		[ViewDependentColumn("QuotedPrice", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
		public UnitQuantity QuotedPrice
		{
			get
			{
				return GetColumnUnitQuantity("QuotedPrice");
			}
			set
			{
				SetColumnValueDirect("QuotedPrice", value);
			}
		}

		[DatabaseColumn("QuotedBond", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.UnitCost,
			FieldFormat = FieldFormat.Currency, IsCloneable = false)]
		[ViewDependentColumn("QuotedBond", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
		public UnitQuantity QuotedBond
		{
			get
			{
				return GetColumnUnitQuantity("QuotedBond");
			}
			set
			{
				SetColumnValueDirect("QuotedBond", value);
			}
		}

		[DatabaseColumn("QuotedTaxes", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.UnitCost,
			FieldFormat = FieldFormat.Currency, IsCloneable = false)]
		[ViewDependentColumn("QuotedTaxes", ViewDependency.Unit | ViewDependency.Currency, IsUnitValue = true)]
		public UnitQuantity QuotedTaxes
		{
			get
			{
				return GetColumnUnitQuantity("QuotedTaxes");
			}
			set
			{
				SetColumnValueDirect("QuotedTaxes", value);
			}
		}

		[DatabaseColumn("QuotedConditions", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.UnitCost,
			FieldFormat = FieldFormat.Currency, IsCloneable = false)]
		[ViewDependentColumn("QuotedConditions", ViewDependency.Unit | ViewDependency.Currency, IsUnitValue = true)]
		public UnitQuantity QuotedConditions
		{
			get
			{
				return GetColumnUnitQuantity("QuotedConditions");
			}
			set
			{
				SetColumnValueDirect("QuotedConditions", value);
			}
		}

		[DatabaseColumn("QuotedTotal", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.UnitCost,
			FieldFormat = FieldFormat.Currency, IsCloneable = false)]
		[ViewDependentColumn("QuotedTotal", ViewDependency.Unit | ViewDependency.Currency, IsUnitValue = true)]
		public UnitQuantity QuotedTotal
		{
			get
			{
				return GetColumnUnitQuantity("QuotedTotal");
			}
			set
			{
				SetColumnValueDirect("QuotedTotal", value);
			}
		}

		[DatabaseColumn("QuotedCompanyName", SqlDbType.NVarChar, 200, IsCloneable = false)]
		public string QuotedCompanyName
		{
			get
			{
				return GetColumnString("QuotedCompanyName");
			}
			set
			{
				SetColumnValueDirect("QuotedCompanyName", value);
			}
		}

		[DatabaseColumn("QuotedContactName", SqlDbType.NVarChar, 80, IsCloneable = false)]
		public string QuotedContactName
		{
			get
			{
				return GetColumnString("QuotedContactName");
			}
			set
			{
				SetColumnValueDirect("QuotedContactName", value);
			}
		}

		[DatabaseColumn("QuotedBusinessPhoneNumber", SqlDbType.NVarChar, 25, IsCloneable = false)]
		public string QuotedBusinessPhoneNumber
		{
			get
			{
				return GetColumnString("QuotedBusinessPhoneNumber");
			}
			set
			{
				SetColumnValueDirect("QuotedBusinessPhoneNumber", value);
			}
		}

		#endregion

		#region Equipment

		#region DaysPerUM

		/// <summary>
		/// Reads and writes pass through GetGoodValue. A changed value sets Days to DaysPerUM times
		/// TakeOffQuantity; for example, 0.5 times 20 gives 10 days. The Days setter makes Days the
		/// production driver, and the last line then makes DaysPerUM the driver instead, so this
		/// order of steps matters.
		/// </summary>
		[DatabaseColumn("DaysPerUM", SqlDbType.Float, 8, HumanReadableIndex = 17, IsDisplayedInLookUpEdit = false,
			DecimalPrecision = DecimalPrecision.Duration, EnablingProperty = "CanHaveHours")]
		[ViewDependentColumn("DaysPerUM", ViewDependency.UnitOfMeasure, IsUnitValue = true)]
		public UnitQuantity DaysPerUM
		{
			get
			{
				return GetGoodValue(GetColumnUnitQuantity("DaysPerUM"));
			}
			set
			{
				UnitQuantity value2 = GetGoodValue(value);
				if (SetColumnValueDirect("DaysPerUM", value2))
				{
					Days = value2*TakeOffQuantity;
				}

				ProductionDriver = (int)ProductionDrivers.DaysPerUM;
			}
		}

		[DatabaseColumn("DaysPerUMQuantity", SqlDbType.Float, 8)]
		[ViewDependentColumn("DaysPerUMQuantity", ViewDependency.UnitOfMeasure, IsUnitValue = true)]
		public UnitQuantity DaysPerUMQuantity
		{
			get
			{
				return GetGoodValue(GetColumnUnitQuantity("DaysPerUMQuantity"));
			}
			set
			{
				SetColumnValueDirect("DaysPerUMQuantity", GetGoodValue(value));
			}
		}

		[DatabaseColumn("DaysPerUMSummary", SqlDbType.Float, 8)]
		[ViewDependentColumn("DaysPerUMSummary", ViewDependency.UnitOfMeasure, IsUnitValue = true)]
		public UnitQuantity DaysPerUMSummary
		{
			get
			{
				return GetGoodValue(GetColumnUnitQuantity("DaysPerUMSummary"));
			}
			set
			{
				SetColumnValueDirect("DaysPerUMSummary", GetGoodValue(value));
			}
		}

		[DatabaseColumn("DaysPerUMFactored", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Duration,
			IsReadOnly = true, IsDisplayedInLookUpEdit = false)]
		[ViewDependentColumn("DaysPerUMFactored", ViewDependency.UnitOfMeasure, IsUnitValue = true)]
		public UnitQuantity DaysPerUMFactored
		{
			get
			{
				return GetColumnUnitQuantity("DaysPerUMFactored");
			}
			set
			{
				SetColumnValueDirect("DaysPerUMFactored", GetGoodValue(value));
			}
		}

		#endregion

		/// <summary>
		/// Includes only employments that contribute to the equipment count and are not dependent
		/// employments.
		/// </summary>
		public Count EquipmentCount
		{
			get
			{
				return
					GetCount(
						delegate(Employment re)
						{
							return re.IsEquipmentCountContributor
								&& !re.IsDependentEmployment;
						});
			}
		}

		#region EquipHours and EquipCount

		/// <summary>
		/// Hours per unit of equipment are equipment hours divided by the equipment count; for
		/// example, 40 hours across a count of 2 gives 20. With a count of 0 nothing is divided; a
		/// production update is requested instead. In either case EquipHours becomes the production
		/// driver.
		/// </summary>
		[DatabaseColumn("EquipHours", SqlDbType.Float, 8, HumanReadableIndex = 11, IsDisplayedInLookUpEdit = false,
			DecimalPrecision = DecimalPrecision.Duration, SummaryFormat = "{0:n}", IsCustomSummary = true,
			EnablingProperty = "CanHaveHours")]
		public double EquipHours
		{
			get
			{
				return GetColumnDouble("EquipHours");
			}
			set
			{
				bool isHoursDirty;
				double value2 = SetHourlyColumnValueDirect("EquipHours", value, out isHoursDirty);
				double count = EquipmentCount.Duration;
				if (count != 0)
				{
					SetHours(value2/count, isHoursDirty);
				}
				else
				{
					RequestUpdateProduction(true);
				}

				ProductionDriver = (int)ProductionDrivers.EquipHours;
			}
		}

		/// <summary>
		/// Not a database column; the value comes from the same employment filter as
		/// EquipmentCount, with mEquipCountQuantity passed by reference to GetCountQuantity.
		/// </summary>
		[DatabaseColumn("EquipCountQuantity", SqlDbType.Float, 8, HumanReadableIndex = 10.9f, IsDatabaseColumn = false,
			IsDisplayedInLookUpEdit = false, DecimalPrecision = DecimalPrecision.Duration, SummaryFormat = "{0:n}",
			IsCustomSummary = true, IsReadOnly = true)]
		public double EquipCountQuantity
		{
			get
			{
				return GetCountQuantity(delegate(Employment re)
					{
						return re.IsEquipmentCountContributor
							&& !re.IsDependentEmployment;
					}, ref mEquipCountQuantity);
			}
		}

		[DatabaseColumn("EquipHoursQuantity", SqlDbType.Float, 8, HumanReadableIndex = 11.01f,
			DecimalPrecision = DecimalPrecision.Duration, SummaryFormat = "{0:n}",
			IsCustomSummary = true, IsReadOnly = true, IsDisplayedInLookUpEdit = false)]
		public double EquipHoursQuantity
		{
			get
			{
				return GetColumnDouble("EquipHoursQuantity");
			}
			set
			{
				SetColumnValueDirect("EquipHoursQuantity", value);
			}
		}

		[DatabaseColumn("EquipHoursSummary", SqlDbType.Float, 8, HumanReadableIndex = 11.02f,
			DecimalPrecision = DecimalPrecision.Duration, SummaryFormat = "{0:n}",
			IsCustomSummary = true, IsReadOnly = true, IsDisplayedInLookUpEdit = false)]
		public double EquipHoursSummary
		{
			get
			{
				return GetColumnDouble("EquipHoursSummary");
			}
			set
			{
				SetColumnValueDirect("EquipHoursSummary", value);
			}
		}

		#endregion

		#endregion

		#endregion
	}
}
