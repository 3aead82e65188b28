/*
 * Holds the one shared factory for account benchmark data points. Initialize runs three steps in
 * order: Init with a blank BenchmarkDataPoint and the name "AccountDataPoints", then
 * InitializeBase on the same instance, then a call asking AccountUtilizationFactory to add its
 * localized benchmark values.
 */
using TalvoNix.JobServices;
using TalvoNix.JobServices.BenchmarkServices;

namespace TalvoNix.CostItemServices.BenchmarkServices
{
    public class AccountDataPointFactory : BenchmarkDataPointFactory,
        ILockedFactory
    {
        private static readonly AccountDataPointFactory mInstance
            = new AccountDataPointFactory();
        
        public static void Initialize()
        {
            mInstance.Init(new BenchmarkDataPoint(),
                "AccountDataPoints");
            InitializeBase(mInstance);

            AccountUtilizationFactory.GetFactory().AddLocalizedBenchmarkValues();
        }

        public static AccountDataPointFactory GetFactory()
        {
            return mInstance;
        }

        protected override BenchmarkFactory GetBenchmarkFactory()
        {
            return AccountBenchmarkFactory.GetFactory();
        }

        /// <summary>
        /// Names the four fields read as a data point's current values; a new array is built on
        /// each read, so changing it does not affect later reads.
        /// </summary>
        public override string[] CurrentDataPointFields
        {
            get
            {
                return new string[] 
                { 
                    "ManHours", 
                    "Quantity", 
                    "SecondaryQuantity",
                    "TotalCost"
                };
            }
        }
    }
}
