using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

using System.Runtime.CompilerServices;
using System;
using DraroVia.Common.ComponentModel.InterfaceProvider;
using DraroVia.Common.ComponentModel;
using DraroVia.Common.Log;
using NLog;

namespace DraroVia.Core.InterfaceProvider.Loader
{
	class InterfaceProviderStaticLoader
	{
        protected readonly NLog.ILogger _logger = PlatformLogManager.GetDefaultLogger();

		public IEnumerable<ComponentDescriptor<DraroVia.Common.ComponentModel.InterfaceProvider.InterfaceProvider>> LoadComponents(IEnumerable<Type> infTypes)
        {
            if (infTypes == null)
                return Enumerable.Empty<ComponentDescriptor<DraroVia.Common.ComponentModel.InterfaceProvider.InterfaceProvider>>();

            if (infTypes.Count() == 0)
                return Enumerable.Empty<ComponentDescriptor<DraroVia.Common.ComponentModel.InterfaceProvider.InterfaceProvider>>();

            List<ComponentDescriptor<DraroVia.Common.ComponentModel.InterfaceProvider.InterfaceProvider>> providers = new List<ComponentDescriptor<DraroVia.Common.ComponentModel.InterfaceProvider.InterfaceProvider>>(infTypes.Count());
            foreach (var type in infTypes)
			{
				ComponentDescriptor<DraroVia.Common.ComponentModel.InterfaceProvider.InterfaceProvider> provider = LoadProvider(type);
				if (provider == null)
				{
					_logger?.Warn($"Interface provider '{type.Name}' was skipped");
					continue;
				}

				providers.Add(provider);
			}

			return providers;
		}

		protected virtual ComponentDescriptor<DraroVia.Common.ComponentModel.InterfaceProvider.InterfaceProvider> LoadProvider(Type infType)
        {
			if (infType == null)
			{
				_logger.Warn("No interface provider specified for load.");
				return null;
			}

			try
			{
				var instance = Activator.CreateInstance(infType) as DraroVia.Common.ComponentModel.InterfaceProvider.InterfaceProvider;
				if (instance == null)
				{
					_logger.Error($"Failed to create interface provider type '{infType.Name}'.");
					return null;
				}
					
				return new InterfaceProviderDescriptor(instance);				
						
			}
			catch (Exception e)
			{
				_logger.Error($"Failed to load interface provider '{infType.Name}'. Error message: {e.Message}");
				_logger.Debug($"Stack Trace: {e.StackTrace}");
				return null;
			}			
		}

	}
}
