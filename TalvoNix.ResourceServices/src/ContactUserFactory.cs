using System;

using TalvoNix.JobServices;

namespace TalvoNix.ResourceServices
{
	/// <summary>
	/// Base of the factories whose records refer to contacts: a contact they take from the library
	/// becomes the job's copy of it.
	/// </summary>
	public abstract class ContactUserFactory : BusinessObjectFactory
	{
		/// <summary>
		/// The job's contact for the given one: itself when it is the job's, else the job's copy of it,
		/// made when there is none.
		/// </summary>
		public Contact GetJobContact(Job job, Contact contact)
		{
			if (contact == null || contact.JobAttachedTo == job)
			{
				return contact;
			}

			return (Contact) (contact.GetLikeInstance(job, null) ?? contact.CloneTo(job, false));
		}
	}
}
