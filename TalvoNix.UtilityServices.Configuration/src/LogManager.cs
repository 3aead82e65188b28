using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using TalvoNix.CommonStrings;
using Microsoft.Win32;
using NSpring.Logging;
using NSpring.Logging.Loggers;
using Level = TalvoNix.UtilityServices.Configuration.Level;


namespace TalvoNix.UtilityServices.Configuration
{
    /// <summary>
    /// Helper class for logging.
    /// </summary>
    [ComVisible(true)]
    public static class LogManager
    {
        /// <summary>
        /// Sixty seconds between registry polls for changed logging flags.
        /// </summary>
        private const int RefreshLogOptionsInterval = 60000;
        private static FileLogger mLogger;
        private static Level mLevel;
        private static TextWriter mLogWriter;
        private static Thread mRegistryWatchingThread;
        
        /// <summary>
        /// Raised when monitoring the registry and detecting log options have changed.
        /// </summary>
        public static event EventHandler LogOptionsChanged;

        /// <summary>
        /// Should be called from the derived application.
        /// </summary>
        public static void Initialize()
        {
            // The watcher only compares against mIsLoggingByKey, so it has nothing to detect until
            // IsLoggingEnabled has cached some keys.
            if (AppConfiguration.IsWatchingRegistryLogOptions)
            {
                mRegistryWatchingThread = new Thread(WatchRegistry);
                mRegistryWatchingThread.IsBackground = true;
                mRegistryWatchingThread.Name = "RegistryWatcherForLogging";
                mRegistryWatchingThread.Start();
            }
            
            // {year} and {weekOfYear} are expanded by NSpring, giving one file per week inside a
            // per-year folder under Logs.
            mLogger = NSpring.Logging.Logger.CreateFileLogger(LogDirectoryPath + "{year}\\" + AppConfiguration.LogFileName + "_{year}_week_{weekOfYear}.log", "{ts} [{tn}]: {msg}");
            mLogger.IsBufferingEnabled = true;
            mLogger.BufferSize = 1000;
            // Exceptions force a flush of the 1000-entry buffer; otherwise output is written at
            // least every 15 seconds.
            mLogger.IsExceptionAutoFlushEnabled = true;
            mLogger.AutoFlushInterval = 15000;

            NSpring.Logging.Level logLevel = NSpring.Logging.Level.Config;
            mLevel = Level.Config;

            try
            {
                // A missing registry key makes key null, the value converts to an empty string,
                // and the default Config level stays in effect.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Tokens.Registry.SubKeyFramework))
                {
                    string level = ConfigUtils.ConvertToString(key?.GetValue(Tokens.Registry.KeyValueNameLogLevel)).Trim();
                    int levelAsInt;
                    if (! string.IsNullOrWhiteSpace(level) && int.TryParse(level, out levelAsInt))
                    {
                        mLevel = (Level)levelAsInt;
                        // A numeric level that NSpring does not predefine is registered as a
                        // custom level so the filter still uses that threshold.
                        logLevel = NSpring.Logging.Level.GetLevel(levelAsInt) ?? NSpring.Logging.Level.CreateLevel(levelAsInt, "Custom");
                    }
                }
            }
            catch (Exception)
            {
                // Any registry or parse failure resets both level copies together so they never
                // disagree.
                mLevel = Level.Config;
                logLevel = NSpring.Logging.Level.Config;
            }
            
            mLogger.Level = logLevel;
            mLogger.Open();
        }

        /// <summary>
        /// Path to log files.
        /// </summary>
        public static string LogDirectoryPath => $"{AppConfiguration.Instance.InstallPath}\\Logs\\";

