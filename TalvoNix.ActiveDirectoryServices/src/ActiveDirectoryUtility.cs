using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices;
using System.Text;
using System.Security.Principal;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using TalvoNix.UtilityServices.Configuration;
using TalvoNix.CommonStrings;
using TS = TalvoNix.CommonStrings.Tokens.Components;

namespace TalvoNix.ActiveDirectoryServices
{
	/// <summary>
	/// Prompts for local or AD groups and retrieves information and group membership.
	/// </summary>
	public class ActiveDirectoryUtility
	{
		#region Enums

		private enum NetJoinStatus
		{
			NetSetupUnknownStatus,
			NetSetupUnjoined,
			NetSetupWorkgroupName,
			NetSetupDomainName
		}

		#endregion

		#region Fields

		/// <summary>
		/// Used to create DirectoryEntry objects.
		/// </summary>
		private static string mDomain;

		/// <summary>
		/// Used to create DirectoryEntry objects.
		/// </summary>
		private static string mUserName;

		/// <summary>
		/// Used to create DirectoryEntry objects.
		/// </summary>
		private static string mPassword;

		#endregion

		#region External methods

		/// <summary>
		/// Retrieves information about the current computer's domain status.
		/// </summary>
		/// <param name="server"></param>
		/// <param name="domain"></param>
		/// <param name="status"></param>
		/// <returns></returns>
		[DllImport("Netapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern int NetGetJoinInformation(string server, out IntPtr domain, out NetJoinStatus status);

		/// <summary>
		/// Takes a pointer to a buffer and frees that buffer.
		/// </summary>
		/// <param name="Buffer"></param>
		/// <returns></returns>
		[DllImport("Netapi32.dll")]
		private static extern int NetApiBufferFree(IntPtr Buffer);

		#endregion

		#region Public Methods

		/// <summary>
		/// Create a directory entry info instance based on a group or user name that exists within a domain that is passed in.
		/// </summary>
		/// <param name="domain">The domain.</param>
		/// <param name="userOrGroupName">Username of the user or group.</param>
		/// <returns></returns>
		public static DirectoryEntryInfo CreateDirectoryEntryInfo(string domain, string userOrGroupName)
		{
			// This uses the credentials cached by SetCredentials. Until that has run, both values
			// are null and the bind uses the current Windows security context.
			return CreateDirectoryEntryInfo(domain, mUserName, mPassword, userOrGroupName);
		}

		/// <summary>
		/// Create directory entry info based on username/group and domain passed in.
		/// </summary>
		/// <param name="domain"></param>
		/// <param name="userName"></param>
		/// <param name="password"></param>
		/// <param name="userOrGroupName"></param>
		/// <returns></returns>
		internal static DirectoryEntryInfo CreateDirectoryEntryInfo(string domain, string userName, string password, string userOrGroupName)
		{
			DirectoryEntryInfo entry = null;
			try
			{
				string domainPath = string.Format("LDAP://{0}", domain);
				using (DirectoryEntry direntry = new DirectoryEntry(domainPath, userName, password))
				{
					// Reading NativeObject forces the bind now. A bad domain or bad credentials
					// then raises a COMException here, where it is mapped, instead of at FindOne.
					bool bind = (direntry.NativeObject != null);

					// Only "cn" is loaded because the result is used only for its Path. The full
					// object is then rebound with the same credentials.
					SearchResult sr = new DirectorySearcher(direntry)
					{
						Filter = string.Format("(SAMAccountName={0})", EscapeLdapFilterValue(userOrGroupName)),
						PropertiesToLoad = { "cn" }
					}.FindOne();

					if (sr != null)
					{
						using (DirectoryEntry user = new DirectoryEntry(sr.Path, userName, password))
						{
							entry = new DirectoryEntryInfo(user);
						}
					}
				}
			}
			catch (System.Runtime.InteropServices.COMException ex)
			{
				//handle COMException separately
				throw MapCOMException(ex, domain);
			}

			return entry;
		}

		/// <summary>
		/// Create a DirectoryEntryInfo object based on the sid that is passed in.
		/// This sid can represent a directory object or a local machine object.
		/// </summary>
		/// <param name="sid"></param>
		/// <returns></returns>
		public static DirectoryEntryInfo CreateDirectoryEntryInfo(string sid)
		{
			// This binds by SID using the <SID=...> form, so no distinguished name is needed.
			using (DirectoryEntry user = new DirectoryEntry(string.Format("LDAP://<SID={0}>", sid), mUserName, mPassword))
			{
				return CreateDirectoryEntryInfo(user);
			}
		}

		/// <summary>
		/// Create a locally cached DirectoryEntryInfo object based on a local user name.
		/// </summary>
		/// <param name="localUserName"></param>
		/// <returns></returns>
		public static DirectoryEntryInfo CreateDirectoryEntryInfoForLocalUser(string localUserName)
		{
			// The WinNT provider addresses a local account as machine/user. No credentials are
			// passed, so the current process identity is used.
			using (DirectoryEntry user = new DirectoryEntry(string.Format("WinNT://{0}/{1}", Environment.MachineName, localUserName)))
			{
				return CreateDirectoryEntryInfo(user);
			}
		}

		/// <summary>
		/// Create a DirectoryEntryInfo object from a DirectoryObject.
		/// </summary>
		/// <param name="directoryObject"></param>
		/// <returns></returns>
		internal static DirectoryEntryInfo CreateDirectoryEntryInfo(DirectoryObject directoryObject)
		{
			using (DirectoryEntry user = new DirectoryEntry(directoryObject.Path, mUserName, mPassword))
			{
				return CreateDirectoryEntryInfo(user);
			}
		}

		/// <summary>
		/// Create a DirectoryEntryInfo file from a DirectoryEntry object.
		/// </summary>
		/// <param name="directoryEntry"></param>
		/// <returns></returns>
		internal static DirectoryEntryInfo CreateDirectoryEntryInfo(DirectoryEntry directoryEntry)
		{
			return new DirectoryEntryInfo(directoryEntry);
		}

		/// <summary>
		/// Caches a copy of the user, user's password, and the domain the user exists in, in the local static credentials fields.
		/// </summary>
		/// <param name="domain"></param>
		/// <param name="userName"></param>
		/// <param name="password"></param>
		/// <returns></returns>
		internal static void SetCredentials(string domain, string userName, string password)
		{
			mDomain = domain;
			mUserName = domain + "\\" + userName;
			mPassword = password;
		}

		/// <summary>
		/// Check if a domain can be connected to with the current user credentials.
		/// </summary>
		/// <param name="domain"></param>
		/// <returns></returns>
		public static bool CheckDomain(string domain)
		{
			bool valid = false;
			try
			{
				string domainPath = string.Format("LDAP://{0}", domain);

				using (DirectoryEntry entry = new DirectoryEntry(domainPath, mUserName, mPassword))
				{
					// The bind is forced so that reaching the next line proves the domain accepted
					// these credentials. Any failure leaves valid false.
					bool bind = (entry.NativeObject != null);
					valid = true;
				}
			}
			catch (Exception ex)
			{
				//Check to see if this is a COM exception and map it.
				ex = MapCOMException(ex, domain);

				LogManager.Log(Level.Debug, ex);
			}

			return valid;
		}

		/// <summary>
		/// Verify if the current user belongs to any of the groups found in the list passed in. Returns true if no valid groups are found.
		/// </summary>
		/// <param name="groupAndDomainList">List of groups. Each group is listed in the form: [groupName]@[domainName]. Multiple values allowed with a semicolon delimiter between each.</param>
		/// <param name="errorOnInvalidGroup">If true, throw an error if a group cannot be found on the current domain. If false, ignore errors.</param>
		/// <returns></returns>
		public static bool CheckGroupMembership(string groupAndDomainList, bool errorOnInvalidGroup)
		{
			return CheckGroupMembership(DirectoryEntryInfo.GetCurrentUser(), groupAndDomainList, errorOnInvalidGroup);
		}

		public static bool CheckGroupMembership(DirectoryEntryInfo user, string groupAndDomainList, bool errorOnInvalidGroup)
		{
			// An empty list means there is no group restriction, so access is granted.
			if (string.IsNullOrEmpty(groupAndDomainList))
			{
				return true;
			}

			try
			{
				// With continueOnError true, one bad entry does not stop the others from
				// resolving. The exception only comes when every entry failed.
				DirectoryEntryInfo[] groups = CheckIfGroupExists(groupAndDomainList, true);
				// If no group could be resolved, there is nothing to check against and access is
				// granted.
				if (groups == null || groups.Length == 0)
				{
					return true;
				}

				foreach (DirectoryEntryInfo group in groups)
				{
					if (DirectoryEntryInfo.IsUserMemberOf(user, group.ObjectSID))
					{
						return true;
					}
				}
			}
			catch (Exception ex)
			{
				// When errors are not raised, a failed lookup is logged and the method falls
				// through to return false.
				if (errorOnInvalidGroup)
				{
					throw;
				}

				LogManager.Log(Level.Information, ex);
			}

			return false;
		}

		/// <summary>
		/// Checks if a set of groups exist in a set of Active Directory domains. If the groups exist, a DirectoryEntryInfo entry
		/// is returned for each valid group.
		/// </summary>
		/// <param name="groupAndDomainList"></param>
		/// <returns></returns>
		public static DirectoryEntryInfo[] CheckIfGroupExists(string groupAndDomainList)
		{
			return CheckIfGroupExists(groupAndDomainList, false);
		}

		/// <summary>
		/// Checks if a set of groups exist in a set of Active Directory domains. If the groups exist, a DirectoryEntryInfo entry
		/// is returned for each group.
		/// </summary>
		/// <param name="groupAndDomainList"></param>
		/// <param name="continueOnError"></param>
		/// <returns></returns>
		public static DirectoryEntryInfo[] CheckIfGroupExists(string groupAndDomainList, bool continueOnError)
		{
			if (string.IsNullOrEmpty(groupAndDomainList))
			{
				// An empty or null list returns null rather than an empty array. Callers test for
				// both.
				return null;
			}

			List<DirectoryEntryInfo> entries = new List<DirectoryEntryInfo>();
			StringBuilder badCombinations = new StringBuilder();

			// Both ';' and ',' separate entries. Blank or whitespace-only entries are skipped, so
			// "a@x;;b@y" gives two groups.
			foreach (string groupAndDomain in groupAndDomainList.Split(';', ','))
			{
				try
				{
					if (groupAndDomain == null)
					{
						continue;
					}

					string groupValue = groupAndDomain.Trim();
					if (string.Empty.Equals(groupValue))
					{
						continue;
					}

					int index = groupValue.IndexOf("@");
					if (index < 0)
					{
						throw CreateInvalidGroupNameException(groupValue);
					}

					string groupName = groupValue.Substring(0, index);
					string domain = groupValue.Substring(index + 1);

					if (string.IsNullOrEmpty(groupName) || string.IsNullOrEmpty(domain))
					{
						throw CreateInvalidGroupNameException(groupValue);
					}

					DirectoryEntryInfo groupEntry = null;
					try
					{
						groupEntry = CreateDirectoryEntryInfo(domain, groupName);
					}
					catch (System.Runtime.InteropServices.COMException ex)
					{
						//Map a friendlier exception message for COMException
						throw MapCOMException(ex, domain);
					}

					if (groupEntry == null)
					{
						throw new ApplicationException(string.Format(CoreContent.ActiveDirectoryGroupNotFound, groupValue));
					}

					entries.Add(groupEntry);
				}
				catch (Exception ex)
				{
					if (!continueOnError)
					{
						throw;
					}

					// An identical message is recorded once, so the same unreachable domain listed
					// for several groups is reported a single time.
					if (badCombinations.ToString().IndexOf(ex.Message) < 0)
					{
						badCombinations.AppendLine(ex.Message);
					}
				}
			}

			// Errors only throw when nothing at all resolved. If at least one group resolved, the
			// collected errors are dropped and the valid groups are returned.
			if (entries.Count == 0 && badCombinations.Length > 0)
			{
				throw new ApplicationException(badCombinations.ToString());
			}
			else
			{
				return entries.ToArray();
			}
		}

		/// <summary>
		/// Map exceptions that indicate so-called 'friendly' error messages to exceptions with an extended message.
		/// </summary>
		/// <param name="ex"></param>
		/// <param name="domain"></param>
		/// <returns></returns>
		private static Exception MapCOMException(Exception ex, string domain)
		{
			// The match is on the message text. Only the "server is not operational" case is
			// reworded, and every other exception is returned unchanged.
			if (!string.IsNullOrEmpty(ex.Message) && ex.Message.IndexOf("server is not operational") > -1)
			{
				ex = new ApplicationException(string.Format(CoreContent.ActiveDirectoryDomainUnavailable, domain));
			}

			return ex;
		}

		/// <summary>
		/// Escapes the characters that have a special meaning in an LDAP search filter.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		private static string EscapeLdapFilterValue(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return value;
			}

			StringBuilder escaped = new StringBuilder();
			foreach (char c in value)
			{
				// These are the characters with special meaning in an LDAP filter, replaced by
				// their hex escapes. For example "a*b" becomes "a\2ab", so a name cannot widen or
				// break the SAMAccountName filter.
				switch (c)
				{
					case '\\':
						escaped.Append(@"\5c");
						break;
					case '*':
						escaped.Append(@"\2a");
						break;
					case '(':
						escaped.Append(@"\28");
						break;
					case ')':
						escaped.Append(@"\29");
						break;
					case '\0':
						escaped.Append(@"\00");
						break;
					default:
						escaped.Append(c);
						break;
				}
			}

			return escaped.ToString();
		}

