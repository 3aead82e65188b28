/*
 * Keeps a job's schedule-import settings as database-backed properties, each read through
 * GetColumnString/GetColumnBool/GetColumnInt and written through SetColumnValueDirect under the
 * column named in its DatabaseColumn attribute. Expense category properties store a cost category
 * name but expose a caption, converting in both directions through helper methods. Some properties
 * have no column of their own and are computed from others: the "None" percent-complete option,
 * the tag flags, the currency UID and the "from estimate" relations flag. The setters of the
 * paired options clear the other option or raise update notifications, so these computed views
 * stay in step with the stored columns.
 */
using System;
using System.Collections.Generic;
using System.Data;

using TalvoNix.JobServices.BenchmarkServices;
using TalvoNix.UtilityServices.Configuration;

using static TalvoNix.JobServices.DrarotroScheduleHelper;

namespace TalvoNix.JobServices
{
	public partial class Job : BusinessObject, IBenchmarkJobSettings
	{
		#region Drarotro Expense Categories

		/// <summary>
		/// Holds a cost category name in the column but exposes a caption, converting on every read
		/// and write. The attribute ties it to IsScheduleBudgetedCosts as its enabling property and
		/// marks it as localized and drawn from predefined values.
		/// </summary>
		[DatabaseColumn("DrarotroExpenseCategoryMaterials", SqlDbType.NVarChar, 200, UsePredefinedValues = true, IsLocalized = true, EnablingProperty = "IsScheduleBudgetedCosts")]
		public string DrarotroExpenseCategoryMaterials
		{
			get
			{
				// Reads the raw stored name first, then turns it into the caption that callers
				// see, so callers never handle the stored form directly.
				return GetExpenseCaptionFromCostCategoryName(GetColumnString("DrarotroExpenseCategoryMaterials"));
			}

			set
			{
				// Turns the incoming caption back into a cost category name before storing, so the
				// column keeps names and a later read maps back to a caption.
				SetColumnValueDirect("DrarotroExpenseCategoryMaterials", GetCostCategoryNameFromExpenseCaption(value));
			}
		}

		/// <summary>
		/// Uses the same caption-to-name round trip as the materials category, backed by its own
		/// column.
		/// </summary>
		[DatabaseColumn("DrarotroExpenseCategorySubcontract", SqlDbType.NVarChar, 200, UsePredefinedValues = true, IsLocalized = true, EnablingProperty = "IsScheduleBudgetedCosts")]
		public string DrarotroExpenseCategorySubcontract
		{
			get
			{
				return GetExpenseCaptionFromCostCategoryName(GetColumnString("DrarotroExpenseCategorySubcontract"));
			}
			set
			{
				SetColumnValueDirect("DrarotroExpenseCategorySubcontract", GetCostCategoryNameFromExpenseCaption(value));
			}
		}

		/// <summary>
		/// Uses the same caption-to-name round trip for the fees category.
		/// </summary>
		[DatabaseColumn("DrarotroExpenseCategoryFees", SqlDbType.NVarChar, 200, UsePredefinedValues = true, IsLocalized = true, EnablingProperty = "IsScheduleBudgetedCosts")]
		public string DrarotroExpenseCategoryFees
		{
			get
			{
				return GetExpenseCaptionFromCostCategoryName(GetColumnString("DrarotroExpenseCategoryFees"));
			}
			set
			{
				SetColumnValueDirect("DrarotroExpenseCategoryFees", GetCostCategoryNameFromExpenseCaption(value));
			}
		}

		/// <summary>
		/// Uses the same caption-to-name round trip for the allowance category.
		/// </summary>
		[DatabaseColumn("DrarotroExpenseCategoryAllowance", SqlDbType.NVarChar, 200, UsePredefinedValues = true, IsLocalized = true, EnablingProperty = "IsScheduleBudgetedCosts")]
		public string DrarotroExpenseCategoryAllowance
		{
			get
			{
				return GetExpenseCaptionFromCostCategoryName(GetColumnString("DrarotroExpenseCategoryAllowance"));
			}
			set
			{
				SetColumnValueDirect("DrarotroExpenseCategoryAllowance", GetCostCategoryNameFromExpenseCaption(value));
			}
		}

		/// <summary>
		/// Uses the same caption-to-name round trip for the first custom category column.
		/// </summary>
		[DatabaseColumn("DrarotroExpenseCategoryCustomCategory1", SqlDbType.NVarChar, 200, UsePredefinedValues = true, IsLocalized = true, EnablingProperty = "IsScheduleBudgetedCosts")]
		public string DrarotroExpenseCategoryCustomCategory1
		{
			get
			{
				return GetExpenseCaptionFromCostCategoryName(GetColumnString("DrarotroExpenseCategoryCustomCategory1"));
			}
			set
			{
				SetColumnValueDirect("DrarotroExpenseCategoryCustomCategory1", GetCostCategoryNameFromExpenseCaption(value));
			}
		}

