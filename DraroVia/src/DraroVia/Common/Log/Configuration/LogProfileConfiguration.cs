/*
 * Implements a profile-level entry as a fixed name with a settable level, which is Info when only
 * a name is given.
 */
using NLog;

namespace DraroVia.Common.Log.Configuration
{
    public class LogProfileConfiguration : ILogProfileConfiguration
    {
        public LogProfileConfiguration(string name)
        {
            Name = name;
            Level = LogLevel.Info;
        }

        public LogProfileConfiguration(string name, LogLevel level)
        {
            Name = name;
            Level = level;
        }

        public string Name { get; }

        public LogLevel Level { get; set; }

        public override string ToString()
        {
            // Renders as "name: level", e.g. "Api: Info".
            return $"{Name}: {Level}";
        }
    }

}
