/*
 * Represents a cost item holding one bond amount, loaded from the total cost column and charged
 * wholly to the Job Bond cost category, with pay and billing costs equal to its total costs.
 * Production, pay cost calculation, delta detection and adjustments are switched off. A nested
 * snapshot records the job's rate masters and this item's rate ranges as cloned column arrays,
 * together with the default bond rate table, so they can later be rolled back or tested for
 * changes. Restoring deletes objects created since the snapshot, recreates or updates the rest,
 * and rewires references to masters that were recreated.
 */
using System;
using System.Collections;
using TalvoNix.CostItemServices.GUI;
using TalvoNix.JobServices;
using TalvoNix.PayItemServices;
using TalvoNix.ResourceServices;
using TalvoNix.UserInterface;

namespace TalvoNix.CostItemServices
{
	public class BondCostItem : CostItem
	{
		private double mBondCost;
		private int mBondCategoryIndex;

		#region Constructors

		protected internal BondCostItem()
		{
		}

		protected internal BondCostItem(Job job, string wbsCode, CostItemFactory factory)
			: base(job, wbsCode, factory)
		{
		}

		protected internal BondCostItem(Job job, object[] columnValues, CostItemFactory factory)
			: base(job, columnValues, factory)
		{
			// Seeds the bond amount from the stored total cost when the item is loaded from a row;
			// items built from a WBS code start at zero.
			mBondCost = (double)columnValues[(int)factory.mColumnValueIndices[COL_TotalCost]];
		}

		#endregion

		#region Initialization

		public override Type GetRecordDialogType()
		{
			return typeof(BondCostItemDialog);
		}

		public override PredefinedItemIds PredefinedItemId
		{
			get { return PredefinedItemIds.Bond; }
		}

		#endregion

		#region Init

		protected override void Init()
		{
			// Resolved once per item; both cost summaries below post the whole bond amount to this
			// index.
			mBondCategoryIndex = CostCategoryManager.GetCostCategory("Job Bond").Index;
		}

		#endregion

		#region CalculateIsDelta

		public override bool CalculateIsDelta()
		{
			return false;
		}

		#endregion

		#region Currency

		protected override void ConvertCurrencyDependentColumnValues(BusinessObject currencyProvider, double factor)
		{
			base.ConvertCurrencyDependentColumnValues(currencyProvider, factor);
		}

		protected override void SetCurrencyUID(Guid value, bool updateOriginalCurrencyUid)
		{
			mFactory.BeginBatchOperation(mJob);
			// Writes the currency UID straight to its column, bracketed by a batch operation on
			// the factory.
			SetColumnValueDirect(COL_CurrencyUID, value);
			mFactory.EndBatchOperation(mJob);
		}

		#endregion

		#region UpdateProduction

		protected override void UpdateProduction()
		{
		}

		#endregion

		#region CalculatePayCost

		protected internal override void CalculatePayCosts(bool force)
		{
		}

		#endregion

		#region GetPayCosts

		public override double GetPayCost(int costCategoryIndex)
		{
			return GetTotalCost(costCategoryIndex);
		}

		public override double[] GetPayCosts(bool clone)
		{
			return GetTotalCosts(clone);
		}

		public override double PayCost
		{
			get { return TotalCost; }
		}

		#endregion

		#region GetPayCostsBilling

		public override double[] GetPayCostsBilling(bool clone)
		{
			return GetTotalCostsBilling(clone);
		}

		#endregion

		#region CalculateUnadjustedBillingRateCosts

		protected override void CalculateUnadjustedBillingRateCosts()
		{
			// Posts the full bond amount to one category; the immediate cost summary uses the same
			// single value.
			CostCategoryManager.SummarizeOneValue(mBondCategoryIndex, mBondCost, ref mUnadjustedBillingRateCosts);
		}

		#endregion

		#region BondCost

		public double BondCost
		{
			get { return mBondCost; }
			set
			{
				if (value != mBondCost)
				{
					mBondCost = value;
					// Only a real change marks costs dirty, so assigning the current value
					// triggers no recalculation.
					SetCostsDirty();
				}
			}
		}

		#endregion

		#region BondAdjustmentAmount

		public override double BondAdjustmentAmount
		{
			get { return GetColumnDouble(COL_BondAdjustmentAmount); }
			set
			{
				SetColumnValueDirect(COL_BondAdjustmentAmount, GetGoodValue(value));
			}
		}

