using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.NetworkServices.Common;
using TalvoNix.UserInterface;
namespace TalvoNix.CostItemServices.Parametric
{
    /// <summary>
    /// Data model for the 'CostItemAssemblyInput' table.
    /// </summary>
    [Serializable]
    public class CostItemAssemblyInput : BusinessObject, ICostItemAssemblyInput, ICostItemAssemblyComponent
    {
        #region Public Nested Types

        /// <summary>
        /// The different input types.
        /// </summary>
        public enum InputType
        {
            /// <summary>
            /// A variable.
            /// </summary>
            Value,
            /// <summary>
            /// A table defined variable.
            /// </summary>
            Table
        }


        /// <summary>
        /// The different validation options.
        /// </summary>
        public enum ValidationOption
        {
            /// <summary>
            /// No validation options.
            /// </summary>
            None,
            /// <summary>
            /// Value equal to specified value.
            /// </summary>
            Equal,
            /// <summary>
            /// Value not equal to specified value.
            /// </summary>
            NotEqual,
            /// <summary>
            /// Value greater than to specified value.
            /// </summary>
            GreaterThan,
            /// <summary>
            /// Value greater than or equal to specified value.
            /// </summary>
            GreaterThanOrEqual,
            /// <summary>
            /// Value less than specified value.
            /// </summary>
            LessThan,
            /// <summary>
            /// Value less than or equal to specified value.
            /// </summary>
            LessThanOrEqual,
            /// <summary>
            /// Range validation exclusive.
            /// </summary>
            Between,
            /// <summary>
            /// Range validation inclusive.
            /// </summary>
            NotBetween
        }
        #endregion

        #region Public Constants
        /// <summary>
        /// The delimiter for table reference columns.
        /// </summary>
        public const char TableNameColumnNameSeparator = '.';
        #endregion

        #region Constructors - Internal
        /// <summary>
        /// Constructor. For internal use only.
        /// </summary>
        protected internal CostItemAssemblyInput()
        {
            // empty
        }


        /// <summary>
        /// Constructor. For internal use only.
        /// </summary>
        /// <param name="job">The job database.</param>
        /// <param name="assembly">The cost item assembly that owns this input.</param>
        /// <param name="name">The input name.</param>
        /// <param name="factory">The factory constructing this object.</param>
        protected internal CostItemAssemblyInput(Job job, CostItemAssembly assembly, string name, CostItemAssemblyInputFactory factory)
            : base(job, factory)
        {
            // The owning assembly's UID is stored before the display order is set, because
            // SetDisplayOrder looks the assembly up through CostItemAssemblyUID to renumber its
            // inputs.
            SetColumnValueDirect("CostItemAssemblyUID", assembly.UID);
            SetColumnValueDirect("Name", name);
            // A new input starts as a plain value with no validation, so the table-only columns
            // stay empty until the type is switched to Table.
            SetColumnValueDirect("InputTypeID", InputType.Value);
            SetColumnValueDirect("ValidationID", ValidationOption.None);
            // Int32.MaxValue is clamped by SetDisplayOrder to the current input count, which
            // places the new input last; with no assembly found the raw value is stored as is.
            SetDisplayOrder(Int32.MaxValue, false);
        }


        /// <summary>
        /// Constructor. For internal use only.
        /// </summary>
        protected internal CostItemAssemblyInput(Job job, object[] columnValues, CostItemAssemblyInputFactory factory)
            : base(job, columnValues, factory)
        {
            // empty
        }
        #endregion

        #region BusinessObject overrides
        /// <summary>
        /// Called by the factory upon construction to digest the default business object
        /// arguments.  This occurs exactly once subsequent to the property <see cref="BusinessObject.Initialized"/>
        /// being set to true.  No action is taken by this implementation of the method,
        /// derived classes should override as needed.
        /// </summary>
        protected override void SetDefaultValues()
        {
            base.SetDefaultValues();

            // Only runs when the factory was given a parent; element 0 is taken to be the owning
            // CostItemAssembly, and the cast throws if it is anything else.
            if (mFactory.DefaultParentBusinessObjects != null)
            {
                // The UID text is a placeholder name so the non-null, uniquely constrained Name
                // column has a value before PopulateRequiredField replaces it with a generated
                // descriptor.
                SetColumnValueDirect("Name", UID.ToString());
                SetColumnValueDirect("CostItemAssemblyUID", ((CostItemAssembly)mFactory.DefaultParentBusinessObjects[0]).UID);
                PopulateRequiredField("Name");
                // Display order is set after the owner UID so the clamp to the input count and the
                // renumbering see the right assembly.
                SetDisplayOrder(Int32.MaxValue, false);
            }
        }
        

        /// <summary>
        /// Checks for underlying data that references this business object that would be lost
        /// if this business object went ahead and deleted itself.  If data that references this business
        /// object <i>would</i> be lost then LostReferenceException() should be thrown.  As well as throwing
        /// LostReferenceException() this method can be used to tidy up related data in calls to BusinessObjectFactory.Delete
        /// by calling BusinessObject.Delete on objects that reference this object.
        /// </summary>
        public override void VerifyCanBeDeleted()
        {
            base.VerifyCanBeDeleted();
        }


        /// <summary>
        /// Called by BusinessObjecFactory.Delete() if the unique ID exists to perform the actual delete.
        /// It is overridden by implementers to perform work that is specific to the business object implementation
        /// prior to deletion.
        /// </summary>
        /// <param name="caller">The caller of the method, null should be passed if the method is called from
        /// outside the factory.  Implementations should test for this value to determine
        /// if the method was called from an override</param>
        protected override object[] DeleteEx(object caller)
        {
            //delete the assembly employment inputs that point to this input
            using (var batch = new BatchHelper(mJob, CostItemAssemblyEmploymentInputFactory.GetFactory()))
            {
                // The list is materialised before deleting so the deletes do not change the
                // sequence being enumerated.
                var employmentInputs = CostItemAssemblyEmploymentInputFactory.GetFactory().GetCostItemAssemblyEmploymentInputs(mJob, this).ToList();

                foreach (var employmentInput in employmentInputs)
                {
                    // Passing this as the caller marks the delete as nested, so the employment
                    // input can skip work that the outer delete of this input already covers.
                    employmentInput.Delete(this, true);
                }
            }

            //update the sub assemblies that point to this input, on a 'DisplayAfterInput' basis
            using (var batch = new BatchHelper(mJob, CostItemSubAssemblyFactory.GetFactory()))
            {
                // Sub-assemblies shown after this input would otherwise point at a missing input;
                // ordering by DisplayOrder keeps the updates in a stable sequence.
                var subAssemblies = CostItemSubAssemblyFactory.GetFactory().GetBusinessObjects(mJob, "DisplayAfterInputUID", UID).OfType<CostItemSubAssembly>().OrderBy(x => x.DisplayOrder).ToList();

                foreach (var subAssembly in subAssemblies)
                {
                    // Guid.Empty detaches the sub-assembly from this input instead of deleting it.
                    subAssembly.DisplayAfterInputUID = Guid.Empty;
                }
            }

            //set the cost item employment assembly derived values
            if (caller == null)
            {
                // Only a top-level delete (null caller) hands the assembly on to PostDelete;
                // nested deletes return null so the owner handles renumbering once.
                return new object[] { GetCostItemAssembly() };
            }

            //if we made it here then we are done...
            return null;
        }


