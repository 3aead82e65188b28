using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using TalvoNix.JobServices;

namespace TalvoNix.ResourceServices
{
	/// <summary>
	/// Factory of the resources (table Resources). A row becomes the class of its ResourceType.
	/// </summary>
	public class ResourceFactory : BusinessObjectFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.ResourceServices.ResourceFactory";
		public const string FactoryName = ASSEMBLY_AND_CLASS_NAME;

		private static readonly ResourceFactory mInstance = new ResourceFactory();

		/// <summary>The kinds of resources by their ResourceType number.</summary>
		private static readonly Hashtable mResourceTypes = CreateResourceTypes();

		private readonly List<Resource> mZeroCostUpgradedResources = new List<Resource>();
		private readonly Dictionary<BusinessObject, double[]> mUpgradedUtilizationResources = new Dictionary<BusinessObject, double[]>();

		private static Hashtable CreateResourceTypes()
		{
			var types = new Hashtable();
			foreach (var type in new[]
				{
					new ResourceType(ResourceTypes.Labour, "Labor", "Labor", typeof(LaborResource)),
					new ResourceType(ResourceTypes.OwnedEquipment, "Owned Equipment", "Owned Equipment", typeof(EquipmentResource)),
					new ResourceType(ResourceTypes.Material, "Materials", "Materials", typeof(TaxedResource)),
					new ResourceType(ResourceTypes.Supplies, "Supplies", "Supplies", typeof(TaxedResource)),
					new ResourceType(ResourceTypes.Sundry, "Sundry", null, typeof(UniqueResource)),
					new ResourceType(ResourceTypes.InstalledEquipment, "Installed Equipment", "Installed Equipment", typeof(TaxedResource)),
					new ResourceType(ResourceTypes.RentedEquipment, "Rented Equipment", "Rented Equipment", typeof(RentedEquipmentResource)),
				})
			{
				types[type.ID] = type;
			}
			return types;
		}

		public static void Initialize()
		{
			mInstance.Init(new Resource(), "Resources");
		}

		protected ResourceFactory()
		{
		}

		public static ResourceFactory GetFactory()
		{
			return mInstance;
		}

		/// <summary>The kinds of resources: ResourceType number to <see cref="ResourceType"/>.</summary>
		public Hashtable GetResourceTypesMap()
		{
			return (Hashtable) mResourceTypes.Clone();
		}

		public static ResourceType GetResourceType(int resourceType)
		{
			return (ResourceType) mResourceTypes[resourceType];
		}

		public override bool IsDataCopiedToNewJobs
		{
			get { return true; }
		}

		public Resource GetResource(Job job, Guid UID)
		{
			return (Resource) GetBusinessObject(job, UID);
		}

		public Resource GetResource(Job job, string code)
		{
			return (Resource) GetBusinessObject(job, "Code", code);
		}

		/// <summary>
		/// Creates a resource of the given kind with a cost record for each of its scales.
		/// </summary>
		public Resource CreateResource(Job job, int resourceType, string code)
		{
			BeginBatchOperation(job);
			try
			{
				Resource resource = (Resource) CreateBusinessObject(job, new CreateCommand(job, resourceType, code), new GetCommand(code));
				for (int scale = 1; scale <= resource.NumberOfScales; scale++)
				{
					if (ResourceCostFactory.GetFactory().GetResourceCost(job, resource, scale) == null)
					{
						ResourceCostFactory.GetFactory().CreateResourceCost(job, resource, scale);
					}
				}
				return resource;
			}
			finally
			{
				EndBatchOperation(job);
			}
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			return CreateResource(job, ResourceTypes.Labour, "");
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			object type = columnValues[(int) mColumnValueIndices["ResourceType"]];
			ResourceType resourceType = (type is int) ? GetResourceType((int) type) : null;
			Type resourceClass = resourceType?.ResourceClass ?? typeof(Resource);

			return (Resource) Activator.CreateInstance(resourceClass, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public,
				null, new object[] { job, columnValues, this }, null);
		}

		#region Upgrade results

		/// <summary>The resources whose costs became zero in the last upgrade of a job.</summary>
		public Resource[] GetZeroCostUpgradedResources()
		{
			return mZeroCostUpgradedResources.ToArray();
		}

		/// <summary>
		/// The resources and assemblies whose utilization was changed by the last upgrade of a job,
		/// with their utilization before and after.
		/// </summary>
		public Dictionary<BusinessObject, double[]> GetUpgradedUtilizationResources()
		{
			return new Dictionary<BusinessObject, double[]>(mUpgradedUtilizationResources);
		}

		#endregion

		#region Refresh

		/// <summary>Recalculates the factored wage scales of the job's labor resources.</summary>
		public void RefreshLaborRates(Job job)
		{
			foreach (LaborResource resource in GetBusinessObjects(job).OfType<LaborResource>())
			{
				resource.ApplyWageScaleFactors();
			}
		}

		/// <summary>Sums the costs of the job's taxed resources again and updates their billing rates.</summary>
		public void RefreshTaxedResources(Job job)
		{
			foreach (TaxedResource resource in GetBusinessObjects(job).OfType<TaxedResource>())
			{
				resource.SummarizeCosts();
				resource.RefreshBillingInfo();
			}
		}

		/// <summary>Sums the costs of all the job's resources again.</summary>
		public void RefreshDeterminants(Job job)
		{
			foreach (Resource resource in GetBusinessObjects(job).OfType<Resource>())
			{
				resource.SummarizeCosts();
			}
		}

		#endregion

		#region Commands

		protected class GetCommand : GetBusinessObjectCommand
		{
			public GetCommand(string code)
			{
				mColumnValues["Code"] = code;
			}
		}

		protected class CreateCommand : CreateBusinessObjectCommand
		{
			private readonly Job mJob;
			private readonly int mResourceType;
			private readonly string mCode;

			public CreateCommand(Job job, int resourceType, string code)
			{
				mJob = job;
				mResourceType = resourceType;
				mCode = code;
			}

			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				Type resourceClass = GetResourceType(mResourceType)?.ResourceClass ?? typeof(Resource);
				return (Resource) Activator.CreateInstance(resourceClass, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public,
					null, new object[] { mJob, mResourceType, mCode, (ResourceFactory) factory }, null);
			}
		}

		#endregion
	}
}
