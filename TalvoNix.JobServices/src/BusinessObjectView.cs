/*
 * Keeps a filtered, sorted snapshot of one factory's business objects for one job and serves it to
 * grids and lookups through the binding-list interfaces. LoadItems fills the private list from the
 * factory, keeps only objects that pass IsFit and then orders them with SortItems; every filter
 * setter that changes a value goes through ResetItems, which reloads the list and raises its
 * events in a fixed order. The constructor subscribes to the factory's created, deleted and
 * updated events, and Dispose unsubscribes. When the view follows its factory, those events patch
 * the list one object at a time and raise ListChanged for each row. While find mode is on they
 * only set a pending flag, and leaving find mode then triggers a single full reset. The list
 * cannot be changed through IList; rows come and go only through the factory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using TalvoNix.DataAccess;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// The business objects of one factory in one job as a bindable list (a grid's or a
	/// lookup's data source): limited by a default filter (one column equal to a value), a raw
	/// filter and a row filter, ordered by <see cref="Sort"/> ("Column [ASC|DESC], ..."). When
	/// it follows its factory, created, deleted and updated objects are added, removed and
	/// refreshed as the factory reports them.
	/// </summary>
	public class BusinessObjectView : IHDObjectView
	{
		private readonly Job mJob;
		private readonly BusinessObjectFactory mFactory;
		/// <summary>
		/// When false, the three factory handlers return at once, so the list changes only on a
		/// reset, although the handlers stay subscribed.
		/// </summary>
		private readonly bool mFollowsFactory;
		/// <summary>
		/// The rows in display order; row indices in ListChanged events and in GetRow refer to
		/// positions in this list.
		/// </summary>
		private readonly List<BusinessObject> mItems = new List<BusinessObject>();
		private string mDefaultFilterColumnName;
		private object mDefaultFilterColumnValue;
		private Filter mRawFilter;
		private Filter mRowFilter;
		private string mSort;
		private bool mIsDisposed;
		private bool mIsFindMode;
		/// <summary>
		/// Set by a factory event that arrives in find mode; the IsFindMode setter clears it and
		/// reloads once find mode is switched off.
		/// </summary>
		private bool mHasPendingChanges;

		public BusinessObjectView(Job job, BusinessObjectFactory factory, bool followsFactory)
			: this(job, factory, followsFactory, null, null)
		{
		}

		public BusinessObjectView(Job job, BusinessObjectFactory factory, bool followsFactory, string filterColumnName, object filterColumnValue)
		{
			mJob = job;
			mFactory = factory;
			mFollowsFactory = followsFactory;
			mDefaultFilterColumnName = filterColumnName;
			mDefaultFilterColumnValue = filterColumnValue;
			IsAlive = true;

			// The handlers are attached before the first load, and Dispose must detach the same
			// three handlers.
			mFactory.BusinessObjectsCreated += HandleBusinessObjectsCreated;
			mFactory.BusinessObjectsDeleted += HandleBusinessObjectsDeleted;
			mFactory.BusinessObjectsUpdated += HandleBusinessObjectsUpdated;

			LoadItems();
		}

		#region Events

		public event EventHandler BeforeReset;
		public event EventHandler AfterReset;
		public event BusinessObjectViewUpdatedHandler BeforeBusinessObjectViewUpdated;
		public event BusinessObjectViewUpdatedHandler BusinessObjectViewUpdated;
		public event GetDefaultParentBusinessObjectsHandler GetDefaultParentBusinessObjects;
		public event FilterFitEventHandler FilterFit;
		public event CustomRowValueHandler CustomRowValue;
		public event CancelSetRowValueHandler CancelSetRowValue;
		public event EventHandler FilterChanged;
		public event ListChangedEventHandler ListChanged;

		/// <summary>The object the view's records belong to (for example the one cost item whose
		/// allocations are shown), or null.</summary>
		public object ViewContext { get; set; }

		/// <summary>When set, an update of a listed object raises ItemChanged only when one of these
		/// columns changed.</summary>
		public string[] ItemChangedEventFilterColumns { get; set; }

		#endregion

		public Job Job
		{
			get { return mJob; }
		}

		public BusinessObjectFactory Factory
		{
			get { return mFactory; }
		}

		public string FactoryTableName
		{
			get { return mFactory.TableName; }
		}

		public string TableName
		{
			get { return mFactory.TableName; }
		}

		/// <summary>The window that shows the view (for hyperlinks opened from it).</summary>
		public Form ParentForm { get; set; }

		public bool IsAlive { get; set; }

		public bool IsDisposed
		{
			get { return mIsDisposed; }
		}

		/// <summary>
		/// Set while the user searches the list (a lookup's find box); changes reported by the
		/// factory meanwhile wait for the next reset, so the rows do not move under the search.
		/// </summary>
		public bool IsFindMode
		{
			get { return mIsFindMode; }
			set
			{
				// Switching find mode on does nothing more; only switching it off with waiting
				// changes reloads, replacing the individual events missed meanwhile with one
				// reset.
				if (mIsFindMode == value)
					return;
				mIsFindMode = value;
				if (!value && mHasPendingChanges)
				{
					mHasPendingChanges = false;
					ResetItems();
				}
			}
		}

		#region Filters and sort

		public string DefaultFilterColumnName
		{
			get { return mDefaultFilterColumnName; }
		}

		public object DefaultFilterColumnValue
		{
			get { return mDefaultFilterColumnValue; }
		}

		public bool SetDefaultFilter(string filterColumnName, object filterColumnValue)
		{
			// Values are compared with object.Equals, so a boxed 5 matches another boxed 5 and
			// nothing reloads; the return value tells whether a reset happened.
			if (filterColumnName == mDefaultFilterColumnName && Equals(filterColumnValue, mDefaultFilterColumnValue))
				return false;
			mDefaultFilterColumnName = filterColumnName;
			mDefaultFilterColumnValue = filterColumnValue;
			ResetItems();
			return true;
		}

		public Filter RawFilter
		{
			get { return mRawFilter; }
		}

		public bool SetRawFilter(Filter filter)
		{
			if (Filter.SameFilter(filter, mRawFilter))
				return false;
			mRawFilter = filter;
			ResetItems();
			return true;
		}

		public Filter RowFilter
		{
			get { return mRowFilter; }
			set
			{
				if (Filter.SameFilter(value, mRowFilter))
					return;
				mRowFilter = value;
				ResetItems();
				// Only the row filter raises FilterChanged, and only after the list has already
				// been reloaded.
				FilterChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public string Sort
		{
			get { return mSort; }
			set
			{
				// Every assignment re-sorts and raises a Reset, even when the value is unchanged.
				// Null or empty makes SortItems return early, so the rows keep their current order
				// rather than going back to the factory's order.
				mSort = value;
				SortItems();
				OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
			}
		}

		private bool IsFit(BusinessObject businessObject)
		{
			// A job is itself its GetJob(); the job that holds it (BidMaster) is JobAttachedTo.
			if (businessObject == null || businessObject.IsDeleted || businessObject.JobAttachedTo != mJob)
				return false;
			// The default filter applies only when a column name is set; its value is compared
			// with object.Equals, so a null value matches objects whose column is null.
			if (mDefaultFilterColumnName != null && !Equals(businessObject.GetColumnValue(mDefaultFilterColumnName), mDefaultFilterColumnValue))
				return false;
			if (mRawFilter != null && !mRawFilter.IsEmpty() && !mRawFilter.Evaluate(businessObject))
				return false;
			if (mRowFilter != null && !mRowFilter.IsEmpty() && !mRowFilter.Evaluate(businessObject))
				return false;

			// FilterFit runs only for objects that passed every other filter; all handlers share
			// one args object, and the IsFilterFit value it holds after they have run decides the
			// result.
			if (FilterFit != null)
			{
				FilterFitEventArgs args = new FilterFitEventArgs(businessObject);
				FilterFit(this, args);
				return args.IsFilterFit;
			}
			return true;
		}

		private void SortItems()
		{
			if (string.IsNullOrEmpty(mSort))
				return;

			PropertyDescriptorCollection columns = GetColumns();
			List<KeyValuePair<PropertyDescriptor, bool>> keys = new List<KeyValuePair<PropertyDescriptor, bool>>();
			// Example: "Code, [Amount] DESC" gives two keys, Code ascending and Amount descending.
			// Square brackets are trimmed, column names are matched ignoring case, and parts
			// naming an unknown column are skipped.
			foreach (string part in mSort.Split(','))
			{
				string[] words = part.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				if (words.Length == 0)
					continue;
				PropertyDescriptor column = columns.Find(words[0].Trim('[', ']'), true);
				if (column != null)
					keys.Add(new KeyValuePair<PropertyDescriptor, bool>(column, words.Length > 1 && words[1].Equals("DESC", StringComparison.OrdinalIgnoreCase)));
			}
			if (keys.Count == 0)
				return;

			mItems.Sort((x, y) =>
			{
				foreach (KeyValuePair<PropertyDescriptor, bool> key in keys)
				{
					// Values that are not IComparable are compared as null, which Comparer.Default
					// places before any other value; the first key that differs decides, and DESC
					// reverses its sign.
					int result = Comparer.Default.Compare(key.Key.GetValue(x) as IComparable, key.Key.GetValue(y) as IComparable);
					if (result != 0)
						return key.Value ? -result : result;
				}
				return 0;
			});
		}

		#endregion

		#region Items

		/// <summary>Reads the objects again from the factory.</summary>
		public void ResetItems()
		{
			// Order seen by listeners: BeforeReset, BeforeBusinessObjectViewUpdated, reload,
			// ListChanged Reset, BusinessObjectViewUpdated, AfterReset.
			BeforeReset?.Invoke(this, EventArgs.Empty);
			BeforeBusinessObjectViewUpdated?.Invoke(this);
			LoadItems();
			OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
			BusinessObjectViewUpdated?.Invoke(this);
			AfterReset?.Invoke(this, EventArgs.Empty);
		}

		private void LoadItems()
		{
			mItems.Clear();
			// Without a job the list stays empty. Each object is checked with IsFit, so FilterFit
			// handlers run once per factory object on every load.
			if (mJob != null)
				mItems.AddRange(mFactory.GetBusinessObjects(mJob).OfType<BusinessObject>().Where(IsFit));
			SortItems();
		}

		private void HandleBusinessObjectsCreated(BusinessObjectsCreatedEventArgs args)
		{
			if (!mFollowsFactory || args.Job != mJob)
				return;
			if (mIsFindMode)
			{
				mHasPendingChanges = true;
				return;
			}
			// Created objects go through the same path as deleted ones, with added set to true.
			ChangeItems(args.CreatedArgsList, true);
		}

		private void HandleBusinessObjectsDeleted(BusinessObjectsDeletedEventArgs args)
		{
			if (!mFollowsFactory || args.Job != mJob)
				return;
			if (mIsFindMode)
			{
				mHasPendingChanges = true;
				return;
			}
			ChangeItems(args.DeletedArgsList, false);
		}

		private void HandleBusinessObjectsUpdated(BusinessObjectsUpdatedEventArgs args)
		{
			if (!mFollowsFactory || args.Job != mJob)
				return;
			if (mIsFindMode)
			{
				mHasPendingChanges = true;
				return;
			}

			BeforeBusinessObjectViewUpdated?.Invoke(this);
			// Each affected object falls into one of three cases: it was listed but no longer
			// fits, so it is removed; it was not listed but now fits, so it is appended; or it is
			// still listed and fits, so ItemChanged is raised if its changed columns are reported.
			foreach (BusinessObject businessObject in args.GetAffectedBusinessObjects())
			{
				int index = mItems.IndexOf(businessObject);
				bool fit = IsFit(businessObject);
				if (index >= 0 && !fit)
				{
					mItems.RemoveAt(index);
					OnListChanged(new ListChangedEventArgs(ListChangedType.ItemDeleted, index));
				}
				else if (index < 0 && fit)
				{
					// The object is appended at the end, not at its sorted position; the Sort
					// order is applied again only at the next reset or Sort assignment.
					mItems.Add(businessObject);
					OnListChanged(new ListChangedEventArgs(ListChangedType.ItemAdded, mItems.Count - 1));
				}
				else if (index >= 0 && IsItemChangeReported(args, businessObject))
				{
					OnListChanged(new ListChangedEventArgs(ListChangedType.ItemChanged, index));
				}
			}
			BusinessObjectViewUpdated?.Invoke(this);
		}

		private void ChangeItems(ArrayList eventArgsList, bool added)
		{
			if (eventArgsList == null)
				return;

			BeforeBusinessObjectViewUpdated?.Invoke(this);
			foreach (BusinessObjectEventArgs args in eventArgsList.OfType<BusinessObjectEventArgs>())
			{
				BusinessObject businessObject = args.AffectedBusinessObject;
				int index = mItems.IndexOf(businessObject);
				// An object already listed is not added a second time. A deleted object is removed
				// whenever it is listed, without checking the filters.
				if (added && index < 0 && IsFit(businessObject))
				{
					mItems.Add(businessObject);
					OnListChanged(new ListChangedEventArgs(ListChangedType.ItemAdded, mItems.Count - 1));
				}
				else if (!added && index >= 0)
				{
					mItems.RemoveAt(index);
					// The index is read before removal, so it is the position the row had in the
					// list the grid last saw.
					OnListChanged(new ListChangedEventArgs(ListChangedType.ItemDeleted, index));
				}
			}
			BusinessObjectViewUpdated?.Invoke(this);
		}

		private bool IsItemChangeReported(BusinessObjectsUpdatedEventArgs args, BusinessObject businessObject)
		{
			string[] filterColumns = ItemChangedEventFilterColumns;
			// Without filter columns every update of a listed object is reported. An empty array
			// reports none, because Any over no columns is false.
			if (filterColumns == null)
				return true;

			return args.UpdatedArgsList.OfType<BusinessObjectUpdatedEventArgs>()
				.Where(updated => updated.AffectedBusinessObject == businessObject)
				.Any(updated => filterColumns.Any(updated.IsChanged));
		}

		private void OnListChanged(ListChangedEventArgs e)
		{
			ListChanged?.Invoke(this, e);
		}

		#endregion

		#region IBusinessObjectDataSource

		public bool CanCustomizeCaption(string columnName, out string errorMessage)
		{
			return mFactory.CanCustomizeCaption(columnName, out errorMessage);
		}

		public void ReloadCaptions(string specificColumnName)
		{
			mFactory.ReloadCaptions(null, specificColumnName);
		}

		public IBusinessObjectDataSource CloneTo(bool isLookup, string sort)
		{
			return CloneTo(isLookup, sort, true);
		}

		public IBusinessObjectDataSource CloneTo(bool isLookup, string sort, bool resetItems)
		{
			// A lookup clone always follows the factory. The constructor has already loaded items
			// using only the default filter; the raw and row filters copied below are applied to
			// the clone's items only when LoadItems or ResetItems runs.
			BusinessObjectView clone = new BusinessObjectView(mJob, mFactory, mFollowsFactory || isLookup, mDefaultFilterColumnName, mDefaultFilterColumnValue);
			clone.mRawFilter = mRawFilter;
			clone.mRowFilter = mRowFilter;
			// A null sort keeps the source view's order string.
			clone.mSort = sort ?? mSort;
			if (resetItems)
				clone.LoadItems();
			return clone;
		}

		/// <summary>A second view of the same objects, filters and order.</summary>
		public object Clone()
		{
			return CloneTo(false, mSort, true);
		}

		public void UpdateOther(IBusinessObjectDataSource other)
		{
			// Each setter on the other source may reset it, so one call can reload it up to three
			// times.
			other.SetDefaultFilter(mDefaultFilterColumnName, mDefaultFilterColumnValue);
			other.SetRawFilter(mRawFilter);
			other.RowFilter = mRowFilter;
		}

		public PropertyDescriptorCollection GetColumns()
		{
			// The factory's own descriptors take precedence; only when they are null are the
			// business object type's properties read by reflection. Column indices elsewhere refer
			// to this collection.
			return mFactory.PropertyDescriptors ?? TypeDescriptor.GetProperties(mFactory.BusinessObjectType);
		}

		public object GetRow(int rowIndex)
		{
			// Out-of-range indices return null here, whereas the IList indexer throws.
			return rowIndex >= 0 && rowIndex < mItems.Count ? mItems[rowIndex] : null;
		}

		public object GetRowValue(int rowIndex, int columnIndex)
		{
			BusinessObject businessObject = (BusinessObject)GetRow(rowIndex);
			if (businessObject == null)
				return null;

			PropertyDescriptor column = GetColumns()[columnIndex];
			if (CustomRowValue != null)
			{
				bool handled;
				// A handler that sets handled supplies the shown value in place of the property's
				// value, for example a computed column.
				object value = CustomRowValue(businessObject, column.Name, out handled);
				if (handled)
					return value;
			}
			return column.GetValue(businessObject);
		}

		public void SetRowValue(int rowIndex, int columnIndex, object newValue)
		{
			BusinessObject businessObject = (BusinessObject)GetRow(rowIndex);
			if (businessObject == null)
				return;
			// A CancelSetRowValue handler that returns true leaves the object unchanged.
			if (CancelSetRowValue != null && CancelSetRowValue(this, rowIndex, columnIndex, newValue))
				return;
			GetColumns()[columnIndex].SetValue(businessObject, newValue);
		}

		public object[] GetFilterableColumnValues(string columnName)
		{
			// Distinct values come from the rows currently shown, in row order, compared with
			// default equality.
			return mItems.Select(b => b.GetColumnValue(columnName)).Distinct().ToArray();
		}

		/// <summary>A new object of the factory in the job, under the default parents the owner gives.</summary>
		public object NewObject
		{
			get
			{
				ArrayList parents = GetDefaultParentBusinessObjects != null ? GetDefaultParentBusinessObjects() : null;
				// The new object is created in the factory. It appears in this list only through
				// the factory's created event and the view's filters, not because of this getter.
				return mFactory.InsertNewObjects(mJob, parents).FirstOrDefault();
			}
		}

		#endregion

		#region IRelationList

		public int RelationCount
		{
			get { return 0; }
		}

		public string GetRelationName(int index, int relationIndex)
		{
			return null;
		}

		public bool IsMasterRowEmpty(int index, int relationIndex)
		{
			return true;
		}

		public IList GetDetailList(int index, int relationIndex)
		{
			return null;
		}

		#endregion

		#region ITypedList

		public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
		{
			return GetColumns();
		}

		public string GetListName(PropertyDescriptor[] listAccessors)
		{
			return mFactory.TableName;
		}

		#endregion

		#region IBindingList

		public bool AllowNew
		{
			get { return true; }
		}

		public bool AllowEdit
		{
			get { return true; }
		}

		public bool AllowRemove
		{
			get { return false; }
		}

		public bool SupportsChangeNotification
		{
			get { return true; }
		}

		public bool SupportsSearching
		{
			get { return true; }
		}

		public bool SupportsSorting
		{
			get { return true; }
		}

		public bool IsSorted
		{
			get { return !string.IsNullOrEmpty(mSort); }
		}

		public PropertyDescriptor SortProperty
		{
			// The first word of the first sort part is taken; for "Code DESC, Name" this gives the
			// Code column, and SortDirection below gives Descending.
			get { return IsSorted ? GetColumns().Find(mSort.Split(' ', ',')[0], true) : null; }
		}

		public ListSortDirection SortDirection
		{
			get { return IsSorted && mSort.Split(',')[0].TrimEnd().EndsWith("DESC", StringComparison.OrdinalIgnoreCase) ? ListSortDirection.Descending : ListSortDirection.Ascending; }
		}

		public object AddNew()
		{
			return NewObject;
		}

		public void AddIndex(PropertyDescriptor property)
		{
		}

		public void ApplySort(PropertyDescriptor property, ListSortDirection direction)
		{
			// For example, ascending on Name produces "Name ASC", which the Sort setter parses and
			// applies at once.
			Sort = property.Name + (direction == ListSortDirection.Descending ? " DESC" : " ASC");
		}

		public int Find(PropertyDescriptor property, object key)
		{
			// Returns the first row whose property value equals the key by object.Equals, or -1
			// when none does.
			return mItems.FindIndex(b => Equals(property.GetValue(b), key));
		}

		public void RemoveIndex(PropertyDescriptor property)
		{
		}

		public void RemoveSort()
		{
			// The rows keep their present order until the next load.
			Sort = null;
		}

		#endregion

		#region IList

		public object this[int index]
		{
			get { return mItems[index]; }
			set { throw new NotSupportedException(); }
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		public bool IsFixedSize
		{
			get { return false; }
		}

		public int Count
		{
			get { return mItems.Count; }
		}

		public object SyncRoot
		{
			get { return mItems; }
		}

		public bool IsSynchronized
		{
			get { return false; }
		}

		public int Add(object value)
		{
			throw new NotSupportedException();
		}

		public void Clear()
		{
			throw new NotSupportedException();
		}

		public bool Contains(object value)
		{
			return value is BusinessObject && mItems.Contains((BusinessObject)value);
		}

		public int IndexOf(object value)
		{
			return value is BusinessObject ? mItems.IndexOf((BusinessObject)value) : -1;
		}

		public void Insert(int index, object value)
		{
			throw new NotSupportedException();
		}

		public void Remove(object value)
		{
			throw new NotSupportedException();
		}

		public void RemoveAt(int index)
		{
			throw new NotSupportedException();
		}

		public void CopyTo(Array array, int index)
		{
			((ICollection)mItems).CopyTo(array, index);
		}

		public IEnumerator GetEnumerator()
		{
			return mItems.GetEnumerator();
		}

		#endregion

		public void Dispose()
		{
			// Calling Dispose again does nothing. Detaching the handlers stops the factory from
			// calling into the view and from keeping it reachable through its events.
			if (mIsDisposed)
				return;
			mIsDisposed = true;
			IsAlive = false;
			mFactory.BusinessObjectsCreated -= HandleBusinessObjectsCreated;
			mFactory.BusinessObjectsDeleted -= HandleBusinessObjectsDeleted;
			mFactory.BusinessObjectsUpdated -= HandleBusinessObjectsUpdated;
			mItems.Clear();
		}
	}
}
