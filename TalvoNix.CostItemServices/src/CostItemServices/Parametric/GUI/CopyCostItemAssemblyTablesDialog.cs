using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.UserInterface;
using System;
using System.Data;
using System.Linq;

namespace TalvoNix.CostItemServices.Parametric.GUI
{
	/// <summary>
	/// Dialog class used to transfer Assembly Tables.
	/// </summary>
	public class CopyCostItemAssemblyTablesDialog : CopyBusinessObjectsDialog
	{
	    /// <summary>
	    /// These two names are not fields of the table; they are computed columns that report
	    /// whether the columns or rows differ.
	    /// </summary>
	    private const string ColumnContents = "ColumnContents";
		private const string RowContents = "RowContents";

		private static readonly string[] FieldsToDisplay = new string[]
		{
			"Code",
			"Description",
			"ResourceFileUID",
			"OrganizationalCategoryUID",
			"GeographicAreaUID",
			"WageZoneUID",
			"UserTag1UID",
			"UserTag2UID",
			"UserTag3UID",
			"UserTag4UID",
			"UserTag5UID",
			"UserTag6UID",
			"UserTag7UID",
			"UserTag8UID",
			"UserTag9UID",
			"UserTag10UID",
			"UserDefined1",
			"UserDefined2",
			"UserDefined3",
			"UserDefined4",
			"UserDefined5",
			"UserDefined6",
			"UserDefined7",
			"UserDefined8",
			"UserDefined9",
			"UserDefined10",
			ColumnContents,
			RowContents
		};

		private static readonly string[] ColumnFieldsToCompare = new []
		{
			"DisplayOrder",
			"Name",
			"Description",
			"ColumnTypeID",
			"IsUniqueKey",
			"IsSort",
			"ColumnTypeText",
			"IsVisible"
		};
		/// <summary>
		/// Constructor that initializes the source and destination jobs for this Assembly Table object.
		/// </summary>
		/// <param name="sourceJob">Source Job.</param>
		/// <param name="destinationJob">Destination Job.</param>
		public CopyCostItemAssemblyTablesDialog(Job sourceJob, Job destinationJob) : base(sourceJob, destinationJob,
			new BusinessObjectFactory[] { CostItemAssemblyTableFactory.GetFactory() })
		{
		}
		/// <summary>
		/// Returns a filter used to select the Assembly Tables to transfer.
		/// </summary>
		/// <returns>Filter object based on the selection criteria.</returns>		
		protected override Filter GetSourceObjectsFilter()
		{
			Filter filter = new Filter();
			// Only tables not owned by an assembly are offered for copying.
			filter.AddCondition("CostItemAssemblyUID", Condition.OperatorType.BLANK, null);
			return filter;
		}
		/// <summary>
		/// Method used to add optional UI into the transfer options when a table from source and destination are selected.
		/// </summary>
		/// <param name="helper">Parameter of type CopyBusinessObjectsHelper.</param>
		protected override void AddOptionalUI(CopyBusinessObjectsHelper helper)
		{
		}
		/// <summary>
		/// Method used to return a list of fields that could potentially be different.
		/// </summary>
		/// <param name="factory">Parameter of type BusinessObjectFactory.</param>
		/// <returns>String array containing non human readable column captions used to compare the fields from the source and destination Assembly Tables.</returns>		
		protected override string[] GetFieldsToAutoCompareAndDisplay(BusinessObjectFactory factory)
		{
			return FieldsToDisplay;
		}
		/// <summary>
		/// Method used to return the string name of a column of fields that could potentially be different.
		/// </summary>
		/// <param name="factory">Parameter of type BusinessObjectFactory.</param>
		/// <param name="columnName">Parameter of type string constitutes the column name / heading.</param>
		/// <returns>Non Human Readable Caption matching column to the Column Contents heading.</returns>		
		protected override string GetNonHumanReadableColumnCaption(BusinessObjectFactory factory, string columnName)
		{
			// Only the two computed columns get captions here; null lets the base class use its
			// own caption for the rest.
			switch (columnName)
		    {
		        case ColumnContents:
		            return UIContent.CopyCostItemAssemblyTablesDialogGridColumnColumnContents;

		        case RowContents:
		            return UIContent.CopyCostItemAssemblyTablesDialogGridColumnRowContents;

                default:
		            return null;
		    }

		}
		/// <summary>
		/// Method used to return the value of a cell used for a column that could potentially be different.
		/// </summary>
		/// <param name="businessObject">Business Object Parameter.</param>
		/// <param name="row">Parameter of type DataRow.</param>
		/// <param name="columnName">Parameter of type string constitutes the column name / heading.</param>
		/// <returns>Value of the cell passed.</returns>
		protected override object GetCellValue(BusinessObject businessObject, DataRow row, string columnName)
		{
			// The computed columns show true when their own name appears in the row's
			// ModifiedFields text; IndexOf is a substring match.
			switch (columnName)
            {
                case ColumnContents:
				{
					return row["ModifiedFields"].ToString().IndexOf(columnName) > -1 ? UIContent.BooleanTrue : UIContent.BooleanFalse;
				}

                case RowContents:
                {
                    return row["ModifiedFields"].ToString().IndexOf(columnName) > -1 ? UIContent.BooleanTrue : UIContent.BooleanFalse;
                }

                default:
                    return base.GetCellValue(businessObject, row, columnName);

            }
		}
		/// <summary>
		/// Method used to determine if a column value is different from the source object to the destination object.
		/// </summary>
		/// <param name="sourceObject">Parameter of type BusinessObject constitutes the source object.</param>
		/// <param name="destinationObject">Parameter of type BusinessObject constitutes the destination object.</param>
		/// <param name="columnName">Parameter of type string constitutes the column name / heading.</param>
		/// <param name="handled">Parameter of type bool that is set to indicate whether the comparison was handled.</param>
		/// <returns>Boolean to determine if the values are different.</returns>
		protected override bool IsDifferent(BusinessObject sourceObject, BusinessObject destinationObject, string columnName, out bool handled)
		{
			// Setting handled to false passes every other field to the base comparison.
			switch (columnName)
			{
				case ColumnContents:
					handled = true;
					return !this.CompareColumns(sourceObject, destinationObject);
				case RowContents:
					handled = true;
					return !CompareRows(sourceObject, destinationObject);
				default:
					handled = false;
					return false;
			}
		}

