/*
 * Supplies the one shared benchmark factory for accounts and links it to its companion factories:
 * benchmarked objects come from AccountUtilizationFactory, data points from
 * AccountDataPointFactory and assignments from AccountDataPointAssignmentFactory, each reached
 * through its own GetFactory. The instance exists from type load, but Init runs only when
 * Initialize is called.
 */
using System;

using TalvoNix.JobServices;
using TalvoNix.JobServices.BenchmarkServices;


namespace TalvoNix.CostItemServices.BenchmarkServices
{
    public class AccountBenchmarkFactory : BenchmarkFactory, ILockedFactory
    {
        private static readonly AccountBenchmarkFactory mInstance = new AccountBenchmarkFactory();

        /// <summary>
        /// Private so the instance returned by GetFactory stays the only one.
        /// </summary>
        private AccountBenchmarkFactory()
        {
        }

        public static void Initialize()
        {
            mInstance.Init(new Benchmark(), "AccountBenchmarks");
        }

        public static AccountBenchmarkFactory GetFactory()
        {
            return mInstance;
        }

        public override BusinessObject GetBenchmarkedObject(
            Job job, Guid benchmarkedObjectUid)
        {
            // Looks up, within the given job, the account utilization object whose AccountUID
            // field matches the given uid.
            return AccountUtilizationFactory.GetFactory().GetBusinessObject(
                job,
                "AccountUID",
                benchmarkedObjectUid);
        }

        public override BusinessObjectFactory GetBenchmarkedObjectFactory()
        {
            return AccountUtilizationFactory.GetFactory();
        }

        public override BenchmarkDataPointFactory GetDataPointFactory()
        {
            return AccountDataPointFactory.GetFactory();
        }

        public override BenchmarkDataPointAssignmentFactory
            GetDataPointAssignmentFactory()
        {
            return AccountDataPointAssignmentFactory.GetFactory();
        }

        public override BenchmarkObjectType GetBenchmarkObjectType()
        {
            // Account benchmarks report themselves as the cost item kind of benchmark object.
            return BenchmarkObjectType.CostItem;
        }
    }
}
