/*
 * Keeps one shared factory for GeographicArea records, bound by Initialize to a blank prototype
 * and the GeographicAreas table and returned by GetFactory. Areas are flagged for copying into new
 * jobs. CreateGeographicArea hands the base a CreateCommand, which builds the area with its
 * Description, and a GetCommand keyed on that same Description, the column GeographicArea marks
 * unique.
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
	/// Factory of the GeographicArea records (table GeographicAreas).
	/// </summary>
	public class GeographicAreaFactory : BusinessObjectFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.ResourceServices.GeographicAreaFactory";
		public const string FactoryName = ASSEMBLY_AND_CLASS_NAME;

		private static readonly GeographicAreaFactory mInstance = new GeographicAreaFactory();

		public static void Initialize()
		{
			mInstance.Init(new GeographicArea(), "GeographicAreas");
		}

		protected GeographicAreaFactory()
		{
		}

		public static GeographicAreaFactory GetFactory()
		{
			return mInstance;
		}

		public override bool IsDataCopiedToNewJobs
		{
			get { return true; }
		}

		public GeographicArea GetGeographicArea(Job job, Guid UID)
		{
			return (GeographicArea) GetBusinessObject(job, UID);
		}

		public GeographicArea CreateGeographicArea(Job job, string description)
		{
			return (GeographicArea) CreateBusinessObject(job, new CreateCommand(job, description), new GetCommand(description));
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			// The default area gets an empty Description and no RateIndex set.
			return CreateGeographicArea(job, "");
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new GeographicArea(job, columnValues, this);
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
				// Job and description are held until NewBusinessObject is called.
				mJob = job;
				mDescription = description;
			}

			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				// The cast throws InvalidCastException for a factory that is not a
				// GeographicAreaFactory.
				return new GeographicArea(mJob, mDescription, (GeographicAreaFactory) factory);
			}
		}
	}
}
