namespace MiveRel.MetricsStore.InterfaceProvider.Services.Resampling
{
    // Defines metric sample store.
    internal interface IMetricSampleStore
    {
        // Saves the specified input sample from the resampler to the metric store.
        void SaveSample(IMetricResampler resampler, MiveRel.MetricsStore.InterfaceProvider.Models.TelegrafMetric metric);

        // Force flush all data into storage.
        void Flush();
    }
}
