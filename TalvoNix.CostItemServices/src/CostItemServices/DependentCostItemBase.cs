using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.NetworkServices.Common;
using TalvoNix.UserInterface;

namespace TalvoNix.CostItemServices
{
	#region Dependent Cost Item Base

	/// <summary>
	/// The base of all dependent cost items.
	/// </summary>
	public abstract class DependentCostItemBase : CostItem, IDependentCostItem
	{
		#region Protected Constructor/Destructor

		/// <summary>
		/// Creates a new cost item.
		/// </summary>
		protected internal DependentCostItemBase() {}

		/// <summary>
		/// Constructor used for creating a new cost item from data.
		/// </summary>
		protected internal DependentCostItemBase(Job job, object[] columnValues, CostItemFactory factory) : base(job, columnValues, factory) {}
		
		/// <summary>
		/// Constructor used for creating a new cost item from data.
		/// </summary>
		protected internal DependentCostItemBase(Job job, string wbsCode, CostItemFactory factory) : base(job, wbsCode, factory) {}

		#endregion
		#region Delete

		/// <summary>
		/// Deletes subordinate business objects
		/// </summary>
		protected override object[] DeleteEx(object caller)
		{
			// Assignments and filters are snapshotted with ToList before deleting, because each
			// Delete changes the collection returned by the factory query.
			using (BatchHelper batch = new BatchHelper(mJob, DependentAssignmentFactory.GetFactory()))
			{
				foreach (DependentAssignment assignment in GetDependentAssignments().ToList())
				{
					assignment.Delete(this);
				}
			}
			// Filters are deleted in their own batch after the assignments. The base delete runs
			// last, so the children never outlive their parent row.
			using (BatchHelper batch = new BatchHelper(mJob, DependentCostItemFilterFactory.GetFactory()))
			{
				foreach (DependentCostItemFilter filter in GetFilters().ToList())
				{
					filter.Delete(this);
				}
			}

			// Passing this as the caller to each child Delete lets the children tell that the
			// delete was started by their owning item.
			return base.DeleteEx(caller);
		}

		#endregion
		#region Clone

		/// <summary>
		/// Clones the current <see cref="CostItem"/> into a given <see cref="Job"/>.
		/// Sets the current's parent into the new instance's parent object if it is a child for the given job.
		/// </summary>
		/// <param name="job">The job to clone the current instance into.</param>
		/// <param name="isMove"><c>true</c> if the cloning is part of moving an item.</param>
		/// <param name="cloneDependants">Determines whether the clone derived objects.</param>
		/// <param name="parentColumnName">The column of the parent if any the clone should be 
		/// assigned to or null.</param>
		/// <param name="newParent">The preset parent or null.</param>
		/// <returns></returns>
		public override BusinessObject CloneTo(Job job, bool isMove, out bool cloneDependants, string parentColumnName, BusinessObject newParent)
		{
			// The base clone is cast to this type, so CloneTo relies on the base returning an
			// instance of the same dependent type.
			DependentCostItemBase clone = (DependentCostItemBase) base.CloneTo(job, isMove, out cloneDependants, parentColumnName, newParent);
			
			// AutoInclude is reconsidered only when copying from a regular job into a library job.
			// The library should not end up with both a custom and a predefined dependent item
			// flagged AutoInclude, so the clone loses the flag when an item of the other kind
			// already has it.
			if (clone.IsAutoInclude && job.IsLibraryJob && !mJob.IsLibraryJob)
			{
				if (((CostItemFactory)mFactory).IsCustomDependentCostItem(clone))
				{
					// custom dependent
					if (((CostItemFactory)mFactory).GetPredefinedDependentCostItems(job).Any(ci => ci != this && ci.IsAutoInclude))
					{
						clone.IsAutoInclude = false;
					}
				}
				else if (((CostItemFactory)mFactory).IsPredefinedDependentCostItem(clone))
				{
					// predefined dependent
					if (((CostItemFactory)mFactory).GetCustomDependentCostItems(job).Any(ci => ci != this && ci.IsAutoInclude))
					{
						clone.IsAutoInclude = false;
					}
				}
			}

			if (cloneDependants)
			{
				// set IsCloned property of the CostItemFactory
				((CostItemFactory)mFactory).SetCostItemCloned(clone);

				// Filters are cloned inside one batch on the filter factory. Each filter is
				// re-parented through the "DependentCostItemUID" column to the new clone.
				using (new BatchHelper(job, DependentCostItemFilterFactory.GetFactory()))
				{
					// clone child dependent cost item filters
					bool cloneDependants_dummy;
					foreach (DependentCostItemFilter filter in GetFilters())
					{
						filter.CloneTo(job, isMove, out cloneDependants_dummy, "DependentCostItemUID", clone);
					}
				}

				// Assignments are reproduced only when the factory does not suppress reproduction
				// for the target job. The message is shown only when reproduction reports true,
				// the target is a different job and user interaction is allowed. The && order
				// means the reproduction call is skipped entirely when it is suppressed.
				if ((!((CostItemFactory)mFactory).IsDependentAssignmentReproductionSuppressed(job) && DependentAssignmentFactory.GetFactory().ReproduceDependentAssignments(this, clone)) && job != mJob && UIHelper.IsUserInteractionAllowed)
				{
					ErrorHandler.Instance.ShowError(UIContent.Attention, CostItemFactory.GetCopyDependentCustomMessage(job));
				}
			}
			return clone;
		}

		/// <summary>
		/// Determines if a relation column may be cloned
		/// </summary>
		/// <param name="job"></param>
		/// <param name="existingParent"></param>
		/// <param name="columnName"></param>
		/// <returns></returns>
		protected override bool IsAllowedToCloneRelation(Job job, BusinessObject existingParent, string columnName)
		{
			// The budget item relation is never carried over to a clone. Every other relation
			// column defers to the base rule.
			if (columnName == "BudgetItemUID")
			{
				return false;
			}
			return base.IsAllowedToCloneRelation(job, existingParent, columnName);
		}

		#endregion
		#region Create Children

		/// <summary>
		/// Hook allowing derived classes to create children.
		/// </summary>
		protected override void CreateChildren()
		{
			base.CreateChildren();

			// Load the filters for this item.
			CreateFilters();

			// false clears existing subjects rather than keeping them.
			LoadSubjectItems(false);
		}

		#endregion
		#region Misc Properties and Methods

		/// <summary>
		/// Gets the extended type identifier string.
		/// </summary>
		public override string ExtendedTypeIdentifier
		{
			get {return UID.ToString();}
		}

