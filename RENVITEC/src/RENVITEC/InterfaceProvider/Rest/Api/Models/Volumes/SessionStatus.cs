/*
 * Written as "allowAll" or "deny". AllowAll is 0 and the default, the opposite of
 * AccessRightsAction, which lists the same strings the other way round.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.Volumes
{
    [DataContract]
    [JsonConverter(typeof(StringEnumConverter))]
    public enum SessionStatus
    {
        [EnumMember(Value = "allowAll")] AllowAll,
        [EnumMember(Value = "deny")] Deny
    }
}
