/*
 * Contact record whose columns live in the base class and are mapped by DatabaseColumn attributes,
 * mostly as plain pass-through properties. ContactDescriptor is derived: a changed CompanyName,
 * FirstName or LastName, or a PopulateFields call, rebuilds it through GetContactDescriptor with
 * the company included. OutlookEntryID holds either an Outlook entry id or another contact's UID
 * as text. GetLikeInstance relies on that double use to link a contact with its counterpart in
 * another job, trying three lookups in turn and returning the first hit.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;

using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.UserInterface;

namespace TalvoNix.ResourceServices
{
	/// <summary>
	/// A contact of the address book (a company and/or a person): sellers, subcontractors,
	/// competitors, bond and insurance companies. The contacts of the library are kept in step with
	/// the jobs' contacts by ContactFactory.
	/// </summary>
	[Serializable]
	public class Contact : BusinessObject
	{
		protected internal Contact()
		{
		}

		/// <summary>
		/// A new contact stores the entry id as given (it may be null or empty) and starts active.
		/// All other columns keep what the base constructor gives them.
		/// </summary>
		protected internal Contact(Job job, string outlookEntryID, ContactFactory factory) : base(job, factory)
		{
			SetColumnValueDirect("OutlookEntryID", outlookEntryID);
			SetColumnValueDirect("IsActive", true);
		}

		/// <summary>
		/// Rebuilds a stored row. The order of columnValues is whatever the factory supplies, and
		/// nothing is recomputed here, so the stored descriptor is kept as is.
		/// </summary>
		protected internal Contact(Job job, object[] columnValues, ContactFactory factory) : base(job, columnValues, factory)
		{
		}

		/// <summary>
		/// The text a contact is shown with: "Company - First Last", or the part that is there; without
		/// the company when includeCompanyName is false.
		/// </summary>
		public static string GetContactDescriptor(string companyName, string firstName, string lastName, bool includeCompanyName)
		{
			// Only non-empty parts are joined, so no stray space appears: ("", "Ann", null) gives
			// "Ann", and two empty parts give "".
			string name = string.Join(" ", new[] { firstName, lastName }.Where(part => !string.IsNullOrEmpty(part)));
			// With a company, ("Bay Builders", "Ann", "Lee", true) gives "Bay Builders - Ann Lee".
			// With includeCompanyName false it gives "Ann Lee", and an empty company also gives
			// just the name.
			if (!includeCompanyName || string.IsNullOrEmpty(companyName))
			{
				return name;
			}

			// A company with no person name gives the company alone: ("Bay Builders", "", "",
			// true) gives "Bay Builders". If all three parts are empty, the result is "".
			return (name.Length == 0) ? companyName : companyName + " - " + name;
		}

		public string GetFullName(bool includeCompanyName)
		{
			return GetContactDescriptor(CompanyName, FirstName, LastName, includeCompanyName);
		}

		/// <summary>
		/// Always stores the form with the company, whatever form GetFullName callers ask for.
		/// </summary>
		private void UpdateContactDescriptor()
		{
			SetColumnValueDirect("ContactDescriptor", GetContactDescriptor(CompanyName, FirstName, LastName, true));
		}

		/// <summary>Takes over the fields an Outlook contact has.</summary>
		public void PopulateFields(OutlookContact outlookContact)
		{
			// BeginEdit and EndEdit bracket the whole batch of column writes. The inner braces
			// only group the lines visually.
			BeginEdit();
			{
				SetColumnValueDirect("OutlookEntryID", outlookContact.mOutlookEntryID);
				// Each field key is used as the column name as it stands.
				foreach (var field in outlookContact.Fields)
				{
					// Writing columns directly skips the name property setters, so the descriptor
					// is not rebuilt per field. The single rebuild after the loop catches any name
					// fields that came in.
					SetColumnValueDirect(field.Key, field.Value);
				}
				UpdateContactDescriptor();
			}
			EndEdit();
		}

		/// <summary>
		/// The contact of the given job that is the same address book entry: the one whose
		/// OutlookEntryID holds this contact's UID (a job's copy of a library contact), the one whose
		/// UID this contact's OutlookEntryID holds (the library contact of a copy), or the one with the
		/// same Outlook entry.
		/// </summary>
		public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
		{
			// A deleted contact has no counterpart in any job.
			if (IsDeleted)
			{
				return null;
			}

			// First lookup: the job's contact whose OutlookEntryID is this contact's UID as text,
			// that is, a copy made from this one. If several match, the first returned wins.
			BusinessObject contact = mFactory.GetBusinessObjects(job, "OutlookEntryID", UID.ToString()).Cast<BusinessObject>().FirstOrDefault();
			// Second lookup: when this entry id parses as a Guid, it is taken as the UID of a
			// contact in the job. Real Outlook ids that do not parse fall through to the next
			// step.
			if (contact == null && Guid.TryParse(OutlookEntryID, out Guid libraryUID))
			{
				contact = mFactory.GetBusinessObject(job, libraryUID);
			}
			// Third lookup: a contact with the same raw entry id. It is skipped when the id is
			// empty, so contacts with blank ids never match each other.
			if (contact == null && !string.IsNullOrEmpty(OutlookEntryID))
			{
				contact = mFactory.GetBusinessObjects(job, "OutlookEntryID", OutlookEntryID).Cast<BusinessObject>().FirstOrDefault();
			}

			// Null when none of the three lookups found a contact.
			return contact;
		}

		public override string ToString()
		{
			// Gives "" rather than null when no descriptor has been stored yet.
			return ContactDescriptor ?? string.Empty;
		}

		[DatabaseColumn("CompanyName", SqlDbType.NVarChar, 100, HumanReadableIndex = 0, IsLocalized = true)]
		public string CompanyName
		{
			get { return GetColumnString("CompanyName"); }
			set
			{
				// The descriptor is rebuilt only when SetColumnValueDirect reports true. The same
				// pattern guards FirstName and LastName below.
				if (SetColumnValueDirect("CompanyName", value))
				{
					UpdateContactDescriptor();
				}
			}
		}

		[DatabaseColumn("FirstName", SqlDbType.NVarChar, 50, HumanReadableIndex = 0.1f)]
		public string FirstName
		{
			get { return GetColumnString("FirstName"); }
			set
			{
				if (SetColumnValueDirect("FirstName", value))
				{
					UpdateContactDescriptor();
				}
			}
		}

		[DatabaseColumn("LastName", SqlDbType.NVarChar, 50, HumanReadableIndex = 0.2f)]
		public string LastName
		{
			get { return GetColumnString("LastName"); }
			set
			{
				if (SetColumnValueDirect("LastName", value))
				{
					UpdateContactDescriptor();
				}
			}
		}

		/// <summary>
		/// Marked read-only and as the display field. The setter still writes it directly, but the
		/// next name change or PopulateFields call overwrites whatever was set.
		/// </summary>
		[DatabaseColumn("ContactDescriptor", SqlDbType.NVarChar, 260, HumanReadableIndex = 0.3f, IsReadOnly = true, IsDisplayField = true)]
		public string ContactDescriptor
		{
			get { return GetColumnString("ContactDescriptor"); }
			set { SetColumnValueDirect("ContactDescriptor", value); }
		}

		/// <summary>
		/// New contacts get true from the constructor. Loaded rows keep their stored value.
		/// </summary>
		[DatabaseColumn("IsActive", SqlDbType.Bit, 1, HumanReadableIndex = 0.4f)]
		public bool IsActive
		{
			get { return GetColumnBool("IsActive"); }
			set { SetColumnValueDirect("IsActive", value); }
		}

		/// <summary>
		/// Has no HumanReadableIndex and allows up to 200 characters. It holds either an Outlook id
		/// or a contact UID in text form, which GetLikeInstance parses back.
		/// </summary>
		[DatabaseColumn("OutlookEntryID", SqlDbType.NVarChar, 200)]
		public string OutlookEntryID
		{
			get { return GetColumnString("OutlookEntryID"); }
			set { SetColumnValueDirect("OutlookEntryID", value); }
		}

		/// <summary>
		/// Carries HumanReadableIndex 1, after the 0 to 0.4 of the name, descriptor and IsActive
		/// columns.
		/// </summary>
		[DatabaseColumn("Email", SqlDbType.NVarChar, 100, HumanReadableIndex = 1)]
		public string Email
		{
			get { return GetColumnString("Email"); }
			set { SetColumnValueDirect("Email", value); }
		}

		/// <summary>
		/// The address columns are free text of up to 100 or 50 characters. Their getters and
		/// setters do no formatting or checking.
		/// </summary>
		[DatabaseColumn("BusinessAddressStreet", SqlDbType.NVarChar, 100)]
		public string BusinessAddressStreet
		{
			get { return GetColumnString("BusinessAddressStreet"); }
			set { SetColumnValueDirect("BusinessAddressStreet", value); }
		}

		[DatabaseColumn("BusinessAddressCity", SqlDbType.NVarChar, 50)]
		public string BusinessAddressCity
		{
			get { return GetColumnString("BusinessAddressCity"); }
			set { SetColumnValueDirect("BusinessAddressCity", value); }
		}

		[DatabaseColumn("BusinessAddressState", SqlDbType.NVarChar, 50)]
		public string BusinessAddressState
		{
			get { return GetColumnString("BusinessAddressState"); }
			set { SetColumnValueDirect("BusinessAddressState", value); }
		}

		[DatabaseColumn("BusinessAddressPostalCode", SqlDbType.NVarChar, 50)]
		public string BusinessAddressPostalCode
		{
			get { return GetColumnString("BusinessAddressPostalCode"); }
			set { SetColumnValueDirect("BusinessAddressPostalCode", value); }
		}

		[DatabaseColumn("BusinessAddressCountry", SqlDbType.NVarChar, 50)]
		public string BusinessAddressCountry
		{
			get { return GetColumnString("BusinessAddressCountry"); }
			set { SetColumnValueDirect("BusinessAddressCountry", value); }
		}

		/// <summary>
		/// Phone and fax numbers are free text of up to 50 characters, stored exactly as given.
		/// </summary>
		[DatabaseColumn("BusinessPhoneNumber", SqlDbType.NVarChar, 50)]
		public string BusinessPhoneNumber
		{
			get { return GetColumnString("BusinessPhoneNumber"); }
			set { SetColumnValueDirect("BusinessPhoneNumber", value); }
		}

		[DatabaseColumn("MobilePhoneNumber", SqlDbType.NVarChar, 50)]
		public string MobilePhoneNumber
		{
			get { return GetColumnString("MobilePhoneNumber"); }
			set { SetColumnValueDirect("MobilePhoneNumber", value); }
		}

		[DatabaseColumn("BusinessFaxNumber", SqlDbType.NVarChar, 50)]
		public string BusinessFaxNumber
		{
			get { return GetColumnString("BusinessFaxNumber"); }
			set { SetColumnValueDirect("BusinessFaxNumber", value); }
		}

		/// <summary>
		/// The only column with IsHyperlinkingAllowed set.
		/// </summary>
		[DatabaseColumn("WebSiteURL", SqlDbType.NVarChar, 200, IsHyperlinkingAllowed = true)]
		public string WebSiteURL
		{
			get { return GetColumnString("WebSiteURL"); }
			set { SetColumnValueDirect("WebSiteURL", value); }
		}

		/// <summary>
		/// The licence group is a flag plus three text columns, and each is set on its own:
		/// clearing IsLicensed leaves Licensor, LicenseClass and LicenseID as they were.
		/// </summary>
		[DatabaseColumn("IsLicensed", SqlDbType.Bit, 1)]
		public bool IsLicensed
		{
			get { return GetColumnBool("IsLicensed"); }
			set { SetColumnValueDirect("IsLicensed", value); }
		}

		[DatabaseColumn("Licensor", SqlDbType.NVarChar, 50)]
		public string Licensor
		{
			get { return GetColumnString("Licensor"); }
			set { SetColumnValueDirect("Licensor", value); }
		}

		[DatabaseColumn("LicenseClass", SqlDbType.NVarChar, 50)]
		public string LicenseClass
		{
			get { return GetColumnString("LicenseClass"); }
			set { SetColumnValueDirect("LicenseClass", value); }
		}

		[DatabaseColumn("LicenseID", SqlDbType.NVarChar, 50)]
		public string LicenseID
		{
			get { return GetColumnString("LicenseID"); }
			set { SetColumnValueDirect("LicenseID", value); }
		}

		/// <summary>
		/// The bond group follows the same pattern: the flag and the company, agent and phone
		/// columns are independent of each other.
		/// </summary>
		[DatabaseColumn("IsBonded", SqlDbType.Bit, 1)]
		public bool IsBonded
		{
			get { return GetColumnBool("IsBonded"); }
			set { SetColumnValueDirect("IsBonded", value); }
		}

		[DatabaseColumn("BondCompany", SqlDbType.NVarChar, 50)]
		public string BondCompany
		{
			get { return GetColumnString("BondCompany"); }
			set { SetColumnValueDirect("BondCompany", value); }
		}

		[DatabaseColumn("BondAgent", SqlDbType.NVarChar, 50)]
		public string BondAgent
		{
			get { return GetColumnString("BondAgent"); }
			set { SetColumnValueDirect("BondAgent", value); }
		}

		[DatabaseColumn("BondPhoneNumber", SqlDbType.NVarChar, 50)]
		public string BondPhoneNumber
		{
			get { return GetColumnString("BondPhoneNumber"); }
			set { SetColumnValueDirect("BondPhoneNumber", value); }
		}

		/// <summary>
		/// Stored as Float and shown with three decimals. The setter takes any double, with no
		/// range check.
		/// </summary>
		[DatabaseColumn("BondRate", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Three)]
		public double BondRate
		{
			get { return GetColumnDouble("BondRate"); }
			set { SetColumnValueDirect("BondRate", value); }
		}

		/// <summary>
		/// The insurance group repeats the pattern: the flag does not clear or require the company,
		/// agent and phone values.
		/// </summary>
		[DatabaseColumn("IsInsured", SqlDbType.Bit, 1)]
		public bool IsInsured
		{
			get { return GetColumnBool("IsInsured"); }
			set { SetColumnValueDirect("IsInsured", value); }
		}

		[DatabaseColumn("InsuranceCompany", SqlDbType.NVarChar, 50)]
		public string InsuranceCompany
		{
			get { return GetColumnString("InsuranceCompany"); }
			set { SetColumnValueDirect("InsuranceCompany", value); }
		}

		[DatabaseColumn("InsuranceAgent", SqlDbType.NVarChar, 50)]
		public string InsuranceAgent
		{
			get { return GetColumnString("InsuranceAgent"); }
			set { SetColumnValueDirect("InsuranceAgent", value); }
		}

		[DatabaseColumn("InsurancePhoneNumber", SqlDbType.NVarChar, 50)]
		public string InsurancePhoneNumber
		{
			get { return GetColumnString("InsurancePhoneNumber"); }
			set { SetColumnValueDirect("InsurancePhoneNumber", value); }
		}

		/// <summary>
		/// DBE, MBE and WBE each pair a Bit flag with a 50-character number column, and each pair
		/// is set independently.
		/// </summary>
		[DatabaseColumn("IsDBE", SqlDbType.Bit, 1)]
		public bool IsDBE
		{
			get { return GetColumnBool("IsDBE"); }
			set { SetColumnValueDirect("IsDBE", value); }
		}

		[DatabaseColumn("DBENumber", SqlDbType.NVarChar, 50)]
		public string DBENumber
		{
			get { return GetColumnString("DBENumber"); }
			set { SetColumnValueDirect("DBENumber", value); }
		}

		[DatabaseColumn("IsMBE", SqlDbType.Bit, 1)]
		public bool IsMBE
		{
			get { return GetColumnBool("IsMBE"); }
			set { SetColumnValueDirect("IsMBE", value); }
		}

		[DatabaseColumn("MBENumber", SqlDbType.NVarChar, 50)]
		public string MBENumber
		{
			get { return GetColumnString("MBENumber"); }
			set { SetColumnValueDirect("MBENumber", value); }
		}

		[DatabaseColumn("IsWBE", SqlDbType.Bit, 1)]
		public bool IsWBE
		{
			get { return GetColumnBool("IsWBE"); }
			set { SetColumnValueDirect("IsWBE", value); }
		}

		[DatabaseColumn("WBENumber", SqlDbType.NVarChar, 50)]
		public string WBENumber
		{
			get { return GetColumnString("WBENumber"); }
			set { SetColumnValueDirect("WBENumber", value); }
		}

		/// <summary>
		/// Seven further certification slots, numbered 1 to 7, each repeat the flag-plus-number
		/// pairing with no link between slots.
		/// </summary>
		[DatabaseColumn("IsOtherCertification1", SqlDbType.Bit, 1)]
		public bool IsOtherCertification1
		{
			get { return GetColumnBool("IsOtherCertification1"); }
			set { SetColumnValueDirect("IsOtherCertification1", value); }
		}

		[DatabaseColumn("OtherCertification1Number", SqlDbType.NVarChar, 50)]
		public string OtherCertification1Number
		{
			get { return GetColumnString("OtherCertification1Number"); }
			set { SetColumnValueDirect("OtherCertification1Number", value); }
		}

		[DatabaseColumn("IsOtherCertification2", SqlDbType.Bit, 1)]
		public bool IsOtherCertification2
		{
			get { return GetColumnBool("IsOtherCertification2"); }
			set { SetColumnValueDirect("IsOtherCertification2", value); }
		}

		[DatabaseColumn("OtherCertification2Number", SqlDbType.NVarChar, 50)]
		public string OtherCertification2Number
		{
			get { return GetColumnString("OtherCertification2Number"); }
			set { SetColumnValueDirect("OtherCertification2Number", value); }
		}

		[DatabaseColumn("IsOtherCertification3", SqlDbType.Bit, 1)]
		public bool IsOtherCertification3
		{
			get { return GetColumnBool("IsOtherCertification3"); }
			set { SetColumnValueDirect("IsOtherCertification3", value); }
		}

		[DatabaseColumn("OtherCertification3Number", SqlDbType.NVarChar, 50)]
		public string OtherCertification3Number
		{
			get { return GetColumnString("OtherCertification3Number"); }
			set { SetColumnValueDirect("OtherCertification3Number", value); }
		}

		[DatabaseColumn("IsOtherCertification4", SqlDbType.Bit, 1)]
		public bool IsOtherCertification4
		{
			get { return GetColumnBool("IsOtherCertification4"); }
			set { SetColumnValueDirect("IsOtherCertification4", value); }
		}

		[DatabaseColumn("OtherCertification4Number", SqlDbType.NVarChar, 50)]
		public string OtherCertification4Number
		{
			get { return GetColumnString("OtherCertification4Number"); }
			set { SetColumnValueDirect("OtherCertification4Number", value); }
		}

		[DatabaseColumn("IsOtherCertification5", SqlDbType.Bit, 1)]
		public bool IsOtherCertification5
		{
			get { return GetColumnBool("IsOtherCertification5"); }
			set { SetColumnValueDirect("IsOtherCertification5", value); }
		}

		[DatabaseColumn("OtherCertification5Number", SqlDbType.NVarChar, 50)]
		public string OtherCertification5Number
		{
			get { return GetColumnString("OtherCertification5Number"); }
			set { SetColumnValueDirect("OtherCertification5Number", value); }
		}

		[DatabaseColumn("IsOtherCertification6", SqlDbType.Bit, 1)]
		public bool IsOtherCertification6
		{
			get { return GetColumnBool("IsOtherCertification6"); }
			set { SetColumnValueDirect("IsOtherCertification6", value); }
		}

		[DatabaseColumn("OtherCertification6Number", SqlDbType.NVarChar, 50)]
		public string OtherCertification6Number
		{
			get { return GetColumnString("OtherCertification6Number"); }
			set { SetColumnValueDirect("OtherCertification6Number", value); }
		}

		/// <summary>
		/// The last of the seven slots. Its flag and number are likewise independent.
		/// </summary>
		[DatabaseColumn("IsOtherCertification7", SqlDbType.Bit, 1)]
		public bool IsOtherCertification7
		{
			get { return GetColumnBool("IsOtherCertification7"); }
			set { SetColumnValueDirect("IsOtherCertification7", value); }
		}

		[DatabaseColumn("OtherCertification7Number", SqlDbType.NVarChar, 50)]
		public string OtherCertification7Number
		{
			get { return GetColumnString("OtherCertification7Number"); }
			set { SetColumnValueDirect("OtherCertification7Number", value); }
		}
	}
}
