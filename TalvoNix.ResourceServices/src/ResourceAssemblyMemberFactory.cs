using System;
using System.Collections;

using TalvoNix.JobServices;

namespace TalvoNix.ResourceServices
{
	/// <summary>
	/// Factory of the members of the resource assemblies (table ResourceAssemblyMembers). Before a
	/// resource joins an assembly, the listeners of <see cref="CanAddResourceToAssembly"/> may
	/// object.
	/// </summary>
	public class ResourceAssemblyMemberFactory : BusinessObjectFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.ResourceServices.ResourceAssemblyMemberFactory";
		public const string FactoryName = ASSEMBLY_AND_CLASS_NAME;

		private static readonly ResourceAssemblyMemberFactory mInstance = new ResourceAssemblyMemberFactory();

		/// <summary>Raised before a resource joins an assembly.</summary>
		public static event EventHandler<CanAddResourceToAssemblyEventArgs> CanAddResourceToAssembly;

		/// <summary>Raised to learn how an assembly is employed.</summary>
		public static event EventHandler<IsEmployedEventArgs> IsEmployed;

		public static void Initialize()
		{
			mInstance.Init(new ResourceAssemblyMember(), "ResourceAssemblyMembers");
		}

		protected ResourceAssemblyMemberFactory()
		{
		}

		public static ResourceAssemblyMemberFactory GetFactory()
		{
			return mInstance;
		}

		public override bool IsDataCopiedToNewJobs
		{
			get { return true; }
		}

		public ArrayList GetResourceAssemblyMembers(Job job, ResourceAssembly assembly)
		{
			return GetBusinessObjects(job, "ResourceAssemblyUID", assembly.UID);
		}

		/// <summary>The objects that object to the resource joining the assembly (none: it may).</summary>
		public static CanAddResourceToAssemblyEventArgs CheckCanAddResourceToAssembly(ResourceAssembly assembly, Resource resource)
		{
			var args = new CanAddResourceToAssemblyEventArgs(assembly, resource);
			CanAddResourceToAssembly?.Invoke(mInstance, args);
			return args;
		}

		/// <summary>How the assembly is employed.</summary>
		public static IsEmployedEventArgs GetIsEmployed(ResourceAssembly assembly)
		{
			var args = new IsEmployedEventArgs(assembly);
			IsEmployed?.Invoke(mInstance, args);
			return args;
		}

		/// <summary>
		/// Adds the resource to the assembly; null when a listener objects to it.
		/// </summary>
		public ResourceAssemblyMember CreateResourceAssemblyMember(Job job, ResourceAssembly assembly, Resource resource)
		{
			if (CheckCanAddResourceToAssembly(assembly, resource).Offenders.Count > 0)
			{
				return null;
			}

			assembly.NeedsRefresh = true;
			ResourceAssemblyMember member = (ResourceAssemblyMember) CreateBusinessObject(job, new CreateCommand(job, assembly, resource), null);
			// Members are numbered in the order they were added.
			member.RowNumber = GetResourceAssemblyMembers(job, assembly).Count;
			return member;
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			// A member joins an assembly and a resource, so none is made without them.
			return null;
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new ResourceAssemblyMember(job, columnValues, this);
		}

		protected class CreateCommand : CreateBusinessObjectCommand
		{
			private readonly Job mJob;
			private readonly ResourceAssembly mAssembly;
			private readonly Resource mResource;

			public CreateCommand(Job job, ResourceAssembly assembly, Resource resource)
			{
				mJob = job;
				mAssembly = assembly;
				mResource = resource;
			}

			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				return new ResourceAssemblyMember(mJob, mAssembly, mResource, (ResourceAssemblyMemberFactory) factory);
			}

			public override bool IsAlwaysCreateNew => true;
		}
	}
}
