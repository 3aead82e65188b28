/*
 * Builds the data rows behind the timesheet dialog's cost-item grids and remembers the widths of
 * those grids' columns. A DetailGridBuilder subclass for employee time or for expenses turns each
 * master business object into one detail row. Each row's columns are named by a prefix plus a cost
 * item progress UID in 32-digit "N" form. The builder also fills a totals table with a row per
 * master object plus a trailing blank row for the grid's new-item row. GridColumnWidthManager
 * keeps widths keyed by grid name, the main grid's visible index and column prefix, so detail-grid
 * widths follow the main grid's column order, and writes them out as XML.
 */
using System;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using TalvoNix.JobServices;
using System.Data;
using TalvoNix.UserInterface;
using System.Collections;
using TalvoNix.UtilityServices.Configuration;
using System.Xml;
using System.Collections.Generic;
using TalvoNix.JobServices.GUI;
using System.Windows.Forms;

namespace TalvoNix.TimesheetServices.GUI
{
	public partial class TimesheetRecordDialog : TimesheetRecordForm, IRecordDialog, INavigableRecord
	{
		#region Nested Classes
		/// <summary>
		/// Fills employee-time rows; the three flags choose which optional per-progress columns are
		/// written, so they must match the columns present in the detail table, since the DataRow
		/// indexer throws for an unknown column name.
		/// </summary>
		private class EmployeeTimeDetailGridBuilder : DetailGridBuilder
		{
			private bool mShowOvertimeColumn;
			private bool mShowBillableColumn;
			private bool mShowDoubleTimeColumn;

			/// <summary>
			/// The arguments come in the order overtime, double time, billable, which differs from
			/// the field order, so swapping them shows the wrong columns.
			/// </summary>
			public EmployeeTimeDetailGridBuilder(TimesheetRecordDialog dialog, bool showOvertimeColumn, bool showDoubleTimeColumn, bool showBillableColumn)
				: base(dialog)
			{
				this.mShowOvertimeColumn = showOvertimeColumn;
				this.mShowBillableColumn = showBillableColumn;
				this.mShowDoubleTimeColumn = showDoubleTimeColumn;
			}

			public override void RefreshTotalsCallback()
			{
				// Skips the refresh when the dialog reports disposal through either IsDisposed or
				// IsHDDisposed, so no disposed control is touched.
				if (!mDialog.IsDisposed && !mDialog.IsHDDisposed)
				{
					mDialog.RefreshEmployeeTotals();
				}
			}

			/// <summary>
			/// Null entries in the master collection are skipped, so three details with one null
			/// give two detail rows plus the blank one, three rows in all.
			/// </summary>
			protected override void RefreshTotalsCore(DataTable totalsTable, ICollection view)
			{
				foreach (TimesheetDetail timesheetDetail in view)
				{
					if (timesheetDetail != null)
						AddTotalsRow(totalsTable, timesheetDetail);
				}
				// add empty row for New Row
				AddTotalsRow(totalsTable, null);
			}

			/// <summary>
			/// The blank row gets only Guid.Empty as its UID; its other columns keep whatever
			/// default the totals table gives them.
			/// </summary>
			private void AddTotalsRow(DataTable totalsTable, TimesheetDetail timesheetDetail)
			{
				DataRow totalsRow = totalsTable.NewRow();
				if (timesheetDetail != null)
				{
					totalsRow["TimesheetDetailUID"] = timesheetDetail.UID;
					totalsRow["STHours"] = timesheetDetail.STHours;
					totalsRow["OTHours"] = timesheetDetail.OTHours;
					totalsRow["DTHours"] = timesheetDetail.DTHours;
					totalsRow["Hours"] = timesheetDetail.TotalHours;
					// Hours are stored as they are, but the add-on total goes through the
					// timesheet's display conversion for cost values.
					totalsRow["AddOnTotal"] = mDialog.mTimesheet.GetDisplayedTotalCostValue(timesheetDetail.AddOnTotal);
				}
				else
				{
					totalsRow["TimesheetDetailUID"] = Guid.Empty;
				}

				totalsTable.Rows.Add(totalsRow);
			}

