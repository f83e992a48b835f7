/*
 * Availability of a virtual volume, written as "available", "unavailable" or "unknown".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.Volumes;

[DataContract]
[JsonConverter(typeof(StringEnumConverter))]
public enum VirtualVolumeAvailabilityState
{
    [EnumMember(Value = "available")] Available = 1,
    [EnumMember(Value = "unavailable")] Unavailable = 2,
    /// <summary>
    /// Although it is listed last, Unknown is 0 and is therefore the default value.
    /// </summary>
    [EnumMember(Value = "unknown")] Unknown = 0
}
