/*
 * Holds one job's settings for custom automatic pricing as bit columns: which run kinds (over,
 * under, even) to include, whether to weight by costs or unit prices, whether to use a quoted
 * price, and whether locked items are overwritten. The singleton factory must be initialized, and
 * CreateAutoPriceCustomPreferences then returns the job's first existing record or creates one
 * whose constructor applies the defaults. Validate gathers every problem into one message. It
 * checks that at least one run kind is chosen and that some leaf in the target-price PBS tree is
 * flagged for auto pricing.
 */
using System;
using System.Collections;
using System.Data;
using TalvoNix.JobServices;
using TalvoNix.ResourceServices;
using TalvoNix.UserInterface;
using static TalvoNix.UserInterface.UIContent;
using static TalvoNix.JobServices.BatchHelper;
using System.Windows.Forms;

namespace TalvoNix.PayItemServices
{
    public class AutoPriceCustomPreferences : BusinessObject
    {
        protected internal AutoPriceCustomPreferences()
        {
        }

        /// <summary>
        /// Defaults for a newly created record: all three run kinds included, weighting by costs
        /// rather than unit prices, no quoted price, and locked items left alone.
        /// </summary>
        protected internal AutoPriceCustomPreferences(Job job, AutoPriceCustomPreferencesFactory factory)
            :base(job, factory)
        {
            SetColumnValueDirect(nameof(IncludeOverRuns), true);
            SetColumnValueDirect(nameof(IncludeUnderRuns), true);
            SetColumnValueDirect(nameof(IncludeEvenRuns), true);
            SetColumnValueDirect(nameof(UseCostsAsWeight), true);
            SetColumnValueDirect(nameof(UseUnitPricesAsWeight), false);
            SetColumnValueDirect(nameof(UseQuotedPrice), false);
            SetColumnValueDirect(nameof(OverwriteLockedItems), false);
        }

        protected internal AutoPriceCustomPreferences(Job job, object[] columnValues, AutoPriceCustomPreferencesFactory factory)
            : base(job, columnValues, factory)
        {
        }

        public override Type GetRecordDialogType()
        {
            return typeof(GUI.AutoPriceCustomDialog);
        }
        
        public override bool IsValidated => mIsValidated;

        /// <summary>
        /// Builds one multi-line error text. Whichever check fails first adds the nothing-to-do
        /// line, so it appears only once, and each failing check then appends its own line. If both
        /// checks fail the text is NothingToDo, SelectRun and SelectPBS on three lines; if neither
        /// fails, no error is added to the result.
        /// </summary>
        public override void Validate(ValidationResult result)
        {
            string errors = null;

            if (!IncludeEvenRuns && !IncludeOverRuns && !IncludeUnderRuns)
            {
                if (errors == null)
                    errors = AutoPricePreferencesErrorNothingToDo;
                errors = errors + "\n" + AutoPricePreferencesErrorSelectRun;
            }

            // The target-price PBS item is the root of the tree whose leaves are searched for an
            // auto-pricing flag.
            var pbsItem = PBSItemFactory.GetFactory().GetPBSItem(mJob, PBSItemFactory.PredefinedID.TargetPrice);
            if (!ChildSelected(pbsItem))
            {
                if (errors == null)
                    errors = AutoPricePreferencesErrorNothingToDo;
                errors = errors + "\n" + AutoPricePreferencesErrorSelectPBS;
            }

            if (errors != null)
                result.AddError(string.Empty, ReadableNameAutoPriceCustomPreferences, errors);
        }

        /// <summary>
        /// Recursively reports whether any leaf under the given PBS item is flagged with
        /// IncludeWhenAutoPricing. A node with children is judged only by its descendants, so its
        /// own flag is ignored, while a leaf returns its own flag. The search stops at the first
        /// flagged leaf.
        /// </summary>
        bool ChildSelected(PBSItem pbsItem)
        {
            if (pbsItem.Children.Count > 0)
            {
                foreach (PBSItem child in pbsItem.Children)
                {
                    if (ChildSelected(child))
                    {
                        return true;
                    }
                }
                return false;
            }

            return pbsItem.IncludeWhenAutoPricing;
        }

        [DatabaseColumn("IncludeOverRuns", SqlDbType.Bit, 1, IsDisplayedInLookUpEdit = false, EnablingProperty = nameof(IsNotSubcontract))]
        public bool IncludeOverRuns
        {
            get { return GetColumnBool("IncludeOverRuns"); }
            set { SetColumnValueDirect("IncludeOverRuns", value); }
        }

        [DatabaseColumn("IncludeUnderRuns", SqlDbType.Bit, 1, IsDisplayedInLookUpEdit = false, EnablingProperty = nameof(IsNotSubcontract))]
        public bool IncludeUnderRuns
        {
            get { return GetColumnBool("IncludeUnderRuns"); }
            set { SetColumnValueDirect("IncludeUnderRuns", value); }
        }

