using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using TalvoNix.CostItemServices.GUI;
using TalvoNix.JobServices;
using TalvoNix.ResourceServices;
using TalvoNix.UserInterface;


namespace TalvoNix.CostItemServices
{
	/// <summary>
	/// Represents a cost item that has a subject utilization
	/// </summary>
	public abstract class UtilizationDependentCostItemBase : DependentCostItemBase
	{
		/// <summary>
		/// The subject utilization of this cost item.
		/// </summary>
		protected double? mSubjectUtilization;

		/// <summary>
		/// The sorted names of the columns visible for predefined items.
		/// </summary>
		private static string[] mVisibleColumnNames;

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="UtilizationDependentCostItemBase"/> class.
		/// </summary>
		protected internal UtilizationDependentCostItemBase()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="UtilizationDependentCostItemBase"/> class.
		/// </summary>
		/// <param name="job">The job associated with this <see cref="CostItem"/>.</param>
		/// <param name="columnValues">The initial column values for this <see cref="CostItem"/>.</param>
		/// <param name="factory">The factory used to create this <see cref="CostItem"/> instance.</param>
		protected internal UtilizationDependentCostItemBase(Job job, object[] columnValues, CostItemFactory factory)
			: base(job, columnValues, factory)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="UtilizationDependentCostItemBase"/> class.
		/// </summary>
		/// <param name="job">The job associated with this <see cref="CostItem"/>.</param>
		/// <param name="wbsCode">The WBS Code of the child <see cref="CostItem"/>.</param>
		/// <param name="factory">The factory used to create this <see cref="CostItem"/> instance.</param>
		protected internal UtilizationDependentCostItemBase(Job job, string wbsCode, CostItemFactory factory)
			: base(job, wbsCode, factory) { }

		#endregion

		#region Public Methods

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		/// <returns>
		/// A string that represents the current object.
		/// </returns>
		public override string ReadableName
		{
			get { return CostItem.GetPredefinedItemDescription(PredefinedItemId); }
		}

		/// <inheritdoc/>
		public override Type GetRecordDialogType()
		{
			return typeof(UtilizationDependentCostItemDialog);
		}

		/// <summary>
		/// Clones to.
		/// </summary>
		/// <param name="job">The job.</param>
		/// <param name="isMove">if set to <c>true</c> [is move].</param>
		/// <param name="cloneDependants">if set to <c>true</c> [clone dependants].</param>
		/// <param name="parentColumnName">Name of the parent column.</param>
		/// <param name="newParent">The new parent.</param>
		/// <returns></returns>
		public override BusinessObject CloneTo(Job job, bool isMove, out bool cloneDependants, string parentColumnName, BusinessObject newParent)
		{
			// The clone starts with no subject utilization, so it is recalculated for the copy's
			// own quantities on its next cost recalculation instead of carrying over this item's
			// value.
			UtilizationDependentCostItemBase cloned = (UtilizationDependentCostItemBase)base.CloneTo(job, isMove, out cloneDependants, parentColumnName, newParent);
			// Nullable rather than zero: null means "not calculated", and
			// UpdateEmploymentSubjectUtilization leaves employments untouched until a value
			// exists.
			cloned.mSubjectUtilization = null;

			return cloned;
		}

		/// <summary>
		/// Calculates the immediate unadjusted costs.
		/// </summary>
		protected override void CalculateImmediateUnadjustedCosts()
		{
			// Employments receive the current utilization before the base cost calculation, so the
			// base pass sees their updated values.
			UpdateEmploymentSubjectUtilization();

			base.CalculateImmediateUnadjustedCosts();

			// With custom categorization the whole regular cost (slot 0) is moved into the single
			// target category. For example, costs {120, 80, 40} with target index 2 become {0, 0,
			// 120} before summarizing; the other categories' values are dropped.
			if (UseCustomCostCategorization)
			{
				var regularCost = mImmediateUnadjustedCosts[0];

				Array.Clear(mImmediateUnadjustedCosts, 0, mImmediateUnadjustedCosts.Length);

				mImmediateUnadjustedCosts[TargetCostCategoryIndex] = regularCost;
				CostCategoryManager.Summarize(mImmediateUnadjustedCosts);
			}
		}

		/// <summary>
		/// Gets a value indicating whether to include subordinate member resource in the filter.
		/// </summary>
		/// <value>
		/// <c>true</c> if include subordinate member resource in the filter; otherwise, <c>false</c>.
		/// </value>
		public override bool UseFilterByDefault
		{
			get { return false; }
		}

		/// <inheritdoc />
		public override bool CanInsertResource
		{
			get { return true; }
		}

