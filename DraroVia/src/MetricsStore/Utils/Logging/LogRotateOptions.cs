/*
 * Archive settings that CreateLogFactory copies one-to-one onto the NLog FileTarget properties of
 * the same names. LogOptions.LogRotate must be non-null for that call.
 */
using NLog.Targets;

namespace MetricsStore.Utils.Logging;

public class LogRotateOptions
{
    public string ArchiveFileName { get; set; }

    public long ArchiveAboveSize { get; set; }

    public ArchiveNumberingMode ArchiveNumbering { get; set; }

    public bool ArchiveOldFileOnStartup { get; set; }

    public string ArchiveDateFormat { get; set; }

    public int MaxArchiveFiles { get; set; }

    public bool EnableArchiveFileCompression { get; set; }
}
