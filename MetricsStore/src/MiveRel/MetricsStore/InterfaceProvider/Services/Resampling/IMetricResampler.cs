using System.Collections.Generic;
using MiveRel.MetricsStore.InterfaceProvider.Models;

namespace MiveRel.MetricsStore.InterfaceProvider.Services.Resampling
{
    // Defines metric resampler.
    internal interface IMetricResampler
    {
        // Gets resampler unique identificator.
        string Id { get; }

        // Gets resampler group identificator.
        string GroupId { get; }

        // Initializes a resampler with the specified input metric.
        void Initialize(TelegrafMetric metric);

        // Adds the specified input metric to the resampling series.
        void AddSample(TelegrafMetric metric);
    }

    // Defines metric resampler manager.
    internal interface IMetricResamplerManager
    {
        // Adds the specified input metrics to the corresponding resamplers.
        void AddSamples(IEnumerable<TelegrafMetric> metrics);
    }
}
