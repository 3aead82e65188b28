/*
 * Defines the pay item breakdown entry for job overhead cost items. SetDefaultValues gives it the
 * UnassignedJobOverhead type and the job overhead image, and GetSubjectItems rebuilds its list
 * from the job's job overhead segment each time it is called.
 */
using System.Collections;
using TalvoNix.DataFoundationServices;
using TalvoNix.JobServices;
using TalvoNix.CostItemServices;

namespace TalvoNix.PayItemServices
{
	/// <summary>
	/// PBSItemUnassignedJobOverhead
	/// </summary>
	public class PBSItemUnassignedJobOverhead : PBSItem
	{
		#region Constructors

		/// <summary>
		/// Constructor used by ObjectFactory to create new instances.
		/// </summary>
		protected internal PBSItemUnassignedJobOverhead()
		{
		}

		/// <summary>
		/// Constructor used by ObjectFactory to create back a business 
		/// object from database data.
		/// </summary>
		protected internal PBSItemUnassignedJobOverhead(Job job, object[] columnValues, PBSItemFactory factory)
			: base(job, columnValues, factory)
		{
		}

		#endregion

		#region Overidden Members

		protected override void SetDefaultValues()
		{
			base.SetDefaultValues();

			PBSItemType = PBSItemType.UnassignedJobOverhead;
			ImageIndex = (int)GuiResources.PBSItem.PBSImage.JobOverhead;
		}

		public override System.Collections.ArrayList GetSubjectItems()
		{
			System.Collections.ArrayList list = new System.Collections.ArrayList();

			CostSegment jobOverheadSegment = CostSegmentFactory.GetFactory().GetJobOverheadSegment(mJob);
			foreach (CostItem item in CostItemFactory.GetFactory().GetBusinessObjects(mJob, CostItem.kCostSegmentUIDPropertyName, jobOverheadSegment.UID))
			{
				// Keeps leaf items whose PredefinedID is None, the same rule the business overhead
				// entry uses. An empty list is returned when no item qualifies.
				if (item.CostItemType == CostItemType.Leaf
					&& item.IsLeaf
					&& item.PredefinedID == CostItemPredefinedID.None)
				{
					list.Add(item);
				}
			}

			return list;
		}

		/// <summary>
		/// Returns true, as the other unassigned entries do.
		/// </summary>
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
