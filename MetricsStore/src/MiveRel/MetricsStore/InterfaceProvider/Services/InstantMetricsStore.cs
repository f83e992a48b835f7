/*
 * Filters incoming telegraf metrics down to gauges whose plugin name is in a configured set, maps
 * each one to a DTO, sorts them by timestamp and sends them in a single save request flagged for
 * the instant store. The plugin names come from the options and are copied once into a hash set in
 * the constructor. A metric that fails to map is logged and left out, while the rest of the batch
 * still goes through. A failed save is logged and not rethrown, so the caller gets no signal that
 * it failed.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Extensions.Options;
using NLog;
using DraroVia.Common.Data.Model.Mapper;
using DraroVia.Common.Log;
using MiveRel.MetricsStore.InterfaceProvider.Models;
using MiveRel.MetricsStore.Performance.Client;
using MiveRel.MetricsStore.Performance.Client.DTO;

namespace MiveRel.MetricsStore.InterfaceProvider.Services
{
    internal sealed class InstantMetricsStoreOptions
    {
        /// <summary>
        /// Used when configuration does not supply Plugins.
        /// </summary>
        public string[] Plugins { get; set; } = ResourceGroups.GetDefaultInstantGroups();
    }

    internal sealed class InstantMetricsStore : IInstantMetricsStore
    {
        private readonly IModelsMapper _modelsMapper;
        private readonly IMetricsStore _perfClient;
        /// <summary>
        /// The default string comparer is case-sensitive and ordinal, so plugin names must match
        /// the configured spelling exactly.
        /// </summary>
        private readonly HashSet<string> _pluginNames;
        private readonly Logger _logger = PlatformLogManager.GetDefaultLogger();

        public InstantMetricsStore(IModelsMapper modelsMapper, IMetricsStore perfClient, IOptions<InstantMetricsStoreOptions> options)
        {
            _modelsMapper = modelsMapper;
            _perfClient = perfClient;
            _pluginNames = new HashSet<string>(options.Value.Plugins);
        }

        public void SaveMetrics(IEnumerable<TelegrafMetric> metrics)
        {
            var mappedMetrics = new List<DtoMetricInternal>();
            // IsInstantMetric runs before mapping, so filtered-out metrics are never passed to the
            // mapper.
            foreach (var metric in metrics.Where(IsInstantMetric))
            {
                try
                {
                    var mappedMetric = _modelsMapper.Map<DtoMetricInternal>(metric);
                    mappedMetrics.Add(mappedMetric);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Failed to map telegraf metric to DTO metric [{@0}]", metric);
                }
            }

            // Covers empty input as well as input where every metric was filtered out or failed to
            // map; in both cases no request is sent.
            if (mappedMetrics.Count == 0)
            {
                _logger.Debug("No metrics to save.");
                return;
            }

            // Sorts ascending by TimeStamp, for example 30, 10, 20 becomes 10, 20, 30. List.Sort
            // is not stable, so metrics with equal timestamps may change their relative order.
            mappedMetrics.Sort((a, b) => a.TimeStamp.CompareTo(b.TimeStamp));

            DtoSaveMetricsRequest request = new DtoSaveMetricsRequest
            {
                SaveToInstant = true,
                Metrics = mappedMetrics
            };
            try
            {
                _perfClient.SaveMetrics(request);
                _logger.Info($"Metrics saved. Count: {mappedMetrics.Count}");
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to save metrics.");
            }
        }

        private bool IsInstantMetric(TelegrafMetric metric)
        {
            return metric.Type == TelegrafMetricType.Gauge && _pluginNames.Contains(metric.PluginName);
        }
    }
}
