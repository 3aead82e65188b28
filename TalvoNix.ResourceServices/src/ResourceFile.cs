/*
 * Holds one row of the ResourceFiles table: a named group of resources whose only column is
 * Description. The Description must be present and unique, so it identifies the same file across
 * jobs in GetLikeInstance and serves as its display text.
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
	/// A resource file: a named group the resources are filed under.
	/// </summary>
	[Serializable]
	public class ResourceFile : BusinessObject
	{
		protected internal ResourceFile()
		{
		}

		/// <summary>
		/// A new file is created with its description already set.
		/// </summary>
		protected internal ResourceFile(Job job, string description, ResourceFileFactory factory) : base(job, factory)
		{
			SetColumnValueDirect("Description", description);
		}

		protected internal ResourceFile(Job job, object[] columnValues, ResourceFileFactory factory) : base(job, columnValues, factory)
		{
		}

		/// <summary>The ResourceFile with the same Description in the given job.</summary>
		public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
		{
			// A deleted file has no counterpart and maps to null.
			return IsDeleted ? null : mFactory.GetBusinessObject(job, "Description", Description);
		}

		public override string ToString()
		{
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
