using MiveRel.MetricsStore.Performance.Client.DTO.Rest;
using System.Collections.Generic;

namespace MiveRel.MetricsStore.Performance.Client
{
    /// <summary>
    /// The log templates in Utils.Messages take HostIP, DestinationNodeUid and the request, in that
    /// order.
    /// </summary>
    public interface IMetricsCollector
    {
        /// <summary>
        /// Method for sending http requests to Metrics Store and get metrics from destination node.
        /// </summary>
        List<MetricsInfo> GetMetricsFromHost(GetTelegrafMetricsRequest request, string IPAddress, string destinationNodeUid);
    }
}
