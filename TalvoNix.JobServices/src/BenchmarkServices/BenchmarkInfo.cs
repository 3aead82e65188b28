using System;

namespace TalvoNix.JobServices.BenchmarkServices {
    /// <summary>
    /// Per-object statistics, passed between sources and the factory. Zero means no data, and the
    /// NumberOf*DataPoints counts tell a real zero apart from an empty side.
    /// </summary>
    [Serializable]
    public class BenchmarkInfo {
        public Guid BenchmarkedObjectUID;
        public int NumberOfDataPoints = 0;
        /// <summary>
        /// Used as the weight when combining weighted averages, so leaving it at 0 makes the
        /// weighted result 0.
        /// </summary>
        public double Quantity = 0;

        //Man Hours
        public double ManHoursPerUnitLow = 0;
        public double ManHoursPerUnitHigh = 0;
        public double ManHoursPerUnitAverage = 0;
        public double ManHoursPerUnitStdDev = 0;

        //Units
        public double UnitsPerManHourLow = 0;
        public double UnitsPerManHourHigh = 0;
        public double UnitsPerManHourAverage = 0;
        public double UnitsPerManHourStdDev = 0;

        //Unit Cost
        public double UnitCostLow = 0;
        public double UnitCostHigh = 0;
        public double UnitCostAverage = 0;
        public double UnitCostStdDev = 0;

        //Hour Data Points: When caculating the combined averages, we need to know how many we really have
        public int NumberOfHourDataPoints = 0;

        //Cost Data Points: When caculating the combined averages, we need to know how many we really have
        public int NumberOfCostDataPoints = 0;

        //Store Unweighted Averages as well so we can keep them
        public double ManHoursPerUnitAverageUnweighted = 0;
        public double UnitsPerManHourAverageUnweighted = 0;
        public double UnitCostAverageUnweighted = 0;
    }
}
