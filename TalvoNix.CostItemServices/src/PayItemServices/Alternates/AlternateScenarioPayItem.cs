/*
 * A persisted row holding the total price of one PayItem within one AlternateScenario, keyed by
 * the scenario's UID and the pay item's UID. AlternateScenarioFactory counts a scenario as priced
 * when any of its rows has a nonzero TotalPrice. The currency of that price comes from the pay
 * item.
 */
using System;

using TalvoNix.JobServices;

namespace TalvoNix.PayItemServices.Alternates
{
    [Serializable]
    public class AlternateScenarioPayItem : BusinessObject
    {
        #region Column Names

        public const String kAlternateScenarioUID = "AlternateScenarioUID";
        public const String kPayItemUID = "PayItemUID";
        public const String kTotalPrice = "TotalPrice";

        #endregion

        #region Constructors

        protected internal AlternateScenarioPayItem()
        {
        }

        /// <summary>
        /// Sets only the two key columns; TotalPrice is not set here.
        /// </summary>
        protected internal AlternateScenarioPayItem(Job job, AlternateScenario scenario, PayItem payItem, AlternateScenarioPayItemFactory factory)
            : base(job, factory)
        {
            SetColumnValueDirect(kAlternateScenarioUID, scenario.UID);
            SetColumnValueDirect(kPayItemUID, payItem.UID);
        }

        protected internal AlternateScenarioPayItem(Job job, Object[] columnValues, AlternateScenarioPayItemFactory factory)
            : base(job, columnValues, factory)
        {
        }

        #endregion

        #region DB Columns/Properties

        /// <summary>
        /// Both key columns are marked IsOwner and name the factory of the type they refer to.
        /// </summary>
        [DatabaseColumn(kAlternateScenarioUID, System.Data.SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.PayItemServices.Alternates.AlternateScenarioFactory", IsOwner = true)]
        public Guid AlternateScenarioUID
        {
            get { return GetColumnGuid(kAlternateScenarioUID); }
            set { SetColumnValueDirect(kAlternateScenarioUID, value); }
        }

        [DatabaseColumn(kPayItemUID, System.Data.SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.PayItemServices.PayItemFactory", IsOwner = true)]
        public Guid PayItemUID
        {
            get { return GetColumnGuid(kPayItemUID); }
            set { SetColumnValueDirect(kPayItemUID, value); }
        }

        /// <summary>
        /// Stored as an 8-byte float and displayed as a currency value.
        /// </summary>
        [DatabaseColumn(kTotalPrice, System.Data.SqlDbType.Float, 8)]
        [ViewDependentColumn(kTotalPrice, ViewDependency.Currency)]
        public Double TotalPrice
        {
            get { return GetColumnDouble(kTotalPrice); }
            set { SetColumnValueDirect(kTotalPrice, value); }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Resolved through the factory on every read rather than held; the same applies to PayItem
        /// below.
        /// </summary>
        public AlternateScenario Scenario
        {
            get { return AlternateScenarioFactory.GetFactory().GetAlternateScenario(mJob, AlternateScenarioUID); }
        }

        public PayItem PayItem
        {
            get { return PayItemFactory.GetFactory().GetPayItem(mJob, PayItemUID); }
        }

        /// <summary>
        /// The price uses the pay item's currency, fetched through the PayItem property on each
        /// read.
        /// </summary>
        public override BusinessObject DefaultCurrencyProvider
        {
            get { return PayItem; }
        }

        #endregion
    }
}
