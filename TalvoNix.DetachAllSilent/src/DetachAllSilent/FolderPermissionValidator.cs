/*
 * Checks whether the current Windows user, directly or through any of its groups, holds an allowed
 * Full Control rule on a directory and has no matching deny rule, and can repeat the check a set
 * number of subdirectory levels down. The public overloads collect the user's security identifiers
 * once and pass them to a recursive helper. The three-argument overload can turn a failed check
 * into an ApplicationException that names the user and the path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using TalvoNix.CommonStrings;

namespace DetachAllSilent
{
	public class FolderPermissionValidator
	{
		/// <summary>
		/// Used only in the exception message text.
		/// </summary>
		private const string FullControlText = "Full Control";

		public static bool CheckFolderFullControl(string path, bool throwException)
		{
			return CheckFolderFullControl(path, throwException, 0);
		}

		/// <summary>
		/// levelsToRecurse counts levels below path: 0 checks path alone, 1 also checks each
		/// immediate subdirectory, and so on.
		/// </summary>
		public static bool CheckFolderFullControl(string path, bool throwException, int levelsToRecurse)
		{
			WindowsIdentity current = WindowsIdentity.GetCurrent();
			// The user's SID and every group SID from the token; an access rule counts only if its
			// identity is in this list.
			var identities = new List<IdentityReference> { current.User };
			identities.AddRange(current.Groups);

			bool result = CheckFolderFullControlInternal(identities, path, levelsToRecurse);

			if (!result && throwException)
			{
				throw new ApplicationException(
					string.Format(
						"The current user does not have the permissions required to run this application.  " +
						"Contact your network administrator to ensure that user '{0}' has '{1}' for the directory '{2}' as well as all subdirectories and files.",
						Environment.UserName, FullControlText, path));
			}

			return result;
		}

		private static bool CheckFolderFullControlInternal(List<IdentityReference> identities, string path,
			int levelsToRecurse)
		{
			bool hasFullControl = false;
			bool isDenied = false;

			if (Directory.Exists(path))
			{
				var directoryInfo = new DirectoryInfo(path);

				// Both explicit and inherited rules are read, and each is returned as a
				// SecurityIdentifier so it can match the SIDs taken from the token.
				foreach (FileSystemAccessRule accessRule in
					directoryInfo.GetAccessControl().GetAccessRules(true, true, typeof(SecurityIdentifier)))
				{
					if (identities.Contains(accessRule.IdentityReference))
					{
						// Any matching deny rule, whatever rights it names, ends the scan and
						// makes the folder fail.
						if (accessRule.AccessControlType == AccessControlType.Deny)
						{
							isDenied = true;
							break;
						}

						if ((accessRule.FileSystemRights & FileSystemRights.FullControl) ==
							FileSystemRights.FullControl)
						{
							switch (accessRule.AccessControlType)
							{
								case AccessControlType.Allow:
									hasFullControl = true;
									break;
								case AccessControlType.Deny:
									isDenied = true;
									break;
							}
						}
					}
				}
			}

			// A missing directory never sets hasFullControl, so it yields false.
			bool result = hasFullControl && !isDenied;

			// Add subdirectories to the levels to recurse check if full control was confirmed
			if (result && levelsToRecurse > 0)
			{
				// Example: when called with 2, the children of path are checked with 1 and the
				// grandchildren with 0, and the recursion stops there.
				levelsToRecurse--;

				foreach (string subDirectory in Directory.GetDirectories(path))
				{
					// Stops at the first subdirectory that fails.
					if (!CheckFolderFullControlInternal(identities, subDirectory, levelsToRecurse))
					{
						result = false;
						break;
					}
				}
			}

			return result;
		}
	}
}