		#endregion

		#region BondCostWithoutAdjustment

		public override double BondCostWithoutAdjustment
		{
			// For example, a bond cost of 1200 with an adjustment amount of 200 gives 1000.
			get { return BondCost - BondAdjustmentAmount; }
		}

		#endregion

		#region IsDependentOn

		public override bool IsDependentOn(BusinessObject bo)
		{
			// Treats every cost item as a dependency, whatever its type.
			return bo is CostItem;
		}

		#endregion

		#region CalculateImmediateUnadjustedCosts

		protected override void CalculateImmediateUnadjustedCosts()
		{
			CostCategoryManager.SummarizeOneValue(mBondCategoryIndex, mBondCost, ref mImmediateUnadjustedCosts);
		}

		#endregion

		#region CanHaveAdjustments

		protected override bool CanHaveAdjustments
		{
			get { return false; }
		}

		#endregion

		#region IsColumnReadOnly

		public override bool IsColumnReadOnly(string columnName, InputSource inputSource)
		{
			// Predefined-item restrictions apply to every column except the default bond rate
			// table, which stays editable unless the base rule locks it.
			return (IsColumnReadOnlyForPredefined(columnName, inputSource) && columnName != COL_DefaultBondRateTable)
				   || base.IsColumnReadOnly(columnName, inputSource);
		}

		#endregion

		#region Snapshot Support

		protected override void StoreSnapshotEx(Guid snapshotId)
		{
			Snapshots[snapshotId] = new BondSnapshot(this);
		}

		protected override void RestoreSnapshotEx(Guid snapshotId)
		{
			((BondSnapshot)Snapshots[snapshotId]).RestoreSnapshot();
		}

		internal bool HasDataChanged(Guid snapshotId)
		{
			return ((BondSnapshot)Snapshots[snapshotId]).HasDataChanged();
		}

		[Serializable]
		private class BondSnapshot
		{
			[NonSerialized]
			private Job mJob;

			private string mJobCode;

			[NonSerialized]
			private BondCostItem mBondCostItem;

			private Guid mBondCostItemUID;

			private Guid mBondRateMasterUID;

			/// <summary>
			/// Both tables map a UID to a cloned copy of the object's column values, so writes to
			/// the live objects' columns do not reach the snapshot.
			/// </summary>
			private Hashtable mRateMasters = new Hashtable(); // <Guid,object[]>
			private Hashtable mRateRanges = new Hashtable(); // <Guid,object[]>

			#region Constructor

			public BondSnapshot(BondCostItem bondCostItem)
			{
				mJob = bondCostItem.JobAttachedTo;
				mJobCode = mJob.Code;

				mBondCostItem = bondCostItem;
				mBondCostItemUID = mBondCostItem.UID;

				mBondRateMasterUID = bondCostItem.DefaultBondRateTable;

				// Every rate master of the job is captured, not only the default bond table, while
				// rate ranges are limited to those of this bond item.
				foreach (RateMaster rateMaster in RateMasterFactory.GetFactory().GetRateMasters(mJob))
				{
					mRateMasters.Add(rateMaster.UID, ((object[])rateMaster.GetColumnValues()).Clone());
				}

				foreach (RateRange rateRange in RateRangeFactory.GetFactory().GetRateRanges(mJob, mBondCostItem))
				{
					mRateRanges.Add(rateRange.UID, ((object[])rateRange.GetColumnValues()).Clone());
				}
			}

			#endregion

			#region GetJob

			private Job GetJob()
			{
				if (mJob == null)
				{
					mJob = JobFactory.GetFactory().GetJob(mJobCode);
				}
				return mJob;
			}

			#endregion

			#region GetBondCostItem

			private BondCostItem GetBondCostItem()
			{
				if (mBondCostItem == null)
				{
					mBondCostItem =
						(BondCostItem)CostItemFactory.GetFactory().GetCostItem(GetJob(), mBondCostItemUID);
				}
				return mBondCostItem;
			}

			#endregion

			#region RestoreSnapshot