		/// <summary>
		/// Uses the same caption-to-name round trip for the undefined category, under the same
		/// enabling property as the other categories.
		/// </summary>
		[DatabaseColumn("DrarotroExpenseCategoryUndefined", SqlDbType.NVarChar, 200, UsePredefinedValues = true, IsLocalized = true, EnablingProperty = "IsScheduleBudgetedCosts")]
		public string DrarotroExpenseCategoryUndefined
		{
			get
			{
				return GetExpenseCaptionFromCostCategoryName(GetColumnString("DrarotroExpenseCategoryUndefined"));
			}
			set
			{
				SetColumnValueDirect("DrarotroExpenseCategoryUndefined", GetCostCategoryNameFromExpenseCaption(value));
			}
		}

		#endregion

		#region Status Boundary Rule Fields

		/// <summary>
		/// One of three options for physical percent complete, together with the "from Drarotro"
		/// flag and the computed "None" option; at most one stored flag is left set by these
		/// setters.
		/// </summary>
		[DatabaseColumn("IsSchedulePhysicalPercentComplete", SqlDbType.Bit, 1)]
		public bool IsSchedulePhysicalPercentComplete
		{
			// In a cloud deployment this reads false whatever the column holds, so both physical
			// percent-complete options, and the "from Drarotro" one, can never be reported as on
			// there.
			get => !AppConfiguration.Instance.IsCloudDeployment && GetColumnBool("IsSchedulePhysicalPercentComplete");
			// Only a true value has an effect; assigning false does nothing, so this flag is
			// cleared only by choosing the Drarotro option or "None".
			set
			{
				// The left operand short-circuits: the column write is skipped for false, and the
				// other flag is cleared only when SetColumnValueDirect reports true for this
				// write.
				if (value && SetColumnValueDirect("IsSchedulePhysicalPercentComplete", value))
				{
					// Writes straight to the other column instead of through its property, so the
					// other setter's own logic does not run here.
					SetColumnValueDirect("IsSchedulePhysicalPercentCompleteFromDrarotro", false);
				}
			}
		}

		[DatabaseColumn("IsSchedulePhysicalPercentCompleteFromDrarotro", SqlDbType.Bit, 1)]
		public bool IsSchedulePhysicalPercentCompleteFromDrarotro
		{
			// Reads false in a cloud deployment, for the same reason as the getter above.
			get => !AppConfiguration.Instance.IsCloudDeployment && GetColumnBool("IsSchedulePhysicalPercentCompleteFromDrarotro");
			set
			{
				// Mirrors the plain percent-complete setter: a true value that
				// SetColumnValueDirect reports as written clears the plain flag, and false is
				// ignored.
				if (value && SetColumnValueDirect("IsSchedulePhysicalPercentCompleteFromDrarotro", value))
				{
					SetColumnValueDirect("IsSchedulePhysicalPercentComplete", false);
				}
			}
		}


		/// <summary>
		/// Not stored (IsDatabaseColumn = false); its value is computed from the two stored flags.
		/// </summary>
		[DatabaseColumn("IsSchedulePhysicalPercentCompleteNone", SqlDbType.Bit, 1, IsDatabaseColumn = false)]
		public bool IsSchedulePhysicalPercentCompleteNone
		{
			// Reads true when neither getter is true. In a cloud deployment both getters return
			// false, so this always reads true there whatever the columns hold.
			get => !IsSchedulePhysicalPercentComplete && !IsSchedulePhysicalPercentCompleteFromDrarotro;
			set
			{
				// Assigning false does nothing, because there is no single option to fall back to;
				// the job leaves "None" only when one of the other two options is set.
				if (value)
				{
					SetColumnValueDirect("IsSchedulePhysicalPercentComplete", false);
					SetColumnValueDirect("IsSchedulePhysicalPercentCompleteFromDrarotro", false);
					// Because no column backs this property, it raises its own update notification
					// by name once both flags are cleared.
					OnBusinessObjectUpdated(nameof(IsSchedulePhysicalPercentCompleteNone), true);
				}
			}
		}


		/// <summary>
		/// Plain stored flag with no linked options, unlike the percent-complete group above.
		/// </summary>
		[DatabaseColumn("IsScheduleActualStartDate", SqlDbType.Bit, 1)]
		public bool IsScheduleActualStartDate
		{
			get => GetColumnBool("IsScheduleActualStartDate");
			set => SetColumnValueDirect("IsScheduleActualStartDate", value);
		}

