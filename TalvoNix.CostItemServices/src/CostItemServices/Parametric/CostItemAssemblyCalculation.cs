/*
 * Stores one named formula that belongs to a single cost item assembly, with its description,
 * formula text and last result text. All columns are read and written through the base column
 * accessors. A proposed Name is checked with CostItemAssemblyFactory.ValidateVariableName before
 * the base column processing runs, and the Name setter passes values through CleanVariableName.
 * Validation reports a formula error when the stored result text is the literal "?". Deleting a
 * calculation first deletes the employment calculations that refer to it, and security-field
 * updates are passed on to the owning assembly.
 */
using System;
using System.Text;
using System.Data;
using System.Linq;

using TalvoNix.JobServices;
using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;
using TalvoNix.CostItemServices.Parametric.GUI;

namespace TalvoNix.CostItemServices.Parametric
{
    [Serializable]
    public class CostItemAssemblyCalculation : BusinessObject, ICostItemAssemblyCalculation, ICostItemAssemblyComponent
    {
        protected internal CostItemAssemblyCalculation() {}

        /// <summary>
        /// Used by the factory's CreateCommand. Owner and name are written directly, so the name is
        /// stored as given and does not pass through the Name setter's CleanVariableName.
        /// </summary>
        protected internal CostItemAssemblyCalculation(Job job, CostItemAssembly assembly, string name, CostItemAssemblyCalculationFactory factory)
            : base(job, factory)
        {
            SetColumnValueDirect("CostItemAssemblyUID", assembly.UID);
            SetColumnValueDirect("Name", name);
        }

        /// <summary>
        /// Rebuilds an existing calculation from stored column values, as called by the factory's
        /// CreateExistingBusinessObject.
        /// </summary>
        protected internal CostItemAssemblyCalculation(Job job, object[] columnValues, CostItemAssemblyCalculationFactory factory)
            : base(job, columnValues, factory)
        {}

        protected override void SetDefaultValues()
        {
            base.SetDefaultValues();

            // Default parents are only present when the object is created from a parent context.
            // The first entry is cast to CostItemAssembly, so any other type there throws
            // InvalidCastException. The name starts as the object's UID text, so it is non-empty
            // before the required-field step.
            if (mFactory.DefaultParentBusinessObjects != null)
            {
                SetColumnValueDirect("Name", UID.ToString());
                SetColumnValueDirect("CostItemAssemblyUID", ((CostItemAssembly)mFactory.DefaultParentBusinessObjects[0]).UID);

                PopulateRequiredField("Name");
            }
        }

        public override string GetUniqueConstraintViolatedText(string columnName, object newValue)
        {
            return base.GetUniqueConstraintViolatedText(columnName, newValue, false);
        }

        public override bool PreProcessDataColumnEvent(string columnName, InputSource inputSource, ref object proposedValue, ref ValidationResult validationResult)
        {
            // Only Name proposals are checked here. A non-string proposal becomes null through the
            // "as" cast. On failure this returns false and skips the base processing, and
            // validationResult carries the reason.
            if (columnName == "Name" && !CostItemAssemblyFactory.ValidateVariableName(proposedValue as string, mFactory.GetColumnInfo(columnName), ref validationResult))
            {
                return false;
            }

            return base.PreProcessDataColumnEvent(columnName, inputSource, ref proposedValue, ref validationResult);
        }

        #region Properties

        /// <summary>
        /// Name and CostItemAssemblyUID are both flagged IsMulticolumnUniqueField. Names are
        /// limited to 50 characters and may not be null.
        /// </summary>
        [DatabaseColumn("Name", SqlDbType.NVarChar, 50, HumanReadableIndex = 0,
                        IsDisplayField = true, IsNullAllowed = false, IsUniqueDescriptor = true, IsAllCaps = true, IsMulticolumnUniqueField = true)]
        public string Name
        {
            get { return GetColumnString("Name"); }
            // Only this setter cleans the name; the constructors and SetDefaultValues write the
            // column directly.
            set { SetColumnValueDirect("Name", CostItemAssemblyFactory.CleanVariableName(value)); }
        }

