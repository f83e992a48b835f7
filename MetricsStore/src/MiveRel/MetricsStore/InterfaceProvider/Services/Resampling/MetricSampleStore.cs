/*
 * Buffers resampled metrics per table and writes them to the metrics store in batches. SaveSample
 * maps each TelegrafMetric to a DtoMetricInternal and queues it under the resampler's GroupId,
 * which must match a configured table name. Flush sends each non-empty queue through
 * IMetricsStore.SaveMetrics and clears the queue only on success, so a failed batch is retried on
 * the next flush. Both paths lock on _buffers, so no queue changes during a flush. A queue that
 * reaches MaxBufferCapacity loses its oldest entries.
 */
using DraroVia.Common.Data.Model.Mapper;
using DraroVia.Common.Log;
using MiveRel.MetricsStore.InterfaceProvider.Models;
using MiveRel.MetricsStore.InterfaceProvider.Services.Resampling.Options;
using MiveRel.MetricsStore.Performance.Client;
using MiveRel.MetricsStore.Performance.Client.DTO;
using MiveRel.MetricsStore.Performance.Client.Options;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace MiveRel.MetricsStore.InterfaceProvider.Services.Resampling
{
    internal sealed class MetricSampleStore : IMetricSampleStore
    {
        private static readonly int InitBufferCapacity = 256;
        /// <summary>
        /// This is the per-table queue cap. Enqueueing past it drops the oldest samples.
        /// </summary>
        private static readonly int MaxBufferCapacity = 131072;
        private readonly MetricResamplerOptions _options;
        private readonly IMetricsStore _perfClient;
        private readonly IModelsMapper _modelsMapper;
        private readonly Dictionary<string, TableOptions> _tables;
        /// <summary>
        /// One queue per configured table is created up front. Samples for any other GroupId are
        /// rejected, because no queue is added later.
        /// </summary>
        private readonly Dictionary<string, Queue<DtoMetricInternal>> _buffers;
        private readonly NLog.ILogger _logger = DraroVia.Common.Log.PlatformLogManager.GetDefaultLogger();

        public MetricSampleStore(
            Microsoft.Extensions.Options.IOptions<MetricResamplerOptions> options,
            IMetricsStore perfClient,
            IModelsMapper modelsMapper)
        {
            _logger.InfoContext().BindAsJson(options?.Value).LogInitializationStarted();
            _options = options.Value ?? throw new ArgumentNullException(nameof(options));
            _perfClient = perfClient;
            _modelsMapper = modelsMapper;

            // ToDictionary throws ArgumentException if two tables share a name, so table names
            // must be unique.
            _tables = _options.Tables.ToDictionary(k => k.Name);
            _buffers = _options.Tables.ToDictionary(k => k.Name,
                _ => new Queue<DtoMetricInternal>(InitBufferCapacity));

            _logger.InfoInitializationFinished();
        }

        public void SaveSample(IMetricResampler resampler, TelegrafMetric metric)
        {
            // The resampler's GroupId is used as the table name.
            if (!_buffers.TryGetValue(resampler.GroupId, out var buffer))
            {
                _logger.Error("Table '{0}' not found. Metric was skipped.", resampler.GroupId);
                return;
            }

            DtoMetricInternal internalMetric;
            try
            {
                // Mapping runs outside the lock, so a slow or failing map does not block other
                // writers or a flush.
                internalMetric = _modelsMapper.Map<DtoMetricInternal>(metric);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to map telegraf metric to DTO metric [{@0}]", metric);
                return;
            }

            lock (_buffers)
            {
                buffer.Enqueue(internalMetric);
                // The loop keeps the queue below the cap. At 131071 entries, one enqueue makes
                // 131072, and one dequeue brings it back to 131071.
                while (buffer.Count >= MaxBufferCapacity)
                {
                    // We can throw away any samples here because
                    // we can get them from 'the source'.
                    buffer.Dequeue();
                }
            }
        }

        public void Flush()
        {
            // The lock is held through the store calls, so SaveSample waits for the whole flush to
            // finish.
            lock (_buffers)
            {
                foreach (var (tableName, queue) in _buffers.Where(i => i.Value.Count > 0))
                {
                    // _tables and _buffers are built from the same table list, so every buffer key
                    // has options.
                    FlushTableBuffer(_tables[tableName], queue);
                }
            }
        }

        private void FlushTableBuffer(TableOptions options, Queue<DtoMetricInternal> buffer)
        {
            try
            {
                var request = new DtoSaveMetricsRequest
                {
                    TableName = options.Name,
                    Metrics = buffer
                };

                var stopwatch = Stopwatch.StartNew();
                _perfClient.SaveMetrics(request);
                stopwatch.Stop();

                _logger.Info("Table flushed. [Table='{0}',Count='{1}',Time='{2:F5} sec']",
                    options.Name, buffer.Count, stopwatch.Elapsed.TotalSeconds);
                // Clear runs only after SaveMetrics returns. On an exception the samples remain
                // queued for the next Flush.
                buffer.Clear();
            }
            catch (Exception e)
            {
                // For example, 65536 queued samples give 65536 / 131072, which logs as 0.50.
                var fullness = (double)buffer.Count / MaxBufferCapacity;
                _logger.Error(e,
                    $"Failed to flush table buffer. " +
                    $"[Table='{options.Name}',Count='{buffer.Count}'," +
                    $"Capacity='{MaxBufferCapacity}',Fullness='{fullness:F2}']");
            }
        }
    }
}
