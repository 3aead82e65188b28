/*
 * Holds one transfer report: the inherited title, overall row and detail, plus four numbered
 * slots. Each slot has the same six members: prompt, expected finish, Min, Max, Percent and
 * indeterminate flag. The slots are separate properties, not an array, so code that fills or reads
 * them has to name each one.
 */
using System;

namespace ElraLia.Core
{
    /// <summary>
    /// Progress report of downloads/uploads: the overall values plus four transfer slots.
    /// Shown by ProgressFormDownUp.
    /// </summary>
    public class ProgressStateDownUp : ProgressState
    {
        public string DownUp1Prompt { get; set; }
        public DateTime DownUp1ExpectedFinish { get; set; }
        public int DownUp1Min { get; set; }
        public int DownUp1Max { get; set; }
        /// <summary>
        /// Percent is a fraction; scaled the way ProgressFormStaged scales its bars, Min 0, Max 200
        /// and Percent 0.25 give 50.
        /// </summary>
        public double DownUp1Percent { get; set; }
        public bool DownUp1IsIndeterminate { get; set; }
        public string DownUp2Prompt { get; set; }
        public DateTime DownUp2ExpectedFinish { get; set; }
        public int DownUp2Min { get; set; }
        public int DownUp2Max { get; set; }
        public double DownUp2Percent { get; set; }
        public bool DownUp2IsIndeterminate { get; set; }
        public string DownUp3Prompt { get; set; }
        public DateTime DownUp3ExpectedFinish { get; set; }
        public int DownUp3Min { get; set; }
        public int DownUp3Max { get; set; }
        public double DownUp3Percent { get; set; }
        public bool DownUp3IsIndeterminate { get; set; }
        public string DownUp4Prompt { get; set; }
        public DateTime DownUp4ExpectedFinish { get; set; }
        public int DownUp4Min { get; set; }
        public int DownUp4Max { get; set; }
        public double DownUp4Percent { get; set; }
        public bool DownUp4IsIndeterminate { get; set; }
    }
}
