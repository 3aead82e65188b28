using System;
using System.Data;

using TalvoNix.JobServices;

namespace TalvoNix.JobProgressServices
{
	/// <summary>
	/// A plug forecast of a progress item (table ProgressItemPlugForecasts, owned by its ProgressItem).
	/// Written for 015's start-up, which only initializes its factory; it holds only the columns the tree shows.
	/// </summary>
	[Serializable]
	public class ProgressItemPlugForecast : BusinessObject
	{
		protected internal ProgressItemPlugForecast()
		{
		}

		protected internal ProgressItemPlugForecast(Job job, ProgressItemPlugForecastFactory factory) : base(job, factory)
		{
		}

		protected internal ProgressItemPlugForecast(Job job, object[] columnValues, ProgressItemPlugForecastFactory factory) : base(job, columnValues, factory)
		{
		}

		[DatabaseColumn("ProgressItemUID", SqlDbType.UniqueIdentifier, 16, FactoryName = ProgressItemFactory.ASSEMBLY_AND_CLASS_NAME, IsOwner = true, IsMainRelation = true)]
		public Guid ProgressItemUID
		{
			get { return GetColumnGuid("ProgressItemUID"); }
			set { SetColumnValueDirect("ProgressItemUID", value); }
		}
	}
}
