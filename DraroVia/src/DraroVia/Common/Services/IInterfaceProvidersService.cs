/*
 * Internal platform service that lists interface providers and fetches one by type through
 * GetInterface<T>.
 */
using DraroVia.Common.ComponentModel.InterfaceProvider;
using DraroVia.Common.Configuration;
using System.Collections.Generic;

namespace DraroVia.Common.Services
{
	internal interface IInterfaceProvidersService : IPlatformService
    {
        IEnumerable<IInterfaceProvider> Providers();
        T GetInterface<T>() where T : IInterfaceProvider;
    }
}
