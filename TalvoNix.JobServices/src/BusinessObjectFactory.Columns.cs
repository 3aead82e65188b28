/*
 * Flushes the per-job caches of created, updated and deleted business objects into sorted event
 * batches. It keeps lazily built views of the factory's column metadata: display and search
 * columns, readable columns, relation columns, main relation and main child factory. It finds
 * objects for a job by UID, by unique descriptor, or by a command's column values, using indexed
 * lookups where it can. New objects are created through a subclass hook or through RequestWork.
 * Column-change processing requested off the GUI thread is queued and replayed on that thread.
 * Most derived values are cached in fields on first read and never reset here.
 * PopulateCaptionConsumerColumnNames must run before GetCaptionConsumerColumnName is asked about
 * another factory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using TalvoNix.DataAccess;
using TalvoNix.UserInterface;
using TalvoNix.NetworkServices.Common;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices
{

	/// <summary>
	/// A class that represents a "table" of some known business objects.
	/// </summary>
	public abstract partial class BusinessObjectFactory : IComparable, ICaptionProvider
	{
		#region Methods

		/// <summary>
		/// Raise all Cached object Events.
		/// </summary>
		/// <remarks>This method will in fact not raise events if RaiseCachedEvents is disabled.</remarks>
		private void RaiseCachedEvents (Job job)
		{
			// Each list is read and then removed from its cache before anything is raised. A
			// disabled raise therefore discards the batch, and objects cached while handlers run
			// go into fresh entries rather than this batch. Any of the three lists may be null;
			// the checks below rely on that.
			if (mCachedUpdatedObjects.ContainsKey (job) || mCachedCreatedObjects.ContainsKey (job) || mCachedDeletedObjects.ContainsKey (job))
			{
				ArrayList createdBOs = (ArrayList) mCachedCreatedObjects[job];
				ArrayList updatedBOs = (ArrayList) mCachedUpdatedObjects[job];
				ArrayList deletedBOs = (ArrayList) mCachedDeletedObjects[job];
				
				mCachedCreatedObjects.Remove (job);
				mCachedUpdatedObjects.Remove (job);
				mCachedDeletedObjects.Remove (job);
				
				if (!mIsRaiseCachedEventsDisabled)
				{
					if (updatedBOs != null || createdBOs != null || deletedBOs != null)
					{
						BusinessObjectsCreatedEventHandler	localBusinessObjectsCreatedHandler	 = GetBusinessObjectsCreatedEventHandler (job);
						BusinessObjectsUpdatedEventHandler	localBusinessObjectsUpdatedHandler	 = GetBusinessObjectsUpdatedEventHandler (job);
						BusinessObjectsDeletedEventHandler	localBusinessObjectsDeletedHandler	 = GetBusinessObjectsDeletedEventHandler (job);
						BusinessObjectsChangedEventHandler	localBusinessObjectsChangedHandler	 = GetBusinessObjectsChangedEventHandler (job);

						// The shared empty list fills in for any category that produces nothing,
						// so the Count checks and the combined changed args need no null tests.
						ArrayList									createdArgsList						     = mEmptyArrayList;
						ArrayList									deletedArgsList						     = mEmptyArrayList;
						ArrayList									updatedArgsList						     = mEmptyArrayList;
						BusinessObjectsCreatedEventArgs	createdArgs							     = null;
						BusinessObjectsUpdatedEventArgs	updatedArgs							     = null;
						BusinessObjectsDeletedEventArgs	deletedArgs							     = null;

						// Per-job handlers stay disabled while this batch is raised. The finally
						// block re-evaluates their enabled state even if a handler throws.
						DisableBusinessObjectEventHandlers (job);

						try
						{
							int index = -1;

							if (createdBOs != null)
							{
								// Created args are built only when some listener exists. Without
								// one, createdArgsList stays the empty list, so the UID filter
								// applied to updated objects below matches nothing.
								if (localBusinessObjectsCreatedHandler != null || localBusinessObjectsChangedHandler != null || this.BusinessObjectsCreated != null)
								{
									createdArgsList = new ArrayList (createdBOs.Count);
									createdArgs     = new BusinessObjectsCreatedEventArgs (job, this, createdArgsList);

									foreach (BusinessObject createdBO in createdBOs)
									{
										if (!createdBO.IsDeleted)
										{
											BusinessObjectCreatedEventArgs args = new BusinessObjectCreatedEventArgs (createdBO);

											// Binary search plus insert at the complement keeps
											// the list sorted and drops duplicates. On an empty
											// list the search returns -1 and ~(-1) = 0 inserts at
											// the front. An args equal to one already present
											// returns a non-negative index and is skipped.
											index = createdArgsList.BinarySearch (args);

											if (index < 0)
											{
												createdArgsList.Insert (~index, args);
											}
										}
									}
								}
							}

							if (updatedBOs != null)
							{
								updatedArgsList = new ArrayList (updatedBOs.Count);
								updatedArgs     = new BusinessObjectsUpdatedEventArgs (job, this, updatedArgsList);

								foreach (BusinessObject updatedBO in updatedBOs)
								{
									if (!updatedBO.IsDeleted)
									{
										// The search passes a bare UID, so it relies on the
										// created args' comparison accepting a Guid. A hit means
										// the object is already reported as created this batch.
										if (createdArgsList.BinarySearch (updatedBO.UID) < 0)
										{
											// A null args means the object has nothing to report
											// as updated.
											BusinessObjectUpdatedEventArgs args = updatedBO.OnBusinessObjectUpdated ();

											if (args != null)
											{
												updatedArgsList.Add (args);
											}
										}
										else
										{
											//Reset the updated column info since this object was already created (we don't want any new update events to fire for this object
											updatedBO.mUpdatedColumns = null;
										}
									}
								}

								// Updated args are sorted once after collection instead of
								// insert-sorted, and duplicates are not removed here.
								updatedArgsList.Sort ();
							}
							
							if (deletedBOs != null)
							{
								deletedArgsList = new ArrayList (deletedBOs.Count);
								deletedArgs     = new BusinessObjectsDeletedEventArgs (job, this, deletedArgsList);

								foreach (BusinessObject deletedBO in deletedBOs)
								{
									// Unlike the other two categories, deleted args are built even
									// when no delete listener exists, and deleted objects are not
									// filtered by IsDeleted.
									BusinessObjectDeletedEventArgs args = deletedBO.OnBusinessObjectDeleted ();

									index = deletedArgsList.BinarySearch (args);

									if (index < 0)
									{
										deletedArgsList.Insert (~index, args);
									}
								}
							}

							// Raise order is created, then deleted, then updated, then the
							// combined changed event. In each category the per-job handler fires
							// before the class-wide event.
							if (createdArgsList.Count > 0)
							{
								if (localBusinessObjectsCreatedHandler != null)
								{
									localBusinessObjectsCreatedHandler (createdArgs);
								}
								
								if (this.BusinessObjectsCreated != null)
								{
									this.BusinessObjectsCreated (createdArgs);
								}
							}

							if (deletedArgsList.Count > 0)
							{
								if (localBusinessObjectsDeletedHandler != null)
								{
									localBusinessObjectsDeletedHandler (deletedArgs);
								}
								
								if (this.BusinessObjectsDeleted != null)
								{
									this.BusinessObjectsDeleted (deletedArgs);
								}
							}

							if (updatedArgsList.Count > 0)
							{
								if (localBusinessObjectsUpdatedHandler != null)
								{
									localBusinessObjectsUpdatedHandler (updatedArgs);
								}
								
								if (this.BusinessObjectsUpdated != null)
								{
									this.BusinessObjectsUpdated (updatedArgs);
								}
							}

							if (localBusinessObjectsChangedHandler != null)
							{
								// The combined event goes only to the per-job changed handler. It
								// carries all three lists, which may include the shared empty one,
								// and fires only if at least one list is non-empty.
								if (updatedArgsList.Count > 0 || createdArgsList.Count > 0 || deletedArgsList.Count > 0)
								{
									BusinessObjectsChangedEventArgs bomChangedArgs = new BusinessObjectsChangedEventArgs (job, this, createdArgsList, deletedArgsList, updatedArgsList);

									localBusinessObjectsChangedHandler (bomChangedArgs);
								}
							}
						}
						finally
						{
							UpdateBusinessObjectEventHandlersEnabled (job);
						}
					}
				}				
			}
			
			// Clone events for the job are raised on every call, even when no cache held the job
			// or raising is disabled.
			RaiseCachedBusinessObjectClonedEvents (job);
		}
		#endregion
		
		#region Properties
		
		public string ColumnNameToDisplay
		{
			get
			{
				// Takes the first column flagged as display field in the dictionary's enumeration
				// order. Because null also means not searched, a factory without such a column
				// rescans on every read.
				if (mColumnNameToDisplay == null)
				{
					foreach (ColumnInfo info in mColumns.Values)
					{
						if (info.IsDisplayField)
						{
							mColumnNameToDisplay = info.mColumnName;
							break;
						}
					}
				}
				
				return mColumnNameToDisplay;
			}
		}
		
		public string DefaultSearchColumnName
		{
			get
			{
				if (mDefaultSearchColumnName == null)
				{
					foreach (ColumnInfo info in mColumns.Values)
					{
						if (info.IsDefaultSearchColumn)
						{
							mDefaultSearchColumnName = info.mColumnName;
							break;
						}
					}

					// With no flagged search column, the display column is used. If both are
					// absent the result stays null and the search repeats on the next read.
					if (mDefaultSearchColumnName == null)
					{
						mDefaultSearchColumnName = this.ColumnNameToDisplay;
					}
				}
				
				return mDefaultSearchColumnName;
			}
		}

		private void HideUnavailableColumns ()
		{
			// Each returned name must be a registered column, because GetColumnInfo returns null
			// for unknown names and the assignment would then throw.
			string [] unavailableColumnNames = this.GetUnavailableColumnNames ();

			if (unavailableColumnNames == null)
			{
				return;
			}

			foreach (string unavailableColumnName in unavailableColumnNames)
			{
				this.GetColumnInfo (unavailableColumnName).HumanReadableIndex = -1.0f;
			}
		}


		protected virtual string[] GetUnavailableColumnNames ()
		{
			// Null means no column is marked unavailable; factories override this to name columns.
			return null;
		}

		/// <summary>
		/// An array of human readable <see cref="ColumnInfo"/> objects for this object.
		/// </summary>
		public virtual ColumnInfo [] ReadableColumns
		{	
			get
			{
				// The list is built once and sorted by ColumnInfo's own ordering. Every read
				// returns a new array copy, so callers cannot reorder the cached list.
				if (mHumanReadableColumns == null)
				{
					mHumanReadableColumns = new ArrayList ();
					
					foreach (ColumnInfo info in mColumns.Values)
					{
						if (info.IsHumanReadable)
						{
							mHumanReadableColumns.Add (info);
						}
					}

					mHumanReadableColumns.Sort ();
				}

				return (ColumnInfo []) mHumanReadableColumns.ToArray (typeof (ColumnInfo));
			}
		}

		public ArrayList ReadableColumnNames
		{
			get
			{
				if (mHumanReadableColumnNames == null)
				{
					// Names follow the ReadableColumns order. The cached list is wrapped read-only
					// because the same instance is handed to every caller.
					mHumanReadableColumnNames = new ArrayList ();

					foreach (ColumnInfo column in ReadableColumns)
					{
						mHumanReadableColumnNames.Add (column.mColumnName);
					}
					
					mHumanReadableColumnNames = ArrayList.ReadOnly (mHumanReadableColumnNames);
				}
				
				return mHumanReadableColumnNames;
			}
		}
		#region Properties

		private ArrayList ChildFactoriesWithMeHumanReadable
		{
			get
			{
				if (mChildFactoriesWithMeHumanReadable == null)
				{
					mChildFactoriesWithMeHumanReadable = new ArrayList ();

					// Collects each child factory whose referencing column is human readable. The
					// Contains check keeps one entry when several relations come from the same
					// child factory. GetFactory must return a factory for every child table name.
					foreach (BusinessObjectRelation relation in ChildRelations)
					{
						BusinessObjectFactory	childFactory = BusinessObjectManager.Instance.GetFactory (relation.ChildTableName);

						if (childFactory.GetColumnInfo (relation.ChildColumnName).IsHumanReadable && !mChildFactoriesWithMeHumanReadable.Contains (childFactory))
						{
							mChildFactoriesWithMeHumanReadable.Add (childFactory);
						}
					}
				}

				return mChildFactoriesWithMeHumanReadable;
			}
		}

		public void PopulateCaptionConsumerColumnNames()
		{
			if (mCaptionConsumerColumnNames == null)
			{
				// Builds a map from caption provider factory to (provider column name -> this
				// factory's column name), using readable columns only. For example, column
				// OwnerUID with CaptionFactory F and CaptionColumnName Name yields map[F][Name] =
				// OwnerUID. An empty caption column name maps the provider column of the same
				// name. When two columns map the same provider column, the later one wins. Once
				// built, later calls do nothing.
				mCaptionConsumerColumnNames = new Dictionary<BusinessObjectFactory, Dictionary<string, string>>();

				foreach (ColumnInfo info in ReadableColumns)
				{
					var providerFactory = info.CaptionFactory;

					if (providerFactory != null)
					{
						var providerColumnName = info.CaptionColumnName;

						if (String.IsNullOrEmpty(providerColumnName))
						{
							providerColumnName = info.mColumnName;
						}

						Dictionary<string, string> indexConsumerToProvider;

						if (!mCaptionConsumerColumnNames.TryGetValue(providerFactory, out indexConsumerToProvider) || indexConsumerToProvider == null)
						{
							indexConsumerToProvider = new Dictionary<string, string>();
							mCaptionConsumerColumnNames[providerFactory] = indexConsumerToProvider;
						}

						indexConsumerToProvider[providerColumnName] = info.mColumnName;
					}
				}
			}
		}

		protected string GetCaptionConsumerColumnName(BusinessObjectFactory providerFactory, string providerColumnName)
		{
			// Returns null for a null provider or an empty name.
			if (providerFactory != null && !String.IsNullOrEmpty(providerColumnName))
			{
				// When this factory is itself the provider, its column names need no translation.
				if (providerFactory == this)
				{
					return providerColumnName;
				}

				Dictionary<string, string> indexConsumerToProvider;

				// Reads the map built by PopulateCaptionConsumerColumnNames, which must already
				// have run, since the map field is otherwise null. Returns null when the provider
				// or column is not mapped.
				if (mCaptionConsumerColumnNames.TryGetValue(providerFactory, out indexConsumerToProvider) && indexConsumerToProvider != null && indexConsumerToProvider.ContainsKey(providerColumnName))
				{
					return indexConsumerToProvider[providerColumnName];
				}
			}

			return null;
		}


		#endregion
		
		public ColumnInfo[] UniqueColumnInfos
		{
			// This and the similar getters below return the stored array itself rather than a
			// copy, so callers must not modify it.
			get { return mUniqueColumnInfos; }
		}

		/// <summary>
		/// This will return the column names in alphabetical order.
		/// </summary>
		public string [] ColumnNames
		{	
			get
			{
				if (mColumnNames == null)
				{
					// Invariant comparison gives the same ordering on every culture. The cached
					// array is returned itself on each read.
					ArrayList names = new ArrayList (mColumns.Keys);
					
					names.Sort (Comparer.DefaultInvariant);

					mColumnNames = (string []) names.ToArray (typeof (string));

				}
				
				return mColumnNames;
			}
		}

		/// <summary>
		/// Gets a collection of all ColumnInfo objects registered with this factory.
		/// </summary>
		public ColumnInfo[] ColumnInfos
		{
			get
			{
				if (mColumnInfosArray == null)
				{
					// Column infos follow the alphabetical order of ColumnNames.
					mColumnInfosArray = ColumnNames.Select(name => mColumns[name]).ToArray();
				}

				return mColumnInfosArray;
			}
		}

		public ColumnInfo[] DatabaseCommandColumnInfos
		{
			get { return mDatabaseCommandColumnInfos; }
		}

		public ColumnInfo[] NonDatabaseCommandColumnInfos
		{
			get { return mNonDatabaseCommandColumnInfos; }
		}

		/// <summary>
		/// Gets the column that is marked as the unique descriptor.
		/// </summary>
		public ColumnInfo UniqueDescriptorColumnInfo
		{
			get
			{
				// A separate flag is used because null is a valid outcome. A factory without a
				// unique descriptor does not rescan on each read.
				if (!mHasSearchedForUniqueDescriptorColumn)
				{
					mUniqueDescriptorColumnInfo = ColumnInfos.FirstOrDefault(info => info.IsUniqueDescriptor);

					mHasSearchedForUniqueDescriptorColumn = true;
				}

				return mUniqueDescriptorColumnInfo;
			}
		}

		public ColumnInfo[] NonNullColumnInfos
		{
			get { return mNonNullColumnInfos; }
		}
		
		public ColumnInfo[] NonCloneableColumnInfos
		{
			get { return mNonCloneableColumnInfos; }
		}
		
		public ColumnInfo[] DateTimeColumnInfos
		{
			get { return mDateTimeColumnInfos; }
		}

		public ColumnInfo[] UnitOfMeasureDependentColumnInfos
		{
			get { return mUnitOfMeasureDependentColumnInfos; }
		}

		public ColumnInfo[] CurrencyDependentColumnInfos
		{
			get { return mCurrencyDependentColumnInfos; }
		}

		public ColumnInfo[] ViewDependentColumnInfos
		{
			get { return mViewDependentColumnInfos; }
		}

		public int[] ViewDependentColumnIndices
		{
			get { return mViewDependentColumnIndices; }
		}

		public ColumnInfo[] RelationColumns
		{
			get
			{
				if (mRelationColumns == null)
				{
					// Relation columns are those whose Factory is set, kept in dictionary
					// enumeration order without sorting. Each read returns a new array copy.
					mRelationColumns = new ArrayList ();
					
					foreach (ColumnInfo info in mColumns.Values)
					{
						if (info.Factory != null)
						{
							mRelationColumns.Add (info);
						}
					}
				}

				return (ColumnInfo []) mRelationColumns.ToArray (typeof (ColumnInfo));
			}
		}

		public ColumnInfo MainRelationColumn
		{
			get
			{
				if (!mHasSearchedForMainRelationColumn)
				{
					// Takes the first relation column flagged as main relation. The flag records
					// that the search ran even when nothing was found.
					foreach (ColumnInfo info in this.RelationColumns)
					{
						if (info.IsMainRelation)
						{
							mMainRelationColumn = info;
							
							break;
						}
					}
					
					mHasSearchedForMainRelationColumn = true;
				}

				return mMainRelationColumn;
			}
		}

		/// <summary>
		/// The main child of this factory.
		/// </summary>
		public virtual BusinessObjectFactory MainChildFactory
		{
			get
			{
				if (!mHasSearchedForMainChildFactory)
				{
					// Picks the first child relation whose child factory's main relation column
					// points back to this factory. Every child table name must resolve to a
					// factory.
					foreach (BusinessObjectRelation info in ChildRelations)
					{
						BusinessObjectFactory childFactory = BusinessObjectManager.Instance.GetFactory (info.ChildTableName);

						if (childFactory.MainRelationColumn != null && childFactory.MainRelationColumn.Factory == this)
						{
							mMainChildFactory = childFactory;

							break;
						}
					}

					mHasSearchedForMainChildFactory = true;
				}

				return mMainChildFactory;
			}
		}

		/// <summary>
		/// The main relation of this factory.
		/// </summary>
		public virtual BusinessObjectRelation MainRelation
		{
			get
			{
				// Returns null without a main child factory. Otherwise it looks up, among this
				// factory's child relations, the one named by the child's main relation column.
				if (MainChildFactory == null)
				{
					return null;
				}

				return GetChildRelation (MainChildFactory.MainRelationColumn.RelationName);
			}
		}

		/// <summary>
		/// A description of this factory that includes its table name.
		/// </summary>
		/// <returns>The description.</returns>
		public override string ToString ()
		{
			return string.Format ("BusinessObjectFactory({0})", this.TableName);
		}

		public string GetColumnValueToDisplay (BusinessObject bo)
		{
			// Yields an empty string when there is no display column or the object's value is
			// null.
			string valueToDisplay = string.Empty;

			if (ColumnNameToDisplay != null)
			{
				object boValueToDisplay = bo.GetColumnValue (ColumnNameToDisplay);

				if (boValueToDisplay != null)
				{
					valueToDisplay = boValueToDisplay.ToString ();
				}
			}

			return valueToDisplay;
		}

		/// <summary>
		/// Returns a <see cref="ColumnInfo"/> object for accessing metadata
		/// associated with a column.
		/// </summary>
		/// <param name="columnName">The name of the column whose meta-data is being requested.</param>
		/// <returns>A <see cref="ColumnInfo"/> object with meta-data about <paramref name="columnName"/>.</returns>
		/// <remarks>This will return null if the column name is not found.</remarks>
		public ColumnInfo GetColumnInfo (string columnName)
		{
			ColumnInfo tmp;

			if (!mColumns.TryGetValue (columnName, out tmp))
				return null;

			return tmp;
		}

		public ColumnInfo UnitOfMeasureColumnInfo
		{
			get { return mUnitOfMeasureColumnInfo; }
		}

		/// <summary>
		/// These default column names can be replaced by derived factories; the checks below
		/// compare against the overridable values.
		/// </summary>
		public virtual string UnitOfMeasureColumnName
		{
			get
			{
				return "UnitOfMeasureUID";
			}
		}

		public virtual string AlternateUnitOfMeasureColumnName
		{
			get
			{
				return "AlternateUnitOfMeasureUID";
			}
		}

		protected virtual string StoredUnitOfMeasureColumnName
		{
			get
			{
				return "StoredUnitOfMeasureUID";
			}
		}

		public virtual bool IsUnitOfMeasureAware
		{
			get
			{
				return mIsUnitOfMeasureAware;
			}
		}

		public virtual bool IsUnitOfMeasureOrDependentColumn(string columnName)
		{
			// Returns false when the factory is not unit-of-measure aware or the name is empty.
			// Returns true for the main or alternate unit column, or for a column whose view
			// dependency includes the unit-of-measure flag. The stored unit column is not
			// included.
			return IsUnitOfMeasureAware && ! String.IsNullOrEmpty(columnName) && (UnitOfMeasureColumnName == columnName || AlternateUnitOfMeasureColumnName == columnName || IsUnitOfMeasureDependentColumn(columnName));
		}

		public virtual bool IsUnitOfMeasureDependentColumn(string columnName)
		{
			ViewDependentColumn info = GetViewDependentColumn(columnName);

			// Dependency is a flag set; masking and testing > 0 checks a single bit, so a column
			// can be both unit and currency dependent.
			return info != null && (info.Dependency & ViewDependency.UnitOfMeasure) > 0;
		}

		public virtual bool IsCurrencyDependentColumn(string columnName)
		{
			ViewDependentColumn info = GetViewDependentColumn(columnName);

			return info != null && (info.Dependency & ViewDependency.Currency) > 0;
		}

		public virtual bool IsCurrencyFormatColumn(ColumnInfo info)
		{
			// Reads the flag held on the ColumnInfo itself rather than the view-dependent column
			// map.
			return info != null && info.mIsCurrencyDependentColumn;
		}

		public virtual bool IsViewDependentColumn(string columnName)
		{
			// A null map means the factory has no view-dependent columns.
			return ! String.IsNullOrEmpty(columnName) && mViewDependentColumns != null && mViewDependentColumns.ContainsKey(columnName);
		}

		public ViewDependentColumn GetViewDependentColumn(string columnName)
		{
			if (! IsViewDependentColumn(columnName))
			{
				return null;
			}

			return mViewDependentColumns[columnName];
		}

		public ColumnInfo CurrencyColumnInfo
		{
			get { return mCurrencyColumnInfo; }
		}

		public virtual string CurrencyColumnName
		{
			get
			{
				return "CurrencyUID";
			}
		}

		public virtual bool IsCurrencyAware
		{
			get
			{
				return mIsCurrencyAware;
			}
		}

		public bool IsCurrencyOrDependentColumn(string columnName)
		{
			// Currency counterpart of the unit-of-measure check; it is not virtual.
			return IsCurrencyAware && ! String.IsNullOrEmpty(columnName) && (CurrencyColumnName == columnName || IsCurrencyDependentColumn(columnName));
		}

		public BusinessObject PrototypeInstance
		{
			get { return mPrototypeInstance; }
		}

		public Type BusinessObjectType
		{
			get { return mBusinessObjectType; }
		}

		#endregion
		#region Methods

		public void AddUpdateable (Job job, IUpdateable updateable)
		{
			// Updateables may not be changed from the business-object thread.
			if (IsBusinessObjectThread)
			{
				throw CreateBOThreadException ("Calling AddUpdateable() from the BO Thread", job, this, null);
			}

			((ArrayList) mUpdateables[job]).Add (updateable);
		}

		public void RemoveUpdateable (Job job, IUpdateable updateable)
		{
			// The job's updateable list must already exist, because the cast of a missing entry
			// would be dereferenced.
			if (IsBusinessObjectThread)
			{
				throw CreateBOThreadException ("Calling RemoveUpdateable() from the BO Thread", job, this, null);
			}

			((ArrayList) mUpdateables[job]).Remove (updateable);
		}

		internal ArrayList GetUpdateables (Job job)
		{
			// Returns null when the job has no list; otherwise a read-only wrapper over the live
			// list.
			ArrayList updateables = (ArrayList) mUpdateables[job];

			if (updateables != null)
			{
				updateables = ArrayList.ReadOnly (updateables);
			}

			return updateables;
		}

		public BusinessObject GetBusinessObject (Job job, Guid uid)
		{
			// CheckLoading runs before the lookup. The per-job table is keyed by UID, so a job
			// with no table or an absent UID yields null.
			CheckLoading ();

			BusinessObject businessObject = null;
			Hashtable jobInstances = (Hashtable) mInstances[job];

			if (jobInstances != null)
			{
				businessObject = (BusinessObject) jobInstances[uid];
			}

			return businessObject;
		}

		protected BusinessObject GetBusinessObject (Job job, GetBusinessObjectCommand getCommand)
		{
			CheckLoading ();

			if (getCommand == null)
			{
				return null;
			}

			// A command that can resolve the object itself wins. Column matching is only the
			// fallback.
			BusinessObject result = getCommand.GetBusinessObject (job);

			if (result != null)
			{
				return result;
			}

			Hashtable columnValues = getCommand.ColumnValues;

			// An empty ColumnValues leaves the result null.
			if (columnValues.Count > 0)
			{
				ArrayList uniqueColumnNames  = new ArrayList ();
				ArrayList indexedColumnNames = new ArrayList ();
				ArrayList otherColumnNames   = new ArrayList ();
				ArrayList sortedColumnNames  = new ArrayList (columnValues.Keys);

				// Sorting fixes the order in which columns are classified and later tested.
				sortedColumnNames.Sort ();

				// Columns in the fast-instance index are split by whether they are unique for this
				// job. All other columns are compared value by value on candidates.
				foreach (string columnName in sortedColumnNames)
				{
					if (mFastInstances.Contains (columnName))
					{
						if (GetColumnInfo (columnName).GetIsUnique (job))
						{
							uniqueColumnNames.Add (columnName);
						}
						else
						{
							indexedColumnNames.Add (columnName);
						}
					}
					else
					{
						otherColumnNames.Add (columnName);
					}
				}

				if (uniqueColumnNames.Count > 0 || indexedColumnNames.Count > 0)
				{
					// A unique column must be the only column given. More than one unique column,
					// or a unique column mixed with others, throws.
					if (uniqueColumnNames.Count > 0)
					{
						if (uniqueColumnNames.Count > 1)
						{
							throw CreateBOThreadException ("GetBusinessObjectCommand: ColumnValues returns multiple unique columns", job, this, null);
						}

						if (indexedColumnNames.Count > 0 || otherColumnNames.Count > 0)
						{
							throw CreateBOThreadException ("GetBusinessObjectCommand: ColumnValues returns one unique column and some other columns", job, this, null);
						}

						string uniqueColumnName = (string) uniqueColumnNames[0];

						result = GetBusinessObject (job, uniqueColumnName, columnValues[uniqueColumnName]);
					}
					else if (indexedColumnNames.Count == 1)
					{
						string indexedColumnName = (string) indexedColumnNames[0];

						// With one indexed column, the result is the first indexed candidate whose
						// other columns all match by object.Equals.
						foreach (BusinessObject candidate in GetBusinessObjects (job, indexedColumnName, columnValues[indexedColumnName]))
						{
							result = candidate;

							foreach (string otherColumnName in otherColumnNames)
							{
								if (!object.Equals (columnValues[otherColumnName], candidate.GetColumnValue (otherColumnName)))
								{
									result = null;
									break;
								}
							}

							if (result != null)
							{
								break;
							}
						}
					}
					else
					{
						// With several indexed columns, each index's candidate list is fetched,
						// and the shortest one drives the loop. For example, with 3 candidates
						// under A and 50 under B, only the 3 are tried and each is binary searched
						// in B's list.
						Hashtable candidatesByColumn = new Hashtable (indexedColumnNames.Count);
						string smallestColumnName = null;

						foreach (string indexedColumnName in indexedColumnNames)
						{
							ArrayList candidates = GetBusinessObjects (job, indexedColumnName, columnValues[indexedColumnName]);

							// The strict less-than keeps the earlier column on a tie.
							if (smallestColumnName == null || candidates.Count < ((ArrayList) candidatesByColumn[smallestColumnName]).Count)
							{
								smallestColumnName = indexedColumnName;
							}

							candidatesByColumn[indexedColumnName] = candidates;
						}

						ArrayList candidateColumnNames = new ArrayList (candidatesByColumn.Keys);

						candidateColumnNames.Sort ();

						foreach (BusinessObject candidate in (ArrayList) candidatesByColumn[smallestColumnName])
						{
							result = candidate;

							foreach (string candidateColumnName in candidateColumnNames)
							{
								if (!candidateColumnName.Equals (smallestColumnName))
								{
									// Sorted lookup columns are searched with default ordering and
									// others with the UID comparer. This assumes each candidate
									// list is sorted the same way.
									IComparer comparer = IsSortedLookupColumn (candidateColumnName) ? null : mUidComparer;

									if (((ArrayList) candidatesByColumn[candidateColumnName]).BinarySearch (result, comparer) < 0)
									{
										result = null;
										break;
									}
								}
							}

							if (result != null)
							{
								foreach (string otherColumnName in otherColumnNames)
								{
									if (!object.Equals (columnValues[otherColumnName], result.GetColumnValue (otherColumnName)))
									{
										result = null;
										break;
									}
								}

								if (result != null)
								{
									break;
								}
							}
						}
					}
				}
				else
				{
					// With no indexed column, every object of the job is scanned until one matches
					// all values.
					ArrayList columnNames = new ArrayList (columnValues.Keys);

					columnNames.Sort ();

					foreach (BusinessObject candidate in GetBusinessObjects (job))
					{
						result = candidate;

						foreach (string columnName in columnNames)
						{
							if (!object.Equals (columnValues[columnName], candidate.GetColumnValue (columnName)))
							{
								result = null;
								break;
							}
						}

						if (result != null)
						{
							break;
						}
					}
				}
			}

			return result;
		}

		protected internal BusinessObject GetBusinessObject (Job job, string uniqueDescriptor)
		{
			BusinessObject businessObject = null;
			// Returns null when the factory has no unique descriptor column.
			ColumnInfo descriptorInfo = UniqueDescriptorColumnInfo;

			if (descriptorInfo != null)
			{
				// A multicolumn unique value is unique only together with other columns, so the
				// first object holding this value is taken.
				if (descriptorInfo.IsMulticolumnUniqueField)
				{
					ArrayList businessObjects = GetBusinessObjects (job, descriptorInfo.mColumnName, uniqueDescriptor);

					if (businessObjects != null && businessObjects.Count > 0)
					{
						businessObject = (BusinessObject) businessObjects[0];
					}
				}
				else
				{
					businessObject = GetBusinessObject (job, descriptorInfo.mColumnName, (object) uniqueDescriptor);
				}
			}

			return businessObject;
		}

		public string GetBaseColumnName (string indexedColumnName, out int index)
		{
			// Splits an indexed column name at '@'. The text after it must parse as an integer, or
			// int.Parse throws. The result also drops the name's first character: for xAmount@3 it
			// returns Amount and index 3. A name without '@' comes back unchanged with index -1.
			int separatorIndex = indexedColumnName.IndexOf ("@");

			if (separatorIndex >= 0)
			{
				index = int.Parse (indexedColumnName.Substring (separatorIndex + 1));

				return indexedColumnName.Substring (1, separatorIndex - 1);
			}

			index = -1;

			return indexedColumnName;
		}

		public string GetCaption (string columnName)
		{
			return GetCaption ((Job) null, columnName);
		}

		public virtual string GetCaption (Job job, string columnName)
		{
			// The column must be registered, since a null info would be dereferenced.
			ColumnInfo info = GetColumnInfo (columnName);
			string caption = info.mCaption;

			// For indexed columns the caption comes from the base name and index rather than the
			// stored caption.
			if (info.mIndex > -1)
			{
				int index;
				string baseColumnName = GetBaseColumnName (columnName, out index);

				return GetCaption (job, baseColumnName, index);
			}

			return caption;
		}

		public virtual string GetCaption (Job job, string baseColumnName, int index)
		{
			// The default appends the index to the base name, so Amount with index 3 gives
			// Amount3.
			return baseColumnName + index.ToString ();
		}

		public Guid CurrentCreatedObjectRequestID
		{
			get { return mCurrentCreatedObjectRequestID; }
		}

		public List<BusinessObject> CurrentCreatedObjects
		{
			get { return mCurrentCreatedObjects; }
		}

		internal TalvoNix.NetworkServices.Common.IRequest CurrentUndoColumnChangeRequest
		{
			get { return mCurrentUndoColumnChangeRequest; }
		}

		internal void ClearCurrentRequestUndoInfo ()
		{
			// Clears the undo tracking so it describes only the latest insert or column-change
			// request; both entry points call this first.
			mCurrentCreatedObjectRequestID  = Guid.Empty;
			mCurrentCreatedObjects          = null;
			mCurrentUndoColumnChangeRequest = null;
		}

		protected virtual object ConvertColumnValue (IFormatProvider currencyFormatProvider, ColumnInfo info, object proposedValue, out string conversionError)
		{
			return info.ConvertColumnValue (currencyFormatProvider, proposedValue, out conversionError);
		}

		public List<BusinessObject> InsertNewObjects (Job job, ArrayList defaultParents, string columnName, object proposedValue, bool suppressPostCreateBusinessObjects = false)
		{
			ClearCurrentRequestUndoInfo ();

			List<BusinessObject> createdObjects = null;
			ColumnInfo info = null;

			if (columnName != null)
			{
				info = GetColumnInfo (columnName);

				IFormatProvider currencyFormatProvider = null;

				// The currency format provider is used only for columns flagged currency-format,
				// built from the job's displayed currency.
				if (info != null && IsCurrencyFormatColumn (info))
				{
					currencyFormatProvider = CurrencyUtils.CreateCurrencyFormatProvider (job.DisplayedCurrency);
				}

				string conversionError;

				// A null info reaches ConvertColumnValue, whose base implementation dereferences
				// it. So, unless overridden, a given column name must be registered.
				proposedValue = ConvertColumnValue (currencyFormatProvider, info, proposedValue, out conversionError);

				ValidatePredefinedValue (columnName, ref proposedValue);
			}

			bool aborted = false;

			if (!IsBusinessObjectThread)
			{
				// The subclass hook runs only off the business-object thread. It may create the
				// objects itself or abort, and in either case no work is requested.
				createdObjects = PreCreateBusinessObjects (job, defaultParents, columnName, ref proposedValue, out aborted);
			}

			if (createdObjects == null && !aborted)
			{
				string taskName = GetCreationTaskName (job, defaultParents, columnName, info, proposedValue);

				object parents = defaultParents;

				if (parents == null)
				{
					parents = typeof (ArrayList);
				}

				BusinessObject createdObject = null;

				if (columnName == null)
				{
					// Creation runs through RequestWork by method name. Without a column the
					// default creation method is used; otherwise the column and converted value
					// are passed along.
					createdObject = (BusinessObject) RequestWork (new Job[] {job}, this, "CreateDefaultBusinessObject", true, IsLocalOnly, taskName, new object[] {job, parents});
				}
				else
				{
					createdObject = (BusinessObject) RequestWork (new Job[] {job}, this, "CreateBusinessObject", true, IsLocalOnly, taskName, new object[] {job, typeof (object[]), parents, columnName, proposedValue ?? typeof (object)});
				}

				// A null result from the work request leaves the returned list null and skips the
				// post-create hook.
				if (createdObject != null)
				{
					createdObjects = new List<BusinessObject> ();
					createdObjects.Add (createdObject);
				}
			}

			if (!suppressPostCreateBusinessObjects && createdObjects != null)
			{
				PostCreateBusinessObjects (createdObjects);
			}

			// The list is recorded even when null, so CurrentCreatedObjects always reflects this
			// call.
			mCurrentCreatedObjects = createdObjects;

			return createdObjects;
		}

		protected virtual void PostCreateBusinessObjects (IEnumerable<BusinessObject> createdObjects)
		{
		}

		private string GetCreationTaskName (Job job, ArrayList defaultParents, string columnName, ColumnInfo info, object proposedValue)
		{
			string target = ToString ();

			// The log target is the single parent when exactly one is given; otherwise it is the
			// factory itself.
			if (defaultParents != null && defaultParents.Count == 1)
			{
				target = defaultParents[0].ToString ();
			}

			if (columnName == null)
			{
				return ConstructFormattedLogEntry (target, "Created " + ToString (), (string) null, (object) null, (object) null, (string) null);
			}

			string caption = columnName;
			object displayValue = proposedValue;
			string formatString = null;
			IFormatProvider formatProvider = null;

			if (info != null)
			{
				caption = info.CleanCaption;

				// For a lookup column holding a UID, the logged value becomes the looked-up
				// object's text. The lookup uses the library job when the column says so,
				// otherwise the given job. If the object is not found, the raw UID is logged.
				if (info.Factory != null && proposedValue is Guid)
				{
					Job lookupJob = info.UseLibraryJobInPickRegister ? JobFactory.LibraryJob : job;

					if (lookupJob != null)
					{
						BusinessObject lookupObject = info.Factory.GetBusinessObject (lookupJob, (Guid) proposedValue);

						if (lookupObject != null)
						{
							if (string.IsNullOrEmpty (info.LookupDisplayMember))
							{
								displayValue = lookupObject.ToString ();
							}
							else
							{
								displayValue = lookupObject.GetDisplayColumnValue (info.LookupDisplayMember);
							}
						}
					}
				}

				// Formatable columns get a format string from the column's precision, field format
				// and the job's displayed currency.
				if (info.IsFormatable)
				{
					ICurrency currency = job.DisplayedCurrency;

					formatString = DecimalPrecisionController.GetFormatString (info.DecimalPrecision, info.FieldFormat, currency, out formatProvider);
				}
			}

			return ConstructFormattedLogEntry (target, "Created " + ToString (), caption, (object) null, displayValue, (string) null, formatProvider, formatString);
		}

		protected virtual List<BusinessObject> PreCreateBusinessObjects (Job job, ArrayList defaultParents, string columnName, ref object proposedValue, out bool aborted)
		{
			// The base hook creates nothing and does not abort, so InsertNewObjects always falls
			// through to RequestWork.
			aborted = false;

			return null;
		}

		public static void SuppressColumnChangeValidationDisplay ()
		{
			// The suppression flag and validation result are static, shared by every factory.
			// While suppressed, ProcessDataColumnEvent does not display validation results.
			mSuppressColumnChangeValidationDisplay = true;
		}

		public static void DisplayColumnChangeValidationResult ()
		{
			// Lifts suppression, shows whatever the shared result holds, then clears its errors.
			mSuppressColumnChangeValidationDisplay = false;

			DisplayColumnChangeValidationResult (mColumnChangeValidationResult);

			mColumnChangeValidationResult.ClearErrors ();
		}

		public static void DisplayColumnChangeValidationResult (ValidationResult validationResult)
		{
			// Errors are shown only when the result contains some and user interaction is allowed.
			if (validationResult.ContainsErrors && UIHelper.IsUserInteractionAllowed)
			{
				ErrorHandler.Instance.ShowValidationError (validationResult);
			}
		}

		public virtual bool AlwaysRequestColumnChange (ColumnInfo columnInfo)
		{
			return false;
		}

		private void ProcessDataColumnEventList ()
		{
			lock (mProcessDataColumnEventList.SyncRoot)
			{
				// Runs on the GUI thread through BeginInvoke. The invoked flag is reset before
				// draining, so entries queued after this point schedule a new drain.
				mIsProcessDataColumnEventListInvoked = false;

				while (mProcessDataColumnEventList.Count > 0)
				{
					// Entries are replayed first in, first out. The outputs of each replayed call
					// are discarded.
					object [] columnEventParams = (object []) mProcessDataColumnEventList [0];

					mProcessDataColumnEventList.RemoveAt (0);

					ArrayList businessObjects     = (ArrayList) columnEventParams [0];
					string    columnName          = (string) columnEventParams [1];
					object    proposedValue       = columnEventParams [2];
					InputSource inputSource = (InputSource) columnEventParams [3];

					bool changeWasRequested;

					this.ProcessDataColumnEvent (businessObjects, columnName, proposedValue, inputSource, out changeWasRequested);
				}
			}
		}

		public TalvoNix.NetworkServices.Common.IRequest ProcessDataColumnEvent (BusinessObject businessObject, string columnName, object proposedValue, InputSource inputSource, out bool changeWasRequested)
		{
			bool isValueDifferent;

			// Convenience overloads wrap a single object in a list or drop the isValueDifferent
			// output.
			return ProcessDataColumnEvent (businessObject, columnName, proposedValue, inputSource, out changeWasRequested, out isValueDifferent);
		}

		public TalvoNix.NetworkServices.Common.IRequest ProcessDataColumnEvent (BusinessObject businessObject, string columnName, object proposedValue, InputSource inputSource, out bool changeWasRequested, out bool isValueDifferent)
		{
			ArrayList businessObjects = new ArrayList ();

			businessObjects.Add (businessObject);

			return ProcessDataColumnEvent (businessObjects, columnName, proposedValue, inputSource, out changeWasRequested, out isValueDifferent);
		}

		public TalvoNix.NetworkServices.Common.IRequest ProcessDataColumnEvent (ArrayList businessObjects, string columnName, object proposedValue, InputSource inputSource, out bool changeWasRequested)
		{
			bool isValueDifferent;

			return ProcessDataColumnEvent (businessObjects, columnName, proposedValue, inputSource, out changeWasRequested, out isValueDifferent);
		}

		private TalvoNix.NetworkServices.Common.IRequest ProcessDataColumnEvent (ArrayList businessObjects, string columnName, object proposedValue, InputSource inputSource, out bool changeWasRequested, out bool isValueDifferent)
		{
			// Off the GUI thread the call is queued and a drain is scheduled only if none is
			// pending. The caller gets null and both outputs false, since the real work happens
			// later.
			if (GuiThreadInvoker.InvokeRequired)
			{
				changeWasRequested = false;
				isValueDifferent   = false;

				lock (mProcessDataColumnEventList.SyncRoot)
				{
					mProcessDataColumnEventList.Add (new object [] {businessObjects, columnName, proposedValue, inputSource, changeWasRequested});
				}

				if (!mIsProcessDataColumnEventListInvoked)
				{
					mIsProcessDataColumnEventListInvoked = true;

					GuiThreadInvoker.BeginInvoke (mProcessDataColumnEventListHandler);
				}

				return null;
			}

			ClearCurrentRequestUndoInfo ();

			// The request is kept as the current undo request. The validation result is written
			// into the shared static result by reference.
			mCurrentUndoColumnChangeRequest = ProcessDataColumnEventInternal (businessObjects, columnName, proposedValue, inputSource, out changeWasRequested, out isValueDifferent, ref mColumnChangeValidationResult);
			
			if (!mSuppressColumnChangeValidationDisplay)
			{
				DisplayColumnChangeValidationResult ();
			}
			
			return mCurrentUndoColumnChangeRequest;
		}
		#endregion
	}

}
