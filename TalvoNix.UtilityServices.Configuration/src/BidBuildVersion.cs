using System;

namespace TalvoNix.UtilityServices.Configuration
{
	/// <summary>
	/// Compares product version numbers ("major.minor.build.revision").
	/// </summary>
	public static class BidBuildVersion
	{
		/// <summary>
		/// True when <paramref name="version"/> is older than <paramref name="compareTo"/>. A missing or
		/// unreadable version counts as older than any version.
		/// </summary>
		public static bool IsVersionOlder(string version, string compareTo)
		{
			Version v = Parse(version);
			Version other = Parse(compareTo);
			if (other == null)
				return false;
			return v == null || v < other;
		}

		/// <summary>
		/// Writes the version stored in the configuration back in the four-part form that the
		/// comparisons with AppConfiguration.CurrentVersion expect.
		/// </summary>
		public static void FixVersions(AppConfiguration config)
		{
			Version version = Parse(config.Version);
			if (version != null)
			{
				string fixedVersion = version.ToString(4);
				if (fixedVersion != config.Version)
					config.Version = fixedVersion;
			}
		}

		private static Version Parse(string text)
		{
			if (string.IsNullOrWhiteSpace(text))
				return null;
			string[] parts = text.Trim().Split('.');
			int[] numbers = new int[4];
			for (int i = 0; i < parts.Length && i < 4; i++)
			{
				if (!int.TryParse(parts[i], out numbers[i]) || numbers[i] < 0)
					return null;
			}
			return new Version(numbers[0], numbers[1], numbers[2], numbers[3]);
		}
	}
}
