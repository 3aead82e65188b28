/*
 * Holds one shared ForecastHistoryItemFactory, which Initialize ties to the ForecastHistoryItem
 * prototype and the ForecastHistoryItems table; rows read back become ForecastHistoryItem objects.
 */
using TalvoNix.JobServices;

namespace TalvoNix.JobProgressServices
{
	/// <summary>
	/// Factory of the ForecastHistoryItem records (table ForecastHistoryItems), initialized by 015's start-up.
	/// </summary>
	public class ForecastHistoryItemFactory : BusinessObjectFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.JobProgressServices.ForecastHistoryItemFactory";

		private static readonly ForecastHistoryItemFactory mInstance = new ForecastHistoryItemFactory();

		public static void Initialize()
		{
			mInstance.Init(new ForecastHistoryItem(), "ForecastHistoryItems");
		}

		protected ForecastHistoryItemFactory()
		{
		}

		public static ForecastHistoryItemFactory GetFactory()
		{
			return mInstance;
		}

		/// <summary>
		/// Unlike ProgressItemFactory, which returns null here, this makes a default item: a new
		/// ForecastHistoryItem attached to the job with no column data.
		/// </summary>
		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			return new ForecastHistoryItem(job, this);
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new ForecastHistoryItem(job, columnValues, this);
		}
	}
}
