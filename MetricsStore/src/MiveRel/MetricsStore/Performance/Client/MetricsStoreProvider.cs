/*
 * Builds metrics stores and collectors from one shared MetricsStoreOptions instance, giving each
 * implementation its own section of the options.
 */
using NLog;
using DraroVia.Common.Log;
using MiveRel.MetricsStore.Performance.Client.Options;
using MiveRel.MetricsStore.Performance.Client.Stores;

namespace MiveRel.MetricsStore.Performance.Client
{
    /// <summary>
    /// Creates the metrics store selected by <see cref="MetricsStoreOptions.Type"/> (InfluxDB by default).
    /// </summary>
    public class MetricsStoreProvider : IMetricsStoreProvider
    {
        private readonly Logger _logger = PlatformLogManager.GetDefaultLogger();

        public MetricsStoreProvider(MetricsStoreOptions options)
        {
            Options = options;
        }

        public MetricsStoreOptions Options { get; }

        public IMetricsStore GetMetricsStore()
        {
            _logger.Info("Creating metrics store [type: '{0}']", Options.Type);

            // Any type other than RemoteStore or Stub, including unknown values, falls through to
            // InfluxDB with the sampling options.
            switch (Options.Type)
            {
                case MetricsStoreType.RemoteStore:
                    return new RemoteMetricsStore(Options.RemoteStore);
                case MetricsStoreType.Stub:
                    return new StubMetricsStore();
                default:
                    return new InfluxDBMetricsStore(Options.InfluxDB, Options.SamplingOptions);
            }
        }

        public IMetricsCollector GetMetricsCollector()
        {
            // Each call builds a new collector, and with it a new REST client, from the
            // RemoteStore options.
            return new MetricsCollector(Options.RemoteStore);
        }
    }
}