        [DatabaseColumn("Description", SqlDbType.NVarChar, 200, HumanReadableIndex = 1)]
        public string Description
        {
            get { return GetColumnString("Description"); }
            set { SetColumnValueDirect("Description", value); }
        }

        [DatabaseColumn("Formula", SqlDbType.NVarChar, 2000, HumanReadableIndex = 2, UseMemoEditor = false, UseExpressionEditor = true)]
        public string Formula
        {
            get { return GetColumnString("Formula"); }
            set { SetColumnValueDirect("Formula", value); }
        }

        /// <summary>
        /// Marked read-only for editing. It is written through
        /// ICostItemAssemblyCalculation.ResultText, and Validate treats the value "?" as a failed
        /// formula.
        /// </summary>
        [DatabaseColumn("DefaultResultText", SqlDbType.NVarChar, 256, HumanReadableIndex = 3, IsReadOnly = true)]
        public string DefaultResultText
        {
            get { return GetColumnString("DefaultResultText"); }
            set { SetColumnValueDirect("DefaultResultText", value); }
        }

        [DatabaseColumn("CostItemAssemblyUID", SqlDbType.UniqueIdentifier, 16,
                        FactoryName = "TalvoNix.CostItemServices.Parametric.CostItemAssemblyFactory", IsOwner = true, IsMulticolumnUniqueField = true)]
        public Guid CostItemAssemblyUID
        {
            get { return GetColumnGuid("CostItemAssemblyUID"); }
            // Unlike the user tag setters below, this value is passed through ConvertGuid before
            // it is stored.
            set { SetColumnValueDirect("CostItemAssemblyUID", ConvertGuid(value)); }
        }


        #region User Fields

        [DatabaseColumn("UserTag1UID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.UserTagFactory", HumanReadableIndex = 4.1f)]
        public Guid UserTag1UID
        {
            get { return GetColumnGuid("UserTag1UID"); }
            set { SetColumnValueDirect("UserTag1UID", value); }
        }

        [DatabaseColumn("UserTag2UID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.UserTagFactory", HumanReadableIndex = 4.2f)]
        public Guid UserTag2UID
        {
            get { return GetColumnGuid("UserTag2UID"); }
            set { SetColumnValueDirect("UserTag2UID", value); }
        }

        [DatabaseColumn("UserTag3UID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.UserTagFactory", HumanReadableIndex = 4.3f)]
        public Guid UserTag3UID
        {
            get { return GetColumnGuid("UserTag3UID"); }
            set { SetColumnValueDirect("UserTag3UID", value); }
        }

        [DatabaseColumn("UserDefined1", SqlDbType.NVarChar, 250, HumanReadableIndex = 5.1f, IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit=false)]
        public string UserDefined1
        {
            get { return GetColumnString("UserDefined1"); }
            set { SetColumnValueDirect("UserDefined1", value); }
        }

        [DatabaseColumn("UserDefined2", SqlDbType.NVarChar, 250, HumanReadableIndex = 5.2f, IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit=false)]
        public string UserDefined2
        {
            get { return GetColumnString("UserDefined2"); }
            set { SetColumnValueDirect("UserDefined2", value); }
        }

        [DatabaseColumn("UserDefined3", SqlDbType.NVarChar, 250, HumanReadableIndex = 5.3f, IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit=false)]
        public string UserDefined3
        {
            get { return GetColumnString("UserDefined3"); }
            set { SetColumnValueDirect("UserDefined3", value); }
        }

        #endregion
        #endregion

        protected override string DefaultUniqueDescriptor
        {
            get { return "CALC"; }
        }

