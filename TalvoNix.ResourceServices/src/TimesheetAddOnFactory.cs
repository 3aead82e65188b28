/*
 * Supplies TimesheetAddOn records through one shared factory instance bound to the TimesheetAddOns
 * table. Initialize passes a prototype add-on and the table name to the base Init. Records are
 * fetched by UID or created by description. Creation gives the base class a command that builds
 * the add-on and a command carrying the same Description value. A default add-on has an empty
 * description.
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
	/// Factory of the TimesheetAddOn records (table TimesheetAddOns).
	/// </summary>
	public class TimesheetAddOnFactory : BusinessObjectFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.ResourceServices.TimesheetAddOnFactory";
		public const string FactoryName = ASSEMBLY_AND_CLASS_NAME;

		private static readonly TimesheetAddOnFactory mInstance = new TimesheetAddOnFactory();

		public static void Initialize()
		{
			// The no-arg TimesheetAddOn constructor calls Init, so this prototype already has its
			// Amount indexer when the base Init receives it.
			mInstance.Init(new TimesheetAddOn(), "TimesheetAddOns");
		}

		protected TimesheetAddOnFactory()
		{
		}

		public static TimesheetAddOnFactory GetFactory()
		{
			return mInstance;
		}

		/// <summary>
		/// True marks add-ons as data to copy into new jobs.
		/// </summary>
		public override bool IsDataCopiedToNewJobs
		{
			get { return true; }
		}

		public TimesheetAddOn GetTimesheetAddOn(Job job, Guid UID)
		{
			return (TimesheetAddOn) GetBusinessObject(job, UID);
		}

		public TimesheetAddOn CreateTimesheetAddOn(Job job, string description)
		{
			// Both commands carry the same description. One builds the new add-on and the other
			// holds it as the Description column value.
			return (TimesheetAddOn) CreateBusinessObject(job, new CreateCommand(job, description), new GetCommand(description));
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			return CreateTimesheetAddOn(job, "");
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new TimesheetAddOn(job, columnValues, this);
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
				// The new add-on gets its Description directly. Its amounts are set in
				// SetDefaultValues.
				return new TimesheetAddOn(mJob, mDescription, (TimesheetAddOnFactory) factory);
			}
		}
	}
}
