/*
 * Defines log levels and an immutable log entry that records a level, message, exception details
 * and area, all fixed at construction.
 */
namespace TalvoNix.LormeZa.Service
{
    /// <summary>
    /// Supported logging levels.
    /// </summary>
    public enum SuiteLogLevel
    {
        /// <summary>
        /// Members take underlying values 0 to 4 in this order.
        /// </summary>
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }

    public class SuiteLog
    {
        private readonly SuiteLogLevel mLevel;

        public SuiteLog(SuiteLogLevel level,
            string message = null,
            string exceptionMessage = null,
            string exceptionType = null,
            string stackTrace = null,
            string area = null)
        {
            mLevel = level;
            Message = message;
            ExceptionMessage = exceptionMessage;
            ExceptionType = exceptionType;
            StackTrace = stackTrace;
            Area = area;
        }

        /// <summary>
        /// Yields the member name, e.g. SuiteLogLevel.Warn gives "Warn".
        /// </summary>
        public string Level => mLevel.ToString();

        /// <summary>
        /// Same constant for every entry, whatever the constructor receives.
        /// </summary>
        public string Domain => "Estimate";

        public string Area { get; }

        public string Message { get; }

        public string ExceptionType { get; }

        public string ExceptionMessage { get; }

        public string StackTrace { get; }
    }
}
