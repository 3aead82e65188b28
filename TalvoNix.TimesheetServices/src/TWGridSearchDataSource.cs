/*
 * Presents a fixed list of timesheet business objects to a grid as both a business object data
 * source and a read-only IList. Columns come from the timesheet factory's property descriptors and
 * rows from a private list that SetVisibleList refills. Cell values are each row's display value
 * for the column's property name. Filtering, sorting, cloning, editing and new-object members
 * return null or false or do nothing, and the IList mutators throw NotSupportedException. Dispose
 * nulls the fields, and the collection members check for that null.
 */
using System;
using System.Collections;
using System.ComponentModel;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;

namespace TalvoNix.TimesheetServices
{
	#region TWGridSearchDataSource

	public class TWGridSearchDataSource : IBusinessObjectDataSource, IList, IDisposable
	{
		public TWGridSearchDataSource()
		{
			this.mFactory = TimesheetFactory.GetFactory();
			this.mProperties = this.mFactory.PropertyDescriptors;
			this.mVisibleList = new ArrayList();
		}

		/// <summary>
		/// Replaces the contents, not the list reference: items are copied into the existing list,
		/// so later changes to the caller's list are not seen here. A null argument makes AddRange
		/// throw.
		/// </summary>
		public void SetVisibleList(ArrayList visibleList)
		{
			this.mVisibleList.Clear();
			this.mVisibleList.AddRange((ICollection)visibleList);
		}

		#region IBusinessObjectDataSource Members

		/// <summary>
		/// Falls back to an empty string once Dispose has released the factory.
		/// </summary>
		string IBusinessObjectDataSource.TableName
		{
			get { return (this.mFactory == null) ? string.Empty : this.mFactory.TableName; }
		}

		bool IBusinessObjectDataSource.CanCustomizeCaption(string columnName, out string errorMessage)
		{
			// Set first so the out parameter is assigned even when no factory is left to ask.
			errorMessage = null;
			return (this.mFactory == null) ? false : this.mFactory.CanCustomizeCaption(columnName, out errorMessage);
		}

		void IBusinessObjectDataSource.ReloadCaptions(string specificColumnName)
		{
			if (this.mFactory != null)
			{
				this.mFactory.ReloadCaptions(null, specificColumnName);
			}
		}

		IBusinessObjectDataSource IBusinessObjectDataSource.CloneTo(bool isLookup, string sort)
		{
			return null;
		}

		IBusinessObjectDataSource IBusinessObjectDataSource.CloneTo(bool isLookup, string sort, bool resetItems)
		{
			return null;
		}

		void IBusinessObjectDataSource.UpdateOther(IBusinessObjectDataSource other)
		{}

		/// <summary>
		/// Returns the descriptor collection captured at construction; its order defines the column
		/// indexes used by GetRowValue.
		/// </summary>
		PropertyDescriptorCollection IBusinessObjectDataSource.GetColumns()
		{
			return this.mProperties;
		}

		object IBusinessObjectDataSource.GetRow(int rowIndex)
		{
			// Out-of-range indexes give null rather than an exception. With three visible rows, a
			// rowIndex of 3 or -1 returns null.
			return (rowIndex < 0 || rowIndex > this.mVisibleList.Count - 1) ? null : this.mVisibleList[rowIndex];
		}

		/// <summary>
		/// Both indexes are range-checked. A valid cell casts the row to BusinessObject and asks it
		/// for the display value of the property at columnIndex, so every visible item must be a
		/// BusinessObject.
		/// </summary>
		object IBusinessObjectDataSource.GetRowValue(int rowIndex, int columnIndex)
		{
			return (rowIndex < 0 || rowIndex > this.mVisibleList.Count - 1 || columnIndex < 0 || columnIndex > this.mProperties.Count - 1) ? null : 
				((BusinessObject)this.mVisibleList[rowIndex]).GetDisplayColumnValue(this.mProperties[columnIndex].Name);
		}

		/// <summary>
		/// Values written from the grid are discarded.
		/// </summary>
		void IBusinessObjectDataSource.SetRowValue(int rowIndex, int columnIndex, object newValue)
		{}

