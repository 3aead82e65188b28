/*
 * Defines the serializable shape of a contact record: ContactData holds name, phone, email and
 * note strings and nests a business address plus license, bond, insurance and certification
 * groups, with the certification group holding five ContactDBE entries. Every member is marked to
 * be left out of serialized output when it holds its default value, so a sparsely filled contact
 * carries only the fields that were set. Currency and the three user tags each appear twice, once
 * as an ObjectReference and once as the full object. The classes carry data only and contain no
 * logic.
 */
using System.Runtime.Serialization;
using System.ComponentModel;

namespace TalvoNix.WebServices
{
    /// <summary>
    /// The contract name Contact, not the class name ContactData, is what appears in serialized
    /// output, so renaming the class does not change the wire format but changing this Name does.
    /// </summary>
    [ApiType("TalvoNix.ServiceProviders.Api.ContactData, ServiceProvidersApi")]
    [DataContract(Name = "Contact")]
    public class ContactData : DataContractObject
    {
        /// <summary>
        /// EmitDefaultValue false means a null string is omitted from the output instead of being
        /// written as an empty or nil element; every member in this file follows the same rule.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [Description("Company Name")]
        public string CompanyName { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [Description("First Name")]
        public string FirstName { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [Description("Last Name")]
        public string LastName { get; set; }

        /// <summary>
        /// The reference form of the quote currency; RefType names CurrencyData, the same type as
        /// the Currency property below, and both are optional, so a payload may carry the
        /// reference, the full object, both or neither.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [Description("Quote Currency")]
        [HDRefColumn("CurrencyUID")]
        [RefType(typeof(CurrencyData))]
        public ObjectReference CurrencyRef { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public CurrencyData Currency { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public BusinessAddress BusinessAddress { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [Description("Business Phone Number")]
        public string BusinessPhoneNumber { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [Description("Mobile Phone Number")]
        public string MobilePhoneNumber { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [Description("Business Fax Number")]
        public string BusinessFaxNumber { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [Description("Email Address")]
        public string Email { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [Description("Website URL")]
        public string WebSite { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public ContactLicense License { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public ContactBond Bond { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public ContactInsurance Insurance { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public ContactCertification Certification { get; set; }

        /// <summary>
        /// Same reference-plus-object pattern as the currency, repeated for three tag slots that
        /// differ only in the column name given to HDRefColumn.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [Description("User Tag 1")]
        [HDRefColumn("Tag1UID")]
        [RefType(typeof(UserTagData))]
        public ObjectReference UserTag1Ref { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public UserTagData UserTag1 { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [Description("User Tag 2")]
        [HDRefColumn("Tag2UID")]
        [RefType(typeof(UserTagData))]
        public ObjectReference UserTag2Ref { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public UserTagData UserTag2 { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [Description("User Tag 3")]
        [HDRefColumn("Tag3UID")]
        [RefType(typeof(UserTagData))]
        public ObjectReference UserTag3Ref { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public UserTagData UserTag3 { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [Description("Notes")]
        public string Notes { get; set; }

        /// <summary>
        /// Unlike most string members here, this one has no Description attribute.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string ReferenceNumber { get; set; }
    }

    /// <summary>
    /// Plain contract whose name defaults to the class name; all parts are free-form strings with
    /// no validation in this class.
    /// </summary>
    [DataContract]
    public class BusinessAddress
    {
        [DataMember(EmitDefaultValue = false)]
        [Description("Business Address Street")]
        public string Street { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [Description("Business Address City")]
        public string City { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [Description("Business Address State")]
        public string State { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [Description("Business Address Postal Code")]
        public string PostalCode { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [Description("Business Address Country")]
        public string Country { get; set; }
    }
    
    [DataContract]
    public class ContactLicense
    {
        /// <summary>
        /// Being nullable, null is omitted while an explicit false is still serialized, because
        /// false is not the default of bool?; a reader can therefore tell "not licensed" from "not
        /// stated".
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [Description("Is Licensed")]
        public bool? Licensed { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [Description("Licensor")]
        public string Licensor { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [Description("License Class")]
        public string Class { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [Description("License ID")]
        public string ID { get; set; }
    }

    [DataContract]
    public class ContactBond
    {
        /// <summary>
        /// Same tri-state rule as Licensed: only null is dropped from output.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [Description("Is Bonded")]
        public bool? Bonded { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [Description("Bonding Company Name")]
        public string Company { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [Description("Bonding Agent")]
        public string Agent { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [Description("Bonding Phone Number")]
        public string PhoneNumber { get; set; }

        /// <summary>
        /// Nullable so that a rate of 0.0 is still written and only null is dropped; the
        /// description gives this as a cost per 1000, so it holds a rate rather than a total.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [Description("Cost Per 1000")]
        public double? Rate { get; set; }
    }

    [DataContract]
    public class ContactInsurance
    {
        /// <summary>
        /// Same tri-state rule as the license and bond flags.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [Description("Is Insured")]
        public bool? Insured { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [Description("Insurance Company Name")]
        public string Company { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [Description("Insurance Agent")]
        public string Agent { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [Description("Insurance Phone Number")]
        public string PhoneNumber { get; set; }
    }
    /// <summary>
    /// All five certification slots share the ContactDBE type and are individually optional, so a
    /// contact with only WBE filled serializes just that entry plus Comment if set.
    /// </summary>
    [DataContract]
    public class ContactCertification
    {
        [DataMember(EmitDefaultValue = false)]
        public ContactDBE DBE { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public ContactDBE MBE { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public ContactDBE WBE { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public ContactDBE OCE1 { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public ContactDBE OCE2 { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [Description("Certification Comments")]
        public string Comment { get; set; }
    }
    /// <summary>
    /// Pairs a tri-state flag with a number string; because DBE, MBE, WBE, OCE1 and OCE2 all use
    /// this one type, the Description strings here are shown for every slot, and any change to this
    /// class affects all five.
    /// </summary>
    [DataContract]
    public class ContactDBE
    {
        [DataMember(EmitDefaultValue = false)]
        [Description("Is Minority Owned Business Enterprise")]
        public bool? Meets { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [Description("Authority and Certification Number")]
        public string Number { get; set; }
    }

}
