/*
 * Supplies ResourceFilter records through one shared factory instance bound to the ResourceFilters
 * table. Initialize passes a prototype filter and the table name to the base Init. After that,
 * GetResourceFilter looks records up by UID and CreateResourceFilter makes new ones by
 * description. Creation hands the base class a command that builds the filter and a command
 * carrying the same Description value.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;

using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.UserInterface;

namespace TalvoNix.ResourceServices
{
	/// <summary>
	/// Factory of the ResourceFilter records (table ResourceFilters).
	/// </summary>
	public class ResourceFilterFactory : BusinessObjectFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.ResourceServices.ResourceFilterFactory";
		public const string FactoryName = ASSEMBLY_AND_CLASS_NAME;

		/// <summary>
		/// Created when the type is first used. GetFactory hands out this instance, and the
		/// protected constructor keeps outside code from making others.
		/// </summary>
		private static readonly ResourceFilterFactory mInstance = new ResourceFilterFactory();

		public static void Initialize()
		{
			mInstance.Init(new ResourceFilter(), "ResourceFilters");
		}

		protected ResourceFilterFactory()
		{
		}

		public static ResourceFilterFactory GetFactory()
		{
			return mInstance;
		}

		/// <summary>
		/// True marks saved filters as data to copy into new jobs.
		/// </summary>
		public override bool IsDataCopiedToNewJobs
		{
			get { return true; }
		}

		public ResourceFilter GetResourceFilter(Job job, Guid UID)
		{
			return (ResourceFilter) GetBusinessObject(job, UID);
		}

		public ResourceFilter CreateResourceFilter(Job job, string description)
		{
			// The create command builds the filter from the job and description. The get command
			// holds the same Description as its column value.
			return (ResourceFilter) CreateBusinessObject(job, new CreateCommand(job, description), new GetCommand(description));
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			// The default filter gets an empty Description. ResourceFilter declares that column
			// non-nullable and unique.
			return CreateResourceFilter(job, "");
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new ResourceFilter(job, columnValues, this);
		}

		protected class GetCommand : GetBusinessObjectCommand
		{
			public GetCommand(string description)
			{
				mColumnValues["Description"] = description;
			}
		}

		protected class CreateCommand : CreateBusinessObjectCommand
		{
			private readonly Job mJob;
			private readonly string mDescription;

			public CreateCommand(Job job, string description)
			{
				mJob = job;
				mDescription = description;
			}

			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				return new ResourceFilter(mJob, mDescription, (ResourceFilterFactory) factory);
			}
		}
	}
}
