/*
 * Turns loaded business objects into plain data objects built for serialization. These include
 * jobs, cost items, pay items, resources, employments, progress entries, commitments, quotes,
 * changes, accounts and cost curves. Initialize calls PopulateCaptions once per data type.
 * PopulateCaptions reads MappedTableAttribute, MappedPropertyAttribute and factory column info
 * into static caches, and GetField, GetTable and GetAllTypes answer from those caches. Each Create
 * method makes a data object and lets the private Populate copy the attribute-mapped values by
 * reflection. It then sets the values Populate cannot produce: user tags, descriptors,
 * per-category cost lists and flags. Populate does not read the caption caches, so conversion does
 * not depend on Initialize having run; only the lookups do.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using TalvoNix.JobServices;
using TalvoNix.DataProvider;
using TalvoNix.CostItemServices;
using TalvoNix.ResourceServices;
using TalvoNix.UnitConversionServices;
using TalvoNix.UtilityServices.Configuration;
using TalvoNix.DataFoundationServices;
using TalvoNix.JobProgressServices;
using TalvoNix.PayItemServices.Budget;
using TalvoNix.UserInterface;
using TalvoNix.QuoteServices;
using System.Xml.Serialization;
using TalvoNix.PayItemServices;
using static TalvoNix.UserInterface.Utility;

namespace TalvoNix.MiteTec.Service
{
    /// <summary>
    /// Holds no instance state; every cache below is static and lives for the whole process.
    /// </summary>
    public static class BusinessObjectDataExtensions
    {
        /// <summary>
        /// Public resource codes; being const, their text is compiled into any caller that reads
        /// them.
        /// </summary>
        public const string ResourceCodeAdjustment = "Adjustment";
        public const string ResourceCodePlug = "Plug";
        public const string ResourceCodeQuote = "Quote";
        /// <summary>
        /// The fallback resource code. CreateResourceDescriptor uses it when neither the resource
        /// nor the caller supplies a code, and real employments always pass it.
        /// </summary>
        public const string ResourceCodeAdHoc = "Ad-Hoc";

        /// <summary>
        /// Keyed by data type. Each value is a two-element array holding the table name and then
        /// the display name. Only types with MappedTableAttribute get an entry, and its key set is
        /// exactly what GetAllTypes filters.
        /// </summary>
        private static readonly Dictionary<Type, string[]> mTablesByType = new Dictionary<Type, string[]>();
        /// <summary>
        /// Field descriptors for each data type, keyed by CLR property name. A key is present once
        /// a type has been processed, even when the value is null because the type has no mapped
        /// table.
        /// </summary>
        private static readonly Dictionary<Type, Dictionary<string, FieldDescriptor>> mFieldsByType = new Dictionary<Type, Dictionary<string, FieldDescriptor>>();
        /// <summary>
        /// Cache for GetSpecifiedProperty. For each data type it maps a property name to its
        /// "&lt;Name&gt;Specified" companion, or to null when the type has none.
        /// </summary>
        private static readonly Dictionary<Type, Dictionary<string, PropertyInfo>> mSpecifiedPropertiesByPropertyByType = new Dictionary<Type, Dictionary<string, PropertyInfo>>();
        /// <summary>
        /// Cache for the non-column path of Populate. For each business object runtime type it maps
        /// a source name to a readable CLR property, or to null.
        /// </summary>
        private static readonly Dictionary<Type, Dictionary<string, PropertyInfo>> mPropertiesByBusinessObjectType = new Dictionary<Type, Dictionary<string, PropertyInfo>>();
        /// <summary>
        /// One boxed true, reused for every Specified flag that Populate sets, so no new bool is
        /// boxed per property.
        /// </summary>
        private static readonly object mBoxedTrue = true;

        /// <summary>
        /// Filled on first read of ResourceTypeMap and null until then.
        /// </summary>
        private static Dictionary<int, ResourceType> mResourceTypeMap;

        /// <summary>
        /// Registers field metadata for every exported data type. PopulateCaptions skips a type it
        /// has already seen, so a second call to Initialize changes nothing, even if other code
        /// registered a type first with different factories.
        /// </summary>
        public static void Initialize()
        {
            PopulateCaptions<JobData>(JobFactory.GetFactory());
            PopulateCaptions<CostItemData>(CostItemFactory.GetFactory());
            PopulateCaptions<ResourceEmploymentData>(EmploymentFactory.GetFactory());
            PopulateCaptions<FuelData>(FuelCostFactory.GetFactory());
            PopulateCaptions<ResourceData>(ResourceFactory.GetFactory());
            PopulateCaptions<ResourceDescriptor>(ResourceFactory.GetFactory());
            PopulateCaptions<ResourceAssemblyData>(ResourceAssemblyFactory.GetFactory());
            PopulateCaptions<ResourceAssemblyMemberData>(ResourceAssemblyMemberFactory.GetFactory());
            PopulateCaptions<CostCurveData>(CostCurveFactory.GetFactory());
            PopulateCaptions<CostCurvePointData>(CostCurvePointFactory.GetFactory());
            PopulateCaptions<UnitOfMeasureData>(UnitOfMeasureFactory.GetFactory());
            PopulateCaptions<CurrencyData>(CurrencyFactory.GetFactory());
            PopulateCaptions<UserTagData>(UserTagFactory.GetFactory());
            PopulateCaptions<ContactData>(ContactFactory.GetFactory());
            PopulateCaptions<ProgressItemData>(ProgressItemFactory.GetFactory());
            PopulateCaptions<ProgressItemDetailData>(ProgressItemDetailFactory.GetFactory());
            PopulateCaptions<ProgressItemExpenseData>(ProgressItemDetailExpenseFactory.GetFactory());
            PopulateCaptions<ChangeData>(ChangeFactory.GetFactory());
            PopulateCaptions<BudgetChangeDetailData>(BudgetChangeDetailFactory.GetFactory());
            PopulateCaptions<AccountData>(AccountFactory.GetFactory());
            // These calls pass no factory, so params gives an empty array. No column info is read:
            // captions come only from FormatWord, MaxLength stays -1 and IsRequired stays false.
            // The table display name is FormatWord applied to the table name.
            PopulateCaptions<AccountUtilizationData>();
            PopulateCaptions<CategoryCostData>();
            PopulateCaptions<CostCategoryData>();
            PopulateCaptions<FieldDocumentTypeData>();
            PopulateCaptions<ResourceTypeData>();
        }
        
        /// <summary>
        /// Collects a descriptor for every public property of T that carries
        /// MappedPropertyAttribute, then stores the table and display names. Calling it with no
        /// factories passes an empty array rather than null. The empty array and null give the same
        /// result: no column info and a formatted display name.
        /// </summary>
        public static void PopulateCaptions<T>(params BusinessObjectFactory[] factories) where T : BusinessObjectData
        {
            var boType = typeof(T);
            // This runs once per data type. Later calls for the same type are ignored even if
            // different factories are passed.
            if (!mFieldsByType.ContainsKey(boType))
            {
                // Stays null when T has no MappedTableAttribute. That null is still stored at the
                // end, so the type counts as processed and is never scanned again.
                Dictionary<string, FieldDescriptor> fieldsByName = null;
            
                var mappedTableData = boType.GetCustomAttribute<MappedTableAttribute>();
                if (mappedTableData != null)
                {
                    var tableName = mappedTableData.TableName;
                    // The first factory supplies the human-readable table name. All factories are
                    // searched in order for column info, and the first match wins.
                    var businessObjectFactory = (factories != null) ? factories.FirstOrDefault() : null;

                    // Descriptors are keyed by the CLR property name, not by the caption or source
                    // name. GetField must therefore be given the property name.
                    fieldsByName = boType.GetProperties().Select(delegate (PropertyInfo p)
                    {
                        var mappedProperty = p.GetCustomAttribute<MappedPropertyAttribute>();
                        if (mappedProperty != null)
                        {
                            // The caption name is chosen in this order: CaptionPropertyName, then
                            // SourcePropertyName, then the property's own name. The same name is
                            // used to look up the column.
                            var captionPropertyName = mappedProperty.CaptionPropertyName ?? mappedProperty.SourcePropertyName;
                            if (string.IsNullOrEmpty(captionPropertyName))
                                captionPropertyName = p.Name;
                            // This default is replaced only when a matching column supplies a
                            // non-empty CleanCaption. Example: a property UnitCost with no column
                            // info gets the caption "Unit Cost".
                            var caption = FormatWord(captionPropertyName);
                            // A length of -1 means no column info was found.
                            var maxLength = -1;
                            var isRequired = false;

                            if (factories != null)
                            {
                                // The first factory that knows the column sets length, the
                                // required flag and the caption. Every path inside the match ends
                                // the loop, so later factories are never asked once one has
                                // answered.
                                foreach (var factory in factories)
                                {
                                    var columnInfo = factory.GetColumnInfo(captionPropertyName);
                                    if (columnInfo != null)
                                    {
                                        maxLength = columnInfo.Length;
                                        // A column that allows nulls gives IsRequired false; one
                                        // that forbids nulls gives true.
                                        isRequired = !columnInfo.IsNullAllowed;

                                        var c = columnInfo.CleanCaption;
                                        if (!string.IsNullOrEmpty(c))
                                            caption = c;

                                        // For lookup columns, the length is taken from the display
                                        // column of the referenced factory rather than from the
                                        // stored key column. If that chain cannot be followed, the
                                        // key column's length is kept.
                                        if (columnInfo.Factory == null)
                                            break;
                                        var displayColumnName = columnInfo.Factory.ColumnNameToDisplay;
                                        if (string.IsNullOrEmpty(displayColumnName))
                                            break;
                                        var displayColumnInfo = columnInfo.Factory.GetColumnInfo(displayColumnName);
                                        if (displayColumnInfo == null)
                                            break;

                                        maxLength = displayColumnInfo.Length;
                                        break;
                                    }
                                }
                            }

                            // MaxLength is -1 unless a column was found. When it comes from a
                            // lookup, it is the display column's length.
                            return new FieldDescriptor
                            {
                                Name = p.Name,
                                Caption = caption,
                                Type = p.PropertyType,
                                IsRequired = isRequired,
                                MaxLength = maxLength
                            };
                        }

                        // Properties without MappedPropertyAttribute become null here and are
                        // filtered out before the dictionary is built.
                        return null;
                    }).Where(x => x != null).ToDictionary(x => x.Name, x => x);
                    
                    // The array holds the table name and then the display name. If no factory was
                    // given, the display name is formatted from the table name.
                    mTablesByType[boType] = new string[] { tableName, (businessObjectFactory != null) ? businessObjectFactory.HumanReadableName : FormatWord(tableName) };
                }

                // Types without MappedTableAttribute are stored with null fields and get no table
                // entry. Because of this, GetAllTypes never returns them.
                mFieldsByType[boType] = fieldsByName;
            }
        }

        /// <summary>
        /// Returns null for a null type or name, a type never registered, a type registered without
        /// a mapped table, or an unknown property name. Matching is case-sensitive because the
        /// dictionaries use the default string comparer.
        /// </summary>
        public static FieldDescriptor GetField(Type type, string name)
        {
            Dictionary<string, FieldDescriptor> fieldsByName;
            if ((type != null) && (name != null) && mFieldsByType.TryGetValue(type, out fieldsByName) && (fieldsByName != null) && fieldsByName.ContainsKey(name))
                return fieldsByName[name];
            return null;
        }

        /// <summary>
        /// Returns the cached array itself, not a copy. Element 0 is the table name and element 1
        /// the display name. Writing into the array changes what every later caller sees. Returns
        /// null for unregistered types and for types without a mapped table.
        /// </summary>
        public static string[] GetTable(this Type type)
        {
            return ((type == null) || !mTablesByType.ContainsKey(type)) ? null : mTablesByType[type];
        }

        /// <summary>
        /// Only types registered through PopulateCaptions with a mapped table are candidates. With
        /// entities equal to zero all of them are returned. The order follows the dictionary and no
        /// ordering is imposed here.
        /// </summary>
        public static Type[] GetAllTypes(this EntityFlags entities)
        {
            return mTablesByType.Keys.Where(type => IsActiveType(type, entities)).ToArray();
        }

        /// <summary>
        /// A type matches when its MappedTableAttribute shares at least one flag with entities.
        /// Example: a table marked Project | Forecast is active for a request of Forecast alone. A
        /// type without the attribute is active only when entities is zero.
        /// </summary>
        public static bool IsActiveType(this Type type, EntityFlags entities)
        {
            if (type == null)
                return false;
            // No flags at all means every type counts as active.
            if (entities == 0)
                return true;
            var attribute = type.GetCustomAttribute<MappedTableAttribute>();
            return (attribute != null) && attribute.Entities.IsSet(entities);
        }

        /// <summary>
        /// Finds the companion "&lt;Name&gt;Specified" bool for a data property and caches both
        /// hits and misses per type. Populate uses the result to mark a written value as present.
        /// </summary>
        static PropertyInfo GetSpecifiedProperty(Type type, PropertyInfo property)
        {
            Dictionary<string, PropertyInfo> properties;
            // This cache and the other static dictionaries have no locking. Concurrent first use
            // for a new type writes to a plain Dictionary.
            if (!mSpecifiedPropertiesByPropertyByType.TryGetValue(type, out properties))
            {
                properties = new Dictionary<string, PropertyInfo>();
                mSpecifiedPropertiesByPropertyByType[type] = properties;
            }

            PropertyInfo specifiedProperty;
            if (!properties.TryGetValue(property.Name, out specifiedProperty))
            {
                // The "<Name>Specified" flag is the XmlSerializer convention that controls whether
                // an optional value-type member is written. It must be a public bool property that
                // can be both read and written, and takes no index.
                specifiedProperty = type.GetProperty(property.Name + "Specified", typeof(bool), new Type[0]);
                // A flag that is only readable or only writable counts as missing, because
                // Populate has to write it.
                if (specifiedProperty != null)
                    if (!specifiedProperty.CanRead || !specifiedProperty.CanWrite)
                        specifiedProperty = null;

                // A null result is cached too, so a property with no matching flag is only looked
                // up once per type.
                properties[property.Name] = specifiedProperty;
            }
            
            return specifiedProperty;
        }

        /// <summary>
        /// Copies every read/write data property that has MappedPropertyAttribute with
        /// SetFromSource, reading the value from bo by factory column or by CLR property. It never
        /// clears anything: only non-null values are written. Fields a caller sets before the call
        /// can therefore be replaced by mapped values, and fields set after it win.
        /// </summary>
        private static void Populate(this BusinessObjectData boData, BusinessObject bo, EntityFlags entities)
        {
            if ((boData == null) || (bo == null))
                return;

            var boDataType = boData.GetType();
            // Only properties that can be both read and written are considered, even when they
            // carry the attribute.
            var boDataProperties = boDataType.GetProperties().Where(p => (p.CanRead && p.CanWrite)).ToArray();
            foreach (var property in boDataProperties)
            {
                var mappedProperty = property.GetCustomAttribute<MappedPropertyAttribute>();
                if ((mappedProperty == null) || !mappedProperty.SetFromSource)
                    continue;
                // Entities set to zero on the attribute means the property is always copied.
                // Otherwise at least one of its flags has to overlap the requested flags.
                if ((mappedProperty.Entities != 0) && !mappedProperty.Entities.IsSet(entities))
                    continue;
                object value = null;

                // SourcePropertyName, when set, names the column or property to read; otherwise
                // the data property's own name is used. CaptionPropertyName plays no part here,
                // unlike in PopulateCaptions.
                var sourcePropertyName = mappedProperty.SourcePropertyName ?? property.Name;

                // Source names are resolved first as factory columns, then as CLR properties on
                // the business object. A column takes precedence over a property with the same
                // name.
                var propertyInfo = bo.Factory.GetColumnInfo(sourcePropertyName);
                if (propertyInfo != null)
                {
                    // For a lookup column the value may already be display text, because
                    // GetBusinessObjectPropertyValue swaps a resolved lookup Guid for the
                    // referenced object's display member.
                    value = GetBusinessObjectPropertyValue(bo, propertyInfo);
                    // View-dependent wrappers are unwrapped first, so the type checks below see
                    // the inner value.
                    if (value is IViewDependentValue)
                        value = ((IViewDependentValue) value).Value;

                    // Currency-dependent doubles are converted to their normal-currency value.
                    // Only the column path does this; values read from a plain CLR property are
                    // passed through as they are.
                    if (value is double && propertyInfo.mIsCurrencyDependentColumn)
                        value = CurrencyValue.GetNormalValue((double) value, bo, ViewDependentValueType.Stored);
                    else if (value is DateTime)
                    {
                        // An empty date becomes null so the property is left unset and its
                        // Specified flag stays false. Date-only columns drop the time part.
                        if (((DateTime) value).IsEmpty())
                        {
                            value = null;
                        }
                        else if (propertyInfo.IsDateOnly)
                        {
                            value = ((DateTime) value).Date;
                        }
                    }
                    else if (propertyInfo.IsEnumeration)
                    {
                        // Enumeration columns are sent as the name of the member. If the factory
                        // knows no enum type for the column, the raw value is kept.
                        var enumType = bo.Factory.GetEnumeration(propertyInfo.mColumnName);
                        // This branch runs for any value that is neither a currency-dependent
                        // double nor a DateTime. Enum.GetName returns null for a number with no
                        // named member, and null then leaves the property unset.
                        if (enumType != null)
                            value = Enum.GetName(enumType, value);
                    }
                    else if (value is Guid)
                    {
                        // Guids are sent in "N" format, 32 hex digits without dashes. An empty
                        // Guid becomes null and so is omitted.
                        var emptyGuid = Guid.Empty;
                        if (emptyGuid.Equals(value))
                            value = null;
                        else
                            value = ((Guid) value).ToString("N");
                    }
                }
                else
                {
                    // The cache is keyed by runtime type, so each subclass of business object gets
                    // its own entries.
                    var boType = bo.GetType();
                    Dictionary<string, PropertyInfo> propertiesByName;
                    // Misses are cached as null, so a name that matches no readable property is
                    // not looked up by reflection again.
                    if (!mPropertiesByBusinessObjectType.TryGetValue(boType, out propertiesByName) || (propertiesByName == null))
                    {
                        propertiesByName = new Dictionary<string, PropertyInfo>();
                        mPropertiesByBusinessObjectType[boType] = propertiesByName;
                    }
                    
                    PropertyInfo boPropertyInfo;
                    if (!propertiesByName.TryGetValue(sourcePropertyName, out boPropertyInfo))
                    {
                        // If the type exposes more than one public property with this name,
                        // GetProperty throws AmbiguousMatchException instead of returning one.
                        boPropertyInfo = boType.GetProperty(sourcePropertyName);
                        if (boPropertyInfo != null)
                        {
                            if (!boPropertyInfo.CanRead)
                                boPropertyInfo = null;
                        }
                       
                        propertiesByName[sourcePropertyName] = boPropertyInfo;
                    }
                    
                    // Values read here skip the currency conversion, the date-only trimming and
                    // the enumeration naming of the column path. A DateTime therefore keeps its
                    // time part and an enum stays an enum value.
                    if (boPropertyInfo != null)
                    {
                        value = boPropertyInfo.GetValue(bo, null);
                        if (value is IViewDependentValue)
                            value = ((IViewDependentValue)value).Value;
                        else if (value is DateTime)
                        {
                            if (((DateTime)value).IsEmpty())
                                value = null;
                        }
                        else if (value is Guid)
                        {
                            if (Guid.Empty.Equals(value))
                                value = null;
                            else
                                value = ((Guid)value).ToString("N");
                        }
                    }
                }

                // A null result leaves both the property and its Specified flag untouched. Any
                // default set earlier on the data object stays as it was.
                if (value != null)
                {
                    // SetValue throws ArgumentException when the value cannot be assigned to the
                    // property's type, so the conversions above must produce the data property's
                    // type. Example: a Guid column must feed a string property, since the Guid is
                    // turned into text.
                    property.SetValue(boData, value, null);

                    // The flag is set only after a value was written. A Specified flag that is
                    // still false after Populate means no non-null source value was found.
                    var specifiedProperty = GetSpecifiedProperty(boDataType, property);
                    if (specifiedProperty != null)
                        specifiedProperty.SetValue(boData, mBoxedTrue, null);
                }
            }
        }

        /// <summary>
        /// Splits an identifier into words by inserting spaces, for captions and for table display
        /// names. An empty string equals its upper-case form and has no space, so the first check
        /// returns it unchanged.
        /// </summary>
        public static string FormatWord(string inputName)
        {
            // Names with no lowercase letters and no spaces, such as an all-caps abbreviation, are
            // returned unchanged. A null input fails the check and goes on to the builder, which
            // then holds an empty string.
            if (((inputName != null) && inputName.Equals(inputName.ToUpper())) && (inputName.IndexOf(' ') < 0))
                return inputName;

            // Spaces are inserted into the same builder being scanned, so builder.Length grows as
            // the loop runs and the bound is re-read on every pass.
            var builder = new StringBuilder(inputName);
            // Starts at 1 so that a previous character always exists. A space goes before an
            // upper-case letter or before the first digit of a number, unless a space is already
            // there. Example: "UnitCost" becomes "Unit Cost", and "Tag12" becomes "Tag 12".
            for (var i = 1; i < builder.Length; i++)
            {
                var ch = builder[i];
                var ch2 = builder[i - 1];
                // Digits and punctuation equal their own upper-case form, so they also count as
                // "upper" in this test. The separate digit clause only adds the case of a digit
                // that follows a non-digit.
                if (ch.ToString().Equals(ch.ToString().ToUpper()) || (char.IsNumber(ch) && ((i > 0) && !char.IsNumber(ch2))))
                {
                    if (ch2 != ' ')
                    {
                        // At the last index there is no following character to test, so a final
                        // character that passes the upper test always gets a space. Examples:
                        // "CostA" becomes "Cost A" and "Item2" becomes "Item 2".
                        if (i < (builder.Length - 1))
                        {
                            // A digit followed by a capital is treated like an acronym letter and
                            // gets no space before it. Example: "Job2Cost" becomes "Job2 Cost";
                            // the space lands before "C", whose next character "o" is lower case.
                            var ch3 = builder[i + 1];
                            // A capital followed by another capital or a non-letter is treated as
                            // part of an acronym, and a digit followed by a digit as part of a
                            // number, so no space is added. Example: "WBSCode" becomes "WBS Code";
                            // there is no break inside "WBS".
                            if ((char.IsNumber(ch) && char.IsNumber(ch3)) || (!char.IsNumber(ch3) && ch3.ToString().Equals(ch3.ToString().ToUpper())))
                                continue;
                        }
                        // Inserting shifts the current character one place to the right. The
                        // post-increment moves i back onto it, so the same character is not tested
                        // twice.
                        builder.Insert(i++, ' ');
                    }
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Example: entities Project | Forecast tested against Forecast | ActualResources gives
        /// true. Testing against zero flags is always false, which is why IsActiveType handles zero
        /// itself.
        /// </summary>
        public static bool IsSet(this EntityFlags entities, EntityFlags flags)
        {
            // This is true when any of the given flags is set. It does not require all of them.
            return (entities & flags) != 0;
        }

        /// <summary>
        /// Shorthand for the overload below with no filter: the first attribute of type T, or null.
        /// </summary>
        public static T GetCustomAttribute<T>(this MemberInfo member) where T : Attribute
        {
            return member.GetCustomAttribute<T>(null);
        }

        /// <summary>
        /// Reads attributes declared directly on the member only, since inherit is false. Returns
        /// null for a null member, when no attribute of type T exists, or when none passes the
        /// predicate.
        /// </summary>
        public static T GetCustomAttribute<T>(this MemberInfo member, Func<T, bool> predicate) where T : Attribute
        {
            if (member == null)
                return null;
            if (predicate == null)
                return member.GetCustomAttributes(typeof(T), false).OfType<T>().FirstOrDefault();
            return member.GetCustomAttributes(typeof(T), false).OfType<T>().FirstOrDefault(predicate);
        }

        /// <summary>
        /// Reads a column's value from a business object. Callers get either the stored value or,
        /// for a lookup Guid that can be resolved, the referenced object's display value. A null
        /// object or column gives null.
        /// </summary>
        internal static object GetBusinessObjectPropertyValue(this BusinessObject bo, ColumnInfo columnInfo)
        {
            if ((bo == null) || (columnInfo == null))
                return null;

            // A column index that is zero or above selects the indexed accessor. A negative index
            // uses the plain accessor.
            object value = (columnInfo.mIndex >= 0) ? columnInfo.GetPropertyFromBusinessObject(bo, columnInfo.mIndex) : columnInfo.GetPropertyFromBusinessObject(bo);
            // A Guid in a lookup column is replaced by the display member of the referenced
            // object, which is resolved in the library job or in the object's own job. If the job
            // is not loaded or the lookup throws, the raw Guid is kept.
            if ((columnInfo.Factory != null) && (value is Guid))
            {
                var library = columnInfo.UseLibraryJobInPickRegister ? JobFactory.LibraryJob : bo.JobAttachedTo;
                if ((library != null) && (library.IsLoaded || library.IsLoading))
                {
                    try
                    {
                        var uid = (Guid) value;
                        var value1 = columnInfo.Factory.GetBusinessObject(library, uid);
                        if (value1 != null)
                        {
                            // If no object has that UID, or the display member is not a known
                            // column, the Guid itself is returned.
                            var column2 = value1.Factory.GetColumnInfo(columnInfo.LookupDisplayMember);
                            if (column2 != null)
                                value = (column2.mIndex >= 0) ? column2.GetPropertyFromBusinessObject(value1, column2.mIndex) : column2.GetPropertyFromBusinessObject(value1);
                        }
                    }
                    catch
                    {
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Builds job data: Populate copies the mapped fields, then the ProjectProperties block
        /// sets the remaining values explicitly. That block replaces any mapped values of the same
        /// properties. Contacts and tags are looked up in libraryJob, not in job, while currency
        /// and location come from job itself.
        /// </summary>
        public static JobData CreateJobData(this Job job, Job libraryJob, EntityFlags entities)
        {
            var data = new JobData();
            data.Populate(job, entities);

            if (entities.IsSet(EntityFlags.ProjectProperties))
            {
                // Each of these is null when GetContact returns null for the UID.
                data.Engineer = CreateContactDescriptor(libraryJob, job.EngineerUID);
                data.Owner = CreateContactDescriptor(libraryJob, job.OwnerUID);
                data.Architect = CreateContactDescriptor(libraryJob, job.ArchitectUID);
                // Only these seven tag slots hold looked-up user tags for a job. Each slot number
                // is tied to a specific tag UID on the job, not to a running sequence.
                data.Tag1 = CreateUserTagData(libraryJob, job.OptCustomerTagUID);
                data.Tag8 = CreateUserTagData(libraryJob, job.OptEstimatorTagUID);
                data.Tag9 = CreateUserTagData(libraryJob, job.OptDistrictOfficeTagUID);
                data.Tag10 = CreateUserTagData(libraryJob, job.OptSalesOfficeTagUID);
                data.Tag11 = CreateUserTagData(libraryJob, job.OptJobStatusTagUID);
                data.Tag12 = CreateUserTagData(libraryJob, job.OptNew2TagUID);
                data.Tag13 = CreateUserTagData(libraryJob, job.OptBidTypeTagUID);
                data.BaseCurrencyCode = BaseCurrencyInfo.Code;
                // The default currency info is used first. If there is none, the code falls back
                // to looking up the currency by name, and the result may be null.
                data.DefaultCurrencyCode = job.DefaultCurrencyInfo?.Code ?? CurrencyFactory.GetFactory().GetCurrency(job, job.DefaultCurrencyName)?.Code;
                data.State = job.StateText;
                data.Country = job.CountryText;
                data.Tag4 = job.OptStateText;
                data.Latitude = job.Latitude;
                data.Longitude = job.Longitude;
            }

            return data;
        }

        /// <summary>
        /// Builds cost item data in a fixed order: mapped fields, curve reference, allocation
        /// source, text fields, pay item, tags, then the budget, estimate and plug cost lists.
        /// Every step after Populate overwrites the mapped value of the property it sets.
        /// </summary>
        public static CostItemData CreateCostItemData(this CostItem costItem, EntityFlags entities)
        {
            var data = new CostItemData();
            data.Populate(costItem, entities);
            // When an ancestor schedule item uses period quantities, the curve belongs to that
            // ancestor. Otherwise the item itself is returned.
            var curve = GetCostCurveCostItem(costItem);
            // CreateCostCurveData(CostItem) gives a curve the item's UID in the same format, so
            // this reference matches the curve built from the item, or from its ancestor, returned
            // here.
            if ((curve != null) && curve.UsePeriodQuantities)
                data.DefaultCostCurve = curve.UID.ToString("N");

            
            // When GetCostItem returns null, AllocationSourceCostItem keeps whatever Populate left
            // there.
            var allocationSrc = CostItemFactory.GetFactory().GetCostItem(costItem.JobAttachedTo, costItem.AllocationSourceCostItemUID);
            if (allocationSrc != null)
            {
                data.AllocationSourceCostItem = allocationSrc.CreateCostItemDescriptor();
            }


            // Multi-line reasons are collapsed into one comma-separated line.
            data.SuspendedReasons = costItem.SuspendedReasons?.Trim().Replace(Environment.NewLine, ", ");

            // DeltaFields is only overwritten when the text is not blank; otherwise it keeps its
            // earlier value.
            var isDeltaText = costItem.GetIsDeltaText()?.Trim().Replace(Environment.NewLine, ", ");
            if (!string.IsNullOrWhiteSpace(isDeltaText))
                data.DeltaFields = isDeltaText;

            // The pay item UID is formatted without a Guid.Empty check, unlike the Guid handling
            // in Populate, so this field is always written.
            data.PayItem = costItem.PayItemUID.ToString("N");
            // All 25 tags are resolved in the item's own job, and a UID with no tag gives null.
            data.Tag1 = CreateUserTagData(costItem.JobAttachedTo, costItem.UserTag1UID);
            data.Tag2 = CreateUserTagData(costItem.JobAttachedTo, costItem.UserTag2UID);
            data.Tag3 = CreateUserTagData(costItem.JobAttachedTo, costItem.UserTag3UID);
            data.Tag4 = CreateUserTagData(costItem.JobAttachedTo, costItem.UserTag4UID);
            data.Tag5 = CreateUserTagData(costItem.JobAttachedTo, costItem.UserTag5UID);
            data.Tag6 = CreateUserTagData(costItem.JobAttachedTo, costItem.UserTag6UID);
            data.Tag7 = CreateUserTagData(costItem.JobAttachedTo, costItem.UserTag7UID);
            data.Tag8 = CreateUserTagData(costItem.JobAttachedTo, costItem.UserTag8UID);
            data.Tag9 = CreateUserTagData(costItem.JobAttachedTo, costItem.UserTag9UID);
            data.Tag10 = CreateUserTagData(costItem.JobAttachedTo, costItem.UserTag10UID);
            data.Tag11 = CreateUserTagData(costItem.JobAttachedTo, costItem.UserTag11UID);
            data.Tag12 = CreateUserTagData(costItem.JobAttachedTo, costItem.UserTag12UID);
            data.Tag13 = CreateUserTagData(costItem.JobAttachedTo, costItem.UserTag13UID);
            data.Tag14 = CreateUserTagData(costItem.JobAttachedTo, costItem.UserTag14UID);
            data.Tag15 = CreateUserTagData(costItem.JobAttachedTo, costItem.UserTag15UID);
            data.Tag16 = CreateUserTagData(costItem.JobAttachedTo, costItem.UserTag16UID);
            data.Tag17 = CreateUserTagData(costItem.JobAttachedTo, costItem.UserTag17UID);
            data.Tag18 = CreateUserTagData(costItem.JobAttachedTo, costItem.UserTag18UID);
            data.Tag19 = CreateUserTagData(costItem.JobAttachedTo, costItem.UserTag19UID);
            data.Tag20 = CreateUserTagData(costItem.JobAttachedTo, costItem.UserTag20UID);
            data.Tag21 = CreateUserTagData(costItem.JobAttachedTo, costItem.UserTag21UID);
            data.Tag22 = CreateUserTagData(costItem.JobAttachedTo, costItem.UserTag22UID);
            data.Tag23 = CreateUserTagData(costItem.JobAttachedTo, costItem.UserTag23UID);
            data.Tag24 = CreateUserTagData(costItem.JobAttachedTo, costItem.UserTag24UID);
            data.Tag25 = CreateUserTagData(costItem.JobAttachedTo, costItem.UserTag25UID);

            data.PopulateWithBudget(costItem, entities);
            data.PopulateWithCurrentEstimateCosts(costItem);
            data.PopulateWithCurrentEstimatePlugCosts(costItem);

            // Items that are not the job item keep the man count Populate copied.
            if (costItem.IsJobItem)
            {
                // The job item's man count is the sum over every leaf CBS detail item in the job.
                data.ManCountQuantity = CostItemFactory.GetFactory().GetBusinessObjects(costItem.JobAttachedTo).Cast<CostItem>()
                    .Where(c => c.IsLeaf && c.CostSource.IsDetail && c.IsCBSItem)
                    .Sum(c => c.ManCountQuantity);
            }
            
            return data;
        }

        /// <summary>
        /// Adds original and current budget category costs, each only when its flag is requested.
        /// Nothing is added before the job's original budget is established.
        /// </summary>
        static void PopulateWithBudget(this CostItemData data, CostItem costItem, EntityFlags entities)
        {
            // Budgets are only sent after the original budget is established, and only for the
            // budget kinds that were requested.
            if (entities.IsSet(EntityFlags.CurrentBudget | EntityFlags.OriginalBudget) && (costItem != null) && costItem.JobAttachedTo.IsOriginalBudgetEstablished)
            {
                if (entities.IsSet(EntityFlags.OriginalBudget))
                {
                    double[] costs = null;
                    // The getter fills the array by reference, indexed by cost category. The
                    // lambda reads it by category index and converts each value to the item's
                    // as-entered currency. Each block has its own costs variable, so the two
                    // lambdas never share an array.
                    costItem.GetOriginalBudgetTotalCosts(ref costs);
                    data.OriginalBudgetCosts = costItem.CreateCategoryCosts((bi, index) => bi.GetAsEnteredTotalCostValue(costs[index]));
                }

                if (entities.IsSet(EntityFlags.CurrentBudget))
                {
                    double[] costs = null;
                    costItem.GetCurrentBudgetTotalCosts(ref costs);
                    data.CurrentBudgetCosts = costItem.CreateCategoryCosts((bi, index) => bi.GetAsEnteredTotalCostValue(costs[index]));
                }
            }
        }

        /// <summary>
        /// Unlike the budget lists, the current estimate is added whatever flags are requested and
        /// whether or not a budget exists.
        /// </summary>
        static void PopulateWithCurrentEstimateCosts(this CostItemData data, CostItem costItem)
        {
            if (costItem == null)
                return;
            var costs = costItem.GetTotalCosts();
            data.CurrentEstimateCosts = costItem.CreateCategoryCosts((bi, index) => bi.GetAsEnteredTotalCostValue(costs[index]));
        }

        static void PopulateWithCurrentEstimatePlugCosts(this CostItemData data, CostItem costItem)
        {
            // When costItem is null this condition is false, so the code goes on and reaches
            // costItem anyway.
            if ((costItem != null) && (costItem.CostItemPlug == null) && !costItem.HasAdjustmentValues)
                return;

            var costs = costItem.GetCalculatedPlugTotalCosts();

            data.CurrentEstimatePlugCosts = costItem.CreateCategoryCosts((bi, index) => bi.GetAsEnteredTotalCostValue(costs[index]));
        }

        static double[] GetCalculatedPlugTotalCosts(this CostItem costItem)
        {
            // Plug values and adjustments are added together for each category. Example: a plug of
            // 100 and an adjustment of -20 in the same category give 80.
            var costs = CostCategoryManager.CreateCostsArray();
            var plugValues = costItem.GetCostItemPluggedValues();
            var adjustments = costItem.GetAdjustmentAmounts();
            // Both source arrays are indexed by the same positions as costs, so each must be at
            // least as long as costs. When both are null, the array comes back as CreateCostsArray
            // produced it.
            if ((plugValues != null) || (adjustments != null))
            {
                for (int i = 0; i < costs.Length; i++)
                {
                    if (plugValues != null)
                        costs[i] += plugValues[i];
                    if (adjustments != null)
                        costs[i] += adjustments[i];
                }
            }
            return costs;
        }

        /// <summary>
        /// Plug values depend on the stored take-off quantity. Without a plug the result is null,
        /// which GetCalculatedPlugTotalCosts treats as nothing to add.
        /// </summary>
        static double[] GetCostItemPluggedValues(this CostItem costItem)
        {
            return costItem.CostItemPlug?.GetPlugValues(costItem.TakeOffQuantity.StoredValue);
        }

        /// <summary>
        /// A null pay item gives null. After Populate most fields are set explicitly: prices go
        /// through the as-entered conversions, and unit, account, payment method and currency are
        /// sent by name or descriptor.
        /// </summary>
        public static PayItemData CreatePayItemData(this PayItem payItem, EntityFlags entities)
        {
            if (payItem == null)
                return null;

            var data = new PayItemData();
            data.Populate(payItem, entities);
            data.UID = payItem.UID.ToString("N");
            data.UnitPrice = payItem.GetAsEnteredUnitCostValue(payItem.UnitPrice);
            data.UnitOfMeasure = payItem.UnitOfMeasure.Name;
            data.Account = payItem.Account.CreateAccountDescriptor();
            data.PaymentMethod = payItem.PaymentMethod.TypeName;
            // These ten properties receive full tag data objects, each looked up in the pay item's
            // job; a missing tag gives null.
            data.UserTag1UID = CreateUserTagData(payItem.JobAttachedTo, payItem.UserTag1UID);
            data.UserTag2UID = CreateUserTagData(payItem.JobAttachedTo, payItem.UserTag2UID);
            data.UserTag3UID = CreateUserTagData(payItem.JobAttachedTo, payItem.UserTag3UID);
            data.UserTag4UID = CreateUserTagData(payItem.JobAttachedTo, payItem.UserTag4UID);
            data.UserTag5UID = CreateUserTagData(payItem.JobAttachedTo, payItem.UserTag5UID);
            data.UserTag6UID = CreateUserTagData(payItem.JobAttachedTo, payItem.UserTag6UID);
            data.UserTag7UID = CreateUserTagData(payItem.JobAttachedTo, payItem.UserTag7UID);
            data.UserTag8UID = CreateUserTagData(payItem.JobAttachedTo, payItem.UserTag8UID);
            data.UserTag9UID = CreateUserTagData(payItem.JobAttachedTo, payItem.UserTag9UID);
            data.UserTag10UID = CreateUserTagData(payItem.JobAttachedTo, payItem.UserTag10UID);
            data.PayQuantity = payItem.OriginalPayQuantity.Value;
            data.Currency = payItem.Currency.Name;
            data.TotalPrice = payItem.GetAsEnteredTotalCostValue(payItem.TotalPrice);
            data.CurrentBudgetTotalPrice = payItem.GetAsEnteredTotalCostValue(payItem.CurrentBudgetTotalPrice);
            data.OriginalBudgetTotalPrice = payItem.GetAsEnteredTotalCostValue(payItem.OriginalBudgetTotalPrice);
            data.SuspendedReasons = payItem.SuspendedReasons?.Trim().Replace(Environment.NewLine, ", ");
            return data;
        }

        /// <summary>
        /// Builds data for a real employment. The initializer sets derived values first and
        /// Populate runs after it, so a mapped property with the same name can replace an
        /// initialized value. Fields set after Populate, such as the curve, costs and maintained
        /// equipment, are final.
        /// </summary>
        public static ResourceEmploymentData CreateResourceEmploymentData(this ResourceEmployment employment, double[] costs, EntityFlags entities, bool isCostAsEntered)
        {
            // The resource descriptor falls back to "Ad-Hoc" when the resource has no code. A
            // missing account gives a null descriptor because CreateAccountDescriptor accepts
            // null. Hours and counts are split by contributor kind through the lambdas, and
            // billing rates are numbered 1 to 3.
            var data = new ResourceEmploymentData
            {
                Code = employment.UID.ToString("N"),
                Resource = employment.Resource.CreateResourceDescriptor(ResourceCodeAdHoc, entities),
                Assembly = employment.ResourceAssembly?.Code,
                Account = AccountFactory.GetFactory().GetAccount(employment.JobAttachedTo, employment.AccountUID).CreateAccountDescriptor(),
                UnitOfMeasure = employment.UnitOfMeasure.Name,
                LaborHours = employment.GetHours(e => e.IsManCountContributor),
                EquipHours = employment.GetHours(e => e.IsEquipmentCountContributor),
                LaborCount = employment.GetCount(e => e.IsManCountContributor),
                EquipCount = employment.GetCount(e => e.IsEquipmentCountContributor),
                Quantity = employment.GetQuantity(),
                BillingRate1 = employment.GetBillingRate(1).Value,
                BillingRate2 = employment.GetBillingRate(2).Value,
                BillingRate3 = employment.GetBillingRate(3).Value,
                BillingRateMarkup1 = employment.GetBillingRateMarkup(1).Value,
                BillingRateMarkup2 = employment.GetBillingRateMarkup(2).Value,
                BillingRateMarkup3 = employment.GetBillingRateMarkup(3).Value,
                BillingRateMarkupPercent1 = employment.GetBillingRateMarkupPercent(1),
                BillingRateMarkupPercent2 = employment.GetBillingRateMarkupPercent(2),
                BillingRateMarkupPercent3 = employment.GetBillingRateMarkupPercent(3),
                Tag1 = CreateUserTagData(employment.JobAttachedTo, employment.UserTag1UID),
                Tag2 = CreateUserTagData(employment.JobAttachedTo, employment.UserTag2UID),
                Tag3 = CreateUserTagData(employment.JobAttachedTo, employment.UserTag3UID),
                IsMaintenanceLaborResourceEmployment = (employment is MaintenanceLaborResourceEmployment),
            };
            // These Specified flags are forced to true so that zero counts, hours and quantities
            // are still written.
            data.EquipCountSpecified = data.LaborCountSpecified = data.LaborHoursSpecified = data.EquipHoursSpecified = data.QuantitySpecified = true;
            data.BillingRate1Specified = data.BillingRate2Specified = data.BillingRate3Specified = data.BillingRateMarkup1Specified = data.BillingRateMarkup2Specified = data.BillingRateMarkup3Specified = data.BillingRateMarkupPercent1Specified = data.BillingRateMarkupPercent2Specified = data.BillingRateMarkupPercent3Specified = true;

            var delta = employment.GetIsDeltaText()?.Trim().Replace(Environment.NewLine, ", ");
            if (!string.IsNullOrWhiteSpace(delta))
                data.DeltaFields = delta;

            // Runs after the initializer, the forced Specified flags and the delta text, so any
            // non-null mapped value replaces those.
            data.Populate(employment, entities);
            // The curve owner is the employment's cost item or its period-quantity schedule
            // ancestor, referenced by UID the same way as in CreateCostItemData.
            var costCurveEmployment = GetCostCurveCostItem(employment.CostItem);
            if ((costCurveEmployment != null) && costCurveEmployment.UsePeriodQuantities)
                data.ResourceCurve = costCurveEmployment.UID.ToString("N");

            // This value is overwritten on the next line by the per-scale costs built from the
            // employment itself.
            data.EmploymentCosts = data.CreateEmploymentCosts(employment.Currency, costs, isCostAsEntered);
            data.EmploymentCosts = CreateResourceEmploymentCosts(employment, entities);

            // The maintained equipment is found through the parent employment's
            // OwnerEmploymentUID. If the parent is not an Employment, or the lookup does not give
            // a ResourceEmployment, the property stays unset.
            if (data.IsMaintenanceLaborResourceEmployment)
            {
                var parentEmployment = employment.Parent as Employment;
                if (parentEmployment != null)
                {
                    var equipmentEmployment = EmploymentFactory.GetFactory().GetEmployment(employment.JobAttachedTo, parentEmployment.OwnerEmploymentUID) as ResourceEmployment;
                    if (equipmentEmployment != null)
                        data.MaintainedEquipmentResourceEmployment = equipmentEmployment.CreateResourceEmploymentDescriptor();
                }
            }

            return data;
        }

        /// <summary>
        /// Builds one cost record per scale, using CreateEmploymentCosts with a scale number.
        /// </summary>
        private static List<ResourceEmploymentCostData> CreateResourceEmploymentCosts(ResourceEmployment employment, EntityFlags entities)
        {
            var employmentCosts = new List<ResourceEmploymentCostData>();
            // Scales are numbered from 1. When there are no scales the result is null rather than
            // an empty list.
            for (var i = 1; i <= employment.GetNumberOfScales(); i++)
                employmentCosts.Add(employment.CreateEmploymentCosts(i, entities));

            if (!employmentCosts.Any())
                return null;

            return employmentCosts;
        }

        /// <summary>
        /// Builds an employment line for a cost item that has no employment record. Its Code is
        /// formatted from Guid.Empty, so every such line shares one code, and its resource carries
        /// resourceCode or "Ad-Hoc".
        /// </summary>
        public static ResourceEmploymentData CreateResourceEmploymentData(this CostItem costItem, string resourceCode, double[] costs, EntityFlags entities, bool isCostAsEntered)
        {
            var costCurveCostItem = GetCostCurveCostItem(costItem);
            // The resource descriptor is built from a null resource, so only its Code is set.
            // Without a period-quantity curve, ResourceCurve holds the default curve's Description
            // rather than a UID. TotalCost goes through GetDisplayValue in the item's currency,
            // while UnitCost is the raw Value.
            var data = new ResourceEmploymentData
            {
                Code = Guid.Empty.ToString("N"),
                Resource = CreateResourceDescriptor(null, resourceCode, entities),
                ResourceCurve = ((costCurveCostItem != null) && costCurveCostItem.UsePeriodQuantities) ? costCurveCostItem.UID.ToString("N") : costItem.DefaultCostCurve.Description,
                UnitOfMeasure = costItem.UnitOfMeasure.Name,
                Currency = costItem.Currency.Name,
                Quantity = costItem.TakeOffQuantity.Value,
                UnitCost = costItem.UnitCost.Value,
                TotalCost = CurrencyValue.GetDisplayValue(costItem.TotalCost, costItem.Currency),
            };
            // The billing-rate Specified flags stay at their default false here, unlike in the
            // employment overload.
            data.EquipCountSpecified = data.LaborCountSpecified = data.EquipHoursSpecified = data.LaborHoursSpecified = data.QuantitySpecified = true;

            // The single cost record reads the TotalCost computed in the initializer above, so
            // that assignment must come first.
            data.EmploymentCosts = data.CreateEmploymentCosts(costItem.Currency, costs, isCostAsEntered);

            return data;
        }

        /// <summary>
        /// Wraps per-category costs into one record at scale 1, with TotalCost taken from the data
        /// object. Each category cost is taken as-is when isCostAsEntered is true, otherwise
        /// converted with GetDisplayValue. A null costs array makes every category 0; all are then
        /// dropped, and ResourceCosts becomes null.
        /// </summary>
        private static List<ResourceEmploymentCostData> CreateEmploymentCosts(this ResourceEmploymentData employment, ICurrency currency, double[] costs, bool isCostAsEntered)
        {
            const int scale = 1;
            // Category codes take the data object's Code as prefix, giving "<Code>:<category
            // index>".
            var empData = new ResourceEmploymentCostData
            {
                Scale = scale,
                TotalCost = employment.TotalCost,
                ResourceCosts = employment.CreateCategoryCosts(currency, e => e.Code, (e, index) => (costs != null) ? ((isCostAsEntered) ? costs[index] : CurrencyValue.GetDisplayValue(costs[index], currency)) : 0)
            };
            return new List<ResourceEmploymentCostData> { empData };
        }

        /// <summary>
        /// Returns null for a null employment or for a scale outside 1 to GetNumberOfScales().
        /// </summary>
        private static ResourceEmploymentCostData CreateEmploymentCosts(this ResourceEmployment employment, int scale, EntityFlags entities)
        {
            if (employment == null)
                return null;

            if ((scale <= 0) || (scale > employment.GetNumberOfScales()))
                return null;

            // Element 0 of the displayed unit costs becomes TotalCost. The child categories are
            // read from the same array by their category index.
            var data = new ResourceEmploymentCostData
            {
                Scale = scale,
                TotalCost = employment.GetDisplayedUnitCosts(scale)[0],
            };

            var costs = employment.GetDisplayedUnitCosts(scale);
            // Category codes have the form "<employment code>:<scale>:<category index>".
            data.ResourceCosts = employment.CreateCategoryCosts(e => string.Format("{0}:{1}", employment.Code, scale), (e, index) => costs[index]);

            return data;
        }

        private static Dictionary<int, ResourceType> ResourceTypeMap
        {
            get
            {
                // The map is built lazily on first use and then kept for the life of the process.
                return mResourceTypeMap ?? (mResourceTypeMap = ResourceFactory.GetFactory().GetResourceTypesMap().OfType<DictionaryEntry>().ToDictionary(e => (int) e.Key, e => (ResourceType) e.Value));
            }
        }

        /// <summary>
        /// A null resource gives an empty ResourceData rather than null, unlike most Create methods
        /// here.
        /// </summary>
        public static ResourceData CreateResourceData(this Resource resource, EntityFlags entities)
        {
            var data = new ResourceData();
            
            if (resource == null)
                return data;

            data.Populate(resource, entities);
            data.Tag1 = CreateUserTagData(resource.JobAttachedTo, resource.UserTag1UID);
            data.Tag2 = CreateUserTagData(resource.JobAttachedTo, resource.UserTag2UID);
            data.Tag3 = CreateUserTagData(resource.JobAttachedTo, resource.UserTag3UID);
            data.Account = resource.Account.CreateAccountDescriptor();
            // The quantity is always reported as zero for a resource.
            data.Quantity = 0;
            ResourceType resourceType;
            // An unknown type code, or a null entry in the map, leaves ResourceType as Populate
            // set it.
            if (ResourceTypeMap.TryGetValue(resource.ResourceType, out resourceType) && (resourceType != null))
                data.ResourceType = resourceType.Name;
            if (resource is IEquipmentResource)
            {
                // FuelConsumption is written only when a fuel cost is assigned. The fuel unit cost
                // and its category code are written for every equipment resource.
                var fuelCost = resource.FuelCost;
                if (fuelCost != null)
                {
                    data.FuelType = fuelCost.Type;
                    data.FuelConsumption = resource.FuelConsumption.Value;
                    data.FuelConsumptionSpecified = true;
                }
                // The fuel unit cost is taken at scale 1, in the category named by the resource's
                // fuel field.
                data.FuelUnitCost = resource.GetUnitCost(1, CostCategoryManager.GetCostCategoryIndex(resource.CostDataFuelFieldName)).Value;
                data.FuelUnitCostSpecified = true;
                data.FuelCostCategoryCode = resource.CostDataFuelFieldName;
            }

            // One rate entry per scale, and null when the resource has no scales.
            data.ResourceRates = resource.CreateResourceRates(entities);

            return data;
        }

        static List<ResourceRateData> CreateResourceRates(this Resource resource, EntityFlags entities)
        {
            var resourceRates = new List<ResourceRateData>();
            for (var i = 1; i <= resource.NumberOfScales; i++)
                resourceRates.Add(resource.CreateResourceRateData(i, entities));

            if (!resourceRates.Any())
                return null;

            return resourceRates;
        }

        /// <summary>
        /// Returns null for a null resource or for a scale outside 1 to NumberOfScales. Element 0
        /// of the displayed unit costs becomes TotalCost. Category codes read "&lt;resource
        /// code&gt;:&lt;scale&gt;:&lt;category index&gt;"; example: code R1, scale 2, index 3 gives
        /// "R1:2:3".
        /// </summary>
        public static ResourceRateData CreateResourceRateData(this Resource resource, int scale, EntityFlags entities)
        {
            if (resource == null)
                return null;

            if ((scale <= 0) || (scale > resource.NumberOfScales))
                return null;

            var data = new ResourceRateData
            {
                Scale = scale,
                TotalCost = resource.GetDisplayedUnitCosts(scale)[0],
            };

            var costs = resource.GetDisplayedUnitCosts(scale);
            data.ResourceCosts = resource.CreateCategoryCosts(r => string.Format("{0}:{1}", resource.Code, scale), (r, index) => costs[index]);

            return data;
        }

        /// <summary>
        /// With a null resource only Code is set. This is how the employment line built from a cost
        /// item gets its resource.
        /// </summary>
        public static ResourceDescriptor CreateResourceDescriptor(this Resource resource, string resourceCode, EntityFlags entities)
        {
            var data = new ResourceDescriptor();
            if (resource != null)
                data.Populate(resource, entities);
            // A resource with no code, or no resource at all, gets the supplied code. If that is
            // empty, it falls back to "Ad-Hoc".
            if (data.Code == null)
                data.Code = !string.IsNullOrEmpty(resourceCode) ? resourceCode : ResourceCodeAdHoc;
            return data;
        }

        /// <summary>
        /// A null assembly gives an empty object. OfType skips null entries in Members, so no null
        /// member data is added. With no members, AssemblyMembers keeps its earlier value.
        /// </summary>
        public static ResourceAssemblyData CreateResourceAssemblyData(this ResourceAssembly assembly, EntityFlags entities)
        {
            var data = new ResourceAssemblyData();
            if (assembly == null)
                return data;

            data.Populate(assembly, entities);
            data.Tag1 = CreateUserTagData(assembly.JobAttachedTo, assembly.Tag1UID);
            data.Tag2 = CreateUserTagData(assembly.JobAttachedTo, assembly.Tag2UID);
            data.Tag3 = CreateUserTagData(assembly.JobAttachedTo, assembly.Tag3UID);
            var members = assembly.Members.OfType<ResourceAssemblyMember>().Select(m => m.CreateResourceAssemblyMemberData(entities)).ToList();
            if (members.Any())
                data.AssemblyMembers = members;

            return data;
        }

        public static ResourceAssemblyMemberData CreateResourceAssemblyMemberData(this ResourceAssemblyMember member, EntityFlags entities)
        {
            if (member == null)
                return null;

            var data = new ResourceAssemblyMemberData();
            data.Populate(member, entities);

            // The member's resource is described with its own code as fallback, so "Ad-Hoc"
            // appears only when that code is null or empty.
            var resource = member.GetResource();
            if (resource != null)
                data.Resource = resource.CreateResourceDescriptor(resource.Code, entities);

            return data;
        }

        /// <summary>
        /// Only the mapped fields are copied; a null unit gives null.
        /// </summary>
        public static UnitOfMeasureData CreateUnitOfMeasureData(this UnitOfMeasure um, EntityFlags entities)
        {
            if (um == null)
                return null;

            var data = new UnitOfMeasureData();
            data.Populate(um, entities);
            
            return data;
        }

        public static CurrencyData CreateCurrencyData(this Currency currency, EntityFlags entities)
        {
            if (currency == null)
                return null;

            var data = new CurrencyData();
            data.Populate(currency, entities);
            // The rate is inverted, so a stored rate of 4 is sent as 0.25. A zero or negative rate
            // is left as it is.
            if (data.ConversionRate > 0)
                data.ConversionRate = 1 / data.ConversionRate;
            
            return data;
        }

        /// <summary>
        /// A null tag gives null, so the Job/Guid overload below can pass an unresolved lookup
        /// straight in.
        /// </summary>
        public static UserTagData CreateUserTagData(this UserTag userTag)
        {
            if (userTag == null)
                return null;

            var data = new UserTagData();
            // Tags are always populated with the Project flags, whatever flags the caller asked
            // for.
            data.Populate(userTag, EntityFlags.Project);
            data.UID = userTag.UID.ToString("N");

            // FieldName becomes the default caption of the tag's field in its factory's table.
            // Without a field record it keeps what Populate wrote.
            var field = FieldFactory.GetFactory().GetField(userTag.JobAttachedTo, userTag.FieldUID);
            if (field != null)
            {
                var factory = FactoryFactory.GetFactory().GetFactory(userTag.JobAttachedTo, field.FactoryUID);

                data.FieldName = ColumnCaptionManager.GetDefaultCaption(factory.TableName, field.FieldName, false);
            }

            return data;
        }

        /// <summary>
        /// When GetUserTag returns null, the call still works because it is an extension method,
        /// and it yields null.
        /// </summary>
        public static UserTagData CreateUserTagData(Job job, Guid tagUid)
        {
            return UserTagFactory.GetFactory().GetUserTag(job, tagUid).CreateUserTagData();
        }

        public static ProgressItemData CreateProgressItemData(this ProgressItem progressItem, EntityFlags entities)
        {
            if (progressItem == null)
                return null;

            var data = new ProgressItemData();
            data.Populate(progressItem, entities);
            // The remaining forecast hours are the average hours per unit multiplied by the
            // remaining quantity. Example: 2.5 × 40 = 100.
            data.ManHoursForecastRemaining = progressItem.ManHoursPerUMAverage*progressItem.QuantityRemaining;
            data.Account = progressItem.Account.CreateAccountDescriptor();
            // Only progress items tied to a cost item carry a cost item descriptor.
            if (progressItem is CostItemProgressItem)
                data.CostItem = (((CostItemProgressItem) progressItem).CostItem).CreateCostItemDescriptor();
            // Forecast costs are added only when Forecast is requested, per category and in
            // as-entered currency.
            if (entities.IsSet(EntityFlags.Forecast))
                data.ForecastCosts = progressItem.CreateCategoryCosts((pi, index) => pi.GetAsEnteredTotalCostValue(pi.GetTotalCostForecast(index)));

            // Details follow SortedDetails order. When there are none, Details keeps its earlier
            // value.
            var details = progressItem.SortedDetails.OfType<ProgressItemDetail>().Select(d => d.CreateProgressItemDetailData(entities)).ToList();
            if (details.Any())
                data.Details = details;
            return data;
        }

        public static ProgressItemDetailData CreateProgressItemDetailData(this ProgressItemDetail detail, EntityFlags entities)
        {
            if (detail == null)
                return null;

            var data = new ProgressItemDetailData();
            data.Populate(detail, entities);
            data.Tag1 = CreateUserTagData(detail.JobAttachedTo, detail.UserTag1UID);
            data.Tag2 = CreateUserTagData(detail.JobAttachedTo, detail.UserTag2UID);
            data.Tag3 = CreateUserTagData(detail.JobAttachedTo, detail.UserTag3UID);
            data.Tag4 = CreateUserTagData(detail.JobAttachedTo, detail.UserTag4UID);
            data.Tag5 = CreateUserTagData(detail.JobAttachedTo, detail.UserTag5UID);
            data.UID = detail.UID.ToString("N");
            // WBS code and unit come from the linked cost item only for cost-item progress items;
            // other details keep their mapped values.
            if (detail.ProgressItem is CostItemProgressItem)
            {
                data.WbsCode = ((CostItemProgressItem) detail.ProgressItem).CostItem.WbsCode;
                data.UnitOfMeasure = ((CostItemProgressItem) detail.ProgressItem).CostItem.UnitOfMeasure.Name;
            }
            data.Expenses = detail.CreateExpenses(entities);

            // Weather is sent as its description text; no matching tag leaves it unset.
            var weather = WeatherTagFactory.GetFactory().GetWeather(detail.JobAttachedTo, detail.WeatherTagUID);
            if (weather != null)
                data.Weather = weather.Description;

            // DataSource is read through the column path, so a lookup Guid resolves to its display
            // text.
            var p = GetBusinessObjectPropertyValue(detail, detail.Factory.GetColumnInfo("DataSource"));
            // A Guid whose lookup failed is sent in "N" format, and an empty one is omitted.
            if (p is Guid)
                p = Guid.Empty.Equals(p) ? null : ((Guid) p).ToString("N");
            if (p != null)
                data.DataSource = (string)p;

            return data;
        }

        /// <summary>
        /// Null instead of an empty list when the detail has no expenses.
        /// </summary>
        private static List<ProgressItemExpenseData> CreateExpenses(this ProgressItemDetail detail, EntityFlags entities)
        {
            var expenses = detail.Expenses.OfType<ProgressItemDetailExpense>().Select(e => e.CreateProgressItemExpenseData(entities)).ToList();
            if (!expenses.Any())
                return null;
            return expenses;
        }

        public static ProgressItemExpenseData CreateProgressItemExpenseData(this ProgressItemDetailExpense expense, EntityFlags entities)
        {
            if (expense == null)
                return null;

            var data = new ProgressItemExpenseData();
            data.Populate(expense, entities);
            data.UID = expense.UID.ToString("N");
            // Each type flag has its Specified flag set only when true, so a false flag is not
            // marked as present. Rented equipment counts as equipment.
            data.IsLaborExpense = (expense.Resource is LaborResource);
            if (data.IsLaborExpense)
                data.IsLaborExpenseSpecified = true;
            data.IsEquipExpense = (expense.Resource is EquipmentResource || expense.Resource is RentedEquipmentResource);
            if (data.IsEquipExpense)
                data.IsEquipExpenseSpecified = true;
            data.ExpenseCosts = expense.CreateCategoryCosts((e, index) => e.GetAsEnteredTotalCostValue(e.GetTotalCost(index)));
            // An empty commitment UID leaves CommitmentUID unset. "{0:N}" gives the same 32-digit
            // form as ToString("N").
            if (expense.CommitmentUID != Guid.Empty)
                data.CommitmentUID = string.Format("{0:N}", expense.CommitmentUID);

            return data;
        }

        /// <summary>
        /// A null commitment gives null. The contact appears twice: its company name goes to
        /// ContactUID and its UID in "N" format to SellerUID. Details are converted with the same
        /// flags.
        /// </summary>
        public static CommitmentData CreateCommitmentData(this Commitment commitment, EntityFlags entities)
        {
            if (commitment == null)
                return null;

            var data = new CommitmentData();
            data.Populate(commitment, entities);
            data.UID = commitment.UID.ToString("N");
            data.ContactUID = CreateSellerDescriptor(commitment.JobAttachedTo, commitment.ContactUID);
            data.SellerUID = commitment.ContactUID.ToString("N");
            data.CommitmentDate = commitment.CommitDate;
            data.UserTag1UID = CreateUserTagData(commitment.JobAttachedTo, commitment.UserTag1UID);
            data.UserTag2UID = CreateUserTagData(commitment.JobAttachedTo, commitment.UserTag2UID);
            data.UserTag3UID = CreateUserTagData(commitment.JobAttachedTo, commitment.UserTag3UID);
            data.UserTag4UID = CreateUserTagData(commitment.JobAttachedTo, commitment.UserTag4UID);
            data.UserTag5UID = CreateUserTagData(commitment.JobAttachedTo, commitment.UserTag5UID);
            data.UserTag6UID = CreateUserTagData(commitment.JobAttachedTo, commitment.UserTag6UID);

            data.CommitmentDetails = CreateCommitmentDetails(commitment, entities);

            return data;
        }

        /// <summary>
        /// Null when the commitment has no details.
        /// </summary>
        private static List<CommitmentDetailData> CreateCommitmentDetails(Commitment commitment, EntityFlags entities)
        {
            var commitmentDetails = commitment.GetDetails().Select(i => i.CreateCommitmentDetailData(entities)).ToList();
            if (!commitmentDetails.Any())
                return null;
            return commitmentDetails;
        }

        /// <summary>
        /// ItemUID holds the cost item UID in "N" format. Committed cost and percent are copied as
        /// they are, and the quantity is unwrapped with Value.
        /// </summary>
        private static CommitmentDetailData CreateCommitmentDetailData(this CommitmentDetail commitmentDetail, EntityFlags entities)
        {
            var data = new CommitmentDetailData();
            data.Populate(commitmentDetail, entities);
            data.ItemUID = string.Format("{0:N}", commitmentDetail.CostItemUID);
            data.CommittedCost = commitmentDetail.CommittedCost;
            data.CommittedPercent = commitmentDetail.CommittedPercent;
            data.CommittedQuantity = commitmentDetail.CommittedQuantity.Value;
            return data;
        }

        /// <summary>
        /// A null quote gives null. Unlike the commitment, ContactUID here holds the contact's UID
        /// in "N" format, and RFQUID is set only when it is not empty.
        /// </summary>
        public static QuoteData CreateQuoteData(this Quote quote, EntityFlags entities)
        {
            if (quote == null)
                return null;

            var data = new QuoteData();
            data.Populate(quote, entities);
            data.UID = quote.UID.ToString("N");
            data.ContactUID = quote.ContactUID.ToString("N");
            data.Tag1UID = CreateUserTagData(quote.JobAttachedTo, quote.Tag1UID);
            data.Tag2UID = CreateUserTagData(quote.JobAttachedTo, quote.Tag2UID);
            data.Tag3UID = CreateUserTagData(quote.JobAttachedTo, quote.Tag3UID);
            if (quote.RFQUID != Guid.Empty)
                data.RFQUID = quote.RFQUID.ToString("N");

            data.QuoteItems = CreateQuoteItems(quote, entities);

            return data;
        }

        /// <summary>
        /// Null when the quote has no items.
        /// </summary>
        private static List<QuoteItemData> CreateQuoteItems(Quote quote, EntityFlags entities)
        {
            var quoteItems = quote.QuoteItems.Select(i => i.CreateQuoteItemsData(entities)).ToList();
            if (!quoteItems.Any())
                return null;
            return quoteItems;
        }

        /// <summary>
        /// Each item gets its own UID and the UID of the item it refers to, both in "N" format.
        /// </summary>
        public static QuoteItemData CreateQuoteItemsData(this QuoteItem quoteItem, EntityFlags entities)
        {
            if (quoteItem == null)
                return null;

            var data = new QuoteItemData();
            data.Populate(quoteItem, entities);
            data.UID = quoteItem.UID.ToString("N");
            data.ItemUID = quoteItem.ItemUID.ToString("N");

            return data;
        }

        public static ContactData CreateContactData(this Contact contact, EntityFlags entities)
        {
            if (contact == null)
                return null;

            var contactData = new ContactData();
            contactData.Populate(contact, entities);
            return contactData;
        }

        /// <summary>
        /// Contacts come from libraryJob, ordered by GetFullName(false), and each is converted with
        /// the same flags. An empty library gives an empty list, not null.
        /// </summary>
        public static List<ContactData> CreateContacts(this Job libraryJob, EntityFlags entities)
        {
            return ContactFactory.GetFactory().GetBusinessObjects(libraryJob).OfType<Contact>().OrderBy(c => c.GetFullName(false)).Select(c => c.CreateContactData(entities)).ToList();
        }

        /// <summary>
        /// Null when GetContact finds no contact for the UID.
        /// </summary>
        public static string CreateContactDescriptor(Job job, Guid uid)
        {
            return ContactFactory.GetFactory().GetContact(job, uid)?.ContactDescriptor;
        }

        /// <summary>
        /// Null when no contact is found; otherwise the contact's company name.
        /// </summary>
        public static string CreateSellerDescriptor(Job job, Guid uid)
        {
            return ContactFactory.GetFactory().GetContact(job, uid)?.CompanyName;
        }

        /// <summary>
        /// Builds one category entry. Code is "&lt;parentCode&gt;:&lt;categoryIndex&gt;"; example:
        /// parent A1 and index 3 give "A1:3". CostSpecified is always true, so even a zero cost
        /// passed in directly is marked present. currency must not be null, since its Name is read.
        /// </summary>
        public static CategoryCostData CreateCategoryCostData(string parentCode, ICurrency currency, int categoryIndex, double cost)
        {
            return new CategoryCostData
            {
                Code = string.Format("{0}:{1}", parentCode, categoryIndex),
                Category = CostCategoryManager.GetCostCategory(categoryIndex).Name,
                Currency = currency.Name,
                Cost = cost,
                CostSpecified = true,
            };
        }

        private static List<CategoryCostData> CreateCategoryCosts<T>(this T bo, Func<T, int, double> costGetter) where T : BusinessObject
        {
            return bo.CreateCategoryCosts(null, costGetter);
        }

        /// <summary>
        /// Costs are read for each index in ChildCostCategoryIndices, in the object's own currency.
        /// Example: child indices 1, 2, 3 with costs 0, 50, 0 give one entry, for index 2.
        /// </summary>
        private static List<CategoryCostData> CreateCategoryCosts<T>(this T bo, Func<T, string> codeGetter, Func<T, int, double> costGetter) where T : BusinessObject
        {
            // Without a code getter, category codes are built from the object UID in "N" format.
            if (codeGetter == null)
                codeGetter = b => b.UID.ToString("N");

            // Only child categories with a value that is not zero are sent. If every value is zero
            // the result is null rather than an empty list.
            var dataItems = CostCategoryManager.ChildCostCategoryIndices
                .Select(index => new { Index = index, Value = costGetter(bo, index) })
                .Where(x => !BusinessObject.IsZero(x.Value))
                .Select(x => CreateCategoryCostData(codeGetter(bo), bo.Currency, x.Index, x.Value)).ToList();

            if (!dataItems.Any())
                return null;
            return dataItems;
        }

        /// <summary>
        /// Same filtering as the business object overload, for data objects. The currency is passed
        /// in, and there is no default code getter, so codeGetter must not be null.
        /// </summary>
        private static List<CategoryCostData> CreateCategoryCosts<T>(this T bo, ICurrency currency, Func<T, string> codeGetter, Func<T, int, double> costGetter) where T : BusinessObjectData
        {
            var dataItems = CostCategoryManager.ChildCostCategoryIndices
                .Select(index => new { Index = index, Value = costGetter(bo, index) })
                .Where(x => !BusinessObject.IsZero(x.Value))
                .Select(x => CreateCategoryCostData(codeGetter(bo), currency, x.Index, x.Value)).ToList();

            if (!dataItems.Any())
                return null;
            return dataItems;
        }

        /// <summary>
        /// A null change gives null. Three tags and the budget change details are added after
        /// Populate.
        /// </summary>
        public static ChangeData CreateChangeData(this Change change, EntityFlags entities)
        {
            if (change == null)
                return null;

            var data = new ChangeData();
            data.Populate(change, entities);
            data.Tag1 = CreateUserTagData(change.JobAttachedTo, change.UserTag1UID);
            data.Tag2 = CreateUserTagData(change.JobAttachedTo, change.UserTag2UID);
            data.Tag3 = CreateUserTagData(change.JobAttachedTo, change.UserTag3UID);

            data.BudgetChangeDetails = CreateBudgetChangeDetails(change, entities);

            return data;
        }

        /// <summary>
        /// Null when the change has no budget change details.
        /// </summary>
        private static List<BudgetChangeDetailData> CreateBudgetChangeDetails(Change change, EntityFlags entities)
        {
            var budgetItems = change.GetBudgetChangeDetails().Select(d => d.CreateBudgetChangeDetailData(entities)).ToList();
            if (!budgetItems.Any())
                return null;
            return budgetItems;
        }

        public static BudgetChangeDetailData CreateBudgetChangeDetailData(this BudgetChangeDetail detail, EntityFlags entities)
        {
            if (detail == null)
                return null;

            var data = new BudgetChangeDetailData();
            
            data.Populate(detail, entities);

            // The property is read by name through reflection. If the runtime type has no
            // BudgetItem property, this throws.
            var costItemBudgetItem = detail.GetType().GetProperty("BudgetItem").GetValue(detail, null) as CostItemBudgetItem;
            // Details whose budget item is not a CostItemBudgetItem get neither the cost item
            // descriptor nor the cost changes.
            if (costItemBudgetItem != null)
            {
                var costItem = costItemBudgetItem.CostItem;
                data.CostItem = costItem.CreateCostItemDescriptor();
                data.BudgetCostChanges = detail.CreateCategoryCosts((d, index) => d.GetAsEnteredTotalCostValue(d.GetTotalCost(index)));
            }

            return data;
        }

        /// <summary>
        /// Points come from the factory for this curve, ordered by RowNumber. With none,
        /// CostCurvePoints keeps its earlier value.
        /// </summary>
        public static CostCurveData CreateCostCurveData(this CostCurve costCurve, EntityFlags entities)
        {
            var data = new CostCurveData();
            data.Populate(costCurve, entities);

            var points = CostCurvePointFactory.GetFactory().GetCostCurvePoints(costCurve.JobAttachedTo, costCurve).OfType<CostCurvePoint>().OrderBy(p => p.RowNumber).Select(p => p.CreateCostCurvePointData(entities)).ToList();
            
            if (points.Any())
                data.CostCurvePoints = points;

            return data;
        }

        public static CostCurveData CreateCostCurveData(this CostItem costItem, EntityFlags entities)
        {
            // Returns null unless the item uses period quantities. The curve's UID and description
            // are both the item's UID.
            if (!costItem.UsePeriodQuantities)
                return null;

            var costCurveData = new CostCurveData
            {
                UID = costItem.UID.ToString("N"),
                Description = costItem.UID.ToString("N"),
            };

            // The text is parsed into value fractions, with 1.0 passed to the parser. A null or
            // empty result leaves the curve without points.
            var valuePercents = PeriodQuantityUtil.GetPeriodQuantityValues(costItem.PeriodQuantityText, 1.0);
            if ((valuePercents != null) && (valuePercents.Length > 0))
            {
                // Durations are spread evenly across the points. The last point is pinned to
                // exactly 1 so that rounding cannot leave it short; with 3 points the durations
                // are 0.333…, 0.666… and 1.
                var durationPercent = (decimal)(1.0 / valuePercents.Length);
                // Each generated point gets a new random UID in the default dashed format, so the
                // UIDs differ on every call. The initializer sets RowNumber before
                // DurationPercent, and ++index only changes the lambda's local copy. Example: the
                // second of four points has index 1, RowNumber 2 and DurationPercent 2 × 0.25 =
                // 0.5.
                costCurveData.CostCurvePoints = valuePercents.Select((vp, index) => new CostCurvePointData
                {
                    UID = Guid.NewGuid().ToString(),
                    RowNumber = index + 1,
                    DurationPercent = ((index == (valuePercents.Length - 1)) ? decimal.One : (++index * durationPercent)),
                    ValuePercent = (decimal)vp
                }).ToList();
            }

            return costCurveData;
        }

        /// <summary>
        /// The percentages are cast from the point's values to decimal after Populate, replacing
        /// any mapped values.
        /// </summary>
        public static CostCurvePointData CreateCostCurvePointData(this CostCurvePoint costCurvePoint, EntityFlags entities)
        {
            var pointData = new CostCurvePointData();            
            pointData.Populate(costCurvePoint, entities);

            pointData.DurationPercent = (decimal)costCurvePoint.DurationPercent;
            pointData.ValuePercent = (decimal)costCurvePoint.ValuePercent;
            
            return pointData;
        }

        public static AccountData CreateAccountData(this Account account, EntityFlags entities)
        {
            if (account == null)
                return null;

            AccountData accountData = new AccountData();
            accountData.Populate(account, entities);
            // Returns the same object after adding twenty tags looked up in the account's job.
            return PopulateAccountUserTagsData(account, accountData);
        }

        private static AccountData PopulateAccountUserTagsData(Account account, AccountData data)
        {
            data.Tag1 = CreateUserTagData(account.JobAttachedTo, account.UserTag1UID);
            data.Tag2 = CreateUserTagData(account.JobAttachedTo, account.UserTag2UID);
            data.Tag3 = CreateUserTagData(account.JobAttachedTo, account.UserTag3UID);
            data.Tag4 = CreateUserTagData(account.JobAttachedTo, account.UserTag4UID);
            data.Tag5 = CreateUserTagData(account.JobAttachedTo, account.UserTag5UID);
            data.Tag6 = CreateUserTagData(account.JobAttachedTo, account.UserTag6UID);
            data.Tag7 = CreateUserTagData(account.JobAttachedTo, account.UserTag7UID);
            data.Tag8 = CreateUserTagData(account.JobAttachedTo, account.UserTag8UID);
            data.Tag9 = CreateUserTagData(account.JobAttachedTo, account.UserTag9UID);
            data.Tag10 = CreateUserTagData(account.JobAttachedTo, account.UserTag10UID);
            data.Tag11 = CreateUserTagData(account.JobAttachedTo, account.UserTag11UID);
            data.Tag12 = CreateUserTagData(account.JobAttachedTo, account.UserTag12UID);
            data.Tag13 = CreateUserTagData(account.JobAttachedTo, account.UserTag13UID);
            data.Tag14 = CreateUserTagData(account.JobAttachedTo, account.UserTag14UID);
            data.Tag15 = CreateUserTagData(account.JobAttachedTo, account.UserTag15UID);
            data.Tag16 = CreateUserTagData(account.JobAttachedTo, account.UserTag16UID);
            data.Tag17 = CreateUserTagData(account.JobAttachedTo, account.UserTag17UID);
            data.Tag18 = CreateUserTagData(account.JobAttachedTo, account.UserTag18UID);
            data.Tag19 = CreateUserTagData(account.JobAttachedTo, account.UserTag19UID);
            data.Tag20 = CreateUserTagData(account.JobAttachedTo, account.UserTag20UID);
            return data;
        }

        /// <summary>
        /// Tags, category totals and utilized cost items are added after Populate; each step writes
        /// its own properties.
        /// </summary>
        public static AccountUtilizationData CreateAccountUtilizationData(this AccountUtilization accountUtilization, EntityFlags entities)
        {
            var data = new AccountUtilizationData();
            data.Populate(accountUtilization, entities);

            data.PopulateAccountUtilizationUserTags(accountUtilization);
            data.PopulateAccountUtilizationCategoryCosts(accountUtilization);
            data.PopulateAccountUtilizationCostItemsUtilized(accountUtilization, entities);

            return data;
        }

        static void PopulateAccountUtilizationUserTags(this AccountUtilizationData accountUtilizationData, AccountUtilization accountUtilization)
        {
            accountUtilizationData.Tag1 = CreateUserTagData(accountUtilization.JobAttachedTo, accountUtilization.UserTag1UID);
            accountUtilizationData.Tag2 = CreateUserTagData(accountUtilization.JobAttachedTo, accountUtilization.UserTag2UID);
            accountUtilizationData.Tag3 = CreateUserTagData(accountUtilization.JobAttachedTo, accountUtilization.UserTag3UID);
            accountUtilizationData.Tag4 = CreateUserTagData(accountUtilization.JobAttachedTo, accountUtilization.UserTag4UID);
            accountUtilizationData.Tag5 = CreateUserTagData(accountUtilization.JobAttachedTo, accountUtilization.UserTag5UID);
            accountUtilizationData.Tag6 = CreateUserTagData(accountUtilization.JobAttachedTo, accountUtilization.UserTag6UID);
            accountUtilizationData.Tag7 = CreateUserTagData(accountUtilization.JobAttachedTo, accountUtilization.UserTag7UID);
            accountUtilizationData.Tag8 = CreateUserTagData(accountUtilization.JobAttachedTo, accountUtilization.UserTag8UID);
            accountUtilizationData.Tag9 = CreateUserTagData(accountUtilization.JobAttachedTo, accountUtilization.UserTag9UID);
            accountUtilizationData.Tag10 = CreateUserTagData(accountUtilization.JobAttachedTo, accountUtilization.UserTag10UID);
            accountUtilizationData.Tag11 = CreateUserTagData(accountUtilization.JobAttachedTo, accountUtilization.UserTag11UID);
            accountUtilizationData.Tag12 = CreateUserTagData(accountUtilization.JobAttachedTo, accountUtilization.UserTag12UID);
            accountUtilizationData.Tag13 = CreateUserTagData(accountUtilization.JobAttachedTo, accountUtilization.UserTag13UID);
            accountUtilizationData.Tag14 = CreateUserTagData(accountUtilization.JobAttachedTo, accountUtilization.UserTag14UID);
            accountUtilizationData.Tag15 = CreateUserTagData(accountUtilization.JobAttachedTo, accountUtilization.UserTag15UID);
            accountUtilizationData.Tag16 = CreateUserTagData(accountUtilization.JobAttachedTo, accountUtilization.UserTag16UID);
            accountUtilizationData.Tag17 = CreateUserTagData(accountUtilization.JobAttachedTo, accountUtilization.UserTag17UID);
            accountUtilizationData.Tag18 = CreateUserTagData(accountUtilization.JobAttachedTo, accountUtilization.UserTag18UID);
            accountUtilizationData.Tag19 = CreateUserTagData(accountUtilization.JobAttachedTo, accountUtilization.UserTag19UID);
            accountUtilizationData.Tag20 = CreateUserTagData(accountUtilization.JobAttachedTo, accountUtilization.UserTag20UID);
        }

        static void PopulateAccountUtilizationCategoryCosts(this AccountUtilizationData accountUtilizationData, AccountUtilization accountUtilization)
        {
            // A new list is always assigned, so a utilization with no positive totals gets an
            // empty list. CreateCategoryCosts gives null in that case.
            accountUtilizationData.CategoryTotalCosts = new List<CategoryCostData>();
            foreach (var costCategoryIndexFromCostData in CostCategoryManager.ChildCostCategoryIndices)
            {
                // Categories with a total below 1E-8 are skipped, and that includes negative
                // totals.
                if ((accountUtilization.GetCategoryTotalCost(costCategoryIndexFromCostData) < 1E-8))
                    continue;
                
                // The total is read again for conversion into the utilization's currency. The
                // entry codes use the utilization's Code as prefix.
                var cost = CurrencyValue.GetDisplayValue(accountUtilization.GetCategoryTotalCost(costCategoryIndexFromCostData), accountUtilization.Currency);
                var categoryCost = CreateCategoryCostData(accountUtilization.Code, accountUtilization.Currency, costCategoryIndexFromCostData, cost);
                accountUtilizationData.CategoryTotalCosts.Add(categoryCost);
            }
        }

        static void PopulateAccountUtilizationCostItemsUtilized(this AccountUtilizationData accountUtilizationData, AccountUtilization accountUtilization,
            EntityFlags entities)
        {
            var costItemsUtilized = accountUtilization.CostItemUtilizations.Select(costItemUtilization => CreateAccountCostItemUtilization(costItemUtilization, entities))
                    .Where(costItemUtilized => costItemUtilized != null).ToList();
            // Null utilizations are dropped. An empty list is assigned rather than null.
            accountUtilizationData.UtilizedCostItems = costItemsUtilized;
        }

        /// <summary>
        /// Descriptors always use the Project flags, so the caller's flags do not affect which
        /// fields they carry. A null account gives null.
        /// </summary>
        public static AccountDescriptor CreateAccountDescriptor(this Account account)
        {
            if (account == null)
                return null;
            var accountDescriptor = new AccountDescriptor();
            accountDescriptor.Populate(account, EntityFlags.Project);
            return accountDescriptor;
        }

        /// <summary>
        /// A null item gives null, so callers can pass a lookup result straight in.
        /// </summary>
        public static CostItemDescriptor CreateCostItemDescriptor(this CostItem costItem)
        {
            if (costItem == null)
                return null;
            var descriptor = new CostItemDescriptor();
            descriptor.Populate(costItem, EntityFlags.Project);
            return descriptor;
        }

        public static ResourceEmploymentDescriptor CreateResourceEmploymentDescriptor(this ResourceEmployment employment)
        {
            if (employment == null)
                return null;
            var descriptor = new ResourceEmploymentDescriptor();
            descriptor.Populate(employment, EntityFlags.Project);
            return descriptor;
        }

        /// <summary>
        /// The category code is its name. A top-level category has a null ParentCode.
        /// </summary>
        private static CostCategoryData CreateCostCategoryData(CostCategory category)
        {
            return new CostCategoryData
            {
                Code = category.Name,
                Description = category.Caption,
                ParentCode = category.Parent?.Name,
            };
        }

        /// <summary>
        /// Lists every category from CostCategoryManager, not only the child categories used for
        /// cost entries. Null when the flag is not requested.
        /// </summary>
        public static List<CostCategoryData> CreateCostCategories(this EntityFlags entities)
        {
            if (entities.IsSet(EntityFlags.CostCategories))
            {
                return CostCategoryManager.CostCategories.OfType<CostCategory>().Select(CreateCostCategoryData).ToList();

            }
            else
                return null;
        }

        /// <summary>
        /// A fixed list of two entries. Codes are the enumeration member names and descriptions
        /// come from UIContent.
        /// </summary>
        public static List<FieldDocumentTypeData> CreateFieldDocumentTypes(this EntityFlags entities)
        {
            if (entities.IsSet(EntityFlags.FieldDocumentTypes))
            {
                return new List<FieldDocumentTypeData>
                {
                    new FieldDocumentTypeData
                    {
                        Code = ProgressItemDetail.DetailTypes.ItemDirect.ToString(),
                        Description = UIContent.ProgressItemDetailEntryDirect
                    },
                    new FieldDocumentTypeData
                    {
                        Code = ProgressItemDetail.DetailTypes.ItemTimeSheet.ToString(),
                        Description = UIContent.ProgressItemDetailEntryTimesheet
                    },
                };
            }
            else
                return null;
        }

        /// <summary>
        /// Resource types are ordered by DisplayOrder and sent by name and display name.
        /// </summary>
        public static List<ResourceTypeData> CreateResourceTypes(this EntityFlags entities)
        {
            if (entities.IsSet(EntityFlags.ResourceTypes))
            {
                return ResourceTypeMap.OrderBy(e => e.Value.DisplayOrder).Select(e => new ResourceTypeData
                {
                    Code = e.Value.Name,
                    Description = e.Value.DisplayName
                }).ToList();

            }
            else
                return null;
        }

        public static ActualResourceData CreateActualResourceData(this ActualResource actualResource, EntityFlags entities)
        {
            if (actualResource == null)
                return null;
            var data = new ActualResourceData();
            data.Populate(actualResource, entities);
            data.Type = "GetType";
            
            return data;
        }

        /// <summary>
        /// Actual resources come from libraryJob, ordered by type and then identification number.
        /// The result is null both when the flag is not requested and when none exist.
        /// </summary>
        public static List<ActualResourceData> CreateActualResources(this Job libraryJob, EntityFlags entities)
        {
            if (entities.IsSet(EntityFlags.ActualResources))
            {
                var actualResources = ActualResourceFactory.GetFactory().GetBusinessObjects(libraryJob).OfType<ActualResource>()
                    .OrderBy(ar => ar.ActualResourceType)
                    .ThenBy(ar => ar.IdentificationNumber)
                    .Select(ar => ar.CreateActualResourceData(entities))
                    .ToList();

                if (!actualResources.Any())
                    return null;
                return actualResources.ToList();
            }
            else
                return null;
        }

        /// <summary>
        /// The account is found by UID in the fuel cost's job. If it is not found, the descriptor
        /// is null.
        /// </summary>
        public static FuelData CreateFuelData(this FuelCost fuelCost, EntityFlags entities)
        {
            if (fuelCost == null)
                return null;

            var fuelData = new FuelData();
            fuelData.Populate(fuelCost, entities);
            var account = AccountFactory.GetFactory().GetAccount(fuelCost.JobAttachedTo, fuelCost.AccountUID);
            fuelData.Account = account.CreateAccountDescriptor();
            return fuelData;
        }

        /// <summary>
        /// Returns the rolled-up schedule ancestor when that ancestor uses period quantities,
        /// otherwise the item itself. Callers still test UsePeriodQuantities on the result, because
        /// the item itself may not use them.
        /// </summary>
        private static CostItem GetCostCurveCostItem(CostItem costItem)
        {
            var scheduleCostItem = costItem.GetParentScheduleRolledUpTo();
            if ((scheduleCostItem != null) && scheduleCostItem.UsePeriodQuantities)
                costItem = scheduleCostItem;
            return costItem;
        }

        /// <summary>
        /// A null utilization gives null, which the caller filters out.
        /// </summary>
        private static AccountCostItemUtilizationData CreateAccountCostItemUtilization(AccountCostItemUtilization accountCostItemUtilization, EntityFlags entities)
        {
            if (accountCostItemUtilization == null)
                return null;
            var accountCostItemUtilizationData = new AccountCostItemUtilizationData();
            accountCostItemUtilizationData.Populate(accountCostItemUtilization, entities);
            accountCostItemUtilizationData.CostItem = accountCostItemUtilization.CostItem.CreateCostItemDescriptor();
            accountCostItemUtilizationData.Account = accountCostItemUtilization.Account.CreateAccountDescriptor();
            return accountCostItemUtilizationData;
        }

        
        /// <summary>
        /// This yields the full branch path. For each child of the last element it recurses with
        /// the path extended by that child, and when getChildren returns null the path itself is
        /// yielded. An empty sequence of children yields nothing.
        /// </summary>
        public static IEnumerable<T> GetBranch<T>(this IEnumerable<T> source, Func<T, IEnumerable<T>> getChildren)
        {
            if (source == null)
                yield break;

            // An array is used as it is; any other sequence is copied once, so it can be read for
            // the last element and again for the output.
            var sourceArray = source as T[] ?? source.ToArray();
            // A null last element, or an empty source, stops the walk.
            var current = sourceArray.LastOrDefault();
            if (current == null)
                yield break;

            var children = getChildren(current);
            if (children == null)
            {
                foreach (var item in sourceArray)
                    yield return item;
            }
            else
            {
                // Example: from [A], where A has children B and C and both return null, the output
                // is A, B, A, C. Each full path comes in turn, flattened into one sequence.
                foreach (var child in children)
                {
                    var descendants = sourceArray.Concat(new[] { child });

                    foreach (var item in descendants.GetBranch(getChildren))
                        yield return item;
                }
            }
        }
    }
}
