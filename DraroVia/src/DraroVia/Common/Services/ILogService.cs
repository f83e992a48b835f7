/*
 * Platform service that zips and saves logs, optionally reporting through a command execution
 * context, and reads or replaces the log settings.
 */
using DraroVia.Common.Command;
using DraroVia.Common.Configuration;
using DraroVia.Common.DTO.Appliance;

namespace DraroVia.Common.Services
{
    public interface ILogService: IPlatformService
    {
        DtoSaveZipLogs ZipAndSaveLogs(DtoSaveZipLogsSettings logsSettings, ICommandExecutionContext context = null);
        DtoLogSettings GetLogSettings();
        void SetLogSettings(DtoLogSettings settings);
    }
}
