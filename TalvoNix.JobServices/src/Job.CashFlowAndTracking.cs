using TalvoNix.JobServices.BenchmarkServices;
using TalvoNix.UserInterface;
using System;
using System.Windows.Forms;

namespace TalvoNix.JobServices
{
    /// <summary>
    /// Class Job.
    /// </summary>
    public partial class Job : BusinessObject, IBenchmarkJobSettings
    {
        /// <summary>
        /// Gets or sets the cash flow period.
        /// </summary>
        /// <value>The cash flow period.</value>
        [DatabaseColumn("CashFlowPeriod", System.Data.SqlDbType.NVarChar, 20, IsDatabaseColumn = false, IsLocalized = true, UsePredefinedValues = true)]
        public string CashFlowPeriod
        {
            get
            {
                // Enum.GetName returns null when CashFlowPeriodID matches no CashFlowPeriodType
                // member.
                return System.Enum.GetName(typeof(CashFlowPeriodType), (CashFlowPeriodType)CashFlowPeriodID);
            }
            set
            {
                // The old name is read before the id changes, so the update carries both the
                // before and after names.
                string oldValue = CashFlowPeriod;

                CashFlowPeriodType outValue;

                // A string that fails to parse changes nothing and raises no update. Numeric
                // strings parse as well.
                if (System.Enum.TryParse(value, out outValue))
                {
                    CashFlowPeriodID = (int)outValue;

                    // This property has no column (IsDatabaseColumn = false), so the update is
                    // raised here with the name read back from the new id.
                    OnBusinessObjectUpdated("CashFlowPeriod", oldValue, CashFlowPeriod);
                }
            }
        }

        /// <summary>
        /// Gets or sets the cash flow date type identifier.
        /// </summary>
        /// <value>The cash flow date type identifier.</value>
        [DatabaseColumn("CashFlowDateTypeID", System.Data.SqlDbType.Int, 4, IsEnumeration = true)]
        public int CashFlowDateTypeID
        {
            get
            {
                return GetColumnInt("CashFlowDateTypeID");
            }
            set
            {
                SetColumnValueDirect("CashFlowDateTypeID", value);
            }
        }

        /// <summary>
        /// Gets or sets the cash flow dates.
        /// </summary>
        /// <value>The cash flow dates.</value>
        [DatabaseColumn("CashFlowDates", System.Data.SqlDbType.NVarChar, 20, IsDatabaseColumn = false, IsLocalized = true, UsePredefinedValues = true)]
        public string CashFlowDates
        {
            get
            {
                // This returns null when CashFlowDateTypeID matches no CashFlowDateType member.
                return System.Enum.GetName(typeof(CashFlowDateType), (CashFlowDateType)CashFlowDateTypeID);
            }
            set
            {
                // The previous name is captured before the id is overwritten.
                string oldValue = CashFlowDates;

                CashFlowDateType outValue;

                // An unparsable value is ignored without an update. A numeric string such as "2"
                // is accepted.
                if (System.Enum.TryParse(value, out outValue))
                {
                    CashFlowDateTypeID = (int)outValue;

                    OnBusinessObjectUpdated("CashFlowDates", oldValue, CashFlowDates);
                }
            }
        }

        /// <summary>
        /// Gets or sets the owner release date.
        /// </summary>
        /// <value>The owner release date.</value>
        [DatabaseColumn("OwnerReleaseDate", System.Data.SqlDbType.DateTime, 8)]
        public DateTime OwnerReleaseDate
        {
            get
            {
                return GetColumnDateTime("OwnerReleaseDate");
            }
            set
            {
                SetColumnValueDirect("OwnerReleaseDate", value);
            }
        }