		[DatabaseColumn("IsScheduleActualFinishDate", SqlDbType.Bit, 1)]
		public bool IsScheduleActualFinishDate
		{
			get => GetColumnBool("IsScheduleActualFinishDate");
			set => SetColumnValueDirect("IsScheduleActualFinishDate", value);
		}

		#endregion

		#region Drarotro Schedule Tags (required for Cost Loading field import)

		/// <summary>
		/// Named as the enabling property of every tag and user-defined field column below.
		/// </summary>
		[DatabaseColumn("IsScheduleTags", SqlDbType.Bit, 1)]
		public bool IsScheduleTags
		{
			get { return GetColumnBool("IsScheduleTags"); }
			set { SetColumnValueDirect("IsScheduleTags", value); }
		}

		/// <summary>
		/// Computed and not stored: true when the matching tag field holds any non-empty string.
		/// For example, ScheduleTag3Field set to "" makes IsScheduleTag3 false, and any other text
		/// makes it true.
		/// </summary>
		[DatabaseColumn("IsScheduleTag1", SqlDbType.Bit, 1, IsDatabaseColumn = false)]
		public bool IsScheduleTag1 => !string.IsNullOrEmpty(ScheduleTag1Field);

		[DatabaseColumn("IsScheduleTag2", SqlDbType.Bit, 1, IsDatabaseColumn = false)]
		public bool IsScheduleTag2 => !string.IsNullOrEmpty(ScheduleTag2Field);

		[DatabaseColumn("IsScheduleTag3", SqlDbType.Bit, 1, IsDatabaseColumn = false)]
		public bool IsScheduleTag3 => !string.IsNullOrEmpty(ScheduleTag3Field);

		[DatabaseColumn("IsScheduleTag4", SqlDbType.Bit, 1, IsDatabaseColumn = false)]
		public bool IsScheduleTag4 => !string.IsNullOrEmpty(ScheduleTag4Field);

		[DatabaseColumn("IsScheduleTag5", SqlDbType.Bit, 1, IsDatabaseColumn = false)]
		public bool IsScheduleTag5 => !string.IsNullOrEmpty(ScheduleTag5Field);

		[DatabaseColumn("IsScheduleTag6", SqlDbType.Bit, 1, IsDatabaseColumn = false)]
		public bool IsScheduleTag6 => !string.IsNullOrEmpty(ScheduleTag6Field);

		[DatabaseColumn("IsScheduleTag7", SqlDbType.Bit, 1, IsDatabaseColumn = false)]
		public bool IsScheduleTag7 => !string.IsNullOrEmpty(ScheduleTag7Field);

		[DatabaseColumn("IsScheduleTag8", SqlDbType.Bit, 1, IsDatabaseColumn = false)]
		public bool IsScheduleTag8 => !string.IsNullOrEmpty(ScheduleTag8Field);

		[DatabaseColumn("IsScheduleTag9", SqlDbType.Bit, 1, IsDatabaseColumn = false)]
		public bool IsScheduleTag9 => !string.IsNullOrEmpty(ScheduleTag9Field);

		[DatabaseColumn("IsScheduleTag10", SqlDbType.Bit, 1, IsDatabaseColumn = false)]
		public bool IsScheduleTag10 => !string.IsNullOrEmpty(ScheduleTag10Field);

		[DatabaseColumn("IsScheduleTag11", SqlDbType.Bit, 1, IsDatabaseColumn = false)]
		public bool IsScheduleTag11 => !string.IsNullOrEmpty(ScheduleTag11Field);

		[DatabaseColumn("IsScheduleTag12", SqlDbType.Bit, 1, IsDatabaseColumn = false)]
		public bool IsScheduleTag12 => !string.IsNullOrEmpty(ScheduleTag12Field);

		[DatabaseColumn("IsScheduleTag13", SqlDbType.Bit, 1, IsDatabaseColumn = false)]
		public bool IsScheduleTag13 => !string.IsNullOrEmpty(ScheduleTag13Field);

		[DatabaseColumn("IsScheduleTag14", SqlDbType.Bit, 1, IsDatabaseColumn = false)]
		public bool IsScheduleTag14 => !string.IsNullOrEmpty(ScheduleTag14Field);

		[DatabaseColumn("IsScheduleTag15", SqlDbType.Bit, 1, IsDatabaseColumn = false)]
		public bool IsScheduleTag15 => !string.IsNullOrEmpty(ScheduleTag15Field);