        /// <summary>
        /// Monitors registry for log options changed.
        /// Note that we don't look at enabled/disabled status.
        /// That's looked at each call to clients.
        /// </summary>
        private static void WatchRegistry()
        {
            while (true)
            {
                try
                {
                    // The sleep comes first, so the first check happens one interval after
                    // Initialize.
                    Thread.Sleep(RefreshLogOptionsInterval);

                    bool changed = false;
                    // The check iterates over a clone so that concurrent writes from
                    // IsLoggingEnabled on other threads do not break enumeration.
                    foreach (System.Collections.DictionaryEntry entry in (System.Collections.Hashtable)mIsLoggingByKey.Clone())
                    {
                        string key = (string)entry.Key;
                        if ((bool)entry.Value != IsLoggingEnabledInRegistry(key))
                        {
                            changed = true;
                            break;
                        }
                    }

                    if (changed)
                    {
                        // Clearing the cache makes every key be re-read from the registry on its
                        // next query, not just the one that changed.
                        mIsLoggingByKey.Clear();
                        if (LogOptionsChanged != null)
                            LogOptionsChanged(null, EventArgs.Empty);
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Log(Level.Debug, ex);
                    // catch and swallow exceptions, here!
                }
            }
        }

        /// <summary>
        /// Determines whether logging of the specified values is enabled.
        /// Uses a cached value so you can call as often as you want without hitting the registry.
        /// </summary>
        /// <param name="registryKey">The name key for the flag that enables logging.</param>
        public static bool IsLoggingEnabled(string registryKey)
        {
            // The table is synchronized, so writers on several threads are safe; a lost race here
            // only costs a second registry read.
            object isLogging = mIsLoggingByKey[registryKey];
            if (isLogging == null)
            {
                isLogging = IsLoggingEnabledInRegistry(registryKey);
                mIsLoggingByKey[registryKey] = isLogging;
            }
            return (bool)isLogging;
        }

        /// <summary>
        /// Checks if logging is enabled as specified in the registry.
        /// </summary>
        /// <param name="registryKey">The name of the key for the flag that enables logging.</param>
        /// <returns></returns>
        private static bool IsLoggingEnabledInRegistry(string registryKey)
        {
            bool value = false;
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Tokens.Registry.SubKeyFramework))
                {
                    string intToStr = ConfigUtils.ConvertToString(key?.GetValue(registryKey)).Trim();
                    if (!string.IsNullOrEmpty(intToStr))
                    {
                        // Any positive integer enables logging. A non-numeric value throws, is
                        // logged, and counts as disabled.
                        value = int.Parse(intToStr) > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Log(ex);
            }

            return value;
        }

        /// <summary>
        /// Closes the logger.
        /// </summary>
        public static void Close()
        {
            if (mLogger != null)
                mLogger.Close();
        }

        static string CombineThreadString(string message)
        {
            // Thread-pool threads usually have no meaningful name, so they get a fixed tag; an
            // unnamed ordinary thread shows an empty name.
            return $"[{(Thread.CurrentThread.IsThreadPoolThread ? "<ThreadPoolThread>" : Thread.CurrentThread.Name)} {Thread.CurrentThread.ManagedThreadId}] {message}";
        }

        /// <summary>
        /// Logs a message preceded by thread information.
        /// </summary>
        /// <param name="level"></param>
        /// <param name="message"></param>
        /// <param name="stringParams"></param>
        public static void LogThread(Level level, string message, params object[] stringParams)
        {
            LogManager.Log(level, CombineThreadString(message), stringParams);
        }

