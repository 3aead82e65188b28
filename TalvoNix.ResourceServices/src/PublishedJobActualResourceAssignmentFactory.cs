/*
 * Creates assignments when actual resources are dropped on published jobs. GetAllowedInsertAction
 * accepts a drop only when every dragged item is an ActualResource and the target is a
 * PublishedJob. InsertBusinessObjects then creates one assignment per job and resource pair
 * through CreateAssignment, keyed by the job's Code and the resource's UID.
 */
using System;
using System.Collections;
using System.Linq;

using TalvoNix.JobServices;

namespace TalvoNix.ResourceServices
{
	/// <summary>
	/// Factory of the assignments of actual resources to published jobs (table
	/// PublishedJobActualResourceAssignments); PublishedJobFactory hands it the inserts on published
	/// jobs.
	/// </summary>
	public class PublishedJobActualResourceAssignmentFactory : BusinessObjectFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.ResourceServices.PublishedJobActualResourceAssignmentFactory";
		public const string FactoryName = ASSEMBLY_AND_CLASS_NAME;

		private static readonly PublishedJobActualResourceAssignmentFactory mInstance = new PublishedJobActualResourceAssignmentFactory();

		public static void Initialize()
		{
			mInstance.Init(new PublishedJobActualResourceAssignment(), "PublishedJobActualResourceAssignments");
		}

		protected PublishedJobActualResourceAssignmentFactory()
		{
		}

		public static PublishedJobActualResourceAssignmentFactory GetFactory()
		{
			return mInstance;
		}

		public PublishedJobActualResourceAssignment CreateAssignment(Job job, string jobCode, ActualResource actualResource)
		{
			return (PublishedJobActualResourceAssignment) CreateBusinessObject(job, new CreateCommand(job, jobCode, actualResource.UID), new GetCommand(jobCode, actualResource.UID));
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			// An assignment joins a published job and an actual resource, so none is made without them.
			return null;
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new PublishedJobActualResourceAssignment(job, columnValues, this);
		}

		/// <summary>Actual resources dropped on a published job are assigned to it.</summary>
		public override InsertActionFlags GetAllowedInsertAction(Job job, object source, object dest)
		{
			// A drag of several items arrives as an ArrayList and a single item as itself. The
			// single item is wrapped in a one-element array, and the cast gives both operands of
			// ?? one type. A null source becomes an array that holds null, which fails the
			// ActualResource test below.
			IEnumerable items = (source as ArrayList) ?? (IEnumerable) new[] { source };
			// Any() rejects an empty list, since All() alone is true when there are no items.
			// Example: two ActualResources dropped on a PublishedJob allow Link and
			// InsertUnderParent. One ActualResource together with a Group, or any target that is
			// not a PublishedJob, gives None.
			if (dest is PublishedJob && items.Cast<object>().Any() && items.Cast<object>().All(item => item is ActualResource))
			{
				return InsertActionFlags.Link | InsertActionFlags.InsertUnderParent;
			}

			return InsertActionFlags.None;
		}

		/// <summary>Assigns each actual resource to each published job of parentObjects.</summary>
		protected override ArrayList InsertBusinessObjects(Job job, ArrayList parentObjects, ArrayList objects, InsertActionFlags action, Hashtable userResponses)
		{
			ArrayList inserted = new ArrayList();
			// A null parent list is read as empty, so nothing is inserted. Parents that are not a
			// PublishedJob and objects that are not an ActualResource are skipped by OfType.
			// Example: 2 jobs and 3 resources give 6 assignments, with all of the first job's
			// before the second's.
			foreach (PublishedJob publishedJob in (parentObjects ?? new ArrayList()).OfType<PublishedJob>())
			{
				foreach (ActualResource actualResource in objects.OfType<ActualResource>())
				{
					inserted.Add(CreateAssignment(job, publishedJob.Code, actualResource));
				}
			}
			return inserted;
		}

		protected class GetCommand : GetBusinessObjectCommand
		{
			public GetCommand(string jobCode, Guid actualResourceUID)
			{
				mColumnValues["JobCode"] = jobCode;
				mColumnValues["ActualResourceUID"] = actualResourceUID;
			}
		}

		protected class CreateCommand : CreateBusinessObjectCommand
		{
			private readonly Job mJob;
			private readonly string mJobCode;
			private readonly Guid mActualResourceUID;

			public CreateCommand(Job job, string jobCode, Guid actualResourceUID)
			{
				mJob = job;
				mJobCode = jobCode;
				mActualResourceUID = actualResourceUID;
			}

			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				return new PublishedJobActualResourceAssignment(mJob, mJobCode, mActualResourceUID, (PublishedJobActualResourceAssignmentFactory) factory);
			}
		}
	}
}
