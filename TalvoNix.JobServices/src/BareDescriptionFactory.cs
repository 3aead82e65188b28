/*
 * Singleton factory for BareDescription objects, bound to the "BareDescriptions" table by
 * Initialize, that creates them by description text and looks them up by description or UID.
 * Descriptions dropped or pasted onto a job are copied when they already belong to that job and
 * moved when they come from another one, with each object cloned inside a batch operation. Data is
 * carried into new jobs unless the concrete factory implements IStaticFactory, and access control
 * is turned off.
 */
using System;
using System.Collections;

using TalvoNix.DataAccess;
using TalvoNix.ActiveDirectoryServices;

using TalvoNix.JobServices.GUI;

using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;

using TalvoNix.UserInterface;

namespace TalvoNix.JobServices
{
	public class BareDescriptionFactory : BusinessObjectFactory
	{
		public static void Initialize()
		{
			// Must run before use so the shared instance has its prototype and table name.
			mInstance.Init(new BareDescription(), "BareDescriptions");
		}

        private static readonly BareDescriptionFactory mInstance = new BareDescriptionFactory();

        public override Type GetRegisterDialogType()
        {
            return typeof(StandardRegisterDialog);
        }

        protected BareDescriptionFactory() { }

        public static BareDescriptionFactory GetFactory()
        {
            return mInstance;
        }

        public override bool IsDataCopiedToNewJobs
        {
            get
            {
                // A subclass that implements IStaticFactory gets false, so its records are not
                // copied to new jobs.
                return !(this is IStaticFactory);
            }
        }

        public override bool IsAccessControlAllowed
        {
            get
            {
                return false;
            }
        }

        protected override BusinessObject CreateDefaultBusinessObject(Job job)
        {
            // The default object is created with an empty description.
            return CreateBareDescription(job, "");
        }
        protected class GetCommand : GetBusinessObjectCommand
        {
            public GetCommand(string description)
            {
				// The description is set as the Description column value of the lookup that goes
				// with a create request.
				mColumnValues["Description"] = description;
            }
        }

        protected class CreateCommand : CreateBusinessObjectCommand
        {
            private Job mJob;
            private string mDescription;
            public CreateCommand(Job job, string description)
            {
                mJob = job;
                mDescription = description;
            }

            protected Job GetJob()
            {
                return mJob;
            }
            protected string GetDescription()
            {
                return mDescription;
            }

            public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
            {
                return new BareDescription(mJob, mDescription, (BareDescriptionFactory) factory);
            }
        }
        public BareDescription CreateBareDescription(Job job, string description)
        {
            // The create command builds the object and the get command carries the same
            // description as its column criterion.
            return (BareDescription)CreateBusinessObject(job, new CreateCommand(job, description), new GetCommand(description));
        }

        public BareDescription GetBareDescription(Job job, string description)
        {
            // Looks up by Description alone, since that column is declared unique.
            return (BareDescription) GetBusinessObject(job, "Description", description);
        }
        public BareDescription GetBareDescription(Job job, Guid UID)
        {
            return (BareDescription)GetBusinessObject(job, UID);
        }

        protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
        {
            return new BareDescription(job, columnValues, this);
        }
        /// <summary>
        /// Only BareDescriptions from this same factory are accepted: Copy when the source already
        /// belongs to the target job, Move when it belongs to another, None for anything else.
        /// </summary>
        public override InsertActionFlags GetAllowedInsertAction(Job job, object source, object dest)
        {
            InsertActionFlags insertAction = InsertActionFlags.None;
            BareDescription bareDescription = source as BareDescription;
            if (bareDescription != null && bareDescription.Factory == this)
            {
                if (bareDescription.JobAttachedTo == job)
                {
                    insertAction = InsertActionFlags.Copy;
                }
                else
                {
                    insertAction = InsertActionFlags.Move;
                }
            }
            return insertAction;
        }

        /// <summary>
        /// Each BareDescription is cloned into the job inside one batch, and the Copy flag chooses
        /// copy or move; non-description items and null clones are left out of the returned list.
        /// </summary>
        protected override ArrayList InsertBusinessObjects(Job job, ArrayList parentObjects, ArrayList objects, InsertActionFlags action, Hashtable userResponses)
        {
            object newItem = null;
            ArrayList arrOK = new ArrayList();

            // need to begin batch operation here to deal with concurrency checking
            BeginBatchOperation(job);

            foreach (object businessObject in objects)
            {
                if (businessObject is BareDescription)
                {
                    newItem = ((BareDescription) businessObject).CloneTo(job, (action & InsertActionFlags.Copy) > 0);
                    if (newItem != null)
                    {
                        arrOK.Add(newItem);
                    }
                }
            }
            EndBatchOperation(job);
            return arrOK;
        }
	}
}
