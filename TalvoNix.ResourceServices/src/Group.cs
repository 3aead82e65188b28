using System;
using System.Data;

using TalvoNix.JobServices;

namespace TalvoNix.ResourceServices
{
	/// <summary>
	/// A named group (crew) of actual resources; dropped on a timesheet it adds a detail for each
	/// member, marked with the group's ID (TimesheetDetail.GroupCode). A member may itself be a
	/// group.
	/// </summary>
	[Serializable]
	public class Group : BusinessObject
	{
		protected internal Group()
		{
		}

		protected internal Group(Job job, string id, GroupFactory factory) : base(job, factory)
		{
			SetColumnValueDirect("ID", id);
		}

		protected internal Group(Job job, object[] columnValues, GroupFactory factory) : base(job, columnValues, factory)
		{
		}

		/// <summary>The group with the same ID in the given job.</summary>
		public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
		{
			return IsDeleted ? null : mFactory.GetBusinessObject(job, "ID", ID);
		}

		public override string ToString()
		{
			return ID ?? string.Empty;
		}

		[DatabaseColumn("ID", SqlDbType.NVarChar, 50, HumanReadableIndex = 0, IsNullAllowed = false, IsUnique = true, IsDisplayField = true, IsUniqueDescriptor = true)]
		public string ID
		{
			get { return GetColumnString("ID"); }
			set { SetColumnValueDirect("ID", value); }
		}

		[DatabaseColumn("Description", SqlDbType.NVarChar, 255, HumanReadableIndex = 1)]
		public string Description
		{
			get { return GetColumnString("Description"); }
			set { SetColumnValueDirect("Description", value); }
		}
	}
}
