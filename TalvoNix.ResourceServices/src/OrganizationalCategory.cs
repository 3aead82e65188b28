/*
 * Wraps one row of OrganizationalCategories, whose only own column is Description. ToString shows
 * that column, and GetLikeInstance uses it to find the matching row in another job.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;

using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.UserInterface;

namespace TalvoNix.ResourceServices
{
	/// <summary>
	/// An organizational category of resources (a trade, a department, ...).
	/// </summary>
	[Serializable]
	public class OrganizationalCategory : BusinessObject
	{
		protected internal OrganizationalCategory()
		{
		}

		protected internal OrganizationalCategory(Job job, string description, OrganizationalCategoryFactory factory) : base(job, factory)
		{
			SetColumnValueDirect("Description", description);
		}

		protected internal OrganizationalCategory(Job job, object[] columnValues, OrganizationalCategoryFactory factory) : base(job, columnValues, factory)
		{
		}

		/// <summary>The OrganizationalCategory with the same Description in the given job.</summary>
		public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
		{
			// The match goes through the Description column, which is marked unique; a deleted
			// category yields null, and parent plays no part.
			return IsDeleted ? null : mFactory.GetBusinessObject(job, "Description", Description);
		}

		public override string ToString()
		{
			// A null Description shows as an empty string rather than null.
			return Description ?? string.Empty;
		}

		[DatabaseColumn("Description", SqlDbType.NVarChar, 50, HumanReadableIndex = 0, IsNullAllowed = false, IsUnique = true, IsDisplayField = true, IsUniqueDescriptor = true)]
		public string Description
		{
			get { return GetColumnString("Description"); }
			set { SetColumnValueDirect("Description", value); }
		}
	}
}