		[DatabaseColumn("IsScheduleTag16", SqlDbType.Bit, 1, IsDatabaseColumn = false)]
		public bool IsScheduleTag16 => !string.IsNullOrEmpty(ScheduleTag16Field);

		[DatabaseColumn("IsScheduleTag17", SqlDbType.Bit, 1, IsDatabaseColumn = false)]
		public bool IsScheduleTag17 => !string.IsNullOrEmpty(ScheduleTag17Field);

		[DatabaseColumn("IsScheduleTag18", SqlDbType.Bit, 1, IsDatabaseColumn = false)]
		public bool IsScheduleTag18 => !string.IsNullOrEmpty(ScheduleTag18Field);

		[DatabaseColumn("IsScheduleTag19", SqlDbType.Bit, 1, IsDatabaseColumn = false)]
		public bool IsScheduleTag19 => !string.IsNullOrEmpty(ScheduleTag19Field);

		[DatabaseColumn("IsScheduleTag20", SqlDbType.Bit, 1, IsDatabaseColumn = false)]
		public bool IsScheduleTag20 => !string.IsNullOrEmpty(ScheduleTag20Field);

		/// <summary>
		/// Stores the chosen source for tag 1 as text of up to 50 characters, with nulls not
		/// allowed. RefreshScheduleTagTitles reads such stored values back through
		/// ScheduleTagChoice.CreateFromStoredValue.
		/// </summary>
		[DatabaseColumn("ScheduleTag1Field", SqlDbType.NVarChar, 50, IsNullAllowed = false, EnablingProperty = "IsScheduleTags")]
		public string ScheduleTag1Field
		{
			get { return GetColumnString("ScheduleTag1Field"); }
			set { SetColumnValueDirect("ScheduleTag1Field", value); }
		}

		[DatabaseColumn("ScheduleTag2Field", SqlDbType.NVarChar, 50, IsNullAllowed = false, EnablingProperty = "IsScheduleTags")]
		public string ScheduleTag2Field
		{
			get { return GetColumnString("ScheduleTag2Field"); }
			set { SetColumnValueDirect("ScheduleTag2Field", value); }
		}

		[DatabaseColumn("ScheduleTag3Field", SqlDbType.NVarChar, 50, IsNullAllowed = false, EnablingProperty = "IsScheduleTags")]
		public string ScheduleTag3Field
		{
			get { return GetColumnString("ScheduleTag3Field"); }
			set { SetColumnValueDirect("ScheduleTag3Field", value); }
		}

		[DatabaseColumn("ScheduleTag4Field", SqlDbType.NVarChar, 50, IsNullAllowed = false, EnablingProperty = "IsScheduleTags")]
		public string ScheduleTag4Field
		{
			get { return GetColumnString("ScheduleTag4Field"); }
			set { SetColumnValueDirect("ScheduleTag4Field", value); }
		}

		[DatabaseColumn("ScheduleTag5Field", SqlDbType.NVarChar, 50, IsNullAllowed = false, EnablingProperty = "IsScheduleTags")]
		public string ScheduleTag5Field
		{
			get { return GetColumnString("ScheduleTag5Field"); }
			set { SetColumnValueDirect("ScheduleTag5Field", value); }
		}

		[DatabaseColumn("ScheduleTag6Field", SqlDbType.NVarChar, 50, IsNullAllowed = false, EnablingProperty = "IsScheduleTags")]
		public string ScheduleTag6Field
		{
			get { return GetColumnString("ScheduleTag6Field"); }
			set { SetColumnValueDirect("ScheduleTag6Field", value); }
		}

		[DatabaseColumn("ScheduleTag7Field", SqlDbType.NVarChar, 50, IsNullAllowed = false, EnablingProperty = "IsScheduleTags")]
		public string ScheduleTag7Field
		{
			get { return GetColumnString("ScheduleTag7Field"); }
			set { SetColumnValueDirect("ScheduleTag7Field", value); }
		}

		[DatabaseColumn("ScheduleTag8Field", SqlDbType.NVarChar, 50, IsNullAllowed = false, EnablingProperty = "IsScheduleTags")]
		public string ScheduleTag8Field
		{
			get { return GetColumnString("ScheduleTag8Field"); }
			set { SetColumnValueDirect("ScheduleTag8Field", value); }
		}

		[DatabaseColumn("ScheduleTag9Field", SqlDbType.NVarChar, 50, IsNullAllowed = false, EnablingProperty = "IsScheduleTags")]
		public string ScheduleTag9Field
		{
			get { return GetColumnString("ScheduleTag9Field"); }
			set { SetColumnValueDirect("ScheduleTag9Field", value); }
		}

