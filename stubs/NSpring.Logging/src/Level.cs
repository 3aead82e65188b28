// Stand-in for the NSpring.Logging library (not served by any registry): only the members that
// TalvoNix.UtilityServices.Configuration.LogManager calls. Levels are ordered by their integer priority.
using System.Collections.Generic;

namespace NSpring.Logging
{
    public sealed class Level
    {
        private static readonly Dictionary<int, Level> levels = new Dictionary<int, Level>();

        public static readonly Level All = CreateLevel(0, "All");
        public static readonly Level Debug = CreateLevel(10, "Debug");
        public static readonly Level Verbose = CreateLevel(20, "Verbose");
        public static readonly Level Config = CreateLevel(30, "Config");
        public static readonly Level Info = CreateLevel(40, "Info");
        public static readonly Level Warning = CreateLevel(50, "Warning");
        public static readonly Level Error = CreateLevel(60, "Error");
        public static readonly Level Exception = CreateLevel(70, "Exception");
        public static readonly Level None = CreateLevel(int.MaxValue, "None");

        private Level(int priority, string name)
        {
            Priority = priority;
            Name = name;
        }

        public int Priority { get; }

        public string Name { get; }

        /// <summary>The level registered under this priority, or null.</summary>
        public static Level GetLevel(int priority)
        {
            lock (levels)
                return levels.TryGetValue(priority, out Level level) ? level : null;
        }

        /// <summary>Registers (or returns the existing) level of this priority.</summary>
        public static Level CreateLevel(int priority, string name)
        {
            lock (levels)
            {
                if (!levels.TryGetValue(priority, out Level level))
                    levels[priority] = level = new Level(priority, name);
                return level;
            }
        }

        public override string ToString() => Name;
    }
}
