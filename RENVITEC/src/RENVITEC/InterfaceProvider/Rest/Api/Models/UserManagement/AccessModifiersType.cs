using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.UserManagement
{
    /// <summary>
    /// User Access modifiers enumerated type.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum AccessModifiersType
    {
        /// <summary>
        /// Regular users.
        /// </summary>
        [EnumMember(Value = "regular")] Regular,
        /// <summary>
        /// Internal service interface
        /// </summary>
        [EnumMember(Value = "internal")] Internal,
        /// <summary>
        /// Only the EnumMember string "vcenter" reaches JSON, so renaming the C# member VCenter
        /// leaves the wire value unchanged.
        /// </summary>
        [EnumMember(Value = "vcenter")] VCenter
    }
}
