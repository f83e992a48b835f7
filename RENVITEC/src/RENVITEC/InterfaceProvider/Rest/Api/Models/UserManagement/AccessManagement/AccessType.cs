/*
 * Access level, serialized as "none", "read" or "write". None is implicitly 0, so an unset field
 * means no access rather than read.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.UserManagement.AccessManagement;

/// <summary>
/// Access types
/// </summary>
[DataContract]
[JsonConverter(typeof(StringEnumConverter))]
public enum AccessType
{
    [EnumMember(Value = "none")] None,
    [EnumMember(Value = "read")] Read,
    [EnumMember(Value = "write")] Write
}
