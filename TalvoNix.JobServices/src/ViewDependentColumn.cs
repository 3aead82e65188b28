using System;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// Uniquely marks a code-generated, property as being view-dependent.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
	public class ViewDependentColumn : Attribute
	{
		private string mColumnName;
		private ViewDependency mDependency;
		private bool mIsUnitValue;
		/// <summary>
		/// Defaults to -1 until the attribute usage sets NumberOfIndices; the value is kept as
		/// given and never checked here.
		/// </summary>
		private int mNumberOfIndices = -1;

		/// <summary>
		/// Creates a new attribute using the <paramref name="dependency"/> to define view dependency.
		/// </summary>
		/// <param name="columnName">The name of the column (or method output property) that is view-dependent.</param>
		/// <param name="dependency">The view dependency of this cost item.</param>
		public ViewDependentColumn(string columnName, ViewDependency dependency)
		{
			// Both values are fixed at construction and have no setters, unlike IsUnitValue and
			// NumberOfIndices, which are optional named arguments.
			mColumnName = columnName;
			mDependency = dependency;
		}

		/// <summary>
		/// Gets the column name (or method output property) that is view-dependent.
		/// </summary>
		public string ColumnName
		{
			get { return mColumnName; }
		}

		/// <summary>
		/// Gets the dependencies this item has on other items or the view itself.
		/// </summary>
		public ViewDependency Dependency
		{
			get { return mDependency; }
		}

		/// <summary>
		/// Gets whether or not the method output contains a <see cref="UnitValue"/>.
		/// </summary>
		public bool IsUnitValue
		{
			get { return mIsUnitValue; }
			set { mIsUnitValue = value; }
		}

		/// <summary>
		/// Gets the number of indices the column stores (or for <c>CalculationResult</c> the number of values).
		/// </summary>
		public int NumberOfIndices
		{
			get { return mNumberOfIndices; }
			set { mNumberOfIndices = value; }
		}
	}
}
