/*
 * Singleton factory that creates, looks up and upgrades payment method rows. Initialize registers
 * a PaymentMethod prototype under the table name and pairs each fixed type name with its display
 * text. Lookups by name go through GetCommand, keyed on the TypeName column, while new objects
 * come from CreateCommand, which builds a PaymentMethod carrying the requested name. UpgradeData
 * renames older stored names and adds a missing Time & Expenses row, so the three named getters
 * can find their rows.
 */
using System;
using System.Data;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices;
using Configuration = TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.PayItemServices
{
    public class PaymentMethodFactory : BusinessObjectFactory, IStaticFactory, IBareBonesFactory, ILockedFactory
    {
        public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.PayItemServices.PaymentMethodFactory";
        #region Construction
        public static void Initialize()
        {
            mInstance.Init(new PaymentMethod(), "PaymentMethod");
            // Each stored name is immediately followed by its display text, so adding a type means
            // adding two entries in that order: name, then UIContent string.
            mInstance.AddLocalizedColumnValues("TypeName", new string[] {PaymentMethod.FixedFinalPayTypeName, 
                                                                            UIContent.PaymentMethodTypeFixedFinalPrice,
                                                                            PaymentMethod.TimeAndExpensesTypeName,
                                                                            UIContent.PaymentMethodTypeTimeAndExpenses,
                                                                            PaymentMethod.UnitCostTypeName,
                                                                            UIContent.PaymentMethodTypeUnitPrice});
        }


        private PaymentMethodFactory()
        { }

        public static PaymentMethodFactory GetFactory()
        { return mInstance; }

        /// <summary>
        /// Built by the static field initializer, so GetFactory and Initialize both act on this one
        /// instance; the private constructor keeps it the only one.
        /// </summary>
        private static readonly PaymentMethodFactory mInstance = new PaymentMethodFactory();
        #endregion

        #region Object Creation
        protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
        { return new PaymentMethod(job, columnValues, this); }
        #endregion

        #region Overridden Public Methods
        protected override BusinessObject CreateDefaultBusinessObject(TalvoNix.JobServices.Job job)
        { return CreatePaymentMethod(job, ""); }
        #endregion

        #region Basic Services
        public PaymentMethod CreatePaymentMethod(Job job, string paymentMethodName)
        {
            // The same name goes into both the create and the get command, so the object built and
            // the lookup that identifies it share the TypeName key.
            return (PaymentMethod)CreateBusinessObject(job, new CreateCommand(job, paymentMethodName), new GetCommand(paymentMethodName));
        }

        public PaymentMethod GetPaymentMethod(Job job, string paymentMethodName)
        { return (PaymentMethod)GetBusinessObject(job, new GetCommand(paymentMethodName)); }

        public PaymentMethod GetUnitCostPaymentMethod(Job job)
        { return GetPaymentMethod(job, PaymentMethod.UnitCostTypeName); }

        public PaymentMethod GetFixedFinalPayPaymentMethod(Job job)
        { return GetPaymentMethod(job, PaymentMethod.FixedFinalPayTypeName); }

        public PaymentMethod GetTimeAndExpensesPaymentMethod(Job job)
        { return GetPaymentMethod(job, PaymentMethod.TimeAndExpensesTypeName); }

        /// <summary>
        /// Overload by UID; the string overload above matches on TypeName instead.
        /// </summary>
        public PaymentMethod GetPaymentMethod(Job job, Guid UID)
        { return (PaymentMethod)GetBusinessObject(job, UID); }

        public PaymentMethod[] GetPaymentMethods(Job job)
        { return (PaymentMethod[])GetBusinessObjects(job).ToArray(typeof(PaymentMethod)); }
        #endregion

        #region Business Object Class Delegation
        protected override void UpgradeData(Job job, string originalVersionNumber, bool isInternalRelease, DataTable table)
        {
            // Renames rows older than the first threshold: "Fixed Final Pay Item" becomes Fixed
            // Final Price and "Unit Cost" becomes Unit Price; any other name, including Time &
            // Expenses, is left as it is.
            if (Configuration.BidBuildVersion.IsVersionOlder(originalVersionNumber, "2004.1"))
            {
                foreach (DataRow row in table.Rows)
                {
                    // Only rows still live in the table are read and renamed; detached and deleted
                    // rows are passed over.
                    if (row.RowState != DataRowState.Detached && row.RowState != DataRowState.Deleted)
                    {
                        string paymentTypeName = DataAccessManager.GetSafeDbString(row["TypeName"]);
                        if (paymentTypeName == "Fixed Final Pay Item")
                            row["TypeName"] = PaymentMethod.FixedFinalPayTypeName;
                        else if (paymentTypeName == "Unit Cost")
                            row["TypeName"] = PaymentMethod.UnitCostTypeName;
                    }
                }
            }

            // Both checks can apply to one table: for data older than both thresholds the renames
            // run first, then this step adds a Time & Expenses row only when none already has that
            // name, so running the upgrade again does not duplicate it.
            if (Configuration.BidBuildVersion.IsVersionOlder(originalVersionNumber, "2004.3"))
            {
                if (table.Select(String.Format("TypeName = '{0}'", PaymentMethod.TimeAndExpensesTypeName)).Length == 0) 
                {
                    DataRow row = table.NewRow();
                    
                    // Only UID and TypeName are filled in; a fresh Guid gives the added row its
                    // own identity, distinct from existing rows.
                    row["UID"] = Guid.NewGuid();
                    row["TypeName"] = PaymentMethod.TimeAndExpensesTypeName;

                    table.Rows.Add(row);
                }
            }
        }
        #endregion

        #region GetBusinessObjectCommand
        protected class GetCommand : BusinessObjectFactory.GetBusinessObjectCommand
        {
            /// <summary>
            /// mColumnValues is inherited from the base command; setting only TypeName makes the
            /// lookup match on the name alone.
            /// </summary>
            public GetCommand(string paymentMethodName)
            { mColumnValues["TypeName"] = paymentMethodName; }
        }
        #endregion

        #region CreateBusinessObjectCommand
        protected class CreateCommand : CreateBusinessObjectCommand
        {
            private Job mJob;
            private string mPaymentMethodName;

            public CreateCommand(Job job, string paymentMethodName)
            {
                mJob = job;
                mPaymentMethodName = paymentMethodName;
            }

            protected Job GetJob()
            { return mJob; }

            protected string GetPaymentMethodName()
            { return mPaymentMethodName; }

            /// <summary>
            /// Uses the job captured at construction, and casts the factory, so it must be given a
            /// PaymentMethodFactory or the cast throws InvalidCastException.
            /// </summary>
            public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
            { return new PaymentMethod(mJob, (PaymentMethodFactory)factory, mPaymentMethodName); }
        }
        #endregion
    }
}
