/*
 * Filters a WBS grid down to rows whose Code has no more than a user-chosen number of hierarchy
 * levels, clears that filter, and reports whether one is active. FilterToWbsLevel checks the WBS
 * and its separator and asks for the level in a dialog. It then builds a case-sensitive regex
 * MATCH condition on the Code column, expands all grid levels and applies the condition through
 * ApplyFilter. HasFilterApplied decides both the return value and whether FilterClear does
 * anything.
 */
namespace TalvoNix.CostItemServices.GUI
{
    using System;
	using System.Text;
    using DevExpress.XtraGrid.Columns;
    using DevExpress.XtraGrid.Views.Base;
	
	using TalvoNix.DataFoundationServices;

	using TalvoNix.DataAccess;

	using TalvoNix.JobServices.GUI;
	
	using TalvoNix.UserInterface;
	
	/// <summary>
	/// Provides functionality used in WBS screens
	/// </summary>
    public static class WbsItemGUIUtils
    {
		private const String ColumnNameCode = "Code";
		
		/// <summary>
		/// Filter by WBS level
		/// </summary>
		/// <param name="owner">owner</param>
		/// <param name="grid">grid control</param>
		/// <param name="controller">grid controller</param>
		/// <param name="wbs">wbs</param>
		/// <returns>true - filter applied; false - filter not appplied</returns>
		public static Boolean FilterToWbsLevel(System.Windows.Forms.IWin32Window owner, GridControlEx grid, CollapsibleGridController controller, Wbs wbs)
		{
			// The separator is read with a null-conditional before the null check, so a missing
			// WBS is reported first rather than as a missing separator.
			String separator = wbs?.HierarchySeparator; 

			if (wbs == null)
			{
				Utility.MessageBoxShow(
					owner,
					UIContent.WbsRegisterDialogErrorNoSelection,
					UIContent.OperationAborted, 
					System.Windows.Forms.MessageBoxButtons.OK, 
					System.Windows.Forms.MessageBoxIcon.Asterisk);

				return false;
			}

			if (String.IsNullOrEmpty(separator))
			{
				Utility.MessageBoxShow(
					owner,
					UIContent.WbsRegisterDialogErrorNoSeparator,
					UIContent.OperationAborted, 
					System.Windows.Forms.MessageBoxButtons.OK, 
					System.Windows.Forms.MessageBoxIcon.Asterisk);

				return false;
			}

			Int32 level = 0;

			using (var form = new WbsLevelFilterForm())
			{
				if (form.ShowDialog(owner) != System.Windows.Forms.DialogResult.OK) return false;

				String textValue = form.txtLevel.Text;

				// Non-numeric, zero and negative entries are rejected, and the raw text is shown
				// in the message.
				if (!Int32.TryParse(form.txtLevel.Text, out level) || level < 1)
				{
					Utility.MessageBoxShow(
						owner,
						String.Format(UIContent.WbsRegisterDialogErrorInvalidWBSLevel, textValue),
						UIContent.OperationAborted, 
						System.Windows.Forms.MessageBoxButtons.OK, 
						System.Windows.Forms.MessageBoxIcon.Exclamation);

					return false;
				}
			}

			String separatorRegexDefinition = String.Format(@"\u{0:x4}", BitConverter.ToInt32(Encoding.UTF32.GetBytes(separator), 0));
			// Each group is one segment (non-separator characters plus trailing separators),
			// repeated zero to level times; with level 2 and '.', "1.2" matches, "1.2.3" does not,
			// and an empty code matches.
			String wbsRegExPattern = "^([^" + separatorRegexDefinition + "]+[" + separatorRegexDefinition + "]*){0," + level.ToString() + "}$";

			Filter filter = new Filter();

			Condition condition = filter.AddCondition(ColumnNameCode, Condition.OperatorType.MATCH, Condition.BooleanType.AND, wbsRegExPattern);
			
			condition.IsCaseSensitive = true;

			// set grid all level expanded
			controller?.SetAllExpanded(true);
			
			ApplyFilter(grid, grid.PrimaryView, ColumnNameCode, filter);

			// False when the Code column is absent, because ApplyFilter then sets nothing.
			return HasFilterApplied(grid.PrimaryView);
		}

		/// <summary>
		/// Replaces any existing filter on the column; a missing view or column returns before the
		/// filter help is shown.
		/// </summary>
		private static void ApplyFilter(GridControlEx grid, GridViewEx view, String columnName, Filter filter)
		{
			GridColumn column = view?.Columns[columnName];

			if (column == null) return;

			using (new WaitCursor())
			{
				column.FilterInfo = new ColumnFilterInfoEx(filter);
			}

			HDBaseForm.ShowFilterHelp(grid);
		}
		
		/// <summary>
		/// Clear filter
		/// </summary>
		/// <param name="owner">owner</param>
		/// <param name="grid">grid control</param>
		/// <param name="controller">grid controller</param>
		public static void FilterClear(System.Windows.Forms.IWin32Window owner, GridControlEx grid, CollapsibleGridController controller)
		{
			if (grid?.PrimaryView == null || controller == null) return;

			if (!HasFilterApplied(grid.PrimaryView)) return;

			using (new WaitCursor())
			{
				grid.ClearUserFilter(grid.PrimaryView);
			}
		}

		/// <summary>
		/// Checks if filter is applied
		/// </summary>
		/// <param name="view">view</param>
		/// <returns>true - filter applied; false - filter not appplied</returns>
		public static Boolean HasFilterApplied(GridViewEx view)
		{
			// Only ColumnFilterInfoEx counts as an applied filter; view must not be null.
			foreach (Object obj in view.Columns)
			{
				if (obj is GridColumn column)
				{
					if (column.FilterInfo is ColumnFilterInfoEx) return true;
				}
			}

			return false;
		}
    }
}
