/*
 * Singleton factory for cost-item benchmark data points. Initialize binds the instance to a
 * prototype BenchmarkDataPoint and the CostItemDataPoints name and runs the base setup. It then
 * asks the cost item factory to add its localized benchmark values. CurrentDataPointFields names
 * the four cost item fields that data points track.
 */
namespace TalvoNix.CostItemServices.BenchmarkServices
{
    using JobServices;
    using JobServices.BenchmarkServices;

    public class CostItemDataPointFactory : BenchmarkDataPointFactory, ILockedFactory
    {
        public static void Initialize()
        {
            mInstance.Init(new BenchmarkDataPoint(), "CostItemDataPoints");
            InitializeBase(mInstance);

            // Need to resolve the localized benchmark values for the cost item because the benchmark values are static items (statically stored)
            CostItemFactory.GetFactory().AddLocalizedBenchmarkValues();
        }

        private static readonly CostItemDataPointFactory mInstance = new CostItemDataPointFactory();

        public static CostItemDataPointFactory GetFactory()
        {
            return mInstance;
        }

        /// <summary>
        /// Returns the same benchmark factory that CostItemDataPointAssignmentFactory links to.
        /// </summary>
        protected override BenchmarkFactory GetBenchmarkFactory()
        {
            return CostItemBenchmarkFactory.GetFactory();
        }

        public override string[] CurrentDataPointFields
        {
            get { return new[] { "ManHoursFactored", "TakeOffQuantity", "SecondaryQuantity", "TotalCost" };  }
        }
    }
}
