/*
 * Holds one account as a flat record. It stores the identity strings UID and Code, primary and
 * secondary quantities with their unit identifiers, and a currency identifier. It also has usage,
 * contribution and calculation flags, twenty user-tag references and ten free-text fields. It maps
 * to table "Account" for CurrentEstimate only. Only Quantity and IsUtilized have ...Specified
 * flags, so under XmlSerializer every other double and bool is always written, even when false or
 * 0.
 */
using System;
using System.Xml.Serialization;

namespace TalvoNix.DataProvider
{
    [MappedTable("Account", Entities = EntityFlags.CurrentEstimate, IsPublic = true)]
    public class AccountData : BusinessObjectData
    {
        #region Properties

        /// <summary>
        /// UID and Code are the only properties in this class marked IsNullable false. The other
        /// strings carry no such mark.
        /// </summary>
        [MappedProperty(IsNullable = false)]
        public string UID { get; set; }
        [MappedProperty(IsNullable = false)]
        public string Code { get; set; }
        [MappedProperty]
        public string Description { get; set; }
        [MappedProperty]
        public double Quantity { get; set; }
        /// <summary>
        /// The property is named UnitOfMeasure, but it is tied to the source name UnitOfMeasureUID
        /// and holds that identifier as a string. SecondaryUnitOfMeasure and Currency follow the
        /// same pattern.
        /// </summary>
        [MappedProperty(SourcePropertyName = "UnitOfMeasureUID")]
        public string UnitOfMeasure { get; set; }
        /// <summary>
        /// SecondaryQuantity has no Specified flag, unlike Quantity. An unset secondary quantity is
        /// therefore written by XmlSerializer as 0 rather than left out.
        /// </summary>
        [MappedProperty]
        public double SecondaryQuantity { get; set; }
        [MappedProperty(SourcePropertyName = "SecondaryUnitOfMeasureUID")]
        public string SecondaryUnitOfMeasure { get; set; }
        [MappedProperty(SourcePropertyName = "CurrencyUID")]
        public string Currency { get; set; }
        [MappedProperty]
        public bool IsUtilized { get; set; }
        [MappedProperty]
        public string Notes { get; set; }
        /// <summary>
        /// These contribution flags have no Allowed or Specified companions, unlike the same-named
        /// flags in AccountCostItemUtilizationData.
        /// </summary>
        [MappedProperty]
        public bool IsQuantityContributorPrimary { get; set; }
        [MappedProperty]
        public bool IsQuantityContributorPrimaryToSecondary { get; set; }
        [MappedProperty]
        public bool IsQuantityContributorSecondary { get; set; }
        [MappedProperty]
        public bool IsQuantityCalculated { get; set; }
        [MappedProperty]
        public bool IsSecondaryQuantityCalculated { get; set; }

        /// <summary>
        /// Tag1 to Tag20 share one pattern: TagN is a UserTagData tied to source name UserTagNUID,
        /// with SetFromSource false. When adding or renumbering a tag, keep the two numbers
        /// matched.
        /// </summary>
        [MappedProperty(SourcePropertyName = "UserTag1UID", SetFromSource = false)]
        public UserTagData Tag1 { get; set; }
        [MappedProperty(SourcePropertyName = "UserTag2UID", SetFromSource = false)]
        public UserTagData Tag2 { get; set; }
        [MappedProperty(SourcePropertyName = "UserTag3UID", SetFromSource = false)]
        public UserTagData Tag3 { get; set; }
        [MappedProperty(SourcePropertyName = "UserTag4UID", SetFromSource = false)]
        public UserTagData Tag4 { get; set; }
        [MappedProperty(SourcePropertyName = "UserTag5UID", SetFromSource = false)]
        public UserTagData Tag5 { get; set; }
        [MappedProperty(SourcePropertyName = "UserTag6UID", SetFromSource = false)]
        public UserTagData Tag6 { get; set; }
        [MappedProperty(SourcePropertyName = "UserTag7UID", SetFromSource = false)]
        public UserTagData Tag7 { get; set; }
        [MappedProperty(SourcePropertyName = "UserTag8UID", SetFromSource = false)]
        public UserTagData Tag8 { get; set; }
        [MappedProperty(SourcePropertyName = "UserTag9UID", SetFromSource = false)]
        public UserTagData Tag9 { get; set; }
        [MappedProperty(SourcePropertyName = "UserTag10UID", SetFromSource = false)]
        public UserTagData Tag10 { get; set; }
        [MappedProperty(SourcePropertyName = "UserTag11UID", SetFromSource = false)]
        public UserTagData Tag11 { get; set; }
        [MappedProperty(SourcePropertyName = "UserTag12UID", SetFromSource = false)]
        public UserTagData Tag12 { get; set; }
        [MappedProperty(SourcePropertyName = "UserTag13UID", SetFromSource = false)]
        public UserTagData Tag13 { get; set; }
        [MappedProperty(SourcePropertyName = "UserTag14UID", SetFromSource = false)]
        public UserTagData Tag14 { get; set; }
        [MappedProperty(SourcePropertyName = "UserTag15UID", SetFromSource = false)]
        public UserTagData Tag15 { get; set; }
        [MappedProperty(SourcePropertyName = "UserTag16UID", SetFromSource = false)]
        public UserTagData Tag16 { get; set; }
        [MappedProperty(SourcePropertyName = "UserTag17UID", SetFromSource = false)]
        public UserTagData Tag17 { get; set; }
        [MappedProperty(SourcePropertyName = "UserTag18UID", SetFromSource = false)]
        public UserTagData Tag18 { get; set; }
        [MappedProperty(SourcePropertyName = "UserTag19UID", SetFromSource = false)]
        public UserTagData Tag19 { get; set; }
        [MappedProperty(SourcePropertyName = "UserTag20UID", SetFromSource = false)]
        public UserTagData Tag20 { get; set; }

        /// <summary>
        /// XmlSerializer omits a null string member by default. So an unset UserDefinedN produces
        /// no element, while an empty string produces an empty one.
        /// </summary>
        [MappedProperty]
        public string UserDefined1 { get; set; }
        [MappedProperty]
        public string UserDefined2 { get; set; }
        [MappedProperty]
        public string UserDefined3 { get; set; }
        [MappedProperty]
        public string UserDefined4 { get; set; }
        [MappedProperty]
        public string UserDefined5 { get; set; }
        [MappedProperty]
        public string UserDefined6 { get; set; }
        [MappedProperty]
        public string UserDefined7 { get; set; }
        [MappedProperty]
        public string UserDefined8 { get; set; }
        [MappedProperty]
        public string UserDefined9 { get; set; }
        [MappedProperty]
        public string UserDefined10 { get; set; }

        #endregion
        #region Flags
        /// <summary>
        /// QuantitySpecified must be set to true alongside Quantity, or XmlSerializer leaves
        /// Quantity out of the output. After deserialization, a false flag means no Quantity
        /// element was present.
        /// </summary>
        [XmlIgnore]
        public bool QuantitySpecified { get; set; }
        [XmlIgnore]
        public bool IsUtilizedSpecified { get; set; }

        #endregion
    }
}
