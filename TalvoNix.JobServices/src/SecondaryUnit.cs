/*
 * Gives a parent business object a second unit of measure by acting as a proxy. The two unit
 * properties read and write the parent's SecondaryUnitOfMeasureUID and
 * AlternateSecondaryUnitOfMeasureUID columns through the parent factory's column info, so this
 * object holds no unit values of its own. Each instance is bound to a parent at construction, and
 * that parent is the only object reported as linked for units.
 */
using System;
using System.Collections;
using System.Data;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// Summary description for SecondaryUnit.
	/// </summary>
	public class SecondaryUnit : BusinessObject
	{
		// This allows the BusinessObject to point to the unit of measure of a different entity. It uses the rate columns from the parent.
		internal BusinessObject mParentObject;

		/// <summary>
		/// This form leaves mParentObject null; SecondaryUnitFactory.Initialize passes such an
		/// instance to Init.
		/// </summary>
		internal SecondaryUnit()
		{
		}

		public SecondaryUnit(BusinessObject parentObject) : base(parentObject.JobAttachedTo, SecondaryUnitFactory.GetFactory())
		{
			mParentObject = parentObject;
		}

		[DatabaseColumn("UnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.UnitConversionServices.UnitOfMeasureFactory", IsUnitOfMeasureColumn = true, IsDatabaseColumn = false)]
		public override Guid UnitOfMeasureUID
		{
			get
			{
				return (Guid) mParentObject.GetPropertyValue(mParentObject.Factory.GetColumnInfo("SecondaryUnitOfMeasureUID"));
			}
			set
			{
				mParentObject.Factory.GetColumnInfo("SecondaryUnitOfMeasureUID").SetPropertyOnBusinessObject(mParentObject, value);
			}
		}

		[DatabaseColumn("AlternateUnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.UnitConversionServices.UnitOfMeasureFactory", IsDatabaseColumn = false)]
		public override Guid AlternateUnitOfMeasureUID
		{
			get
			{
				return (Guid) mParentObject.GetPropertyValue(mParentObject.Factory.GetColumnInfo("AlternateSecondaryUnitOfMeasureUID"));
			}
			set
			{
				mParentObject.Factory.GetColumnInfo("AlternateSecondaryUnitOfMeasureUID").SetPropertyOnBusinessObject(mParentObject, value);
			}
		}

		protected override ArrayList GetUnitOfMeasureLinkedObjects()
		{
			return new ArrayList(new object[] { mParentObject });
		}
	}
}