		/// <summary>
		/// Create an exception indicating that user configuration needed to be done in case of a given error.
		/// </summary>
		/// <param name="groupAndDomain"></param>
		/// <returns></returns>
		private static ApplicationException CreateInvalidGroupNameException(string groupAndDomain)
		{
			string exceptionMessage = string.Format(CoreContent.ActiveDirectoryGroupInvalidLong, groupAndDomain, TS.ProductNameEstimate);

			if (AppConfiguration.Instance.IsNetworkDeployment)
			{
				exceptionMessage += string.Format("\n\n{0}", CoreContent.ActiveDirectorySecurityRolesConfig);
			}

			return new ApplicationException(exceptionMessage);
		}

		/// <summary>
		/// Prompts for active directory objects and returns a collection of DirectoryEntryInfo objects for the selection
		/// </summary>
		/// <param name="owner">The parent window</param>
		/// <param name="allowMultiSelect">If true, allow multiple objects to be selected</param>
		/// <param name="groupsOnly">If true, limit the selections to groups only</param>
		/// <param name="allowLocalMachine">If true, allow individual computers to be selected</param>
		/// <returns></returns>
		public static DirectoryEntryInfo[] PromptForDirectoryObjects(IWin32Window owner, bool allowMultiSelect, bool groupsOnly, bool allowLocalMachine)
		{
			return PromptForDirectoryObjects(owner, allowMultiSelect, groupsOnly, false, allowLocalMachine);
		}

