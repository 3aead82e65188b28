// Stand-in for the NSpring.Logging library (not served by any registry): the factory that
// TalvoNix.UtilityServices.Configuration.LogManager calls.
using NSpring.Logging.Loggers;

namespace NSpring.Logging
{
    public abstract class Logger
    {
        public static FileLogger CreateFileLogger(string filePath, string format) => new FileLogger(filePath, format);
    }
}
