using System;

using TalvoNix.JobServices;

namespace TalvoNix.ResourceServices
{
	/// <summary>
	/// Rented equipment: fuel and maintenance labor are costed in the "RE" categories; the rental
	/// branch is charged per period when a non-hourly period is enabled.
	/// </summary>
	[Serializable]
	public class RentedEquipmentResource : Resource, IEquipmentResource
	{
		protected internal RentedEquipmentResource()
		{
		}

		protected internal RentedEquipmentResource(Job job, int resourceType, string code, ResourceFactory factory) : base(job, resourceType, code, factory)
		{
		}

		protected internal RentedEquipmentResource(Job job, object[] columnValues, ResourceFactory factory) : base(job, columnValues, factory)
		{
		}

		public override bool CanHaveProductivityFactor
		{
			get { return true; }
		}

		public override string CostDataFuelFieldName
		{
			get { return "RE Fuel"; }
		}

		public override string CostDataMaintenanceLaborFieldName
		{
			get { return "RE Repair Labor"; }
		}

		public override bool IsPeriodTypeAwareCategory(CostCategory category)
		{
			return EquipmentResource.IsInBranch(category, "RE Rental");
		}
	}
}
