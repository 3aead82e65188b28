/*
 * Turns a cost item progress record and its timesheet into a serializable snapshot, and later maps
 * the stored names back to objects in a target job. CreateTimesheetInfo checks the record against
 * an optional job code and resolves the foreman and weather tag. It takes the duration as the
 * largest hour total of any one time entry and merges the timesheet and progress comments. It then
 * calls the full constructor, which copies header values gated by Options and fills the expense
 * list from timesheet details and, when enabled, timesheet expenses. RecreateWeatherTag,
 * RecreateCurrency and RecreateJobCurrency go the other way, looking up stored text in a job.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using TalvoNix.DataAccess ;
using TalvoNix.JobServices ;
using TalvoNix.ResourceServices;
using TalvoNix.UnitConversionServices;
using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.TimesheetServices
{
	[ Serializable ]
	public class DownloadedTimesheetInfo
	{
		/// <summary>
		/// Used for deserialization: strings stay null, numbers zero and IsTimesheetEmpty false,
		/// and only the expense list is created, so Expenses and AddExpense still work on an
		/// instance built this way.
		/// </summary>
		public DownloadedTimesheetInfo ()
		{
			mTimesheetUID   = Guid.Empty ;
			mItemUID        = Guid.Empty ;
			mProgressItemUID= Guid.Empty ;
			mExpenses       = new List<ExpenseInfo> ();
		}

		/// <summary>
		/// Builds an empty-timesheet placeholder that carries only the timesheet UID; the item and
		/// progress item UIDs keep their default Guid.Empty.
		/// </summary>
		public DownloadedTimesheetInfo ( Guid timesheetUID )
		{
			mTimesheetUID   = timesheetUID ;
			mIsTimesheetEmpty= true ;
			mExpenses       = new List<ExpenseInfo>() ;
		}

		/// <summary>
		/// Passes null options, which the full constructor replaces with an Options that has every
		/// flag on.
		/// </summary>
		public DownloadedTimesheetInfo ( CostItemProgress costItemProgress,double timesheetNumber,
		    string foreman, string weatherTag, DateTime periodStart, DateTime periodEnd,
		    double duration, string notes ) : this ( null,costItemProgress,timesheetNumber,
		    foreman,weatherTag,periodStart,periodEnd,duration,notes )
		{
		}
		
		public DownloadedTimesheetInfo ( Options options,CostItemProgress costItemProgress,
		    double timesheetNumber, string foreman, string weatherTag, DateTime periodStart,
		    DateTime periodEnd, double duration, string notes )
		{
			// A null options argument means all four flags are true.
			if ( options == null )
			    options = new Options () ;
			
			mJobCode         = costItemProgress.JobCode ;
			mPhaseCode       = costItemProgress.PhaseCode ;
			mIsCostItem      = costItemProgress.IsCostItem ;
			mTimesheetUID    = costItemProgress.TimesheetUID ;
			
			mTimesheetNumber = timesheetNumber ;
			mForeman         = foreman ;
			mWeatherTag      = weatherTag ;
			mPeriodStart     = periodStart ;
			mPeriodEnd       = periodEnd ;
			mNotes           = notes ;
			
			// Quantity, ManHours and EquipHours stay 0 when their flag is off, so a zero here can
			// mean the value was excluded rather than not recorded.
			if ( options.IncludeQuantityComplete )
			    mQuantity    = costItemProgress.PeriodQuantity ;
			
			if ( options.IncludeLabor )
			    mManHours    = costItemProgress.TotalManHours ;
			if ( options.IncludeEquipment )
			    mEquipHours  = costItemProgress.TotalEquipHours ;
			
			// TotalCost is copied whatever the options say, converted to its as-entered value.
			mTotalCost       = costItemProgress.GetAsEnteredTotalCostValue ( costItemProgress.TotalCost ) ;
			mCurrency        = new CurrencyInfo ( costItemProgress.Currency ) ;
			
			mDuration        = duration ;
			mIsTimesheetEmpty= false ;
			mItemUID         = costItemProgress.ItemUID ;
			mProgressItemUID = Guid.Empty ;
			
			mExpenses        = new List<ExpenseInfo>() ;
			
			// Detail rows are fetched by timesheet UID, so they cover the whole timesheet;
			// GetEmployeeTime is what pairs each row with this progress record.
			TimesheetDetailFactory factory= TimesheetDetailFactory.GetFactory() ;
			ArrayList timesheetDetails = factory.GetBusinessObjects (
			    costItemProgress.JobAttachedTo,"TimesheetUID",mTimesheetUID ) ;
			
			foreach ( TimesheetDetail timesheetDetail in timesheetDetails )
			{
				// With labor and equipment both on, every detail passes, including those with no
				// actual resource. With only one on, the detail's actual resource must be of that
				// type, and a null resource fails because the null-conditional yields null.
				// Example: labor on, equipment off, an equipment row is skipped.
				if (  (  options.IncludeLabor  &&  options.IncludeEquipment  )  ||
				    (  options.IncludeLabor  &&
				    timesheetDetail.ActualResource?.ActualResourceType == ActualResourceTypes.Labor  )  ||
				    (  options.IncludeEquipment  &&
				    timesheetDetail.ActualResource?.ActualResourceType == ActualResourceTypes.Equipment  )  )
				{
					EmployeeTime employeeTime= EmployeeTimeFactory.GetFactory().GetEmployeeTime (
					    costItemProgress,timesheetDetail ) ;
					
					// Rows with no matching time entry, or an empty one, add nothing.
					if  ( employeeTime != null  &&  !employeeTime.IsEmpty )
					    mExpenses.Add ( new ExpenseInfo ( employeeTime ) ) ;
				}
			}
			
			// Expenses are appended after all time entries, so the list holds employee and machine
			// rows first.
			if ( options.IncludeExpenses )
			{
				TimesheetExpenseFactory factory2= TimesheetExpenseFactory.GetFactory() ;
				ArrayList timesheetExpenses = factory2.GetBusinessObjects (
				    costItemProgress.JobAttachedTo,"TimesheetUID",mTimesheetUID ) ;

				foreach ( TimesheetExpense timesheetExpense in timesheetExpenses )
				{
					TimesheetExpenseDetail timesheetExpenseDetail= TimesheetExpenseDetailFactory.GetFactory().
					    GetTimesheetExpenseDetail ( costItemProgress.JobAttachedTo,timesheetExpense,costItemProgress ) ;
					
					// Only details that report CanBeDownloaded are kept.
					if  ( timesheetExpenseDetail != null  &&  timesheetExpenseDetail.CanBeDownloaded )
					    mExpenses.Add ( new ExpenseInfo ( timesheetExpenseDetail ) ) ;
				}
			}
		}
		
		/// <summary>
		/// Returns null when progress is null or empty, or when jobCode is given and differs from
		/// progress.JobCode; a null or empty jobCode accepts any job.
		/// </summary>
		public static DownloadedTimesheetInfo CreateTimesheetInfo ( Options options,
		    CostItemProgress progress,Timesheet timesheet,string jobCode )
		{
			DownloadedTimesheetInfo info= null ;
			
			if ( progress != null  &&  !progress.IsEmpty )
			{
				if ( string.IsNullOrEmpty ( jobCode )  ||  progress.JobCode == jobCode )
				{
					if ( options == null )
					    options = new DownloadedTimesheetInfo.Options () ;

					// Falls back to the progress record's timesheet; the result is used below
					// without a null check.
					if ( timesheet == null )
					    timesheet = progress.Timesheet ;
				
					WeatherTagFactory wfactory= WeatherTagFactory.GetFactory() ;
				
					Employee   foreman= timesheet.Foreman ;
					Weather weatherTag= wfactory.GetWeather ( progress.JobAttachedTo,timesheet.WeatherTagUID ) ;
				
					// Duration is the largest single entry's hours, not a sum. Example: labor
					// entries with hours 8, 2, 0 and 6, 0, 1 total 10 and 7, so the duration is
					// 10. Equipment entries count only Hours.
					double  duration  = 0.0 ;
				
					if ( options.IncludeLabor  ||  options.IncludeEquipment )
					{
						EmployeeTimeFactory factory= EmployeeTimeFactory.GetFactory() ;
						// Time entries here are fetched by the progress record's UID, unlike the
						// timesheet-wide detail fetch in the constructor.
						ArrayList times = factory.GetBusinessObjects (
						    progress.JobAttachedTo,"CostItemProgressUID",progress.UID ) ;
					
						foreach ( EmployeeTime time in times )
						{
							double hours= 0.0 ;
							ActualResource ar= time.TimesheetDetail?.ActualResource ;
						
							// Entries with no actual resource, or with a type whose flag is off,
							// contribute 0.
							if ( options.IncludeLabor  &&  ar != null  &&
							    ar.ActualResourceType == ActualResourceTypes.Labor )
							{
								hours = time.Hours ;
								hours+= time.Hours2 ;
								hours+= time.Hours3 ;
							}
							else
							if ( options.IncludeEquipment  &&  ar != null  &&
							    ar.ActualResourceType == ActualResourceTypes.Equipment )
							{
								hours = time.Hours ;
							}
						
							// Because duration starts at 0, entries with negative totals never
							// lower it.
							if ( hours > duration )
							    duration = hours ;
						}
					}
				
					string notes= timesheet.Comment ?? string.Empty ;
				
					if ( !string.IsNullOrEmpty ( progress.Comment ) )
					    notes = string.Format ( "{0}\r\n\r\n{1} {2}",notes,progress.PhaseCode,progress.Comment ) ;
				
					// A missing foreman or weather tag passes null to the constructor.
					info = new DownloadedTimesheetInfo ( options,progress,timesheet.TimesheetNumber,
					    foreman?.Name,weatherTag?.Description,timesheet.PeriodStart,timesheet.PeriodEnd,
					    duration,notes.Trim() ) ;
				}
			}

			return info ;
		}
		
		public string JobCode
		{
			get { return mJobCode ; }
			set { mJobCode = value ; }
		}
		
		public string PhaseCode
		{
			get { return mPhaseCode ; }
			set { mPhaseCode = value ; }
		}
		
		public bool IsCostItem
		{
			get { return mIsCostItem ; }
			set { mIsCostItem = value ; }
		}
		
		public Guid TimesheetUID
		{
			get { return mTimesheetUID ; }
			set { mTimesheetUID = value ; }
		}
		
		public double TimesheetNumber
		{
			get { return mTimesheetNumber ; }
			set { mTimesheetNumber = value ; }
		}
		
		public string Foreman
		{
			get { return mForeman ; }
			set { mForeman = value ; }
		}
		
		public string WeatherTag
		{
			get { return mWeatherTag ; }
			set { mWeatherTag = value ; }
		}
		
		public DateTime PeriodStart
		{
			get { return mPeriodStart ; }
			set { mPeriodStart = value ; }
		}
		
		public DateTime PeriodEnd
		{
			get { return mPeriodEnd ; }
			set { mPeriodEnd = value ; }
		}
		
		public double Quantity
		{
			get { return mQuantity ; }
			set { mQuantity = value ; }
		}
		
		public double ManHours
		{
			get { return mManHours ; }
			set { mManHours = value ; }
		}
		
		public double EquipHours
		{
			get { return mEquipHours ; }
			set { mEquipHours = value ; }
		}
		
		public double TotalCost
		{
			get { return mTotalCost ; }
			set { mTotalCost = value ; }
		}
		
		public ICurrency Currency
		{
			get { return mCurrency ; }
			set { mCurrency = value ; }
		}
		
		public double Duration
		{
			get { return mDuration ; }
			set { mDuration = value ; }
		}
		
		public string Notes
		{
			get { return mNotes ; }
			set { mNotes = value ; }
		}
		
		public bool IsTimesheetEmpty
		{
			get { return mIsTimesheetEmpty ; }
			set { mIsTimesheetEmpty = value ; }
		}
		
		public Guid ItemUID
		{
			get { return mItemUID ; }
			set { mItemUID = value ; }
		}
		
		public Guid ProgressItemUID
		{
			get { return mProgressItemUID ; }
			set { mProgressItemUID = value ; }
		}
		
		/// <summary>
		/// Builds a new array on every call, so changes to it do not reach the list; use AddExpense
		/// to add rows.
		/// </summary>
		public ExpenseInfo [] Expenses
		{
			get { return mExpenses.ToArray() ; }
		}
		
		public void AddExpense ( ExpenseInfo expenseInfo )
		{
			mExpenses.Add ( expenseInfo ) ;
		}
		
		/// <summary>
		/// Looks the weather up by its stored description text; a null WeatherTag or no match gives
		/// Guid.Empty.
		/// </summary>
		public Guid RecreateWeatherTag ( Job job )
		{
			Weather  weather = null ;
			
			if ( WeatherTag != null )
			    weather = WeatherTagFactory.GetFactory().GetWeather ( job,WeatherTag ) ;
			
			return ( weather == null ) ? Guid.Empty : weather.UID ;
		}
		
		public Currency RecreateCurrency ( Job job )
		{
			// Throws before any lookup when called off a business object thread;
			// RecreateJobCurrency itself makes no such check.
			if ( !BusinessObjectFactory.IsBusinessObjectThread )
			    throw new ApplicationException ( string.Format (
			       "Attempt to call {0}.RecreateCurrency() from a non-BO thread",GetType().FullName ) ) ;
			
			return RecreateJobCurrency ( job,mCurrency,true ) ;
		}
		
		/// <summary>
		/// Finds the job's currency by the source's name and, if none exists and createIfMissing is
		/// true, creates one from the source. A null source or an empty name returns null without
		/// any lookup.
		/// </summary>
		public static Currency RecreateJobCurrency ( Job job, ICurrency srcCurrency, bool createIfMissing )
		{
			Currency currency= null ;

			if ( srcCurrency != null  &&  !string.IsNullOrEmpty ( srcCurrency.Name ) )
			{
				CurrencyFactory factory= CurrencyFactory.GetFactory() ;

				currency = factory.GetCurrency ( job,srcCurrency.Name ) ;

				if ( currency == null  &&  createIfMissing )
				    currency = factory.CreateCurrency ( job,srcCurrency ) ;
			}
			
			return currency ;
		}
		
		/// <summary>
		/// Flags that choose which parts of a progress record are copied; the parameterless
		/// constructor turns all four on.
		/// </summary>
		[Serializable]
		public class Options
		{
			public Options ()
			    : this ( true,true,true,true )
			{
			}
			
			public Options ( bool includeLabor, bool includeEquipment, bool includeExpenses,bool includeQuantityComplete )
			{
				mIncludeLabor   = includeLabor ;
				mIncludeEquipment= includeEquipment ;
				mIncludeExpenses= includeExpenses ;
				mIncludeQuantityComplete= includeQuantityComplete ;
			}
			
			public bool IncludeLabor
			{
				get { return mIncludeLabor ; }
				set { mIncludeLabor = value ; }
			}
			
			public bool IncludeEquipment
			{
				get { return mIncludeEquipment ; }
				set { mIncludeEquipment = value ; }
			}
			
			public bool IncludeExpenses
			{
				get { return mIncludeExpenses ; }
				set { mIncludeExpenses = value ; }
			}
			
			public bool IncludeQuantityComplete
			{
				get { return mIncludeQuantityComplete ; }
				set { mIncludeQuantityComplete = value ; }
			}

			bool mIncludeLabor ;
			bool mIncludeEquipment ;
			bool mIncludeExpenses ;
			bool mIncludeQuantityComplete ;
		}
		
		string            mJobCode ;
		string            mPhaseCode ;
		bool              mIsCostItem ;
		Guid              mTimesheetUID ;
		double            mTimesheetNumber ;
		string            mForeman ;
		string            mWeatherTag ;
		DateTime          mPeriodStart ;
		DateTime          mPeriodEnd ;
		double            mQuantity ;
		double            mManHours ;
		double            mEquipHours ;
		double            mTotalCost ;
		/// <summary>
		/// Set to a CurrencyInfo built from the progress currency by the full constructor; the
		/// setter accepts any ICurrency.
		/// </summary>
		ICurrency         mCurrency ;
		string            mNotes ;
		bool              mIsTimesheetEmpty ;
		
		double            mDuration ;
		Guid              mItemUID ;
		Guid              mProgressItemUID ;
		List <ExpenseInfo>mExpenses ;
	}
}
