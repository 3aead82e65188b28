/*
 * Supplies ResourceFile records through one shared factory instance tied to the ResourceFiles
 * table. Initialize gives that instance a prototype record and the table name through the base
 * Init. Records are fetched by UID. Creation hands the base class two commands: one that builds
 * the record from a job and a description, and one that carries the same Description value. When
 * the base class asks for a default record, it gets a ResourceFile with an empty description.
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
	/// Factory of the ResourceFile records (table ResourceFiles).
	/// </summary>
	public class ResourceFileFactory : BusinessObjectFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.ResourceServices.ResourceFileFactory";
		public const string FactoryName = ASSEMBLY_AND_CLASS_NAME;

		/// <summary>
		/// Built once, when the type is first used. The constructor is protected, so outside code
		/// reaches this instance only through GetFactory.
		/// </summary>
		private static readonly ResourceFileFactory mInstance = new ResourceFileFactory();

		public static void Initialize()
		{
			mInstance.Init(new ResourceFile(), "ResourceFiles");
		}

		protected ResourceFileFactory()
		{
		}

		public static ResourceFileFactory GetFactory()
		{
			return mInstance;
		}

		/// <summary>
		/// Returning true marks ResourceFile records as data to copy into new jobs.
		/// </summary>
		public override bool IsDataCopiedToNewJobs
		{
			get { return true; }
		}

		public ResourceFile GetResourceFile(Job job, Guid UID)
		{
			// A null result from the lookup passes through the cast as null. A non-null object of
			// another type throws InvalidCastException.
			return (ResourceFile) GetBusinessObject(job, UID);
		}

		public ResourceFile CreateResourceFile(Job job, string description)
		{
			return (ResourceFile) CreateBusinessObject(job, new CreateCommand(job, description), new GetCommand(description));
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			return CreateResourceFile(job, "");
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new ResourceFile(job, columnValues, this);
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
				// The cast throws InvalidCastException if a factory of another type is passed in.
				return new ResourceFile(mJob, mDescription, (ResourceFileFactory) factory);
			}
		}
	}
}
