/*
 * Represents one alternate of a job, identified by its Code, and the alternate whose Code equals
 * BASE in any letter case is held fixed: read-only, never deletable, with no record dialog and
 * blank cost totals. Switching IsActive is validated by AlternateFactory and, when the stored
 * value is set, marks every pay item and cost item tied to the alternate as having a dirty
 * alternate status. AlternateTotalCost sums the cost items assigned directly to the alternate, and
 * OverrideTotalCost sums the cost items reached through its override records. Deleting first
 * removes the override records and the scenario assignments that reference this alternate.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using TalvoNix.CostItemServices;
using TalvoNix.JobServices;
using TalvoNix.PayItemServices.Alternates.GUI;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.PayItemServices.Alternates
{
	[Serializable]
	public partial class Alternate : BusinessObject
	{
		/// <summary>
		/// Matched case-insensitively by IsBase, so a code of "base" or "Base" also marks the base
		/// alternate.
		/// </summary>
		public const string BaseCode = "BASE";
		public const string BaseDescription = "BASE";

		#region Constructor

		#region Serialization Constructor

		protected internal Alternate()
		{
		}

		#endregion

		#region Add Constructor

		protected internal Alternate(Job job, string code, AlternateFactory factory)
			: base(job, factory)
		{
			SetColumnValueDirect("Code", code);
		}

		#endregion

		#region Load Constructor

		protected internal Alternate(Job job, object[] columnValues, AlternateFactory factory)
			: base(job, columnValues, factory)
		{
		}

		#endregion

		#endregion

		public override Type GetRecordDialogType()
		{
			return typeof(AlternateRecordDialog);
		}

		public override BusinessObject GetRecordDialogBusinessObject()
		{
			// The base alternate has no business object for the record dialog.
			if (IsBase)
				return null;

			return base.GetRecordDialogBusinessObject();
		}

		public override bool IsColumnReadOnly(string columnName, InputSource inputSource)
		{
			// Every column of the base alternate is read-only; IsActive on any other alternate
			// becomes read-only once the job's original budget is established.
			if (IsBase)
				return true;

			if (columnName == "IsActive" && mJob.IsOriginalBudgetEstablished)
				return true;

			return base.IsColumnReadOnly(columnName, inputSource);
		}

		protected override object GetDisplayColumnValueEx(ColumnInfo info, string columnName)
		{
			// The base alternate never has its totals computed, because both Update methods return
			// early, so these columns display empty for it rather than zero.
			if (columnName == "OverrideTotalCost" || columnName == "AlternateTotalCost" || columnName == "NetChangeTotalCost")
			{
				if (IsBase)
					return null;
			}

			return base.GetDisplayColumnValueEx(info, columnName);
		}

		public override UtilityServices.Configuration.ICurrency GetDisplayedCurrency(string columnName)
		{
			if (columnName == "OverrideTotalCost" || columnName == "AlternateTotalCost" || columnName == "NetChangeTotalCost")
				return mJob.DisplayedCurrency;

			return base.GetDisplayedCurrency(columnName);
		}

		public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
		{
			// Alternates are matched between jobs by Code, not by UID, so the like instance is the
			// target job's alternate with the same code.
			return AlternateFactory.GetFactory().GetAlternate(job, this.Code);
		}

		public override BusinessObject CloneTo(Job job, bool isMove, out bool cloned, string parentColumnName, BusinessObject newParent)
		{
			Alternate newAlt = (Alternate)base.CloneTo(job, isMove, out cloned, parentColumnName, newParent);
			if (newAlt != null && cloned)
			{
				// IsActive is marked IsCloneable = false, so the copy does not inherit it. The
				// base copy is forced active. A non-base copy that ends up inactive although this
				// alternate is active has the target job's readable code recorded in the factory's
				// list. Both totals are then recomputed from the target job's items.
				if (newAlt.IsBase)
					newAlt.SetColumnValueDirect("IsActive", true);
				else if (this.IsActive && !newAlt.IsActive)
					AlternateFactory.GetFactory().mInactiveAlternatesCopiedJobCodes.Add(job.ReadableCode);
				newAlt.UpdateOverrideTotalCost();
				newAlt.UpdateAlternateTotalCost();
			}
			return newAlt;
		}

		public override void VerifyCanBeDeleted(string[] childTablesToIgnore)
		{
			base.VerifyCanBeDeleted(childTablesToIgnore);

			// The confirmation is asked only off the business object thread; if the user declines,
			// the delete is aborted by the exception.
			if (IsActive && !BusinessObjectRequestProcessor.IsBusinessObjectThread)
			{
				if (!BusinessObjectManager.Instance.GetConfirmationFromUser(UIContent.AlternateWarningDeleteActive, this))
					throw new BusinessObjectDeleteException(true);
			}
		}

		protected override object[] DeleteEx(object caller)
		{
			// Override records go first; scenario assignments are snapshotted with ToList because
			// deleting each scenario can change the collection being enumerated.
			AlternateOverridePayItemFactory.GetFactory().DeleteOverrideItems(this);
			AlternateOverrideCostItemFactory.GetFactory().DeleteOverrideItems(this);
			using (new BatchHelper(mJob, AlternateScenarioFactory.GetFactory()))
				foreach (AlternateScenarioAssignment assignment in AlternateScenarioAssignmentFactory.GetFactory().GetBusinessObjects(mJob, "AlternateUID", this.UID).OfType<AlternateScenarioAssignment>().ToList())
					assignment.Scenario.Delete(this, true);
			return null;
		}

		[DatabaseColumn("IsActive", SqlDbType.Bit, 1, HumanReadableIndex = 2, IsCloneable = false)]
		public bool IsActive
		{
			get
			{
				return GetColumnBool("IsActive");
			}
			set
			{
				// A failed activation or deactivation check leaves the value unchanged without
				// raising an error.
				if (value && !AlternateFactory.GetFactory().ValidateAlternateActivate(this, false))
					return;
				if (!value && !AlternateFactory.GetFactory().ValidateAlternateDeactivate(this, false))
					return;

				// Dirty-marking runs only when SetColumnValueDirect returns true. It covers items
				// assigned directly and items reached through override records, all inside one
				// batch over the employment and resource factories.
				if (SetColumnValueDirect("IsActive", value))
					using (new BatchHelper(mJob, new BusinessObjectFactory[] { CostItemServices.EmploymentFactory.GetFactory(), ResourceServices.ResourceFactory.GetFactory() }))
					{
						foreach (PayItem payItem in PayItemFactory.GetFactory().GetBusinessObjects(mJob, "AlternateUID", this.UID))
							payItem.SetAlternateStatusDirty();
						foreach (CostItem costItem in CostItemFactory.GetFactory().GetBusinessObjects(mJob, "AlternateUID", this.UID))
							costItem.SetAlternateStatusDirty();
						foreach (PayItem payItem in AlternateOverridePayItemFactory.GetFactory().GetBusinessObjects(mJob, "AlternateUID", this.UID).OfType<AlternateOverridePayItem>().Select(x => x.Item))
							payItem.SetAlternateStatusDirty();
						foreach (CostItem costItem in AlternateOverrideCostItemFactory.GetFactory().GetBusinessObjects(mJob, "AlternateUID", this.UID).OfType<AlternateOverrideCostItem>().Select(x => x.Item))
							costItem.SetAlternateStatusDirty();
					}
			}
		}

		#region Properties

		[DatabaseColumn("Code", SqlDbType.NVarChar, 30, HumanReadableIndex = 0, IsDisplayField = true, IsUnique = true, IsNullAllowed = false, IsUniqueDescriptor = true, IsLocalized = true)]
		public string Code
		{
			get
			{
				return GetColumnString("Code");
			}
			set
			{
				SetColumnValueDirect("Code", value);
			}
		}

		[DatabaseColumn("Description", SqlDbType.NVarChar, 1000, HumanReadableIndex = 1, UseMemoEditor = false, IsLocalized = true)]
		public string Description
		{
			get
			{
				return GetColumnString("Description");
			}
			set
			{
				SetColumnValueDirect("Description", value);
			}
		}

		[DatabaseColumn("AlternateTotalCost", SqlDbType.Float, 8, IsReadOnly = true, HumanReadableIndex = 4, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Number, IsDisplayedInLookUpEdit = false)]
		[ViewDependentColumn("AlternateTotalCost", ViewDependency.Currency)]
		public double AlternateTotalCost
		{
			get
			{
				return GetColumnDouble("AlternateTotalCost");
			}
			set
			{
				SetColumnValueDirect("AlternateTotalCost", value);
			}
		}

		[DatabaseColumn("OverrideTotalCost", SqlDbType.Float, 8, IsReadOnly = true, HumanReadableIndex = 5, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Number, IsDisplayedInLookUpEdit = false)]
		[ViewDependentColumn("OverrideTotalCost", ViewDependency.Currency)]
		public double OverrideTotalCost
		{
			get
			{
				return GetColumnDouble("OverrideTotalCost");
			}
			set
			{
				SetColumnValueDirect("OverrideTotalCost", value);
			}
		}

		/// <summary>
		/// Not stored in the database; it is derived on read. For example, an AlternateTotalCost of
		/// 1500 and an OverrideTotalCost of 1200 give 300.
		/// </summary>
		[DatabaseColumn("NetChangeTotalCost", SqlDbType.Float, 8, IsDatabaseColumn=false, IsReadOnly = true, HumanReadableIndex = 6, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Number, IsDisplayedInLookUpEdit = false)]
		[ViewDependentColumn("NetChangeTotalCost", ViewDependency.Currency)]
		public double NetChangeTotalCost
		{
			get
			{
				return AlternateTotalCost - OverrideTotalCost;
			}
		}

		internal void UpdateAlternateTotalCost()
		{
			if (IsBase)
				return;

			// Items nested under another item in the same list are dropped before summing, so
			// their cost is not counted twice alongside their parent.
			List<CostItem> costItems = CostItemFactory.GetFactory().GetBusinessObjects(mJob, "AlternateUID", UID).OfType<CostItem>().ToList();
			RemoveChildren(costItems);
			this.AlternateTotalCost = costItems.Sum(x => x.TotalCost);
		}

		internal void UpdateOverrideTotalCost()
		{
			if (IsBase)
				return;

			// Sums the cost items that this alternate's override records point to, after dropping
			// nested items in the same way.
			List<CostItem> costItems = AlternateOverrideCostItemFactory.GetFactory().GetAlternateOverrideItems(this).Select(x => x.Item).ToList();
			RemoveChildren(costItems);
			this.OverrideTotalCost = costItems.Sum(x => x.TotalCost);
		}

		private void RemoveChildren(List<CostItem> costItems)
		{
			// Walks the list backwards so that RemoveAt never shifts an index that has not been
			// visited yet. Example: with [P, C] where P.IsParentOf(C), at i=1 C is removed; at i=0
			// no other item is P's parent, so only P is left and summed.
			for (int i = costItems.Count - 1; i > -1; --i)
			{
				CostItem costItem = costItems[i];
				if (costItems.Any(other => other != costItem && other.IsParentOf(costItem)))
					costItems.RemoveAt(i);
			}
		}

		public bool IsBase
		{
			get
			{
				// Compares ignoring case, so any casing of BASE counts as the base alternate.
				return string.Compare(this.Code, BaseCode, true) == 0;
			}
		}

		#endregion

		public override bool CanBeDeleted
		{
			get
			{
				// Deletion is refused for the base alternate, and also for an active alternate
				// once the original budget is established, before the base rules are consulted.
				if (IsBase)
					return false;

				if (IsActive && mJob.IsOriginalBudgetEstablished)
					return false;

				return base.CanBeDeleted;
			}
		}

		public override string ToString()
		{
			// Produces the readable name followed by the quoted code.
			return string.Format("{0} '{1}'", ReadableName, Code);
		}

		public override UndeleteInfo GetUndeleteInfo()
		{
			// Includes the override cost items and override pay items that DeleteEx removes, so
			// they can be restored together with the alternate.
			return new UndeleteInfo(this,
				AlternateOverrideCostItemFactory.GetFactory().GetAlternateOverrideItems(this).Cast<BusinessObject>()
				.Concat(AlternateOverridePayItemFactory.GetFactory().GetAlternateOverrideItems(this).Cast<BusinessObject>()).ToArray());
		}
	}
}
