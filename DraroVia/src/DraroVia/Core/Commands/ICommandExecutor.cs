/*
 * Contract that runs one command with an executor context and returns its response.
 */
using DraroVia.Common.Command;

namespace DraroVia.Core.Commands
{
    internal interface ICommandExecutor
    {
        CommandResponse ExecuteCommand(ICommand command, CommandExecutorContext ctx);
    }
}
