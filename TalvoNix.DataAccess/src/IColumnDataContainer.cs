namespace TalvoNix.DataAccess
{
	/// <summary>
	/// Wraps data from database, providing methods to retrieve human readable strings from pure database data.
	/// </summary>
	public interface IColumnDataContainer
	{
		/// <summary>
		/// Gets the value of a column in a standard format that is used by data views for filtering.
		/// </summary>
		/// <param name="columnName">Name of column upon which to perform the operation.</param>
		/// <returns>The value of applicable <paramref name="columnName"/> column.</returns>
		object GetFilterableColumnValue(string columnName);

		/// <summary>
		/// Gets the string value of a column in a standard format that is used by data views for filtering.
		/// </summary>
		/// <param name="columnName">Name of column upon which to perform the operation.</param>
		/// <returns>The string value of applicable <paramref name="columnName"/> column.</returns>
		string GetFilterableColumnString(string columnName);

		/// <summary>
		/// Returns the value of a column that is intended to be shown to end-users.  This method is used for determining
		/// the value of a column as it will be shown in binding contexts.
		/// </summary>
		/// <param name="columnName">Name of column for which to operate.</param>
		/// <returns>Human readable value of the foreign key column corresponding to given <paramref name="columnName"/>.</returns>
		object GetHumanReadableForeignKeyColumnValue(string columnName);

		/// <summary>
		/// Gets or sets a context to be used in conditions and filters. This provides critical information about the
		/// user currently logged in, which is sometimes needed when evaluating a filter.
		/// </summary>
		IViewContext ViewContext { get; set; }
	}
}
