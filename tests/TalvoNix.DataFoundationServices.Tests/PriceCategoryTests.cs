/*
 * Checks that the shared loaded job's price categories come out in display order, each holding the
 * cost categories of its own kind. A hand-built cost category table goes to CostCategoryManager's
 * non-public static Load through reflection. PriceCategoryFactory is then asked for the job's
 * categories.
 */
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using TalvoNix.JobServices;
using Xunit;
using static TalvoNix.DataFoundationServices.Tests.FoundationJobEnvironment;

namespace TalvoNix.DataFoundationServices.Tests
{
	/// <summary>
	/// Tests in this collection share the job environment fixture, and xUnit runs them one after
	/// another rather than in parallel.
	/// </summary>
	[Collection(FoundationJobEnvironment.CollectionName)]
	public class PriceCategoryTests
	{
		[Fact]
		public void PriceCategoriesComeInDisplayOrderWithTheCostCategoriesAssignedToThem()
		{
			// The cost category tree as CostCategoryManager reads it from the BidMaster table.
			DataTable table = new DataTable();
			foreach (string column in new[] { "UID", "ParentUID", "Name", "Caption", "Type" })
				table.Columns.Add(column, column == "Name" || column == "Caption" ? typeof(string) : typeof(int));
			// One root (Type 0) with three children (Type 1): Labor, Equipment and Material each
			// hang under Total.
			table.Rows.Add(1, DBNull.Value, "Total", "Total", 0);
			table.Rows.Add(2, 1, "Labor", "Labor", 1);
			table.Rows.Add(3, 1, "Equipment", "Equipment", 1);
			table.Rows.Add(4, 1, "Material", "Material", 1);
			typeof(CostCategoryManager).GetMethod("Load", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { table });

			PriceCategory[] priceCategories = PriceCategoryFactory.GetFactory().GetPriceCategories(LoadedJob);

			// Materials comes first, then LaborAndEquipment, which fixes the index used for each
			// category below.
			Assert.Equal(new[] { Materials, LaborAndEquipment }, priceCategories.Select(p => p.UID));
			Assert.Equal(new[] { "Material" }, priceCategories[0].GetCostCategories().Select(c => c.Name));
			// Labor and Equipment both land in the second category, and the test does not fix
			// their order within it, so the names are sorted before comparing.
			Assert.Equal(new[] { "Equipment", "Labor" }, priceCategories[1].GetCostCategories().Select(c => c.Name).OrderBy(n => n));
		}
	}
}
