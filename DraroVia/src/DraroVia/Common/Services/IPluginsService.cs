/*
 * Platform service that lists plugin descriptors and turns a plugin uid string into a
 * ComponentUid. It also runs a named command on a plugin, with optional parameters, and returns
 * the resulting CommandResponse.
 */
using DraroVia.Common.Command;
using DraroVia.Common.ComponentModel;
using DraroVia.Common.ComponentModel.Plugin;
using DraroVia.Common.Configuration;
using System.Collections.Generic;

namespace DraroVia.Common.Services
{
	public interface IPluginsService: IPlatformService
    {
        IEnumerable<IPluginDescriptor> GetPlugins();

        CommandResponse ExecuteCommand(ComponentUid plugin, string commandName, CommandParameters commandParams = null);
        ComponentUid LookupPlugin(string pluginUid);
    }
}
