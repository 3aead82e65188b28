using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using TalvoNix.DataAccess;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// The cost category tree shared by all jobs, read from the BidMaster table
	/// CostCategoriesAndDeterminants (categories: Type 0 or 1; their determinants: Type 2-4, see
	/// <see cref="Determinant.DataType"/>), and the arithmetic on the cost arrays that are indexed
	/// by category: a parent's value is the sum of its children's.
	/// </summary>
	public static class CostCategoryManager
	{
		/// <summary>The length of every cost array: the number of category slots.</summary>
		public const int NumberOfCategories = 103;

		private const string TableName = "CostCategoriesAndDeterminants";

		private static readonly object mLock = new object();
		private static List<CostCategory> mCostCategories = new List<CostCategory>();
		private static Dictionary<string, CostCategory> mCostCategoriesByName = new Dictionary<string, CostCategory>(StringComparer.OrdinalIgnoreCase);
		private static Dictionary<int, Determinant> mDeterminantsByUID = new Dictionary<int, Determinant>();
		private static int[] mTopLevelCategoryIndices = new int[0];
		private static int[] mParentCategoryIndices = new int[0];
		private static int[] mChildCostCategoryIndices = new int[0];

		/// <summary>Raised after the categories were (re)loaded.</summary>
		public static event EventHandler CostCategoriesLoaded;

		/// <summary>
		/// Loads the categories at start-up. Without a reachable BidMaster database the tree stays
		/// empty until <see cref="LoadManager"/> runs again.
		/// </summary>
		public static void Initialize()
		{
			try
			{
				LoadManager();
			}
			catch (Exception ex)
			{
				LogManager.Log(Level.Error, "Cost categories could not be loaded: {0}", ex.Message);
			}
		}

		/// <summary>Reads the categories and their determinants from BidMaster.</summary>
		public static void LoadManager()
		{
			Load(GetCostCategoriesTable());

			EventHandler handler = CostCategoriesLoaded;
			if (handler != null)
				handler(null, EventArgs.Empty);
		}

		/// <summary>The rows of the category and determinant table, in key order.</summary>
		public static DataTable GetCostCategoriesTable()
		{
			DataTable table = DataAccessManager.LoadTable(DatabaseServer.BidMasterDatabaseName, TableName);
			table.DefaultView.Sort = "UID";

			return table.DefaultView.ToTable();
		}

		/// <summary>
		/// Builds the tree from the table rows: each row's ParentUID names its parent (none for the
		/// total). Categories take their index in key order; determinants are numbered within
		/// their data type, also in key order.
		/// </summary>
		internal static void Load(DataTable table)
		{
			List<CostCategory> categories = new List<CostCategory>();
			Dictionary<int, CostCategory> categoriesByUID = new Dictionary<int, CostCategory>();
			Dictionary<int, Determinant> determinantsByUID = new Dictionary<int, Determinant>();
			List<DataRow> rows = table.Rows.Cast<DataRow>().OrderBy(row => Convert.ToInt32(row["UID"])).ToList();

			// Parents come before their children in key order, the total first.
			foreach (DataRow row in rows.Where(row => Convert.ToInt32(row["Type"]) <= 1))
			{
				int uid = Convert.ToInt32(row["UID"]);
				CostCategory parent = null;

				if (row["ParentUID"] != DBNull.Value)
					categoriesByUID.TryGetValue(Convert.ToInt32(row["ParentUID"]), out parent);

				CostCategory category = new CostCategory(uid, Convert.ToString(row["Name"]), row["Caption"] as string, parent);
				category.Index = categories.Count;
				categories.Add(category);
				categoriesByUID[uid] = category;
			}

			Dictionary<Determinant.DataType, int> countsByType = new Dictionary<Determinant.DataType, int>();

			foreach (DataRow row in rows.Where(row => Convert.ToInt32(row["Type"]) > 1))
			{
				int uid = Convert.ToInt32(row["UID"]);
				Determinant.DataType type = (Determinant.DataType)Convert.ToInt32(row["Type"]);
				CostCategory parent;
				categoriesByUID.TryGetValue(Convert.ToInt32(row["ParentUID"]), out parent);

				Determinant determinant = new Determinant(Convert.ToString(row["Name"]), parent, type, uid);
				int count;
				countsByType.TryGetValue(type, out count);
				determinant.Index = count;
				countsByType[type] = count + 1;

				if (parent != null)
					parent.AddDeterminant(determinant);

				determinantsByUID[uid] = determinant;
			}

			lock (mLock)
			{
				mCostCategories = categories;
				mCostCategoriesByName = categories.GroupBy(c => c.Name, StringComparer.OrdinalIgnoreCase).ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);
				mDeterminantsByUID = determinantsByUID;
				mTopLevelCategoryIndices = categories.Count == 0 ? new int[0] : categories[0].Children.Select(c => c.Index).ToArray();
				mParentCategoryIndices = categories.Where(c => c.HasChildren).Select(c => c.Index).ToArray();
				mChildCostCategoryIndices = categories.Where(c => !c.HasChildren).Select(c => c.Index).ToArray();
			}
		}

		#region Categories

		/// <summary>All categories in index order, the total first.</summary>
		public static IList<CostCategory> CostCategories
		{
			get { return mCostCategories.AsReadOnly(); }
		}

		/// <summary>The number of categories loaded.</summary>
		public static int NumberOfCostCategories
		{
			get { return mCostCategories.Count; }
		}

		/// <summary>The indices of the children of the total.</summary>
		public static int[] TopLevelCategoryIndices
		{
			get { return mTopLevelCategoryIndices; }
		}

		/// <summary>The indices of the categories that have children.</summary>
		public static int[] ParentCategories
		{
			get { return mParentCategoryIndices; }
		}

		/// <summary>The indices of the categories without children, whose values are entered.</summary>
		public static int[] ChildCostCategoryIndices
		{
			get { return mChildCostCategoryIndices; }
		}

		public static CostCategory GetCostCategory(int index)
		{
			return mCostCategories[index];
		}

		/// <summary>The category of the given name; null when there is none.</summary>
		public static CostCategory GetCostCategory(string name)
		{
			CostCategory category;
			mCostCategoriesByName.TryGetValue(name, out category);

			return category;
		}

		/// <summary>The index of the category of the given name; -1 when there is none.</summary>
		public static int GetCostCategoryIndex(string name)
		{
			CostCategory category = GetCostCategory(name);

			return category == null ? -1 : category.Index;
		}

		public static Determinant GetDeterminantByUID(int uid)
		{
			Determinant determinant;
			mDeterminantsByUID.TryGetValue(uid, out determinant);

			return determinant;
		}

		/// <summary>
		/// Copies the job's own category table into BidMaster, where all jobs share it since the
		/// categories moved there, and reads it again.
		/// </summary>
		public static void MoveCostCategoriesIntoBidMaster(Job job)
		{
			using (SqlConnection connection = DataAccessManager.GetDatabaseConnection(job.Code, true, false))
			using (SqlCommand command = DataAccessManager.CreateSqlCommand(
				"INSERT INTO " + DataAccessManager.BidMasterTablePrefix + TableName + " SELECT * FROM " + TableName, connection))
			{
				command.ExecuteNonQuery();
			}

			LoadManager();
		}

		#endregion

		#region Cost arrays

		public static double[] CreateCostsArray()
		{
			return new double[NumberOfCategories];
		}

		public static T[] CreateArray<T>()
		{
			return new T[NumberOfCategories];
		}

		/// <summary>Creates the array, or sets all its values to 0.</summary>
		public static void InitializeCostsArray(ref double[] costs)
		{
			if (costs == null || costs.Length != NumberOfCategories)
				costs = CreateCostsArray();
			else
				Array.Clear(costs, 0, costs.Length);
		}

		/// <summary>Sets every parent to the sum of its children, from the leaves up.</summary>
		public static void Summarize(double[] costs)
		{
			foreach (CostCategory category in mCostCategories.AsEnumerable().Reverse())
			{
				if (category.HasChildren)
				{
					double sum = 0.0;
					foreach (CostCategory child in category.Children)
						sum += costs[child.Index];

					costs[category.Index] = sum;
				}
			}
		}

		/// <summary>Copies the immediate costs into the summarized array and summarizes it.</summary>
		public static void Summarize(double[] immediateCosts, double[] summarizedCosts)
		{
			Array.Copy(immediateCosts, summarizedCosts, Math.Min(immediateCosts.Length, summarizedCosts.Length));
			Summarize(summarizedCosts);
		}

		/// <summary>
		/// Puts one value into its category and sums it up into the category's parents, leaving
		/// the other branches as they are.
		/// </summary>
		public static void SummarizeOneValue(int index, double value, ref double[] costs)
		{
			if (costs == null)
				costs = CreateCostsArray();

			costs[index] = value;

			for (CostCategory parent = GetCostCategory(index).Parent; parent != null; parent = parent.Parent)
			{
				double sum = 0.0;
				foreach (CostCategory child in parent.Children)
					sum += costs[child.Index];

				costs[parent.Index] = sum;
			}
		}

		/// <summary>Sets the values of all categories below the given one to 0.</summary>
		public static void ClearChildCosts(double[] costs, CostCategory category)
		{
			foreach (CostCategory child in category.Children)
			{
				costs[child.Index] = 0.0;
				ClearChildCosts(costs, child);
			}
		}

		#endregion
	}
}
