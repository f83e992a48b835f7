/*
 * Removes the UTC_offset tag from every metric passed in, whatever its plugin, and changes nothing
 * else.
 */
using MiveRel.MetricsStore.InterfaceProvider.Models;

namespace MiveRel.MetricsStore.InterfaceProvider.Services.Processors
{
    internal sealed class CleanerMetricProcessor : IMetricProcessor
    {
        public void ProcessMetric(TelegrafMetric metric)
        {
            metric.RemoveTag("UTC_offset");
        }
    }
}
