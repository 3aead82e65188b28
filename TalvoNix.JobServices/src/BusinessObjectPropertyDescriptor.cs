/*
 * Exposes business-object columns to grids and data binding as PropertyDescriptors.
 * BusinessObjectPropertyDescriptor wraps an existing descriptor but reads and writes through its
 * ColumnInfo, and takes its caption, type and writability from the column. MethodDescriptor knows
 * a column only by name, reads it through GetColumnValue and rejects writes. Neither descriptor
 * supports reset, and neither reports values as needing serialization.
 */
using System;
using System.ComponentModel;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// The property of a factory column as grids and bindings see it: values are read and written
	/// through the column (<see cref="ColumnInfo"/>), the caption is the column's caption.
	/// </summary>
	public class BusinessObjectPropertyDescriptor : PropertyDescriptor
	{
		private readonly PropertyDescriptor mInnerDescriptor;
		private readonly ColumnInfo mColumnInfo;
		private readonly Type mComponentType;

		public BusinessObjectPropertyDescriptor(PropertyDescriptor innerDescriptor, ColumnInfo columnInfo, Type componentType)
			: base(innerDescriptor)
		{
			mInnerDescriptor = innerDescriptor;
			mColumnInfo = columnInfo;
			mComponentType = componentType;
		}

		public ColumnInfo ColumnInfo
		{
			get { return mColumnInfo; }
		}

		public override string DisplayName
		{
			// A null column caption falls back to the wrapped descriptor's display name.
			get { return mColumnInfo.mCaption ?? base.DisplayName; }
		}

		public override Type ComponentType
		{
			get { return mComponentType; }
		}

		public override Type PropertyType
		{
			get
			{
				// The type is resolved in order: the column's property, then its get method's
				// return type, then the wrapped descriptor's type.
				if (mColumnInfo.mPropertyInfo != null)
					return mColumnInfo.mPropertyInfo.PropertyType;

				if (mColumnInfo.mGetMethodInfo != null)
					return mColumnInfo.mGetMethodInfo.ReturnType;

				return mInnerDescriptor.PropertyType;
			}
		}

		public override bool IsReadOnly
		{
			get { return !mColumnInfo.CanWrite; }
		}

		public override bool CanResetValue(object component)
		{
			return false;
		}

		public override object GetValue(object component)
		{
			BusinessObject businessObject = component as BusinessObject;

			// A component that is not a BusinessObject reads as null instead of throwing.
			return businessObject == null ? null : businessObject.GetPropertyValue(mColumnInfo);
		}

		public override void ResetValue(object component)
		{
		}

		public override void SetValue(object component, object value)
		{
			mColumnInfo.SetPropertyOnBusinessObject((BusinessObject)component, value);
			// Raising the change after the write lets bound controls and other ValueChanged
			// subscribers refresh.
			OnValueChanged(component, EventArgs.Empty);
		}

		public override bool ShouldSerializeValue(object component)
		{
			return false;
		}
	}

	/// <summary>
	/// Names a column that is read through get/set methods instead of a property; the column
	/// itself (<see cref="BusinessObjectPropertyDescriptor"/>) does the reading and writing.
	/// </summary>
	public class MethodDescriptor : PropertyDescriptor
	{
		public MethodDescriptor(string columnName)
			: base(columnName, null)
		{
		}

		public override Type ComponentType
		{
			get { return typeof(BusinessObject); }
		}

		public override Type PropertyType
		{
			get { return typeof(object); }
		}

		public override bool IsReadOnly
		{
			get { return true; }
		}

		public override bool CanResetValue(object component)
		{
			return false;
		}

		public override object GetValue(object component)
		{
			BusinessObject businessObject = component as BusinessObject;

			// The value is looked up by the descriptor's name, which is the column name passed to
			// the constructor.
			return businessObject == null ? null : businessObject.GetColumnValue(Name);
		}

		public override void ResetValue(object component)
		{
		}

		public override void SetValue(object component, object value)
		{
			// Writes are rejected, in line with IsReadOnly always returning true.
			throw new NotSupportedException();
		}

		public override bool ShouldSerializeValue(object component)
		{
			return false;
		}
	}
}
