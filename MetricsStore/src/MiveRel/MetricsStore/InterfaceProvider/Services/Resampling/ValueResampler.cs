/*
 * Collects double samples and resamples them into their arithmetic mean until cleared.
 */
using System.Collections.Generic;
using System.Linq;

namespace MiveRel.MetricsStore.InterfaceProvider.Services.Resampling
{
    internal sealed class ValueResampler
    {
        private readonly List<double> _samples = new List<double>();

        public int Count => _samples.Count;
        public bool IsEmpty => _samples.Count == 0;

        public void AddSample(double value)
        {
            _samples.Add(value);
        }

        public double Resample()
        {
            // For example, samples 1, 2 and 6 give 3. Average throws InvalidOperationException on
            // an empty list, so check IsEmpty first.
            return _samples.Average();
        }

        public void Clear()
        {
            _samples.Clear();
        }

        public override string ToString()
        {
            return $"{nameof(ValueResampler)}[{Count}]";
        }
    }
}