        /// <summary>
        /// Called by BusinessObjectFactory.Delete() just after the object has been removed from the database.
        /// It is overridden by implementers to perform work that is specific to the business object implementation
        /// just after the object has been deleted.
        /// </summary>
        /// <param name="caller">The caller of the method, null should be passed if the method is called from
        /// outside the factory.  Implementations should test for this value to determine
        /// if the method was called from an override</param>
        /// <param name="args">The return value of BusinessObject.DeleteEx() or null if there was nothing to delete.</param>
        protected override void PostDelete(object caller, object[] args)
        {
            // Matches DeleteEx: args holds the assembly only when caller is null, so args[0] is
            // read only in that case.
            if (caller == null)
            {
                //get the cost item assembly
                var assembly = args[0] as CostItemAssembly;
                // Skipped when the assembly is already gone, as happens when this input is deleted
                // as part of deleting its assembly.
                if ((assembly != null) && !assembly.IsDeleted)
                {
                    //update the display orders of the other objects
                    CostItemAssemblyInputFactory.GetFactory().UpdateDisplayOrders(assembly.GetInputs().ToList());
                }
            }
        }


        /// <summary>
        /// Called by GetDisplayColumnValue() to support derived display columns.
        /// </summary>
        /// <param name='info'>The ColumnInfo used to get the value.</param>
        /// <param name='columnName'>The name of the column to lookup.</param>
        /// <returns>The value of the the specified column.</returns>
        protected override object GetDisplayColumnValueEx(ColumnInfo info, string columnName)
        {
            if (columnName == "DefaultValue")
            {
                // DefaultValue is a derived column: a table input shows the key cell of its
                // default row, or null when no row is set.
                if (IsTableInput)
                {
                    var defaultTableRow = GetDefaultTableRow();
                    return defaultTableRow?.GetKeyCellValue();
                }

                return DefaultNumericValue;
            }

            // Minimum and maximum are shown blank rather than 0 when the validation option does
            // not use them, since their stored values are then meaningless.
            if (columnName == "MinimumValue" && !HasValidation)
            {
                return null;
            }

            if (columnName == "MaximumValue" && !HasRangeValidation)
            {
                return null;
            }

            return base.GetDisplayColumnValueEx(info, columnName);
        }


        /// <summary>
        /// Called by SetColumnValue() if a column that isn't read-only is changing.  It allows 
        /// implementers to perform validation checks on the value prior to the value actually changing.
        /// 
        /// One pitfall in overriding this method is that default system validation is skipped by your overriding code
        /// if you modify the 'validationCode', instead you should let the code fall through if you wish to do this.
        /// </summary>
        /// <param name="columnName">The name of the column that is being changed.</param>
        /// <param name="inputSource">The origin of the input proposing the change (e.g. is it from a user, a network message, etc.).</param>
        /// <param name="proposedValue">The new value proposed for the column.  If you change this value the new
        /// value will be used.  If you set this value to a value that cannnot be coerced into the domain
        /// of the desired column you may cause an exception.</param>
        /// <param name="validationResult">If the change cannot be made this result is set with information
        /// about why the change cannot be made.  This information is used to format meaningful messages to
        /// the user.</param>
        /// <returns>True if the column can be set to the specified value, false otherwise.</returns>
        public override bool PreProcessDataColumnEvent(string columnName, InputSource inputSource, ref object proposedValue, ref ValidationResult validationResult)
        {
            //intercept the table reference value...
            if (columnName == "TableReference")
            {
                var tableReference = proposedValue as string;
                // The reference may be rewritten, for example to the bracketed upper-case form of
                // an input reference, so the normalised text replaces the proposed value.
                if (ValidateTableReference(ref validationResult, ref tableReference))
                {
                    proposedValue = tableReference;
                }
                else
                {
                    return false;
                }
            }
            else if (columnName == "Name")
            {
                // Names must pass the shared variable-name rules because inputs are referred to by
                // name from formulas and table references.
                if (!CostItemAssemblyFactory.ValidateVariableName(proposedValue as string, mFactory.GetColumnInfo(columnName), ref validationResult))
                {
                    return false;
                }
            }
            else if (columnName == "DefaultNumericValue")
            {
                // A table input keeps its default as a row, so any attempt to set the numeric
                // default is refused with an error naming the table, or this input when no table
                // resolves.
                if (IsTableInput)
                {
                    string message = string.Format(UIContent.CostItemAssemblyInputErrorInvalidTableRow,
                                                                    proposedValue,
                                                                    GetDefaultTable() ?? (object)this);
                    validationResult.AddError(columnName, GetHumanReadableName("DefaultValue"), message);
                    return false;
                }
            }
            else if (columnName == "DefaultTableRowUID")
            {
                CostItemAssemblyTableRow defaultTableRow = CostItemAssemblyTableRowFactory.GetFactory().GetCostItemAssemblyTableRow(mJob, proposedValue as Guid? ?? Guid.Empty);
                // Unlike the numeric case, the error is recorded but the change still falls
                // through to the base validation instead of returning false here.
                if (!IsTableInput)
                {
                    string message = string.Format(UIContent.CostItemAssemblyInputErrorInvalidTableRow,
                                                                    defaultTableRow?.DisplayedKeyValue,
                                                                    Name);
                    validationResult.AddError(columnName, GetHumanReadableName("DefaultValue"), message);
                }
            }
            return base.PreProcessDataColumnEvent(columnName, inputSource, ref proposedValue, ref validationResult);
        }


        /// <summary>
        /// Overridden by derived class to default map columns for paste.
        /// For example, if we have a pasted column value for a columns "DefaultValue" but we
        /// want to paste into column "DefaultNumericValue" then we could set the 
        /// </summary>
        /// <param name="columnName">The name of the column that we wanted to paste into.</param>
        /// <returns>The column name that the pasted column value should be pasted into.</returns>
        public override string MapColumnNameForPaste(string columnName)
        {
            // Pasted "DefaultValue" text lands in the row UID column for table inputs and in the
            // numeric column otherwise, matching how GetDisplayColumnValueEx reads it.
            if (columnName == "DefaultValue")
            {
                if (IsTableInput)
                {
                    return "DefaultTableRowUID";
                }
                else
                {
                    return "DefaultNumericValue";
                }
            }
            return base.MapColumnNameForPaste(columnName);
        }


        /// <summary>
        /// The default unique descriptor used for new inputs.
        /// </summary>
        protected override string DefaultUniqueDescriptor
        {
            get
            {
                // New inputs get generated names starting with this descriptor, with a number
                // appended using the format below.
                return "INPUT";
            }
        }


        /// <summary>
        /// The format of the number appended to the unique descriptor.
        /// </summary>
        protected override string UniqueDescriptorSuffixNumberFormat
        {
            get
            {
                // A bare number is appended with no padding or separator.
                return "{0}";
            }
        }


