using System;
using MetricsStore.Rest.Client.Settings;
using MetricsStore.Utils.Configuration;
using DraroVia.Utils.Configuration;

namespace MiveRel.MetricsStore.Performance.Client.Options
{
    public class RemoteMetricsStoreOptions
    {
        /// <summary>
        /// Gets or sets the IP address or host name of the Metrics Store service Default: 127.0.0.1
        /// </summary>
        public string IpAddress { get; set; } = "127.0.0.1";

        /// <summary>
        /// Gets or sets the default server port used for unsecured HTTP connections to the Metrics Store service. Default: 31415.
        /// </summary>
        public int Port { get; set; } = MSNetSettings.MetricsStoreHttpPort;

        /// <summary>
        /// Gets or sets the default server port used for secured HTTPS connections to the Metrics Store service  Default: 41415.
        /// </summary>
        public int HttpsPort { get; set; } = MSNetSettings.MetricsStoreHttpsPort;

        /// <summary>
        /// Gets a URL prefix for Metrics Store API version. Default: api/v1/  
        /// </summary>
        public string ApiVersion { get; set; } = "api/v1/";

        /// <summary>
        /// Gets the configured URL, or a URL built using provided server address and schema (HTTP or HTTPS).
        /// </summary>
        internal Uri GetUrl() => Url ?? GetUrl(IpAddress);

        /// <summary>Gets or sets the function to provide STL token at the time of each request or on error.</summary>
        public Func<string> LoginTokenFactory { get; set; }

        /// <summary>
        ///   Gets or sets the url of Metrics Store's API prefix.
        /// </summary>
        public Uri Url { get; set; }

        /// <summary>
        /// Picks the scheme and port in GetUrl when no explicit useHttps is passed.
        /// </summary>
        public bool UseHttps { get; set; }

        public TimeInterval Timeout { get; set; } = TimeSpan.FromSeconds(10);

        public TimeInterval DelayBetweenRetries { get; set; } = TimeSpan.FromSeconds(5);

        public TimeInterval ReadWriteTimeout { get; set; }

        public int MaxRetries { get; set; }

        public bool IgnoreRequestErrors { get; set; }

        internal Uri GetUrl(string host, bool? useHttps = null)
        {
            var https = useHttps ?? UseHttps;
            return new UriBuilder
            {
                Scheme = https ? Uri.UriSchemeHttps : Uri.UriSchemeHttp,
                Host = host,
                Port = https ? HttpsPort : Port,
                Path = ApiVersion
            }.Uri;
        }

        /// <summary>
        /// Copies the current values, so later changes to these options do not reach an existing
        /// client. Host, scheme and ports are not part of the settings, so each request carries its
        /// full URL.
        /// </summary>
        public MStoreRestClientSettings GetRestClientSettings() => new MStoreRestClientSettings()
        {
            ApiVersion = ApiVersion,
            DelayBetweenRetries = DelayBetweenRetries,
            MaxRetries = MaxRetries,
            Timeout = Timeout,
            ReadWriteTimeout = ReadWriteTimeout,
            LoginTokenFactory = LoginTokenFactory
        };
    }
}