		/// <summary>
		/// Recalculates the cost for this instance.
		/// </summary>
		public override void RecalcCost()
		{
			// The flag is cleared and the cached utilization discarded first, so a stale value is
			// never pushed to employments when the job is not ready and no calculation runs.
			NeedsRecalc = false;

			mSubjectUtilization = null;

			bool upgrading = BusinessObjectManager.Instance.IsJobUpgrading(mJob.Code);
			bool importing = JobFactory.GetFactory().IsImporting;

			// Utilization is only calculated once the job is ready, or while it is being upgraded
			// or imported; otherwise mSubjectUtilization stays null.
			if (mJob.IsJobReady || upgrading || importing)
			{
				this.CalculateSubjectUtilization();
				// The batch groups the employment updates made below for the employment factory
				// only; CalculateSubjectUtilization must run first because the update copies its
				// result.
				using (new BatchHelper(mJob, new BusinessObjectFactory[] { EmploymentFactory.GetFactory() }))
				{   // calc this after CalculateSubjectUtilization
					this.UpdateEmploymentSubjectUtilization();
				}
			}
		}

		#endregion

		/// <summary>
		/// Verifies that the given business objects can be employed by this instance.
		/// </summary>
		/// <returns></returns>
		public override bool VerifyEmployability(bool silent, params BusinessObject[] boList)
		{
			bool result = base.VerifyEmployability(silent, boList);

			// Extra checks run only when the base check passed and there is something to check; a
			// null or empty list returns the base result unchanged.
			if (result && boList != null && boList.Length > 0)
			{
				List<Resource> invalidResources = null;
				List<ResourceAssembly> invalidAssemblies = null;

				// Employments are reduced to their resource or assembly, so a direct object and an
				// employment of it are checked the same way; objects of any other type are
				// skipped.
				for (int i = 0; i < boList.Length; i++)
				{
				    Resource resource = null;
				    ResourceAssembly assembly = null;

					if (boList[i] is Resource)
					{
						resource = boList[i] as Resource;
					}
					else if (boList[i] is ResourceAssembly)
					{
						assembly = boList[i] as ResourceAssembly;
					}
					else if (boList[i] is AssemblyEmployment)
					{
						assembly = ((AssemblyEmployment)boList[i]).ResourceAssembly;
					}
					else if (boList[i] is ResourceEmployment)
					{
						resource = ((ResourceEmployment)boList[i]).Resource;
					}

					if (resource != null && !this.CanEmploy(resource))
					{
						if (invalidResources == null)
						{
							invalidResources = new List<Resource>();
						}

						// Both invalid lists are kept sorted and free of duplicates: BinarySearch
						// returns the bitwise complement of the insertion point when the item is
						// missing, so ~index inserts it in order.
						int index = invalidResources.BinarySearch(resource);
						if (index < 0)
						{
							invalidResources.Insert(~index, resource);
						}
					}

					if (assembly != null && !this.CanEmploy(assembly, null))
					{
						if (invalidAssemblies == null)
						{
							invalidAssemblies = new List<ResourceAssembly>();
						}

						int index = invalidAssemblies.BinarySearch(assembly);
						if (index < 0)
						{
							invalidAssemblies.Insert(~index, assembly);
						}
					}
				}

				if ((invalidResources != null && invalidResources.Any()) || (invalidAssemblies != null && invalidAssemblies.Any()))
				{
					result = false;

					// Employability is refused even when silent or when no user interaction is
					// allowed; only the error messages are suppressed.
					if (!silent && UIHelper.IsUserInteractionAllowed)
					{
						if (invalidResources != null && invalidResources.Any())
						{
							ErrorHandler.Instance.ShowError(string.Format(UIContent.UtilizationDependentCostItemCannotEmployResource, ToString()),
								string.Join("\n", invalidResources.Select(r => r.ToString()).OrderBy(code => code).ToArray()));
						}

						if (invalidAssemblies != null && invalidAssemblies.Any())
						{
							// Each blocked assembly is listed, ordered by code, followed by its
							// indented members that cannot be employed themselves. An assembly
							// blocked only by its own assignment is listed without members.
							ErrorHandler.Instance.ShowError(string.Format(UIContent.UtilizationDependentCostItemCannotEmployAssembly, ToString()),
								string.Join("\n", invalidAssemblies.OrderBy(a => a.Code).Select(a => string.Format("{0}\n{1}", a, string.Join("\n", a.Members.OfType<ResourceAssemblyMember>().Select(m => m.GetResource()).Where(resource => resource != null && !this.CanEmploy(resource)).Select(resource => resource.ToString()).Distinct().OrderBy(s => s).ToArray().Select(code => string.Format("    {0}", code)).ToArray()))).ToArray()));
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Determines whether the specified resource can be employed by this instance.
		/// </summary>
		/// <param name="resource">The resource</param>
		/// <returns>
		/// <c>true</c> if the specified resource can be employed; otherwise, <c>false</c>.
		/// </returns>
		private bool CanEmploy(Resource resource)
		{
			bool result = true;

			if (resource != null)
			{
				// Objects from another job are mapped to the matching instance in this job; if
				// none exists the resource is treated as employable.
				if (resource.JobAttachedTo != mJob)
				{
					resource = (Resource)resource.GetLikeInstance(mJob, null) as Resource;
				}

				if (resource != null)
				{
					var factory = ResourceAssemblyFactory.GetFactory();

					// A resource is refused when it is already assigned, when its maintenance
					// labor assembly cannot be employed (labor members only), or when any assembly
					// containing it is already assigned.
					result = !IsAssigned(resource, !UseFilter);
					if(result && resource.ActualMaintenanceLaborAssemblyUID != Guid.Empty)
					{
					    result = this.CanEmploy(factory.GetResourceAssembly(mJob, resource.ActualMaintenanceLaborAssemblyUID), r => r is LaborResource);
					}

				    if (result)
					{
						var memberFactory = ResourceAssemblyMemberFactory.GetFactory();
						result = !memberFactory.GetBusinessObjects(mJob, "ResourceUID", resource.UID).OfType<ResourceAssemblyMember>()
							.Select(m => m.ResourceAssemblyUID).Distinct().Select(uid => factory.GetResourceAssembly(mJob, uid)).Any(assembly => assembly != null && this.IsAssigned(assembly, !this.UseFilter));
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Determines whether the specified resource assembly can be employed by this instance.
		/// </summary>
		/// <param name="assembly">The resource assembly.</param>
		/// <param name="resourceFilter">The resource filter.</param>
		/// <returns>
		/// <c>true</c> if the specified resource assembly can be employed; otherwise, <c>false</c>.
		/// </returns>
		private bool CanEmploy(ResourceAssembly assembly, Func<Resource, bool> resourceFilter)
		{
			bool result = true;

			if (assembly != null)
			{
				if (assembly.JobAttachedTo != mJob)
				{
					assembly = (ResourceAssembly)assembly.GetLikeInstance(mJob, null) as ResourceAssembly;
				}

				if (assembly != null)
				{
					// An assembly is employable only when it is not assigned and every distinct
					// member resource that passes the filter is employable; a null filter checks
					// all members.
					result = !IsAssigned(assembly, !UseFilter);

					if (result)
					{
						result = assembly.Members.OfType<ResourceAssemblyMember>()
							.Select(member => member.GetResource()).Distinct().Where(resource => resourceFilter == null || resourceFilter(resource)).All(resource => this.CanEmploy(resource));
					}
				}
			}

			return result;
		}

		private void UpdateEmploymentSubjectUtilization()
		{
			foreach (Employment employment in this.GetImmediateVisibleEmployments(true))
			{
				this.UpdateEmploymentSubjectUtilization(employment);
			}
		}

		/// <summary>
		/// Updates the <see cref="Employment.SubjectUtilization"/> of the given <see cref="Employment"/> instance.
		/// </summary>
		/// <param name="employment">The employment.</param>
		internal void UpdateEmploymentSubjectUtilization(Employment employment)
		{
			// Nothing is written until a utilization has been calculated. The value is set only
			// when it differs beyond IsZero's tolerance, avoiding needless change notifications.
			if (this.mSubjectUtilization.HasValue)
			{
				if (employment.SubjectUtilization == null || !BusinessObject.IsZero(employment.SubjectUtilization.Value - this.mSubjectUtilization.Value))
				{
					employment.SubjectUtilization = (Quantity)employment.CreateViewDependentValue("SubjectUtilization", this.mSubjectUtilization.Value, ViewDependentValueType.Stored);
				}
			}
		}

		/// <summary>
		/// Calculates the subject utilization from the quantity column of the <see cref="CostItem"/>.
		/// </summary>
		protected internal abstract void CalculateSubjectUtilization();

		/// <summary>
		/// Gets the cost item comparer.
		/// </summary>
		/// <value>The cost item comparer.</value>
		protected abstract FastBusinessObjectFieldComparer<BusinessObject> ItemComparer { get; }

		/// <summary>
		/// Determines whether the specified column is visible.
		/// </summary>
		/// <param name="columnName">Name of the column.</param>
		/// <returns>
		///   <c>true</c> if [is column visible for predefined] [the specified column name]; otherwise, <c>false</c>.
		/// </returns>
		public override bool IsColumnVisibleForPredefined(string columnName)
		{
			// The lookup array is built and sorted lazily once and shared by all instances;
			// Array.BinarySearch requires it sorted, and columns not in it fall back to the base
			// rule.
			if (mVisibleColumnNames == null)
			{
				var visibleColumnNames = new[]
				                         {
					                         "Hours",
					                         "HoursQuantity",
					                         "HoursSummary",

					                         "Days",
					                         "DaysQuantity",
					                         "DaysSummary",

					                         "Shifts",
					                         "ShiftsQuantity",
					                         "ShiftsSummary",

					                         "ManHours",
					                         "ManHoursQuantity",
					                         "ManHoursSummary",
					                         "ManHoursMaintenance",
					                         "ManHoursSummaryWithMaintenance",

					                         "EquipHours",
					                         "EquipHoursQuantity",
					                         "EquipHoursSummary",

					                         "ManCountQuantity",
					                         "EquipCountQuantity",

					                         "AllowAsBuiltChoice"
				                         };

				Array.Sort(visibleColumnNames);
				mVisibleColumnNames = visibleColumnNames;
			}

			return Array.BinarySearch(mVisibleColumnNames, columnName) > -1 || base.IsColumnVisibleForPredefined(columnName);
		}
	}
}
