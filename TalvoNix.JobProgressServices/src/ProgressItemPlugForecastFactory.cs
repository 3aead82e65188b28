/*
 * Holds one shared ProgressItemPlugForecastFactory, which Initialize ties to the
 * ProgressItemPlugForecast prototype and the ProgressItemPlugForecasts table.
 */
using TalvoNix.JobServices;

namespace TalvoNix.JobProgressServices
{
	/// <summary>
	/// Factory of the ProgressItemPlugForecast records (table ProgressItemPlugForecasts), initialized by 015's start-up.
	/// </summary>
	public class ProgressItemPlugForecastFactory : BusinessObjectFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.JobProgressServices.ProgressItemPlugForecastFactory";

		private static readonly ProgressItemPlugForecastFactory mInstance = new ProgressItemPlugForecastFactory();

		public static void Initialize()
		{
			mInstance.Init(new ProgressItemPlugForecast(), "ProgressItemPlugForecasts");
		}

		protected ProgressItemPlugForecastFactory()
		{
		}

		public static ProgressItemPlugForecastFactory GetFactory()
		{
			return mInstance;
		}

		/// <summary>
		/// Unlike ProgressItemFactory, which returns null here, this makes a default plug forecast
		/// attached to the job with no column data, so this method leaves its ProgressItemUID
		/// unset.
		/// </summary>
		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			return new ProgressItemPlugForecast(job, this);
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new ProgressItemPlugForecast(job, columnValues, this);
		}
	}
}