        /// <summary>
        /// The check is against the local level copy, which mirrors the level given to the NSpring
        /// logger.
        /// </summary>
        public static bool IsLogged(Level level) => level >= mLevel;
        public static void Log(Level level, Func<string> messageFunc, params object[] stringParams)
        {
            try
            {
                if (messageFunc is null)
                    return;
                if (IsLogged(level))
                {
                    // The message delegate is only evaluated when the level passes, so costly
                    // message building is skipped otherwise.
                    string message = messageFunc();
                    Log(level, message, stringParams);
                }
            }
            catch (Exception ex)
            {
                Log(ex);
            }
        }
        /// <summary>
        /// Formats the message and writes it to log.
        /// </summary>
        /// <param name="level"></param>
        /// <param name="message"></param>
        /// <param name="stringParams"></param>
        public static void Log(Level level, string message, params object[] stringParams)
        {
            try
            {
                if (stringParams != null && stringParams.Length > 0)
                {
                    try
                    {
                        // A message with braces but bad placeholders fails here; the raw text and
                        // its arguments are logged instead, and the original entry is dropped.
                        message = string.Format(message, stringParams);
                    }
                    catch
                    {
                        LogFormatError(message, stringParams);
                        return;
                    }
                }
                
                // The TextWriter set by SetOut receives every level, with no threshold; only the
                // file logger filters by level.
                if (mLogWriter != null)
                    mLogWriter.WriteLine($"{level} : {message}");
                if (mLogger != null)
                {
                    // The level is passed by its integer value, so a local Level value must equal
                    // a level that NSpring recognizes.
                    mLogger.Log(NSpring.Logging.Level.GetLevel((int)level), $"{message}\r\n");
                    if (level == Level.Exception)
                        mLogger.Flush();
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
            }
        }

        private static void LogFormatError(string message, object[] stringParams)
        {
            System.Text.StringBuilder output = new System.Text.StringBuilder();
            output.Append("LogManager was unable to format input:\n");
            output.Append(" message=");
            output.Append(message);
            output.Append("\n");
            output.Append(" params=");
            try
            {
                foreach (object val in stringParams)
                {
                    try
                    {
                        output.Append(val).Append(", ");
                    }
                    catch
                    {
                        output.Append("<Error in ToString()>, ");
                    }
                }
            }
            catch
            {
                output.Append("<Error enumerating stringParams>");
            }
            // Called with no parameters, so this cannot fall back into formatting and recurse.
            LogManager.Log(Level.Exception, output.ToString());
        }

        /// <summary>
        /// Logs an exception that occurs inside a thread message pump.
        /// </summary>
        /// <param name="ex"></param>
        public static void LogThread(Exception ex)
        {
          LogThread(Level.Exception, ex);
        }

        /// <summary>
        /// Logs an exception.
        /// </summary>
        /// <param name="ex"></param>
        public static void Log(Exception ex)
        {
            Log(Level.Exception, ex);
        }

        public static void LogThread(Level level, Exception ex)
        {
          LogThread(level, ex.ToString());
        }
                
        /// <summary>
        /// Logs an exception.
        /// </summary>
        /// <param name="ex"></param>
        public static void Log(Level level, Exception ex)
        {
            Log(level, ex.ToString());
        }

        /// <summary>
        /// Call this to log to a TextWriter instead of file. Use for command line tools and utilities.
        /// </summary>
        /// <param name="logWriter"></param>
        public static void SetOut(TextWriter logWriter)
        {
            mLogWriter = logWriter;
        }

        /// <summary>
        /// Allows logging to the event viewer. Needs to be set up first.
        /// </summary>
        /// <param name="log"></param>
        /// <param name="message"></param>
        /// <param name="stringParams"></param>
        public static void LogToEventViewer(EventLog log, string message, params object[] stringParams)
        {
            try
            {
                if (stringParams != null && stringParams.Length > 0)
                {
                    message = string.Format(message, stringParams);
                }
                log.WriteEntry(message);
            }
            catch (Exception ex)
            {
                LogManager.Log(ex);
            }
        }

        /// <summary>
        /// Logs a SqlException and all its contained SqlError messages.
        /// </summary>
        /// <param name="ex"></param>
        public static void LogSqlException(SqlException ex)
        {
          LogSqlException(ex, null);
        }

        /// <summary>
        /// Logs a SqlException and all its contained SqlError messages.
        /// </summary>
        /// <param name="commandText">Contains the SqlCommand's SQL text.</param>
        /// <param name="ex"></param>
        public static void LogSqlException(SqlException ex, string commandText)
        {
          if (commandText == null)
          {
            LogManager.Log(Level.Exception, "Exception: {0}", ex);
          }
          else
          {
            // Command text is cut to its first 1000 characters so large batches do not flood the
            // log.
            LogManager.Log(Level.Exception, "Exception: {0} Command: {1}", ex, ((commandText.Length < 1000) ? commandText : commandText.Substring(0, 1000)));
          }
          for (int i = 0; i < ex.Errors.Count; i++)
          {
            SqlError error = ex.Errors[i];
            // Errors are numbered from 1 in the log.
            LogManager.Log(Level.Exception, "{0}. Message: {1} Line Number: {2} Source: {3} Procedure: {4}", i + 1, error.Message, error.LineNumber, error.Source, error.Procedure);
          }
        }
        
        /// <summary>
        /// Maps a registry value name to a boxed bool; this is static and shared by every caller
        /// thread and by the watcher thread.
        /// </summary>
        private static System.Collections.Hashtable mIsLoggingByKey = System.Collections.Hashtable.Synchronized(new System.Collections.Hashtable());

        /// <summary>
        /// Levels named after the part of the program that logs.
        /// </summary>
        public static class Group
        {
            public const Level ApplicationCore = Level.CoreInfo;
        }

        /// <summary>
        /// Whether network requests are logged; set by the BidBuild server proxies.
        /// </summary>
        public static bool IsRequestLoggingEnabled { get; set; }

        /// <summary>
        /// Logs a message that must reach the log even when the configured level is above the
        /// given one: it is written at least at Level.Important.
        /// </summary>
        public static void LogImportant(Level level, string message, params object[] stringParams)
        {
            Log(level < Level.Important ? Level.Important : level, message, stringParams);
        }

        public static void LogImportant(Level level, Exception ex)
        {
            LogImportant(level, ex.ToString());
        }

        /// <summary>
        /// Logs an exception with a message telling what was being done.
        /// </summary>
        public static void Log(Exception ex, string message)
        {
            Log(Level.Exception, "{0}{1}{2}", message, Environment.NewLine, ex);
        }

        /// <summary>
        /// Logs the message as an error when the condition does not hold.
        /// </summary>
        public static void Assert(bool condition, string message)
        {
            if (!condition)
                Log(Level.Error, "Assertion failed: " + message);
        }

        /// <summary>
        /// An ILogger (Microsoft.Extensions.Logging) that writes through this LogManager.
        /// </summary>
        public static Microsoft.Extensions.Logging.ILogger GetLogger()
        {
            return new LogManagerLogger();
        }
    }
}
