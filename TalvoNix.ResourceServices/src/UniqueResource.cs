using System;

using TalvoNix.JobServices;

namespace TalvoNix.ResourceServices
{
	/// <summary>
	/// A sundry resource: its costs may go to any category, and it can have waste.
	/// </summary>
	[Serializable]
	public class UniqueResource : Resource
	{
		protected internal UniqueResource()
		{
		}

		protected internal UniqueResource(Job job, int resourceType, string code, ResourceFactory factory) : base(job, resourceType, code, factory)
		{
		}

		protected internal UniqueResource(Job job, object[] columnValues, ResourceFactory factory) : base(job, columnValues, factory)
		{
		}

		public override bool CanHaveWaste
		{
			get { return true; }
		}
	}
}
