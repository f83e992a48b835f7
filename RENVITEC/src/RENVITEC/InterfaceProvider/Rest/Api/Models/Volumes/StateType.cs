/*
 * Volume state as camel-case JSON strings, with explicit integers from Online = 0 to Missing = 6.
 * Online is the default, and Active (4) is a separate value from Online.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.Volumes
{
    [DataContract]
    [JsonConverter(typeof(StringEnumConverter))]
    public enum StateType
    {
        [EnumMember(Value = "online")] Online = 0,
        [EnumMember(Value = "offline")] Offline = 1,
        [EnumMember(Value = "maintenance")] Maintenance = 2,
        [EnumMember(Value = "notLicensed")] NotLicensed = 3,
        [EnumMember(Value = "active")] Active = 4,
        [EnumMember(Value = "creating")] Creating = 5,
        [EnumMember(Value = "missing")] Missing = 6
    }
}
