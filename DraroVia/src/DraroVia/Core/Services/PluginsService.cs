/*
 * Exposes plugins to the platform's service layer as a stateless facade. Commands are wrapped in a
 * PluginCommand and run by the CommandsProcessor singleton, while enumeration and lookup read the
 * PluginsManager singleton.
 */
using System.Collections.Generic;
using DraroVia.Common.Command;
using DraroVia.Common.ComponentModel;
using DraroVia.Common.ComponentModel.Plugin;
using DraroVia.Common.Services;
using DraroVia.Core.Commands;
using DraroVia.Core.Plugin;
using DraroVia.Utils;

namespace DraroVia.Core.Services
{
    internal class PluginsService : IPluginsService
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        protected PluginsService()
        {
        }

        /// <summary>
        /// Create instance of service.
        /// </summary>
        public static PluginsService CreateInstance()
        {
            // The protected constructor leaves this factory, or a subclass, as the way to create
            // the service.
            return new PluginsService();
        }

        #region Plugin commands execution

        public virtual CommandResponse ExecuteCommand(ComponentUid plugin, string commandName,
                                           CommandParameters commandParams = null)
        {
            return Singleton<CommandsProcessor>.Instance.Process(new PluginCommand(plugin, commandName, commandParams));
        }

        #endregion

        #region Plugin enumeration

        public virtual IEnumerable<IPluginDescriptor> GetPlugins()
        {
            return Singleton<PluginsManager>.Instance;
        }

        public virtual ComponentUid LookupPlugin(string pluginName)
        {
            // Exact name match: the first matching plugin wins, and null comes back when none
            // matches.
            return Singleton<PluginsManager>.Instance.LookupPluginByName(pluginName);
        }

        #endregion

    }
}
