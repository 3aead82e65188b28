/*
 * Creates and finds the ResourceAssembly rows of a job through a single shared factory instance.
 * Initialize must run before use, because it binds the prototype object to the ResourceAssemblies
 * table. Creation goes through the base CreateBusinessObject with two commands: one builds the new
 * assembly and one carries the Code to match on.
 */
using System;
using System.Linq;

using TalvoNix.JobServices;

namespace TalvoNix.ResourceServices
{
	/// <summary>
	/// Factory of the resource assemblies (table ResourceAssemblies).
	/// </summary>
	public class ResourceAssemblyFactory : BusinessObjectFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.ResourceServices.ResourceAssemblyFactory";
		public const string FactoryName = ASSEMBLY_AND_CLASS_NAME;

		/// <summary>
		/// Built when the type is first used; it is bound to its table only once Initialize has
		/// run.
		/// </summary>
		private static readonly ResourceAssemblyFactory mInstance = new ResourceAssemblyFactory();

		public static void Initialize()
		{
			mInstance.Init(new ResourceAssembly(), "ResourceAssemblies");
		}

		protected ResourceAssemblyFactory()
		{
		}

		public static ResourceAssemblyFactory GetFactory()
		{
			return mInstance;
		}

		/// <summary>
		/// True, so assemblies are carried into newly created jobs.
		/// </summary>
		public override bool IsDataCopiedToNewJobs
		{
			get { return true; }
		}

		public ResourceAssembly GetResourceAssembly(Job job, Guid UID)
		{
			return (ResourceAssembly) GetBusinessObject(job, UID);
		}

		/// <summary>The assembly the job's equipment uses for maintenance labor by default; null when none is marked.</summary>
		public ResourceAssembly GetJobDefaultMaintenanceLaborAssembly(Job job)
		{
			// FirstOrDefault gives null when no assembly is marked and the first one found when
			// several are.
			return GetBusinessObjects(job, "IsJobDefaultMaintenanceLaborAssembly", true).Cast<ResourceAssembly>().FirstOrDefault();
		}

		public ResourceAssembly CreateResourceAssembly(Job job, string code)
		{
			return (ResourceAssembly) CreateBusinessObject(job, new CreateCommand(job, code), new GetCommand(code));
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			// The default assembly starts with an empty code.
			return CreateResourceAssembly(job, "");
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new ResourceAssembly(job, columnValues, this);
		}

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
			private readonly string mCode;

			public CreateCommand(Job job, string code)
			{
				mJob = job;
				mCode = code;
			}

			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				return new ResourceAssembly(mJob, mCode, (ResourceAssemblyFactory) factory);
			}
		}
	}
}
