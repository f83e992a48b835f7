using System;
using System.Collections.Generic;
using MiveRel.MetricsStore.Performance.Client.DTO;

namespace MiveRel.MetricsStore.Performance.Client
{
    /// <summary>
    /// Interface for getting access to persistent metrics storage.
    /// Provides methods to save and retrieve product metrics from external database.
    /// </summary>
    public interface IMetricsStore : IDisposable
    {
        /// <summary>
        /// Saves metrics to the storage.
        /// </summary>
        /// <param name="request">The metrics to save.</param>
        void SaveMetrics(DtoSaveMetricsRequest request);

        /// <summary>
        /// Retrieves metrics from storage that satisfy conditions defined in the query.
        /// </summary>
        /// <returns>List of metrics that match conditions specified in the query.</returns>
        List<T> GetMetrics<T>(DtoMetricsQuery query) where T : DtoMetricBase;
    }
}
