/*
 * An immutable set of server-supplied settings. Each value comes in through the constructor and is
 * exposed through a get-only property, so changing any setting means building a new instance.
 * Being [Serializable], the whole object can be passed between processes with binary
 * serialization.
 */
using System;

namespace TalvoNix.UtilityServices.Configuration
{
	/// <summary>
	/// Settings the BidBuild server hands to its clients; applied with AppConfiguration.SetServerSettings.
	/// </summary>
	[Serializable]
	public class ServerConfiguration
	{
		/// <summary>
		/// Many parameters share a type, such as the three group paths and the two ints. Arguments
		/// given in the wrong order still compile, so callers must keep this order exactly.
		/// </summary>
		public ServerConfiguration(string securityDomain, bool useRoles, string usersGroupPath, string adminsGroupPath,
			string jobDeletersGroupPath, int forceSaveInterval, int longRunningRequestLogThreshold,
			string customSupportPhoneNumber, bool isolateUserCaches, JobArchiveType defaultArchiveFormat,
			SpreadsheetApplication spreadsheetApplication)
		{
			SecurityDomain = securityDomain;
			UseRoles = useRoles;
			UsersGroupPath = usersGroupPath;
			AdminsGroupPath = adminsGroupPath;
			JobDeletersGroupPath = jobDeletersGroupPath;
			ForceSaveInterval = forceSaveInterval;
			LongRunningRequestLogThreshold = longRunningRequestLogThreshold;
			CustomSupportPhoneNumber = customSupportPhoneNumber;
			IsolateUserCaches = isolateUserCaches;
			DefaultArchiveFormat = defaultArchiveFormat;
			SpreadsheetApplication = spreadsheetApplication;
		}

		public string SecurityDomain { get; }
		public bool UseRoles { get; }
		public string UsersGroupPath { get; }
		public string AdminsGroupPath { get; }
		public string JobDeletersGroupPath { get; }
		public int ForceSaveInterval { get; }
		public int LongRunningRequestLogThreshold { get; }
		public string CustomSupportPhoneNumber { get; }
		public bool IsolateUserCaches { get; }
		public JobArchiveType DefaultArchiveFormat { get; }
		public SpreadsheetApplication SpreadsheetApplication { get; }
	}
}