		public static DirectoryEntryInfo[] PromptForDirectoryObjects(IWin32Window owner, bool allowMultiSelect, bool groupsOnly, bool usersOnly, bool allowLocalMachine)
		{
			DirectoryObjectPickerDialog picker = new DirectoryObjectPickerDialog();
			picker.MultiSelect = allowMultiSelect;

			picker.AllowedObjectTypes = ObjectTypes.Groups | ObjectTypes.BuiltInGroups;
			picker.DefaultObjectTypes = ObjectTypes.Groups | ObjectTypes.BuiltInGroups;

			if ((groupsOnly && usersOnly))
			{
				Debugger.Break();
			}

			if (!groupsOnly)
			{
				picker.AllowedObjectTypes |= ObjectTypes.Users | ObjectTypes.WellKnownPrincipals;
				picker.DefaultObjectTypes |= ObjectTypes.Users | ObjectTypes.WellKnownPrincipals;
			}

			// usersOnly replaces the types chosen above rather than adding to them. If it is
			// combined with groupsOnly, the break above fires in a debugger and users win.
			if (usersOnly)
			{
				picker.AllowedObjectTypes = ObjectTypes.Users;
				picker.DefaultObjectTypes = ObjectTypes.Users;
			}

			bool isDomainJoined = IsJoinedToDomain();

			//If the current user is local AND the computer is joined to a domain,
			//then no directory location is offered by default.
			if (DirectoryEntryInfo.IsCurrentUserLocal && isDomainJoined)
			{
				picker.AllowedLocations = Locations.None;
				picker.DefaultLocations = Locations.None;
			}
			//Else, allow a full directory selection.
			else
			{
				picker.AllowedLocations = Locations.JoinedDomain | Locations.EnterpriseDomain | Locations.GlobalCatalog | Locations.ExternalDomain | Locations.Workgroup;
				picker.DefaultLocations = Locations.JoinedDomain;
			}

			// This runs after both location branches, so the local computer is added to whichever
			// set was chosen, including None.
			if (allowLocalMachine)
			{
				picker.AllowedLocations |= Locations.LocalComputer;
			}

			//If the computer is not joined to a domain, target the cached domain.
			if (!isDomainJoined)
			{
				// mDomain is set only by SetCredentials. If that never ran, TargetComputer is null
				// here.
				picker.TargetComputer = mDomain;
			}

			List<DirectoryEntryInfo> entries = new List<DirectoryEntryInfo>();

			bool ok = false;
			try
			{
				// The dialog failure is logged and then rethrown to the caller.
				ok = (picker.ShowDialog(owner) == DialogResult.OK);
			}
			catch (Exception ex)
			{
				LogManager.Log(Level.Information, ex);
				throw;
			}

			if (ok)
			{
				foreach (DirectoryObject entry in picker.SelectedObjects)
				{
					if (string.IsNullOrEmpty(entry.Path))
					{
						throw new ApplicationException(string.Format(CoreContent.ActiveDirectoryInvalidSelection, entry.Name));
					}

					DirectoryEntryInfo info = CreateDirectoryEntryInfo(entry);

					// An object that binds but has no name is treated as an invalid selection, the
					// same as an empty path.
					if (string.IsNullOrEmpty(info.Name))
					{
						throw new ApplicationException(string.Format(CoreContent.ActiveDirectoryInvalidSelection, entry.Name));
					}

					entries.Add(info);
				}
			}

			// Both a cancelled dialog and an empty selection return null, not an empty array.
			if (entries.Count == 0)
			{
				return null;
			}
			else
			{
				return entries.ToArray();
			}
		}

