/*
 * Singleton factory that creates and finds sub-assembly link records and keeps their parent cost
 * item, next-sibling cost item and display order in step with the cost item tree.
 * UpdateSubAssemblyPositionReferences takes a cost item whose position may have changed. While the
 * cost item factory runs a batch, that item is queued in a per-job set and processed when the
 * factory raises BatchOperationFinished. The per-job set exists only between PostJobLoaded and
 * HandleJobClosing, so items queued outside that window are dropped. When an upgrading job loads,
 * older data is repaired by renumbering display orders and recomputing position references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TalvoNix.JobServices;
using TalvoNix.DataAccess;

namespace TalvoNix.CostItemServices.Parametric
{
	#region JobBO Factory class

	public class CostItemSubAssemblyFactory : BusinessObjectFactory, ILockedFactory
	{
		#region Initialize

		/// <summary>
		/// The subscription ties the queue drain to the end of a cost item batch; it runs once,
		/// when the static instance is created.
		/// </summary>
		private CostItemSubAssemblyFactory()
		{
			CostItemFactory.GetFactory().BatchOperationFinished += this.HandleCostItemFactoryBatchOperationFinished;
		}

		private static readonly CostItemSubAssemblyFactory mInstance = new CostItemSubAssemblyFactory();

		public static void Initialize()
		{
			mInstance.Init(new CostItemSubAssembly(), "CostItemSubAssemblies");
		}

		#endregion Initialize

		#region BusinessObjectFactory overridden methods

		public static CostItemSubAssemblyFactory GetFactory()
		{
			return mInstance;
		}

		public override void PostJobLoaded(Job job)
		{
			// Jobs upgraded from before the first version threshold that still hold a DisplayOrder
			// of 0 get each assembly's sub-assemblies renumbered 1..n in HiddenSort order, all
			// inside one batch.
			if (BusinessObjectManager.Instance.IsJobUpgrading(job.Code) &&
				UtilityServices.Configuration.BidBuildVersion.IsVersionOlder(job.OriginalVersionNumber, "19.2.0.13"))
			{
				if (this.GetBusinessObjects(job).OfType<CostItemSubAssembly>().Any(x => x.DisplayOrder == 0))
                {
					using (var batch = new BatchHelper(job, this))
					{
						foreach (var assembly in CostItemAssemblyFactory.GetFactory().GetBusinessObjects(job).OfType<CostItemAssembly>())
                        {
							var subAssemblies = assembly.GetSubordinateCostItemSubAssemblies().OrderBy(x => x.HiddenSort).ToList();
							this.UpdateDisplayOrders(subAssemblies);
						}
					}
				}
            }

			// If we are upgrading and originally came from BIDBUILD 20.0 or earlier
			// and we actually have sub assemblies.
			if (BusinessObjectManager.Instance.IsJobUpgrading(job.Code) &&
				UtilityServices.Configuration.BidBuildVersion.IsVersionOlder(job.OriginalVersionNumber, "20.1.0.10") &&
				this.GetBusinessObjectsCount(job) > 0)
            {
				// Recomputes the parent and next-sibling cost item of every sub-assembly in the
				// job, inside one batch.
				using (var batch = new BatchHelper(job, this))
				{
					var subAssemblies = this.GetBusinessObjects(job).OfType<CostItemSubAssembly>().ToList();
					this.UpdateSubAssemblyPositionReferences(job, subAssemblies);
				}
            }
			base.PostJobLoaded(job);

			// Dictionary.Add throws if the job already has a set, so HandleJobClosing must remove
			// it before the same job is loaded again.
			mCostItemsToUpdateNextSibling.Add(job, new HashSet<CostItem>());
        }

		public override void HandleJobClosing(Job job)
		{
			mCostItemsToUpdateNextSibling.Remove(job);
			base.HandleJobClosing(job);
		}

		public override string GetCaption(Job job, string columnName)
		{
			// The caption is taken from the cost item factory, so this computed column is labelled
			// like the cost item's WBS column.
			if (columnName == "WbsCode")
			{
				return CostItemFactory.GetFactory().GetCaption(job, "WbsCode");
			}
			return base.GetCaption(job, columnName);
		}

		public override bool IsValidCustomHyperlink(ColumnInfo info, string link)
		{
			return info.mColumnName == "WbsCode" && (!string.IsNullOrEmpty(link));
		}

		/// <summary>
		/// Acts only inside a CostItemAssemblyRecordDialog, where it selects the employment's root
		/// cost item; a failed cast or lookup returns silently.
		/// </summary>
		public override void ExecuteCustomHyperlink(System.Windows.Forms.Form parentForm, BusinessObject bo, ColumnInfo info, string link)
		{
			var parentDialog = parentForm as GUI.CostItemAssemblyRecordDialog;
			if (parentDialog == null)
            {
				return;
            }

			var subAssembly = bo as CostItemSubAssembly;
			if (subAssembly == null)
            {
				return;
            }

			var costItem = subAssembly.GetParentCostItemAssemblyEmployment()?.GetRootEmployedCostItem();
			if (costItem == null)
            {
				return;
            }

			parentDialog.SelectCostItem(costItem);
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			// This factory supplies no default record.
			return null;
		}

		#endregion BusinessObjectFactory overridden methods

		#region Create methods

		public CostItemSubAssembly CreateCostItemSubAssembly(Job job, CostItemAssemblyEmployment employment, CostItemAssembly parentAssembly, CostItem parentCostItem, CostItem nextSiblingCostItem)
		{
			// CreateCommand builds the new record; GetCommand identifies it by employment UID, the
			// column marked unique on the record.
			return (CostItemSubAssembly)this.CreateBusinessObject(job, new CreateCommand(job, employment, parentAssembly, parentCostItem, nextSiblingCostItem), new GetCommand(employment));
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new CostItemSubAssembly(job, columnValues, this);
		}

		protected class CreateCommand : CreateBusinessObjectCommand
		{
			private Job mJob;
			private CostItemAssemblyEmployment mEmployment;
			private CostItemAssembly mParentAssembly;
			private CostItem mParentCostItem;
			private CostItem mNextSiblingCostItem;

			public CreateCommand(Job job, CostItemAssemblyEmployment employment, CostItemAssembly parentAssembly, CostItem parentCostItem, CostItem nextSiblingCostItem)
			{
				this.mJob = job;
				this.mEmployment = employment;
				this.mParentAssembly = parentAssembly;
				this.mParentCostItem = parentCostItem;
				this.mNextSiblingCostItem = nextSiblingCostItem;
			}

			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				return new CostItemSubAssembly(this.mJob, this.mEmployment, this.mParentAssembly, this.mParentCostItem, this.mNextSiblingCostItem, (CostItemSubAssemblyFactory)factory);
			}

			public override string AlreadyExistsExceptionMessage(BusinessObject businessObject)
			{
				// A null message means no custom text is supplied for the already-exists case.
				return null;
			}
		}

		protected class GetCommand : GetBusinessObjectCommand
		{
			public GetCommand(CostItemAssemblyEmployment employment)
			{
				mColumnValues["CostItemAssemblyEmploymentUID"] = employment.UID;
			}
		}

		#endregion Create methods

		#region Get methods

		public CostItemSubAssembly GetCostItemSubAssembly(Job job, Guid UID)
		{
			return (CostItemSubAssembly)this.GetBusinessObject(job, UID);
		}

		public CostItemSubAssembly GetCostItemSubAssembly(CostItemAssemblyEmployment employment)
		{
			return (CostItemSubAssembly)this.GetBusinessObject(employment.JobAttachedTo, "CostItemAssemblyEmploymentUID", employment.UID);
		}

		public IEnumerable<CostItemSubAssembly> GetSubordinateCostItemSubAssemblies(CostItemAssembly parentAssembly)
		{
			// Returns the sub-assemblies placed inside parentAssembly.
			return this.GetBusinessObjects(parentAssembly.JobAttachedTo, "ParentCostItemAssemblyUID", parentAssembly.UID).Cast<CostItemSubAssembly>();
		}

		public IEnumerable<CostItemSubAssembly> GetParentCostItemSubAssemblies(CostItemAssembly subordinateAssembly)
		{
			// Returns the records that place subordinateAssembly inside other assemblies.
			return this.GetBusinessObjects(subordinateAssembly.JobAttachedTo, "SubordinateCostItemAssemblyUID", subordinateAssembly.UID).Cast<CostItemSubAssembly>();
		}

		#endregion Get methods

		#region Misc public methods

		public override Filter GetValidChoicesFilter(Job job, ColumnInfo columnInfo)
		{
			if (columnInfo.mColumnName == "DisplayAfterInputUID")
			{
				var filter = new Filter();
				// With no record to supply a parent assembly, the condition compares against
				// Guid.Empty in place of a parent UID.
				filter.AddCondition("CostItemAssemblyUID", Condition.OperatorType.EQUAL, Guid.Empty).IsLiteral = true;
				return filter;
			}
			return base.GetValidChoicesFilter(job, columnInfo);
		}

		#endregion Misc public methods

		#region Private and internal methods

		// These are used to keep the NextSiblingCostItemUID updated
		private Dictionary<Job, HashSet<CostItem>> mCostItemsToUpdateNextSibling = new Dictionary<Job, HashSet<CostItem>>();

		/// <summary>
		/// While a cost item batch runs, the update is deferred: the item joins the job's set,
		/// where duplicates collapse, and it is dropped if the job has no set. Outside a batch the
		/// update runs at once.
		/// </summary>
		internal void UpdateSubAssemblyPositionReferences(CostItem costItem)
        {
			if (CostItemFactory.GetFactory().IsBatchOperationInProgress(costItem.JobAttachedTo))
            {
				HashSet<CostItem> pending;
				if (this.mCostItemsToUpdateNextSibling.TryGetValue(costItem.JobAttachedTo, out pending))
				{
					pending.Add(costItem);
				}
			}
			else
            {
				this.UpdateSubAssemblyPositionReferencesForCostItem(costItem);
			}
		}

		private void HandleCostItemFactoryBatchOperationFinished(Job job, BusinessObjectFactory factory)
        {
			this.UpdatePendingSubAssemblyPositionReferences(job);
		}

		/// <summary>
		/// Processes the job's queued items in one batch, ordered by UID so the run is repeatable,
		/// and clears the set only afterwards. A job with no set does nothing.
		/// </summary>
		internal void UpdatePendingSubAssemblyPositionReferences(Job job)
		{
			HashSet<CostItem> pending;
			if (this.mCostItemsToUpdateNextSibling.TryGetValue(job, out pending))
			{
				using (var batch = new BatchHelper(job, this))
				{
					foreach (var costItem in pending.OrderBy(x => x.UID))
					{
						this.UpdateSubAssemblyPositionReferencesForCostItem(costItem);
					}
				}
				pending.Clear();
			}
		}

		/// <summary>
		/// A cost item that roots an employment refreshes its own sub-assembly, unless the
		/// employment is still in progress. Any other item refreshes the sub-assemblies that name
		/// it as next sibling. It then walks back over the root items directly before it, because
		/// their next sibling may now be this item.
		/// </summary>
		internal void UpdateSubAssemblyPositionReferencesForCostItem(CostItem costItem)
		{
			if (costItem.IsRootCostItemAssemblyEmployment)
			{
				var employment = costItem.GetCostItemAssemblyEmployment();
				if (employment == null)
				{
					return;
				}

				if (!employment.IsEmploymentInProgress)
                {
					var subAssembly = employment.GetCostItemSubAssembly();
					if (subAssembly != null)
					{
						this.UpdateSubAssemblyPositionReferences(subAssembly.JobAttachedTo, new List<CostItemSubAssembly>() { subAssembly });
					}
				}
			}
			else
			{
				var subAssembliesToUpdateNextSibling = this.GetBusinessObjects(costItem.JobAttachedTo, "NextSiblingCostItemUID", costItem.UID);
				if (subAssembliesToUpdateNextSibling.Count != 0)
				{
					this.UpdateSubAssemblyPositionReferences(costItem.JobAttachedTo, subAssembliesToUpdateNextSibling.OfType<CostItemSubAssembly>().ToList());
				}

				// Example: for items R1, R2, X, where R1 and R2 root employments, updating X
				// revisits R2 and then R1, stopping at the first earlier item that is not a root.
				for (var previous = costItem.Previous; previous != null && previous.IsRootCostItemAssemblyEmployment; previous = previous.Previous)
                {
					this.UpdateSubAssemblyPositionReferencesForCostItem(previous);
				}
			}
		}

		private void UpdateSubAssemblyPositionReferences(Job job, List<CostItemSubAssembly> subAssembliesToUpdateNextSibling)
        {
			using (var batch = new BatchHelper(job, this))
			{
				foreach (var subAssembly in subAssembliesToUpdateNextSibling)
				{
					// A record is recomputed when its root cost item exists, or when its stored
					// next sibling no longer resolves. With no root and a resolvable next sibling,
					// it is left untouched.
					var costItem = subAssembly.GetParentCostItemAssemblyEmployment().GetRootEmployedCostItem();
					if (costItem != null || subAssembly.GetNextSiblingCostItem() == null)
					{
						// Skips following items for which IsCostItemAssemblyEmployment is true, so
						// the next sibling is the first other item after the root; when none is
						// found, Guid.Empty is stored.
						var next = costItem?.Next;
						while (next != null && next.IsCostItemAssemblyEmployment)
						{
							next = next.Next;
						}

						if (costItem != null)
                        {
							// The parent can only be taken from a root; with no root, just the
							// next sibling is reset.
							subAssembly.ParentCostItemUID = costItem.ParentUID;
						}

						subAssembly.NextSiblingCostItemUID = next == null ? Guid.Empty : next.UID;
					}
				}
			}
		}

		/// <summary>
		/// Writes 1..n in list order straight to the column, bypassing SetDisplayOrder so no
		/// regrouping happens; an empty list does nothing. The batch uses the first record's job,
		/// so all records must share one job. Example: [C, A, B] gives C=1, A=2, B=3.
		/// </summary>
		internal void UpdateDisplayOrders(List<CostItemSubAssembly> orderedSubAssemblies)
        {
			if (!orderedSubAssemblies.Any())
            {
				return;
            }
			int order = 0;
			using (var batch = new BatchHelper(orderedSubAssemblies.First().JobAttachedTo, this))
            {
				foreach (var subAssembly in orderedSubAssemblies)
                {
					subAssembly.SetColumnValueDirect("DisplayOrder", ++order);
				}
            }
        }

		#endregion Private and internal methods

		public override bool HasSecurityFields
		{
			get { return true; }
		}
	}

	#endregion JobBO Factory class
}
