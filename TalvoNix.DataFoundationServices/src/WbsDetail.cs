/*
 * Persists one node of a work breakdown structure and derives its tree data on demand. Each
 * hierarchy property (ParentDetail, Children, HierarchyLevel, HiddenSort,
 * IsUtilizedByCbsRecursive) queries the factories afresh on every read, walking up through
 * ParentUID or down through child rows, so nothing is cached. Utilization is read from the
 * WbsDetailAssignment rows that point at this detail. The roll-up settings make Quantity read-only
 * whenever the quantity is rolled up.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;

using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;

namespace TalvoNix.DataFoundationServices
{
	/// <summary>
	/// A node of a work breakdown structure. Details form a tree through ParentUID; cost items are
	/// assigned to them through WBS detail assignments. A detail whose quantity is rolled up takes
	/// its quantity from the items that roll up through its quantity roll-up.
	/// </summary>
	[Serializable]
	public class WbsDetail : BusinessObject, ICollapsibleItem, IQuantityRollUpItem
	{
		protected internal WbsDetail()
		{
		}

		/// <summary>
		/// Sets only the owning WBS and the code; the parent, quantity and roll-up columns are not
		/// touched here.
		/// </summary>
		protected internal WbsDetail(Job job, Guid wbsUid, string code, WbsDetailFactory factory) : base(job, factory)
		{
			SetColumnValueDirect("WbsUID", wbsUid);
			SetColumnValueDirect("Code", code);
		}

		protected internal WbsDetail(Job job, object[] columnValues, WbsDetailFactory factory) : base(job, columnValues, factory)
		{
		}

		public Wbs Wbs
		{
			get { return WbsFactory.GetFactory().GetWbs(mJob, WbsUID); }
		}

		#region Hierarchy

		public WbsDetail ParentDetail
		{
			// An empty ParentUID marks a top-level detail and yields null without a lookup.
			get { return ParentUID == Guid.Empty ? null : WbsDetailFactory.GetFactory().GetWbsDetail(mJob, ParentUID); }
		}

		public override BusinessObject Parent
		{
			get { return ParentDetail; }
			// Setting null clears ParentUID to Guid.Empty, which turns the detail into a top-level
			// one.
			set { ParentUID = value == null ? Guid.Empty : value.UID; }
		}

		public ArrayList Children
		{
			// Live children are the rows whose ParentUID is this detail's UID; a new ArrayList is
			// built on every read.
			get { return new ArrayList(mFactory.GetBusinessObjects(mJob, "ParentUID", UID).OfType<WbsDetail>().Where(d => !d.IsDeleted).ToArray()); }
		}

		public bool HasChildren
		{
			// Builds the full child list only to count it.
			get { return Children.Count > 0; }
		}

		/// <summary>1 for a top-level detail, one more for each level below.</summary>
		public int HierarchyLevel
		{
			get
			{
				// Walks up one parent per level; for example, a detail under a detail under a
				// top-level one gives 1 + 1 + 1 = 3.
				WbsDetail parent = ParentDetail;
				return parent == null ? 1 : parent.HierarchyLevel + 1;
			}
		}

		ICollapsibleItem ICollapsibleItem.ParentCollapsibleItem
		{
			get { return ParentDetail; }
		}

		/// <summary>
		/// Kept in memory only, with no column behind it; it starts as true.
		/// </summary>
		public bool IsVisible { get; set; } = true;

		/// <summary>Sorts each detail after its parent; codes compare part by part with the WBS's separator.</summary>
		[DatabaseColumn("HiddenSort", SqlDbType.NVarChar, 1000, IsDatabaseColumn = false)]
		public string HiddenSort
		{
			get
			{
				Wbs wbs = Wbs;
				// Without a WBS, the separator is passed as null; a null sortable code becomes an
				// empty string so that the concatenation below still works.
				string sortableCode = HiddenSortHelper.GetNonNumericSortableCode(Code, wbs == null ? null : wbs.HierarchySeparator) ?? string.Empty;
				WbsDetail parent = ParentDetail;
				// Puts the parent's whole key in front, separated by a space. For example, codes 1
				// and 1.2 give the sortable form of 1, a space, then the sortable form of 1.2, so
				// each child sorts right after its parent.
				return parent == null ? sortableCode : parent.HiddenSort + " " + sortableCode;
			}
		}

		#endregion

		#region Utilization

		/// <summary>Cost items are assigned to this detail.</summary>
		[DatabaseColumn("IsUtilized", SqlDbType.Bit, 1, IsDatabaseColumn = false, IsReadOnly = true, IsDisplayedInLookUpEdit = false)]
		public bool IsUtilized
		{
			// True as soon as one non-deleted assignment refers to this detail's UID.
			get { return WbsDetailAssignmentFactory.GetFactory().GetBusinessObjects(mJob, "WbsDetailUID", UID).OfType<WbsDetailAssignment>().Any(a => !a.IsDeleted); }
		}

		/// <summary>Cost items are assigned to this detail or to one below it.</summary>
		[DatabaseColumn("IsUtilizedByCbsRecursive", SqlDbType.Bit, 1, IsDatabaseColumn = false, IsReadOnly = true, IsDisplayedInLookUpEdit = false)]
		public bool IsUtilizedByCbsRecursive
		{
			// Checks this detail first and stops if it is utilized; otherwise it recurses into
			// each child until one of them is utilized.
			get { return IsUtilized || Children.OfType<WbsDetail>().Any(d => d.IsUtilizedByCbsRecursive); }
		}

		#endregion

		public override bool IsColumnReadOnly(string columnName, InputSource inputSource)
		{
			// A rolled-up quantity comes from the items that roll up; it is not typed in.
			if (columnName == "Quantity" && IsQuantityRolledUp)
			{
				return true;
			}
			// Every other column, and Quantity while it is not rolled up, follows the base rule.
			return base.IsColumnReadOnly(columnName, inputSource);
		}

		public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
		{
			// Maps the WBS to the target job through the WBS's own like-instance lookup by Code,
			// then takes the first detail of that WBS with the same Code. The result is null when
			// the WBS has no match in that job.
			Wbs wbs = Wbs == null ? null : (Wbs)Wbs.GetLikeInstance(job, null);
			return wbs == null ? null : mFactory.GetBusinessObjects(job, "WbsUID", wbs.UID).OfType<WbsDetail>().FirstOrDefault(d => d.Code == Code);
		}

		public override string ToString()
		{
			return Code;
		}

		#region Database Columns

		[DatabaseColumn("WbsUID", SqlDbType.UniqueIdentifier, 16, FactoryName = WbsFactory.ASSEMBLY_AND_CLASS_NAME, IsOwner = true, IsReadOnly = true, IsNullAllowed = false)]
		public Guid WbsUID
		{
			get { return GetColumnGuid("WbsUID"); }
			set { SetColumnValueDirect("WbsUID", value); }
		}

		[DatabaseColumn("Code", SqlDbType.NVarChar, 50, HumanReadableIndex = 0f, IsDisplayField = true, IsUniqueDescriptor = true, IsNullAllowed = false)]
		public string Code
		{
			get { return GetColumnString("Code"); }
			set { SetColumnValueDirect("Code", value); }
		}

		[DatabaseColumn("Description", SqlDbType.NVarChar, 300, HumanReadableIndex = 1f)]
		public string Description
		{
			get { return GetColumnString("Description"); }
			set { SetColumnValueDirect("Description", value); }
		}

		[DatabaseColumn("ParentUID", SqlDbType.UniqueIdentifier, 16, FactoryName = WbsDetailFactory.ASSEMBLY_AND_CLASS_NAME)]
		public Guid ParentUID
		{
			get { return GetColumnGuid("ParentUID"); }
			set { SetColumnValueDirect("ParentUID", value); }
		}

		[DatabaseColumn("IsQuantityRolledUp", SqlDbType.Bit, 1, HumanReadableIndex = 2f)]
		public bool IsQuantityRolledUp
		{
			get { return GetColumnBool("IsQuantityRolledUp"); }
			set { SetColumnValueDirect("IsQuantityRolledUp", value); }
		}

		[DatabaseColumn("QuantityRollUpUID", SqlDbType.UniqueIdentifier, 16, FactoryName = QuantityRollUpFactory.ASSEMBLY_AND_CLASS_NAME, HumanReadableIndex = 2.1f)]
		public Guid QuantityRollUpUID
		{
			get { return GetColumnGuid("QuantityRollUpUID"); }
			set { SetColumnValueDirect("QuantityRollUpUID", value); }
		}

		public QuantityRollUp QuantityRollUp
		{
			// Null when QuantityRollUpUID is empty, through GetQuantityRollUp.
			get { return QuantityRollUpFactory.GetFactory().GetQuantityRollUp(mJob, QuantityRollUpUID); }
		}

		[DatabaseColumn("Quantity", SqlDbType.Float, 8, HumanReadableIndex = 2.2f, DecimalPrecision = TalvoNix.UserInterface.DecimalPrecision.Quantity, SummaryFormat = "{0:n}")]
		[ViewDependentColumn("Quantity", ViewDependency.UnitOfMeasure)]
		public Quantity Quantity
		{
			get { return GetColumnQuantity("Quantity"); }
			set { SetColumnValueDirect("Quantity", value); }
		}

		[DatabaseColumn("UnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.UnitConversionServices.UnitOfMeasureFactory", HumanReadableIndex = 2.3f, IsUnitOfMeasureColumn = true)]
		public override Guid UnitOfMeasureUID
		{
			get { return GetColumnGuid("UnitOfMeasureUID"); }
			set { SetColumnValueDirect("UnitOfMeasureUID", value); }
		}

		#endregion
	}
}
