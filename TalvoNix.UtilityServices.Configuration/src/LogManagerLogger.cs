/*
 * Each Microsoft.Extensions.Logging level is mapped onto a Level through ToLevel. IsEnabled asks
 * LogManager.IsLogged about that level, and Log formats the message, appends any exception text
 * and passes the result to LogManager.Log.
 */
using System;
using Microsoft.Extensions.Logging;

namespace TalvoNix.UtilityServices.Configuration
{
    /// <summary>
    /// Hands Microsoft.Extensions.Logging calls on to LogManager (see LogManager.GetLogger).
    /// </summary>
    internal sealed class LogManagerLogger : ILogger
    {
        /// <summary>
        /// Scopes are not supported. Returning null is allowed here, because a using statement over
        /// null simply disposes nothing.
        /// </summary>
        public IDisposable BeginScope<TState>(TState state) => null;

        /// <summary>
        /// LogLevel.None is never enabled, whatever LogManager's threshold is.
        /// </summary>
        public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None && LogManager.IsLogged(ToLevel(logLevel));

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            if (logLevel == LogLevel.None)
                return;
            // Without a formatter the state's own string is logged; a null state gives an empty
            // string.
            string message = formatter != null ? formatter(state, exception) : Convert.ToString(state);
            if (exception != null)
                message += Environment.NewLine + exception;
            LogManager.Log(ToLevel(logLevel), message, null);
        }

        private static Level ToLevel(LogLevel logLevel)
        {
            switch (logLevel)
            {
                case LogLevel.Trace:
                case LogLevel.Debug: return Level.Debug;
                case LogLevel.Information: return Level.Information;
                case LogLevel.Warning: return Level.Warning;
                case LogLevel.Error: return Level.Error;
                // Critical, and any value not listed above, maps to Level.Exception (70). Trace
                // and Debug both map to Debug (10).
                default: return Level.Exception;
            }
        }
    }
}