			/// <summary>
			/// A null parent is the blank new-item row, and it leaves every per-progress column
			/// untouched; otherwise a missing EmployeeTime shows zero hours and not billable.
			/// </summary>
			protected override void FillDetailDataRow(DataRow row, CostItemProgress progress, BusinessObject parent)
			{
				if (parent != null)
				{
					// The "N" format gives 32 hex digits with no hyphens, so a column name is the
					// prefix immediately followed by those digits.
					string progressUIDStr = progress.UID.ToString("N");
					EmployeeTime employeeTime = mDialog.GetEmployeeTime(progress, parent as TimesheetDetail);
					if (employeeTime == null)
					{
						row[StandardTimeColumnPrefix + progressUIDStr] = 0.0;
						if (mShowOvertimeColumn)
							row[OvertimeColumnPrefix + progressUIDStr] = 0.0;
						if (mShowDoubleTimeColumn)
							row[DoubleTimeColumnPrefix + progressUIDStr] = 0.0;
						if (mShowBillableColumn)
							row[BillableColumnPrefix + progressUIDStr] = false;
					}
					else
					{
						row[StandardTimeColumnPrefix + progressUIDStr] = employeeTime.Hours;

						if (mShowOvertimeColumn)
							row[OvertimeColumnPrefix + progressUIDStr] = employeeTime.Hours2;

						if (mShowDoubleTimeColumn)
							row[DoubleTimeColumnPrefix + progressUIDStr] = employeeTime.Hours3;

						if (mShowBillableColumn)
							row[BillableColumnPrefix + progressUIDStr] = employeeTime.IsBillable;
					}
				}
			}
		}

		/// <summary>
		/// Unlike the employee builder, this one writes all four per-progress columns with no
		/// flags, so the expense detail table must hold quantity, unit cost, total and billable
		/// columns for every progress.
		/// </summary>
		private class ExpenseDetailGridBuilder : DetailGridBuilder
		{
			public ExpenseDetailGridBuilder(TimesheetRecordDialog dialog)
				: base(dialog)
			{
			}

			public override void RefreshTotalsCallback()
			{
				if (!mDialog.IsDisposed && !mDialog.IsHDDisposed)
				{
					mDialog.RefreshExpenseTotals();
				}
			}

			protected override void RefreshTotalsCore(DataTable totalsTable, ICollection view)
			{
				foreach (TimesheetExpense timesheetExpense in view)
				{
					if (timesheetExpense != null)
						AddTotalsRow(totalsTable, timesheetExpense);
				}
				// add empty row for New Row
				AddTotalsRow(totalsTable, null);
			}

			private void AddTotalsRow(DataTable totalsTable, TimesheetExpense expense)
			{
				DataRow totalsRow = totalsTable.NewRow();
				if (expense != null)
				{
					totalsRow["TimesheetExpenseUID"] = expense.UID;
					// An invalid total quantity is shown as NaN rather than zero, so an unknown
					// quantity stays distinct from an empty one.
					totalsRow["Quantity"] = expense.IsTotalQuantityValid ? expense.TotalQuantity.DisplayValue : double.NaN;
					// Costs use the expense's own display conversion, not the timesheet's as
					// employee add-ons do.
					totalsRow["TotalExpense"] = expense.GetDisplayedTotalCostValue(expense.TotalCost);
				}
				else
				{
					totalsRow["TimesheetExpenseUID"] = Guid.Empty;
				}

				totalsTable.Rows.Add(totalsRow);
			}

			protected override void FillDetailDataRow(DataRow row, CostItemProgress progress, BusinessObject parent)
			{
				if (parent != null)
				{
					string progressUIDStr = progress.UID.ToString("N");
					TimesheetExpense expense = parent as TimesheetExpense;
					TimesheetExpenseDetail expenseDetail = mDialog.GetExpenseDetail(progress, expense);
					// No detail for this progress shows zero amounts and not billable.
					if (expenseDetail == null)
					{
						row[QuantityColumnPrefix + progressUIDStr] = 0.0;
						row[UnitCostColumnPrefix + progressUIDStr] = 0.0;
						row[TotalExpenseColumnPrefix + progressUIDStr] = 0.0;
						row[BillableColumnPrefix + progressUIDStr] = false;
					}
					else
					{
						row[QuantityColumnPrefix + progressUIDStr] = expenseDetail.Quantity.DisplayValue;
						// Quantity uses its DisplayValue while unit and total cost pass through
						// the expense's display converters.
						row[UnitCostColumnPrefix + progressUIDStr] = expense.GetDisplayedUnitCostValue(expenseDetail.UnitCost);
						row[TotalExpenseColumnPrefix + progressUIDStr] = expense.GetDisplayedTotalCostValue(expenseDetail.TotalCost);
						row[BillableColumnPrefix + progressUIDStr] = expenseDetail.IsBillable;
					}
				}
			}
		}
		#endregion

