/*
 * A platform component that runs named commands with an execution context, returning a
 * CommandResponse, and lists the command names it supports.
 */
using DraroVia.Common.Command;
using System;
using System.Collections.Generic;

namespace DraroVia.Common.ComponentModel.Plugin
{
    public interface IPlatformPlugin: IPlatformComponent, IDisposable
    {
        CommandResponse ExecuteCommand(ICommand cmd, ICommandExecutionContext context);
        IEnumerable<string> GetSupportedCommandNames();
    }
}
