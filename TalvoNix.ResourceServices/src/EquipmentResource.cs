using System;

using TalvoNix.JobServices;

namespace TalvoNix.ResourceServices
{
	/// <summary>
	/// Owned equipment: fuel and maintenance labor are costed in the "OE" categories; the ownership
	/// branch is charged per period when a non-hourly period is enabled.
	/// </summary>
	[Serializable]
	public class EquipmentResource : Resource, IEquipmentResource
	{
		protected internal EquipmentResource()
		{
		}

		protected internal EquipmentResource(Job job, int resourceType, string code, ResourceFactory factory) : base(job, resourceType, code, factory)
		{
		}

		protected internal EquipmentResource(Job job, object[] columnValues, ResourceFactory factory) : base(job, columnValues, factory)
		{
		}

		public override bool CanHaveProductivityFactor
		{
			get { return true; }
		}

		public override string CostDataFuelFieldName
		{
			get { return "OE Fuel"; }
		}

		public override string CostDataMaintenanceLaborFieldName
		{
			get { return "OE Repair Labor"; }
		}

		public override bool IsPeriodTypeAwareCategory(CostCategory category)
		{
			return IsInBranch(category, "OE Ownership");
		}

		/// <summary>Whether the category is the named one or below it.</summary>
		internal static bool IsInBranch(CostCategory category, string branchName)
		{
			for (CostCategory c = category; c != null; c = c.Parent)
			{
				if (string.Equals(c.Name, branchName, StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
			}

			return false;
		}
	}
}
