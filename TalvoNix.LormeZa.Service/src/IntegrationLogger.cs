/*
 * Writes integration messages to the local LogManager. When a logs URL is configured and a bearer
 * token is given, it also posts them as JSON SuiteLog entries to a remote endpoint. Initialize
 * must run first, because it reads the URL from the executable's app settings. Until Initialize
 * has found the key, IsConfigured stays false and remote posting is skipped with a local error
 * line. Every public method logs locally first and then funnels into the array overload of
 * LogToCloudLogger, which does the configuration and token checks.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Net;
using System.Web.Helpers;
using TalvoNix.CommonStrings;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.LormeZa.Service
{
    public static class IntegrationLogger
    {
        private const string LOGGER_URL_KEY = "hds:HDSuiteAppLogsApi";
        private const string DEFAULT_LOGGER_URL = "HDSUITE_APP_LOGS_API_POST_LOG_ENTRIES_URL_GOES_HERE";

        private static bool mCanGetValuesFromConfig;
        private static string mLoggerUrl;

        /// <summary>
        /// False before Initialize has run, because the flag is false and mLoggerUrl is then never
        /// read, and false while the configured value still equals DEFAULT_LOGGER_URL.
        /// </summary>
        private static bool IsConfigured => mCanGetValuesFromConfig && !mLoggerUrl.Equals(DEFAULT_LOGGER_URL);

        public static void Initialize()
        {
            mLoggerUrl = GetConfiguredLoggerUrl(out mCanGetValuesFromConfig);
        }

        public static void LogInfoMessage(string message, string bearerToken, string area = null)
        {
            LogManager.Log(Level.Information, $"{Tokens.Components.ProductNameCloudIntegration} - {message}");

            LogToHDSuiteLogger(SuiteLogLevel.Info, message, bearerToken);
        }

        /// <summary>
        /// Each message becomes its own local line and its own remote entry, and all entries are
        /// posted in one request.
        /// </summary>
        public static void LogInfoMessages(string[] messages, string bearerToken, string area)
        {
            foreach (var message in messages)
            {
                LogManager.Log(Level.Information, $"{Tokens.Components.ProductNameCloudIntegration} - {message}");
            }

            LogToCloudLogger(SuiteLogLevel.Info, messages, bearerToken);
        }

        /// <summary>
        /// Posts the given messages followed by the exception text as separate Error entries, while
        /// locally only the exception text and the exception itself are logged.
        /// </summary>
        public static void LogErrorMessage(string jobCode, string[] messages, string bearerToken, Exception exception)
        {
            var exceptionMessage = GetMessageFromException(exception);

            LogManager.Log(Level.Error, $"{Tokens.Components.ProductNameCloudIntegration} - {exceptionMessage}");

            LogManager.Log(Level.Error, exception);

            var ls = messages.ToList();

            ls.Add(exceptionMessage);

            LogToCloudLogger(SuiteLogLevel.Error, ls.ToArray(), bearerToken);
        }
        
        public static void LogErrorMessage(string jobCode, Exception exception, string bearerToken, string area = null)
        {
            var message = GetMessageFromException(exception);

            LogManager.Log(Level.Error, $"{Tokens.Components.ProductNameCloudIntegration} - {message}");

            LogManager.Log(Level.Error, exception);

            LogToHDSuiteLogger(SuiteLogLevel.Error, message, bearerToken, exception);
        }

        public static void LogErrorMessage(string jobCode, string message, string bearerToken, string area = null)
        {
            LogManager.Log(Level.Error, $"{Tokens.Components.ProductNameCloudIntegration} - {message}");

            LogToHDSuiteLogger(SuiteLogLevel.Error, message, bearerToken);
        }

        public static void LogWarningMessage(string jobCode, string message, string bearerToken, string area = null)
        {
            LogManager.Log(Level.Warning, $"{Tokens.Components.ProductNameCloudIntegration} - {message}");

            LogToHDSuiteLogger(SuiteLogLevel.Warn, message, bearerToken);
        }

        /// <summary>
        /// Walks the InnerException chain from outermost to innermost, writing each exception's
        /// message, its stack trace and a blank line. An exception with one inner exception gives
        /// two such blocks, outer first, and a null exception gives an empty string.
        /// </summary>
        private static string GetMessageFromException(Exception exception)
        {
            var message = new StringBuilder();

            try
            {
                for (var ex = exception; ex != null; ex = ex.InnerException)
                {
                    message.AppendLine(ex.Message + Environment.NewLine);

                    message.AppendLine(ex.StackTrace);

                    message.AppendLine(string.Empty);
                }
            }
            catch (Exception)
            {
                // ignored
            }

            return message.ToString();
        }

        private static Configuration GetAssemblyConfiguration()
        {
            return AssemblyHelper.OpenExeConfiguration();
        }

        /// <summary>
        /// When the key is missing it is added with DEFAULT_LOGGER_URL and the configuration file
        /// is saved, so the next run finds the key. Success is false in that case, which keeps
        /// remote posting off until Initialize runs again.
        /// </summary>
        private static string GetConfiguredLoggerUrl(out bool success)
        {
            Configuration configuration = GetAssemblyConfiguration();

            var settings = configuration.AppSettings.Settings;

            success = true;

            if (!settings.AllKeys.Contains(LOGGER_URL_KEY))
            {
                settings.Add(LOGGER_URL_KEY, DEFAULT_LOGGER_URL);

                configuration.Save();

                success = false;
            }

            return settings[LOGGER_URL_KEY].Value;
        }

        /// <summary>
        /// With an exception, the entry also carries its message, type name and stack trace, and
        /// its source tag names the estimate product as well; without one, only the message and the
        /// integration name are sent.
        /// </summary>
        private static void LogToHDSuiteLogger(SuiteLogLevel level, string message, string bearerToken, Exception exception = null)
        {
            if (exception != null)
            {
                var lg = new SuiteLog(level, message, exception.Message, exception.GetType().ToString(), exception.StackTrace, $"{Tokens.Components.ProductNameShortEstimate}-{Tokens.Components.ProductNameCloudIntegration}");

                LogToCloudLogger(new[] {lg}, bearerToken);

                return;
            }

            var log = new SuiteLog(level, message, null, null, null, $"{Tokens.Components.ProductNameCloudIntegration}");

            LogToCloudLogger(new[] {log}, bearerToken);
        }

        private static void LogToCloudLogger(SuiteLogLevel level, string[] messages, string bearerToken)
        {
            LogToCloudLogger(messages.Select(message => new SuiteLog(level, message, null, null, null, $"{Tokens.Components.ProductNameCloudIntegration}")).ToArray(), bearerToken);
        }

        private static void LogToCloudLogger(SuiteLog[] logs, string bearerToken)
        {
            if (!IsConfigured)
            {
                LogManager.Log(Level.Error, $"{Tokens.Components.ProductNameCloudIntegration} - {Tokens.Components.ProductNameCloudIntegrationShort} App logs URL is not configured correctly");

                return;
            }

            if (string.IsNullOrEmpty(bearerToken))
            {
                LogManager.Log(Level.Error, $"{Tokens.Components.ProductNameCloudIntegration} - Unable to Authorize to post logs to {Tokens.Components.ProductNameCloudIntegrationShort}");

                return;
            }

            // The token goes into the Authorization header exactly as passed in. UploadStringAsync
            // posts without waiting, so this method returns before the upload finishes and its
            // outcome is not observed here.
            using (var client = new WebClient())
            {
                client.Headers.Add(HttpRequestHeader.Authorization, bearerToken);

                client.Headers.Add(HttpRequestHeader.ContentType, "application/json");

                var data = Json.Encode(logs);

                client.UploadStringAsync(new Uri(mLoggerUrl), data);
            }
        }
    }
}
