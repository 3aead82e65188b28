/*
 * Keeps per-job hash caches that map a normalized column value to the business objects holding it,
 * and builds report DataTables for a job. The lookups (GetBusinessObject, GetBusinessObjects,
 * GetCachedKeys) create a column's cache on first use through AddFastLookup, which fills one table
 * per job with CacheAllForFastRetrieval. CacheForFastRetrieval and RemoveFromFastRetrievalCache
 * then keep single entries current, and every key passes through GetCacheableValue.
 * AddPotentialUniqueConstraintViolator gathers objects that may share a unique value, and
 * RebuildUniqueFastCaches reports any clash and caches them again. Report tables are filled from
 * loaded objects or a database query, cached per job code, adjusted for display values, units and
 * currency, and optionally filtered by a row expression.
 */
namespace TalvoNix.JobServices
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Diagnostics;
    using System.Linq;
    using System.Text;
    using TalvoNix.DataAccess;
    using TalvoNix.UnitConversionServices;
    using TalvoNix.UserInterface;
    using TalvoNix.UtilityServices.Configuration;

    public abstract partial class BusinessObjectFactory : IComparable, ICaptionProvider
    {
        /// <summary>
        /// Takes native and localized values as alternating pairs: even positions are native values
        /// and odd positions are their localized values. For example ("A", "Alpha", "B", "Beta")
        /// gives {A: Alpha, B: Beta}. An odd count throws before anything is stored, and a repeated
        /// native value makes Dictionary.Add throw.
        /// </summary>
        protected void AddLocalizedColumnValues(string columnName, params string[] localizedValuesByNativeValues)
        {
            if ((localizedValuesByNativeValues.Length % 2) != 0)
            {
                throw new ApplicationException(string.Format("A localized value must be provided for each native value. Table={0}, Column={1}",
                    mTableName, columnName));
            }
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            for (int i = 0; i < localizedValuesByNativeValues.Length; i += 2)
            {
                string key = localizedValuesByNativeValues[i];
                string localizedValue = localizedValuesByNativeValues[i + 1];
                dictionary.Add(key, localizedValue);
            }
            this.AddLocalizedColumnValues(columnName, dictionary);
        }

        /// <summary>
        /// Only columns whose ColumnInfo has IsLocalized set may get a map. The dictionary is
        /// copied into a new one, and any map already stored for the column is replaced, not
        /// merged.
        /// </summary>
        protected void AddLocalizedColumnValues(string columnName, Dictionary<string, string> localizedValuesByNativeValues)
        {
            if (!this.GetColumnInfo(columnName).IsLocalized)
            {
                throw new ApplicationException(string.Format("IsLocalized must be true in order to add localized column values. Table={0}, Column={1}",
                    mTableName, columnName));
            }
            this.mLocalizedColumnValueMap[columnName] = new Dictionary<string, string>(localizedValuesByNativeValues);
        }

        /// <summary>
        /// Translates in either direction for one column. A null value is treated as the empty
        /// string. The method returns null when the column has no map or nothing matches.
        /// </summary>
        public string MapLocalizedValue(string columnName, string value, bool isValueLocalized)
        {
            if (value == null)
            {
                value = string.Empty;
            }
            Dictionary<string, string> dictionary;
            if (this.mLocalizedColumnValueMap.TryGetValue(columnName, out dictionary))
            {
                // Going from localized to native has no index, so the pairs are scanned and the
                // first native key whose localized text equals the value is returned. If two keys
                // share a localized text, the one found first in enumeration order wins.
                if (isValueLocalized)
                {
                    foreach (KeyValuePair<string, string> pair in dictionary)
                    {
                        if (value == pair.Value)
                        {
                            return pair.Key;
                        }
                    }
                }
                else
                {
                    string localizedValue;
                    if (dictionary.TryGetValue(value, out localizedValue))
                    {
                        return localizedValue;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Cache layout: mFastInstances[columnName][job][cacheableValue] holds either one
        /// BusinessObject (unique columns) or an ArrayList of them. Callers off the business-object
        /// thread have the call queued through RequestWork. The real work runs only on that thread.
        /// </summary>
        public void AddFastLookup(ColumnInfo column)
        {
            if (!IsBusinessObjectThread)
            {
                RequestWork(null, this, "AddFastLookup", true, true, new object[] { column });
            }
            else
            {
                // mFastLookupColumnNames stays sorted because of the BinarySearch/Insert(~index)
                // pair. A column that is already registered is skipped, so calling this twice
                // never rebuilds or duplicates its cache.
                int index = this.mFastLookupColumnNames.BinarySearch(column.mColumnName);
                if (index < 0)
                {
                    this.mFastLookupColumnNames.Insert(~index, column.mColumnName);
                    column.mIsFastLookup = true;
                    this.mFastInstances.Add(column.mColumnName, new Hashtable());
                    // Every job currently in mInstances gets its own value table, filled at once
                    // from that job's objects.
                    foreach (DictionaryEntry entry in this.mInstances)
                    {
                        Job key = (Job) entry.Key;
                        Hashtable fastInstances = (Hashtable) this.mFastInstances[column.mColumnName];
                        Hashtable hashtable = new Hashtable();
                        fastInstances.Add(key, hashtable);
                        this.CacheAllForFastRetrieval(key, column, hashtable);
                    }
                }
            }
        }

        /// <summary>
        /// Registers which fast lookups are re-sorted when sortColumn changes. A sort column may be
        /// registered only once; a second call throws before anything is changed.
        /// </summary>
        public void AddFastLookupSortColumn(ColumnInfo sortColumn, params string[] fastLookupsToSort)
        {
            if (this.mRecalculateSortColumns.ContainsKey(sortColumn.mColumnName))
            {
                throw CreateBOThreadException(string.Format("A list of fast lookups to sort has already been added for this column ({0}).",
                    sortColumn.mColumnName), null, this, null);
            }
            sortColumn.mIsSortRecalculator = true;
            // The union of all lookup names is kept sorted and without duplicates so that
            // IsSortedLookupColumn can use a binary search. The array stored under the sort column
            // is the caller's array as given.
            foreach (string lookupColumnName in fastLookupsToSort)
            {
                int index = this.mSortedFastLookupColumns.BinarySearch(lookupColumnName);
                if (index < 0)
                {
                    this.mSortedFastLookupColumns.Insert(~index, lookupColumnName);
                }
            }
            this.mRecalculateSortColumns.Add(sortColumn.mColumnName, fastLookupsToSort);
        }

        /// <summary>
        /// Computed on the first call from mColumns and stored. Later calls return that same array
        /// without scanning the columns again.
        /// </summary>
        public ColumnInfo[] GetMultiColumnUniqueFieldColumnInfos()
        {
            if (this.mMultiColumnUniqueFieldColumnInfos == null)
            {
                List<ColumnInfo> list = new List<ColumnInfo>();
                foreach (ColumnInfo info in this.mColumns.Values)
                {
                    if (info.IsMulticolumnUniqueField)
                    {
                        list.Add(info);
                    }
                }
                this.mMultiColumnUniqueFieldColumnInfos = list.ToArray();
            }
            return this.mMultiColumnUniqueFieldColumnInfos;
        }

        /// <summary>
        /// The Hashtable indexer gives null for an unregistered column, and the shared empty array
        /// is returned in that case instead.
        /// </summary>
        public string[] GetSortedLookupColumnNames(string sortColumnName)
        {
            string[] strArray = (string[])this.mRecalculateSortColumns[sortColumnName];
            if (strArray == null)
            {
                strArray = mEmptyStringArray;
            }
            return strArray;
        }

        protected internal bool IsSortedLookupColumn(string columnName)
        {
            return (this.mSortedFastLookupColumns.BinarySearch(columnName) > -1);
        }

        /// <summary>
        /// Normalizes a value into a cache key. A null value becomes the mNullObject sentinel,
        /// since Hashtable does not accept null keys. NVarChar values are upper-cased, so "abc" and
        /// "ABC" both become the key "ABC" and lookups ignore case. Every other type is used
        /// unchanged, so equality follows that type's own Equals.
        /// </summary>
        private object GetCacheableValue(ColumnInfo columnInfo, object columnValue)
        {
            if (columnValue == null)
            {
                return mNullObject;
            }
            if (columnInfo.Type != SqlDbType.NVarChar)
            {
                return columnValue;
            }
            return columnValue.ToString().ToUpper();
        }

        /// <summary>
        /// Builds the column's lookup on first use. The entry found is cast to a single
        /// BusinessObject, so this suits columns cached as unique for the job. A value with no
        /// entry returns null.
        /// </summary>
        public BusinessObject GetBusinessObject(Job job, string columnName, object columnValue)
        {
            this.CheckLoading();
            ColumnInfo columnInfo = this.GetColumnInfo(columnName);
            Hashtable hashtable = (Hashtable) this.mFastInstances[columnName];
            if (hashtable == null)
            {
                this.AddFastLookup(columnInfo);
                hashtable = (Hashtable) this.mFastInstances[columnName];
            }
            return (BusinessObject) ((Hashtable) hashtable[job])[this.GetCacheableValue(columnInfo, columnValue)];
        }

        /// <summary>
        /// The list in the cache is wrapped read-only while its SyncRoot is held. Callers on the
        /// business-object thread get a live read-only view of it. Other threads get a read-only
        /// clone, so later cache updates do not change what they hold. A value with no entry
        /// returns the shared empty list.
        /// </summary>
        public ArrayList GetBusinessObjects(Job job, string columnName, object columnValue)
        {
            ArrayList list = this.GetBusinessObjectsCore(job, columnName, columnValue);
            if (list != null)
            {
                lock (list.SyncRoot)
                {
                    list = ArrayList.ReadOnly(list);
                    if (!IsBusinessObjectThread)
                    {
                        list = (ArrayList) list.Clone();
                    }
                }
            }
            else
            {
                list = mEmptyArrayList;
            }
            return list;
        }

        /// <summary>
        /// Returns the job's raw value table for the column. Unlike the other lookups it does not
        /// create the lookup first.
        /// </summary>
        public Hashtable GetFastInstances(Job job, ColumnInfo columnInfo)
        {
            return (Hashtable) ((Hashtable) this.mFastInstances[columnInfo.mColumnName])[job];
        }

        /// <summary>
        /// Counts without wrapping or copying the cached list. A value with no entry counts as 0.
        /// </summary>
        public int GetBusinessObjectsCount(Job job, string columnName, object columnValue)
        {
            ArrayList list = this.GetBusinessObjectsCore(job, columnName, columnValue);
            if (list == null)
            {
                return 0;
            }
            return list.Count;
        }

        /// <summary>
        /// Shared by GetBusinessObjects and GetBusinessObjectsCount. It builds the lookup if needed
        /// and returns the cached ArrayList itself, or null when the value has no entry.
        /// </summary>
        private ArrayList GetBusinessObjectsCore(Job job, string columnName, object columnValue)
        {
            this.CheckLoading();
            ColumnInfo columnInfo = this.GetColumnInfo(columnName);
            Hashtable hashtable = (Hashtable) this.mFastInstances[columnName];
            if (hashtable == null)
            {
                this.AddFastLookup(columnInfo);
                hashtable = (Hashtable) this.mFastInstances[columnName];
            }
            return (ArrayList) ((Hashtable) hashtable[job])[this.GetCacheableValue(columnInfo, columnValue)];
        }

        /// <summary>
        /// Reports only whether the column has a lookup registered. It does not check any
        /// particular job.
        /// </summary>
        public bool HasCachedKeys(string columnName)
        {
            return this.mFastInstances.ContainsKey(columnName);
        }

        protected internal ArrayList GetCachedKeys(Job job, string columnName)
        {
            return this.GetCachedKeys(job, columnName, true);
        }

        /// <summary>
        /// Returns the distinct values present for the column in one job, building the lookup on
        /// demand. The null sentinel is removed, so null is never among the returned keys.
        /// </summary>
        public ArrayList GetCachedKeys(Job job, string columnName, bool sort)
        {
            if (!this.mFastInstances.ContainsKey(columnName))
            {
                this.AddFastLookup(this.GetColumnInfo(columnName));
            }
            Hashtable hashtable = (Hashtable) ((Hashtable) this.mFastInstances[columnName])[job];
            ArrayList list = new ArrayList(hashtable.Keys);
            if (hashtable.ContainsKey(mNullObject))
            {
                list.Remove(mNullObject);
            }
            // Keys of mixed or non-comparable types make Sort throw. The error is logged and the
            // keys are returned unsorted instead of failing the call.
            try
            {
                if (sort)
                {
                    list.Sort();
                }
            }
            catch (Exception exception)
            {
                LogManager.Log(Level.Error, exception);
            }
            // Same hand-out rule as GetBusinessObjects: a read-only view on the business-object
            // thread, and a read-only copy on other threads.
            list = ArrayList.ReadOnly(list);
            if (!IsBusinessObjectThread)
            {
                list = (ArrayList) list.Clone();
            }
            return list;
        }

        /// <summary>
        /// Fills one job's value table for a newly registered lookup. Whether the column is unique
        /// is decided per job by GetIsUnique. For a unique column, a later object with the same
        /// value overwrites the earlier one.
        /// </summary>
        private void CacheAllForFastRetrieval(Job job, ColumnInfo info, Hashtable fastInstances)
        {
            ArrayList businessObjects = this.GetBusinessObjects(job);
            bool isUnique = info.GetIsUnique(job);
            foreach (BusinessObject businessObject in businessObjects)
            {
                object cacheableValue = this.GetCacheableValue(info, businessObject.GetColumnValue(info.mColumnIndex));
                if (isUnique)
                {
                    fastInstances[cacheableValue] = businessObject;
                }
                else
                {
                    ArrayList list = (ArrayList)fastInstances[cacheableValue];
                    if (list == null)
                    {
                        // Values likely to be shared by many objects (Bit or Int columns, null,
                        // Guid.Empty) get room for the whole object count up front, so the list
                        // never regrows. Any other value starts at capacity 1. For example, with
                        // 500 objects on a Bit column each new list starts at 500 and is trimmed
                        // afterwards.
                        list = new ArrayList((this.IsLargeDefaultCapacityForFastCache(info, cacheableValue)) ? businessObjects.Count : 1);
                        fastInstances.Add(cacheableValue, list);
                    }
                    object syncRoot = list.SyncRoot;
                    lock(syncRoot)
                    {
                        list.Add(businessObject);
                    }
                }
            }
            // Once filling is done, each list is trimmed to its size. Lists for columns registered
            // through AddFastLookupSortColumn are sorted by the objects' own comparison, so later
            // binary searches in CacheForFastRetrieval agree with that order.
            if (!isUnique)
            {
                bool isSorted = this.IsSortedLookupColumn(info.mColumnName);
                foreach (ArrayList cachedList in fastInstances.Values)
                {
                    object cachedListSyncRoot = cachedList.SyncRoot;
                    lock(cachedListSyncRoot)
                    {
                        cachedList.TrimToSize();
                        if (isSorted)
                        {
                            cachedList.Sort();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The value here has already been through GetCacheableValue, which is why null is tested
        /// as mNullObject. For a UniqueIdentifier column, only a boxed Guid.Empty counts as a large
        /// shared value.
        /// </summary>
        private bool IsLargeDefaultCapacityForFastCache(ColumnInfo info, object value)
        {
            if ((info.Type == SqlDbType.Bit) || (info.Type == SqlDbType.Int))
            {
                return true;
            }
            if (info.IsNullAllowed && (value == mNullObject))
            {
                return true;
            }
            if (info.Type == SqlDbType.UniqueIdentifier)
            {
                Guid empty = Guid.Empty;
                return empty.Equals(value);
            }
            return false;
        }

        /// <summary>
        /// Adds one object under its current value. The column's lookup and the job's table must
        /// already exist. A unique column simply overwrites the entry. A non-unique column keeps
        /// each list ordered so it can be searched by binary search.
        /// </summary>
        protected internal void CacheForFastRetrieval(string columnName, object columnValue, BusinessObject bo)
        {
            ColumnInfo columnInfo = this.GetColumnInfo(columnName);
            object cacheableValue = this.GetCacheableValue(columnInfo, columnValue);
            Hashtable hashtable = (Hashtable) ((Hashtable) this.mFastInstances[columnName])[bo.JobAttachedTo];
            if (!columnInfo.GetIsUnique(bo.JobAttachedTo))
            {
                ArrayList list = (ArrayList) hashtable[cacheableValue];
                if (list == null)
                {
                    list = new ArrayList();
                    hashtable.Add(cacheableValue, list);
                }
                lock (list.SyncRoot)
                {
                    // A null comparer makes BinarySearch use the objects' own IComparable. This
                    // matches the Sort done for sorted lookups, while other lists are ordered by
                    // mUidComparer.
                    int index = list.BinarySearch(bo, this.IsSortedLookupColumn(columnName) ? null : this.mUidComparer);
                    if (index < 0)
                    {
                        list.Insert(~index, bo);
                    }
                    else if (0 > this.FinalizeBinarySearchResults(list, index, bo, !this.IsSortedLookupColumn(columnName)))
                    {
                        list.Insert(index, bo);
                    }
                    return;
                }
            }
            hashtable[cacheableValue] = bo;
        }

        /// <summary>
        /// Removes one object from the entry for its value. Passing the value it was cached under
        /// matters, because the object's current value may already differ.
        /// </summary>
        protected internal void RemoveFromFastRetrievalCache(string columnName, object columnValue, BusinessObject bo)
        {
            ColumnInfo columnInfo = this.GetColumnInfo(columnName);
            object cacheableValue = this.GetCacheableValue(columnInfo, columnValue);
            Hashtable hashtable = (Hashtable) ((Hashtable) this.mFastInstances[columnName])[bo.JobAttachedTo];
            if (hashtable.ContainsKey(cacheableValue))
            {
                if (!columnInfo.GetIsUnique(bo.JobAttachedTo))
                {
                    ArrayList list = (ArrayList) hashtable[cacheableValue];
                    if (list != null)
                    {
                        lock (list.SyncRoot)
                        {
                            int index = list.BinarySearch(bo, this.IsSortedLookupColumn(columnName) ? null : this.mUidComparer);
                            // The same identity search as in CacheForFastRetrieval locates this
                            // exact instance. If the instance is absent, the list is left as it
                            // is.
                            index = this.FinalizeBinarySearchResults(list, index, bo, !this.IsSortedLookupColumn(columnName));
                            if (index > -1)
                            {
                                list.RemoveAt(index);
                            }
                            // A list left empty is removed so that GetCachedKeys stops reporting
                            // the value.
                            if (list.Count == 0)
                            {
                                hashtable.Remove(cacheableValue);
                            }
                        }
                    }
                }
                else if (hashtable[cacheableValue] == bo)
                {
                    hashtable.Remove(cacheableValue);
                }
            }
        }

        /// <summary>
        /// BinarySearch may land on any one of several equal elements. This method scans left and
        /// then right through the run of equal elements, looking for the same reference. Example:
        /// in [a1, a2, a3], all comparing equal, a search for a3 hits index 1. The left scan checks
        /// a1 and stops at the start, and the right scan finds a3 at index 2. A negative index or
        /// an absent instance returns -1.
        /// </summary>
        protected int FinalizeBinarySearchResults(ArrayList list, int index, object searchFor, bool uidComparer)
        {
            if (index > -1)
            {
                if (list[index] == searchFor)
                {
                    return index;
                }
                for (int i = index - 1; i >= 0; i--)
                {
                    if (list[i] == searchFor)
                    {
                        return i;
                    }
                    if ((!uidComparer ? ((IComparable) list[i]).CompareTo(searchFor) : this.mUidComparer.Compare(list[i], searchFor)) != 0)
                    {
                        break;
                    }
                }
                for (int j = index + 1; j < list.Count; j++)
                {
                    if (list[j] == searchFor)
                    {
                        return j;
                    }
                    if ((!uidComparer ? ((IComparable) list[j]).CompareTo(searchFor) : this.mUidComparer.Compare(list[j], searchFor)) != 0)
                    {
                        break;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Static form of the identity search that takes any comparer. A null comparer falls back
        /// to each element's IComparable.CompareTo, as List.BinarySearch does.
        /// </summary>
        public static int FinalizeBinarySearchResults(ArrayList list, int index, object searchFor, IComparer comparer)
        {
            if (index > -1)
            {
                if (list[index] == searchFor)
                {
                    return index;
                }
                for (int i = index - 1; i >= 0; i--)
                {
                    if (list[i] == searchFor)
                    {
                        return i;
                    }
                    if ((((comparer == null) ? ((IComparable) list[i]).CompareTo(searchFor) : comparer.Compare(list[i], searchFor)) != 0))
                    {
                        break;
                    }
                }
                for (int j = index + 1; j < list.Count; j++)
                {
                    if (list[j] == searchFor)
                    {
                        return j;
                    }
                    if ((((comparer == null) ? ((IComparable) list[j]).CompareTo(searchFor) : comparer.Compare(list[j], searchFor)) != 0))
                    {
                        break;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Delegates to the overridable GetPotentialMatchEx.
        /// </summary>
        protected internal BusinessObject GetPotentialMatch(BusinessObject bo, ColumnInfo info, object newValue)
        {
            return this.GetPotentialMatchEx(bo, info, newValue);
        }

        /// <summary>
        /// Finds some other object already holding newValue, in one of three ways. Multi-column
        /// unique fields ask the object itself. Non-nullable columns use the unique lookup.
        /// Nullable columns take the first listed holder, and only when the value differs from the
        /// default, so default values never count as clashes. The result may be bo itself, so
        /// callers compare against it.
        /// </summary>
        protected virtual BusinessObject GetPotentialMatchEx(BusinessObject bo, ColumnInfo info, object newValue)
        {
            BusinessObject potentialMatch = null;
            if (info.IsMulticolumnUniqueField)
            {
                potentialMatch = bo.GetMultiColumnKeyLikeInstance(info.mColumnName, newValue);
            }
            else if (!info.IsNullAllowed)
            {
                potentialMatch = this.GetBusinessObject(bo.JobAttachedTo, info.mColumnName, newValue);
            }
            else if (!object.Equals(newValue, info.DefaultValue))
            {
                potentialMatch = GetBusinessObjects(bo.JobAttachedTo, info.mColumnName, newValue)
                    .OfType<BusinessObject>()
                    .FirstOrDefault();
            }
            return potentialMatch;
        }

        /// <summary>
        /// Records both bo and the object it clashes with in a per-job list kept sorted by UID
        /// through mUidComparer. The binary search skips anything already listed. Nothing is
        /// recorded when there is no match or the match is bo itself.
        /// </summary>
        internal void AddPotentialUniqueConstraintViolator(BusinessObject bo, ColumnInfo info, object newValue)
        {
            BusinessObject potentialMatch = this.GetPotentialMatch(bo, info, newValue);
            if ((potentialMatch != null) && (potentialMatch != bo))
            {
                ArrayList list = (ArrayList) this.mPotentialUniqueConstraintViolators[bo.JobAttachedTo];
                if (list == null)
                {
                    list = new ArrayList();
                    this.mPotentialUniqueConstraintViolators.Add(bo.JobAttachedTo, list);
                }
                int index = list.BinarySearch(bo.UID, this.mUidComparer);
                if (index < 0)
                {
                    list.Insert(~index, bo);
                }
                index = list.BinarySearch(potentialMatch.UID, this.mUidComparer);
                if (index < 0)
                {
                    list.Insert(~index, potentialMatch);
                }
            }
        }

        /// <summary>
        /// Checks a job's recorded candidates again. Only unique columns with a fast lookup are
        /// checked, and for a library job only if the uniqueness applies to libraries.
        /// </summary>
        private void RebuildUniqueFastCaches(Job job)
        {
            foreach (string columnName in this.mFastLookupColumnNames)
            {
                ColumnInfo columnInfo = this.GetColumnInfo(columnName);
                if ((columnInfo.IsUniqueField || columnInfo.IsMulticolumnUniqueField) && (columnInfo.UniqueAppliesToLibrary || !job.IsLibraryJob))
                {
                    ArrayList list = (ArrayList) this.mPotentialUniqueConstraintViolators[job];
                    if (list != null)
                    {
                        foreach (BusinessObject candidate in list)
                        {
                            object columnValue = candidate.GetColumnValue(columnInfo.mColumnIndex);
                            // A nullable column holding its default value is never reported,
                            // matching GetPotentialMatchEx. A clash is logged as a warning with
                            // the current stack trace, and is shown to the user only when
                            // interaction is allowed.
                            if (!columnInfo.IsNullAllowed || !object.Equals(columnValue, columnInfo.DefaultValue))
                            {
                                BusinessObject match = this.GetPotentialMatch(candidate, columnInfo, columnValue);
                                if ((match != null) && (match != candidate))
                                {
                                    StackTrace trace = new StackTrace();
                                    string exceptionText = string.Format(UIContent.BusinessObjectFactoryCallClientServices, AppConfiguration.SupportPhoneNumber) + match.GetUniqueConstraintViolatedText(columnName, columnValue);
                                    LogManager.Log(Level.Warning, exceptionText + "\n\n" + trace.ToString());
                                    if (UIHelper.IsUserInteractionAllowed)
                                    {
                                        ErrorHandler.Instance.ShowError(exceptionText, trace.ToString());
                                    }
                                }
                            }
                            // Every candidate is cached under its current value whether or not it
                            // clashed. For a unique column this points the entry at the candidate,
                            // replacing the earlier holder.
                            this.CacheForFastRetrieval(columnName, columnValue, candidate);
                        }
                    }
                }
            }
            // The job's candidate list is dropped even when no column qualified, so every call
            // starts from an empty list.
            this.mPotentialUniqueConstraintViolators.Remove(job);
        }

        /// <summary>
        /// Finds the children whose columnName holds the parent's UID, using the fast lookup. A
        /// null parent gives the shared empty list.
        /// </summary>
        public virtual ArrayList GetDependentObjects(Job job, string columnName, BusinessObject parentObject)
        {
            if (parentObject != null)
            {
                return this.GetBusinessObjects(job, columnName, parentObject.UID);
            }
            return mEmptyArrayList;
        }

        /// <summary>
        /// Returns the cache key for a report table. A Filter object makes the key null, so
        /// filtered tables are never cached. Otherwise the key is the table name, or the name plus
        /// the chosen columns. For example, table Item with columns UID and Name gives
        /// "Item|UID|Name". The text filter is not part of the key, because it is applied to the
        /// cached table afterwards.
        /// </summary>
        private string GetReportDataTableKey(Filter filter, string[] specificColumns)
        {

            if (filter != null)
            {
                return null;
            }
            if ((specificColumns == null) || (specificColumns.Length == 0))
            {
                return mTableName;
            }
            return mTableName + "|" + string.Join("|", specificColumns);
        }

        /// <summary>
        /// The text filter is a DataTable.Select expression applied to the finished table, so the
        /// unfiltered table can still be cached.
        /// </summary>
        public DataTable GetReportDataTable(string jobCode, SqlConnection connection = null, string filterString = null, params string[] specificColumns)
        {
            return this.GetReportDataTableInternal(jobCode, connection, null, filterString, specificColumns);
        }

        /// <summary>
        /// The Filter object limits which rows are collected or queried. Such tables are rebuilt on
        /// every call, since the key is null.
        /// </summary>
        public DataTable GetReportDataTableWithPreFilter(string jobCode, SqlConnection connection = null, Filter filter = null, params string[] specificColumns)
        {
            return this.GetReportDataTableInternal(jobCode, connection, filter, null, specificColumns);
        }

        private DataTable GetReportDataTableInternal(string jobCode, SqlConnection connection = null, Filter filter = null, string filterString = null, params string[] specificColumns)
        {
            DataTable dataTable = null;
            // Off the business-object thread, the whole build is queued through RequestWork, with
            // each null argument replaced by its parameter type. The text filter below still runs
            // on the caller's thread, once the result comes back.
            if (!IsBusinessObjectThread)
            {
                dataTable = (DataTable) RequestWork(null, this, "GetReportDataTableInternal", true, true, null, new object[] { jobCode, (object) connection ?? typeof(SqlConnection), (object) filter ?? typeof(Filter), (object) filterString ?? typeof(string), (object) specificColumns ?? typeof(string[]) });
            }
            else
            {
                bool createdConnection = false;
                try
                {
                    Dictionary<string, DataTable> dictionary;
                    // Report tables are cached per job code, and each job code has a dictionary
                    // keyed by GetReportDataTableKey.
                    if (!mReportTables.TryGetValue(jobCode, out dictionary) || (dictionary == null))
                    {
                        dictionary = new Dictionary<string, DataTable>();
                        mReportTables[jobCode] = dictionary;
                    }
                    string reportDataTableKey = this.GetReportDataTableKey(filter, specificColumns);
                    if ((reportDataTableKey == null) || !dictionary.TryGetValue(reportDataTableKey, out dataTable) || (dataTable == null))
                    {
                        List<DataColumn> varbinaryColumns;
                        List<string> oneTransactionalUnitColumns;
                        List<string> tableUnitColumns;
                        List<string> tableCurrencyColumns;
                        Dictionary<string, string> displayColumnNames;
                        // Besides the empty table, CreateEmptyReportTable returns the column lists
                        // that drive the post-processing passes below.
                        dataTable = this.CreateEmptyReportTable(specificColumns, out varbinaryColumns, out displayColumnNames, out oneTransactionalUnitColumns, out tableUnitColumns, out tableCurrencyColumns);
                        // A job already loaded in memory is read from its business objects.
                        // Otherwise PopulateReportTableFromDatabase is queued to read the table
                        // straight from the database.
                        Job job = JobFactory.GetFactory().IsLoaded(jobCode) ? Job.LoadJob(jobCode) : null;
                        if ((job != null) && job.IsLoaded)
                        {
                            // BeginLoadData and BeginBatchOperation are paired with the
                            // EndBatchOperation and EndLoadData calls in the finally block, so
                            // they are ended even if a row fails.
                            dataTable.BeginLoadData();
                            this.BeginBatchOperation(job);
                            try
                            {
                                foreach (BusinessObject businessObject in this.GetBusinessObjects(job, filter))
                                {
                                    businessObject.PrepareToSave();
                                    DataRow row = dataTable.NewRow();
                                    foreach (DataColumn column in dataTable.Columns)
                                    {
                                        object value = null;
                                        // A string column whose name ends with
                                        // ReportDataTableForeignKeyDisplayColumnSuffix gets the
                                        // readable value of the foreign key column named without
                                        // that suffix. For example, a column named Parent followed
                                        // by the suffix reads Parent.
                                        if (column.ColumnName.EndsWith(ReportDataTableForeignKeyDisplayColumnSuffix) && (column.DataType == typeof(string)))
                                        {
                                            value = businessObject.GetHumanReadableForeignKeyColumnValue(column.ColumnName.Substring(0, (column.ColumnName.Length - ReportDataTableForeignKeyDisplayColumnSuffix.Length)));
                                        }
                                        else
                                        {
                                            ColumnInfo columnInfo = this.GetColumnInfo(column.ColumnName);
                                            // Columns that are not stored in the database take the
                                            // object's display value. Values that depend on the
                                            // view are reduced to their stored value.
                                            if (!columnInfo.IsDatabaseColumn)
                                            {
                                                value = businessObject.GetDisplayColumnValue(column.ColumnName);
                                            }
                                            else
                                            {
                                                value = businessObject.GetColumnValue(columnInfo.mColumnIndex);
                                                if (value is IViewDependentValue)
                                                {
                                                    value = ((IViewDependentValue) value).StoredValue;
                                                }
                                            }
                                        }
                                        // The value must match the column type exactly, or it is
                                        // written as DBNull. For example, a boxed int going into a
                                        // double column becomes DBNull rather than being
                                        // converted.
                                        if ((value == null) || (value.GetType() != column.DataType))
                                        {
                                            value = Convert.DBNull;
                                        }
                                        row[column] = value;
                                    }
                                    dataTable.Rows.Add(row);
                                }
                            }
                            finally
                            {
                                this.EndBatchOperation(job);
                                dataTable.EndLoadData();
                            }
                        }
                        else
                        {
                            dataTable = (DataTable) DataAccessManager.RequestDatabaseWork(this, "PopulateReportTableFromDatabase", new object[] { jobCode, dataTable, (object) filter ?? typeof(Filter), (object) specificColumns ?? typeof(string[]) });
                        }
                        // The result is null when the database read failed. The table is cached
                        // before the passes below, and those passes edit that same instance, so a
                        // cached table already holds converted values. A later cache hit skips
                        // this whole block.
                        if (dataTable != null)
                        {
                            if (reportDataTableKey != null)
                            {
                                dictionary.Add(reportDataTableKey, dataTable);
                            }
                            UnitOfMeasureViewMode currentViewMode = CurrentViewMode;
                            string displayCurrencyName = this.GetDisplayCurrencyName(jobCode);
                            // Each column in varbinaryColumns holds a foreign key, and its Caption
                            // names the referenced factory. For every non-null key, a display row
                            // is found: unit and currency columns use the current view mode or
                            // display currency. Other columns use the referenced factory's own
                            // cached UID/display-column report table, searched by key with
                            // Rows.Find.
                            if (varbinaryColumns.Count > 0)
                            {
                                dataTable.BeginLoadData();
                                foreach (DataRow reportRow in dataTable.Rows)
                                {
                                    bool isBeginEdit = false;
                                    foreach (DataColumn varbinaryColumn in varbinaryColumns)
                                    {
                                        if (!Convert.IsDBNull(reportRow[varbinaryColumn.ColumnName]))
                                        {
                                            DataRow rowValue = null;
                                            BusinessObjectFactory factory = BusinessObjectManager.Instance.GetFactory(varbinaryColumn.Caption);
                                            if ((this.IsUnitOfMeasureAware && (factory is UnitOfMeasureFactory)) && (varbinaryColumn.ColumnName == this.UnitOfMeasureColumnName))
                                            {
                                                rowValue = this.GetDisplayedUnitOfMeasureRowForReportTable(jobCode, connection, dataTable, reportRow, currentViewMode);
                                            }
                                            else if ((this.IsCurrencyAware && (factory is CurrencyFactory)) && (varbinaryColumn.ColumnName == this.CurrencyColumnName))
                                            {
                                                rowValue = this.GetDisplayedCurrencyRowForReportTable(jobCode, connection, dataTable, reportRow, displayCurrencyName);
                                            }
                                            else if (factory.GetColumnInfo(factory.ColumnNameToDisplay).IsDatabaseColumn)
                                            {
                                                rowValue = factory.GetReportDataTable(jobCode, connection, null, new string[] { "UID", factory.ColumnNameToDisplay }).Rows.Find(reportRow[varbinaryColumn.ColumnName]);
                                            }
                                            if (rowValue != null)
                                            {
                                                // BeginEdit runs at most once per row, and only when
                                                // some display value is written. EndEdit follows
                                                // after all of the row's columns are done.
                                                if (!isBeginEdit)
                                                {
                                                    reportRow.BeginEdit();
                                                    isBeginEdit = true;
                                                }
                                                reportRow[displayColumnNames[varbinaryColumn.ColumnName]] = rowValue[factory.ColumnNameToDisplay];
                                            }
                                        }
                                    }
                                    if (isBeginEdit)
                                    {
                                        reportRow.EndEdit();
                                    }
                                }
                                dataTable.EndLoadData();
                                // The captions served only to name the referenced factories during
                                // the pass above, and are cleared afterwards.
                                foreach (DataColumn captionColumn in varbinaryColumns)
                                {
                                    captionColumn.Caption = string.Empty;
                                }
                            }
                            // Quantities are adjusted by the Factor of the row's displayed unit,
                            // and a factor of exactly 1 or a zero value is skipped.
                            // One-transactional-unit columns are divided and table-unit columns
                            // are multiplied. With factor 12, a value of 24 becomes 2 in the first
                            // kind and a value of 3 becomes 36 in the second.
                            if (dataTable.Columns.Contains(this.UnitOfMeasureColumnName) && ((oneTransactionalUnitColumns.Count > 0) || (tableUnitColumns.Count > 0)))
                            {
                                dataTable.BeginLoadData();
                                foreach (DataRow unitRow in dataTable.Rows)
                                {
                                    DataRow displayedUnitOfMeasureRowForReportTable = this.GetDisplayedUnitOfMeasureRowForReportTable(jobCode, connection, dataTable, unitRow, currentViewMode);
                                    if (displayedUnitOfMeasureRowForReportTable != null)
                                    {
                                        double safeDbDouble = DataAccessManager.GetSafeDbDouble(displayedUnitOfMeasureRowForReportTable["Factor"]);
                                        if (safeDbDouble != 1.0)
                                        {
                                            bool isEditing = false;
                                            foreach (string unitColumnName in oneTransactionalUnitColumns)
                                            {
                                                double unitValue = DataAccessManager.GetSafeDbDouble(unitRow[unitColumnName]);
                                                if (unitValue != 0.0)
                                                {
                                                    if (!isEditing)
                                                    {
                                                        isEditing = true;
                                                        unitRow.BeginEdit();
                                                    }
                                                    unitRow[unitColumnName] = unitValue / safeDbDouble;
                                                }
                                            }
                                            foreach (string tableUnitColumnName in tableUnitColumns)
                                            {
                                                double tableUnitValue = DataAccessManager.GetSafeDbDouble(unitRow[tableUnitColumnName]);
                                                if (tableUnitValue != 0.0)
                                                {
                                                    if (!isEditing)
                                                    {
                                                        isEditing = true;
                                                        unitRow.BeginEdit();
                                                    }
                                                    unitRow[tableUnitColumnName] = tableUnitValue * safeDbDouble;
                                                }
                                            }
                                            if (isEditing)
                                            {
                                                unitRow.EndEdit();
                                            }
                                        }
                                    }
                                }
                                dataTable.EndLoadData();
                            }
                            // Money columns are divided by the ConversionRate of the displayed
                            // currency, and a rate of exactly 1 or a zero value is skipped. With
                            // rate 0.5, a value of 10 becomes 20.
                            if (dataTable.Columns.Contains(this.CurrencyColumnName) && (tableCurrencyColumns.Count > 0))
                            {
                                dataTable.BeginLoadData();
                                foreach (DataRow currencyRow in dataTable.Rows)
                                {
                                    DataRow displayedCurrencyRowForReportTable = this.GetDisplayedCurrencyRowForReportTable(jobCode, connection, dataTable, currencyRow, displayCurrencyName);
                                    if (displayedCurrencyRowForReportTable != null)
                                    {
                                        double conversionRate = DataAccessManager.GetSafeDbDouble(displayedCurrencyRowForReportTable["ConversionRate"]);
                                        if (conversionRate != 1.0)
                                        {
                                            bool isEditing = false;
                                            foreach (string currencyColumnName in tableCurrencyColumns)
                                            {
                                                double currencyValue = DataAccessManager.GetSafeDbDouble(currencyRow[currencyColumnName]);
                                                if (currencyValue != 0.0)
                                                {
                                                    if (!isEditing)
                                                    {
                                                        isEditing = true;
                                                        currencyRow.BeginEdit();
                                                    }
                                                    currencyRow[currencyColumnName] = currencyValue / conversionRate;
                                                }
                                            }
                                            if (isEditing)
                                            {
                                                currencyRow.EndEdit();
                                            }
                                        }
                                    }
                                }
                                dataTable.EndLoadData();
                            }
                            DataAccessManager.TrimToSeconds(dataTable);
                        }
                    }
                }
                finally
                {
                    if (createdConnection)
                    {
                        DataAccessManager.CloseDatabaseConnection(connection);
                    }
                }
            }
            // Clone copies only the schema, and matching rows are copied by value through
            // ItemArray. This way the text filter never changes the cached table. It applies to
            // cached, freshly built and queued results alike.
            if ((dataTable != null) && !string.IsNullOrEmpty(filterString))
            {
                DataTable table = dataTable.Clone();
                DataRow[] rowArray = dataTable.Select(filterString);
                table.BeginLoadData();
                foreach (DataRow filteredRow in rowArray)
                {
                    table.Rows.Add(filteredRow.ItemArray);
                }
                table.EndLoadData();
                dataTable = table;
            }
            return dataTable;
        }

        /// <summary>
        /// Runs through DataAccessManager.RequestDatabaseWork. The connection comes from the job
        /// when JobFactory knows it, or else from DataAccessManager. The table is filled by a query
        /// built from the chosen columns, for example "SELECT UID,Name FROM Item", with a WHERE
        /// clause taken from the filter.
        /// </summary>
        private DataTable PopulateReportTableFromDatabase(string jobCode, DataTable table, Filter filter, string[] specificColumns)
        {
            SqlConnection databaseConnection = null;
            try
            {
                Job job = JobFactory.GetFactory().GetJob(jobCode);
                if (job != null)
                {
                    databaseConnection = job.GetDatabaseConnection();
                }
                else
                {
                    databaseConnection = DataAccessManager.GetDatabaseConnection(jobCode, true, true);
                }
                if (databaseConnection != null)
                {
                    using (SqlDataAdapter adapter = new SqlDataAdapter())
                    {
                        StringBuilder builder = new StringBuilder();
                        builder.Append("SELECT ");
                        if ((specificColumns == null) || (specificColumns.Length == 0))
                        {
                            builder.Append("*");
                        }
                        else
                        {
                            foreach (string column in specificColumns)
                            {
                                builder.AppendFormat("{0},", column);
                            }
                            // Drops the trailing comma left by the loop.
                            builder.Remove(builder.Length - 1, 1);
                        }
                        builder.Append(" FROM " + mTableName);
                        if (filter != null)
                        {
                            builder.Append(" WHERE " + filter.ToSQLString(mTableName, null));
                        }
                        adapter.SelectCommand = DataAccessManager.CreateSqlCommand(builder.ToString(), databaseConnection);
                        adapter.Fill(table);
                    }
                }
            }
            catch (Exception exception)
            {
                table = null;
                LogManager.Log(exception);
            }
            finally
            {
                DataAccessManager.CloseDatabaseConnection(databaseConnection);
            }
            return table;
        }

        /// <summary>
        /// Public form that builds the empty report schema and discards the post-processing column
        /// lists.
        /// </summary>
        public DataTable CreateEmptyReportTable(string[] specificColumns)
        {
            List<DataColumn> varbinaryColumns;
            List<string> oneTransactionalUnitColumns;
            List<string> tableUnitColumns;
            List<string> tableCurrencyColumns;
            Dictionary<string, string> displayColumnNames;
            return this.CreateEmptyReportTable(specificColumns, out varbinaryColumns, out displayColumnNames, out oneTransactionalUnitColumns, out tableUnitColumns, out tableCurrencyColumns);
        }
    }
}
