using System;
using System.Threading;
using DraroVia.Common.Command;
using DraroVia.Common.Log;
using DraroVia.Core.Commands;
using NLog;

namespace DraroVia.Core.Command.Executors
{
    /// <summary>
    /// Runs a service command in the caller's thread with a command execution context and turns a failure into a fail response.
    /// </summary>
    public static class ServiceCommandExecutor
    {
        private static readonly Logger s_logger = PlatformLogManager.GetDefaultLogger();

        public static CommandResponse ExecuteFunction(Func<ICommandExecutionContext, CommandResponse> function, string commandName)
        {
            s_logger.Debug("Service command started [command: '{0}']", commandName);
            try
            {
                // The context has no cancellation, progress, metadata or task id, so the function
                // cannot be cancelled and cannot report progress.
                var response = function(new CommandExecutorContext(CancellationToken.None, null, null, null));
                s_logger.Debug("Service command finished [command: '{0}']", commandName);
                return response;
            }
            catch (Exception ex)
            {
                s_logger.Error(ex, "Service command failed [command: '{0}']", commandName);
                // Any exception becomes a fail response, so callers of this method never see it
                // thrown.
                return CommandResponse.CreateFailResponseWithOperationResult(ex);
            }
        }
    }
}
