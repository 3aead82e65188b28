/*
 * Represents one payment method row whose TypeName column holds one of three fixed names. The Is*
 * properties classify a method by comparing that stored name with the constants, and
 * GetLikeInstance maps a method onto the matching row of another job through PaymentMethodFactory,
 * which also supplies both construction paths: from a name or from loaded column values.
 */
using System;
using System.Data;
using TalvoNix.JobServices;
using TalvoNix.UserInterface;

namespace TalvoNix.PayItemServices
{
    [Serializable]
    public class PaymentMethod : BusinessObject
    {
        /// <summary>
        /// These are the stored, unlocalized names; the factory pairs each with UIContent display
        /// text, so changing one also changes which existing rows the Is* checks and name lookups
        /// match.
        /// </summary>
        public static readonly string UnitCostTypeName = "Unit Price";
        public static readonly string FixedFinalPayTypeName = "Fixed Final Price";
        public static readonly string TimeAndExpensesTypeName = "Time & Expenses";

        #region Construction
        protected internal PaymentMethod()
        { }

        protected internal PaymentMethod(Job job, PaymentMethodFactory factory, string paymentMethodName)
            : base(job, factory)
        {
            SetColumnValueDirect("TypeName", paymentMethodName);
        }

        protected internal PaymentMethod(Job job, object[] columnValues, PaymentMethodFactory factory)
            : base(job, columnValues, factory)
        { }
        #endregion

        #region Drawing
        public override System.Type GetRecordDialogType()
        { return null; }
        #endregion

        #region Data
        [DatabaseColumn("TypeName", SqlDbType.NVarChar, 50, HumanReadableIndex = 0f, IsDisplayField = true, IsUnique = true, IsLocalized = true)]
        public string TypeName
        {
            get { return GetColumnString("TypeName"); }
            set { SetColumnValueDirect("TypeName", value); }
        }

        /// <summary>
        /// Exact, case-sensitive comparison with the stored name, so a row whose name differs in
        /// any character counts as none of the three types.
        /// </summary>
        public bool IsUnitCost
        {
            get { return TypeName == UnitCostTypeName; }
        }
        
        public bool IsFixedFinalPay
        {
            get { return TypeName == FixedFinalPayTypeName; }
        }
        
        public bool IsTimeAndExpenses
        {
            get { return TypeName == TimeAndExpensesTypeName; }
        }

        public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
        {
            PaymentMethod retValue = null;
            if (!IsDeleted)
            {
                // Matches by TypeName rather than UID, so the counterpart in the other job is
                // found as long as it carries the same name; a deleted method yields null instead.
                retValue = ((PaymentMethodFactory) this.mFactory).GetPaymentMethod(job, this.TypeName);
            }
            return retValue;
        }
        #endregion
    }
}
