/*
 * Implements the metrics ingestion and query paths. SaveMetrics runs an incoming batch through
 * four stages in order: processors that rewrite metrics in place, removal of invalid metrics,
 * resampling, and saving of instant metrics. Each stage has its own try/catch that logs and
 * continues, so a failing stage neither stops later stages nor reaches the caller. GetMetrics
 * answers only for the local host: it maps the request to a query, calls the generic
 * IMetricsStore.GetMetrics for the resource group's type through a cached reflected method, maps
 * the result back and drops entries without a MachineUuid tag.
 */
using NLog;
using DraroVia.Common;
using DraroVia.Common.Data.Model.Mapper;
using DraroVia.Common.InterfaceProvider.Rest;
using DraroVia.Common.InterfaceProvider.Rest.DataServices;
using DraroVia.Common.Log;
using MiveRel.MetricsStore.InterfaceProvider.Models;
using MiveRel.MetricsStore.InterfaceProvider.Services;
using MiveRel.MetricsStore.InterfaceProvider.Services.Processors;
using MiveRel.MetricsStore.InterfaceProvider.Services.Resampling;
using MiveRel.MetricsStore.InterfaceProvider.Utils;
using MiveRel.MetricsStore.Performance.Client;
using MiveRel.MetricsStore.Performance.Client.DTO;
using MiveRel.MetricsStore.Performance.Client.DTO.Rest;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MiveRel.MetricsStore.InterfaceProvider.DataServices.Distributed
{
    // Provides metrics service.
    internal sealed class MetricService : DataServiceBase, IMetricService
    {
        private readonly IPlatform _platform;
        private readonly IMetricProcessorManager _metricProcessors;
        private readonly IMetricResamplerManager _metricResampler;
        private readonly IInstantMetricsStore _instantMetricsStore;
        private readonly IMetricsStore _metricsStore;
        private readonly IModelsMapper _modelsMapper;
        private readonly ILogger _logger = PlatformLogManager.GetDefaultLogger();
        private readonly MetricFilter _metricFilter;
        /// <summary>
        /// Serializes AddSamples calls so concurrent SaveMetrics requests do not feed the resampler
        /// at the same time. The other stages run outside this lock.
        /// </summary>
        private readonly object _mutex = new();
        /// <summary>
        /// Holds the closed generic GetMetrics method for each resource group type, so
        /// MakeGenericMethod runs about once per type. If two threads miss at the same moment, both
        /// build an equivalent method and TryAdd keeps the first.
        /// </summary>
        private readonly ConcurrentDictionary<Type, MethodInfo> _getMetricsMethodsCache = new ConcurrentDictionary<Type, MethodInfo>();

        public MetricService(
            IPlatform platform,
            IMetricProcessorManager metricProcessors,
            IMetricResamplerManager metricResampler,
            IInstantMetricsStore instantMetricsStore,
            IMetricsStore metricsStore,
            IModelsMapper modelsMapper)
        {
            _logger.InfoInitializationStarted();

            _platform = platform;
            _metricProcessors = metricProcessors;
            _metricResampler = metricResampler;
            _instantMetricsStore = instantMetricsStore;
            _metricsStore = metricsStore;
            _modelsMapper = modelsMapper;
            _metricFilter = new MetricFilter();

            _logger.InfoInitializationFinished();
        }

        // Saves incoming metrics from Telegraf into the metrics store.
        public void SaveMetrics(SaveTelegrafMetricsRequest request)
        {
            _logger.Info("SaveMetrics started [count: '{0}']", request.Metrics.Count);
            // Stats are logged before processing and again after filtering. Comparing the two
            // lines shows how the processors, which may rename plugins, and the filter changed the
            // batch.
            LogMetricStats(request.Metrics);
            _logger.Trace("Trace  request: [{@0}]", request);

            // Process raw metrics
            try
            {
                _logger.Info("Processing of raw metrics...");
                _metricProcessors.ProcessMetrics(request.Metrics);
                _logger.Info("Processing of raw metrics finished");
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to process raw metrics");
            }

            // Remove invalid metrics
            try
            {
                _logger.Info("Filtering metrics... [count: {0}]", request.Metrics.Count);
                // Removes entries in place from request.Metrics, so the resampler and instant
                // store below see only what remains. For example, 10 metrics with 2 invalid leave
                // 8 and log a warning with removed 2, left 8.
                int removed = request.Metrics.RemoveAll(_metricFilter.IsInvalid);
                if (removed > 0)
                {
                    _logger.Warn("'{0}' input metrics have been discarded because they are invalid [left: '{1}']", removed, request.Metrics.Count);
                }
                _logger.Info("Filtering metrics finished [count: '{0}']", request.Metrics.Count);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to filter metrics");
            }

            // Resample incoming metrics
            _logger.Info("Incoming metrics have been processed and filtered before resampling [count: {0}]", request.Metrics.Count);
            LogMetricStats(request.Metrics);
            _logger.Trace("Trace  request: [{@0}]", request);
            lock (_mutex)
            {
                try
                {
                    _logger.Info("Resampling metrics...");
                    _metricResampler.AddSamples(request.Metrics);
                    _logger.Info("Resampling metrics finished");
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Failed to resample metrics");
                }
            }

            // Save instant metrics without any aggregation
            try
            {
                _logger.Info("Saving instant metrics...");
                // Runs even when resampling failed, because that exception was caught above.
                _instantMetricsStore.SaveMetrics(request.GetPerfMetrics());
                _logger.Info("Saving instant metrics finished");
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to save instant metrics. Warning: some metrics may have been saved");
            }

            _logger.InfoMethodFinished("SaveMetrics");
        }

        // Retrieves metrics from the metrics store.
        public GetTelegrafMetricsResponse GetMetrics(GetTelegrafMetricsRequest request)
        {
            _logger.Debug("Begin getting metrics: Request: {@0}", request);

            List<MetricsInfo> metricsInfoList = new List<MetricsInfo>();

            // Get data on requested host
            bool isLocalhost = request.Host != null && (request.Host.Equals("localhost", StringComparison.OrdinalIgnoreCase) || request.Host.Equals("127.0.0.1"));
            if (isLocalhost)
            {
                metricsInfoList = GetLocalMetricsFromStore(request);
            }
            else
            {
                throw new InvalidOperationException($"Requested host '{request.Host}' not found.");
            }

            // Remove all metrics without a Machine's UUID 
            metricsInfoList.RemoveAll(IsMetricWithoutMachineUuid);

            _logger.Debug("End getting metrics. Number of metrics: {0}", metricsInfoList.Count);
            return new GetTelegrafMetricsResponse
            {
                Items = metricsInfoList
            };
        }

        private bool IsMetricWithoutMachineUuid(MetricsInfo mi)
        {
            return !mi.Tags.TryGetValue("MachineUuid", out string? uuid) || string.IsNullOrEmpty(uuid);
        }

        // Retrieves metrics from the current node.
        private List<MetricsInfo> GetLocalMetricsFromStore(GetTelegrafMetricsRequest request)
        {
            var metricsQuery = _modelsMapper.Map<DtoMetricsQuery>(request);

            // A null type means the group name is not recognized. It is rejected with a
            // BaseRestApiException before any reflection runs.
            Type type = ResourceGroups.GetResourceGroupType(request.ResourceGroup, false);
            if (type is null)
            {
                throw new BaseRestApiException($"Resource group '{request.ResourceGroup}' is unknown or not supported.");
            }

            if (!_getMetricsMethodsCache.TryGetValue(type, out MethodInfo genericMethod))
            {
                genericMethod = typeof(IMetricsStore).GetMethod(nameof(IMetricsStore.GetMetrics)).MakeGenericMethod(type);
                _getMetricsMethodsCache.TryAdd(type, genericMethod);
            }

            // Reflection Invoke wraps exceptions thrown inside GetMetrics in a
            // TargetInvocationException, which is what the controller logs and rethrows.
            object objectWithMetrics = genericMethod.Invoke(_metricsStore, new[] { metricsQuery });

            // Convert from DTO to REST
            return _modelsMapper.Map<List<MetricsInfo>>(objectWithMetrics);
        }

        private void LogMetricStats(List<TelegrafMetric> metrics)
        {
            // Skips the grouping work entirely when Info logging is off.
            if (!_logger.IsInfoEnabled)
            {
                return;
            }
            // For example, three cpu metrics and two mem metrics log as count 5 with stats {cpu:
            // 3, mem: 2}.
            var stats = metrics.GroupBy(keySelector: i => i.PluginName)
                .ToDictionary(keySelector: k => k.Key, elementSelector: v => v.Count());

            _logger.Info("Stats by metrics [{count}]: {@stats}", metrics.Count, stats);
        }
    }
}
