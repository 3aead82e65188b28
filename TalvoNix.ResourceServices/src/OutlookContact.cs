using System.Collections.Generic;

namespace TalvoNix.ResourceServices
{
	/// <summary>
	/// A contact dragged in from Outlook: its entry ID and the contact columns it fills, by column
	/// name (CompanyName, FirstName, Email, BusinessAddressCity, ...).
	/// </summary>
	public class OutlookContact
	{
		public string mOutlookEntryID;

		public OutlookContact(string outlookEntryID)
		{
			mOutlookEntryID = outlookEntryID;
		}

		public Dictionary<string, string> Fields { get; } = new Dictionary<string, string>();
	}
}
