/*
 * Supplies WageZone records through one shared factory instance bound to the WageZones table.
 * Initialize passes a prototype zone and the table name to the base Init. Zones are fetched by UID
 * or created by description. Creation gives the base class a command that builds the zone and a
 * command carrying the same Description value. A default zone has an empty description.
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
	/// Factory of the WageZone records (table WageZones).
	/// </summary>
	public class WageZoneFactory : BusinessObjectFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.ResourceServices.WageZoneFactory";
		public const string FactoryName = ASSEMBLY_AND_CLASS_NAME;

		/// <summary>
		/// Created on first use of the type. The constructor is protected, so GetFactory is the way
		/// to reach it.
		/// </summary>
		private static readonly WageZoneFactory mInstance = new WageZoneFactory();

		public static void Initialize()
		{
			mInstance.Init(new WageZone(), "WageZones");
		}

		protected WageZoneFactory()
		{
		}

		public static WageZoneFactory GetFactory()
		{
			return mInstance;
		}

		/// <summary>
		/// True marks wage zones as data to copy into new jobs.
		/// </summary>
		public override bool IsDataCopiedToNewJobs
		{
			get { return true; }
		}

		public WageZone GetWageZone(Job job, Guid UID)
		{
			return (WageZone) GetBusinessObject(job, UID);
		}

		public WageZone CreateWageZone(Job job, string description)
		{
			// The create command builds the WageZone from the job and description. The get command
			// holds that same Description as its column value.
			return (WageZone) CreateBusinessObject(job, new CreateCommand(job, description), new GetCommand(description));
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			return CreateWageZone(job, "");
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new WageZone(job, columnValues, this);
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
				// The cast throws InvalidCastException when a factory of another type is passed.
				return new WageZone(mJob, mDescription, (WageZoneFactory) factory);
			}
		}
	}
}