		/// <summary>
		/// Get SID of directory entry passed in as a string.
		/// </summary>
		/// <param name="entry"></param>
		/// <returns></returns>
		internal static string GetSid(DirectoryEntry entry)
		{
			return GetSid(entry.InvokeGet("objectSid") as byte[]);
		}

		/// <summary>
		/// Get sid string based on binary sid passed in.
		/// </summary>
		/// <param name="sidBytes"></param>
		/// <returns></returns>
		private static string GetSid(byte[] sidBytes)
		{
			SecurityIdentifier sid = new SecurityIdentifier(sidBytes, 0);
			return sid.ToString();
		}

		/// <summary>
		/// Returns true if the current Windows user is a user on the local machine.
		/// </summary>
		/// <returns></returns>
		internal static bool IsWindowsUserLocalAccount()
		{
			// A local account reports the machine name as its domain. The comparison ignores case.
			return string.Compare(Environment.MachineName, Environment.UserDomainName, true) == 0;
		}

		/// <summary>
		/// Check if the computer is a member of a domain or Workgroup.
		/// </summary>
		/// <returns></returns>
		public static bool IsJoinedToDomain()
		{
			bool isDomainJoined = false;

			IntPtr domainNamePtr = IntPtr.Zero;
			NetJoinStatus status = NetJoinStatus.NetSetupUnknownStatus;

			try
			{
				// A return of 0 means success. Any other code is treated as not joined.
				if (NetGetJoinInformation(null, out domainNamePtr, out status) == 0)
				{
					isDomainJoined = (status == NetJoinStatus.NetSetupDomainName);
				}
			}
			finally
			{
				// The buffer is freed whenever a pointer came back, even if the status was not a
				// domain join.
				if (domainNamePtr != IntPtr.Zero)
				{
					NetApiBufferFree(domainNamePtr);
				}
			}

			return isDomainJoined;
		}

