/*
 * Wraps a batch of 1 to 10000 Telegraf metrics under the "metrics" key and filters out the
 * performance metrics.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using System.Linq;
using DraroVia.Common.Data.Model;

namespace MiveRel.MetricsStore.InterfaceProvider.Models
{
    public sealed class SaveTelegrafMetricsRequest : ModelBase
    {
        [Required]
        [MinLength(1)]
        [MaxLength(10000)]
        [DataMember(Name = MetricKeys.Metrics)]
        public List<TelegrafMetric> Metrics { get; set; }


        public IEnumerable<TelegrafMetric> GetPerfMetrics()
        {
            // The filter is lazy and reads Metrics when enumerated; because Gauge equals
            // PerfMetric, Gauge metrics match too.
            return Metrics.Where(i => i.Type == TelegrafMetricType.PerfMetric);
        }
    }
}