			public void RestoreSnapshot()
			{
				Job job = GetJob();
				BondCostItem bondCostItem = GetBondCostItem();

				var oldNewMasterReferences = new Hashtable(); //<Guid,Guid>

				// Batches open on all three factories before any change. They close in reverse
				// order in the finally block, even if a step throws.
				CostItemFactory.GetFactory().BeginBatchOperation(job);
				RateMasterFactory.GetFactory().BeginBatchOperation(job);
				RateRangeFactory.GetFactory().BeginBatchOperation(job);

				bool deleteBypassMode = RateRangeFactory.GetFactory().DeleteBypassMode;
				try
				{
					// Delete bypass mode stays on for the whole restore, and its earlier value is
					// put back afterwards.
					RateRangeFactory.GetFactory().DeleteBypassMode = true;

					// delete any existing rate masters created after the snapshot
					foreach (RateMaster rateMaster in RateMasterFactory.GetFactory().GetRateMasters(job))
					{
						if (!mRateMasters.ContainsKey(rateMaster.UID))
						{
							// A master that cannot be deleted is left in place and the restore
							// goes on.
							try
							{
								rateMaster.VerifyCanBeDeleted();
								rateMaster.Delete();
							}
							catch (BusinessObjectException)
							{
							}
						}
					}
					// Delete any existing rate ranges created after the snapshot
					foreach (RateRange rateRange in RateRangeFactory.GetFactory().GetRateRanges(job, mBondCostItem))
					{
						if (!mRateRanges.ContainsKey(rateRange.UID))
						{
							try
							{
								rateRange.VerifyCanBeDeleted();
								rateRange.Delete();
							}
							catch (BusinessObjectException)
							{
							}
						}
					}

					// Rebuild the rate masters as they were before
					foreach (object[] rateMasterData in mRateMasters.Values)
					{
						// Looks the master up by its snapshot UID. If it is gone, a new one is
						// created from the saved table name and gets a new UID.
						RateMaster rateMaster =
							RateMasterFactory.GetFactory().GetRateMaster(job, (Guid)rateMasterData[RateMasterFactory.GetFactory().mKeyColumnIndex]);
						if (rateMaster == null)
						{
							rateMaster =
								RateMasterFactory.GetFactory().CreateRateMaster(job, (string)rateMasterData[(int)RateMasterFactory.GetFactory().mColumnValueIndices[RateMasterFactory.COL_TableName]]);
						}
						else
						{
							rateMaster.TableName =
								(string)rateMasterData[(int)RateMasterFactory.GetFactory().mColumnValueIndices[RateMasterFactory.COL_TableName]];
						}
						// The saved change stamp is written back so HasDataChanged sees the master
						// as unchanged.
						rateMaster.LastChanged = (DateTime)rateMasterData[(int)RateMasterFactory.GetFactory().mColumnValueIndices[RateMasterFactory.COL_LastChanged]];
						rateMaster.LastChangedBy = (string)rateMasterData[(int)RateMasterFactory.GetFactory().mColumnValueIndices[RateMasterFactory.COL_LastChangedBy]];

						// Records old UID to current UID. For example, deleted master A recreated
						// as B maps A to B, and the ranges and default table that named A then
						// point at B.
						oldNewMasterReferences[rateMasterData[RateMasterFactory.GetFactory().mKeyColumnIndex]] = rateMaster.UID;
					}

					// Rebuild the rate ranges as they were before
					foreach (object[] rateRangeData in mRateRanges.Values)
					{
						Guid rateMasterUID = (Guid)oldNewMasterReferences[
							rateRangeData[(int)RateRangeFactory.GetFactory().mColumnValueIndices[RateRangeFactory.COL_RateMasterUID]]];
						double beginRange =
							(double)rateRangeData[(int)RateRangeFactory.GetFactory().mColumnValueIndices[RateRangeFactory.COL_BeginRange]];
						double endRange =
							(double)rateRangeData[(int)RateRangeFactory.GetFactory().mColumnValueIndices[RateRangeFactory.COL_EndRange]];
						double rate =
							(double)rateRangeData[(int)RateRangeFactory.GetFactory().mColumnValueIndices[RateRangeFactory.COL_Rate]];
						// The stored end range passes through ConvertEndRangeForUse before it is
						// used to match or build a range.
						endRange = RateRange.ConvertEndRangeForUse(endRange);
						RateRange rateRange =
							RateRangeFactory.GetFactory()
								.GetRateRange(job,
											  (Guid)rateRangeData[RateRangeFactory.GetFactory().mKeyColumnIndex]);
						// A range is matched first by its saved UID, then by master plus begin and
						// end, and is only created when neither exists. A match by bounds just
						// gets its rate reset.
						if (rateRange == null)
						{
							rateRange = RateRangeFactory.GetFactory().GetRateRange(job, rateMasterUID, beginRange, endRange);
							if (rateRange == null)
							{
								rateRange = RateRangeFactory.GetFactory().CreateRateRange(job, rateMasterUID, beginRange, endRange, rate);
							}
							else
							{
								rateRange.Rate = rate;
							}
						}
						else
						{
							rateRange.BeginRange = beginRange;
							rateRange.EndRange = endRange;
							rateRange.Rate = rate;
						}
						// Changing a range marks its master as changed, so the master's saved
						// stamp and author are set again after each range is rebuilt.
						RateMaster rateMaster = RateMasterFactory.GetFactory().GetRateMaster(job, rateRange.RateMasterUID);
						rateMaster.LastChanged =
							(DateTime)
							((object[])mRateMasters[
								rateRangeData[(int)RateRangeFactory.GetFactory().mColumnValueIndices[RateRangeFactory.COL_RateMasterUID]]])[(int)RateMasterFactory.GetFactory().mColumnValueIndices[RateMasterFactory.COL_LastChanged]];
						rateMaster.LastChangedBy =
							(string)
							((object[])mRateMasters[
								rateRangeData[(int)RateRangeFactory.GetFactory().mColumnValueIndices[RateRangeFactory.COL_RateMasterUID]]])[(int)RateMasterFactory.GetFactory().mColumnValueIndices[RateMasterFactory.COL_LastChangedBy]];
					}

					// An empty default table stays empty; any other UID goes through the map so it
					// names the master as it now exists.
					if (mBondRateMasterUID != Guid.Empty)
					{
						bondCostItem.DefaultBondRateTable = (Guid)oldNewMasterReferences[mBondRateMasterUID];
					}
					else
					{
						bondCostItem.DefaultBondRateTable = mBondRateMasterUID;
					}
				}
				finally
				{
					RateRangeFactory.GetFactory().DeleteBypassMode = deleteBypassMode;

					RateRangeFactory.GetFactory().EndBatchOperation(job);
					RateMasterFactory.GetFactory().EndBatchOperation(job);
					CostItemFactory.GetFactory().EndBatchOperation(job);
				}
			}

