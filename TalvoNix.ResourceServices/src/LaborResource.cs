using System;

using TalvoNix.JobServices;

namespace TalvoNix.ResourceServices
{
	/// <summary>
	/// A labor resource. Its scales are the straight, overtime and double time rates; with wage
	/// scale factors the base wage of scales 2 and 3 is the base wage of scale 1 times the factor.
	/// </summary>
	[Serializable]
	public class LaborResource : Resource
	{
		protected internal LaborResource()
		{
		}

		protected internal LaborResource(Job job, int resourceType, string code, ResourceFactory factory) : base(job, resourceType, code, factory)
		{
		}

		protected internal LaborResource(Job job, object[] columnValues, ResourceFactory factory) : base(job, columnValues, factory)
		{
		}

		protected override int DefaultNumberOfScales
		{
			get { return 3; }
		}

		/// <summary>The index of the "Labor Base" category, the wage the scale factors apply to.</summary>
		public static int BaseCostIndex
		{
			get { return CostCategoryManager.GetCostCategoryIndex("Labor Base"); }
		}

		protected internal override void HandleUnitCostChanged(int scale, int categoryIndex, double newValue)
		{
			base.HandleUnitCostChanged(scale, categoryIndex, newValue);

			if (scale == 1 && categoryIndex == BaseCostIndex)
			{
				ApplyWageScaleFactors();
			}
		}

		/// <summary>
		/// Sets the base wage of scales 2 and 3 from scale 1 and the wage scale factors, when the
		/// resource uses them.
		/// </summary>
		public void ApplyWageScaleFactors()
		{
			int index = BaseCostIndex;
			if (!IsUsingWageScaleFactors || index < 0)
			{
				return;
			}

			double baseWage = GetUnitCost(1, index).StoredValue;
			double[] factors = { WageScale2Factor, WageScale3Factor };
			for (int scale = 2; scale <= NumberOfScales && scale <= 3; scale++)
			{
				ResourceCost cost = GetResourceCost(scale);
				if (cost != null)
				{
					cost.UnitCost[index] = baseWage * factors[scale - 2];
				}
			}
		}
	}
}
