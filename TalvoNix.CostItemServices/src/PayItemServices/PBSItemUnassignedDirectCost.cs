/*
 * Defines the pay item breakdown entry for direct cost items that have no pay item yet.
 * SetDefaultValues gives it the UnassignedDirectCost type and the direct cost image, and
 * GetSubjectItems builds a new list from the job's direct cost segment on each call.
 */
using System;
using System.Collections;
using TalvoNix.DataFoundationServices;
using TalvoNix.JobServices;
using TalvoNix.CostItemServices;

namespace TalvoNix.PayItemServices
{
	/// <summary>
	/// PBSItemUnassignedDirectCost
	/// </summary>
	public class PBSItemUnassignedDirectCost : PBSItem
	{
		#region Constructors

		/// <summary>
		/// Constructor used by ObjectFactory to create new instances.
		/// </summary>
		protected internal PBSItemUnassignedDirectCost()
		{
		}

		/// <summary>
		/// Constructor used by ObjectFactory to create back a business 
		/// object from database data.
		/// </summary>
		protected internal PBSItemUnassignedDirectCost(Job job, object[] columnValues, PBSItemFactory factory)
			: base(job, columnValues, factory)
		{
		}

		#endregion

		#region Overidden Members

		protected override void SetDefaultValues()
		{
			base.SetDefaultValues();

			PBSItemType = PBSItemType.UnassignedDirectCost;
			ImageIndex = (int)GuiResources.PBSItem.PBSImage.DirectCost;
		}

		public override System.Collections.ArrayList GetSubjectItems()
		{
			System.Collections.ArrayList list = new System.Collections.ArrayList();

			CostSegment directCostSegment = CostSegmentFactory.GetFactory().GetDirectCostSegment(mJob);
			foreach (CostItem item in CostItemFactory.GetFactory().GetBusinessObjects(mJob, CostItem.kCostSegmentUIDPropertyName, directCostSegment.UID))
			{
				// This filter matches PBSItemAssignedDirectCost except for the pay item test: an
				// item qualifies only when PayItemUID equals Guid.Empty. A connected leaf
				// therefore lands in exactly one of the two lists.
				if (item.CostItemType == CostItemType.Leaf
					&& item.IsLeaf
					&& item.PayItemUID == Guid.Empty
					&& item.IsDisconnected == false)
				{
					list.Add(item);
				}
			}

			return list;
		}

		protected override bool IsCurrencyFromSubjectItems
		{
			get
			{
				return true;
			}
		}

		#endregion
	}
}
