/*
 * Drives a DevExpress grid that shows production figures for the selected cost items as a fixed
 * table of 20 rows and 8 columns. The rows form three groups of five (durations, output per unit,
 * input per unit), separated by empty gap rows and followed by man and equipment count rows. Each
 * allowed cell is wrapped in a GridCellControl keyed by a name built from its row and column, and
 * the dialog controller binds that name as a property. The view hides rows by filtering on the
 * hidden RowVisible column, so grid row handles are mapped back to table indices by label text
 * before any cell name is built. A settings drop-down stores hidden row indices as a user
 * preference, and custom drawing adds a driver arrow and productivity asterisks from state set by
 * UpdateProductionIndicators and UpdateProductivityFactorIndicators.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;

using DevExpress.Data;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors.ViewInfo;
using DevExpress.Utils.Menu;

using TalvoNix.JobServices;
using TalvoNix.UserInterface;

namespace TalvoNix.CostItemServices.GUI
{
	/// <summary>
	/// Owns the table, the name-to-control map and the event handlers, and the constructor wires
	/// all of them. The RecordDialogController must already hold business objects, because the
	/// constructor formats row labels from the first cost item's unit of measure.
	/// </summary>
	public class ProductionControlHelper
	{
		#region Constants

		/// <summary>
		/// User preference key whose value is a comma-separated list of hidden table row indices,
		/// for example "3,12"; UpgradeSetting converts an older format with "group-item" entries.
		/// </summary>
		private const string HiddenProductionFieldsPreferenceName = "HiddenProductionFields";
		/// <summary>
		/// Column names shared by the DataTable, the grid columns, the filter string and
		/// GenerateCellName, which assumes the grid columns keep the table's order: Duration at 2
		/// through Summary at 5.
		/// </summary>
		private const string ColumnNameLabels = "Labels";
		private const string ColumnNameRowVisible = "RowVisible";
		private const string ColumnNameDuration = "Duration";
		private const string ColumnNameFactored = "Factored";
		private const string ColumnNameQuantity = "Quantity";
		private const string ColumnNameSummary = "Summary";
		private const string ColumnNameFactoredIndicators = "FactoredIndicator";
		private const string ColumnNameProductionIndicators = "ProductionIndicator";
		/// <summary>
		/// Values stored in the FactoredIndicator column; HandleCustomDrawCell compares against
		/// them to place the asterisk.
		/// </summary>
		private const string ManHourIndicator = "M";
		private const string EquipmentIndicator = "E";

		#endregion

		#region Data fields

		/// <summary>
		/// Production driver value per table row, read at the same index as mLabels and
		/// mManHourEquipmentIndicators in CreateDataSource. HandleCustomDrawCell compares it with
		/// VisibleIndicator to draw the arrow. A negative entry marks a gap or count row, which
		/// IsCellEnabled disables and IsCellControlAllowed excludes, except in the Duration column
		/// of the two count rows.
		/// </summary>
		private static readonly int[] mOrderedProductionDrivers = new int[] {
			5,			//DayRowIndex
			9,			//ShiftRowIndex
			0,			//HourRowIndex
			7,			//ManHoursRowIndex
			3,			//EquipHoursRowIndex
			-9999,		//GapBetweenDurationManEquipmenHours

			11,			//UMPerDayRowIndex
			14,			//UMPerShiftRowIndex
			12,			//UMPerHourRowIndex
			13,			//UMPerManHourRowIndex
			2,			//UMPerEquipHourRowIndex
			-9999,		//GapBetweenProductionOutputAndHourlyRate

			1,			//DaysPerUMRowIndex
			10,			//ShiftsPerUMRowIndex
			6,			//HoursPerUMRowIndex
			8,			//ManHoursPerUMRowIndex
			4,			//EquipHoursPerUMRowIndex
			-9999,		//GapBetweenProductionInputAndHourlyRate

			-9999,		//ManCountQuantityRowIndex
			-9999		//EquipCountQuantityRowIndex
		};

		/// <summary>
		/// Cell controls keyed by the name from GenerateCellName, and the same string is bound as
		/// the property name. Keys must be unique, and any non-empty name looked up later must have
		/// been registered by InitProductionControls.
		/// </summary>
		private Dictionary<string, GridCellControl> mControls = new Dictionary<string, GridCellControl>();
		/// <summary>
		/// Fixed table built by CreateDataSource whose row order never changes, so a row's index
		/// serves as its identity for cell names, menu tags and the hidden-rows preference.
		/// </summary>
		private DataTable mTable = null;
		/// <summary>
		/// Bound to the grid; the grid's ActiveFilterString, not this view, does the row hiding.
		/// </summary>
		private DataView mDataView = null;

		private RecordDialogController mDialogController = null;
		private ProductionControl mProductionControl = null;
		/// <summary>
		/// In the constructor, every grid column after the first is given two-decimal formatting
		/// through this controller.
		/// </summary>
		private DecimalPrecisionController mDpController = null;
		/// <summary>
		/// Supplies each cell's DisplayStyle through HandleGridCustomDisplayStyle.
		/// </summary>
		private GridCellStyleController mStyleController = null;

		/// <summary>
		/// One numeric text editor shared by every column after the first;
		/// HandleCellValidatingEditor converts its text to a double.
		/// </summary>
		private RepositoryItemTextEdit mRepositoryItemNumeric = null;
		/// <summary>
		/// Row visibility menu. Item 0 is Show All, and every later item carries its table row
		/// index in Tag.
		/// </summary>
		private DXPopupMenu popupMenu = null;

		/// <summary>
		/// Row labels in table order. UpdateLabels passes each one through String.Format with the
		/// unit of measure name, and the empty entries are the gap rows. Non-empty labels must stay
		/// distinct, because GetDataSourceRowIndex finds a row by its label text; an empty caption
		/// also starts a new menu group.
		/// </summary>
		private readonly String[] mLabels = new String[] {
			UIContent.ProductionDays,
			UIContent.ProductionShifts,
			UIContent.ProductionHours,
			UIContent.ProductionManHours,
			UIContent.ProductionEquipHours,
			String.Empty,
			UIContent.ProductionUMPerDay,
			UIContent.ProductionUMPerShift,
			UIContent.ProductionUMPerHour,
			UIContent.ProductionUMPerManHour,
			UIContent.ProductionUMPerEquipHour,
			String.Empty,
			UIContent.ProductionDaysPerUM,
			UIContent.ProductionShiftsPerUM,
			UIContent.ProductionHoursPerUM,
			UIContent.ProductionManHoursPerUM,
			UIContent.ProductionEquipHoursPerUM,
			String.Empty,
			UIContent.ProductionManCount,
			UIContent.ProductionEquipCount
		};

		/// <summary>
		/// Columns that never get a GridCellControl; Labels is listed here even though the table
		/// stores it.
		/// </summary>
		private readonly String[] mUnboundColumns = new String[] {
			ColumnNameLabels,
			ColumnNameRowVisible,
			ColumnNameFactoredIndicators,
			ColumnNameProductionIndicators
		};

		/// <summary>
		/// Per-row flag for the Factored column asterisk: M on rows 3, 9 and 15 (the man hour rows)
		/// and E on rows 4, 10 and 16 (the equipment hour rows).
		/// </summary>
		private readonly String[] mManHourEquipmentIndicators = new String[] {
			String.Empty,	String.Empty,	String.Empty,	ManHourIndicator,	EquipmentIndicator,
			String.Empty,	String.Empty,	String.Empty,	String.Empty,		ManHourIndicator,
			EquipmentIndicator,	String.Empty,	String.Empty,	String.Empty,	String.Empty,
			ManHourIndicator,	EquipmentIndicator,	String.Empty,	String.Empty, String.Empty
		};

		/// <summary>
		/// Shared by all instances and loaded on first use by the DriverRightArrow and RedStar
		/// properties.
		/// </summary>
		private static Image mDriverRightArrow;
		private static Image mRedStar;

		#endregion

		#region Construction and finalization

		/// <summary>
		/// Order matters. CustomizeGrid runs first because it creates and binds the table that the
		/// column loop and InitProductionControls read. UpdateProduction formats the labels before
		/// the settings menu copies them as captions. Controls are bound only after
		/// InitProductionControls has filled mControls.
		/// </summary>
		public ProductionControlHelper(RecordDialogController dialogController, DecimalPrecisionController dpController, ProductionControl productionControl)
		{
			mDialogController = dialogController;
			mProductionControl = productionControl;
			mDpController = dpController;

			CustomizeGrid();
			mRepositoryItemNumeric = new RepositoryItemTextEdit();
			// Every column after the first, hidden helper columns included, gets two-decimal
			// formatting and the shared numeric editor.
			foreach (GridColumn col in mProductionControl.gridView.Columns)
			{
				if (col.AbsoluteIndex > 0)
				{
					mDpController.AddGridColumn(col, DecimalPrecision.Two, FieldFormat.None);
					col.ColumnEdit = mRepositoryItemNumeric;
				}
			}

			mProductionControl.gridProduction.RepositoryItems.Add(mRepositoryItemNumeric);
			UpdateProduction();
			InitProductionControls();

			// Each generated cell name doubles as the property name the dialog controller binds
			// the control to.
			foreach (KeyValuePair<string, GridCellControl> control in mControls)
			{
				mDialogController.BindControlToProperty(control.Value, control.Key);
			}

			// The style, focus, value-change and validation handlers all map a grid cell back to
			// its GridCellControl through the table row index.
			mStyleController = new GridCellStyleController(mProductionControl.gridProduction);
			mStyleController.CustomDisplayStyle += HandleGridCustomDisplayStyle;

			mProductionControl.gridProduction.FocusedCellChanged += HandleProductionFocusedCellChanged;
			mProductionControl.gridView.CellValueChanged += HandleCellValueChanged;

			mProductionControl.gridView.ValidatingEditor += HandleCellValidatingEditor;

			CreateCustomizeContextMenu();
		}

		#endregion

		#region Grid customization

		/// <summary>
		/// Driver value of the first cost item, signed by IsLeaf. A Duration cell shows the arrow
		/// when its row's ProductionIndicator equals this value.
		/// </summary>
		private int VisibleIndicator { get; set; }
		/// <summary>
		/// Set by SetProductivityFactorExplanationVisible; together with the next flag, it turns on
		/// the asterisk for the M or E rows of the Factored column.
		/// </summary>
		private bool VisibleManHoursProductivityIndicator { get; set; }
		private bool VisibleEquipmentHoursProductivityIndicator { get; set; }

		// Load all cost items for this production control - could be multiple.
		public ArrayList CostItems { get { return mDialogController.GetBusinessObjects(); } }
		/// <summary>
		/// First cost item of the selection, or null when there is none; UpdateProduction and
		/// UpdateProductionIndicators dereference it directly.
		/// </summary>
		private CostItem CostItem { get { return CostItems?.Cast<CostItem>().FirstOrDefault(); } }

		/// <summary>
		/// Loaded on first access through ??= and then reused from the static field.
		/// </summary>
		private static Image DriverRightArrow => mDriverRightArrow ??= ImageUtility.GetImage("DriverRight.svg", true);
		private static Image RedStar => mRedStar ??= ImageUtility.GetImage("Asterisk.svg", true);

		/// <summary>
		/// Also called from UpdateProduction, because the label text changes with the unit of
		/// measure.
		/// </summary>
		public void BestFitColumns()
		{
			mProductionControl.gridView.BestFitColumns();

			// Adding 50 pixels to make sure all text is properly visible
			mProductionControl.gridView.Columns[ColumnNameLabels].Width += 50;
		}

		/// <summary>
		/// Creates and binds the table, and blocks sorting, filtering, grouping, column moving and
		/// row sizing so the rows keep table order. Also hides the helper columns and installs the
		/// visibility filter.
		/// </summary>
		private void CustomizeGrid()
		{
			CreateDataSource();
			mProductionControl.gridProduction.SetDataSource(mDataView);

			mProductionControl.gridView.OptionsView.ShowGroupPanel = false;
			mProductionControl.gridView.OptionsCustomization.AllowFilter = false;
			mProductionControl.gridView.OptionsCustomization.AllowSort = false;
			mProductionControl.gridView.OptionsCustomization.AllowGroup = false;
			mProductionControl.gridView.OptionsCustomization.AllowColumnMoving = false;
			mProductionControl.gridView.OptionsCustomization.AllowRowSizing = false;
			mProductionControl.gridView.OptionsCustomization.AllowQuickHideColumns = false;
			mProductionControl.gridView.OptionsMenu.EnableColumnMenu = false;

			mProductionControl.gridView.OptionsView.NewItemRowPosition = NewItemRowPosition.None;
			mProductionControl.gridView.OptionsView.ShowFilterPanelMode = ShowFilterPanelMode.Never;
			mProductionControl.gridView.OptionsClipboard.PasteMode = DevExpress.Export.PasteMode.Update;

			mProductionControl.gridProduction.DisableFindControl = true;
			mProductionControl.gridProduction.IsBlockSelectEnabled = false;

			mProductionControl.gridView.Columns[ColumnNameRowVisible].Visible = false;
			mProductionControl.gridView.Columns[ColumnNameFactoredIndicators].Visible = false;
			mProductionControl.gridView.Columns[ColumnNameProductionIndicators].Visible = false;

			foreach (GridColumn col in mProductionControl.gridView.Columns)
			{
				// Only Duration cells take part in tab navigation, matching IsCellEnabled, which
				// allows edits in that column alone.
				col.OptionsColumn.TabStop = col.FieldName == ColumnNameDuration;
			}

			BestFitColumns();
			// All rows are still visible at this point; CreateCustomizeContextMenu later applies
			// the stored visibility.
			SetFilter();

			mProductionControl.gridView.CustomDrawCell += HandleCustomDrawCell;
		}

		/// <summary>
		/// Chooses at most one context image per cell: the arrow for the Duration cell of the
		/// driving row, or the asterisk for a Factored cell on an M or E row when that flag is on.
		/// Example: with VisibleIndicator 7, only the Man Hours row, whose driver is 7, gets the
		/// arrow.
		/// </summary>
		private void HandleCustomDrawCell(object sender, RowCellCustomDrawEventArgs e)
		{
			Image indicatorImage = null;

			// Duration Driver Indicator
			if (e.Column.FieldName == ColumnNameDuration)
			{
				int productionIndicator = (int)mProductionControl.gridView.GetRowCellValue(e.RowHandle, ColumnNameProductionIndicators);

				if (VisibleIndicator == productionIndicator)
				{
					indicatorImage = DriverRightArrow;
				}
			}

			if (e.Column.FieldName == ColumnNameFactored)
			{
				string indicatorValue = mProductionControl.gridView.GetRowCellValue(e.RowHandle, ColumnNameFactoredIndicators).ToString();

				// Manhours Indicator
				if (VisibleManHoursProductivityIndicator && indicatorValue == ManHourIndicator)
				{
					indicatorImage = RedStar;
				}

				// Equip Hours Indicator
				if (VisibleEquipmentHoursProductivityIndicator && indicatorValue == EquipmentIndicator)
				{
					indicatorImage = RedStar;
				}
			}

			// The image is assigned on every draw, null included, and CalcViewInfo recomputes the
			// cell layout with it.
			if ((e.Cell as GridCellInfo)?.ViewInfo is TextEditViewInfo viewInfo)
			{
				viewInfo.ContextImage = indicatorImage;
				viewInfo.CalcViewInfo();
			}
		}

		/// <summary>
		/// Asks the dialog controller to refresh every bound control; this runs after a visibility
		/// change.
		/// </summary>
		private void UpdateProductionControls()
		{
			foreach (KeyValuePair<string, GridCellControl> control in mControls)
			{
				mDialogController.UpdateControl(control.Key);
			}
		}

		/// <summary>
		/// Converts a grid row handle to a table row index, since handles shift when rows are
		/// filtered out. With the Shifts row hidden, handle 1 shows Hours and this returns 2.
		/// Negative handles pass through, and a label with no match gives -1; both produce an empty
		/// cell name and so a null control. The three gap rows share an empty label and all resolve
		/// to row 5, which has no cell name.
		/// </summary>
		private int GetDataSourceRowIndex(int row)
		{
			// Unhandled exceptions occurr deep in GUI framework. Bring it down here instead.
			if (row < 0)
			{
				return row;
			}

			string label = mProductionControl.gridView.GetRowCellValue(row, ColumnNameLabels).ToString();
			DataRow dataRow = mTable.AsEnumerable().FirstOrDefault(r => r.Field<string>(ColumnNameLabels) == label);

			if (dataRow == null)
			{
				return -1;
			}

			return mTable.Rows.IndexOf(dataRow);
		}

		/// <summary>
		/// Forwards a changed grid value to the GridCellControl of that cell.
		/// </summary>
		private void HandleCellValueChanged(object sender, CellValueChangedEventArgs e)
		{
			int dataSourceRowIndex = GetDataSourceRowIndex(e.RowHandle);

			// Not all columns contain GridCellControl objects; for example, the ManCount
			// has no equipment linked. Nothing to do for those columns.
			GridCellControl control = GetGridCellControl(dataSourceRowIndex, e.Column.AbsoluteIndex);
			control?.HandleCellValueChanged();
		}

		/// <summary>
		/// Read-only is set on the whole column, so it is recomputed from the focused cell on each
		/// focus change. The column is editable only while IsCellEnabled allows the cell and its
		/// control reports Enabled.
		/// </summary>
		private void HandleProductionFocusedCellChanged(
			GridControlEx sender, GridViewEx focusedView, GridColumn focusedColumn)
		{
			if ((focusedColumn != null) && (focusedView.FocusedRowHandle >= 0))
			{
				bool columnReadOnly = !IsCellEnabled(focusedView.FocusedRowHandle, focusedColumn) ||
					!IsGridCellControlEnabled(focusedView.FocusedRowHandle, focusedColumn);
				GridControlEx.SetColumnReadOnly(focusedColumn, columnReadOnly);
			}
		}

		/// <summary>
		/// Parses the edited text with floating point and thousands separators allowed. On failure,
		/// the error is reported under the focused cell's control name and column caption, and the
		/// edit is rejected. On success, the parsed double replaces the text, so the grid stores a
		/// double.
		/// </summary>
		private void HandleCellValidatingEditor(object sender, BaseContainerValidateEditorEventArgs e)
		{
			string result = NumberParser.ParseDoubleReturnError(
				e.Value.ToString(), out double val, null, NumberStyles.Float | NumberStyles.AllowThousands);

			if (result != null)
			{
				int rowHandle = mProductionControl.gridView.FocusedRowHandle;
				int colIndex = mProductionControl.gridView.FocusedColumn.AbsoluteIndex;
				GridCellControl control = GetGridCellControl(GetDataSourceRowIndex(rowHandle), colIndex);

				ColumnInfo columnInfo = CostItemFactory.GetFactory().GetColumnInfo(control.Name);
				ValidationResult vr = new ValidationResult();
				vr.AddError(control.Name, columnInfo.CleanCaption, result);
				ErrorHandler.Instance.ShowValidationError(vr);
				e.Valid = false;
			}
			else
			{
				e.Value = val;
				e.Valid = true;
			}
		}

		/// <summary>
		/// A cell gets the Normal style only when IsCellEnabled allows it and its GridCellControl
		/// exists and is Enabled; every other cell is Disabled.
		/// </summary>
		private DisplayStyle HandleGridCustomDisplayStyle(GridColumn column, object row)
		{
			DataRowView dataRowView = (DataRowView)row;

			int rowHandle = mProductionControl.gridProduction.GetRowHandleByKey(mProductionControl.gridView, dataRowView.Row);

			// Only the Duration column of rows with a production driver can be enabled.
			DisplayStyle style = IsCellEnabled(rowHandle, column) ? DisplayStyle.Normal : DisplayStyle.Disabled;

			// Set the background color according to the aspects of the grid cell control.
			if (style == DisplayStyle.Normal)
			{
				// No control means no distinction within the column for that row.
				GridCellControl gridCellControl = GetGridCellControl(dataRowView.Row, column);
				style = gridCellControl == null ? DisplayStyle.Disabled : (gridCellControl.Enabled ? DisplayStyle.Normal : DisplayStyle.Disabled);
			}

			return style;
		}

		/// <summary>
		/// Builds the eight columns and one row per mLabels entry. The three per-row arrays are
		/// read at the same index, so they must be the same length, and every row starts visible.
		/// </summary>
		private void CreateDataSource()
		{
			// Create the data table.
			mTable = new DataTable();

			Action<string, string, Type> addColumn = new Action<string, string, Type>((columnName, caption, dataType) =>
			{
				DataColumn dataColumn = new DataColumn();
				dataColumn.Caption = caption;
				dataColumn.ColumnName = columnName;
				dataColumn.DataType = dataType;
				mTable.Columns.Add(dataColumn);
			});

			addColumn.Invoke(ColumnNameLabels, string.Empty, typeof(string));						// Column0 - Row labels
			addColumn.Invoke(ColumnNameRowVisible, string.Empty, typeof(bool));						// Column1 - Filtering indicator
			addColumn.Invoke(ColumnNameDuration, UIContent.ProductionColumnDurationDrivenResources, typeof(double));							// Column2 - Production duration driven resources
			addColumn.Invoke(ColumnNameFactored, UIContent.ProductionColumnFactoredDurationDrivenResources, typeof(double));		// Column3 - Factored production duration driven resources
			addColumn.Invoke(ColumnNameQuantity, UIContent.ProductionColumnQtyDrivenHourlyResources, typeof(double));						// Column4 - Quantity driven hourly resources
			addColumn.Invoke(ColumnNameSummary, UIContent.ProductionColumnCostItemSummary, typeof(double));							// Column5 - Cost item production summary
			addColumn.Invoke(ColumnNameFactoredIndicators, string.Empty, typeof(string));			// Column6 - Man hour / equipment hour indicator
			addColumn.Invoke(ColumnNameProductionIndicators, string.Empty, typeof(int));			// Production Driver - flag indicating the driver for each row

			// Create the data rows.
			for (int i = 0; i <= mLabels.Length - 1; i++)
			{
				DataRow item = mTable.NewRow();

				item[ColumnNameLabels] = mLabels[i];
				item[ColumnNameRowVisible] = true;
				item[ColumnNameFactoredIndicators] = mManHourEquipmentIndicators[i];
				item[ColumnNameProductionIndicators] = mOrderedProductionDrivers[i];
				mTable.Rows.Add(item);
			}

			mDataView = mTable.DefaultView;
		}

		/// <summary>
		/// Only the Duration column of a row with a non-negative driver is editable. The two count
		/// rows hold -9999, so they are never editable here even though they own a Duration
		/// control.
		/// </summary>
		private bool IsCellEnabled(int row, GridColumn column)
		{
			bool isCellEnabled = true;

			// Rows without a production driver (gaps and counts) are not enabled.
			if ((int)mProductionControl.gridView.GetRowCellValue(row, mProductionControl.gridView.Columns[ColumnNameProductionIndicators]) < 0)
			{
				isCellEnabled = false;
			}

			// The user can only edit the Duration column - not the Quantity (so the user cannot enter a count) nor the Summary (calculated locally).
			if (column.FieldName != ColumnNameDuration)
			{
				isCellEnabled = false;
			}

			return isCellEnabled;
		}

		/// <summary>
		/// False when the cell has no control, for example on a gap row.
		/// </summary>
		private bool IsGridCellControlEnabled(int row, GridColumn column)
		{
			int dataSourceRowIndex = GetDataSourceRowIndex(row);

			return GetGridCellControl(dataSourceRowIndex, column.AbsoluteIndex)?.Enabled ?? false;
		}

		/// <summary>
		/// Decides which table cells get a control. Unbound columns and rows with a negative driver
		/// are excluded, but the Duration column of the Man Count and Equip Count rows is let back
		/// in. A driver row therefore gets controls for Duration, Factored, Quantity and Summary.
		/// InitProductionControls calls this before any rows are hidden, so every row has a grid
		/// handle.
		/// </summary>
		private bool IsCellControlAllowed(DataRow row, GridColumn column)
		{
			bool isCellControlAllowed = true;
			int aRowHandle = mProductionControl.gridProduction.GetRowHandleByKey(mProductionControl.gridView, row);
			int productionIndicator = (int)mProductionControl.gridView.GetRowCellValue(aRowHandle, mProductionControl.gridView.Columns[ColumnNameProductionIndicators]);

			if (mUnboundColumns.Contains(column.FieldName))
			{
				isCellControlAllowed = false;
			}

			if (productionIndicator < 0)
			{
				isCellControlAllowed = false;
			}

			// Unique to the Duration column.
			if (column.FieldName == ColumnNameDuration)
			{
				// Always allowed when Man Count and Equip Count.
				if (row[ColumnNameLabels].ToString() == UIContent.ProductionEquipCount ||
					row[ColumnNameLabels].ToString() == UIContent.ProductionManCount)
				{
					isCellControlAllowed = true;
				}
			}

			return isCellControlAllowed;
		}

		// make sure this method matches the gridView.Columns order.
		private string GenerateCellName(int row, int col)
		{
			string[] Type = new String[] { "Day", "Shift", "Hour", "ManHour", "EquipHour" };
			string[] Factor = new String[] { String.Empty, String.Empty, String.Empty, ColumnNameFactored, ColumnNameQuantity, ColumnNameSummary, String.Empty };
			string UM = "UM";
			string Per = "Per";
			string s = "s";
			// The string array index MUST match both the column and row definitions above.

			string cellName = string.Empty;

			// Row group 0, 1 or 2. Subtracting rowShift * 6 gives the 0-4 position within the
			// group; for example, row 14 gives 14 - 12 = 2, which is Hour.
			int rowShift = row / 6;

			switch (row)
			{
				case 0:
				case 1:
				case 2:
				case 3:
				case 4:
					// Row 1
					cellName = Type[row] + s;
					cellName += Factor[col];
					break;

				case 6:
				case 7:
				case 8:
				case 9:
				case 10:
					// Row 2
					cellName = UM + Per + Type[row - rowShift * 6];
					cellName += Factor[col];
					break;

				case 12:
				case 13:
				case 14:
				case 15:
				case 16:
					// Row 3
					cellName = Type[row - rowShift * 6] + s + Per + UM;
					cellName += Factor[col];
					break;

				case 18:
					cellName = "ManCountQuantity";
					break;
				case 19:
					cellName = "EquipCountQuantity";
					break;
			}

			return cellName;
		}

		/// <summary>
		/// Visits every column for every table row and adds a control for each allowed cell under
		/// its generated name, passing the column index and DataRow for that cell. Dictionary.Add
		/// rejects a repeated name, so the allowed cells must map to distinct names.
		/// </summary>
		private void InitProductionControls()
		{
			for (int i = 0; i <= mProductionControl.gridView.Columns.Count - 1; i++)
			{
				GridColumn column = mProductionControl.gridView.Columns[i];

				for (int j = 0; j <= mTable.Rows.Count - 1; j++)
				{
					DataRow row = mTable.Rows[j];

					if (IsCellControlAllowed(row, column))
					{
						mControls.Add(GenerateCellName(j, i), new GridCellControl(mProductionControl.gridView, i, row));
					}
				}
			}
		}

		/// <summary>
		/// An empty name gives null. Because rows 18 and 19 ignore the column, any column of those
		/// rows returns the single control registered from their Duration cell.
		/// </summary>
		private GridCellControl GetGridCellControl(int row, int col)
		{
			string cellName = GenerateCellName(row, col);

			return (cellName == string.Empty) ? null : mControls[cellName];
		}

		/// <summary>
		/// Takes the table index of the DataRow directly, so no label lookup is needed.
		/// </summary>
		private GridCellControl GetGridCellControl(DataRow dataRow, GridColumn gridColumn)
		{
			return GetGridCellControl(mTable.Rows.IndexOf(dataRow), gridColumn.AbsoluteIndex);
		}

		/// <summary>
		/// BeginDataUpdate and EndDataUpdate wrap the edits so the grid refreshes once. mLabels and
		/// the table rows are walked in step by index.
		/// </summary>
		private void UpdateLabels(string umName, Color foreColor)
		{
			try
			{
				mProductionControl.gridView.BeginDataUpdate();

				int i = 0;

				foreach (DataRow row in mTable.Rows)
					row[ColumnNameLabels] = String.Format(mLabels[i++], umName);
			}
			// This finally is always reached, even when an exception propagates to the caller.
			finally
			{
				mProductionControl.gridView.EndDataUpdate();
			}
		}

		#endregion

		#region Production

		/// <summary>
		/// Labels show the first cost item's unit name when all selected items share
		/// UnitOfMeasureUID, and the variation text otherwise. Columns are then refitted to the new
		/// text.
		/// </summary>
		public void UpdateProduction()
		{
			bool sameUnitOfMeasures = !mDialogController.HaveDifferentValues("UnitOfMeasureUID");

			string umName = ((BusinessObject)CostItem.DisplayedUnitOfMeasure).GetDisplayColumnValue("Name").ToString();
			string labelText = sameUnitOfMeasures ? umName : Variation.VariationText;
			Color color = sameUnitOfMeasures ? Variation.ColorS : Variation.ColorV;

			UpdateLabels(labelText, color);
			BestFitColumns();
		}

		/// <summary>
		/// Negating the driver for a non-leaf item stops a positive driver from matching any row,
		/// because row drivers are either non-negative or -9999. The grid is not redrawn here.
		/// </summary>
		public void UpdateProductionIndicators()
		{
			VisibleIndicator = CostItem.ProductionDriver * (CostItem.IsLeaf ? 1 : -1);
		}

		// Converts a setting stored in the older "group-index" format into row indices.
		private void UpgradeSetting(ref string setting)
		{
			if (string.IsNullOrEmpty(setting)) return;
			if (!setting.Contains('-')) return;

			int val = 0;
			int Multiplier = 0;
			int Idx = 0;
			string[] stgs = setting.Split(',');
			setting = string.Empty;

			foreach (string stg in stgs)
			{
				if (stg.Contains('-'))
				{
					// Only the first and third characters are read, so each part must be a single
					// digit.
					Multiplier = Convert.ToInt16(stg.Substring(0, 1)) - 1;
					Idx = Convert.ToInt16(stg.Substring(2, 1)) - 1;
					Idx = Idx + Multiplier;
					val = (5 * Multiplier) + Idx;
					setting = setting + val + ",";
				}
			}

			setting = setting.Substring(0, setting.Length - 1);
		}
		#endregion

		#region Settings

		/// <summary>
		/// Adds a settings button in column 3, row 0 of the layout panel and builds the menu from
		/// the current labels, restoring each row's visibility from the preference. A null
		/// preference shows every row. A gap row adds no item but makes the next item begin a new
		/// group. Example: a stored value of "3,12" hides Man Hours and Days per UM and leaves
		/// their items unchecked.
		/// </summary>
		private void CreateCustomizeContextMenu()
		{
			DropDownButton button = new DropDownButton();
			button.DropDownArrowStyle = DropDownArrowStyle.Hide;
			button.ImageOptions.Image = ImageUtility.GetImage("Settings.svg", true);
			button.Size = new System.Drawing.Size(24, 24);
			mProductionControl.tlpMain.Controls.Add(button, 3, 0);
			button.Anchor = System.Windows.Forms.AnchorStyles.Right;

			popupMenu = new DXPopupMenu();
			popupMenu.ItemClick += new EventHandler<DXMenuItemEventArgs>(HandleSettingsContextMenuClick);
			popupMenu.BeforePopup += HandleSettingsBeforePopup;

			button.DropDownControl = popupMenu;

			// Get previous selections.
			string value = UserPreferences.GetUserPreference(HiddenProductionFieldsPreferenceName);
			string[] hfs = new string[0];
			UpgradeSetting(ref value);
			if (value != null) hfs = value.Split(',');

			popupMenu.Items.Clear();
			popupMenu.Items.Add(new DXMenuCheckItem() { Caption = ShowAllText, BeginGroup = true });
			int idx = 0;
			bool visible;
			string caption;
			bool newGroup = false;

			foreach (DataRow row in mTable.Rows)
			{
				// Matching uses the whole index string, so "1" does not hide row 11, and an empty
				// entry left by a leading comma matches nothing.
				visible = value == null || !hfs.Contains(idx.ToString());
				row.BeginEdit();
				row[ColumnNameRowVisible] = visible;
				row.EndEdit();

				caption = row[ColumnNameLabels].ToString();
				if (caption == string.Empty)
				{
					newGroup = true;
				}
				else
				{
					popupMenu.Items.Add(new DXMenuCheckItem()
					{
						Caption = caption,
						BeginGroup = (newGroup || idx == 0),
						Tag = idx,
						Checked = visible
					});
					newGroup = false;
				}
				++idx;
			}
			// Commits the RowVisible edits so the rows are no longer marked as modified.
			mTable.AcceptChanges();
			ShowAllMenuStatus();
		}

		/// <summary>
		/// Refreshes the captions from the table before the menu opens, since UpdateProduction can
		/// change the unit name in the labels after the menu was built. Show All has no Tag and
		/// keeps its caption.
		/// </summary>
		private void HandleSettingsBeforePopup(object sender, EventArgs e)
		{
			foreach (DXMenuCheckItem item in (sender as DXPopupMenu).Items)
			{
				if (item.Tag != null)
				{
					int val = Convert.ToInt16(item.Tag);
					item.Caption = mTable.Rows[val][ColumnNameLabels].ToString();
				}
			}
		}

		/// <summary>
		/// item.Checked is read as the item's new state. Show All clears the preference and shows
		/// every row. Any other item adds its row index to, or removes it from, the stored list and
		/// sets that row's RowVisible. Example: with "3,7" stored, unchecking row 12 stores
		/// "3,7,12", and re-checking 7 then stores "3,12". Both paths then refresh the Show All
		/// check, the filter and the bound controls.
		/// </summary>
		private void HandleSettingsContextMenuClick(object sender, DXMenuItemEventArgs e)
		{
			DXMenuCheckItem item = (DXMenuCheckItem)e.Item;

			if (item.Caption == ShowAllText)
			{
				// Any item that has been deleted from user preferences will get turned back on.
				UserPreferences.SaveUserPreference(HiddenProductionFieldsPreferenceName, string.Empty);
				foreach (DataRow row in mTable.Rows)
				{
					row.BeginEdit();
					row[ColumnNameRowVisible] = true;
					row.EndEdit();
				}
				foreach (DXMenuCheckItem item1 in popupMenu.Items)
				{
					item1.Checked = true;
				}
			}
			else
			{
				// Get the stored preference
				string value = UserPreferences.GetUserPreference(HiddenProductionFieldsPreferenceName);
				UpgradeSetting(ref value);

				// Update the user preferences.
				if (!item.Checked)
				{
					// Now hidden - add the index to the stored value.
					if (value == null) value = string.Empty;
					// Starting from an empty value leaves a leading comma, such as ",5"; readers
					// skip it because an empty entry matches no index.
					value = value + "," + item.Tag;
				}
				else
				{
					// Now visible - remove the index from the stored value.
					string tag = Convert.ToString(item.Tag);
					if (value != null) value = string.Join(",", value.Split(',').Where(x => x != tag));
				}

				// Update the screen!
				int td = Convert.ToInt16(item.Tag);
				mTable.Rows[td].BeginEdit();
				mTable.Rows[td][ColumnNameRowVisible] = item.Checked;
				mTable.Rows[td].EndEdit();

				// Save the preferences.
				UserPreferences.SaveUserPreference(HiddenProductionFieldsPreferenceName, value);
			}

			// Either way, do the updates.
			mTable.AcceptChanges();
			ShowAllMenuStatus();
			SetFilter();
			UpdateProductionControls();
		}

		/// <summary>
		/// Caption of the first menu item; the click handler recognises Show All by this caption.
		/// </summary>
		static readonly string ShowAllText = UIContent.ProductionControlMenuShowAll;

		/// <summary>
		/// Show All is checked exactly when no other check item is unchecked.
		/// </summary>
		private void ShowAllMenuStatus()
		{
			// Update the check box appearance
			(popupMenu.Items[0] as DXMenuCheckItem).Checked =
				(popupMenu.Items.OfType<DXMenuCheckItem>().Where(x => x.Checked == false && (x as DXMenuCheckItem).Caption != ShowAllText).Count() == 0);
		}

		/// <summary>
		/// Rows are hidden only through this filter, so table indices stay fixed while grid row
		/// handles change.
		/// </summary>
		private void SetFilter()
		{
			// The visibility is driven by the magic column named ColumnNameRowVisible.
			mProductionControl.gridView.ActiveFilter.Clear();
			mProductionControl.gridView.ActiveFilterString = String.Format("{0} = True", ColumnNameRowVisible);
		}
		#endregion

		#region Update Productivity Factor Indicators

		/// <summary>
		/// Scans every employment of every selected cost item. The man hours or equipment hours
		/// flag is set when a contributor of that kind has a ProductivityFactor whose difference
		/// from 1 is not zero by BusinessObject.IsZero; for example, 1.2 leaves 0.2 and sets the
		/// flag. The outer loop stops after the first item that leaves both flags set.
		/// </summary>
		public void UpdateProductivityFactorIndicators()
		{
			// Check whether any employments have a productivity factor different from 1,
			// separately for man count and equipment count contributors.
			// A productivity factor of 1 is of no interest; anything different from 1
			// is slated for user notice.
			bool showManHours = false;
			bool showEquipHours = false;
			foreach (CostItem item in CostItems)
			{
				foreach (Employment itemEmployment in item.Employments)
				{
					// Once this flag is true, it is no longer altered.
					if (!showManHours)
					{
						showManHours = itemEmployment.IsManCountContributor &&
							!BusinessObject.IsZero(itemEmployment.ProductivityFactor - 1);
					}

					// Once this flag is true, it is no longer altered.
					if (!showEquipHours)
					{
						showEquipHours = itemEmployment.IsEquipmentCountContributor &&
							!BusinessObject.IsZero(itemEmployment.ProductivityFactor - 1);
					}
				}

				// Short-circuit the search - there no longer is a need to keep looking once both are true.
				if (showManHours && showEquipHours)
				{
					break;
				}
			}

			//update the asterisk explanation with the appropriate labels
			string explnStr = string.Format(
				UIContent.ProductionControlLabelProductivityFactorExplanation,
				EmploymentFactory.GetFactory().GetColumnInfo("ProductivityFactor").CleanCaption);
			SetProductivityFactorExplanationVisible(showManHours, showEquipHours, explnStr);
		}

		/// <summary>
		/// This method is used to show/hide the asterisk indicating that a given resource was changed because there is a factor different from 1.
		/// Also sets the user explanation label.
		/// </summary>
		/// <param name="manHours">flag indicating whether to show/hide the indicator next to man hours</param>
		/// <param name="equipHours">flag indicating whether to show/hide the indicator next to equipment hours</param>
		/// <param name="explanation">the string explaining the asterisk</param>
		private void SetProductivityFactorExplanationVisible(bool manHours, bool equipHours, string explanation)
		{
			// The label and both flags are reset first, so calling with both false hides the
			// explanation and every asterisk.
			mProductionControl.lblProductivityFactorAsteriskExplanation.Text = explanation;
			mProductionControl.lblProductivityFactorAsteriskExplanation.Visible = false;
			VisibleManHoursProductivityIndicator = false;
			VisibleEquipmentHoursProductivityIndicator = false;
			// If there are any employees with productivity factors different from 1.
			bool bothFalse = manHours || equipHours;
			if (bothFalse)
			{
				mProductionControl.lblProductivityFactorAsteriskExplanation.Visible = bothFalse;

				VisibleManHoursProductivityIndicator = manHours;
				VisibleEquipmentHoursProductivityIndicator = equipHours;
			}
			// Redraws the rows so HandleCustomDrawCell picks up the new flags.
			mProductionControl.gridView.DoRefreshRows();
        }
		#endregion
	}
}
