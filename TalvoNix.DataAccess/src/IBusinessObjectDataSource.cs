using System.ComponentModel;

namespace TalvoNix.DataAccess
{
	/// <summary>
	/// Represents a object interface to be used by caption editor.
	/// </summary>
	public interface IBusinessObjectDataSource
	{
		/// <summary>
		/// Gets name of business object's corresponding database table.
		/// </summary>
		string TableName { get; }

		/// <summary>
		/// Validates whether this datasource's column with name <paramref name="columnName"/> is a column whose caption
		/// can be customized in the user interface regardless of the version of product installed.
		/// </summary>
		/// <param name="columnName">Name of column to check if customizable.</param>
		/// <param name="errorMessage">Error message returned when columns cannot be customized.  <b>Null</b> if no errors.</param>
		/// <returns><b>True</b> if column can be customized; otherwise, <b>false</b>.</returns>
		bool CanCustomizeCaption(string columnName, out string errorMessage);

		/// <summary>
		/// Reloads the captions of columns. New caption mappings are only effective after this function is called.
		/// </summary>
		/// <param name="specificColumnName">Reloads only a specific column, otherwise reloads all columns.</param>
		void ReloadCaptions(string specificColumnName);

		/// <summary>
		/// Creates a clone of this IBusinessObjectDataSource, sorted appropriately.
		/// </summary>
		/// <param name="isLookup"><b>True</b> to create a lookup datasource, <b>false</b>
		/// if it doesn't need to be lookup source.</param>
		/// <param name="sort">Sort to be performed on this datasource.</param>
		/// <returns>The newly cloned datasource.</returns>
		IBusinessObjectDataSource CloneTo(bool isLookup, string sort);

		/// <summary>
		/// Creates a clone of this IBusinessDataSource, with default filter set and column captions loaded.
		/// Sorts by the sort of this instance.
		/// </summary>
		/// <returns>A IBusinessDataSource cloned from current.</returns>
		IBusinessObjectDataSource CloneTo(bool isLookup, string sort, bool resetItems);

		/// <summary>
		/// Updates a clone of another instance of IBusinessObjectDataSource -ie: the server copy to this client copy.
		/// </summary>
		/// <param name="other">The other instance.</param>
		void UpdateOther(IBusinessObjectDataSource other);

		/// <summary>
		/// Gets the columns of underlying datasource.
		/// </summary>
		/// <returns>
		/// A PropertyDescriptorCollection that represents the properties for this datasource.
		/// </returns>
		PropertyDescriptorCollection GetColumns();

		/// <summary>
		/// Gets the row at a specific index.
		/// </summary>
		/// <param name="rowIndex">Index of row to retrieve.</param>
		/// <returns>The row at given <paramref name="rowIndex"/> index.</returns>
		object GetRow(int rowIndex);

		/// <summary>
		/// Gets value in a specific row/column pair.
		/// </summary>
		/// <param name="rowIndex">Index of row containing value.</param>
		/// <param name="columnIndex">Index of column containing value.</param>
		/// <returns>The value at specific row and column index.</returns>
		object GetRowValue(int rowIndex, int columnIndex);

		/// <summary>
		/// Sets value in a specific row/columnn pair.
		/// </summary>
		/// <param name="rowIndex">Index of row containing value.</param>
		/// <param name="columnIndex">Index of column containing value.</param>
		/// <param name="newValue">New value to set.</param>
		void SetRowValue(int rowIndex, int columnIndex, object newValue);

		/// <summary>
		/// Gets the filterable values of a specific column across the rows of this datasource.
		/// </summary>
		/// <param name="columnName">Name of column whose values to retrieve.</param>
		/// <returns>The filterable values of given <paramref name="columnName"/> column.</returns>
		object[] GetFilterableColumnValues(string columnName);

		/// <summary>
		/// Gets raw filter of data source.  Used for comparing one datasource to another.
		/// </summary>
		Filter RawFilter { get; }

		/// <summary>
		/// Property Row filter to limit data available to be displayed.
		/// </summary>
		Filter RowFilter { get; set; }

		/// <summary>
		/// Property Sort grouping columns and labeling direction.  Format: col1 ASC, col2 DESC, col3 ASC...
		/// </summary>
		string Sort { get; set; }

		/// <summary>
		/// Property Determine whether loaded from backing store - DB/XML.
		/// </summary>
		bool IsAlive { get; set; }

		/// <summary>
		/// Gets name of column to be filtered by default.  This is usually the PK column name.
		/// </summary>
		string DefaultFilterColumnName { get; }

		/// <summary>
		/// Gets the underlying value of this filterer's corresponding row object.  This is usually the PK.
		/// </summary>
		object DefaultFilterColumnValue { get; }

		/// <summary>
		/// Determines whether underlying datasource should cache the service filter, so when the row filter is cleared,
		/// the default filter is reapplied.  This value may need to be reloaded, and the filterer needs to retrieve
		/// new filterer object corresponding to new PK to be shown.  Null or empty values will clear the filter.
		/// </summary>
		/// <param name="filterColumnName">Name of column to set default filter on.</param>
		/// <param name="filterColumnValue">Value of column to filter row by.</param>
		/// <returns><b>False</b> if default filter was already set and there is no change, <b>true</b> if filter was changed.</returns>
		bool SetDefaultFilter(string filterColumnName, object filterColumnValue);

		/// <summary>
		/// Sets the raw service filter of value of underlying datasource.  Always sets, but null or empty filter values will clear filter.
		/// </summary>
		/// <param name="filter">New filter value to set.</param>
		/// <returns><b>False</b> if raw filter is already that value, <b>true</b> if raw filter is changed.</returns>
		bool SetRawFilter(Filter filter);

		/// <summary>
		/// Reloads all rows into the data source, after clearing rows and primary lookup.  Only does so if not already alive.
		/// </summary>
		void ResetItems();

		/// <summary>
		/// Gets the new empty object implementation within datasource.
		/// </summary>
		object NewObject { get; }
	}
}
