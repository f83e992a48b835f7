/*
 * Holds log settings: a level that defaults to Info, and an optional rotation section whose values
 * are all kept as raw strings, with nothing here parsing or checking them.
 */
using NLog;

namespace DraroVia.Common.Log
{
    public class LogSettingsInfo
    {
        public LogLevel LogLevel { get; set; } = LogLevel.Info;

        /// <summary>
        /// This property has no initializer, so it is null unless assigned.
        /// </summary>
        public LogRotateInfo LogRotateConfig { get; set; }
    }

    public class LogRotateInfo
    {
        public string ArchiveFileName { get; set; }

        public string ArchiveNumbering { get; set; }

        public string ArchiveAboveSize { get; set; }

        public string ArchiveOldFileOnStartup { get; set; }

        public string ArchiveDateFormat { get; set; }

        public string MaxArchiveFiles { get; set; }
    }
}
