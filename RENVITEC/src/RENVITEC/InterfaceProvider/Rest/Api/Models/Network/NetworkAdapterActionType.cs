using System.Runtime.Serialization;
using RENVITEC.InterfaceProvider.Rest.Api.Models.Network;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.Network
{
    /// <summary>
    /// Wire values are "enable", "disable" and "edit". An unset action is 0 and reads as Enable.
    /// </summary>
    [DataContract]
    [JsonConverter(typeof(StringEnumConverter))]
    public enum NetworkAdapterActionType
    {
        /// <summary>
        /// The adapter is enabled
        /// </summary>
        [EnumMember(Value = "enable")]
        Enable,
        /// <summary>
        /// The adapter is disabled   
        /// </summary>
        [EnumMember(Value = "disable")]
        Disable,

        /// <summary>
        /// The adapter is edited
        /// </summary>
        [EnumMember(Value = "edit")]
        Edit,
    }
}
