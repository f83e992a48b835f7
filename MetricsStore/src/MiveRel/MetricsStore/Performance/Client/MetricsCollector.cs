/*
 * Fetches telegraf metrics from another node by posting the query as JSON to metrics/query under
 * that node's Metrics Store URL through MStoreRestClient. When no options are given, new
 * RemoteMetricsStoreOptions are used, and both the URL and the REST client settings come from
 * them. Failures are logged with the destination node id and rethrown.
 */
using System;
using System.Collections.Generic;
using NLog;
using RestSharp;
using DraroVia.Common.Log;
using MetricsStore.Rest.Client;
using MiveRel.MetricsStore.Performance.Client.DTO.Rest;
using MiveRel.MetricsStore.Performance.Client.Options;
using MiveRel.MetricsStore.Performance.Client.Utils;

namespace MiveRel.MetricsStore.Performance.Client
{
    /// <summary>
    /// Queries the metrics of another node from the Metrics Store running there.
    /// </summary>
    internal sealed class MetricsCollector : IMetricsCollector
    {
        private readonly RemoteMetricsStoreOptions _options;
        private readonly IMStoreRestClient _restClient;
        private readonly Logger _logger = PlatformLogManager.GetDefaultLogger();

        public MetricsCollector(RemoteMetricsStoreOptions options)
        {
            _options = options ?? new RemoteMetricsStoreOptions();
            _restClient = new MStoreRestClient(_options.GetRestClientSettings());
        }

        public List<MetricsInfo> GetMetricsFromHost(GetTelegrafMetricsRequest request, string IPAddress, string destinationNodeUid)
        {
            _logger.Info(Messages.Info.BeginGetMetricsFromHost, IPAddress, destinationNodeUid, request);
            try
            {
                var url = $"{_options.GetUrl(IPAddress).AbsoluteUri}metrics/query";
                var response = _restClient.ExecuteRequest<GetTelegrafMetricsResponse>(new MSRestRequest(url, Method.Post, json: request));
                // A null response or missing Items gives an empty list, so a successful call never
                // returns null.
                var items = response?.Items ?? new List<MetricsInfo>();

                _logger.Info(Messages.Info.EndGetMetricsFromHost, items.Count);
                return items;
            }
            catch (Exception exc)
            {
                _logger.Error(exc, Messages.Error.FailedToGetMetricsFromHost, destinationNodeUid);
                // The bare throw rethrows with the original stack trace.
                throw;
            }
        }
    }
}
