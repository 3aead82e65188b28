/*
 * Holds one timesheet row for a job: its number, where the integer part is the reference and two
 * decimals are the revision; its period dates and the week derived from them; its status, tag
 * links and cost and hour totals. UpdateCosts walks the cost item progresses, details, employee
 * times, add-ons and expenses fetched from their factories, writes per-row and timesheet totals,
 * and rebuilds two job code strings cached in fields. Shared state lives in TimesheetFactory:
 * dirty-child tracking, next numbers, latest revision, column indexes and the first day of the
 * week. Children must be loaded before UpdateCosts does anything, so Publish and CloneTo load them
 * first. PublicationInfo captures the publication fields so they can later be written back through
 * Update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.ResourceServices;
using TalvoNix.TimesheetServices.GUI;
using TalvoNix.UnitConversionServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;
using TalvoNix.PayItemServices;

namespace TalvoNix.TimesheetServices
{
	/// <summary>
	/// Each timesheet number combines a reference number in its integer part with a two-digit
	/// revision in its fractional part. For example, 100.05 is revision 5 of reference 100, and
	/// 100.00 is the original.
	/// </summary>
	public class Timesheet : TSObject
	{
		#region Static Constants

		/// <summary>
		/// The separator used when combining and parsing the <see cref="ReferenceJobCode"/> list.
		/// </summary>
		public const string ReferenceJobCodeSeparator = ", ";

		/// <summary>
		/// The separator used when combining and parsing the <see cref="FilterableJobCodes"/> list.
		/// </summary>
		public const string FilterableJobCodeSeparator = "_";

		/// <summary>
		/// The total number of revisions allowed is <c>MaxRevisionsAllowed</c> minus one, leaving room for the original
		/// timesheet which has a revision number 00.
		/// (e.g. Timesheet 100.99 is the 99th and final revision of the original timesheet 100.)
		/// </summary>
		public const int MaxRevisionsAllowed = 99;

		#endregion

		#region Instance Fields

		/// <summary>
		/// Set true only at the end of Init and reset by Clear. The Week, PeriodStart and PeriodEnd
		/// setters notify details only once it is true, so values assigned during loading and Init
		/// raise no detail updates.
		/// </summary>
		private bool mIsInitialized = false;
		/// <summary>
		/// Backing field for AreChildrenLoaded, changed through its internal setter and reset by
		/// Clear. UpdateCosts returns early while it is false.
		/// </summary>
		private bool mAreChildrenLoaded = false;

		/// <summary>
		/// Display cache for ReferenceJobCode, returned by GetDisplayColumnValueEx in place of the
		/// column. It is filled from the column by Init and by the column setter, and replaced by
		/// UpdateCosts when the recomputed list differs.
		/// </summary>
		private string mReferenceJobCode;
		/// <summary>
		/// Display cache for FilterableJobCodes, kept in the same way as mReferenceJobCode.
		/// </summary>
		private string mFilterableJobCodes;

		/// <summary>
		/// Cached status object. The Status getter reloads it whenever its UID no longer matches
		/// TimesheetStatusUID.
		/// </summary>
		private TimesheetStatus mStatus;

		// list of pairs<TimesheetCostItemSource, TimesheetCostItemProgress>
		private Hashtable mCostItemProgressBySource = new Hashtable();

		#endregion

		#region Constructors / Init

		/// <summary>
		/// Does no initialization of its own, so column values and numbering are left to later
		/// calls.
		/// </summary>
		protected internal Timesheet()
		{
		}

		/// <summary>
		/// Protected internal constructor for new timesheets only to be created by TimesheetFactory.
		/// </summary>
		/// <param name="job">current Job</param>
		/// <param name="reference">reference number of original timesheet (default: no reference number); revisions pass their reference number</param>
		protected internal Timesheet( Job job, int reference, TimesheetFactory factory ) : base( job, factory )
		{
			// Only a positive reference asks for the next revision number under that reference.
			// Going through the TimesheetNumber setter also fills ReferenceNumber and Revision.
			if( reference > 0 )
			{
				TimesheetNumber = TimesheetFactory.GetNextTimesheetNumber( mJob, reference );
			}

			// Reached when no reference was given, or when the factory returned 0. The column is
			// written directly, bypassing the setter, so ReferenceNumber has to be derived
			// separately below.
			if( TimesheetNumber == 0.0 )
			{
				SetColumnValueDirect( "TimesheetNumber", TimesheetFactory.GetNextTimesheetNumber( mJob ) );
			}

			// For example, a TimesheetNumber of 100.0 gives ReferenceNumber 100 through Math.Floor
			// in GetReferenceNumber.
			if( ReferenceNumber == 0 )
			{
				ReferenceNumber = GetReferenceNumber( TimesheetNumber );
			}

			( (TimesheetFactory)mFactory ).UpdateLatestRevision( mJob, ReferenceNumber );
		}

		/// <summary>
		/// Protected internal constructor for existing timesheets only to be created by TimesheetFactory and Timesheet.Clone.
		/// </summary>
		/// <param name="job">current Job</param>
		/// <param name="columnValues">list of field values</param>
		protected internal Timesheet( Job job, object[] columnValues, TimesheetFactory factory ) : base( job, columnValues, factory )
		{
		}

		/// <summary>
		/// The base creates the foreign key children first. A timesheet still numbered 0.0 then
		/// gets the next number for the job through the setter, which also derives its reference
		/// and revision.
		/// </summary>
		protected override void CreateChildren()
		{
			// create on foreign key columns
			base.CreateChildren();

			// add timesheet number to new timesheets
			if( TimesheetNumber == 0.0 )
			{
				TimesheetNumber = TimesheetFactory.GetNextTimesheetNumber( mJob );
			}
		}

		#endregion

		#region Dispose / Clear

		/// <summary>
		/// Cached state is cleared before the base dispose runs.
		/// </summary>
		protected override void Dispose()
		{
			Clear();

			base.Dispose();
		}

		/// <summary>
		/// Resets the init and children flags, empties both job code caches and clears the
		/// source-to-progress map. The base Clear is not called from here.
		/// </summary>
		protected override void Clear()
		{
			mIsInitialized = false;
			mAreChildrenLoaded = false;

			mReferenceJobCode = null;
			mFilterableJobCodes = null;

			mCostItemProgressBySource.Clear();
		}

		#endregion

		#region Validation

		/// <summary>
		/// A column the base leaves editable stays editable only while the timesheet is pending.
		/// Once the status is anything else, StatusNotes is the only writable column; for example,
		/// Comment on an approved timesheet becomes read-only. A missing status counts as pending
		/// through IsPending.
		/// </summary>
		public override bool IsColumnReadOnly( string columnName, InputSource inputSource )
		{
			bool isReadOnly = base.IsColumnReadOnly( columnName, inputSource );

			// Allow editing of StatusNotes for approved and rejected timesheets.
			if ( !isReadOnly && !IsPending )
			{
				isReadOnly = columnName != "StatusNotes";
			}

			return isReadOnly;
		}

		public override bool IsValidated
		{
			get { return mIsValidated; }
		}

		/// <summary>
		/// Base validation runs first. A save through the factory follows only when there are no
		/// errors and the timesheet or any of its children is dirty.
		/// </summary>
		public override void Validate( ValidationResult result )
		{
			base.Validate( result );

			// Nothing is saved when base validation reported errors, so the result goes back to
			// the caller unchanged.
			if( !result.ContainsErrors )
			{
				// if we are dirty, save while disabling warnings
				if( IsDirty || HasDirtyChildren )
				{
					ArrayList bosToUpdate = new ArrayList();
					bosToUpdate.Add( this );

					// The Save will call Validate again, but this time it obtain the previous result.
					// This way, factory-level Validation will also occur.
					( (TimesheetFactory)mFactory ).Save( mJob, bosToUpdate, false, true );
				}
			}
		}

		/// <summary>
		/// After accepting its own changes, it asks the factory for the dirty children grouped by
		/// factory name. Each factory that resolves accepts changes on its children whose
		/// CanBeSaved is true. The dirty list is then cleared, and children that could not be saved
		/// are added back so they stay tracked for the next save.
		/// </summary>
		public override void AcceptChanges()
		{
			// Accept its own changes
			base.AcceptChanges();

			// Accept children's changes
			IDictionary<string, List<Guid>> childrenFactoryNamesWithUids = TimesheetFactory.GetFactory().GetDirtyChildren( UID );

			// Null means no dirty children are recorded, and then the factory's list is not
			// touched.
			if( childrenFactoryNamesWithUids != null )
			{
				List<TSObject> notSavedBOs = new List<TSObject>();

				foreach( KeyValuePair<string, List<Guid>> factoryNameWithUids in childrenFactoryNamesWithUids )
				{
					// Names that do not resolve to a TSFactory are skipped, but their UIDs are
					// still dropped by ClearDirtyChildren below.
					TSFactory factory = BusinessObjectManager.Instance.GetFactory( factoryNameWithUids.Key ) as TSFactory;

					if( factory != null )
					{
						ArrayList dirtyChildren = new ArrayList();
	
						foreach( Guid childUid in factoryNameWithUids.Value )
						{
							TSObject child = (TSObject)factory.GetBusinessObject( mJob, childUid );
	
							if( child != null )
							{
								// Children whose CanBeSaved is false are collected here so they
								// can be registered again after the clear.
								if( child.CanBeSaved )
								{
									dirtyChildren.Add( child );
								}
								else
								{
									notSavedBOs.Add( child );
								}
							}
						}

						// Called for each resolved factory, even when its list of savable children
						// is empty.
						factory.AcceptChanges( mJob, dirtyChildren );
					}
				}

				( (TimesheetFactory)mFactory ).ClearDirtyChildren( UID );

				// Re-adding these after ClearDirtyChildren keeps the children that could not be
				// saved marked as dirty.
				foreach( TSObject bo in notSavedBOs )
				{
					( (TimesheetFactory)mFactory ).AddDirtyChild( UID, bo );
				}
			}
		}

		#endregion

		#region Children

		/// <summary>
		/// Does nothing once the timesheet is disposed. Otherwise it calls the factory every time
		/// without checking AreChildrenLoaded, so callers such as Publish check the flag
		/// themselves.
		/// </summary>
		public void LoadChildren()
		{
			if( IsDisposed )
			{
				return;
			}

			( (TimesheetFactory)mFactory ).LoadTimesheetChildren( this );
		}

		/// <summary>
		/// UpdateCosts does nothing while this is false.
		/// </summary>
		public bool AreChildrenLoaded
		{
			get { return mAreChildrenLoaded; }

			internal set { mAreChildrenLoaded = value; }
		}

		/// <summary>
		/// Asks the factory on each read, so the result reflects current dirty-child tracking.
		/// </summary>
		public bool HasDirtyChildren
		{
			get { return ( (TimesheetFactory)mFactory ).HasDirtyChildren( this ); }
		}

		#endregion

		#region BusinessObject Overrides

		/// <summary>
		/// Clears the source map, recomputes Week from PeriodStart and copies both stored job code
		/// columns into the display caches. The timesheet is marked initialized only after these
		/// steps, so the Week assignment inside CalculateWeek does not notify details.
		/// </summary>
		protected override void Init()
		{
			mCostItemProgressBySource.Clear();

			CalculateWeek();

			mReferenceJobCode = ReferenceJobCode;
			mFilterableJobCodes = FilterableJobCodes;

			mIsInitialized = true;
		}

		/// <summary>
		/// Both job code columns are served from the caches. UpdateCosts updates only the caches,
		/// not the stored columns, so its recomputed lists are what gets displayed.
		/// </summary>
		protected override object GetDisplayColumnValueEx( ColumnInfo info, string columnName )
		{
			if( columnName == "ReferenceJobCode" )
			{
				return mReferenceJobCode;
			}

			if( columnName == "FilterableJobCodes" )
			{
				return mFilterableJobCodes;
			}

			return base.GetDisplayColumnValueEx( info, columnName );
		}

		/// <summary>
		/// The three date columns are formatted with the configured timesheet date format. Their
		/// filterable value is cast to DateTime, so it must be a DateTime for these names.
		/// </summary>
		public override string GetFilterableColumnString( string columnName )
		{
			if( columnName == "PeriodStart" || columnName == "PeriodEnd" || columnName == "LastExportDate" )
			{
				return ( (DateTime)GetFilterableColumnValue( columnName )).ToString( AppConfiguration.Instance.TimesheetsDateFormat );
			}

			return base.GetFilterableColumnString( columnName );
		}

		#endregion

		#region Publication, Calculated columns, etc

		/// <summary>
		/// Takes a snapshot of the current values, loads children if needed so that UpdateCosts
		/// does not return early, and recomputes full costs. It then stamps the published and
		/// last-changed times with the same publishTime, records the current user and clears
		/// IsDelta.
		/// </summary>
		internal PublicationInfo Publish( DateTime publishTime )
		{
			// The snapshot is taken before any field changes, so the returned info holds the
			// values from before publication.
			PublicationInfo publicationInfo = new PublicationInfo( this );

			if( !AreChildrenLoaded )
			{
				LoadChildren();
			}

			// Passing false includes expenses and sets the timesheet totals, not just the actual
			// costs of each row.
			UpdateCosts( false );

			PublishedTime = publishTime;
			LastChanged = publishTime;
			LastChangedBy = BusinessObjectRequestProcessor.CurrentRequestData.UserName;

			IsDelta = false;

			return publicationInfo;
		}

		/// <summary>
		/// Returns a snapshot of the values from before the reset. It then clears the publication
		/// time and zeroes the three totals, leaving LastChanged and IsDelta as they were.
		/// </summary>
		internal PublicationInfo Unpublish()
		{
			PublicationInfo publicationInfo = new PublicationInfo( this );

			PublishedTime = DataAccessManager.EmptyDateTime;
			TotalCost = 0.0;
			TotalManHours = 0.0;
			TotalEquipHours = 0.0;

			return publicationInfo;
		}

		/// <summary>
		/// Same as the two-argument overload with employeeTimeCategories set to false.
		/// </summary>
		public void UpdateCosts( bool onlyActualCosts )
		{
			UpdateCosts( onlyActualCosts, false );
		}

		/// <summary>
		/// Recomputes totals for each cost item progress row and for the whole timesheet. Detail
		/// hours and detail add-on totals are computed during the first live row only, and later
		/// rows reuse them. For each row, the matching employee times give man or equipment hours,
		/// resource cost and add-on shares, and expenses are added when onlyActualCosts is false.
		/// Last, the distinct job codes rebuild both job code strings.
		/// </summary>
		public void UpdateCosts( bool onlyActualCosts, bool employeeTimeCategories )
		{
			// With children not loaded nothing is recomputed, including the job code strings.
			if( !AreChildrenLoaded )
			{
				return;
			}

			double totalCost = 0.0;
			double totalManHours = 0.0;
			double totalEquipHours = 0.0;

			// retrieve all cost item progresses ordered by their row number
			ArrayList costItemProgresses = CostItemProgressFactory.GetFactory().GetCostItemProgresses( mJob, this );

			// retrieve all details ordered by their row number
			ArrayList details = TimesheetDetailFactory.GetFactory().GetTimesheetDetails( mJob, this, false );

			// retrieve all expenses ordered by their row number, if doing a total calculation
			ArrayList expenses = onlyActualCosts ? null : TimesheetExpenseFactory.GetFactory().GetTimesheetExpenses( mJob, this );

			// Stays true until the first live row has been processed. If every row is empty or
			// being deleted, it is still true after the loop and the details are zeroed.
			bool calcDetailHours = true;
			// The number of live rows. It is used to split add-ons evenly when a detail has zero
			// total hours.
			int costItemProgressCount = 0;

			foreach( CostItemProgress costItemProgress in costItemProgresses )
			{
				if( !costItemProgress.IsEmpty && !costItemProgress.IsDeleting )
				{
					++costItemProgressCount;
				}
			}

			List<string> jobCodeList = new List<string>();

			foreach( CostItemProgress costItemProgress in costItemProgresses )
			{
				// Ignore deleted rows.
				if( costItemProgress.IsEmpty || costItemProgress.IsDeleting)
				{
					// Keep looping so that Hours columns are zeroed.
					continue;
				}

				// The list is kept sorted by inserting at the complement of BinarySearch's
				// negative result, and codes already present are skipped. For example, searching
				// [100, 300] for 200 returns ~1, so 200 is inserted at index 1.
				int jobCodeIndex = jobCodeList.BinarySearch( costItemProgress.JobCode );

				if( jobCodeIndex < 0 )
				{
					jobCodeList.Insert( ~jobCodeIndex, costItemProgress.JobCode );
				}

				// The accumulators for each row start at zero for every live row.
				double rowManHours = 0.0;
				double rowEquipHours = 0.0;
				double manTotal = 0.0;

				double addOnTotal = 0.0;

				double expensesTotal = 0.0;

				// calculate hours and costs
				foreach( TimesheetDetail detail in details )
				{
					#region Set the Detail Hour values
					// Detail ST, OT and DT hours are summed over all of that detail's non-empty
					// employee times, and only on the first live row.
					if( calcDetailHours )
					{
						double totalST = 0.0;
						double totalOT = 0.0;
						double totalDT = 0.0;

						// calculate the totals for the detail (which is a compilation of employee times)
						ArrayList employeeTimes = EmployeeTimeFactory.GetFactory().GetEmployeeTimes( detail );
						
						foreach( EmployeeTime employeeTime in employeeTimes )
						{
							if( !employeeTime.IsEmpty )
							{
								totalST += employeeTime.Hours;
								totalOT += employeeTime.Hours2;
								totalDT += employeeTime.Hours3;
							}
						}

						detail.STHours = totalST;
						detail.OTHours = totalOT;
						detail.DTHours = totalDT;
						// TotalHours is the denominator for the add-on share of each employee time
						// further down.
						detail.TotalHours = totalST + totalOT + totalDT;
					}
					#endregion

					// Collects up to three linked add-ons. Empty GUIDs and add-ons that do not
					// resolve are skipped.
					ArrayList addOnList = new ArrayList();

					foreach( Guid timesheetAddOnUID in new Guid[] { detail.TimesheetAddOn1UID, detail.TimesheetAddOn2UID, detail.TimesheetAddOn3UID } )
					{
						if( Guid.Empty.Equals( timesheetAddOnUID ) == false )
						{
							TimesheetAddOn timesheetAddOn = TimesheetAddOnFactory.GetFactory().GetTimesheetAddOn( mJob, timesheetAddOnUID );

							if( timesheetAddOn != null )
							{
								addOnList.Add( timesheetAddOn );
							}
						}
					}

					ArrayList employeeTimesForItem;

					// On the first pass every employee time of the detail is fetched. Later passes
					// fetch only the time that links this row to this detail.
					if( calcDetailHours == true )
					{
						employeeTimesForItem = EmployeeTimeFactory.GetFactory().GetEmployeeTimes( detail );
					}
					else
					{
						employeeTimesForItem = new ArrayList();

						EmployeeTime employeeTime = EmployeeTimeFactory.GetFactory().GetEmployeeTime( costItemProgress, detail );

						if( employeeTime != null )
						{
							employeeTimesForItem.Add( employeeTime );
						}
					}

					// On the first pass the list also holds other rows' times, so only those
					// pointing at the current row are accumulated.
					foreach( EmployeeTime employeeTime in employeeTimesForItem )
					{
						// Accumulate totals over employee times that match the current CostItemProgress. 
						if( employeeTime.CostItemProgressUID.Equals( costItemProgress.UID ) )
						{
							bool isHumanResource;
							bool isEquipment;
							// The returned total counts toward man hours or equipment hours
							// depending on the two flags. When neither flag is set, it is counted
							// in neither, but the time's ResourceTotal is still added to manTotal.
							double emplTotal = employeeTime.CalculateCosts( out isHumanResource, out isEquipment, employeeTimeCategories );

							if( isHumanResource )
							{
								rowManHours += emplTotal;
							}
							else if( isEquipment )
							{
								rowEquipHours += emplTotal;
							}

							manTotal += employeeTime.ResourceTotal;

							#region Set AddOnCosts
							if( addOnList.Count > 0 )
							{
								// An employee time's share is its total divided by the detail's
								// total hours; for example, 4 of 8 hours gives 0.5. When the
								// detail has zero hours the share is split evenly over the live
								// rows, so 4 rows give 0.25 each.
								double hoursPercent = detail.TotalHours == 0.0 ? 1.0 / costItemProgressCount : emplTotal / detail.TotalHours;
								employeeTime.SetAddOnCosts( hoursPercent, addOnList, employeeTimeCategories );
								addOnTotal += employeeTime.AddOnTotal;
							}
							else
							{
								// With no add-ons on the detail, the add-on costs of this employee
								// time are reset to zero.
								employeeTime.SetAddOnCostsZero();
							}
							#endregion
						}
					}

					// calculate the add-ons
					if( calcDetailHours == true )
					{
						// The detail add-on total is the sum of GetAmount(Quantity) over its
						// add-ons, set once on the first pass.
						double addOnAmount = 0.0;
						foreach( TimesheetAddOn timesheetAddOn in addOnList )
						{
							addOnAmount += timesheetAddOn.GetAmount( TimesheetAddOn.Quantity );
						}

						detail.AddOnTotal = addOnAmount;
					}
				}

				// From here on, details keep the hours and add-on totals computed during the first
				// live row.
				calcDetailHours = false;

				// Only calculate Expenses if calculating total cost.
				if( !onlyActualCosts )
				{
					// calculate the expenses, if doing a total calculation
					foreach( TimesheetExpense expense in expenses )
					{
						// Looks up the expense detail for each expense and the current row;
						// expenses with none for this row add nothing.
						TimesheetExpenseDetail expenseDetail = TimesheetExpenseDetailFactory.GetFactory().GetTimesheetExpenseDetail( mJob, expense, costItemProgress );

						if( expenseDetail != null )
						{
							expensesTotal += expenseDetail.TotalCost;
						}
					}
				}

				// set fields
				costItemProgress.ActualTotalCost = manTotal + addOnTotal;

				// ActualTotalCost, just above, is set for every live row, but row totals and hours
				// change only in a full calculation. The timesheet total adds add-ons on top of
				// the row TotalCost. For example, resources 100, expenses 20 and add-ons 10 give a
				// row TotalCost of 120, an ActualTotalCost of 110 and 130 toward the timesheet.
				if ( !onlyActualCosts )
				{
					costItemProgress.TotalCost = manTotal + expensesTotal;
					costItemProgress.TotalManHours = rowManHours;
					costItemProgress.TotalEquipHours = rowEquipHours;
					totalManHours += rowManHours;
					totalEquipHours += rowEquipHours;
					totalCost += costItemProgress.TotalCost + addOnTotal;
				}
			}

			// Still true only when no live row existed, so every detail is reset to zero.
			if( calcDetailHours )
			{
				// Sometimes, such as when deleting employee timesheet columns, the CostItemProgresses will have no 
				// EmployeeTimes so reset the hours which would not have been reset above.
				foreach( TimesheetDetail detail in details )
				{
					detail.STHours = 0.0;
					detail.OTHours = 0.0;
					detail.DTHours = 0.0;
					detail.TotalHours = 0.0;

					detail.AddOnTotal = 0.0;
				}
			}

			// With onlyActualCosts set, the timesheet's own totals keep their previous values.
			if( !onlyActualCosts )
			{
				// set timesheet fields
				TotalCost = totalCost;
				TotalManHours = totalManHours;
				TotalEquipHours = totalEquipHours;
			}

			// For example, codes 100 and 200 become "100, 200". The result is cut to 200
			// characters to fit the column length.
			string newReferenceJobCode = string.Join( ReferenceJobCodeSeparator, jobCodeList.ToArray() );

			if( newReferenceJobCode.Length > 200 )
			{
				newReferenceJobCode = newReferenceJobCode.Remove( 200 );
			}

			// The notification is sent only on change, and both its old and new arguments carry
			// the new value.
			if( mReferenceJobCode != newReferenceJobCode )
			{
				mReferenceJobCode = newReferenceJobCode;

				// Send the TSBOUpdatedNotification to refresh the grid.
				OnBusinessObjectUpdated( "ReferenceJobCode", mReferenceJobCode, mReferenceJobCode, true );
			}

			string newFilterableJobCodes = string.Join( FilterableJobCodeSeparator, jobCodeList.ToArray() );

			// The separator is added at both ends only when there is at least one code, so an
			// empty list stays an empty string. Truncation happens after wrapping, so a long list
			// can lose its trailing separator.
			if( newFilterableJobCodes != string.Empty )
			{
				newFilterableJobCodes = string.Format( "{0}{1}{0}", FilterableJobCodeSeparator, newFilterableJobCodes, FilterableJobCodeSeparator );
			}

			if( newFilterableJobCodes.Length > 200 )
			{
				newFilterableJobCodes = newFilterableJobCodes.Remove( 200 );
			}

			if( mFilterableJobCodes != newFilterableJobCodes )
			{
				mFilterableJobCodes = newFilterableJobCodes;

				// Send the TSBOUpdatedNotification to refresh the grid.
				OnBusinessObjectUpdated( "FilterableJobCodes", mFilterableJobCodes, mFilterableJobCodes, true );
			}
		}

		/// <summary>
		/// Week of the year of PeriodStart from the invariant culture's calendar, using
		/// FirstFullWeek and the factory's first day of the week. Days before the first full week
		/// count as the last week of the previous year, such as 52 or 53. Assigning Week also
		/// rewrites YearWeek.
		/// </summary>
		public void CalculateWeek()
		{
			// We want to use the FirstFullWeek/DayOfWeek.
			CalendarWeekRule weekRule = CalendarWeekRule.FirstFullWeek;
			DayOfWeek dayOfWeek = ( (TimesheetFactory)mFactory ).mDayOfWeek;

			Week = CultureInfo.InvariantCulture.Calendar.GetWeekOfYear( PeriodStart, weekRule, dayOfWeek );
		}

		#endregion

		#region Time Card

		/// <summary>
		/// The dialog type used to edit a single timesheet record.
		/// </summary>
		public override Type GetRecordDialogType()
		{
			return typeof( TimesheetRecordDialog );
		}

		#endregion

		#region Default Values / Auto-Population
		/// <summary>
		/// Sets the defaults directly: a shift from 8:00 to 17:00, an empty published time, the
		/// current request user as preparer, the timesheet's own UID as OriginalUID, the job's
		/// pending status and LatestRevision equal to the current number. The base defaults follow,
		/// and Week is computed last from PeriodStart.
		/// </summary>
		protected override void SetDefaultValues()
		{
			SetColumnValueDirect( "ShiftStart", "8:00" );
			SetColumnValueDirect( "ShiftEnd", "17:00" );
			SetColumnValueDirect( "PublishedTime", DataAccessManager.EmptyDateTime );
			SetColumnValueDirect( "PreparedByUser", BusinessObjectFactory.CurrentWorkRequest.UserName );
			SetColumnValueDirect( "OriginalUID", UID );
			SetColumnValueDirect( "TimesheetStatusUID", TimesheetStatusFactory.GetFactory().GetPendingTimesheetStatus( mJob ).UID );
			SetColumnValueDirect( "LatestRevision", TimesheetNumber );

			base.SetDefaultValues();

			CalculateWeek();
		}

		/// <summary>
		/// A missing TimesheetNumber is filled with the next number for the job. Every other column
		/// is left to the base.
		/// </summary>
		protected override void PopulateRequiredField( string columnName )
		{
			if( columnName == "TimesheetNumber" )
			{
				SetColumnValueDirect( "TimesheetNumber", TimesheetFactory.GetNextTimesheetNumber( mJob ) );
			}
			else
			{
				base.PopulateRequiredField( columnName );
			}
		}

		/// <summary>
		/// Deletes details, then expenses, then cost item progresses, passing this timesheet as the
		/// caller. Each list is cloned before iterating, so the loop does not run over the
		/// factory's own list while children are deleted. It returns null as the argument array for
		/// PostDelete.
		/// </summary>
		protected override object[] DeleteEx( object caller )
		{
			// Delete TimesheetDetails
			foreach( TimesheetDetail timesheetDetail in (ArrayList)Details.Clone() )
			{
				timesheetDetail.Delete( this );
			}

			// Delete Expenses
			foreach( TimesheetExpense timesheetExpense in (ArrayList)TimesheetExpenseFactory.GetFactory().GetTimesheetExpenses( mJob, this ).Clone() )
			{
				timesheetExpense.Delete( this );
			}

			// Delete Cost Item Progresses 
			foreach( CostItemProgress costItemProgress in (ArrayList)CostItemProgressFactory.GetFactory().GetCostItemProgresses( mJob, this ).Clone() )
			{
				costItemProgress.Delete( this );
			}

			return null;
		}

		/// <summary>
		/// Once the timesheet is gone, the factory recomputes the latest revision for its reference
		/// number.
		/// </summary>
		protected override void PostDelete( object caller, object[] args )
		{
			TimesheetFactory.GetFactory().UpdateLatestRevision( mJob, ReferenceNumber );
		}
		
		public override bool IsDefaultDragMove
		{
			get
			{
				// Always move the timesheet on a drag and drop.
				return true;
			}
		}

		#endregion

		#region PreValidation

		/// <summary>
		/// PeriodStart or PeriodEnd set to null or to the empty date is rejected with an
		/// invalid-date error. Returning false stops further processing of the value.
		/// </summary>
		public override bool PreProcessDataColumnEvent(string columnName, InputSource inputSource, ref object proposedValue, ref ValidationResult validationResult)
		{
			if( ( columnName == "PeriodStart" || columnName == "PeriodEnd" ) && ( proposedValue == null || DataAccessManager.EmptyDateTime.Equals( proposedValue ) ) )
			{
				validationResult.AddError( columnName, GetHumanReadableName( columnName ), UIContent.ValidateDateInvalid );

				return false;
			}

			return base.PreProcessDataColumnEvent( columnName, inputSource, ref proposedValue, ref validationResult );
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Fetched from the factory on every read. Loops that delete details run over a clone of
		/// this list.
		/// </summary>
		public ArrayList Details
		{
			get { return TimesheetDetailFactory.GetFactory().GetTimesheetDetails( mJob, this ); }
		}

		public ArrayList Expenses
		{
			get { return TimesheetExpenseFactory.GetFactory().GetTimesheetExpenses( mJob, this ); }
		}

		/// <summary>
		/// Gives the children 1-based row numbers in list order inside a batch operation; for
		/// example, three children get 1, 2 and 3.
		/// </summary>
		internal void UpdateRowNumbers( IList orderedChildren )
		{
			mFactory.BeginBatchOperation( mJob );

			for( int i = 0; i < orderedChildren.Count; i++ )
			{
				BusinessObject child = (BusinessObject)orderedChildren[ i ];
				child.SetColumnValueDirect( "RowNumber", i + 1 );
			}

			mFactory.EndBatchOperation( mJob );
		}

		/// <summary>
		/// A created detail is registered as a dirty child, so HasDirtyChildren and AcceptChanges
		/// see it. A null result is returned without being registered.
		/// </summary>
		public TimesheetDetail InsertDetail( ActualResource actualResource, bool validateIsActive )
		{
			TimesheetDetail detail = TimesheetDetailFactory.GetFactory().CreateTimesheetDetail( mJob, this, actualResource, validateIsActive );
		
			if( detail != null )
			{
				( (TimesheetFactory)mFactory ).AddDirtyChild( this, detail );
			}

			return detail;
		}

		/// <summary>
		/// The map is filled only while CloneTo copies cost item progresses and is cleared in its
		/// finally block, so outside cloning this returns null.
		/// </summary>
		internal CostItemProgress GetCostItemProgressBySource( CostItemProgress sourceProgress )
		{
			if(sourceProgress == null)
			{
				return null;
			}

			return mCostItemProgressBySource[ sourceProgress ] as CostItemProgress;
		}

		/// <summary>
		/// Passes -1.0 as the revision number, meaning a plain copy or move. The clone gets the
		/// next number in the target job and becomes its own original.
		/// </summary>
		public override BusinessObject CloneTo( Job job, bool isMove, out bool cloneDependants )
		{
			return CloneTo( job, isMove, -1.0, out cloneDependants );
		}

		// Overload to create timesheet numbers with a revision separately from the base version.
		internal Timesheet CloneTo( Job job, bool isMove, double revisionTimesheetNumber, out bool cloneDependants )
		{
			return CloneTo( job, isMove, revisionTimesheetNumber, null, out cloneDependants );
		}

		/// <summary>
		/// Loads children and clones the base object, passing isMove as false. It copies the
		/// selected children into the new timesheet, deletes this timesheet when moving, and then
		/// resets status, totals and numbering on the clone. A null copyData copies every kind of
		/// child and overwrites no fields.
		/// </summary>
		internal Timesheet CloneTo( Job job, bool isMove, double revisionTimesheetNumber, TimesheetCopyData copyData, out bool cloneDependants )
		{
			using( TimesheetBatchHelper batchHelper = new TimesheetBatchHelper( job ) )
			{
				// ensure children are loaded so they'll be cloned
				LoadChildren();

				Timesheet newTimesheet = (Timesheet)base.CloneTo( job, false, out cloneDependants );

				if( cloneDependants )
				{
					// A static flag shared by every TimesheetDetail while children are being
					// cloned. The finally block resets it even if a copy throws.
					TimesheetDetail.mSkipDefaultTimesheetAssignment = true;

					try
					{
						if( copyData == null || copyData.IsOptionSet( TimesheetCopyOptions.TrackingCodes ) )
						{
							// clone CostItemProgresses
							foreach( CostItemProgress childCopy in (ArrayList)CostItemProgressFactory.GetFactory().GetCostItemProgresses( mJob, this ).Clone() )
							{
								// Maps each source progress to its clone, so cloned details can
								// find their new progress through GetCostItemProgressBySource. For
								// this reason progresses are cloned before details.
								newTimesheet.mCostItemProgressBySource[ childCopy ] = childCopy.CloneTo( job, isMove, out cloneDependants, "TimesheetUID", newTimesheet, copyData );
							}
						}

						if( copyData == null || copyData.IsOptionSet( TimesheetCopyOptions.EmployeesMachines ) )
						{
							// clone TimesheetDetails
							foreach( TimesheetDetail childCopy in (ArrayList)Details.Clone() )
							{
								// The third argument is true when revisionTimesheetNumber is below
								// 1.0, such as -1.0 for a plain copy. A revision number such as
								// 100.01 makes it false.
								childCopy.CloneTo( job, isMove, ( revisionTimesheetNumber < 1.0 ), out cloneDependants, "TimesheetUID", newTimesheet );
							}
						}

						if( copyData == null || copyData.IsOptionSet( TimesheetCopyOptions.Expenses ) )
						{
							// clone Expenses
							foreach( TimesheetExpense childCopy in (ArrayList)TimesheetExpenseFactory.GetFactory().GetTimesheetExpenses( mJob, this ).Clone() )
							{
								childCopy.CloneTo( job, isMove, out cloneDependants, "TimesheetUID", newTimesheet );
							}
						}
					}
					finally
					{
						// Release the mapping of sources to progresses assigned for defaulting.
						newTimesheet.mCostItemProgressBySource.Clear();

						TimesheetDetail.mSkipDefaultTimesheetAssignment = false;
					}

					// A move deletes the source timesheet only after its children have been
					// copied.
					if( isMove )
					{
						try
						{
							Delete();
						}
						catch( BusinessObjectDeleteException )
						{
							// We're ok for now because Delete won't throw an ActiveDbLinkUpdate here
						}
					}
				}

				// The pending status is looked up in the target job, not the source job.
				TimesheetStatus pendingTimesheetStatus = TimesheetStatusFactory.GetFactory().GetPendingTimesheetStatus( job ); 

				newTimesheet.TimesheetStatusUID = pendingTimesheetStatus.UID;
				newTimesheet.PublishedTime = DataAccessManager.EmptyDateTime;
				newTimesheet.DateSubmitted = DataAccessManager.EmptyDateTime;
				newTimesheet.TotalCost = 0.0;
				newTimesheet.TotalEquipHours = newTimesheet.TotalManHours = 0.0;

				// Assign the revision number for where we're going to
				double targetRevisionNumber = revisionTimesheetNumber;

				// Any number that is not positive means this is not a revision, so a fresh number
				// comes from the target job. For example, a revision number of 100.01 is kept and
				// gives reference 100 and revision 1.
				if( targetRevisionNumber <= 0 )
				{
					targetRevisionNumber = TimesheetFactory.GetNextTimesheetNumber( job );
				}

				newTimesheet.SetColumnValueDirect( "TimesheetNumber", targetRevisionNumber );
				newTimesheet.SetColumnValueDirect( "ReferenceNumber", GetReferenceNumber( targetRevisionNumber ) );
				newTimesheet.SetColumnValueDirect( "Revision", GetRevisionNumber( targetRevisionNumber ) );
				newTimesheet.SetColumnValueDirect( "SequenceNumber", 0 );
				newTimesheet.SetColumnValueDirect( "LatestRevision", targetRevisionNumber );
				newTimesheet.SetColumnValueDirect( "LatestRevisionStatus", pendingTimesheetStatus.Description );
				newTimesheet.SetColumnValueDirect( "PreparedByUser", BusinessObjectFactory.CurrentWorkRequest.UserName );
				// TimesheetNumber and LatestRevision were both just set to targetRevisionNumber,
				// so IsRevised is false here.
				newTimesheet.SetColumnValueDirect( "Revised", newTimesheet.IsRevised );
			
				// Only a negative number, meaning a plain copy, makes the clone its own original.
				// Otherwise the OriginalUID cloned from the source is kept.
				if( revisionTimesheetNumber < 0 )
				{
					newTimesheet.SetColumnValueDirect( "OriginalUID", newTimesheet.UID );
				}

				newTimesheet.SetColumnValueDirect( "ApprovedBy", null );

				// The PeriodStart setter first resets PeriodEnd to the new start, and the next
				// line then applies the requested end. An end earlier than the start pulls the
				// start back to it.
				if( copyData != null )
				{
					// Overwrite values from the copyData.
					newTimesheet.PeriodStart = copyData.PeriodStart;
					newTimesheet.PeriodEnd = copyData.PeriodEnd;
					// Goes through the ForemanUID setter, so the value passes the active-resource
					// check before it is stored.
					newTimesheet.ForemanUID = copyData.ForemanUid;

					if( !copyData.IsOptionSet( TimesheetCopyOptions.Tags ) )
					{
						// Blank the value to be a null save to the database.
						newTimesheet.SetColumnValue( "WeatherTagUID", Guid.Empty );
						newTimesheet.SetColumnValue( "UserTag1UID", Guid.Empty );
						newTimesheet.SetColumnValue( "UserTag2UID", Guid.Empty );
						newTimesheet.SetColumnValue( "UserTag3UID", Guid.Empty );
						newTimesheet.SetColumnValue( "UserTag4UID", Guid.Empty );
						newTimesheet.SetColumnValue( "UserTag5UID", Guid.Empty );
						newTimesheet.SetColumnValue( "UserTag6UID", Guid.Empty );
						newTimesheet.SetColumnValue( "UserTag7UID", Guid.Empty );
						newTimesheet.SetColumnValue( "UserTag8UID", Guid.Empty );
						newTimesheet.SetColumnValue( "UserTag9UID", Guid.Empty );
						newTimesheet.SetColumnValue( "UserTag10UID", Guid.Empty );
						newTimesheet.SetColumnValue( "UserTag11UID", Guid.Empty );
						newTimesheet.SetColumnValue( "UserTag12UID", Guid.Empty );
						newTimesheet.SetColumnValue( "UserTag13UID", Guid.Empty );
						newTimesheet.SetColumnValue( "UserTag14UID", Guid.Empty );
						newTimesheet.SetColumnValue( "UserTag15UID", Guid.Empty );
					}

					if( !copyData.IsOptionSet( TimesheetCopyOptions.TimesheetNotes ) )
					{
						newTimesheet.SetColumnValueDirect( "Comment", null );
					}

					if( !copyData.IsOptionSet( TimesheetCopyOptions.StatusNotes ) )
					{
						newTimesheet.SetColumnValueDirect( "StatusNotes", null );
					}
				}


				return newTimesheet;
			}
		}
		#endregion

		#region Database-Bound Properties

		/// <summary>
		/// Timesheet number.
		/// </summary>
		[DatabaseColumn( "TimesheetNumber", SqlDbType.Float, 8, HumanReadableIndex = 0.0f, IsDisplayField = true, IsUnique = true, IsUniqueDescriptor = true, IsReadOnly = true )]
		public double TimesheetNumber
		{
			// The column index is cached on the factory. The setter derives reference and revision
			// from the value; for example, 100.05 gives 100 and 5.
			get { return GetColumnDouble( ( (TimesheetFactory)mFactory ).mTimesheetNumberColumnIndex ); }
			set
			{
				SetColumnValueDirect( "TimesheetNumber", value, true );
				ReferenceNumber = GetReferenceNumber( value );
				Revision = GetRevisionNumber( value );
			}
		}

		/// <summary>
		/// Sequence number.
		/// </summary>
		[DatabaseColumn( "SequenceNumber", SqlDbType.Int, 4, HumanReadableIndex = 9.0f, IsReadOnly = true )]
		public int SequenceNumber
		{
			get { return GetColumnInt( "SequenceNumber" ); }
			set { SetColumnValueDirect( "SequenceNumber", value ); }
		}

		/// <summary>
		/// Reference number.
		/// </summary>
		[DatabaseColumn( "ReferenceNumber", SqlDbType.Int, 4, HumanReadableIndex = 10.0f, IsReadOnly = true )]
		public int ReferenceNumber
		{
			get { return GetColumnInt( ( (TimesheetFactory)mFactory ).mReferenceNumberColumnIndex ); }
			set { SetColumnValueDirect( "ReferenceNumber", value ); }
		}

		/// <summary>
		/// Revision number.
		/// </summary>
		[DatabaseColumn( "Revision", SqlDbType.Int, 4, HumanReadableIndex = 7.07f, IsReadOnly = true )]
		public int Revision
		{
			get { return GetColumnInt( "Revision" ); }
			set
			{
				// OnRecordDirtied is raised only when the stored value actually changed.
				if( SetColumnValueDirect( "Revision", value ) )
				{
					OnRecordDirtied();
				}
			}
		}

		/// <summary>
		/// Latest revision.
		/// </summary>
		[DatabaseColumn( "LatestRevision", SqlDbType.Float, 8, HumanReadableIndex = 11.0f, IsReadOnly = true )]
		public double LatestRevision
		{
			get { return GetColumnDouble( "LatestRevision" ); }
			set { SetColumnValueDirect( "LatestRevision", value, true ); }
		}

		/// <summary>
		/// Revision status.
		/// </summary>
		[DatabaseColumn( "LatestRevisionStatus", SqlDbType.NVarChar, 200, HumanReadableIndex = 12.0f, IsReadOnly = true, IsLocalized = true)] // BDB.Timesheet."LatestRevisionStatus" (Length: 200, IsLocalized = true)
		public string LatestRevisionStatus
		{
			get { return GetColumnString( "LatestRevisionStatus" ); }
			set { SetColumnValueDirect( "LatestRevisionStatus", value ); }
		}

		[DatabaseColumn( "Revised", SqlDbType.Bit, 1, HumanReadableIndex = 14.0f, IsReadOnly = true )]
		public bool Revised
		{
			get { return GetColumnBool( "Revised" ); }
			set { SetColumnValueDirect( "Revised", value ); }
		}

		/// <summary>
		/// Whether there is a greater timesheet revision in the database than the timesheet number indicates.
		/// </summary>
		public bool IsRevised
		{
			// For example, number 100.0 with LatestRevision 100.02 is revised, and a timesheet
			// equal to its latest revision is not.
			get { return this.TimesheetNumber < this.LatestRevision; }
		}

		// converts a timesheet number to a reference number
		public static int GetReferenceNumber( double timesheetNumber )
		{
			// Keeps the integer part; for example, 100.99 gives 100.
			return Convert.ToInt32( Math.Floor( timesheetNumber ) );
		}

		// converts a timesheet number to a revision number
		public static int GetRevisionNumber( double timesheetNumber )
		{
			// Rounding to two decimals first keeps floating error out of the result. For example,
			// 100.05 minus 100 is about 0.05, and times 100 rounds to 5.
			double timeSheetValue = Math.Round( timesheetNumber, 2 );
			int referenceNumber = GetReferenceNumber( timesheetNumber );
			double rev = timeSheetValue - referenceNumber;
			return Convert.ToInt32( Math.Round( 100 * rev ) );
		}

		/// <summary>
		/// Week of timesheet period.
		/// </summary>
		[DatabaseColumn( "Week", SqlDbType.Int, 4 )]
		public int Week
		{
			// Stores Week and YearWeek. A week number above 50 with a January PeriodStart is
			// credited to the previous year. D2 pads single digits, so week 3 becomes "03", as in
			// year-03.
			get { return GetColumnInt( "Week" ); }
			set
			{
				DateTime ptime = PeriodStart;

				int year = ( ptime.Month == 1 && value > 50 ) ? ptime.Year - 1 : ptime.Year;

				string yearWeek = string.Format( "{0}-{1}", year, value.ToString( "D2" ) );

				bool changed1 = SetColumnValueDirect( "Week", value );
				bool changed2 = SetColumnValueDirect( "YearWeek", yearWeek );

				// Details are notified only after Init and only when either column changed.
				if( ( changed1 || changed2 ) && mIsInitialized )
				{
					// handle Detail updates
					foreach( TimesheetDetail detail in Details )
					{
						detail.OnBusinessObjectUpdated( "Week", value, value, true );
					}
				}
			}
		}

		[DatabaseColumn( "YearWeek", SqlDbType.NVarChar, 10, HumanReadableIndex = 1.0f, IsReadOnly = true, OverrideFixed = false )]
		public string YearWeek
		{
			get { return GetColumnString( "YearWeek" ); }
			set { SetColumnValueDirect( "YearWeek", value ); }
		}

		/// <summary>
		/// Start of timesheet period.
		/// </summary>
		[DatabaseColumn( "PeriodStart", SqlDbType.DateTime, 8, HumanReadableIndex = 2.0f, UseDateTimeEditor = true, IsDateOnly = true, IsDateDefaultNow = true, OverrideFixed = false )]
		public DateTime PeriodStart
		{
			get { return GetColumnDateTime( "PeriodStart" ); }
			set
			{
				// The old value is kept for the details' change notification.
				DateTime time = PeriodStart;

				if( SetColumnValueDirect( "PeriodStart", value ) )
				{
					if( mIsInitialized )
					{
						// handle Detail updates
						foreach( TimesheetDetail detail in Details )
						{
							detail.OnBusinessObjectUpdated( "PeriodStart", time, value, false );
						}
					}

					CalculateWeek();

					// Changing the start always resets the end to the same date, so a period grows
					// only by setting PeriodEnd afterwards.
					PeriodEnd = PeriodStart;
				}
			}
		}

		/// <summary>
		/// End of timesheet period.
		/// </summary>
		[DatabaseColumn( "PeriodEnd", SqlDbType.DateTime, 8, HumanReadableIndex = 3.0f, UseDateTimeEditor = true, IsDateOnly = true, IsDateDefaultNow = true, OverrideFixed = false )]
		public DateTime PeriodEnd
		{
			get { return GetColumnDateTime( "PeriodEnd" ); }
			set
			{
				DateTime time = PeriodEnd;

				if( SetColumnValueDirect( "PeriodEnd", value ) )
				{
					if( mIsInitialized )
					{
						// handle Detail updates
						foreach( TimesheetDetail detail in Details )
						{
							detail.OnBusinessObjectUpdated( "PeriodEnd", time, value, false );
						}
					}

					// force Period Start to PeriodEnd if previous
					if( PeriodEnd < PeriodStart )
					{
						// The PeriodStart setter then sets PeriodEnd to that same date, which
						// changes nothing, so the result is a one-day period.
						PeriodStart = PeriodEnd;
					}
				}
			}
		}

		/// <summary>
		/// Start time of shift for timesheet.
		/// </summary>
		[DatabaseColumn( "ShiftStart", SqlDbType.NVarChar, 20, HumanReadableIndex = 4.0f )] // BDB.BDBDefault."ShiftStart" (Length: 20)
		public string ShiftStart
		{
			get { return GetColumnString( "ShiftStart" ); }
			set { SetColumnValueDirect( "ShiftStart", value ); }
		}

		/// <summary>
		/// End time of shift for timesheet.
		/// </summary>
		[DatabaseColumn( "ShiftEnd", SqlDbType.NVarChar, 20, HumanReadableIndex = 5.0f )] // BDB.BDBDefault."ShiftEnd" (Length: 20)
		public string ShiftEnd
		{
			get { return GetColumnString( "ShiftEnd" ); }
			set { SetColumnValueDirect( "ShiftEnd", value ); }
		}

		public void SetForemanForImport( ActualResource value )
		{
			// Writes the value without the active-resource check that the ForemanUID setter
			// applies; null stores an empty GUID.
			SetColumnValueDirect( "ForemanUID", value == null ? Guid.Empty : value.UID, true );
		}

		/// <summary>
		/// Timesheet's foreman.
		/// </summary>
		[DatabaseColumn( "ForemanUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 7.0f, FactoryName = "TalvoNix.ResourceServices.ActualResourceFactory", PickRegisterImageName = "Resources.svg", IsPickSettingColumnValue = true, IsNullAllowed = true )]
		public Guid ForemanUID
		{
			get { return GetColumnGuid( "ForemanUID" ); }
			set
			{
				// The value is replaced by the result of the active-resource check before it is
				// stored.
				value = ActualResourceFactory.GetFactory().ValidateActualResourceIsActive( mJob, value );

				SetColumnValueDirect( "ForemanUID", value, true );
			}
		}

		public Employee Foreman
		{
			get
			{
				// Null when no foreman is set or when the resource is not an Employee.
				return Guid.Empty.Equals( ForemanUID ) ? null : ActualResourceFactory.GetFactory().GetActualResource( mJob, ForemanUID ) as Employee;
			}
		}

		[DatabaseColumn( "Approved", SqlDbType.Bit, 1, IsDatabaseColumn = false, IsReadOnly = true )]
		public bool Approved
		{
			// Not stored in the database; false when the status cannot be loaded.
			get { return Status != null && Status.IsApproved; }
		}

		/// <summary>
		/// Login name of user that created timesheet.
		/// </summary>
		[DatabaseColumn( "PreparedByUser", SqlDbType.NVarChar, 50, HumanReadableIndex = 15.0f, IsReadOnly = true )] // BDB.Timesheet."PreparedByUser" (Length: 50)
		public string PreparedByUser
		{
			get { return GetColumnString( "PreparedByUser" ); }
			set { SetColumnValueDirect( "PreparedByUser", value ); }
		}

		/// <summary>
		/// Timesheet's status
		/// </summary>
		[DatabaseColumn( "TimesheetStatusUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 8.0f, IsReadOnly = true, FactoryName = "TalvoNix.TimesheetServices.TimesheetStatusFactory" )]
		public Guid TimesheetStatusUID
		{
			get { return GetColumnGuid( "TimesheetStatusUID" ); }
			set
			{
				// StatusDescription derives from this UID, so a change notification is raised for
				// it as well.
				SetSafeDbGuidDirect( "TimesheetStatusUID", value );
				OnBusinessObjectUpdated( "StatusDescription", StatusDescription, StatusDescription, true );
			}
		}

		public TimesheetStatus Status
		{
			get
			{
				// The status is reloaded only when nothing is cached or the UID has changed since
				// the last load.
				if( ( mStatus == null ) || ( mStatus.UID != TimesheetStatusUID ) )
				{
					mStatus = (TimesheetStatus)TimesheetStatusFactory.GetFactory().GetBusinessObject( mJob, TimesheetStatusUID );
				}

				return mStatus;
			}
		}

		[DatabaseColumn( "StatusDescription", SqlDbType.NVarChar, 50, IsDatabaseColumn = false, IsReadOnly = true )] // BDB.TimesheetStatus."Description" (Length: 50)
		public string StatusDescription
		{
			get { return Status == null ? String.Empty : Status.Description; }
		}

		public bool IsPending
		{
			// A missing status counts as pending, which keeps the columns editable in
			// IsColumnReadOnly.
			get { return Status == null || Status.IsPending; }
		}

		/// <summary>
		/// List of Job/Cost Code delimited by , 
		/// </summary>
		[DatabaseColumn( "ReferenceJobCode", SqlDbType.NVarChar, 200, HumanReadableIndex = 6.0f, IsReadOnly = true )]
		public string ReferenceJobCode
		{
			get { return GetColumnString( "ReferenceJobCode" ); }
			set
			{
				if( SetColumnValueDirect( "ReferenceJobCode", value ) )
				{
					// Keeps the display cache in step when the stored column changes.
					mReferenceJobCode = ReferenceJobCode;
				}
			}
		}

		/// <summary>
		/// List of Job/Cost Code delimited, allowing for wild carding in the filter by searching for the underscore character.
		/// Original codes: "100", "200"; value to store: "_100_200_"
		/// Filter query value: LIKE '%_100_%' 
		/// </summary>
		[DatabaseColumn( "FilterableJobCodes", SqlDbType.NVarChar, 200, HumanReadableIndex = 4.02f, IsReadOnly = true )]
		public string FilterableJobCodes
		{
			get { return GetColumnString( "FilterableJobCodes" ); }
			set
			{
				if( SetColumnValueDirect( "FilterableJobCodes", value ) )
				{
					mFilterableJobCodes = FilterableJobCodes;
				}
			}
		}

		/// <summary>
		/// Original timesheet's UID.
		/// </summary>
		[DatabaseColumn( "OriginalUID", SqlDbType.UniqueIdentifier, 16, IsReadOnly = true )]
		public Guid OriginalUID
		{
			get { return GetColumnGuid( "OriginalUID" ); }
			set { SetSafeDbGuidDirect( "OriginalUID", value ); }
		}

		/// <summary>
		/// General comment about timesheet.
		/// </summary>
		[DatabaseColumn( "Comment", SqlDbType.NVarChar, 2000, HumanReadableIndex = 36.0f )] // BDB.Timesheet."Comment" (Length: 2000, IsLocalized = true)
		public string Comment
		{
			get { return GetColumnString( "Comment" ); }
			set { SetColumnValueDirect( "Comment", value ); }
		}

		/// <summary>
		/// Notes about the Timesheets Status
		/// </summary>
		[DatabaseColumn( "StatusNotes", SqlDbType.NVarChar, 2000, HumanReadableIndex = 13.0f )] // BDB.Timesheet."StatusNotes" (Length: 2000, IsLocalized = true)
		public string StatusNotes
		{
			get { return GetColumnString( "StatusNotes" ); }
			set { SetColumnValueDirect( "StatusNotes", value ); }
		}

		/// <summary>
		/// Total cost of timesheet.
		/// </summary>
		[DatabaseColumn( "TotalCost", SqlDbType.Float, 8, HumanReadableIndex = 17.0f, IsReadOnly = true, DecimalPrecision=DecimalPrecision.Zero, FieldFormat=FieldFormat.Currency )]
		[ViewDependentColumn( "TotalCost", ViewDependency.Currency )]
		public double TotalCost
		{
			get { return GetColumnDouble( "TotalCost" ); }
			set
			{
				// Changes smaller than 1e-8 leave the column untouched; for example, 10.0 against
				// 10.000000001 is not written.
				if( Math.Abs( TotalCost - value ) >= 0.00000001 )
				{
					SetColumnValueDirect( "TotalCost", value );
				}
			}
		}

		// Total timesheet manhours
		[DatabaseColumn( "TotalManHours", SqlDbType.Float, 8, HumanReadableIndex = 18.0f, IsReadOnly = true )]
		public double TotalManHours
		{
			get { return GetColumnDouble( "TotalManHours" ); }
			set
			{
				if( Math.Abs( TotalManHours - value ) >= 0.00000001 )
				{
					SetColumnValueDirect( "TotalManHours", value );
				}
			}
		}

		// Total equipment hours
		[DatabaseColumn( "TotalEquipHours", SqlDbType.Float, 8, HumanReadableIndex = 19.0f, IsReadOnly = true )]
		public double TotalEquipHours
		{
			get { return GetColumnDouble( "TotalEquipHours" ); }
			set
			{
				if( Math.Abs( TotalEquipHours - value ) >= 0.00000001 )
				{
					SetColumnValueDirect( "TotalEquipHours", value );
				}
			}
		}

		/// <summary>
		/// Link to Weather Tag
		/// </summary>

		[DatabaseColumn( "WeatherTagUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 35.0f, FactoryName = "TalvoNix.ResourceServices.WeatherTagFactory" )]
		public Guid WeatherTagUID
		{
			get { return GetColumnGuid( "WeatherTagUID" ); }
			set { SetSafeDbGuidDirect( "WeatherTagUID", value ); }
		}

		/// <summary>
		/// 1st User-defined tag
		/// </summary>
		[DatabaseColumn( "UserTag1UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 20.0f, FactoryName = "TalvoNix.JobServices.UserTagFactory" )]
		public Guid UserTag1UID
		{
			get { return GetColumnGuid( "UserTag1UID" ); }
			set { SetSafeDbGuidDirect( "UserTag1UID", value ); }
		}

		/// <summary>
		/// 2nd User-defined tag
		/// </summary>
		[DatabaseColumn( "UserTag2UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 21.0f, FactoryName = "TalvoNix.JobServices.UserTagFactory" )]
		public Guid UserTag2UID
		{
			get { return GetColumnGuid( "UserTag2UID" ); }
			set { SetSafeDbGuidDirect( "UserTag2UID", value ); }
		}

		/// <summary>
		/// 3rd User-defined tag
		/// </summary>
		[DatabaseColumn( "UserTag3UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 22.0f, FactoryName = "TalvoNix.JobServices.UserTagFactory" )]
		public Guid UserTag3UID
		{
			get { return GetColumnGuid( "UserTag3UID" ); }
			set { SetSafeDbGuidDirect( "UserTag3UID", value ); }
		}

		/// <summary>
		/// 4th User-defined tag
		/// </summary>
		[DatabaseColumn( "UserTag4UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 23.0f, FactoryName = "TalvoNix.JobServices.UserTagFactory" )]
		public Guid UserTag4UID
		{
			get { return GetColumnGuid( "UserTag4UID" ); }
			set { SetSafeDbGuidDirect( "UserTag4UID", value ); }
		}

		/// <summary>
		/// 5th User-defined tag
		/// </summary>
		[DatabaseColumn( "UserTag5UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 24.0f, FactoryName = "TalvoNix.JobServices.UserTagFactory" )]
		public Guid UserTag5UID
		{
			get { return GetColumnGuid( "UserTag5UID" ); }
			set { SetSafeDbGuidDirect( "UserTag5UID", value ); }
		}

		/// <summary>
		/// 6th User-defined tag
		/// </summary>
		[DatabaseColumn( "UserTag6UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 25.0f, FactoryName = "TalvoNix.JobServices.UserTagFactory" )]
		public Guid UserTag6UID
		{
			get { return GetColumnGuid( "UserTag6UID" ); }
			set { SetSafeDbGuidDirect( "UserTag6UID", value ); }
		}

		/// <summary>
		/// 7th User-defined tag
		/// </summary>
		[DatabaseColumn( "UserTag7UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 26.0f, FactoryName = "TalvoNix.JobServices.UserTagFactory" )]
		public Guid UserTag7UID
		{
			get { return GetColumnGuid( "UserTag7UID" ); }
			set { SetSafeDbGuidDirect( "UserTag7UID", value ); }
		}

		/// <summary>
		/// 8th User-defined tag
		/// </summary>
		[DatabaseColumn( "UserTag8UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 27.0f, FactoryName = "TalvoNix.JobServices.UserTagFactory" )]
		public Guid UserTag8UID
		{
			get { return GetColumnGuid( "UserTag8UID" ); }
			set { SetSafeDbGuidDirect( "UserTag8UID", value ); }
		}

		/// <summary>
		/// 9th User-defined tag
		/// </summary>
		[DatabaseColumn( "UserTag9UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 28.0f, FactoryName = "TalvoNix.JobServices.UserTagFactory" )]
		public Guid UserTag9UID
		{
			get { return GetColumnGuid( "UserTag9UID" ); }
			set { SetSafeDbGuidDirect( "UserTag9UID", value ); }
		}

		/// <summary>
		/// 10th User-defined tag
		/// </summary>
		[DatabaseColumn( "UserTag10UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 29.0f, FactoryName = "TalvoNix.JobServices.UserTagFactory" )]
		public Guid UserTag10UID
		{
			get { return GetColumnGuid( "UserTag10UID" ); }
			set { SetSafeDbGuidDirect( "UserTag10UID", value ); }
		}

		/// <summary>
		/// 11th User-defined tag
		/// </summary>
		[DatabaseColumn( "UserTag11UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 30.0f, FactoryName = "TalvoNix.JobServices.UserTagFactory" )]
		public Guid UserTag11UID
		{
			get { return GetColumnGuid( "UserTag11UID" ); }
			set { SetSafeDbGuidDirect( "UserTag11UID", value ); }
		}

		/// <summary>
		/// 12th User-defined tag
		/// </summary>
		[DatabaseColumn( "UserTag12UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 31.0f, FactoryName = "TalvoNix.JobServices.UserTagFactory" )]
		public Guid UserTag12UID
		{
			get { return GetColumnGuid( "UserTag12UID" ); }
			set { SetSafeDbGuidDirect( "UserTag12UID", value ); }
		}
		/// <summary>
		/// 13th User-defined tag
		/// </summary>
		[DatabaseColumn( "UserTag13UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 32.0f, FactoryName = "TalvoNix.JobServices.UserTagFactory" )]
		public Guid UserTag13UID
		{
			get { return GetColumnGuid( "UserTag13UID" ); }
			set { SetSafeDbGuidDirect( "UserTag13UID", value ); }
		}
		/// <summary>
		/// 14th User-defined tag
		/// </summary>
		[DatabaseColumn( "UserTag14UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 33.0f, FactoryName = "TalvoNix.JobServices.UserTagFactory" )]
		public Guid UserTag14UID
		{
			get { return GetColumnGuid( "UserTag14UID" ); }
			set { SetSafeDbGuidDirect( "UserTag14UID", value ); }
		}
		/// <summary>
		/// 15th User-defined tag
		/// </summary>
		[DatabaseColumn( "UserTag15UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 34.0f, FactoryName = "TalvoNix.JobServices.UserTagFactory" )]
		public Guid UserTag15UID
		{
			get { return GetColumnGuid( "UserTag15UID" ); }
			set { SetSafeDbGuidDirect( "UserTag15UID", value ); }
		}

		/// <summary>
		/// Time that timesheet was published
		/// </summary>
		[DatabaseColumn( "PublishedTime", SqlDbType.DateTime, 8, HumanReadableIndex = 16.0f, UseDateTimeEditor = true, IsReadOnly = true )]
		public DateTime PublishedTime
		{
			get { return GetColumnDateTime( "PublishedTime" ); }
			set
			{
				if( SetColumnValueDirect( "PublishedTime", value ) )
				{
					OnBusinessObjectUpdated( "PublishedDate", value, value, true );
				}
			}
		}

		[DatabaseColumn( "PublishedDate", SqlDbType.DateTime, 8, IsDatabaseColumn = false, IsDateOnly = true, IsReadOnly = true )]
		public DateTime PublishedDate
		{
			// The date part only; the time of day is dropped.
			get { return PublishedTime.Date; }
		}

		/// <summary>
		/// Whether timesheet is just a delta.
		/// </summary>
		[DatabaseColumn( "IsDelta", SqlDbType.Bit, 1, IsDelta = true )]
		public override bool IsDelta 
		{
			get { return GetColumnBool( "IsDelta" ); }
			set { SetColumnValueDirect( "IsDelta", value ); }
		}

		/// <summary>
		/// Approved by employee name
		/// </summary>
		[DatabaseColumn( "ApprovedBy", SqlDbType.NVarChar, 50, HumanReadableIndex = 37.0f, IsReadOnly = true )] // BDB.Timesheet."ApprovedBy" (Length: 50)
		public string ApprovedBy
		{
			get { return GetColumnString( "ApprovedBy" ); }
			set { SetColumnValueDirect( "ApprovedBy", value ); }
		}

		/// <summary>
		///  Date timesheet was submitted and approved
		/// </summary>
		[DatabaseColumn( "DateSubmitted", SqlDbType.DateTime, 8, HumanReadableIndex = 38.0f, IsReadOnly = true )]
		public DateTime DateSubmitted
		{
			get { return GetColumnDateTime( "DateSubmitted" ); }
			set { SetColumnValueDirect( "DateSubmitted", value ); }
		}

		[DatabaseColumn( "LastChangedBy", SqlDbType.NVarChar, 50, HumanReadableIndex = 39.0f, IsReadOnly = true )]
		public string LastChangedBy
		{
			get { return GetColumnString( "LastChangedBy" ); }
			set { SetColumnValueDirect( "LastChangedBy", value ); }
		}

		[DatabaseColumn( "LastChanged", SqlDbType.DateTime, 8, IsDateDefaultNow = true, HumanReadableIndex = 40.0f, IsReadOnly = true )]
		public DateTime LastChanged
		{
			get { return GetColumnDateTime( "LastChanged" ); }
			set { SetColumnValueDirect( "LastChanged", value ); }
		}

		[DatabaseColumn( "DataSource", SqlDbType.NVarChar, 200, IsReadOnly = true, IsDisplayedInLookUpEdit = false, HumanReadableIndex = 200.0f )]
		public string DataSource
		{
			get { return GetColumnString( "DataSource" ); }
			set { SetColumnValueDirect( "DataSource", value ); }
		}

		[DatabaseColumn( "DataSourceID", SqlDbType.NVarChar, 100, IsReadOnly = true, IsDisplayedInLookUpEdit = false, HumanReadableIndex = 201.0f )]
		public string DataSourceID
		{
			get { return GetColumnString( "DataSourceID" ); }
			set { SetColumnValueDirect( "DataSourceID", value ); }
		}

		[DatabaseColumn( "CurrencyUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 100.0f, FactoryName = "TalvoNix.UnitConversionServices.CurrencyFactory", IsDatabaseColumn = false, IsReadOnly = true, IsNullAllowed = false, IsCurrencyColumn = true )]
		public override Guid CurrencyUID
		{
			// Always the job's default currency; it has no stored column.
			get { return CurrencyFactory.GetFactory().GetDefaultCurrency( mJob ).UID; }
		}

		protected override ArrayList GetCurrencyLinkedObjects()
		{
			// The details are returned as the objects linked to this timesheet's currency.
			return Details;
		}
		#endregion

		#region Private/Virtual Database-Bound Properties (e.g. ForeignKeys, Status, Total)
		/// <summary>
		/// Loads children and returns true as soon as two non-empty progresses differ in JobCode. A
		/// null code on the first compared row leaves the comparison unset, so the next row's code
		/// becomes the reference.
		/// </summary>
		public bool IsMultiJob
		{
			get
			{
				string lastComparedValue = null;

				LoadChildren();

				foreach( CostItemProgress costItemProgress in CostItemProgressFactory.GetFactory().GetCostItemProgresses( mJob, this ) )
				{
					if ( !costItemProgress.IsEmpty )
					{
						if ( lastComparedValue == null )
						{
							lastComparedValue = costItemProgress.JobCode;
						}
						else if ( ! Object.Equals( lastComparedValue, costItemProgress.JobCode ) )
						{
							return true;
						}
					}
				}

				return false;
			}
		}

		/// <summary>
		/// Expenses need at least one non-empty cost item progress. A disposed or deleted timesheet
		/// always returns false without loading children.
		/// </summary>
		public bool CanCreateExpenses
		{
			get
			{
				// We can only create expense records when we have valid cost item progress records.
				bool workItemProgressFound = false;

				if ( ! IsDisposed && ! IsDeleted )
				{
					LoadChildren();

					ArrayList workItemProgressList = CostItemProgressFactory.GetFactory().GetCostItemProgresses( mJob, this );

					foreach ( CostItemProgress costItemProgress in workItemProgressList )
					{
						if ( ! costItemProgress.IsEmpty )
						{
							workItemProgressFound = true;
							break;
						}
					}
				}

				return workItemProgressFound;
			}
		}

		public bool CanCreateRevision
		{
			// The factory decides, based on the job and this timesheet's number.
			get { return TimesheetFactory.CanCreateRevision( mJob, TimesheetNumber ); }
		}
		#endregion

		/// <summary>
		/// LastChanged is taken from the current request's time and LastChangedBy from userName.
		/// </summary>
		public override void UpdateSecurityFields( string userName, DateTime time )
		{
			LastChanged = BusinessObjectRequestProcessor.CurrentRequest.Time;
			LastChangedBy = userName;
		}

		#region PublicationInfo Sub-class
		/// <summary>
		/// A serializable snapshot of the fields that Publish and Unpublish change, used to write
		/// them back later through Update.
		/// </summary>
		[Serializable]
		public class PublicationInfo
		{
			#region Private members

			private Guid mTimesheetUid;
			private DateTime mPublishedTime;
			private double mTotalCost;
			private double mTotalManHours;
			private double mTotalEquipHours;
			private bool mIsDelta;
			#endregion

			#region Public properties


			public Guid TimesheetUid
			{
				get { return mTimesheetUid; }
				set { mTimesheetUid = value; }
			}

			public DateTime PublishedTime
			{
				get { return mPublishedTime; }
				set { mPublishedTime = value; }
			}

			public double TotalCost
			{
				get { return mTotalCost; }
				set { mTotalCost = value; }
			}

			public double TotalManHours
			{
				get { return mTotalManHours; }
				set { mTotalManHours = value; }
			}

			public double TotalEquipHours
			{
				get { return mTotalEquipHours; }
				set { mTotalEquipHours = value; }
			}

			public bool IsDelta
			{
				get { return mIsDelta; }
				set { mIsDelta = value; }
			}
			#endregion

			#region Constructors/Initialization

			/// <summary>
			/// Starts with an empty UID, the empty date, zero totals and IsDelta false.
			/// </summary>
			public PublicationInfo()
			{
				mTimesheetUid = Guid.Empty;
				mPublishedTime = DataAccessManager.EmptyDateTime;
				mTotalCost = mTotalManHours = mTotalEquipHours = 0.0;
				mIsDelta = false;
			}

			/// <summary>
			/// Copies the timesheet's current publication values.
			/// </summary>
			public PublicationInfo(Timesheet t)
			{
				mTimesheetUid = t.UID;
				mPublishedTime = t.PublishedTime;
				mTotalCost = t.TotalCost;
				mTotalManHours = t.TotalManHours;
				mTotalEquipHours = t.TotalEquipHours;
				mIsDelta = t.IsDelta;
			}
			#endregion

			#region Public methods

			/// <summary>
			/// Writes the snapshot back through the timesheet's setters, so totals change only
			/// beyond their tolerance and PublishedTime notifies PublishedDate. It then stamps
			/// LastChanged with currentTime and the current request user. A null timesheet is
			/// ignored.
			/// </summary>
			public void Update(Timesheet t, DateTime currentTime)
			{
				if (t != null)
				{
					t.PublishedTime = this.PublishedTime;
					t.TotalCost = this.TotalCost;
					t.TotalManHours = this.TotalManHours;
					t.TotalEquipHours = this.TotalEquipHours;
					t.IsDelta = this.IsDelta;
					t.LastChanged = currentTime;
					t.LastChangedBy = BusinessObjectRequestProcessor.CurrentRequestData.UserName;
				}
			}
			#endregion
		}
		#endregion
	}
}
