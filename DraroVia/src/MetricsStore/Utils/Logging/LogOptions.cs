/*
 * Settings that MSLogManager.CreateLogFactory reads to build the file target, the optional console
 * target and their minimum level.
 */
using NLog;

namespace MetricsStore.Utils.Logging;

public class LogOptions
{
    public LogLevel LogLevel { get; set; }

    public string FileName { get; set; }

    public bool WriteToConsole { get; set; }

    public LogRotateOptions LogRotate { get; set; }

    public string FileTargetName { get; set; }

    public string ConsoleTargetName { get; set; }
}
