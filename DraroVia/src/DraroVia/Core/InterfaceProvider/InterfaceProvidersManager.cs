/*
 * Loads, activates and starts interface providers, keeping the running ones in the manager's Items
 * keyed by Uid. Initialize takes providers bound in a PlatformConfiguration first and scans files
 * only when that yields none. It then activates only Uids not already held, fails fast on a
 * mandatory provider that did not initialize, stores the rest that initialized and starts them.
 * Reset asks each stored provider to reset, logs rather than propagates its errors, and empties
 * Items.
 */
using System.Collections.Generic;
using System.Linq;
using DraroVia.Common.ComponentModel;
using DraroVia.Common.ComponentModel.InterfaceProvider;
using DraroVia.Core.ComponentModel;
using DraroVia.Core.InterfaceProvider.Loader;
using DraroVia.Utils;
using NLog;
using DraroVia.Common.Log;

namespace DraroVia.Core.InterfaceProvider
{
    internal class InterfaceProvidersManager : Manager<InterfaceProvidersManager, InterfaceProviderDescriptor>
    {
        /// <summary>
        /// Reference to logger instance 
        /// </summary>
        private ILogger _logger;

        /// <summary>
        /// Initialize interface providers manager.
        /// </summary>
        public override void Initialize(object data = null)
        {
            // Created once; later Initialize calls reuse it.
            if (_logger == null)
            {
                _logger = PlatformLogManager.GetDefaultLogger();
            }

            var availableInterfaceProviders = new List<ComponentDescriptor<DraroVia.Common.ComponentModel.InterfaceProvider.InterfaceProvider>>();

            //Load interface providers bound to the platform configuration
            if (data is PlatformConfiguration platformConfiguration)
            {
                availableInterfaceProviders.AddRange(new InterfaceProviderStaticLoader().LoadComponents(PlatformConfigurationExtensions
                    .GetBoundInterfaceProviders(platformConfiguration)));
            }

            //Load the rest of plugins dynamically
            if (availableInterfaceProviders.Count == 0)
            {
                // Fallback is all-or-nothing. If the configuration binds two types and one fails
                // to construct, the list holds one and no files are scanned. Files are scanned
                // only when nothing static loaded, which includes the case where data is not a
                // PlatformConfiguration.
                availableInterfaceProviders.AddRange(new InterfaceProviderLoader().LoadComponents(new InterfaceProviderFilesProvider()));
            }

            //Start plugins

            var toActivate = availableInterfaceProviders.Where(provider => !Items.ContainsKey(provider.Uid)).ToList();

            var initializedInterfaceProviders = GetInterfaceActivator().Activate(toActivate).ToList();

            //Check and notify if any mandatory plugins failed to initialized
            foreach (var provider in initializedInterfaceProviders.Where(provider => provider.Info.IsMandatory))
            {
                if (!provider.Instance.Initialized)
                {
                    // Throwing here, before the RemoveAll and the saves below, leaves the whole
                    // batch unstored and unstarted, while providers stored by earlier Initialize
                    // calls stay in Items.
                    throw new System.InvalidOperationException("Failed to initialize mandatory interface provider '" + provider.Name +
                                                               "'.",
                        provider.Instance.InitializationException);
                }
            }

            //Skip the plugin that failed to initialize
            initializedInterfaceProviders.RemoveAll(i => !i.Instance.Initialized);

            //Save the initialized plugins
            initializedInterfaceProviders.ForEach(p => Items.TryAdd(p.Uid, p as InterfaceProviderDescriptor));

            // Start runs only after every survivor has been offered to Items, so storing never
            // waits on a provider's startup.
            foreach (var provider in initializedInterfaceProviders)
            {
                provider.Instance.Start();
            }
        }

        /// <summary>
        /// Reset interface providers manager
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
                // A failing Reset on one provider is logged and does not stop the others from
                // being reset.
                try
                {
                    pluginInfo.Instance.Reset(null);
                }
                catch (System.Exception e)
                {
                    _logger.Error("InterfaceProvidersManager error : " + e.Message + ".");
                    _logger.Trace("InterfaceProvidersManager error : " + e.StackTrace);
                }
            }
            // Cleared even when some resets failed, so a later Initialize activates those Uids
            // afresh.
            Items.Clear();
        }

        /// <summary>
        /// Builds a new activator on each call, with a context whose Platform is the platform
        /// service singleton.
        /// </summary>
        private ComponentActivator<DraroVia.Common.ComponentModel.InterfaceProvider.InterfaceProvider, ComponentActivationContext> GetInterfaceActivator()
        {
            //setting activator context.Platform reference
            var ctx = new ComponentActivationContext
            {
                Platform = Singleton<PlatformService>.Instance
            };

            return new ComponentActivator<DraroVia.Common.ComponentModel.InterfaceProvider.InterfaceProvider, ComponentActivationContext>(ctx);
        }
    }
}