		#region Private Classes

		/// <summary>
		/// Read-only description of one grid column; the shorter constructors default to two
		/// decimal places, FieldFormat.None, no summary format, no custom summary and no timesheet
		/// currency.
		/// </summary>
		private class GridColumnInfo
		{
			private string mFieldName;
			private string mCaption;
			private Type mType;
			private DecimalPrecision mDecimalPrecision;
			private FieldFormat mFieldFormat;
			private string mSummaryFormat;
			private bool mIsCustomSummary;
			private bool mUseTimesheetCurrency;

			public GridColumnInfo(string fieldName, string caption, Type type)
				: this(fieldName, caption, type, DecimalPrecision.Two, FieldFormat.None, null, false, false)
			{
			}

			public GridColumnInfo(string fieldName, string caption, Type type, string summaryFormat)
				: this(fieldName, caption, type, DecimalPrecision.Two, FieldFormat.None, summaryFormat, false, false)
			{
			}

			public GridColumnInfo(string fieldName, string caption, Type type, DecimalPrecision precision, FieldFormat format)
				: this(fieldName, caption, type, precision, format, null, false, false)
			{
			}

			public GridColumnInfo(string fieldName, string caption, Type type, DecimalPrecision precision, FieldFormat format,
				string summaryFormat, bool isCustomSummary, bool useTimesheetCurrency)
			{
				mFieldName = fieldName;
				mCaption = caption;
				mType = type;
				mDecimalPrecision = precision;
				mFieldFormat = format;
				mSummaryFormat = summaryFormat;
				mIsCustomSummary = isCustomSummary;
				mUseTimesheetCurrency = useTimesheetCurrency;
			}

			public string FieldName
			{
				get { return mFieldName; }
			}

			public string Caption
			{
				get { return mCaption; }
			}

			public Type Type
			{
				get { return mType; }
			}

			public DecimalPrecision DecimalPrecision
			{
				get { return mDecimalPrecision; }
			}

			public FieldFormat FieldFormat
			{
				get { return mFieldFormat; }
			}

			public string SummaryFormat
			{
				get { return mSummaryFormat; }
			}

			public bool IsCustomSummary
			{
				get { return mIsCustomSummary; }
			}

			public bool UseTimesheetCurrency
			{
				get { return mUseTimesheetCurrency; }
			}
		}

		private class GridColumnWidthManager
		{
			private GridControlEx mGridCostItems;
			/// <summary>
			/// Grid name, then the main cost-items grid's visible index, then column prefix, then
			/// width; sorted maps make the XML output come out ordered by index and then prefix.
			/// </summary>
			private SortedDictionary<string, SortedDictionary<int, SortedDictionary<string, int>>> mGridColumnWidths =
				new SortedDictionary<string, SortedDictionary<int, SortedDictionary<string, int>>>();

			public GridColumnWidthManager(GridControlEx gridCostItems)
			{
				mGridCostItems = gridCostItems;
			}

			/// <summary>
			/// For each visible main-grid column, looks up prefix plus that column's field name in
			/// the given grid and files its width under the main column's visible index, so widths
			/// move with the main grid's ordering.
			/// </summary>
			public void SaveCurrentColumnWidths(GridControlEx grid)
			{
				foreach (GridColumn column in mGridCostItems.PrimaryView.VisibleColumns)
				{
					int visibleIndex = column.VisibleIndex;
					foreach (string colPrefix in AllColumnPrefixes)
					{
						string colName = colPrefix + column.FieldName;
						GridColumn detailColumn = grid.PrimaryView.Columns.ColumnByFieldName(colName);
						if (detailColumn != null)
						{
							SaveColumnWidth(grid.Name, visibleIndex, colPrefix, detailColumn.Width);
						}
					}
				}
			}

