/*
 * Supplies the InterfaceProvider-specific step of the generic component loader, which the manager
 * feeds with an InterfaceProviderFilesProvider.
 */
using DraroVia.Common.ComponentModel;
using DraroVia.Common.ComponentModel.InterfaceProvider;
using DraroVia.Core.ComponentModel.Loader;

namespace DraroVia.Core.InterfaceProvider.Loader
{
    internal class InterfaceProviderLoader : ComponentLoader<DraroVia.Common.ComponentModel.InterfaceProvider.InterfaceProvider>
    {
        protected override ComponentDescriptor<DraroVia.Common.ComponentModel.InterfaceProvider.InterfaceProvider> OnComponentLoaded(DraroVia.Common.ComponentModel.InterfaceProvider.InterfaceProvider pluginInstance)
        {
            // A null instance yields a null descriptor rather than an exception.
            if(pluginInstance == null)
                return null;

            return  new InterfaceProviderDescriptor(pluginInstance);
        }
    }
}
