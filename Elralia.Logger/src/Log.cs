/*
 * Writes log entries to a dated local text file and posts them as JSON-like text to a remote
 * logging service. Each public LogMessageAsync, LogRequestAsync and LogResponseAsync call builds a
 * payload and writes the file line first when file logging is on. It then starts the HTTP post on
 * the thread pool without waiting for it. Every file write goes through LogFile, which takes a
 * process-wide write lock and calls LogFileCreation to choose today's file. Failures from the HTTP
 * senders are caught and written to that same file rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;


namespace Elralia.Logger
{
    public class Log
    {
        public enum MessageType { Error, Info, Sync };

        public enum LogGranularity { None, Minimal, Normal, Verbose };

        private static Queue<QueueData> InnerTaskQueue;
        private static ThreadStart ThreadRef;
        private static Thread LogThread;
        private static ReaderWriterLockSlim _readWriteLock;
        private static string LogFileName { get; set; }

        /// <summary>
        /// Parses a numeric setting into a level; for example "3" gives Verbose and "abc" gives
        /// Normal. Numbers outside 0–3 are cast through unchanged, with no check.
        /// </summary>
        public static LogGranularity Granularity(string granularity)
        {
            int grand = 2;
            // TryParse sets grand to 0 when it fails, so the default of 2 must be restored here.
            if (!int.TryParse(granularity, out grand)) grand = 2;
            return (LogGranularity)grand;
        }

        /// <summary>
        /// Returns the AppSettings value as text, or "10" when it is missing or empty.
        /// LogFileCreation converts it to a 16-bit number of days.
        /// </summary>
        public static string LogRetentionDays
        {
            get
            {
                string value = ConfigurationManager.AppSettings["LogRetentionDays"];
                return value != null && !string.IsNullOrEmpty(value.ToString()) ? value.ToString() : "10";
            }
        }

        /// <summary>
        /// Defaults to true when the setting is missing or empty. Otherwise the text must be
        /// something Convert.ToBoolean accepts, such as "true" or "false".
        /// </summary>
        public static bool IsFileLog
        {
            get
            {
                string value = ConfigurationManager.AppSettings["RequireFileLog"];
                return value != null && !string.IsNullOrEmpty(value.ToString()) ? Convert.ToBoolean(value.ToString()) : true;
            }
        }

        static Log()
        {
            _readWriteLock = new ReaderWriterLockSlim();
        }

        #region Post log asynchronously
        /// <summary>
        /// Runs forever, taking one queued item at a time and posting its Data to its Url as JSON.
        /// When the queue is empty it sleeps one second before checking again. Any exception is
        /// written to the log file and the loop carries on.
        /// </summary>
        public static void ProcessLoggingThreads()
        {
            while (true)
                try
                {
                    if (InnerTaskQueue.Count > 0)
                    {
                        var qData = InnerTaskQueue.Dequeue();

                        new WebClient { Headers = { { HttpRequestHeader.ContentType, "application/json" } } }.UploadString(new Uri(qData.Url), "POST", qData.Data);
                    }
                    else
                    {
                        Thread.Sleep(1000);
                    }
                }
                catch (Exception ex)
                {
                    Log.LogFile("Logger", "", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                }
        }

        /// <summary>
        /// Posts the content as UTF-8 JSON; the response is not inspected. Network or URI errors
        /// are caught and written to the file log, so a fire-and-forget caller never sees them.
        /// </summary>
        public static async Task postLogAsync(string uri, string content)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var response = await client.PostAsync(uri, new StringContent(content, Encoding.UTF8, "application/json"));
                }
            }
            catch (Exception ex)
            {
                Log.LogFile("Logger", "", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
            }
        }

        private static string EscapeValue(string value)
        {
            // Backslashes are doubled first, so the backslashes added by the later replacements
            // are not doubled again. For example, a"b becomes a\"b. Null or empty input is
            // returned as is.
            return string.IsNullOrEmpty(value) ? value : value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        public static void LogMessageAsync(string uri, string applicationId, string userId, Guid? logUid, string messageType, string message)
        {
            // With no service URI, the method returns before anything is logged, including the
            // local file entry.
            if (string.IsNullOrEmpty(uri)) return;
            StringBuilder logData = new StringBuilder();
            logData.Append("{");
            logData.AppendFormat("'ApplicationId' : '{0}',", applicationId);
            // Backslashes, quotes and line breaks in values are escaped, and the fields are wrapped
            // in single quotes, so the receiving service must accept that form.
            logData.AppendFormat("'UserId'          : '{0}',", EscapeValue(userId));
            if (logUid.HasValue) logData.AppendFormat("'LogUid'          : '{0}',", logUid);
            logData.AppendFormat("'MessageTime'     : '{0}',", DateTime.Now.ToString());
            logData.AppendFormat("'MessageType'     : '{0}',", messageType);
            logData.AppendFormat("'Message'         : '{0}'", EscapeValue(message));
            logData.Append("}");

            // The file line is written synchronously under the lock before the post starts. File
            // logging therefore finishes even if the post later fails.
            if (IsFileLog) LogFile(applicationId, userId, messageType, message);

            // The payload is built before Task.Run, so the posted text keeps the MessageTime taken
            // at the call.
            Task.Run(() => postLogAsync((uri + "/Logs"), logData.ToString()));  //  fire-and-forget 
        }

        public static void LogRequestAsync(string uri, string applicationId, string userId, Guid? logUid, string requestURI, string requestMethod, string requestIP = "", string headers = "", string content = "")
        {
            if (string.IsNullOrEmpty(uri)) return;
            StringBuilder logData = new StringBuilder();
            logData.Append("{");
            logData.AppendFormat("'ApplicationId' : '{0}',", applicationId);
            logData.AppendFormat("'UserId'          : '{0}',", EscapeValue(userId));
            if (logUid.HasValue) logData.AppendFormat("'LogUid'          : '{0}',", logUid);
            logData.AppendFormat("'RequestHeaders'  : '{0}',", EscapeValue(headers));
            logData.AppendFormat("'RequestContent' : '{0}',", EscapeValue(content));
            logData.AppendFormat("'RequestIP'       : '{0}',", requestIP);
            logData.AppendFormat("'RequestUri'      : '{0}',", requestURI);
            logData.AppendFormat("'RequestMethod'   : '{0}'", requestMethod);
            logData.Append("}");

            // The file line holds the raw, unescaped values in the order IP, URI, method, headers,
            // content.
            if (IsFileLog) LogFile(applicationId, userId, requestIP, requestURI, requestMethod, headers, content);

            Task.Run(() => postLogAsync((uri + "/LogPostRequest"), logData.ToString()));   //  fire-and-forget     
        }

        public static void LogResponseAsync(string uri, string applicationId, string userId, Guid? logUid, string statusCode, string statusMessage, string headers = "", string content = "")
        {
            if (string.IsNullOrEmpty(uri)) return;
            StringBuilder logData = new StringBuilder();
            logData.Append("{");
            logData.AppendFormat("'ApplicationId' : '{0}',", applicationId);
            logData.AppendFormat("'UserId'          : '{0}',", EscapeValue(userId));
            if (logUid.HasValue) logData.AppendFormat("'LogUid'          : '{0}',", logUid);
            logData.AppendFormat("'StatusCode'      : '{0}',", statusCode);
            logData.AppendFormat("'StatusMessage'   : '{0}',", statusMessage);
            logData.AppendFormat("'ResponseHeaders'  : '{0}',", EscapeValue(headers));
            logData.AppendFormat("'ResponseContent' : '{0}'", EscapeValue(content));
            logData.Append("}");

            if (IsFileLog) LogFile(applicationId, userId, statusCode, statusMessage, headers, content);

            Task.Run(() => postLogAsync((uri + "/LogPostResponse"), logData.ToString()));   //  fire-and-forget     
        }
        #endregion

        #region Log To File locally
        /// <summary>
        /// Writes one line shaped as "time : applicationId | userId | part1 | part2 |", with one
        /// cell per message part. The write lock keeps threads from interleaving lines. Because
        /// LogFileCreation runs on every call, the target file changes when the day changes or the
        /// file grows too large.
        /// </summary>
        public static void LogFile(string applicationId, string userId, params string[] message)
        {
            _readWriteLock.EnterWriteLock();
            try
            {
                LogFileCreation();

                using (StreamWriter writer = System.IO.File.AppendText(LogFileName))
                {
                    StringBuilder log = new StringBuilder();
                    log.AppendFormat("{0} : {1} |", DateTime.Now, applicationId);
                    log.AppendFormat(" {0} |", userId);
                    foreach (string msg in message)
                    {
                        log.AppendFormat(" {0} |", msg);
                    }

                    writer.WriteLine(log.ToString());
                    writer.Flush();
                    writer.Close();
                }
            }
            finally
            {
                _readWriteLock.ExitWriteLock();
            }

        }

        private static void LogFileCreation()
        {
            // Turns the assembly's code-base location into a plain directory path by removing the
            // file prefix.
            string sProcessPath = Path.GetDirectoryName(Assembly.GetAssembly(typeof(Log)).CodeBase).Replace(@"file:\", "");
            DirectoryInfo dirInfo = Directory.GetParent(sProcessPath);
            // A path containing DCNSERVICE, in any case, logs to parent\Logs\DcnService. Otherwise
            // the folder is named after the parent. For example, C:\Apps\Site\bin logs to
            // C:\Apps\Logs\Site.
            string logPath = sProcessPath.ToUpper().Contains("DCNSERVICE") ? dirInfo.FullName + @"\Logs\DcnService\" : dirInfo.Parent.FullName + @"\Logs\" + dirInfo.Name;

            // The name uses day, abbreviated month and four-digit year, so each day starts a new
            // base file.
            LogFileName = logPath + @"\LogTrace_" + DateTime.Now.ToString("ddMMMyyyy") + ".txt";

            if (!Directory.Exists(logPath))
                Directory.CreateDirectory(logPath);

            if (!File.Exists(LogFileName))
            {
                // Cleanup runs only when today's base file does not exist yet, which is usually
                // once a day. It deletes every .txt file in the folder whose creation time is
                // older than the retention period.
                if (!string.IsNullOrEmpty(LogRetentionDays))
                {
                    int retentionDays = Convert.ToInt16(LogRetentionDays);
                    DirectoryInfo info = new DirectoryInfo(logPath);
                    FileInfo[] files = info.GetFiles("*.txt");

                    foreach (FileInfo file in files)
                    {
                        if (DateTime.UtcNow - file.CreationTimeUtc > TimeSpan.FromDays(retentionDays))
                        {
                            File.Delete(file.FullName);
                        }
                    }
                }

                FileStream fs = File.Create(LogFileName);
                fs.Close();
            }
            else
            {
                // Walks LogTrace_date.txt, then (1), (2) and so on, stopping at the first file
                // under the limit or the first name that does not exist. Each check reads the
                // whole file into memory.
                int index = 1;
                bool isSizeExceeded = false;
                while (File.Exists(LogFileName))
                {
                    string text = File.ReadAllText(LogFileName);
                    // The measure is characters, not bytes: integer division means 1,025,024
                    // characters gives 1001 and rolls over, while 1,024,000 gives exactly 1000 and
                    // does not.
                    if ((text.Length / 1024) > 1000) // Approx 1mb
                    {
                        LogFileName = logPath + @"\LogTrace_" + DateTime.Now.ToString("ddMMMyyyy") + "(" + (index++) + ").txt";
                        isSizeExceeded = true;
                    }
                    else
                    {
                        break;
                    }
                }

                // A new numbered file is created only when the walk ended on a name that is not on
                // disk yet.
                if (isSizeExceeded && !File.Exists(LogFileName))
                {
                    FileStream fs = File.Create(LogFileName);
                    fs.Close();
                }
            }
        }
        #endregion
    }
}
