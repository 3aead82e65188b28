using System;

namespace ElraLia.Core
{
    /// <summary>
    /// One progress report: a title, the overall prompt and bar, and a detail text.
    /// Percent is a fraction from 0 to 1 scaled onto Min..Max by the forms.
    /// </summary>
    public class ProgressState
    {
        public string ProgressTitle { get; set; }
        public string OverallPrompt { get; set; }
        public DateTime OverallExpectedFinish { get; set; }
        public int OverallMin { get; set; }
        public int OverallMax { get; set; }
        public double OverallPercent { get; set; }
        public bool OverallIsIndeterminate { get; set; }
        public string ProgressDetail { get; set; }
    }
}
