/*
 * Service actions start, stop and restart, written to and read from JSON as those lowercase
 * strings by the string enum converter.
 */
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.Services
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum SystemServiceStateEnum
    {
        [EnumMember(Value = "start")]
        Start,
        [EnumMember(Value = "stop")]
        Stop,
        [EnumMember(Value = "restart")]
        Restart
    }
}
