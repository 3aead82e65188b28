/*
 * A copy of a set of job benchmark settings whose values are taken once from another
 * IBenchmarkJobSettings. Every property except IsBenchmarkAsBuilt and IsBenchmarkAsEstimated is
 * get-only and set only in the constructor. RefreshBenchmarksCallback uses this to switch one of
 * the two off in a copy without touching the caller's settings. The two job filters are the
 * source's own Filter objects, not clones.
 */
using TalvoNix.DataAccess;
using System;

namespace TalvoNix.JobServices.BenchmarkServices {
    [Serializable]
    public class BenchmarkJobSettings : IBenchmarkJobSettings {
        /// <summary>
        /// The source must not be null; every member is read from it.
        /// </summary>
        public BenchmarkJobSettings(IBenchmarkJobSettings source) {
            this.UID = source.UID;
            this.BenchmarkXAxisField = source.BenchmarkXAxisField;
            this.BenchmarkYAxisField = source.BenchmarkYAxisField;
            this.IsBenchmarkAsBuilt = source.IsBenchmarkAsBuilt;
            this.IsBenchmarkAsEstimated = source.IsBenchmarkAsEstimated;
            this.BenchmarkAsEstimatedJobFilter = source.BenchmarkAsEstimatedJobFilter;
            this.BenchmarkAsBuiltJobFilter = source.BenchmarkAsBuiltJobFilter;
            this.IsBenchmarkAverageWeighted = source.IsBenchmarkAverageWeighted;

            this.IsBenchmarkCostPerUnit = source.IsBenchmarkCostPerUnit;
            this.IsBenchmarkManHoursPerUnit = source.IsBenchmarkManHoursPerUnit;
            this.IsBenchmarkUnitsPerManHour = source.IsBenchmarkUnitsPerManHour;

            this.IsBenchmarkFlagStandardDeviation = source.IsBenchmarkFlagStandardDeviation;

            this.BenchmarkFlagPercentLow = source.BenchmarkFlagPercentLow;
            this.BenchmarkFlagPercentMed = source.BenchmarkFlagPercentMed;
            this.BenchmarkFlagPercentHigh = source.BenchmarkFlagPercentHigh;
            this.BenchmarkFlagStdDevLow = source.BenchmarkFlagStdDevLow;
            this.BenchmarkFlagStdDevMed = source.BenchmarkFlagStdDevMed;
            this.BenchmarkFlagStdDevHigh = source.BenchmarkFlagStdDevHigh;
            this.BenchmarkDataPointsMinimum = source.BenchmarkDataPointsMinimum;
        }

        public Guid UID {
            get;
        }

        public string BenchmarkXAxisField {
            get;
        }

        public string BenchmarkYAxisField {
            get;
        }

        /// <summary>
        /// Settable so a copy can be narrowed to as-built results only.
        /// </summary>
        public bool IsBenchmarkAsBuilt {
            get;
            set;
        }

        /// <summary>
        /// Settable so a copy can be narrowed to as-estimated results only.
        /// </summary>
        public bool IsBenchmarkAsEstimated {
            get;
            set;
        }

        public Filter BenchmarkAsEstimatedJobFilter {
            get;
        }

        public Filter BenchmarkAsBuiltJobFilter {
            get;
        }

        /// <summary>
        /// Chooses quantity weighting over data-point-count weighting when BenchmarkFactory merges
        /// averages from two sources.
        /// </summary>
        public bool IsBenchmarkAverageWeighted {
            get;
        }

        public bool IsBenchmarkCostPerUnit {
            get;
        }

        public bool IsBenchmarkManHoursPerUnit {
            get;
        }

        public bool IsBenchmarkUnitsPerManHour {
            get;
        }

        public bool IsBenchmarkFlagStandardDeviation {
            get;
        }

        public int BenchmarkFlagPercentLow {
            get;
        }

        public int BenchmarkFlagPercentMed {
            get;
        }

        public int BenchmarkFlagPercentHigh {
            get;
        }

        public double BenchmarkFlagStdDevLow {
            get;
        }

        public double BenchmarkFlagStdDevMed {
            get;
        }

        public double BenchmarkFlagStdDevHigh {
            get;
        }

        public int BenchmarkDataPointsMinimum {
            get;
        }
    }
}
