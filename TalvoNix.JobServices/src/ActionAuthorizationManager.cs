/*
 * Works out, for the current user, which action and destination identifiers are restricted and
 * which are granted, then answers those checks by binary search over two sorted lists. Initialize
 * builds the single instance, and its constructor calls UpdateAccess. UpdateAccess sends the
 * user's SIDs or role IDs to GetIdentifiersWork, which reads a shared cached DataSet of role,
 * assignment, object and account tables and returns one flat array: a count header, then the
 * restricted identifiers, then the granted ones. GetUniqueIdentifier builds and memoizes the
 * lookup strings for each Action or ActionDestination. Saving a library job drops the cached
 * DataSet so the next build reloads it, and on Azure hosts an extension adds feature-flag checks
 * and a further access update.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using TalvoNix.ActiveDirectoryServices;
using TalvoNix.DataAccess;
using TalvoNix.Hosting;
using TalvoNix.SecurityServices;
using TalvoNix.UtilityServices.Configuration;
using Action = TalvoNix.SecurityServices.Action;
using AppConfiguration = TalvoNix.UtilityServices.Configuration.AppConfiguration;

namespace TalvoNix.JobServices
{
    /// <summary>
    /// Implements an IActionAuthorizationManager for use within the JobServices DLL.
    /// </summary>
    public class ActionAuthorizationManager : IActionAuthorizationManager
    {
        /// <summary>
        /// Hook for host-specific behaviour: IsFeatureAvailable backs the public feature-flag
        /// check, and UpdateAccess runs at the end of the instance's own UpdateAccess.
        /// </summary>
        public abstract class ActionAuthorizationManagerExtensionsBase
        {
            public abstract bool IsFeatureAvailable(string featureFlagName);
            public abstract void UpdateAccess();
        }
        /// <summary>
        /// Stays null unless the host is Azure; while null, every feature flag reports available
        /// and no extra access update runs.
        /// </summary>
        private static ActionAuthorizationManagerExtensionsBase mExtensions = null;

        private static ActionAuthorizationManager mInstance;
        /// <summary>
        /// Shared static cache filled lazily by CacheAuthorizationDataSet; null means not loaded
        /// yet or discarded, and a DataSet with no tables means there were no role-object
        /// assignments.
        /// </summary>
        private static DataSet mCachedAuthorizationDataSet;

        /// <summary>
        /// Sorted under the ArrayList default comparer by the ordered inserts in
        /// GetIdentifiersWork, so the BinarySearch lookups below depend on that order; null when
        /// there were no entries.
        /// </summary>
        private ArrayList mRestrictedIdentifiers;
        private ArrayList mGrantedIdentifiers;

        /// <summary>
        /// Memo of generated identifier strings keyed by the Action or ActionDestination object
        /// itself, used for actions without a prefix and for all destinations.
        /// </summary>
        private static readonly Hashtable mIdentifiers = new Hashtable();
        /// <summary>
        /// One memo table per identifier prefix, because the same Action produces a different
        /// string under each prefix.
        /// </summary>
        private static readonly Hashtable mIdentifiersByPrefix = new Hashtable();

        /// <summary>
        /// This static constructor performs tasks associated to initializing Job-related authorization objects.
        /// </summary>
        static ActionAuthorizationManager()
        {
            // The extension type is loaded by assembly and type name only on Azure hosts; if the
            // loaded type does not derive from ActionAuthorizationManagerExtensionsBase, the cast
            // throws inside the static constructor.
            if (HostingUtils.IsAzureHost)
            {
                mExtensions = (ActionAuthorizationManagerExtensionsBase)Activator.CreateInstance(AssemblyHelper.LoadTypeFromAssembly("JobServices.AzureExtensions", "TalvoNix.JobServices.ActionAuthorizationManagerExtensionsAzure"));
            }

            // The static constructor runs once per AppDomain, so the handler that drops the cached
            // DataSet is attached a single time before the class is first used.
            JobFactory.GetFactory().JobSaved += new JobEventHandler(HandleJobSaved);
        }

        private ActionAuthorizationManager()
        {
            // UpdateAccess runs before registration so the lists are filled when Action and
            // ActionDestination start querying; an exception is only logged, leaving an instance
            // whose null lists make every IsRestricted and IsGranted call return false.
            try
            {
                UpdateAccess();

                Action.SetActionAuthorizationManager(this);
                ActionDestination.SetActionAuthorizationManager(this);
            }
            catch (Exception ex)
            {
                LogManager.Log(ex);
            }
        }

        /// <summary>
        /// This method performs a static initialization on the single instance of the object allowed by the design.
        /// </summary>
        public static void Initialize()
        {
            // Each call replaces the instance and recomputes the lists; Instance returns null
            // until the first call.
            mInstance = new ActionAuthorizationManager();
        }

        /// <summary>
        /// Gets the static instance of this object.
        /// </summary>
        public static ActionAuthorizationManager Instance
        {
            get { return mInstance; }
        }

        /// <summary>
        /// Returns "ConsumerTypeName|FullIdentifier", prefixed as "Prefix|..." when a prefix is
        /// given, and memoizes it per object. For example, a consumer type named OrderConsumer, a
        /// FullIdentifier of Save and the prefix Grid give "Grid|OrderConsumer|Save".
        /// </summary>
        internal static string GetUniqueIdentifier(Action action, string identifierPrefix)
        {
            Hashtable htIdentifiers = mIdentifiers;

            if (identifierPrefix != null)
            {
                // A new table is created the first time a prefix is seen; a null prefix falls back
                // to the shared mIdentifiers table.
                htIdentifiers = (Hashtable)mIdentifiersByPrefix[identifierPrefix];

                if (htIdentifiers == null)
                {
                    htIdentifiers = new Hashtable();
                    mIdentifiersByPrefix.Add(identifierPrefix, htIdentifiers);
                }
            }

            string identifier = (string)htIdentifiers[action];

            if (identifier == null)
            {
                identifier = action.TypeOfConsumer.Name + '|' + action.FullIdentifier;

                if (identifierPrefix != null)
                {
                    identifier = identifierPrefix + '|' + identifier;
                }

                htIdentifiers[action] = identifier;
            }

            return identifier;
        }

        /// <summary>
        /// A child destination yields "ParentTypeName|ChildName" and any other destination yields
        /// just its type name; it shares the mIdentifiers table with un-prefixed actions, which is
        /// safe because keys are objects, not strings.
        /// </summary>
        internal static string GetUniqueIdentifier(ActionDestination destination)
        {
            string identifier = (string)mIdentifiers[destination];

            if (identifier == null)
            {
                if (destination is ChildActionDestination cad)
                {
                    identifier = cad.Parent.DestinationType.Name + '|' + cad.ChildName;
                }
                else  // TopActionDestination
                {
                    identifier = destination.DestinationType.Name;
                }

                mIdentifiers[destination] = identifier;
            }

            return identifier;
        }

        private static string[] GetIdentifiersWork(string[] currentUserSidsOrRoleIds)
        {
            // When not on a business-object thread, the same method is requested by name through
            // RequestLocalWork and its result is returned unchanged. The SID or role ID array must
            // already be sorted case-insensitively under the invariant culture, since matches
            // below use Array.BinarySearch with that comparer.
            if (BusinessObjectFactory.IsBusinessObjectThread == false)
            {
                return (string[])BusinessObjectRequestManager.RequestLocalWork(null, typeof(ActionAuthorizationManager), false, "GetIdentifiersWork", null, new object[] { currentUserSidsOrRoleIds });
            }

            string[] result = null;

            // A null result, meaning no lists at all, comes back when the cache cannot be loaded.
            if (CacheAuthorizationDataSet())
            {
                try
                {
                    DataTable raoaTable = mCachedAuthorizationDataSet.Tables[RoleAccessibleObjectAssignmentFactory.GetFactory().TableName];
                    DataTable roleTable = mCachedAuthorizationDataSet.Tables[RoleFactory.GetFactory().TableName];

                    // The assignment table is absent when the cached DataSet is empty, and the
                    // result then stays null.
                    if (raoaTable != null)
                    {
                        ArrayList restrictedIdentifiers = null;
                        ArrayList grantedIdentifiers = null;

                        DataTable aoTable = mCachedAuthorizationDataSet.Tables[AccessibleObjectFactory.GetFactory().TableName];
                        DataTable uraTable = mCachedAuthorizationDataSet.Tables[UserAccountRoleAssignmentFactory.GetFactory().TableName];
                        DataTable uaTable = mCachedAuthorizationDataSet.Tables[UserAccountFactory.GetFactory().TableName];

                        foreach (DataRow raoaRow in raoaTable.Rows)
                        {
                            // Rows.Find uses the table's primary key; an assignment whose
                            // accessible object is not found is skipped.
                            DataRow aoRow = aoTable.Rows.Find(raoaRow["AccessibleObjectUID"]);

                            if (aoRow != null)
                            {
                                string identifier = (string)aoRow["ActionIdentifier"];

                                // For "Register Command" objects whose second pipe segment does
                                // not end with "Consumer", the first segment is dropped, so
                                // "A|B|Save" becomes "B|Save". An identifier with no '|' makes
                                // Split(...)[1] throw, and the catch below turns the whole result
                                // into null.
                                if (string.Compare("Register Command", aoRow["AccessibleType"] as string, StringComparison.OrdinalIgnoreCase) == 0
                                    && !identifier.Split('|')[1].EndsWith("Consumer", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    identifier = identifier.Substring(identifier.IndexOf("|", StringComparison.Ordinal) + 1);
                                }

                                // Once an identifier is granted, later assignments for it are
                                // skipped, so any one applying role wins over any number that do
                                // not apply.
                                bool previouslyAddedToGranted = (grantedIdentifiers != null && grantedIdentifiers.BinarySearch(identifier) > -1);

                                if (!previouslyAddedToGranted)
                                {
                                    bool applies = false;

                                    // In cloud deployments a role applies when its SourceId is
                                    // among the caller's role IDs; otherwise it applies when any
                                    // account assigned to the role has a SID in the caller's list.
                                    if (AppConfiguration.Instance.IsCloudDeployment)
                                    {
                                        var roleId = (string)roleTable.Rows.Find(raoaRow["RoleUID"])["SourceId"];

                                        if (Array.BinarySearch(currentUserSidsOrRoleIds, roleId, StringComparer.InvariantCultureIgnoreCase) > -1)
                                        {
                                            applies = true;
                                        }
                                    }
                                    else
                                    {
                                        // The filter text comes out as RoleUID='<value>',
                                        // selecting every user-role assignment for this role.
                                        foreach (DataRow uraRow in uraTable.Select(string.Format("{0}='{1}'", "RoleUID", raoaRow["RoleUID"])))
                                        {
                                            DataRow uaRow = uaTable.Rows.Find(uraRow["UserAccountUID"]);

                                            if (uaRow != null)
                                            {
                                                string sid = DataAccessManager.GetSafeDbString(uaRow["ObjectSID"]);

                                                if (sid != null && Array.BinarySearch(currentUserSidsOrRoleIds, sid, StringComparer.InvariantCultureIgnoreCase) > -1)
                                                {
                                                    applies = true;
                                                    break;
                                                }
                                            }
                                        }
                                    }

                                    if (applies)
                                    {
                                        if (grantedIdentifiers == null)
                                        {
                                            grantedIdentifiers = new ArrayList();
                                        }

                                        // A negative BinarySearch result is the bitwise complement
                                        // of the insertion point, so inserting at ~index keeps the
                                        // list sorted and never adds a duplicate.
                                        int insertIndex = grantedIdentifiers.BinarySearch(identifier);

                                        if (insertIndex < 0)
                                        {
                                            grantedIdentifiers.Insert(~insertIndex, identifier);
                                        }

                                        // remove granted identifier from restricted array...
                                        if (restrictedIdentifiers != null)
                                        {
                                            // An earlier assignment may have restricted the same
                                            // identifier through a role that did not apply, so a
                                            // grant removes that entry.
                                            insertIndex = restrictedIdentifiers.BinarySearch(identifier);

                                            if (insertIndex > -1)
                                            {
                                                restrictedIdentifiers.RemoveAt(insertIndex);
                                            }
                                        }
                                    }
                                    else // if !applies
                                    {
                                        // The identifier is restricted only while no applying role
                                        // has been seen; a later grant removes it again.
                                        if (restrictedIdentifiers == null)
                                        {
                                            restrictedIdentifiers = new ArrayList();
                                        }

                                        int insertIndex = restrictedIdentifiers.BinarySearch(identifier);

                                        if (insertIndex < 0)
                                        {
                                            restrictedIdentifiers.Insert(~insertIndex, identifier);
                                        }
                                    }
                                }
                            }
                        }

                        // If no assignment produced an identifier, the result stays null rather
                        // than an array with a zero header.
                        if (restrictedIdentifiers != null || grantedIdentifiers != null)
                        {
                            int rCount = restrictedIdentifiers?.Count ?? 0;
                            int gCount = grantedIdentifiers?.Count ?? 0;

                            // Layout example: restricted {a, b} and granted {c} give ["2", "a",
                            // "b", "c"]; UpdateAccess splits the array using the header count.
                            result = new string[1 /* header element */ + rCount + gCount];

                            result[0] = rCount.ToString(NumberFormatInfo.InvariantInfo);

                            for (int i = 0; i < rCount; i++)
                            {
                                result[i + 1] = (string)restrictedIdentifiers[i];
                            }

                            for (int i = 0; i < gCount; i++)
                            {
                                result[i + 1 + rCount] = (string)grantedIdentifiers[i];
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure during the walk discards partial work, so the caller receives
                    // null and builds no lists.
                    LogManager.Log(ex);
                    result = null;
                }
            }

            return result;
        }

        /// <summary>
        /// This is a utility method with ActionAuthorizationManager scope that is called by various Business Object threads.  It creates a copy of the DataSet necessary to
        /// manage authorization associated to Actions, Roles, Role assignments and Users -- basically, everything required in order to manage user-based action authoriztion.
        /// </summary>
        /// <returns><c>true</c> if the cached authorization DataSet is available, <c>false</c> otherwise.</returns>
        private static bool CacheAuthorizationDataSet()
        {
            // The DataSet is loaded once and reused until HandleJobSaved or a load failure clears
            // it.
            if (mCachedAuthorizationDataSet == null)
            {
                using (SqlConnection conn = DataAccessManager.GetDatabaseConnection("HDLibrary", true, false))
                {
                    try
                    {
                        mCachedAuthorizationDataSet = new DataSet();
                        // The role table is always read, but the rest are read only when at least
                        // one role-object assignment exists.
                        DataTable roleTable = RoleFactory.GetFactory().GetReportDataTable("HDLibrary", conn, null, new string[] { "UID", "SourceId" });
                        DataTable raoaTable = RoleAccessibleObjectAssignmentFactory.GetFactory().GetReportDataTable("HDLibrary", conn, null, new string[] { "AccessibleObjectUID", "RoleUID" });

                        // With no assignments the DataSet stays empty but non-null, so this method
                        // reports true and GetIdentifiersWork then returns null.
                        if (raoaTable.Rows.Count > 0)
                        {
                            DataTable aoTable = AccessibleObjectFactory.GetFactory().GetReportDataTable("HDLibrary", conn, null, new string[] { "ActionIdentifier", "AccessibleType", "UID" });
                            DataTable uraTable = UserAccountRoleAssignmentFactory.GetFactory().GetReportDataTable("HDLibrary", conn, null, new string[] { "RoleUID", "UserAccountUID" });
                            DataTable uaTable = UserAccountFactory.GetFactory().GetReportDataTable("HDLibrary", conn, null, new string[] { "UID", "ObjectSID" });

                            // Copies are stored so the cache holds its own tables independent of
                            // the factory report tables cleared in the finally block.
                            mCachedAuthorizationDataSet.Tables.Add(raoaTable.Copy());
                            mCachedAuthorizationDataSet.Tables.Add(roleTable.Copy());
                            mCachedAuthorizationDataSet.Tables.Add(aoTable.Copy());
                            mCachedAuthorizationDataSet.Tables.Add(uraTable.Copy());
                            mCachedAuthorizationDataSet.Tables.Add(uaTable.Copy());
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManager.Log(ex);

                        // A partly built DataSet is disposed and set back to null so the next call
                        // retries the load instead of using incomplete tables.
                        if (mCachedAuthorizationDataSet != null)
                        {
                            mCachedAuthorizationDataSet.Dispose();
                            mCachedAuthorizationDataSet = null;
                        }
                    }
                    finally
                    {
                        BusinessObjectFactory.ClearReportDataTables("HDLibrary");
                    }
                }
            }

            return mCachedAuthorizationDataSet != null;
        }

        private static void HandleJobSaved(Job job)
        {
            // Only library jobs invalidate the cache; the instance's restricted and granted lists
            // are not rebuilt here, only the DataSet they were built from.
            if (job.IsLibraryJob && mCachedAuthorizationDataSet != null)
            {
                mCachedAuthorizationDataSet.Dispose();
                mCachedAuthorizationDataSet = null;
            }
        }

        #region IActionAuthorizationManager Members

        /// <summary>
        /// This method tests to see whether or not the action with the given identifier and optional identifier prefix is restricted.
        /// </summary>
        /// <param name="action">The action to test for restriction.</param>
        /// <param name="identifierPrefix">The optional identifier prefix used to test restriction.</param>
        /// <returns>Returns <c>true</c> if the action with the given identifier and optional identifier prefix is restricted, <c>false</c> otherwise.</returns>
        public bool IsRestricted(Action action, string identifierPrefix)
        {
            // A null list means nothing is restricted; lookup uses the same default comparer as
            // the sorted inserts that built the list.
            return mRestrictedIdentifiers != null && mRestrictedIdentifiers.BinarySearch(GetUniqueIdentifier(action, identifierPrefix)) > -1;
        }

        /// <summary>
        /// This method tests to see whether or not the given destination is restricted.
        /// </summary>
        /// <param name="destination">The ActionDestination.</param>
        /// <returns>Returns <c>true</c> if the action with the given destination is restricted, <c>false</c> otherwise.</returns>
        public bool IsRestricted(ActionDestination destination)
        {
            // Destination identifiers go through the same restricted list as actions, so a
            // destination matches only if a stored identifier has its exact form.
            return mRestrictedIdentifiers != null && mRestrictedIdentifiers.BinarySearch(GetUniqueIdentifier(destination)) > -1;
        }

        /// <summary>
        /// This method tests to see whether or not the action with the given identifier and optional identifier prefix is granted.
        /// </summary>
        /// <param name="action">The action to test for grant.</param>
        /// <param name="identifierPrefix">The optional identifier prefix used to test grant.</param>
        /// <returns>Returns <c>true</c> if the action with the given identifier and optional identifier prefix is granted, <c>false</c> otherwise.</returns>
        public bool IsGranted(Action action, string identifierPrefix)
        {
            // An identifier may be in neither list, so both IsRestricted and IsGranted can return
            // false for the same action.
            return mGrantedIdentifiers != null && mGrantedIdentifiers.BinarySearch(GetUniqueIdentifier(action, identifierPrefix)) > -1;
        }

        /// <summary>
        /// This method tests to see whether or not the destination is granted.
        /// </summary>
        /// <param name="destination">The ActionDestination.</param>
        /// <returns>Returns <c>true</c> if the action with the given destination is granted, <c>false</c> otherwise.</returns>
        public bool IsGranted(ActionDestination destination)
        {
            // Returns false when no grants were loaded, including after a constructor failure that
            // left the list null.
            return mGrantedIdentifiers != null && mGrantedIdentifiers.BinarySearch(GetUniqueIdentifier(destination)) > -1;
        }

        /// <summary>
        /// This method tests to see whether or not the given feature flag is available to the user.
        /// </summary>
        /// <param name="featureFlagName">The name of the feature flag.</param>
        /// <returns>Returns <c>true</c> if the given feature is available, <c>false</c> otherwise.</returns>
        public bool IsFeatureAvailable(string featureFlagName)
        {
            // Without an extension every feature flag is treated as available.
            return mExtensions?.IsFeatureAvailable(featureFlagName) ?? true;
        }

        #endregion

        /// <summary>
        /// This method is used internally to update role-based security information.  It is called at start-up.
        /// </summary>
        private void UpdateAccess()
        {
            string[] currentUserSidsOrRoleIds = DirectoryEntryInfo.GetCurrentUserSidsOrRoleIds();
            // The work is requested by method name, so it must match GetIdentifiersWork exactly; a
            // null result leaves both lists unset.
            string[] result = (string[])DataAccessManager.RequestDatabaseWork(typeof(ActionAuthorizationManager), "GetIdentifiersWork", new object[] { currentUserSidsOrRoleIds });

            if (result != null)
            {
                int index = 1;
                int limit = 0;
                // The first element is the count of restricted entries written with the invariant
                // culture by GetIdentifiersWork.
                int restricted = int.Parse(result[0], NumberFormatInfo.InvariantInfo);

                if (restricted > 0)
                {
                    mRestrictedIdentifiers = new ArrayList();

                    // Copies the next restricted-count entries after the header, in order, so the
                    // list keeps the sorted order it was built in.
                    for (; limit < restricted; limit++)
                    {
                        mRestrictedIdentifiers.Add(result[index]);
                        index++;
                    }
                }

                // Whatever follows the restricted block is the granted block; if nothing remains,
                // mGrantedIdentifiers stays null.
                if (index < result.Length)
                {
                    mGrantedIdentifiers = new ArrayList();

                    for (; index < result.Length; index++)
                    {
                        mGrantedIdentifiers.Add(result[index]);
                    }
                }
            }

            // The extension update runs even when no identifiers were returned.
            mExtensions?.UpdateAccess();
        }
    }
}
