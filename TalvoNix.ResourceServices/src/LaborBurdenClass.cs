using System;

using TalvoNix.JobServices;

namespace TalvoNix.ResourceServices
{
	/// <summary>
	/// A labor burden class (table LaborBurdenClasses).
	/// Written for 015's start-up, which only initializes its factory; nothing in the tree shows its columns,
	/// so it holds only the UID (and SaveID) every business object has.
	/// </summary>
	[Serializable]
	public class LaborBurdenClass : BusinessObject
	{
		protected internal LaborBurdenClass()
		{
		}

		protected internal LaborBurdenClass(Job job, LaborBurdenClassFactory factory) : base(job, factory)
		{
		}

		protected internal LaborBurdenClass(Job job, object[] columnValues, LaborBurdenClassFactory factory) : base(job, columnValues, factory)
		{
		}
	}
}