		/// <summary>
		/// Return the name of the joined domain.
		/// </summary>
		/// <returns></returns>
		public static string GetJoinedDomain()
		{
			string joinedDomain = null;
			IntPtr domainNamePtr = IntPtr.Zero;
			NetJoinStatus status = NetJoinStatus.NetSetupUnknownStatus;

			try
			{
				if (NetGetJoinInformation(null, out domainNamePtr, out status) == 0 && status == NetJoinStatus.NetSetupDomainName)
				{
					// The import is declared Unicode, and on Windows PtrToStringAuto reads the
					// pointer as Unicode.
					joinedDomain = Marshal.PtrToStringAuto(domainNamePtr);
				}
			}
			finally
			{
				if (domainNamePtr != IntPtr.Zero)
				{
					NetApiBufferFree(domainNamePtr);
				}
			}

			return joinedDomain;
		}

		#endregion
		
		#region Internal Methods

		/// <summary>
		/// Get the full name of a user, computer or group in the form [name]@[domain].
		/// </summary>
		/// <param name="entry"></param>
		/// <param name="sid"></param>
		/// <param name="domain"></param>
		/// <returns></returns>
		internal static string GetFullName(DirectoryEntry entry, string sid, out string domain)
		{
			string fullName = null;
			domain = null;

			try
			{
				fullName = entry.InvokeGet("userPrincipalName") as string;

				if (!string.IsNullOrEmpty(fullName))
				{
					int index = fullName.IndexOf("@");
					if (index > -1)
					{
						domain = fullName.Substring(index + 1);
					}
				}

				//If we still don't have the domain, try parsing based on the account and domain
				if (string.IsNullOrEmpty(domain))
				{
					string accountName = entry.InvokeGet("sAMAccountName") as string;

					string path = entry.Path;
					// The DC= parts of the entry path are tried first. A WinNT path has none, so
					// the distinguishedName is tried next.
					domain = GetDomainFromPath(path);

					//If the path-based domain is invalid, try getting the domain from the distinguished name
					if (string.IsNullOrEmpty(domain))
					{
						fullName = accountName;
						path = entry.InvokeGet("distinguishedName") as string;
						domain = GetDomainFromPath(path);
					}

					//If we have the domain, create a full name based on the username and domain.
					if (!string.IsNullOrEmpty(domain))
					{
						fullName = string.Format("{0}@{1}", accountName, domain);
					}
				}
			}
			catch
			{
				fullName = CoreContent.ActiveDirectoryObjectNameError;

				try
				{
					//Try to make a representation from the identity name
					try
					{
						// If the directory read fails, the SID is translated to DOMAIN\name and
						// reformatted, for example "CORP\jdoe" becomes "jdoe@CORP".
						fullName = FormatIdentityName(new SecurityIdentifier(sid).Translate(typeof(NTAccount)).Value);
					}
					catch
					{
						// As a last fallback, an object whose parent is a Computer is named
						// name@computer. If even that fails, the error text stays as the name.
						using (DirectoryEntry parentEntry = entry.Parent)
						{
							if (string.Compare("Computer", parentEntry.SchemaClassName, true) == 0)
							{
								string parentName = parentEntry.Name;
								string name = entry.Name;

								fullName = string.Format("{0}@{1}", name, parentName);
							}
						}
					}
				}
				catch
				{
				}
			}

			return fullName;
		}

