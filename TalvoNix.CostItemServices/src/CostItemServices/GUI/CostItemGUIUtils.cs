using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraTreeList;
using TalvoNix.DataAccess;
using TalvoNix.DataFoundationServices;
using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.UserInterface;

namespace TalvoNix.CostItemServices.GUI
{
	/// <summary>
	/// GUI helpers shared by the cost item, pay item, assembly and WBS windows: which cost item
	/// columns are "filter by" and WBS columns (and hiding them), the pay item lookups sorted in
	/// pay item order, lookups that may not create new objects, the indent of the CBS code by the
	/// item's depth, level and leaf filters, and small drawing helpers.
	/// </summary>
	public static class CostItemGUIUtils
	{
		private const string ColumnNameWbsCode = "WbsCode";
		private const string ColumnNameWbsUID = "WbsUID";
		private const string ColumnNameHiddenSort = "HiddenSort";
		private const string ColumnNamePayItemUID = "PayItemUID";
		private const int IndentPerLevel = 10;

		/// <summary>
		/// The calculated cost item columns the register filters by (resource, assembly, ...);
		/// they are not shown as data columns.
		/// </summary>
		private static readonly string[] mFilterByColumns =
		{
			"FilterByResource",
			"FilterByAssembly",
			"FilterByResourceType",
			"FilterByResourceAccount",
			"FilterByScheduleRelation",
			"FilterByResourcesWithWastePercentage",
			"FilterByEmploymentIsDelta",
			"FilterByCostItemIsDelta",
		};

		private static Bitmap mUpGreenImage;

		/// <summary>
		/// The green up arrow drawn beside quantities rolled up from other items.
		/// </summary>
		public static Bitmap UpGreenImage
		{
			get
			{
				if (mUpGreenImage == null)
					mUpGreenImage = ImageUtility.GetImage("UpGreen.png", true);
				return mUpGreenImage;
			}
		}

		public static IEnumerable<string> GetFilterByColumns()
		{
			return mFilterByColumns;
		}

		public static bool IsFilterByColumn(string columnName)
		{
			return Array.IndexOf(mFilterByColumns, columnName) >= 0;
		}

		/// <summary>
		/// The WBS assignment column of a cost item: the WBS detail assigned, one column per WBS
		/// of the job (WbsUID with the WBS's index, e.g. "WbsUID1").
		/// </summary>
		public static IEnumerable<string> GetWbsColumns()
		{
			return new[] { ColumnNameWbsUID };
		}

		public static bool IsWbsUIDColumn(string columnName)
		{
			return columnName != null && columnName.StartsWith(ColumnNameWbsUID) && columnName.Substring(ColumnNameWbsUID.Length).All(char.IsDigit);
		}

		/// <summary>
		/// A WBS column: the WBS detail column of a WBS or one of its grouping levels.
		/// </summary>
		public static bool IsWbsColumn(string columnName)
		{
			Tuple<string, int> levelParts = MultiLevelGroupUtil.GetParts(columnName);
			return IsWbsUIDColumn(levelParts != null ? levelParts.Item1 : columnName);
		}

		public static void HideFilterByColumns(GridViewEx view)
		{
			HideColumns(view, IsFilterByColumn);
		}

		public static void HideWbsColumns(GridViewEx view)
		{
			HideColumns(view, IsWbsColumn);
		}

		/// <summary>
		/// Hides the resource utilization columns of the dependents (subject utilization and its
		/// counts), which only the utilization dependent windows show.
		/// </summary>
		public static void HideResourceUtilizationColumns(GridViewEx view)
		{
			HideColumns(view, columnName => columnName.Contains("Utilization"));
		}

		private static void HideColumns(GridViewEx view, Func<string, bool> isHidden)
		{
			if (view == null)
				return;
			foreach (GridColumn column in view.Columns.Cast<GridColumn>().ToList())
			{
				if (isHidden(column.FieldName))
					view.HideColumn(column.FieldName);
			}
		}

