/*
 * Distinguishes an initiator entry from an ACL entry, serialized as "initiator" or "acl".
 * Initiator is 0, the default.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.Volumes;

[DataContract]
[JsonConverter(typeof(StringEnumConverter))]
public enum SessionAndACLType
{
    [EnumMember(Value = "initiator")] Initiator,
    [EnumMember(Value = "acl")] ACL
}