		[DatabaseColumn("ScheduleTag10Field", SqlDbType.NVarChar, 50, IsNullAllowed = false, EnablingProperty = "IsScheduleTags")]
		public string ScheduleTag10Field
		{
			get { return GetColumnString("ScheduleTag10Field"); }
			set { SetColumnValueDirect("ScheduleTag10Field", value); }
		}

		[DatabaseColumn("ScheduleTag11Field", SqlDbType.NVarChar, 50, IsNullAllowed = false, EnablingProperty = "IsScheduleTags")]
		public string ScheduleTag11Field
		{
			get { return GetColumnString("ScheduleTag11Field"); }
			set { SetColumnValueDirect("ScheduleTag11Field", value); }
		}

		[DatabaseColumn("ScheduleTag12Field", SqlDbType.NVarChar, 50, IsNullAllowed = false, EnablingProperty = "IsScheduleTags")]
		public string ScheduleTag12Field
		{
			get { return GetColumnString("ScheduleTag12Field"); }
			set { SetColumnValueDirect("ScheduleTag12Field", value); }
		}

		[DatabaseColumn("ScheduleTag13Field", SqlDbType.NVarChar, 50, IsNullAllowed = false, EnablingProperty = "IsScheduleTags")]
		public string ScheduleTag13Field
		{
			get { return GetColumnString("ScheduleTag13Field"); }
			set { SetColumnValueDirect("ScheduleTag13Field", value); }
		}

		[DatabaseColumn("ScheduleTag14Field", SqlDbType.NVarChar, 50, IsNullAllowed = false, EnablingProperty = "IsScheduleTags")]
		public string ScheduleTag14Field
		{
			get { return GetColumnString("ScheduleTag14Field"); }
			set { SetColumnValueDirect("ScheduleTag14Field", value); }
		}

		[DatabaseColumn("ScheduleTag15Field", SqlDbType.NVarChar, 50, IsNullAllowed = false, EnablingProperty = "IsScheduleTags")]
		public string ScheduleTag15Field
		{
			get { return GetColumnString("ScheduleTag15Field"); }
			set { SetColumnValueDirect("ScheduleTag15Field", value); }
		}

		[DatabaseColumn("ScheduleTag16Field", SqlDbType.NVarChar, 50, IsNullAllowed = false, EnablingProperty = "IsScheduleTags")]
		public string ScheduleTag16Field
		{
			get { return GetColumnString("ScheduleTag16Field"); }
			set { SetColumnValueDirect("ScheduleTag16Field", value); }
		}

		[DatabaseColumn("ScheduleTag17Field", SqlDbType.NVarChar, 50, IsNullAllowed = false, EnablingProperty = "IsScheduleTags")]
		public string ScheduleTag17Field
		{
			get { return GetColumnString("ScheduleTag17Field"); }
			set { SetColumnValueDirect("ScheduleTag17Field", value); }
		}

		[DatabaseColumn("ScheduleTag18Field", SqlDbType.NVarChar, 50, IsNullAllowed = false, EnablingProperty = "IsScheduleTags")]
		public string ScheduleTag18Field
		{
			get { return GetColumnString("ScheduleTag18Field"); }
			set { SetColumnValueDirect("ScheduleTag18Field", value); }
		}

		[DatabaseColumn("ScheduleTag19Field", SqlDbType.NVarChar, 50, IsNullAllowed = false, EnablingProperty = "IsScheduleTags")]
		public string ScheduleTag19Field
		{
			get { return GetColumnString("ScheduleTag19Field"); }
			set { SetColumnValueDirect("ScheduleTag19Field", value); }
		}

		[DatabaseColumn("ScheduleTag20Field", SqlDbType.NVarChar, 50, IsNullAllowed = false, EnablingProperty = "IsScheduleTags")]
		public string ScheduleTag20Field
		{
			get { return GetColumnString("ScheduleTag20Field"); }
			set { SetColumnValueDirect("ScheduleTag20Field", value); }
		}

		[DatabaseColumn("ScheduleTag21Field", SqlDbType.NVarChar, 50, IsNullAllowed = false, EnablingProperty = "IsScheduleTags")]
		public string ScheduleTag21Field
		{
			get { return GetColumnString("ScheduleTag21Field"); }
			set { SetColumnValueDirect("ScheduleTag21Field", value); }
		}

		[DatabaseColumn("ScheduleTag22Field", SqlDbType.NVarChar, 50, IsNullAllowed = false, EnablingProperty = "IsScheduleTags")]
		public string ScheduleTag22Field
		{
			get { return GetColumnString("ScheduleTag22Field"); }
			set { SetColumnValueDirect("ScheduleTag22Field", value); }
		}

