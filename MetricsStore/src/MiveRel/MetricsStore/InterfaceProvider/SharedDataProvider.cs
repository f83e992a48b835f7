/*
 * Process-wide holder that carries the platform and REST settings from LoadSettings to
 * WebServiceConfigurator. Both properties stay null until LoadSettings assigns them.
 */
using DraroVia.Common;
using DraroVia.Common.InterfaceProvider.Rest;
using DraroVia.Common.InterfaceProvider.Rest.Configuration;
using DraroVia.Utils;

namespace MiveRel.MetricsStore.InterfaceProvider
{
    public sealed class SharedDataProvider : Singleton<SharedDataProvider>
    {
        public IPlatform Platform { get; set; }

        public InterfaceProviderRestSettings Settings { get; set; }
    }
}
