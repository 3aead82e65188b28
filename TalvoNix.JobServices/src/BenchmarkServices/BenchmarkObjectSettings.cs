/*
 * A read-only snapshot of one object's benchmark settings, taken from another
 * IBenchmarkObjectSettings. Each filter is replaced by the result of its Clone, and the key array
 * by a copy. Later changes to the source's filters or key array therefore do not reach the
 * background refresh that receives this snapshot. None of the properties has a setter.
 */
using TalvoNix.DataAccess;
using System;

namespace TalvoNix.JobServices.BenchmarkServices {
    [Serializable]
    public class BenchmarkObjectSettings : IBenchmarkObjectSettings {
        private Guid mBenchmarkedObjectUID;
        private string mMeasurementTypeName;
        private string mSecondaryMeasurementTypeName;
        private Filter mBenchmarkJobFilterAsEstimated;
        private Filter mBenchmarkJobFilterAsBuilt;
        private Filter mBenchmarkItemFilterAsEstimated;
        private Filter mBenchmarkItemFilterAsBuilt;
        private bool mIsBenchmarkIncludeAllDataPoints;
        private string[] mSpecificDataPointKeys;

        /// <summary>
        /// The source must not be null.
        /// </summary>
        public BenchmarkObjectSettings(IBenchmarkObjectSettings source) {
            mBenchmarkedObjectUID = source.BenchmarkedObjectUID;
            mMeasurementTypeName = source.MeasurementTypeName;
            mSecondaryMeasurementTypeName = source.SecondaryMeasurementTypeName;
            // The null-conditional call keeps a missing filter as null instead of throwing.
            mBenchmarkJobFilterAsEstimated = (Filter)source.BenchmarkJobFilterAsEstimated?.Clone();
            mBenchmarkJobFilterAsBuilt = (Filter)source.BenchmarkJobFilterAsBuilt?.Clone();
            mBenchmarkItemFilterAsEstimated = (Filter)source.BenchmarkItemFilterAsEstimated?.Clone();
            mBenchmarkItemFilterAsBuilt = (Filter)source.BenchmarkItemFilterAsBuilt?.Clone();
            mIsBenchmarkIncludeAllDataPoints = source.IsBenchmarkIncludeAllDataPoints;
            mSpecificDataPointKeys = source.SpecificDataPointKeys;
            // Array Clone is shallow, but the elements are immutable strings, so the copy cannot
            // be changed through the source's array.
            if (mSpecificDataPointKeys != null) {
                mSpecificDataPointKeys = (string[])mSpecificDataPointKeys.Clone();
            }
        }
        public Guid BenchmarkedObjectUID {
            get {
                return mBenchmarkedObjectUID;
            }
        }

        public string MeasurementTypeName {
            get {
                return mMeasurementTypeName;
            }
        }

        public string SecondaryMeasurementTypeName {
            get {
                return mSecondaryMeasurementTypeName;
            }
        }

        public Filter BenchmarkJobFilterAsEstimated {
            get {
                return mBenchmarkJobFilterAsEstimated;
            }
        }

        public Filter BenchmarkJobFilterAsBuilt {
            get {
                return mBenchmarkJobFilterAsBuilt;
            }
        }

        public Filter BenchmarkItemFilterAsEstimated {
            get {
                return mBenchmarkItemFilterAsEstimated;
            }
        }

        public Filter BenchmarkItemFilterAsBuilt {
            get {
                return mBenchmarkItemFilterAsBuilt;
            }
        }

        public bool IsBenchmarkIncludeAllDataPoints {
            get {
                return mIsBenchmarkIncludeAllDataPoints;
            }
        }

        public string[] SpecificDataPointKeys {
            get {
                return mSpecificDataPointKeys;
            }
        }
    }
}
