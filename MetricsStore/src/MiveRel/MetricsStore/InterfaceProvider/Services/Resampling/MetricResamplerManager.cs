/*
 * Sends gauge metrics from configured plugins to one resampler per table, host, plugin and
 * optional tag value, and creates each resampler the first time its key is seen. AddSamples
 * filters the input and orders it by timestamp once. It then feeds every metric to each table's
 * resampler in turn and flushes the sample store a single time at the end. The "live" table gets a
 * SampleSavingResampler, and every other table gets a MetricResampler that uses the table's flush
 * interval. Either kind may be wrapped in a counter or type converter, depending on the plugin's
 * field options. The constructor fixes and validates the options before it builds the lookup
 * dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Options;
using NLog;
using MiveRel.MetricsStore.InterfaceProvider.Models;
using MiveRel.MetricsStore.InterfaceProvider.Services.Resampling.Options;
using DraroVia.Common.Log;
using MiveRel.MetricsStore.Performance.Client.Options;

namespace MiveRel.MetricsStore.InterfaceProvider.Services.Resampling
{
    /// <summary>
    /// Selects metrics from the samples and delegates resampling to metric resamplers.
    /// </summary>
    internal sealed class MetricResamplerManager : IMetricResamplerManager
    {
        /// <summary>
        /// When this many resamplers exist, any new key makes GetResampler throw. AddSamples logs
        /// that as a warning and drops the metric, while existing resamplers keep receiving
        /// samples.
        /// </summary>
        private static readonly int MaxResamplerCount = 1000;
        private readonly Logger _logger = PlatformLogManager.GetDefaultLogger();
        /// <summary>
        /// Keyed by table name. ToDictionary throws if two tables share a name.
        /// </summary>
        private readonly Dictionary<string, TableOptions> _tables;
        private readonly Dictionary<string, MetricResamplerOptions.PluginOptions> _plugins;
        /// <summary>
        /// Cache keyed by the ids from GetResamplerId. Entries are added and never removed, so the
        /// count only grows toward MaxResamplerCount.
        /// </summary>
        private readonly Dictionary<string, IMetricResampler> _resamplers;
        private readonly IMetricSampleStore _sampleStore;

        /// <summary>
        /// Group id that selects a SampleSavingResampler instead of a windowed MetricResampler.
        /// </summary>
        private readonly string _liveTableName = "live";

        /// <summary>
        /// Instantiates metric resampler manager.
        /// </summary>
        /// <param name="options">Metric resampler options.</param>
        /// <param name="sampleStore">Store of the samples.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="options"/> is null or if value of <paramref name="options"/> is null.</exception>
        public MetricResamplerManager(IOptions<MetricResamplerOptions> options, IMetricSampleStore sampleStore)
        {
            _logger.InfoContext().BindAsJson(options?.Value).LogInitializationStarted();
            if (options.Value == null)
                throw new ArgumentNullException(nameof(options));

            // Fixing runs before validation, and both run before the dictionaries below are built
            // from the options.
            MetricResamplerOptionsHelper.FixMistakes(options.Value);
            MetricResamplerOptionsHelper.ValidateOptions(options.Value);

            this._tables = options.Value.Tables.ToDictionary(k => k.Name);
            this._plugins = options.Value.Plugins.ToDictionary(k => k.Name);
            this._resamplers = new Dictionary<string, IMetricResampler>();
            this._sampleStore = sampleStore;

            _logger.Debug("Loaded tables: {@tables}", options.Value.Tables);
            _logger.Debug("Loaded plugins: {@plugins}", options.Value.Plugins);

            _logger.InfoInitializationFinished();
        }

        /// <summary>
        /// Adds the given samples to the resamplers.
        /// </summary>
        /// <param name="metrics">Metrics to add.</param>
        public void AddSamples(IEnumerable<TelegrafMetric> metrics)
        {
            // ToList materializes the result once, so each table's pass reuses the same filtered,
            // time-ordered list. Ascending order matters because MetricResampler skips any sample
            // earlier than its current window start.
            metrics = metrics.Where(MetricSelector).OrderBy(i => i.Timestamp).ToList();
            // Tables form the outer loop, so each metric reaches one resampler per table.
            foreach (var table in _tables)
            {
                foreach (var metric in metrics)
                {
                    // Errors are isolated per table and per metric, so one bad metric does not
                    // stop the rest of the batch.
                    try
                    {
                        var resampler = GetResampler(table.Key, metric);
                        resampler.AddSample(metric);
                    }
                    catch (Exception ex)
                    {
                        _logger.WarnContext("Failed to resample metric!")
                            .Bind("table", table.Key)
                            .BindAsJson("metric", metric)
                            .BindAsJson("exception", ex)
                            .Log();
                    }
                }
            }

            // A single flush after all tables have been fed.
            _sampleStore.Flush();
        }

        private bool MetricSelector(TelegrafMetric metric)
        {
            // This filter also guarantees that the _plugins[metric.PluginName] lookups in
            // GetResampler and GetResamplerId find an entry.
            return metric.Type == TelegrafMetricType.Gauge && _plugins.ContainsKey(metric.PluginName);
        }

        private IMetricResampler GetResampler(string groupId, TelegrafMetric metric)
        {
            string resamplerId = GetResamplerId(groupId, metric);
            // On a cache hit the existing resampler is returned and Initialize is not called
            // again.
            if (_resamplers.TryGetValue(resamplerId, out var resampler))
                return resampler;

            if (_resamplers.Count >= MaxResamplerCount)
                throw new InvalidOperationException($"Exceeded the maximum number of metric resamplers: '{MaxResamplerCount}'.");

            var pluginOptions = _plugins[metric.PluginName];
            var fieldOptions = pluginOptions.Fields;
            if (!string.IsNullOrEmpty(pluginOptions.Tag))
            {
                var tagKey = metric.GetTag(pluginOptions.Tag);
                // Keeps fields that have no TagValue, plus those whose TagValue equals this
                // metric's tag. For example, with Tag "cpu" and a metric tagged cpu=cpu0, fields
                // with TagValue null or "cpu0" remain.
                fieldOptions = fieldOptions.Where(i => i.TagValue == null || i.TagValue == tagKey).ToArray();
            }

            // Validation runs on the filtered list, because filtering can shrink it. The
            // fieldOptions[0] accesses below need at least one entry.
            MetricResamplerOptionsHelper.ValidateFieldsOptions(fieldOptions);

            // The first field's type stands for the whole field set in the wrappers below.
            var fieldType = fieldOptions[0].Type;
            var fieldNames = fieldOptions.Select(i => i.Name).ToArray();

            if (_liveTableName.Equals(groupId))
            {
                resampler = new SampleSavingResampler(resamplerId, groupId, _sampleStore);
            }
            else
            {
                // groupId always comes from _tables keys, so this lookup finds the table.
                resampler = new MetricResampler(resamplerId, groupId, _tables[groupId].FlushInterval.InSeconds, fieldNames, _sampleStore);
            }

            // NOTE: order of applying resamplers matters!

            if (fieldOptions.Any(i => i.Type != MetricResamplerOptions.FieldType.None))
            {
                // The converter wraps the inner resampler, so it sees each sample first. It is
                // chosen when any field has a type other than None.
                resampler = new MetricFieldCounterConverter(resampler, fieldNames, fieldType);
            }
            else if (fieldType == MetricResamplerOptions.FieldType.None && fieldOptions[0].DataType == MetricResamplerOptions.FieldDataType.Integer)
            {
                // Used only when every field type is None and the first field is Integer, so
                // values reach the inner resampler as Float.
                resampler = new MetricFieldTypeConverter(resampler, fieldNames, MetricResamplerOptions.FieldDataType.Integer, MetricResamplerOptions.FieldDataType.Float);
            }

            // Initialize is called on the outermost wrapper with the first metric for this key. If
            // it throws, the resampler is not cached, and the next metric with this key tries
            // again.
            resampler.Initialize(metric);
            _resamplers.Add(resamplerId, resampler);

            _logger.Debug("Resampler [GroupId='{0}',Id='{1}',TotalCount='{2}'] created.", groupId, resamplerId, _resamplers.Count);

            return resampler;
        }

        private string GetResamplerId(string groupId, TelegrafMetric metric)
        {
            var pluginOptions = _plugins[metric.PluginName];
            var host = metric.GetTag("host");

            // Example: group "5m", host "h1", plugin "cpu" gives "5m-h1-cpu". With Tag set and a
            // tag value of "cpu0", it gives "5m-h1-cpu-cpu0".
            if (string.IsNullOrWhiteSpace(pluginOptions.Tag))
                return $"{groupId}-{host}-{metric.PluginName}";

            var tagKey = metric.GetTag(pluginOptions.Tag);
            return $"{groupId}-{host}-{metric.PluginName}-{tagKey}";
        }
    }
}