			#endregion

			#region HasDataChanged

			public bool HasDataChanged()
			{
				BondCostItem bondCostItem = GetBondCostItem();

				// Rate ranges are covered by the master stamp check below. Masters deleted since
				// the snapshot are looked for after it.
				if (bondCostItem.DefaultBondRateTable != mBondRateMasterUID)
				{
					return true;
				}

				// A master added since the snapshot, or one whose stamp, author or table name
				// differs, counts as a change.
				foreach (RateMaster rateMaster in RateMasterFactory.GetFactory().GetRateMasters(GetJob()))
				{
					if (!mRateMasters.ContainsKey(rateMaster.UID))
					{
						return true;
					}
					if (!Equals(((object[])mRateMasters[rateMaster.UID])[(int)RateMasterFactory.GetFactory().mColumnValueIndices[RateMasterFactory.COL_LastChanged]], rateMaster.LastChanged))
					{
						return true;
					}
					if (!Equals(((object[])mRateMasters[rateMaster.UID])[(int)RateMasterFactory.GetFactory().mColumnValueIndices[RateMasterFactory.COL_LastChangedBy]], rateMaster.LastChangedBy))
					{
						return true;
					}
					if (!Equals(((object[])mRateMasters[rateMaster.UID])[(int)RateMasterFactory.GetFactory().mColumnValueIndices[RateMasterFactory.COL_TableName]], rateMaster.TableName))
					{
						return true;
					}
				}

				foreach (Guid rateMasterUID in mRateMasters.Keys)
				{
					if (RateMasterFactory.GetFactory().GetRateMaster(GetJob(), rateMasterUID) == null)
					{
						return true;
					}
				}

				// Rate ranges need no separate check: any change to a rate range marks its
				// rate master as changed, which alters the LastChanged values checked above.

				return false;
			}

			#endregion
		}

		#endregion
	}
}
