using System;
using System.ComponentModel;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// A property of a factory's objects that is not one of its columns: its value comes from a
	/// handler (for example a column of another object, see
	/// <see cref="BusinessObjectFactory.AddVirtualColumns"/>).
	/// </summary>
	public class CustomPropertyDescriptor : PropertyDescriptor
	{
		/// <summary>Prefix of a property that mirrors a source property whose name the factory has as a column already.</summary>
		public const string SourcePropertyPrefix = "Source_";

		public delegate object GetCustomValueEventHandler(CustomPropertyDescriptor sender, object component);
		public delegate void SetCustomValueEventHandler(CustomPropertyDescriptor sender, object component, object value);

		private readonly string mDisplayName;
		private readonly Type mPropertyType;
		private readonly Type mComponentType;
		private readonly GetCustomValueEventHandler mGetValue;
		private readonly SetCustomValueEventHandler mSetValue;
		private readonly Func<object, object> mGetSourceObject;
		private readonly string mSourcePropertyName;

		public CustomPropertyDescriptor(string name, string displayName, Type propertyType, Type componentType,
			GetCustomValueEventHandler getValue, SetCustomValueEventHandler setValue)
			: this(name, displayName, propertyType, componentType, getValue, setValue, null, null, null)
		{
		}

		public CustomPropertyDescriptor(string name, string displayName, Type propertyType, Type componentType,
			GetCustomValueEventHandler getValue, SetCustomValueEventHandler setValue, Func<object, object> getSourceObject,
			string sourcePropertyName, Attribute[] attributes)
			: base(name, attributes)
		{
			mDisplayName = displayName;
			mPropertyType = propertyType;
			mComponentType = componentType;
			mGetValue = getValue;
			mSetValue = setValue;
			mGetSourceObject = getSourceObject;
			mSourcePropertyName = sourcePropertyName ?? GetSourcePropertyName(name);
		}

		/// <summary>
		/// The name of a property that mirrors the given source property: the same name, or the
		/// prefixed name when the factory has a column of that name already.
		/// </summary>
		public static string GetCustomPropertyName(string sourcePropertyName, bool hasColumnInfo)
		{
			return hasColumnInfo ? SourcePropertyPrefix + sourcePropertyName : sourcePropertyName;
		}

		private static string GetSourcePropertyName(string customPropertyName)
		{
			return customPropertyName.StartsWith(SourcePropertyPrefix) ? customPropertyName.Substring(SourcePropertyPrefix.Length) : customPropertyName;
		}

		/// <summary>The name of the mirrored property on the source object.</summary>
		public string SourcePropertyName
		{
			get { return mSourcePropertyName; }
		}

		/// <summary>The object the value is read from: the component itself unless a source is given.</summary>
		public object GetSourceObject(object component)
		{
			return mGetSourceObject == null ? component : mGetSourceObject(component);
		}

		public override string DisplayName
		{
			get { return mDisplayName ?? Name; }
		}

		public override Type ComponentType
		{
			get { return mComponentType; }
		}

		public override Type PropertyType
		{
			get { return mPropertyType; }
		}

		public override bool IsReadOnly
		{
			get { return mSetValue == null; }
		}

		public override bool CanResetValue(object component)
		{
			return false;
		}

		public override object GetValue(object component)
		{
			return mGetValue == null ? null : mGetValue(this, component);
		}

		public override void ResetValue(object component)
		{
		}

		public override void SetValue(object component, object value)
		{
			if (mSetValue == null)
				throw new NotSupportedException(string.Format("The property '{0}' is read-only.", Name));

			mSetValue(this, component, value);
			OnValueChanged(component, EventArgs.Empty);
		}

		public override bool ShouldSerializeValue(object component)
		{
			return false;
		}
	}
}
