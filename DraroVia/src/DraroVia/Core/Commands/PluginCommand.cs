/*
 * Names the plug-in and the command to run on it; missing parameters are replaced by defaults, so
 * Data can read from Parameters without a null check.
 */
using DraroVia.Common.Command;
using DraroVia.Common.ComponentModel;
using DraroVia.DTO;

namespace DraroVia.Core.Commands
{
    /// <summary>
    /// Command addressed to a platform plug-in.
    /// </summary>
    internal class PluginCommand : ICommand
    {
        public PluginCommand(ComponentUid pluginUid, string name, CommandParameters parameters)
        {
            PluginUid = pluginUid;
            Name = name;
            Parameters = parameters ?? CommandParameters.CreateDefault();
        }

        public ComponentUid PluginUid { get; }
        public string Name { get; }
        public DtoBase Data => Parameters.Data;
        public ICommandParameters Parameters { get; }
    }
}
