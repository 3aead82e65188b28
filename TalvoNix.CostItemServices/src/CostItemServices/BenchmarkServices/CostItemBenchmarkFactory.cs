/*
 * Singleton factory that ties cost-item benchmarks to the generic benchmark code. Its overrides
 * return the cost item, data point and data point assignment factories and the CostItem object
 * type, so base code can reach them. Initialize binds the shared instance to a prototype Benchmark
 * and the CostItemBenchmarks name. When older data is loaded, UpgradeData may clear LastUpdated,
 * and UpgradedColumnNames pairs BenchmarkedObjectUID with CostItemUID.
 */
namespace TalvoNix.CostItemServices.BenchmarkServices
{
    using System;
    using System.Collections;
    using System.Data;

    using JobServices;
    using JobServices.BenchmarkServices;

    using DataAccess;

    using UtilityServices.Configuration;

    public class CostItemBenchmarkFactory : BenchmarkFactory, ILockedFactory
    {
        public static void Initialize()
        {
            mInstance.Init(new Benchmark(), "CostItemBenchmarks");
        }

        private CostItemBenchmarkFactory()
        {
        }

        /// <summary>
        /// Created eagerly with the class; the private constructor keeps it the only instance that
        /// GetFactory hands out.
        /// </summary>
        private static readonly CostItemBenchmarkFactory mInstance = new CostItemBenchmarkFactory();

        public static CostItemBenchmarkFactory GetFactory()
        {
            return mInstance;
        }

        public override BusinessObjectFactory GetBenchmarkedObjectFactory()
        {
            return CostItemFactory.GetFactory();
        }

        public override BenchmarkDataPointFactory GetDataPointFactory()
        {
            return CostItemDataPointFactory.GetFactory();
        }

        public override BenchmarkDataPointAssignmentFactory GetDataPointAssignmentFactory()
        {
            return CostItemDataPointAssignmentFactory.GetFactory();
        }
        
        public override BenchmarkObjectType GetBenchmarkObjectType()
        {
            return BenchmarkObjectType.CostItem;
        }

        public override BusinessObject GetBenchmarkedObject(Job job, Guid benchmarkedObjectUid)
        {
            return CostItemFactory.GetFactory().GetBusinessObject(job, benchmarkedObjectUid);
        }

        protected override void UpgradeData(Job job, string originalVersionNumber, bool isInternalRelease, DataTable table)
        {
            if (BidBuildVersion.IsVersionOlder(job.OriginalVersionNumber, "11.1.1.7"))
            {
                foreach (DataRow row in table.Rows)
                {
                    row["LastUpdated"] = DBNull.Value;
                }
            }
        }

        protected override Hashtable UpgradedColumnNames
        {
            get
            {
                // A new Hashtable is built on each get, so callers never share one mutable
                // instance across calls.
                return
                    new Hashtable
                    {
                        { "BenchmarkedObjectUID", "CostItemUID" }
                    };
            }
        }
    }
}