		/// <summary>
		/// Converts the given long UID to a COSTPLUS2008_ID
		/// </summary>
		/// <param name="id">The new UID to convert.</param>
		/// <returns>The COSTPLUS2008_ID that matches the given UID.</returns>
		public string DependentId(long id)
		{
			// The id is appended with a literal "D" suffix, for example 42 becomes "42D". The Guid
			// overload uses the Guid's default string form followed by "D".
			return id + "D";
		}

		/// <summary>
		/// Converts the given Guid UID to a COSTPLUS2008_ID
		/// </summary>
		/// <param name="id">The new UID to convert.</param>
		/// <returns>The COSTPLUS2008_ID that matches the given UID.</returns>
		public string DependentId(Guid id)
		{
			return id + "D";
		}

		#endregion
		#region NeedsRecalc Flag

		/// <summary>
		/// Determines if this item needs recalc after work is finished.
		/// </summary>
		public bool NeedsRecalc
		{
			get;
			protected set;
		}

		#endregion
		#region General Data Access

		protected override void SetDefaultValues()
		{
			base.SetDefaultValues();
			// Every predefined item except Markup is flagged as a PBS item.
			IsPBSItem = PredefinedItemId != PredefinedItemIds.Markup;
			CostItemType = (int)DependentCostItemType;
			// Description and UseFilter are written with SetColumnValueDirect, so the UseFilter
			// property setter, with its column-name update and subject reload, is not triggered
			// while defaults are being set.
			SetColumnValueDirect("Description", GetPredefinedItemDescription(PredefinedItemId));
			SetColumnValueDirect("UseFilter", UseFilterByDefault);
		}

		/// <summary>
		/// Return the DependentCostItemType of this derived class.
		/// </summary>
		protected abstract CostItemTypes DependentCostItemType
		{
			get;
		}

		/// <summary>
		/// Determines if the given column may be edited.
		/// </summary>
		/// <param name="columnName"></param>
		/// <param name="inputSource"></param>
		/// <returns></returns>
		public override bool IsColumnReadOnly(string columnName, InputSource inputSource)
		{
			// Columns locked for predefined items win first. After that, CostSegmentUID is also
			// locked on predefined dependent items, and every other column falls back to the base
			// rule.
			if (!IsColumnReadOnlyForPredefined(columnName, inputSource))
			{
				if (columnName == "CostSegmentUID" && ((CostItemFactory)mFactory).IsPredefinedDependentCostItem(this))
				{
					return true;
				}

				return base.IsColumnReadOnly(columnName, inputSource);
			}
			else
			{
				return true;
			}
		}
		#endregion
		#region Validation

		/// <summary>
		/// Validates that the column change is a valid change.
		/// </summary>
		/// <param name="columnName"></param>
		/// <param name="inputSource"></param>
		/// <param name="proposedValue"></param>
		/// <param name="validationResult"></param>
		/// <returns></returns>
		public override bool PreProcessDataColumnEvent(string columnName, InputSource inputSource, ref object proposedValue, ref ValidationResult validationResult)
		{
			// A column that any dependent item's filter refers to cannot be changed. The error
			// lists each such dependent on its own line, between the header and footer texts, and
			// the base validation is then skipped.
			IEnumerable<DependentCostItemBase> dependents = ((CostItemFactory) mFactory).GetDependentCostItemsByFilterColumnName(mJob, mFactory, columnName);
			if (dependents.Any())
			{
				System.Text.StringBuilder dependentNames = new System.Text.StringBuilder(UIContent.CostItemDependentColumnInUseHeader);
				foreach (DependentCostItemBase dependent in dependents)
				{
					dependentNames.Append(dependent).Append("\n");
				}
				dependentNames.Append(UIContent.CostItemDependentColumnInUseFooter);
				validationResult.AddError(columnName, ToString(), GetHumanReadableName(columnName), dependentNames.ToString());
				return false;
			}
			return base.PreProcessDataColumnEvent(columnName, inputSource, ref proposedValue, ref validationResult);
		}

		#endregion

		#region BusinessObject Children

		/// <summary>
		/// Gets the DependentAssignment business objects
		/// </summary>
		protected IEnumerable<DependentAssignment> GetDependentAssignments()
		{
			return DependentAssignmentFactory.GetFactory().GetDependentAssignments(mJob, this);
		}

		/// <summary>
		/// Gets the DependentCostItemFilter business objects
		/// </summary>
		protected IEnumerable<DependentCostItemFilter> GetFilters()
		{
			return DependentCostItemFilterFactory.GetFactory().GetDependentCostItemFilters(mJob, this);
		}

		#endregion
		#region Subject Items

		/// <summary>
		/// Gets the items supplying cost data to this item.
		/// </summary>
		public abstract IEnumerable<BusinessObject> SubjectItems
		{
			get;
		}

		/// <summary>
		/// Determines whether the given item supplies cost data to this item.
		/// </summary>
		/// <param name="subjectItem">The item to check.</param>
		/// <returns><c>true</c> if the item is a subject item of this item.</returns>
		public abstract bool HasSubjectItem(BusinessObject subjectItem);

		/// <summary>
		/// Removes the given item from the subject items of this item.
		/// </summary>
		/// <param name="subjectItem">The item to remove.</param>
		public abstract void RemoveSubjectItem(BusinessObject subjectItem);

		/// <summary>
		/// Gets the costs of this item by pay item UID.
		/// </summary>
		/// <param name="isBilling">if set to <c>true</c> returns billing costs.</param>
		/// <returns>The costs keyed by pay item UID.</returns>
		public abstract Dictionary<Guid, double[]> GetCostsForPayItems(bool isBilling);

		#endregion
		#region Calculations

		/// <summary>
		/// Flags the object for recalcing or recalcs if a work batch or a batch operation does not block it
		/// </summary>
		protected internal void RequestRecalcCost()
		{
			// Inside a running batch only the flag is set, so a later pass can recalc once the
			// batch ends. Outside a batch the recalc happens immediately.
			if (mFactory.IsBatchOperationInProgress(mJob) || mFactory.IsBatchOperationExInProgress(mJob))
			{
				NeedsRecalc = true;
			}
			else
			{
				RecalcCost();
			}
		}

		#region Recalc and notify methods

		/// <summary>
		/// Hook for calculating this items cost.
		/// </summary>
		public virtual void RecalcCost()
		{
		}

		/// <summary>
		/// Central cost change notification hook
		/// </summary>
		/// <param name="costItem"></param>
		public virtual void HandleCostChanged(CostItem costItem)
		{
		}

		#endregion

		#endregion
		#region Reset DependentCostItemFilter to predefined Filter

