using System;

using TalvoNix.JobServices;

namespace TalvoNix.QuoteServices
{
	/// <summary>
	/// A package of quote items (table QuoteItemPackages).
	/// Written for 015's start-up, which only initializes its factory; nothing in the tree shows its columns,
	/// so it holds only the UID (and SaveID) every business object has.
	/// </summary>
	[Serializable]
	public class QuoteItemPackage : BusinessObject
	{
		protected internal QuoteItemPackage()
		{
		}

		protected internal QuoteItemPackage(Job job, QuoteItemPackageFactory factory) : base(job, factory)
		{
		}

		protected internal QuoteItemPackage(Job job, object[] columnValues, QuoteItemPackageFactory factory) : base(job, columnValues, factory)
		{
		}
	}
}
