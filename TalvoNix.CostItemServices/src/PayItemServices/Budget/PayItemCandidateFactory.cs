/*
 * Singleton factory for pay item candidate business objects. Initialize must be called before use:
 * it binds the factory to the PayItemCandidates table and localises the QtyVarianceGroup values.
 * Candidates get sequential PositionCodes numbered after the job's existing pay items.
 * SetPayItemOrderDirty renumbers at once, or defers the work per job until the running batch
 * operation ends. An upgrade step fills missing PositionCode and HiddenSort values from the
 * PayItemOrder column for older data.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;

using TalvoNix.JobServices;
using TalvoNix.SecurityServices;
using TalvoNix.UtilityServices;
using Configuration = TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.PayItemServices.Budget
{
	public class PayItemCandidateFactory : BusinessObjectFactory, ICloudObsoleteFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.PayItemServices.Budget.PayItemCandidateFactory";
		static readonly PayItemCandidateFactory mInstance = new PayItemCandidateFactory();

		public static void Initialize()
		{
			mInstance.Init(new PayItemCandidate(), "PayItemCandidates");
			mInstance.AddLocalizedColumnValues("QtyVarianceGroup",
				"Even Run", UserInterface.UIContent.PayItemQuantityVarianceEven,
				"Over Run", UserInterface.UIContent.PayItemQuantityVarianceOver,
				"Under Run", UserInterface.UIContent.PayItemQuantityVarianceUnder);
		}

		/// <summary>
		/// Jobs whose renumbering was deferred during a batch operation. A job is removed when its
		/// batch ends or the job closes, so a job is never renumbered after closing.
		/// </summary>
		HashSet<JobServices.Job> mJobsToReorder = new HashSet<JobServices.Job>();
	
		PayItemCandidateFactory()
		{
		}
		
		public static PayItemCandidateFactory GetFactory()
		{
			return mInstance;
		}
		
		protected override void PostInit()
		{
			base.PostInit();

			AddEnablingDependency("PriceLocked", "UnitPrice", "TotalPrice", "Margin", "OriginalPayQuantity", "OriginalForecastQuantity", "RoundingPrecision");
			AddEnablingDependency("QuantityLocked", "OriginalPayQuantity", "OriginalForecastQuantity", "RoundingPrecision");
			AddEnablingDependency("ProposalSubtotal", "ProposalSubtotalDescription");
		}
		
		protected override BusinessObject CreateDefaultBusinessObject(JobServices.Job job)
		{
			return CreatePayItemCandidate(job);
		}
		
		protected override BusinessObject CreateExistingBusinessObject(JobServices.Job job, object[] columnValues)
		{
			return new PayItemCandidate(job, columnValues, this);
		}

		protected override void EndBatchOperationEx(JobServices.Job job)
		{
			if (mJobsToReorder.Remove(job))
			{
				ReorderPayItems(job);
			}
		}

		public override void HandleJobClosing(JobServices.Job job)
		{
			mJobsToReorder.Remove(job);
			base.HandleJobClosing(job);
		}

		/// <summary>
		/// PositionCode is left out of restorable columns because ReorderPayItems assigns it.
		/// </summary>
		protected override bool IsRestorableColumn(ColumnInfo columnInfo)
		{
			return columnInfo.mColumnName != "PositionCode"
				&& base.IsRestorableColumn(columnInfo);
		}

		public override BusinessObjectFactory FactoryForUserTags
		{
			get
			{
				return PayItemFactory.GetFactory();
			}
		}

		public PayItemCandidate CreatePayItemCandidate(JobServices.Job job)
		{
			return (PayItemCandidate)CreateBusinessObject(job, new CreateCommand(job), new GetCommand());
		}
		
		public PayItemCandidate GetPayItemCandidate(JobServices.Job job, Guid uid)
		{
			return (PayItemCandidate)GetBusinessObject(job, uid);
		}

		protected class GetCommand : BusinessObjectFactory.GetBusinessObjectCommand
		{
			public GetCommand()
			{
			}
		}
		
		protected class CreateCommand : BusinessObjectFactory.CreateBusinessObjectCommand
		{
			JobServices.Job mJob;
			
			public CreateCommand(JobServices.Job job)
			{
				mJob = job;
			}
		
			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				return new PayItemCandidate(mJob, (PayItemCandidateFactory) factory);
			}
		}

		/// <summary>
		/// Because the pending set is a HashSet, repeated calls during one batch lead to a single
		/// renumbering when the batch ends.
		/// </summary>
		internal void SetPayItemOrderDirty(JobServices.Job job)
		{
			if (!IsBatchOperationInProgress(job))
			{
				ReorderPayItems(job);
			}
			else
			{
				mJobsToReorder.Add(job);
			}
		}

		void ReorderPayItems(JobServices.Job job)
		{
			using (BatchHelper helper = new BatchHelper(job, true, this))
			{
				helper.DisableConstraints(this);
				helper.BeginBatchOperation();
				// Numbering continues after the existing pay items. For example, with 12 pay
				// items, the candidates sorted by HiddenSort get PositionCodes "13", "14", and so
				// on.
				int order = PayItemFactory.GetFactory().GetPayItems(job, null).Count + 1;
				foreach (PayItemCandidate pi in GetBusinessObjects(job).OfType<PayItemCandidate>().OrderBy(pi => pi.HiddenSort))
				{
					pi.SetColumnValueDirect("PositionCode", (order++).ToString());
				}
			}
		}

		protected override void UpgradeData(JobServices.Job job, string originalVersionNumber, bool isInternalRelease, DataTable table)
		{
			// Runs only for data saved by a build older than the version in the check.
			if (Configuration.BidBuildVersion.IsVersionOlder(originalVersionNumber, "21.1.0.3"))
			{
				foreach (DataRow row in table.Rows)
				{
					// Deleted and detached rows are skipped because their current values cannot be
					// read.
					if (row.RowState != DataRowState.Deleted && row.RowState != DataRowState.Detached)
					{
						if (table.Columns.Contains("PayItemOrder"))
						{
							// Existing PositionCodes are kept. A null or DBNull PayItemOrder
							// yields an empty code, and HiddenSort is derived from the same code
							// so sorting matches it.
							if (row.IsNull("PositionCode"))
							{
								string positionCode = row["PayItemOrder"]?.ToString() ?? "";
								row["PositionCode"] = positionCode;
								row["HiddenSort"] = HiddenSortHelper.GetSortableCode(positionCode);
							}
						}
					}
				}
			}

		}
	}
}
