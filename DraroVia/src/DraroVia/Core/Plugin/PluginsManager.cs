using System.Collections.Generic;
using System.Linq;
using DraroVia.Common.ComponentModel;
using DraroVia.Core.ComponentModel;
using DraroVia.Core.Plugin.Loader;
using DraroVia.Utils;
using NLog;
using DraroVia.Common.ComponentModel.Plugin;
using DraroVia.Common.Log;

namespace DraroVia.Core.Plugin
{
    /// <summary>
    /// Loads, activates and stores plug-ins keyed by Uid. Unlike interface providers, plug-ins are
    /// not started here.
    /// </summary>
    internal class PluginsManager : Manager<PluginsManager, PluginDescriptor>
    {
        /// <summary>
        /// Reference to logger instance 
        /// </summary>
        private ILogger _logger;

        /// <summary>
        /// Return instance of plugin by specified UID
        /// </summary>
        /// <param name="uid">plugin UID</param>
        /// <returns>Plugin instance</returns>
        public PluginDescriptor GetPluginInstance(ComponentUid uid)
        {
            return GetItem(uid);
        }

        /// <summary>
        /// Request reference to plugin by plugin name
        /// </summary>
        /// <param name="pluginName">plugin name</param>
        /// <returns>reference to plugin</returns>
        public ComponentUid LookupPluginByName(string pluginName)
        {
            // Case-sensitive, ordinal name match. Returns the first match in Items' enumeration
            // order, or null when none matches.
            return Items.Values.FirstOrDefault(plugin => plugin.Name == pluginName)?.Uid;
        }

        /// <summary>
        /// Reset plugins manager
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            if (Items.Values.Count == 0)
            {
                return;
            }

            //unload all loaded plugins
            foreach (var pluginInfo in Items.Values)
            {
                try
                {
                    // Plug-ins are disposed here, whereas providers get Reset(null). A failure is
                    // logged, the loop continues, and Items is cleared afterwards.
                    pluginInfo.Instance.Dispose();
                }
                catch (System.Exception e)
                {
                    _logger.Error("PluginsManager error : " + e.Message + ".");
                    _logger.Trace("PluginsManager error : " + e.StackTrace);
                }
            }
            Items.Clear();
        }

        /// <summary>
        /// Initialize plugins manager.
        /// </summary>
        public override void Initialize(object data = null)
        {
            if (_logger == null)
            {
                _logger = PlatformLogManager.GetDefaultLogger();
            }

            var availablePlugins = new List<ComponentDescriptor<PlatformPlugin>>();

            //Load plugins bound to the platform configuration
            if (data is PlatformConfiguration platformConfiguration)
            {
                // Statically bound plug-ins take precedence. File discovery runs only when none
                // are bound or none of them loaded.
                availablePlugins.AddRange(new PluginStaticLoader().LoadComponents(PlatformConfigurationExtensions
                    .GetBoundPlugins(platformConfiguration)));
            }

            //Load the rest of plugins dynamically
            if (availablePlugins.Count == 0)
            {
                availablePlugins.AddRange(new PluginLoader().LoadComponents(new PluginFilesProvider()));
            }

            // No plugins to create
            if (availablePlugins.Count == 0)
            {
                // With nothing loaded, activation is skipped and Items is left unchanged.
                return;
            }

            //Start plugins

            var toActivate = availablePlugins.Where(plugin => !Items.ContainsKey(plugin.Uid)).ToList();

            // Plug-ins already in Items are filtered out above, so they are not activated twice.
            var initializedPlugins = GetPluginActivator().Activate(toActivate).ToList();

            //Check and notify if any mandatory plugins failed to initialized
            foreach (var plugin in initializedPlugins.Where(plugin => plugin.Info.IsMandatory))
            {
                // A failed mandatory plug-in aborts Initialize before any plug-in from this call
                // is stored. The original failure becomes the inner exception.
                if (!plugin.Instance.Initialized)
                {
                    throw new System.InvalidOperationException("Failed to initialize mandatory plugin '" + plugin.Name +
                                                               "'.",
                        plugin.Instance.InitializationException);
                }
            }

            //Skip the plugin that failed to initialize
            initializedPlugins.RemoveAll(i => !i.Instance.Initialized);

            //Save the initialized plugins
            foreach (var plugin in initializedPlugins)
            {
                // TryAdd ignores a Uid that is already stored.
                Items.TryAdd(plugin.Uid, plugin as PluginDescriptor);
            }
        }

        #region Private methods

        /// <summary>
        /// Return initialized instance of plugin activator.  
        /// </summary>
        /// <returns></returns>
        private ComponentActivator<PlatformPlugin, ComponentActivationContext> GetPluginActivator()
        {
            //setting activator context.Platform reference
            var ctx = new ComponentActivationContext
            {
                Platform = Singleton<PlatformService>.Instance
            };

            return new ComponentActivator<PlatformPlugin, ComponentActivationContext>(ctx);
        }
        #endregion

    }
}
