/*
 * Defines the data contracts that carry one job in a message: a JobData root holding a job code, a
 * JobPropertiesData block and one list per kind of related record, plus nested billing-markup,
 * forecast and job-setting contracts. Every member uses EmitDefaultValue = false, so a member that
 * holds its type's default is left out of the serialized message, and on reading an absent member
 * comes back as that default. Links between records are ObjectReference properties whose RefType
 * attribute names the contract they point at, such as UserTagData or ContactData.
 * JobPropertiesData and JobSettingData derive from DataContractObject, while JobData and the two
 * nested property groups do not.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace TalvoNix.WebServices 
{
    /// <summary>
    /// Serialized under the contract name Job, so the message schema does not follow the CLR class
    /// name.
    /// </summary>
    [DataContract(Name = "Job")]
    public class JobData
    {
        /// <summary>
        /// JobCode is the root's only scalar; every other member is the property block or a list.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string JobCode { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public JobPropertiesData JobProperties { get; set; }
        /// <summary>
        /// Each list holds one kind of related record. A null list is dropped from the message, but
        /// an empty list is not the default value, so it is still written as an empty element.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public List<CostItemData> CostItems { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public List<AccountData> Accounts { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public List<AccountUtilizationData> AccountUtilizations { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public List<CurrencyData> Currencies { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public List<UnitOfMeasureData> UnitsOfMeasure { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public List<UserTagData> UserTags { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public List<PayItemData> PayItems { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public List<PayRequestData> PayRequests { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public List<PayRequestDetailData> PayRequestDetails { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public List<ContactData> Contacts { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public List<ResourceData> Resources { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public List<ResourceAssemblyData> ResourceAssemblies { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public List<CommitmentData> Commitments { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public List<TrackingItemData> TrackingItems { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public List<TrackingItemDetailData> TrackingItemDetails { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public List<TrackingItemDetailExpenseData> TrackingItemDetailExpenses { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public List<JobSettingData> JobSettings { get; set; }

        /// <summary>
        /// Leaves every list null, so callers must create a list before adding to it.
        /// DataContractSerializer does not run this constructor when reading.
        /// </summary>
        public JobData() { }
    }

    /// <summary>
    /// Scalar settings of one job, carried as the single JobProperties block of JobData. Every
    /// value-type member is nullable, so an unset value is null and is left out of the message.
    /// </summary>
    [DataContract(Name = "JobProperties")]
    public class JobPropertiesData : DataContractObject
    {
        [DataMember(EmitDefaultValue = false)] public string Description { get; set; }
        /// <summary>
        /// User tags 1 and 8 to 13 are references to UserTagData records; the rest are strings,
        /// dates or a number. RefType names the contract each reference targets.
        /// </summary>
        [DataMember(EmitDefaultValue = false)] [RefType(typeof(UserTagData))] public ObjectReference UserTag1Ref { get; set; }
        [DataMember(EmitDefaultValue = false)] public string UserTag2 { get; set; }
        [DataMember(EmitDefaultValue = false)] public string UserTag3 { get; set; }
        [DataMember(EmitDefaultValue = false)] public string UserTag4 { get; set; }
        [DataMember(EmitDefaultValue = false)] public string UserTag5 { get; set; }
        [DataMember(EmitDefaultValue = false)] public string UserTag6 { get; set; }
        [DataMember(EmitDefaultValue = false)] public string UserTag7 { get; set; }
        [DataMember(EmitDefaultValue = false)] [RefType(typeof(UserTagData))] public ObjectReference UserTag8Ref { get; set; }
        [DataMember(EmitDefaultValue = false)] [RefType(typeof(UserTagData))] public ObjectReference UserTag9Ref { get; set; }
        [DataMember(EmitDefaultValue = false)] [RefType(typeof(UserTagData))] public ObjectReference UserTag10Ref { get; set; }
        [DataMember(EmitDefaultValue = false)] [RefType(typeof(UserTagData))] public ObjectReference UserTag11Ref { get; set; }
        [DataMember(EmitDefaultValue = false)] [RefType(typeof(UserTagData))] public ObjectReference UserTag12Ref { get; set; }
        [DataMember(EmitDefaultValue = false)] [RefType(typeof(UserTagData))] public ObjectReference UserTag13Ref { get; set; }
        /// <summary>
        /// UserTag14 to UserTag23 carry dates, except UserTag21, which is declared further down as
        /// a double.
        /// </summary>
        [DataMember(EmitDefaultValue = false)] public DateTime? UserTag14 { get; set; }
        [DataMember(EmitDefaultValue = false)] public DateTime? UserTag15 { get; set; }
        [DataMember(EmitDefaultValue = false)] public DateTime? UserTag16 { get; set; }
        [DataMember(EmitDefaultValue = false)] public DateTime? UserTag17 { get; set; }
        [DataMember(EmitDefaultValue = false)] public DateTime? UserTag18 { get; set; }
        [DataMember(EmitDefaultValue = false)] public DateTime? UserTag19 { get; set; }
        [DataMember(EmitDefaultValue = false)] public DateTime? UserTag20 { get; set; }
        [DataMember(EmitDefaultValue = false)] public DateTime? UserTag22 { get; set; }
        [DataMember(EmitDefaultValue = false)] public DateTime? UserTag23 { get; set; }
        [DataMember(EmitDefaultValue = false)] public string UserTag24 { get; set; }
        [DataMember(EmitDefaultValue = false)] public string Status { get; set; }
        [DataMember(EmitDefaultValue = false)] public string Type { get; set; }
        [DataMember(EmitDefaultValue = false)] public string Location { get; set; }
        [DataMember(EmitDefaultValue = false)] public string City { get; set; }
        [DataMember(EmitDefaultValue = false)] public string County { get; set; }
        [DataMember(EmitDefaultValue = false)] public string State { get; set; }
        [DataMember(EmitDefaultValue = false)] public string Country { get; set; }
        [DataMember(EmitDefaultValue = false)] public string TimeMeasure { get; set; }
        /// <summary>
        /// BidDate and BidTime are separate members; nothing here combines them.
        /// </summary>
        [DataMember(EmitDefaultValue = false)] public DateTime? BidDate { get; set; }
        [DataMember(EmitDefaultValue = false)] public DateTime? BidTime { get; set; }
        [DataMember(EmitDefaultValue = false)] public string BidLocation { get; set; }
        [DataMember(EmitDefaultValue = false)] public string OpeningType { get; set; }
        [DataMember(EmitDefaultValue = false)] public string ProposalType { get; set; }
        [DataMember(EmitDefaultValue = false)] public string Notes { get; set; }
        /// <summary>
        /// Points at a CurrencyData record through an ObjectReference (ID, InlineID or keys).
        /// </summary>
        [DataMember(EmitDefaultValue = false)] [RefType(typeof(CurrencyData))] public ObjectReference DefaultCurrencyRef { get; set; }
        /// <summary>
        /// Nested groups: a null group omits its whole element, and in a group that is present each
        /// member is still optional.
        /// </summary>
        [DataMember(EmitDefaultValue = false)] public BillingMarkupJobProperties BillingMarkup { get; set; }
        [DataMember(EmitDefaultValue = false)] public ForecastJobProperties Forecast { get; set; }
        /// <summary>
        /// Six contact roles each reference a ContactData record. Nothing here stops two roles from
        /// pointing at the same contact.
        /// </summary>
        [DataMember(EmitDefaultValue = false)] [RefType(typeof(ContactData))] public ObjectReference RFQContactRef { get; set; }
        [DataMember(EmitDefaultValue = false)] [RefType(typeof(ContactData))] public ObjectReference EngineerRef { get; set; }
        [DataMember(EmitDefaultValue = false)] [RefType(typeof(ContactData))] public ObjectReference ArchitectRef { get; set; }
        [DataMember(EmitDefaultValue = false)] [RefType(typeof(ContactData))] public ObjectReference OwnerRef { get; set; }
        [DataMember(EmitDefaultValue = false)] [RefType(typeof(ContactData))] public ObjectReference EstimatorRef { get; set; }
        [DataMember(EmitDefaultValue = false)] [RefType(typeof(ContactData))] public ObjectReference CertificationAuthorityRef { get; set; }
        [DataMember(EmitDefaultValue = false)] [RefType(typeof(UnitOfMeasureData))] public ObjectReference UnitOfMeasureRef { get; set; }
        /// <summary>
        /// For double? members only null is the default, so null is left out while 0.0 is written;
        /// for example, StandardTax = 0 still appears in the message.
        /// </summary>
        [DataMember(EmitDefaultValue = false)] public double? UserTag21 { get; set; }
        [DataMember(EmitDefaultValue = false)] public double? ContractDuration { get; set; }
        [DataMember(EmitDefaultValue = false)] public double? PlanHolders { get; set; }
        [DataMember(EmitDefaultValue = false)] public double? OwnersEstimate { get; set; }
        [DataMember(EmitDefaultValue = false)] public double? StandardTax { get; set; }
        [DataMember(EmitDefaultValue = false)] public double? WorkHoursPerShift { get; set; }
        [DataMember(EmitDefaultValue = false)] public double? PayHoursPerShift { get; set; }
        [DataMember(EmitDefaultValue = false)] public double? ShiftsPerDay { get; set; }
        [DataMember(EmitDefaultValue = false)] public double? DaysPerWeek { get; set; }
        [DataMember(EmitDefaultValue = false)] public double? WageScale1 { get; set; }
        [DataMember(EmitDefaultValue = false)] public double? WageScale2 { get; set; }
        [DataMember(EmitDefaultValue = false)] public double? WageScale3 { get; set; }
        /// <summary>
        /// Nullable flags follow the same rule: null is omitted, but an explicit false is written
        /// because the default of bool? is null.
        /// </summary>
        [DataMember(EmitDefaultValue = false)] public bool? LockCostItemsToPayItem { get; set; }
        [DataMember(EmitDefaultValue = false)] public int? UnitPricePrecision { get; set; }
        [DataMember(EmitDefaultValue = false)] public double? MBE { get; set; }
        [DataMember(EmitDefaultValue = false)] public double? WBE { get; set; }
        [DataMember(EmitDefaultValue = false)] public double? DBE { get; set; }
        [DataMember(EmitDefaultValue = false)] public double? OBE1 { get; set; }
        [DataMember(EmitDefaultValue = false)] public double? OBE2 { get; set; }
        [DataMember(EmitDefaultValue = false)] public bool? MaintainCBSStructure { get; set; }
        [DataMember(EmitDefaultValue = false)] public int? MaintainCBSLevel { get; set; }
        [DataMember(EmitDefaultValue = false)] public bool? ChangeDaysWhenManCountChanges { get; set; }
        [DataMember(EmitDefaultValue = false)] public double? LiquidDamages { get; set; }
        /// <summary>
        /// Enum values are nullable for the same reason, so an unset value is omitted rather than
        /// sent as the enum's zero member.
        /// </summary>
        [DataMember(EmitDefaultValue = false)] public JobTrackingType? TrackingType { get; set; }
        [DataMember(EmitDefaultValue = false)] public IndirectCostsSpreadType? IndirectCostsSpreadType { get; set; }
        [DataMember(EmitDefaultValue = false)] public ForecastProfitType? ForecastProfitType { get; set; }

        public JobPropertiesData() { }
    }

    /// <summary>
    /// Billing markup values, one member per category. The DataContract has no Name, so the class
    /// name is the contract name.
    /// </summary>
    [DataContract]
    public class BillingMarkupJobProperties
    {
        [DataMember(EmitDefaultValue = false)]
        public double? BillingMarkupLabor { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public double? BillingMarkupOwnedEquipment { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public double? BillingMarkupRentedEquipment { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public double? BillingMarkupMaterial { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public double? BillingMarkupInstalledEquipment { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public double? BillingMarkupSupply { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public double? BillingMarkupUnique { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public double? BillingMarkupSubcontract { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public double? BillingMarkupAdHoc { get; set; }
    }

    [DataContract]
    public class ForecastJobProperties
    {
        /// <summary>
        /// ForecastStart and ForecastFinish are not nullable, so EmitDefaultValue = false drops
        /// them only when they equal DateTime.MinValue. For example, a new ForecastJobProperties
        /// sent without dates carries only Duration, and only if Duration is set.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public DateTime ForecastStart { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public DateTime ForecastFinish { get; set; }
        /// <summary>
        /// Duration is set on its own and is not derived from the start and finish dates here.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public double? Duration { get; set; }

    }

    /// <summary>
    /// One setting as text, grouped by Category. ApiType carries a type name given as a string.
    /// </summary>
    [DataContract(Name = "JobSetting")]
    [ApiType("TalvoNix.ServiceProviders.Api.JobSettingData, ServiceProvidersApi")]
    public class JobSettingData : DataContractObject
    {
        /// <summary>
        /// Category and Name label a setting, and Value holds its content as text whatever the
        /// setting's kind.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string Category { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Name { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Value { get; set; }
    }
}
