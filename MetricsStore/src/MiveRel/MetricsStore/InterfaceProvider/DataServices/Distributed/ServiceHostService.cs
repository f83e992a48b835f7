/*
 * Reads and applies the log level through the platform's ILogService, copying only LogLevel
 * between the REST model and DtoLogSettings. A set also passes the level to SMConfigHelper.
 */
using NLog;
using DraroVia.Common;
using DraroVia.Common.DTO.Appliance;
using DraroVia.Common.InterfaceProvider.Rest.DataServices;
using DraroVia.Common.Log;
using DraroVia.Common.Services;
using MiveRel.MetricsStore.InterfaceProvider.Models;
using LogSettingsModel = MiveRel.MetricsStore.InterfaceProvider.Models.LogSettings;
using MetricsStore.Utils.Configuration;
using System;


namespace MiveRel.MetricsStore.InterfaceProvider.DataServices.Distributed
{
    public class ServiceHostService : IServiceHostService
    {
        private readonly ILogService _logService;

        private readonly ILogger _logger = PlatformLogManager.GetDefaultLogger();

        public ServiceHostService(IPlatform platform)
        {
            _logService = platform.Services.GetService<ILogService>();
        }

        public LogSettingsModel GetLogSettings()
        {
            DtoLogSettings logSettings = _logService.GetLogSettings();

            return new LogSettingsModel
            {
                LogLevel = logSettings.LogLevel,
            };
        }

        public bool SetLogSettings(LogSettingsModel logSettings)
        {
            // A null argument throws here, outside the try, so the exception propagates instead of
            // the method returning false.
            var dto = new DtoLogSettings
            {
                LogLevel = logSettings.LogLevel,
            };

            try
            {
                // The log service is updated first. If it throws, SMConfigHelper is not called. If
                // SMConfigHelper throws afterwards, false is returned although the log service
                // already holds the new level.
                _logService.SetLogSettings(dto);

                SMConfigHelper.SetLogLevel(dto.LogLevel);

                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"{nameof(SetLogSettings)} failed.");
                return false;
            }
        }
    }
}
