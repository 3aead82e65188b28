using System;
using System.Globalization;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// Names of the columns that group a hierarchical column by one of its levels: the base
	/// field name, the separator and the level (from 1), e.g. "WbsUID1" level 2 is
	/// "WbsUID1#Level2".
	/// </summary>
	public static class MultiLevelGroupUtil
	{
		private const string LevelSeparator = "#Level";

		public static bool IsMultiLevelColumnName(string columnName)
		{
			return GetParts(columnName) != null;
		}

		/// <summary>
		/// The base field name and the level of a multi-level column name; null for any other name.
		/// </summary>
		public static Tuple<string, int> GetParts(string columnName)
		{
			if (string.IsNullOrEmpty(columnName))
				return null;
			int index = columnName.LastIndexOf(LevelSeparator, StringComparison.Ordinal);
			if (index <= 0)
				return null;
			int level;
			if (!int.TryParse(columnName.Substring(index + LevelSeparator.Length), NumberStyles.None, CultureInfo.InvariantCulture, out level))
				return null;
			return Tuple.Create(columnName.Substring(0, index), level);
		}
	}
}
