using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using TalvoNix.DataAccess;

namespace TalvoNix.UserInterface
{
	public partial class GridViewEx
	{
		public delegate DomainSpecificRowIdentifierResult DomainSpecificRowIdentifierRequestedHandler(object row);
		public delegate void UnboundDataEventHandler(GridViewEx sender, UnboundDataEventArgs e);
		public delegate void MultiLevelGroupColumnEventHandler(GridViewEx sender, MultiLevelGroupColumnEventArgs e);

		/// <summary>
		/// The identity of a row's object that does not change when rows are reordered or
		/// filtered.
		/// </summary>
		public class DomainSpecificRowIdentifierResult
		{
			public string DomainSpecificRowIdentifier { get; set; }
		}

		/// <summary>Asks the value of a level column (see <see cref="MultiLevelGroupUtil"/>) for a row.</summary>
		public class UnboundDataEventArgs : EventArgs
		{
			public UnboundDataEventArgs(int rowIndex, string columnName)
			{
				RowIndex = rowIndex;
				ColumnName = columnName;
			}

			public int RowIndex { get; }
			public string ColumnName { get; }
			public object Value { get; set; }
		}

		/// <summary>
		/// Asks into how many levels grouping by the column splits; a handler that sets Handled
		/// and NumberOfLevels has the rows grouped by each level of the column in turn.
		/// </summary>
		public class MultiLevelGroupColumnEventArgs : EventArgs
		{
			public MultiLevelGroupColumnEventArgs(string columnName)
			{
				ColumnName = columnName;
			}

			public string ColumnName { get; }
			public int NumberOfLevels { get; set; }
			public bool Handled { get; set; }
		}

		public event DomainSpecificRowIdentifierRequestedHandler DomainSpecificRowIdentifierRequested;

		private UnboundDataEventHandler mUnboundData;
		private MultiLevelGroupColumnEventHandler mMultiLevelGroupColumn;
		private bool mIsSplittingGroups;

		public event UnboundDataEventHandler UnboundData
		{
			add
			{
				if (mUnboundData == null)
					CustomUnboundColumnData += HandleLevelColumnData;
				mUnboundData += value;
			}
			remove
			{
				mUnboundData -= value;
				if (mUnboundData == null)
					CustomUnboundColumnData -= HandleLevelColumnData;
			}
		}

		public event MultiLevelGroupColumnEventHandler MultiLevelGroupColumn
		{
			add
			{
				if (mMultiLevelGroupColumn == null)
					EndSorting += HandleGroupingChanged;
				mMultiLevelGroupColumn += value;
			}
			remove
			{
				mMultiLevelGroupColumn -= value;
				if (mMultiLevelGroupColumn == null)
					EndSorting -= HandleGroupingChanged;
			}
		}

		/// <summary>True while a saved view is put back on the grid.</summary>
		public bool IsViewLoading { get; internal set; }

		/// <summary>Whether the filter choices of date columns offer dates relative to today.</summary>
		public bool AllowRelativeDateFilters { get; set; } = true;

		/// <summary>The row's identity as given by the DomainSpecificRowIdentifierRequested handler; null without one.</summary>
		public string GetDomainSpecificRowIdentifier(int rowHandle)
		{
			object row = GetRow(rowHandle);
			return row == null ? null : DomainSpecificRowIdentifierRequested?.Invoke(row)?.DomainSpecificRowIdentifier;
		}

		/// <summary>
		/// The filters of the view as one: each column's filter under its field name, and the
		/// hidden filter under the empty name.
		/// </summary>
		public FilterComposite TotalFilter
		{
			get
			{
				FilterComposite composite = new FilterComposite();
				foreach (GridColumn column in Columns)
				{
					ColumnFilterInfoEx filterInfo = column.FilterInfo as ColumnFilterInfoEx;
					if (filterInfo != null && filterInfo.Filter != null)
						composite[column.FieldName] = new ColumnFilterDescriptor(column.FieldName, filterInfo.Filter, false);
				}
				if (HiddenFilter != null)
					composite[string.Empty] = new ColumnFilterDescriptor(HiddenFilter);
				return composite;
			}
			set
			{
				BeginUpdate();
				try
				{
					foreach (GridColumn column in Columns)
					{
						ColumnFilterDescriptor descriptor = value?[column.FieldName];
						column.FilterInfo = descriptor == null || descriptor.IsHidden ? ColumnFilterInfo.Empty : new ColumnFilterInfoEx(descriptor.Filter);
					}
					HiddenFilter = value?[string.Empty]?.Filter;
				}
				finally
				{
					EndUpdate();
				}
			}
		}

		public GridColumn EnableHiddenSortColumn(string hiddenColumnName, string sortColumnName, ColumnSortOrder sortOrder)
		{
			return EnableHiddenSortColumn(hiddenColumnName, sortColumnName, sortOrder, false);
		}

		/// <summary>
		/// Fits the visible columns to their contents, each at most as wide as the given number
		/// of characters.
		/// </summary>
		public void BestFitColumnsUpToMaxChars(int maxChars)
		{
			Font font = GridControl?.Font ?? Control.DefaultFont;
			int maxWidth = TextRenderer.MeasureText(new string('W', maxChars), font).Width;
			BestFitColumns();
			foreach (GridColumn column in Columns.Where(c => c.Visible))
				column.Width = Math.Min(column.Width, maxWidth);
		}

		private void HandleLevelColumnData(object sender, CustomColumnDataEventArgs e)
		{
			if (!e.IsGetData || !MultiLevelGroupUtil.IsMultiLevelColumnName(e.Column.FieldName))
				return;
			UnboundDataEventArgs args = new UnboundDataEventArgs(e.ListSourceRowIndex, e.Column.FieldName);
			mUnboundData?.Invoke(this, args);
			e.Value = args.Value;
		}

		/// <summary>
		/// Grouping by a column that splits into levels groups by one hidden column per level
		/// instead (named by MultiLevelGroupUtil, filled through UnboundData).
		/// </summary>
		private void HandleGroupingChanged(object sender, EventArgs e)
		{
			if (mIsSplittingGroups)
				return;
			List<GridColumn> grouped = Columns.Where(c => c.GroupIndex >= 0 && !MultiLevelGroupUtil.IsMultiLevelColumnName(c.FieldName)).OrderBy(c => c.GroupIndex).ToList();
			mIsSplittingGroups = true;
			try
			{
				foreach (GridColumn column in grouped)
				{
					MultiLevelGroupColumnEventArgs args = new MultiLevelGroupColumnEventArgs(column.FieldName);
					mMultiLevelGroupColumn?.Invoke(this, args);
					if (!args.Handled || args.NumberOfLevels < 1)
						continue;
					int groupIndex = column.GroupIndex;
					column.UnGroup();
					foreach (GridColumn later in Columns.Where(c => c.GroupIndex > groupIndex))
						later.GroupIndex += args.NumberOfLevels - 1;
					for (int level = 1; level <= args.NumberOfLevels; level++)
					{
						string levelName = column.FieldName + "#Level" + level;
						GridColumn levelColumn = Columns[levelName] ?? Columns.AddField(levelName);
						levelColumn.UnboundType = UnboundColumnType.Object;
						levelColumn.Caption = column.GetCaption() + " " + level;
						levelColumn.OptionsColumn.ShowInCustomizationForm = false;
						levelColumn.GroupIndex = groupIndex + level - 1;
					}
				}
			}
			finally
			{
				mIsSplittingGroups = false;
			}
		}
	}
}
