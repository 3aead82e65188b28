/*
 * Decides whether the current user can fully use a folder, optionally down a given number of
 * subfolder levels, and can turn a failed check into an ApplicationException built from a shared
 * message format. On Unix the check asks libc's access() for read, write and search rights.
 * Elsewhere it gathers the Windows user SID and group SIDs once and matches them against each
 * folder's access rules. Both paths walk subfolders depth-first and stop at the first folder that
 * fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using TalvoNix.CommonStrings;
using System.Security.AccessControl;

namespace TalvoNix.UtilityServices.Configuration
{
    /// <summary>
    /// Checks whether the current user and its groups have FullControl
    /// on a folder, based on the folder's access rules.
    /// </summary>
    [ComVisible(true)]
    public class FolderPermissionValidator
    {
        /// <summary> constant for the FullControl </summary>
        private const string FullControlText = "Full Control";

        /// <summary>
        /// This function checks a given file/path for FullControl access
        /// with the currently signed-in user.
        /// </summary>
        /// 
        /// <param name="path">path</param>
        /// <returns>true or false</returns>
        public static bool CheckFolderFullControl(string path, bool throwException)
        {
            // Zero levels means only the folder itself is checked, not its subfolders.
            return CheckFolderFullControl(path, throwException, 0);
        }

        public static bool CheckFolderFullControl(string path, bool throwException, int levelsToRecurse)
        {
            // Mono on Unix has neither Windows identities nor ACLs: there the user must be able to
            // read, write and enter the folder (and its subfolders to the same depth).
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                bool hasUnixAccess = CheckFolderFullControlUnix(path, levelsToRecurse);
                if (!hasUnixAccess && throwException)
                    throw new ApplicationException(String.Format(CoreContent.FolderPermissionsInstructions, Environment.UserName,
                        FullControlText, path));
                return hasUnixAccess;
            }

            // The user's own SID and every group SID form the list matched against rules, so a
            // rule granted to any group the user belongs to counts.
            WindowsIdentity identity = WindowsIdentity.GetCurrent();

            List<IdentityReference> identities = new List<IdentityReference>();
            identities.Add(identity.User);

            foreach (IdentityReference group in identity.Groups)
            {
                identities.Add(group);
            }

            bool hasAccess = CheckFolderFullControlInternal(identities, path, levelsToRecurse);

            if (!hasAccess & throwException)
                throw new ApplicationException(String.Format(CoreContent.FolderPermissionsInstructions, Environment.UserName,
                    FullControlText, path));

            return hasAccess;
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int access(string path, int mode);

        private static bool CheckFolderFullControlUnix(string path, int levelsToRecurse)
        {
            // Mode 7 combines the POSIX read (4), write (2) and execute/search (1) bits; access()
            // returns 0 only when all three are granted.
            const int ReadWriteExecute = 4 | 2 | 1;
            // Windows-style separators are turned into slashes so that paths like "data\logs"
            // resolve on Unix.
            path = path.Replace('\\', '/');
            if (!Directory.Exists(path) || access(path, ReadWriteExecute) != 0)
                return false;
            if (levelsToRecurse > 0)
            {
                // Example: with levelsToRecurse 1, the folder is checked, then each direct
                // subfolder is checked with 0, and the walk stops there.
                foreach (string dir in Directory.GetDirectories(path))
                {
                    if (!CheckFolderFullControlUnix(dir, levelsToRecurse - 1))
                        return false;
                }
            }
            return true;
        }

        private static bool CheckFolderFullControlInternal(List<IdentityReference> identities, string path, int levelsToRecurse)
        {
            bool hasAccess = false;
            bool hasDenyAccess = false;

            if (Directory.Exists(path))
            {
                DirectoryInfo info = new DirectoryInfo(path);

                // Explicit and inherited rules are both returned, with identities given as SIDs so
                // they compare by value with the user and group SIDs.
                foreach (FileSystemAccessRule rule in info.GetAccessControl().GetAccessRules(true, true, typeof(SecurityIdentifier)))
                {
                    if (identities.Contains(rule.IdentityReference))
                    {
                        // Any deny rule for a matching identity, whatever rights it names, fails
                        // the folder and ends the scan.
                        if (rule.AccessControlType == AccessControlType.Deny)
                        {
                            hasDenyAccess = true;
                            break;
                        }

                        // An allow rule counts only when it holds every FullControl bit; a rule
                        // with only read and write leaves hasAccess false.
                        if ((rule.FileSystemRights & FileSystemRights.FullControl) == FileSystemRights.FullControl)
                        {
                            switch (rule.AccessControlType)
                            {
                                case AccessControlType.Allow:
                                    hasAccess = true;
                                    break;
                                case AccessControlType.Deny:
                                    hasDenyAccess = true;
                                    break;
                            }
                        }
                    }
                }
            }

            // A missing folder leaves both flags false, so it fails and its subfolders are never
            // visited.
            bool result = hasAccess && !hasDenyAccess;

            // Subfolders are checked only after this folder passes, each with one level fewer.
            if (result && levelsToRecurse > 0)
            {
                levelsToRecurse -= 1;

                foreach (string dir in Directory.GetDirectories(path))
                {
                    if (! CheckFolderFullControlInternal(identities, dir, levelsToRecurse))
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
