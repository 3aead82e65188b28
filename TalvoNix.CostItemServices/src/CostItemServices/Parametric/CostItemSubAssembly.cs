/*
 * Represents one placement of a subordinate cost item assembly inside a parent assembly. The
 * placement is tied to a single employment record, whose column is marked unique, and is
 * positioned in the cost item tree by a parent cost item and a next sibling cost item. Readable
 * values such as the WBS code, hidden sort, description and the codes in ToString are computed on
 * demand through factory lookups, so they come back null when a lookup fails. Display order is
 * kept as a dense 1..n sequence within the records that share both the parent assembly and the
 * DisplayAfterInputUID. The DisplayOrder setter routes through SetDisplayOrder, which reorders
 * that group and has the factory renumber it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using TalvoNix.JobServices;
using TalvoNix.DataAccess;

namespace TalvoNix.CostItemServices.Parametric
{
	[Serializable]
	public class CostItemSubAssembly : BusinessObject, ICostItemAssemblyComponent
	{
		protected internal CostItemSubAssembly()
		{
		}

		/// <summary>
		/// Copies the UIDs of the employment, both assemblies and the parent cost item into
		/// columns; a null next sibling stores Guid.Empty. The parent assembly UID must be set
		/// before DisplayOrder below, because SetDisplayOrder finds the sibling group through it.
		/// </summary>
		protected internal CostItemSubAssembly(Job job, CostItemAssemblyEmployment employment, CostItemAssembly parentAssembly, CostItem parentCostItem, CostItem nextSiblingCostItem, CostItemSubAssemblyFactory factory)
			: base(job, factory)
		{
			this.CostItemAssemblyEmploymentUID = employment.UID;
			this.ParentCostItemAssemblyUID = parentAssembly.UID;
			this.SubordinateCostItemAssemblyUID = employment.CostItemAssemblyUID;
			this.ParentCostItemUID = parentCostItem.UID;
			this.NextSiblingCostItemUID = nextSiblingCostItem == null ? Guid.Empty : nextSiblingCostItem.UID;

			// default initializations
			this.DefaultIsEmployed = true;
			// int.MaxValue puts a new record after every existing sibling. SetDisplayOrder then
			// clamps it to one past the existing siblings, so with 3 siblings it becomes 4.
			this.DisplayOrder = int.MaxValue;
		}

		protected internal CostItemSubAssembly(Job job, object[] columnValues, CostItemSubAssemblyFactory factory)
			: base(job, columnValues, factory)
		{
		}

		#region Business methods/properties

		public override string ToString()
		{
			// The null-conditional lookups mean a missing assembly gives an empty code between the
			// quotes instead of an exception.
			return UserInterface.UIContent.ReadableNameCostItemSubAssembly + " '" + this.GetSubordinateCostItemAssembly()?.Code + "' on '" + this.GetParentCostItemAssembly()?.Code + "'";
		}

		public override void UpdateSecurityFields(string userName, DateTime time)
		{
			// Security stamps go onto the parent assembly rather than this record; if the parent
			// can't be found, nothing is stamped.
			this.GetParentCostItemAssembly()?.UpdateSecurityFields(userName, time);
		}

		public override BusinessObject GetRecordDialogBusinessObject()
		{
			// The record dialog for this row opens the subordinate assembly, not the link record
			// itself.
			return this.GetSubordinateCostItemAssembly();
		}

		#endregion Business methods/properties

		#region Overridden methods

		public override Filter GetValidChoicesFilter(ColumnInfo columnInfo)
		{
			// Choices for DisplayAfterInputUID are limited to inputs whose CostItemAssemblyUID is
			// this record's parent assembly, so a sub-assembly can only be shown after an input of
			// the assembly it is placed in.
			if (columnInfo.mColumnName == "DisplayAfterInputUID")
			{
				var filter = new Filter();
				filter.AddCondition("CostItemAssemblyUID", Condition.OperatorType.EQUAL, ParentCostItemAssemblyUID).IsLiteral = true;
				return filter;
			}
			return base.GetValidChoicesFilter(columnInfo);
		}

		protected override object[] DeleteEx(object caller)
		{
			// Moving the record to the end of its group first closes the gap it leaves. Example:
			// with this=1, B=2, C=3, it moves to 3 and B, C become 1, 2, so after removal the rest
			// stay 1..2.
			DisplayOrder = int.MaxValue;
			return base.DeleteEx(caller);
		}

		#endregion Overridden methods

		#region Database columns

		/// <summary>
		/// Computed, not stored: the readable WBS code of the cost item that roots this employment;
		/// null if the employment or its root item is missing.
		/// </summary>
		[DatabaseColumn("WbsCode", SqlDbType.NVarChar, 100, IsDatabaseColumn = false, HumanReadableIndex = 0, IsReadOnly = true, IsCaptionDynamic = true, IsCustomHyperlink = true)]
		public string WbsCode
        {
			get
            {
				return this.GetParentCostItemAssemblyEmployment()?.GetRootEmployedCostItem()?.ReadableWbsCode;
            }
        }
        
		/// <summary>
		/// Computed sort key from the same root cost item; the factory orders sub-assemblies by it
		/// when it assigns display orders during a job upgrade.
		/// </summary>
		[DatabaseColumn("HiddenSort", SqlDbType.NVarChar, 100, IsDatabaseColumn = false)]
		public string HiddenSort
		{
			get
			{
				return this.GetParentCostItemAssemblyEmployment()?.GetRootEmployedCostItem()?.HiddenSort;
			}
		}

		[DatabaseColumn("ParentCostItemAssemblyUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.CostItemServices.Parametric.CostItemAssemblyFactory", IsOwner = true)]
		public Guid ParentCostItemAssemblyUID
		{
			get
			{
				return GetColumnGuid("ParentCostItemAssemblyUID");
			}
			set
			{
				SetColumnValueDirect("ParentCostItemAssemblyUID", ConvertGuid(value));
			}
		}

		[DatabaseColumn("SubordinateCostItemAssemblyUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.CostItemServices.Parametric.CostItemAssemblyFactory", IsOwner = true, HumanReadableIndex = 0.1f, IsReadOnly = true)]
		public Guid SubordinateCostItemAssemblyUID
		{
			get
			{
				return GetColumnGuid("SubordinateCostItemAssemblyUID");
			}
			set
			{
				SetColumnValueDirect("SubordinateCostItemAssemblyUID", ConvertGuid(value));
			}
		}

		[DatabaseColumn("CostItemAssemblyEmploymentUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.CostItemServices.Parametric.CostItemAssemblyEmploymentFactory", IsOwner = true, IsUnique = true)]
		public Guid CostItemAssemblyEmploymentUID
		{
			get
			{
				return GetColumnGuid("CostItemAssemblyEmploymentUID");
			}
			set
			{
				SetColumnValueDirect("CostItemAssemblyEmploymentUID", ConvertGuid(value));
			}
		}

		[DatabaseColumn("ParentCostItemUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.CostItemServices.CostItemFactory", IsOwner = true)]
		public Guid ParentCostItemUID
		{
			get
			{
				return GetColumnGuid("ParentCostItemUID");
			}
			set
			{
				SetColumnValueDirect("ParentCostItemUID", value);
			}
		}

		[DatabaseColumn("NextSiblingCostItemUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.CostItemServices.CostItemFactory", IsOwner = true)]
		public Guid NextSiblingCostItemUID
		{
			get
			{
				return GetColumnGuid("NextSiblingCostItemUID");
			}
			set
			{
				SetColumnValueDirect("NextSiblingCostItemUID", value);
			}
		}

		[DatabaseColumn("Description", SqlDbType.NVarChar, 200, HumanReadableIndex = 1.0f, IsDatabaseColumn = false, IsReadOnly = true)]
		public string Description
		{
			get
			{
				return this.GetSubordinateCostItemAssembly()?.Description;
			}
		}

		[DatabaseColumn("EmploymentCondition", SqlDbType.NVarChar, 2000, HumanReadableIndex = 7, UseMemoEditor = false, UseExpressionEditor = true)]
		public string EmploymentCondition
		{
			get
			{
				return GetColumnString("EmploymentCondition");
			}
			set
			{
				SetColumnValueDirect("EmploymentCondition", value);
			}
		}

		[DatabaseColumn("DefaultIsEmployed", SqlDbType.Bit, 1, IsReadOnly = true, HumanReadableIndex = 7.01f)]
		public virtual bool DefaultIsEmployed
		{
			get
			{
				return GetColumnBool("DefaultIsEmployed");
			}
			set
			{
				SetColumnValueDirect("DefaultIsEmployed", value);
			}
		}

		[DatabaseColumn("DisplayAfterInputUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 0.01f, FactoryName = "TalvoNix.CostItemServices.Parametric.CostItemAssemblyInputFactory", IsOwner = true)]
		public Guid DisplayAfterInputUID
		{
			get
			{
				return GetColumnGuid("DisplayAfterInputUID");
			}
			set
			{
				// An unchanged value returns early, so the record is not needlessly moved to the
				// end of its group.
				if (value == DisplayAfterInputUID)
                {
					return;
                }
				// The record first goes to the end of its old group, which renumbers that group
				// without a gap. The new UID is then stored, and the record is put at the end of
				// the new group. Example: moving from a group of 3 into a group of 2 gives it
				// order 3 in the new group.
				DisplayOrder = int.MaxValue;
				SetColumnValueDirect("DisplayAfterInputUID", ConvertGuid(value));
				DisplayOrder = int.MaxValue;
			}
		}

		[DatabaseColumn("DisplayOrder", SqlDbType.Int, 4, HumanReadableIndex = 0.02f)]
		public int DisplayOrder
		{
			get
			{
				return GetColumnInt("DisplayOrder");
			}
			set
			{
				// The raw value is never stored as given; SetDisplayOrder clamps it and renumbers
				// the sibling group.
				SetDisplayOrder(value, false);
			}
		}

		#endregion Database columns

		#region Convenience methods

		public CostItemAssembly GetParentCostItemAssembly()
		{
			return CostItemAssemblyFactory.GetFactory().GetCostItemAssembly(this.mJob, this.ParentCostItemAssemblyUID);
		}

		public CostItemAssembly GetSubordinateCostItemAssembly()
		{
			return CostItemAssemblyFactory.GetFactory().GetCostItemAssembly(this.mJob, this.SubordinateCostItemAssemblyUID);
		}

		public CostItemAssemblyEmployment GetParentCostItemAssemblyEmployment()
		{
			return CostItemAssemblyEmploymentFactory.GetFactory().GetCostItemAssemblyEmployment(this.mJob, this.CostItemAssemblyEmploymentUID);
		}

		public CostItem GetParentCostItem()
		{
			return CostItemFactory.GetFactory().GetCostItem(this.mJob, this.ParentCostItemUID);
		}

		public CostItem GetNextSiblingCostItem()
		{
			return CostItemFactory.GetFactory().GetCostItem(this.mJob, this.NextSiblingCostItemUID);
		}

		public IEnumerable<CostItemAssemblyEmploymentInput> GetInputs()
		{
			return GetParentCostItemAssemblyEmployment().GetInputs();
		}

		internal CostItemAssemblyInput GetDisplayAfterInput()
		{
			return CostItemAssemblyInputFactory.GetFactory().GetCostItemAssemblyInput(mJob, DisplayAfterInputUID);
		}

		/// <summary>
		/// True when any employment input reports a possible table dependency, or when
		/// EmploymentCondition contains "Lookup" anywhere, ignoring case. This is a substring
		/// match, so it also fires when the text sits inside a longer word or a string literal.
		/// </summary>
		internal bool HasPossibleTableDependency
		{
			get
			{
				if (this.GetInputs().Any(x => x.HasPossibleTableDependency))
				{
					return true;
				}
				return this.EmploymentCondition != null && this.EmploymentCondition.IndexOf("Lookup", StringComparison.InvariantCultureIgnoreCase) > -1;
			}
		}

		/// <summary>
		/// For the interface, this record belongs to its parent assembly, not to the subordinate
		/// one; CostItemAssemblyUID below agrees.
		/// </summary>
		CostItemAssembly ICostItemAssemblyComponent.GetCostItemAssembly()
		{
			return GetParentCostItemAssembly();
		}

		#endregion Convenience methods

		#region ICostItemAssemblyComponent members

		Guid ICostItemAssemblyComponent.CostItemAssemblyUID
        {
			get
            {
				return this.ParentCostItemAssemblyUID;
            }
        }
		#endregion ICostItemAssemblyComponent members

		/// <summary>
		/// Each source input is matched to a target by Name plus CostItemSubAssemblyCode. Targets
		/// are sorted by relationship UID, then display order, so the first match is predictable. A
		/// matched target is removed, so it receives at most one value; two source inputs with the
		/// same key pair fill the first two matching targets in order. Source inputs with no match
		/// are skipped.
		/// </summary>
		internal void CopyInputValues(CostItemSubAssembly sourceSubAssembly)
		{
			IEnumerable<CostItemAssemblyEmploymentInput> inputSource = sourceSubAssembly.GetInputs();
			List<CostItemAssemblyEmploymentInput> inputTarget = this.GetInputs().OrderBy(x => x.CostItemSubAssemblyRelationshipUID).ThenBy(x => x.DisplayOrder).ToList();
			foreach (CostItemAssemblyEmploymentInput sourceInput in inputSource)
			{
				CostItemAssemblyEmploymentInput targetInput = inputTarget.FirstOrDefault(x => x.Name == sourceInput.Name && x.CostItemSubAssemblyCode == sourceInput.CostItemSubAssemblyCode);
				if (targetInput != null)
				{
					targetInput.CopyInputValue(sourceInput);
					inputTarget.Remove(targetInput);
				}
			}
		}

		/// <summary>
		/// Builds the sibling group (same parent assembly, same DisplayAfterInputUID) sorted by
		/// current order. If the parent assembly can't be found, the order is stored as given.
		/// Otherwise the order is clamped to 1..n, where n counts this record even when it is not
		/// yet in the list.
		/// </summary>
		internal void SetDisplayOrder(int order, bool force)
		{
			List<CostItemSubAssembly> siblings = this.GetParentCostItemAssembly()?.GetSubordinateCostItemSubAssemblies().Where(x => x.DisplayAfterInputUID == this.DisplayAfterInputUID).OrderBy(x => x.DisplayOrder).ToList();
			if (siblings == null)
			{
				this.SetColumnValueDirect("DisplayOrder", order);
				return;
			}
			
			// Example: 3 siblings that don't include this record give maxOrder 4, so a new record
			// asking for int.MaxValue lands at 4.
			int maxOrder = siblings.Contains(this) ? siblings.Count : siblings.Count + 1;
			if (order > maxOrder)
            {
				order = maxOrder;
            }
			else if (order < 1)
            {
				order = 1;
            }
			// On a change, or when force is set, the record is moved to slot order-1 and the whole
			// group is renumbered. Example: A=1, this=2, C=3 with order 1 becomes this, A, C,
			// numbered 1, 2, 3.
			if (force || order != this.DisplayOrder)
            {
				siblings.Remove(this);
				siblings.Insert(order - 1, this);
				CostItemSubAssemblyFactory.GetFactory().UpdateDisplayOrders(siblings);
			}
			else
            {
				// The order is unchanged, so only this column is rewritten and the other siblings
				// are left as they are.
				this.SetColumnValueDirect("DisplayOrder", order, true);
			}
		}
	}
}
