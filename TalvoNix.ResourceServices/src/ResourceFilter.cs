/*
 * Models a saved filter of the resources register with two columns: Description and FilterText.
 * Description holds up to 50 characters and is declared required and unique. FilterText holds up
 * to 4000 characters. Both are written straight to their columns. Description also matches the
 * record to its copy in another job and serves as the record's display text.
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
	/// A named, saved filter of the resources register.
	/// </summary>
	[Serializable]
	public class ResourceFilter : BusinessObject
	{
		protected internal ResourceFilter()
		{
		}

		protected internal ResourceFilter(Job job, string description, ResourceFilterFactory factory) : base(job, factory)
		{
			SetColumnValueDirect("Description", description);
		}

		protected internal ResourceFilter(Job job, object[] columnValues, ResourceFilterFactory factory) : base(job, columnValues, factory)
		{
		}

		/// <summary>The ResourceFilter with the same Description in the given job.</summary>
		public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
		{
			// A deleted filter yields null, so it has no counterpart. Otherwise the target job is
			// searched by the Description column, which is declared unique.
			return IsDeleted ? null : mFactory.GetBusinessObject(job, "Description", Description);
		}

		public override string ToString()
		{
			// A record with no Description shows as an empty string, never null.
			return Description ?? string.Empty;
		}

		[DatabaseColumn("Description", SqlDbType.NVarChar, 50, HumanReadableIndex = 0, IsNullAllowed = false, IsUnique = true, IsDisplayField = true, IsUniqueDescriptor = true)]
		public string Description
		{
			get { return GetColumnString("Description"); }
			set { SetColumnValueDirect("Description", value); }
		}

		[DatabaseColumn("FilterText", SqlDbType.NVarChar, 4000, HumanReadableIndex = 1)]
		public string FilterText
		{
			get { return GetColumnString("FilterText"); }
			set { SetColumnValueDirect("FilterText", value); }
		}
	}
}