		/// <summary>
		/// Gets the domain in the form [dc].[dc].[dc], where each dc is a sequential part of a domain name.
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		private static string GetDomainFromPath(string path)
		{
			string domain = null;
			if (!string.IsNullOrEmpty(path))
			{
				int index = -1;

				index = path.IndexOf("dc=", index + 1, StringComparison.CurrentCultureIgnoreCase);

				while (index > -1)
				{
					//Get the "dc=xxx" token
					string basePiece = null;

					int commaIndex = path.IndexOf(",", index);
					if (commaIndex < 0)
					{
						basePiece = path.Substring(index + 3);
					}
					else
					{
						basePiece = path.Substring(index + 3, commaIndex - index - 3);
					}

					if (domain != null)
					{
						domain += ".";
					}

					domain += basePiece;

					//get the next appearance of this sub-domain
					index = path.IndexOf("dc=", index + 1, StringComparison.CurrentCultureIgnoreCase);
				}
			}

			return domain;
		}

		/// <summary>
		/// Convert from an identity name, in the form [domain]\[user or group name] to an identity name in the form
		/// [user or group name]@[domain]
		/// </summary>
		/// <param name="identityName"></param>
		/// <returns></returns>
		internal static string FormatIdentityName(string identityName)
		{
			string entryIdentityName = null;

			if (!string.IsNullOrEmpty(identityName))
			{
				// Only the first backslash splits the name. A name without one is returned
				// unchanged.
				int slashIndex = identityName.IndexOf("\\");
				if (slashIndex < 0)
				{
					entryIdentityName = identityName;
				}
				else
				{
					string domain = identityName.Substring(0, slashIndex);
					identityName = identityName.Substring(slashIndex + 1);

					entryIdentityName = string.Format("{0}@{1}", identityName, domain);
				}
			}

			return entryIdentityName;
		}

