using DraroVia.Utils.Configuration;
using System;

namespace MiveRel.MetricsStore.Performance.Client.Options
{
    public class InfluxDBMetricsStoreOptions
    {
        /// <summary>
        /// The URL of InfluxDB instance. Default: 127.0.0.1:8086"
        /// </summary>
        public string Url { get; set; } = "http://127.0.0.1:8086";

        /// <summary>
        /// The name of InfluxDB User that will be used for performance measurements
        /// </summary>
        public string Username { get; set; } = "miverel";

        /// <summary>
        /// Password for user. Default: miverel.
        /// </summary>
        public string Password { get; set; } = "miverel";

        /// <summary>
        /// Gets or sets the InfluxDB token. If provided, the authentication won't be performed against local HTTP server.
        /// </summary>
        /// <value>
        /// The token.
        /// </value>
        public string Token { get; set; }

        /// <summary>
        /// Gets or sets the InfluxDB organization. Default: miverel.
        /// </summary>
        /// <value>
        /// The organization.
        /// </value>
        public string Organization { get; set; } = "miverel";

        /// <summary>
        /// Gets or sets the InfluxDB write/read timeout.
        /// </summary>
        /// <value>
        /// The timeout is in ms. 
        /// </value>
        public TimeInterval Timeout { get; set; } = TimeSpan.FromSeconds(6);

        /// <summary>
        /// Gets or sets a value indicating whether to enable internal log of InfluxDB Client
        /// </summary>
        public bool EnableInfluxDbClientInternalLog { get; set; } = false;

        /// <summary>
        /// Gets or sets the measurement tag name. Default: plugin_name.
        /// </summary>
        public string MeasurementTagName { get; set; } = "plugin_name";

        /// <summary>
        /// Counts attempts, not extra retries. The default 5 means at most 5 tries with 4 delays
        /// between them. This applies separately to fetching the token and to the connection check
        /// at startup. Values below 2 mean a single try.
        /// </summary>
        public int MaxConnectionRetriesOnInit { get; set; } = 5;

        /// <summary>
        /// Sleep between startup attempts. With the defaults, waiting totals at most 4 × 3 s = 12 s
        /// per stage.
        /// </summary>
        public TimeInterval ConnectionRetryDelayOnInit { get; set; } = TimeSpan.FromSeconds(3);

        public TimeInterval ReadWriteTimeout { get; set; }
    }
}
