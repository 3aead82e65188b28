using System;
using System.Data;
using TalvoNix.JobServices;
using TalvoNix.PayItemServices.GUI;

namespace TalvoNix.PayItemServices.Alternates
{
	/// <summary>
	/// Alternate override item helper base class used to share common logic amongst different item types for alternate overrides.
	/// </summary>
	/// <typeparam name="TItemType">The item type (e.g. pay items, cost items, etc.)</typeparam>
	/// <typeparam name="TBusinessObjectType">The concrete business object type deriving from AlternateOverrideItem&lt;TItemType, TBusinessObjectType&gt;</typeparam>
	[Serializable]
	public abstract class AlternateOverrideItem<TItemType, TBusinessObjectType> : BusinessObject
		where TItemType : BusinessObject, IAlternateItem where TBusinessObjectType : AlternateOverrideItem<TItemType, TBusinessObjectType>
	{
		public const string ITEM_UID_COLUMN = "ItemUID";

		/// <summary>
		/// Class constructor.  Concrete classes need to have a constructor that calls HandleInitialDefaults().
		/// This will ensure that defaults get set appropriately.
		/// </summary>
		protected internal AlternateOverrideItem()
			: base()
		{
		}

		/// <summary>
		/// Constructor for a new object associated with the given job.
		/// </summary>
		/// <param name="job">The job</param>
		/// <param name="alternate">The parent alternate</param>
		/// <param name="item">The item to attach as an override</param>
		protected internal AlternateOverrideItem(Job job, Alternate alternate, TItemType item, BusinessObjectFactory factory)
			: base(job, factory)
		{
			// The columns are set directly during construction, so no change events fire for an
			// object that is not yet inserted.
			SetColumnValueDirect("AlternateUID", alternate.UID);
			SetColumnValueDirect("ItemUID", item.UID);
		}

		/// <summary>
		/// Class constructor from database
		/// values.
		/// </summary>
		protected internal AlternateOverrideItem(Job job, object[] columnValues, BusinessObjectFactory factory)
			: base(job, columnValues, factory)
		{
		}

		/// <summary>
		/// Gets the display style for the column with the given name.
		/// </summary>
		/// <param name="columnName">The column being asked for</param>
		/// <returns>The display style of the column</returns>
		public override DisplayStyle GetDisplayStyle(string columnName)
		{
			DisplayStyle ds = base.GetDisplayStyle(columnName);
			if (columnName == "ItemUID")
			{
				// ItemUID has no display style of its own, so it takes the style of the column the
				// item factory displays.
				columnName = GetAlternateOverrideItemFactory().ItemFactory.ColumnNameToDisplay;
			}
			// A column this factory does not know is a virtual column of the underlying item, so
			// the item's style flags are merged in.
			if (mFactory.GetColumnInfo(columnName) == null)
			{
				ds |= Item.GetDisplayStyle(columnName);
			}
			return ds;
		}

		/// <summary>
		/// Return the contained object when the business object is opened through the record dialog window. Override
		/// if this is needed
		/// </summary>
		/// <returns>Object to display</returns>
		public override BusinessObject GetRecordDialogBusinessObject()
		{
			// Opening the record dialog shows the suspended item itself, not the link row.
			return Item;
		}
		#region Database Column Properties

		/// <summary>
		/// Gets/sets the alternate UID, which indicates the alternate that contains this item.
		/// </summary>
		[DatabaseColumn("AlternateUID", SqlDbType.UniqueIdentifier, 16, IsReadOnly = false, IsOwner = true,
			FactoryName = "TalvoNix.PayItemServices.Alternates.AlternateFactory")]
		public Guid AlternateUID
		{
			get { return GetColumnGuid("AlternateUID"); }
			set { SetColumnValueDirect("AlternateUID", value); }
		}

        #endregion

        /// <summary>
        /// Gets the alternate associated with this override item
        /// </summary>
        public Alternate Alternate
		{
			get
			{
				// The alternate is looked up on every access. It is null once the alternate no
				// longer exists.
				return AlternateFactory.GetFactory().GetAlternate(mJob, AlternateUID);
			}
		}

		/// <summary>
		/// Gets the item that the alternate is acting as an override for
		/// </summary>
		public TItemType Item
		{
			// This is null when the item is gone or is not of type TItemType.
			get { return GetAlternateOverrideItemFactory().ItemFactory.GetBusinessObject(mJob, ItemUID) as TItemType; }
		}

		/// <summary>
		/// Gets/sets the item UID that this override applies to.  This should only be set when you are overriding and initializing
		/// the same value in GetBusinessObject().
		/// </summary>
		public abstract Guid ItemUID
		{
			get;
			set;
		}

		/// <summary>
		/// Returns the item factory for this item
		/// </summary>
		/// <returns>The item factory for the item</returns>
		public AlternateOverrideItemFactory<TItemType, TBusinessObjectType> GetAlternateOverrideItemFactory()
		{
			// The cast holds only while this object was created by its type-specific override
			// factory.
			return (AlternateOverrideItemFactory<TItemType, TBusinessObjectType>)Factory;
		}

		/// <summary>
		/// Returns the string representation
		/// </summary>
		/// <returns>The string representation</returns>
		public override string ToString()
		{
			if (Item != null)
			{
				return string.Format("Alternate Suspension of {1} ", ReadableName, Item);
			}

			return ReadableName;
		}
	}
}
