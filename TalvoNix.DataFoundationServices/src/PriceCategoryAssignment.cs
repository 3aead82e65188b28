/*
 * Persists one row of the PriceCategoryAssignments table, linking a price category by UID to a
 * cost category by name. PriceCategoryAssignmentFactory builds it through the creating
 * constructors, and PriceCategory.GetCostCategories reads these rows back by PriceCategoryUID and
 * turns the names into cost categories.
 */
using System;
using System.Data;

using TalvoNix.JobServices;

namespace TalvoNix.DataFoundationServices
{
	/// <summary>
	/// Assigns a cost category (by name) to a price category.
	/// </summary>
	[Serializable]
	public class PriceCategoryAssignment : BusinessObject
	{
		protected internal PriceCategoryAssignment()
		{
		}

		/// <summary>
		/// Writes the two key columns straight into the row; the cost category is kept by its name,
		/// not by a UID.
		/// </summary>
		protected internal PriceCategoryAssignment(Job job, Guid priceCategoryUid, string costCategoryName, PriceCategoryAssignmentFactory factory) : base(job, factory)
		{
			SetColumnValueDirect("PriceCategoryUID", priceCategoryUid);
			SetColumnValueDirect("CostCategoryName", costCategoryName);
		}

		protected internal PriceCategoryAssignment(Job job, object[] columnValues, PriceCategoryAssignmentFactory factory) : base(job, columnValues, factory)
		{
		}

		/// <summary>
		/// Marked as the row's owner and tied to PriceCategoryFactory through that factory's name
		/// constant.
		/// </summary>
		[DatabaseColumn("PriceCategoryUID", SqlDbType.UniqueIdentifier, 16, FactoryName = PriceCategoryFactory.ASSEMBLY_AND_CLASS_NAME, IsOwner = true, IsNullAllowed = false)]
		public Guid PriceCategoryUID
		{
			get { return GetColumnGuid("PriceCategoryUID"); }
			set { SetColumnValueDirect("PriceCategoryUID", value); }
		}

		/// <summary>A cost category belongs to one price category at most.</summary>
		[DatabaseColumn("CostCategoryName", SqlDbType.NVarChar, 100, IsUnique = true, IsNullAllowed = false)]
		public string CostCategoryName
		{
			get { return GetColumnString("CostCategoryName"); }
			set { SetColumnValueDirect("CostCategoryName", value); }
		}
	}
}
