using MiveRel.MetricsStore.InterfaceProvider.Models;
using MiveRel.MetricsStore.Performance.Client;
using MiveRel.MetricsStore.Performance.Client.DTO;
using MiveRel.MetricsStore.Performance.Client.DTO.Rest;
using DraroVia.Common.InterfaceProvider.Rest;
using DraroVia.Common.InterfaceProvider.Rest.DataServices;
using DraroVia.Common.Data.Model.Mapper;

namespace MiveRel.MetricsStore.InterfaceProvider.DataServices
{
    // Provides variety of metrics methods.
    public interface IMetricService : IDataService
    {
        // Saves incoming metrics from Telegraf into the metrics store.
        void SaveMetrics(SaveTelegrafMetricsRequest saveMetricsRequest);

        // Retrieves metrics from the metrics store.
        GetTelegrafMetricsResponse GetMetrics(GetTelegrafMetricsRequest getMetricsRequest);
    }
}
