using System;

using TalvoNix.JobServices;

namespace TalvoNix.JobProgressServices
{
	/// <summary>
	/// One entry of the forecast history (table ForecastHistoryItems).
	/// Written for 015's start-up, which only initializes its factory; nothing in the tree shows its columns,
	/// so it holds only the UID (and SaveID) every business object has.
	/// </summary>
	[Serializable]
	public class ForecastHistoryItem : BusinessObject
	{
		protected internal ForecastHistoryItem()
		{
		}

		protected internal ForecastHistoryItem(Job job, ForecastHistoryItemFactory factory) : base(job, factory)
		{
		}

		protected internal ForecastHistoryItem(Job job, object[] columnValues, ForecastHistoryItemFactory factory) : base(job, columnValues, factory)
		{
		}
	}
}
