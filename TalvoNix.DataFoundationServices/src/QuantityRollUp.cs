using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using TalvoNix.JobServices;
using TalvoNix.UnitConversionServices;

namespace TalvoNix.DataFoundationServices
{
	/// <summary>
	/// A quantity roll-up: items (cost items, employments) that name it add their quantities to
	/// the item that rolls up through it. Roll-ups nest: a child roll-up's quantities add to its
	/// parent's, converted to the parent's unit.
	/// </summary>
	[Serializable]
	public class QuantityRollUp : BusinessObject
	{
		protected internal QuantityRollUp()
		{
		}

		protected internal QuantityRollUp(Job job, string code, QuantityRollUpFactory factory) : base(job, factory)
		{
			SetColumnValueDirect("Code", code);
		}

		protected internal QuantityRollUp(Job job, object[] columnValues, QuantityRollUpFactory factory) : base(job, columnValues, factory)
		{
		}

		/// <summary>
		/// Whether the item rolls up through this roll-up: it names this roll-up and its unit can
		/// be added to the roll-up's unit.
		/// </summary>
		public bool CanRollUp(IQuantityRollUpItem item)
		{
			return item != null && item.QuantityRollUpUID == UID && Account.CanContributeQuantity(UnitOfMeasure, item.UnitOfMeasure);
		}

		/// <summary>The roll-ups directly under this one.</summary>
		public IEnumerable<QuantityRollUp> Children
		{
			get { return mFactory.GetBusinessObjects(mJob, "ParentUID", UID).OfType<QuantityRollUp>().Where(r => !r.IsDeleted).ToArray(); }
		}

		public QuantityRollUp ParentQuantityRollUp
		{
			get { return ParentUID == Guid.Empty ? null : QuantityRollUpFactory.GetFactory().GetQuantityRollUp(mJob, ParentUID); }
		}

		public override BusinessObject Parent
		{
			get { return ParentQuantityRollUp; }
			set { ParentUID = value == null ? Guid.Empty : value.UID; }
		}

		public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
		{
			return mFactory.GetBusinessObject(job, "Code", Code);
		}

		public override string ToString()
		{
			return Code;
		}

		[DatabaseColumn("Code", SqlDbType.NVarChar, 50, HumanReadableIndex = 0f, IsDisplayField = true, IsUnique = true, IsUniqueDescriptor = true, IsNullAllowed = false)]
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

		[DatabaseColumn("UnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.UnitConversionServices.UnitOfMeasureFactory", HumanReadableIndex = 2f, IsUnitOfMeasureColumn = true, IsNullAllowed = false)]
		public override Guid UnitOfMeasureUID
		{
			get { return GetColumnGuid("UnitOfMeasureUID"); }
			set { SetColumnValueDirect("UnitOfMeasureUID", value); }
		}

		[DatabaseColumn("ParentUID", SqlDbType.UniqueIdentifier, 16, FactoryName = QuantityRollUpFactory.ASSEMBLY_AND_CLASS_NAME, HumanReadableIndex = 3f)]
		public Guid ParentUID
		{
			get { return GetColumnGuid("ParentUID"); }
			set { SetColumnValueDirect("ParentUID", value); }
		}
	}
}
