/*
 * Carries one job's header and property values. Each MappedProperty entry names the source member
 * when it differs and the entity groups the member belongs to, such as ProjectProperties, Forecast
 * or the budgets. No XML attribute renames any mapped member, so XmlSerializer writes each one as
 * an element named after the C# property, not the source name. The XmlIgnore'd ...Specified flags
 * at the end follow XmlSerializer's convention: a false flag drops its value-type partner from the
 * output, and reading that element sets the flag true. String and object members need no flag,
 * since a null value simply writes nothing.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Xml.Serialization;

namespace TalvoNix.DataProvider
{
	/// <summary>
	/// Mapped to the "Job" table under EntityFlags.Project and marked IsPublic. Most members add
	/// their own Entities flags; UID, Code, Description, SaveId, the four currency members and
	/// IsTrackingAllowedBasedOnItemSettings give none.
	/// </summary>
	[MappedTable("Job", Entities=EntityFlags.Project, IsPublic=true)]
	public class JobData : BusinessObjectData
	{
		/// <summary>
		/// Kept as a plain string, while JobDescriptor holds UID as a Guid, so no Guid parsing
		/// happens when this one is read from XML.
		/// </summary>
		[MappedProperty(IsNullable=false)] public string UID
		{ set; get; }

		[MappedProperty] public string Code
		{ set; get; }

		[MappedProperty] public string Description
		{ set; get; }

		/// <summary>
		/// Written only when SaveIdSpecified is true, and that flag defaults to false, so a caller
		/// who wants SaveId in the XML must set both.
		/// </summary>
		[MappedProperty(SourcePropertyName="SaveID")] public int SaveId
		{ set; get; }

		// Has value from talvonix
		[MappedProperty(Entities=EntityFlags.ProjectProperties)] public string Location
		{ set; get; }

		// Has value from talvonix
		[MappedProperty(SourcePropertyName="Type", Entities=EntityFlags.ProjectProperties)] public string JobType
		{ set; get; }

		// Has value from talvonix
		[MappedProperty(Entities=EntityFlags.ProjectProperties)] public string ProposalType
		{ set; get; }

		// Has value from talvonix
		[MappedProperty(Entities=EntityFlags.ProjectProperties)] public string City
		{ set; get; }

		// Has value from talvonix
		[MappedProperty(Entities=EntityFlags.ProjectProperties)] public string County
		{ set; get; }

		// Always reads value from HDPrefs, not from job properties, so we need to bypass
		[MappedProperty(SourcePropertyName="State", SetFromSource=false, Entities=EntityFlags.ProjectProperties)] public string State
		{ set; get; }

		// Always reads value from HDPrefs, not from job properties, so we need to bypass
		[MappedProperty(SourcePropertyName="Country", SetFromSource=false, Entities=EntityFlags.ProjectProperties)] public string Country
		{ set; get; }

		// Has value from talvonix
		[MappedProperty(Entities=EntityFlags.ProjectProperties)] public string Status
		{ set; get; }

		// Has value from talvonix
		[MappedProperty(Entities=EntityFlags.ProjectProperties)] public string StatusType
		{ set; get; }

		// Has value from talvonix
		[MappedProperty(Entities=EntityFlags.ProjectProperties)] public string Notes
		{ set; get; }

		// Has value from talvonix
		[MappedProperty(Entities=EntityFlags.ProjectProperties)] public double ContractDuration
		{ set; get; }

		// Has value from talvonix
		[MappedProperty(Entities=EntityFlags.ProjectProperties)] public string TimeMeasure
		{ set; get; }

		// Has value from talvonix
		[MappedProperty(Entities=EntityFlags.ProjectProperties, DataType="date")] public DateTime BidDate
		{ set; get; }

		/// <summary>
		/// DataType="date" sits only on the mapping attribute, so XmlSerializer still writes this
		/// DateTime in full date-time form. It appears only when ForecastStartSpecified is true.
		/// </summary>
		[MappedProperty(SourcePropertyName="FcastStart", Entities=EntityFlags.ProjectProperties, DataType="date")] public DateTime ForecastStart
		{ set; get; }

		/// <summary>
		/// Left unset, this holds DateTime.MinValue and stays out of the XML because
		/// ForecastFinishSpecified is false.
		/// </summary>
		[MappedProperty(SourcePropertyName="FcastFinish", Entities=EntityFlags.ProjectProperties, DataType="date")] public DateTime ForecastFinish
		{ set; get; }

		// Has value from talvonix
		[MappedProperty(Entities=EntityFlags.ProjectProperties)] public double Duration
		{ set; get; }

		/// <summary>
		/// Engineer, Owner and Architect are strings flagged SetFromSource=false with no
		/// SourcePropertyName. Each is omitted from the XML while null.
		/// </summary>
		[MappedProperty(SetFromSource=false, Entities=EntityFlags.ProjectProperties)] public string Engineer
		{ set; get; }

		[MappedProperty(SetFromSource=false, Entities=EntityFlags.ProjectProperties)] public string Owner
		{ set; get; }

		[MappedProperty(SetFromSource=false, Entities=EntityFlags.ProjectProperties)] public string Architect
		{ set; get; }

		/// <summary>
		/// Typed as a UserTagData object although its source member name ends in TagUID, and
		/// flagged SetFromSource=false. As a class-typed member it needs no Specified flag.
		/// </summary>
		[MappedProperty(SourcePropertyName="OptCustomerTagUID", SetFromSource=false, Entities=EntityFlags.ProjectProperties)] public UserTagData Tag1
		{ set; get; }

		// Has value from talvonix
		[MappedProperty(SourcePropertyName="OptPlant", Entities=EntityFlags.ProjectProperties)] public string Tag2
		{ set; get; }

		/// <summary>
		/// Tag2, Tag3, Tag5, Tag6 and Tag7 are strings taken from their Opt... source members. The
		/// XML element still uses the TagN name.
		/// </summary>
		[MappedProperty(SourcePropertyName="OptCity", Entities=EntityFlags.ProjectProperties)] public string Tag3
		{ set; get; }

		// Always reads value from HDPrefs, not from job properties, so we need to bypass
		[MappedProperty(SourcePropertyName="OptState", SetFromSource=false, Entities=EntityFlags.ProjectProperties)] public string Tag4
		{ set; get; }

		[MappedProperty(SourcePropertyName="OptOldContract", Entities=EntityFlags.ProjectProperties)] public string Tag5
		{ set; get; }

		[MappedProperty(SourcePropertyName="OptNewContract", Entities=EntityFlags.ProjectProperties)] public string Tag6
		{ set; get; }

		[MappedProperty(SourcePropertyName="OptSWO", Entities=EntityFlags.ProjectProperties)] public string Tag7
		{ set; get; }

		/// <summary>
		/// Tag8 through Tag13 follow the Tag1 pattern: UserTagData objects for the source's
		/// ...TagUID members, all flagged SetFromSource=false and left out of the XML when null.
		/// </summary>
		[MappedProperty(SourcePropertyName="OptEstimatorTagUID", SetFromSource=false, Entities=EntityFlags.ProjectProperties)] public UserTagData Tag8
		{ set; get; }

		[MappedProperty(SourcePropertyName="OptDistrictOfficeTagUID", SetFromSource=false, Entities=EntityFlags.ProjectProperties)] public UserTagData Tag9
		{ set; get; }

		[MappedProperty(SourcePropertyName="OptSalesOfficeTagUID", SetFromSource=false, Entities=EntityFlags.ProjectProperties)] public UserTagData Tag10
		{ set; get; }

		[MappedProperty(SourcePropertyName="OptJobStatusTagUID", SetFromSource=false, Entities=EntityFlags.ProjectProperties)] public UserTagData Tag11
		{ set; get; }

		[MappedProperty(SourcePropertyName="OptNew2TagUID", SetFromSource=false, Entities=EntityFlags.ProjectProperties)] public UserTagData Tag12
		{ set; get; }

		[MappedProperty(SourcePropertyName="OptBidTypeTagUID", SetFromSource=false, Entities=EntityFlags.ProjectProperties)] public UserTagData Tag13
		{ set; get; }

		/// <summary>
		/// Tag14 through Tag20, Tag22 and Tag23 are date slots. Each is written only when its
		/// TagNSpecified flag is true; otherwise it keeps DateTime.MinValue.
		/// </summary>
		[MappedProperty(SourcePropertyName="OptBidDueDate", Entities=EntityFlags.ProjectProperties, DataType="date")] public DateTime Tag14
		{ set; get; }

		[MappedProperty(SourcePropertyName="OptProposalExpirationDate", Entities=EntityFlags.ProjectProperties, DataType="date")] public DateTime Tag15
		{ set; get; }

		[MappedProperty(SourcePropertyName="OptMobilizationStartDate", Entities=EntityFlags.ProjectProperties, DataType="date")] public DateTime Tag16
		{ set; get; }

		[MappedProperty(SourcePropertyName="OptOutageStartDate", Entities=EntityFlags.ProjectProperties, DataType="date")] public DateTime Tag17
		{ set; get; }

		[MappedProperty(SourcePropertyName="OptOutageFinishDate", Entities=EntityFlags.ProjectProperties, DataType="date")] public DateTime Tag18
		{ set; get; }

		[MappedProperty(SourcePropertyName="OptDemobilizationEndDate", Entities=EntityFlags.ProjectProperties, DataType="date")] public DateTime Tag19
		{ set; get; }

		[MappedProperty(SourcePropertyName="OptPrepareDate", Entities=EntityFlags.ProjectProperties, DataType="date")] public DateTime Tag20
		{ set; get; }

		// Has value from talvonix
		[MappedProperty(SourcePropertyName="OptWorkDays", Entities=EntityFlags.ProjectProperties)] public double Tag21
		{ set; get; }

		/// <summary>
		/// Tag22 and Tag23 resume the date slots after the numeric Tag21.
		/// </summary>
		[MappedProperty(SourcePropertyName="OptNew3Date", Entities=EntityFlags.ProjectProperties, DataType="date")] public DateTime Tag22
		{ set; get; }

		[MappedProperty(SourcePropertyName="OptNew4Date", Entities=EntityFlags.ProjectProperties, DataType="date")] public DateTime Tag23
		{ set; get; }

		/// <summary>
		/// The last tag slot is a plain string with no Specified flag, so a null value writes no
		/// element.
		/// </summary>
		[MappedProperty(SourcePropertyName="OptNew5", Entities=EntityFlags.ProjectProperties)] public string Tag24
		{ set; get; }

		// Has value from talvonix
		[MappedProperty(Entities=EntityFlags.ProjectProperties)] public double WorkHoursPerShift
		{ set; get; }

		// Has value from talvonix
		[MappedProperty(Entities=EntityFlags.ProjectProperties)] public double PayHoursPerShift
		{ set; get; }

		// Has value from talvonix
		[MappedProperty(Entities=EntityFlags.ProjectProperties)] public double ShiftsPerDay
		{ set; get; }

		// Has value from talvonix
		[MappedProperty(Entities=EntityFlags.ProjectProperties)] public double DaysPerWeek
		{ set; get; }

		// Has value from talvonix
		[MappedProperty(Entities=EntityFlags.ProjectProperties)] public double StandardTax
		{ set; get; }

		/// <summary>
		/// WageScale1 to WageScale3 have no Specified partner, so XmlSerializer always writes them,
		/// zero included. The same holds for MBE, WBE, DBE, OBE1 and OBE2.
		/// </summary>
		[MappedProperty(Entities=EntityFlags.ProjectProperties)] public double WageScale1
		{ set; get; }

		[MappedProperty(Entities=EntityFlags.ProjectProperties)] public double WageScale2
		{ set; get; }

		[MappedProperty(Entities=EntityFlags.ProjectProperties)] public double WageScale3
		{ set; get; }

		// Has value from talvonix
		[MappedProperty(Entities=EntityFlags.ProjectProperties)] public double MBE
		{ set; get; }

		// Has value from talvonix
		[MappedProperty(Entities=EntityFlags.ProjectProperties)] public double WBE
		{ set; get; }

		// Has value from talvonix
		[MappedProperty(Entities=EntityFlags.ProjectProperties)] public double DBE
		{ set; get; }

		// Has value from talvonix
		[MappedProperty(Entities=EntityFlags.ProjectProperties)] public double OBE1
		{ set; get; }

		// Has value from talvonix
		[MappedProperty(Entities=EntityFlags.ProjectProperties)] public double OBE2
		{ set; get; }

		// Tracking settings
		[MappedProperty(Entities=EntityFlags.Forecast | EntityFlags.PreliminaryActuals | EntityFlags.ProjectProperties)] public bool IsTrackingByAccount
		{ set; get; }

		/// <summary>
		/// The source member follows the IsUsing... naming, while the XML element is still named
		/// IsTrackingByCbsCode. IsTrackingByPhaseCode below works the same way.
		/// </summary>
		[MappedProperty(SourcePropertyName="IsUsingCbsCodes", Entities=EntityFlags.Forecast | EntityFlags.PreliminaryActuals | EntityFlags.ProjectProperties)] public bool IsTrackingByCbsCode
		{ set; get; }

		[MappedProperty(SourcePropertyName="IsUsingPhaseCodes", Entities=EntityFlags.Forecast | EntityFlags.PreliminaryActuals | EntityFlags.ProjectProperties)] public bool IsTrackingByPhaseCode
		{ set; get; }

		// Has value from talvonix
		[MappedProperty(Entities=EntityFlags.Forecast | EntityFlags.PreliminaryActuals | EntityFlags.ProjectProperties)] public bool IsJobTrackingActive
		{ set; get; }

		/// <summary>
		/// This flag belongs to the CurrentBudget and OriginalBudget groups rather than Forecast
		/// and PreliminaryActuals, unlike the tracking flags around it. It is filled from the
		/// source flag IsOriginalBudgetEstablished.
		/// </summary>
		[MappedProperty(SourcePropertyName="IsOriginalBudgetEstablished", Entities=EntityFlags.CurrentBudget | EntityFlags.OriginalBudget | EntityFlags.ProjectProperties)] public bool IsBudgetLocked
		{ set; get; }

		/// <summary>
		/// Each of the four percent-complete flags is an independent bool with its own Specified
		/// partner.
		/// </summary>
		[MappedProperty(Entities=EntityFlags.Forecast | EntityFlags.PreliminaryActuals | EntityFlags.ProjectProperties)] public bool IsPercentCompleteByCostContribution
		{ set; get; }

		[MappedProperty(Entities=EntityFlags.Forecast | EntityFlags.PreliminaryActuals | EntityFlags.ProjectProperties)] public bool IsPercentCompleteByManHourContribution
		{ set; get; }

		[MappedProperty(Entities=EntityFlags.Forecast | EntityFlags.PreliminaryActuals | EntityFlags.ProjectProperties)] public bool IsPercentCompleteByCurrentEstimate
		{ set; get; }

		[MappedProperty(Entities=EntityFlags.Forecast | EntityFlags.PreliminaryActuals | EntityFlags.ProjectProperties)] public bool IsPercentCompleteByCurrentBudget
		{ set; get; }

		// Has value from talvonix
		[MappedProperty] public string BaseCurrencyName
		{ set; get; }

		/// <summary>
		/// The currency codes are not set from source. Only the names flagged as coming from
		/// talvonix are read directly.
		/// </summary>
		[MappedProperty(SetFromSource=false)] public string BaseCurrencyCode
		{ set; get; }

		// Has value from talvonix
		[MappedProperty] public string DefaultCurrencyName
		{ set; get; }

		/// <summary>
		/// Like BaseCurrencyCode, flagged SetFromSource=false; only DefaultCurrencyName is read
		/// from the source directly.
		/// </summary>
		[MappedProperty(SetFromSource=false)] public string DefaultCurrencyCode
		{ set; get; }

		/// <summary>
		/// Latitude and Longitude are doubles flagged SetFromSource=false in the ProjectProperties
		/// group, with no source name of their own.
		/// </summary>
		[MappedProperty(SetFromSource=false, Entities=EntityFlags.ProjectProperties)] public double Latitude
		{ set; get; }

		[MappedProperty(SetFromSource=false, Entities=EntityFlags.ProjectProperties)] public double Longitude
		{ set; get; }

		// Allocation tracking option
		[MappedProperty] public bool IsTrackingAllowedBasedOnItemSettings
		{ set; get; }

		// Nullable unmapped properties
		[XmlIgnore] public bool BidDateSpecified
		{ set; get; }

		[XmlIgnore] public bool ContractDurationSpecified
		{ set; get; }

		[XmlIgnore] public bool DurationSpecified
		{ set; get; }

		/// <summary>
		/// Tag21 is the only numeric tag slot, so it has a flag beside the date tags.
		/// </summary>
		[XmlIgnore] public bool Tag21Specified
		{ set; get; }

		[XmlIgnore] public bool ForecastStartSpecified
		{ set; get; }

		[XmlIgnore] public bool ForecastFinishSpecified
		{ set; get; }

		[XmlIgnore] public bool Tag14Specified
		{ set; get; }

		[XmlIgnore] public bool Tag15Specified
		{ set; get; }

		[XmlIgnore] public bool Tag16Specified
		{ set; get; }

		[XmlIgnore] public bool Tag17Specified
		{ set; get; }

		[XmlIgnore] public bool Tag18Specified
		{ set; get; }

		[XmlIgnore] public bool Tag19Specified
		{ set; get; }

		[XmlIgnore] public bool Tag20Specified
		{ set; get; }

		[XmlIgnore] public bool Tag22Specified
		{ set; get; }

		[XmlIgnore] public bool Tag23Specified
		{ set; get; }

		[XmlIgnore] public bool WorkHoursPerShiftSpecified
		{ set; get; }

		[XmlIgnore] public bool PayHoursPerShiftSpecified
		{ set; get; }

		[XmlIgnore] public bool ShiftsPerDaySpecified
		{ set; get; }

		[XmlIgnore] public bool DaysPerWeekSpecified
		{ set; get; }

		[XmlIgnore] public bool StandardTaxSpecified
		{ set; get; }

		/// <summary>
		/// Each tracking and percent-complete bool has a flag like this one. A false value is
		/// written only when its flag is set; left unset, the element is absent and reads back as
		/// false.
		/// </summary>
		[XmlIgnore] public bool IsTrackingByAccountSpecified
		{ set; get; }

		[XmlIgnore] public bool IsTrackingByCbsCodeSpecified
		{ set; get; }

		[XmlIgnore] public bool IsTrackingByPhaseCodeSpecified
		{ set; get; }

		[XmlIgnore] public bool IsJobTrackingActiveSpecified
		{ set; get; }

		[XmlIgnore] public bool IsBudgetLockedSpecified
		{ set; get; }

		[XmlIgnore] public bool IsPercentCompleteByCostContributionSpecified
		{ set; get; }

		[XmlIgnore] public bool IsPercentCompleteByManHourContributionSpecified
		{ set; get; }

		[XmlIgnore] public bool IsPercentCompleteByCurrentEstimateSpecified
		{ set; get; }

		[XmlIgnore] public bool IsPercentCompleteByCurrentBudgetSpecified
		{ set; get; }

		/// <summary>
		/// SaveId is the only int member with a flag.
		/// </summary>
		[XmlIgnore] public bool SaveIdSpecified
		{ set; get; }

		/// <summary>
		/// LatitudeSpecified and LongitudeSpecified are the only flags that start true. Coordinates
		/// are therefore written even at 0.0 unless a caller clears the flag.
		/// </summary>
		[XmlIgnore] public bool LatitudeSpecified
		{ set; get; } = true;

		[XmlIgnore] public bool LongitudeSpecified
		{ set; get; } = true;
	}
}
