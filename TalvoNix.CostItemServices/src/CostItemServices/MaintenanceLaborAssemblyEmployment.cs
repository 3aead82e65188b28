/*
 * Models an assembly employment for maintenance labor. It employs only the labor members of the
 * assembly and puts each one on the job's fixed cost driver. CreateChildren inserts one child
 * employment per labor member into the cost item. OnOwnerEmploymentActualHoursChanged spreads the
 * owner employment's actual hours across those children, and UpdateMaintenanceLaborSetup pushes
 * shift defaults down to them. Deleting this employment also clears the owner's maintenance labor
 * costs.
 */
using TalvoNix.JobServices;
using TalvoNix.ResourceServices;
using System.Collections.Generic;
using System.Linq;

namespace TalvoNix.CostItemServices
{
	public class MaintenanceLaborAssemblyEmployment : AssemblyEmployment
	{
		#region Constructors
		protected internal MaintenanceLaborAssemblyEmployment() : base() {}

		protected internal MaintenanceLaborAssemblyEmployment(Job job, object[] columnValues, EmploymentFactory factory)
			: base(job, columnValues, factory) 
		{}

		/// <summary>
		/// Stores the owner employment's UID directly when one is given. DeleteEx and
		/// OnOwnerEmploymentActualHoursChanged find the owner through it.
		/// </summary>
		protected internal MaintenanceLaborAssemblyEmployment(Job job, Employment ownerEmployment,
			ResourceAssembly assembly, double quantity, CostItem costItem, EmploymentFactory factory)
			: base(job, assembly, quantity, costItem, factory)
		{
			if (ownerEmployment != null)
				SetColumnValueDirect("OwnerEmploymentUID", ownerEmployment.UID);
		}
		#endregion

		#region Methods

		public override Employment.EmploymentTypes GetEmploymentType()
		{
			return Employment.EmploymentTypes.MaintenanceLaborAssemblyEmployment;
		}

		/// <summary>
		/// Narrows the base rule so that members whose resource is not labor are never employed.
		/// </summary>
		protected override bool IsEmployable(ResourceAssemblyMember assemblyMember)
		{
			return base.IsEmployable(assemblyMember) && assemblyMember.GetResource() is LaborResource;
		}

		protected override bool CanCreateChildrenOnUndo
		{
			get { return true; }
		}

		protected override CostDriver GetCostDriverForMemberEmployment(ResourceAssemblyMember member)
		{
			return CostDriverFactory.GetFactory().GetFixedCostDriver(mJob);
		}

		protected override bool ShowWarningWhenDelta
		{
			get { return false; }
		}

		/// <summary>
		/// Children are built only when both an assembly and a cost item exist. Because
		/// CanCreateChildrenOnUndo is true, this also happens during undo. Each child's actual
		/// hours are its member share times this quantity, passed through GetGoodValue with 0 as
		/// the second argument. Example: member quantity 2, assembly quantity 4 and quantity 10
		/// give 0.5 × 10 = 5 hours. The three steps after the block always run.
		/// </summary>
		protected override void CreateChildren()
		{
			if ((ResourceAssembly != null) && (CostItem != null))
			{
				if (CanCreateChildrenOnUndo || !BusinessObjectFactory.CurrentBusinessRequest.IsUndoRequest)
				{
					double quantity = Quantity.Value;
					CostDriver fixedCostDriver = CostDriverFactory.GetFactory().GetFixedCostDriver(mJob);
					foreach (ResourceAssemblyMember member in ResourceAssembly.Members)
					{
						if (IsEmployable(member))
						{
							Resource resource = member.GetResource();
							Employment childEmployment = CostItem.InsertResource(resource, this);
							if (childEmployment != null)
							{
								childEmployment.CostDriver = fixedCostDriver;
								childEmployment.ActualWorkHours = GetGoodValue(member.Quantity.Value / ResourceAssembly.Quantity.Value, 0) * quantity;
								childEmployment.Quantity = (Quantity)childEmployment.CreateViewDependentValue("Quantity", member.Quantity.Value, ViewDependentValueType.Stored);
								childEmployment.SetColumnValueDirect("ResourceAssemblyUID", ((TalvoNix.JobServices.BusinessObject)ResourceAssembly).UID);
							}
						}
					}

					OnSubjectUtilizationChanged(true);
				}
			}


			IgnoreUpdateDefaultSetup = false;
			SetResourceUID(ResourceUID, true);
			SetCostsDirty(CostItem);
		}

