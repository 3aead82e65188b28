/*
 * Holds one shared ProgressItemDetailExpenseFactory, which Initialize ties to the
 * ProgressItemDetailExpense prototype and table. GetExpenses returns the expenses of one entry,
 * and rows read back become ProgressItemDetailExpense objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TalvoNix.JobServices;

namespace TalvoNix.JobProgressServices
{
	/// <summary>
	/// Factory of the ProgressItemDetailExpense records (table ProgressItemDetailExpenses).
	/// </summary>
	public class ProgressItemDetailExpenseFactory : BusinessObjectFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.JobProgressServices.ProgressItemDetailExpenseFactory";

		private static readonly ProgressItemDetailExpenseFactory mInstance = new ProgressItemDetailExpenseFactory();

		public static void Initialize()
		{
			mInstance.Init(new ProgressItemDetailExpense(), "ProgressItemDetailExpenses");
		}

		protected ProgressItemDetailExpenseFactory()
		{
		}

		public static ProgressItemDetailExpenseFactory GetFactory()
		{
			return mInstance;
		}

		public IEnumerable<ProgressItemDetailExpense> GetExpenses(Job job, ProgressItemDetail detail)
		{
			// Filters on the ProgressItemDetailUID column and keeps only ProgressItemDetailExpense
			// objects. detail must not be null, because its UID is read first.
			return GetBusinessObjects(job, "ProgressItemDetailUID", detail.UID).OfType<ProgressItemDetailExpense>();
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			// Nothing in this service creates one without its data.
			return null;
		}

		/// <summary>
		/// Every row becomes a plain ProgressItemDetailExpense; no subtype is chosen from the
		/// column values.
		/// </summary>
		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new ProgressItemDetailExpense(job, columnValues, this);
		}
	}
}
