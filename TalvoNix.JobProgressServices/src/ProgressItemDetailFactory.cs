/*
 * Holds one shared ProgressItemDetailFactory, which Initialize ties to the ProgressItemDetail
 * prototype and table. It finds the entries of a progress item for ProgressItem.SortedDetails.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TalvoNix.JobServices;

namespace TalvoNix.JobProgressServices
{
	/// <summary>
	/// Factory of the ProgressItemDetail records (table ProgressItemDetails).
	/// </summary>
	public class ProgressItemDetailFactory : BusinessObjectFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.JobProgressServices.ProgressItemDetailFactory";

		private static readonly ProgressItemDetailFactory mInstance = new ProgressItemDetailFactory();

		public static void Initialize()
		{
			mInstance.Init(new ProgressItemDetail(), "ProgressItemDetails");
		}

		protected ProgressItemDetailFactory()
		{
		}

		public static ProgressItemDetailFactory GetFactory()
		{
			return mInstance;
		}

		public IEnumerable<ProgressItemDetail> GetDetails(Job job, ProgressItem progressItem)
		{
			// Selects by the ProgressItemUID column and keeps only ProgressItemDetail objects, in
			// the order the base lookup returns them; SortedDetails sorts them. progressItem must
			// not be null.
			return GetBusinessObjects(job, "ProgressItemUID", progressItem.UID).OfType<ProgressItemDetail>();
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			// Nothing in this service creates one without its data.
			return null;
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new ProgressItemDetail(job, columnValues, this);
		}
	}
}
