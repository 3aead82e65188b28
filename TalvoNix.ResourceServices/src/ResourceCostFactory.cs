using System;
using System.Linq;

using TalvoNix.JobServices;

namespace TalvoNix.ResourceServices
{
	/// <summary>
	/// Factory of the resource costs (table ResourceCosts): one record per resource and wage scale,
	/// holding the unit cost of each cost category.
	/// </summary>
	public class ResourceCostFactory : BusinessObjectFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.ResourceServices.ResourceCostFactory";
		public const string FactoryName = ASSEMBLY_AND_CLASS_NAME;

		private static readonly ResourceCostFactory mInstance = new ResourceCostFactory();

		private bool mGetLikeInstanceEnabled = true;

		public static void Initialize()
		{
			mInstance.Init(new ResourceCost(), "ResourceCosts");
		}

		protected ResourceCostFactory()
		{
		}

		public static ResourceCostFactory GetFactory()
		{
			return mInstance;
		}

		public override bool IsDataCopiedToNewJobs
		{
			get { return true; }
		}

		/// <summary>
		/// Whether a cost copied to another job looks for the like cost there (see
		/// ResourceCost.GetLikeInstance).
		/// </summary>
		public bool GetLikeInstanceEnabled
		{
			get { return mGetLikeInstanceEnabled; }
			set { mGetLikeInstanceEnabled = value; }
		}

		/// <summary>The cost record of the resource at the scale; null when there is none.</summary>
		public ResourceCost GetResourceCost(Job job, Resource resource, int scale)
		{
			return GetBusinessObjects(job, "ResourceUID", resource.UID).Cast<ResourceCost>().FirstOrDefault(cost => cost.Scale == scale);
		}

		public ResourceCost CreateResourceCost(Job job, Resource resource, int scale)
		{
			return (ResourceCost) CreateBusinessObject(job, new CreateCommand(job, resource, scale), new GetCommand(resource.UID, scale));
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			// A cost belongs to a resource, so none is made without one.
			return null;
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new ResourceCost(job, columnValues, this);
		}

		protected class GetCommand : GetBusinessObjectCommand
		{
			public GetCommand(Guid resourceUID, int scale)
			{
				mColumnValues["ResourceUID"] = resourceUID;
				mColumnValues["WageScale"] = scale;
			}
		}

		protected class CreateCommand : CreateBusinessObjectCommand
		{
			private readonly Job mJob;
			private readonly Resource mResource;
			private readonly int mScale;

			public CreateCommand(Job job, Resource resource, int scale)
			{
				mJob = job;
				mResource = resource;
				mScale = scale;
			}

			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				return new ResourceCost(mJob, mResource, mScale, (ResourceCostFactory) factory);
			}
		}
	}
}