		/// <summary>
		/// Puts the owner employment, or null, in front of the base results so that PostDelete
		/// receives it as args[0].
		/// </summary>
		protected override object[] DeleteEx(object caller)
		{
			return Enumerable.ToArray(
				Enumerable.Concat(
					new List<object>() { mFactory.GetBusinessObject(mJob, OwnerEmploymentUID) as ResourceEmployment },
					base.DeleteEx(caller)));
		}

		/// <summary>
		/// Resets the owner's maintenance labor costs unless the owner is deleted or being deleted.
		/// It then drops the first entry so the base sees only its own results.
		/// </summary>
		protected override void PostDelete(object caller, object[] args)
		{
			ResourceEmployment emp = args[0] as ResourceEmployment;
			if (emp != null && !emp.IsDeleted && !emp.IsDeleting)
			{
				emp.MaintenanceLaborTotalCost = 0d;
				emp.MaintenanceLaborUnitCost = emp.ZeroUnitQuantityObject;
			}
			args = args.ToList().GetRange(1, args.Length-1).ToArray();
			base.PostDelete(caller, args);
		}

		/// <summary>
		/// Splits the owner's hours over member employments in proportion to their quantity.
		/// Example: 40 owner hours, a factor of 1.5 and member quantities 2 and 4 give totalTime =
		/// 40 × 1.5 / 6 = 10, so the members get 20 and 40 hours. A zero total quantity gives every
		/// member 0.
		/// </summary>
		protected internal override void OnOwnerEmploymentActualHoursChanged()
		{
			ResourceEmployment ownerEmp = mFactory.GetBusinessObject(mJob, OwnerEmploymentUID) as ResourceEmployment;
			if (ownerEmp != null)
			{
				List<MaintenanceLaborResourceEmployment> memberEmps = MemberEmployments
					.OfType<MaintenanceLaborResourceEmployment>()
					.ToList();

				double totalMemberHours = memberEmps.Select(re => re.Quantity.Value).Sum();

				double totalTime = totalMemberHours == 0d ? 0d :
					ownerEmp.ActualWorkHours * ownerEmp.Resource.MaintenanceManHourFactor / totalMemberHours;

				foreach (MaintenanceLaborResourceEmployment memberEmp in memberEmps)
				{
					memberEmp.ActualWorkHours = totalTime * memberEmp.Quantity.Value;
				}
			}
		}

		/// <summary>
		/// IgnoreUpdateDefaultSetup is held true while the members update, and the finally block
		/// restores its prior value even if a step throws.
		/// </summary>
		public override void UpdateMaintenanceLaborSetup()
		{
			using (new BatchHelper(mJob, mFactory))
			{
				bool origIgnoreUpdateDefaultSetup = IgnoreUpdateDefaultSetup;
				try
				{
					IgnoreUpdateDefaultSetup = true;

					foreach (MaintenanceLaborResourceEmployment memberEmployment in MemberEmployments.OfType<MaintenanceLaborResourceEmployment>())
					{
						memberEmployment.UpdateMaintenanceLaborSetup();
					}

					SetCostsDirty();
				}
				finally
				{
					IgnoreUpdateDefaultSetup = origIgnoreUpdateDefaultSetup;
				}
			}
		}

		/// <summary>
		/// Reports the cost item's maintenance man hours rather than any sum taken over the
		/// members.
		/// </summary>
		public override double GetUtilizationHours()
		{
			return CostItem.ManHoursMaintenance;
		}
		#endregion
	}
}