		[DatabaseColumn("ScheduleTag23Field", SqlDbType.NVarChar, 50, IsNullAllowed = false, EnablingProperty = "IsScheduleTags")]
		public string ScheduleTag23Field
		{
			get { return GetColumnString("ScheduleTag23Field"); }
			set { SetColumnValueDirect("ScheduleTag23Field", value); }
		}

		[DatabaseColumn("ScheduleTag24Field", SqlDbType.NVarChar, 50, IsNullAllowed = false, EnablingProperty = "IsScheduleTags")]
		public string ScheduleTag24Field
		{
			get { return GetColumnString("ScheduleTag24Field"); }
			set { SetColumnValueDirect("ScheduleTag24Field", value); }
		}

		[DatabaseColumn("ScheduleTag25Field", SqlDbType.NVarChar, 50, IsNullAllowed = false, EnablingProperty = "IsScheduleTags")]
		public string ScheduleTag25Field
		{
			get { return GetColumnString("ScheduleTag25Field"); }
			set { SetColumnValueDirect("ScheduleTag25Field", value); }
		}

		/// <summary>
		/// User-defined field columns share the tag columns' shape: up to 50 characters, nulls not
		/// allowed, enabled by IsScheduleTags.
		/// </summary>
		[DatabaseColumn("ScheduleUserDefined1Field", SqlDbType.NVarChar, 50, IsNullAllowed = false, EnablingProperty = "IsScheduleTags")]
		public string ScheduleUserDefined1Field
		{
			get { return GetColumnString("ScheduleUserDefined1Field"); }
			set { SetColumnValueDirect("ScheduleUserDefined1Field", value); }
		}

		[DatabaseColumn("ScheduleUserDefined2Field", SqlDbType.NVarChar, 50, IsNullAllowed = false, EnablingProperty = "IsScheduleTags")]
		public string ScheduleUserDefined2Field
		{
			get { return GetColumnString("ScheduleUserDefined2Field"); }
			set { SetColumnValueDirect("ScheduleUserDefined2Field", value); }
		}

		[DatabaseColumn("ScheduleUserDefined3Field", SqlDbType.NVarChar, 50, IsNullAllowed = false, EnablingProperty = "IsScheduleTags")]
		public string ScheduleUserDefined3Field
		{
			get { return GetColumnString("ScheduleUserDefined3Field"); }
			set { SetColumnValueDirect("ScheduleUserDefined3Field", value); }
		}

		[DatabaseColumn("ScheduleUserDefined4Field", SqlDbType.NVarChar, 50, IsNullAllowed = false, EnablingProperty = "IsScheduleTags")]
		public string ScheduleUserDefined4Field
		{
			get { return GetColumnString("ScheduleUserDefined4Field"); }
			set { SetColumnValueDirect("ScheduleUserDefined4Field", value); }
		}

		[DatabaseColumn("ScheduleUserDefined5Field", SqlDbType.NVarChar, 50, IsNullAllowed = false, EnablingProperty = "IsScheduleTags")]
		public string ScheduleUserDefined5Field
		{
			get { return GetColumnString("ScheduleUserDefined5Field"); }
			set { SetColumnValueDirect("ScheduleUserDefined5Field", value); }
		}

		[DatabaseColumn("ScheduleUserDefined6Field", SqlDbType.NVarChar, 50, IsNullAllowed = false, EnablingProperty = "IsScheduleTags")]
		public string ScheduleUserDefined6Field
		{
			get { return GetColumnString("ScheduleUserDefined6Field"); }
			set { SetColumnValueDirect("ScheduleUserDefined6Field", value); }
		}

		[DatabaseColumn("ScheduleUserDefined7Field", SqlDbType.NVarChar, 50, IsNullAllowed = false, EnablingProperty = "IsScheduleTags")]
		public string ScheduleUserDefined7Field
		{
			get { return GetColumnString("ScheduleUserDefined7Field"); }
			set { SetColumnValueDirect("ScheduleUserDefined7Field", value); }
		}

		[DatabaseColumn("ScheduleUserDefined8Field", SqlDbType.NVarChar, 50, IsNullAllowed = false, EnablingProperty = "IsScheduleTags")]
		public string ScheduleUserDefined8Field
		{
			get { return GetColumnString("ScheduleUserDefined8Field"); }
			set { SetColumnValueDirect("ScheduleUserDefined8Field", value); }
		}

		[DatabaseColumn("ScheduleUserDefined9Field", SqlDbType.NVarChar, 50, IsNullAllowed = false, EnablingProperty = "IsScheduleTags")]
		public string ScheduleUserDefined9Field
		{
			get { return GetColumnString("ScheduleUserDefined9Field"); }
			set { SetColumnValueDirect("ScheduleUserDefined9Field", value); }
		}

