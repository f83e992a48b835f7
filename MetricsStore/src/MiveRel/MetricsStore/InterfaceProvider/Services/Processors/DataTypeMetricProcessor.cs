/*
 * Converts metric field values to double wherever the DTO model declares that field as a double.
 * The constructor reflects once over the assembly holding DtoMetricBase and builds a map from
 * measurement name to the names of its double-typed columns. After that the map is only read.
 * ProcessMetric uses the metric's PluginName as the measurement key and rewrites matching
 * non-double values in place. A value that cannot be converted is logged and left as it was.
 */
using InfluxDB.Client.Core;
using NLog;
using MiveRel.MetricsStore.InterfaceProvider.Models;
using MiveRel.MetricsStore.Performance.Client.DTO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MiveRel.MetricsStore.InterfaceProvider.Services.Processors
{
    public class DataTypeMetricProcessor : IMetricProcessor
    {
        private readonly Logger _logger = DraroVia.Common.Log.PlatformLogManager.GetDefaultLogger();
        /// <summary>
        /// Keys are Measurement attribute names, later matched against TelegrafMetric.PluginName.
        /// Values are the Column names of the double properties for that measurement.
        /// </summary>
        private readonly Dictionary<string, HashSet<string>> _doubleFieldsByMeasurement = new Dictionary<string, HashSet<string>>();

        public DataTypeMetricProcessor()
        {
            var metricMeasurementBaseType = typeof(DtoMetricBase);
            var allTypes = metricMeasurementBaseType.Assembly.GetTypes();
            foreach (var type in allTypes)
            {
                // IsSubclassOf also matches indirect subclasses. Abstract types are skipped
                // because they do not describe a concrete measurement.
                if (type.IsSubclassOf(metricMeasurementBaseType) && !type.IsAbstract)
                {
                    var measurementName = type.GetCustomAttribute<Measurement>()?.Name;
                    // Only the first property whose type derives from DtoMetricFields is
                    // inspected. A type with no such property adds nothing to the map.
                    var metricDataType = type.GetProperties().FirstOrDefault(p => p.PropertyType.IsSubclassOf(typeof(DtoMetricFields)))?.PropertyType;
                    if (metricDataType != null)
                    {
                        foreach (var propertyInfo in metricDataType.GetProperties())
                        {
                            if (propertyInfo.PropertyType == typeof(double))
                            {
                                var doublePropertyName = propertyInfo.GetCustomAttribute<Column>()?.Name;
                                // Types without a Measurement name and properties without a Column
                                // name are skipped, so they are never coerced.
                                if (!string.IsNullOrEmpty(measurementName) && !string.IsNullOrEmpty(doublePropertyName))
                                {
                                    if (!_doubleFieldsByMeasurement.ContainsKey(measurementName))
                                    {
                                        _doubleFieldsByMeasurement.Add(measurementName, new HashSet<string>());
                                    }
                                    _doubleFieldsByMeasurement[measurementName].Add(doublePropertyName);
                                }
                            }
                        }
                    }
                }

            }
        }

        public void ProcessMetric(TelegrafMetric metric)
        {
            // A null metric, or one with null or empty Fields, is a no-op.
            if(metric == null || metric.Fields == null || metric.Fields.Count == 0)
            {
                return;
            }

            // Measurements with no double columns are not in the map, so their metrics pass
            // through untouched.
            if (!_doubleFieldsByMeasurement.ContainsKey(metric.PluginName))
            {
                return;
            }

            // The loop runs over a copy of the pairs, so the values written back into
            // metric.Fields do not change the collection being enumerated.
            var fields = metric.Fields.ToList();
            foreach (var field in fields)
            {
                // Null values and values that are already double are skipped. For example, a long
                // 3 becomes 3.0 and a string "3.5" becomes 3.5.
                if (_doubleFieldsByMeasurement[metric.PluginName].Contains(field.Key) && field.Value != null && field.Value.GetType() != typeof(double))
                {
                    try
                    {
                        var doubleValue = Convert.ToDouble(field.Value);
                        metric.Fields[field.Key] = doubleValue;
                    }
                    catch (Exception error)
                    {
                        // On failure the original value stays in place, and the loop goes on with
                        // the remaining fields.
                        _logger.Error(error, "Failed to convert field to 'double'! [plugin: '{0}', field: '{1}', value: '{2}']", metric.PluginName, field.Key, field.Value?.ToString());
                    }
                }
            }
        }
    }
}