		/// <summary>
		/// Get groups of a user.
		/// </summary>
		/// <param name="entryInfo"></param>
		/// <returns></returns>
		internal static DirectoryEntryInfo[] GetGroups(DirectoryEntryInfo entryInfo)
		{
			List<DirectoryEntryInfo> groupsList = new List<DirectoryEntryInfo>();

			//Handle AD Users
			if (!entryInfo.IsLocalAccount)
			{
				using (DirectoryEntry entry = new DirectoryEntry(entryInfo.Path, mUserName, mPassword))
				{
					PopulateGroups(entry, groupsList);
				}
			}
			//Special handling for local users
			//Can't seem to be able to get the tokenGroups property for local users, 
			//so use a windows identity
			else
			{
				// The groups come from the current process token, so this branch reflects the
				// running user, not entryInfo.
				IdentityReferenceCollection irc = WindowsIdentity.GetCurrent().Groups;
				foreach (SecurityIdentifier sid in irc)
				{
					NTAccount account = (NTAccount)sid.Translate(typeof(NTAccount));

					//Currently the code below is not caching any additional info on a given user
					//and no object GUID is being used
					DirectoryEntryInfo group = new DirectoryEntryInfo(1L, account.Value, null, null, null, "Group", Guid.Empty, sid.Value);

					// The same sorted insert as in PopulateGroups. ComparerSID orders and
					// deduplicates by SID, so a SID that appears twice in the token is added only
					// once.
					int foundIndex = groupsList.BinarySearch(group, DirectoryEntryInfo.ComparerSID.Instance);

					if (foundIndex < 0)
					{
						groupsList.Insert(~foundIndex, group);
					}
				}
			}

			return groupsList.ToArray();
		}

