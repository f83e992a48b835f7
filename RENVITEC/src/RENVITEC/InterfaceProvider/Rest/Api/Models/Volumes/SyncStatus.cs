/*
 * Synchronization status whose member names are upper-case but whose JSON strings are camel-case,
 * so NOT_SYNCHRONIZED is sent as "notSynchronized".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.Volumes;

[JsonConverter(typeof(StringEnumConverter))]
public enum SyncStatus
{
    /// <summary>
    /// UNKNOWN is -1, so an unset SyncStatus holds 0, which is SYNCHRONIZING.
    /// </summary>
    [EnumMember(Value = "unknown")] UNKNOWN = -1,
    [EnumMember(Value = "synchronizing")] SYNCHRONIZING = 0,
    [EnumMember(Value = "notSynchronized")] NOT_SYNCHRONIZED = 1,
    [EnumMember(Value = "synchronized")] SYNCHRONIZED = 2,
    [EnumMember(Value = "online")] ONLINE = 3,
    [EnumMember(Value = "notApplicable")] NOT_APPLICABLE = 4
}
