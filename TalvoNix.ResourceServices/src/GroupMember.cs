/*
 * Holds one row of the GroupMembers table: the owning group's UID, the member's UID and its
 * RowNumber. The group/member/row constructor fills these three columns for a new row, and the
 * column-values constructor wraps a stored row. The parameterless constructor is the prototype
 * that GroupMemberFactory.Initialize passes to Init.
 */
using System;
using System.Data;

using TalvoNix.JobServices;

namespace TalvoNix.ResourceServices
{
	/// <summary>
	/// A member of a resource group: an actual resource, or another group (MemberUID), at a
	/// place in the group's order (RowNumber).
	/// </summary>
	[Serializable]
	public class GroupMember : BusinessObject
	{
		protected internal GroupMember()
		{
		}

		protected internal GroupMember(Job job, Group group, Guid memberUID, int rowNumber, GroupMemberFactory factory) : base(job, factory)
		{
			SetColumnValueDirect("GroupUID", group.UID);
			SetColumnValueDirect("MemberUID", memberUID);
			SetColumnValueDirect("RowNumber", rowNumber);
		}

		protected internal GroupMember(Job job, object[] columnValues, GroupMemberFactory factory) : base(job, columnValues, factory)
		{
		}

		[DatabaseColumn("GroupUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.ResourceServices.GroupFactory", IsOwner = true, IsMainRelation = true)]
		public Guid GroupUID
		{
			get { return GetColumnGuid("GroupUID"); }
		}

		/// <summary>
		/// MemberUID names no factory; GroupFactory.GetGroupMembers resolves it first as an actual
		/// resource, then as a group.
		/// </summary>
		[DatabaseColumn("MemberUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 1)]
		public Guid MemberUID
		{
			get { return GetColumnGuid("MemberUID"); }
		}

		[DatabaseColumn("RowNumber", SqlDbType.Int, 4, HumanReadableIndex = 0)]
		public int RowNumber
		{
			get { return GetColumnInt("RowNumber"); }
		}
	}
}
