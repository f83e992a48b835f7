/*
 * Decorates another resampler and turns counter fields into rates before forwarding them.
 * Initialize must be called exactly once, and before AddSample, because it sets the baseline
 * metric that AddSample reads. Each newer sample produces one forwarded metric. That metric is
 * built from the previous baseline, with every configured field replaced by a change-per-time-unit
 * double, and the sample then becomes the new baseline. Samples that are not newer than the
 * baseline are dropped.
 */
using MiveRel.MetricsStore.InterfaceProvider.Models;
using System;

namespace MiveRel.MetricsStore.InterfaceProvider.Services.Resampling
{
    internal sealed class MetricFieldCounterConverter : IMetricResampler
    {
        private readonly IMetricResampler _resampler;
        private readonly string[] _fieldNames;
        private readonly Options.MetricResamplerOptions.FieldType _fieldType;
        /// <summary>
        /// This is the baseline that rates are computed against. It stays null until Initialize
        /// runs.
        /// </summary>
        private TelegrafMetric _lastMetric;
        private int _passedCount;
        private int _skippedCount;
        private int _flushedCount;

        public string Id => _resampler.Id;
        public string GroupId => _resampler.GroupId;

        public MetricFieldCounterConverter(IMetricResampler resampler,
            string[] fieldNames,
            Options.MetricResamplerOptions.FieldType fieldType)
        {
            _resampler = resampler ?? throw new ArgumentNullException(nameof(resampler));
            if (fieldNames == null || fieldNames.Length == 0)
            {
                throw new ArgumentException("At least one field name must be defined.", nameof(_fieldNames));
            }
            // FieldType.None shares Gauge's value, so both are rejected; only non-gauge fields are
            // converted to rates.
            if (fieldType == Options.MetricResamplerOptions.FieldType.Gauge)
            {
                throw new ArgumentException("Cannot transform gauge fields.", nameof(fieldType));
            }
            _fieldNames = fieldNames;
            _fieldType = fieldType;
        }

        public void Initialize(TelegrafMetric metric)
        {
            // A second Initialize throws, because it would silently replace the baseline.
            if (_lastMetric != null)
            {
                throw new InvalidOperationException($"Resampler '{Id}' already initialized.");
            }
            _passedCount++;
            _skippedCount = -1;
            _lastMetric = metric;
            // The first metric is forwarded as-is. No rate can be computed without an earlier
            // sample.
            _resampler.Initialize(metric);
        }

        public void AddSample(TelegrafMetric metric)
        {
            // Equal or older timestamps are skipped. This also keeps deltaTime above zero for the
            // divisions below.
            if (metric.Timestamp <= _lastMetric.Timestamp)
            {
                _skippedCount++;
                return;
            }

            // The output is built from the previous metric rather than the current one, and only
            // the configured fields are overwritten.
            var converted = _lastMetric.Clone(false);
            foreach (var fieldName in _fieldNames)
            {
                double resultValue;
                if (_fieldType == Options.MetricResamplerOptions.FieldType.Counter)
                {
                    var newCount = metric.GetInt64Field(fieldName);
                    var oldCount = _lastMetric.GetInt64Field(fieldName);
                    // For example, counts of 1000 and then 1600, at timestamps 100 and 110, give
                    // 600 / 10 = 60 per timestamp unit.
                    var deltaValue = newCount - oldCount;
                    var deltaTime = metric.Timestamp - _lastMetric.Timestamp;
                    resultValue = (double)deltaValue / deltaTime;
                }
                else
                {
                    // This branch divides the current value, not a difference, by the elapsed
                    // time. For example, 500 over 10 gives 50.
                    var newValue = metric.GetInt64Field(fieldName);
                    var newTime = metric.Timestamp - _lastMetric.Timestamp;
                    resultValue = (double)newValue / newTime;
                }

                // A negative rate comes from a counter that went down, for example 1600 then 200
                // over 10 units gives -140. The rate is clamped to 0 in every case. Only
                // non-diskio plugins log a warning first.
                if (resultValue < 0)
                {
                    if (metric.Plugin == PluginType.DiskIO)
                    {
                        resultValue = 0;
                    }
                    else
                    {
                        DraroVia.Common.Log.PlatformLogManager.GetDefaultLogger().Warn(
                            "Calculated gauge value is negative. Info: {@info}",
                            new
                            {
                                Resampler = Id,
                                ResamplerGroup = GroupId,
                                Origin = ToString(),
                                Value = resultValue,
                                LastMetric = _lastMetric,
                                CurrentMetric = metric
                            });
                        resultValue = 0;
                    }
                }

                // The field's value in the forwarded metric becomes a double, whatever type it
                // held before.
                converted.Fields[fieldName] = resultValue;
            }

            _resampler.AddSample(converted);

            _passedCount++;
            _flushedCount++;
            // The raw current metric, not the converted copy, becomes the next baseline, so the
            // next delta uses unconverted counts.
            _lastMetric = metric;
        }

        public override string ToString()
        {
            return $"{nameof(MetricFieldCounterConverter)}: {_fieldType} -> {Options.MetricResamplerOptions.FieldType.Gauge}";
        }
    }
}