		/// <summary>
		/// Resets the dependence filters of this instance to its predefined filter and UseFilter to its default.
		/// Removes static dependent assignments.
		/// </summary>
		public IRequest ResetToPredefinedFilter()
		{
			return (IRequest)BusinessObjectRequestManager.RequestWork(new Job[] {mJob}, this, "ResetToPredefinedFilterWork", "Reset Dependent Cost Item Filter to Default");
		}

		private IRequest ResetToPredefinedFilterWork()
		{
			// The undo request is captured before anything is changed, so that it records the
			// prior UseFilter value, the first filter and the static subject items.
			IRequest undo = GetDependencyUndoRequest();

			using (new BatchHelper(mJob, mFactory, DependentAssignmentFactory.GetFactory(), DependentCostItemFilterFactory.GetFactory()))
			{
				// Remove static dependent assigments
				foreach (DependentAssignment dependentAssignment in GetDependentAssignments().Where(da => da.IsStatic).ToList())
				{
					dependentAssignment.Delete();
				}

				// Set the dependence filter for each DependentCostItemFilter object associated with the item
				foreach (DependentCostItemFilter filter in DependentCostItemFilterFactory.GetFactory().GetDependentCostItemFilters(mJob, this))
				{
					// Each filter gets its own FilterComposite wrapping a fresh predefined filter.
					// false defers the reload, so column names and subjects are refreshed once
					// after the loop.
					SetDependenceFilter(filter, new FilterComposite(GetPredefinedFilter()), false);
				}

				// UseFilter is set directly, bypassing the property setter, because the same
				// refresh follows explicitly inside the batch.
				SetColumnValueDirect("UseFilter", UseFilterByDefault);
				((CostItemFactory)mFactory).UpdateDependenceFilterColumnNames(mJob);
				LoadSubjectItems(false);
			}
			return undo;
		}

		private IRequest GetDependencyUndoRequest()
		{
			bool useFilter = UseFilter;
			// Only the first filter is captured for undo. Items with several filters have just
			// that one restored.
			DependentCostItemFilter filter = GetFilters().FirstOrDefault();
			// When no filter exists, the Type is recorded in place of the filter and table name
			// values, so the undo request still carries every argument of RestoreDependenceFilter.
			object filterValue = filter != null ? (object)filter.DependenceFilter : (object)typeof(FilterComposite);
			object tableNameValue = filter != null ? (object)filter.TableName : (object)typeof(string);
			ArrayList staticSubjectItems = new ArrayList();
			// Static subjects are captured only when the item is not filtering, since only then do
			// they define the subjects.
			if (!useFilter)
			{
				staticSubjectItems.AddRange(GetDependentAssignments().Select(x => x.SubjectItem).ToArray());
			}

			IRequest undo = BusinessObjectRequestManager.CreateWorkRequest(new Job[] { mJob }, new Job[] { mJob }, this, "RestoreDependenceFilter", false, false, false, false, "Undo Default Dependencies", useFilter, tableNameValue, filterValue, staticSubjectItems);
			((BusinessObjectWorkRequest)undo.Data).UndoOfRequestUID = BusinessObjectRequestProcessor.CurrentRequest.UID;
			return undo;
		}

		private void RestoreDependenceFilter(bool useFilter, string filterTableName, FilterComposite filter, ArrayList subjectItems)
		{
			// Setting the property here already updates column names and reloads subjects when the
			// value changes.
			UseFilter = useFilter;
			// A filter is restored only when filtering, with a table name and a filter both
			// present. Otherwise, when not filtering, the saved items are reassigned as static.
			if (useFilter && filterTableName != null && filter != null)
			{
				SetDependenceFilter(BusinessObjectManager.Instance.GetFactory(filterTableName), filter, true);
			}
			else if (!useFilter)
			{
				SetIsAssigned(subjectItems, true, true);
				LoadSubjectItems(false);
			}
		}
		#endregion
		#region Filter

		/// <summary>
		/// Creates all persistent filters for this <see cref="DependentCostItemBase"/>.
		/// </summary>
		protected abstract void CreateFilters();

		/// <summary>
		/// Gets the predefined filter for the this <see cref="DependentCostItemBase"/>.
		/// </summary>
		/// <returns>The predefined filter for the current predefined id.</returns>
		public Filter GetPredefinedFilter()
		{
			// Default variant: uses the cost segment, not the 2008.1 form, adds new dependents to
			// the indirect markup, and uses the new leaf column.
			return GetPredefinedFilter(PredefinedID, true, false, true, true);
		}

