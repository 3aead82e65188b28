/*
 * Holds the benchmark data points of one set, split by kind: arrays for as-built and as-estimated
 * points and a single point each for average and current. The constructor stores the given
 * references as they are, without copying the arrays.
 */
namespace TalvoNix.JobServices.BenchmarkServices {
    public class BenchmarkDataPointSet {
        public BenchmarkDataPoint[] AsBuilt;
        public BenchmarkDataPoint[] AsEstimated;
        public BenchmarkDataPoint Average;
        public BenchmarkDataPoint Current;

        public BenchmarkDataPointSet(BenchmarkDataPoint[] asBuilt, BenchmarkDataPoint[] asEstimated, BenchmarkDataPoint average, BenchmarkDataPoint current) {
            AsBuilt = asBuilt;
            AsEstimated = asEstimated;
            Average = average;
            Current = current;
        }
    }

}
