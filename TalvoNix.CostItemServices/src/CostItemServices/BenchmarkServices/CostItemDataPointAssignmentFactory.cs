/*
 * Singleton factory for the assignments that link cost-item benchmarks to their data points.
 * Initialize binds the shared instance to a prototype BenchmarkDataPointAssignment and the
 * CostItemDataPointAssignments name. GetBenchmarkFactory points back at CostItemBenchmarkFactory,
 * and UpgradedColumnNames uses the same BenchmarkedObjectUID and CostItemUID pair as that factory.
 */
namespace TalvoNix.CostItemServices.BenchmarkServices
{
    using System.Collections;
    using JobServices.BenchmarkServices;
    using DataAccess;

    public class CostItemDataPointAssignmentFactory : BenchmarkDataPointAssignmentFactory
    {
        public static void Initialize()
        {
            mInstance.Init(new BenchmarkDataPointAssignment(), "CostItemDataPointAssignments");
        }

        private CostItemDataPointAssignmentFactory()
        {
        }

        /// <summary>
        /// Built once with the class; the private constructor keeps GetFactory returning this one
        /// instance.
        /// </summary>
        private static readonly CostItemDataPointAssignmentFactory mInstance = new CostItemDataPointAssignmentFactory();

        public static CostItemDataPointAssignmentFactory GetFactory()
        {
            return mInstance;
        }

        public override BenchmarkFactory GetBenchmarkFactory()
        {
            return CostItemBenchmarkFactory.GetFactory();
        }

        protected override Hashtable UpgradedColumnNames
        {
            get
            {
                return
                    new Hashtable
                    {
                        { "BenchmarkedObjectUID", "CostItemUID" }
                    };
            }
        }
    }
}
