/*
 * Defines the message shapes that a WCF service exchanges for resource assemblies, resources and
 * employment rows, using DataContractSerializer attributes. Most members use EmitDefaultValue =
 * false, so a null reference or an unset nullable value is left out of the message rather than
 * sent as nil. Non-nullable members without that flag are always written. Linked records appear
 * twice: once as an ObjectReference tagged with a column string and a target type, and once as a
 * companion property that can carry the full record. ResourceEmploymentData points through
 * EmployedObject to an assembly or a resource, and ResourceData nests scale, billing, period and
 * fuel objects.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace TalvoNix.WebServices
{
    /// <summary>
    /// Serves as the data type for resource assemblies
    /// </summary>
    [DataContract, ApiType("TalvoNix.ServiceProviders.Api.ResourceAssemblyData, ServiceProvidersApi")]
    public class ResourceAssemblyData : DataContractObject
    {
        /// <summary>
        /// The HDRefColumn and RefType values are fixed attribute arguments. Renaming the property
        /// leaves the column string UnitOfMeasureUID and the target type unchanged.
        /// </summary>
        [DataMember(EmitDefaultValue = false), HDRefColumn("UnitOfMeasureUID"), RefType(typeof(UnitOfMeasureData))]
        public ObjectReference UnitOfMeasureRef { get; set; }

        // Readonly
        [DataMember(EmitDefaultValue = false)]
        public UnitOfMeasureData UnitOfMeasure { get; set; }

        /// <summary>
        /// Each Ref property is paired with a companion object of its RefType type. The two are
        /// serialized independently, so a message may carry the reference, the full record, both,
        /// or neither.
        /// </summary>
        [DataMember(EmitDefaultValue = false), HDRefColumn("CurrencyUID"), RefType(typeof(CurrencyData))]
        public ObjectReference CurrencyRef { get; set; }

        // Readonly
        [DataMember(EmitDefaultValue = false)]
        public CurrencyData Currency { get; set; }


        /// <summary>
        /// The three tag slots share the UserTagData type and differ only in their column strings,
        /// Tag1UID, Tag2UID and Tag3UID.
        /// </summary>
        [DataMember(EmitDefaultValue = false), HDRefColumn("Tag1UID"), RefType(typeof(UserTagData))]
        public ObjectReference UserTag1Ref { get; set; }

        // Readonly
        [DataMember(EmitDefaultValue = false)]
        public UserTagData UserTag1 { get; set; }

        [DataMember(EmitDefaultValue = false), HDRefColumn("Tag2UID"), RefType(typeof(UserTagData))]
        public ObjectReference UserTag2Ref { get; set; }

        // Readonly
        [DataMember(EmitDefaultValue = false)]
        public UserTagData UserTag2 { get; set; }


        [DataMember(EmitDefaultValue = false), HDRefColumn("Tag3UID"), RefType(typeof(UserTagData))]
        public ObjectReference UserTag3Ref { get; set; }

        // Readonly
        [DataMember(EmitDefaultValue = false)]
        public UserTagData UserTag3 { get; set; }

        /// <summary>
        /// Because default(string) is null, EmitDefaultValue = false drops only a null Code; an
        /// empty string is still written.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string Code
        {
            get;
            set;
        }

        [DataMember(EmitDefaultValue = false)]
        public string Description
        {
            get;
            set;
        }

        /// <summary>
        /// For double? the default is null, so a Quantity of 0 is still serialized and only an
        /// unset value is omitted.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public double? Quantity
        {
            get;
            set;
        }

        [DataMember(EmitDefaultValue = false)]
        public string ResourceFile
        {
            get;
            set;
        }

        [DataMember(EmitDefaultValue = false)]
        public string OrgCategory
        {
            get;
            set;
        }

        [DataMember(EmitDefaultValue = false)]
        public string WageZone
        {
            get;
            set;
        }

        [DataMember(EmitDefaultValue = false)]
        public string GeographicArea
        {
            get;
            set;
        }

        /// <summary>
        /// Unlike ResourceData, this class has no ShouldSerialize method, account link, resource
        /// type or user-defined fields.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string DataSource
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Name = "Resource" makes the contract and element name on the wire Resource rather than
    /// ResourceData. Changing it changes what clients see.
    /// </summary>
    [DataContract(Name="Resource"), ApiType("TalvoNix.ServiceProviders.Api.ResourceData, ServiceProvidersApi")]
    public class ResourceData : DataContractObject
    {
        /// <summary>
        /// These reference and companion pairs repeat those of ResourceAssemblyData with the same
        /// column strings, and an account pair follows below.
        /// </summary>
        [DataMember(EmitDefaultValue = false), HDRefColumn("UnitOfMeasureUID"), RefType(typeof(UnitOfMeasureData))]
        public ObjectReference UnitOfMeasureRef { get; set; }

        // Readonly
        [DataMember(EmitDefaultValue = false)]
        public UnitOfMeasureData UnitOfMeasure { get; set; }

        [DataMember(EmitDefaultValue = false), HDRefColumn("CurrencyUID"), RefType(typeof(CurrencyData))]
        public ObjectReference CurrencyRef { get; set; }

        // Readonly
        [DataMember(EmitDefaultValue = false)]
        public CurrencyData Currency { get; set; }

        [DataMember(EmitDefaultValue = false), HDRefColumn("Tag1UID"), RefType(typeof(UserTagData))]
        public ObjectReference UserTag1Ref { get; set; }

        // Readonly
        [DataMember(EmitDefaultValue = false)]
        public UserTagData UserTag1 { get; set; }

        [DataMember(EmitDefaultValue = false), HDRefColumn("Tag2UID"), RefType(typeof(UserTagData))]
        public ObjectReference UserTag2Ref { get; set; }

        // Readonly
        [DataMember(EmitDefaultValue = false)]
        public UserTagData UserTag2 { get; set; }


        [DataMember(EmitDefaultValue = false), HDRefColumn("Tag3UID"), RefType(typeof(UserTagData))]
        public ObjectReference UserTag3Ref { get; set; }

        // Readonly
        [DataMember(EmitDefaultValue = false)]
        public UserTagData UserTag3 { get; set; }

        /// <summary>
        /// AccountUID links the resource to an AccountData record, using the same
        /// reference-plus-companion pattern.
        /// </summary>
        [DataMember(EmitDefaultValue = false), HDRefColumn("AccountUID"), RefType(typeof(AccountData))]
        public ObjectReference AccountRef { get; set; }

        // Readonly
        [DataMember(EmitDefaultValue = false)]
        public AccountData Account { get; set; }

        /// <summary>
        /// Code has no NULLABLE marker, but nothing in this class requires a value; a null Code is
        /// simply omitted.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string Code
        {
            get;
            set;
        }

        //NULLABLE
        [DataMember(EmitDefaultValue = false)]
        public string Description
        {
            get;
            set;
        }

        //NULLABLE
        [DataMember(EmitDefaultValue = false)]
        public double? Quantity
        {
            get;
            set;
        }
        /// <summary>
        /// Returns false when Quantity is null. Serializers that honour the ShouldSerialize naming
        /// pattern, such as XmlSerializer and Json.NET, then skip the property.
        /// DataContractSerializer does not call this method and relies on EmitDefaultValue instead.
        /// Example: Quantity = 2.5 returns true, and Quantity = null returns false.
        /// </summary>
        public bool ShouldSerializeQuantity() { return this.Quantity.HasValue; }

        /// <summary>
        /// ResourceType is omitted whenever it equals default(ResourceType). If that type is a
        /// value type, its zero value is never written.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public ResourceType ResourceType
        {
            get;
            set;
        }

        //NULLABLE
        [DataMember(EmitDefaultValue = false)]
        public string QuoteGroup
        {
            get;
            set;
        }

        //NULLABLE
        [DataMember(EmitDefaultValue = false)]
        public string ResourceFile
        {
            get;
            set;
        }

        //NULLABLE
        [DataMember(EmitDefaultValue = false)]
        public string OrgCategory
        {
            get;
            set;
        }

        //NULLABLE
        [DataMember(EmitDefaultValue = false)]
        public string WageZone
        {
            get;
            set;
        }

        //NULLABLE
        [DataMember(EmitDefaultValue = false)]
        public string GeographicArea
        {
            get;
            set;
        }

        //NULLABLE
        [DataMember(EmitDefaultValue = false)]
        public CostDriver CostDriver
        {
            get;
            set;
        }

        //NULLABLE
        [DataMember(EmitDefaultValue = false)]
        public CostCurve CostCurve
        {
            get;
            set;
        }

        //NULLABLE
        [DataMember(EmitDefaultValue = false)]
        public bool? UseStandardTax
        {
            get;
            set;
        }

        //NULLABLE
        [DataMember(EmitDefaultValue = false)]
        public double? SalesTaxRate
        {
            get;
            set;
        }

        //NULLABLE
        [DataMember(EmitDefaultValue = false)]
        public double? MinorityPercent
        {
            get;
            set;
        }

        //NULLABLE
        [DataMember(EmitDefaultValue = false)]
        public NonHourlyPeriod NonHourlyPeriod
        {
            get;
            set;
        }

        //NULLABLE
        [DataMember(EmitDefaultValue = false)]
        public FuelConsumption FuelConsumption
        {
            get;
            set;
        }

        //NULLABLE
        [DataMember(EmitDefaultValue = false)]
        public string UserDefined1
        {
            get;
            set;
        }

        //NULLABLE
        [DataMember(EmitDefaultValue = false)]
        public string UserDefined2
        {
            get;
            set;
        }

        //NULLABLE
        [DataMember(EmitDefaultValue = false)]
        public string UserDefined3
        {
            get;
            set;
        }

        //NULLABLE
        [DataMember(EmitDefaultValue = false)]
        public string UserDefined4
        {
            get;
            set;
        }

        //NULLABLE
        [DataMember(EmitDefaultValue = false)]
        public string UserDefined5
        {
            get;
            set;
        }

        //NULLABLE
        [DataMember(EmitDefaultValue = false)]
        public string UserDefined6
        {
            get;
            set;
        }

        //NULLABLE
        [DataMember(EmitDefaultValue = false)]
        public string UserDefined7
        {
            get;
            set;
        }

        //NULLABLE
        [DataMember(EmitDefaultValue = false)]
        public string UserDefined8
        {
            get;
            set;
        }

        //NULLABLE
        [DataMember(EmitDefaultValue = false)]
        public string UserDefined9
        {
            get;
            set;
        }

        //NULLABLE
        [DataMember(EmitDefaultValue = false)]
        public string UserDefined10
        {
            get;
            set;
        }

        /// <summary>
        /// DataSource and Notes have no NULLABLE marker, yet they serialize the same way: null is
        /// left out and any other string, including an empty one, is written.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string DataSource
        {
            get;
            set;
        }

        [DataMember(EmitDefaultValue = false)]
        public string Notes
        {
            get;
            set;
        }

        /// <summary>
        /// UseWageFactors is bool?, so false is still written and only null is omitted.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool? UseWageFactors
        {
            get;
            set;
        }

        //NULLABLE
        [DataMember(EmitDefaultValue = false)]
        public List<ScaleData> Scales
        {
            get;
            set;
        }

        //NULLABLE
        [DataMember(EmitDefaultValue = false)]
        public double? BillingRate1
        {
            get;
            set;
        }

        //NULLABLE
        [DataMember(EmitDefaultValue = false)]
        public double? BillingRate2
        {
            get;
            set;
        }

        //NULLABLE
        [DataMember(EmitDefaultValue = false)]
        public double? BillingRate3
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Holds one entry of ResourceData.Scales. It has no contract name, so it appears on the wire
    /// as ScaleData.
    /// </summary>
    [DataContract]
    public class ScaleData
    {
        [DataMember(EmitDefaultValue = false)]
        public ScaleBilling Billing
        {
            get;
            set;
        }

        //NULLABLE
        [DataMember(EmitDefaultValue = false)]
        public double? WageFactor
        {
            get;
            set;
        }
        /// <summary>
        /// Follows the same pattern as ShouldSerializeQuantity. It returns true only when
        /// WageFactor has a value, so a factor of 0 still counts as set.
        /// </summary>
        public bool ShouldSerializeWageFactor() { return this.WageFactor.HasValue; }

        /// <summary>
        /// The same Costs type also appears on ResourceEmploymentData.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public Costs Costs
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Every member is nullable and omitted when unset, so a ScaleBilling with nothing assigned
    /// serializes with no child elements.
    /// </summary>
    [DataContract]
    public class ScaleBilling
    {
        //NULLABLE
        [DataMember(EmitDefaultValue = false)]
        public string None
        {
            // None is a string rather than a flag. Like the other members, it is dropped when null
            // and written when empty.
            get;
            set;
        }

        //NULLABLE
        [DataMember(EmitDefaultValue = false)]
        public double? Rate
        {
            get;
            set;
        }

        //NULLABLE
        [DataMember(EmitDefaultValue = false)]
        public double? Markup
        {
            get;
            set;
        }

        //NULLABLE
        [DataMember(EmitDefaultValue = false)]
        public double? MkPercent
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Nested in ResourceData.NonHourlyPeriod. HoursPerPeriod and AmountPerPeriod are both
    /// optional, and nothing here checks them against PeriodType.
    /// </summary>
    [DataContract]
    public class NonHourlyPeriod
    {
        /// <summary>
        /// PeriodType has no NULLABLE marker and is dropped when it equals
        /// default(NonHourlyPeriodType).
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public NonHourlyPeriodType PeriodType
        {
            get;
            set;
        }

        //NULLABLE
        [DataMember(EmitDefaultValue = false)]
        public double? HoursPerPeriod
        {
            get;
            set;
        }

        //NULLABLE
        [DataMember(EmitDefaultValue = false)]
        public double? AmountPerPeriod
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Nested in ResourceData.FuelConsumption. Unlike the other references in this file, FuelRef
    /// has no HDRefColumn or RefType attribute, so it carries no column string or target type.
    /// </summary>
    [DataContract]
    public class FuelConsumption
    {
        [DataMember(EmitDefaultValue = false)]
        public ObjectReference FuelRef
        {
            get;
            set;
        }

        /// <summary>
        /// Consumption is omitted only when null; a value of 0 is sent.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public double? Consumption
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Name = "Employment" puts this class on the wire as Employment. It combines its own quantity
    /// and cost figures with links to a cost item, unit, currency, tags, an account and the
    /// employed assembly or resource.
    /// </summary>
    [DataContract(Name="Employment"), ApiType("TalvoNix.ServiceProviders.Api.EmploymentData, ServiceProvidersApi")]
    public class ResourceEmploymentData : DataContractObject
    {
        /// <summary>
        /// RowNumber is an int?, so a value of 0 is written and only null is omitted.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public Nullable<Int32> RowNumber { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string Description
        {
            get;
            set;
        }

        [DataMember(EmitDefaultValue = false)]
        public double? Quantity
        {
            get;
            set;
        }

        /// <summary>
        /// Here CostDriver and CostCurve are plain strings, whereas ResourceData uses the
        /// CostDriver and CostCurve types under the same names. Values therefore do not map across
        /// without conversion.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string CostDriver
        {
            get;
            set;
        }

        [DataMember(EmitDefaultValue = false)]
        public string CostCurve
        {
            get;
            set;
        }

        [DataMember(EmitDefaultValue = false)]
        public double? ActualWorkHours
        {
            get;
            set;
        }

        [DataMember(EmitDefaultValue = false)]
        public double? ActualPayHours
        {
            get;
            set;
        }
        
        /// <summary>
        /// CostItemUID ties the row to a CostItemData record, using the reference-plus-companion
        /// pattern.
        /// </summary>
        [DataMember(EmitDefaultValue = false), HDRefColumn("CostItemUID"), RefType(typeof(CostItemData))]
        public ObjectReference CostItemRef { get; set; }

        // Readonly
        [DataMember(EmitDefaultValue = false)]
        public CostItemData CostItem { get; set; }

        [DataMember(EmitDefaultValue = false), HDRefColumn("UnitOfMeasureUID"), RefType(typeof(UnitOfMeasureData))]
        public ObjectReference UnitOfMeasureRef { get; set; }

        // Readonly
        [DataMember(EmitDefaultValue = false)]
        public UnitOfMeasureData UnitOfMeasure { get; set; }

        [DataMember(EmitDefaultValue = false), HDRefColumn("CurrencyUID"), RefType(typeof(CurrencyData))]
        public ObjectReference CurrencyRef { get; set; }

        // Readonly
        [DataMember(EmitDefaultValue = false)]
        public CurrencyData Currency { get; set; }


        /// <summary>
        /// The tag column strings here are UserTag1UID to UserTag3UID, not the Tag1UID to Tag3UID
        /// strings used by the two resource classes.
        /// </summary>
        [DataMember(EmitDefaultValue = false), HDRefColumn("UserTag1UID"), RefType(typeof(UserTagData))]
        public ObjectReference UserTag1Ref { get; set; }

        // Readonly
        [DataMember(EmitDefaultValue = false)]
        public UserTagData UserTag1 { get; set; }

        [DataMember(EmitDefaultValue = false), HDRefColumn("UserTag2UID"), RefType(typeof(UserTagData))]
        public ObjectReference UserTag2Ref { get; set; }

        // Readonly
        [DataMember(EmitDefaultValue = false)]
        public UserTagData UserTag2 { get; set; }


        [DataMember(EmitDefaultValue = false), HDRefColumn("UserTag3UID"), RefType(typeof(UserTagData))]
        public ObjectReference UserTag3Ref { get; set; }

        // Readonly
        [DataMember(EmitDefaultValue = false)]
        public UserTagData UserTag3 { get; set; }

        [DataMember(EmitDefaultValue = false), HDRefColumn("AccountUID"), RefType(typeof(AccountData))]
        public ObjectReference AccountRef { get; set; }

        // Readonly
        [DataMember(EmitDefaultValue = false)]
        public AccountData Account { get; set; }

        /// <summary>
        /// Costs is omitted when null.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public Costs Costs
        {
            get;
            set;
        }

        /// <summary>
        /// Holds the link to what this row employs; see EmployedObject.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public EmployedObject EmployedObject
        {
            get;
            set;
        }

        /// <summary>
        /// PayRules is omitted when null.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public PayRules PayRules
        {
            get;
            set;
        }
        [DataMember(EmitDefaultValue = false)]
        public string UserDefined1
        {
            get;
            set;
        }

        [DataMember(EmitDefaultValue = false)]
        public string UserDefined2
        {
            get;
            set;
        }

        [DataMember(EmitDefaultValue = false)]
        public string UserDefined3
        {
            get;
            set;
        }

        [DataMember(EmitDefaultValue = false)]
        public string UserDefined4
        {
            get;
            set;
        }

        [DataMember(EmitDefaultValue = false)]
        public string UserDefined5
        {
            get;
            set;
        }

        /// <summary>
        /// UnitCost, TotalCost, BillingRate and TotalBilling are non-nullable and use a bare
        /// DataMember, so they are always written, including a value of 0. A client cannot tell an
        /// unset figure from a zero one.
        /// </summary>
        [DataMember]
        public double UnitCost
        {
            get;
            set;
        }

        [DataMember]
        public double TotalCost
        {
            get;
            set;
        }

        [DataMember]
        public double BillingRate
        {
            get;
            set;
        }

        [DataMember]
        public double TotalBilling
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Both an assembly pair and a resource pair are present and independent, and nothing here
    /// requires exactly one of them to be set.
    /// </summary>
    [DataContract]
    public class EmployedObject
    {
        /// <summary>
        /// AssemblyRef targets ResourceAssemblyData through the column string ResourceAssemblyUID.
        /// </summary>
        [DataMember(EmitDefaultValue = false), HDRefColumn("ResourceAssemblyUID"), RefType(typeof(ResourceAssemblyData))]
        public ObjectReference AssemblyRef { get; set; }

        /// <summary>
        /// ResourceRef targets ResourceData through the column string ResourceUID. The Resource
        /// companion nests a full ResourceData, which can itself carry scales, account and fuel
        /// data.
        /// </summary>
        [DataMember(EmitDefaultValue = false), HDRefColumn("ResourceUID"), RefType(typeof(ResourceData))]
        public ObjectReference ResourceRef { get; set; }

        // Readonly
        [DataMember(EmitDefaultValue = false)]
        public ResourceAssemblyData Assembly { get; set; }

        // Readonly
        [DataMember(EmitDefaultValue = false)]
        public ResourceData Resource { get; set; }
    }
}
