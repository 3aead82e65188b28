/*
 * Creates and looks up ActualResource records of the ActualResources table through one shared
 * instance, which Initialize binds to a prototype and the table. Creation sends a CreateCommand
 * with a GetCommand keyed on the identification number. Rows and new objects of the Employee type
 * are built as Employee, others as ActualResource. Helper methods narrow a filter or a UID to
 * active records.
 */
using System;

using TalvoNix.DataAccess;
using TalvoNix.JobServices;

namespace TalvoNix.ResourceServices
{
	/// <summary>
	/// Factory of the actual resources (table ActualResources); employees are built as
	/// <see cref="Employee"/>.
	/// </summary>
	public class ActualResourceFactory : BusinessObjectFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.ResourceServices.ActualResourceFactory";
		/// <summary>
		/// Same string as ASSEMBLY_AND_CLASS_NAME.
		/// </summary>
		public const string FactoryName = ASSEMBLY_AND_CLASS_NAME;

		private static readonly ActualResourceFactory mInstance = new ActualResourceFactory();

		public static void Initialize()
		{
			mInstance.Init(new ActualResource(), "ActualResources");
		}

		protected ActualResourceFactory()
		{
		}

		public static ActualResourceFactory GetFactory()
		{
			return mInstance;
		}

		public ActualResource GetActualResource(Job job, Guid UID)
		{
			return (ActualResource) GetBusinessObject(job, UID);
		}

		public ActualResource GetActualResource(Job job, string identificationNumber)
		{
			return (ActualResource) GetBusinessObject(job, "IdentificationNumber", identificationNumber);
		}

		public ActualResource CreateActualResource(Job job, string identificationNumber, ActualResourceTypes actualResourceType)
		{
			return (ActualResource) CreateBusinessObject(job, new CreateCommand(job, identificationNumber, actualResourceType), new GetCommand(identificationNumber));
		}

		/// <summary>The kinds of resources (Resources.ResourceType) an actual resource can be.</summary>
		public int[] GetSupportedResourceTypes()
		{
			// A new array is built on every call.
			return new[] { ResourceTypes.Labour, ResourceTypes.OwnedEquipment, ResourceTypes.RentedEquipment };
		}

		/// <summary>The given filter, narrowed to the active actual resources.</summary>
		public Filter CreateValidActualResourceFilter(Filter filter)
		{
			Filter activeFilter = new Filter();
			// A null filter or one with no conditions is left out, so the result then holds only
			// the IsActive test. A filter with one name condition gives that filter plus IsActive
			// = true.
			if (filter != null && filter.Conditions.Count > 0)
			{
				activeFilter.AddFilter(filter);
			}
			activeFilter.AddCondition("IsActive", Condition.OperatorType.EQUAL, true);

			return activeFilter;
		}

		/// <summary>The UID when it names an active actual resource, else Guid.Empty.</summary>
		public Guid ValidateActualResourceIsActive(Job job, Guid UID)
		{
			ActualResource actualResource = GetActualResource(job, UID);
			// A missing or inactive record both give Guid.Empty. The UID of an inactive resource
			// therefore returns Guid.Empty.
			return (actualResource != null && actualResource.IsActive) ? UID : Guid.Empty;
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			// Defaults are Employee records with an empty identification number, so CreateCommand
			// builds them as Employee.
			return CreateActualResource(job, "", ActualResourceTypes.Employee);
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			object type = columnValues[(int) mColumnValueIndices["ActualResourceType"]];
			// The `is int` test sends a null, DBNull or non-int type value to the plain
			// ActualResource branch instead of throwing on the cast.
			if (type is int && (int) type == Employee.ResourceTypeID)
			{
				return new Employee(job, columnValues, this);
			}
			return new ActualResource(job, columnValues, this);
		}

		protected class GetCommand : GetBusinessObjectCommand
		{
			public GetCommand(string identificationNumber)
			{
				mColumnValues["IdentificationNumber"] = identificationNumber;
			}
		}

		protected class CreateCommand : CreateBusinessObjectCommand
		{
			private readonly Job mJob;
			private readonly string mIdentificationNumber;
			private readonly ActualResourceTypes mActualResourceType;

			public CreateCommand(Job job, string identificationNumber, ActualResourceTypes actualResourceType)
			{
				mJob = job;
				mIdentificationNumber = identificationNumber;
				mActualResourceType = actualResourceType;
			}

			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				// Labor has the same value as Employee, so it also takes this branch.
				if (mActualResourceType == ActualResourceTypes.Employee)
				{
					return new Employee(mJob, mIdentificationNumber, (ActualResourceFactory) factory);
				}
				return new ActualResource(mJob, mIdentificationNumber, mActualResourceType, (ActualResourceFactory) factory);
			}
		}
	}
}
