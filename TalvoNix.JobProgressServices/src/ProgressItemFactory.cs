using System;
using System.Linq;

using TalvoNix.DataFoundationServices;
using TalvoNix.JobServices;

namespace TalvoNix.JobProgressServices
{
	/// <summary>
	/// Factory of the progress items (table ProgressItems); an item with a cost item is a CostItemProgressItem.
	/// </summary>
	public class ProgressItemFactory : BusinessObjectFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.JobProgressServices.ProgressItemFactory";

		private static readonly ProgressItemFactory mInstance = new ProgressItemFactory();

		public static void Initialize()
		{
			mInstance.Init(new ProgressItem(), "ProgressItems");
		}

		protected ProgressItemFactory()
		{
		}

		public static ProgressItemFactory GetFactory()
		{
			return mInstance;
		}

		public ProgressItem GetProgressItem(Job job, Guid uid)
		{
			return (ProgressItem) GetBusinessObject(job, uid);
		}

		/// <summary>
		/// The progress item that tracks the cost item or account; null when job tracking holds none for it. The cost
		/// item register and the account utilization register look this up by name with these parameter types.
		/// </summary>
		public ProgressItem GetProgressItem(Job job, ITrackable trackable)
		{
			BusinessObject businessObject = (BusinessObject) trackable;
			if (trackable is Account)
				return GetBusinessObjects(job, "AccountUID", businessObject.UID).OfType<ProgressItem>()
					.FirstOrDefault(p => !(p is CostItemProgressItem));
			return GetBusinessObjects(job, "CostItemUID", businessObject.UID).OfType<ProgressItem>().FirstOrDefault();
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			// Nothing in this service creates one without its data.
			return null;
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			object costItemUID = columnValues[GetColumnInfo("CostItemUID").mColumnIndex];
			if (costItemUID is Guid && (Guid) costItemUID != Guid.Empty)
				return new CostItemProgressItem(job, columnValues, this);
			return new ProgressItem(job, columnValues, this);
		}
	}
}
