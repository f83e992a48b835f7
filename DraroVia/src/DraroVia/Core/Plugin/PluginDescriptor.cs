/*
 * Descriptor for a PlatformPlugin that additionally exposes, through IPluginDescriptor, the
 * command names the plugin supports.
 */
using System.Collections.Generic;
using DraroVia.Common.ComponentModel;
using DraroVia.Common.ComponentModel.Plugin;

namespace DraroVia.Core.Plugin
{
    /// <summary>
    /// Describes properties of plugin.
    /// </summary>
    internal class PluginDescriptor : ComponentDescriptor<PlatformPlugin>, IPluginDescriptor
    {
        public PluginDescriptor(PlatformPlugin componentInstance) : base(componentInstance)
        {
        }

        public virtual IEnumerable<string> GetSupportedCommandNames()
        {
            // Asks the wrapped instance on each call; nothing is cached here.
            return Instance.GetSupportedCommandNames();
        }
    }
}
