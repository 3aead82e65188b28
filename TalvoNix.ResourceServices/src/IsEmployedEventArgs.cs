using System;

namespace TalvoNix.ResourceServices
{
	/// <summary>
	/// Asks how an assembly is employed: by maintenance labor employments and/or by others.
	/// </summary>
	public class IsEmployedEventArgs : EventArgs
	{
		public IsEmployedEventArgs(ResourceAssembly resourceAssembly)
		{
			ResourceAssembly = resourceAssembly;
		}

		public ResourceAssembly ResourceAssembly { get; }

		public bool HasMaintenanceEmployments { get; set; }

		public bool HasNonMaintenanceEmployments { get; set; }
	}
}
