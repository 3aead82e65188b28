/*
 * Describes one benchmark data point and builds or parses the string key that identifies it. The
 * key is one type letter followed by a job id for as-built and as-estimated points, or by the
 * benchmarked object's UID for average and current points. ParseDataPointKey and
 * GetJobIdFromDataPointKey both just strip the first character, so for average and current keys
 * the "job id" they return is the UID text.
 */
using System;
using System.Collections.Generic;

namespace TalvoNix.JobServices.BenchmarkServices {
    [Serializable]
    public class BenchmarkDataPointInfo {
        /// <summary>
        /// NonSerialized keeps Tag out of serialized copies, so it comes back null after
        /// deserialization.
        /// </summary>
        [NonSerialized]
        public object Tag;
        public string DataPointKey = null;
        public Guid BenchmarkedObjectUID = Guid.Empty;
        public BenchmarkDataPointType DataPointType;
        public DateTime DateAverage = DateTime.MinValue;
        public double ManHours = 0;
        public double PrimaryQuantity = 0;
        public double SecondaryQuantity = 0;
        public double TotalCost = 0;
        public double UnitCost = 0;
        public double SecondaryUnitCost = 0;
        public Dictionary<string, object> JobColumnValues = new Dictionary<string, object>();

        public BenchmarkDataPointInfo() { }

        public static string CreateDataPointKey(BenchmarkDataPointInfo info, string jobId) {
            // The prefix is picked by the enum's integer value, so this array's order must match
            // BenchmarkDataPointType's numbering and the letters ParseDataPointKey tests for.
            string[] keyPrefixes = { "B", "E", "A", "C" };

            if (info.DataPointType == BenchmarkDataPointType.AsEstimated || info.DataPointType == BenchmarkDataPointType.AsBuilt) {
                return string.Format("{0}{1}", keyPrefixes[(int)info.DataPointType], jobId);
            } else if (info.DataPointType == BenchmarkDataPointType.Average || info.DataPointType == BenchmarkDataPointType.Current) {
                //Average & Current should be last
                return string.Format("{0}{1}", keyPrefixes[(int)info.DataPointType], info.BenchmarkedObjectUID);
            }

            // Any other type value gets no key.
            return null;
        }

        public static void ParseDataPointKey(string dataPointKey, out string jobId, out BenchmarkDataPointType type) {
            // With a null or empty key both outputs keep these defaults: null and AsEstimated.
            jobId = null;
            type = BenchmarkDataPointType.AsEstimated;
            if (!String.IsNullOrEmpty(dataPointKey)) {
                // An unrecognized first letter leaves type at AsEstimated, but jobId is still
                // taken from the rest; "X42" yields AsEstimated and "42".
                char typeCh = dataPointKey[0];
                if (typeCh == 'B') {
                    type = BenchmarkDataPointType.AsBuilt;
                }
                if (typeCh == 'E') {
                    type = BenchmarkDataPointType.AsEstimated;
                }
                if (typeCh == 'A') {
                    type = BenchmarkDataPointType.Average;
                }
                if (typeCh == 'C') {
                    type = BenchmarkDataPointType.Current;
                }

                jobId = dataPointKey.Substring(1);
            }
        }

        public static string GetJobIdFromDataPointKey(string dataPointKey) {
            string retVal = null;
            if (!String.IsNullOrEmpty(dataPointKey)) {
                // The type letter is dropped without being checked.
                retVal = dataPointKey.Substring(1);
            }
            return retVal;
        }
    }
}