		/// <summary>
		/// Keeps the rows of the view in the order of the given column (through a hidden sort
		/// column), also after rows are moved, added or deleted.
		/// </summary>
		public static void SetupGridSort(GridViewEx view, string sortColumnName, bool isCaseSensitive)
		{
			view.EnableHiddenSortColumn(ColumnNameHiddenSort, sortColumnName, ColumnSortOrder.Ascending, isCaseSensitive);
		}

		/// <summary>
		/// Lists the pay items of the pay item lookup of the window in pay item order.
		/// </summary>
		public static void SetPayItemSort(RecordDialogController controller)
		{
			BusinessObjectLookUpController lookUpController = controller.GetLookUpController(ColumnNamePayItemUID);
			if (lookUpController != null)
				lookUpController.Sort = ColumnNameHiddenSort;
		}

		/// <summary>
		/// Lists the pay items of the pay item lookup column of the view in pay item order.
		/// </summary>
		public static void SetPayItemSort(GridViewEx view, RegisterController controller)
		{
			if (view == null || view.Columns[ColumnNamePayItemUID] == null)
				return;
			BusinessObjectLookUpController lookUpController = controller.GetBoluc(view, CostItemFactory.GetFactory(), ColumnNamePayItemUID);
			if (lookUpController != null)
				lookUpController.Sort = ColumnNameHiddenSort;
		}

		/// <summary>
		/// The lookup of the property offers no button to create a new object.
		/// </summary>
		public static void DisableNewObjectCreation(RecordDialogController controller, string propertyName)
		{
			SetNewObjectCreation(controller, propertyName, false);
		}

		public static void EnableNewObjectCreation(RecordDialogController controller, string propertyName)
		{
			SetNewObjectCreation(controller, propertyName, true);
		}

		private static void SetNewObjectCreation(RecordDialogController controller, string propertyName, bool enabled)
		{
			BusinessObjectLookUpController lookUpController = controller?.GetLookUpController(propertyName);
			if (lookUpController != null)
				lookUpController.CanDisplayNewButton = enabled;
		}

		/// <summary>
		/// The lookup of the column in the view offers no button to create a new object.
		/// </summary>
		public static void DisableNewObjectCreation(GridViewEx view, RegisterController controller, BusinessObjectFactory factory, string columnName)
		{
			SetNewObjectCreation(view, controller, factory, columnName, false);
		}

		public static void EnableNewObjectCreation(GridViewEx view, RegisterController controller, BusinessObjectFactory factory, string columnName)
		{
			SetNewObjectCreation(view, controller, factory, columnName, true);
		}

		private static void SetNewObjectCreation(GridViewEx view, RegisterController controller, BusinessObjectFactory factory, string columnName, bool enabled)
		{
			if (view == null || controller == null || view.Columns[columnName] == null)
				return;
			BusinessObjectLookUpController lookUpController = controller.GetBoluc(view, factory, columnName);
			if (lookUpController != null)
				lookUpController.CanDisplayNewButton = enabled;
		}

		/// <summary>
		/// Indents the CBS code of a cost item by its depth in the cost breakdown, when the view
		/// shows the breakdown as a hierarchy.
		/// </summary>
		public static void HandleCellIndentCommon(GridViewEx view, GridViewEx.CellIndentEventArgs e, bool isHierarchy, WbsDetail selectedDetail)
		{
			if (!isHierarchy || e.FieldName != ColumnNameWbsCode)
				return;
			CostItem costItem = view.GetRow(e.RowHandle) as CostItem;
			if (costItem != null)
				e.IndentPoints = costItem.Level * IndentPerLevel;
		}

		/// <summary>
		/// Shows the cost items that are suspended (by the user, an allocation, a suspended pay
		/// item or an inactive alternate) in grey.
		/// </summary>
		public static void HandleCustomDrawCellCommon(GridViewEx view, RowCellCustomDrawEventArgs e, bool isHierarchy, WbsDetail selectedDetail)
		{
			CostItem costItem = view.GetRow(e.RowHandle) as CostItem;
			if (costItem != null && costItem.IsSuspendedForRollUp)
				e.Appearance.ForeColor = SystemColors.GrayText;
		}

