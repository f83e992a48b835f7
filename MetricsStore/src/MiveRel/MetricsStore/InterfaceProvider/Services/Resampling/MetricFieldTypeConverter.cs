/*
 * Decorates another resampler and converts the configured fields between integer and
 * floating-point values before forwarding each sample. The constructor requires at least one field
 * and two different data types, and it defaults to Integer to Float. Initialize passes the first
 * metric through unconverted. Every later sample is cloned, converted and forwarded.
 */
using MiveRel.MetricsStore.InterfaceProvider.Models;
using MiveRel.MetricsStore.InterfaceProvider.Services.Resampling.Options;
using System;

namespace MiveRel.MetricsStore.InterfaceProvider.Services.Resampling
{
    internal sealed class MetricFieldTypeConverter : IMetricResampler
    {
        private readonly IMetricResampler _resampler;
        private readonly string[] _fieldNames;
        private readonly Options.MetricResamplerOptions.FieldDataType _convertFrom;
        private readonly Options.MetricResamplerOptions.FieldDataType _convertTo;
        private int _passedCount;

        public string Id => _resampler.Id;
        public string GroupId => _resampler.GroupId;

        public MetricFieldTypeConverter(IMetricResampler resampler, string[] fieldNames,
            Options.MetricResamplerOptions.FieldDataType convertFrom = Options.MetricResamplerOptions.FieldDataType.Integer,
            Options.MetricResamplerOptions.FieldDataType convertTo = Options.MetricResamplerOptions.FieldDataType.Float)
        {
            _resampler = resampler ?? throw new ArgumentNullException(nameof(resampler));
            if (fieldNames == null || fieldNames.Length == 0)
            {
                throw new ArgumentException("At least one field name must be defined.", nameof(_fieldNames));
            }
            if (convertFrom == convertTo)
            {
                throw new ArgumentException($"{nameof(convertFrom)} " +
                    $"and {nameof(convertTo)} have the same value '{convertTo}'.");
            }
            _fieldNames = fieldNames;
            _convertFrom = convertFrom;
            _convertTo = convertTo;
        }

        public void Initialize(TelegrafMetric metric)
        {
            // The initial metric reaches the inner resampler without conversion.
            _resampler.Initialize(metric);
        }

        public void AddSample(TelegrafMetric metric)
        {
            // Converted values are written into a clone, and the incoming metric's fields are only
            // read.
            var converted = metric.Clone(false);
            foreach (var fieldName in _fieldNames)
            {
                // Any source type other than Integer is handled as Float, because the enum has
                // only those two members.
                if (_convertFrom == Options.MetricResamplerOptions.FieldDataType.Integer)
                {
                    var sourceValue = metric.GetInt64Field(fieldName);
                    // A long above 2^53 may lose precision when converted to double.
                    converted.Fields[fieldName] = Convert.ToDouble(sourceValue);
                }
                else
                {
                    var sourceValue = metric.GetDoubleField(fieldName);
                    // Convert.ToInt64 rounds to the nearest integer, and ties go to the even one:
                    // 2.5 becomes 2 and 3.5 becomes 4. NaN, or a value outside the long range,
                    // throws OverflowException.
                    converted.Fields[fieldName] = Convert.ToInt64(sourceValue);
                }
            }

            _passedCount++;
            _resampler.AddSample(converted);
        }

        public override string ToString()
        {
            return $"{nameof(MetricFieldTypeConverter)}: {_convertFrom} -> {_convertTo}";
        }
    }
}
