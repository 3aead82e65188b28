/*
 * A persisted record that ties one assembly input definition to one assembly employment,
 * optionally through a sub-assembly relationship, and holds that employment's value for the input.
 * The value is either a number (NumericValue, shown as Value) or a chosen row of a lookup table
 * (TableRowUID), and it can be driven by a formula. Most display columns are read-only and are
 * read live from the linked input definition. A computed formula result arrives through the
 * FormulaResultText setter, which parses it into Value or TableRowUID. Clearing a table row also
 * clears the rows of dependent inputs in the same employment and queues undo requests for all of
 * them.
 */
using System;
using System.Data;
using System.Linq;
using TalvoNix.JobServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.CostItemServices.Parametric
{
	[Serializable]
	public class CostItemAssemblyEmploymentInput : BusinessObject, ICostItemAssemblyInput
	{
		protected internal CostItemAssemblyEmploymentInput()
		{
		}

		/// <summary>
		/// The owner UIDs must be set before SetDefaultValue runs, because its GetTable call
		/// resolves the input and employment from those UIDs. A null relationship is stored as
		/// Guid.Empty, which means the input is not under a sub-assembly.
		/// </summary>
		protected internal CostItemAssemblyEmploymentInput(Job job, CostItemAssemblyEmployment employment, CostItemAssemblyInput input, CostItemSubAssemblyRelationship subAssemblyRelationship, CostItemAssemblyEmploymentInput subAssemblyEmploymentInput, CostItemAssemblyEmploymentInputFactory factory)
			: base(job, factory)
		{
			CostItemAssemblyEmploymentUID = employment.UID;
			CostItemAssemblyInputUID = input.UID;
			CostItemSubAssemblyRelationshipUID = subAssemblyRelationship?.UID ?? Guid.Empty;
			SetDefaultValue(input, subAssemblyEmploymentInput);
		}

		/// <summary>
		/// Rebuilds an existing record from stored column values, so no defaults are applied.
		/// </summary>
		protected internal CostItemAssemblyEmploymentInput(Job job, object[] columnValues, CostItemAssemblyEmploymentInputFactory factory)
			: base(job, columnValues, factory)
		{
		}

		internal void SetDefaultValue(CostItemAssemblyInput input, CostItemAssemblyEmploymentInput subAssemblyEmploymentInput)
		{
			// A sub-assembly employment input, when one is given, takes precedence over the input
			// definition's own default.
			ICostItemAssemblyInput sourceInput = subAssemblyEmploymentInput ?? (ICostItemAssemblyInput)input;
			if (!sourceInput.IsTableInput)
			{
				NumericValue = sourceInput.NumericValue;
				return;
			}

			// A table default is copied only when the source row belongs to the same table that
			// this input resolves to. Otherwise TableRowUID keeps its current value.
			var sourceRow = sourceInput.GetTableRow();
			if (sourceRow != null && GetTable() == sourceRow.GetTable())
			{
				TableRowUID = sourceRow.UID;
			}
		}

		[DatabaseColumn("CostItemAssemblyEmploymentUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.CostItemServices.Parametric.CostItemAssemblyEmploymentFactory", IsOwner = true)]
		public Guid CostItemAssemblyEmploymentUID
		{
			get { return GetColumnGuid("CostItemAssemblyEmploymentUID"); }
			set { SetColumnValueDirect("CostItemAssemblyEmploymentUID", ConvertGuid(value)); }
		}

		[DatabaseColumn("CostItemAssemblyInputUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.CostItemServices.Parametric.CostItemAssemblyInputFactory", IsOwner = true)]
		public Guid CostItemAssemblyInputUID
		{
			get { return GetColumnGuid("CostItemAssemblyInputUID"); }
			set { SetColumnValueDirect("CostItemAssemblyInputUID", ConvertGuid(value)); }
		}

		[DatabaseColumn("CostItemSubAssemblyRelationshipUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.CostItemServices.Parametric.CostItemSubAssemblyRelationshipFactory", IsOwner = true)]
		public Guid CostItemSubAssemblyRelationshipUID
		{
			get { return GetColumnGuid("CostItemSubAssemblyRelationshipUID"); }
			set { SetColumnValueDirect("CostItemSubAssemblyRelationshipUID", ConvertGuid(value)); }
		}

		/// <summary>
		/// Null when the input is not under a sub-assembly relationship.
		/// </summary>
		[DatabaseColumn("CostItemSubAssemblyCode", SqlDbType.NVarChar, 50, HumanReadableIndex = 0.0f, IsDatabaseColumn = false, IsReadOnly = true)]
		public string CostItemSubAssemblyCode
		{
			get
			{
				var subAssemblyRelationship = GetCostItemSubAssemblyRelationship();
				return subAssemblyRelationship?.GetSubAssemblyHierarchyCode();
			}
		}

		/// <summary>
		/// Keeps only the dots and numeric characters of HiddenSort. For example, a sortable code
		/// made of digits and dots comes through unchanged, while any padding letters or spaces are
		/// dropped.
		/// </summary>
		[DatabaseColumn("DisplayOrder", SqlDbType.NVarChar, 100, HumanReadableIndex = 0.1f, IsDatabaseColumn = false, IsReadOnly = true)]
		public string DisplayOrder
		{
			get
			{
				var hiddenSort = HiddenSort;
				var result = hiddenSort
					?.Select(x => x).Where(x => x == '.' || char.IsNumber(x)).ToArray();
				if (result != null)
				{
					return new string(result);
				}

				return null;
			}
		}

		/// <summary>
		/// Builds a dotted path of display orders, from the outermost sub-assembly to this input.
		/// Codes are inserted at the front while the loop walks up the parent relationships.
		/// Example: the input has order 2, and its sub-assembly has order 1 and a display-after
		/// input with order 4; the list becomes [4,1,2] and "4.1.2" is passed to GetSortableCode.
		/// </summary>
		[DatabaseColumn("HiddenSort", SqlDbType.NVarChar, 100, IsDatabaseColumn = false, IsReadOnly = true)]
		public string HiddenSort
		{
			get
			{
				CostItemAssemblyInput input = GetInput();
				if (input == null)
				{
					return null;
				}

				var sortableCodes = new System.Collections.Generic.List<int>();
				sortableCodes.Add(input.DisplayOrder);
				for (var parentRelationship = GetCostItemSubAssemblyRelationship();
				     parentRelationship != null;
				     parentRelationship = parentRelationship.GetParentSubAssemblyRelationship())
				{
					var parentSubAssembly = parentRelationship.GetCostItemSubAssembly();
					if (parentSubAssembly != null)
					{
						sortableCodes.Insert(0, parentSubAssembly.DisplayOrder);
						var parentDisplayAfter = parentSubAssembly.GetDisplayAfterInput();
						if (parentDisplayAfter != null)
						{
							sortableCodes.Insert(0, parentDisplayAfter.DisplayOrder);
						}
						else
						{
							// With no display-after input, the sub-assembly sorts after all of the
							// parent assembly's inputs. For example, 5 inputs gives 6, and a
							// missing parent assembly gives 0+1 = 1.
							sortableCodes.Insert(0, (parentSubAssembly.GetParentCostItemAssembly()?.GetInputs()?.Count() ?? 0) + 1);
						}
					}
				}

				var strings = sortableCodes.Select(x => x.ToString()).ToArray();
				var joined = string.Join(".", strings);
				return TalvoNix.JobServices.HiddenSortHelper.GetSortableCode(joined);
			}
		}

		[DatabaseColumn("Name", SqlDbType.NVarChar, 50, HumanReadableIndex = 1 + 0.0f, IsDatabaseColumn = false, IsReadOnly = true, IsDisplayField = true, IsUniqueDescriptor = true, IsAllCaps = true)]
		public string Name => GetInput()?.Name;

		[DatabaseColumn("Description", SqlDbType.NVarChar, 200, HumanReadableIndex = 2 + 0.0f, IsDatabaseColumn = false, IsReadOnly = true)]
		public string Description => GetInput()?.Description;

		/// <summary>
		/// Alias of NumericValue for the grid. It is editable only while IsValueEnabled is true.
		/// </summary>
		[DatabaseColumn("Value", SqlDbType.Float, 8, IsDatabaseColumn = false, HumanReadableIndex = 3 + 0.0f, EnablingProperty = "IsValueEnabled", IsExcelLinkingAllowed = false)]
		public double Value
		{
			get { return NumericValue; }
			set { NumericValue = value; }
		}

		[DatabaseColumn("Formula", SqlDbType.NVarChar, 2000, HumanReadableIndex = 3 + 0.01f, EnablingProperty = nameof(IsFormulaEnabled), UseMemoEditor = false, UseExpressionEditor = true)]
		public string Formula
		{
			get
			{
				// A formula inherited from the source sub-assembly input takes precedence over
				// this record's stored formula. An inherited empty string is reported as null, so
				// it hides the stored formula instead of falling through to it.
				var sourceSubAssemblyInputFormula = GetFormulaFromSourceSubAssemblyInput();

				if (sourceSubAssemblyInputFormula != null)
				{
					return sourceSubAssemblyInputFormula == string.Empty ? null : sourceSubAssemblyInputFormula;
				}

				return GetColumnString("Formula");
			}
			set { SetColumnValueDirect("Formula", value); }
		}
		
		[DatabaseColumn("FormulaResultText", SqlDbType.NVarChar, 1000, IsReadOnly = true)]
		public string FormulaResultText
		{
			get { return GetColumnString("FormulaResultText"); }
			// The column is stored first, because SetValueFromFormulaResult reads
			// FormulaResultText back.
			set
			{
				SetColumnValueDirect("FormulaResultText", value);
				SetValueFromFormulaResult();
			}
		}

		[DatabaseColumn("UserTag1UID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.UserTagFactory", HumanReadableIndex = 8 + 0.1f, IsDatabaseColumn = false, IsReadOnly = true)]
		public Guid UserTag1UID => GetInput()?.UserTag1UID ?? Guid.Empty;

		[DatabaseColumn("UserTag2UID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.UserTagFactory", HumanReadableIndex = 8 + 0.2f, IsDatabaseColumn = false, IsReadOnly = true)]
		public Guid UserTag2UID => GetInput()?.UserTag2UID ?? Guid.Empty;

		[DatabaseColumn("UserTag3UID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.UserTagFactory", HumanReadableIndex = 8 + 0.3f, IsDatabaseColumn = false, IsReadOnly = true)]
		public Guid UserTag3UID => GetInput()?.UserTag3UID ?? Guid.Empty;

		[DatabaseColumn("UserDefined1", SqlDbType.NVarChar, 250, HumanReadableIndex = 9 + 0.1f, IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit = false, IsDatabaseColumn = false, IsReadOnly = true)]
		public string UserDefined1 => GetInput()?.UserDefined1;

		[DatabaseColumn("UserDefined2", SqlDbType.NVarChar, 250, HumanReadableIndex = 9 + 0.2f, IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit = false, IsDatabaseColumn = false, IsReadOnly = true)]
		public string UserDefined2 => GetInput()?.UserDefined2;

		[DatabaseColumn("UserDefined3", SqlDbType.NVarChar, 250, HumanReadableIndex = 9 + 0.3f, IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit = false, IsDatabaseColumn = false, IsReadOnly = true)]
		public string UserDefined3 => GetInput()?.UserDefined3;

		[DatabaseColumn("NumericValue", SqlDbType.Float, 8)]
		public double NumericValue
		{
			get { return GetColumnDouble("NumericValue"); }
			set
			{
				// Table inputs accept only zero. Any other number is silently ignored, so a table
				// input never carries a non-zero numeric value.
				if (IsTableInput && !IsZero(value))
				{
					return;
				}

				SetColumnValueDirect("NumericValue", value);
			}
		}

		[DatabaseColumn("TableRowUID", SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.CostItemServices.Parametric.CostItemAssemblyTableRowFactory")]
		public Guid TableRowUID
		{
			get { return GetColumnGuid("TableRowUID"); }
			set
			{
				// A non-empty row is applied only if it exists and this is a table input.
				// Otherwise the assignment is dropped without error. Guid.Empty is always
				// accepted.
				if (value != Guid.Empty)
				{
					var tableRow = CostItemAssemblyTableRowFactory.GetFactory()
						.GetCostItemAssemblyTableRow(mJob, value);
					if (tableRow == null || IsTableInput == false)
					{
						return;
					}
				}

				// The undo request is captured before the write, so it records the old row UID.
				var ownUndoRequest = value == Guid.Empty ? GetUndoTableRowRequest() : null;
				var tableRowChanged = SetColumnValueDirect("TableRowUID", value);

				// The cascade runs only when a row was actually cleared, not when an already-empty
				// value is set again.
				if (tableRowChanged && value == Guid.Empty)
				{
					var dependentInputs = GetDependentEmploymentInputs();
					// Dependent undo requests are queued in reverse order, and this record's own
					// request is queued last. Null requests, produced outside a column-change
					// request or during an undo, are skipped.
					var requests = dependentInputs.Select(dependentInput => dependentInput.GetUndoTableRowRequest()).Reverse().ToList();
					requests.Add(ownUndoRequest);
					foreach (var request in requests)
					{
						if (request != null)
						{
							mFactory.OnUndoCustomWorkRequest(mJob,
								BusinessObjectRequestProcessor.CurrentRequest.UID, request);
						}
					}

					foreach (var employmentInput in dependentInputs)
					{
						// Dependents are cleared through SetColumnValueDirect rather than this
						// setter, so the clear does not cascade further down their own dependents.
						employmentInput.SetColumnValueDirect("TableRowUID", Guid.Empty);
					}
				}
			}
		}

		[DatabaseColumn("VisibilityCondition", SqlDbType.NVarChar, 2000, IsDatabaseColumn = false, IsReadOnly = true, HumanReadableIndex = 4 + 0.0f, UseMemoEditor = false)]
		public string VisibilityCondition => GetInput()?.VisibilityCondition;

		[DatabaseColumn("IsVisible", SqlDbType.Bit, 1, IsReadOnly = true, HumanReadableIndex = 5 + 0.0f)]
		public bool IsVisible
		{
			get { return GetColumnBool("IsVisible"); }
			set { SetColumnValueDirect("IsVisible", value); }
		}

		[DatabaseColumn("IsEmployed", SqlDbType.Bit, 1)]
		public bool IsEmployed
		{
			get { return GetColumnBool("IsEmployed"); }
			set { SetColumnValueDirect("IsEmployed", value); }
		}

		/// <summary>
		/// Maps each dependent input definition to the employment input of the same employment that
		/// has the matching input UID. Definitions with no match are dropped. The result is
		/// materialized because the caller enumerates it twice.
		/// </summary>
		private System.Collections.Generic.IEnumerable<CostItemAssemblyEmploymentInput> GetDependentEmploymentInputs()
		{
			var dependentCostItemAssemblyInputs = GetInput().GetDependentInputs().ToArray();
			var employmentInputs = GetCostItemAssemblyEmployment().GetInputs().ToList();
			return dependentCostItemAssemblyInputs
				.Select(input => employmentInputs.FirstOrDefault(employmentInput => employmentInput.CostItemAssemblyInputUID == input.UID))
				.Where(employmentInput => employmentInput != null).ToArray();
		}

		/// <summary>
		/// Returns null unless a column-change request is in progress and that request is not
		/// itself an undo. The request captures the current TableRowUID as the value to restore.
		/// </summary>
		private TalvoNix.NetworkServices.Common.IRequest GetUndoTableRowRequest()
		{
			TalvoNix.NetworkServices.Common.IRequest request = null;
			if (BusinessObjectFactory.CurrentColumnChangeRequest != null && BusinessObjectFactory.CurrentColumnChangeRequest.UndoOfRequestUID == Guid.Empty)
			{
				request = BusinessObjectFactory.GetWorkRequest(new[] { mJob }, this, "TableRowUID", true, false, false, false, null, null, new object[]{TableRowUID});
			}

			return request;
		}

		/// <summary>
		/// A non-empty formula disables direct entry of the value. Otherwise the input definition
		/// decides, with false when the definition is missing.
		/// </summary>
		public bool IsValueEnabled
		{
			get
			{
				if (!string.IsNullOrEmpty(Formula))
				{
					return false;
				}
				else
				{
					return GetInput()?.IsDefaultValueEnabled ?? false;
				}
			}
		}

		public bool IsTableInput => GetInput()?.IsTableInput ?? false;

		public string TableReference => GetInput()?.TableReference;

		public CostItemAssemblyInput GetInput()
		{
			return CostItemAssemblyInputFactory.GetFactory().GetCostItemAssemblyInput(mJob, CostItemAssemblyInputUID);
		}

		public CostItemAssemblyTableRow GetTableRow()
		{
			return CostItemAssemblyTableRowFactory.GetFactory().GetCostItemAssemblyTableRow(mJob, TableRowUID);
		}

		public CostItemAssemblyTable GetTable()
		{
			string error;
			return GetTable(out error);
		}

		/// <summary>
		/// The local function resolves other input definitions to this employment's own inputs, so
		/// the table lookup uses this employment's values. The error stays null when no input is
		/// found.
		/// </summary>
		public CostItemAssemblyTable GetTable(out string error)
		{
			ICostItemAssemblyInput ToEmploymentInput(CostItemAssemblyInput input)
			{
				return GetCostItemAssemblyEmployment().GetInputs().FirstOrDefault(x => x.CostItemAssemblyInputUID == input.UID);
			}

			error = null;

			return GetInput()?.GetTable(out error, ToEmploymentInput);
		}

		public CostItemAssemblyEmployment GetCostItemAssemblyEmployment()
		{
			return CostItemAssemblyEmploymentFactory.GetFactory().GetCostItemAssemblyEmployment(mJob, CostItemAssemblyEmploymentUID);
		}

		public CostItemSubAssemblyRelationship GetCostItemSubAssemblyRelationship()
		{
			return CostItemSubAssemblyRelationshipFactory.GetFactory().GetCostItemSubAssemblyRelationship(mJob, CostItemSubAssemblyRelationshipUID);
		}

		public CostItemSubAssembly GetCostItemSubAssembly()
		{
			return GetCostItemSubAssemblyRelationship()?.GetCostItemSubAssembly();
		}

		/// <summary>
		/// A case-insensitive substring check on the formula text, not a parse of it.
		/// </summary>
		internal bool HasPossibleTableDependency => Formula != null && Formula.IndexOf("Lookup", StringComparison.InvariantCultureIgnoreCase) > -1;

		/// <summary>
		/// Reports 0 when the input definition is missing. SetValueFromFormulaResult treats 0 as a
		/// numeric input.
		/// </summary>
		int ICostItemAssemblyInput.InputTypeID => GetInput()?.InputTypeID ?? 0;

		/// <summary>
		/// Returns null when the input is not inherited or the sub-assembly has no matching input.
		/// It can return an empty string.
		/// </summary>
		private string GetFormulaFromSourceSubAssemblyInput()
		{
			if (IsInheritedFromSubAssembly)
			{
				var input = GetCostItemSubAssembly()?.GetInputs()?.FirstOrDefault(x => x.CostItemAssemblyInputUID == CostItemAssemblyInputUID);
				if (input != null)
				{
					return input.Formula;
				}
			}

			return null;
		}

		/// <summary>
		/// A formula is editable only for an input under a sub-assembly whose parent employment is
		/// this record's own employment. Top-level inputs and inherited inputs are locked.
		/// </summary>
		public bool IsFormulaEnabled => GetCostItemSubAssembly() != null && IsInheritedFromSubAssembly == false;

		private bool IsInheritedFromSubAssembly
		{
			// True when the input sits under a sub-assembly that belongs to a different employment
			// than this record's.
			get
			{
				var subAssembly = GetCostItemSubAssembly();
				return subAssembly != null && 
				       GetCostItemAssemblyEmployment() != subAssembly.GetParentCostItemAssemblyEmployment();
			}
		}

		string ICostItemAssemblyInput.ValueColumnName => "Value";

		/// <summary>
		/// Table inputs show the chosen row's key cell under Value. An inherited formula is shown
		/// in place of the stored one. Formula-driven inputs show IsVisible as false and no
		/// visibility condition. Every other case falls back to the base display value.
		/// </summary>
		protected override object GetDisplayColumnValueEx(JobServices.ColumnInfo info, string columnName)
		{
			if (columnName == "Value")
			{
				if (IsTableInput)
				{
					var tableRow = GetTableRow();
					return tableRow?.GetKeyCellValue();
				}
				else
				{
					return NumericValue;
				}
			}
			else if (columnName == "Formula")
			{
				var formula = GetFormulaFromSourceSubAssemblyInput();
				if (!string.IsNullOrEmpty(formula))
				{
					return formula;
				}
			}
			else if (columnName == "IsVisible")
			{
				if (!string.IsNullOrEmpty(Formula))
				{
					return false;
				}
			}
			else if (columnName == "VisibilityCondition")
			{
				if (!string.IsNullOrEmpty(Formula))
				{
					return null;
				}
			}

			return base.GetDisplayColumnValueEx(info, columnName);
		}

		public override bool PreProcessDataColumnEvent(string columnName, JobServices.InputSource inputSource, ref object proposedValue, ref ValidationResult validationResult)
		{
			var valid = base.PreProcessDataColumnEvent(columnName, inputSource, ref proposedValue, ref validationResult);
			// The range check on Value runs only when the base validation passed. Direct
			// NumericValue edits on a table input are rejected outright. A TableRowUID on a
			// non-table input adds an error but still returns the base result.
			if (valid && columnName == "Value")
			{
				ValidateValue(proposedValue, ref validationResult);
			}
			else if (columnName == "NumericValue")
			{
				if (IsTableInput)
				{
					var error = string.Format(UIContent.CostItemAssemblyInputErrorInvalidTableRow, proposedValue, GetTable() ?? (object)this);
					validationResult.AddError(columnName, GetHumanReadableName("Value"), error);
					return false;
				}
			}
			else if (columnName == "TableRowUID")
			{
				var row = CostItemAssemblyTableRowFactory.GetFactory()
					.GetCostItemAssemblyTableRow(mJob, (proposedValue as Guid?) ?? Guid.Empty);
				if (!IsTableInput)
				{
					var error = string.Format(UIContent.CostItemAssemblyInputErrorInvalidTableRow, row?.DisplayedKeyValue, Name);
					validationResult.AddError(columnName, GetHumanReadableName("Value"), error);
				}
			}

			return valid;
		}

		/// <summary>
		/// A paste into Value is redirected to whichever column actually stores this input's value.
		/// </summary>
		public override string MapColumnNameForPaste(string columnName)
		{
			if (columnName == "Value")
			{
				return IsTableInput ? "TableRowUID" : "NumericValue";
			}
			else
			{
				return base.MapColumnNameForPaste(columnName);
			}
		}

		/// <summary>
		/// Limits the row choices to rows of the table this input resolves to. Without a table, the
		/// base filter applies.
		/// </summary>
		public override DataAccess.Filter GetValidChoicesFilter(JobServices.ColumnInfo columnInfo)
		{
			if (columnInfo.mColumnName == "TableRowUID" && IsTableInput)
			{
				var table = GetTable();
				if (table != null)
				{
					var filter = new DataAccess.Filter();
					filter.AddCondition("CostItemAssemblyTableUID", DataAccess.Condition.OperatorType.EQUAL, table.UID).IsLiteral = true;
					return filter;
				}
			}

			return base.GetValidChoicesFilter(columnInfo);
		}

		public override bool IsValidated => mIsValidated;

		/// <summary>
		/// The formula result is checked only when no earlier errors were found. A result of "?"
		/// marks a formula that failed to evaluate.
		/// </summary>
		public override void Validate(ValidationResult result)
		{
			base.Validate(result);
			if (!result.ContainsErrors)
			{
				ValidateResult(FormulaResultText, ref result);
			}
		}

		private void ValidateResult(string result, ref ValidationResult validationResult)
		{
			if ("?".Equals(result))
			{
				validationResult = validationResult ?? new ValidationResult();
				var error = string.Format(UIContent.CostItemAssemblyCalculationFormulaIsNotValid, Name);
				validationResult.AddError("Formula", GetHumanReadableName("Formula"), error);
			}
		}

		/// <summary>
		/// Table inputs are skipped, since their value is a row rather than a number. The range
		/// rule and its message come from the input definition.
		/// </summary>
		internal void ValidateValue(object value, ref ValidationResult validationResult)
		{
			if (IsTableInput)
			{
				return;
			}

			var input = GetInput();
			if (input != null && input.IsValueInRange(value) == false)
			{
				validationResult = validationResult ?? new ValidationResult();
				var error = input.GetValueValidationErrorMessage(value);
				validationResult.AddError("Value", Name, error);
			}
		}

		/// <summary>
		/// Works on any input kind. An error from the table lookup takes precedence. After that,
		/// the checks run in order: the table is missing, the row is missing, then the row belongs
		/// to a different table. The input must also be a BusinessObject for the required-value
		/// message.
		/// </summary>
		internal static void ValidateTableRow(ICostItemAssemblyInput input, CostItemAssemblyTableRow row, ref ValidationResult validationResult)
		{
			if (input.IsTableInput == false)
			{
				return;
			}

			var table = input.GetTable(out var error);
			if (error == null)
			{
				if (table == null)
				{
					error = string.Format(UIContent.CostItemAssemblyInputErrorTableCodeNotFound, input.TableReference);
				}
				else if (row == null)
				{
					error = string.Format(UIContent.ValidateRequired,
						((BusinessObject) input).GetHumanReadableName(input.ValueColumnName));
				}
				else if (row.GetTable() != table)
				{
					error = string.Format(UIContent.CostItemAssemblyInputErrorInvalidTableRow, row, table);
				}
			}

			if (error != null)
			{
				validationResult = validationResult ?? new ValidationResult();
				validationResult.AddError(input.ValueColumnName, input.Name, error);
			}
		}

		/// <summary>
		/// Does nothing without a formula. For numeric inputs, the text is parsed with the
		/// invariant culture, so " 1,234.5e1 " becomes 12345. Any other input type treats the text
		/// as a table reference.
		/// </summary>
		private void SetValueFromFormulaResult()
		{
			if (string.IsNullOrEmpty(Formula))
			{
				return;
			}
			if (GetInput().InputTypeID == 0)
			{
				Value = UserInterface.NumberParser.ParseDouble(FormulaResultText, ThreadCultureHelper.InvariantCulture, System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowTrailingWhite | System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowThousands | System.Globalization.NumberStyles.AllowExponent);
			}
			else
			{
				TableRowUID = CostItemAssemblyInput.ParseTableValueFormulaResult(this, FormulaResultText);
			}
		}

		/// <summary>
		/// IsEmployed is always copied. The rest is copied only when both inputs are of the same
		/// kind. A source formula wins over the source value. A table row is mapped to the matching
		/// row of this input's table, and when no match exists the row is cleared, which triggers
		/// the dependent-clearing cascade.
		/// </summary>
		internal void CopyInputValue(CostItemAssemblyEmploymentInput sourceInput)
		{
			IsEmployed = sourceInput.IsEmployed;

			if (IsTableInput != sourceInput.IsTableInput)
			{
				return;
			}

			if (!string.IsNullOrEmpty(sourceInput.Formula))
			{
				Formula = sourceInput.Formula;
			}
			else if (!IsTableInput)
			{
				Value = sourceInput.Value;
			}
			else
			{
				var sourceRow = sourceInput.GetTableRow();
				var destinationTable = GetTable();
				var destinationTableRow = destinationTable == null ? null : sourceRow?.GetLikeInstance(mJob, destinationTable);
				TableRowUID = destinationTableRow?.UID ?? Guid.Empty;
			}
		}
	}
}
