/*
 * Ends a resampler chain by saving each sample into IMetricSampleStore under this resampler's
 * GroupId. The first sample's timestamp becomes a lower bound, and any later sample older than it
 * is dropped. Initialize does nothing here.
 */
using MiveRel.MetricsStore.InterfaceProvider.Models;
using MiveRel.MetricsStore.InterfaceProvider.Services.Resampling.Options;
using System;

namespace MiveRel.MetricsStore.InterfaceProvider.Services.Resampling
{
    internal class SampleSavingResampler : IMetricResampler
    {
        private readonly IMetricSampleStore _sampleStore;
        /// <summary>
        /// This holds the timestamp of the first accepted sample. It stays null until a sample
        /// arrives.
        /// </summary>
        private long? _timestampFrom;

        public string Id { get; }
        public string GroupId { get; }

        public SampleSavingResampler(string id, string groupId,
            IMetricSampleStore sampleStore)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentException("Id is null or empty.", nameof(id));
            }
            if (string.IsNullOrEmpty(groupId))
            {
                throw new ArgumentException("Group id is null or empty.", nameof(id));
            }

            Id = id;
            GroupId = groupId;
            _sampleStore = sampleStore ?? throw new ArgumentNullException(nameof(sampleStore));
        }

        public void Initialize(TelegrafMetric metric)
        {
        }

        public void AddSample(TelegrafMetric metric)
        {
            if (_timestampFrom == null)
            {
                _timestampFrom = metric.Timestamp;
            }
            else if (_timestampFrom.Value > metric.Timestamp)
            {
                return;
            }

            // The resampler passes itself, so the store can route the sample by this resampler's
            // GroupId.
            _sampleStore.SaveSample(this, metric);
        }

        public override string ToString()
        {
            return $"Id: '{Id}'. GroupId: '{GroupId}'.";
        }
    }
}
