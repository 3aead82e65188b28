using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Security.Principal;

namespace TalvoNix.ActiveDirectoryServices
{
    /// <summary>
    /// A cached description of a directory user or group (local or Active Directory): its name in
    /// the form name@domain, path, type, GUID and SID, with the group SIDs it belongs to.
    /// </summary>
    public class DirectoryEntryInfo
    {
        private static DirectoryEntryInfo mCurrentUser;

        private readonly long mVersion;
        private readonly string mName;
        private readonly string mPath;
        private readonly string mFullName;
        private readonly string mDomain;
        private readonly string mObjectType;
        private readonly Guid mObjectGuid;
        private readonly string mObjectSID;
        private readonly bool mIsLocalAccount;
        private string[] mGroupSIDs;

        /// <summary>Reads the entry's SID, name, type and GUID from the directory.</summary>
        public DirectoryEntryInfo(DirectoryEntry entry)
        {
            mVersion = 1L;
            mPath = entry.Path;
            mObjectSID = ActiveDirectoryUtility.GetSid(entry);
            mFullName = ActiveDirectoryUtility.GetFullName(entry, mObjectSID, out mDomain);
            mName = mFullName;
            mObjectType = string.Compare(entry.SchemaClassName, "group", true) == 0 ? "Group" : "User";
            mObjectGuid = entry.Guid;
            mIsLocalAccount = mPath != null && mPath.StartsWith("WinNT:", StringComparison.OrdinalIgnoreCase);
        }

        public DirectoryEntryInfo(long version, string name, string path, string fullName, string domain, string objectType, Guid objectGuid, string objectSID)
        {
            mVersion = version;
            mName = name;
            mPath = path;
            mFullName = fullName ?? name;
            mDomain = domain;
            mObjectType = objectType;
            mObjectGuid = objectGuid;
            mObjectSID = objectSID;
            mIsLocalAccount = path == null || path.StartsWith("WinNT:", StringComparison.OrdinalIgnoreCase);
        }

        public long Version { get { return mVersion; } }

        /// <summary>The name in the form name@domain.</summary>
        public string Name { get { return mName; } }

        public string Path { get { return mPath; } }

        public string FullName { get { return mFullName; } }

        public string Domain { get { return mDomain; } }

        /// <summary>"User" or "Group".</summary>
        public string ObjectType { get { return mObjectType; } }

        public Guid ObjectGuid { get { return mObjectGuid; } }

        public string ObjectSID { get { return mObjectSID; } }

        /// <summary>True for an account of the local machine rather than of a directory.</summary>
        public bool IsLocalAccount { get { return mIsLocalAccount; } }

        public override string ToString()
        {
            return mName;
        }

        /// <summary>True when the current Windows user is an account of this machine.</summary>
        public static bool IsCurrentUserLocal
        {
            get { return ActiveDirectoryUtility.IsWindowsUserLocalAccount(); }
        }

        /// <summary>The current Windows user, in the form name@domain.</summary>
        public static string CurrentUserNameForDisplay
        {
            get { return GetCurrentUser().Name; }
        }

        /// <summary>The key under which the current user's preferences are stored (DOMAIN\name).</summary>
        public static string CurrentUserNameForPreferences
        {
            get { return Environment.UserDomainName + "\\" + Environment.UserName; }
        }

        /// <summary>The current Windows user, read once from the process identity.</summary>
        public static DirectoryEntryInfo GetCurrentUser()
        {
            if (mCurrentUser == null)
            {
                using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                {
                    string name = ActiveDirectoryUtility.FormatIdentityName(identity.Name);
                    int at = name.IndexOf('@');
                    string sid = null;
                    try
                    {
                        sid = identity.User?.Value;
                    }
                    catch (NotImplementedException)
                    {
                        // Mono has no Windows security identifiers; the user then has no SID.
                    }

                    mCurrentUser = new DirectoryEntryInfo(1L, name, null, name, at < 0 ? null : name.Substring(at + 1), "User", Guid.Empty, sid);
                }
            }

            return mCurrentUser;
        }

        /// <summary>The SIDs that identify the current user: its own and those of its groups.</summary>
        public static string[] GetCurrentUserSidsOrRoleIds()
        {
            DirectoryEntryInfo user = GetCurrentUser();
            List<string> sids = new List<string>(user.GetGroupSIDs());
            sids.Add(user.ObjectSID);
            return sids.ToArray();
        }

        public static bool IsCurrentUserMemberOf(string sid)
        {
            return IsUserMemberOf(GetCurrentUser(), sid);
        }

        /// <summary>True when the SID is the user's own or that of a group the user belongs to.</summary>
        public static bool IsUserMemberOf(DirectoryEntryInfo user, string sid)
        {
            if (user == null || string.IsNullOrEmpty(sid))
            {
                return false;
            }

            return string.Equals(user.ObjectSID, sid, StringComparison.OrdinalIgnoreCase)
                || Array.BinarySearch(user.GetGroupSIDs(), sid) > -1;
        }

        // Group SIDs come back sorted from ActiveDirectoryUtility and are kept for this entry.
        private string[] GetGroupSIDs()
        {
            if (mGroupSIDs == null)
            {
                mGroupSIDs = ActiveDirectoryUtility.GetGroupSIDs(this);
            }

            return mGroupSIDs;
        }

        /// <summary>Orders entries by SID.</summary>
        public class ComparerSID : IComparer<DirectoryEntryInfo>
        {
            public static readonly ComparerSID Instance = new ComparerSID();

            public int Compare(DirectoryEntryInfo x, DirectoryEntryInfo y)
            {
                return string.CompareOrdinal(x?.ObjectSID, y?.ObjectSID);
            }
        }

        /// <summary>Orders entries by their displayed name.</summary>
        public class ComparerToString : IComparer<DirectoryEntryInfo>
        {
            public static readonly ComparerToString Instance = new ComparerToString();

            public int Compare(DirectoryEntryInfo x, DirectoryEntryInfo y)
            {
                return string.Compare(x?.ToString(), y?.ToString(), StringComparison.CurrentCultureIgnoreCase);
            }
        }
    }
}
