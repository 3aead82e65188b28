/*
 * Holds the static caches and lookup tables behind a job's schedule-link settings: server instance
 * names, database names per instance, and per-job lists of tag choices that cost item tag columns
 * can map to. Outside code installs the three public handler delegates. Each RequestRefresh method
 * calls its handler and stores the result, and the instance-name and database Get methods read
 * that cache, falling back to an empty array. ScheduleTagChoice is the item type of those lists
 * and converts to and from a pipe-delimited stored string. The rest pairs schedule tag columns
 * with cost item columns, resource type texts with their numbers, and expense captions with cost
 * category names.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using TalvoNix;
using TalvoNix.JobServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices
{
  public class DrarotroScheduleHelper
  {
    #region public mumbo jumbo strings, pv's, and methods

    /// <summary>
    /// Set by outside code; while it is null, RequestRefreshScheduleServerInstanceNames does
    /// nothing and the names stored last stay in place.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2211:NonConstantFieldsShouldNotBeVisible")]
    public static Func<string[]> RefreshScheduleServerInstanceNamesHandler;
    /// <summary>
    /// Receives the instance name as given; its result is cached under the upper-cased name.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2211:NonConstantFieldsShouldNotBeVisible")]
    public static Func<string, string[]> RefreshScheduleDatabaseChoicesHandler;
    /// <summary>
    /// Called with a job; the returned list is cached under the job's UID, even when the list is
    /// null.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2211:NonConstantFieldsShouldNotBeVisible")]
    public static Func<Job, List<ScheduleTagChoice>> RefreshScheduleCostItemTagChoicesHandler;

    /// <summary>
    /// The members' numbers 0, 1 and 2 match the indexes of ScheduleResourceTypeDescriptions.
    /// </summary>
    public enum ScheduleResourceType { None, Resource, Role };
    public enum ScheduleDurationType { FixedDurationAndUnits, FixedDurationAndUnitsPerTime, FixedUnits, FixedUnitsPerTime };

    /// <summary>
    /// One entry in a tag choice list, made of a field type, an object id and a display name;
    /// equality and hashing go by GetStoredValue, and sorting goes by field type, then name.
    /// </summary>
    [Serializable()]
    public class ScheduleTagChoice : IComparable
    {
      /// <summary>
      /// Preset choices, all with object id -1, whose names come from the UIContent texts held in
      /// the outer class.
      /// </summary>
      public static readonly ScheduleTagChoice NotMapped = new ScheduleTagChoice(ScheduleTagFieldType.NotMapped, -1, DrarotroTagFieldNotMapped);
      public static readonly ScheduleTagChoice UdfHeader = new ScheduleTagChoice(ScheduleTagFieldType.Header, -1, DrarotroTagFieldUDFHeader);
      public static readonly ScheduleTagChoice ActivityCodeHeader = new ScheduleTagChoice(ScheduleTagFieldType.Header, -1, DrarotroTagFieldActivityCodeHeader);
      public static readonly ScheduleTagChoice GlobalHeader = new ScheduleTagChoice(ScheduleTagFieldType.Header, -1, DrarotroTagFieldGlobalHeader);
      public static readonly ScheduleTagChoice EpsHeader = new ScheduleTagChoice(ScheduleTagFieldType.Header, -1, DrarotroTagFieldEPSHeader);
      public static readonly ScheduleTagChoice ProjectHeader = new ScheduleTagChoice(ScheduleTagFieldType.Header, -1, DrarotroTagFieldProjectHeader);

      private DrarotroScheduleHelper.ScheduleTagFieldType mFieldType;
      private int mObjectId;
      private string mName;

      public ScheduleTagChoice(DrarotroScheduleHelper.ScheduleTagFieldType fieldType, int objectId, string name)
      {
        this.mFieldType = fieldType;
        this.mObjectId = objectId;
        this.mName = name;
      }

      /// <summary>
      /// Parses the form written by GetStoredValue; null, empty or unparsable input yields the
      /// shared NotMapped instance.
      /// </summary>
      public static ScheduleTagChoice CreateFromStoredValue(string columnName, string storedValue)
      {

        ScheduleTagChoice newItem = NotMapped;

        if (!string.IsNullOrEmpty(storedValue))
        {
          int val;
          int firstDelim = storedValue.IndexOf(DrarotroTagFieldDelimiter);
          if (firstDelim < 0)
          {            // one value: check if it is the special string "1" for UDFs
            // A lone number counts only if it is 1, the DefaultUDF number, and that choice's name
            // is rebuilt from the column's caption because its stored form keeps no name; "0" or
            // any other lone number stays NotMapped.
            if (int.TryParse(storedValue, out val) && val == 1)
            {
              string userDefinedTitle = GetCostItemTagCaption(columnName);
              newItem = new DrarotroScheduleHelper.ScheduleTagChoice(ScheduleTagFieldType.DefaultUDF,
                -1,
                userDefinedTitle);
            }
          }
          else
          {
            int fieldType;
            // Enum.IsDefined accepts only -1 to 9, so "12|3|X" stays NotMapped, while "-1|-1|X"
            // makes a Header.
            if (int.TryParse(storedValue.Substring(0, firstDelim), out fieldType) && Enum.IsDefined(typeof(ScheduleTagFieldType), fieldType))
            {
              int secondDelim = storedValue.IndexOf(DrarotroTagFieldDelimiter, firstDelim + 1);
              int objectId;
              if (secondDelim > -1 && int.TryParse(storedValue.Substring(firstDelim + 1, secondDelim - firstDelim - 1), out objectId))
              {
                // The name runs from the second delimiter to the end, so it may itself contain
                // '|': "2|42|A|B" gives CustomUDF, id 42, name "A|B".
                string name = storedValue.Substring(secondDelim + 1);
                newItem = new DrarotroScheduleHelper.ScheduleTagChoice((DrarotroScheduleHelper.ScheduleTagFieldType)fieldType, objectId, name);
              }
            }
          }
        }
        return newItem;
      }
      #region Properties
      /// <summary>
      /// True for every type except NotMapped, DefaultUDF and Header, so CustomUDF, the three
      /// activity code types, Undefined, Filter, Blank and TimesheetTagN all count.
      /// </summary>
      public bool IsCustomField
      {
        get
        {
          return FieldType != ScheduleTagFieldType.NotMapped
              && FieldType != ScheduleTagFieldType.DefaultUDF
              && FieldType != ScheduleTagFieldType.Header;
        }
      }
      public DrarotroScheduleHelper.ScheduleTagFieldType FieldType
      {
        get
        {
          return mFieldType;
        }
      }
      public int ObjectId
      {
        get
        {
          return mObjectId;
        }
      }
      public string Name
      {
        get
        {
          return mName;
        }
      }
      #endregion

      #region Public Methods
      /// <summary>
      /// Joins the enum member name with the id in invariant culture, so CustomUDF with id 42 gives
      /// "CustomUDF42"; the name plays no part, so choices that differ only by name share a key.
      /// </summary>
      public string GetKey()
      {
        return this.FieldType.ToString() + this.ObjectId.ToString(ThreadCultureHelper.InvariantCulture);
      }
      /// <summary>
      /// NotMapped and DefaultUDF store just their number ("0" or "1"), dropping id and name. Every
      /// other type stores number|id|name, so EPSActivityCode with id 7 named "Area" gives
      /// "4|7|Area".
      /// </summary>
      public string GetStoredValue()
      {
        string storedValue;
        if (this.FieldType == ScheduleTagFieldType.NotMapped || this.FieldType == ScheduleTagFieldType.DefaultUDF)
        {
          storedValue = ((int)this.FieldType).ToString();
        }
        else
        {
          storedValue = string.Join(DrarotroTagFieldDelimiter,
            new string[] { ((int)this.FieldType).ToString(), this.ObjectId.ToString(), this.Name });

        }
        return storedValue;
      }

      /// <summary>
      /// Indents every choice except NotMapped and headers by two spaces, so those two kinds stand
      /// flush left.
      /// </summary>
      public override string ToString()
      {
        string value = this.Name;
        if (this.FieldType != ScheduleTagFieldType.NotMapped
          && this.FieldType != ScheduleTagFieldType.Header)
        {
          value = string.Format(DrarotroTagSelectionFormatString, value);
        }
        return value;
      }

      /// <summary>
      /// Two choices are equal when their stored values match, so any two DefaultUDF choices are
      /// equal whatever their names, while other types must also match in id and name.
      /// </summary>
      public override bool Equals(object obj)
      {
        // this is possibly going to be another ScheduleTagChoice object
        if (base.Equals(obj))
        {
          return true;
        }
        ScheduleTagChoice choice = obj as ScheduleTagChoice;
        return choice != null && choice.GetStoredValue() == this.GetStoredValue();
      }
      /// <summary>
      /// Hashes the same stored value that Equals compares, so equal choices give equal hash codes.
      /// </summary>
      public override int GetHashCode()
      {
        return this.GetStoredValue().GetHashCode();
      }
      #endregion

      #region Interface IComparable
      /// <summary>
      /// Compares an instance to another instance and returns an integer
      /// that indicates whether the instance precedes, follows, or appears in
      /// the same position in the sort order as the object.
      /// </summary>
      /// <param name="other">The object to compare with this instance</param>
      /// <returns>
      /// The sign of the return value indicates the sort order of this instance relative to the value parameter:
      /// Negative - this instance precedes the other object in sort order.
      /// Zero - this instance has the same position in the sort order as the other object.
      /// Positive - this instance follows the other object in the sort order.
      /// </returns>
      int IComparable.CompareTo(object other)
      {
        // Orders first by the field type's number, which puts Header (-1) entries before NotMapped
        // (0) and the rest, then by name using culture-sensitive, case-sensitive string.Compare. A
        // null other sorts first; an object that is not a ScheduleTagChoice throws
        // InvalidCastException at the cast.
        int val = Comparer.Default.Compare(this.FieldType,
                    other == null ? null : (object)((ScheduleTagChoice)other).FieldType);
        if (val == 0)
        {
          val = string.Compare(this.Name, other == null ? null : ((ScheduleTagChoice)other).Name);
        }
        return val;
      }
      #endregion
    }

    /// <summary>
    /// Replaces the cached names with whatever the handler returns, which may be null;
    /// GetScheduleServerInstanceNames turns null into an empty array.
    /// </summary>
    public static void RequestRefreshScheduleServerInstanceNames()
    {
      if (RefreshScheduleServerInstanceNamesHandler != null)
      {
        mScheduleServerInstanceNames = RefreshScheduleServerInstanceNamesHandler();
      }
    }
    public static string[] GetScheduleServerInstanceNames()
    {
      return mScheduleServerInstanceNames ?? new string[0];
    }

    /// <summary>
    /// Caches by upper-cased instance name, so "srv1" and "SRV1" share one entry; a later refresh
    /// overwrites it.
    /// </summary>
    public static void RequestRefreshScheduleDatabaseChoices(string instanceName)
    {
      if (RefreshScheduleDatabaseChoicesHandler != null)
      {
        string[] result = RefreshScheduleDatabaseChoicesHandler(instanceName);
        mScheduleDatabaseChoices[GetInstanceNameKey(instanceName)] = result;
      }
    }

    /// <summary>
    /// Returns an empty array when the instance was never refreshed or its handler returned null.
    /// </summary>
    public static string[] GetScheduleDatabaseChoices(string instanceName)
    {
      string[] value;
      mScheduleDatabaseChoices.TryGetValue(GetInstanceNameKey(instanceName), out value);
      return value ?? new string[0];
    }

    /// <summary>
    /// When a handler is set, job must not be null, because its UID is read for the key; the stored
    /// entry, even a null list, makes HasScheduleTagUdfsLoaded true for that job.
    /// </summary>
    public static void RequestRefreshScheduleCostItemTagChoices(Job job)
    {
      if (RefreshScheduleCostItemTagChoicesHandler != null)
      {
        List<ScheduleTagChoice> tagChoices = RefreshScheduleCostItemTagChoicesHandler(job);
        mScheduleTagChoicesByJobUID[job.UID] = tagChoices;
      }
    }

    /// <summary>
    /// Builds the choice list for one schedule tag column across the selected jobs. Cached choices
    /// are offered only when the first job has a schedule database and every other job names the
    /// same database, ignoring case, and they are read from the first job's cache entry. The result
    /// always starts with NotMapped and a DefaultUDF entry captioned from the column, so it has at
    /// least two items, even for null or empty jobs.
    /// </summary>
    public static object[] GetScheduleCostItemTagChoices(string jobScheduleTagColumnName, ArrayList jobs)
    {
      List<object> values = new List<object>();

      if (jobs != null && jobs.Count > 0)
      {
        Guid jobUid = ((Job)jobs[0]).UID;

        string databaseName = ((Job)jobs[0]).GetScheduleLogin().DatabaseName;
        if (!string.IsNullOrEmpty(databaseName))
        {
          // if all jobs are connected to the same database, then we can return choices
          bool allSameSchedule = true;
          // Starts at index 1 because job 0 supplies the name being compared; the loop stops at
          // the first mismatch.
          for (int i = 1; i < jobs.Count && allSameSchedule; i++)
          {
            allSameSchedule = string.Compare(databaseName, ((Job)jobs[i]).GetScheduleLogin().DatabaseName, true) == 0;
          }
          List<ScheduleTagChoice> tagChoices;

          // A missing or null cache entry leaves only the two constant entries.
          if (allSameSchedule && mScheduleTagChoicesByJobUID.TryGetValue(jobUid, out tagChoices) && tagChoices != null)
          {
            // if single job with EPS then we add both global and eps
            if (jobs.Count == 1)
            {
              values.AddRange(tagChoices.ToArray());
            }
            else
            {
              // add all tag choices except for ones whose field type is a project code (since we can't report on a field for multiple projects)
              foreach (ScheduleTagChoice choice in tagChoices)
              {
                if (choice.FieldType != ScheduleTagFieldType.ProjectActivityCode)
                {
                  values.Add(choice);
                }
              }
            }
            // Sorts with ScheduleTagChoice's CompareTo, by field type number and then name, before
            // the constants are inserted, so the constants stay at the top.
            values.Sort();
          }
        }
      }
      string userDefinedTitle = GetCostItemTagCaption(jobScheduleTagColumnName);
      // add constant values first
      values.Insert(0, new ScheduleTagChoice(ScheduleTagFieldType.DefaultUDF, -1, userDefinedTitle));
      values.Insert(0, ScheduleTagChoice.NotMapped);

      return values.ToArray();
    }

    /// <summary>
    /// For each job with a schedule database and a non-empty cached choice list, sends a
    /// "RefreshScheduleTagTitles" work request carrying a map from each choice's GetKey to its
    /// stored value. A job is skipped until RequestRefreshScheduleCostItemTagChoices has stored
    /// choices for it. Every item in jobs must be a Job.
    /// </summary>
    public static void RefreshCustomScheduleCostItemTagTitles(ArrayList jobs)
    {
      foreach (Job job in jobs)
      {
        List<DrarotroScheduleHelper.ScheduleTagChoice> tagChoices;
        if (!string.IsNullOrEmpty(job.GetScheduleLogin().DatabaseName)
            && mScheduleTagChoicesByJobUID.TryGetValue(job.UID, out tagChoices)
            && tagChoices != null
            && tagChoices.Count > 0)
        {
          Dictionary<string, string> dict = new Dictionary<string, string>();
          foreach (DrarotroScheduleHelper.ScheduleTagChoice tagChoice in tagChoices)
          {
            // Choices that share a field type and object id share a key; headers all share the key
            // "Header-1", so the last such choice in the list is the one kept.
            dict[tagChoice.GetKey()] = tagChoice.GetStoredValue();
          }
          BusinessObjectRequestManager.RequestWork(BidMaster.JobArray, job, "RefreshScheduleTagTitles", null, new object[] { dict });
        }
      }
    }

    /// <summary>
    /// Compares against the NotMapped display text from UIContent, ignoring case; every other
    /// string counts as mapped.
    /// </summary>
    public static bool IsScheduleTagMapped(string scheduleTagField)
    {
      return string.Compare(scheduleTagField, DrarotroTagFieldNotMapped, true) != 0;
    }

    /// <summary>
    /// True once a refresh has stored an entry for the job, even if that entry is null or empty.
    /// </summary>
    public static bool HasScheduleTagUdfsLoaded(Guid jobUid)
    {
      return mScheduleTagChoicesByJobUID.ContainsKey(jobUid);
    }

    /// <summary>
    /// Texts for the ScheduleResourceType members; ScheduleResourceTypeDescriptions repeats them as
    /// literals in the same order.
    /// </summary>
    public const string ScheduleResourceTypeNone = "-Not Mapped-";
    public const string ScheduleResourceTypeResource = "Resource";
    public const string ScheduleResourceTypeRole = "Role";

    // this is public because of a mapping from drarotro schedule import since we need to map
    // back to costitem tag fields
    public static readonly string[] ScheduleResourceTypeDescriptions = new string[] { "-Not Mapped-", "Resource", "Role" };
    /// <summary>
    /// ScheduleResourceTypeDescriptions without Role, so indexes 0 and 1 still match None and
    /// Resource.
    /// </summary>
    public static readonly string[] ScheduleNonRoleResourceTypeDescriptions = new string[] {"-Not Mapped-", "Resource" };
    /// <summary>
    /// The four ScheduleDurationType names in declaration order.
    /// </summary>
    public static readonly string[] ScheduleDurationTypeNames = Enum.GetNames(typeof(ScheduleDurationType));
    /// <summary>
    /// Forty schedule tag column names, 25 tags and then 15 user-defined fields.
    /// ScheduleTagColumnNameMap pairs entry i here with entry i of CostItemTagColumnNames, so both
    /// arrays must keep the same order and length.
    /// </summary>
    public static readonly string[] JobScheduleTagColumnNames = new string[]
                                                                  {
                                                                    "ScheduleTag1Field",
                                                                    "ScheduleTag2Field",
                                                                    "ScheduleTag3Field",
                                                                    "ScheduleTag4Field",
                                                                    "ScheduleTag5Field",
                                                                    "ScheduleTag6Field",
                                                                    "ScheduleTag7Field",
                                                                    "ScheduleTag8Field",
                                                                    "ScheduleTag9Field",
                                                                    "ScheduleTag10Field",
                                                                    "ScheduleTag11Field",
                                                                    "ScheduleTag12Field",
                                                                    "ScheduleTag13Field",
                                                                    "ScheduleTag14Field",
                                                                    "ScheduleTag15Field",
                                                                    "ScheduleTag16Field",
                                                                    "ScheduleTag17Field",
                                                                    "ScheduleTag18Field",
                                                                    "ScheduleTag19Field",
                                                                    "ScheduleTag20Field",
                                                                    "ScheduleTag21Field",
                                                                    "ScheduleTag22Field",
                                                                    "ScheduleTag23Field",
                                                                    "ScheduleTag24Field",
                                                                    "ScheduleTag25Field",
                                                                    "ScheduleUserDefined1Field",
                                                                    "ScheduleUserDefined2Field",
                                                                    "ScheduleUserDefined3Field",
                                                                    "ScheduleUserDefined4Field",
                                                                    "ScheduleUserDefined5Field",
                                                                    "ScheduleUserDefined6Field",
                                                                    "ScheduleUserDefined7Field",
                                                                    "ScheduleUserDefined8Field",
                                                                    "ScheduleUserDefined9Field",
                                                                    "ScheduleUserDefined10Field",
                                                                    "ScheduleUserDefined11Field",
                                                                    "ScheduleUserDefined12Field",
                                                                    "ScheduleUserDefined13Field",
                                                                    "ScheduleUserDefined14Field",
                                                                    "ScheduleUserDefined15Field"
                                                                  };

    /// <summary>
    /// Cost item columns matched by index, so ScheduleTag1Field maps to UserTag1UID and
    /// ScheduleUserDefined1Field maps to UserDefined1.
    /// </summary>
    public static readonly string[] CostItemTagColumnNames = new string[]
                                                              {
                                                                "UserTag1UID",
                                                                "UserTag2UID",
                                                                "UserTag3UID",
                                                                "UserTag4UID",
                                                                "UserTag5UID",
                                                                "UserTag6UID",
                                                                "UserTag7UID",
                                                                "UserTag8UID",
                                                                "UserTag9UID",
                                                                "UserTag10UID",
                                                                "UserTag11UID",
                                                                "UserTag12UID",
                                                                "UserTag13UID",
                                                                "UserTag14UID",
                                                                "UserTag15UID",
                                                                "UserTag16UID",
                                                                "UserTag17UID",
                                                                "UserTag18UID",
                                                                "UserTag19UID",
                                                                "UserTag20UID",
                                                                "UserTag21UID",
                                                                "UserTag22UID",
                                                                "UserTag23UID",
                                                                "UserTag24UID",
                                                                "UserTag25UID",
                                                                "UserDefined1",
                                                                "UserDefined2",
                                                                "UserDefined3",
                                                                "UserDefined4",
                                                                "UserDefined5",
                                                                "UserDefined6",
                                                                "UserDefined7",
                                                                "UserDefined8",
                                                                "UserDefined9",
                                                                "UserDefined10",
                                                                "UserDefined11",
                                                                "UserDefined12",
                                                                "UserDefined13",
                                                                "UserDefined14",
                                                                "UserDefined15"
                                                              };

    /// <summary>
    /// Equals the -1 object id given to the NotMapped, DefaultUDF and header choices.
    /// </summary>
    public const int DrarotroTagEmptyObjectId = -1;


    #region Expenses Pm

    /// <summary>
    /// Prefixes line up with CostCategoryNamesForDrarotro by index. The two arrays must stay the
    /// same length, because PredefinedDrarotroExpenseCategories loops a fixed 10 times.
    /// </summary>
    public static readonly string[] CostCategoryPrefixesForDrarotro = new string[] {
      // note that these texts are not translated!
      "HD01", "HD02", "HD03", "HD04", "HD05", "HD06", "HD07", "HD08", "HD09", "HD10"
    };

    public static readonly string[] CostCategoryNamesForDrarotro = new string[] {
      "Labor",
      "Owned Equipment",
      "Rented Equipment",
      "Supplies",
      "Materials",
      "Subcontract",
      "Fees",
      "Allowance",
      "Custom Category1",
      "Undefined Total"
    };
    /// <summary>
    /// GetCostCategoryNameFromExpenseCaption uses this to recognize a prefixed caption such as
    /// "HD01 ...".
    /// </summary>
    public const string DrarotroExpenseCategoryExtraText = "HD";
    /// <summary>
    /// Returned for a null or unknown category name, and placed first in
    /// PredefinedDrarotroExpenseCategories.
    /// </summary>
    public const string DrarotroExpenseCategoryNotChosen = "-None Selected-";

    /// <summary>
    /// Builds a new array on each read. Index 0 holds the not-chosen text, and index i+1 holds
    /// prefix i, a space and the current caption of cost category i, such as "HD01 " followed by
    /// the Labor category's caption. With ten names the length is 11.
    /// </summary>
    public static string[] PredefinedDrarotroExpenseCategories
    {
      get
      {
        string[] strings = new string[CostCategoryNamesForDrarotro.Length + 1];
        strings[0] = DrarotroExpenseCategoryNotChosen;
        for (int i = 0; i < 10; i++)
        {
          strings[i+1] = string.Format("{0} {1}", CostCategoryPrefixesForDrarotro[i], CostCategoryManager.GetCostCategory(CostCategoryNamesForDrarotro[i]).Caption);
        }

        return strings;
      }
    }
    #endregion

    #endregion

    #region private mumbo jumbo strings, pv's, and methods
    /// <summary>
    /// Display texts read from UIContent once, when the class is initialized; the preset choices in
    /// ScheduleTagChoice take their names from these.
    /// </summary>
    private static readonly string DrarotroTagFieldNotMapped = UIContent.DrarotroTagFieldNotMapped;
    private static readonly string DrarotroTagFieldUDFHeader = UIContent.DrarotroTagFieldUDFHeader;
    private static readonly string DrarotroTagFieldActivityCodeHeader = UIContent.DrarotroTagFieldActivityCodeHeader;
    private static readonly string DrarotroTagFieldGlobalHeader = UIContent.DrarotroTagFieldGlobalHeader;
    private static readonly string DrarotroTagFieldEPSHeader = UIContent.DrarotroTagFieldEPSHeader;
    private static readonly string DrarotroTagFieldProjectHeader = UIContent.DrarotroTagFieldProjectHeader;

    /// <summary>
    /// The two leading spaces that ScheduleTagChoice.ToString puts before choices other than
    /// NotMapped and headers.
    /// </summary>
    private static readonly string DrarotroTagSelectionFormatString = "  {0}";
    /// <summary>
    /// GetCostItemTagCaption wraps the caption in this format string when format is true.
    /// </summary>
    private static readonly string DrarotroTagFieldFormatString = UIContent.DrarotroTagFieldFormatString;
    /// <summary>
    /// Separates type number, object id and name in stored values; only its first two occurrences
    /// are parsed as delimiters.
    /// </summary>
    private static readonly string DrarotroTagFieldDelimiter = "|";

    /// <summary>
    /// The numbers, Header -1 and then NotMapped 0 through TimesheetTagN 9, are written into stored
    /// values and are what CreateFromStoredValue parses and CompareTo orders by, so reordering
    /// members changes how existing stored strings decode.
    /// </summary>
    public enum ScheduleTagFieldType
    {
      Header = -1,
      NotMapped,
      DefaultUDF,
      CustomUDF,
      GlobalActivityCode,
      EPSActivityCode,
      ProjectActivityCode,
      Undefined,
      Filter,
      Blank,
      TimesheetTagN
    }

    /// <summary>
    /// How a user-defined schedule field is mapped; stored as its number in the job's schedule
    /// settings.
    /// </summary>
    public enum ScheduleUserDefinedFieldType
    {
      Undefined
    }

    /// <summary>
    /// Upper-cases with the current culture so lookups ignore case; a null name maps to the
    /// empty-string key.
    /// </summary>
    private static string GetInstanceNameKey(string instanceName)
    {
      return (instanceName != null) ? instanceName.ToUpper() : string.Empty;
    }

    /// <summary>
    /// Process-wide caches that the RequestRefresh methods fill and the Get methods read; nothing
    /// in this class removes entries.
    /// </summary>
    private static string[] mScheduleServerInstanceNames = new string[0];
    private static Dictionary<string, string[]> mScheduleDatabaseChoices = new Dictionary<string, string[]>();
    private static Dictionary<Guid, List<ScheduleTagChoice>> mScheduleTagChoicesByJobUID = new Dictionary<Guid, List<ScheduleTagChoice>>();
    #endregion

    #region private functions

    /// <summary>
    /// There is no validation on this field as drarotro does not seem to have a restriction on
    /// field length.
    /// </summary>
    private static string GetCostItemTagCaption(string jobScheduleTagColumnName)
    {
      // Always returns the formatted caption.
      return GetCostItemTagCaption(jobScheduleTagColumnName, true);
    }
    /// <summary>
    /// Maps the schedule column to its cost item column, asks the CostItems factory for that
    /// column's caption, strips line breaks and, when format is true, wraps the result in
    /// DrarotroTagFieldFormatString. An unknown column name gives an empty string, and a null one
    /// throws ArgumentNullException from the dictionary lookup.
    /// </summary>
    internal static string GetCostItemTagCaption(string jobScheduleTagColumnName, bool format)
    {
      string caption = string.Empty;

      string costItemsColumnName;
      if (ScheduleTagColumnNameMap.TryGetValue(jobScheduleTagColumnName, out costItemsColumnName))
      {
        caption = BusinessObjectManager.Instance.GetFactory("CostItems").GetCaption(costItemsColumnName);

        caption = Utility.RemoveLineFeedCarriageReturn(caption);
        if (format)
        {
          caption = string.Format(DrarotroTagFieldFormatString, caption);
        }
      }

      return caption;
    }

    /// <summary>
    /// Built on first read by pairing the two column-name arrays by index; Add throws if
    /// JobScheduleTagColumnNames holds a duplicate. The same instance is returned afterwards, so
    /// changes made by callers persist.
    /// </summary>
    public static Dictionary<string, string> ScheduleTagColumnNameMap
    {
      get
      {
        if (mScheduleTagColumnNameMap == null)
        {
          mScheduleTagColumnNameMap = new Dictionary<string, string>();
          for (int i = 0; i < JobScheduleTagColumnNames.Length; ++i)
          {
            mScheduleTagColumnNameMap.Add(JobScheduleTagColumnNames[i], CostItemTagColumnNames[i]);
          }
        }

        return mScheduleTagColumnNameMap;
      }
    }

    private static Dictionary<string, string> mScheduleTagColumnNameMap;
    #endregion

    /// <summary>
    /// Returns null for numbers outside 0 to 2, such as -1 or 3; otherwise returns the text at that
    /// index.
    /// </summary>
    public static string GetScheduleResourceTypeText(int scheduleResourceType)
    {
      if (scheduleResourceType < 0 || scheduleResourceType > ScheduleResourceTypeDescriptions.Length - 1)
      {
        return null;
      }
      return ScheduleResourceTypeDescriptions[scheduleResourceType];
    }

    /// <summary>
    /// Exact, case-sensitive match that returns -1 for unknown or null text.
    /// </summary>
    public static int GetScheduleResourceType(string scheduleResourceTypeText)
    {
      return Array.IndexOf(ScheduleResourceTypeDescriptions, scheduleResourceTypeText);
    }
    /// <summary>
    /// Reverses GetExpenseCaptionFromCostCategoryName. The caption must start with "HD" and be
    /// longer than five characters, and its first five characters, such as "HD01 ", are dropped.
    /// The rest is matched against each cost category's caption, ignoring case, and the first
    /// match's Name is returned. "HD01 Labor" gives the name of the category captioned "Labor",
    /// while "HD01", "Labor" or no match give null.
    /// </summary>
    internal static string GetCostCategoryNameFromExpenseCaption(string caption)
    {
      string costCategoryName = null;
      if (caption != null
          && caption.StartsWith(DrarotroExpenseCategoryExtraText)
          && caption.Length > DrarotroExpenseCategoryExtraText.Length + 3)
      {
        caption = caption.Remove(0, DrarotroExpenseCategoryExtraText.Length + 3);
        foreach (CostCategory costCategory in CostCategoryManager.CostCategories)
        {
          if (string.Compare(costCategory.Caption, caption, true) == 0)
          {
            costCategoryName = costCategory.Name;
            break;
          }
        }
      }
      return costCategoryName;
    }

    /// <summary>
    /// Turns a category name into "prefix caption", taking the prefix from the
    /// CostCategoryNamesForDrarotro entry that matches name, ignoring case, so "labor" gets "HD01".
    /// A name not in that list leaves the prefix empty, so the result starts with a space and
    /// GetCostCategoryNameFromExpenseCaption will not parse it back. A null name, or one for which
    /// the manager returns no category, gives the not-chosen text.
    /// </summary>
    internal static string GetExpenseCaptionFromCostCategoryName(string name)
    {
      string expenseCaption = DrarotroExpenseCategoryNotChosen;
      if (name != null)
      {
        CostCategory costCategory = CostCategoryManager.GetCostCategory(name);
        string prefix = string.Empty;
        for (int i = 0; i < CostCategoryNamesForDrarotro.Length; i++)
        {
          if (string.Compare(name, CostCategoryNamesForDrarotro[i], true) == 0)
          {
            prefix = CostCategoryPrefixesForDrarotro[i];
            break;
          }
        }
        if (costCategory != null)
        {
          expenseCaption = string.Format("{0} {1}", prefix, costCategory.Caption);
        }
      }

      return expenseCaption;
    }
  }
}
