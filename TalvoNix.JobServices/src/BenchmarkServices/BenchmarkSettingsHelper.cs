/*
 * Gives the names of the benchmark data sources as constants and the field names offered for the X
 * and Y axes. Each Get call builds a new array, so a caller that changes the array it got does not
 * affect other callers.
 */
using TalvoNix.DataAccess;

namespace TalvoNix.JobServices.BenchmarkServices {
    public class BenchmarkSettingsHelper {
        /// <summary>The benchmark data sources a job can name (Job.BenchmarkDataSourceAsEstimated/AsBuilt).</summary>
        public static class DataSource {
            public const string DATA_WAREHOUSE = "Data Warehouse";
            public const string HD_DATA_WAREHOUSE = "HD Data Warehouse";
        }

        public static string[] GetXAxisFields() {
            return new[] {
                "Date",
                "PrimaryQuantity",
                "SecondaryQuantity",
                "PrimaryQuantityRatio",
                "SecondaryQuantityRatio"
            };
        }

        public static string[] GetYAxisFields() {
            return new[] { "UnitCost", "ManHoursPerUnit", "UnitsPerManHour", "SecondaryUnitCost", "ManHoursPerSecondaryUnit", "SecondaryUnitsPerManHour" };
        }
    }
}
