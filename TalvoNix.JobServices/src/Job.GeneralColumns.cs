using System;
using System.Data;

using TalvoNix.ActiveDirectoryServices;
using TalvoNix.DataAccess;
using TalvoNix.JobServices.BenchmarkServices;
using TalvoNix.NetworkServices.Common;
using TalvoNix.UnitConversionServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices
{
	#region Job

	/// <summary>
	/// Represents all the information needed to work on a job or a library job
	/// </summary>
	public partial class Job : BusinessObject, IBenchmarkJobSettings
	{
		//========================
		// Properties
		//========================

		/// <summary>
		/// Gets or sets the street address or other description indicating where the
		/// job is located.
		/// </summary>
		[DatabaseColumn("Location", SqlDbType.NVarChar, 200, HumanReadableIndex = 4)]
		public string Location
		{
			get { return GetColumnString("Location"); }
			set { SetColumnValueDirect("Location", value); }
		}

		/// <summary>
		/// Gets or sets the city part of the Geographic Location where the job is located
		/// </summary>
		[DatabaseColumn("City", SqlDbType.NVarChar, 30, HumanReadableIndex = 5)]
		public string City
		{
			get { return GetColumnString("City"); }
			set { SetColumnValueDirect("City", value); }
		}
		
		/// <summary>
		/// Gets or sets the county part of the Geographic Location where the job is located
		/// </summary>
		[DatabaseColumn("County", SqlDbType.NVarChar, 30, HumanReadableIndex = 6)]
		public string County
		{
			get { return GetColumnString("County"); }
			set { SetColumnValueDirect("County", value); }
		}
		
		/// <summary>
		/// Gets or sets the state part of the Geographic Location where the job is located
		/// </summary>
		[DatabaseColumn("State", SqlDbType.NVarChar, 30, HumanReadableIndex = 7, UsePredefinedValues = true, IsRowSpecificPredefinedValues = true, IsLimitedToPredefinedValues = false, IsLocalized = true)]
		public string State
		{
			get { return GetColumnString("State"); }
			set { SetColumnValueDirect("State", value); }
		}

		/// <summary>
		/// Gets the State text displayed in grid
		/// </summary>
		[DatabaseColumn("StateText", SqlDbType.NVarChar, 60, IsDatabaseColumn = false, IsReadOnly = true)]
		public string StateText
		{
			// This is a display-only caption built from the stored State code. It is not saved.
			get { return GeographicName.GetCaption(this.State); }
		}

		
		/// <summary>
		/// Gets or sets the country part of the Geographic Location where the job is located
		/// </summary>
		[DatabaseColumn("Country", SqlDbType.NVarChar, 50, HumanReadableIndex = 8, UsePredefinedValues = true, IsLimitedToPredefinedValues = false, IsLocalized = true)]
		public string Country
		{
			get { return GetColumnString("Country"); }
			set { SetColumnValueDirect("Country", value); }
		}

		/// <summary>
		/// Gets the Country text displayed in grid
		/// </summary>
		[DatabaseColumn("CountryText", SqlDbType.NVarChar, 60, IsDatabaseColumn = false, IsReadOnly = true)]
		public string CountryText
		{
			// This is a display-only caption built from the stored Country code. It is not saved.
			get { return GeographicName.GetCaption(this.Country); }
		}

		/// <summary>
		/// Gets or sets the latitude of where the job is located
		/// </summary>
		[DatabaseColumn("Latitude", SqlDbType.Float, 8, HumanReadableIndex = 8.01F, DecimalPrecision = DecimalPrecision.Calculated)]
		public double Latitude
		{
			get { return GetColumnDouble("Latitude"); }
			set { SetColumnValueDirect("Latitude", value); }
		}

		/// <summary>
		/// Gets or sets the longitude of where the job is located
		/// </summary>
		[DatabaseColumn("Longitude", SqlDbType.Float, 8, HumanReadableIndex = 8.02F, DecimalPrecision = DecimalPrecision.Calculated)]
		public double Longitude
		{
			get { return GetColumnDouble("Longitude"); }
			set { SetColumnValueDirect("Longitude", value); }
		}

		/// <summary>
		/// Gets or sets the contract length time for the Job
		/// </summary>
		[DatabaseColumn("ContractDuration", SqlDbType.Float, 8, HumanReadableIndex = 13, DecimalPrecision = DecimalPrecision.Calculated)]
		public double ContractDuration
		{
			get { return GetColumnDouble("ContractDuration"); }
			set { SetColumnValueDirect("ContractDuration", value); }
		}

		/// <summary>
		/// Gets or sets the contract duration time measure for the Job.
		/// </summary>
		[DatabaseColumn("TimeMeasure", SqlDbType.NVarChar, 50, HumanReadableIndex = 14, UsePredefinedValues = true, IsLocalized = true, IsDisplayedInLookUpEdit = false)]
		public string TimeMeasure
		{
			get { return GetColumnString("TimeMeasure"); }
			set { SetColumnValueDirect("TimeMeasure", value); }
		}

		/// <summary>
		/// Gets or sets the forecast start date for the Job.
		/// </summary>
		[DatabaseColumn("FcastStart", SqlDbType.DateTime, 8, HumanReadableIndex = 15, UseDateTimeEditor = true, IsDateOnly = true)]
		public DateTime ForecastStart
		{
			get { return GetColumnDateTime("FcastStart"); }
			set
			{
				// Recomputes Duration only when the stored start really changed. Writing the same
				// value does not fire the cascade.
				if (SetColumnValueDirect("FcastStart", value))
				{
					UpdateDuration();
				}
			}
		}

		/// <summary>
		/// Gets or sets the forecast finish date for the Job.
		/// </summary>
		[DatabaseColumn("FcastFinish", SqlDbType.DateTime, 8, HumanReadableIndex = 16, UseDateTimeEditor = true, IsDateOnly = true)]
		public DateTime ForecastFinish
		{
			get { return GetColumnDateTime("FcastFinish"); }
			set
			{
				// Same rule as ForecastStart. A new finish date recomputes Duration, which then
				// sets ForecastFinish to the value it already holds, so nothing more happens.
				if (SetColumnValueDirect("FcastFinish", value))
				{
					UpdateDuration();
				}
			}
		}

		/// <summary>
		/// Keeps Duration equal to the day span between ForecastStart and ForecastFinish. It is
		/// called only when one of the two dates actually changed.
		/// </summary>
		private void UpdateDuration()
		{
			// If either date is empty the span means nothing, so Duration is reset to 0 rather
			// than computed from the empty value.
			if (DataAccessManager.EmptyDateTime.Equals(this.ForecastStart) || DataAccessManager.EmptyDateTime.Equals(this.ForecastFinish))
			{
				this.Duration = 0;
			}
			else
			{
				// Whole and fractional days both count: a start and finish 36 hours apart give a
				// Duration of 1.5.
				this.Duration = this.ForecastFinish.Subtract(this.ForecastStart).TotalDays;
			}
		}

		/// <summary>
		/// Gets or sets the forecast duration for the Job.
		/// </summary>
		[DatabaseColumn("Duration", SqlDbType.Float, 8, HumanReadableIndex = 17, DecimalPrecision = DecimalPrecision.Calculated)]
		public double Duration
		{
			get { return GetColumnDouble("Duration"); }
			set
			{
				// Duration and ForecastFinish set each other. The cycle ends because each setter
				// acts only when SetColumnValueDirect reports a change, and recomputing the finish
				// gives back the same Duration.
				if (SetColumnValueDirect("Duration", value))
				{
					// With no start date there is nothing to measure from, so ForecastFinish is
					// left alone and only Duration is stored.
					if (!DataAccessManager.EmptyDateTime.Equals(this.ForecastStart))
					{
						this.ForecastFinish = this.ForecastStart.AddDays(this.Duration);
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the bid date for the Job.
		/// </summary>
		[DatabaseColumn("BidDate", SqlDbType.DateTime, 8, HumanReadableIndex = 18, UseDateTimeEditor = true, IsDateOnly = true)]
		public DateTime BidDate
		{
			get { return GetColumnDateTime("BidDate"); }
			set { SetColumnValueDirect("BidDate", value); }
		}

		/// <summary>
		/// Gets or sets the time of day the bid is due for the Job.
		/// </summary>
		[DatabaseColumn("BidTime", SqlDbType.DateTime, 8, IsTimeOnly = true, HumanReadableIndex = 19)]
		public DateTime BidTime
		{
			get { return GetColumnDateTime("BidTime"); }
			set { SetColumnValueDirect("BidTime", value); }
		}

		/// <summary>
		/// Gets or sets the bid location for the Job.
		/// </summary>
		/// <remarks>
		/// Valid values for this property are stored in the Constants table
		/// under the category "BidLocation."
		/// </remarks>
		/// <seealso cref="TalvoNix.JobServices.Constant"/>
		[DatabaseColumn("BidLocation", SqlDbType.NVarChar, 50, HumanReadableIndex = 21, IsDisplayedInLookUpEdit = false)]
		public string BidLocation
		{
			get { return GetColumnString("BidLocation"); }
			set { SetColumnValueDirect("BidLocation", value); }
		}

		/// <summary>
		/// Gets or sets how bids for the Job will be opened, electronically or manually
		/// </summary>
		/// <remarks>
		/// Valid values are stored in the Constants table under the category
		/// "OpeningType."
		/// </remarks>
		/// <seealso cref="JobServices.Constant"/>
		[DatabaseColumn("OpeningType", SqlDbType.NVarChar, 50, HumanReadableIndex = 23, IsDisplayedInLookUpEdit = false)]
		public string OpeningType
		{
			get { return GetColumnString("OpeningType"); }
			set { SetColumnValueDirect("OpeningType", value); }
		}

		/// <summary>
		/// Gets or sets what type of proposal is needed for this Job
		/// </summary>
		[DatabaseColumn("ProposalType", SqlDbType.NVarChar, 50, HumanReadableIndex = 24, IsDisplayedInLookUpEdit = false)]
		public string ProposalType
		{
			get { return GetColumnString("ProposalType"); }
			set { SetColumnValueDirect("ProposalType", value); }
		}

		/// <summary>
		/// Gets or sets the number of plan holders for the Job.
		/// </summary>
		[DatabaseColumn("PlanHolders", SqlDbType.Float, 8, HumanReadableIndex = 25, DecimalPrecision = DecimalPrecision.Calculated, IsDisplayedInLookUpEdit = false)]
		public double PlanHolders
		{
			get { return GetColumnDouble("PlanHolders"); }
			set { SetColumnValueDirect("PlanHolders", value); }
		}

		/// <summary>
		/// Estimated prices from the owner for the Job.
		/// </summary>
		[DatabaseColumn("OwnersEstimate", SqlDbType.Float, 8, HumanReadableIndex = 22, DecimalPrecision = DecimalPrecision.Integer, FieldFormat = FieldFormat.Currency, IsDisplayedInLookUpEdit = false)]
		[ViewDependentColumn("OwnersEstimate", ViewDependency.Currency)]
		public double OwnersEstimate
		{
			get { return GetColumnDouble("OwnersEstimate"); }
			set { SetColumnValueDirect("OwnersEstimate", value); }
		}
		
		/// <summary>
		/// Liquid damages for the Job.
		/// </summary>
		[DatabaseColumn("LiquidDamages", SqlDbType.Float, 8, HumanReadableIndex = 26, DecimalPrecision = DecimalPrecision.Integer, FieldFormat = FieldFormat.Currency, IsDisplayedInLookUpEdit = false)]
		[ViewDependentColumn("LiquidDamages", ViewDependency.Currency)]
		public double LiquidDamages
		{
			get { return GetColumnDouble("LiquidDamages"); }
			set { SetColumnValueDirect("LiquidDamages", value); }
		}

		/// <summary>
		/// Unemployment/Government charges for the Job.
		/// </summary>
		[DatabaseColumn("StandardTax", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Calculated)]
		public double StandardTax
		{
			get { return GetColumnDouble("StandardTax"); }
			set { SetColumnValueDirect("StandardTax", value); }
		}

		/// <summary>
		/// Work hours per labor burden shift for the Job.
		/// </summary>
		[DatabaseColumn("WorkHoursPerShift", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
		public double WorkHoursPerShift
		{
			get { return GetColumnDouble("WorkHoursPerShift"); }
			set
			{
				if (SetColumnValueDirect("WorkHoursPerShift", value))
				{
					// The bubble help is shown only when the value really changed. The first
					// argument tells it whether work hours or pay hours changed.
					ShowWorkPayHoursBubbleHelp(true, value);
				}
			}
		}

		/// <summary>
		/// Pay hours per labor burden shift for the Job.
		/// </summary>
		[DatabaseColumn("PayHoursPerShift", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
		public double PayHoursPerShift
		{
			get { return GetColumnDouble("PayHoursPerShift"); }
			set
			{
				if (SetColumnValueDirect("PayHoursPerShift", value))
				{
					// Same as WorkHoursPerShift, with false marking pay hours.
					ShowWorkPayHoursBubbleHelp(false, value);
				}
			}
		}

		/// <summary>
		/// Number of shifts per day for the Job.
		/// </summary>
		[DatabaseColumn("ShiftsPerDay", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
		public double ShiftsPerDay
		{
			get { return GetColumnDouble("ShiftsPerDay"); }
			set { SetColumnValueDirect("ShiftsPerDay", value); }
		}

		/// <summary>
		/// Number of work days per week for the Job.
		/// </summary>
		[DatabaseColumn("DaysPerWeek", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
		public double DaysPerWeek
		{
			get { return GetColumnDouble("DaysPerWeek"); }
			set { SetColumnValueDirect("DaysPerWeek", value); }
		}

		/// <summary>
		/// Ownership time of equipment attached to this Job
		/// </summary>
		[DatabaseColumn("Ownership", SqlDbType.Float, 8)]
		public double Ownership
		{
			get { return GetColumnDouble("Ownership"); }
			set { SetColumnValueDirect("Ownership", value); }
		}

		/// <summary>
		/// Operation time of equipment attached to this Job
		/// </summary>
		[DatabaseColumn("Operation", SqlDbType.Float, 8)]
		public double Operation
		{
			get { return GetColumnDouble("Operation"); }
			set { SetColumnValueDirect("Operation", value); }
		}

		/// <summary>
		/// Sets one of the three related wage-scale columns, then validates and rewrites all three
		/// as a set. driverIndex is zero-based, but the column suffix is one-based: index 1 writes
		/// "WageScale2".
		/// </summary>
		private void UpdateWageScales(string baseColumnName, int driverIndex, double value)
		{
			double[] wageScales = null;
			IRequest undoRequest = null;

			// The snapshot for undo is taken only for an ordinary change. When the current request
			// is itself an undo (UndoOfRequestUID set), no new undo is registered, so undoing does
			// not stack another undo.
			if(BusinessObjectFactory.CurrentColumnChangeRequest != null &&
				BusinessObjectFactory.CurrentColumnChangeRequest.UndoOfRequestUID == Guid.Empty)
			{
				// add undo request to wage scale request specifically
				wageScales = new double[] {this.WageScale1, this.WageScale2, this.WageScale3};
				undoRequest = BusinessObjectFactory.GetWorkRequest(new Job[] { mJob }, this, "SetWageScales", false, true, false, false, "Undo setting Wage Scales on " + this.ReadableCode, null, new object[] {baseColumnName, wageScales});
			}
			// Nothing is registered or validated unless the column value actually changed.
			if (SetColumnValueDirect(baseColumnName + (driverIndex + 1), value))
			{
				if(undoRequest != null)
				{
					// The custom undo is attached to the current request, so undoing that request
					// replays SetWageScales with the earlier values.
					this.mFactory.OnUndoCustomWorkRequest(this.mJob, BusinessObjectFactory.CurrentRequest.UID, undoRequest);
				}

				// The three values are re-read from the columns after the write, so the array
				// holds the new value beside the untouched other two.
				wageScales = new double[] {this.GetColumnDouble(baseColumnName + "1"), 
					this.GetColumnDouble(baseColumnName + "2"), this.GetColumnDouble(baseColumnName + "3")};
							
				// Validation runs on the whole set of three with the edited position, and the
				// result is written back in full. Any value it adjusts in the array is stored as
				// well.
				JobValidationUtilities.ValidateWageScale(driverIndex, wageScales);
				SetWageScales(baseColumnName, wageScales);
			}

		}

		/// <summary>
		/// Writes the array back into columns baseColumnName + "1" onward. The array length decides
		/// how many columns are written, so callers pass exactly three.
		/// </summary>
		private void SetWageScales(string baseColumnName, double[] wageScales)
		{
			for(int i = 0; i < wageScales.Length; i++)
			{
				SetColumnValueDirect(baseColumnName + (i + 1) ,wageScales[i]);
			}
		}

		/// <summary>
		/// Gets or sets the wage scale #1 for the Job.
		/// </summary>
		[DatabaseColumn("WageScale1", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.CostSummary)]
		public double WageScale1
		{
			get { return GetColumnDouble("WageScale1"); }
			set { UpdateWageScales("WageScale", 0, value); }
		}

		/// <summary>
		/// Gets or sets the wage scale #2 for the Job.
		/// </summary>
		[DatabaseColumn("WageScale2", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.CostSummary)]
		public double WageScale2
		{
			get { return GetColumnDouble("WageScale2"); }
			set { UpdateWageScales("WageScale", 1, value); }
		}

		/// <summary>
		/// Gets or sets the wage scale #3 for the Job.
		/// </summary>
		[DatabaseColumn("WageScale3", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.CostSummary)]
		public double WageScale3
		{
			get { return GetColumnDouble("WageScale3"); }
			set { UpdateWageScales("WageScale", 2, value); }
		}

		/// <summary>
		/// Gets the JobNotes object associated with this Job.
		/// </summary>
		/// <returns>The JobNotes object associated with this job.</returns>
		/// <remarks>
		/// If any JobNotes are already loaded, they are returned. Otherwise a
		/// JobNotes object is loaded from the database.
		/// </remarks>
		public JobNotes GetNotes()
		{
			// Goes through the factory each time, so the notes are not cached on the job itself.
			return JobNotesFactory.GetFactory().GetJobNotes(this);
		}

		/// <summary>
		/// Convenient access to the notes associated with this Job.
		/// </summary>
		[DatabaseColumn("Notes", SqlDbType.NVarChar, 4000, IsDatabaseColumn = false, HumanReadableIndex = 30)]
		public string Notes
		{
			get
			{
				// Notes live in a separate JobNotes object, not in a column of this row.
				JobNotes notes = this.GetNotes();
				// Returns null when no JobNotes object is available.
				return (notes != null) ? notes.Notes : null;
			}
			set
			{
				JobNotes notes = this.GetNotes();
				// With no JobNotes object the value is dropped silently and no update is raised.
				if (notes != null)
				{
					string oldValue = notes.Notes;
					notes.Notes = value;
					// The update is raised by hand, because notes are not set through
					// SetColumnValueDirect.
					OnBusinessObjectUpdated("Notes", oldValue, notes.Notes);
				}
			}
		}

		/// <summary>
		/// Gets or sets the task of overhead application for calculating MBE.
		/// </summary>
		[DatabaseColumn("MBE", SqlDbType.Float, 8, HumanReadableIndex = 31, DecimalPrecision = DecimalPrecision.Calculated, IsDisplayedInLookUpEdit = false, IsCaptionDynamic = true)]
		public double MBE
		{
			get { return GetColumnDouble("MBE"); }
			set { SetColumnValueDirect("MBE", value); }
		}
		
		/// <summary>
		/// Gets or sets the task of overhead application for calculating WBE.
		/// </summary>
		[DatabaseColumn("WBE", SqlDbType.Float, 8, HumanReadableIndex = 32, DecimalPrecision = DecimalPrecision.Calculated, IsDisplayedInLookUpEdit = false, IsCaptionDynamic = true)]
		public double WBE
		{
			get { return GetColumnDouble("WBE"); }
			set { SetColumnValueDirect("WBE", value); }
		}
		
		/// <summary>
		/// Gets or sets the task of overhead application for calculating DBE.
		/// </summary>
		[DatabaseColumn("DBE", SqlDbType.Float, 8, HumanReadableIndex = 33, DecimalPrecision = DecimalPrecision.Calculated, IsDisplayedInLookUpEdit = false, IsCaptionDynamic = true)]
		public double DBE
		{
			get { return GetColumnDouble("DBE"); }
			set { SetColumnValueDirect("DBE", value); }
		}
		
		/// <summary>
		/// Gets or sets the task of overhead application for calculating OBE1.
		/// </summary>
		[DatabaseColumn("OBE1", SqlDbType.Float, 8, HumanReadableIndex = 34.01f, DecimalPrecision = DecimalPrecision.Calculated, IsDisplayedInLookUpEdit = false, IsCaptionDynamic = true)]
		public double OBE1
		{
			get { return GetColumnDouble("OBE1"); }
			set { SetColumnValueDirect("OBE1", value); }
		}
		
		/// <summary>
		/// Gets or sets the task of overhead application for calculating OBE2.
		/// </summary>
		[DatabaseColumn("OBE2", SqlDbType.Float, 8, HumanReadableIndex = 34.02f, DecimalPrecision = DecimalPrecision.Calculated, IsDisplayedInLookUpEdit = false, IsCaptionDynamic = true)]
		public double OBE2
		{
			get { return GetColumnDouble("OBE2"); }
			set { SetColumnValueDirect("OBE2", value); }
		}
		
		/// <summary>
		/// Gets or sets the task of overhead application for calculating OBE3.
		/// </summary>
		[DatabaseColumn("OBE3", SqlDbType.Float, 8, HumanReadableIndex = 34.03f, DecimalPrecision = DecimalPrecision.Calculated, IsDisplayedInLookUpEdit = false, IsCaptionDynamic = true)]
		public double OBE3
		{
			get { return GetColumnDouble("OBE3"); }
			set { SetColumnValueDirect("OBE3", value); }
		}
		
		/// <summary>
		/// Gets or sets the task of overhead application for calculating OBE4.
		/// </summary>
		[DatabaseColumn("OBE4", SqlDbType.Float, 8, HumanReadableIndex = 34.04f, DecimalPrecision = DecimalPrecision.Calculated, IsDisplayedInLookUpEdit = false, IsCaptionDynamic = true)]
		public double OBE4
		{
			get { return GetColumnDouble("OBE4"); }
			set { SetColumnValueDirect("OBE4", value); }
		}
		
		/// <summary>
		/// Gets or sets the task of overhead application for calculating OBE5.
		/// </summary>
		[DatabaseColumn("OBE5", SqlDbType.Float, 8, HumanReadableIndex =  34.05f, DecimalPrecision = DecimalPrecision.Calculated, IsDisplayedInLookUpEdit = false, IsCaptionDynamic = true)]
		public double OBE5
		{
			get { return GetColumnDouble("OBE5"); }
			set { SetColumnValueDirect("OBE5", value); }
		}
		
		/// <summary>
		/// Gets or sets the task of overhead application for calculating OBE6.
		/// </summary>
		[DatabaseColumn("OBE6", SqlDbType.Float, 8, HumanReadableIndex = 34.06f, DecimalPrecision = DecimalPrecision.Calculated, IsDisplayedInLookUpEdit = false, IsCaptionDynamic = true)]
		public double OBE6
		{
			get { return GetColumnDouble("OBE6"); }
			set { SetColumnValueDirect("OBE6", value); }
		}
		
		/// <summary>
		/// Gets or sets the task of overhead application for calculating OBE7.
		/// </summary>
		[DatabaseColumn("OBE7", SqlDbType.Float, 8, HumanReadableIndex = 34.07f, DecimalPrecision = DecimalPrecision.Calculated, IsDisplayedInLookUpEdit = false, IsCaptionDynamic = true)]
		public double OBE7
		{
			get { return GetColumnDouble("OBE7"); }
			set { SetColumnValueDirect("OBE7", value); }
		}

		/// <summary>
		/// Gets or sets whether or not the Pay Item list for this Job is locked.
		/// </summary>
		[DatabaseColumn("PayItemLocked", SqlDbType.Bit, 1)]
		public bool PayItemLocked
		{
			get { return this.GetColumnBool("PayItemLocked"); }
			set { this.SetColumnValueDirect("PayItemLocked", value); }
		}

		/// <summary>
		/// Gets or sets the version of the application that was used to make this job. For
		/// certain significant updates, we have to run a job update process to update
		/// the job to be compatible with the current version. We use this to record
		/// what version is used to create the job, and whether it is necessary to
		/// run job update when opening a job in a newer version.
		/// </summary>
		[DatabaseColumn("AppVersion", SqlDbType.NVarChar, 50, IsReadOnly = true, HumanReadableIndex = 9999f)]
		public string AppVersion
		{
			get { return GetColumnString("AppVersion"); }
			set { this.SetColumnValueDirect("AppVersion", value); }
		}

		/// <summary>
		/// Gets or sets the UID of the Contact associated with this job.
		/// </summary>
		[DatabaseColumn("RFQContactUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 28, UseLibraryJobInPickRegister = true, FactoryName = "TalvoNix.ResourceServices.ContactFactory", IsPickSettingColumnValue = true, IsDisplayedInLookUpEdit = false, PickRegisterImageName = "AddressBook.svg")]
		public Guid RFQContactUID
		{
			get { return GetColumnGuid("RFQContactUID"); }
			set { SetColumnValueDirect("RFQContactUID", value); }
		}

		/// <summary>
		/// Gets or sets the UID of the Contact associated with this job.
		/// </summary>
		[DatabaseColumn("EngineerUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 10, UseLibraryJobInPickRegister = true, FactoryName = "TalvoNix.ResourceServices.ContactFactory", IsPickSettingColumnValue = true, IsDisplayedInLookUpEdit = false, PickRegisterImageName = "AddressBook.svg")]
		public Guid EngineerUID
		{
			get { return GetColumnGuid("EngineerUID"); }
			set { SetColumnValueDirect("EngineerUID", value); }
		}
		
		/// <summary>
		/// Gets or sets the UID of the Contact associated with this job.
		/// </summary>
		[DatabaseColumn("ArchitectUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 12, UseLibraryJobInPickRegister = true, FactoryName = "TalvoNix.ResourceServices.ContactFactory", IsPickSettingColumnValue = true, IsDisplayedInLookUpEdit = false, PickRegisterImageName = "AddressBook.svg")]
		public Guid ArchitectUID
		{
			get { return GetColumnGuid("ArchitectUID"); }
			set { SetColumnValueDirect("ArchitectUID", value); }
		}

		/// <summary>
		/// Gets or sets the UID of the Contact associated with this job.
		/// </summary>
		[DatabaseColumn("OwnerUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 11, UseLibraryJobInPickRegister = true, FactoryName = "TalvoNix.ResourceServices.ContactFactory", IsPickSettingColumnValue = true, IsDisplayedInLookUpEdit = false, PickRegisterImageName = "AddressBook.svg")]
		public Guid OwnerUID
		{
			get { return GetColumnGuid("OwnerUID"); }
			set { SetColumnValueDirect("OwnerUID", value); }
		}
		
		/// <summary>
		/// Gets or sets the UID of the Contact associated with this job.
		/// </summary>
		[DatabaseColumn("EstimatorUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 20, UseLibraryJobInPickRegister = true, FactoryName = "TalvoNix.ResourceServices.ContactFactory", IsPickSettingColumnValue = true, IsDisplayedInLookUpEdit = false, PickRegisterImageName = "AddressBook.svg")]
		public Guid EstimatorUID
		{
			get { return GetColumnGuid("EstimatorUID"); }
			set { SetColumnValueDirect("EstimatorUID", value); }
		}

		/// <summary>
		/// Gets or sets the UID of the Contact associated with this job.
		/// </summary>
		[DatabaseColumn("CertificationAuthorityUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 30, UseLibraryJobInPickRegister = true, FactoryName = "TalvoNix.ResourceServices.ContactFactory", IsPickSettingColumnValue = true, IsDisplayedInLookUpEdit = false, PickRegisterImageName = "AddressBook.svg")]
		public Guid CertificationAuthorityUID
		{
			get { return GetColumnGuid("CertificationAuthorityUID"); }
			set { SetColumnValueDirect("CertificationAuthorityUID", value); }
		}

		/// <summary>
		/// Gets or sets whether or not the data source has been preserved on consolidation.
		/// </summary>
		/// <value><c>True</c> if we preserved original data source; otherwise <c>false</c>.</value>
		[DatabaseColumn("PreserveOriginalDataSource", SqlDbType.Bit, 1)]
		public bool PreserveOriginalDataSource
		{
			get { return GetColumnBool("PreserveOriginalDataSource"); }
			set { SetColumnValueDirect("PreserveOriginalDataSource", value); }
		}

		/// <summary>
		/// Gets or sets the number of decimal places to use for pay item dollar fields
		/// </summary>
		/// <value>The number of decimal places to use for pay item dollar fields.</value>
		[DatabaseColumn("PricePrecision", SqlDbType.Int, 4)]
		public int PricePrecision
		{
			get { return GetColumnInt("PricePrecision"); }
			set { SetColumnValueDirect("PricePrecision", value); }
		}

		/// <summary>
		/// Defines the Unit of Measure that is used to calculate quantity flags.
		/// </summary>
		[DatabaseColumn("UMUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 27, UseLibraryJobInPickRegister = true, FactoryName = "TalvoNix.UnitConversionServices.UnitOfMeasureFactory", IsDisplayedInLookUpEdit = false)]
		public Guid UMUID
		{
			get { return GetColumnGuid("UMUID"); }
			set { SetColumnValueDirect("UMUID", value); }
		}

		/// <summary>
		/// Indicates whether or not this job is tracking changes
		/// WARNING!  Removing the SetColumnValueDirect method on the TrackingChanges
		/// Property would be a very bad thing and would cause several more bugs!
		/// </summary>
		public bool IsTrackingChanges
		{
			// Library jobs never track changes, even if the stored flag is set.
			get { return CanTrackChanges && TrackingChanges; }
		}

		/// <summary>
		/// Indicates whether a job is allowed to track changes;
		/// </summary>
		public bool CanTrackChanges
		{
			// Only non-library jobs may track changes.
			get { return !IsLibraryJob; }
		}

		/// <summary>
		/// Indicates whether or not this job is tracking changes.
		/// </summary>
		[DatabaseColumn("TrackingChanges", SqlDbType.Bit, 1)]
		public bool TrackingChanges
		{
			get { return GetColumnBool("TrackingChanges"); }
			set { SetColumnValueDirect("TrackingChanges", value); }
		}

		/// <summary>
		/// Indicates whether or not the quantity flag is functioning.
		/// </summary>
		[DatabaseColumn("IsQuantityFlagActive", SqlDbType.Bit, 1)]
		public bool IsQuantityFlagActive
		{
			get { return GetColumnBool("IsQuantityFlagActive"); }
			set { SetColumnValueDirect("IsQuantityFlagActive", value); }
		}

		/// <summary>
		/// Indicates whether or not the job is restricted to the current user
		/// </summary>
		[DatabaseColumn("RestrictAccess", SqlDbType.Bit, 1)]
		public bool RestrictAccess
		{
			// On a cloud deployment access is never reported as restricted, whatever the stored
			// column holds.
			get { return !AppConfiguration.Instance.IsCloudDeployment && GetColumnBool("RestrictAccess"); }
			set 
			{
                if (SetColumnValueDirect("RestrictAccess", value))
                {
                    // This reads the property rather than the new value, so on a cloud deployment
                    // the getter returns false and no user is added.
                    if (RestrictAccess)
                    {
                        // When access becomes restricted, the current user is added to the job's
                        // users so the person turning it on keeps access.
                        DirectoryEntryInfo userDirectory = BusinessObjectFactory.CurrentBusinessRequest.UserInfo;
                        if (userDirectory != null)
                        {
                            DirectoryEntryInfo[] directoryEntryInfos = new DirectoryEntryInfo[] { userDirectory };

                            // add back to database if user authentication required
                            IRequest userRequest = UserFactory.GetFactory().AddUsers(this, directoryEntryInfos, directoryEntryInfos[0]);
                            // The user addition is registered as an undo step on the current
                            // request, so undoing the restriction also removes the added user.
                            if (userRequest != null)
                            {
                                this.mFactory.OnUndoCustomWorkRequest(this.mJob, BusinessObjectFactory.CurrentRequest.UID, userRequest);
                            }
                        }
                    }
                }
			}
		}

		/// <summary>
		/// Indicates whether bid wizard be accessed for this job.
		/// </summary>
		[DatabaseColumn("AllowAccessBidWizard", SqlDbType.Bit, 1, IsDatabaseColumn = false)]
		public bool AllowAccessBidWizard
		{
			// This is the inverse of RestrictAccessBidWizard. Setting it goes through that
			// property, so change notification happens there.
			get { return !RestrictAccessBidWizard; }
			set { RestrictAccessBidWizard = !value; }
		}

		/// <summary>
		/// Indicates whether Bid wizard access is restricted
		/// </summary>
		[DatabaseColumn("RestrictAccessBidWizard", SqlDbType.Bit, 1)]
		public bool RestrictAccessBidWizard
		{
			get { return GetColumnBool("RestrictAccessBidWizard"); }
			set
			{
				// AllowAccessBidWizard is derived and not stored, so its change is raised here by
				// hand for any listeners bound to it.
				SetColumnValueDirect("RestrictAccessBidWizard", value);
				OnBusinessObjectUpdated("AllowAccessBidWizard", RestrictAccessBidWizard);
			}
		}
		
		/// <summary>
		/// Gets or sets the user id of the job creator so that we can consider it in changelog
		/// even if restricted.
		/// </summary>
		[DatabaseColumn("CreatorUserName", SqlDbType.NVarChar, 50, HumanReadableIndex = 99.1f, IsReadOnly = true)]
		public string CreatorUserName
		{
			get { return GetColumnString("CreatorUserName"); }
            set { SetColumnValueDirect("CreatorUserName", value); }
		}

        /// <summary>
        /// Gets or sets the source job Code. 
        /// </summary>
        [DatabaseColumn("SourceJobCode", SqlDbType.NVarChar, 200, HumanReadableIndex = 99.2f, IsReadOnly = true)]
        public string SourceJobCode
        {
            get { return GetColumnString("SourceJobCode"); }
            set { SetColumnValueDirect("SourceJobCode", value); }
        }


		/// <summary>
		/// Gets or sets a value indicating whether job password is to be used.
		/// </summary>
		/// <value><c>true</c> if password protection is enabled; otherwise, <c>false</c>.</value>
		[DatabaseColumn("IsProtectionEnabled", SqlDbType.Bit, 1)]
		public bool IsProtectionEnabled
		{
			// As with RestrictAccess, protection is always reported off on a cloud deployment.
			get { return !AppConfiguration.Instance.IsCloudDeployment && GetColumnBool("IsProtectionEnabled"); }
			set { this.SetColumnValueDirect("IsProtectionEnabled", value); }
		}

		/// <summary>
		/// Gets job's IsProtectionEnabled
		/// </summary>
		/// <param name="code">The job's code.</param>
		public static bool GetIsProtectionEnabled(string code)
		{
			// Returns false when no job with this code is found, as well as when protection is
			// off.
			Job job = JobFactory.GetFactory().GetJob(code);
			return job != null && job.IsProtectionEnabled;
		}

		/// <summary>
		/// Gets or sets the job password
		/// </summary>
		/// <value>The password.</value>
		[DatabaseColumn("ProtectionPassword", SqlDbType.NVarChar, 75, EnablingProperty="IsProtectionEnabled", IsPassword = true)]
		public string ProtectionPassword
		{
			// Returns the decrypted value. Any reader of the raw column sees only the encrypted
			// text.
			get { return ConfigUtils.Decrypt(GetColumnString("ProtectionPassword"), UnnamedVariable); }
			set
			{
				// The column holds only the encrypted form. The getter decrypts with the same
				// UnnamedVariable, so both must stay in step or stored passwords cannot be read
				// back.
				string storedValue = ConfigUtils.Encrypt(value, UnnamedVariable);  // don't store in plaintext
				SetColumnValueDirect("ProtectionPassword", storedValue);
			}
		}

        /// <summary>
        /// Indicates whether or not Job maintains the CBS structure use in Schedule 
        /// </summary>
        /// <value>value indicates whether or not Job maintains the CBS structure use in Schedule</value>
        [DatabaseColumn("IsMaintainingCBSStructure", SqlDbType.Bit, 1)]
        public bool IsMaintainingCBSStructure
        {
            get { return GetColumnBool("IsMaintainingCBSStructure"); }
            set { this.SetColumnValueDirect("IsMaintainingCBSStructure", value); }
        }

        /// <summary>
        /// Indicates whether or not Job maintains the CBS structure use in Schedule
        /// </summary>
        /// <param name="jobCode">of Job to find</param>
        /// <returns>whether the job exists and maintains the CBS structure</returns>
        public static bool GetIsMaintainingCBSStructure(string jobCode)
        {
            // Returns false when no job with this code is found.
            Job job = JobFactory.GetFactory().GetJob(jobCode);
            return job != null && job.IsMaintainingCBSStructure;
        }

        /// <summary>
        /// Gets or sets the level at which CBS structure is maintained
        /// </summary>
        /// <value> value indicates whether or not Job maintains the CBS structure use in Schedule</value>
        [DatabaseColumn("MaintainCBSLevel", SqlDbType.Int, 4, EnablingProperty = "IsMaintainingCBSStructure")]
        public int MaintainCBSLevel
        {
            get { return GetColumnInt("MaintainCBSLevel"); }
            set { this.SetColumnValueDirect("MaintainCBSLevel", value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether calculated labor days should change when
        /// operator or driver man amounts are adjusted.  This property is commonly called
        /// the restrict duration control.
        /// </summary>
        /// <value><c>true</c> if days are expected to change when man amounts change; otherwise, <c>false</c>.</value>
        [DatabaseColumn("IsChangeDaysWhenManCountChanges", SqlDbType.Bit, 1)]
        public bool IsChangeDaysWhenManCountChanges
        {
            get { return GetColumnBool("IsChangeDaysWhenManCountChanges"); }
            set { this.SetColumnValueDirect("IsChangeDaysWhenManCountChanges", value); }
        }

		/// <summary>
		/// Overrides CanUndoColumnChangeRequest to add checks for the Default Currency
		/// </summary>
		public override bool CanUndoColumnChangeRequest(ColumnChangeRequest request, ColumnChangeInfo changeInfo)
		{
			
			string columnName = request.GetColumnName(changeInfo);
			// An undo that would put back a currency is refused when that currency UID no longer
			// maps to a name, for example after it was removed from the job.
			if (columnName == "DefaultCurrencyUID" ||
				columnName == "ScheduleCurrencyUID")
			{
				// An empty or null proposed value is not checked here and falls through to the
				// base rule.
				if (!Guid.Empty.Equals(changeInfo.mProposedValue) &&
					changeInfo.mProposedValue != null)
				{
					return (!string.IsNullOrEmpty(GetCurrencyName((Guid)changeInfo.mProposedValue)));
				}
			}
			
			// The same rule applies to the maintenance labor assembly. Undo is allowed only if the
			// UID still resolves to an assembly code.
			if (columnName == "DefaultMaintenanceLaborAssemblyUID")
			{
				if(!Guid.Empty.Equals(changeInfo.mProposedValue) &&
					changeInfo.mProposedValue != null)
				{
					return (!string.IsNullOrEmpty(GetResourceAssemblyCode((Guid)changeInfo.mProposedValue)));
				}			
			}

			return base.CanUndoColumnChangeRequest(request, changeInfo);
		}

		/// <summary>
		/// Get/Set the DefaultCurrencyUID from database.
		/// </summary>
		/// <value><see cref="Guid"/> of Currency used as default.</value>
		[DatabaseColumn("DefaultCurrencyUID", SqlDbType.UniqueIdentifier, 16, IsDatabaseColumn = false, FactoryName = "TalvoNix.UnitConversionServices.CurrencyFactory",IsNullAllowed = false,IsCurrencyColumn = true)]
		public Guid DefaultCurrencyUID
		{
			// The currency is stored by name, not UID, so this UID is looked up from the name each
			// time it is read.
			get {return this.GetCurrencyUid(this.DefaultCurrencyName);}
			set
			{
				// A name already given by the user for this request takes precedence over the name
				// looked up from the UID that was passed in.
				object dialogResult = BusinessObjectFactory.GetUserResponse(DefaultCurrencyNameResponseCode);
				this.SetDefaultCurrencyName(dialogResult as string ?? GetCurrencyName(value));
			}
		}

		/// <summary>
		/// Gets the currency UID given the name of the currency
		/// Allow multiple CurrencyName to be available to UnitConversion so as to avoid wrong conversion
		/// </summary>
		private Guid GetCurrencyUid(string currencyName)
		{
			// A null or empty name gives Guid.Empty.
			if (!string.IsNullOrEmpty(currencyName))
			{
				// A loaded job resolves the name through the currency factory, in the context of
				// this job.
				if (this.IsLoaded)
				{
					Currency currency = CurrencyFactory.GetFactory().GetCurrency(this, currencyName);

					if (currency != null)
					{
						return currency.UID;
					}
				}
				else if (DataAccessManager.IsDatabaseAttached(this.Code))
				{
					DataTable dt = DataAccessManager.LoadTable(this.Code, "Currencies");

					if (dt != null)
					{
						// The name is passed through PrepForSql before it goes into the DataTable
						// filter expression, so a name with quotes still forms a valid expression.
						DataRow[] rows = dt.Select(string.Format("Name={0}",DataAccessManager.PrepForSql(currencyName)));

						if (rows != null && rows.Length != 0)
						{
							// If several rows share the name, the first one wins.
							return DataAccessManager.GetSafeDbGuid(rows[0]["UID"]);
						}
					}
				}
			}
			// Guid.Empty also covers an unknown name, a missing table, and an unloaded job with no
			// attached database.
			return Guid.Empty;
		}
	}

	#endregion Job
}
