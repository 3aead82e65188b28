/*
 * Holds a contact's name, company, email, business address and phone numbers, plus license, bond
 * and insurance details, as plain properties with no logic. Its MappedTable attribute ORs seven
 * entity flags, the widest set in these classes, so a bitwise test for any of those seven flags
 * matches this table.
 */
namespace TalvoNix.DataProvider
{
    [MappedTable("Contact", Entities=EntityFlags.CurrentEstimate | EntityFlags.PreliminaryActuals | EntityFlags.ProjectProperties | EntityFlags.CostCategories | EntityFlags.FieldDocumentTypes | EntityFlags.ResourceTypes | EntityFlags.ActualResources, IsPublic=true)]
    public class ContactData : BusinessObjectData
    {
        /// <summary>
        /// UID alone is marked IsNullable=false; under XmlSerializer a null string is omitted
        /// either way, because false is also the XmlElementAttribute default.
        /// </summary>
        [MappedProperty(IsNullable=false)]
        public string UID { get; set; }

        [MappedProperty()]
        public string FirstName { get; set; }

        [MappedProperty()]
        public string LastName { get; set; }
                
        [MappedProperty()]
        public string CompanyName { get; set; }

        [MappedProperty()]
        public string Email { get; set; }

        [MappedProperty()]
        public string BusinessAddressStreet { get; set; }

        [MappedProperty()]
        public string BusinessAddressCity { get; set; }

        [MappedProperty()]
        public string BusinessAddressState { get; set; }

        [MappedProperty()]
        public string BusinessAddressPostalCode { get; set; }

        [MappedProperty()]
        public string BusinessAddressCountry { get; set; }

        [MappedProperty()]
        public string BusinessPhoneNumber { get; set; }

        [MappedProperty()]
        public string MobilePhoneNumber { get; set; }

        [MappedProperty()]
        public string BusinessFaxNumber { get; set; }
        
        /// <summary>
        /// The licensed, bonded and insured flags are independent of their detail strings; nothing
        /// here clears Licensor or LicenseID when IsLicensed is false, or requires them when it is
        /// true.
        /// </summary>
        [MappedProperty()]
        public bool IsLicensed { get; set; }

        [MappedProperty()]
        public string Licensor { get; set; }

        [MappedProperty()]
        public string LicenseClass { get; set; }

        [MappedProperty()]
        public string LicenseID { get; set; }
        
        [MappedProperty()]
        public string WebSiteURL { get; set; }
        
        [MappedProperty()]
        public bool IsBonded { get; set; }

        [MappedProperty()]
        public string BondCompany { get; set; }

        [MappedProperty()]
        public string BondAgent { get; set; }

        [MappedProperty()]
        public string BondPhoneNumber { get; set; }

        /// <summary>
        /// BondRate has no Specified flag, so it is always serialized, as a 0 element when it was
        /// never set.
        /// </summary>
        [MappedProperty()]
        public double BondRate { get; set; }

        [MappedProperty()]
        public bool IsInsured { get; set; }

        [MappedProperty()]
        public string InsuranceCompany { get; set; }

        [MappedProperty()]
        public string InsuranceAgent { get; set; }

        [MappedProperty()]
        public string InsurancePhoneNumber { get; set; }
    }
}