        /// <summary>
        /// Gets the filter limiting the valid choices of a column.
        /// </summary>
        /// <param name="columnInfo">The column the choices are for.</param>
        /// <returns>The filter to apply.</returns>
        public override Filter GetValidChoicesFilter(ColumnInfo columnInfo)
        {
            //limit the default table row to the rows of the default table
            if (columnInfo.mColumnName == "DefaultTableRowUID" && IsTableInput)
            {
                // The valid rows depend on the resolved table, which may come from another input's
                // current row; with no table the base filter is used.
                CostItemAssemblyTable defaultTable = GetDefaultTable();
                if (defaultTable != null)
                {
                    Filter filter = new Filter();
                    // IsLiteral marks the UID as a literal value in the filter condition.
                    filter.AddCondition("CostItemAssemblyTableUID", Condition.OperatorType.EQUAL, defaultTable.UID).IsLiteral = true;
                    return filter;
                }
            }
            return base.GetValidChoicesFilter(columnInfo);
        }
        #endregion

        #region Database Properties
        /// <summary>
        /// Name.
        /// </summary>
        [DatabaseColumn("Name", System.Data.SqlDbType.NVarChar, 50,
            IsNullAllowed = false, IsAllCaps = true, IsMulticolumnUniqueField = true,
            IsDisplayField = true, IsUniqueDescriptor = true, HumanReadableIndex = 1)]
        public string Name
        {
            get
            {
                return GetColumnString("Name");
            }
            set
            {
                // Names are cleaned to the variable-name form before storing, so the stored name
                // can differ from the value assigned.
                SetColumnValueDirect("Name", CostItemAssemblyFactory.CleanVariableName(value));
            }
        }


        /// <summary>
        /// Description.
        /// </summary>
        [DatabaseColumn("Description", System.Data.SqlDbType.NVarChar, 200, HumanReadableIndex = 2)]
        public string Description
        {
            get
            {
                return GetColumnString("Description");
            }
            set
            {
                SetColumnValueDirect("Description", value);
            }
        }


        /// <summary>
        /// The assembly that owns this input.
        /// </summary>
        [DatabaseColumn("CostItemAssemblyUID", System.Data.SqlDbType.UniqueIdentifier, 16,
                        FactoryName = "TalvoNix.CostItemServices.Parametric.CostItemAssemblyFactory",
                        IsOwner = true, IsMulticolumnUniqueField = true)]
        public Guid CostItemAssemblyUID
        {
            get
            {
                return GetColumnGuid("CostItemAssemblyUID");
            }
            set
            {
                SetColumnValueDirect("CostItemAssemblyUID", ConvertGuid(value));
            }
        }


        /// <summary>
        /// The order of this input in the assembly.
        /// </summary>
        [DatabaseColumn("DisplayOrder", System.Data.SqlDbType.Int, 4, HumanReadableIndex = 0)]
        public int DisplayOrder
        {
            get
            {
                return GetColumnInt("DisplayOrder");
            }

            set
            {
                SetDisplayOrder(value, false);
            }
        }


        /// <summary>
        /// An ID representing the type of input (for example, a value or a table reference)
        /// </summary>
        [DatabaseColumn("InputTypeID", System.Data.SqlDbType.Int, 4)]
        public int InputTypeID
        {
            get
            {
                return GetColumnInt("InputTypeID");
            }
            set
            {
                // The undo request captures the old values before the change, so it must be built
                // before SetColumnValueDirect writes the new type.
                var undoRequest = GetUndoRequest();

                if (SetColumnValueDirect("InputTypeID", value))
                {
                    if (undoRequest != null)
                    {
                        // The undo is registered only when the type actually changed, and under
                        // the current request so it is undone together with it.
                        mFactory.OnUndoCustomWorkRequest(mJob, BusinessObjectRequestProcessor.CurrentRequest.UID, undoRequest);
                    }

                    // Clearing values that do not fit the new type: a table input has no
                    // validation or numeric default, and a value input has no table or default
                    // row.
                    if (!IsValueInput)
                    {
                        // Setting ValidationID to 0 also resets the minimum and maximum through
                        // its setter.
                        ValidationID = 0;
                        DefaultNumericValue = 0;
                    }
                    if (!IsTableInput)
                    {
                        // Clearing TableReference also clears the default row through its setter;
                        // the explicit reset below covers the case where the reference was already
                        // null.
                        TableReference = null;
                        DefaultTableRowUID = Guid.Empty;
                    }
                }
            }
        }


        /// <summary>
        /// A text representation of the type of input (for example, a value or a table reference)
        /// </summary>
        [DatabaseColumn("InputTypeText", System.Data.SqlDbType.NVarChar, 50,
            IsDatabaseColumn = false, IsNullAllowed = false, UsePredefinedValues = true,
            IsLocalized = true, HumanReadableIndex = 3)]
        public string InputTypeText
        {
            get
            {
                // Shows the enum name; a stored ID outside the enum shows as its number.
                return ((InputType)InputTypeID).ToString();
            }
            set
            {
                InputType inputType;
                // Matching is case-sensitive and an unrecognised text is ignored, leaving the type
                // unchanged.
                if (Enum.TryParse(value, false, out inputType))
                {
                    InputTypeID = (int)inputType;
                }
            }
        }


        /// <summary>
        /// The reference to the table lookup value, pointed to by the input provided.
        /// </summary>
        [DatabaseColumn("TableReference", System.Data.SqlDbType.NVarChar, 105,
            UsePredefinedValues = true, IsLimitedToPredefinedValues = false, IsRowSpecificPredefinedValues = true,
            EnablingProperty = "IsTableInput", IsAllCaps = true, HumanReadableIndex = 4)]
        public string TableReference
        {
            get
            {
                return GetColumnString("TableReference");
            }
            set
            {
                var undoRequest = GetUndoRequest();

                // The undo entry and the row reset only happen when the reference really changed.
                if (SetColumnValueDirect("TableReference", value))
                {
                    if (undoRequest != null)
                    {
                        mFactory.OnUndoCustomWorkRequest(mJob, BusinessObjectRequestProcessor.CurrentRequest.UID, undoRequest);
                    }

                    // A row picked from the old table would not belong to the new one, so the
                    // default row is cleared; that in turn clears rows of inputs that depend on
                    // this one.
                    DefaultTableRowUID = Guid.Empty;
                }
            }
        }


        /// <summary>
        /// The default value of the input - a value entered txt depending on the type of input.
        /// </summary>
        [DatabaseColumn("DefaultValue", System.Data.SqlDbType.Float, 8, IsDatabaseColumn = false, HumanReadableIndex = 5, EnablingProperty = "IsDefaultValueEnabled")]
        public double DefaultValue
        {
            get
            {
                // The numeric default stands in for DefaultValue here; the table-row form is
                // supplied by GetDisplayColumnValueEx.
                return DefaultNumericValue;
            }
            set
            {
                DefaultNumericValue = value;
            }
        }


        /// <summary>
        /// The default value of the input if its of type 'value'
        /// </summary>
        [DatabaseColumn("DefaultNumericValue", System.Data.SqlDbType.Float, 8)]
        public double DefaultNumericValue
        {
            get
            {
                return GetColumnDouble("DefaultNumericValue");
            }
            set
            {
                // Table inputs may only hold a zero numeric default; non-zero values are dropped
                // silently so InputTypeID can still reset the value to 0.
                if (IsTableInput && !IsZero(value))
                {
                    return;
                }

                SetColumnValueDirect("DefaultNumericValue", value);
            }
        }


