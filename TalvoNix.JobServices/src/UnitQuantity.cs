using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace TalvoNix.JobServices
{
	[Serializable]
	public class UnitQuantity : Quantity
	{
		public static readonly UnitQuantity Zero = new UnitQuantity(null);

		public UnitQuantity(BusinessObject bo)
			: base(bo)
		{
		}

		public UnitQuantity(BusinessObject bo, double value, ViewDependentValueType valueType)
			: base(bo, value, valueType)
		{
		}

		public UnitQuantity(BusinessObject bo, UnitQuantity other)
			: base(bo, other)
		{
		}

		protected UnitQuantity(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		protected UnitQuantity(BusinessObject bo, double value, ViewDependentValueType valueType, object context)
			: base(bo, value, valueType, context)
		{
		}

		public override bool IsUnitValue
		{
			get { return true; }
		}

		//This method is used to get the Ability to 
		//"convert" items of type UnitQuantity to other items of type Quantity
		public virtual Quantity CreateDefaultQuantity()
		{
			return new Quantity(this.ParentObject);
		}

		/// <summary>
		/// An object that is already per-unit has no default per-unit form.
		/// </summary>
		public override UnitQuantity CreateDefaultUnitQuantity()
		{
			throw new InvalidOperationException("Method is not supported");
		}

		public new UnitQuantity Add(UnitQuantity other)
		{
			return (UnitQuantity)base.Add(other);
		}

		public new UnitQuantity Subtract(UnitQuantity other)
		{
			return (UnitQuantity)base.Subtract(other);
		}

		public override void ApplyFactor(double factor, bool ignoreIsUnit)
		{
			if (ignoreIsUnit)
			{
				base.ApplyFactor(factor, ignoreIsUnit);
			}
			else
			{
				// A per-unit value moves opposite to the factor, so it is divided: a factor of 4
				// turns 10 into 2.5. Only ignoreIsUnit scales it like a plain quantity.
				this.mValue /= factor;
			}
		}

		public static UnitQuantity operator +(UnitQuantity uq1, UnitQuantity uq2)
		{
			return (UnitQuantity)((Quantity)uq1 + (Quantity)uq2);
		}

		public static UnitQuantity operator -(UnitQuantity uq1, UnitQuantity uq2)
		{
			return (UnitQuantity)((Quantity)uq1 - (Quantity)uq2);
		}

		public static double operator *(UnitQuantity uq, Quantity q)
		{
			// A null operand yields 0.0 instead of throwing.
			if (uq == null || q == null)
			{
				return 0.0;
			}
			// Two per-unit values are rejected before units are compared, so the product is always
			// per-unit times total.
			if (q.IsUnitValue)
			{
				throw new ArgumentException("Arguments of the wrong types");
			}
			else if (!uq.IsCompatible(q))
			{
				throw new ArgumentException("Units of measure of different measurement types");
			}

			return uq.mValue * q.mValue;
		}

		//An odd discovery, but I can use the same operator overload as above,
		//since multiplication is commutative.  I have to explicitly state it,
		//though, because I can't have * in one order as double and the other 
		//order as Quantity.
		public static double operator *(Quantity q, UnitQuantity uq)
		{
			return uq * q;
		}

		//Create a multiplication method that accepts the left operand of type UnitQuantity
		//and the right operand a double, because it wouldn't legitimately create a
		//UnitQuantity loop.  I could do the same with the Quantity overload, though
		//it would produce a Quantity, not a UnitQuantity.
		public static UnitQuantity operator *(UnitQuantity uq, double value)
		{
			UnitQuantity _q = null;
			if (uq != null)
			{
				// Works on a clone so the operand is unchanged. A null operand gives null.
				_q = (UnitQuantity)uq.Clone();
				_q.mValue *= value;
			}
			return _q;
		}

		//The previous overload obviously requires one for the other order
		public static UnitQuantity operator *(double value, UnitQuantity uq)
		{
			return uq * value;
		}

		//Create a division method that accepts the left operand of type UnitQuantity
		//and the right operand a double, because it wouldn't legitimately create a
		//UnitQuantity loop.  I could do the same with the Quantity overload, though
		//it would produce a Quantity, not a UnitQuantity.
		public static UnitQuantity operator /(UnitQuantity uq, double value)
		{
			UnitQuantity _q = null;
			if (uq != null)
			{
				_q = (UnitQuantity)uq.Clone();
				// Dividing by zero gives infinity or NaN, with no exception.
				_q.mValue /= value;
			}
			return _q;
		}

		/********************Notice the Significant Difference Here*******************/
		//However, with division is not commutative, it cannot switch places, because
		//it has to return the divided quantity--in this case Quantity.
		public static Quantity operator /(double value, UnitQuantity uq)
		{
			Quantity _q = null;
			if (uq != null)
			{
				_q = uq.CreateDefaultQuantity();
				// The result is a plain Quantity with this object's parent. For example, 12 / 3
				// gives 4. A zero uq value gives infinity or NaN, not an exception.
				_q.mValue = value / uq.mValue;
			}
			return _q;
		}
	}
}