		/// <summary>
		/// Gets the predefined filter for the given predefined Id.
		/// </summary>
		/// <param name="predefinedID"></param>
		/// <param name="useCostSegment"></param>
		/// <param name="broken2008_1">if <c>true</c> creates the filter for the 2008.1 release.</param>
		/// <param name="addNewDependentsToIndirectMarkup">template upgrade > 1.0 behaviour, otherwise 1.0 style.</param>
		/// <param name="newIsLeafColumn">whether to use the new or old isleaf column.</param>
		/// <returns>The predefined filter for the given predefined id.</returns>
		public static Filter GetPredefinedFilter(int predefinedID, bool useCostSegment, bool broken2008_1, bool addNewDependentsToIndirectMarkup, bool newIsLeafColumn)
		{
			// An id with no case returns an empty Filter with no conditions.
			Filter filter = new Filter();
			// The leaf column name is chosen once, so every case tests the same leaf flag.
			string isLeafColumnName = newIsLeafColumn ? "IsDependentSubjectItemLeaf" : "IsLeaf";
			switch (predefinedID)
			{
				#region Subcontractor Costs
				case (int) PredefinedItemIds.Subcontractor:
					// Subcontractor Costs
					if (useCostSegment)
					{
						// IsLiteral is set on the segment condition only. It marks the direct cost
						// uid as a literal value in the condition.
						filter.AddCondition("CostSegmentUID", Condition.OperatorType.EQUAL, CostSegmentFactory.DirectCostUid).IsLiteral = true;
						filter.AddCondition("WbsCode", Condition.OperatorType.NOT_EQUAL, "0");
						filter.AddCondition("CostItemType", Condition.OperatorType.EQUAL, (int)CostItemTypes.CostItem);
						filter.AddCondition(isLeafColumnName, Condition.OperatorType.EQUAL, true);
					}
					else
					{
						filter.AddCondition("PayItemUID", Condition.OperatorType.BLANK, null);
						filter.AddCondition("CostItemType", Condition.OperatorType.EQUAL, (int) CostItemTypes.CostItem);
						filter.AddCondition(isLeafColumnName, Condition.OperatorType.EQUAL, true);
					}
					break;
					#endregion
					#region Subcontractor Markup
				case (int) PredefinedItemIds.SubMarkup:
					// Subcontractor Markup
					if (useCostSegment)
					{
						// Built as (direct-cost leaf rows OR PredefinedID = Subcontractor) AND
						// leaf. The Or condition is joined to the nested segment filter.
						Filter idFilter = new Filter();
						Filter segmentFilter = new Filter();
						segmentFilter.AddCondition("CostSegmentUID", Condition.OperatorType.EQUAL, CostSegmentFactory.DirectCostUid).IsLiteral = true;
						segmentFilter.AddCondition("WbsCode", Condition.OperatorType.NOT_EQUAL, "0");
						segmentFilter.AddCondition("CostItemType", Condition.OperatorType.EQUAL, (int)CostItemTypes.CostItem);
						idFilter.AddFilter(segmentFilter);
						idFilter.AddCondition("PredefinedID", Condition.OperatorType.EQUAL, Condition.BooleanType.OR, (int) PredefinedItemIds.Subcontractor);
						filter.AddFilter(idFilter);
						filter.AddCondition(isLeafColumnName, Condition.OperatorType.EQUAL, true);
					}
					else
					{
						Filter idFilter = new Filter();
						Filter segmentFilter = new Filter();
						segmentFilter.AddCondition("PayItemUID", Condition.OperatorType.BLANK, null);
						segmentFilter.AddCondition("WbsCode", Condition.OperatorType.NOT_EQUAL, "0");
						segmentFilter.AddCondition("CostItemType", Condition.OperatorType.EQUAL, (int)CostItemTypes.CostItem);
						idFilter.AddFilter(segmentFilter);
						idFilter.AddCondition("PredefinedID", Condition.OperatorType.EQUAL, Condition.BooleanType.OR, (int) PredefinedItemIds.Subcontractor);
						filter.AddFilter(idFilter);
						filter.AddCondition(isLeafColumnName, Condition.OperatorType.EQUAL, true);
					}
					break;
					#endregion
					#region Labor Costs
				case (int) PredefinedItemIds.Labor:
					// Labor Costs
					if (useCostSegment)
					{
						// The 2008.1 form omits the PredefinedID exclusions, so labor then also
						// draws from the college labor, non-labor markup and indirect markup
						// items.
						if (broken2008_1)
						{
							filter.AddCondition("CostSegmentUID", Condition.OperatorType.EQUAL, CostSegmentFactory.DirectCostUid).IsLiteral = true;
							filter.AddCondition("WbsCode", Condition.OperatorType.NOT_EQUAL, "0");
							filter.AddCondition("CostItemType", Condition.OperatorType.EQUAL, (int)CostItemTypes.CostItem);
							filter.AddCondition(isLeafColumnName, Condition.OperatorType.EQUAL, true);
						}
						else
						{
							filter.AddCondition("CostSegmentUID", Condition.OperatorType.EQUAL, CostSegmentFactory.DirectCostUid).IsLiteral = true;
							filter.AddCondition("WbsCode", Condition.OperatorType.NOT_EQUAL, "0");
							filter.AddCondition("CostItemType", Condition.OperatorType.EQUAL, (int)CostItemTypes.CostItem);
							filter.AddCondition(isLeafColumnName, Condition.OperatorType.EQUAL, true);
							filter.AddCondition("PredefinedID", Condition.OperatorType.NOT_EQUAL, (int) PredefinedItemIds.CollegeLabor);
							filter.AddCondition("PredefinedID", Condition.OperatorType.NOT_EQUAL, (int) PredefinedItemIds.NonLaborMarkup);
							filter.AddCondition("PredefinedID", Condition.OperatorType.NOT_EQUAL, (int) PredefinedItemIds.IndirectMarkup);
						}
					}
					else
					{
						filter.AddCondition("PayItemUID", Condition.OperatorType.BLANK, null);
						filter.AddCondition("CostItemType", Condition.OperatorType.EQUAL, (int)CostItemTypes.CostItem);
						filter.AddCondition(isLeafColumnName, Condition.OperatorType.EQUAL, true);
						filter.AddCondition("PredefinedID", Condition.OperatorType.NOT_EQUAL, (int) PredefinedItemIds.CollegeLabor);
						filter.AddCondition("PredefinedID", Condition.OperatorType.NOT_EQUAL, (int) PredefinedItemIds.NonLaborMarkup);
						filter.AddCondition("PredefinedID", Condition.OperatorType.NOT_EQUAL, (int) PredefinedItemIds.IndirectMarkup);
					}
					break;
					#endregion
					#region Overhead Costs
				case (int) PredefinedItemIds.Overhead:
					// Overhead Costs
					if (useCostSegment)
					{
						// The 2008.1 form omits the PredefinedID exclusions that keep the other
						// predefined dependents out of overhead.
						if (broken2008_1)
						{
							filter.AddCondition("CostSegmentUID", Condition.OperatorType.NOT_EQUAL, CostSegmentFactory.DirectCostUid).IsLiteral = true;
							filter.AddCondition("WbsCode", Condition.OperatorType.NOT_EQUAL, "0");
							filter.AddCondition(isLeafColumnName, Condition.OperatorType.EQUAL, true);
						}
						else
						{
							filter.AddCondition("CostSegmentUID", Condition.OperatorType.NOT_EQUAL, CostSegmentFactory.DirectCostUid).IsLiteral = true;
							filter.AddCondition("WbsCode", Condition.OperatorType.NOT_EQUAL, "0");
							filter.AddCondition(isLeafColumnName, Condition.OperatorType.EQUAL, true);
							filter.AddCondition("PredefinedID", Condition.OperatorType.NOT_EQUAL, (int) PredefinedItemIds.SubMarkup);
							filter.AddCondition("PredefinedID", Condition.OperatorType.NOT_EQUAL, (int) PredefinedItemIds.Labor);
							filter.AddCondition("PredefinedID", Condition.OperatorType.NOT_EQUAL, (int) PredefinedItemIds.Overhead);
							filter.AddCondition("PredefinedID", Condition.OperatorType.NOT_EQUAL, (int) PredefinedItemIds.CollegeLabor);
							filter.AddCondition("PredefinedID", Condition.OperatorType.NOT_EQUAL, (int) PredefinedItemIds.NonLaborMarkup);
							filter.AddCondition("PredefinedID", Condition.OperatorType.NOT_EQUAL, (int) PredefinedItemIds.IndirectMarkup);
							filter.AddCondition("PredefinedID", Condition.OperatorType.NOT_EQUAL, (int) PredefinedItemIds.Material);
							filter.AddCondition("PredefinedID", Condition.OperatorType.NOT_EQUAL, (int) PredefinedItemIds.MaterialMarkup);
							filter.AddCondition("PredefinedID", Condition.OperatorType.NOT_EQUAL, (int) PredefinedItemIds.Travel);
						}
					}
					else
					{
						// Without cost segments, overhead is told apart from direct costs by
						// PayItemUID being not null, where subcontractor and labor test for null.
						filter.AddCondition("PayItemUID", Condition.OperatorType.NOT_BLANK, null);
						filter.AddCondition("WbsCode", Condition.OperatorType.NOT_EQUAL, "0");
						filter.AddCondition(isLeafColumnName, Condition.OperatorType.EQUAL, true);
						filter.AddCondition("PredefinedID", Condition.OperatorType.NOT_EQUAL, (int) PredefinedItemIds.SubMarkup);
						filter.AddCondition("PredefinedID", Condition.OperatorType.NOT_EQUAL, (int) PredefinedItemIds.Labor);
						filter.AddCondition("PredefinedID", Condition.OperatorType.NOT_EQUAL, (int) PredefinedItemIds.Overhead);
						filter.AddCondition("PredefinedID", Condition.OperatorType.NOT_EQUAL, (int) PredefinedItemIds.CollegeLabor);
						filter.AddCondition("PredefinedID", Condition.OperatorType.NOT_EQUAL, (int) PredefinedItemIds.NonLaborMarkup);
						filter.AddCondition("PredefinedID", Condition.OperatorType.NOT_EQUAL, (int) PredefinedItemIds.IndirectMarkup);
						filter.AddCondition("PredefinedID", Condition.OperatorType.NOT_EQUAL, (int) PredefinedItemIds.Material);
						filter.AddCondition("PredefinedID", Condition.OperatorType.NOT_EQUAL, (int) PredefinedItemIds.MaterialMarkup);
						filter.AddCondition("PredefinedID", Condition.OperatorType.NOT_EQUAL, (int) PredefinedItemIds.Travel);
					}
					break;
					#endregion
					#region NonLabor Markup Group
				case (int) PredefinedItemIds.NonLaborMarkup:
					if (useCostSegment)
					{
						// Built as (direct-cost rows OR PredefinedID = Labor) AND leaf. Labor is
						// pulled in as a subject alongside direct costs.
						Filter idFilter = new Filter();
						Filter segmentFilter = new Filter();
						segmentFilter.AddCondition("CostSegmentUID", Condition.OperatorType.EQUAL, CostSegmentFactory.DirectCostUid).IsLiteral = true;
						segmentFilter.AddCondition("CostItemType", Condition.OperatorType.EQUAL, (int)CostItemTypes.CostItem);
						idFilter.AddFilter(segmentFilter);
						idFilter.AddCondition("PredefinedID", Condition.OperatorType.EQUAL, Condition.BooleanType.OR, (int) PredefinedItemIds.Labor);
						filter.AddFilter(idFilter);
						filter.AddCondition(isLeafColumnName, Condition.OperatorType.EQUAL, true);
					}
					else
					{
						Filter idFilter = new Filter();
						Filter segmentFilter = new Filter();
						segmentFilter.AddCondition("CostItemType", Condition.OperatorType.EQUAL, (int)CostItemTypes.CostItem);
						segmentFilter.AddCondition("PayItemUID", Condition.OperatorType.BLANK, null);
						idFilter.AddFilter(segmentFilter);
						idFilter.AddCondition("PredefinedID", Condition.OperatorType.EQUAL, Condition.BooleanType.OR, (int) PredefinedItemIds.Labor);
						filter.AddFilter(idFilter);
						filter.AddCondition(isLeafColumnName, Condition.OperatorType.EQUAL, true);
					}
					break;
					#endregion
					#region Indirect Markup
				case (int) PredefinedItemIds.IndirectMarkup:
					// Indirect Markup
					if (useCostSegment)
					{
						// The two forms differ only in the Or'd predefined ids. The newer one adds
						// the college markups, CostDriver and Cost in place of the college and
						// undergraduate overheads.
						if (addNewDependentsToIndirectMarkup)
						{
							Filter idFilter = new Filter();
							idFilter.AddCondition("CostSegmentUID", Condition.OperatorType.NOT_EQUAL, CostSegmentFactory.DirectCostUid).IsLiteral = true;
							idFilter.AddCondition("CostItemType", Condition.OperatorType.EQUAL, (int)CostItemTypes.CostItem);
							idFilter.AddCondition("WbsCode", Condition.OperatorType.NOT_EQUAL, "0");
							idFilter.AddCondition(isLeafColumnName, Condition.OperatorType.EQUAL, true);
							filter.AddFilter(idFilter);
							// These Or conditions sit at the top level, beside the nested
							// non-direct leaf filter.
							filter.AddCondition("PredefinedID", Condition.OperatorType.EQUAL, Condition.BooleanType.OR, (int) PredefinedItemIds.Subcontractor);
							filter.AddCondition("PredefinedID", Condition.OperatorType.EQUAL, Condition.BooleanType.OR, (int) PredefinedItemIds.Overhead);
							filter.AddCondition("PredefinedID", Condition.OperatorType.EQUAL, Condition.BooleanType.OR, (int) PredefinedItemIds.CollegeLaborMarkup);
							filter.AddCondition("PredefinedID", Condition.OperatorType.EQUAL, Condition.BooleanType.OR, (int) PredefinedItemIds.CollegeOverheadMarkup);
							filter.AddCondition("PredefinedID", Condition.OperatorType.EQUAL, Condition.BooleanType.OR, (int) PredefinedItemIds.CostDriver);
							filter.AddCondition("PredefinedID", Condition.OperatorType.EQUAL, Condition.BooleanType.OR, (int) PredefinedItemIds.Cost);
						}
						else
						{
							Filter idFilter = new Filter();
							idFilter.AddCondition("CostSegmentUID", Condition.OperatorType.NOT_EQUAL, CostSegmentFactory.DirectCostUid).IsLiteral = true;
							idFilter.AddCondition("CostItemType", Condition.OperatorType.EQUAL, (int)CostItemTypes.CostItem);
							idFilter.AddCondition("WbsCode", Condition.OperatorType.NOT_EQUAL, "0");
							idFilter.AddCondition(isLeafColumnName, Condition.OperatorType.EQUAL, true);
							filter.AddFilter(idFilter);
							filter.AddCondition("PredefinedID", Condition.OperatorType.EQUAL, Condition.BooleanType.OR, (int) PredefinedItemIds.Subcontractor);
							filter.AddCondition("PredefinedID", Condition.OperatorType.EQUAL, Condition.BooleanType.OR, (int) PredefinedItemIds.Overhead);
							filter.AddCondition("PredefinedID", Condition.OperatorType.EQUAL, Condition.BooleanType.OR, (int) PredefinedItemIds.CollegeOverhead);
							filter.AddCondition("PredefinedID", Condition.OperatorType.EQUAL, Condition.BooleanType.OR, (int) PredefinedItemIds.UndergraduateOverhead);
						}
					}
					else
					{
						Filter idFilter = new Filter();
						idFilter.AddCondition(isLeafColumnName, Condition.OperatorType.EQUAL, true);
						idFilter.AddCondition("CostItemType", Condition.OperatorType.EQUAL, (int)CostItemTypes.CostItem);
						idFilter.AddCondition("PayItemUID", Condition.OperatorType.NOT_BLANK, null);
						idFilter.AddCondition("WbsCode", Condition.OperatorType.NOT_EQUAL, "0");
						filter.AddFilter(idFilter);
						filter.AddCondition("PredefinedID", Condition.OperatorType.EQUAL, Condition.BooleanType.OR, (int) PredefinedItemIds.Subcontractor);
						filter.AddCondition("PredefinedID", Condition.OperatorType.EQUAL, Condition.BooleanType.OR, (int) PredefinedItemIds.Overhead);
						filter.AddCondition("PredefinedID", Condition.OperatorType.EQUAL, Condition.BooleanType.OR, (int) PredefinedItemIds.CollegeOverhead);
						filter.AddCondition("PredefinedID", Condition.OperatorType.EQUAL, Condition.BooleanType.OR, (int) PredefinedItemIds.UndergraduateOverhead);
					}
					break;
					#endregion
					#region SubLabor Markup
				case (int) PredefinedItemIds.CollegeLaborMarkup:
					filter.AddCondition("CostSegmentUID", Condition.OperatorType.EQUAL, CostSegmentFactory.DirectCostUid).IsLiteral = true;
					filter.AddCondition("WbsCode", Condition.OperatorType.NOT_EQUAL, "0");
					filter.AddCondition("CostItemType", Condition.OperatorType.EQUAL, (int)CostItemTypes.CostItem);
					filter.AddCondition(isLeafColumnName, Condition.OperatorType.EQUAL, true);
					break;
					#endregion
					#region SubOverhead Markup
				case (int) PredefinedItemIds.CollegeOverheadMarkup:
					// Non-direct leaf costs, or the college labor markup, Cost and CostDriver
					// items. The leaf test applies only inside the nested filter.
					Filter markupFilter = new Filter();
					markupFilter.AddCondition("CostSegmentUID", Condition.OperatorType.NOT_EQUAL, CostSegmentFactory.DirectCostUid).IsLiteral = true;
					markupFilter.AddCondition("WbsCode", Condition.OperatorType.NOT_EQUAL, "0");
					markupFilter.AddCondition("CostItemType", Condition.OperatorType.EQUAL, (int)CostItemTypes.CostItem);
					markupFilter.AddCondition(isLeafColumnName, Condition.OperatorType.EQUAL, true);
					filter.AddFilter(markupFilter);
					filter.AddCondition("PredefinedID", Condition.OperatorType.EQUAL, Condition.BooleanType.OR, (int) PredefinedItemIds.CollegeLaborMarkup);
					filter.AddCondition("PredefinedID", Condition.OperatorType.EQUAL, Condition.BooleanType.OR, (int) PredefinedItemIds.Cost);
					filter.AddCondition("PredefinedID", Condition.OperatorType.EQUAL, Condition.BooleanType.OR, (int) PredefinedItemIds.CostDriver);
					break;
					#endregion
					#region Additional PredefinedCostItems
				case (int) PredefinedItemIds.CostDriver:
				case (int) PredefinedItemIds.Cost:
					filter.AddCondition("WbsCode", Condition.OperatorType.NOT_EQUAL, "0");
					filter.AddCondition("CostItemType", Condition.OperatorType.EQUAL, (int)CostItemTypes.CostItem);
					filter.AddCondition(isLeafColumnName, Condition.OperatorType.EQUAL, true);
					break;
				case (int) PredefinedItemIds.LaborExtension:
				case (int) PredefinedItemIds.Quantity:
					// These items only select rows whose Code is null.
					filter.AddCondition("Code", Condition.OperatorType.BLANK, null);
					break;
					#endregion
			}
			return filter;
		}

