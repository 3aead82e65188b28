using System;

namespace TalvoNix.DataAccess
{
	/// <summary>
	/// Defines a conditional clause, used by Filter and FilterItem objects.
	/// </summary>
	public interface ICondition
	{
		/// <summary>
		/// Evaluates a conditional clause against a column value.
		/// </summary>
		/// <param name="candidate">The candidate provider.</param>
		/// <param name="context">Current View Context user/job/effective date.</param>
		/// <returns>True if the column data evaluates to true, false otherwise.</returns>
		Boolean Evaluate(IColumnDataContainer candidate, IViewContext context);

		/// <summary>
		/// Gets or sets whether this instance is merged with an additional Boolean combiner - possible values: AND, OR, NULL.
		/// </summary>
		Condition.BooleanType BooleanOp { get; set; }

		/// <summary>
		/// Some sources copy conditions by reference, so this level of cloning is to avoid redundant code.
		/// </summary>
		/// <returns>An ICondition value that is a copy of this instance.</returns>
		ICondition Clone();

		/// <summary>
		/// Converts a conditional clause to a human-readable string.
		/// </summary>
		/// <param name="captionProvider">Optional caption provider to look up human-readable field names rather than database names.</param>
		/// <param name="convertTimeToLocal">Whether to convert time to local time before formatting in the string.</param>
		String ToString(ICaptionProvider captionProvider, Boolean convertTimeToLocal);

		/// <summary>
		/// Converts a conditional clause to a string usable in a SQL WHERE clause.
		/// </summary>
		String ToSQLString(System.Data.DataView dataView = null);

		/// <summary>
		/// Converts a conditional clause to a string usable in a SQL WHERE.
		/// Specifying a table name will qualify it with a table prefix.
		/// Use this when building filters for child/related data -- not Header/Detail relationship, just others.
		/// </summary>
		String ToSQLString(String tableName, System.Data.DataView dataView = null);
	}
}
