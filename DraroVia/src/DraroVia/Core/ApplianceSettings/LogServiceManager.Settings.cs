/*
 * Converts log settings between the log manager's form and the DTO exchanged with clients, field
 * by field in both directions. The log level crosses as its NLog ordinal, e.g. 2 for Info, and a
 * missing rotation config stays null on either side.
 */
using DraroVia.Common.DTO.Appliance;
using DraroVia.Common.Log;
using DraroVia.Common.Services;
using NLog;

namespace DraroVia.Core.ApplianceSettings
{
    internal partial class LogServiceManager : ILogService
    {
        public DtoLogSettings GetLogSettings()
        {
            var settings = PlatformLogManager.GetLogSettings();
            var rotate = settings.LogRotateConfig;
            return new DtoLogSettings
            {
                LogLevel = settings.LogLevel.Ordinal,
                LogRotateConfig = rotate == null ? null : new DtoLogRotateConfig
                {
                    ArchiveFileName = rotate.ArchiveFileName,
                    ArchiveNumbering = rotate.ArchiveNumbering,
                    ArchiveAboveSize = rotate.ArchiveAboveSize,
                    ArchiveOldFileOnStartup = rotate.ArchiveOldFileOnStartup,
                    ArchiveDateFormat = rotate.ArchiveDateFormat,
                    MaxArchiveFiles = rotate.MaxArchiveFiles
                }
            };
        }

        public void SetLogSettings(DtoLogSettings settings)
        {
            var rotate = settings.LogRotateConfig;
            // FromOrdinal rejects an ordinal outside NLog's levels, so a bad value throws here
            // before anything is logged or applied.
            _logger.Info("Set log level '{0}'", LogLevel.FromOrdinal(settings.LogLevel));
            PlatformLogManager.SetLogSettings(new LogSettingsInfo
            {
                LogLevel = LogLevel.FromOrdinal(settings.LogLevel),
                LogRotateConfig = rotate == null ? null : new LogRotateInfo
                {
                    ArchiveFileName = rotate.ArchiveFileName,
                    ArchiveNumbering = rotate.ArchiveNumbering,
                    ArchiveAboveSize = rotate.ArchiveAboveSize,
                    ArchiveOldFileOnStartup = rotate.ArchiveOldFileOnStartup,
                    ArchiveDateFormat = rotate.ArchiveDateFormat,
                    MaxArchiveFiles = rotate.MaxArchiveFiles
                }
            });
        }
    }
}
