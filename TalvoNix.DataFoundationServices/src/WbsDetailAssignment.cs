/*
 * Persists one row that links a cost item to a WBS and to a detail of that WBS. The creating
 * constructor fills the cost item and WBS columns, while WbsDetailUID is written through its own
 * setter, and GetWbsDetail resolves that UID through WbsDetailFactory. WbsDetail.IsUtilized finds
 * these rows by WbsDetailUID.
 */
using System;
using System.Data;

using TalvoNix.JobServices;

namespace TalvoNix.DataFoundationServices
{
	/// <summary>
	/// Assigns a cost item to one detail of one work breakdown structure.
	/// </summary>
	[Serializable]
	public class WbsDetailAssignment : BusinessObject
	{
		protected internal WbsDetailAssignment()
		{
		}

		protected internal WbsDetailAssignment(Job job, Guid wbsUid, Guid costItemUid, WbsDetailAssignmentFactory factory) : base(job, factory)
		{
			// Writes only the cost item and the WBS; the detail is set through the WbsDetailUID
			// setter.
			SetColumnValueDirect("WbsUID", wbsUid);
			SetColumnValueDirect("CostItemUID", costItemUid);
		}

		protected internal WbsDetailAssignment(Job job, object[] columnValues, WbsDetailAssignmentFactory factory) : base(job, columnValues, factory)
		{
		}

		public WbsDetail GetWbsDetail()
		{
			// Resolves the stored detail UID through WbsDetailFactory on every call.
			return WbsDetailFactory.GetFactory().GetWbsDetail(mJob, WbsDetailUID);
		}

		/// <summary>The assigned detail can be changed.</summary>
		public bool AllowEditing
		{
			// Asks the read-only rule about the WbsDetailUID column for normal input. CostItemUID
			// and WbsUID are marked read-only and WbsDetailUID is not, so the answer rests on the
			// base rule.
			get { return !IsColumnReadOnly("WbsDetailUID", InputSource.Normal); }
		}

		[DatabaseColumn("CostItemUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.CostItemServices.CostItemFactory", IsOwner = true, IsReadOnly = true, IsNullAllowed = false)]
		public Guid CostItemUID
		{
			get { return GetColumnGuid("CostItemUID"); }
			set { SetColumnValueDirect("CostItemUID", value); }
		}

		[DatabaseColumn("WbsUID", SqlDbType.UniqueIdentifier, 16, FactoryName = WbsFactory.ASSEMBLY_AND_CLASS_NAME, IsReadOnly = true, IsNullAllowed = false)]
		public Guid WbsUID
		{
			get { return GetColumnGuid("WbsUID"); }
			set { SetColumnValueDirect("WbsUID", value); }
		}

		[DatabaseColumn("WbsDetailUID", SqlDbType.UniqueIdentifier, 16, FactoryName = WbsDetailFactory.ASSEMBLY_AND_CLASS_NAME, HumanReadableIndex = 1f)]
		public Guid WbsDetailUID
		{
			get { return GetColumnGuid("WbsDetailUID"); }
			set { SetColumnValueDirect("WbsDetailUID", value); }
		}
	}
}
