/*
 * Device state, sent as camel-case strings. Unknown is explicitly -1 and Active is 0, so an unset
 * DeviceState reads as Active, not Unknown.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.Volumes
{
    [DataContract]
    [JsonConverter(typeof(StringEnumConverter))]
    public enum DeviceState
    {
        [EnumMember(Value = "unknown")] Unknown = -1,
        [EnumMember(Value = "active")] Active = 0,
        [EnumMember(Value = "nonActive")] NonActive = 1,
        [EnumMember(Value = "notLicensed")] NotLicensed = 2,
        [EnumMember(Value = "disabled")] Disabled = 3,
        /// <summary>
        /// Closing = 4 is the highest value, and adding new states after it keeps the existing
        /// integers unchanged.
        /// </summary>
        [EnumMember(Value = "closing")] Closing = 4
    }
}