		Filter IBusinessObjectDataSource.RawFilter
		{
			get { return null;}
		}

		Filter IBusinessObjectDataSource.RowFilter
		{
			get {return null;}
			set {}
		}

		string IBusinessObjectDataSource.Sort
		{
			get {return null;}
			set {}
		}

		/// <summary>
		/// Always reads false and ignores assignments.
		/// </summary>
		bool IBusinessObjectDataSource.IsAlive
		{
			get {return false;}
			set {}
		}

		string IBusinessObjectDataSource.DefaultFilterColumnName
		{
			get {return null;}
		}

		object IBusinessObjectDataSource.DefaultFilterColumnValue
		{
			get {return null;}
		}

		bool IBusinessObjectDataSource.SetDefaultFilter(string filterColumnName, object filterColumnValue)
		{
			return false;
		}

		bool IBusinessObjectDataSource.SetRawFilter(Filter filter)
		{
			return false;
		}

		void IBusinessObjectDataSource.ResetItems()
		{}

		object IBusinessObjectDataSource.NewObject
		{
			get {return null;}
		}

		object[] IBusinessObjectDataSource.GetFilterableColumnValues(string columnName)
		{
			return null;
		}

		#endregion

		#region IList Members

		/// <summary>
		/// Add, Clear, Insert, Remove and RemoveAt all throw, which leaves SetVisibleList as the
		/// only way to change the contents.
		/// </summary>
		int IList.Add(object value)
		{
			throw new NotSupportedException();
		}

		void IList.Clear()
		{
			throw new NotSupportedException();
		}

		bool IList.Contains(object value)
		{
			return (this.mVisibleList == null) ? false : this.mVisibleList.Contains(value);
		}

		int IList.IndexOf(object value)
		{
			return (this.mVisibleList == null) ? -1 : this.mVisibleList.IndexOf(value);
		}

		void IList.Insert(int index, object value)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Reports the underlying ArrayList's setting, while IsReadOnly is always true.
		/// </summary>
		bool IList.IsFixedSize
		{
			get { return (this.mVisibleList == null) ? false : this.mVisibleList.IsFixedSize; }
		}

		bool IList.IsReadOnly
		{
			get { return true; }
		}

		void IList.Remove(object value)
		{
			throw new NotSupportedException();
		}

		void IList.RemoveAt(int index)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Reads outside the range return null, and every write throws.
		/// </summary>
		object IList.this[int index]
		{
			get { return (this.mVisibleList == null || index < 0 || index > this.mVisibleList.Count - 1) ? null : this.mVisibleList[index]; }
			set { throw new NotSupportedException(); }
		}

		#endregion

		#region ICollection Members

		/// <summary>
		/// Copying into an array is refused, so callers must enumerate the list instead.
		/// </summary>
		void ICollection.CopyTo(Array array, int index)
		{
			throw new NotSupportedException();
		}

		int ICollection.Count
		{
			get { return (this.mVisibleList == null) ? 0 : this.mVisibleList.Count; }
		}

		bool ICollection.IsSynchronized
		{
			get { return false;}
		}

		object ICollection.SyncRoot
		{
			get { return (this.mVisibleList == null) ? null : this.mVisibleList.SyncRoot; }
		}

		#endregion

		#region IEnumerable Members

		/// <summary>
		/// Enumerates the visible list directly in display order; null is returned after Dispose.
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return (this.mVisibleList == null) ? null : this.mVisibleList.GetEnumerator();
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// After this call the IList and ICollection members return null, false, -1 or 0, and
		/// TableName returns an empty string.
		/// </summary>
		public void Dispose()
		{
			this.mFactory = null;
			this.mProperties = null;
			this.mVisibleList = null;
		}

		#endregion

		private TimesheetFactory mFactory;

		private PropertyDescriptorCollection mProperties;

		/// <summary>
		/// Items shown to the grid in display order; indexes into this list are the grid's row
		/// indexes.
		/// </summary>
		private ArrayList mVisibleList;

	}

		#endregion
}
