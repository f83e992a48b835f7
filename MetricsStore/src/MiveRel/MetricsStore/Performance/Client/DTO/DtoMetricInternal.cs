/*
 * Carries one metric sample in untyped form: a timestamp plus string tags and object-valued
 * fields, each keyed by column name.
 */
using System.Collections.Generic;

namespace MiveRel.MetricsStore.Performance.Client.DTO
{
    public class DtoMetricInternal
    {
        public long TimeStamp { get; set; }
        public IDictionary<string, string> Tags { get; set; }
        public IDictionary<string, object> Fields { get; set; }
    }
}
