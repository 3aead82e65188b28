/*
 * Supplies Weather records through one shared factory instance bound to the WeatherTags table.
 * Initialize passes a prototype Weather and the table name to the base Init. Tags can be fetched
 * by UID or by Description. Creation gives the base class a command that builds the tag and a
 * command carrying the same Description value. A default tag has an empty description.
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
	/// Factory of the weather tags (table WeatherTags).
	/// </summary>
	public class WeatherTagFactory : BusinessObjectFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.ResourceServices.WeatherTagFactory";
		public const string FactoryName = ASSEMBLY_AND_CLASS_NAME;

		/// <summary>
		/// Built when the type is first used. The protected constructor leaves GetFactory as the
		/// way to reach it.
		/// </summary>
		private static readonly WeatherTagFactory mInstance = new WeatherTagFactory();

		public static void Initialize()
		{
			mInstance.Init(new Weather(), "WeatherTags");
		}

		protected WeatherTagFactory()
		{
		}

		public static WeatherTagFactory GetFactory()
		{
			return mInstance;
		}

		/// <summary>
		/// True marks weather tags as data to copy into new jobs.
		/// </summary>
		public override bool IsDataCopiedToNewJobs
		{
			get { return true; }
		}

		public Weather GetWeather(Job job, Guid UID)
		{
			return (Weather) GetBusinessObject(job, UID);
		}

		public Weather GetWeather(Job job, string description)
		{
			// Searches the Description column, which Weather declares unique, within the given
			// job. A null result passes through the cast as null.
			return (Weather) GetBusinessObject(job, "Description", description);
		}

		public Weather CreateWeather(Job job, string description)
		{
			// Both commands carry the same description. One builds the Weather record and the
			// other holds it as the Description column value.
			return (Weather) CreateBusinessObject(job, new CreateCommand(job, description), new GetCommand(description));
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			// The default tag gets an empty Description, which the Description column declares
			// non-nullable and unique.
			return CreateWeather(job, "");
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new Weather(job, columnValues, this);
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
				return new Weather(mJob, mDescription, (WeatherTagFactory) factory);
			}
		}
	}
}
