using System;
using System.Runtime.Serialization;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// Quantity value that understands how to write itself to an xml stream.
	/// </summary>
	[Serializable()]
	public class SecondaryUnitQuantity : UnitQuantity
	{
		private string mColumnName;

		/// <summary>
		/// Construct quantity.
		/// </summary>
		/// <param name="parentObject">BusinessObject that this value is attached to.</param>
		/// <param name="value">Original value entered by the user.</param>
		/// <param name="valueType">Original view properties at the time the value was entered by the user.</param>
		/// <param name="columnName">Column name to use to get the right UOM context.</param>
		public SecondaryUnitQuantity(BusinessObject parentObject, double value, ViewDependentValueType valueType, String columnName) : base(parentObject, value, valueType, columnName)
		{
		}

		/// <summary>
		/// This constructor is required for serialization/deserialization
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected SecondaryUnitQuantity(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// Must use the same "columnName" key that GetObjectData writes, or deserialized
			// quantities lose their unit context.
			mColumnName = info.GetString("columnName");
		}

		protected override void PreConstructor(object context)
		{
			// The base passes the column name as context before construction completes, so the
			// field is ready before the base uses UnitOfMeasureProvider.
			mColumnName = (string) context;
		}
		
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("columnName", mColumnName);
		}

		protected override BusinessObject UnitOfMeasureProvider
		{
			// The provider is resolved on each access from the parent using the stored column
			// name, so a null column name gives whatever the parent returns for null.
			get { return ParentObject.GetUnitOfMeasureProvider(mColumnName); }
		}
	}
}
