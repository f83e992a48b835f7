/*
 * Role serialized by StringEnumConverter through its EnumMember string, so GlobalAdministrator
 * travels as "globalAdmin". StringEnumConverter takes these strings from EnumMember even though
 * the type carries no DataContract attribute.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.UserManagement.AccessManagement;

/// <summary>
/// Role types.
/// </summary>
[JsonConverter(typeof(StringEnumConverter))]
public enum RoleType
{
    [EnumMember(Value = "globalAdmin")]  GlobalAdministrator, 
    [EnumMember(Value = "consoleUser")]  ConsoleUser,
    [EnumMember(Value = "cylenoService")] CylenoService,
}
