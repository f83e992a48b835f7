/*
 * REST models for reading telegraf metrics. The request has the same filters as DtoMetricsQuery
 * plus a required resource group. The response is a list of MetricsInfo rows, each an untyped
 * sample with its group, timestamp, tags and fields. DataMember attributes set the camelCase wire
 * names.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using DraroVia.Common.Data.Model;
using DraroVia.PerformanceManagement;

namespace MiveRel.MetricsStore.Performance.Client.DTO.Rest
{
    public class GetTelegrafMetricsRequest : ModelBase
    {
        [DataMember(Name = "timestampFrom")]
        public long TimestampFrom { get; set; }

        [DataMember(Name = "timestampTo")]
        public long TimestampTo { get; set; }

        [DataMember(Name = "samplingFactor")]
        public int SamplingFactor { get; set; }

        [DataMember(Name = "samplingRange")]
        public EDataSamplingRange SamplingRange { get; set; }

        /// <summary>
        /// Only ResourceGroup is marked Required for DataAnnotations validation, so every other
        /// filter may be left at its default value.
        /// </summary>
        [Required]
        [DataMember(Name = "resourceGroup")]
        public string ResourceGroup { get; set; }

        [DataMember(Name = "host")]
        public string Host { get; set; }

        [DataMember(Name = "hostId")]
        public string HostId { get; set; }

        [DataMember(Name = "onlyCurrentValues")]
        public bool OnlyCurrentValues { get; set; }
    }

    public class GetTelegrafMetricsResponse : ModelBase
    {
        /// <summary>
        /// Under DataAnnotations validation, Items must be present and hold at least one element,
        /// so an empty list fails the MinLength(1) check.
        /// </summary>
        [Required]
        [MinLength(1)]
        [DataMember(Name = "items")]
        public List<MetricsInfo> Items { get; set; }
    }

    public class MetricsInfo : ModelBase
    {
        [DataMember(Name = "resourceGroup")]
        public string ResourceGroup { get; set; }

        [DataMember(Name = "timestamp")]
        public long Timestamp { get; set; }

        /// <summary>
        /// Tags map to strings and fields to objects, the same shape as DtoMetricInternal.
        /// </summary>
        [DataMember(Name = "tags")]
        public Dictionary<string, string> Tags { get; set; }

        [DataMember(Name = "fields")]
        public Dictionary<string, object> Fields { get; set; }
    }
}
