using System;
using System.Data;
using System.Linq;

using TalvoNix.JobServices;

namespace TalvoNix.DataFoundationServices
{
	/// <summary>
	/// A work breakdown structure of a job: a tree of WBS details to which cost items are
	/// assigned (one detail per WBS for each cost item).
	/// </summary>
	[Serializable]
	public class Wbs : BusinessObject
	{
		protected internal Wbs()
		{
		}

		protected internal Wbs(Job job, string code, WbsFactory factory) : base(job, factory)
		{
			SetColumnValueDirect("Code", code);
		}

		protected internal Wbs(Job job, object[] columnValues, WbsFactory factory) : base(job, columnValues, factory)
		{
		}

		/// <summary>The deepest hierarchy level of the WBS's details; 0 without details.</summary>
		public int MaxLevel
		{
			get
			{
				return WbsDetailFactory.GetFactory().GetBusinessObjects(mJob, "WbsUID", UID).OfType<WbsDetail>()
					.Where(d => !d.IsDeleted).Select(d => d.HierarchyLevel).DefaultIfEmpty(0).Max();
			}
		}

		public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
		{
			return mFactory.GetBusinessObject(job, "Code", Code);
		}

		public override string ToString()
		{
			return Code;
		}

		[DatabaseColumn("Code", SqlDbType.NVarChar, 50, HumanReadableIndex = 0f, IsDisplayField = true, IsUnique = true, IsUniqueDescriptor = true, IsNullAllowed = false)]
		public string Code
		{
			get { return GetColumnString("Code"); }
			set { SetColumnValueDirect("Code", value); }
		}

		[DatabaseColumn("Description", SqlDbType.NVarChar, 300, HumanReadableIndex = 1f)]
		public string Description
		{
			get { return GetColumnString("Description"); }
			set { SetColumnValueDirect("Description", value); }
		}

		/// <summary>The character(s) between the levels of the detail codes, e.g. "." in "1.2.3".</summary>
		[DatabaseColumn("HierarchySeparator", SqlDbType.NVarChar, 10, HumanReadableIndex = 2f)]
		public string HierarchySeparator
		{
			get { return GetColumnString("HierarchySeparator"); }
			set { SetColumnValueDirect("HierarchySeparator", value); }
		}
	}
}
