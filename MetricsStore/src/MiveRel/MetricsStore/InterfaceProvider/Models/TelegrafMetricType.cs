using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MiveRel.MetricsStore.InterfaceProvider.Models
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum TelegrafMetricType
    {
        /// <summary>
        /// Not initialized or unknown.
        /// </summary>
        [EnumMember(Value = MetricKeys.Types.Unknown)]
        Unknown = 0,
        /// <summary>
        /// Standard telegraf metric. The most common case.
        /// </summary>
        [EnumMember(Value = MetricKeys.Types.Metric)]
        PerfMetric = 1,
        /// <summary>
        /// Alias with the same value 1, so a metric parsed as PerfMetric passes every check against
        /// Gauge.
        /// </summary>
        Gauge = PerfMetric
    }
}