			public void SaveColumnWidth(string gridName, int visibleIndex, string columnPrefix, int columnWidth)
			{
				SortedDictionary<int, SortedDictionary<string, int>> columnInfo;
				// A missing or null level is replaced with a new empty map before writing.
				if (!mGridColumnWidths.TryGetValue(gridName, out columnInfo) || columnInfo == null)
				{
					columnInfo = new SortedDictionary<int, SortedDictionary<string, int>>();
					mGridColumnWidths[gridName] = columnInfo;
				}

				SortedDictionary<string, int> prefixInfo;
				if (!columnInfo.TryGetValue(visibleIndex, out prefixInfo) || prefixInfo == null)
				{
					prefixInfo = new SortedDictionary<string, int>();
					columnInfo[visibleIndex] = prefixInfo;
				}

				prefixInfo[columnPrefix] = columnWidth;
			}

			/// <summary>
			/// The main grid's widths are looked up under the empty prefix; detail grids use the
			/// first two characters of the field name, so their field names must start with a
			/// two-character prefix.
			/// </summary>
			public int GetSavedColumnWidth(GridColumn column, int visibleIndex, int defaultWidth)
			{
				int savedWidth = -1;
				GridControl grid = column.View.GridControl;
				SortedDictionary<int, SortedDictionary<string, int>> columnInfo;
				SortedDictionary<string, int> prefixInfo;
				if (mGridColumnWidths.TryGetValue(grid.Name, out columnInfo) && columnInfo != null &&
					columnInfo.TryGetValue(visibleIndex, out prefixInfo) && prefixInfo != null)
				{
					string prefixKey = (grid == mGridCostItems) ? string.Empty : column.FieldName.Substring(0, 2);
					if (prefixInfo.ContainsKey(prefixKey))
					{
						savedWidth = prefixInfo[prefixKey];
					}
				}
				// A stored zero is returned as zero; only a missing entry falls back to
				// defaultWidth.
				if (savedWidth >= 0)
					return savedWidth;
				return defaultWidth;
			}

			/// <summary>
			/// Updates are batched between BeginUpdate and EndUpdate so the grid lays out once.
			/// </summary>
			public void RestoreColumnWidths(GridControlEx grid)
			{
				grid.BeginUpdate();
				foreach (GridColumn column in grid.PrimaryView.VisibleColumns)
				{
					int visibleIndex = -1;
					if (grid == mGridCostItems)
					{
						visibleIndex = column.VisibleIndex;
					}
					else
					{
						// Stripping the two-character prefix gives the main grid's field name; if
						// no such column exists the index stays -1 and no saved width is normally
						// found.
						GridColumn mainColumn =
							mGridCostItems.PrimaryView.Columns.ColumnByFieldName(column.FieldName.Substring(2));
						if (mainColumn != null)
						{
							visibleIndex = mainColumn.VisibleIndex;
						}
					}
					// Passing -1 as the default and requiring a width above zero leaves a column
					// unchanged when nothing useful was saved.
					int savedWidth = GetSavedColumnWidth(column, visibleIndex, -1);
					if (savedWidth > 0)
					{
						column.Width = savedWidth;
					}
				}
				grid.EndUpdate();
			}

