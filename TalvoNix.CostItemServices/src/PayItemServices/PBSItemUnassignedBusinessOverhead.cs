/*
 * Defines the internal pay item breakdown entry for business overhead cost items. SetDefaultValues
 * gives it the UnassignedBusinessOverhead type and image, and GetSubjectItems rebuilds its list
 * from the job's business overhead segment on each call.
 */
using System.Collections;
using TalvoNix.DataFoundationServices;
using TalvoNix.JobServices;
using TalvoNix.CostItemServices;

namespace TalvoNix.PayItemServices
{
	/// <summary>
	/// PBSItemUnassignedBusinessOverhead
	/// </summary>
	internal class PBSItemUnassignedBusinessOverhead : PBSItem
	{
		#region Constructors

		/// <summary>
		/// Constructor used by ObjectFactory to create new instances.
		/// </summary>
		protected internal PBSItemUnassignedBusinessOverhead()
		{
		}

		/// <summary>
		/// Constructor used by ObjectFactory to create back a business 
		/// object from database data.
		/// </summary>
		protected internal PBSItemUnassignedBusinessOverhead(Job job, object[] columnValues, PBSItemFactory factory)
			: base(job, columnValues, factory)
		{
		}

		#endregion

		#region Overidden Members

		protected override void SetDefaultValues()
		{
			base.SetDefaultValues();

			PBSItemType = PBSItemType.UnassignedBusinessOverhead;
			ImageIndex = (int)GuiResources.PBSItem.PBSImage.BusinessOverhead;
		}

		public override System.Collections.ArrayList GetSubjectItems()
		{
			System.Collections.ArrayList list = new System.Collections.ArrayList();

			CostSegment businessOverheadSegment = CostSegmentFactory.GetFactory().GetBusinessOverheadSegment(mJob);
			// Only items whose CostSegmentUID equals the business overhead segment are scanned;
			// that segment must exist, because its UID is read without a check.
			foreach (CostItem item in CostItemFactory.GetFactory().GetBusinessObjects(mJob, CostItem.kCostSegmentUIDPropertyName, businessOverheadSegment.UID))
			{
				// Keeps leaf items with no predefined ID. Unlike the direct cost entries, pay item
				// assignment and the disconnected flag are not checked here.
				if (item.CostItemType == CostItemType.Leaf
					&& item.IsLeaf
					&& item.PredefinedID == CostItemPredefinedID.None)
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