		#endregion
		#region Default DependenceFilter + Columnnames

		/// <summary>
		/// Loads and sets the Subjects for this item.
		/// </summary>
		/// <param name="keepExisting">Whether to suppress clearing.</param>
		public void LoadSubjectItems(bool keepExisting)
		{
			// During a batch the load is only queued as a state change on the factory. The
			// keepExisting choice is carried in the kind of state change.
			if (((CostItemFactory)mFactory).IsBatchOperationInProgress(mJob))
			{
				if (keepExisting)
				{
					((CostItemFactory) mFactory).CacheStateChange(this, CostItemFactory.StateChange.SourceItemsKeepExisting);
				}
				else
				{
					((CostItemFactory) mFactory).CacheStateChange(this, CostItemFactory.StateChange.SourceItems);
				}
			}
			else
			{
				// Display settings are turned off for the load and restored in finally, even when
				// loading throws.
				bool current = BusinessObjectRequestProcessor.IsCurrentRequestUsingDisplaySettings;
				try
				{
					BusinessObjectRequestProcessor.IsCurrentRequestUsingDisplaySettings = false;
					using (new BatchHelper(mJob, EmploymentFactory.GetFactory()))
					{
						// The null filter asks the overridable hook to load using all of the
						// item's filters.
						LoadSubjectItems(null, keepExisting);
					}
				}
				finally
				{
					BusinessObjectRequestProcessor.IsCurrentRequestUsingDisplaySettings = current;
				}
			}
		}