        /// <summary>
        /// The row UID pointed to if the input is of type 'table'.
        /// </summary>
        [DatabaseColumn("DefaultTableRowUID", System.Data.SqlDbType.UniqueIdentifier, 16,
                        FactoryName = "TalvoNix.CostItemServices.Parametric.CostItemAssemblyTableRowFactory")]
        public Guid DefaultTableRowUID
        {
            get
            {
                return GetColumnGuid("DefaultTableRowUID");
            }
            set
            {
                // Guid.Empty is always accepted, so the row can be cleared whatever the input
                // type.
                if (value != Guid.Empty)
                {
                    // A non-empty row is ignored unless this is a table input and the row exists.
                    if (!IsTableInput)
                    {
                        return;
                    }

                    var defaultRow = CostItemAssemblyTableRowFactory.GetFactory().GetCostItemAssemblyTableRow(mJob, value);
                    if (defaultRow == null)
                    {
                        return;
                    }
                }

                if (SetColumnValueDirect("DefaultTableRowUID", value))
                {
                    // Only clearing the row cascades: inputs whose table is chosen through a cell
                    // of this input's row can no longer resolve their table, so their rows are
                    // cleared too.
                    if (value == Guid.Empty)
                    {
                        var dependentInputs = GetDependentInputs().ToArray();
                        // Undo requests are taken before any value changes so they capture the old
                        // rows; the dependents' list is reversed and this input is added last.
                        var undoRequests = dependentInputs.Select(dependentInput => dependentInput.GetUndoDefaultTableRowRequest()).Reverse().ToList();

                        undoRequests.Add(GetUndoDefaultTableRowRequest());

                        foreach (var undoRequest in undoRequests)
                        {
                            if (undoRequest != null)
                            {
                                mFactory.OnUndoCustomWorkRequest(mJob,
                                                                 BusinessObjectRequestProcessor.CurrentRequest.UID,
                                                                 undoRequest);
                            }
                        }

                        foreach (var dependentInput in dependentInputs)
                        {
                            // Written directly so each dependent does not cascade again;
                            // GetDependentInputs already includes the transitive dependents.
                            dependentInput.SetColumnValueDirect("DefaultTableRowUID", Guid.Empty);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// The validation option for the input variable if its of type 'value'
        /// </summary>
        [DatabaseColumn("ValidationID", System.Data.SqlDbType.Int, 4)]
        public int ValidationID
        {
            get
            {
                return GetColumnInt("ValidationID");
            }
            set
            {
                // Only a value input can have validation; a non-zero option on a table input is
                // ignored, while 0 is always allowed so InputTypeID can clear it.
                if (!IsValueInput && value != 0)
                {
                    return;
                }

                // Built before the write so the request captures the old option, minimum and
                // maximum.
                var undoRequest = GetUndoRequest();

                if (SetColumnValueDirect("ValidationID", value))
                {
                    if (undoRequest != null)
                    {
                        mFactory.OnUndoCustomWorkRequest(mJob, BusinessObjectRequestProcessor.CurrentRequest.UID, undoRequest);
                    }

                    // Bounds the new option does not use are reset to 0; for example switching
                    // from Between to GreaterThan keeps the minimum and zeroes the maximum.
                    if (!HasValidation)
                    {
                        MinimumValue = 0;
                    }
                    if (!HasRangeValidation)
                    {
                        MaximumValue = 0;
                    }
                }
            }
        }


        /// <summary>
        /// A text version of the validation option.
        /// </summary>
        [DatabaseColumn("ValidationText", System.Data.SqlDbType.NVarChar, 50, IsDatabaseColumn = false, EnablingProperty = "IsValueInput",
                        HumanReadableIndex = 5, UsePredefinedValues = true, IsLocalized = true, IsNullAllowed = false)]
        public string ValidationText
        {
            get
            {
                return ((ValidationOption)ValidationID).ToString();
            }
            set
            {
                ValidationOption validationOption;
                // Unlike InputTypeText this parse uses the default case-sensitive overload; an
                // unknown text leaves the option unchanged.
                if (Enum.TryParse(value, out validationOption))
                {
                    ValidationID = (int)validationOption;
                }
            }
        }


        /// <summary>
        /// If this input is validated, the minimum value.
        /// </summary>
        [DatabaseColumn("MinimumValue", System.Data.SqlDbType.Float, 8, EnablingProperty = "HasValidation", HumanReadableIndex = 6)]
        public double MinimumValue
        {
            get
            {
                return GetColumnDouble("MinimumValue");
            }
            set
            {
                SetColumnValueDirect("MinimumValue", value);
            }
        }


        /// <summary>
        /// If this input is validated against a range, the maximum value
        /// </summary>
        [DatabaseColumn("MaximumValue", System.Data.SqlDbType.Float, 8, EnablingProperty = "HasRangeValidation", HumanReadableIndex = 7)]
        public double MaximumValue
        {
            get
            {
                return GetColumnDouble("MaximumValue");
            }
            set
            {
                SetColumnValueDirect("MaximumValue", value);
            }
        }


        /// <summary>
        /// If filled in this must be a conditional statement that evaluates to 
        /// [TRUE] or [FALSE] and determines whether or not the input is visible under meaningful
        /// conditions.
        /// </summary>
        [DatabaseColumn("VisibilityCondition", System.Data.SqlDbType.NVarChar, 2000, UseMemoEditor = false, UseExpressionEditor = true, HumanReadableIndex = 8)]
        public string VisibilityCondition
        {
            get
            {
                return GetColumnString("VisibilityCondition");
            }
            set
            {
                SetColumnValueDirect("VisibilityCondition", value);
            }
        }


        /// <summary>
        /// This is the calculated visibility of the input based on the supplied formula. This is also supplied as parameter.
        /// </summary>
        [DatabaseColumn("DefaultIsVisible", System.Data.SqlDbType.Bit, 1, HumanReadableIndex = 8.01f, IsReadOnly = true)]
        public virtual bool DefaultIsVisible
        {
            get
            {
                return GetColumnBool("DefaultIsVisible");
            }
            set
            {
                SetColumnValueDirect("DefaultIsVisible", value);
            }
        }

        
        /// <summary>
        /// The user tag to attach to the employment assembly input.
        /// </summary>
        [DatabaseColumn("UserTag1UID", System.Data.SqlDbType.UniqueIdentifier, 16,
                        FactoryName = "TalvoNix.JobServices.UserTagFactory", HumanReadableIndex = 8.1f)]
        public Guid UserTag1UID
        {
            get
            {
                return GetColumnGuid("UserTag1UID");
            }
            set
            {
                SetColumnValueDirect("UserTag1UID", value);
            }
        }


        /// <summary>
        /// The user tag to attach to the employment assembly input.
        /// </summary>
        [DatabaseColumn("UserTag2UID", System.Data.SqlDbType.UniqueIdentifier, 16,
                        FactoryName = "TalvoNix.JobServices.UserTagFactory", HumanReadableIndex = 8.2f)]
        public Guid UserTag2UID
        {
            get
            {
                return GetColumnGuid("UserTag2UID");
            }
            set
            {
                SetColumnValueDirect("UserTag2UID", value);
            }
        }


        /// <summary>
        /// The user tag to attach to the employment assembly input.
        /// </summary>
        [DatabaseColumn("UserTag3UID", System.Data.SqlDbType.UniqueIdentifier, 16,
                        FactoryName = "TalvoNix.JobServices.UserTagFactory", HumanReadableIndex = 8.3f)]
        public Guid UserTag3UID
        {
            get
            {
                return GetColumnGuid("UserTag3UID");
            }
            set
            {
                SetColumnValueDirect("UserTag3UID", value);
            }
        }


        /// <summary>
        /// The first, database column available for free form input if needed.
        /// </summary>
        [DatabaseColumn("UserDefined1", System.Data.SqlDbType.NVarChar, 250, HumanReadableIndex = 9.1f,
                        IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit = false)]
        public string UserDefined1
        {
            get
            {
                return GetColumnString("UserDefined1");
            }
            set
            {
                SetColumnValueDirect("UserDefined1", value);
            }
        }


        /// <summary>
        /// The second, database column available for free form input if needed.
        /// </summary>
        [DatabaseColumn("UserDefined2", System.Data.SqlDbType.NVarChar, 250, HumanReadableIndex = 9.2f,
                        IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit = false)]
        public string UserDefined2
        {
            get
            {
                return GetColumnString("UserDefined2");
            }
            set
            {
                SetColumnValueDirect("UserDefined2", value);
            }
        }


        /// <summary>
        /// The third, database column available for free form input if needed.
        /// </summary>
        [DatabaseColumn("UserDefined3", System.Data.SqlDbType.NVarChar, 250, HumanReadableIndex = 9.3f,
                        IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit = false)]
        public string UserDefined3
        {
            get
            {
                return GetColumnString("UserDefined3");
            }
            set
            {
                SetColumnValueDirect("UserDefined3", value);
            }
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Whether or not the input type is tables.
        /// </summary>
        public bool IsTableInput
        {
            get
            {
                // Compares the raw ID, so an ID outside the enum is neither a table nor a value
                // input.
                return InputTypeID == (int)InputType.Table;
            }
        }


        /// <summary>
        /// Whether or not the input type is value.
        /// </summary>
        public bool IsValueInput
        {
            get
            {
                return InputTypeID == (int)InputType.Value;
            }
        }


        /// <summary>
        /// Used to set whether the default value column is enabled/read-only.
        /// </summary>
        public bool IsDefaultValueEnabled
        {
            get
            {
                // For a table input the default can only be edited once a table resolves, since
                // the valid rows come from that table.
                return IsValueInput || GetDefaultTable() != null;
            }
        }


        /// <summary>
        /// Whether or not this input is validated.
        /// </summary>
        public bool HasValidation
        {
            get
            {
                // Every option other than None uses MinimumValue, either as the compared value or
                // as the lower bound.
                return ValidationID != (int)ValidationOption.None;
            }
        }


        /// <summary>
        /// Whether or not this input is validated for a range.
        /// </summary>
        public bool HasRangeValidation
        {
            get
            {
                // Only the two range options also use MaximumValue.
                return (ValidationID == (int)ValidationOption.Between) ||
                       (ValidationID == (int)ValidationOption.NotBetween);
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Sets the display order of the cost item assembly input object and updates the display order of the other 
        /// input objects accordingly.
        /// </summary>
        /// <param name="order">The new display order.</param>
        /// <param name="force">If for some reason the UI isn't in sync with the the factory then order of the display order isn't 
        /// changed, however this optional argument allows one to force the order to be the specified order.</param>
        internal void SetDisplayOrder(int order, bool force)
        {
            //get the cost item assembly
            var assembly = GetCostItemAssembly();
            // Without an owning assembly there is nothing to renumber, so the value is stored
            // unclamped.
            if (assembly == null)
            {
                SetColumnValueDirect("DisplayOrder", order);
                return;
            }

            //get the inputs and order them by their current display order
            List<CostItemAssemblyInput> inputs = assembly.GetInputs().ToList();

            //make sure that the order is valid
            if (order > inputs.Count)
            {
                //its too big!
                order = inputs.Count;
            }
            else if (order < 1)
            {
                //too small!!
                order = 1;
            }

            //see if we should change anything
            if (force || (order != DisplayOrder))
            {
                //remove this input so that the order doesn't count it (one might argue this is a bug in the factory)
                inputs.Remove(this);

                //add this input to its new location in the list
                inputs.Insert(order - 1, this);

                //iterate over the inputs and reset their display order byy index
                CostItemAssemblyInputFactory.GetFactory().UpdateDisplayOrders(inputs);

                //if we made it here we are done...
                return;
            }

            //set into database
            SetColumnValueDirect("DisplayOrder", order, true);
        }


        /// <summary>
        /// Checks to make sure that the input range on the input is valid.
        /// </summary>
        /// <returns>True if the input range on this input is valid, false otherwise.</returns>
        bool IsInputRangeValid()
        {
            // Range options need the minimum strictly below the maximum; 5 to 5 is rejected.
            return (!HasRangeValidation) || (MinimumValue < MaximumValue);
        }


        /// <summary>
        /// Checks to make sure that the default value conforms to the input validation.
        /// </summary>
        /// <returns>True if the default value is valid per the input validation, false otherwise.</returns>
        bool IsDefaultValueInRange()
        {
            return IsValueInRange(DefaultNumericValue);
        }


        /// <summary>
        /// Checks to make sure that a value conforms to the input validation.
        /// </summary>
        /// <param name="value">The value to check.</param>
        /// <returns>True if the default value is valid per the input validation, false otherwise.</returns>
        internal bool IsValueInRange(object value)
        {
            var minValue = MinimumValue;
            var maxValue = MaximumValue;

            // Compares the value with the stored doubles through IComparable; a value whose type
            // cannot be compared with a double makes Compare throw.
            var comparer = Comparer.DefaultInvariant;

            switch ((ValidationOption)ValidationID)
            {
            // Single-value options all compare against MinimumValue; MaximumValue is only used by
            // the range options.
            case ValidationOption.Equal:
                return comparer.Compare(value, minValue) == 0;
            case ValidationOption.NotEqual:
                return comparer.Compare(value, minValue) != 0;
            case ValidationOption.GreaterThan:
                return comparer.Compare(value, minValue) > 0;
            case ValidationOption.GreaterThanOrEqual:
                return comparer.Compare(value, minValue) >= 0;
            case ValidationOption.LessThan:
                return comparer.Compare(value, minValue) < 0;
            case ValidationOption.LessThanOrEqual:
                return comparer.Compare(value, minValue) <= 0;
            case ValidationOption.Between:
                // Between excludes both ends: with 1 and 10, the values 1 and 10 fail and 5
                // passes.
                return (comparer.Compare(value, minValue) > 0) && (comparer.Compare(value, maxValue) < 0);
            case ValidationOption.NotBetween:
                // NotBetween is the exact complement of Between, so with 1 and 10 the ends 1 and
                // 10 pass.
                return (comparer.Compare(value, minValue) <= 0) || (comparer.Compare(value, maxValue) >= 0);
            }
            
            // None and any unknown option accept every value.
            return true;
        }


        /// <summary>
        /// Gets the message used if a value being validated for this input is not valid.
        /// </summary>
        /// <param name="value">The value that was not validated.</param> 
        /// <returns>Error text.</returns>
        internal string GetValueValidationErrorMessage(object value)
        {
            System.Text.StringBuilder error = new System.Text.StringBuilder();

            switch ((ValidationOption)ValidationID)
            {
            case ValidationOption.Between:
                error.AppendFormat(UIContent.CostItemAssemblyValueIsNotInRangeBetween, value, MinimumValue, MaximumValue);
                break;
            case ValidationOption.NotBetween:
                error.AppendFormat(UIContent.CostItemAssemblyValueIsNotInRangeNotBetween, value, MinimumValue, MaximumValue);
                break;
            case ValidationOption.GreaterThan:
                error.AppendFormat(UIContent.CostItemAssemblyValueIsNotInRangeGreaterThan, value, MinimumValue);
                break;
            case ValidationOption.GreaterThanOrEqual:
                error.AppendFormat(UIContent.CostItemAssemblyValueIsNotInRangeGreaterThanOrEqual, value, MinimumValue);
                break;
            case ValidationOption.LessThan:
                error.AppendFormat(UIContent.CostItemAssemblyValueIsNotInRangeLessThan, value, MinimumValue);
                break;
            case ValidationOption.LessThanOrEqual:
                error.AppendFormat(UIContent.CostItemAssemblyValueIsNotInRangeLessThanOrEqual, value, MinimumValue);
                break;
            case ValidationOption.Equal:
                error.AppendFormat(UIContent.CostItemAssemblyValueIsNotInRangeEqual, value, MinimumValue);
                break;
            case ValidationOption.NotEqual:
                error.AppendFormat(UIContent.CostItemAssemblyValueIsNotInRangeNotEqual, value, MinimumValue);
                break;
            }

            // None and unknown options give an empty message.
            return error.ToString();
        }


        /// <summary>
        /// Gets the cost item assembly.
        /// </summary>
        /// <returns>The cost item assembly or null if not found.</returns>
        public CostItemAssembly GetCostItemAssembly()
        {
            return CostItemAssemblyFactory.GetFactory().GetCostItemAssembly(mJob, CostItemAssemblyUID);
        }
        

        /// <summary>
        /// Gets the default row in the table if the input is defined as type 'table'
        /// </summary>
        /// <returns>The default row or null if not found.</returns>
        public CostItemAssemblyTableRow GetDefaultTableRow()
        {
            return CostItemAssemblyTableRowFactory.GetFactory().GetCostItemAssemblyTableRow(mJob, DefaultTableRowUID);
        }


        /// <summary>
        /// Gets the default table depending on the context of this input.
        /// </summary>
        /// <returns>The default table or null if the input is not of type table</returns>
        public CostItemAssemblyTable GetDefaultTable()
        {
            string error;
            return GetDefaultTable(out error);
        }


        /// <summary>
        /// Gets the default table depending on the context of this input.
        /// </summary>
        /// <param name="error">A message describing why the table could not be returned.</param>
        /// <returns>The default table or null if the input is not of type table</returns>
        public CostItemAssemblyTable GetDefaultTable(out string error)
        {
            return GetTable(out error, null);
        }


        /// <summary>
        /// Resolves this input's table. The reference is either a table code in the assembly or
        /// "[INPUT].[COLUMN]", where the table code is read from that column of the referenced
        /// input's current row. The function maps the referenced input to the object whose row is
        /// used; without it the input's default row is used. On failure the result is null and
        /// error holds the reason.
        /// </summary>
        internal CostItemAssemblyTable GetTable(out string error, Func<CostItemAssemblyInput, ICostItemAssemblyInput> dereferenceInputFunction)
        {
            CostItemAssemblyTable table = null;
            // Value inputs and table inputs with no reference return null with no error.
            error = null;

            if (IsTableInput)
            {
                if (TableReference != null)
                {
                    //see if this is a direct reference to a table
                    table = CostItemAssemblyTableFactory.GetFactory().GetCostItemAssemblyTable(mJob, GetCostItemAssembly(), TableReference);
                    if (table == null)
                    {
                        string inputName;
                        string tableColumnName;

                        //see if this input refers to a different input table reference
                        CostItemAssemblyInput tableReferenceInput;
                        if (!ParseTableReference(TableReference, out tableReferenceInput, out inputName, out tableColumnName))
                        {
                            //finally check to see it it's a reference to a another table
                            if (inputName == null)
                            {
                                // inputName is null when the text is not in the two-part form, so
                                // it is reported as an unknown table code; otherwise the named
                                // table input was not found.
                                error = String.Format(UIContent.CostItemAssemblyInputErrorTableCodeNotFound, TableReference);
                            }
                            else
                            {
                                error = String.Format(UIContent.CostItemAssemblyInputErrorTableReferenceInputNotFound, inputName, TableReference);
                            }
                        }
                        else
                        {
                            //found a reference to a different input
                            //see if we need to get an actual input object
                            ICostItemAssemblyInput tableReferenceTableRowInput = tableReferenceInput;
                            if (dereferenceInputFunction != null)
                            {
                                tableReferenceTableRowInput = dereferenceInputFunction(tableReferenceInput);
                            }

                            if (tableReferenceTableRowInput == null)
                            {
                                error = String.Format(UIContent.CostItemAssemblyInputErrorTableReferenceInputNotFound, inputName, TableReference);
                            }
                            else
                            {
                                //get the row referenced
                                var tableReferenceTableRow = tableReferenceTableRowInput.GetTableRow();
                                // The referenced input has no row, so there is no cell to read a
                                // table code from.
                                if (tableReferenceTableRow == null)
                                {
                                    error = String.Format(UIContent.CostItemAssemblyInputErrorTableReferenceInputNoDefault, tableReferenceTableRowInput.Name);
                                }
                                else if (tableReferenceTableRow?.GetTable().GetColumn(tableColumnName) == null)
                                {
                                    error = String.Format(UIContent.CostItemAssemblyInputErrorTableReferenceColumnNotFound, tableColumnName, TableReference);
                                }
                                else
                                {
                                    //get at the cell of the table reference row refereed to
                                    string cellValue = tableReferenceTableRow.GetCellValue(tableColumnName)?.ToString().ToUpper();
                                    if (cellValue != null)
                                    {
                                        table = CostItemAssemblyTableFactory.GetFactory().GetCostItemAssemblyTable(mJob, GetCostItemAssembly(), cellValue);
                                    }
                                    if (table == null)
                                    {
                                        error = String.Format(UIContent.CostItemAssemblyInputErrorTableReferenceNotFound, cellValue, TableReference);
                                    }
                                }
                            }
                        }
                    }

                    //check to make sure the table is from the same assembly as this input
                    if (table != null)
                    {
                        Guid emptyGuid = Guid.Empty;
                        // A table with an empty assembly UID is accepted for any assembly; a table
                        // owned by a different assembly is rejected.
                        if (!emptyGuid.Equals(table.CostItemAssemblyUID) && (CostItemAssemblyUID != table.CostItemAssemblyUID))
                        {
                            table = null;
                            error = string.Format(UIContent.CostItemAssemblyInputErrorTableCodeNotFound, TableReference);
                        }
                    }
                }
            }

            return table;
        }


        /// <summary>
        /// Parses a table reference string into its two components.
        /// </summary>
        /// <param name="tableReference">The table reference string to parse.</param>
        /// <param name="inputName">Where the input name gets put - null if parse cannot find it.</param>
        /// <param name="tableColumnName">Where the table column name gets put - null if parse cannot find it.</param>
        internal void ParseTableReference(string tableReference, out string inputName, out string tableColumnName)
        {
            inputName = null;
            tableColumnName = null;
            // Only an exact two-part split is used: "A.B" gives A and B, while "A" or "A.B.C"
            // leave both outputs null.
            var values = tableReference?.Split(TableNameColumnNameSeparator);

            if (values != null)
            {
                if (values.Length == 2)
                {
                    //parse out the bracketed input name
                    inputName = values[0];
                    tableColumnName = values[1];
                    // Surrounding brackets are removed from each part, so "[SIZE].[CODE]" gives
                    // SIZE and CODE; unbracketed parts are kept as they are.
                    if (inputName.StartsWith("[") && inputName.EndsWith("]"))
                    {
                        inputName = inputName.Substring(1, inputName.Length - 2);
                    }

                    //parse out the bracketed table column name
                    if (tableColumnName.StartsWith("[") && tableColumnName.EndsWith("]"))
                    {
                        tableColumnName = tableColumnName.Substring(1, tableColumnName.Length - 2);
                    }
                }
            }
        }


        /// <summary>
        /// Parses a table reference string into its two components.
        /// </summary>
        /// <param name="tableReference">The table reference string to parse.</param>
        /// <param name="input">Where the referenced input gets put - null if parse cannot find it.</param>
        /// <param name="inputName">Where the input name gets put - null if parse cannot find it.</param>
        /// <param name="tableColumnName">Where the table column name gets put - null if parse cannot find it.</param>
        /// <returns>True if the referenced table input was found, false otherwise.</returns>
        internal bool ParseTableReference(string tableReference, out CostItemAssemblyInput input, out string inputName, out string tableColumnName)
        {
            //initialize out variables
            input = null;

            //get the components
            ParseTableReference(tableReference, out inputName, out tableColumnName);

            //see if we got a valid input name
            if (inputName != null)
            {
                //find the input object
                string inputNameForLambda = inputName;
                // Names are compared without case, and only table inputs qualify since only they
                // have rows; the input may find itself.
                input = GetCostItemAssembly().GetInputs().FirstOrDefault(x => (String.Compare(x.Name, inputNameForLambda, true) == 0) && (x.InputTypeID == (int)InputType.Table));
            }

            //see if we found it or not
            return input != null;
        }


        /// <summary>
        /// Gets a table reference string from an input and a column
        /// </summary>
        /// <param name="inputName">The input name that references a value in a table.</param>
        /// <param name="tableColumnName">The column within the table that is referenced.</param>
        internal static string GetTableReferenceString(string inputName, string tableColumnName)
        {
            // Produces the stored upper-case form, for example size and code give "[SIZE].[CODE]".
            return string.Format("[{0}]{1}[{2}]", inputName, TableNameColumnNameSeparator, tableColumnName).ToUpper();
        }


        /// <summary>
        /// Gets inputs in this assemblies which have a possible table dependency (either because they reference this input's table,
        /// this input, or by lookup functions).
        /// </summary>
        /// <returns>The assemblies in this assembly with a possible table dependency.</returns>
        internal IEnumerable<CostItemAssemblyInput> GetDependentInputs()
        {
            return GetDependentInputs(new HashSet<CostItemAssemblyInput> { this });
        }


        /// <summary>
        /// Gets the dependent inputs, skipping inputs already in the visited set.
        /// </summary>
        private IEnumerable<CostItemAssemblyInput> GetDependentInputs(HashSet<CostItemAssemblyInput> visited)
        {
            // Finds other table inputs whose reference names this input in its first part; names
            // are compared without case.
            var dependentInputs = GetCostItemAssembly().GetInputs()
                                                       .Where(otherInput => (otherInput.IsTableInput) && (otherInput != this))
                                                       .Where(otherInput =>
                                                           {
                                                               string inputName;
                                                               string tableColumnName;
                                                               otherInput.ParseTableReference(otherInput.TableReference, out inputName, out tableColumnName);
                                                               return String.Compare(inputName, Name, true) == 0;
                                                           })
                                                       .OrderBy(input => input.DisplayOrder)
                                                       .Where(input => visited.Add(input))
                                                       .ToList();

            // Direct dependents come first in display order, then each one's own dependents, depth
            // first; each input is yielded only once, so a reference cycle ends.
            foreach (CostItemAssemblyInput input in dependentInputs)
            {
                yield return input;
            }

            foreach (CostItemAssemblyInput input in dependentInputs)
            {
                foreach (CostItemAssemblyInput dependentInput in input.GetDependentInputs(visited))
                {
                    yield return dependentInput;
                }
            }
        }


        /// <summary>
        /// Whether or not the input is a candidate for dependencies on tables in the assembly.
        /// </summary>
        /// <param name="tables">Optional collection of tables in the assembly.</param>
        /// <returns>Whether or not the input might have a dependency.</returns>
        internal bool HasPossibleTableDependency(HashSet<CostItemAssemblyTable> tables)
        {
            //do a basic search for common indicators of a dependency
            if (IsTableInput && TableReference != null)
            {
                // Without a table set any table input with a reference counts as a possible
                // dependency.
                if (tables == null)
                {
                    return true;
                }

                //if this input references a table that is local to this assembly then it is a dependency
                CostItemAssemblyTable defaultTable = GetDefaultTable();
                if ((defaultTable != null) && tables.Contains(defaultTable))
                {
                    return true;
                }

                //if this input has a dependency on another variable, then it is a dependency
                if (TableReference.IndexOf(TableNameColumnNameSeparator) > -1)
                {
                    return true;
                }
            }

            //if this input references a 'lookup' function that either explicitly references this input or a table in this assembly
            //then it is a dependency
            return (VisibilityCondition != null) && (VisibilityCondition.IndexOf("Lookup", StringComparison.InvariantCultureIgnoreCase) > -1);
        }


        /// <summary>
        /// Sets an inputs visibility based on a formula result.
        /// </summary>
        /// <param name="input">Input to set visibility on.</param>
        /// <param name="result">Formula result.</param>
        internal static void SetVisibilityFromConditionResult(ICostItemAssemblyInput input, string result)
        {
            bool isVisible;
            // Any result other than "true" or "false" (case ignored, spaces allowed) leaves the
            // input visible, so a broken formula does not hide it.
            if (!Boolean.TryParse(result, out isVisible))
            {
                //not a boolean result, so default to visible
                isVisible = true;
            }

            input.IsVisible = isVisible;
        }


        /// <summary>
        /// Sets the default row UID for a table input based on the result of a formula.
        /// </summary>
        /// <param name="input">Input to set row on.</param>
        /// <param name="result">Formula result.</param>
        internal static Guid ParseTableValueFormulaResult(ICostItemAssemblyInput input, string result)
        {
            var table = input.GetTable();
            if (table == null)
            {
                return Guid.Empty;
            }

            object key;
            // Numeric key columns are matched by the parsed number, with the invariant culture, so
            // "1.5" matches a key of 1.5 whatever the user's locale.
            if (table.GetKeyColumn().IsNumericColumn)
            {
                key = NumberParser.ParseDouble(result, TalvoNix.UtilityServices.Configuration.ThreadCultureHelper.InvariantCulture, System.Globalization.NumberStyles.Number);
            }
            else
            {
                key = result;
            }

            // An unresolved table or an unmatched key both give Guid.Empty.
            return table.GetRowByKey(key)?.UID ?? Guid.Empty;
        }

        #endregion

        #region ICostItemAssemblyComponent Members
        double ICostItemAssemblyInput.NumericValue
        {
            get
            {
                return DefaultNumericValue;
            }
        }
        CostItemAssemblyTable ICostItemAssemblyInput.GetTable()
        {
            return GetDefaultTable();
        }


        CostItemAssemblyTable ICostItemAssemblyInput.GetTable(out string error)
        {
            return GetDefaultTable(out error);
        }


        CostItemAssemblyTableRow ICostItemAssemblyInput.GetTableRow()
        {
            return GetDefaultTableRow();
        }


        bool ICostItemAssemblyInput.IsVisible
        {
            get
            {
                return DefaultIsVisible;
            }
            set
            {
                DefaultIsVisible = value;
            }
        }


        Guid ICostItemAssemblyInput.CostItemSubAssemblyRelationshipUID
        {
            get
            {
                // An input defined on the assembly itself belongs to no sub-assembly relationship.
                return Guid.Empty;
            }
        }


        string ICostItemAssemblyInput.ValueColumnName
        {
            get
            {
                return "DefaultValue";
            }
        }

    
        #endregion

        #region User Interface Methods
        /// <summary>
        /// For a column that has a unique constraint violated, this method should be used 
        /// to return a human readable error message.
        /// </summary>
        /// <param name="columnName">The name of the column we are getting text for.</param>
        /// <param name="newValue">The value current column value.  We could use the value that is not committed
        /// to the database but that would preclude us from rationalizing through multi-column unique constraints.</param>
        /// <returns>Formatted text of the error.</returns>
        public override string GetUniqueConstraintViolatedText(string columnName, object newValue)
        {
            return GetUniqueConstraintViolatedText(columnName, newValue, false);
        }


        /// <summary>
        /// Whether or not this object is valid for saving.
        /// </summary>
        public override bool IsValidated
        {
            get
            {
                return mIsValidated;
            }
        }


        /// <summary>
        /// Tests to see if this object is valid for saving.
        /// </summary>
        /// <param name="result">Details of the failure should be returned here.</param>
        public override void Validate(ValidationResult result)
        {
            base.Validate(result);

            //if there were no other errors, validate the range given for the input validations and if the default value given is NOT within this range
            if (!result.ContainsErrors)
            {
                if (!IsInputRangeValid())
                {
                    System.Text.StringBuilder error = new System.Text.StringBuilder();

                    error.AppendFormat(UIContent.CostItemAssemblyInputValueRangeIsNotValid, MinimumValue, MaximumValue);
                    result.AddError(string.Empty, UIContent.CostItemAssemblyInputsValidationName, error.ToString());
                    // With an inverted range the default value check would be meaningless, so it
                    // stops after this error.
                    return;
                }

                if (!IsDefaultValueInRange())
                {
                    var error = GetValueValidationErrorMessage(DefaultValue);

                    result.AddError("DefaultValue", GetHumanReadableName("DefaultValue"), error);
                }
            }
        }


        /// <summary>
        /// Updates the security fields of the assembly, if it exists.
        /// </summary>
        public override void UpdateSecurityFields(string userName, DateTime time)
        {
            var assembly = GetCostItemAssembly();
            // Changes to an input are recorded against its owning assembly.
            assembly?.UpdateSecurityFields(userName, time);
        }


        /// <summary>
        /// Validates the user-specified table reference.
        /// </summary>
        /// <param name="validationResult">Validation result - updated with any validation errors.</param>
        /// <param name="tableReference">The proposed text.</param>
        /// <returns>True if the user-specified text is valid, false otherwise.</returns>
        private bool ValidateTableReference(ref ValidationResult validationResult, ref string tableReference)
        {
            // An empty reference is always accepted; it leaves the table input without a table.
            if (string.IsNullOrEmpty(tableReference))
            {
                return true;
            }

            //first see if this is a direct reference to a table
            var predefinedValues = (string[])CostItemAssemblyInputFactory.GetFactory().GetPredefinedValues("TableReference", new System.Collections.ArrayList { this });
            // Direct table codes are matched in upper case against the predefined choices.
            bool isValid = predefinedValues.Contains(tableReference.ToUpper());

            //if its not a direct reference see if this input refers to a different input's table
            CostItemAssemblyInput tableReferenceInput;
            string inputName;
            string tableColumnName;
            if (!isValid && ParseTableReference(tableReference, out tableReferenceInput, out inputName, out tableColumnName))
            {
                //found a reference to a different input's table
                isValid = true;

                //transform the user's input format to the 'normal' format
                tableReference = GetTableReferenceString(tableReferenceInput.Name, tableColumnName);
            }

            //least finally, see if this is a reference to another table (and keep it as it is)
            if (!isValid)
            {
                string error = String.Format(UIContent.CostItemAssemblyInputErrorInvalidTableReference,
                                                                GetHumanReadableName("Name"), TableNameColumnNameSeparator, Utility.RemoveLineFeedCarriageReturn(CostItemAssemblyTableColumnFactory.GetFactory().GetCaption("Name")),
                                                                UIContent.ReadableNameCostItemAssemblyInput, GetHumanReadableName("InputTypeText"), UIContent.CostItemAssemblyInputTypeTable);

                validationResult.AddError("TableReference", GetHumanReadableName("TableReference"), error);
            }

            return isValid;
        }


        /// <summary>
        /// Gets an undo request to use to restore the default table row.
        /// </summary>
        private IRequest GetUndoDefaultTableRowRequest()
        {
            IRequest undoRequest = null;
            // No undo request is built when there is no column change in progress or when the
            // change is itself an undo, so undoing does not record new undo entries.
            if ((BusinessObjectFactory.CurrentColumnChangeRequest != null) && (BusinessObjectFactory.CurrentColumnChangeRequest.UndoOfRequestUID == Guid.Empty))
            {
                //get a request to restore the default table row to its original value
                undoRequest = BusinessObjectFactory.GetWorkRequest(new[] { mJob }, this, "DefaultTableRowUID", true, false, false, false, null, null, new object[] { DefaultTableRowUID });
            }
            return undoRequest;
        }


        /// <summary>
        /// Gets an undo request to use if input type, validation type, etc. is changed.
        /// </summary>
        private IRequest GetUndoRequest()
        {
            IRequest undoRequest = null;
            if ((BusinessObjectFactory.CurrentColumnChangeRequest != null) && (BusinessObjectFactory.CurrentColumnChangeRequest.UndoOfRequestUID == Guid.Empty))
            {
                //get a request to restore the values
                undoRequest = BusinessObjectFactory.GetWorkRequest(new[] { mJob }, this, "RestoreValuesForUndoRequest", false, false, false, false, null, null, new object[] { InputTypeID, ValidationID, TableReference ?? (object)typeof(string), MinimumValue, MaximumValue, DefaultValue, DefaultTableRowUID, });
            }
            return undoRequest;
        }


        // ReSharper disable UnusedMember.Local
        private void RestoreValuesForUndoRequest(int inputType, int validationType, string tableReference, double min, double max, double defaultValue, Guid defaultTableRowUid)
        // ReSharper restore UnusedMember.Local
        {
            // Type and validation are restored first because their setters clear dependent
            // columns; the remaining values are then written over those cleared values.
            InputTypeID = inputType;
            ValidationID = validationType;
            MinimumValue = min;
            MaximumValue = max;
            // The reference is restored before the row because setting the reference clears the
            // default row.
            TableReference = tableReference;
            DefaultValue = defaultValue;
            DefaultTableRowUID = defaultTableRowUid;
        }
        #endregion
    }
}
