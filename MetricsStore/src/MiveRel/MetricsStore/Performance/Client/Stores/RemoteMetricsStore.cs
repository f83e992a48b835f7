/*
 * Reads metrics from a remote Metrics Store service over REST. The REST client is built once in
 * the constructor from the options' settings, including the login token factory attached during DI
 * setup. GetMetrics copies the query into a request, POSTs it as JSON to "metrics/query" under the
 * API URL, and maps the returned items to the requested DTO type with AutoMapper. Saving is not
 * supported, and Dispose has nothing to release.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using AutoMapper;
using MetricsStore.Rest.Client;
using MetricsStore.Rest.Client.Settings;
using RestSharp;
using DraroVia.Common.Log;
using MiveRel.MetricsStore.Performance.Client.DTO;
using MiveRel.MetricsStore.Performance.Client.DTO.Rest;
using MiveRel.MetricsStore.Performance.Client.Options;
using MiveRel.MetricsStore.Performance.Client.Utils;

namespace MiveRel.MetricsStore.Performance.Client.Stores
{
    internal class RemoteMetricsStore : IMetricsStore
    {
        private static int s_clientNumber;

        private readonly RemoteMetricsStoreOptions _options;
        private readonly IMStoreRestClient _restClient;
        private readonly NLog.ILogger _logger = PlatformLogManager.GetDefaultLogger(GetLoggerName());
        private readonly IMapper _mapper = ModelsMapper.Instance;

        public RemoteMetricsStore(RemoteMetricsStoreOptions options)
        {
            _options = options ?? throw new ArgumentNullException(nameof(options));
            // The settings object is created here once, so changes made to the options after
            // construction do not reach the REST client.
            _restClient = new MStoreRestClient(_options.GetRestClientSettings());

            _logger.Info("{0} was initialized successfully!", nameof(RemoteMetricsStore));
        }

        public void Dispose() { }

        public List<T> GetMetrics<T>(DtoMetricsQuery query) where T : DtoMetricBase
        {
            try
            {
                // This value is used only in the log line below. The request itself uses the
                // single-argument overload.
                var typeName = ResourceGroups.GetResourceGroup(typeof(T), false);
                _logger.Debug("Begin GetMetrics by Remote Metrics Store. [type: '{$0}', request: '{@1}']", typeName, query);

                // The null check sits inside the try, so an ArgumentNullException is also logged
                // at Debug level before it is rethrown.
                if (query is null)
                    throw new ArgumentNullException(nameof(query));

                var request = new GetTelegrafMetricsRequest()
                {
                    TimestampFrom = query.TimestampFrom,
                    TimestampTo = query.TimestampTo,
                    SamplingFactor = query.SamplingFactor,
                    SamplingRange = query.SamplingRange,
                    ResourceGroup = ResourceGroups.GetResourceGroup(typeof(T)),
                    Host = query.Host,
                    HostId = query.HostId,
                    OnlyCurrentValues = query.OnlyCurrentValues
                };

                var url = $"{_options.GetUrl().AbsoluteUri}metrics/query";
                var response = _restClient.ExecuteRequest<GetTelegrafMetricsResponse>(new MSRestRequest(url, Method.Post, json: request));
                var metrics = _mapper.Map<List<T>>(response.Items);

                _logger.Debug("End GetMetrics by Remote Metrics Store. Number of returned metrics: {0}", metrics.Count);
                return metrics;

            }
            catch (Exception exc)
            {
                _logger.Debug(exc);
                throw;
            }
        }

        public void SaveMetrics(DtoSaveMetricsRequest request)
        {
            // Always throws, so callers that write metrics need a different store type.
            throw new NotSupportedException("Remote Metrics Store does not support saving metrics!");
        }

        /// <summary>
        /// Same naming scheme as the InfluxDB store, with its own counter.
        /// </summary>
        private static string GetLoggerName()
        {
            var clientNumber = Interlocked.Increment(ref s_clientNumber);
            var randomSuffix = Guid.NewGuid().ToString().Substring(0, 8);
            return $"{nameof(RemoteMetricsStore)}:{randomSuffix}_{clientNumber}";
        }

    }
}