		/// <summary>
		/// Shows the cost category rows of a cost tree whose amount is zero in grey.
		/// </summary>
		public static void HandleCustomDrawNodeCell(object sender, CustomDrawNodeCellEventArgs e)
		{
			double value;
			if (e.CellValue != null && double.TryParse(Convert.ToString(e.CellValue), out value) && value == 0)
				e.Appearance.ForeColor = SystemColors.GrayText;
		}

		/// <summary>
		/// Gives the control under the mouse the focus (so the wheel scrolls it) while its
		/// window is the active one.
		/// </summary>
		public static void MouseOverHandler(object sender, MouseEventArgs e)
		{
			Control control = sender as Control;
			if (control != null && !control.Focused && !control.ContainsFocus && control.FindForm() == Form.ActiveForm)
				control.Focus();
		}

		/// <summary>
		/// Shows only the leaf cost items (those without sub items).
		/// </summary>
		public static void FilterToLeaves(GridControlEx grid, CollapsibleGridController controller)
		{
			GridColumn column = grid?.PrimaryView?.Columns["IsLeaf"];
			if (column == null)
				return;
			Filter filter = new Filter();
			filter.AddCondition("IsLeaf", Condition.OperatorType.EQUAL, true);
			controller?.SetAllExpanded(true);
			using (new WaitCursor())
			{
				column.FilterInfo = new ColumnFilterInfoEx(filter);
			}
			HDBaseForm.ShowFilterHelp(grid);
		}

		/// <summary>
		/// Asks for a CBS level and shows only the cost items down to that level (1 = the top
		/// items).
		/// </summary>
		public static void FilterToCbsLevel(IWin32Window owner, GridControlEx grid, CollapsibleGridController controller)
		{
			int level;
			using (var form = new WbsLevelFilterForm())
			{
				if (form.ShowDialog(owner) != DialogResult.OK)
					return;
				if (!int.TryParse(form.txtLevel.Text, out level) || level < 1)
				{
					Utility.MessageBoxShow(owner, String.Format(UIContent.WbsRegisterDialogErrorInvalidWBSLevel, form.txtLevel.Text),
						UIContent.OperationAborted, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					return;
				}
			}
			GridColumn column = grid?.PrimaryView?.Columns[ColumnNameWbsCode];
			if (column == null)
				return;
			Filter filter = new Filter();
			filter.AddCondition("Level", Condition.OperatorType.LESS_THAN, level);
			controller?.SetAllExpanded(true);
			using (new WaitCursor())
			{
				column.FilterInfo = new ColumnFilterInfoEx(filter);
			}
			HDBaseForm.ShowFilterHelp(grid);
		}

		/// <summary>
		/// Captions the WBS columns of the view after the job's WBSs ("WBS: name"); the captions
		/// of the visible ones are also given back by WBS UID.
		/// </summary>
		public static void UpdateWbsColumnCaptions(Job job, GridViewEx view, SortedDictionary<Guid, string> visibleColumnNames = null)
		{
			if (view == null)
				return;
			foreach (GridColumn column in view.Columns)
			{
				if (!IsWbsUIDColumn(column.FieldName) || !(column.Tag is int))
					continue;
				int index = (int)column.Tag;
				Wbs wbs = WbsFactory.GetFactory().GetWbs(job, WbsFactory.GetFactory().GetWbsUID(job, index));
				if (wbs == null)
					continue;
				column.Caption = UIContent.Wbs + ": " + wbs.Code;
				if (visibleColumnNames != null && column.Visible)
					visibleColumnNames[wbs.UID] = column.Caption;
			}
		}

		public static void DrawRectangle(Graphics graphics, Pen pen, Rectangle bounds)
		{
			graphics.DrawRectangle(pen, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
		}

		public static void DrawFocusRectangle(Graphics graphics, Rectangle bounds, Color foreColor, Color backColor)
		{
			ControlPaint.DrawFocusRectangle(graphics, bounds, foreColor, backColor);
		}
	}
}
