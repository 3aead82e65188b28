using System;

using TalvoNix.CostItemServices;
using TalvoNix.JobServices;

namespace TalvoNix.JobProgressServices
{
	/// <summary>
	/// A progress item that tracks a cost item of the job.
	/// </summary>
	[Serializable]
	public class CostItemProgressItem : ProgressItem
	{
		protected internal CostItemProgressItem(Job job, object[] columnValues, ProgressItemFactory factory) : base(job, columnValues, factory)
		{
		}

		public CostItem CostItem
		{
			get { return CostItemFactory.GetFactory().GetCostItem(JobAttachedTo, CostItemUID); }
		}
	}
}
