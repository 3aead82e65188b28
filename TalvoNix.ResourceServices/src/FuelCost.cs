/*
 * Holds a fuel type with its unit cost, the unit of measure and currency that cost is expressed
 * in, and the account it is charged to. Each value is read and written as a column through the
 * base object. Type is the unique, non-null key that GetLikeInstance uses to find the matching
 * record in another job.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;

using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.UserInterface;

namespace TalvoNix.ResourceServices
{
	/// <summary>
	/// A kind of fuel and its unit cost (per its unit of measure), costed to its account.
	/// </summary>
	[Serializable]
	public class FuelCost : BusinessObject
	{
		protected internal FuelCost()
		{
		}

		/// <summary>
		/// A new fuel cost gets only its Type; the other columns stay unset until assigned.
		/// </summary>
		protected internal FuelCost(Job job, string type, FuelCostFactory factory) : base(job, factory)
		{
			SetColumnValueDirect("Type", type);
		}

		protected internal FuelCost(Job job, object[] columnValues, FuelCostFactory factory) : base(job, columnValues, factory)
		{
		}

		/// <summary>The FuelCost with the same Type in the given job.</summary>
		public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
		{
			// A deleted record has no counterpart and yields null; otherwise the lookup goes by
			// Type.
			return IsDeleted ? null : mFactory.GetBusinessObject(job, "Type", Type);
		}

		public override string ToString()
		{
			// Never null, so an unset Type shows as an empty string.
			return Type ?? string.Empty;
		}

		[DatabaseColumn("Type", SqlDbType.NVarChar, 50, HumanReadableIndex = 0, IsNullAllowed = false, IsUnique = true, IsDisplayField = true, IsUniqueDescriptor = true)]
		public string Type
		{
			get { return GetColumnString("Type"); }
			set { SetColumnValueDirect("Type", value); }
		}

		/// <summary>
		/// Marked as a unit value that depends on the unit of measure and currency columns below,
		/// so it is a cost per one unit, displayed as currency.
		/// </summary>
		[DatabaseColumn("Cost", SqlDbType.Float, 8, HumanReadableIndex = 1, FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("Cost", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
		public UnitQuantity Cost
		{
			get { return GetColumnUnitQuantity("Cost"); }
			set { SetColumnValueDirect("Cost", value); }
		}

		[DatabaseColumn("UnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 2, FactoryName = "TalvoNix.UnitConversionServices.UnitOfMeasureFactory", IsUnitOfMeasureColumn = true)]
		public override Guid UnitOfMeasureUID
		{
			get { return GetColumnGuid("UnitOfMeasureUID"); }
			set { SetColumnValueDirect("UnitOfMeasureUID", value); }
		}

		[DatabaseColumn("CurrencyUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 3, FactoryName = "TalvoNix.UnitConversionServices.CurrencyFactory", IsCurrencyColumn = true)]
		public override Guid CurrencyUID
		{
			get { return GetColumnGuid("CurrencyUID"); }
			set { SetColumnValueDirect("CurrencyUID", value); }
		}

		[DatabaseColumn("AccountUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 4, FactoryName = "TalvoNix.DataFoundationServices.AccountFactory")]
		public Guid AccountUID
		{
			get { return GetColumnGuid("AccountUID"); }
			set { SetColumnValueDirect("AccountUID", value); }
		}
	}
}