		/// <summary>
		/// Populates a list of groups based on the active directory entry passed in.
		/// </summary>
		/// <param name="entry"></param>
		/// <param name="groupsList"></param>
		private static void PopulateGroups(DirectoryEntry entry, List<DirectoryEntryInfo> groupsList)
		{
			try
			{
				// tokenGroups is a constructed attribute. It is only filled when requested
				// explicitly through RefreshCache.
				entry.RefreshCache(new string[] { "tokenGroups" });
				StringBuilder groupsFilter = new StringBuilder();
				groupsFilter.Append("(|");

				// tokenGroups holds each SID as raw bytes. Every byte is written as a backslash
				// plus two hex digits, the escaped form an LDAP filter accepts for binary values.
				// A SID starting 01 05 becomes (objectSid=\01\05...), and all SIDs are ORed inside
				// one (| ...) clause so a single search returns every group.
				foreach (byte[] sidBytes in entry.Properties["tokenGroups"])
				{
					groupsFilter.Append("(objectSid=");

					foreach (byte b in sidBytes)
					{
						groupsFilter.AppendFormat(@"\{0}", b.ToString("X2"));
					}

					groupsFilter.Append(")");
				}

				groupsFilter.Append(")");

				// Without cached credentials, the search runs against the current user's domain.
				string domain = (mDomain != null) ? mDomain : Environment.UserDomainName;
				string domainPath = string.Format("LDAP://{0}", domain);

				using (DirectoryEntry domainEntry = new DirectoryEntry(domainPath, mUserName, mPassword))
				{
					using (DirectorySearcher searcher = new DirectorySearcher(domainEntry))
					{
						searcher.Filter = groupsFilter.ToString();

						using (SearchResultCollection results = searcher.FindAll())
						{
							foreach (SearchResult result in results)
							{
								using (DirectoryEntry group = new DirectoryEntry(result.Path, mUserName, mPassword))
								{
									DirectoryEntryInfo groupInfo = CreateDirectoryEntryInfo(group);

									// groupsList is kept sorted by ComparerSID so BinarySearch
									// stays valid. A negative result is the bitwise complement of
									// the insertion point, so ~foundIndex inserts in order. A SID
									// already present is skipped, so each group appears once.
									int foundIndex = groupsList.BinarySearch(groupInfo, DirectoryEntryInfo.ComparerSID.Instance);

									if (foundIndex < 0)
									{
										groupsList.Insert(~foundIndex, groupInfo);
									}
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				LogManager.Log(Level.Information, ex);
			}
		}

		/// <summary>
		/// Get group sids for the user
		/// </summary>
		/// <param name="entryInfo"></param>
		/// <returns></returns>
		internal static string[] GetGroupSIDs(DirectoryEntryInfo entryInfo)
		{
			List<string> groupSidList = new List<string>();

			//Handle AD Users
			if (!entryInfo.IsLocalAccount)
			{
				using (DirectoryEntry entry = new DirectoryEntry(entryInfo.Path, mUserName, mPassword))
				{
					PopulateGroupSIDs(entry, groupSidList);
				}
			}
			//Special handling for local users
			//Can't seem to be able to get the tokenGroups property for local users, 
			//so use a windows identity
			else
			{
				IdentityReferenceCollection irc = WindowsIdentity.GetCurrent().Groups;
				foreach (SecurityIdentifier sid in irc)
				{
					// This uses the default string ordering, which keeps the list sorted and
					// duplicate-free. The later BinarySearch calls on this list depend on that
					// ordering.
					int foundIndex = groupSidList.BinarySearch(sid.Value);

					if (foundIndex < 0)
					{
						groupSidList.Insert(~foundIndex, sid.Value);
					}
				}
			}

			return groupSidList.ToArray();
		}

		/// <summary>
		/// Populates a list of group sid's based on the current active directory entry passed in.
		/// </summary>
		/// <param name="entry"></param>
		/// <param name="groupSidList"></param>
		private static void PopulateGroupSIDs(DirectoryEntry entry, List<string> groupSidList)
		{
			try
			{
				entry.RefreshCache(new string[] { "tokenGroups" });

				foreach (byte[] sidBytes in entry.Properties["tokenGroups"])
				{
					try
					{
						string groupSid = GetSid(sidBytes);

						// This shares the sorted-list rule with the local branch in GetGroupSIDs.
						// An entry whose bytes fail to convert is logged and skipped, and the loop
						// goes on.
						int foundIndex = groupSidList.BinarySearch(groupSid);

						if (foundIndex < 0)
						{
							groupSidList.Insert(~foundIndex, groupSid);
						}
					}
					catch (Exception ex)
					{
						LogManager.Log(Level.Information, ex);
					}
				}
			}
			catch (Exception ex)
			{
				LogManager.Log(Level.Information, ex);
			}
		}

		#endregion
	}
}
