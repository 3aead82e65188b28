/*
 * Holds one row of PublishedJobActualResourceAssignments: a published job's code and the UID of an
 * actual resource. The code/UID constructor fills both columns for a new row, and the
 * column-values constructor wraps a stored row. The parameterless constructor is the prototype
 * that the factory's Initialize hands to Init.
 */
using System;
using System.Data;

using TalvoNix.JobServices;

namespace TalvoNix.ResourceServices
{
	/// <summary>
	/// Assigns an actual resource to a published job (actual resources dropped on a published
	/// job), by the published job's code.
	/// </summary>
	[Serializable]
	public class PublishedJobActualResourceAssignment : BusinessObject
	{
		protected internal PublishedJobActualResourceAssignment()
		{
		}

		protected internal PublishedJobActualResourceAssignment(Job job, string jobCode, Guid actualResourceUID, PublishedJobActualResourceAssignmentFactory factory) : base(job, factory)
		{
			SetColumnValueDirect("JobCode", jobCode);
			SetColumnValueDirect("ActualResourceUID", actualResourceUID);
		}

		protected internal PublishedJobActualResourceAssignment(Job job, object[] columnValues, PublishedJobActualResourceAssignmentFactory factory) : base(job, columnValues, factory)
		{
		}

		/// <summary>
		/// Both columns carry IsMulticolumnUniqueField, and the factory's GetCommand fills exactly
		/// these two, so the code and the resource UID together pick out one assignment.
		/// </summary>
		[DatabaseColumn("JobCode", SqlDbType.NVarChar, 200, HumanReadableIndex = 0, IsMulticolumnUniqueField = true)]
		public string JobCode
		{
			get { return GetColumnString("JobCode"); }
			set { SetColumnValueDirect("JobCode", value); }
		}

		[DatabaseColumn("ActualResourceUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 1, FactoryName = "TalvoNix.ResourceServices.ActualResourceFactory", IsMulticolumnUniqueField = true, IsDisplayField = true)]
		public Guid ActualResourceUID
		{
			get { return GetColumnGuid("ActualResourceUID"); }
			set { SetColumnValueDirect("ActualResourceUID", value); }
		}
	}
}
