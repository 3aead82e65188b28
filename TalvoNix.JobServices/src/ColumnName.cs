namespace TalvoNix.JobServices
{
	/// <summary>
	/// Column names of the security tables (AccessibleObjects and the role assignments) that the
	/// factories look objects up by.
	/// </summary>
	internal static class ColumnName
	{
		public const string ActionIdentifier = "ActionIdentifier";
		public const string AccessibleType = "AccessibleType";
		public const string Category = "Category";
		public const string Subcategory = "Subcategory";
		public const string AccessibleObjectUID = "AccessibleObjectUID";
		public const string RoleUID = "RoleUID";
	}
}
