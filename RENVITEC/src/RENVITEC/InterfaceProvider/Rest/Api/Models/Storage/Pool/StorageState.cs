/*
 * Carries a pool's state as a lower-case JSON string. On read, StringEnumConverter matches the
 * EnumMember value, and a string that matches no member fails deserialization instead of mapping
 * to a fallback.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.Storage.Pool;

[DataContract]
[JsonConverter(typeof(StringEnumConverter))]
public enum StorageState 
{
    /// <summary>
    /// Online is implicitly 0 and so is the default. The other members count upward in declared
    /// order, with Missing at 10, so inserting a member shifts every later integer.
    /// </summary>
    [EnumMember(Value = "online")]       Online,
    [EnumMember(Value = "offline")]      Offline,
    [EnumMember(Value = "resync")]       Resync,
    [EnumMember(Value = "reshape")]      Reshape,
    [EnumMember(Value = "recovery")]     Recovery,
    [EnumMember(Value = "check")]        Check,
    [EnumMember(Value = "degraded")]     Degraded,
    [EnumMember(Value = "broken")]       Broken,
    [EnumMember(Value = "failed")]       Failed,
    [EnumMember(Value = "suspended")]    Suspended,
    [EnumMember(Value = "missing")]      Missing
}
