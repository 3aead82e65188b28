/*
 * Builds the single factory for AlternateOverridePayItem objects, each of which ties a PayItem to
 * an Alternate. Initialize must run before use: it registers the table and exposes a chosen set of
 * PayItemFactory columns as virtual columns, read through the wrapped Item. The constructor gives
 * the base class two delegates: one rebuilds an object from stored column values, and the other
 * creates one from a job, an alternate and a pay item.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TalvoNix.JobServices;

namespace TalvoNix.PayItemServices.Alternates
{
    public class AlternateOverridePayItemFactory : AlternateOverrideItemFactory<PayItem, AlternateOverridePayItem>
    {
        #region Singleton Methods

        public static void Initialize()
        {
            mInstance.Init(new AlternateOverridePayItem(), "AlternateOverridePayItems");

            // Keeps only the PayItem's ID column, its alternate-scenario price columns, its
            // competitor columns and its top-level-category columns; cloud deployments also get
            // the budget columns below.
            List<String> virtualColumns = PayItemFactory.GetFactory().ColumnNames.Where(x => x == "PayItemID" || PayItem.IsAlternateScenarioPriceColumn(x) || PayItem.IsCompetitorPayItemColumn(x) || x.StartsWith("_TopLevelCategory")).ToList();
            if (UtilityServices.Configuration.AppConfiguration.Instance.IsCloudDeployment)
            {
                virtualColumns.AddRange(CostItemServices.CostItemFactory.GetFactory().OriginalBudgetColumnNames);
                virtualColumns.AddRange(CostItemServices.CostItemFactory.GetFactory().CurrentBudgetColumnNames);
                virtualColumns.Add("OriginalBudgetTotalPrice");
                virtualColumns.Add("CurrentBudgetTotalPrice");
            }
            // The selector yields the wrapped PayItem for override items and null for any other
            // object, so virtual column values are read from the pay item.
            mInstance.AddVirtualColumns(PayItemFactory.GetFactory(),
                x => ((x is AlternateOverridePayItem) ? ((AlternateOverridePayItem)x).Item
                                                    : null), virtualColumns.ToArray());
        }

        protected AlternateOverridePayItemFactory()
        {
            InitAlternateOverrideItemFactory(PayItemFactory.GetFactory(),
                    (Job job, Object[] values) =>
                    {
                        return new AlternateOverridePayItem(job, values, this);
                    },
                    (Job job, Alternate alternate, PayItem payItem, BusinessObjectFactory factory) =>
                    {
                        return new AlternateOverridePayItem(job, alternate, payItem, (AlternateOverridePayItemFactory)factory);
                    });
        }

        public static AlternateOverridePayItemFactory GetFactory()
        {
            return mInstance;
        }

        /// <summary>
        /// Eager static field, so the instance exists before Initialize is called.
        /// </summary>
        private readonly static AlternateOverridePayItemFactory mInstance = new AlternateOverridePayItemFactory();

        #endregion
    }
}