			/// <summary>
			/// Writes one GridColumn element per saved index and prefix of this grid; a null
			/// itemMode is written as an empty attribute.
			/// </summary>
			public void SaveGridColumnLayout(GridControlEx grid, XmlTextWriter xmlOut, string itemMode)
			{
				SortedDictionary<int, SortedDictionary<string, int>> columnInfo;
				if (mGridColumnWidths.TryGetValue(grid.Name, out columnInfo) && columnInfo != null)
				{
					foreach (KeyValuePair<int, SortedDictionary<string, int>> visibleIndex in columnInfo)
					{
						int key = visibleIndex.Key;
						SortedDictionary<string, int> prefixInfo;
						if (columnInfo.TryGetValue(key, out prefixInfo) && prefixInfo != null)
						{
							foreach (KeyValuePair<string, int> columnPrefix in prefixInfo)
							{
								// A failed write is logged and the loop goes on with the next
								// entry.
								try
								{
									xmlOut.WriteStartElement("GridColumn");
									xmlOut.WriteAttributeString("Grid", grid.Name);
									xmlOut.WriteAttributeString("ColumnPrefix", columnPrefix.Key);
									xmlOut.WriteAttributeString("VisibleIndex", key.ToString());
									xmlOut.WriteAttributeString("Width", columnPrefix.Value.ToString());
									xmlOut.WriteAttributeString("ItemMode", itemMode ?? string.Empty);
									xmlOut.WriteEndElement();
								}
								catch (Exception ex)
								{
									LogManager.Log(ex);
								}
							}
						}
					}
				}
			}
		}

		#endregion

		#region Delegates
		private delegate void AddRemoveCostItemColumnDelegate(IList<CostItemProgress> progressList);
		private delegate void RefreshCostItemProgressHandler(CostItemProgress progress, PublishedCostItem pci);
		private delegate void RemoveTimeRowsDelegate(IList<TimesheetDetail> timesheetDetails);
		private delegate void UpdateCostItemColumnsDelegate(IList<CostItemProgress> progressList);
		#endregion

		#region Refresh Methods
		abstract private partial class DetailGridBuilder : IDisposable
		{
			/// <summary>
			/// The master grid's DataSource must be an ICollection; the cast throws otherwise.
			/// </summary>
			public void RefreshTotals(GridControlEx totalsGrid, GridControlEx masterGrid,
				DataTable totalsTable, RowCellCustomDrawEventHandler customDrawCellHandler)
			{
				totalsGrid.BeginUpdate();
				totalsTable.Clear();

				RefreshTotalsCore(totalsTable, (ICollection)masterGrid.DataSource);

				totalsGrid.SetDataSource(totalsTable);
				totalsGrid.EndUpdate();
				// update styles
				totalsGrid.PrimaryView.CustomDrawCell -= customDrawCellHandler;
				totalsGrid.PrimaryView.CustomDrawCell += customDrawCellHandler;
				totalsGrid.PrimaryView.InvalidateRows();
			}

			public void CreateDetailDataRows(GridControlEx masterGrid, DataTable detailTable,
				IList<CostItemProgress> costItemProgresses, Hashtable masterObjectsByDetailRow)
			{
				// Null master objects get no row; the blank row is added last with Guid.Empty as
				// its key.
				foreach (BusinessObject bo in (masterGrid.DataSource as ICollection))
				{
					if (bo != null)
					{
						CreateDetailDataRow(detailTable, bo, costItemProgresses, masterObjectsByDetailRow);
					}
				}
				// Create a blank row
				CreateDetailDataRow(detailTable, null, costItemProgresses, masterObjectsByDetailRow);
			}

			private void CreateDetailDataRow(DataTable detailTable, BusinessObject parent, IList<CostItemProgress> costItemProgresses,
				Hashtable masterObjectsByDetailRow)
			{
				// Rows.Find needs a primary key, so a table without one gets no rows at all.
				if (detailTable.PrimaryKey == null || detailTable.PrimaryKey.Length == 0)
					return;

				DataColumn pkColumn = detailTable.PrimaryKey[0];
				Guid parentUID = (parent == null) ? Guid.Empty : parent.UID;

				// An existing row for the same UID is left as is, so a second call neither
				// duplicates nor refreshes it.
				DataRow row = detailTable.Rows.Find(parentUID);
				if (row == null)
				{
					row = detailTable.NewRow();
					row[pkColumn.ColumnName] = parentUID;

					if (costItemProgresses != null)
					{
						foreach (CostItemProgress progress in costItemProgresses)
						{
							FillDetailDataRow(row, progress, parent);
						}
					}

					detailTable.Rows.Add(row);
					// Maps the new row back to its master object; the blank row maps to null.
					masterObjectsByDetailRow[row] = parent;
				}
			}

			public void Dispose()
			{
				// Dispose only drops the dialog reference; the builder keeps no other resources.
				mDialog = null;
			}
		}
		#endregion
	}
}
