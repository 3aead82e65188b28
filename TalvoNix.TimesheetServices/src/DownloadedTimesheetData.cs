/*
 * A serializable, cloneable list of DownloadedTimesheetInfo that passes every IList operation
 * straight to a private List. Clone gives a separate list holding the same elements, so adding to
 * or removing from one list leaves the other unchanged.
 */
namespace TalvoNix.TimesheetServices
{
	#region Using Directives

	using System;
	using System.Collections;
	using System.Collections.Generic;

	#endregion Using Directives

	[Serializable]
	public class DownloadedTimesheetData : IList<DownloadedTimesheetInfo>, ICloneable
	{
		#region Fields (1) 

		private List<DownloadedTimesheetInfo> mList;

		#endregion Fields 

		#region Constructors and Destructors (1) 

		public DownloadedTimesheetData()
		{
			mList = new List<DownloadedTimesheetInfo>();
		}

		#endregion Constructors and Destructors 

		#region List<DownloadedTimesheetInfo> (10) 

		public int IndexOf(DownloadedTimesheetInfo item)
		{
			return mList.IndexOf(item);
		}

		public void Insert(int index, DownloadedTimesheetInfo item)
		{
			mList.Insert(index, item);
		}

		public void RemoveAt(int index)
		{
			mList.RemoveAt(index);
		}

		public DownloadedTimesheetInfo this[int index]
		{
			get
			{
				return mList[index];
			}
			set
			{
				mList[index] = value;
			}
		}

		public void Add(DownloadedTimesheetInfo item)
		{
			mList.Add(item);
		}

		public void Clear()
		{
			mList.Clear();
		}

		public bool Contains(DownloadedTimesheetInfo item)
		{
			// Uses the default equality of DownloadedTimesheetInfo.
			return mList.Contains(item);
		}

		public void CopyTo(DownloadedTimesheetInfo[] array, int arrayIndex)
		{
			mList.CopyTo(array, arrayIndex);
		}

		public int Count
		{
			get { return mList.Count; }
		}

		public bool IsReadOnly
		{
			// A List reports false here, so the wrapper is always writable.
			get { return ((IList<DownloadedTimesheetInfo>)mList).IsReadOnly; }
		}

		public bool Remove(DownloadedTimesheetInfo item)
		{
			return mList.Remove(item);
		}

		public IEnumerator<DownloadedTimesheetInfo> GetEnumerator()
		{
			return mList.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return mList.GetEnumerator();
		}

		#endregion List<DownloadedTimesheetInfo> 

		#region ICloneable Members

		public object Clone()
		{
			DownloadedTimesheetData clone = new DownloadedTimesheetData();
			// Shallow copy: the elements themselves are shared with the original.
			clone.mList.AddRange(this.mList);
			return clone;
		}

		#endregion ICloneable Members
	}
}