		private bool CompareColumns(BusinessObject sourceObject, BusinessObject destinationObject)
		{
			CostItemAssemblyTable sourceTable = (CostItemAssemblyTable)sourceObject;
			CostItemAssemblyTable comparisonTable = (CostItemAssemblyTable)destinationObject;

			ColumnComparator columnComparator = new ColumnComparator(sourceTable, comparisonTable, this);

			return columnComparator.PerformComparison();
		}

		/// <summary>
		/// Columns match only when every listed field is equal, checked through the dialog's own
		/// field comparison.
		/// </summary>
		private bool CompareColumn(BusinessObject column, BusinessObject comparisonColumn)
		{
			return ColumnFieldsToCompare.All(columnName => !IsDifferentInternal(column, comparisonColumn, columnName));
		}

		private static bool CompareRows(BusinessObject sourceObject, BusinessObject destinationObject)
		{
			CostItemAssemblyTable sourceTable = (CostItemAssemblyTable)sourceObject;
			CostItemAssemblyTable comparisonTable = (CostItemAssemblyTable)destinationObject;

			RowComparator rowComparator = new RowComparator(sourceTable, comparisonTable);

			return rowComparator.PerformComparison();
		}

	    /// <summary>
	    /// Columns are compared by position, so the same columns in a different order count as
	    /// different.
	    /// </summary>
	    private class ColumnComparator
		{
			private readonly System.Collections.Generic.IEnumerable<CostItemAssemblyTableColumn> mTableColumns;
			private readonly System.Collections.Generic.IEnumerable<CostItemAssemblyTableColumn> mComparisonTableColumns;
			private readonly CopyCostItemAssemblyTablesDialog mColumnCompareHandler;

