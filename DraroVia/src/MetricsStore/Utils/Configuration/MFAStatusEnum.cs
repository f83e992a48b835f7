/*
 * MFA status that serializes to JSON as the strings "none" or "configured"; None is the default
 * value 0.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MetricsStore.Utils.Configuration
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum MFAStatusEnum
    {
        [EnumMember(Value = "none")] None,
        [EnumMember(Value = "configured")] Configured
    }
}