		/// <summary>
		/// Overridable hook to perform actual loading.
		/// </summary>
		/// <param name="filter">The dependence filter to load with.</param>
		/// <param name="keepExisting">Whether to suppress clearing.</param>
		protected virtual void LoadSubjectItems(DependentCostItemFilter filter, bool keepExisting)
		{
		}

		/// <summary>
		/// Determines whether the filter columns or the used columns should be regenerated.
		/// </summary>
		/// <param name="columnName"></param>
		/// <returns><c>true</c> if this item uses one of the filterfields, <c>false</c> if not.</returns>
		public bool IsColumnNameUsedInDependenceFilter(string columnName)
		{
			// When not filtering, no column counts as used, so edits to filter columns are then
			// not blocked for this item.
			if (UseFilter)
			{
				foreach (DependentCostItemFilter filter in GetFilters())
				{
					if (filter.DependenceFilter != null)
					{
						foreach (object o in filter.DependenceFilter.ColumnNames)
						{
							if (Equals((string) o, columnName))
							{
								return true;
							}
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Gets a collection of all filter columnamens by factory.
		/// </summary>
		/// <param name="filterColumnNamesByFactory"></param>
		public void GetDependenceFilterColumnNames(ref Dictionary<BusinessObjectFactory, List<string>> filterColumnNamesByFactory)
		{
			// The dictionary is created on demand, so the caller may pass null and receive a new
			// one.
			if (filterColumnNamesByFactory == null)
			{
				filterColumnNamesByFactory = new Dictionary<BusinessObjectFactory, List<String>>();
			}

			if (UseFilter)
			{
				foreach (DependentCostItemFilter filter in GetFilters())
				{
					if ((object) filter.DependenceFilter != null)
					{
						BusinessObjectFactory factory = BusinessObjectManager.Instance.GetFactory(filter.TableName);
						List<String> factoryColumnNames;
						// A null list stored for a factory is replaced as well as a missing one.
						if (!filterColumnNamesByFactory.TryGetValue(factory, out factoryColumnNames) || factoryColumnNames == null)
						{
							factoryColumnNames = new List<String>();
							filterColumnNamesByFactory[factory] = factoryColumnNames;
						}

						foreach (String columnName in filter.DependenceFilter.ConditionFieldNames)
						{
							if (!String.IsNullOrEmpty(columnName))
							{
								// Each list is kept sorted with no duplicates. BinarySearch
								// returns the bitwise complement of the insertion point when the
								// name is absent, so ~index inserts it in order. For example, "B"
								// in ["A","C"] gives -2, and ~-2 = 1.
								int index = factoryColumnNames.BinarySearch(columnName);
								if (index < 0)
								{
									factoryColumnNames.Insert(~index, columnName);
								}
							}
						}
					}
				}
			}
		}
		
		#endregion
		#region UseFilter property

		/// <summary>
		/// Indicates whether a filter is used to determine the items to supply cost data
		/// </summary>
		public override bool UseFilter
		{
			get { return base.UseFilter; }
			set
			{
				// Refresh only when the stored value actually changed, as reported by
				// SetColumnValueDirect.
				if (SetColumnValueDirect("UseFilter", value))
				{
					CostItemFactory.GetFactory().UpdateDependenceFilterColumnNames(mJob);
					LoadSubjectItems(false);
				}
			}
		}

		/// <summary>
		/// Gets the value for UseFilter when the current instance is set to its predefined static filter.
		/// </summary>
		public virtual bool UseFilterByDefault
		{
			// By default, leaf items use a filter and non-leaf items use static assignments.
			get { return IsLeaf; }
		}

		#endregion
		#region Filter Object methods

		/// <summary>
		/// Gets the dependence filter for this dependent cost item instance and given business object factory.
		/// </summary>
		/// <param name="factory">The business object factory for the dependence filter to get.</param>
		/// <returns>The dependence filter for the given business object factory.</returns>
		public FilterComposite GetDependenceFilter(BusinessObjectFactory factory)
		{
			// Returns null when no filter exists for that factory's table.
			return GetFilters().Where(f => f.TableName == factory.TableName).Select(f => f.DependenceFilter).FirstOrDefault();
		}

		/// <summary>
		/// Sets dependence filters and recalculates for more than one BusinessObjectFactory based on a dictionary of filters keyed by table name.
		/// </summary>
		/// <param name="filtersByTableName">The dictionary of dependence filters and their corresponding table names.</param>
		/// <param name="useFilter"></param>
		/// <param name="keepExisiting">determines whether existing spools are dropped or not.</param>
		public void SetDependenceFilters(Dictionary<string, FilterComposite> filtersByTableName, bool useFilter, bool keepExisiting)
		{
			// One batch spans all filter changes. Each filter is set without a reload, and column
			// names and subjects are refreshed once at the end.
			using (new BatchHelper(mJob, mFactory, DependentCostItemFilterFactory.GetFactory()))
			{
				foreach (KeyValuePair<string, FilterComposite> kvp in filtersByTableName)
				{
					SetDependenceFilter(BusinessObjectManager.Instance.GetFactory(kvp.Key), kvp.Value, false);
				}
				SetColumnValueDirect("UseFilter", useFilter);

				((CostItemFactory)mFactory).UpdateDependenceFilterColumnNames(mJob);
				LoadSubjectItems(false);
			}
		}

		/// <summary>
		/// Sets the dependence filter for this dependent cost item instance and given business object factory.
		/// </summary>
		/// <param name="factory">The BusinessObjectFactory corresponding to the filter.</param>
		/// <param name="value">The filter to set for the given business object factory.</param>
		/// <param name="reload"></param>
		public void SetDependenceFilter(BusinessObjectFactory factory, FilterComposite value, bool reload)
		{
			// A table with no filter yields null, and the private overload then does nothing.
			DependentCostItemFilter filter = GetFilters().FirstOrDefault(f => f.TableName == factory.TableName);

			SetDependenceFilter(filter, value, reload);
		}

		private void SetDependenceFilter(DependentCostItemFilter filter, FilterComposite value, bool reload)
		{
			if (filter != null)
			{
				using (new BatchHelper(mJob, filter.Factory))
				{
					filter.DependenceFilter = value;
					if (reload)
					{
						((CostItemFactory)mFactory).UpdateDependenceFilterColumnNames(mJob);
						LoadSubjectItems(false);
					}
					// Raised on every set, even without a reload, so views bound to UseFilter
					// refresh.
					OnBusinessObjectUpdated("UseFilter", UseFilter);
				}
			}
		}

		#endregion
		#region BusinessObjectReferences

		#region IDependentCostItem Implementation

		/// <summary>
		/// Determines if the given bo is included in the dependency for this item 
		/// </summary>
		/// <param name="bo"></param>
		/// <returns></returns>
		bool IDependentCostItem.IsIncluded(BusinessObject bo)
		{
			// Without a filter only static assignments count. With a filter, other dependent items
			// count only through non-static assignments, and all other objects only need to pass
			// IsAssignmentAllowed.
			if (!UseFilter)
			{
				return IsAssigned(bo, true);
			}
			else
			{
				if (bo is DependentCostItemBase)
				{
					return IsAssigned(bo, false);
				}
				else
				{
					return IsAssignmentAllowed(bo);
				}
			}
		}

		/// <summary>
		/// The dependent object
		/// </summary>
		/// <param name="bo"></param>
		public virtual bool IsAssignmentAllowed(BusinessObject bo)
		{
			// Rules out null, the item itself, deleted or deleting objects, and the item's own
			// children.
			return bo != null && bo != this && !bo.IsDeleted && !bo.IsDeleting && !IsParentOf(bo);
		}

		/// <summary>
		/// Checks if any DependentAssignment object exists for the passed in business object and this DependentCostItem
		/// </summary>
		/// <param name="bo"></param>
		/// <param name="isStatic"></param>
		/// <returns></returns>
		public virtual bool IsAssigned(BusinessObject bo, bool isStatic)
		{
			DependentAssignment assignment = DependentAssignmentFactory.GetFactory().GetDependentAssignment(mJob, this, bo, isStatic);
			return assignment != null;
		}

		/// <summary>
		/// Sets IsAssigned for a single DependentCostItem and BusinessObject combination and assignmentType
		/// </summary>
		/// <param name="bo"></param>
		/// <param name="value"></param>
		/// <param name="isStatic"></param>
		public virtual void SetIsAssigned(BusinessObject bo, bool value, bool isStatic)
		{
			// Creation skips duplicates and disallowed objects. Unassigning something that is not
			// assigned does nothing.
			if (value && !IsAssigned(bo, isStatic) && IsAssignmentAllowed(bo))
			{
				DependentAssignmentFactory.GetFactory().CreateDependentAssignment(mJob, this, bo, isStatic);
			}
			else if (!value)
			{
				DependentAssignment delete = DependentAssignmentFactory.GetFactory().GetDependentAssignment(mJob, this, bo, isStatic);
				if (delete != null)
				{
					delete.Delete();
				}
			}
		}

		/// <summary>
		/// Sets IsAssigned for multiple DependentCostItem and BusinessObject combination and assignmentType
		/// </summary>
		/// <param name="boList"></param>
		/// <param name="value"></param>
		/// <param name="isStatic"></param>
		public virtual void SetIsAssigned(ArrayList boList, bool value, bool isStatic)
		{
			// One batch covers the whole list, so the per-item creates and deletes are grouped.
			using (new BatchHelper(mJob, EmploymentFactory.GetFactory(), DependentAssignmentFactory.GetFactory()))
			{
				foreach (BusinessObject bo in boList)
				{
					SetIsAssigned(bo, value, isStatic);
				}
			}
		}

		#endregion
		#endregion
		#region Cost Categorization

		/// <summary>
		/// <see cref="CostItem"/> override.
		/// </summary>
		public override bool UseCustomCostCategorization
		{
			get
			{
				return base.UseCustomCostCategorization;
			}
			set
			{
				using (new BatchHelper(mJob, EmploymentFactory.GetFactory()))
				{
					// The category name notice and dirty marking happen only on an actual change.
					if (SetColumnValueDirect("UseCustomCostCategorization", value))
					{
						OnBusinessObjectUpdated("TargetCostCategoryName", null, TargetCostCategoryName, true);
						SetCostsDirty();
					}
				}
			}
		}

		/// <summary>
		/// <see cref="CostItem"/> override.
		/// </summary>
		public override int TargetCostCategoryIndex
		{
			get
			{
				return base.TargetCostCategoryIndex;
			}
			set
			{
				using (new BatchHelper(mJob, EmploymentFactory.GetFactory()))
				{
					if (SetColumnValueDirect("TargetCostCategoryIndex", value))
					{
						OnBusinessObjectUpdated("TargetCostCategoryName", null, TargetCostCategoryName, true);
						SetCostsDirty();
					}
				}
			}
		}
		/// <summary>
		/// <see cref="CostItem"/> override.
		/// </summary>
		public override int DefaultTargetCostCategoryIndex
		{
			// Dependents default to the cost category named "Undefined Total".
			get { return CostCategoryManager.GetCostCategoryIndex("Undefined Total"); }
		}

		#endregion
		#region Pay cost related properties

		/// <summary>
		/// <see cref="CostItem"/> override.
		/// </summary>
		public override bool UsesPayCost
		{
			get
			{
				return base.UsesPayCost;
			}
			set
			{
				base.UsesPayCost = value;
				// Costs are recalculated right away, not through RequestRecalcCost, so this runs
				// even inside a batch.
				RecalcCost();
				SetCostsDirty(false);
			}
		}

		/// <summary>
		/// <see cref="CostItem"/> override.
		/// </summary>
		public override int SubjectCostTypeId
		{
			get
			{
				return base.SubjectCostTypeId;
			}

			set
			{
				base.SubjectCostTypeId = value;
				RecalcCost();
				SetCostsDirty(false);
			}
		}
		#region Unused Overrides

		/// <summary>
		/// Gets the pay cost. For dependent cost items this is the total cost as they are not meant for payments.
		/// </summary>
		/// <param name="costCategoryIndex">Index of the cost category.</param>
		/// <returns>Total cost.</returns>
		public override double GetPayCost(int costCategoryIndex)
		{
			// Pay cost mirrors total cost for dependents.
			return GetTotalCost(costCategoryIndex);
		}

		/// <summary>
		/// Gets the pay costs. For dependent cost items this is the total cost as they are not meant for payments.
		/// </summary>
		/// <param name="clone">if set to <c>true</c> returns a clone of the array.</param>
		/// <returns>Array of total costs.</returns>
		public override double[] GetPayCosts(bool clone)
		{
			return GetTotalCosts(clone);
		}

		/// <summary>
		/// Gets the pay cost. For dependent cost items this is the total cost as they are not meant for payments.
		/// </summary>
		public override double PayCost
		{
			get { return TotalCost; }
		}

		/// <summary>
		/// Gets the pay costs. For dependent cost items this is the total cost as they are not meant for payments.
		/// </summary>
		/// <param name="clone">if set to <c>true</c> returns a clone of the array.</param>
		/// <returns>Array of total costs.</returns>
		public override double[] GetPayCostsBilling(bool clone)
		{
			return GetTotalCostsBilling(clone);
		}

		/// <summary>
		/// Recalculates the pay costs. For dependent cost items this is goes into the price and quantity calculations of <see cref="CostItem.RecalculateCostsEx(bool)"/>.
		/// </summary>
		/// <param name="force"><c>true</c> if this recalc is forced.</param>
		protected internal override void CalculatePayCosts(bool force)
		{
		}

		#endregion
		#endregion
	}
	#endregion

}
