/*
 * Exposes the configured options and gives access to a metrics store and a metrics collector.
 */
using MiveRel.MetricsStore.Performance.Client.Options;

namespace MiveRel.MetricsStore.Performance.Client
{
    public interface IMetricsStoreProvider
    {
        MetricsStoreOptions Options { get; }

        IMetricsStore GetMetricsStore();

        IMetricsCollector GetMetricsCollector();
    }
}