        [DatabaseColumn("IncludeEvenRuns", SqlDbType.Bit, 1, IsDisplayedInLookUpEdit = false, EnablingProperty = nameof(IsNotSubcontract))]
        public bool IncludeEvenRuns
        {
            get { return GetColumnBool("IncludeEvenRuns"); }
            set { SetColumnValueDirect("IncludeEvenRuns", value); }
        }

        [DatabaseColumn("UseCostsAsWeight", SqlDbType.Bit, 1, IsDisplayedInLookUpEdit = false, EnablingProperty = nameof(IsNotSubcontract))]
        public bool UseCostsAsWeight
        {
            get { return GetColumnBool("UseCostsAsWeight"); }
            set { SetColumnValueDirect("UseCostsAsWeight", value); }
        }

        [DatabaseColumn("UseUnitPricesAsWeight", SqlDbType.Bit, 1, IsDisplayedInLookUpEdit = false, EnablingProperty = nameof(IsNotSubcontract))]
        public bool UseUnitPricesAsWeight
        {
            get { return GetColumnBool("UseUnitPricesAsWeight"); }
            set { SetColumnValueDirect("UseUnitPricesAsWeight", value); }
        }

        /// <summary>
        /// The only column without IsNotSubcontract as its enabling property, because that property
        /// is derived from this column.
        /// </summary>
        [DatabaseColumn("UseQuotedPrice", SqlDbType.Bit, 1, IsDisplayedInLookUpEdit = false)]
        public bool UseQuotedPrice
        {
            get { return GetColumnBool("UseQuotedPrice"); }
            set { SetColumnValueDirect("UseQuotedPrice", value); }
        }

        [DatabaseColumn("OverwriteLockedItems", SqlDbType.Bit, 1, IsDisplayedInLookUpEdit = false, EnablingProperty = nameof(IsNotSubcontract))]
        public bool OverwriteLockedItems
        {
            get { return GetColumnBool("OverwriteLockedItems"); }
            set { SetColumnValueDirect("OverwriteLockedItems", value); }
        }

        /// <summary>
        /// Derived and not stored: true while UseQuotedPrice is off. It is named as the enabling
        /// property of every other column in the class.
        /// </summary>
        public bool IsNotSubcontract => !UseQuotedPrice;
    }

    public class AutoPriceCustomPreferencesFactory : BusinessObjectFactory, IDirtyManager
    {
        private static readonly AutoPriceCustomPreferencesFactory mInstance = new AutoPriceCustomPreferencesFactory();

        private AutoPriceCustomPreferencesFactory()
        {
        }

        public static void Initialize()
        {
            // Hands a blank prototype and the name AutoPriceCustomPreferences to the base Init.
            mInstance.Init(new AutoPriceCustomPreferences(), "AutoPriceCustomPreferences");
        }

        public static AutoPriceCustomPreferencesFactory GetFactory()
        {
            return mInstance;
        }

        public override bool IsDataCopiedToNewJobs => true;

        /// <summary>
        /// Returns null instead of a default record; records with defaults are built through
        /// CreateCommand.
        /// </summary>
        protected override BusinessObject CreateDefaultBusinessObject(Job job)
        {
            return null;
        }

        protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
        {
            return new AutoPriceCustomPreferences(job, columnValues, this);
        }

        /// <summary>
        /// Get-or-create that uses only the first record of the job, so any further records are
        /// ignored. When the list is null or empty, a new record is created through CreateCommand,
        /// which runs the defaulting constructor.
        /// </summary>
        public AutoPriceCustomPreferences CreateAutoPriceCustomPreferences(Job job)
        {
            ArrayList al = GetBusinessObjects(job);
            if (al == null || al.Count == 0)
                return (AutoPriceCustomPreferences)CreateBusinessObject(job, new CreateCommand(job), new GetCommand());
            else
                return (AutoPriceCustomPreferences)al[0];
        }

        /// <summary>
        /// Unlike CreateAutoPriceCustomPreferences, this returns null when the job has no record,
        /// so callers must handle null.
        /// </summary>
        public AutoPriceCustomPreferences GetAutoPriceCustomPreferences(Job job)
        {
            ArrayList al = GetBusinessObjects(job);
            if (al != null && al.Count > 0)
                return (AutoPriceCustomPreferences)al[0];
            return null;
        }

        protected class CreateCommand : CreateBusinessObjectCommand
        {
            private Job mJob;

            public CreateCommand(Job job)
            {
                mJob = job;
            }

            public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
            {
                return new AutoPriceCustomPreferences(mJob, (AutoPriceCustomPreferencesFactory)factory);
            }
        }

        /// <summary>
        /// Sets no column values to match on.
        /// </summary>
        protected class GetCommand : GetBusinessObjectCommand
        {
            public GetCommand()
            {
            }
        }
    }
}
