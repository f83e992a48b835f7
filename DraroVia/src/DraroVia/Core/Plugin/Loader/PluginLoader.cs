/*
 * Plugin counterpart of the interface provider loader: wraps each PlatformPlugin the generic
 * component loader produces in a PluginDescriptor.
 */
using DraroVia.Common.ComponentModel;
using DraroVia.Common.ComponentModel.Plugin;
using DraroVia.Core.ComponentModel.Loader;

namespace DraroVia.Core.Plugin.Loader
{
    internal class PluginLoader : ComponentLoader<PlatformPlugin>
    {
        protected override ComponentDescriptor<PlatformPlugin> OnComponentLoaded(PlatformPlugin pluginInstance)
        {
            // Null in, null out.
            if(pluginInstance == null)
                return null;

            return  new PluginDescriptor(pluginInstance);
        }
    }
}
