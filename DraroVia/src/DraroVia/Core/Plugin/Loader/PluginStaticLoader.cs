using System;
using System.Collections.Generic;
using System.Linq;
using DraroVia.Common.ComponentModel;
using DraroVia.Common.ComponentModel.Plugin;
using DraroVia.Common.Log;
using NLog;

namespace DraroVia.Core.Plugin.Loader
{
    /// <summary>
    /// Plugins static loader.
    /// </summary>
    class PluginStaticLoader
    {
        ///<summary>
        /// Reference to logger instance 
        /// </summary>
        protected readonly ILogger _logger = PlatformLogManager.GetDefaultLogger();

        /// <summary>
        /// Loads statically bound plugins into the plugin application domain
        /// </summary>
        /// <param name="pluginTypes">list of Type of plugins to load binded in the platform configuration</param>
        /// <returns>collection of loaded plugins</returns>
        public IEnumerable<ComponentDescriptor<PlatformPlugin>> LoadComponents(IEnumerable<Type> pluginTypes)
        {
            // Null and empty input both yield an empty sequence, never null.
            if(pluginTypes == null)
            {
                return Enumerable.Empty<ComponentDescriptor<PlatformPlugin>>();
            }

            //Check point that check whether there are any plugins to load...
            var pluginTypesList = pluginTypes.ToList();
            if(pluginTypesList.Count() == 0)
            {
                return Enumerable.Empty<ComponentDescriptor<PlatformPlugin>>();
            }

            // Sized for every type; skipped types simply leave capacity unused.
            var pluginList = new List<ComponentDescriptor<PlatformPlugin>>(pluginTypesList.Count);
            foreach (var pluginType in pluginTypesList)
            {
                // A type that fails to load is skipped with a warning. The rest keep their input
                // order.
                var loadedPlugin = LoadPlugin(pluginType);
                if (loadedPlugin == null)
                {
                    _logger?.Warn("Plugin '" + pluginType.Name + "' was skipped");
                    continue;
                }

                pluginList.Add(loadedPlugin);
            }

            return pluginList;
        }

        /// <summary>
        /// Returns null and never throws, whether the type is null, does not derive from
        /// PlatformPlugin, or its constructor fails.
        /// </summary>
        protected virtual ComponentDescriptor<PlatformPlugin> LoadPlugin(Type pluginType)
        {
            if(pluginType == null)
            {
                _logger.Warn("No plugin specified for load.");
                return null;
            }

            try
            {
                // This needs a public parameterless constructor. A type that only implements
                // IPlatformPlugin passes the binding filter but fails this cast.
                var plugin = Activator.CreateInstance(pluginType) as PlatformPlugin;
                //Safety check - accidently we could load a plugin binded to different version of the platform library
                if(plugin == null)
                {
                    _logger.Error("Failed to create plugin type '" + pluginType.Name + "'.");
                    return null;
                }

                return new PluginDescriptor(plugin);
            }
            catch (Exception e)
            {
                // Construction failures are logged and swallowed so the remaining plug-ins still
                // load.
                _logger.Error("Failed to load plugin '" + pluginType.Name + "'. Error message: " + e.Message);
                _logger.Debug("Stack Trace: " + e.StackTrace);
                //if new instance of plugin could not be created we skip it and do nothing.
                return null;
            }
        }
    }
}
