/*
 * Task result status that Json.NET writes as the text Success, Warning or Error instead of a
 * number, with numbering starting at one.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace DraroVia.Common.Data.Model.Platform
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum TaskResultStatusEnum
    {
        [EnumMember(Value = "Success")]
        SuccessEnum = 1,

        [EnumMember(Value = "Warning")]
        WarningEnum = 2,

        [EnumMember(Value = "Error")]
        ErrorEnum = 3,
    }
}
