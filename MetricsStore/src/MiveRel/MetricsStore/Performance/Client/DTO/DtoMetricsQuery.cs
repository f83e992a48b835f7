/*
 * Holds the parameters of a metrics read: a timestamp window, a sampling factor and range,
 * optional host filters, and a flag that asks for current values only.
 */
using DraroVia.DTO;
using DraroVia.PerformanceManagement;

namespace MiveRel.MetricsStore.Performance.Client.DTO
{
    public class DtoMetricsQuery : DtoBase
    {
        public long TimestampFrom { get; set; }
        public long TimestampTo { get; set; }
        public int SamplingFactor { get; set; }
        public EDataSamplingRange SamplingRange { get; set; }
        public string Host { get; set; }
        public string HostId { get; set; }
        public bool OnlyCurrentValues { get; set; }
    }
}