			public ColumnComparator(CostItemAssemblyTable table, CostItemAssemblyTable comparisonTable, CopyCostItemAssemblyTablesDialog columnCompareHandler)
			{
				this.mTableColumns = table.GetColumns();
				this.mComparisonTableColumns = comparisonTable.GetColumns();
				this.mColumnCompareHandler = columnCompareHandler;
			}

			public bool PerformComparison()
			{
				if (!this.CompareColumnCount())
				{
					return false;
				}
				if (!this.PerformColumnsDataComparison())
				{
					return false;
				}

				return true;
			}

			/// <summary>
			/// Checked first so the positional loop never reads past the end of the shorter list.
			/// </summary>
			private bool CompareColumnCount() => this.mTableColumns.Count() == this.mComparisonTableColumns.Count();

			private bool PerformColumnsDataComparison()
			{
				var columnCount = mTableColumns.Count();
				for (int index = 0; index < columnCount; index++)
				{
					if (!this.mColumnCompareHandler.CompareColumn(this.mTableColumns.ElementAt(index), this.mComparisonTableColumns.ElementAt(index)))
					{
						return false;
					}
				}
				return true;
			}
		}

		/// <summary>
		/// Rows are sorted by key before comparison, so row order in storage does not matter, but
		/// the pairing depends on keys being unique.
		/// </summary>
		public class RowComparator
		{
			private readonly System.Collections.Generic.IEnumerable<CostItemAssemblyTableRow> mTableRows;
			private readonly System.Collections.Generic.IEnumerable<CostItemAssemblyTableRow> mComparisonTableRows;
			private readonly System.Collections.Generic.IEnumerable<CostItemAssemblyTableColumn> mTableColumns;

			public RowComparator(CostItemAssemblyTable table, CostItemAssemblyTable comparisonTable)
			{
				this.mTableRows = table.GetRows().OrderBy(x => x.GetKeyCellValue());
				this.mComparisonTableRows = comparisonTable.GetRows().OrderBy(x => x.GetKeyCellValue());
				this.mTableColumns = table.GetColumns();
			}

			public bool PerformComparison()
			{
				if (!this.CompareRowCount())
				{
					return false;
				}
				if (!this.PerformRowDataComparison())
				{
					return false;
				}

				return true;
			}

			private bool CompareRowCount() => this.mTableRows.Count() == this.mComparisonTableRows.Count();

			private bool PerformRowDataComparison()
			{
				var rowCount = mTableRows.Count();
				for (int index = 0; index < rowCount; index++)
				{
					if (!this.CompareRowData(this.mTableRows.ElementAt(index), this.mComparisonTableRows.ElementAt(index)))
					{
						return false;
					}
				}
				return true;
			}

			private bool CompareRowData(CostItemAssemblyTableRow row, CostItemAssemblyTableRow compareRow)
			{
				// Cells are read by the source table's column positions, which relies on the
				// column structure matching too.
				int columnCount = mTableColumns.Count();
				for (int index = 0; index < columnCount; index++)
				{
					if (!CompareCellData(row, compareRow, index, this.mTableColumns.ElementAt(index).ColumnTypeText))
					{
						return false;
					}
				}
				return true;
			}

			private static bool CompareCellData(CostItemAssemblyTableRow row, CostItemAssemblyTableRow compareRow, int columnIndex, string columnType)
			{
				// Only a column whose type text is "text", in any case, compares as text; every
				// other type compares numerically.
				if (columnType.ToLower() == "text")
				{
					if (row.GetTextValue(columnIndex) != compareRow.GetTextValue(columnIndex))
					{
						return false;
					}
				}
				else
				{
					if (row.GetNumericValue(columnIndex) != compareRow.GetNumericValue(columnIndex))
					{
						return false;
					}
				}
				return true;
			}
		}
    }
}
