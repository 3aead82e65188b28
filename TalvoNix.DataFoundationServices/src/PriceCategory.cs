using System;
using System.Data;
using System.Linq;

using TalvoNix.JobServices;

namespace TalvoNix.DataFoundationServices
{
	/// <summary>
	/// A price category of a job: a group of cost categories whose costs are priced together (the
	/// pay item price columns "TopLevelCategory..." have one column per price category).
	/// </summary>
	[Serializable]
	public class PriceCategory : BusinessObject
	{
		protected internal PriceCategory()
		{
		}

		protected internal PriceCategory(Job job, string description, PriceCategoryFactory factory) : base(job, factory)
		{
			SetColumnValueDirect("Description", description);
			SetColumnValueDirect("DisplayOrder", factory.GetBusinessObjectsCount(job));
		}

		protected internal PriceCategory(Job job, object[] columnValues, PriceCategoryFactory factory) : base(job, columnValues, factory)
		{
		}

		/// <summary>The cost categories assigned to this price category.</summary>
		public CostCategory[] GetCostCategories()
		{
			return PriceCategoryAssignmentFactory.GetFactory().GetBusinessObjects(mJob, "PriceCategoryUID", UID).OfType<PriceCategoryAssignment>()
				.Where(a => !a.IsDeleted).Select(a => CostCategoryManager.GetCostCategory(a.CostCategoryName))
				.Where(c => c != null).ToArray();
		}

		public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
		{
			return mFactory.GetBusinessObject(job, "Description", Description);
		}

		public override string ToString()
		{
			return Description;
		}

		[DatabaseColumn("Description", SqlDbType.NVarChar, 100, HumanReadableIndex = 0f, IsDisplayField = true, IsUnique = true, IsUniqueDescriptor = true, IsNullAllowed = false)]
		public string Description
		{
			get { return GetColumnString("Description"); }
			set { SetColumnValueDirect("Description", value); }
		}

		/// <summary>The position of the price category among the job's price categories.</summary>
		[DatabaseColumn("DisplayOrder", SqlDbType.Int, 4, HumanReadableIndex = 1f)]
		public int DisplayOrder
		{
			get { return GetColumnInt("DisplayOrder"); }
			set { SetColumnValueDirect("DisplayOrder", value); }
		}
	}
}
