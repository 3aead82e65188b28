/*
 * Installs itself as the list view's item sorter and listens to its header clicks. A click sets
 * the column and order, and assigning Sorting makes the list view re-sort, calling Compare for
 * pairs of items. Until the first click or assignment the order is None, so Compare treats every
 * pair as equal.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// Sorts a list view by the column whose header the user clicks (a second click reverses the
	/// order): the given text columns compare as numbers when both values are numbers and as
	/// text otherwise, the date columns as dates.
	/// </summary>
	public class SortByColumn : IComparer
	{
		private readonly ListView mListView;
		private readonly ColumnHeader[] mTextColumns;
		private readonly ColumnHeader[] mDateColumns;
		private int mColumnIndex;
		private SortOrder mSorting = SortOrder.None;

		public SortByColumn(ListView listView, ColumnHeader[] textColumns, ColumnHeader[] dateColumns)
		{
			mListView = listView;
			mTextColumns = textColumns ?? new ColumnHeader[0];
			mDateColumns = dateColumns ?? new ColumnHeader[0];
			ColumnHeader first = mTextColumns.Concat(mDateColumns).FirstOrDefault();
			mColumnIndex = first == null ? 0 : first.Index;
			mListView.ListViewItemSorter = this;
			mListView.ColumnClick += HandleColumnClick;
		}

		public SortOrder Sorting
		{
			get { return mSorting; }
			set
			{
				mSorting = value;
				mListView.Sort();
			}
		}

		private bool IsSortable(int columnIndex)
		{
			return mTextColumns.Concat(mDateColumns).Any(c => c.Index == columnIndex);
		}

		private void HandleColumnClick(object sender, ColumnClickEventArgs e)
		{
			if (!IsSortable(e.Column))
				return;
			if (e.Column == mColumnIndex)
			{
				// Clicking the current column flips the order; from None the first click gives
				// Ascending.
				Sorting = mSorting == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending;
			}
			else
			{
				// The column is set before Sorting, so the re-sort already reads the new column.
				mColumnIndex = e.Column;
				Sorting = SortOrder.Ascending;
			}
		}

		public int Compare(object x, object y)
		{
			if (mSorting == SortOrder.None)
				return 0;

			string a = GetText((ListViewItem)x);
			string b = GetText((ListViewItem)y);
			int result;
			DateTime dateA, dateB;
			double numberA, numberB;
			// A date column whose two values don't both parse as dates falls through to the number
			// and text comparisons. For example, "9" and "10" compare as numbers, putting 9 first,
			// where text order would put "10" first.
			if (mDateColumns.Any(c => c.Index == mColumnIndex) && DateTime.TryParse(a, out dateA) && DateTime.TryParse(b, out dateB))
				result = dateA.CompareTo(dateB);
			else if (double.TryParse(a, NumberStyles.Any, CultureInfo.CurrentCulture, out numberA) && double.TryParse(b, NumberStyles.Any, CultureInfo.CurrentCulture, out numberB))
				result = numberA.CompareTo(numberB);
			else
				result = string.Compare(a, b, StringComparison.CurrentCultureIgnoreCase);

			return mSorting == SortOrder.Descending ? -result : result;
		}

		private string GetText(ListViewItem item)
		{
			// An item without that sub-item counts as empty text, which parses as neither date nor
			// number.
			return mColumnIndex < item.SubItems.Count ? item.SubItems[mColumnIndex].Text : string.Empty;
		}
	}
}
