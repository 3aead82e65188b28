using System.Diagnostics;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.CommonLogging
{
    /// <summary>
    /// One process-wide stopwatch for timing start-up: each step logs the time since the previous
    /// step and since the timer started.
    /// </summary>
    public static class SharedTimer
    {
        private static readonly Stopwatch mStopwatch = Stopwatch.StartNew();
        private static long mLastStepMilliseconds;
        private static readonly object mLock = new object();

        public static void Step(string stepName)
        {
            long total;
            long step;
            lock (mLock)
            {
                total = mStopwatch.ElapsedMilliseconds;
                step = total - mLastStepMilliseconds;
                mLastStepMilliseconds = total;
            }

            LogManager.Log(Level.Debug, "SharedTimer: {0} took {1} ms ({2} ms since start).", stepName, step, total);
        }
    }
}
