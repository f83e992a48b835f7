/*
 * Runs commands by routing each plug-in command to the loaded plug-in it names, and turns any
 * failure into a logged fail response.
 */
using System;
using System.Threading;
using DraroVia.Common.Command;
using DraroVia.Common.Log;
using DraroVia.Common.Tasks;
using DraroVia.Core.Plugin;
using DraroVia.Core.Tasks;
using DraroVia.Utils;
using NLog;

namespace DraroVia.Core.Commands
{
    /// <summary>
    /// Dispatches commands to the plug-ins that execute them.
    /// </summary>
    internal class CommandsProcessor : ICommandExecutor
    {
        private readonly ILogger _logger = PlatformLogManager.GetDefaultLogger();

        public CommandResponse Process(ICommand command)
        {
            // Process supplies a progress sink from a fresh monitor and a token that never
            // cancels; metadata and task id come from the parameters and are null when the command
            // or its parameters are null.
            var monitor = new TaskMonitor<ITaskProgress>();
            var ctx = new CommandExecutorContext(CancellationToken.None, (IProgress<ITaskProgress>)monitor.ProgressReporter,
                command?.Parameters?.Metadata, command?.Parameters?.TaskId);
            return ExecuteCommand(command, ctx);
        }

        public CommandResponse ExecuteCommand(ICommand command, CommandExecutorContext ctx)
        {
            try
            {
                // Only plug-in commands can be routed; any other command, or null, ends in a fail
                // response.
                if (command is not PluginCommand pluginCommand)
                    throw new NotSupportedException($"Command '{command?.Name}' is not supported.");

                var plugin = Singleton<PluginsManager>.Instance.GetPluginInstance(pluginCommand.PluginUid)
                             ?? throw new InvalidOperationException($"Plugin '{pluginCommand.PluginUid}' is not loaded.");

                // Exceptions from the plug-in are caught below as well, so callers receive a
                // response rather than an exception.
                return plugin.Instance.ExecuteCommand(command, ctx);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Command '{0}' failed.", command?.Name);
                return CommandResponse.CreateFailResponse(e);
            }
        }
    }
}
