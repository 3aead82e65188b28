using DevExpress.XtraGrid.Columns;

using TalvoNix.DataAccess;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// A column filter given as a program Filter (conditions on the column's field) rather than
	/// as filter text: a cell fits when the Filter holds for its value. Tag carries what the owner
	/// needs to rebuild the filter (e.g. the selected UIDs).
	/// </summary>
	public class ColumnFilterInfoEx : ColumnFilterInfo
	{
		public ColumnFilterInfoEx(Filter filter) : this(filter, null)
		{
		}

		public ColumnFilterInfoEx(Filter filter, string displayText)
			: base(ColumnFilterType.Value, null, string.Empty, displayText ?? (filter == null ? null : filter.ToString()))
		{
			Filter = filter;
			Value = GetFirstFilterValue();
		}

		public Filter Filter { get; }

		public object Tag { get; set; }

		/// <summary>
		/// The value of the filter's first condition, or null without one.
		/// </summary>
		public object GetFirstFilterValue()
		{
			if (Filter == null)
				return null;
			foreach (object condition in Filter.Conditions)
			{
				Condition first = condition as Condition;
				if (first != null)
					return first.FilterValue;
			}
			return null;
		}

		public override bool Fits(object cellValue)
		{
			return Filter == null || Filter.Evaluate(new CellValue(cellValue));
		}

		/// <summary>
		/// One cell's value, given for whatever field the filter's conditions name.
		/// </summary>
		private class CellValue : IColumnDataContainer
		{
			private readonly object mValue;

			public CellValue(object value)
			{
				mValue = value;
			}

			public object GetFilterableColumnValue(string columnName)
			{
				return mValue;
			}

			public string GetFilterableColumnString(string columnName)
			{
				return mValue == null ? string.Empty : mValue.ToString();
			}

			public object GetHumanReadableForeignKeyColumnValue(string columnName)
			{
				return mValue;
			}

			public IViewContext ViewContext { get; set; }
		}
	}
}
