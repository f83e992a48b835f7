// Namespaces that MetricsStoreInterfaceProvider imports without using any of their types.
namespace DraroVia.Common.Interfaces.DQE.DataServices.Distributed { }
namespace MetricsStore.Utils.Ip.Parsing { }
namespace MetricsStore.Utils.Ip.Network { }
