using System;
using System.Collections.Generic;

using TalvoNix.JobServices;

namespace TalvoNix.ResourceServices
{
	/// <summary>
	/// Asks whether a resource may join an assembly; each object that would then count the
	/// resource twice adds itself as an offender.
	/// </summary>
	public class CanAddResourceToAssemblyEventArgs : EventArgs
	{
		private readonly List<BusinessObject> mOffenders = new List<BusinessObject>();

		public CanAddResourceToAssemblyEventArgs(ResourceAssembly assembly, Resource resource)
		{
			Assembly = assembly;
			Resource = resource;
		}

		public ResourceAssembly Assembly { get; }

		public Resource Resource { get; }

		public IList<BusinessObject> Offenders
		{
			get { return mOffenders.AsReadOnly(); }
		}

		public void AddOffender(BusinessObject offender)
		{
			mOffenders.Add(offender);
		}
	}
}