        /// <summary>
        /// Formats the suffix number with no padding, so 3 becomes "3" rather than "03" or "003".
        /// </summary>
        protected override string UniqueDescriptorSuffixNumberFormat
        {
            get { return "{0}"; }
        }

        /// <summary>
        /// Removes every employment calculation that uses this calculation, inside one batch on
        /// that factory. ToList takes a snapshot first, so the deletes do not change the sequence
        /// while it is being walked.
        /// </summary>
        protected override object[] DeleteEx(object caller)
        {
            using (new BatchHelper(mJob, CostItemAssemblyEmploymentCalculationFactory.GetFactory()))
            {
                foreach (CostItemAssemblyEmploymentCalculation calculation in CostItemAssemblyEmploymentCalculationFactory.GetFactory().GetCostItemAssemblyEmploymentCalculations(mJob, this).ToList())
                {
                    // This calculation is passed as the caller of each dependent delete.
                    calculation.Delete(this, true);
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the stored flag as is and does no work of its own.
        /// </summary>
        public override bool IsValidated
        {
            get
            {
                return mIsValidated;
            }
        }

        public override void Validate(ValidationResult result)
        {
            base.Validate(result);

            // The result check runs only when the base checks found no errors, so a formula error
            // is never added on top of other errors.
            if (!result.ContainsErrors)
            {
                ValidateResult(DefaultResultText, ref result);
            }
        }

        /// <summary>
        /// Only the exact text "?" counts as a failure; null, empty and any other result pass with
        /// no change. The result is passed by ref so that a ValidationResult created here reaches
        /// the caller. The error is attached to the Formula column, and its message is filled with
        /// this calculation's Name.
        /// </summary>
        internal void ValidateResult(string result, ref ValidationResult validationResult)
        {
            // if valid then nothing to do.
            //
            if ("?".Equals(result))
            {
                // not valid - need to add the correct column validation for this error
                //
                if (validationResult == null)
                {
                    validationResult = new ValidationResult();
                }

                StringBuilder messageBuilder = new StringBuilder();
                messageBuilder.AppendFormat(UIContent.CostItemAssemblyCalculationFormulaIsNotValid, Name);

                validationResult.AddError("Formula", GetHumanReadableName("Formula"), messageBuilder.ToString());
            }

            return;
        }

        /// <summary>
        /// Does not call the base implementation, so the user and time are recorded on the owning
        /// assembly. If the assembly cannot be found, nothing is updated.
        /// </summary>
        public override void UpdateSecurityFields(string userName, DateTime time)
        {
            CostItemAssembly assembly = GetCostItemAssembly();
            if (assembly != null)
            {
                assembly.UpdateSecurityFields(userName, time);
            }
        }

        #region ICostItemAssemblyCalculation

        /// <summary>
        /// Looks up the owner by CostItemAssemblyUID. Callers in this code check the result for
        /// null.
        /// </summary>
        public CostItemAssembly GetCostItemAssembly()
        {
            return CostItemAssemblyFactory.GetFactory().GetCostItemAssembly(mJob, CostItemAssemblyUID);
        }

        /// <summary>
        /// The interface result maps onto the DefaultResultText column in both directions.
        /// </summary>
        string ICostItemAssemblyCalculation.ResultText
        {
            get { return DefaultResultText; }
            set { DefaultResultText = value; }
        }

        internal bool HasPossibleTableDependency
        {
            get
            {
                // A case-insensitive substring test that matches "Lookup" anywhere in the text,
                // including inside longer names. For example, "MYLOOKUPRATE * 2" returns true. A
                // null formula returns false.
                return Formula != null && Formula.IndexOf("Lookup", StringComparison.InvariantCultureIgnoreCase) > -1;
            }
        }

        #endregion

        #region ICostItemAssemblyComponent

        Guid ICostItemAssemblyCalculation.CostItemSubAssemblyRelationshipUID
        {
            // A calculation always reports an empty sub-assembly relationship UID.
            get { return Guid.Empty; }
        }

        #endregion
    }
}
