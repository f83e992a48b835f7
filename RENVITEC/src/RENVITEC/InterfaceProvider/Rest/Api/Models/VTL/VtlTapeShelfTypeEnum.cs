/*
 * Places a tape on an "online" or "offline" shelf. The members are lower-case like their JSON
 * strings, and online is implicitly 0, the default.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.VTL
{
    [DataContract]
    [JsonConverter(typeof(StringEnumConverter))]
    public enum VtlTapeShelfTypeEnum
    {
        [EnumMember(Value = "online")] online,
        [EnumMember(Value = "offline")] offline
    }
}
