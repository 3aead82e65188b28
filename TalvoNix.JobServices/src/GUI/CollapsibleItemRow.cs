/*
 * Wraps each row of a cost-item table as a tree node and links nodes by matching each row's UID
 * against other rows' ParentUID. The builder wraps every row, sorts the list by ParentUID, then
 * for each item binary-searches the run of rows whose ParentUID equals its UID and attaches them
 * through AddChild, which also sets the child's Parent. The returned list stays flat and sorted,
 * holding every node including children.
 */
using System;
using System.Collections;
using System.Data;

using TalvoNix.DataAccess;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices.GUI
{
	public class CollapsibleItemRow : ICollapsibleItem
	{
		private ArrayList mChildren = new ArrayList();

		private DataRow mRow;
		private Guid mUID;
		private Guid mParentUID;

		private CollapsibleItemRow Parent {get;set;}

		public static ArrayList BuildFromCostItemsTable(DataTable costItemsTable)
		{
			ArrayList masterList = new ArrayList();
			ParentComparer parentComparer;

			foreach(DataRow row in costItemsTable.Rows)
			{
				masterList.Add(new CollapsibleItemRow(row));
			}

			// Now build the heirarchy.
			parentComparer = new ParentComparer();
			// Sorting by ParentUID puts all siblings in one contiguous run, which the search and
			// both scans below rely on.
			masterList.Sort(parentComparer);

			foreach(CollapsibleItemRow item in masterList)
			{
				// The comparer reads a Guid argument as the key itself and a list item as its
				// ParentUID, so this finds some row whose parent is this item, possibly mid-run.
				int foundIndex = masterList.BinarySearch(item.UID, parentComparer);

				if(foundIndex >= 0)
				{
					bool foundMore = true;

					// Step back to the first row of the run so no earlier sibling is missed.
					while(foundIndex > 0 & foundMore)
					{
						foundMore = ((CollapsibleItemRow)masterList[foundIndex - 1]).ParentUID == item.UID;

						if(foundMore)
						{
							foundIndex--;
						}
					}

					foundMore = true;

					// Then collect forward until a row with another ParentUID or the end of the
					// list.
					while(foundIndex < masterList.Count & foundMore)
					{
						CollapsibleItemRow testItem = (CollapsibleItemRow)masterList[foundIndex++];

						foundMore = testItem.ParentUID == item.UID;

						if(foundMore)
						{	
							item.AddChild(testItem);
						}
					}
				}
			}

			return masterList;
		}

		public override string ToString()
		{
			return "CollapsibleRow: WbsCode = " + mRow["WbsCode"]?.ToString() + " UID = " + mRow["UID"]?.ToString() + " ParentUID = " + mRow["ParentUID"]?.ToString();
		}

		private class ParentComparer : IComparer
		{
			public int Compare(object x, object y)
			{
				int returnValue = 0;

				try
				{
					Guid xId = x is Guid ? (Guid)x : ((ICollapsibleItem)x).ParentUID;
					Guid yId = y is Guid ? (Guid)y : ((ICollapsibleItem)y).ParentUID;

					returnValue = xId.CompareTo(yId);
				}
				catch(Exception e)
				{
					LogManager.Log(e);
				}

				return returnValue;
			}
		}

		public CollapsibleItemRow(DataRow row)
		{
			mRow = row;

			mUID = DataAccessManager.GetSafeDbGuid(row["UID"]);
			mParentUID = DataAccessManager.GetSafeDbGuid(row["ParentUID"]);
		}

		public Guid UID
		{
			get{return mUID;}
		}

		public Guid ParentUID
		{
			get{return mParentUID;}
		}

		public bool IsVisible
		{
			get{return DataAccessManager.GetSafeDbBool(mRow["IsVisible"]);}
			set{mRow["IsVisible"] = value;}
		}

		public ICollapsibleItem ParentCollapsibleItem
		{
			get{return Parent;}
		}

		public bool HasChildren
		{
			get{return mChildren != null && mChildren.Count > 0;}
		}

		public ArrayList Children
		{
			get{return mChildren;}
		}

		public object Row
		{
			get{return mRow;}
		}

		public string HiddenSort
		{
			get{return DataAccessManager.GetSafeDbString(mRow["HiddenSort"]);}
		}

		public int HierarchyLevel
		{
			get
			{
				int returnValue = 0;

				// Counts this node plus each ancestor, so a root gives 1 and its child 2.
				for(CollapsibleItemRow row = this; row != null; row = row.Parent)
				{
					returnValue++;
				}

				return returnValue;
			}
		}

		public bool IsDeleted
		{
			get{return mRow.RowState == DataRowState.Deleted;}
		}

		public void AddChild(CollapsibleItemRow child)
		{
			mChildren.Add(child);
			child.Parent = this;
		}
	}
}
