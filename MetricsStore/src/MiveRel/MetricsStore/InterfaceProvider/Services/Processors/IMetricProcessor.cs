using System.Collections.Generic;
using MiveRel.MetricsStore.InterfaceProvider.Models;

namespace MiveRel.MetricsStore.InterfaceProvider.Services.Processors
{
    // Defines incoming metric processor.
    internal interface IMetricProcessor
    {
        // Processes the specified incoming metric.
        void ProcessMetric(TelegrafMetric metric);
    }

    // Defines methods to manage incoming processors.
    internal interface IMetricProcessorManager : IEnumerable<IMetricProcessor>
    {
        // Gets amount of registered processors.
        int Count { get; }

        // Processes all incoming metrics with registered processors.
        void ProcessMetrics(IEnumerable<TelegrafMetric> metrics);
    }
}
