namespace MiveRel.MetricsStore.Performance.Client.Options
{
    public class MetricsStoreOptions
    {
        public MetricsStoreType Type { get; set; }

        /// <summary>
        /// The sampling options.
        /// </summary>
        public MetricsStoreSamplingOptions SamplingOptions { get; set; } = new();

        /// <summary>
        /// The InfluxDB Store options.
        /// </summary>
        public InfluxDBMetricsStoreOptions InfluxDB { get; set; } = new();

        /// <summary>
        /// Starts as a new instance, so it is non-null unless configuration explicitly nulls it.
        /// </summary>
        public RemoteMetricsStoreOptions RemoteStore { get; set; } = new();
    }
}
