using System;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using TalvoNix.JobServices;
using TalvoNix.UserInterface;

namespace TalvoNix.ResourceServices.GUI
{
	/// <summary>
	/// Sets up the columns of registers that show resource details in a grid: a column per
	/// resource (or resource cost) field, captioned like the field, and a cost column per cost
	/// category ("_UnitCost@index", the indexed cost column of a resource cost). A column the
	/// grid's saved view already holds is kept and only gets its caption.
	/// </summary>
	public static class ResourceDetailRegisterUtility
	{
		/// <summary>
		/// The names of the cost category columns, by cost category index.
		/// </summary>
		public static string[] IndexedColumnNames
		{
			get
			{
				string[] names = new string[CostCategoryManager.NumberOfCostCategories];
				for (int index = 0; index < names.Length; index++)
				{
					names[index] = "_UnitCost@" + index;
				}
				return names;
			}
		}

		public static GridColumn SetupResourceColumn(GridControlEx grid, BusinessObjectFactory factory, string columnName)
		{
			return SetupResourceColumn(grid, factory, columnName, (RepositoryItem)null);
		}

		public static GridColumn SetupResourceColumn(GridControlEx grid, BusinessObjectFactory factory, string columnName, RepositoryItem editor)
		{
			string caption = ColumnCaptionManager.GetColumnCaption(factory.TableName, columnName);
			return SetupColumn(grid, columnName, caption, editor, false);
		}

		public static GridColumn SetupResourceColumn(GridControlEx grid, DecimalPrecisionController dpController, BusinessObjectFactory factory,
			string columnName, DecimalPrecision decimalPrecision, FieldFormat fieldFormat)
		{
			GridColumn column = SetupResourceColumn(grid, factory, columnName);
			dpController.AddGridColumn(column, decimalPrecision, fieldFormat);
			return column;
		}

		/// <summary>
		/// Adds a currency column per cost category, captioned by the category's caption put into
		/// the format captionFormat gives for the category.
		/// </summary>
		public static void PopulateCostCategoryColumns(Job job, GridControlEx grid, DecimalPrecisionController dpController, bool readOnly,
			Func<CostCategory, string> captionFormat)
		{
			string[] names = IndexedColumnNames;
			for (int index = 0; index < names.Length; index++)
			{
				CostCategory category = CostCategoryManager.GetCostCategory(index);
				string caption = string.Format(captionFormat(category), category.Caption);
				GridColumn column = SetupColumn(grid, names[index], caption, null, readOnly);
				dpController.AddGridColumn(column, DecimalPrecision.CostSummary, FieldFormat.Currency);
			}
		}

		private static GridColumn SetupColumn(GridControlEx grid, string fieldName, string caption, RepositoryItem editor, bool readOnly)
		{
			GridColumn column = grid.PrimaryView.Columns.ColumnByFieldName(fieldName);
			if (column == null)
			{
				return grid.AddColumn(grid.PrimaryView, fieldName, caption, editor, readOnly);
			}
			column.Caption = caption;
			if (editor != null)
			{
				if (!grid.RepositoryItems.Contains(editor))
					grid.RepositoryItems.Add(editor);
				column.ColumnEdit = editor;
			}
			return column;
		}
	}
}
