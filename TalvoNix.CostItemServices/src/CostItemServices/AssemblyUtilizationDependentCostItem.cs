/*
 * Models a dependent cost item whose subject items are resource assemblies and whose cost follows
 * their utilization hours. While it is alive, the item listens to a static event raised when a
 * resource is about to join an assembly, and it flags itself when that resource is already
 * employed here. Assignment checks refuse an assembly that is already employed, or one with a
 * member resource that is employed directly, so no resource's hours are counted twice. Pay item
 * utilization is summed from assembly employments on ordinary detail cost items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TalvoNix.CostItemServices;
using TalvoNix.JobServices;
using TalvoNix.PayItemServices;
using TalvoNix.ResourceServices;

namespace TalvoNix.CostItemServices
{
	public class AssemblyUtilizationDependentCostItem : UtilizationDependentCostItem<ResourceAssembly>
	{
		/// <summary>
		/// Shared by every instance and created on first use; it compares assemblies by their UID
		/// field.
		/// </summary>
		private static FastBusinessObjectFieldComparer<BusinessObject> mResourceAssemblyComparer;

		protected internal AssemblyUtilizationDependentCostItem()
		{
		}

		protected internal AssemblyUtilizationDependentCostItem(Job job, object[] columnValues, CostItemFactory factory)
			: base(job, columnValues, factory)
		{
		}

		protected internal AssemblyUtilizationDependentCostItem(Job job, string wbsCode, CostItemFactory factory)
			: base(job, wbsCode, factory)
		{
		}

		protected override FastBusinessObjectFieldComparer<BusinessObject> ItemComparer
		{
			get
			{
				if (mResourceAssemblyComparer == null)
				{
					mResourceAssemblyComparer = new FastBusinessObjectFieldComparer<BusinessObject>(ResourceAssemblyFactory.GetFactory(), "UID");
				}
				return mResourceAssemblyComparer;
			}
		}

		protected override void Init()
		{
			base.Init();
			// The event is static, so this subscription keeps the item reachable until Dispose or
			// DeleteEx removes it. Removing a handler that is not attached does nothing in .NET,
			// so running both of them is harmless.
			ResourceAssemblyMemberFactory.CanAddResourceToAssembly += HandleCanAddResourceToAssembly;
		}

		private void HandleCanAddResourceToAssembly(object sender, CanAddResourceToAssemblyEventArgs e)
		{
			if (IsDependentOn(e.Assembly) && IsEmployed(e.Resource))
			{
				e.AddOffender(this);
			}
		}

		protected override void Dispose()
		{
			ResourceAssemblyMemberFactory.CanAddResourceToAssembly -= HandleCanAddResourceToAssembly;
			base.Dispose();
		}

		protected override object[] DeleteEx(object caller)
		{
			ResourceAssemblyMemberFactory.CanAddResourceToAssembly -= HandleCanAddResourceToAssembly;
			return base.DeleteEx(caller);
		}

		protected override void CreateFilters()
		{
			DependentCostItemFilterFactory.GetFactory()
				.CreateDependentCostItemFilter(mJob, this, ResourceAssemblyFactory.GetFactory());
		}

		protected override CostItemTypes DependentCostItemType
		{
			get { return CostItemTypes.DependentAssemblyUtilization; }
		}

		public override PredefinedItemIds PredefinedItemId
		{
			get { return PredefinedItemIds.DependentAssemblyUtilization; }
		}

		protected override Func<double, ResourceAssembly, double> GetUtilizationValue()
		{
			// Adds only the hours an assembly gets directly. For example, an assembly with 40
			// utilization hours, 10 of them from dependents, adds 30 to the running total.
			return (total, a) => total + a.UtilizationHours - a.UtilizationHoursFromDependents;
		}

		protected override bool GetIsUtilizedByDependent(ResourceAssembly subjectItem)
		{
			// True when any hours reach the assembly through dependents.
			return !IsZero(subjectItem.UtilizationHoursFromDependents);
		}

		public override bool IsAssignmentAllowed(BusinessObject bo)
		{
			// Determines if the assembly 'bo' is allowed to be added to this dependent item.

			bool isAssignmentAllowed = base.IsAssignmentAllowed(bo);

			if (isAssignmentAllowed)
			{
				if (Employments.OfType<AssemblyEmployment>().Where(e => e.ResourceAssemblyUID == bo.UID).Any())
				{
					isAssignmentAllowed = false; // Assembly already employed
				}
				else if (((ResourceAssembly)bo).Members.OfType<ResourceAssemblyMember>().Where(m => IsEmployed(m)).Any())
				{
					isAssignmentAllowed = false; // A member resource of the assembly is already employed
				}
			}
			return isAssignmentAllowed;
		}

		private bool IsEmployed(ResourceAssemblyMember assemblyMember)
		{
			return Employments.OfType<ResourceEmployment>().Where(
				e => e.ResourceUID == assemblyMember.ResourceUID).Any();
		}

		private bool IsEmployed(Resource resource)
		{
			return Employments.OfType<ResourceEmployment>().Where(e => e.ResourceUID == resource.UID).Any();
		}

		protected override Dictionary<Guid, double> GetUtilizationForPayItems(HashSet<Guid> subjectItemUIDs)
		{
			var payItemToUtilizationHoursMap = new Dictionary<Guid, double>();

			// Keeps only employments of the requested assemblies whose cost item exists, is not
			// itself a utilization dependent item, is not suspended, is a CBS item and has a
			// detail cost source. The null check comes first, so the later tests never touch a
			// missing item.
			var employments =
				EmploymentFactory.GetFactory()
					.GetBusinessObjects(mJob)
					.OfType<AssemblyEmployment>()
					.Where(employment =>
					{
						if (subjectItemUIDs.Contains(employment.ResourceAssemblyUID))
						{
							var costItem = employment.CostItem;
							return costItem != null && !(costItem is UtilizationDependentCostItemBase) &&
									!costItem.IsSuspended && costItem.IsCBSItem && costItem.CostSource.IsDetail;
						}
						return false;
					});
			// Grouping is by the employing cost item's pay item. Two employments on items under
			// the same pay item, say 12 and 8 hours, yield one entry of 20.
			foreach (var group in employments.GroupBy(employment => employment.CostItem.PayItemUID))
			{
				payItemToUtilizationHoursMap[group.Key] = group.Sum(employment => employment.GetUtilizationHours());
			}
			return payItemToUtilizationHoursMap;
		}
	}
}
