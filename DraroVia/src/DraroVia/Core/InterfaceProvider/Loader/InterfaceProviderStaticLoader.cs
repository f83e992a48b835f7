using System;
using System.Collections.Generic;
using System.Linq;
using DraroVia.Common.ComponentModel;
using DraroVia.Common.ComponentModel.InterfaceProvider;
using DraroVia.Common.Log;
using NLog;

namespace DraroVia.Core.InterfaceProvider.Loader
{
    /// <summary>
    /// Interface providers static loader.
    /// </summary>
    class InterfaceProviderStaticLoader
    {
        ///<summary>
        /// Reference to logger instance 
        /// </summary>
        protected readonly ILogger _logger = PlatformLogManager.GetDefaultLogger();

        /// <summary>
        /// Loads statically bound providers into the application domain
        /// </summary>
        /// <param name="providerTypes">list of Type of providers to load binded in the platform configuration</param>
        /// <returns>collection of loaded plugins</returns>
        public IEnumerable<ComponentDescriptor<DraroVia.Common.ComponentModel.InterfaceProvider.InterfaceProvider>> LoadComponents(IEnumerable<Type> providerTypes)
        {
            // Null and empty input both yield an empty sequence, never null, so callers can pass
            // the result straight to AddRange.
            if(providerTypes == null)
            {
                return Enumerable.Empty<ComponentDescriptor<DraroVia.Common.ComponentModel.InterfaceProvider.InterfaceProvider>>();
            }

            //Check point that check whether there are any providers to load...
            var providerTypesList = providerTypes.ToList();
            // The source is materialized once above, so the count check and the loop do not
            // enumerate it twice.
            if(providerTypesList.Count() == 0)
            {
                return Enumerable.Empty<ComponentDescriptor<DraroVia.Common.ComponentModel.InterfaceProvider.InterfaceProvider>>();
            }

            var interfaceProviders = new List<ComponentDescriptor<DraroVia.Common.ComponentModel.InterfaceProvider.InterfaceProvider>>();
            foreach (var providerType in providerTypesList)
            {
                // Types that fail to load are skipped with a warning. The result holds only
                // created providers, in input order.
                var loadedProvider = LoadInterfaceProvider(providerType);
                if (loadedProvider == null)
                {
                    _logger?.Warn("Plugin '" + providerType.Name + "' was skipped");
                    continue;
                }

                interfaceProviders.Add(loadedProvider);
            }

            return interfaceProviders;
        }

        /// <summary>
        /// Returns null and never throws, whether the type is null, does not derive from
        /// InterfaceProvider, or its constructor fails.
        /// </summary>
        protected virtual ComponentDescriptor<DraroVia.Common.ComponentModel.InterfaceProvider.InterfaceProvider> LoadInterfaceProvider(Type providerType)
        {
            if(providerType == null)
            {
                _logger.Warn("No provider specified for load.");
                return null;
            }

            try
            {
                // This needs a public parameterless constructor. A type that only implements
                // IInterfaceProvider passes the binding filter but fails this cast, so it yields
                // null.
                var provider = Activator.CreateInstance(providerType) as DraroVia.Common.ComponentModel.InterfaceProvider.InterfaceProvider;
                //Safety check - accidently we could load a plugin binded to different version of the platform library
                if(provider == null)
                {
                    _logger.Error("Failed to create plugin type '" + providerType.Name + "'.");
                    return null;
                }

                return new InterfaceProviderDescriptor(provider);
            }
            catch (Exception e)
            {
                // Any exception from construction is logged and swallowed, so one broken type does
                // not stop the others.
                _logger.Error("Failed to load plugin '" + providerType.Name + "'. Error message: " + e.Message);
                _logger.Debug("Stack Trace: " + e.StackTrace);
                //if new instance of plugin could not be created we skip it and do nothing.
                return null;
            }
        }
    }
}
