/*
 * Zips and saves logs according to the given settings; the command execution context is optional
 * and defaults to null.
 */
using DraroVia.Common.Command;
using DraroVia.Common.DTO.Appliance;

namespace DraroVia.Common.Log
{
    public interface ILogServiceExtension
    {
        DtoSaveZipLogs ZipAndSaveLogs(DtoSaveZipLogsSettings settings, ICommandExecutionContext context = null);
    }
}
