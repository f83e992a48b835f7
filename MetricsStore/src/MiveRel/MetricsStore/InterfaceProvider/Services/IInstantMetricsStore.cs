using System.Collections.Generic;
using MiveRel.MetricsStore.InterfaceProvider.Models;

namespace MiveRel.MetricsStore.InterfaceProvider.Services
{
    // Defines saving metrics to the instance metrics store without aggregation.
    internal interface IInstantMetricsStore
    {
        // Saves incoming metrics into the metrics store without aggregation.
        void SaveMetrics(IEnumerable<TelegrafMetric> metrics);
    }
}
