/*
 * Holds three kinds of fixed data for the table: text length limits, column names, and fractional
 * display positions. ColumnNames and ColumnIndexes share member names, so a column's name and its
 * position can be paired by identifier, though ColumnIndexes has no CostItemAssemblyUID entry.
 */
using System;

namespace TalvoNix.CostItemServices.Parametric
{
	// Column names, display order and lengths of the CostItemAssemblyTables columns (see CostItemAssemblyTable).
	public partial class CostItemAssemblyTableFactory
	{
		/// <summary>
		/// These limits match by name the Code, Description and UserDefined columns; nothing in
		/// this class checks values against them.
		/// </summary>
		public const int CodeLength = 50;
		public const int DescriptionLength = 200;
		public const int UserDefinedLength = 250;

		public static class ColumnNames
		{
			public const string Code = "Code";
			public const string Description = "Description";
			public const string CostItemAssemblyUID = "CostItemAssemblyUID";
			public const string ResourceFileUID = "ResourceFileUID";
			public const string OrganizationalCategoryUID = "OrganizationalCategoryUID";
			public const string GeographicAreaUID = "GeographicAreaUID";
			public const string WageZoneUID = "WageZoneUID";
			public const string UserTag1UID = "UserTag1UID";
			public const string UserTag2UID = "UserTag2UID";
			public const string UserTag3UID = "UserTag3UID";
			public const string UserTag4UID = "UserTag4UID";
			public const string UserTag5UID = "UserTag5UID";
			public const string UserTag6UID = "UserTag6UID";
			public const string UserTag7UID = "UserTag7UID";
			public const string UserTag8UID = "UserTag8UID";
			public const string UserTag9UID = "UserTag9UID";
			public const string UserTag10UID = "UserTag10UID";
			public const string UserDefined1 = "UserDefined1";
			public const string UserDefined2 = "UserDefined2";
			public const string UserDefined3 = "UserDefined3";
			public const string UserDefined4 = "UserDefined4";
			public const string UserDefined5 = "UserDefined5";
			public const string UserDefined6 = "UserDefined6";
			public const string UserDefined7 = "UserDefined7";
			public const string UserDefined8 = "UserDefined8";
			public const string UserDefined9 = "UserDefined9";
			public const string UserDefined10 = "UserDefined10";
			public const string Notes = "Notes";
			public const string LastChangedBy = "LastChangedBy";
			public const string LastChanged = "LastChanged";
		}

		/// <summary>
		/// Positions are floats so new entries can fit between neighbours; sorted ascending they
		/// run Code 0, Description 1, up to WageZoneUID 5, Notes 6.5, tags 7.1 to 7.95,
		/// user-defined 8.1 to 8.95, then 99 and 100.
		/// </summary>
		public static class ColumnIndexes
		{
			public const float Code = 0f;
			public const float Description = 1f;
			public const float ResourceFileUID = 2f;
			public const float OrganizationalCategoryUID = 3f;
			public const float GeographicAreaUID = 4f;
			public const float WageZoneUID = 5f;
			/// <summary>
			/// 6.5 places Notes after WageZoneUID at 5 and before the tags at 7.1; no entry uses 6.
			/// </summary>
			public const float Notes = 6.5f;
			public const float UserTag1UID = 7.1f;
			public const float UserTag2UID = 7.2f;
			public const float UserTag3UID = 7.3f;
			public const float UserTag4UID = 7.4f;
			public const float UserTag5UID = 7.5f;
			public const float UserTag6UID = 7.6f;
			public const float UserTag7UID = 7.7f;
			public const float UserTag8UID = 7.8f;
			public const float UserTag9UID = 7.9f;
			/// <summary>
			/// 7.95 keeps UserTag10UID after UserTag9UID at 7.9 and before UserDefined1 at 8.1;
			/// 7.10 would equal 7.1 as a float and tie with UserTag1UID.
			/// </summary>
			public const float UserTag10UID = 7.95f;
			public const float UserDefined1 = 8.1f;
			public const float UserDefined2 = 8.2f;
			public const float UserDefined3 = 8.3f;
			public const float UserDefined4 = 8.4f;
			public const float UserDefined5 = 8.5f;
			public const float UserDefined6 = 8.6f;
			public const float UserDefined7 = 8.7f;
			public const float UserDefined8 = 8.8f;
			public const float UserDefined9 = 8.9f;
			/// <summary>
			/// Same rule as the tags: 8.95 follows UserDefined9 at 8.9, where 8.10 would tie with
			/// UserDefined1.
			/// </summary>
			public const float UserDefined10 = 8.95f;
			/// <summary>
			/// 99 and 100 keep these two after every other entry, with a wide gap below them.
			/// </summary>
			public const float LastChangedBy = 99f;
			public const float LastChanged = 100f;
		}
	}
}
