/*
 * A quantity that stores one number (the stored value) and converts it to and from normal and
 * display units, using the unit-of-measure provider of its owning business object. Values enter
 * through the constructors, or by copying or arithmetic, and are kept only in stored form. The
 * Value and DisplayValue properties convert on each read. Serialization saves the owner as job
 * code, table name and UID strings; ParentObject turns these back into the object later, once the
 * job is loaded. Arithmetic and comparison check both the unit-value kind and unit compatibility
 * before mixing stored values.
 */
using System;
using System.Collections.Specialized;
using System.Runtime.Serialization;
using TalvoNix.UnitConversionServices;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices {
	[Serializable]
	public class Quantity : IViewDependentValue, ICloneable, ISerializable, IDisposable, IComparable {
		/// <summary>
		/// Shared instance with no owner, so every conversion through it leaves values unchanged.
		/// </summary>
		public static readonly Quantity Zero = new Quantity(null);

		public Quantity(BusinessObject bo) {
			mBusinessObject = bo;
			mValue = 0;
		}

		public Quantity(BusinessObject bo, double value, ViewDependentValueType valueType) {
			mBusinessObject = bo;
			// The value passes through GetStoredValue; for example, a Normal value of 2 with unit
			// factor 1000 is stored as 2000 for a non-unit quantity.
			mValue = GetStoredValue(value, valueType);
		}

		public Quantity(BusinessObject bo, Quantity other) {
			if (other == null) {
				mBusinessObject = bo;
				mValue = 0;
			}
			else {
				// The check runs before the owner is set, but IsUnitValue does not depend on the
				// owner.
				if (IsUnitValue != other.IsUnitValue) throw new ArgumentException("Argument of the wrong type");
				mBusinessObject = bo;
				// Compatibility is judged against the new owner's provider. When the units match,
				// the raw stored value is copied; otherwise the other's normal value is converted
				// into this owner's units.
				if (IsCompatible(other)) mValue = other.mValue;
				else mValue = GetStoredValue(other.Value, ViewDependentValueType.Normal);
			}
		}

		protected Quantity(BusinessObject bo, double value, ViewDependentValueType valueType, object context) {
			// Runs before the owner and value are set, so an override sees neither; GetStoredValue
			// then uses whatever provider the subclass has prepared.
			PreConstructor(context);
			mBusinessObject = bo;
			mValue = GetStoredValue(value, valueType);
		}

		protected virtual void PreConstructor(object context) {
		}

		protected Quantity(SerializationInfo info, StreamingContext context) {
			mValue = info.GetDouble("value");
			mBusinessObject = null;
			string jobCode = info.GetString("jobCode");
			// A null job code means the owner was not recorded, so the quantity stays ownerless
			// with no pending lookup.
			if (jobCode == null) return;
			mSerializedBusinessObject = new ListDictionary();
			mSerializedBusinessObject["jobCode"] = jobCode;
			mSerializedBusinessObject["tableName"] = info.GetString("tableName");
			mSerializedBusinessObject["businessObjectUID"] = info.GetString("businessObjectUID");
		}

		#region ISerializable Members

		public virtual void GetObjectData(SerializationInfo info, StreamingContext context) {
			info.AddValue("value", mValue);
			if (mBusinessObject != null) {
				info.AddValue("jobCode", mBusinessObject.JobAttachedTo.Code);
				info.AddValue("tableName", mBusinessObject.Factory.TableName);
				info.AddValue("businessObjectUID", mBusinessObject.UID.ToString());
			}
			else if (mSerializedBusinessObject != null) {
				info.AddValue("jobCode", (string)mSerializedBusinessObject["jobCode"]);
				info.AddValue("tableName", (string)mSerializedBusinessObject["tableName"]);
				info.AddValue("businessObjectUID", (string)mSerializedBusinessObject["businessObjectUID"]);
			}
			else {
				// Reached when the owner was never resolved and no saved keys exist; the null job
				// code written here makes the deserializing constructor skip owner restoration.
				LogManager.Log(Level.Critical, "mBusinessObject is null and mSerializedBusinessObject is null");
				info.AddValue("jobCode", (string)null);
				info.AddValue("tableName", (string)null);
				info.AddValue("businessObjectUID", (string)null);
			}
		}

		#endregion

		#region ICloneable Members

		public virtual object Clone() {
			// This is a shallow copy, so the clone shares the owner reference and any pending
			// serialized-owner dictionary.
			return MemberwiseClone();
		}

		public virtual IViewDependentValue Clone(double newStoredValue) {
			Quantity qty = (Quantity)Clone();
			qty.mValue = newStoredValue;
			return qty;
		}

		public virtual IViewDependentValue Clone(BusinessObject newParent, bool force) {
			// With force set, the compatibility check is skipped and the stored value is reused as
			// is, even if the new owner's units differ.
			if (force || IsCompatible(newParent)) {
				Quantity qty = (Quantity)Clone();
				qty.mBusinessObject = newParent;
				return qty;
			}
			throw new ArgumentException("Different measurement types.");
		}

		#endregion

		#region IComparable Members

		public virtual int CompareTo(object obj) {
			// Unlike the == operator, this throws on incompatible units instead of returning
			// false, and it compares exactly, with no tolerance.
			if (obj == null || ((Quantity)obj).IsUnitValue != IsUnitValue || !IsCompatible((Quantity)obj))
				throw new ArgumentException("Argument of the wrong type");
			return mValue.CompareTo(((Quantity)obj).mValue);
		}

		#endregion

		// Copy from the given quantity (without copying the owner) 
		public void CopyFrom(Quantity other) {
			if (other == this) {
				return;
			}
			if (other == null) {
				mValue = 0;
				return;
			}
			// Units are not compared here, so the raw stored value is copied even if the two
			// owners use different units.
			if (other.IsUnitValue == IsUnitValue) {
				mValue = other.mValue;
			}
			else {
				throw new ArgumentException("Argument of the wrong type");
			}
		}

		public void Reset() {
			mValue = 0;
		}

		public Quantity Add(Quantity other) {
			if (other.IsUnitValue != IsUnitValue) {
				throw new ArgumentException("Argument of the wrong type.");
			}
			if (!IsCompatible(other)) {
				throw new ArgumentException("Different measurement types.");
			}
			// Mutates and returns this instance; the + and - operators clone first so their
			// operands stay unchanged.
			mValue += other.mValue;
			return this;
		}

		public Quantity Subtract(Quantity other) {
			if (other.IsUnitValue != IsUnitValue) {
				throw new ArgumentException("Argument of the wrong type.");
			}
			if (!IsCompatible(other)) {
				throw new ArgumentException("Different measurement types.");
			}
			mValue -= other.mValue;
			return this;
		}

		/// <summary>
		/// Any missing piece counts as compatible: a null argument, no provider of this quantity's
		/// own, or no unit on either side. Otherwise the unit names or the measurement-type names
		/// must match.
		/// </summary>
		public virtual bool IsCompatible(BusinessObject bo) {
			if (bo == null) {
				return true;
			}
			BusinessObject umProvider = UnitOfMeasureProvider;
			if (umProvider == null) {
				return true;
			}
			UnitOfMeasure tmpUOM = bo.UnitOfMeasure;
			if (tmpUOM == null) {
				return true;
			}
			UnitOfMeasure uom = umProvider.UnitOfMeasure;
			return uom == null || uom.Name == tmpUOM.Name || uom.MeasurementType.Name == tmpUOM.MeasurementType.Name;
		}

		public bool IsCompatible(Quantity other) {
			// Passes the other quantity's provider, whose UnitOfMeasure is then compared with this
			// provider's.
			return IsCompatible(other.UnitOfMeasureProvider);
		}

		[NonSerialized]
		private BusinessObject mBusinessObject;
		[NonSerialized]
		private ListDictionary mSerializedBusinessObject;

		public BusinessObject ParentObject {
			get {
				// Lookup is attempted only on a business-object thread and is retried on each
				// access until it succeeds; on success the saved keys are dropped.
				if (mBusinessObject == null && mSerializedBusinessObject != null && BusinessObjectFactory.IsBusinessObjectThread) {
					string jobCode = (string)mSerializedBusinessObject["jobCode"];
					string tableName = (string)mSerializedBusinessObject["tableName"];
					Guid uid = new Guid((string)mSerializedBusinessObject["businessObjectUID"]);
					Job parentJob = JobFactory.GetFactory().GetJob(jobCode);
					if (parentJob != null && parentJob.IsLoaded) {
						BusinessObjectFactory bof = BusinessObjectManager.Instance.GetFactory(tableName);
						if (bof != null) {
							BusinessObject parent = bof.GetBusinessObject(parentJob, uid);
							if (parent != null) {
								mBusinessObject = parent;
								mSerializedBusinessObject = null;
							}
						}
					}
				}
				return mBusinessObject;
			}
		}

		public virtual double Value {
			// Stored to normal; for a non-unit quantity this divides by the unit factor, and for a
			// unit quantity it multiplies.
			get { return GetNormalValue(mValue, ViewDependentValueType.Stored); }
		}

		public virtual double DisplayValue {
			get { return GetDisplayValue(mValue, ViewDependentValueType.Stored); }
		}

		public virtual double StoredValue {
			get { return mValue; }
		}

		public virtual void ApplyFactor(double factor, bool ignoreIsUnit) {
			// Scales the stored value directly; in this class the ignoreIsUnit flag is not
			// consulted.
			mValue *= factor;
		}

		protected virtual BusinessObject UnitOfMeasureProvider {
			get {
				if (ParentObject != null) {
					return ParentObject.DefaultUnitOfMeasureProvider;
				}
				return null;
			}
		}

		public static double GetStoredValue(double value, BusinessObject umProvider, bool isUnitValue, ViewDependentValueType valueType) {
			// Zero is returned unchanged under any unit. A Stored valueType matches neither
			// branch, so the value passes through.
			if (value != 0) {
				UnitOfMeasure uom = null;
				if (valueType == ViewDependentValueType.Normal) {
					if (umProvider != null) {
						uom = umProvider.UnitOfMeasure;
					}
				}
				else if (valueType == ViewDependentValueType.Display || valueType == ViewDependentValueType.Entered) {
					if (umProvider != null) {
						uom = umProvider.DisplayedUnitOfMeasure;
					}
				}
				if (uom != null) {
					// Unit values convert inversely: a unit value of 3 with factor 1000 is stored
					// as 0.003.
					value = isUnitValue ? (value / uom.Factor) : (value * uom.Factor);
				}
			}
			return value;
		}

		public static double GetNormalValue(double value, BusinessObject umProvider, bool isUnitValue, ViewDependentValueType valueType) {
			if (value != 0) {
				if (valueType == ViewDependentValueType.Stored) {
					if (umProvider != null) {
						UnitOfMeasure uom = umProvider.UnitOfMeasure;
						if (uom != null) {
							value = isUnitValue ? (value * uom.Factor) : (value / uom.Factor);
						}
					}
				}
				else if (valueType == ViewDependentValueType.Display || valueType == ViewDependentValueType.Entered) {
					// Display and Entered go through stored form: display 5 with display factor 10
					// becomes stored 50, then normal 50/1000 = 0.05 under normal factor 1000.
					value = GetStoredValue(value, umProvider, isUnitValue, ViewDependentValueType.Display);
					value = GetNormalValue(value, umProvider, isUnitValue, ViewDependentValueType.Stored);
				}
			}
			return value;
		}

		public static double GetDisplayValue(double value, BusinessObject umProvider, bool isUnitValue, ViewDependentValueType valueType) {
			if (value != 0) {
				if (valueType == ViewDependentValueType.Normal) {
					// Normal goes to stored and then to display; Display and Entered inputs match
					// no branch and are returned as given.
					value = GetStoredValue(value, umProvider, isUnitValue, ViewDependentValueType.Normal);
					value = GetDisplayValue(value, umProvider, isUnitValue, ViewDependentValueType.Stored);
				}
				else if (valueType == ViewDependentValueType.Stored) {
					if (umProvider != null) {
						UnitOfMeasure uom = umProvider.DisplayedUnitOfMeasure;
						if (uom != null) {
							value = isUnitValue ? (value * uom.Factor) : (value / uom.Factor);
						}
					}
				}
			}
			return value;
		}

		protected double GetStoredValue(double value, ViewDependentValueType valueType) {
			// This short-circuit skips evaluating UnitOfMeasureProvider, which may trigger owner
			// resolution.
			if (value == 0) {
				return value;
			}
			return GetStoredValue(value, UnitOfMeasureProvider, IsUnitValue, valueType);
		}

		protected double GetNormalValue(double value, ViewDependentValueType valueType) {
			if (value == 0) {
				return value;
			}
			return GetNormalValue(value, UnitOfMeasureProvider, IsUnitValue, valueType);
		}

		protected double GetDisplayValue(double value, ViewDependentValueType valueType) {
			if (value == 0) {
				return value;
			}
			return GetDisplayValue(value, UnitOfMeasureProvider, IsUnitValue, valueType);
		}

		public override bool Equals(object obj) {
			Quantity other = obj as Quantity;
			// Requires the same resolved owner, the exact runtime type and exactly equal stored
			// values, which is stricter than the tolerant == operator.
			return other != null && Equals(ParentObject, other.ParentObject) && Equals(GetType(), other.GetType()) && mValue == other.mValue;
		}

		public override int GetHashCode() {
			return base.GetHashCode();
		}

		public const string ToStringErrorResult = "[Could not retrieve value]";

		public override string ToString() {
			// Without a resolvable owner no display unit is known, so a fixed text is returned
			// instead of an unconverted number.
			if (ParentObject != null) {
				return DisplayValue.ToString();
			}
			return ToStringErrorResult;
		}

		public string ToString(string format) {
			if (ParentObject != null) {
				return DisplayValue.ToString(format);
			}
			return ToStringErrorResult;
		}

		public string ToString(string format, IFormatProvider formatProvider) {
			if (ParentObject != null) {
				return DisplayValue.ToString(format, formatProvider);
			}
			return ToStringErrorResult;
		}

		public void Dispose() {
			// Only releases owner references; the stored value stays usable.
			mBusinessObject = null;
			mSerializedBusinessObject = null;
		}

		#region Unary plus / minus

		public virtual bool IsUnitValue {
			get { return false; }
		}

		public virtual UnitQuantity CreateDefaultUnitQuantity() {
			// Used by double / Quantity so that the reciprocal shares this quantity's owner.
			return new UnitQuantity(ParentObject);
		}

		public static Quantity operator -(Quantity q) {
			Quantity retval = null;
			if (q != null) {
				retval = (Quantity)q.Clone();
				retval.mValue = -retval.mValue;
			}
			return retval;
		}

		#endregion

		#region Quantity and quantity

		public static Quantity operator +(Quantity q1, Quantity q2) {
			// A null operand acts as absent rather than zero; the result is a clone of the other
			// side, or null if both are null.
			if (q1 == null && q2 == null) return null;
			if (q1 != null && q2 == null) return (Quantity)q1.Clone();
			if (q1 == null && q2 != null) return (Quantity)q2.Clone();
			return ((Quantity)q1.Clone()).Add(q2);
		}

		public static Quantity operator -(Quantity q1, Quantity q2) {
			if (q1 == null && q2 == null) return null;
			if (q1 != null && q2 == null) return (Quantity)q1.Clone();
			// Null minus q becomes the negation of q, a clone with its stored value sign-flipped.
			if (q1 == null && q2 != null) return -q2;
			return ((Quantity)q1.Clone()).Subtract(q2);
		}

		public static Quantity operator *(Quantity q, double value) {
			Quantity retval = null;
			if (q != null) {
				retval = (Quantity)q.Clone();
				retval.mValue *= value;
			}
			return retval;
		}

		public static Quantity operator *(double value, Quantity q) {
			return q * value;
		}

		public static double operator /(Quantity q1, Quantity q2) {
			if (q1 != null && q2 != null) {
				// With compatible units the stored values share a scale and are divided directly;
				// otherwise both are first converted to normal values. A null operand yields 0.
				return q1.IsCompatible(q2) ? q1.mValue / q2.mValue : q1.Value / q2.Value;
			}
			return 0;
		}

		public static Quantity operator /(Quantity q, double value) {
			Quantity retval = null;
			if (q != null) {
				retval = (Quantity)q.Clone();
				retval.mValue /= value;
			}
			return retval;
		}

		public static UnitQuantity operator /(double value, Quantity q) {
			UnitQuantity retval = null;
			if (q != null) {
				retval = q.CreateDefaultUnitQuantity();
				// Stored values are used: 10 divided by a stored value of 4 gives a UnitQuantity
				// storing 2.5.
				retval.mValue = value / q.mValue;
			}
			return retval;
		}

		public static bool operator ==(Quantity q1, Quantity q2) {
			// The object casts avoid calling this operator again recursively.
			if ((object)q1 == null && (object)q2 == null) return true;
			if ((object)q1 == null || (object)q2 == null) return false;
			if (q1.IsUnitValue == q2.IsUnitValue)
				return q1.IsCompatible(q2) && Math.Abs(q1.mValue - q2.mValue) < 0.00000001;
			throw new ArgumentException("Arguments of different types.");
		}

		public static bool operator !=(Quantity q1, Quantity q2) {
			return !(q1 == q2);
		}

		public static bool operator >(Quantity q1, Quantity q2) {
			if ((object)q1 == null && (object)q2 == null) return false;
			// Null sorts below any non-null quantity, and the matching rule holds in operator <.
			if ((object)q1 == null) return false;
			if ((object)q2 == null) return true;
			if (q1.IsUnitValue == q2.IsUnitValue)
				return q1.IsCompatible(q2) && q1.mValue - q2.mValue > 0.00000001;
			throw new ArgumentException("Arguments of different types.");
		}

		public static bool operator <(Quantity q1, Quantity q2) {
			if ((object)q1 == null && (object)q2 == null) return false;
			if ((object)q1 == null) return true;
			if ((object)q2 == null) return false;
			if (q1.IsUnitValue == q2.IsUnitValue)
				return q1.IsCompatible(q2) && q2.mValue - q1.mValue > 0.00000001;
			throw new ArgumentException("Arguments of different types.");
		}

		public static bool operator >=(Quantity q1, Quantity q2) { return q1 > q2 || q1 == q2; }
		public static bool operator <=(Quantity q1, Quantity q2) { return q1 < q2 || q1 == q2; }

		#endregion

		/// <summary>
		/// Always holds the value in stored units; the conversion properties derive the other forms
		/// from it.
		/// </summary>
		protected internal double mValue;
	}
}
