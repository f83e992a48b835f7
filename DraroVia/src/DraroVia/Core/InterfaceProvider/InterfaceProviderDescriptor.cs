/*
 * Wraps an InterfaceProvider instance in the shared component descriptor type, which the provider
 * loaders create and the manager stores.
 */
using DraroVia.Common.ComponentModel;
using DraroVia.Common.ComponentModel.Host;
using DraroVia.Common.ComponentModel.InterfaceProvider;
using DraroVia.Common.DTO;
using DraroVia.Core.ComponentModel;
using DraroVia.Core.InterfaceProvider.Loader;

namespace DraroVia.Core.InterfaceProvider
{
    internal class InterfaceProviderDescriptor : ComponentDescriptor<DraroVia.Common.ComponentModel.InterfaceProvider.InterfaceProvider>
    {
        /// <summary>
        /// Adds nothing beyond handing the instance to the base.
        /// </summary>
        public InterfaceProviderDescriptor(DraroVia.Common.ComponentModel.InterfaceProvider.InterfaceProvider componentInstance) : base(componentInstance)
        {
        }
    }
}
