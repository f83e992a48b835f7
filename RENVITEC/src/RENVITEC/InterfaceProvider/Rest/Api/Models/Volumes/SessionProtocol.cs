/*
 * Session protocol with a single member, ISCSI, which is written as "iscsi" and is also the
 * default value 0.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.Volumes;

[DataContract]
[JsonConverter(typeof(StringEnumConverter))]
public enum SessionProtocol
{
    [EnumMember(Value = "iscsi")] ISCSI
}
