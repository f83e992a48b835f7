using System;
using System.Collections.Generic;
using System.Linq;
using MiveRel.MetricsStore.InterfaceProvider.Models;
using MiveRel.MetricsStore.Performance.Client.Options;

namespace MiveRel.MetricsStore.InterfaceProvider.Services.Resampling
{
    /// <summary>
    /// Metric resampler that resamples telegraf metrics.
    /// </summary>
    internal sealed class MetricResampler : IMetricResampler
    {
        private readonly int _flushInterval;
        private readonly string[] _fieldNames;
        private readonly Dictionary<string, string> _tags;
        private readonly Dictionary<string, ValueResampler> _fieldResamplers;
        private readonly IMetricSampleStore _sampleStore;

        /// <summary>
        /// Start of the current window; null means no window is open. Each window starts at the
        /// timestamp of its first sample.
        /// </summary>
        private long? _timestampFrom = null;
        /// <summary>
        /// The per-window counters are zeroed by Reset; the total counters are never reset.
        /// </summary>
        private int _passedCount;
        private int _totalPassedCount;
        private int _flushedCount;
        private int _skippedCount;
        private int _totalSkippedCount;

        public string Id { get; }
        public string GroupId { get; }

        /// <summary>
        /// Instantiates new metric resampler.
        /// </summary>
        /// <param name="id">Resampler instance id.</param>
        /// <param name="groupId">Group id of a resampler.</param>
        /// <param name="flushInterval">Flush interval in seconds.</param>
        /// <param name="fieldNames">Names of the resampled metric fields.</param>
        /// <param name="sampleStore">Sample store.</param>
        /// <exception cref="ArgumentException">Thrown if <paramref name="id"/> is null or empty, or if <paramref name="groupId"/> is null or empty, or if <paramref name="fieldNames"/> is null or empty.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if <paramref name="flushInterval"/> is less than zero.</exception>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="sampleStore"/> is null.</exception>
        public MetricResampler(string id, string groupId, int flushInterval, string[] fieldNames,
            IMetricSampleStore sampleStore)
        {
            if (string.IsNullOrEmpty(id))
                throw new ArgumentException("Id is null or empty.", nameof(id));
            if (string.IsNullOrEmpty(groupId))
                throw new ArgumentException("Group id is null or empty.", nameof(groupId));
            if (flushInterval < 0)
                throw new ArgumentOutOfRangeException(nameof(flushInterval), flushInterval, "Flush interval is negative.");
            if (fieldNames == null || fieldNames.Length == 0)
                throw new ArgumentException("At least one field name must be defined.", nameof(fieldNames));

            Id = id;
            GroupId = groupId;
            _flushInterval = flushInterval;
            _tags = new Dictionary<string, string>();
            _fieldNames = fieldNames;
            // One averaging buffer per field. ToDictionary throws ArgumentException if a field
            // name repeats.
            _fieldResamplers = fieldNames.ToDictionary(k => k, _ => new ValueResampler());
            _sampleStore = sampleStore ?? throw new ArgumentNullException(nameof(sampleStore));
        }


        /// <summary>
        /// Initializes new resampler from the given metric.
        /// </summary>
        /// <param name="metric">Metric to initialize the resampler from.</param>
        /// <exception cref="ArgumentException">Thrown if <paramref name="metric"/> has no tags.</exception>
        /// <exception cref="InvalidOperationException">Thrown if resampler have been already initialized.</exception>
        public void Initialize(TelegrafMetric metric)
        {
            if (metric.Tags.Count == 0)
                throw new ArgumentException("Metric has no tags.", nameof(metric));
            // A non-empty tag set marks the resampler as initialized. The check above guarantees
            // that a successful call leaves it non-empty.
            if (_tags.Count > 0)
                throw new InvalidOperationException($"Resampler '{Id}' already initialized.");

            foreach (var tag in metric.Tags)
            {
                _tags.Add(tag.Key, tag.Value);
            }
        }

        /// <summary>
        /// Adds metric samples to the resampler.
        /// If the sample is earlier the resampled data - it will be ignored.
        /// If the flush interval expires it will flush resampled data.
        /// </summary>
        /// <param name="metric">Sample to add.</param>
        public void AddSample(TelegrafMetric metric)
        {
            if (_timestampFrom == null)
            {
                _timestampFrom = metric.Timestamp;
            }
            else
            {
                // The manager sorts only within one batch, so a sample from a later batch can
                // still be older than the open window. It is dropped and counted.
                if (_timestampFrom > metric.Timestamp)
                {
                    _skippedCount++;
                    _totalSkippedCount++;
                    return;
                }
            }

            // Compared directly with the flush interval, so timestamps must use the interval's
            // unit (seconds, per the constructor doc).
            long timeDiff = metric.Timestamp - _timestampFrom.Value;
            if (timeDiff >= _flushInterval)
            {
                // A sample exactly on the boundary is averaged into the closing window and also
                // opens the next one. Example: interval 60, window from 100. A sample at 160 goes
                // into both windows; a sample at 175 only opens the window at 175.
                bool flushIntervalReached = timeDiff == _flushInterval;
                if (flushIntervalReached)
                    AddSampleInternal(metric);

                // Resample must run before Reset, because Reset clears the buffers and nulls the
                // start timestamp that Resample reads.
                var resampled = Resample();
                _sampleStore.SaveSample(this, resampled);
                _flushedCount++;

                Reset();

                // Must follow Reset, which sets the start back to null.
                _timestampFrom = metric.Timestamp;
                AddSampleInternal(metric);
            }
            else
            {
                AddSampleInternal(metric);
            }
        }

        /// <summary>
        /// Add sample to the internal resamplers.
        /// </summary>
        /// <param name="metric">Metric to add.</param>
        private void AddSampleInternal(TelegrafMetric metric)
        {
            foreach (var fieldResampler in _fieldResamplers)
            {
                var value = metric.GetDoubleField(fieldResampler.Key);
                fieldResampler.Value.AddSample(value);
            }

            _passedCount++;
            _totalPassedCount++;
        }

        /// <summary>
        /// Resample all the gathered samples.
        /// </summary>
        /// <returns>A resampled telegraf metric from the samples.</returns>
        private TelegrafMetric Resample()
        {
            // The stored metric carries the window start as its timestamp, not the time of the
            // last sample.
            var metric = new TelegrafMetric
            {
                Type = TelegrafMetricType.Gauge,
                Timestamp = _timestampFrom.Value,
                Tags = new Dictionary<string, string>(_tags),
                Fields = new Dictionary<string, object>()
            };

            foreach (var fieldResampler in _fieldResamplers)
            {
                // Every path that opens a window adds a sample before the next flush, so no buffer
                // is empty here.
                metric.Fields[fieldResampler.Key] = fieldResampler.Value.Resample();
            }

            return metric;
        }

        /// <summary>
        /// Clears only per-window state. The tags and the total counters survive.
        /// </summary>
        private void Reset()
        {
            foreach (var fieldResampler in _fieldResamplers)
            {
                fieldResampler.Value.Clear();
            }

            _passedCount = 0;
            _skippedCount = 0;
            _timestampFrom = null;
        }

        public override string ToString()
        {
            return $"Id: '{Id}'. GroupId: '{GroupId}'.";
        }
    }
}
