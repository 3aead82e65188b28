using System;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Text;
using System.Windows.Forms;

using TalvoNix.DataAccess;
using TalvoNix.JobServices.GUI;
using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// Base class for factories responsible for loading, storing, synching, and managing 
	/// a particular type of BusinessObject.  Classes derived from this class should 
	/// individually be singletons.  It cannot, however, be marked as such here in the 
	/// base class as a static instance for one derived class would be non-null when 
	/// referenced with the context of this class.  This object is threadsafe, including 
	/// initial loads of the entire data to be managed.  An object cannot be removed while 
	/// someone else has a lock, however.  One must outsecure an operation to control any 
	/// waiting to work with the same object.
	/// </summary>
	// Not IDisposable because once GC()'d we are screwed, and it will not
	// get GC()'ed until the parent JobFactory or job server gets GC()'ed.
	public abstract partial class BusinessObjectFactory : IComparable, ICaptionProvider
	{
		private void ReloadCaptionsGUI(GridControlEx grid, string specificColumnName)
		{
			// The grid may be disposed before a queued caption reload runs. In that case the
			// reload does nothing.
			if (!grid.IsDisposed)
			{
				IList<GridViewEx> gridViews = GetGridViewsToReloadCaptions(grid);
				foreach (GridViewEx gridView in gridViews)
				{
					DevExpress.XtraGrid.Columns.GridColumn[] gridColumns = null;

					// A null column name reloads every column. An unknown name reloads none in
					// that view.
					if (specificColumnName == null)
					{
						gridColumns = gridView.Columns.Cast<DevExpress.XtraGrid.Columns.GridColumn>().ToArray();
					}
					else
					{
						DevExpress.XtraGrid.Columns.GridColumn gridColumn = gridView.Columns[specificColumnName];

						if (gridColumn != null)
						{
							gridColumns = new[] { gridColumn };
						}
					}

					if (gridColumns != null)
					{
						foreach (DevExpress.XtraGrid.Columns.GridColumn gridColumn in gridColumns)
						{
							ColumnInfo columnInfo = GetColumnInfo(gridColumn.FieldName);

							// Dynamic captions are skipped, which leaves whatever caption is
							// currently set on those columns.
							if (columnInfo != null && !columnInfo.IsCaptionDynamic)
							{
								gridColumn.Caption = columnInfo.mCaption;
							}
						}

						// With automatic header height enabled, the header does not need an
						// explicit refresh after caption changes.
						if (gridView.OptionsView.ColumnHeaderAutoHeight != DevExpress.Utils.DefaultBoolean.True)
						{
							gridView.RefreshColumnHeaderHeight();
						}
					}
				}

				grid.RefreshCaptions();
			}
		}

		protected virtual System.Collections.Generic.IList<GridViewEx> GetGridViewsToReloadCaptions(GridControlEx grid)
		{
			List<GridViewEx> gridViews = new List<GridViewEx>();
			foreach (GridViewEx gridView in grid.Views)
			{
				// Only views bound to this factory are included. Detail views are matched by child
				// table name instead.
				if (gridView.DataSource is IHDObjectView && ((IHDObjectView)gridView.DataSource).Factory == this)
				{
					gridViews.Add(gridView);
				}
			}

			// Handle detail views
			for (int index = 0; index < grid.DetailViewCount; index++)
			{
				if (grid.GetDataSourceRelation(index).ChildTableName == mTableName)
				{
					gridViews.Add(grid.GetDetailView(index));
				}
			}

			return gridViews;
		}

		/// <summary>
		/// Constructor for the business object factory class.  It formats the object list, 
		/// sets the various data members on which it relies, and registers itself with the 
		/// BusinessObjectManager class.
		/// </summary>
		protected void Init(BusinessObject prototypeInstance, string tableName)
		{
			mTableName = tableName;

			// Uses the immediate base type, not this type. When a concrete factory derives from
			// another concrete factory, BaseTableName comes from that parent factory's table. The
			// parent is reached through a public static parameterless GetFactory found by
			// reflection, which must exist or this line throws.
			Type derivedClassType = GetType().BaseType;
			Type baseClassType = typeof(BusinessObjectFactory);
			// We cannot assume that a derived class is the child of the BusinessObjectFactory class,
			// as all current derived factories are... however some factories such as ScheduleCalendarActivityFactory
			// are derived from classes that are derived from the BusinessObjectFactory class.
			if (derivedClassType != baseClassType && !derivedClassType.IsAbstract)
			{
				BusinessObjectFactory derivedFactoryClassInstance = (BusinessObjectFactory) derivedClassType.GetMethod("GetFactory").Invoke(null, null);
				mBaseTableName = derivedFactoryClassInstance.TableName;
			}
			else
			{
				// Factories derived directly from this class, or from an abstract intermediate,
				// act as their own base table.
				mBaseTableName = mTableName;
			}

			mPrototypeInstance = prototypeInstance;

			// Cache the type of object this factory handles.
			mBusinessObjectType = prototypeInstance.GetType();

			// Both delegates are created once here, so later code reuses the same instances.
			mProcessDataColumnEventListHandler = new ProcessDataColumnEventListHandler(ProcessDataColumnEventList);
			mReloadCaptionsEventHandler = new ReloadCaptionsEventHandler(ReloadCaptionsGUI);

			#region Setup database-driven columns

			List<ColumnInfo> uniqueColumns = new List<ColumnInfo>();
			List<ColumnInfo> nonNullColumns = new List<ColumnInfo>();
			List<ColumnInfo> nonCloneableColumns = new List<ColumnInfo>();
			List<ColumnInfo> dateTimeColumns = new List<ColumnInfo>();

			foreach (PropertyInfo propertyInfo in mBusinessObjectType.GetProperties())
			{
				object[] allAttributes = propertyInfo.GetCustomAttributes(true);

				foreach (System.Attribute attribute in allAttributes)
				{
					DatabaseColumn databaseColumnAttribute = attribute as DatabaseColumn;
					ViewDependentColumn viewDependentColumnAttribute = attribute as ViewDependentColumn;

					if (databaseColumnAttribute != null)
					{
						int numberOfIndices = databaseColumnAttribute.NumberOfIndices;
						if (numberOfIndices > 0)
						{
							float humanReadableIndex = databaseColumnAttribute.HumanReadableIndex;
							// A negative HumanReadableIndex means it was not set, and the
							// per-index offsets below are skipped.
							Boolean humanReadableIndexSet = humanReadableIndex >= 0f; //Either it was set to one or more of the indices (which will create the item's below) or it was set to zero

							// The prototype's property value must be non-null here. Its runtime
							// type must expose an int indexer ("Item"), which ColumnInfo uses to
							// reach each slot.
							PropertyInfo indexerPropertyInfo = propertyInfo.GetValue(prototypeInstance, null).GetType().GetProperty("Item", new Type[] { typeof(int) });

							for (int loopCount = 0; loopCount < numberOfIndices; loopCount++)
							{
								// Indexed columns get the attribute's name plus the slot number,
								// so "Cost" with three indices yields "Cost0", "Cost1" and
								// "Cost2".
								string columnName = new StringBuilder(databaseColumnAttribute.ColumnName).Append(loopCount).ToString();
								if (humanReadableIndexSet)
								{
									// The shared attribute instance is mutated before each
									// ColumnInfo is built, so ColumnInfo must read
									// HumanReadableIndex at construction. For a base of 2.0, the
									// slots get 2.000, 2.001 and 2.002, which keeps them together
									// and in order.
									databaseColumnAttribute.HumanReadableIndex = humanReadableIndex + (loopCount * 0.001f);
								}
								ColumnInfo columnInfo = new ColumnInfo(this, columnName, databaseColumnAttribute, propertyInfo, indexerPropertyInfo, loopCount);

								mColumns.Add(columnName, columnInfo);
							}
						}
						else
						{
							ColumnInfo columnInfo = new ColumnInfo(this, databaseColumnAttribute, propertyInfo);
							try
							{
								// A duplicate column name is logged, not thrown, and the first
								// ColumnInfo registered under that name is kept.
								mColumns.Add(columnInfo.mColumnName, columnInfo);
							}
							catch (System.ArgumentException e)
							{
								object[] args = { tableName, prototypeInstance.GetType().FullName, columnInfo.mColumnName, e };
								string message = "TableName={0}   ***   BusinessObjectType={1}   ***   columnInfo.mColumnName={2}" + Environment.NewLine + "{3}";
								LogManager.Log(Level.Error, message, args);
							}
						}


						// Key fields are left out of the unique list. Because of the else, a
						// unique column is never also put in the non-null list.
						if (databaseColumnAttribute.IsUnique && !databaseColumnAttribute.IsKeyField)
						{
							uniqueColumns.Add(GetColumnInfo(databaseColumnAttribute.ColumnName));
						}
						else if (!databaseColumnAttribute.IsNullAllowed)
						{
							nonNullColumns.Add(GetColumnInfo(databaseColumnAttribute.ColumnName));
						}

						if (!databaseColumnAttribute.IsCloneable)
						{
							nonCloneableColumns.Add(GetColumnInfo(databaseColumnAttribute.ColumnName));
						}

						if (databaseColumnAttribute.Type == SqlDbType.DateTime)
						{
							dateTimeColumns.Add(GetColumnInfo(databaseColumnAttribute.ColumnName));
						}

						if (databaseColumnAttribute.EnablingProperty != null)
						{
							AddEnablingDependency(databaseColumnAttribute.EnablingProperty, databaseColumnAttribute.ColumnName);
						}
					}
					else if (viewDependentColumnAttribute != null)
					{
						CreateViewDependentColumns(viewDependentColumnAttribute);
					}
				}
			}

			mUniqueColumnInfos = uniqueColumns.ToArray();
			mNonNullColumnInfos = nonNullColumns.ToArray();
			mNonCloneableColumnInfos = nonCloneableColumns.ToArray();
			mDateTimeColumnInfos = dateTimeColumns.ToArray();

			#endregion

			#region Setup database- and object-driven columns

			MethodInfo[] methodInfos = mBusinessObjectType.GetMethods();
			foreach (MethodInfo methodInfo in methodInfos)
			{
				// IndexOf matches "Get" anywhere in the method name, not only as a prefix.
				if (methodInfo.Name.IndexOf("Get") >= 0)
				{
					object[] allAttributes = methodInfo.GetCustomAttributes(true);

					foreach (System.Attribute attribute in allAttributes)
					{
						DatabaseColumn databaseColumnAttribute = attribute as DatabaseColumn;
						ViewDependentColumn viewDependentColumnAttribute = attribute as ViewDependentColumn;

						if (databaseColumnAttribute != null)
						{
							float humanReadableIndex = databaseColumnAttribute.HumanReadableIndex;
							Boolean humanReadableIndexSet = humanReadableIndex >= 0f; //Either it was set to one or more of the indices (which will create the item's below) or it was set to zero

							// Find the corresponding "Set" method.
							MethodInfo correspondingSetterMethodInfo = null;
							for (int loopCount = 0; loopCount < methodInfos.Length && correspondingSetterMethodInfo == null; loopCount++)
							{
								// The setter is the method whose name, with "Set" replaced by
								// "Get", equals the getter's name and which takes exactly two
								// parameters. The first match wins.
								if (methodInfos[loopCount].Name.IndexOf("Set") >= 0
									&& methodInfos[loopCount].Name.Replace("Set", "Get").Equals(methodInfo.Name)
									&& methodInfos[loopCount].GetParameters().Length == 2
									)
								{
									correspondingSetterMethodInfo = methodInfos[loopCount];
								}
							}

							// Only columns marked read-only may lack a setter. Any other getter
							// without one stops initialization.
							if (correspondingSetterMethodInfo == null && !databaseColumnAttribute.IsReadOnly)
							{
								throw new ApplicationException(string.Format("Database access method {0} has no corresponding SetXXX method.", methodInfo.Name));
							}

							int numberOfIndices = databaseColumnAttribute.NumberOfIndices;

							if (numberOfIndices > 0)
							{
								for (int loopCount = 0; loopCount < numberOfIndices; loopCount++)
								{
									// Add each column.
									string columnName = new StringBuilder(databaseColumnAttribute.ColumnName).Append(loopCount).ToString();

									if (humanReadableIndexSet)
									{
										databaseColumnAttribute.HumanReadableIndex = humanReadableIndex + (loopCount * 0.001f);
									}
									ColumnInfo columnInfo = new ColumnInfo(this, columnName, databaseColumnAttribute, methodInfo, correspondingSetterMethodInfo, loopCount);

									// This method will throw an exception for a duplicate column name.
									mColumns.Add(columnInfo.mColumnName, columnInfo);
								}
							}
							else
							{
								// Add a single column.
								ColumnInfo columnInfo = new ColumnInfo(this, databaseColumnAttribute.ColumnName, databaseColumnAttribute, methodInfo, correspondingSetterMethodInfo, -1);

								// This method will throw an exception for a duplicate column name.
								mColumns.Add(columnInfo.mColumnName, columnInfo);
							}
						}
						else if (viewDependentColumnAttribute != null)
						{
							CreateViewDependentColumns(viewDependentColumnAttribute);
						}
					}
				}
			}

			// Runs after all property and method columns exist and before the column lists below
			// are built, so those lists reflect it.
			HideUnavailableColumns();

			#endregion

			#region Setup common column lists

			ColumnInfo[] allColumnInfos = ColumnInfos;
			List<ColumnInfo> databaseCommandColumns = new List<ColumnInfo>();
			List<ColumnInfo> nonDatabaseCommandColumns = new List<ColumnInfo>();
			List<ColumnInfo> unitOfMeasureDependentColumnInfos = new List<ColumnInfo>();
			List<ColumnInfo> currencyDependentColumnInfos = new List<ColumnInfo>();
			List<ColumnInfo> uomCurrViewDependentColumnInfos = new List<ColumnInfo>();


			// Each flag is reset before it is set again, so a column's flags depend only on its
			// current ViewDependentColumn entry.
			foreach (ColumnInfo columnInfo in allColumnInfos)
			{
				columnInfo.ReloadCaption();
				columnInfo.mIsUnitOfMeasureDependentColumn = false;
				columnInfo.mIsCurrencyDependentColumn = false;
				columnInfo.mIsUnitValue = false;
				columnInfo.mIsViewDependentValue = false;

				if (columnInfo.IsDelta)
				{
					mHasDeltaObjects = true;
				}

				if (columnInfo.IsIncludedInSqlCommands)
				{
					databaseCommandColumns.Add(columnInfo);
				}
				else
				{
					nonDatabaseCommandColumns.Add(columnInfo);
				}

				// A column is either the unit-of-measure column, the currency column, or a
				// candidate for view dependence, never more than one. If several columns qualify,
				// the last one seen is kept.
				if (columnInfo.IsUnitOfMeasureColumn)
				{
					mUnitOfMeasureColumnInfo = columnInfo;
					mIsUnitOfMeasureAware = true;
				}
				else if (columnInfo.IsCurrencyColumn)
				{
					mCurrencyColumnInfo = columnInfo;
					mIsCurrencyAware = true;
				}
				else
				{
					ViewDependentColumn viewDependentAttribute = GetViewDependentColumn(columnInfo.mColumnName);
					if (viewDependentAttribute != null)
					{
						// Dependency is a flag set, so a column can depend on both unit of measure
						// and currency.
						if ((viewDependentAttribute.Dependency & ViewDependency.UnitOfMeasure) > 0)
						{
							columnInfo.mIsUnitOfMeasureDependentColumn = true;
							mIsUnitOfMeasureAware = true;
							unitOfMeasureDependentColumnInfos.Add(columnInfo);
						}
						if ((viewDependentAttribute.Dependency & ViewDependency.Currency) > 0)
						{
							columnInfo.mIsCurrencyDependentColumn = true;
							// Currency-dependent columns are always formatted as currency,
							// whatever their attribute says.
							columnInfo.FieldFormat = FieldFormat.Currency;
							mIsCurrencyAware = true;
							currencyDependentColumnInfos.Add(columnInfo);
						}

						columnInfo.mIsUnitValue = viewDependentAttribute.IsUnitValue;

						// Only columns whose property or getter type implements
						// IViewDependentValue go into the view-dependent list, and it is their
						// indices that are cached below.
						if ((columnInfo.mPropertyInfo != null && columnInfo.mPropertyInfo.PropertyType.GetInterface(typeof(IViewDependentValue).Name) != null) ||
							(columnInfo.mGetMethodInfo != null && columnInfo.mGetMethodInfo.ReturnType.GetInterface(typeof(IViewDependentValue).Name) != null))
						{
							columnInfo.mIsViewDependentValue = true;
							uomCurrViewDependentColumnInfos.Add(columnInfo);
						}
					}
				}
			}

			mDatabaseCommandColumnInfos = databaseCommandColumns.ToArray();
			mNonDatabaseCommandColumnInfos = nonDatabaseCommandColumns.ToArray();

			mUnitOfMeasureDependentColumnInfos = unitOfMeasureDependentColumnInfos.ToArray();
			mCurrencyDependentColumnInfos = currencyDependentColumnInfos.ToArray();
			mViewDependentColumnInfos = uomCurrViewDependentColumnInfos.ToArray();

			#endregion

			// PostInit runs before value indices are assigned, so any column a derived class adds
			// there still gets an index.
			PostInit();

			// Ensure column value indices occur only once in the database command columns, but stretch to all columns
			foreach (ColumnInfo columnInfo in mDatabaseCommandColumnInfos)
			{
				// Database command columns are numbered first, which gives them a contiguous range
				// starting at 0 that matches the order of the SQL command columns.
				mColumnValueIndices[columnInfo.mColumnName] = (columnInfo.mColumnIndex = mColumnValueIndices.Count);
			}

			// Columns that ColumnExists does not report get the next indices after the database
			// command columns, so every column ends up with a value slot.
			foreach (ColumnInfo columnInfo in ColumnInfos)
			{
				if (!ColumnExists(columnInfo.mColumnName))
				{
					mColumnValueIndices[columnInfo.mColumnName] = (columnInfo.mColumnIndex = mColumnValueIndices.Count);
				}
			}

			// This is the reverse map from slot index to column name. It is filled from the index
			// table, so its length equals the number of distinct column names.
			mColumnValueNames = new string[mColumnValueIndices.Count];
			foreach (DictionaryEntry de in mColumnValueIndices)
			{
				mColumnValueNames[(int) de.Value] = (string) de.Key;
			}

			// Both comparers order by the key column. They are used to sort a job's instances.
			mUidComparer = new FastBusinessObjectFieldComparer(this, KeyColumnName);
			mTypedUidComparer = new FastBusinessObjectFieldComparer<BusinessObject>(this, KeyColumnName);


			mViewDependentColumnIndices = new int[mViewDependentColumnInfos.Length];
			for (int loopCount = 0; loopCount < mViewDependentColumnInfos.Length; loopCount++)
			{
				// Caches each view-dependent column's slot so that later refreshes avoid
				// dictionary lookups.
				mViewDependentColumnIndices[loopCount] = (int) mColumnValueIndices[mViewDependentColumnInfos[loopCount].mColumnName];
			}

			// This needs mColumnValueIndices to be complete, so it must stay after the index
			// assignment above.
			CacheColumnIndices();
			BuildSqlCommandTexts();

			// The standard collection is used only to look up descriptors by property name. It is
			// then replaced by one that holds only column-backed descriptors.
			mPropertyDescriptorCollection = TypeDescriptor.GetProperties(prototypeInstance);
			var propertyDescriptors = new ArrayList();
			foreach (ColumnInfo columnInfo in mColumns.Values)
			{
				if (columnInfo.mPropertyInfo != null)
				{
					PropertyDescriptor standardPropertyDescriptor = mPropertyDescriptorCollection[columnInfo.mPropertyInfo.Name];
					if (standardPropertyDescriptor != null)
					{
						var propertyDescriptor = new BusinessObjectPropertyDescriptor(standardPropertyDescriptor, columnInfo, mBusinessObjectType);
						propertyDescriptors.Add(propertyDescriptor);
					}
				}
				else if (columnInfo.mGetMethodInfo != null)
				{
					// Method-based columns have no standard descriptor, so one is synthesized from
					// the column name.
					var propertyDescriptor = new BusinessObjectPropertyDescriptor(new MethodDescriptor(columnInfo.mColumnName), columnInfo, mBusinessObjectType);
					propertyDescriptors.Add(propertyDescriptor);
				}
			}
			mPropertyDescriptorCollection = null;
			mPropertyDescriptorCollection = new PropertyDescriptorCollection((PropertyDescriptor[]) propertyDescriptors.ToArray(typeof(PropertyDescriptor)));

			mActionConsumer = CreateActionConsumer();

			// Registration comes last, so the manager only ever sees a fully built factory.
			BusinessObjectManager.Instance.RegisterFactory(this);
		}

        public void AddVirtualColumns(BusinessObjectFactory sourceFactory, Func<object, object> getSourceObject, params string[] excludeColumnNames)
        {
            PropertyDescriptorCollection collection = sourceFactory.PropertyDescriptors;

            foreach (PropertyDescriptor propertyDescriptor in collection)
            {
                string sourcePropertyName = propertyDescriptor.Name;

                // A null exclusion list means every source property is mirrored.
                if (excludeColumnNames == null || !excludeColumnNames.Contains(sourcePropertyName))
                {
                    // The name may change depending on whether this factory already has a column
                    // of the same name, as decided by CustomPropertyDescriptor.
                    string customPropertyName = GetCustomPropertyName(sourcePropertyName);
                    CustomPropertyDescriptor cpd = new CustomPropertyDescriptor(customPropertyName, propertyDescriptor.DisplayName, propertyDescriptor.PropertyType, BusinessObjectType, GetCustomPropertyValue, null, getSourceObject, null, null);
                    PropertyDescriptors.Add(cpd);
                }
            }
        }

		public void AddCustomColumns(CustomPropertyDescriptor[] customPropertyDescriptors)
		{
			foreach (CustomPropertyDescriptor customPropertyDescriptor in customPropertyDescriptors)
			{
				PropertyDescriptors.Add(customPropertyDescriptor);
			}
		}

		protected virtual string GetCustomPropertyName(string sourcePropertyName)
		{
			bool hasColumnInfo = GetColumnInfo(sourcePropertyName) != null;
			return CustomPropertyDescriptor.GetCustomPropertyName(sourcePropertyName, hasColumnInfo);
		}

		private static object GetCustomPropertyValue(CustomPropertyDescriptor sender, object component)
		{
			object value = null;

			// The component for the valid choice combo box is now a DataTable.PrimaryKeysRow, so we need to get back to the BO - using our extension method.
			BusinessObject bo = sender.GetSourceObject(component) as BusinessObject;

			// Components that do not resolve to a BusinessObject yield null.
			if (bo != null)
			{
				string columnName = sender.SourcePropertyName;

				// Guid columns show their text form rather than the display value.
				if (sender.PropertyType == typeof(Guid))
				{
					value = bo.GetColumnValueText(columnName);
				}
				else
				{
					value = bo.GetDisplayColumnValue(columnName);
				}
			}

			return value;
		}

        /// <summary>
        /// Gets a collection of properties corresponding to the columns in this factory.
        /// </summary>
        public PropertyDescriptorCollection PropertyDescriptors
		{
			get
			{
				return mPropertyDescriptorCollection;
			}
		}

		protected virtual void CacheColumnIndices()
		{
			// These columns are used so pervasively that we save their indices for performance
			mKeyColumnIndex = (int) mColumnValueIndices[KeyColumnName];
			// KeyColumnName and SaveIdColumnName must have indices. A missing entry returns null
			// from the Hashtable, and unboxing that null throws.
			mSaveIdColumnIndex = (int) mColumnValueIndices[SaveIdColumnName];

			// It is critical to save UnitOfMeasureUID's column index since it is checked very often by the FactoryEventTransmitter
			if (mColumnValueIndices.ContainsKey("UnitOfMeasureUID"))
			{
				mUnitOfMeasureColumnIndex = (int) mColumnValueIndices["UnitOfMeasureUID"];
			}
		}

		#region Abstract and Virtual members that derived classes should probably override

		protected virtual BusinessObjectFactoryActionConsumer CreateActionConsumer()
		{
			return new BusinessObjectFactoryActionConsumer(this);
		}

		public BusinessObjectFactoryActionConsumer ActionConsumer
		{
			get
			{
				return mActionConsumer;
			}
		}

		protected internal virtual void VerifyIsActionVisible(SecurityServices.Action action, bool isDetail, InterfaceFlags chosenInterface, ref bool isVisible)
		{
			// Left empty for overriding by derived classes
		}

		protected internal virtual void VerifyIsActionEnabled(SecurityServices.Action action, bool isDetail, InterfaceFlags chosenInterface, ref bool isEnabled)
		{
			// Left empty for overriding by derived classes
		}

		private void CreateViewDependentColumns(ViewDependentColumn attribute)
		{
			if (attribute != null)
			{
				int numberOfIndices = attribute.NumberOfIndices;

                // Many units colomns - Using Key
				if (numberOfIndices > 0)
				{
					for (int loopCount = 0; loopCount < numberOfIndices; loopCount++)
					{
                        // Keys follow the same name-plus-slot scheme as indexed database columns,
                        // for example "Cost0", so the lookups by column name match.
                        string keycolumnName = $@"{attribute.ColumnName}{loopCount}";

                        var viewDependentColumn = new ViewDependentColumn(keycolumnName, attribute.Dependency);
                        viewDependentColumn.IsUnitValue = attribute.IsUnitValue;
                        viewDependentColumn.NumberOfIndices = attribute.NumberOfIndices;

                        mViewDependentColumns.Add(keycolumnName, viewDependentColumn);
					}
				}
                // Single unit columns
                else
				{
                     var viewDependentColumn = new ViewDependentColumn(attribute.ColumnName, attribute.Dependency);
                     viewDependentColumn.IsUnitValue = attribute.IsUnitValue;
                     viewDependentColumn.NumberOfIndices = attribute.NumberOfIndices;
                    try
                    {
                        // Duplicate attributes on a single column are ignored, and the first entry
                        // is kept.
                        mViewDependentColumns.Add(attribute.ColumnName, viewDependentColumn);
                    }
                    catch
                    {
                        //Key already exists - caused by double attributes in single columns
                    }

                }
            }
		}

		protected virtual void PostInit()
		{
			/* Empty for derived classes to override */
		}


		#endregion

        // "Permanent stand-in data", or defaults
        public ArrayList DefaultParentBusinessObjects
        {
			get
			{
				return mDefaultParentBusinessObjects;
			}
        }

		public bool HasDeltaObjects
		{
			get
			{
				return mHasDeltaObjects;
			}
		}

		#region Virtual members for any derived class that needs to customize UI behavior

		public virtual bool HasSecurityFields
		{
			get
			{
				return false;
			}
		}

		public virtual bool HasDisplayLevels
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Determines if the Level column's menu commands will be available in the display style editor
		/// </summary>
		public virtual bool CanRemoveLevelFromDisplayStyle
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Determines if the Attention column's menu commands will be available in the display style editor
		/// </summary>
		public virtual bool CanRemoveAttentionFromDisplayStyle
		{
			get
			{
				return true;
			}
		}

		public virtual bool IsExcelLinkingAllowed
		{
			get
			{
				return true;
			}
		}

		public bool IsHyperlinkingAllowed
		{
			get
			{
				foreach (ColumnInfo columnInfo in ColumnInfos)
				{
					if (columnInfo.IsHyperlinkingAllowed)
					{
						return true;
					}
				}

				return false;
			}
		}

		public bool IsValidHyperlink(ColumnInfo info, string link)
		{
			if (info.IsCustomHyperlink)
			{
				return IsValidCustomHyperlink(info, link);
			}
			else
			{
				return Utility.IsValidHyperlink(link);
			}
		}

		public virtual bool IsValidCustomHyperlink(ColumnInfo info, string link)
		{
			return false;
		}

		public virtual void ExecuteCustomHyperlink(Form parentForm, BusinessObject bo, ColumnInfo info, string link)
		{
		}

		public virtual bool IsAccessControlAllowed
		{
			get
			{
				bool accessControlAllowed = true;

				// The checks are ordered. Static and cloud-obsolete factories never get access
				// control. A factory without a register dialog gets it only through a main
				// relation whose factory has one.
				if (this is IStaticFactory)
				{ // Static objects have no access control
					accessControlAllowed = false;
				}
				else if (IsCloudObsoleteFactory)
				{ // Cloud objects have no access control
					accessControlAllowed = false;
				}
				else if (GetRegisterDialogType() == null)
				{ // Entries must have access control
					accessControlAllowed = MainRelationColumn != null && MainRelationColumn.Factory.GetRegisterDialogType() != null;
				}

				return accessControlAllowed;
			}
		}

		public virtual bool IsLocalOnly
		{
			get
			{
				return false;
			}
		}

		public virtual bool CanExpandAllLevels
		{
			get
			{
				return true;
			}
		}
		#endregion

		#region Properties

		public string SelectCommandText
		{
			get
			{
				return mSelectCommandText;
			}
			protected set
			{
				mSelectCommandText = value;
			}
		}

		/// <summary>
		/// True name in the database.
		/// </summary>
		public string TableName
		{
			get
			{
				return mTableName;
			}
		}

		public virtual string TablePrefix
		{
			get
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// A name that is suitable for a UI title or caption
		/// </summary>
		public string HumanReadableName
		{
			get
			{
				if (mHumanReadableName == null)
				{
					// The resource key is "HumanReadableName" followed by the class name. When
					// that resource is missing or empty, the table name is formatted instead. The
					// result is cached after the first call.
					string resourceName = string.Format("{0}{1}", "HumanReadableName", GetType().Name);
					mHumanReadableName = UIContent.ResourceManager.GetString(resourceName);

					if (string.IsNullOrEmpty(mHumanReadableName))
					{
						mHumanReadableName = Utility.FormatWord(mTableName);
					}
				}

				return mHumanReadableName;
			}
		}

		/// <summary>
		/// The TableName value  of the base class.
		/// For inherited classes, force deriving classes to change this!
		/// </summary>
		public string BaseTableName
		{
			get
			{
				return mBaseTableName;
			}
		}

		#endregion

		#region Methods to obtain business objects, indexed and sorted

		/// <summary>
		/// Each business object is cloned and given it's own copy of the database.
		/// The resulting dictionary is keyed on table name, and the values are a vector of business objects.
		/// The "difference" between the original and the clone is found for each business object, and this
		/// is all that is stored in the database for the specified business object.
		/// This way, when we update a client job's database with the database from the daily dose,
		/// we don't loose any changes that the client did, or vice versa.
		/// </summary>
		protected internal virtual Hashtable GetBusinessObjectsToSave(Job job)
		{
			Hashtable result = new Hashtable();

			if (CanSave(job))
			{
				// The result is keyed on prefix plus table name. It is empty when CanSave is
				// false.
				result.Add(TablePrefix + TableName, GetBusinessObjects(job));
			}

			return result;
		}

		private bool HasDeletedBusinessObjects(Job job)
		{
			// A null entry means nothing has been recorded as deleted for the job.
			return GetDeletedBusinessObjectUIDs(job) != null;
		}

		public virtual void ClearDeletedBusinessObjectUids(Job job)
		{
			mDeletedBusinessObjectUids.Remove(job);
		}

		public virtual Hashtable GetDeletedBusinessObjectUIDs(Job job)
		{
			return (Hashtable) mDeletedBusinessObjectUids[job];
		}

		public Guid[] GetBusinessObjectKeys(Job job, bool sort)
		{
			CheckLoading();

			if (mInstances.ContainsKey(job))
			{
				// Keys are copied, so sorting or changing the result does not touch the instance
				// table.
				ArrayList keys = new ArrayList(((Hashtable) mInstances[job]).Keys);
				if (sort)
				{
					keys.Sort();
				}
				return (Guid[]) keys.ToArray(typeof(Guid));
			}

			return new Guid[0];
		}

		public ArrayList GetBusinessObjects(Job job)
		{
			CheckLoading();

			// Ensure the business objects are sorted... the logic is Copy on Write.
			// Only do one sort per job per change.  In other words, if nothing gets added or removed for a given job, sort once.
			ArrayList sorted = (ArrayList) mSortedInstances[job];

			if (sorted == null)
			{
				// The work is dispatched by method name, so renaming StoreSortedInstancesWork
				// breaks this call.
				sorted = (ArrayList) BusinessObjectRequestManager.RequestLocalWork(null, this, false, "StoreSortedInstancesWork", null, job);
			}

			lock (sorted.SyncRoot)
			{
				// Callers get a clone taken under the list's lock, so they can modify it freely
				// without disturbing the shared sorted list.
				return (ArrayList) sorted.Clone();
			}
		}

		private ArrayList StoreSortedInstancesWork(Job job)
		{
			ArrayList sorted = (ArrayList) mSortedInstances[job];

			// Checked again because another request may have stored the list in the meantime.
			if (sorted == null)
			{
				if (mInstances.ContainsKey(job))
				{
					sorted = new ArrayList(((Hashtable)mInstances[job]).Values);
					sorted.Sort(mUidComparer);
					mSortedInstances.Add(job, sorted);
				}
				else
				{
					// The shared empty list is not stored, so a job that is not loaded is checked
					// again on every request.
					sorted = mEmptyArrayList;
				}
			}

			return sorted;
		}

		public int GetBusinessObjectsCount(Job job)
		{
			CheckLoading();

			return mInstances.ContainsKey(job) ? ((Hashtable) mInstances[job]).Count : 0;
		}

		public ArrayList GetBusinessObjects(Job job, Filter filter)
		{
			CheckLoading();

			// Return an empty array right away if the job hasn't been loaded yet.
			if (!mInstances.ContainsKey(job))
			{
				return new ArrayList();
			}

			// Use up object's in the cache if there are no filters
			if (filter == null || filter.Conditions.Count == 0)
			{
				// The copy is taken again, even though GetBusinessObjects already returns a clone.
				return new ArrayList(GetBusinessObjects(job));
			}

			// Null from the fast cache means the filter is not eligible for it, and every object
			// is then evaluated.
			ArrayList result = GetBusinessObjectsFromFastCache(job, filter);
			if (result == null)
			{
				result = new ArrayList();
				foreach (BusinessObject bo in GetBusinessObjects(job))
				{
					if (filter.Evaluate(bo))
					{
						result.Add(bo);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Attempt to use fast cache lookup for certain filters (defined below).
		/// Returns null if the given filter can not be satisfied by the fast cache.
		/// </summary>
		private ArrayList GetBusinessObjectsFromFastCache(Job job, Filter filter)
		{
			// Currently only support a single condition
			if (filter.Conditions.Count != 1)
			{
				return null;
			}

			Condition condition = filter.Conditions[0] as Condition;
			if (condition == null || condition.OpType != Condition.OperatorType.EQUAL)
			{
				return null;
			}

			// Only allow indexing by Uid or a unique/unique descriptor field, for now
			if (condition.FieldName == KeyColumnName && condition.FilterValue is Guid)
			{
				ArrayList uidResult = new ArrayList();
				BusinessObject bo = GetBusinessObject(job, (Guid) condition.FilterValue);
				if (bo != null)
				{
					uidResult.Add(bo);
				}
				return uidResult;
			}

			ColumnInfo columnInfo = GetColumnInfo(condition.FieldName);
			if (columnInfo == null)
			{
				return null;
			}

			if (!(HasCachedKeys(condition.FieldName) || columnInfo.IsUniqueField || columnInfo.IsUniqueDescriptor))
			{
				return null;
			}

			// A column that is not unique in this job can match many objects, so the multi-result
			// lookup is used.
			if (!columnInfo.GetIsUnique(job))
			{
				return GetBusinessObjects(job, columnInfo.mColumnName, condition.FilterValue);
			}

			ArrayList result = new ArrayList();
			BusinessObject currentBO = GetBusinessObject(job, columnInfo.mColumnName, condition.FilterValue);
			if (currentBO != null)
			{
				result.Add(currentBO);
			}
			return result;
		}

		#endregion

		#region Methods for UI behavior of choice fields

		public virtual BusinessObjectFactory FactoryForUserTags
		{
			get
			{
				return this;
			}
		}

		public delegate void CustomLookupFilterEventHandler(Job job, ColumnInfo columnInfo, ref Filter filter);
		public event CustomLookupFilterEventHandler CustomLookupFilter;

        //Used for choice lists.  When setting up a choice list, this filter determines what records
        //are available.
		public virtual Filter GetValidChoicesFilter(Job job, ColumnInfo columnInfo)
		{
			// The result is null unless the column belongs to a writable UserTag factory or a
			// CustomLookupFilter handler supplies a filter.
			Filter filter = null;		//defaults to null which means no filter is being used
            //if choice list is a UserTag and it is not read-only the filter is used
			if (columnInfo.Factory is UserTagFactory && !columnInfo.IsReadOnly(job))
			{
                //the first part of the filter filters for the register of the user tag factory
				Filter filterForRegisterUID = new Filter();
				// This builds the group "RegisterUID is not null AND RegisterUID equals this
				// factory's register UID".
				Condition condition = new Condition(filterForRegisterUID, "RegisterUID", Condition.OperatorType.NOT_EQUAL, null);
				condition.BooleanOp = Condition.BooleanType.BeginConditionGroup;
				condition.IsLiteral = true;
				filterForRegisterUID.AddCondition(condition);

				Factory registerFactory = FactoryFactory.GetFactory().GetFactory(job, FactoryForUserTags.TableName);	//UserTag factory
				condition = new Condition(filterForRegisterUID, "RegisterUID", Condition.OperatorType.EQUAL, registerFactory.UID);
				condition.BooleanOp = Condition.BooleanType.AND;
				condition.IsLiteral = true;
				filterForRegisterUID.AddCondition(condition);

				//the second part of the filter filters for the field of the column, it gets the user tags for that field
				filter = new Filter();
				filter.AddFilter(filterForRegisterUID);

				Field field = FieldFactory.GetFactory().GetField(job, registerFactory.UID, columnInfo.mColumnName);	//UserTag.FieldUID
				// The second group restricts the list to tags for this column's field, using the
				// same not-null-and-equal pattern.
				condition = new Condition(filter, "FieldUID", Condition.OperatorType.NOT_EQUAL, null);
				condition.BooleanOp = Condition.BooleanType.BeginConditionGroup;
				condition.IsLiteral = true;
				filter.AddCondition(condition);

				condition = new Condition(filter, "FieldUID", Condition.OperatorType.EQUAL, field.UID);
				condition.BooleanOp = Condition.BooleanType.AND;
				condition.IsLiteral = true;
				filter.AddCondition(condition);
			}

			if (CustomLookupFilter != null)
			{
				// Handlers receive the filter by reference and may replace it or set it to null.
				CustomLookupFilter(job, columnInfo, ref filter);
			}
			return filter;
		}

		public virtual Filter ModifySelectionRegisterFilter(Job job, Filter filter)
		{
			return filter;
		}


		#endregion

		#region Methods dealing with BO update

		/// <summary>
		/// Assigns the next unique business object identifier.
		/// When the UID needs to be synchronized, the current request's UID is passed to the server.
		/// </summary>
		public static Guid GetNextBusinessObjectUID(Job job, BusinessObjectFactory factory)
		{
			// Guid.Empty is passed when the UID does not need to be synchronized with other
			// machines.
			Guid requestUID = Guid.Empty;
			if (IsBusinessObjectUidSynchronized(job, factory))
			{
				requestUID = BusinessObjectRequestProcessor.CurrentRequest.UID;
			}
			return mServerProxy.GetNextBusinessObjectUID(requestUID, job.UID);
		}

		/// <summary>
		/// Determines whether a BusinessObject UID needs to be synchronized across distributed machines.
		/// </summary>
		/// <param name="job">The job to synchronize</param>
		/// <param name="factory">The type of BusinessObject to synchronize</param>
		/// <returns>Whether or not the BusinessObject UID needs to be synchronized</returns>
		public static bool IsBusinessObjectUidSynchronized(Job job, BusinessObjectFactory factory)
		{
			// Synchronization is needed only for active factories that are not local-only, and
			// only when the current work request is not local.
			return factory.IsActive(job) && !factory.IsLocalOnly && !BusinessObjectRequestProcessor.IsCurrentWorkRequestLocal;
		}

		public static bool IsCurrentWorkRequestFromLocalClient
		{
			get
			{
				return BusinessObjectRequestProcessor.IsCurrentRequestFromLocalClient;
			}
		}

		public static bool IsCurrentWorkRequestLocal
		{
			get
			{
				return BusinessObjectRequestProcessor.IsCurrentWorkRequestLocal;
			}
		}

		#endregion

		/// <summary>
		/// This is a bulk-version of the BusinessObject.StoreSnapshot() method.
		/// </summary>
		public void StoreSnapshots(ArrayList businessObjects, Guid[] snapshotIds)
		{
			// snapshotIds is matched to businessObjects by position and must be at least as long.
			for (int index = 0; index < businessObjects.Count; index++)
			{
				((BusinessObject) businessObjects[index]).StoreSnapshot(snapshotIds[index]);
			}
		}

		public virtual void RestoreSnapshots(Job job, ArrayList businessObjects, Guid[] snapshotIds)
		{
			// The restores run inside a batch operation, so changes are processed together rather
			// than one object at a time.
			BeginBatchOperation(job);
			for (int index = 0; index < businessObjects.Count; index++)
			{
				((BusinessObject) businessObjects[index]).RestoreSnapshot(snapshotIds[index]);
			}
			EndBatchOperation(job);
		}

		public void RemoveSnapshots(Job job, ArrayList businessObjects, Guid[] snapshotIds)
		{
			for (int index = 0; index < businessObjects.Count; index++)
			{
				((BusinessObject) businessObjects[index]).RemoveSnapshot(snapshotIds[index]);
			}
		}

		public void AddEnablingDependency(string determiningColumnOrProperty, params string[] dependentColumnsOrProperties)
		{
			ArrayList dependents = (ArrayList) mEnablementDependencies[determiningColumnOrProperty];

			if (dependents == null)
			{
				dependents = new ArrayList();
				mEnablementDependencies.Add(determiningColumnOrProperty, dependents);
			}

			foreach (string dependent in dependentColumnsOrProperties)
			{
				// Dependents are kept sorted and free of duplicates. ~index turns BinarySearch's
				// negative result into the insertion point.
				int index = dependents.BinarySearch(dependent);

				if (index < 0)
				{
					dependents.Insert(~index, dependent);
				}
			}
		}

		public ArrayList GetEnablingDependencies(string determiningColumnOrProperty)
		{
			// When nothing is registered, the shared empty list is returned, so callers must not
			// modify the result.
			return mEnablementDependencies.ContainsKey(determiningColumnOrProperty)
				? (ArrayList) mEnablementDependencies[determiningColumnOrProperty]
				: mEmptyArrayList;
		}
	}
}
