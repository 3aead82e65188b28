/*
 * Defines the pay item breakdown entry for direct cost items that already have a pay item.
 * SetDefaultValues sets its type and image, and GetSubjectItems builds a new list from the job's
 * cost items on each call.
 */
using System;
using System.Collections;
using TalvoNix.CostItemServices;
using TalvoNix.DataFoundationServices;
using TalvoNix.JobServices;

namespace TalvoNix.PayItemServices
{
	/// <summary>
	/// Item used in PayItemBreakdownStructure
	/// </summary>
	public class PBSItemAssignedDirectCost : PBSItem
	{
		#region Constructors

		/// <summary>
		/// Constructor used by ObjectFactory to create new instances.
		/// </summary>
		protected internal PBSItemAssignedDirectCost()
		{
		}


		/// <summary>
		/// Constructor used by ObjectFactory to create back a business 
		/// object from database data.
		/// </summary>
		protected internal PBSItemAssignedDirectCost(Job job, object[] columnValues, PBSItemFactory factory)
			: base(job, columnValues, factory)
		{
		}

		#endregion

		
		#region Business Methods

		public override System.Collections.ArrayList GetSubjectItems()
		{
			System.Collections.ArrayList list = new System.Collections.ArrayList();

			CostSegment directCostSegment = CostSegmentFactory.GetFactory().GetDirectCostSegment(mJob);
			// Only items whose CostSegmentUID equals the job's direct cost segment are scanned;
			// that segment must exist, since its UID is read without a check.
			foreach (CostItem item in CostItemFactory.GetFactory().GetBusinessObjects(mJob, CostItem.kCostSegmentUIDPropertyName, directCostSegment.UID))
			{
				// An item is kept only if it is a leaf by type and by IsLeaf, has a non-empty
				// PayItemUID and is not disconnected. The same leaf with a Guid.Empty PayItemUID
				// is kept by PBSItemUnassignedDirectCost instead.
				if (item.CostItemType == CostItemType.Leaf
					&& item.IsLeaf
					&& item.PayItemUID != Guid.Empty
					&& item.IsDisconnected == false)
				{
					list.Add(item);
				}
			}

			return list;
		}
		
		#endregion
		
		#region Overidden Members

		protected override bool IsCurrencyFromSubjectItems
		{
			get
			{
				return true;
			}
		}

		protected override void SetDefaultValues()
		{
			base.SetDefaultValues();

			PBSItemType = PBSItemType.AssignedDirectCost;
			ImageIndex = (int)GuiResources.PBSItem.PBSImage.DirectCost;
		}
		
		#endregion
	}
}
