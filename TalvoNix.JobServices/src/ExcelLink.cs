/*
 * Stores one link between a business object field and a named workbook cell as a business object
 * row. Factory type name, field name and object UID identify the linked field. The other columns
 * hold direction, proration, cell name, whether that name still exists, and a value. Creating or
 * deleting a link, or changing CellNameExists, makes the linked object raise an update for its
 * field. CloneTo returns null, so no copy of a link is made.
 */
using System;
using System.Data;

using TalvoNix.UserInterface;
using TalvoNix.SecurityServices;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// This class represents an Excel Link for one cell.
	/// Excel Links might be created, updated and deleted but can't be cloned etc.
	/// Therefore, <see cref="CloneTo(Job, bool, out bool, string, BusinessObject)"/>, and related methods are not allowed calls.
	/// </summary>
	[Serializable]
	public class ExcelLink : BusinessObject
	{
		#region Column names

		private const string _factoryFullName = "FactoryFullName";
		private const string _fieldName = "FieldName";
		private const string _businessObjectUID = "BusinessObjectUID";
		private const string _isPushToExcel = "IsPushToExcel";
		private const string _prorate = "Prorate";
		private const string _excelCellName = "ExcelCellName";
		private const string _cellNameExists = "CellNameExists";
		private const string _excelValue = "ExcelValue";

		#endregion

		#region Constructors / Destructor

		/// <summary>
		/// For deserialization and cloning only
		/// </summary>
		protected internal ExcelLink()
		: base()
		{
		}

		/// <summary>
		/// Used by the ExcelLinkFactory
		/// </summary>
		protected internal ExcelLink(Job job, ExcelLinkFactory factory,
			string linkFactoryFullName, string linkFieldName, Guid linkBusinessObjectUID,
			bool isPushToExcel, bool prorate, string excelCellName, bool cellNameExists, string excelValue)
			: base(job, (BusinessObjectFactory)factory)
		{
			// Values are written directly to the columns; only after all of them are set is the
			// linked object notified.
			SetColumnValueDirect(_factoryFullName, linkFactoryFullName);
			SetColumnValueDirect(_fieldName, linkFieldName);
			SetColumnValueDirect(_businessObjectUID, ConvertGuid(linkBusinessObjectUID));
			SetColumnValueDirect(_isPushToExcel, isPushToExcel);
			SetColumnValueDirect(_prorate, prorate);
			SetColumnValueDirect(_excelCellName, excelCellName);
			SetColumnValueDirect(_cellNameExists, cellNameExists);
			SetColumnValueDirect(_excelValue, excelValue);

			// reflect values in linked business object (i.e. refresh best-effort value if this cell was smashed (aka rendered readonly))
			OnLinkedObjectUpdated();
		}

		/// <summary>
		/// Used for cloning only
		/// </summary>
		protected internal ExcelLink(Job job, object[] columnValues, ExcelLinkFactory factory)
			: base(job, columnValues, (BusinessObjectFactory)factory)
		{
		}

		#endregion

		#region Public API

		/// <summary>
		/// Links have no record dialog.
		/// </summary>
		public override Type GetRecordDialogType()
		{
			return null;
		}

		/// <summary>
		/// Resolves the factory from FactoryFullName and asks it for the object by UID. Returns
		/// null when no factory matches the name.
		/// </summary>
		public BusinessObject GetLinkedBusinessObject()
		{
			BusinessObject businessObject = null;
			BusinessObjectFactory factory = BusinessObjectManager.Instance.GetFactoryByTypeName(this.FactoryFullName);
			if (factory != null)
			{
				businessObject = factory.GetBusinessObject(this.mJob, this.BusinessObjectUID);
			}
			return businessObject;
		}

		public object GetLinkedBusinessObjectValue()
		{
			BusinessObject businessObject = GetLinkedBusinessObject();
			if (businessObject == null)
			{
				return null;
			}
			// How the value is obtained is left to the linked object, which receives this link.
			return businessObject.GetLinkedBusinessObjectValue(this);
		}

		public ColumnInfo GetLinkedColumnInfo()
		{
			ColumnInfo columnInfo = null;
			BusinessObjectFactory factory = BusinessObjectManager.Instance.GetFactoryByTypeName(this.FactoryFullName);
			if (factory != null)
			{
				columnInfo = factory.GetColumnInfo(this.FieldName);
			}
			return columnInfo;
		}

		#endregion

		#region internals

		/// <summary>
		/// Deleting only notifies the linked object and returns null, so no column values are
		/// handed back.
		/// </summary>
		protected override object[] DeleteEx(object caller)
		{
			OnLinkedObjectUpdated();
			return null;
		}

		/// <summary>
		/// The field's current value is passed as both old and new value, so listeners get an
		/// update without a value change.
		/// </summary>
		private void OnLinkedObjectUpdated()
		{
			BusinessObject businessObject = GetLinkedBusinessObject();
			if (businessObject != null)
			{
				// fire "ON_UPDATED_DATABASE"
				object val = businessObject.GetColumnValue(this.FieldName);
				businessObject.OnBusinessObjectUpdated(this.FieldName, val, val, true, true);
			}
		}

		#endregion

		#region Database Columns

		[DatabaseColumn("FactoryFullName", SqlDbType.NVarChar, 100, IsNullAllowed = false)]
		public string FactoryFullName
		{
			get
			{
				return GetColumnString(_factoryFullName);
			}
			set
			{
				SetColumnValueDirect(_factoryFullName, value);
			}
		}

		[DatabaseColumn("FieldName", SqlDbType.NVarChar, 100, IsNullAllowed = false)]
		public string FieldName
		{
			get
			{
				return GetColumnString(_fieldName);
			}
			set
			{
				SetColumnValueDirect(_fieldName, value);
			}
		}

		[DatabaseColumn("BusinessObjectUID", SqlDbType.UniqueIdentifier, 16, IsNullAllowed = false)]
		public Guid BusinessObjectUID
		{
			get
			{
				return GetColumnGuid(_businessObjectUID);
			}
			set
			{
				SetColumnValueDirect(_businessObjectUID, ConvertGuid(value));
			}
		}

		[DatabaseColumn("ExcelCellName", SqlDbType.NVarChar, 100, IsNullAllowed = false)]
		public string ExcelCellName
		{
			get
			{
				return GetColumnString(_excelCellName);
			}
			set
			{
				SetColumnValueDirect(_excelCellName, value);
			}
		}

		[DatabaseColumn("CellNameExists", SqlDbType.Bit, 1, IsNullAllowed = false)]
		public bool CellNameExists
		{
			get
			{
				return GetColumnBool(_cellNameExists);
			}
			set
			{
				// Notifies only when SetColumnValueDirect returns true; the other setters ignore
				// that result.
				if (SetColumnValueDirect(_cellNameExists, value))
				{
					// fire "ON_UPDATED_DATABASE"
					// note: since excel link and related business object are modified independently, this will prevent GUI updates unless ON_UPDATED_DATABASE    is fired also for excel link objects if CellNameExists is modified.
					OnLinkedObjectUpdated();
				}
			}
		}

		[DatabaseColumn("IsPushToExcel", SqlDbType.Bit, 1, IsNullAllowed = false)]
		public bool IsPushToExcel
		{
			get
			{
				return GetColumnBool(_isPushToExcel);
			}
			set
			{
				SetColumnValueDirect(_isPushToExcel, value);
			}
		}

		[DatabaseColumn("Prorate", SqlDbType.Bit, 1, IsNullAllowed = false)]
		public bool Prorate
		{
			get
			{
				return GetColumnBool(_prorate);
			}
			set
			{
				SetColumnValueDirect(_prorate, value);
			}
		}

		/// <summary>
		/// The only column that allows null, holding up to 2000 characters.
		/// </summary>
		[DatabaseColumn("ExcelValue", SqlDbType.NVarChar, 2000)]
		public string ExcelValue
		{
			get
			{
				return GetColumnString(_excelValue);
			}
			set
			{
				SetColumnValueDirect(_excelValue, value);
			}
		}
		#endregion

		/// <summary>
		/// Reports cloned as false and returns null, so callers receive no copy.
		/// </summary>
		public override BusinessObject CloneTo(Job job, bool isMove, out bool cloned, string parentColumnName = null, BusinessObject newParent = null)
		{
			cloned = false;
			return null;
		}
	}
}
