/*
 * Reads and creates organizational categories through one static instance that Initialize binds to
 * a prototype and the OrganizationalCategories table. Categories are created by description.
 * CreateOrganizationalCategory hands CreateBusinessObject a CreateCommand that builds the object
 * and a GetCommand that holds the Description value. The default object takes the same path.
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
	/// Factory of the OrganizationalCategory records (table OrganizationalCategories).
	/// </summary>
	public class OrganizationalCategoryFactory : BusinessObjectFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.ResourceServices.OrganizationalCategoryFactory";
		/// <summary>
		/// FactoryName equals ASSEMBLY_AND_CLASS_NAME, which is the same string that Resource's
		/// OrganizationalCategoryUID column gives as its FactoryName.
		/// </summary>
		public const string FactoryName = ASSEMBLY_AND_CLASS_NAME;

		private static readonly OrganizationalCategoryFactory mInstance = new OrganizationalCategoryFactory();

		public static void Initialize()
		{
			mInstance.Init(new OrganizationalCategory(), "OrganizationalCategories");
		}

		protected OrganizationalCategoryFactory()
		{
		}

		public static OrganizationalCategoryFactory GetFactory()
		{
			return mInstance;
		}

		public override bool IsDataCopiedToNewJobs
		{
			get { return true; }
		}

		public OrganizationalCategory GetOrganizationalCategory(Job job, Guid UID)
		{
			return (OrganizationalCategory) GetBusinessObject(job, UID);
		}

		public OrganizationalCategory CreateOrganizationalCategory(Job job, string description)
		{
			return (OrganizationalCategory) CreateBusinessObject(job, new CreateCommand(job, description), new GetCommand(description));
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			return CreateOrganizationalCategory(job, "");
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new OrganizationalCategory(job, columnValues, this);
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
				// The command keeps the job and description until NewBusinessObject runs. It then
				// casts the factory it receives back to OrganizationalCategoryFactory, so a
				// factory of any other type would throw InvalidCastException.
				return new OrganizationalCategory(mJob, mDescription, (OrganizationalCategoryFactory) factory);
			}
		}
	}
}
