/*
 * Turns resources dropped on a contact into DefaultSellerSetting records, one per contact and
 * resource pair. GetAllowedInsertAction decides whether the drop is offered, and PreInsertObjects
 * checks the lists before insertion. InsertObjects then creates the records through
 * CreateDefaultSellerSetting; the public PreInsertObjects and InsertObjects only forward to the
 * protected overrides. Each record is created with a CreateCommand holding both UIDs and a
 * GetCommand keyed on the same two columns.
 */
using System;
using System.Collections;
using System.Linq;

using TalvoNix.JobServices;

namespace TalvoNix.ResourceServices
{
	/// <summary>
	/// Factory of the default seller settings (table DefaultSellerSettings): resources dropped on a
	/// contact get that contact as their default seller.
	/// </summary>
	public class DefaultSellerSettingFactory : BusinessObjectFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.ResourceServices.DefaultSellerSettingFactory";
		public const string FactoryName = ASSEMBLY_AND_CLASS_NAME;

		private static readonly DefaultSellerSettingFactory mInstance = new DefaultSellerSettingFactory();

		public static void Initialize()
		{
			mInstance.Init(new DefaultSellerSetting(), "DefaultSellerSettings");
		}

		protected DefaultSellerSettingFactory()
		{
		}

		public static DefaultSellerSettingFactory GetFactory()
		{
			return mInstance;
		}

		public DefaultSellerSetting CreateDefaultSellerSetting(Job job, Contact contact, Resource resource)
		{
			// A null contact or resource throws NullReferenceException when its UID is read.
			return (DefaultSellerSetting) CreateBusinessObject(job, new CreateCommand(job, contact.UID, resource.UID), new GetCommand(contact.UID, resource.UID));
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			// A setting joins a contact and a resource, so none is made without them.
			return null;
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new DefaultSellerSetting(job, columnValues, this);
		}

		/// <summary>Resources (of the job) dropped on a contact are linked to it.</summary>
		public override InsertActionFlags GetAllowedInsertAction(Job job, object source, object dest)
		{
			ArrayList sourceList = source as ArrayList;
			// Only a non-empty ArrayList qualifies, and every item must be a Resource of this same
			// job. A single Resource not wrapped in an ArrayList gives None, and so does a list
			// holding one Resource and one other object.
			if (dest is Contact && sourceList != null && sourceList.Count > 0 && sourceList.Cast<object>().All(item => item is Resource && ((Resource) item).JobAttachedTo == job))
			{
				return InsertActionFlags.Link | InsertActionFlags.InsertUnderParent;
			}

			return InsertActionFlags.None;
		}

		public bool PreInsertObjects(Job job, ArrayList parentObjects, ArrayList objects, InsertActionFlags action, Hashtable userResponses)
		{
			return PreInsertBusinessObjects(job, parentObjects, objects, action, userResponses);
		}

		protected override bool PreInsertBusinessObjects(Job job, ArrayList parentObjects, ArrayList objects, InsertActionFlags action, Hashtable userResponses)
		{
			// True when some parent is a Contact and all objects are Resources. An empty objects
			// list passes All, so a contact alone returns true.
			return parentObjects.OfType<Contact>().Any() && objects.Cast<object>().All(item => item is Resource);
		}

		public ArrayList InsertObjects(Job job, ArrayList parentObjects, ArrayList objects, InsertActionFlags action, Hashtable userResponses)
		{
			return InsertBusinessObjects(job, parentObjects, objects, action, userResponses);
		}

		/// <summary>Makes each contact of parentObjects the default seller of each resource.</summary>
		protected override ArrayList InsertBusinessObjects(Job job, ArrayList parentObjects, ArrayList objects, InsertActionFlags action, Hashtable userResponses)
		{
			ArrayList inserted = new ArrayList();
			// Non-Contact parents and non-Resource objects are skipped, and every contact is
			// paired with every resource: 2 contacts and 3 resources give 6 settings in the
			// returned list.
			foreach (Contact contact in parentObjects.OfType<Contact>())
			{
				foreach (Resource resource in objects.OfType<Resource>())
				{
					inserted.Add(CreateDefaultSellerSetting(job, contact, resource));
				}
			}
			return inserted;
		}

		protected class GetCommand : GetBusinessObjectCommand
		{
			public GetCommand(Guid contactUID, Guid resourceUID)
			{
				// Both columns are set because only the pair identifies a setting.
				mColumnValues["ContactUID"] = contactUID;
				mColumnValues["ResourceUID"] = resourceUID;
			}
		}

		protected class CreateCommand : CreateBusinessObjectCommand
		{
			private readonly Job mJob;
			private readonly Guid mContactUID;
			private readonly Guid mResourceUID;

			public CreateCommand(Job job, Guid contactUID, Guid resourceUID)
			{
				mJob = job;
				mContactUID = contactUID;
				mResourceUID = resourceUID;
			}

			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				return new DefaultSellerSetting(mJob, mContactUID, mResourceUID, (DefaultSellerSettingFactory) factory);
			}
		}
	}
}
