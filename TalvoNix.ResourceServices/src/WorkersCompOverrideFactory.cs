/*
 * Supplies WorkersCompOverride records through one shared factory instance bound to the
 * WorkersCompOverrides table. It also fixes how many rate slots each override has and maps a
 * geographic area to its slot. Initialize passes the base Init a prototype, whose no-arg
 * constructor builds the Rate indexer. Creation works by description, through a build command and
 * a command carrying the same Description value. GetRate on an override calls
 * GetGeographicAreaIndex and reads the returned slot, or uses 0 when the index is -1.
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
	/// Factory of the WorkersCompOverride records (table WorkersCompOverrides).
	/// </summary>
	public class WorkersCompOverrideFactory : BusinessObjectFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.ResourceServices.WorkersCompOverrideFactory";
		public const string FactoryName = ASSEMBLY_AND_CLASS_NAME;

		private static readonly WorkersCompOverrideFactory mInstance = new WorkersCompOverrideFactory();

		public static void Initialize()
		{
			// The prototype's no-arg constructor runs Init, so its Rate indexer exists before the
			// base Init receives it.
			mInstance.Init(new WorkersCompOverride(), "WorkersCompOverrides");
		}

		protected WorkersCompOverrideFactory()
		{
		}

		public static WorkersCompOverrideFactory GetFactory()
		{
			return mInstance;
		}

		/// <summary>
		/// True marks overrides as data to copy into new jobs.
		/// </summary>
		public override bool IsDataCopiedToNewJobs
		{
			get { return true; }
		}

		public WorkersCompOverride GetWorkersCompOverride(Job job, Guid UID)
		{
			return (WorkersCompOverride) GetBusinessObject(job, UID);
		}

		public WorkersCompOverride CreateWorkersCompOverride(Job job, string description)
		{
			return (WorkersCompOverride) CreateBusinessObject(job, new CreateCommand(job, description), new GetCommand(description));
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			// A default override gets an empty Description. SetDefaultValues sets each of its rate
			// slots to 0.
			return CreateWorkersCompOverride(job, "");
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new WorkersCompOverride(job, columnValues, this);
		}

		/// <summary>The number of rate slots, one per geographic area.</summary>
		public const int NumberOfRates = 100;

		/// <summary>The rate slot of the geographic area; -1 for no area or a slot out of range.</summary>
		public int GetGeographicAreaIndex(Job job, Guid geographicAreaUID)
		{
			// The area is looked up in the same job as the override. An unknown UID leaves area
			// null.
			GeographicArea area = GeographicAreaFactory.GetFactory().GetGeographicArea(job, geographicAreaUID);
			// NumberOfRates is 100, so the valid slots are 0 to 99. For example, RateIndex 5 gives
			// 5, while RateIndex 100 or -2 gives -1, as does a missing area.
			if (area == null || area.RateIndex < 0 || area.RateIndex >= NumberOfRates)
			{
				return -1;
			}
			// The index is in range for the Rate indexer, which WorkersCompOverride builds with
			// NumberOfRates slots.
			return area.RateIndex;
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
				return new WorkersCompOverride(mJob, mDescription, (WorkersCompOverrideFactory) factory);
			}
		}
	}
}
