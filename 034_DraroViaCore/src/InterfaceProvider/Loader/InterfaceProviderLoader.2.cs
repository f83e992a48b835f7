using System.Runtime.CompilerServices;
using DraroVia.Core;
using DraroVia.Core.ComponentModel.Loader;
using DraroVia.Common.DTO.InterfaceProvider;
using DraroVia.Common.ComponentModel.InterfaceProvider;
using DraroVia.Common.ComponentModel;

namespace DraroVia.Core.InterfaceProvider.Loader
{
	class InterfaceProviderLoader : ComponentLoader<DraroVia.Common.ComponentModel.InterfaceProvider.InterfaceProvider>
	{
        protected override ComponentDescriptor<DraroVia.Common.ComponentModel.InterfaceProvider.InterfaceProvider> OnComponentLoaded(DraroVia.Common.ComponentModel.InterfaceProvider.InterfaceProvider interfaceInstance)
        {
            if (interfaceInstance == null)
                return null;
            
            return new InterfaceProviderDescriptor(interfaceInstance);
        }
	}
}
