/*
 * Date format choices that the string enum converter writes to JSON as lowercase names such as
 * "europe" rather than numbers.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MetricsStore.Utils.Configuration
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum DateFormatEnum
    {
        [EnumMember(Value = "europe")] Europe,
        [EnumMember(Value = "japan")] Japan,
        [EnumMember(Value = "usa")] USA
    }
}
