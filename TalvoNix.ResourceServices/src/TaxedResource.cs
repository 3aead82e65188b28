using System;

using TalvoNix.JobServices;

namespace TalvoNix.ResourceServices
{
	/// <summary>
	/// A resource that is bought and taxed (materials, supplies, installed equipment): it has waste
	/// and a productivity factor, and a sales tax rate or the job's standard tax.
	/// </summary>
	[Serializable]
	public class TaxedResource : Resource
	{
		protected internal TaxedResource()
		{
		}

		protected internal TaxedResource(Job job, int resourceType, string code, ResourceFactory factory) : base(job, resourceType, code, factory)
		{
		}

		protected internal TaxedResource(Job job, object[] columnValues, ResourceFactory factory) : base(job, columnValues, factory)
		{
		}

		public override bool CanHaveWaste
		{
			get { return true; }
		}

		public override bool CanHaveProductivityFactor
		{
			get { return true; }
		}
	}
}
