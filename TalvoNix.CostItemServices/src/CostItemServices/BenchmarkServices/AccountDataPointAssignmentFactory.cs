/*
 * Holds the one shared factory for account data point assignments. Initialize sets it up with a
 * blank BenchmarkDataPointAssignment and the name "AccountDataPointAssignments".
 */
using TalvoNix.JobServices;
using TalvoNix.JobServices.BenchmarkServices;


namespace TalvoNix.CostItemServices.BenchmarkServices
{
    public class AccountDataPointAssignmentFactory : BenchmarkDataPointAssignmentFactory
    {
        private static readonly AccountDataPointAssignmentFactory mInstance = new AccountDataPointAssignmentFactory();
        
        private AccountDataPointAssignmentFactory()
        {
        }

        public static void Initialize()
        {
            mInstance.Init( new BenchmarkDataPointAssignment(),
                "AccountDataPointAssignments" );
        }

        public static AccountDataPointAssignmentFactory GetFactory()
        {
            return mInstance;
        }

        /// <summary>
        /// Points back to the shared account benchmark factory, which in turn names this class as
        /// its assignment factory.
        /// </summary>
        public override BenchmarkFactory GetBenchmarkFactory()
        {
            return AccountBenchmarkFactory.GetFactory();
        }
    }
}
