/*
 * Node role within an HA volume, serialized by the EnumMember string of a single member.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.Volumes;

[DataContract]
[JsonConverter(typeof(StringEnumConverter))]
public enum MiverelHaNodeTypeModel
{
    [EnumMember(Value = "unknown")]   Unknown = 0,
    /// <summary>
    /// The values are distinct powers of two, from Sync 1 through SIS 16. A combined value such as
    /// Sync | Witness = 9 matches no member.
    /// </summary>
    [EnumMember(Value = "sync")]      Sync = 1 << 0,
    [EnumMember(Value = "async")]     Async = 1 << 1,
    [EnumMember(Value = "heartbeat")] Heartbeat = 1 << 2,
    [EnumMember(Value = "witness")]   Witness = 1 << 3,
    [EnumMember(Value = "sis")]       SIS = 1 << 4
}
