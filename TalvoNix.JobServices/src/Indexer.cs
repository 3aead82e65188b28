/*
 * Presents a run of numbered columns on a business object (the field name followed by 0, 1, …) as
 * one indexed property. The column positions for each table, field and count are computed once and
 * cached in a static table. A normal write raises ValueChanging, where a handler may set Handled
 * to cancel the store. Otherwise the value is stored and ValueChanged follows. A direct write
 * stores without raising either event. Subclasses add typed double and bool access.
 */
using System;
using System.Collections;

namespace TalvoNix.JobServices
{
	#region IndexedValueChangingEventArgs : EventArgs

	/// <summary>
	/// Raised only for non-direct writes, so Direct arrives false. Setting Handled stops the value
	/// from being stored and from raising ValueChanged.
	/// </summary>
	public class IndexedValueChangingEventArgs : EventArgs
    {
		#region Data

		private int mIndex;
		private object mNewValue;
		private bool mDirect;
		private bool mHandled;

		#endregion

		#region Public Properties

		public int Index { get { return mIndex; } }
		public object NewValue { get { return mNewValue; } }
		public bool Direct { get { return mDirect; } set { mDirect = value; } }
		public bool Handled { get { return mHandled; } set { mHandled = value; } }

		#endregion

		#region Construction

		public IndexedValueChangingEventArgs(int index, object newValue, bool direct)
		{
			mIndex = index;
			mNewValue = newValue;
			mDirect = direct; 
		}

		#endregion
	}

	#endregion

	#region IndexedValueChangedEventArgs : EventArgs

	public class IndexedValueChangedEventArgs : EventArgs
    {
		#region Data

		private int mIndex;
		private object mNewValue;

		#endregion

		#region Public Properties

		public int Index { get { return mIndex; } }
		public object NewValue { get { return mNewValue; } }

		#endregion

		public IndexedValueChangedEventArgs(int index, object newValue)
		{
			mIndex = index;
			mNewValue = newValue;
		}
	}

	#endregion

	public class Indexer
	{
		#region Public Events

		public event IndexedValueChangingEventHandler ValueChanging;
		public event IndexedValueChangedEventHandler ValueChanged;

		#endregion

		#region Data

		protected BusinessObject mBusinessObject;
		protected int mNumberOfIndices;

		protected int[] mColumnIndexMap;
		/// <summary>
		/// Shared across all indexers. Key = table name + field name + count.
		/// </summary>
		private static Hashtable mColumnIndexMaps = new Hashtable();

		#endregion

		/// <summary>
		/// If the business object has no factory, no map is built and every index access will fail.
		/// </summary>
		protected Indexer(BusinessObject businessObject, string fieldName, int numberOfIndices)
		{
			mBusinessObject = businessObject;
			mNumberOfIndices = numberOfIndices;

			if (mBusinessObject.mFactory != null)
			{
				// For example, table "Items", field "Qty" and 3 indices give the key "ItemsQty3".
				// The map then holds the value indices of Qty0, Qty1 and Qty2.
				string key = mBusinessObject.mFactory.TableName + fieldName + numberOfIndices.ToString();
				mColumnIndexMap = (int[])mColumnIndexMaps[key];
				if (mColumnIndexMap == null)
				{
					BusinessObjectFactory factory = mBusinessObject.mFactory;

					mColumnIndexMap = new int[mNumberOfIndices];
					for (int i=0; i<mNumberOfIndices; i++)
						mColumnIndexMap[i] = (int)factory.mColumnValueIndices[fieldName + i.ToString()];

					mColumnIndexMaps.Add(key, mColumnIndexMap);
				}
			}
		}

		public void Dispose()
		{
			mBusinessObject = null;
		}

		public int[] ColumnIndexMap { get { return mColumnIndexMap; } }

		/// <summary>
		/// Index is a position in the run, 0 to count−1, mapped to the object's column index.
		/// </summary>
		protected object this[int index]
		{
			get { return mBusinessObject.GetColumnValue(mColumnIndexMap[index]); }
			set { this[index, false] = value; }
		}

		/// <summary>
		/// The setter routes through SetColumnValueDirect using the mapped column's name.
		/// </summary>
		protected object this[int index, bool direct]
		{
			set
			{
				IndexedValueChangingEventArgs changingArgs = null;
				if ((!direct) && (ValueChanging != null))
				{
					changingArgs = new IndexedValueChangingEventArgs(index, value, direct);
					ValueChanging(this, changingArgs);
				}

				if ((changingArgs == null) || (!changingArgs.Handled))
				{
					mBusinessObject.SetColumnValueDirect(mBusinessObject.mFactory.mColumnValueNames[mColumnIndexMap[index]], value);

					if ((!direct) && (ValueChanged != null))
						ValueChanged(this, new IndexedValueChangedEventArgs(index, value));
				}
			}
		}
	}

	#region DoubleIndexer : Indexer

	public class DoubleIndexer : Indexer
	{
		/// <summary>
		/// When false, negative writes are stored as 0.0. For example, -5 is stored as 0.
		/// </summary>
		private bool mAllowNegatives = true;

		public DoubleIndexer(BusinessObject businessObject, string fieldName, int numberOfIndices, bool allowNegatives)
			: base (businessObject, fieldName, numberOfIndices)
		{
			mAllowNegatives = allowNegatives;
		}

		#region Public Properties

		public double this[int index]
		{
			get
			{
				object result = base[index];
				// Stored values may be Quantity objects; their numeric Value is returned. Anything
				// else is cast straight to double.
				if (result is Quantity)
					return ((Quantity)result).Value;
				else
					return (double)result;
			}
			set { this[index, false] = value; }
		}

		/// <summary>
		/// The direct flag matters only for writes; reading with it is the same as the single-index
		/// getter.
		/// </summary>
		public double this[int index, bool direct]
		{
			get { return this[index]; }
			set
			{
				if ((!mAllowNegatives) && (value < 0.0))
					value = 0.0;
				base[index, direct] = value;
			}
		}
		#endregion
    }
	#endregion

	#region BoolIndexer : Indexer

	public class BoolIndexer : Indexer
	{
		public BoolIndexer(BusinessObject businessObject, string fieldName, int numberOfIndices)
			: base (businessObject, fieldName, numberOfIndices)
		{
		}

		#region Public Properties

		/// <summary>
		/// Reads through GetColumnBool rather than the base object getter.
		/// </summary>
		public bool this[int index]
		{
			get { return mBusinessObject.GetColumnBool(mColumnIndexMap[index]); }
			set { this[index, false] = value; }
		}

		public bool this[int index, bool direct]
		{
			get	{ return this[index]; }
			set	{ base[index, direct] = value; }
		}

		#endregion
    }

	#endregion
}
