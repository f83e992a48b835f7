/*
 * Metrics store that does nothing: queries return a new empty list, and saves and disposal are
 * only logged at Debug level. It lets callers use the store interface when no real backend is
 * configured.
 */
using System;
using System.Collections.Generic;
using NLog;
using DraroVia.Common.Log;
using MiveRel.MetricsStore.Performance.Client.DTO;

namespace MiveRel.MetricsStore.Performance.Client.Stores
{
    internal sealed class StubMetricsStore : IMetricsStore, IDisposable
    {
        private readonly Logger _logger = PlatformLogManager.GetDefaultLogger();

        public StubMetricsStore() => _logger.InfoInitializationFinished();
        
        public List<T> GetMetrics<T>(DtoMetricsQuery query) where T : DtoMetricBase
        {
            _logger.Debug("GetMetrics<{T}> query [{@0}]", typeof(T).Name, query);
            return new List<T>();
        }

        public void SaveMetrics(DtoSaveMetricsRequest request) => _logger.Debug("SaveEvents request [{@0}]", request);

        public void Dispose() => _logger.Debug("Dispose called");
    }
}
