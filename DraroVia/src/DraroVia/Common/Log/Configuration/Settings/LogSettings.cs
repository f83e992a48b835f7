/*
 * Defines plain settings classes with public setters, shaped for binding from a configuration
 * section. Levels are kept as strings and turned into NLog levels by the Get methods through
 * LogLevel.FromString, which rejects names NLog does not know.
 */
using NLog;
using DraroVia.Common.Log.Internal;
using System.Collections.Generic;

namespace DraroVia.Common.Log.Configuration.Settings
{
    public class LogPluginSettings
    {
        public string Name { get; set; }
        public List<LogProfileSettings> Profiles { get; set; } = new List<LogProfileSettings>();
    }

    public class LogProfileSettings
    {
        public string Name { get; set; }
        public LogLevel LogLevel { get; set; }
    }

    public class LogSettings
    {
        /// <summary>
        /// Defaults take NLog's own Info name, so an unset level parses back to Info.
        /// </summary>
        public string LogLevel { get; set; } = NLog.LogLevel.Info.Name;
        public bool DisableWebHostLogging { get; set; } = true;
        public string FileName { get; set; }
        public bool DisableConsoleOutput { get; set; } = true;
        public string ConsoleLogLevel { get; set; } = NLog.LogLevel.Info.Name;
        public bool ShowSensitiveData { get; set; }
        public int? MaxOneLineMessageLen { get; set; }

        /// <summary>
        /// Starts empty so callers can add entries without a null check.
        /// </summary>
        public Dictionary<string, string> LogRotate { get; set; } = new Dictionary<string, string>();
        public List<LogPluginSettings> Plugins { get; set; } = new List<LogPluginSettings>();

        public LogLevel GetLogLevel() => NLog.LogLevel.FromString(LogLevel);

        public LogLevel GetConsoleLogLevel() => NLog.LogLevel.FromString(ConsoleLogLevel);
    }
}