		[DatabaseColumn("ScheduleUserDefined10Field", SqlDbType.NVarChar, 50, IsNullAllowed = false, EnablingProperty = "IsScheduleTags")]
		public string ScheduleUserDefined10Field
		{
			get { return GetColumnString("ScheduleUserDefined10Field"); }
			set { SetColumnValueDirect("ScheduleUserDefined10Field", value); }
		}

		[DatabaseColumn("ScheduleUserDefined11Field", SqlDbType.NVarChar, 50, IsNullAllowed = false, EnablingProperty = "IsScheduleTags")]
		public string ScheduleUserDefined11Field
		{
			get { return GetColumnString("ScheduleUserDefined11Field"); }
			set { SetColumnValueDirect("ScheduleUserDefined11Field", value); }
		}

		[DatabaseColumn("ScheduleUserDefined12Field", SqlDbType.NVarChar, 50, IsNullAllowed = false, EnablingProperty = "IsScheduleTags")]
		public string ScheduleUserDefined12Field
		{
			get { return GetColumnString("ScheduleUserDefined12Field"); }
			set { SetColumnValueDirect("ScheduleUserDefined12Field", value); }
		}

		[DatabaseColumn("ScheduleUserDefined13Field", SqlDbType.NVarChar, 50, IsNullAllowed = false, EnablingProperty = "IsScheduleTags")]
		public string ScheduleUserDefined13Field
		{
			get { return GetColumnString("ScheduleUserDefined13Field"); }
			set { SetColumnValueDirect("ScheduleUserDefined13Field", value); }
		}

		[DatabaseColumn("ScheduleUserDefined14Field", SqlDbType.NVarChar, 50, IsNullAllowed = false, EnablingProperty = "IsScheduleTags")]
		public string ScheduleUserDefined14Field
		{
			get { return GetColumnString("ScheduleUserDefined14Field"); }
			set { SetColumnValueDirect("ScheduleUserDefined14Field", value); }
		}

		[DatabaseColumn("ScheduleUserDefined15Field", SqlDbType.NVarChar, 50, IsNullAllowed = false, EnablingProperty = "IsScheduleTags")]
		public string ScheduleUserDefined15Field
		{
			get { return GetColumnString("ScheduleUserDefined15Field"); }
			set { SetColumnValueDirect("ScheduleUserDefined15Field", value); }
		}

		/// <summary>
		/// Rewrites stored tag values that refer to custom fields, using a map from each custom
		/// field's key to its new column value. Tag columns whose choice is not a custom field, or
		/// whose key is missing or maps to null or empty, keep their value. An empty map changes
		/// nothing. A null map throws once the loop reaches a custom-field choice, because
		/// TryGetValue is then called on it.
		/// </summary>
		private void RefreshScheduleTagTitles(Dictionary<string, string> newSettingByCustomUdfId)
		{
			// Walks the tag column names in JobScheduleTagColumnNames; only those columns are
			// examined here.
			foreach (string tagColumnName in JobScheduleTagColumnNames)
			{
				string columnValue = GetColumnString(tagColumnName);
				// Parses the raw stored string with its column name, so the custom-field test and
				// the lookup key come from the parsed choice and not from the raw text.
				var choice = ScheduleTagChoice.CreateFromStoredValue(tagColumnName, columnValue);
				// The checks run left to right and stop early: non-custom choices skip the lookup,
				// and a null or empty mapped value is skipped so the column is not blanked.
				if (choice.IsCustomField && newSettingByCustomUdfId.TryGetValue(choice.GetKey(), out string colName) && !string.IsNullOrEmpty(colName))
				{
					SetColumnValueDirect(tagColumnName, colName);
				}
			}
		}

		#endregion

		#region Drarotro Schedule Currency (required for Cost Loading)

		/// <summary>
		/// Computed and not stored: the currency is kept only as a name, and the UID is looked up
		/// from it on each read. The attribute names a currency factory, and nulls are not allowed.
		/// </summary>
		[DatabaseColumn("ScheduleCurrencyUID", SqlDbType.UniqueIdentifier, 16, IsDatabaseColumn = false, FactoryName = "TalvoNix.UnitConversionServices.CurrencyFactory", IsNullAllowed = false)]
		public Guid ScheduleCurrencyUID
		{
			get
			{
				// Converts the stored currency name to its UID through GetCurrencyUid on every
				// read.
				return GetCurrencyUid(ScheduleCurrencyName);
			}
			set
			{
				// Takes a pending user response filed under ScheduleCurrencyNameResponseCode if
				// there is one; the "as string" cast yields null for a missing or non-string
				// response.
				var responseName = BusinessObjectFactory.GetUserResponse(ScheduleCurrencyNameResponseCode) as string;
				// Falls back to the name that GetCurrencyName gives for the UID when no usable
				// response exists. Either way only the name is stored, under
				// ScheduleCurrencyNameResponseCode, which also serves as the column name.
				SetColumnValueDirect(ScheduleCurrencyNameResponseCode, responseName ?? GetCurrencyName(value));
			}
		}

