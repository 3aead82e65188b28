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
	/// An add-on a timesheet detail carries (a per diem, a tool allowance, ...): an amount per cost category, index 0 the total.
	/// </summary>
	[Serializable]
	public class TimesheetAddOn : BusinessObject
	{
		/// <summary>
		/// Default no-arg constructor - used by the factory's Init, which reads the indexer.
		/// </summary>
		protected internal TimesheetAddOn()
		{
			Init();
		}

		protected internal TimesheetAddOn(Job job, string description, TimesheetAddOnFactory factory) : base(job, factory)
		{
			SetColumnValueDirect("Description", description);
		}

		protected internal TimesheetAddOn(Job job, object[] columnValues, TimesheetAddOnFactory factory) : base(job, columnValues, factory)
		{
		}

		/// <summary>The TimesheetAddOn with the same Description in the given job.</summary>
		public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
		{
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

		[DatabaseColumn("_Amount@", SqlDbType.Float, 8, NumberOfIndices = CostCategoryManager.NumberOfCategories, HumanReadableIndex = 1, FieldFormat = FieldFormat.Currency)]
		public DoubleIndexer Amount
		{
			get { return mAmountIndexer; }
		}

		/// <summary>The index of the add-on's whole amount (the total category).</summary>
		public const int Quantity = 0;

		private DoubleIndexer mAmountIndexer;

		protected override void Init()
		{
			mAmountIndexer = new DoubleIndexer(this, "_Amount@", CostCategoryManager.NumberOfCategories, true);
			mAmountIndexer.ValueChanged += new IndexedValueChangedEventHandler(HandleAmountChanged);
		}

		protected override void SetDefaultValues()
		{
			for (int i = 0; i < CostCategoryManager.NumberOfCategories; ++i)
			{
				SetColumnValueDirect("_Amount@" + i, 0.0);
			}
			base.SetDefaultValues();
		}

		/// <summary>The amount of a cost category; index 0 (<see cref="Quantity"/>) is the total.</summary>
		public double GetAmount(int categoryIndex)
		{
			return Amount[categoryIndex];
		}

		/// <summary>Keeps the parent categories (and the total) the sums of their children.</summary>
		private void HandleAmountChanged(object sender, IndexedValueChangedEventArgs e)
		{
			if (CostCategoryManager.NumberOfCostCategories == 0)
			{
				return;
			}

			double[] amounts = CostCategoryManager.CreateCostsArray();
			for (int i = 0; i < CostCategoryManager.NumberOfCostCategories; i++)
			{
				amounts[i] = Amount[i];
			}
			CostCategoryManager.Summarize(amounts);
			for (int i = 0; i < CostCategoryManager.NumberOfCostCategories; i++)
			{
				if (amounts[i] != Amount[i])
				{
					Amount[i, true] = amounts[i];
				}
			}
		}
	}
}
