// Stand-in for the NSpring.Logging library (not served by any registry): a buffered file logger.
// The file path may hold {year}, {month}, {day} and {weekOfYear}; the format may hold {ts}, {tn},
// {ln} (level name) and {msg}. Entries below Level (or with a null level) are dropped.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;

namespace NSpring.Logging.Loggers
{
    public class FileLogger : Logger
    {
        private readonly string filePath;
        private readonly string format;
        private readonly List<string> buffer = new List<string>();
        private Timer flushTimer;
        private bool isOpen;

        public FileLogger(string filePath, string format)
        {
            this.filePath = filePath;
            this.format = format;
        }

        public bool IsBufferingEnabled { get; set; }

        public int BufferSize { get; set; } = 1000;

        public bool IsExceptionAutoFlushEnabled { get; set; }

        /// <summary>Milliseconds between automatic flushes of the buffer.</summary>
        public int AutoFlushInterval { get; set; }

        public Level Level { get; set; } = Level.All;

        public void Open()
        {
            isOpen = true;
            if (AutoFlushInterval > 0)
                flushTimer = new Timer(_ => Flush(), null, AutoFlushInterval, AutoFlushInterval);
        }

        public void Close()
        {
            flushTimer?.Dispose();
            flushTimer = null;
            Flush();
            isOpen = false;
        }

        public void Log(Level level, string message)
        {
            if (!isOpen || level == null || level.Priority < Level.Priority)
                return;
            DateTime now = DateTime.Now;
            string entry = format.Replace("{ts}", now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture))
                .Replace("{tn}", Thread.CurrentThread.Name ?? Thread.CurrentThread.ManagedThreadId.ToString())
                .Replace("{ln}", level.Name)
                .Replace("{msg}", message);
            bool flush;
            lock (buffer)
            {
                buffer.Add(entry);
                flush = !IsBufferingEnabled || buffer.Count >= BufferSize
                        || (IsExceptionAutoFlushEnabled && level.Priority >= Level.Exception.Priority);
            }
            if (flush)
                Flush();
        }

        public void Flush()
        {
            string[] entries;
            lock (buffer)
            {
                entries = buffer.ToArray();
                buffer.Clear();
            }
            if (entries.Length == 0)
                return;
            string path = ExpandPath(DateTime.Now);
            string directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);
            lock (filePath)
                File.AppendAllText(path, string.Join(Environment.NewLine, entries) + Environment.NewLine, Encoding.UTF8);
        }

        private string ExpandPath(DateTime now)
        {
            int week = CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(now, CalendarWeekRule.FirstDay, DayOfWeek.Sunday);
            return filePath.Replace("{year}", now.Year.ToString("0000"))
                .Replace("{month}", now.Month.ToString("00"))
                .Replace("{day}", now.Day.ToString("00"))
                .Replace("{weekOfYear}", week.ToString("00"));
        }
    }
}