        /// <summary>
        /// Gets or sets the your release date.
        /// </summary>
        /// <value>The your release date.</value>
        [DatabaseColumn("YourReleaseDate", System.Data.SqlDbType.DateTime, 8)]
        public DateTime YourReleaseDate
        {
            get
            {
                return GetColumnDateTime("YourReleaseDate");
            }
            set
            {
                SetColumnValueDirect("YourReleaseDate", value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [submit to owner at end].
        /// </summary>
        /// <value><c>true</c> if [submit to owner at end]; otherwise, <c>false</c>.</value>
        [DatabaseColumn("SubmitToOwnerAtEnd", System.Data.SqlDbType.Bit, 1)]
        public bool SubmitToOwnerAtEnd
        {
            get
            {
                return GetColumnBool("SubmitToOwnerAtEnd");
            }
            set
            {
                SetColumnValueDirect("SubmitToOwnerAtEnd", value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [owner release at end].
        /// </summary>
        /// <value><c>true</c> if [owner release at end]; otherwise, <c>false</c>.</value>
        [DatabaseColumn("OwnerReleaseAtEnd", System.Data.SqlDbType.Bit, 1)]
        public bool OwnerReleaseAtEnd
        {
            get
            {
                return GetColumnBool("OwnerReleaseAtEnd");
            }
            set
            {
                SetColumnValueDirect("OwnerReleaseAtEnd", value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [submit to you at end].
        /// </summary>
        /// <value><c>true</c> if [submit to you at end]; otherwise, <c>false</c>.</value>
        [DatabaseColumn("SubmitToYouAtEnd", System.Data.SqlDbType.Bit, 1)]
        public bool SubmitToYouAtEnd
        {
            get
            {
                return GetColumnBool("SubmitToYouAtEnd");
            }
            set
            {
                SetColumnValueDirect("SubmitToYouAtEnd", value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [you release at end].
        /// </summary>
        /// <value><c>true</c> if [you release at end]; otherwise, <c>false</c>.</value>
        [DatabaseColumn("YouReleaseAtEnd", System.Data.SqlDbType.Bit, 1)]
        public bool YouReleaseAtEnd
        {
            get
            {
                return GetColumnBool("YouReleaseAtEnd");
            }
            set
            {
                SetColumnValueDirect("YouReleaseAtEnd", value);
            }
        }

        /// <summary>
        /// Gets or sets the submit to owner day.
        /// </summary>
        /// <value>The submit to owner day.</value>
        [DatabaseColumn("SubmitToOwnerDay", System.Data.SqlDbType.Int, 4)]
        public int SubmitToOwnerDay
        {
            get
            {
                return GetColumnInt("SubmitToOwnerDay");
            }
            set
            {
                SetColumnValueDirect("SubmitToOwnerDay", value);
            }
        }

        /// <summary>
        /// Gets or sets the days before cash received.
        /// </summary>
        /// <value>The days before cash received.</value>
        [DatabaseColumn("DaysBeforeCashReceived", System.Data.SqlDbType.Int, 4)]
        public int DaysBeforeCashReceived
        {
            get
            {
                return GetColumnInt("DaysBeforeCashReceived");
            }
            set
            {
                SetColumnValueDirect("DaysBeforeCashReceived", value);
            }
        }

        /// <summary>
        /// Gets or sets the owner retain rate.
        /// </summary>
        /// <value>The owner retain rate.</value>
        [DatabaseColumn("OwnerRetainRate", System.Data.SqlDbType.Float, 8)]
        public double OwnerRetainRate
        {
            get
            {
                return GetColumnDouble("OwnerRetainRate");
            }
            set
            {
                SetColumnValueDirect("OwnerRetainRate", value);
            }
        }

        /// <summary>
        /// Gets or sets the submit to you day.
        /// </summary>
        /// <value>The submit to you day.</value>
        [DatabaseColumn("SubmitToYouDay", System.Data.SqlDbType.Int, 4)]
        public int SubmitToYouDay
        {
            get
            {
                return GetColumnInt("SubmitToYouDay");
            }
            set
            {
                SetColumnValueDirect("SubmitToYouDay", value);
            }
        }

        /// <summary>
        /// Gets or sets the days before cash paid.
        /// </summary>
        /// <value>The days before cash paid.</value>
        [DatabaseColumn("DaysBeforeCashPaid", System.Data.SqlDbType.Int, 4)]
        public int DaysBeforeCashPaid
        {
            get
            {
                return GetColumnInt("DaysBeforeCashPaid");
            }
            set
            {
                SetColumnValueDirect("DaysBeforeCashPaid", value);
            }
        }

        /// <summary>
        /// Gets or sets the your retain rate.
        /// </summary>
        /// <value>The your retain rate.</value>
        [DatabaseColumn("YourRetainRate", System.Data.SqlDbType.Float, 8)]
        public double YourRetainRate
        {
            get
            {
                return GetColumnDouble("YourRetainRate");
            }
            set
            {
                SetColumnValueDirect("YourRetainRate", value);
            }
        }

        /// <summary>
        /// Gets or sets the borrow rate.
        /// </summary>
        /// <value>The borrow rate.</value>
        [DatabaseColumn("BorrowRate", System.Data.SqlDbType.Float, 8)]
        public double BorrowRate
        {
            get
            {
                return GetColumnDouble("BorrowRate");
            }
            set
            {
                SetColumnValueDirect("BorrowRate", value);
            }
        }

        /// <summary>
        /// Gets or sets the earn rate.
        /// </summary>
        /// <value>The earn rate.</value>
        [DatabaseColumn("EarnRate", System.Data.SqlDbType.Float, 8)]
        public double EarnRate
        {
            get
            {
                return GetColumnDouble("EarnRate");
            }
            set
            {
                SetColumnValueDirect("EarnRate", value);
            }
        }

        /// <summary>
        /// Gets or sets the submit to owner days.
        /// </summary>
        /// <value>The submit to owner days.</value>
        [DatabaseColumn("SubmitToOwnerDays", System.Data.SqlDbType.Int, 4)]
        public int SubmitToOwnerDays
        {
            get
            {
                return GetColumnInt("SubmitToOwnerDays");
            }
            set
            {
                SetColumnValueDirect("SubmitToOwnerDays", value);
            }
        }

        /// <summary>
        /// Gets or sets the submit to owner weeks.
        /// </summary>
        /// <value>The submit to owner weeks.</value>
        [DatabaseColumn("SubmitToOwnerWeeks", System.Data.SqlDbType.Int, 4)]
        public int SubmitToOwnerWeeks
        {
            get
            {
                return GetColumnInt("SubmitToOwnerWeeks");
            }
            set
            {
                SetColumnValueDirect("SubmitToOwnerWeeks", value);
            }
        }

        /// <summary>
        /// Gets or sets the submit to you days.
        /// </summary>
        /// <value>The submit to you days.</value>
        [DatabaseColumn("SubmitToYouDays", System.Data.SqlDbType.Int, 4)]
        public int SubmitToYouDays
        {
            get
            {
                return GetColumnInt("SubmitToYouDays");
            }
            set
            {
                SetColumnValueDirect("SubmitToYouDays", value);
            }
        }

        /// <summary>
        /// Gets or sets the submit to you weeks.
        /// </summary>
        /// <value>The submit to you weeks.</value>
        [DatabaseColumn("SubmitToYouWeeks", System.Data.SqlDbType.Int, 4)]
        public int SubmitToYouWeeks
        {
            get
            {
                return GetColumnInt("SubmitToYouWeeks");
            }
            set
            {
                SetColumnValueDirect("SubmitToYouWeeks", value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [submit to owner at day].
        /// </summary>
        /// <value><c>true</c> if [submit to owner at day]; otherwise, <c>false</c>.</value>
        [DatabaseColumn("SubmitToOwnerAtDay", System.Data.SqlDbType.Bit, 1)]
        public bool SubmitToOwnerAtDay
        {
            get
            {
                return GetColumnBool("SubmitToOwnerAtDay");
            }
            set
            {
                SetColumnValueDirect("SubmitToOwnerAtDay", value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [submit to owner at days].
        /// </summary>
        /// <value><c>true</c> if [submit to owner at days]; otherwise, <c>false</c>.</value>
        [DatabaseColumn("SubmitToOwnerAtDays", System.Data.SqlDbType.Bit, 1)]
        public bool SubmitToOwnerAtDays
        {
            get
            {
                return GetColumnBool("SubmitToOwnerAtDays");
            }
            set
            {
                SetColumnValueDirect("SubmitToOwnerAtDays", value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [submit to owner at weeks].
        /// </summary>
        /// <value><c>true</c> if [submit to owner at weeks]; otherwise, <c>false</c>.</value>
        [DatabaseColumn("SubmitToOwnerAtWeeks", System.Data.SqlDbType.Bit, 1)]
        public bool SubmitToOwnerAtWeeks
        {
            get
            {
                return GetColumnBool("SubmitToOwnerAtWeeks");
            }
            set
            {
                SetColumnValueDirect("SubmitToOwnerAtWeeks", value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [submit to you at day].
        /// </summary>
        /// <value><c>true</c> if [submit to you at day]; otherwise, <c>false</c>.</value>
        [DatabaseColumn("SubmitToYouAtDay", System.Data.SqlDbType.Bit, 1)]
        public bool SubmitToYouAtDay
        {
            get
            {
                return GetColumnBool("SubmitToYouAtDay");
            }
            set
            {
                SetColumnValueDirect("SubmitToYouAtDay", value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [submit to you at days].
        /// </summary>
        /// <value><c>true</c> if [submit to you at days]; otherwise, <c>false</c>.</value>
        [DatabaseColumn("SubmitToYouAtDays", System.Data.SqlDbType.Bit, 1)]
        public bool SubmitToYouAtDays
        {
            get
            {
                return GetColumnBool("SubmitToYouAtDays");
            }
            set
            {
                SetColumnValueDirect("SubmitToYouAtDays", value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [submit to you at weeks].
        /// </summary>
        /// <value><c>true</c> if [submit to you at weeks]; otherwise, <c>false</c>.</value>
        [DatabaseColumn("SubmitToYouAtWeeks", System.Data.SqlDbType.Bit, 1)]
        public bool SubmitToYouAtWeeks
        {
            get
            {
                return GetColumnBool("SubmitToYouAtWeeks");
            }
            set
            {
                SetColumnValueDirect("SubmitToYouAtWeeks", value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to Optimatically time resources
        /// </summary>
        /// <value><c>true</c> if the resources are timed optimatically; otherwise, <c>false</c>.</value>
        [DatabaseColumn("CostTimingForResources", System.Data.SqlDbType.Bit, 1)]
        public bool CostTimingForResources
        {
            get
            {
                return GetColumnBool("CostTimingForResources");
            }
            set
            {
                SetColumnValueDirect("CostTimingForResources", value);
            }
        }

        /// <summary>
        /// Gets or Sets a value Indicating whether to distribute the revenue same as costs
        /// </summary>
        /// <value><c>true</c> if the revenue should be distributed same as costs; otherwise, <c>false</c>.</value>
        [DatabaseColumn("CostDistributionForRevenue", System.Data.SqlDbType.Bit, 1)]
        public bool CostDistributionForRevenue
        {
            get
            {
                return GetColumnBool("CostDistributionForRevenue");
            }
            set
            {
                SetColumnValueDirect("CostDistributionForRevenue", value);
            }
        }

        /// <summary>
        /// Gets a Value indicating whether to use pay quantity or not
        /// </summary>
        /// <value><c>true</c> If pay quantity to be used; otherwise, <c>false</c>.</value>
        [DatabaseColumn("CashUsesPayQuantity", System.Data.SqlDbType.Bit, 1)]
        public bool CashUsesPayQuantity
        {
            get
            {
                return GetColumnBool("CashUsesPayQuantity");
            }
            set
            {
                SetColumnValueDirect("CashUsesPayQuantity", value);
            }
        }

        /// <summary>
        /// Gets or sets the schedule last updated.
        /// </summary>
        /// <value>The schedule last updated.</value>
        [DatabaseColumn("ScheduleLastUpdated", System.Data.SqlDbType.DateTime, 8)]
        public DateTime ScheduleLastUpdated
        {
            get
            {
                return GetColumnDateTime("ScheduleLastUpdated");
            }
            set
            {
                SetColumnValueDirect("ScheduleLastUpdated", value);
            }
        }

        /// <summary>
        /// Gets or sets the actual billing markup for labor.
        /// </summary>
        /// <value>The actual billing markup for labor.</value>
        [DatabaseColumn("BillingMarkupLabor", System.Data.SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.CostSummary)]
        public double BillingMarkupLabor
        {
            get
            {
                return GetColumnDouble("BillingMarkupLabor");
            }
            set
            {
                SetColumnValueDirect("BillingMarkupLabor", value);
            }
        }
        /// <summary>
        /// Gets or sets the actual billing markup for Owned Equip.
        /// </summary>
        /// <value>The actual billing markup for Owned Equip.</value>
        [DatabaseColumn("BillingMarkupOwnedEquip", System.Data.SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.CostSummary)]
        public double BillingMarkupOwnedEquip
        {
            get
            {
                return GetColumnDouble("BillingMarkupOwnedEquip");
            }
            set
            {
                SetColumnValueDirect("BillingMarkupOwnedEquip", value);
            }
        }

        /// <summary>
        /// Gets or sets the actual billing markup for Rented Equip.
        /// </summary>
        /// <value>The actual billing markup for Rented Equip.</value>
        [DatabaseColumn("BillingMarkupRentedEquip", System.Data.SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.CostSummary)]
        public double BillingMarkupRentedEquip
        {
            get
            {
                return GetColumnDouble("BillingMarkupRentedEquip");
            }
            set
            {
                SetColumnValueDirect("BillingMarkupRentedEquip", value);
            }
        }
        /// <summary>
        /// Gets or sets the actual billing markup for Material.
        /// </summary>
        /// <value>The actual billing markup for Material.</value>
        [DatabaseColumn("BillingMarkupMaterial", System.Data.SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.CostSummary)]
        public double BillingMarkupMaterial
        {
            get
            {
                return GetColumnDouble("BillingMarkupMaterial");
            }
            set
            {
                SetColumnValueDirect("BillingMarkupMaterial", value);
            }
        }

        /// <summary>
        /// Gets or sets the actual billing markup for Installed Equipment.
        /// </summary>
        /// <value>The actual billing markup for Installed Equipment.</value>
        [DatabaseColumn("BillingMarkupInstalledEquip", System.Data.SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.CostSummary)]
        public double BillingMarkupInstalledEquip
        {
            get
            {
                return GetColumnDouble("BillingMarkupInstalledEquip");
            }
            set
            {
                SetColumnValueDirect("BillingMarkupInstalledEquip", value);
            }
        }
        /// <summary>
        /// Gets or sets the actual billing markup for Supply.
        /// </summary>
        /// <value>The actual billing markup for Supply.</value>
        [DatabaseColumn("BillingMarkupSupply", System.Data.SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.CostSummary)]
        public double BillingMarkupSupply
        {
            get
            {
                return GetColumnDouble("BillingMarkupSupply");
            }
            set
            {
                SetColumnValueDirect("BillingMarkupSupply", value);
            }
        }
        /// <summary>
        /// Gets or sets the actual billing markup for Unique.
        /// </summary>
        /// <value>The actual billing markup for Unique.</value>
        [DatabaseColumn("BillingMarkupUnique", System.Data.SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.CostSummary)]
        public double BillingMarkupUnique
        {
            get
            {
                return GetColumnDouble("BillingMarkupUnique");
            }
            set
            {
                SetColumnValueDirect("BillingMarkupUnique", value);
            }
        }

        /// <summary>
        /// Gets or sets the actual billing markup for Subcontract.
        /// </summary>
        /// <value>The actual billing markup for Subcontract.</value>
        [DatabaseColumn("BillingMarkupSubcontract", System.Data.SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.CostSummary)]
        public double BillingMarkupSubcontract
        {
            get
            {
                return GetColumnDouble("BillingMarkupSubcontract");
            }
            set
            {
                SetColumnValueDirect("BillingMarkupSubcontract", value);
            }
        }
        /// <summary>
        /// Gets or sets the actual billing markup for Ad Hoc.
        /// </summary>
        /// <value>The actual billing markup for Ad Hoc.</value>
        [DatabaseColumn("BillingMarkupAdHoc", System.Data.SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.CostSummary)]
        public double BillingMarkupAdHoc
        {
            get
            {
                return GetColumnDouble("BillingMarkupAdHoc");
            }
            set
            {
                SetColumnValueDirect("BillingMarkupAdHoc", value);
            }
        }
        /// <summary>
        /// Gets or sets whether this job's tracking method is read only
        /// </summary>
        [DatabaseColumn("IsTrackingMethodReadOnly", System.Data.SqlDbType.Bit, 1)]
        public bool IsTrackingMethodReadOnly
        {
            get
            {
                return GetColumnBool("IsTrackingMethodReadOnly");
            }
            set
            {
                SetColumnValueDirect("IsTrackingMethodReadOnly", value);
            }
        }

        /// <summary>
        /// Gets whether this job's tracking method is editable
        /// </summary>
        public bool IsTrackingMethodEditable
        {
            get
            {
                // This is the inverse of IsTrackingMethodReadOnly. The three tracking flags use it
                // as their EnablingProperty.
                return !IsTrackingMethodReadOnly;
            }
        }

        /// <summary>
        /// Gets or sets if this job is tracked by account.
        /// </summary>
        [DatabaseColumn("IsTrackingByAccount", System.Data.SqlDbType.Bit, 1, EnablingProperty = "IsTrackingMethodEditable")]
        public bool IsTrackingByAccount
        {
            get
            {
                return GetColumnBool("IsTrackingByAccount");
            }
            set
            {
                // Clearing the only tracking method that is on is refused: the column is written
                // back as true and the setter returns. This way a job never ends up with account,
                // CBS and phase tracking all off.
                if (IsTrackingByAccount && !value && !IsUsingCbsCodes && !IsUsingPhaseCodes)
                {
                    SetColumnValueDirect("IsTrackingByAccount", true, true);
                    return;
                }
                // Every write for this change happens inside one BatchHelper scope, which is
                // disposed when the using block ends. Keep any new writes for this change inside
                // the block.
                using (var help = new BatchHelper(mJob, mFactory))
                {
                    SetColumnValueDirect("IsTrackingByAccount", value, true);
                    // Turning account tracking on clears the other two methods, so at most one
                    // stays true. Setting it to false while another method is on only clears this
                    // column.
                    if (value)
                    {
                        SetColumnValueDirect("IsUsingCbsCodes", false, true);
                        SetColumnValueDirect("IsUsingPhaseCodes", false, true);
                    }
                }
            }
        }
        /// <summary>
        /// Gets or sets if this job is tracked by CBS code.
        /// </summary>
        [DatabaseColumn("IsUsingCbsCodes", System.Data.SqlDbType.Bit, 1, EnablingProperty = "IsTrackingMethodEditable")]
        public bool IsUsingCbsCodes
        {
            get
            {
                return GetColumnBool("IsUsingCbsCodes");
            }
            set
            {
                // The same rule as account tracking applies here: CBS codes cannot be cleared when
                // they are the only tracking method on, so true is written back.
                if (IsUsingCbsCodes && !value && !IsTrackingByAccount && !IsUsingPhaseCodes)
                {
                    SetColumnValueDirect("IsUsingCbsCodes", true, true);
                    return;
                }
                // The CBS flag and the two flags it clears are written within one BatchHelper
                // scope.
                using (var help = new BatchHelper(mJob, mFactory))
                {
                    SetColumnValueDirect("IsUsingCbsCodes", value, true);
                    // Turning CBS codes on switches off account and phase tracking, so the three
                    // options stay mutually exclusive.
                    if (value)
                    {
                        SetColumnValueDirect("IsTrackingByAccount", false, true);
                        SetColumnValueDirect("IsUsingPhaseCodes", false, true);
                    }
                }
            }
        }
        /// <summary>
        /// Gets or sets if this job is tracked by phase code.
        /// </summary>
        [DatabaseColumn("IsUsingPhaseCodes", System.Data.SqlDbType.Bit, 1, EnablingProperty = "IsTrackingMethodEditable")]
        public bool IsUsingPhaseCodes
        {
            get
            {
                return GetColumnBool("IsUsingPhaseCodes");
            }
            set
            {
                // Phase codes cannot be cleared when they are the only tracking method on. The
                // column is rewritten as true and nothing else changes.
                if (IsUsingPhaseCodes && !value && !IsTrackingByAccount && !IsUsingCbsCodes)
                {
                    SetColumnValueDirect("IsUsingPhaseCodes", true, true);
                    return;
                }
                // The phase flag and the two flags it clears are written within one BatchHelper
                // scope.
                using (var help = new BatchHelper(mJob, mFactory))
                {
                    SetColumnValueDirect("IsUsingPhaseCodes", value, true);
                    // Turning phase codes on switches off CBS and account tracking. Setting false
                    // while another method is on only clears this flag.
                    if (value)
                    {
                        SetColumnValueDirect("IsUsingCbsCodes", false, true);
                        SetColumnValueDirect("IsTrackingByAccount", false, true);
                    }
                }
            }
        }

        /// <summary>
        /// Gets a Value indicating whether IsPhaseCodeReadOnlyWhenAsBuilt can be enabled
        /// </summary>
        public bool IsPhaseCodeReadOnlyWhenAsBuiltEnabled
        {
            get
            {
                return !this.IsTrackingByAccount && !this.IsPhaseCodeAutoGenerated;
            }
        }
        /// <summary>
        /// Gets or sets a Value indicating whether the PhaseCode should be read only when As Built
        /// </summary>
        /// <value><c>true</c> If IsPhaseCodeReadOnlyWhenAsBuilt ; otherwise, <c>false</c>.</value>
        [DatabaseColumn("IsPhaseCodeReadOnlyWhenAsBuilt", System.Data.SqlDbType.Bit, 1, EnablingProperty = "IsPhaseCodeReadOnlyWhenAsBuiltEnabled")]
        public bool IsPhaseCodeReadOnlyWhenAsBuilt
        {
            get
            {
                return GetColumnBool("IsPhaseCodeReadOnlyWhenAsBuilt");
            }
            set
            {
                SetColumnValueDirect("IsPhaseCodeReadOnlyWhenAsBuilt", value);
            }
        }

        /// <summary>
        /// Gets or sets a Value indicating whether the PhaseCode will be auto generated.
        /// </summary>
        /// <value><c>true</c> If auto generated ; otherwise, <c>false</c>.</value>
        [DatabaseColumn("IsPhaseCodeAutoGenerated", System.Data.SqlDbType.Bit, 1)]
        public bool IsPhaseCodeAutoGenerated
        {
            get 
            { 
                return GetColumnBool("IsPhaseCodeAutoGenerated"); 
            }
            set
            {
                // ask the user whether to go on with the change
                var shouldContinue = BusinessObjectFactory.GetUserResponse(PreservePhaseCodesResponseCode);
                // On Cancel the column is left untouched, and an update is raised carrying the
                // current value so listeners see the unchanged setting.
                if (DialogResult.Cancel.Equals(shouldContinue))
                {
                    OnBusinessObjectUpdated("IsPhaseCodeAutoGenerated", this.IsPhaseCodeAutoGenerated);
                    return;
                }
                else if (DialogResult.No.Equals(shouldContinue))
                {
                    // Set the Starting number
                    var startingNumber = BusinessObjectFactory.GetUserResponse(PhaseCodeStartingNumberResponseCode);
                    // The starting number is applied only if the response is an int. Any other
                    // response keeps the existing starting number, and the flag is still written
                    // below.
                    if (startingNumber is int)
                    {
                        this.PhaseCodeStartingNumber = (int)startingNumber;
                    }
                }

                // This is reached on No and on any response other than Cancel.
                SetColumnValueDirect("IsPhaseCodeAutoGenerated", value);
            }
        }

        /// <summary>
        /// Gets or sets the phase code starting number.
        /// </summary>
        /// <value>The phase code starting number.</value>
        [DatabaseColumn("PhaseCodeStartingNumber", System.Data.SqlDbType.Int, 4, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Quantity, FieldFormat = FieldFormat.Number)]
        public int PhaseCodeStartingNumber
        {
            get
            {
                // The column name here is the same constant used as the user-prompt code in
                // IsPhaseCodeAutoGenerated, so renaming that constant also changes which column is
                // read and written.
                return GetColumnInt(PhaseCodeStartingNumberResponseCode);
            }
            set
            {
                SetColumnValueDirect(PhaseCodeStartingNumberResponseCode, value);
            }
        }

        /// <summary>
        /// Gets or sets a Value indicating whether tracking is allowed for any item
        /// </summary>
        /// <value><c>true</c> If tracking is allowed for any item; otherwise, <c>false</c>.</value>
        [DatabaseColumn("IsTrackingAllowedForAnyItem", System.Data.SqlDbType.Bit, 1)]
        public bool IsTrackingAllowedForAnyItem
        {
            get
            {
                return GetColumnBool("IsTrackingAllowedForAnyItem");
            }
            set
            {
                SetColumnValueDirect("IsTrackingAllowedForAnyItem", value);

                // IsTrackingAllowedBasedOnItemSettings has no column of its own and is derived
                // from this flag, so its update has to be raised here by hand.
                OnBusinessObjectUpdated("IsTrackingAllowedBasedOnItemSettings", this.IsTrackingAllowedBasedOnItemSettings);
            }
        }

        /// <summary>
        /// Gets or sets a Value indicating whether tracking is based on item settings
        /// </summary>
        /// <value><c>true</c> If based on item settings; otherwise, <c>false</c>.</value>
        [DatabaseColumn("IsTrackingAllowedBasedOnItemSettings", System.Data.SqlDbType.Bit, 1, IsDatabaseColumn = false)]
        public bool IsTrackingAllowedBasedOnItemSettings
        {
            get
            {
                // This is the inverse of IsTrackingAllowedForAnyItem. The two can never disagree.
                return !IsTrackingAllowedForAnyItem;
            }
            set
            {
                // Only switching to item-based tracking is checked. Setting false skips the
                // factory call and turns on tracking for any item directly.
                if (value)
                {
                    // we are about to switch the item tracking to auto, we need to check these cases:
                    // 1 - this job has items that are tracked, the tab is dirty (for tracked items) and save should sent these for 
                    // reset so when tracking switches to Auto it should not be tracked
                    // 2 - the tracked items were not edited so we allow route selection to select them as the default
                    JobFactory jobFactory = mFactory as JobFactory;

                    // If the factory rejects the switch, value is forced to false, so
                    // IsTrackingAllowedForAnyItem is set to true instead.
                    if (!jobFactory.OnSwitchJobTrackingToAutoStatus(this, false, true))
                    {
                        value = false;
                    }
                }

                // now set the value
                this.IsTrackingAllowedForAnyItem = !value;
            }
        }

        /// <summary>
        /// Gets or sets a Value indicating whether the percent complete will based on the cost contribution.
        /// </summary>
        /// <value><c>true</c> If percent complete by cost contribution ; otherwise, <c>false</c>.</value>
        [DatabaseColumn("IsPercentCompleteByCostContribution", System.Data.SqlDbType.Bit, 1)]
        public bool IsPercentCompleteByCostContribution
        {
            get
            {
                return GetColumnBool("IsPercentCompleteByCostContribution");
            }
            set
            {
                // The cost and man-hour flags are always written as opposites within one batch, so
                // setting either one decides both.
                using (var help = new BatchHelper(mJob, mFactory))
                {
                    SetColumnValueDirect("IsPercentCompleteByCostContribution", value);
                    SetColumnValueDirect("IsPercentCompleteByManHourContribution", !value);
                }
            }
        }

        /// <summary>
        /// Gets or sets a Value indicating whether the percent complete will based on the man hour contribution.
        /// </summary>
        /// <value><c>true</c> If percent complete by man hour contribution ; otherwise, <c>false</c>.</value>
        [DatabaseColumn("IsPercentCompleteByManHourContribution", System.Data.SqlDbType.Bit, 1)]
        public bool IsPercentCompleteByManHourContribution
        {
            get
            {
                return GetColumnBool("IsPercentCompleteByManHourContribution");
            }
            set
            {
                // This mirrors IsPercentCompleteByCostContribution: the cost flag is written as
                // the inverse of the value.
                using (var help = new BatchHelper(mJob, mFactory))
                {
                    SetColumnValueDirect("IsPercentCompleteByManHourContribution", value);
                    SetColumnValueDirect("IsPercentCompleteByCostContribution", !value);
                }
            }
        }

        /// <summary>
        /// Gets or sets a Value indicating whether the percent complete will base on plugged days for plan production.
        /// </summary>
        /// <value><c>true</c> If we use plug days as planned production ; otherwise, <c>false</c>.</value>
        [DatabaseColumn("IsUsingPlugDaysForPlannedProduction", System.Data.SqlDbType.Bit, 1)]
        public bool IsUsingPlugDaysForPlannedProduction
        {
            get
            {
                return GetColumnBool("IsUsingPlugDaysForPlannedProduction");
            }
            set
            {
                SetColumnValueDirect("IsUsingPlugDaysForPlannedProduction", value);
            }
        }

        /// <summary>
        /// Gets or sets a Value indicating whether the percent complete will based on the current estimate (current budget).
        /// </summary>
        /// <value><c>true</c> If percent complete by current estimate ; otherwise, <c>false</c>.</value>
        [DatabaseColumn("IsPercentCompleteByCurrentEstimate", System.Data.SqlDbType.Bit, 1)]
        public bool IsPercentCompleteByCurrentEstimate
        {
            get
            {
                return GetColumnBool("IsPercentCompleteByCurrentEstimate");
            }
            set
            {
                SetColumnValueDirect("IsPercentCompleteByCurrentEstimate", value);

                // The budget flag is derived from this one and has no column, so its update is
                // raised here.
                OnBusinessObjectUpdated("IsPercentCompleteByCurrentBudget", this.IsPercentCompleteByCurrentBudget);
            }
        }

        /// <summary>
        /// Gets or sets a Value indicating whether the percent complete will based on the current budget (current estimate).
        /// </summary>
        /// <value><c>true</c> If percent complete by current budget ; otherwise, <c>false</c>.</value>
        [DatabaseColumn("IsPercentCompleteByCurrentBudget", System.Data.SqlDbType.Bit, 1, IsDatabaseColumn = false)]
        public bool IsPercentCompleteByCurrentBudget
        {
            get
            {
                return !this.IsPercentCompleteByCurrentEstimate;
            }
            set
            {
                // The write goes through the estimate setter, so the column changes and the budget
                // update is raised there.
                this.IsPercentCompleteByCurrentEstimate = !value;
            }
        }

        /// <summary>
        /// Gets or sets a Value indicating whether EarnedToDate is capped by Budget or not.
        /// </summary>
        /// <value><c>true</c> If EarnedToDateValueCappedByBudget ; otherwise, <c>false</c>.</value>
        [DatabaseColumn("IsEarnedToDateValueCappedByBudget", System.Data.SqlDbType.Bit, 1)]
        public bool IsEarnedToDateValueCappedByBudget
        {
            get
            {
                return GetColumnBool("IsEarnedToDateValueCappedByBudget");
            }
            set
            {
                SetColumnValueDirect("IsEarnedToDateValueCappedByBudget", value);
            }
        }

        /// <summary>
        /// Gets or sets a Value indicating whether forecast method restriction is allowed
        /// </summary>
        /// <value><c>true</c> If forecast method restriction is allowed; otherwise, <c>false</c>.</value>
        [DatabaseColumn("IsForecastMethodRestrictionAllowed", System.Data.SqlDbType.Bit, 1)]
        public bool IsForecastMethodRestrictionAllowed
        {
            get
            {
                return GetColumnBool("IsForecastMethodRestrictionAllowed");
            }
            set
            {
                SetColumnValueDirect("IsForecastMethodRestrictionAllowed", value);
            }
        }

        /// <summary>
        /// Gets or sets the Value indicating whether the forecast item fuel account cost should be excluded when using account tracking.
        /// </summary>
        /// <value><c>true</c> If fuel account cost will be excluded when using account tracking ; otherwise, <c>false</c>.</value>
        [DatabaseColumn("ExcludeForecastItemFuelAccountCost", System.Data.SqlDbType.Bit, 1, EnablingProperty = "IsTrackingByAccount")]
        public bool ExcludeForecastItemFuelAccountCost
        {
            get
            {
                return GetColumnBool("ExcludeForecastItemFuelAccountCost");
            }
            set
            {
                SetColumnValueDirect("ExcludeForecastItemFuelAccountCost", value);
            }
        }

        /// <summary>
        /// Gets or sets the identifier of the job's cost contribution calculation weighted by etimate or budget.
        /// </summary>
        /// <value>The cost contribution weighted by identifier.</value>
        [DatabaseColumn("CostContributionWeightedById", System.Data.SqlDbType.Int, 4, IsEnumeration = true)]
        public int CostContributionWeightedById
        {
            get
            {
                return GetColumnInt("CostContributionWeightedById");
            }
            set
            {
                SetColumnValueDirect("CostContributionWeightedById", value);

                // The name property is derived from this id, so its update is raised after every
                // write, even when the id does not change.
                OnBusinessObjectUpdated("CostContributionWeightedBy", this.CostContributionWeightedBy);
            }
        }

        /// <summary>
        /// Gets the job's cost contribution calculation weighted by.
        /// </summary>
        /// <value>The cost contribution weighted by.</value>
        [DatabaseColumn("CostContributionWeightedBy", System.Data.SqlDbType.NVarChar, 50, IsDatabaseColumn = false, UsePredefinedValues = true, IsNullAllowed = false, IsLocalized = true)]
        public string CostContributionWeightedBy
        {
            get
            {
                return System.Enum.GetName(typeof(ContributionWeightedBy), (ContributionWeightedBy)CostContributionWeightedById);
            }
            set
            {
                ContributionWeightedBy outValue;

                // A string that fails to parse is ignored and the id is kept. Enum.TryParse also
                // accepts numeric strings, so "1" parses, and so does a number with no matching
                // member.
                if (System.Enum.TryParse(value, out outValue))
                {
                    CostContributionWeightedById = (int)outValue;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether [is cost contribution weighted by current estimate].
        /// </summary>
        /// <value><c>true</c> if [is cost contribution weighted by current estimate]; otherwise, <c>false</c>.</value>
        public bool IsCostContributionWeightedByCurrentEstimate
        {
            get
            {
                // The ids are compared directly: 0 means estimate and 1 means budget. Any other id
                // makes both this and IsCostContributionWeightedByCurrentBudget false.
                return this.CostContributionWeightedById == 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [is cost contribution weighted by current budget].
        /// </summary>
        /// <value><c>true</c> if [is cost contribution weighted by current budget]; otherwise, <c>false</c>.</value>
        public bool IsCostContributionWeightedByCurrentBudget
        {
            get
            {
                return this.CostContributionWeightedById == 1;
            }
        }

        /// <summary>
        /// Gets or sets the identifier of the job's man-hour contribution calculation weighted by estimate or budget.
        /// </summary>
        /// <value>The man hour contribution weighted by identifier.</value>
        [DatabaseColumn("ManHourContributionWeightedById", System.Data.SqlDbType.Int, 4, IsEnumeration = true)]
        public int ManHourContributionWeightedById
        {
            get
            {
                return GetColumnInt("ManHourContributionWeightedById");
            }
            set
            {
                // The derived name is refreshed for listeners after every write to the id.
                SetColumnValueDirect("ManHourContributionWeightedById", value);

                OnBusinessObjectUpdated("ManHourContributionWeightedBy", this.ManHourContributionWeightedBy);
            }
        }

        /// <summary>
        /// Gets the job's producetion contribution calculation weighted by estimate or budget.
        /// </summary>
        /// <value>The man hour contribution weighted by.</value>
        [DatabaseColumn("ManHourContributionWeightedBy", System.Data.SqlDbType.NVarChar, 50, IsDatabaseColumn = false, UsePredefinedValues = true, IsNullAllowed = false, IsLocalized = true)]
        public string ManHourContributionWeightedBy
        {
            get
            {
                return System.Enum.GetName(typeof(ContributionWeightedBy), (ContributionWeightedBy)this.ManHourContributionWeightedById);
            }
            set
            {
                ContributionWeightedBy outValue;

                // A value that fails to parse leaves the id unchanged, and no update is raised.
                if (System.Enum.TryParse(value, out outValue))
                {
                    this.ManHourContributionWeightedById = (int)outValue;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether [is man hour contribution weighted by current estimate] or budget.
        /// </summary>
        /// <value><c>true</c> if [is man hour contribution weighted by current estimate]; otherwise, <c>false</c>.</value>
        public bool IsManHourContributionWeightedByCurrentEstimate
        {
            get
            {
                // Only id 0 counts here and only id 1 counts for budget. Any other id makes both
                // false.
                return this.ManHourContributionWeightedById == 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [is man hour contribution weighted by current budget].
        /// </summary>
        /// <value><c>true</c> if [is man hour contribution weighted by current budget]; otherwise, <c>false</c>.</value>
        public bool IsManHourContributionWeightedByCurrentBudget
        {
            get
            {
                return this.ManHourContributionWeightedById == 1;
            }
        }

        /// <summary>
        /// Gets or sets a Value indicating whether to exclude maintenance from 'PlannedManHours' 
        /// </summary>
        /// <value><c>true</c> If the maintenance should be excluded ; otherwise, <c>false</c>.</value>
        [DatabaseColumn("ExcludeMaintenanceFromPlannedManHours", System.Data.SqlDbType.Bit, 1)]
        public bool ExcludeMaintenanceFromPlannedManHours
        {
            get
            {
                return GetColumnBool("ExcludeMaintenanceFromPlannedManHours");
            }
            set
            {
                SetColumnValueDirect("ExcludeMaintenanceFromPlannedManHours", value);
            }
        }

        /// <summary>
        /// Gets or sets a Value indicating whether man hours roll up by summation.
        /// </summary>
        /// <value><c>true</c> check man hour rollup by summation; otherwise, <c>false</c>.</value>
        [DatabaseColumn("IsManHourRollUpBySummation", System.Data.SqlDbType.Bit, 1)]
        public bool IsManHourRollUpBySummation
        {
            get
            {
                return GetColumnBool("IsManHourRollUpBySummation");
            }
            set
            {
                SetColumnValueDirect("IsManHourRollUpBySummation", value);
            }
        }

        /// <summary>
        /// Gets or sets the optional customer tag unique identifier.
        /// </summary>
        /// <value>The optional customer tag unique identifier.</value>
        [DatabaseColumn("OptCustomerTagUID", System.Data.SqlDbType.UniqueIdentifier, 16, UseLibraryJobInPickRegister = true, IsCaptionDynamic = true, FactoryName = "TalvoNix.JobServices.UserTagFactory", HumanReadableIndex = 37, IsDisplayedInLookUpEdit = false)]
        public Guid OptCustomerTagUID
        {
            get
            {
                return GetColumnGuid("OptCustomerTagUID");
            }
            set
            {
                SetColumnValueDirect("OptCustomerTagUID", this.ConvertGuid(value));
            }
        }

        /// <summary>
        /// Gets or sets the optional estimator tag unique identifier.
        /// </summary>
        /// <value>The optional estimator tag unique identifier.</value>
        [DatabaseColumn("OptEstimatorTagUID", System.Data.SqlDbType.UniqueIdentifier, 16, UseLibraryJobInPickRegister = true, IsCaptionDynamic = true, FactoryName = "TalvoNix.JobServices.UserTagFactory", HumanReadableIndex = 44, IsDisplayedInLookUpEdit = false)]
        public Guid OptEstimatorTagUID
        {
            get
            {
                return GetColumnGuid("OptEstimatorTagUID");
            }
            set
            {
                SetColumnValueDirect("OptEstimatorTagUID", this.ConvertGuid(value));
            }
        }

        /// <summary>
        /// Gets or sets the optional district office tag unique identifier.
        /// </summary>
        /// <value>The optional district office tag unique identifier.</value>
        [DatabaseColumn("OptDistrictOfficeTagUID", System.Data.SqlDbType.UniqueIdentifier, 16, UseLibraryJobInPickRegister = true, IsCaptionDynamic = true, FactoryName = "TalvoNix.JobServices.UserTagFactory", HumanReadableIndex = 45, IsDisplayedInLookUpEdit = false)]
        public Guid OptDistrictOfficeTagUID
        {
            get
            {
                return GetColumnGuid("OptDistrictOfficeTagUID");
            }
            set
            {
                SetColumnValueDirect("OptDistrictOfficeTagUID", this.ConvertGuid(value));
            }
        }

        /// <summary>
        /// Gets or sets the optional sales office tag unique identifier.
        /// </summary>
        /// <value>The optional sales office tag unique identifier.</value>
        [DatabaseColumn("OptSalesOfficeTagUID", System.Data.SqlDbType.UniqueIdentifier, 16, UseLibraryJobInPickRegister = true, IsCaptionDynamic = true, FactoryName = "TalvoNix.JobServices.UserTagFactory", HumanReadableIndex = 46, IsDisplayedInLookUpEdit = false)]
        public Guid OptSalesOfficeTagUID
        {
            get
            {
                return GetColumnGuid("OptSalesOfficeTagUID");
            }
            set
            {
                SetColumnValueDirect("OptSalesOfficeTagUID", this.ConvertGuid(value));
            }
        }

        /// <summary>
        /// Gets or sets the optional job status tag unique identifier.
        /// </summary>
        /// <value>The optional job status tag unique identifier.</value>
        [DatabaseColumn("OptJobStatusTagUID", System.Data.SqlDbType.UniqueIdentifier, 16, UseLibraryJobInPickRegister = true, IsCaptionDynamic = true, FactoryName = "TalvoNix.JobServices.UserTagFactory", HumanReadableIndex = 47, IsDisplayedInLookUpEdit = false)]
        public Guid OptJobStatusTagUID
        {
            get
            {
                return GetColumnGuid("OptJobStatusTagUID");
            }
            set
            {
                SetColumnValueDirect("OptJobStatusTagUID", this.ConvertGuid(value));
            }
        }

        /// <summary>
        /// Gets or sets the optional new2 tag unique identifier.
        /// </summary>
        /// <value>The optional new2 tag unique identifier.</value>
        [DatabaseColumn("OptNew2TagUID", System.Data.SqlDbType.UniqueIdentifier, 16, UseLibraryJobInPickRegister = true, IsCaptionDynamic = true, FactoryName = "TalvoNix.JobServices.UserTagFactory", HumanReadableIndex = 48, IsDisplayedInLookUpEdit = false)]
        public Guid OptNew2TagUID
        {
            get
            {
                return GetColumnGuid("OptNew2TagUID");
            }
            set
            {
                SetColumnValueDirect("OptNew2TagUID", this.ConvertGuid(value));
            }
        }

        /// <summary>
        /// Gets or sets the optional bid type tag unique identifier.
        /// </summary>
        /// <value>The optional bid type tag unique identifier.</value>
        [DatabaseColumn("OptBidTypeTagUID", System.Data.SqlDbType.UniqueIdentifier, 16, UseLibraryJobInPickRegister = true, IsCaptionDynamic = true, FactoryName = "TalvoNix.JobServices.UserTagFactory", HumanReadableIndex = 49, IsDisplayedInLookUpEdit = false)]
        public Guid OptBidTypeTagUID
        {
            get
            {
                return GetColumnGuid("OptBidTypeTagUID");
            }
            set
            {
                SetColumnValueDirect("OptBidTypeTagUID", this.ConvertGuid(value));
            }
        }

        /// <summary>
        /// Gets or sets an optional plant.
        /// </summary>
        /// <value>The optional plant.</value>
        [DatabaseColumn("OptPlant", System.Data.SqlDbType.NVarChar, 200, HumanReadableIndex = 38, IsCaptionDynamic = true, IsDisplayedInLookUpEdit = false)]
        public string OptPlant
        {
            get
            {
                return GetColumnString("OptPlant");
            }
            set
            {
                SetColumnValueDirect("OptPlant", value);
            }
        }
    }
}
