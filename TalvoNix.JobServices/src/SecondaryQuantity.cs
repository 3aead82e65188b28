using System;
using System.Runtime.Serialization;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// Quantity value that understands how to write itself to an xml stream.
	/// </summary>
	[Serializable()]
	public class SecondaryQuantity : Quantity
	{
		protected string mColumnName;

		/// <summary>
		/// Construct quantity.
		/// </summary>
		/// <param name="parentObject">BusinessObject that this value is attached to.</param>
		/// <param name="value">Original value entered by the user.</param>
		/// <param name="valueType">Original view properties at the time the value was entered by the user.</param>
		/// <param name="columnName">Column name to use to get the right UOM context.</param>
		public SecondaryQuantity(BusinessObject parentObject, double value, ViewDependentValueType valueType, String columnName) : base(parentObject, value, valueType, columnName)
		{
		}

		/// <summary>
		/// This constructor is required for serialization/deserialization
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected SecondaryQuantity(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// The column name is read back under the same "columnName" key that GetObjectData
			// writes, so both must change together.
			mColumnName = info.GetString("columnName");
		}

		protected override void PreConstructor(object context)
		{
			// The column name comes in as the context of the base constructor, so it is set before
			// the base finishes building the value.
			mColumnName = (string) context;
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("columnName", mColumnName);
		}

		protected override BusinessObject UnitOfMeasureProvider
		{
			// The column name picks which unit context on the parent applies, so a secondary
			// quantity converts with the secondary unit.
			get { return ParentObject.GetUnitOfMeasureProvider(mColumnName); }
		}
	}
}
