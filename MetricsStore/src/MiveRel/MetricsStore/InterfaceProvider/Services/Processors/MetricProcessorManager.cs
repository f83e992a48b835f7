/*
 * Runs each metric through every registered processor in list order. Each processor mutates the
 * metric in place, so later processors see what earlier ones changed. An exception from one
 * processor is logged at debug level, with the processor type, the metric and the exception as
 * JSON. The remaining processors and metrics still run. The manager also enumerates its
 * processors.
 */
using DraroVia.Common.Log;
using MiveRel.MetricsStore.InterfaceProvider.Models;
using System;
using System.Collections;
using System.Collections.Generic;

namespace MiveRel.MetricsStore.InterfaceProvider.Services.Processors
{
    internal sealed class MetricProcessorManager : IMetricProcessorManager, IEnumerable<IMetricProcessor>
    {
        private readonly List<IMetricProcessor> _processors;

        public int Count => _processors.Count;

        private readonly NLog.ILogger _logger = DraroVia.Common.Log.PlatformLogManager.GetDefaultLogger();

        public MetricProcessorManager(IEnumerable<IMetricProcessor> processors)
        {
            // The list copies the processors at construction, so later changes to the source
            // sequence do not affect processing.
            _processors = new List<IMetricProcessor>(processors);
        }

        public void ProcessMetrics(IEnumerable<TelegrafMetric> metrics)
        {
            foreach (var metric in metrics)
            {
                // The inner loop goes over the processors, so every processor finishes with one
                // metric before the next metric starts.
                foreach (var processor in _processors)
                {
                    try
                    {
                        processor.ProcessMetric(metric);
                    }
                    catch (Exception e)
                    {
                        // The failure is only logged; the metric keeps whatever changes the
                        // failing processor made before it threw.
                        _logger.DebugContext("Failed to process metric!")
                            .Bind("processorType", processor.GetType().ToString())
                            .BindAsJson(nameof(metric), metric)
                            .BindAsJson("exception", e)
                            .Log();
                    }
                }
            }
        }

        public IEnumerator<IMetricProcessor> GetEnumerator()
        {
            return _processors.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _processors.GetEnumerator();
        }
    }
}