		/// <summary>
		/// Flagged IsReadOnly in its attribute, yet it still has a setter for code that assigns it
		/// directly; it reads and writes the same column that backs ScheduleCurrencyUID.
		/// </summary>
		[DatabaseColumn("ScheduleCurrencyName", SqlDbType.NVarChar, 50, IsReadOnly = true)]
		public string ScheduleCurrencyName
		{
			get { return GetColumnString(ScheduleCurrencyNameResponseCode); }
			set
			{
				// Acts only when SetColumnValueDirect reports true for the new name.
				if (SetColumnValueDirect(ScheduleCurrencyNameResponseCode, value))
				{
					// Reads the UID again from the name just stored, so the notification that
					// follows carries the UID for the new currency.
					Guid uid = ScheduleCurrencyUID;
					// Raises the update under ScheduleCurrencyUID, because that property has no
					// column whose write would do it.
					OnBusinessObjectUpdated(nameof(ScheduleCurrencyUID), uid, uid, true);
				}
			}
		}

		#endregion

		[DatabaseColumn("IsScheduleCalendars", SqlDbType.Bit, 1)]
		public bool IsScheduleCalendars
		{
			get { return GetColumnBool("IsScheduleCalendars"); }
			set { SetColumnValueDirect("IsScheduleCalendars", value); }
		}

		/// <summary>
		/// Named as the enabling property of both relation-source properties below.
		/// </summary>
		[DatabaseColumn("IsScheduleRelations", SqlDbType.Bit, 1)]
		public bool IsScheduleRelations
		{
			get { return GetColumnBool("IsScheduleRelations"); }
			set { SetColumnValueDirect("IsScheduleRelations", value); }
		}

		/// <summary>
		/// Stored flag for taking relations from Drarotro; its inverse is exposed as
		/// IsScheduleRelationsFromEstimate.
		/// </summary>
		[DatabaseColumn("IsScheduleRelationsFromDrarotro", SqlDbType.Bit, 1, EnablingProperty = "IsScheduleRelations")]
		public bool IsScheduleRelationsFromDrarotro
		{
			get { return GetColumnBool("IsScheduleRelationsFromDrarotro"); }
			set
			{
				// Notifies only when SetColumnValueDirect reports true, so an assignment it does
				// not report as written raises nothing.
				if (SetColumnValueDirect("IsScheduleRelationsFromDrarotro", value))
				{
					// The "from estimate" property has no column, so its change is raised here
					// with its new, inverted value.
					OnBusinessObjectUpdated("IsScheduleRelationsFromEstimate", IsScheduleRelationsFromEstimate);
				}
			}
		}

		/// <summary>
		/// This is the stored Drarotro flag inverted, so "from estimate" and "from Drarotro" are
		/// always opposite. Setting this routes through the Drarotro setter, so the same change
		/// notification applies.
		/// </summary>
		[DatabaseColumn("IsScheduleRelationsFromEstimate", SqlDbType.Bit, 1, IsDatabaseColumn = false, EnablingProperty = "IsScheduleRelations")]
		public bool IsScheduleRelationsFromEstimate
		{
			get { return !IsScheduleRelationsFromDrarotro; }
			set { IsScheduleRelationsFromDrarotro = !value; }
		}

		/// <summary>
		/// Computed, always false and read-only; there is no setter and no column behind it.
		/// </summary>
		[DatabaseColumn("Include", SqlDbType.Bit, 1, IsDatabaseColumn = false)]
		public bool Include
		{
			get { return false; }
		}

		/// <summary>
		/// Stores the cash flow period as an integer, marked IsEnumeration in its attribute; the
		/// getter and setter pass it straight to and from the column with no checks.
		/// </summary>
		[DatabaseColumn("CashFlowPeriodID", SqlDbType.Int, 4, IsEnumeration = true)]
		public int CashFlowPeriodID
		{
			get { return GetColumnInt("CashFlowPeriodID"); }
			set { SetColumnValueDirect("CashFlowPeriodID", value); }
		}
	}
}
