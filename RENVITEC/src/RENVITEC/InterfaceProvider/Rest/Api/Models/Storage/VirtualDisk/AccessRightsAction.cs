/*
 * Sent as "deny" or "allowAll". Deny is 0 and the default, the reverse of SessionStatus, which
 * uses the same two strings.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.Storage.VirtualDisk;

[DataContract]
[JsonConverter(typeof(StringEnumConverter))]
public enum AccessRightsAction
{
    [EnumMember(Value = "deny")] Deny,
    [EnumMember(Value = "allowAll")] AllowAll
}
